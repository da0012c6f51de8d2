using System;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Collections;
using SCG = System.Collections.Generic;
using System.Windows.Forms;

using de.dordato.util;

namespace de.dordato.winforms
{
	/// <summary>
	/// A control that allow images to be placed on top of a base image without those images being a part of
	/// the base image.
	/// </summary>
	/// <remarks>If overlays are bound to points with coordinates greater than the original size
	/// of the base image, the base image may be cropped.</remarks>
	[ToolboxBitmap(typeof(FlexImage))]
	[DefaultEvent("OverlayClicked")]
	public class FlexImage : Panel, ISupportInitialize
	{
		private Container components = null;
		/// <summary>
		/// This counts nested BeginInit/EndInit calls. While it is above zero, repaints are held
		/// back and resizes set the reference size.
		/// </summary>
		int initializeDepth = 0;
		private FlexImageOverlayCollection _FlexImageOverlays;
		private Image imBaseImage;

		/// <summary>
		/// This is an off-screen buffer the size of the client area. It is owned and disposed here
		/// and recreated on demand in OnPaint.
		/// </summary>
		private Bitmap bmBaseImage = null;
		private SolidBrush solidBrush = new SolidBrush(Color.Gray);

		/// <summary>
		/// Width and height factors relative to originalSize. They stay (1,1) until a reference
		/// size is recorded.
		/// </summary>
		private PointF _ZoomVector = new PointF(1.0f, 1.0f);
		private FlexImageOverlay fioSelectedOverlay = null;
		private Size originalSize = Size.Empty;

		/// <summary>
		/// Constructor.
		/// </summary>
		public FlexImage()
		{
			// Everything scales with the size, so a resize must repaint the whole control.
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.ContainerControl, true);
			// With Opaque, no background is erased separately. Every paint path below fills the
			// whole buffer, which then covers the client area.
			SetStyle(ControlStyles.Opaque| ControlStyles.AllPaintingInWmPaint, true);

			InitializeComponent();
		}

		#region Component Designer generated code

		/// <summary>
		/// Disposes of this instance and all child resources.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			
				if (bmBaseImage != null)
				{
					bmBaseImage.Dispose();
					bmBaseImage = null;
				}
				if (solidBrush != null)
				{
					solidBrush.Dispose();
					solidBrush = null;
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// This repaints only outside BeginInit/EndInit, so property sets during designer loading
		/// cause no repaint until EndInit.
		/// </summary>
		internal void PerformInit()
		{
			if (initializeDepth < 1)
			{
				Invalidate();
			}
		}

		void ISupportInitialize.BeginInit()
		{
			initializeDepth++;
		}

		void ISupportInitialize.EndInit()
		{
			initializeDepth--;
			if (initializeDepth < 1)
			{
				PerformInit();
			}
		}

		private void InitializeComponent()
		{
			this.Size = new Size(152, 72);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FlexImage_MouseMove);
		}
		#endregion

		/// <summary>
		/// Content serialization makes the designer add each overlay to the existing collection,
		/// rather than assign a new collection.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public FlexImageOverlayCollection FlexImageOverlays
		{
			get
			{
				// The collection is created on first access, and its insert and remove events are
				// hooked exactly once here. Members that read the field directly treat null as no
				// overlays.
				if (_FlexImageOverlays == null)
				{
					_FlexImageOverlays = new FlexImageOverlayCollection(this);
					_FlexImageOverlays.FlexImageOverlayBeforeRemoved += new FlexImageOverlayEventHandler(_FlexImageOverlays_FlexImageOverlayBeforeRemoved);
					_FlexImageOverlays.FlexImageOverlayInsertComplete += new FlexImageOverlayEventHandler(_FlexImageOverlays_FlexImageOverlayInsertComplete);
				}

				return _FlexImageOverlays;
			}
		}

		public event StringEventHandler OverlayClicked;

		/// <summary>
		/// Invoke OverlayClicked event handlers.
		/// </summary>
		/// <param name="e">Event args.</param>
		protected virtual void OnOverlayClicked(StringEventArgs e)
		{
			if (OverlayClicked != null)
				OverlayClicked(this, e);
		}

		/// <summary>
		/// Add overlays if they exist.
		/// </summary>
		/// <param name="e">Event args containing a Graphics object.</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				if (bmBaseImage == null) 
				{
					if (ClientRectangle.Width > 0 && ClientRectangle.Height > 0)
					{
						// A Bitmap cannot have a zero width or height, so painting is skipped
						// while the client area is empty, for example when minimized.
						bmBaseImage = new Bitmap(ClientRectangle.Width, ClientRectangle.Height); 
					}
				}
				if (bmBaseImage == null) 
				{ 	
					return; 
				}


				Graphics g = Graphics.FromImage(bmBaseImage);
				int nNewWidth = Width;
				int nNewHeight = Height;
				if (BaseImage != null)
				{
					solidBrush.Color = Parent.BackColor;
					g.FillRectangle(solidBrush, this.ClientRectangle);
					// The image is stretched to the control size without keeping its aspect ratio.
					// Example: a 300x200 image in a 150x150 control is drawn at 150x150.
					g.DrawImage(imBaseImage, 0, 0, nNewWidth, nNewHeight);
					// Overlays are drawn in collection order, so later ones paint over earlier
					// ones.
					if (_FlexImageOverlays != null)
					{
						foreach( FlexImageOverlay fio in _FlexImageOverlays)
						{
							int nNewImageindex = fio.ImageIndex;
							if (fio.OverlayList!=null)
							{
								// An overlay whose index is negative (none) or not below its
								// list's image count is not drawn, and no error is raised.
								if (nNewImageindex >= 0 && nNewImageindex < fio.OverlayList.Images.Count)
								{
									// In the designer, bounds are reset to the unscaled original
									// on every paint, so overlays show at the positions entered
									// rather than at zoomed ones.
									if (DesignMode)
									{
										//Handles design time clamping for off base image overlays.
										fio.TransformOverlay(new PointF(1.0f, 1.0f), true, true);
									}
									g.DrawImage(fio.OverlayList.Images[nNewImageindex], 
										fio.CurrentBounds.X, 
										fio.CurrentBounds.Y, 
										fio.CurrentBounds.Width, 
										fio.CurrentBounds.Height);
								}
							}
						}
					}
				}
				else 
				{
					//Draw an X.
					solidBrush.Color = Color.White;
					g.FillRectangle(solidBrush, this.ClientRectangle);
					using (Pen p = new Pen(Color.Black, 1.0f))
					{
						g.DrawLine(p, 
							ClientRectangle.X, 
							ClientRectangle.Y, 
							ClientRectangle.X + ClientRectangle.Width, 
							ClientRectangle.Y + ClientRectangle.Height);
						g.DrawLine(p, 
							ClientRectangle.X, 
							ClientRectangle.Y + ClientRectangle.Height, 
							ClientRectangle.X + ClientRectangle.Width, 
							ClientRectangle.Y);
					}
				}	
				// The finished buffer goes to the screen in one draw.
				e.Graphics.DrawImage(bmBaseImage, ClientRectangle);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Specifies the Image to use for the background/base of the current FlexImage.
		/// </summary>
		/// <value>The new Image to use for the base image.</value>
		[DefaultValue(typeof(Image), null)]
		[Description("Base image.")]
		public Image BaseImage
		{
			get
			{
				return imBaseImage;
			}
			set
			{
				// A repaint happens only when the reference changes. The image is not disposed by
				// this control.
				if (imBaseImage != value)
				{
					imBaseImage = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Vector in which to resize the current base image and its overlays.
		/// </summary>
		/// <value>Zoom vector.</value>
		/// <remarks>X = width factor.<br/>
		/// Y = height factor.</remarks>
		[Browsable(false)]
		public PointF ZoomFactor
		{
			get
			{
				return _ZoomVector;
			}
		}

		/// <summary>
		/// FlexImageOverlay that was last hovered over.  
		/// Will be null if the user had the cursor over the base image (i.e. not an overlay) when onClick is invoked.
		/// </summary>
		/// <value>Selected overlay.</value>
		public FlexImageOverlay SelectedFlexImageOverlay
		{
			get
			{
				return fioSelectedOverlay;
			}
		}

		/// <summary>
		/// Overlay changed handler.
		/// </summary>
		/// <param name="sender">Overlay that the change was made to.</param>
		/// <param name="e">Event args, including the data value of the overlay's id.</param>
		public void flexImageOverlay_OverlayImageIndexChanged(object sender, StringEventArgs e)
		{
			// Invalidate requests merge, so a duplicate id only repeats the call.
			if (_FlexImageOverlays != null)
			{
				foreach(FlexImageOverlay fio in _FlexImageOverlays)
				{
					if (fio.OverlayId == e.Data)
					{
						PerformInit();
					}
				}
			}
		}

	/// <summary>
	/// Add an overlay.
	/// </summary>
	/// <param name="aFlexImageOverlay">Overlay to add.</param>
	/// <returns>Collection Index of added list item.</returns>
		public int AddOverlay(FlexImageOverlay aFlexImageOverlay)
		{
			return FlexImageOverlays.Add(aFlexImageOverlay);
		}

		/// <summary>
		/// Insert an overlay.
		/// </summary>
		/// <param name="aIndex">Index at which to insert.</param>
		/// <param name="aFlexImageOverlay">Overlay to insert.</param>
		public void InsertOverlay(int aIndex, FlexImageOverlay aFlexImageOverlay)
		{
			FlexImageOverlays.Insert(aIndex, aFlexImageOverlay);
		}

		/// <summary>
		/// Remove an overlay by its id value.
		/// </summary>
		/// <param name="sOverlayId">string name of the overlay to remove.</param>
		public void RemoveOverlay(string sOverlayId)
		{
			if (_FlexImageOverlays != null)
			{
				// The id must match an overlay. Otherwise GetOverlay returns null, which
				// CollectionBase rejects with an ArgumentNullException.
				FlexImageOverlay fio = GetOverlay(sOverlayId);
				_FlexImageOverlays.Remove(fio);
			}
		}

		/// <summary>
		/// Remove all overlays.
		/// </summary>
		public void RemoveAllOverlays()
		{
			if (_FlexImageOverlays != null)
			{
				// CollectionBase.Clear runs OnClear/OnClearComplete, not
				// OnRemove/OnRemoveComplete, so the per-item remove handling does not run for
				// cleared overlays.
				_FlexImageOverlays.Clear();
			}
		}

		/// <summary>
		/// Get the full list of overlays in this collection.
		/// </summary>
		/// <returns>Returns a list of all FlexImageOverlays in the collection.</returns>
		public ArrayList GetOverlayList()
		{
			// This is a new list each call. Changing it does not change the collection, and it is
			// empty when there are no overlays.
			ArrayList arRet = new ArrayList();
			if (_FlexImageOverlays != null)
			{
				foreach (FlexImageOverlay fio in _FlexImageOverlays)
				{
					arRet.Add(fio);
				}
			}
			return arRet;
		}

		/// <summary>
		/// Get an overlay by its id value.
		/// </summary>
		/// <param name="sOverlayId">Id of the overlay to find.</param>
		/// <returns>Overlay with a matching id string value.</returns>
		public FlexImageOverlay GetOverlay(string sOverlayId)
		{
			if (_FlexImageOverlays != null)
			{
				foreach(FlexImageOverlay fio in _FlexImageOverlays)
				{
					// The first match wins. Ids are compared as ordinal, case-sensitive strings.
					if (fio.OverlayId == sOverlayId)
					{
						return fio;
					}
				}
			}
			return null;
		}

	/// <summary>
	/// Get an overlay by index value in the overlay collection.
	/// </summary>
	/// <param name="nOverlayIndex">The index of the overlay in the collection.</param>
	/// <returns>Returns the FlexImageOvarly at the given index.</returns>
		public FlexImageOverlay GetOverlay(int nOverlayIndex)
		{
			if (_FlexImageOverlays != null)
			{
				// An index out of range throws from the underlying list.
				return _FlexImageOverlays[nOverlayIndex];
			}
			return null;
		}

		/// <summary>
		/// Get the index of an overlay by its string id.
		/// </summary>
		/// <param name="sOverlayId">String.Value of the overlay's OverlayId property.</param>
		/// <returns>Index of the overlay in the OverlayList.</returns>
		public int GetOverlayIndex(string sOverlayId)
		{
			if (_FlexImageOverlays != null)
			{
				for(int idx=0; idx < _FlexImageOverlays.Count; idx++)
				{
					string sThisId = _FlexImageOverlays[idx].OverlayId;
					if (sOverlayId == sThisId)
					{
						return idx;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Get the OverlayId of an overlay by its index in the overlay list.
		/// </summary>
		/// <param name="nOverlayIndex">Index of the overlay in the OverlayList.</param>
		/// <returns>String.Value of the overlay's OverlayId property.</returns>
		public string GetOverlayId(int nOverlayIndex)
		{
			if (_FlexImageOverlays != null)
			{
				if (nOverlayIndex < _FlexImageOverlays.Count && nOverlayIndex > -1)
				{
					return _FlexImageOverlays[nOverlayIndex].OverlayId;
				}
			}
			// An out-of-range index gives an empty string instead of an exception.
			return "";
		}

		/// <summary>
		/// Handle the mousemove event to figure out which overlay the pointer is over.
		/// </summary>
		/// <param name="sender">Mouse event sender.</param>
		/// <param name="e">Event args.</param>
		private void FlexImage_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// The selection is cleared first, so moving off every overlay leaves it null and a
			// click falls through to the base Click handling.
			fioSelectedOverlay = null;
			
			if (_FlexImageOverlays != null)
			{
				foreach (FlexImageOverlay fio in _FlexImageOverlays)
				{
					// The right and bottom edges are excluded, as in Rectangle.Contains. The first
					// overlay in collection order that matches wins.
					if (e.X >= fio.CurrentBounds.X && e.X < fio.CurrentBounds.X + fio.CurrentBounds.Width &&
						e.Y >= fio.CurrentBounds.Y && e.Y < fio.CurrentBounds.Y + fio.CurrentBounds.Height)
					{
						Cursor = Cursors.Hand;
						fioSelectedOverlay = fio;
						break;
					}
					// This is reached only for overlays the pointer misses. With no overlays the
					// cursor is left as it was.
					Cursor = Cursors.Arrow;
				}
			}
		}

		/// <summary>
		/// Invoke overlayClicked events if appropriate.
		/// </summary>
		/// <param name="e">Event args.</param>
		protected override void OnClick(EventArgs e)
		{
			// The overlay comes from the last MouseMove. A click on an overlay raises
			// OverlayClicked instead of Click, never both.
			if (fioSelectedOverlay != null)
			{
				OnOverlayClicked(new StringEventArgs(fioSelectedOverlay.OverlayId));
			}
			else
			{
				base.OnClick(e);
			}
		}

		/// <summary>
		/// Invoke overlayClicked events if appropriate.
		/// </summary>
		/// <param name="e">Event args.</param>
		protected override void OnDoubleClick(EventArgs e)
		{
			// A double click on an overlay is reported as OverlayClicked, not as DoubleClick.
			if (fioSelectedOverlay != null)
			{
				OnOverlayClicked(new StringEventArgs(fioSelectedOverlay.OverlayId));
			}
			else
			{
				base.OnDoubleClick(e);
			}
		}

		/// <summary>
		/// Zoom the overlays to align with the size of the control.
		/// </summary>
		/// <param name="e">Event Args.</param>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);

			try 
			{

				// While BeginInit/EndInit is open, each resize is recorded as the reference size,
				// and the last size set before EndInit wins. Overlay original sizes are refreshed
				// from their ImageLists at the same time.
				if (initializeDepth > 0)
				{
					originalSize = Size;
					if (_FlexImageOverlays != null)
					{
						foreach( FlexImageOverlay foverlay in _FlexImageOverlays)
						{
							foverlay.SetImageSize(); 
						}
					}


				}
				
				
				// With no reference size recorded, for instance when BeginInit was never called,
				// the zoom stays (1,1) and CurrentBounds are not recomputed on resize.
				if (originalSize.Width > 0 && originalSize.Height > 0)
				{
					// The zoom is the current size over the reference size, per axis. Example:
					// reference 300x200 resized to 450x100 gives (1.5, 0.5), so an overlay at
					// (40,60) sized 16x16 moves to (60,30) and becomes 24x8.
					_ZoomVector.X = (float)Size.Width / (float)originalSize.Width;
					_ZoomVector.Y = (float)Size.Height / (float)originalSize.Height;

					if (_FlexImageOverlays != null)
					{
						foreach (FlexImageOverlay foverlay in _FlexImageOverlays)
						{
							foverlay.TransformOverlay(ZoomFactor, true, true);
						}
					}
				}

				// The buffer is dropped so the next paint creates one at the new size.
				if (bmBaseImage!=null) 
				{
					bmBaseImage.Dispose();
					bmBaseImage = null;
				}
			
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Used to wire up a parent event in the list to set the event of this control.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event args.</param>
		private void _FlexImageOverlays_FlexImageOverlayInsertComplete(object sender, FlexImageOverlayEventArgs e)
		{
			// Only events from this control's own collection wire up overlays.
			if (object.ReferenceEquals(_FlexImageOverlays, sender))
			{
				e.FlexImageOverlay.OverlayLocationChanged += new EventHandler(FlexImageOverlay_OverlayChanged);
				e.FlexImageOverlay.OverlayImageIndexChanged += new EventHandler(FlexImageOverlay_OverlayChanged);
				e.FlexImageOverlay.OverlayImageListChanged += new EventHandler(FlexImageOverlay_OverlayChanged);                   
			}
		}

		/// <summary>
		/// Used to clean up a parent event handled and not needed when removing the overlay.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event Args.</param>
		private void _FlexImageOverlays_FlexImageOverlayBeforeRemoved(object sender, FlexImageOverlayEventArgs e)
		{
			if (object.ReferenceEquals(_FlexImageOverlays, sender))
			{
				// A new delegate still unsubscribes, because delegates compare equal by target and
				// method.
				e.FlexImageOverlay.OverlayLocationChanged -= new EventHandler(FlexImageOverlay_OverlayChanged);
				e.FlexImageOverlay.OverlayImageIndexChanged -= new EventHandler(FlexImageOverlay_OverlayChanged);
				e.FlexImageOverlay.OverlayImageListChanged -= new EventHandler(FlexImageOverlay_OverlayChanged);
			}
		}

		/// <summary>
		/// Invalidate when overlays change.
		/// </summary>
		/// <param name="sender">Overlay.</param>
		/// <param name="e">Event args.</param>
		private void FlexImageOverlay_OverlayChanged(object sender, EventArgs e)
		{
			// Overlays no longer in this collection are ignored.
			if (_FlexImageOverlays.Contains((FlexImageOverlay)sender))
			{
				Invalidate();
			}
		}
	}

	/// <summary>
	/// Overlay class for proper serialization.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(FlexImageOverlayConverter))]
	public class FlexImageOverlay
	{
		ImageList ilOverlays;
		string sOverlayId;
 		/// <summary>
 		/// The owning control is not serialized with the overlay.
 		/// </summary>
 		[NonSerialized] FlexImage parent;

		/// <summary>
		/// This is used when a new item is created without arguments. The ImageList is null and the
		/// bounds are 10x10 at the origin. OverlayList must be set before ImageIndex, because that
		/// setter reads the list.
		/// </summary>
		public FlexImageOverlay()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="ilOverlays">ImageList that the overlay pulls its images from.</param>
		/// <param name="sOverlayId">String Id of the overlay.</param>
		/// <param name="ptPosition">Point representing the top-left corner location of the overlay.</param>
		/// <param name="nImageIndex">int index of the image to use in the overlay's ImageList.</param>
		/// <param name="sMessageId">Message Id that can be resolved in a MessageCatalogU.</param>
		/// <remarks><para>The location point is assumed to be defined for a base image of the intended size, 
		/// and is used to bind the overlay to the displayed/zoomed base image.</para>
		/// <para>Zoom operations alter the CurrentBounds of the overlay, but the OriginalBounds remain the 
		/// same for comparisons the the Zoom ratio.</para>
		/// <para>ClientRectangle in FlexImage will represent the exact co-ordinates of the clickpoint.
		/// These can be compared to the overlay's CurrentBounds to derive if any overlays overlap the
		/// click coordinates.</para></remarks>
		public FlexImageOverlay(ImageList ilOverlays, string sOverlayId, Point ptPosition, int nImageIndex, string sMessageId)
		{
			this.sOverlayId = sOverlayId;
			originalBounds.Location = ptPosition;
			currentBounds.Location = ptPosition;

			this.nImageIndex = nImageIndex;
			this.sMessageId = sMessageId;

			this.ilOverlays = ilOverlays;

			// The overlay takes the list's ImageSize, not the size of the chosen image, and both
			// bounds start equal. Without a list (an overlay the designer saved before one was
			// set) they keep the 10x10 of the parameterless constructor.
			if (this.ilOverlays != null)
			{
				originalBounds.Size = this.ilOverlays.ImageSize;
				currentBounds.Size = this.ilOverlays.ImageSize;
			}
		}

		/// <summary>
		/// Event triggered when a property change, so that parent controls can refresh.
		/// </summary>
		public event EventHandler OverlayLocationChanged;

		/// <summary>
		/// Trigger the event.
		/// </summary>
		/// <param name="e">Event args for the location changed event.</param>
		protected void OnOverlayLocationChanged(EventArgs e)
		{
			if (OverlayLocationChanged != null)
			{
				OverlayLocationChanged(this, e);
			}
		}

		public event EventHandler OverlayImageIndexChanged;
		protected void OnOverlayImageIndexChanged(EventArgs e)
		{
			if (OverlayImageIndexChanged != null)
			{
				OverlayImageIndexChanged(this, e);
			}
		}

		public event EventHandler OverlayImageListChanged;
		protected void OnOverlayImageListChanged(EventArgs e)
		{
			if (OverlayImageListChanged != null)
			{
				OverlayImageListChanged(this, e);
			}
		}

		/// <summary>
		/// Message id.  If not empty, the Toolbar shows this message somewhere.
		/// </summary>
		public string MessageId
		{
			//Get the MessageId.
			get
			{
				return sMessageId;
			}
				//Validate then Set the MessageId.
			set
			{
				if (sMessageId != value)
				{
					sMessageId = value;
				}
			}
		}

		/// <summary>
		/// Id of the overlay for identification and callouts.
		/// </summary>
		public string OverlayId
		{
			//Get the OverlayId.
			get
			{
				return sOverlayId;
			}
				//Set the OverlayId.
			set
			{
				if (sOverlayId != value)
				{
					sOverlayId = value;
				}
			}
		}

		string sMessageId = "";

		/// <summary>
		/// Index of the image to display from the overlay ImageList property.
		/// </summary>
		[RefreshProperties(RefreshProperties.Repaint)]
		[Editor("System.Windows.Forms.Design.ImageIndexEditor,System.Design,Version=1.0.3300.0, Culture=neutral,PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor)), TypeConverter(typeof(System.Windows.Forms.ImageIndexConverter))]
		public int ImageIndex
		{
			//Get the ImageIndex.
			get
			{
				return nImageIndex;
			}
				//Validate then Set the ImageIndex.
			set
			{
				// Values above the image count, and unchanged values, are ignored without raising
				// the event.
				if (value <= ilOverlays.Images.Count && value!=nImageIndex)
				{
					nImageIndex = value;
					OnOverlayImageIndexChanged(new EventArgs());
				}
			}
		}

		int nImageIndex=0;

		/// <summary>
		/// ImageList from which to pull the overlay image.
		/// </summary>
		/// <remarks>Notify parent property allows the display to change as the ImageList changes.</remarks>
		[RefreshProperties(RefreshProperties.Repaint)]
		[NotifyParentProperty(true)]
		public ImageList OverlayList
		{
			//Get the OverlayList.
			get
			{
				return ilOverlays;
			}
				//Validate then Set the OverlayList.
			set
			{
				// A null assignment is ignored, so the list cannot be cleared through this
				// property.
				if (value != null)
				{
					if (value != ilOverlays)
					{
						ilOverlays = value;
						OnOverlayImageListChanged(new EventArgs());
					}
				}
			}
		}

		Rectangle currentBounds = new Rectangle(0,0,10,10);

		/// <summary>
		/// Point in the FlexImageOverlay at which the upper-left hand corner of this overlay lies.
		/// </summary>
		[Browsable(false)]
		public Rectangle CurrentBounds
		{
			//Get the CurrentBounds.
			get
			{
				return currentBounds;
			}
				//No CurrentBounds Set.
		}

		Rectangle originalBounds = new Rectangle(0,0,10,10);

		/// <summary>
		/// Point at which the overlay was inserted in the Overlay list.
		/// </summary>
		[Browsable(false)]
		public Rectangle OriginalBounds
		{
			//Get the OriginalBounds.
			get
			{
				return originalBounds;
			}
				//No OriginalBounds Set.
		}

		/// <exclude/>
		public Point Location
		{
			get
			{
				return originalBounds.Location;
			}
			set
			{
				// Only the original bounds move here. CurrentBounds, used for drawing and hit
				// testing, follow on the next TransformOverlay, that is the next resize or
				// design-time paint.
				if (originalBounds.Location != value)
				{
					originalBounds.Location = value;
					OnOverlayLocationChanged(new EventArgs());
				}
			}
		}

		/// <summary>
		/// Initialize sizes for all the overlays in the parent image.
		/// </summary>
		public void SetImageSize()
		{
			// Without a list, the previous size is kept.
			if (OverlayList != null)
			{
				originalBounds.Size = OverlayList.ImageSize;
			}
		}

		/// <summary>
		/// Zoom the ClientRectangle with the ZoomVector.
		/// </summary>
		/// <param name="aZoomVector">PointF containing the zoom factors on the X and Y axes.</param>
		/// <param name="aZoomLocation">Bool, True to zoom the location of the overlay.</param>
		/// <param name="aZoomSize">Bool, True to zoom the size of the overlay.</param>
		/// <returns>Current rectangle that the overlay occupies.</returns>
		public Rectangle TransformOverlay(PointF aZoomVector, bool aZoomLocation, bool aZoomSize)
		{
			// The size is refreshed from the ImageList first, so a changed ImageSize is picked up
			// before scaling.
			SetImageSize();
			Rectangle rectRet = new Rectangle();

			if (aZoomLocation)
			{
				// The cast truncates. Example: X of 25 at zoom 1.5 gives 37.5, stored as 37.
				rectRet.X = (int)(OriginalBounds.X * aZoomVector.X);
				rectRet.Y = (int)(OriginalBounds.Y * aZoomVector.Y);
			}
			else
			{
				rectRet.X = OriginalBounds.X;
				rectRet.Y = OriginalBounds.Y;
			}
			if (aZoomSize)
			{
				// Example: a width of 16 at zoom 0.5 gives 8. A zoom below 1/16 gives 0.
				rectRet.Width = (int)(OriginalBounds.Width * aZoomVector.X);
				rectRet.Height = (int)(OriginalBounds.Height * aZoomVector.Y);
			}
			else
			{
				rectRet.Width = OriginalBounds.Width;
				rectRet.Height = OriginalBounds.Height;
			}
			currentBounds = rectRet;
			return CurrentBounds;
		}

		/// <summary>
		/// Assign a parent that is a FlexImage.
		/// </summary>
		/// <param name="parent">FlexImage that owns this overlay.</param>
		internal void SetParentInternal(FlexImage parent)
		{
			this.parent = parent;
		}
	}

	/// <summary>
	/// Strongly-typed collection for defining a list of FlexImageOverlays.  Allows for "smart" listener 
	/// assignment.  That is, when overlays are added to a FlexImage collection, that FImage will be registered with the
	/// overlay to update itself when the overlay refreshes. Also raises events that can be used in parent controls
	/// to ensure proper registration.  Use the AddOverlay, InsertOverlay, and RemoveOverlay methods to make sure
	/// that you call the correct event initializers.
	/// </summary>
	[Editor(typeof(CollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
	public class FlexImageOverlayCollection : System.Collections.CollectionBase
	{
		private FlexImage owner;

		public event FlexImageOverlayEventHandler FlexImageOverlayInsertComplete;
		protected void OnFlexImageOverlayInsertComplete(FlexImageOverlayEventArgs e)
		{
			if (FlexImageOverlayInsertComplete != null)
			{
				FlexImageOverlayInsertComplete(this, e);
			}
		}

		public event FlexImageOverlayEventHandler FlexImageOverlayBeforeRemoved;
		protected void OnFlexImageOverlayBeforeRemoved(FlexImageOverlayEventArgs e)
		{
			if (FlexImageOverlayBeforeRemoved != null)
			{
				FlexImageOverlayBeforeRemoved(this, e);
			}
		}

		internal FlexImageOverlayCollection(FlexImage owner)
		{
			if (owner == null) throw new ArgumentNullException("owner");
			this.owner = owner;
		}

		/// <summary>
		/// Indexer.
		/// </summary>
		public FlexImageOverlay this[int index] { get { return (FlexImageOverlay)List[index]; } }
		
		/// <summary>
		/// Validate (don't allow twice) Add.
		/// </summary>
		/// <param name="fio">FlexImageOverlay to add.</param>
		/// <returns>List index of the added item.</returns>
		public int Add(FlexImageOverlay fio)
		{
			// FlexImageOverlay does not override Equals, so this check finds the same instance
			// only.
			if (-1 != List.IndexOf(fio))
			{
				throw new InvalidOperationException("The overlay is already in the list.  Remove it and then re-add it.");
			}
			int ret = List.Add(fio);
			return ret;
		}

	/// <summary>
	/// Insert an overlay into the collection.
	/// </summary>
	/// <param name="index">Index at which to insert the overlay.</param>
	/// <param name="fio">Overlay to insert.</param>
		public void Insert(int index, FlexImageOverlay fio)
		{
			if (-1 != List.IndexOf(fio))
			{
				throw new InvalidOperationException("The overlay is already in the list.  Remove it and then re-add it.");
			}
			// List.Insert also runs OnInsertComplete, so inserted overlays are wired up like added
			// ones.
			List.Insert(index, fio);
		}

		/// <summary>
		/// Does the collection contain an overlay.
		/// </summary>
		/// <param name="fio">FlexImageOverlay to look for.</param>
		/// <returns>True if the overlay is in the list.</returns>
		public bool Contains(FlexImageOverlay fio)
		{
			return (List.Contains(fio));
		}
		
		/// <summary>
        /// Insert event handler.
        /// </summary>
        /// <param name="index">Thue index at which the item was inserted.</param>
        /// <param name="value">Abject added.</param>
		protected override void OnInsertComplete(int index, object value)
		{
			((FlexImageOverlay)value).SetParentInternal(owner);
			// The parent is set before listeners are told, then the owner repaints.
			OnFlexImageOverlayInsertComplete(new FlexImageOverlayEventArgs((FlexImageOverlay)value));
			owner.Invalidate();
		}

		/// <summary>
		/// Before remove event handler.
		/// </summary>
		/// <param name="index">Index of item to be removed.</param>
		/// <param name="value">Item to be removed.</param>
		protected override void OnRemove(int index, object value)
		{
			// Listeners hear of the removal while the item is still in the list, so FlexImage can
			// unhook its handlers before the item leaves.
			OnFlexImageOverlayBeforeRemoved(new FlexImageOverlayEventArgs((FlexImageOverlay)value));
			base.OnRemove(index, value);
		}

		/// <summary>
		/// Remove complete event handler.
		/// </summary>
		/// <remarks>Use this so the owner's parent pointer is in sync with the list.</remarks>
		/// <param name="index">Thte index of the removed item.</param>
		/// <param name="value">The item removed.</param>
		protected override void OnRemoveComplete(int index, object value)
		{
			((FlexImageOverlay)value).SetParentInternal(null);
			owner.Invalidate();
		}

		/// <summary>
		/// Remove an overlay from the collection.
		/// </summary>
		/// <param name="fio">Overlay to remove.</param>
		public void Remove(FlexImageOverlay fio)
		{
			List.Remove(fio);
		}
	}

	/// <summary>
	/// Custom converter for FlexImageOverlay properties.
	/// </summary>
	internal class FlexImageOverlayConverter : TypeConverter
	{
		/// <summary>
		/// Can the parameter type be converted to the destination type.
		/// </summary>
		/// <param name="context">Type descriptor context.</param>
		/// <param name="destType">Type of the desired destination class.</param>
		/// <returns>True if it can be converted.</returns>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
		{
			// An InstanceDescriptor lets the designer write each overlay into InitializeComponent
			// as a constructor call.
			if (destType == typeof(InstanceDescriptor))
			{
				return true;
			}
			return base.CanConvertTo (context, destType);
		}

		/// <summary>
		/// Perfrom the conversion.
		/// </summary>
		/// <param name="context">Type descriptor context.</param>
		/// <param name="culture">CultureInfo.</param>
		/// <param name="value">Actual value.</param>
		/// <param name="destType">Destination type.</param>
		/// <returns>A converted object.</returns>
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
		{
			if (destType == typeof(InstanceDescriptor))
			{
				FlexImageOverlay fio = (FlexImageOverlay)value;

				System.Reflection.ConstructorInfo ci = typeof(FlexImageOverlay).GetConstructor(
					new Type[] {typeof(ImageList), typeof(string), typeof(Point), typeof(int), typeof(string)});
				// The arguments must stay in the order of the five-parameter constructor. The last
				// argument, true, marks the descriptor as complete, so the designer emits only
				// this constructor call. The unzoomed original location is what gets persisted.
				return new InstanceDescriptor(ci,
					new object[] {fio.OverlayList, fio.OverlayId, fio.OriginalBounds.Location, fio.ImageIndex, fio.MessageId},
					true);
			}
			return base.ConvertTo(context, culture, value, destType);
		}
	}

	/// <summary>
	/// Event args for the FlexImageOverlay.
	/// </summary>
	public class FlexImageOverlayEventArgs : EventArgs
	{
		private FlexImageOverlay _FlexImageOverlay;
		public FlexImageOverlayEventArgs(FlexImageOverlay aFlexImageOverlay)
		{
			_FlexImageOverlay = aFlexImageOverlay;
		}
		 
		public FlexImageOverlay FlexImageOverlay
		{
			get
			{
				return _FlexImageOverlay;
			}
		}
	}
}
