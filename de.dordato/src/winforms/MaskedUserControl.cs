using System;
using System.Drawing;
using System.Windows.Forms;

namespace de.dordato.winforms
{
	/// <summary>
	/// A control which clips it's shape.
	/// </summary>
	public class MaskedUserControl : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components = null;
		private string _GraphicsPath = null;
		private string _GraphicsPathToExclude = null;
		private bool _AbsoluteCoordinates = false;
		private System.Drawing.Image _MaskedImage = null;
		
		/// <summary>
		/// Sets no shape; the control stays rectangular until a path or a mask image is assigned.
		/// </summary>
		public MaskedUserControl()
		{
			InitializeComponent();
		}
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
				// The background image is disposed here because OnResize creates it as a new
				// Bitmap for each mask.
				if(this.BackgroundImage != null)
					this.BackgroundImage.Dispose();
			}
			base.Dispose( disposing );
		}
		
		#region Component Designer generated code
		private void InitializeComponent()
		{
			// 
			// MaskedUserControl
			// 
			this.Name = "MaskedUserControl";
		}
		#endregion

		/// <summary>
		/// Graphics path to clip this control.
		/// Coordinates are scaled by default to the size of this control.
		/// Like: "M40,40l30,-30a10,10 0 0 1 10,-10h10v10a10,10 0 0 1 -10,10l-30,30Z"
		/// </summary>
		[System.ComponentModel.DefaultValue(null), System.ComponentModel.Category("Appearance")]
		public string GraphicsPath
		{
			get
			{
				return _GraphicsPath;
			}
			set
			{
				if(value != _GraphicsPath)
				{
					_GraphicsPath = value;
					// Calling OnResize rebuilds the region at once, so a new path takes effect
					// without a real resize.
					OnResize(EventArgs.Empty);	//Make sure update occures
				}
			}
		}
		/// <summary>
		/// Graphics path to exclude from clipping.
		/// Coordinates are scaled by default to the size of this control.
		/// Like: "M40,40l30,-30a10,10 0 0 1 10,-10h10v10a10,10 0 0 1 -10,10l-30,30Z"
		/// </summary>
		[System.ComponentModel.DefaultValue(null), System.ComponentModel.Category("Appearance")]
		public string GraphicsPathToExclude
		{
			get
			{
				return _GraphicsPathToExclude;
			}
			set
			{
				if(value != _GraphicsPathToExclude)
				{
					_GraphicsPathToExclude = value;
					OnResize(EventArgs.Empty);	//Make sure update occures
				}
			}
		}
		/// <summary>
		/// true GraphicsPath acts as given without applying scale related to this controls size.
		/// </summary>
		[System.ComponentModel.DefaultValue(false), System.ComponentModel.Category("Appearance")]
		public bool AbsoluteCoordinates
		{
			get
			{
				return _AbsoluteCoordinates;
			}
			set
			{
				if(value != _AbsoluteCoordinates)
				{
					_AbsoluteCoordinates = value;
					OnResize(EventArgs.Empty);	//Make sure update occures
				}
			}
		}
		/// <summary>
		/// Mask the controls shape by a image
		/// </summary>
		[System.ComponentModel.DefaultValue(null)]
		public System.Drawing.Image MaskedImage
		{
			get
			{
				//No recover old background implemented here
				return _MaskedImage;
			}
			set
			{
				if(value == null && _MaskedImage != null)
				{
					//Remove background
					this.BackgroundImage = null;
				}
				// The value is stored and the region rebuilt even when it is unchanged, so
				// reassigning the same image forces the mask and background to be recreated.
				_MaskedImage = value;
				OnResize(EventArgs.Empty);	//Make sure update occures
			}
		}

		/// <summary>
		/// The mask image takes precedence over GraphicsPath; the path is used only when no image
		/// is set, and an empty or whitespace path removes the clipping.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			//Build graphicspath from string
			if(this.MaskedImage != null)
			{
				// The region and background bitmap are rebuilt at the current Size on every
				// resize, so the image is stretched to fill the control.
				this.Region = GraphicsUtil.CreateRegionFromImage(this.MaskedImage, this.Size);
				//Paint image as background
				if(this.BackgroundImage != null)
					this.BackgroundImage.Dispose();
				// The previous bitmap is disposed just before this, so each resize keeps only one
				// scaled copy alive.
				this.BackgroundImage = new Bitmap(this.MaskedImage, this.Size);
			}
			else if(GraphicsPath == null || GraphicsPath.Trim() == "")
			{
				//No shape
				this.Region = null;
			}
			else
			{
				// create a region from the graphics path
				System.Drawing.Drawing2D.GraphicsPath path = GraphicsUtil.CreateGraphicsPathFromString(GraphicsPath, AbsoluteCoordinates?1:this.Width, AbsoluteCoordinates?1:this.Height);
				// With AbsoluteCoordinates the scale factors are 1, so path coordinates are
				// pixels; otherwise they are multiplied by Width and Height, e.g. 0.5 on a
				// 200-pixel-wide control gives x = 100.
				Region myRegion = new Region(path);

				//Exclude given path
				if(GraphicsPathToExclude != null && GraphicsPathToExclude.Trim() != "")
				{
					// create the graphics path that should be cut out of the region
					System.Drawing.Drawing2D.GraphicsPath pathToExclude = GraphicsUtil.CreateGraphicsPathFromString(GraphicsPathToExclude, AbsoluteCoordinates?1:this.Width, AbsoluteCoordinates?1:this.Height);
					// The exclusion path uses the same scaling as the main path, so both stay
					// aligned when the control is resized.
					myRegion.Exclude(pathToExclude);
				}

				// set the control's region to this region.
				this.Region = myRegion;
			}
			//Continue with base event
			base.OnResize (e);
		}
	}
}
