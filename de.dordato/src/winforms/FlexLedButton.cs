/*
 * Extends FlexButton with up to two small images from an embedded image list, drawn over the
 * button background. LedState selects the image at the top left corner, and Led2State the one
 * drawn upside down at the bottom right. A negative state hides that image, and a disabled button
 * shows index 0 instead.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace de.dordato.winforms
{
	[ToolboxItem (true)]
	[ToolboxBitmap(typeof(FlexLedButton))]
	public class FlexLedButton : FlexButton 
	{
		private System.Windows.Forms.ImageList imageListLed;
		private System.ComponentModel.IContainer components = null;

		private System.Drawing.StringFormat stringFormat = new StringFormat();
		private int _LedState = 0;
		/// <summary>
		/// -1 hides the second image by default.
		/// </summary>
		private int _Led2State = -1; // invisible

		public FlexLedButton()
		{
			InitializeComponent();
		}
		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FlexLedButton));
			this.imageListLed = new System.Windows.Forms.ImageList(this.components);
			// 
			// imageListLed
			// 
			this.imageListLed.ImageSize = new System.Drawing.Size(16, 16);
			this.imageListLed.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListLed.ImageStream")));
			this.imageListLed.TransparentColor = System.Drawing.Color.Transparent;

		}
		#endregion

		#region properties
		[System.ComponentModel.DefaultValue(0)]
		public int LedState
		{
			get
			{
				return _LedState;
			}
			set
			{
				if(value != _LedState)
				{
					_LedState = value;
					Invalidate();
				}
			}
		}
		[System.ComponentModel.DefaultValue(-1)]
		public int Led2State
		{
			get
			{
				return _Led2State;
			}
			set
			{
				if(value != _Led2State)
				{
					_Led2State = value;
					Invalidate();
				}
			}
		}
		/// <summary>
		/// Number of images in the list, which bounds the usable state values.
		/// </summary>
		public int LedStateCount
		{
			get
			{
				return this.imageListLed.Images.Count;
			}
		}



		#endregion

		/// <summary>
		/// Names the image list indices that the states select; Grey, index 0, is what disabled
		/// buttons show.
		/// </summary>
		public enum LedStateColor
		{
			Invisible = -1, Grey = 0, Red = 1, Green = 2, Yellow = 3, Blue = 4, Magenta = 5, Cyan = 6, White = 7
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		protected override void PaintBorderAndBackground(Graphics graphics, Rectangle rectBounds)
		{
			base.PaintBorderAndBackground(graphics, rectBounds);
			
			try
			{
				if(LedState >= 0)
				{
					Border3DStyle b3d = BorderStyle;
					// Any exception while drawing this image is ignored, so the second image and
					// the rest of the button still paint.
					Image image = imageListLed.Images[this.Enabled ? LedState : (int)LedStateColor.Grey];
					graphics.DrawImage(image, 3, 3);
				}
			}
			catch{}

			try
			{
				if(Led2State >= 0)
				{
					Border3DStyle b3d = BorderStyle;

					// A copy is rotated so the image in the list stays unrotated, and the using
					// block disposes the copy.
					using(Image image = new Bitmap(imageListLed.Images[this.Enabled ? Led2State : (int)LedStateColor.Grey]))
					{
						image.RotateFlip(RotateFlipType.Rotate180FlipNone);
						graphics.DrawImage(image, Width - 3 - image.Width, Height - 3 - image.Height);
					}
				}
			}
			catch{}
		}
	}
}
