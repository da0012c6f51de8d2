/*
 * A WinForms control that shows an image through a movable, zoomable view and paints it into a
 * cached bitmap. The bitmap layers are the base image, the animations, named metafile overlays and
 * optional rulers. The view is a centre point (ViewOffset) and a width in image pixels.
 * ReCalculate turns these into a view-to-client matrix and its inverse, then marks the bitmap
 * stale, and OnPaint rebuilds the bitmap only while it is stale. Mouse down, move, up and leave
 * all go through ProcessMouseEvent, which pans, zooms by a dragged rectangle, reports a rectangle
 * or reports a plain click. The choice depends on the context-menu action and MouseMoveEffect. The
 * base image file name and the serialized animations are read from and written to a PmDataView.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Collections.Generic;
using de.dordato.winforms;
using de.dordato.pm.core;
using MF = de.dordato.framework.matrix.MF;

namespace de.dordato.animation
{
	public class AnimatedImage : System.Windows.Forms.UserControl, ISupportInitialize
	{
		/// <summary>
		/// Maps view (image pixel) coordinates to client pixels. The inverse below is kept in step;
		/// both are replaced together by ReCalculate.
		/// </summary>
		protected System.Drawing.Drawing2D.Matrix matrixViewToClient = new System.Drawing.Drawing2D.Matrix();
		protected System.Drawing.Drawing2D.Matrix matrixClientToView = new System.Drawing.Drawing2D.Matrix();

		/// <summary>
		/// Clamped client position of the previous mouse event, used to compute the pan delta in
		/// Move mode.
		/// </summary>
		private int oldXPos = 0;
		private int oldYPos = 0;
		/// <summary>
		/// Button state of the previous event; None→Left marks a press and Left→None marks a
		/// release.
		/// </summary>
		private MouseButtons prevMouseButtons = MouseButtons.None;

		/// <summary>
		/// Client position where the current left-button drag started.
		/// </summary>
		private Point ptMouseDownPos = Point.Empty;
		/// <summary>
		/// Screen rectangle of the XOR selection frame currently on screen; Empty means none is
		/// drawn.
		/// </summary>
		private Rectangle rectPrevSelection = Rectangle.Empty;

		/// <summary>
		/// Undo stack for ZoomOut; each entry stores the view centre in Location and the view
		/// width/height in Size.
		/// </summary>
		private Stack<RectangleF> PrevZoomRectangles = new Stack<RectangleF>();

		public readonly Color SelectionFrameColor = Color.White;
		public readonly FrameStyle SelectionFrameFrameStyle = FrameStyle.Dashed;
		public readonly Dictionary<string, Metafile> WmfOverlays = new Dictionary<string, Metafile>();
		/// <summary>
		/// Keys are either exact overlay keys or regular expressions matched against overlay keys;
		/// the value true hides the overlay.
		/// </summary>
		public readonly Dictionary<string, bool> WmfOverlaysToHide = new Dictionary<string, bool>();

		/// <summary>
		/// When true, the next paint redraws every layer into _Bitmap.
		/// </summary>
		private bool bBitmapInvalid = true;
		private bool _DisplayOverlays = true;
		private System.Drawing.Image _BaseImage = null;
		private System.Drawing.PointF _ViewOffset = new PointF(0,0);
		private float _ViewWidth = 400, _ViewHeight = 300;
		/// <summary>
		/// The ViewWidth setter clamps to [2·Min, 0.5·Max], so with these defaults the width stays
		/// between 20 and 5000.
		/// </summary>
		private float _MaxViewWidth = 10000, _MinViewWidth = 10;
		private List<Animation> _Animations = new List<Animation>();
        private Mouse2DMoveEffectEnum _MouseMoveEffect = Mouse2DMoveEffectEnum.None;
		private Bitmap _Bitmap = null;
		private FlexRuler flexRulerHorizontal = null;
		private FlexRuler flexRulerVertical = null;
		private int _RulerWidth = 24;

		private string _PmDataViewName = "";
		private string _ImageFilePmId = "";
		private string _AnimationPmId = "";
		private IContainer components;
		private ContextMenuStrip contextMenuStripMain;
		private ToolStripComboBox toolStripComboBoxAction;

		/// <summary>
		/// Client-pixel rectangle of an upward zoom drag with a signed height; read by
		/// OnZoomOutByUser.
		/// </summary>
		private RectangleF rectFZoomOutByMouse;
		/// <summary>
		/// Last file name read from the data view; the ImageFilePmId setter compares against it to
		/// detect a changed value.
		/// </summary>
		private string ImageFilename = "";

		public AnimatedImage()
		{
			// With Opaque and AllPaintingInWmPaint the background is not erased, so OnPaint must
			// cover the whole client area, which the cached bitmap does.
			SetStyle(ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			InitializeComponent();

			InitializeGraphics();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The base image and cached bitmap are owned by the control and released only on
			// explicit disposal.
			if( disposing )
			{
				if(components != null)
					components.Dispose();
				if (_BaseImage != null)
					_BaseImage.Dispose();
				if (_Bitmap != null)
					_Bitmap.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.contextMenuStripMain = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripComboBoxAction = new System.Windows.Forms.ToolStripComboBox();
            this.contextMenuStripMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStripMain
            // 
            this.contextMenuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripComboBoxAction});
            this.contextMenuStripMain.Name = "contextMenuStripMain";
            this.contextMenuStripMain.Size = new System.Drawing.Size(182, 29);
            // 
            // toolStripComboBoxAction
            // 
            this.toolStripComboBoxAction.Items.AddRange(new object[] {
            "None",
            "Histogramm"});
            this.toolStripComboBoxAction.Name = "toolStripComboBoxAction";
            this.toolStripComboBoxAction.Size = new System.Drawing.Size(121, 21);
            this.toolStripComboBoxAction.Text = "Aktion";
            // 
            // AnimatedImage
            // 
            this.Name = "AnimatedImage";
            this.Size = new System.Drawing.Size(424, 344);
            this.contextMenuStripMain.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		///  Initiates some graphical parts.
		/// </summary>
		public void InitializeGraphics() {
		}

		/// <summary>
		///  Disposes all GDI+ resources.
		/// </summary>
		public void DeInitializeGraphics() {
		}

        /// <summary>
        /// Rendering is deferred: this only flags the cache and requests a WM_PAINT, so many
        /// changes in a row cost one rebuild.
        /// </summary>
        public void InvalidateBitmap() {
            bBitmapInvalid = true;
            Invalidate();
        }

		/// <summary>
		/// Later layers cover earlier ones: base image or black fill, then animations, then
		/// overlays, then rulers.
		/// </summary>
		private void UpdateBitmap()
		{
            if (bBitmapInvalid)
            {
                // The bitmap is reused while its size matches the client area and recreated after
                // a resize.
                if (_Bitmap == null || _Bitmap.Width != this.ClientSize.Width || _Bitmap.Height != this.ClientSize.Height)
                {
                    if (_Bitmap != null) _Bitmap.Dispose();
                    _Bitmap = new Bitmap(this.ClientSize.Width, this.ClientSize.Height);
                }
                Graphics g = Graphics.FromImage(_Bitmap);

                // Reading BaseImage may trigger the lazy file load.
                if (BaseImage != null)
                {
                    //----------------------- statische Grafiken --------------------
                    Rectangle rect = this.ClientRectangle;

                    // hier wird davon ausgegangen dass alle Fkt. linear sind.
                    Point[] points = new Point[2] { new Point(rect.X, rect.Y), new Point(rect.Right, rect.Bottom) };
                    // Only two corners are mapped, because the transform is just scale plus
                    // translation, so a rectangle stays axis-aligned. E.g. client 400×300,
                    // ViewWidth 400, ViewOffset (200,150) gives s=1 and no shift, so the source
                    // rectangle is (0,0,400,300).
                    matrixClientToView.TransformPoints(points);

                    g.Clear(this.BackColor);
                    g.DrawImage(BaseImage, this.ClientRectangle,
                        new Rectangle(points[0].X, points[0].Y, points[1].X - points[0].X, points[1].Y - points[0].Y),
                        GraphicsUnit.Pixel);
                }
                else
                {
                    g.FillRectangle(Brushes.Black, ClientRectangle);
                }
                
                // Each animation gets both matrices plus the target Graphics and bitmap, so it can
                // place itself in view coordinates.
                lock (_Animations)
                {
                    foreach (Animation animation in Animations)
                    {
                        animation.Draw(BaseImage, MatrixViewToClient, MatrixClientToView, g, _Bitmap);
                    }
                }

                //----------------------- Wmf - Graphics --------------------
                if (DisplayOverlays)
                {
                    try
                    {
                        // An exact entry in WmfOverlaysToHide decides alone. Without one, every
                        // pattern is tried, and the first matching pattern whose value is true
                        // hides the overlay. E.g. key "pump1" with {"pump.*": true} is hidden.
                        foreach (string key in WmfOverlays.Keys)
                        {
                            bool bHideOverlay = false;
                            if (!WmfOverlaysToHide.TryGetValue(key, out bHideOverlay))
                            {
                                foreach (string s in WmfOverlaysToHide.Keys)
                                {
                                    if (Regex.IsMatch(key, s))
                                    {
                                        bHideOverlay = WmfOverlaysToHide[s];
                                        if (bHideOverlay)
                                            break;
                                    }
                                }
                            }
                            if (!bHideOverlay)
                            {
                                Metafile mf = WmfOverlays[key];
                                // The source rectangle is the visible view area in image pixels:
                                // centre minus half the view size, with the view size.
                                g.DrawImage(
                                    mf,
                                    ClientRectangle,
                                    ViewOffset.X - ViewWidth / 2f,
                                    ViewOffset.Y - ViewHeight / 2f,
                                    ViewWidth,
                                    ViewHeight,
                                    GraphicsUnit.Pixel);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception here skips the remaining overlays but the rulers are still
                        // drawn.
                        MF.Services.HandleException(e);
                    }
                }
                
                // Ruler geometry is refreshed on every rebuild so it follows the control size and
                // the view. The horizontal ruler starts at RulerWidth to leave the top-left corner
                // free.
                if (flexRulerHorizontal != null) {
                    flexRulerHorizontal.RulerLocation = new Point(RulerWidth, 0);
                    flexRulerHorizontal.RulerSize = new Size(Width - RulerWidth, RulerWidth);
                    flexRulerHorizontal.UserAreaPixelWidth = Width;
                    flexRulerHorizontal.ViewLength = ViewWidth;
                    flexRulerHorizontal.ViewOffset = ViewOffset.X - ViewWidth / 2f;
                    flexRulerHorizontal.ScaleAligment = FlexRulerScaleAlignment.saTopOrLeft;
                    flexRulerHorizontal.ShowTextMarks = true;
                    flexRulerHorizontal.LineColor = Color.Gray;
                    flexRulerHorizontal.DrawRuler(g);
                }
                if (flexRulerVertical != null) {
                    flexRulerVertical.RulerLocation = new Point(0, RulerWidth);
                    flexRulerVertical.RulerSize = new Size(RulerWidth, Height - RulerWidth);
                    flexRulerVertical.UserAreaPixelWidth = Width;
                    flexRulerVertical.ViewLength = ViewWidth;
                    // The vertical ruler's offset is the top edge of the view, as the horizontal
                    // one uses the left edge.
                    flexRulerVertical.ViewOffset = ViewOffset.Y - ViewHeight / 2f;
                    flexRulerVertical.ScaleAligment = FlexRulerScaleAlignment.saTopOrLeft;
                    flexRulerVertical.ShowTextMarks = true;
                    flexRulerVertical.LineColor = Color.Gray;
                    flexRulerVertical.DrawRuler(g);
                }
                g.Dispose();
                // Cleared only after a complete rebuild.
                bBitmapInvalid = false;
            }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
            UpdateBitmap();
            // The bitmap matches the client size, so it is blitted unscaled.
            e.Graphics.DrawImageUnscaled(_Bitmap, this.ClientRectangle);
        }

		[Browsable(false)]
		public Matrix MatrixViewToClient {
			[DebuggerStepThrough]
			get { return matrixViewToClient; }
		}

		[Browsable(false)]
		public Matrix MatrixClientToView {
			[DebuggerStepThrough]
			get { return matrixClientToView; }
		}

		/// <summary>
		/// Builds client = s·view + (W/2 − s·ViewOffset.X, H/2 − s·ViewOffset.Y), with the scale
		/// applied first because Translate and Scale prepend by default. E.g. 400×300 client,
		/// ViewWidth 200, ViewOffset (100,50) gives s=2 and translation (0,50), so view (100,50)
		/// lands at the client centre (200,150).
		/// </summary>
		public virtual void ReCalculate()
		{
            // A zero-size control is skipped, which avoids dividing by Width, and the old matrices
            // stay.
            if (Width > 0 && Height > 0)
            {
                //  Transformations
                //
                matrixViewToClient = new Matrix();
                float s = this.Width / ViewWidth;
                matrixViewToClient.Translate(this.Width / 2 - s * ViewOffset.X, this.Height / 2 - s * ViewOffset.Y);
                matrixViewToClient.Scale(s, s);

                // Cloned before inverting so the two matrices stay independent.
                matrixClientToView = matrixViewToClient.Clone();
                matrixClientToView.Invert();

                InvalidateBitmap();
            }
		}

		/// <summary>
		/// Drag state machine shared by all mouse overrides. Press and release are detected by
		/// comparing e.Button with the previous event's buttons.
		/// </summary>
		private void ProcessMouseEvent(MouseEventArgs e) {

			bool bSelectionDrawn = false;

			// Clamped to the client area, so a drag that leaves the control ends at its edge.
			Point ptPos = new Point(Math.Max(0, Math.Min(Width - 1, e.X)), Math.Max(0, Math.Min(Height - 1, e.Y)));
			int xMove = ptPos.X - oldXPos;
			int yMove = ptPos.Y - oldYPos;
            // A non-zero action chosen in the context menu takes precedence over MouseMoveEffect.
            if (toolStripComboBoxAction.SelectedIndex > 0)
            {
                if (e.Button == MouseButtons.Left)
                {
                    if (prevMouseButtons == System.Windows.Forms.MouseButtons.None)
                    {
                        ptMouseDownPos = new Point(ptPos.X, ptPos.Y);
					}
					else {
						DrawSelectionFrame(ref bSelectionDrawn, ref ptPos);
					}
				}
				else if (prevMouseButtons == MouseButtons.Left && e.Button == MouseButtons.None) {
					int xLength = ptPos.X - ptMouseDownPos.X;
					int yLength = ptPos.Y - ptMouseDownPos.Y;

					float mouseLength = (float)Math.Sqrt(xLength * xLength + yLength * yLength);
                    // A release within 20 pixels of the press counts as a click. E.g. a (12,16)
                    // drag has length 20 and is a click; (15,16) ≈ 21.9 is a drag.
                    if (mouseLength > 20)
                    {
                        // Both drag corners are converted to view coordinates; the second uses the
                        // unclamped event position.
                        PointF viewPos = GetViewPosFromScreenPos(PointToScreen(ptMouseDownPos));
                        PointF viewPos2 = GetViewPosFromScreenPos(PointToScreen(e.Location));
                        RectangleF rect = new RectangleF(viewPos.X, viewPos.Y, viewPos2.X - viewPos.X, viewPos2.Y - viewPos.Y);
                    }
                    else {
                        OnRegularClick(e);
                    }
				}
			}
            else if (MouseMoveEffect == Mouse2DMoveEffectEnum.None) {
				if (e.Button == MouseButtons.Left) {
                    if (prevMouseButtons == MouseButtons.None)
                    {
						ptMouseDownPos = new Point(ptPos.X, ptPos.Y);
					}
				}
				else if (prevMouseButtons == MouseButtons.Left && e.Button == MouseButtons.None) {
					int xLength = ptPos.X - ptMouseDownPos.X;
					int yLength = ptPos.Y - ptMouseDownPos.Y;

					float mouseLength = (float)Math.Sqrt(xLength * xLength + yLength * yLength);
                    if (mouseLength > 20)
                    {
                        // The rectangle is in client pixels with a signed size, negative when
                        // dragged up or left.
                        OnRectangleSelected(new RectangleEventArgs(new Rectangle(ptMouseDownPos.X, ptMouseDownPos.Y, xLength, yLength)));
					}
					else {
                        OnRegularClick(e);
                    }
                }
			}
			else if (MouseMoveEffect == Mouse2DMoveEffectEnum.Move) {
				if (e.Button == MouseButtons.Left) {
					if (xMove != 0 || yMove != 0) {
						_ViewOffset.X -= (xMove * ViewWidth / this.Width);
						_ViewOffset.Y -= (yMove * ViewWidth / this.Width);
						ReCalculate();
					}
				}
			}
			else {
				if (e.Button == MouseButtons.Left) {
                    if (prevMouseButtons == MouseButtons.None)
                    {
						ptMouseDownPos = new Point(ptPos.X, ptPos.Y);
					}
					else {
						DrawSelectionFrame(ref bSelectionDrawn, ref ptPos);
					}
				}
				else if (prevMouseButtons == MouseButtons.Left && e.Button == MouseButtons.None) {
					int xLength = ptPos.X - ptMouseDownPos.X;
					int yLength = ptPos.Y - ptMouseDownPos.Y;

					float mouseLength = (float)Math.Sqrt(xLength * xLength + yLength * yLength);
                    if (mouseLength > 20)
                    {
                        // A downward drag zooms into the dragged area; an upward drag zooms out.
                        if (MouseMoveEffect == Mouse2DMoveEffectEnum.Zoom)
                        {
                            if (ptPos.Y > ptMouseDownPos.Y)
                            {
                                PointF ptViewPos = GetViewPosFromScreenPos(PointToScreen(new Point(ptMouseDownPos.X, ptMouseDownPos.Y)));
                                // The origin is the view position of the press point, and the
                                // pixel lengths are converted to view units with the current
                                // view/pixel ratio.
                                RectangleF newF = new RectangleF(ptViewPos.X, ptViewPos.Y, _ViewWidth * Math.Abs(xLength) / this.Width, _ViewHeight * Math.Abs(yLength) / this.Height);
                                SetZoomRect(newF);

                                OnZoomSetByUser(EventArgs.Empty);
                                rectPrevSelection = Rectangle.Empty;
                            }
                            else if (e.Y < ptMouseDownPos.Y)
                            {
                                // Stored in client pixels with a negative height; OnZoomOutByUser
                                // uses that height to choose a full reset.
                                rectFZoomOutByMouse = new RectangleF(ptMouseDownPos.X, ptMouseDownPos.Y, xLength, yLength);
                                OnZoomOutByUser(EventArgs.Empty);
                                rectPrevSelection = Rectangle.Empty;
                            }
                        }
					}
					else {
                        OnRegularClick(e);
                    }
				}
			}
			// Saved after processing so the next event sees this one as its predecessor.
			oldXPos = ptPos.X;
			oldYPos = ptPos.Y;
			prevMouseButtons = e.Button;
			// Any event that did not draw a frame erases a leftover one; redrawing the same XOR
			// frame restores the screen.
			if (!bSelectionDrawn) {
				if (rectPrevSelection != Rectangle.Empty) {
					ControlPaint.DrawReversibleFrame(rectPrevSelection, SelectionFrameColor, SelectionFrameFrameStyle);
					rectPrevSelection = Rectangle.Empty;
				}
			}
		}

		/// <summary>
		/// Draws a rubber-band frame directly on screen with XOR. The old frame is erased first,
		/// then the new one is drawn in screen coordinates, normalised so its size is non-negative
		/// whatever the drag direction.
		/// </summary>
		private void DrawSelectionFrame(ref bool bSelectionDrawn, ref Point ptMousePos) {
			int xLength = ptMousePos.X - ptMouseDownPos.X;
			int yLength = ptMousePos.Y - ptMouseDownPos.Y;
			// Ziehen mit Left-Button: Neue Selection wird aufgezogen.

			// beim Streichen des alten Rechtecks tritt derselbe Effekt wie bei LineTo auf.
			if (rectPrevSelection != Rectangle.Empty) {
				ControlPaint.DrawReversibleFrame(rectPrevSelection, SelectionFrameColor, SelectionFrameFrameStyle);
			}
			// Without a parent form nothing is drawn and the frame state is cleared.
			if (ParentForm == null) {
				rectPrevSelection = Rectangle.Empty;
				bSelectionDrawn = false;
			}
			else {
				rectPrevSelection = 
					new Rectangle(
					this.PointToScreen(
					new Point(
					Math.Min(ptMouseDownPos.X, ptMousePos.X),
					Math.Min(ptMouseDownPos.Y, ptMousePos.Y))),
					new Size(Math.Abs(xLength), Math.Abs(yLength))
					);
				ControlPaint.DrawReversibleFrame(rectPrevSelection, SelectionFrameColor, SelectionFrameFrameStyle);
				bSelectionDrawn = true;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove (e);
			ProcessMouseEvent(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);
			ProcessMouseEvent(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
            base.OnMouseUp(e);
			ProcessMouseEvent(e);
		}

		protected override void OnBackColorChanged(EventArgs e) {
                InvalidateBitmap();
			base.OnBackColorChanged (e);
		}

		protected override void OnBackgroundImageChanged(EventArgs e) {
                InvalidateBitmap();
			base.OnBackgroundImageChanged (e);
		}

		/// <summary>
		/// Sends one more event with the real button state and the clamped pointer position, so an
		/// ongoing drag is evaluated at the edge.
		/// </summary>
		protected override void OnMouseLeave(EventArgs e) {
			base.OnMouseLeave (e);
			Point mousePos = this.PointToClient(Control.MousePosition);
			ProcessMouseEvent(new MouseEventArgs(Control.MouseButtons, 1, mousePos.X, mousePos.Y, 0));
		}

		protected override void OnResize(EventArgs e) {
			base.OnResize (e);
			// Keeps the view aspect equal to the control aspect. E.g. ViewWidth 400 on 400×300
			// gives ViewHeight 300.
			this._ViewHeight = this._ViewWidth * this.Height / this.Width;
			ReCalculate();
		}

        /// <summary>
        /// Returns a new EMF+ dual metafile that uses this control's device context as reference;
        /// the control is created first so a Graphics can be obtained.
        /// </summary>
        public Metafile CreateWmf()
        {
            if (!Created)
                CreateControl();
            Graphics g = CreateGraphics();
            IntPtr dc = g.GetHdc();
            Metafile mf = new Metafile(dc, EmfType.EmfPlusDual);
            g.ReleaseHdc(dc);
            g.Dispose();
			return mf;
		}

		[DefaultValue(true)]
		public bool DisplayOverlays
        {
            [DebuggerStepThrough]
            get
            {
                return _DisplayOverlays;
            }
            set
            {
                // Only a real change triggers a rebuild.
                if (value != this._DisplayOverlays)
                {
                    this._DisplayOverlays = value;
                    InvalidateBitmap();
                }
            }
        }

        [DefaultValue(typeof(Image), null)]
        [Description("Base image.")]
        [Browsable(false)]
        public Image BaseImage
        {
            // Loaded lazily. The file name is value 0 of ImageFilePmId in the data view, and
            // relative names are resolved against the application directory.
            get
            {
                if (_BaseImage == null)
                {
                    try
                    {
                        // Recorded before loading so the ImageFilePmId setter can detect a later
                        // change of the stored name.
                        ImageFilename = this.PmDataView.GetValue(ImageFilePmId, 0);
                        string absoluteFilename = ImageFilename;
                        if (!System.IO.Path.IsPathRooted(ImageFilename))
                            absoluteFilename = System.IO.Path.Combine(MF.Services.ApplicationDir.FullName, ImageFilename);
                        _BaseImage = Image.FromFile(absoluteFilename);
                    }
                    catch { }
                }
                return _BaseImage;
            }
        }

        /// <summary>
        /// Calculates appropriate zoom level and positions the center of the current view at the center of the image.
        /// </summary>
        public virtual void ZoomFill(float fillGrade)
        {
            RectangleF imageRect;
            if (BaseImage != null)
            {
                imageRect = new RectangleF(0, 0, BaseImage.Width, BaseImage.Height);
            }
            else
            {
                imageRect = new RectangleF(0, 0, ClientRectangle.Width, ClientRectangle.Height);
            }
            // The width is chosen so that both image width and image height fit, then divided by
            // fillGrade. E.g. image 800×600 on a 400×200 control: max(800, 600·2=1200)=1200;
            // fillGrade 0.9 gives ≈1333, still subject to the setter's clamp.
            ViewWidth = Math.Max(imageRect.Width, imageRect.Height * Width/Height) / fillGrade;

            ViewOffset = new PointF(imageRect.X + imageRect.Width / 2f, imageRect.Y + imageRect.Height / 2f);
        }

        public void ZoomIn()
        {
            // Three calls roughly halve the width (0.794³ ≈ 0.5).
            ViewWidth = (float)(0.794f * ViewWidth);
        }


        public void ZoomOut()
        {
            if (BaseImage != null)
            {
                // A stored view is restored first; the offset field is set directly because the
                // ViewWidth setter recalculates with it.
                if (PrevZoomRectangles.Count > 0)
                {
                    RectangleF rect = PrevZoomRectangles.Pop();
                    _ViewOffset = rect.Location;
                    ViewWidth = rect.Width;
                }
                else
                {
                    // Otherwise the width grows to at least the image height scaled to the control
                    // aspect and the view is centred. E.g. image height 600 on 400×300 gives 800;
                    // integer arithmetic truncates.
                    float width = Math.Max(ViewWidth, (float)(this.BaseImage.Height * this.Width / this.Height));
                    ViewWidth = width;
                    ViewOffset = new PointF(BaseImage.Width / 2, BaseImage.Height / 2);
                }
            }
            else
            {
                // Without a base image only a repaint is requested.
                this.InvalidateBitmap();
            }
        }

        /// <summary>
        /// Saves the current view for ZoomOut, then widens the rectangle around its centre to the
        /// control aspect; a rectangle wider than that keeps its width, and the height follows.
        /// E.g. view 400×300 and rect 100×150: newWidth 200, X moves left by 50, and the centre
        /// becomes (X+100, Y+75).
        /// </summary>
        public void SetZoomRect(RectangleF rectF)
        {
            PrevZoomRectangles.Push(new RectangleF(ViewOffset, new SizeF(ViewWidth, ViewHeight)));
            float newWidth = rectF.Height * _ViewWidth / _ViewHeight;
            if (rectF.Width < newWidth) {
                rectF.X -= (newWidth - rectF.Width) / 2;
                rectF.Width = newWidth;
            }
            _ViewOffset = new PointF(rectF.X + rectF.Width / 2, rectF.Y + rectF.Height / 2);
            ViewWidth = rectF.Width;
        }

        #region Events

        public event EventHandler ZoomSetByUser;
        protected virtual void OnZoomSetByUser(EventArgs e)
        {
            // Raised only when someone subscribed.
            if (ZoomSetByUser != null) ZoomSetByUser(this, e);
        }

        public event EventHandler ZoomOutByUser;
        /// <summary>
        /// Subscribers replace the built-in zoom-out entirely.
        /// </summary>
        protected virtual void OnZoomOutByUser(EventArgs e)
        {
            if (ZoomOutByUser != null)
            {
                ZoomOutByUser(this, e);
            }
            else
            {
                // Default handling: an upward drag longer than half the client height resets to
                // the full image width and clears the undo stack. E.g. client height 300 and a
                // 160-pixel drag gives −160 < −150, so the view resets.
                if (rectFZoomOutByMouse.Height < -0.5f * ClientSize.Height)
                {
                    if (BaseImage != null)
                    {
                        ViewWidth = BaseImage.Width;
                    }
                    PrevZoomRectangles.Clear();
                }
                ZoomOut();
            }
        }

        public event MouseEventHandler RegularClick;
        protected virtual void OnRegularClick(MouseEventArgs e)
        {
            WinFormUtils.FireEventSynchronized(RegularClick, this, e);
        }

        /// <summary>
        /// Carries the client-pixel rectangle of a completed drag; width and height may be
        /// negative.
        /// </summary>
        public class RectangleEventArgs : EventArgs
        {
            public readonly Rectangle Rectangle;
            public RectangleEventArgs(Rectangle rectangle) {
                Rectangle = rectangle;
            }
        }
        public event EventHandler<RectangleEventArgs> RectangleSelected;
        protected virtual void OnRectangleSelected(RectangleEventArgs e)
        {
            WinFormUtils.FireEventSynchronized(RectangleSelected, this, e);
        }

        #endregion

		#region 2D Transformation

        [Browsable(false)]
		public PointF ViewOffset {
			[DebuggerStepThrough]
			get { return _ViewOffset; }
            set
            {
                // Recalculates only on a real change.
                if (_ViewOffset != value)
                {
                    _ViewOffset = value;
                    ReCalculate();
                }
            }
		}

        [Browsable(false)]
		public float ViewWidth {
			[DebuggerStepThrough]
			get { return _ViewWidth; }
            set
            {
                // Clamped to [2·MinViewWidth, 0.5·MaxViewWidth]. ViewHeight follows the control
                // aspect, and ReCalculate runs even when the width is unchanged.
                float newWidth = Math.Max(MinViewWidth * 2, Math.Min(MaxViewWidth * 0.5f, value));
                if (_ViewWidth != newWidth) {
                    _ViewWidth = newWidth;
                    _ViewHeight = _ViewWidth * this.Height / this.Width;
                }
                ReCalculate();
            }
		}

		[Browsable(false)]
		public float ViewHeight {
			[DebuggerStepThrough]
			get { return _ViewHeight; }
		}

		public float MaxViewWidth {
			[DebuggerStepThrough]
			get { return _MaxViewWidth; }
            // Changing a limit does not re-clamp the current ViewWidth; the clamp applies at the
            // next assignment.
            set
            {
                if (_MaxViewWidth != value)
                {
                    _MaxViewWidth = value;
                    ReCalculate();
                }
            }
		}

		public float MinViewWidth {
			[DebuggerStepThrough]
			get { return _MinViewWidth; }
            set
            {
                if (_MinViewWidth != value)
                {
                    _MinViewWidth = value;
                    ReCalculate();
                }
            }
		}

		/// <summary>
		/// Screen → client via the control, then client → view via the inverse matrix.
		/// </summary>
		public PointF GetViewPosFromScreenPos(Point screenPos) {
			Point clientPos = this.PointToClient(screenPos);
			PointF[] points = new PointF[1] { new PointF(clientPos.X, clientPos.Y) };
			matrixClientToView.TransformPoints(points);
			return points[0];
		}

		public Point GetClientPosFromViewPos(PointF viewPos) {
			PointF[] points = new PointF[1] { viewPos };
			matrixViewToClient.TransformPoints(points);
			// Casting truncates toward zero.
			Point pt = new Point((int)points[0].X, (int)points[0].Y);
			return pt;
		}
		#endregion

		#region Animation

        [Browsable(false)]
        public Animation[] Animations
        {
            // Returns a copy, so callers can iterate while the list changes; changes go through
            // the methods below, which repaint.
            get { return _Animations.ToArray(); }
        }

        public virtual void ClearAnimations()
        {
            _Animations.Clear();
            InvalidateBitmap();
        }

        public virtual void AddAnimation(Animation animation)
        {
            _Animations.Add(animation);
            InvalidateBitmap();
        }

        public virtual void RemoveAnimationAt(int index)
        {
            _Animations.RemoveAt(index);
            InvalidateBitmap();
        }

		public Mouse2DMoveEffectEnum MouseMoveEffect {
			[DebuggerStepThrough]
			get { return _MouseMoveEffect; }
			// Takes effect from the next mouse event; no repaint is needed.
			set { _MouseMoveEffect = value; }
		}

		public enum Mouse2DMoveEffectEnum {
			None,
			Move,
			Zoom
		};
		#endregion

        [DefaultValue(null)]
        public bool RulerHorizontal {
			[DebuggerStepThrough]
			get { return flexRulerHorizontal != null; }
			set { 
				// A ruler object exists only while shown; null means hidden.
				if (value && flexRulerHorizontal == null) {
					flexRulerHorizontal = new FlexRuler();
					flexRulerHorizontal.IsVertical = false;
                    InvalidateBitmap();
				}
				else if (!value && flexRulerHorizontal != null) {
					flexRulerHorizontal = null;
                    InvalidateBitmap();
				}
			}
		}

        [DefaultValue(null)]
        public bool RulerVertical  {
			[DebuggerStepThrough]
			get { return flexRulerVertical != null; }
			set { 
				if (value && flexRulerVertical == null) {
					flexRulerVertical = new FlexRuler();
					flexRulerVertical.IsVertical = true;
                    InvalidateBitmap();
				}
				else if (!value && flexRulerVertical != null) {
					flexRulerVertical = null;
                    InvalidateBitmap();
                }
			}
		}

        [DefaultValue(24)]
        public int RulerWidth
        {
            [DebuggerStepThrough]
            get
            {
                return _RulerWidth;
            }
            set
            {
                if (value != _RulerWidth)
                {
                    _RulerWidth = value;
                    InvalidateBitmap();
                }
            }
        }

        #region Properties and Serialization according to PlantModel

        [Description("The symbolic name of the PmDataView to be used.")]
        public string PmDataViewName
        {
            get
            {
                return _PmDataViewName;
            }
            set
            {
                // Null is stored as an empty string; changing the name does not reload the image.
                if (value == null)
                {
                    value = "";
                }
                if (!value.Equals(_PmDataViewName))
                {
                    _PmDataViewName = value;
                }
            }
        }

        private PmDataView PmDataView
        {
            get
            {
                // Looked up by name on every access.
                PmDataView view = PmDataViewName == null
                        ? null
                        : PmDataView.GetPmDataViewByName(PmDataViewName);
                return view;
            }
        }

        [Description("The PM identifier for the base node.")]
        public string ImageFilePmId
        {
            get
            {
                return _ImageFilePmId;
            }
            set
            {
                // A new id drops the cached image. Reassigning the same id forces a reload when
                // the data view now holds a different file name than the one last loaded.
                if (value == null)
                {
                    value = "";
                }
                if (!value.Equals(_ImageFilePmId))
                {
                    _ImageFilePmId = value;
                    _BaseImage = null;
                    InvalidateBitmap();
                }
                else if (_ImageFilePmId != "" && this.ImageFilename != this.PmDataView.GetValue(ImageFilePmId, 0))
                {
                    _BaseImage = null;
                    InvalidateBitmap();
                }
            }
        }

        [Description("The PM identifier for the base node.")]
        public string AnimationPmId
        {
            get
            {
                return _AnimationPmId;
            }
            set
            {
                if (value == null)
                {
                    value = "";
                }
                if (!value.Equals(_AnimationPmId))
                {
                    _AnimationPmId = value;
                }
            }
        }


        /// <summary>
        /// Rebuilds the animation list from the data view. Each selector entry's "[selector].Data"
        /// text is parsed by Animation.CreateInstance, and empty texts are skipped. An exception
        /// stops the loop, but animations added before it stay.
        /// </summary>
        public void ReadFromPm()
        {
            ClearAnimations();
            try
            {
                PmSelectorHelper probGrp = this.PmDataView.SelHlp[this.AnimationPmId];
                foreach (string selectorValue in probGrp.SelectorValues)
                {
                    string animData = this.PmDataView.GetValue(AnimationPmId + "[" + selectorValue + "].Data", 0);
                    if (animData != "")
                    {
                        StringReader sr = new StringReader(animData);
                        Animation newAnim =
                                Animation.CreateInstance(sr);
                        AddAnimation(newAnim);
                    }
                }
            }
            catch (Exception e)
            {
                MF.Services.HandleException(e);
            }
            InvalidateBitmap();
        }

        /// <summary>
        /// Writes only when needed. Everything is rewritten if the entry count differs or any
        /// serialized animation differs from the stored text at the same position.
        /// </summary>
        public void WriteToPm()
        {
            try
            {
                PmSelectorHelper probGroup = this.PmDataView.SelHlp[this.AnimationPmId];
                if (probGroup.SelectorValues.Length != Animations.Length)
                {
                    DeleteSerializeAndSave(probGroup);
                }
                else
                {
                    int i = 0;
                    bool saveIt = false;
                    foreach (Animation anim in Animations)
                    {
                        StringWriter animData = new StringWriter();
                        anim.Serialize(animData);
                        string gesData = PmDataView.GetValue(AnimationPmId + "[" + probGroup.SelectorValues[i] + "].Data", 0);
                        if (animData.ToString() != gesData)
                        {
                            saveIt = true;
                        }
                        ++i;
                    }
                    if (saveIt)
                    {
                        DeleteSerializeAndSave(probGroup);
                    }
                }
            }
            catch (Exception e)
            {
                MF.Services.HandleException(e);
            }

        }

        /// <summary>
        /// Removes all entries by always removing the first, then adds one new entry per animation
        /// in list order, so the stored order follows the list.
        /// </summary>
        private void DeleteSerializeAndSave(PmSelectorHelper selHlp)
        {
            while (selHlp.Count > 0)
            {
                selHlp.Remove(selHlp.SelectorValues[0]);
            }
            foreach (Animation anim in Animations)
            {
                StringWriter animData = new StringWriter();
                anim.Serialize(animData);
                string newSel = selHlp.Add();
                this.PmDataView.SetValue(AnimationPmId + "[" + newSel + "].Data", 0, animData.ToString());
            }
        }

		#endregion

		#region ISupportInitialize
		/// <summary>
		/// Nesting depth of BeginInit/EndInit pairs; PerformInit runs only when the outermost
		/// EndInit brings it below 1.
		/// </summary>
		protected int initializeDepth = 0;
		protected virtual void PerformInit() {
			if (initializeDepth < 1) {
			}
		}

		public void BeginInit() {
			initializeDepth++;
		}

		public void EndInit() {
			initializeDepth--;
			if (initializeDepth < 1) {
				PerformInit();
			}
		}
		#endregion
    }
}
