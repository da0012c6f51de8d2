/*
 * Draws a curve described by a string as a control, keeping the parsed GraphicsPath cached between
 * paints. The path string, coordinate mode, pen width and pen style setters each call OnResize,
 * which runs InternalRefresh to build a new path and dispose the old one. OnPaint then strokes the
 * cached path with the one shared pen, whose colour follows ForeColor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace de.dordato.winforms
{
	[ToolboxBitmap(typeof(SimpleCurve))]
	public class SimpleCurve : Control, ISupportInitialize
	{
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Nesting count of BeginInit and EndInit calls; EndInit calls PerformInit once it drops
		/// below 1.
		/// </summary>
		private int initializeDepth = 0;

		private string _GraphicsPath = null;
		private bool _AbsoluteCoordinates = false;
		/// <summary>
		/// Built by InternalRefresh and owned by this control; disposed when replaced and in
		/// Dispose.
		/// </summary>
		private GraphicsPath currentGraphicsPath = null;
		/// <summary>
		/// Backs PenWidth and PenStyle; its colour is taken from ForeColor.
		/// </summary>
		private Pen currentPen = new Pen(Color.Black, 3);
		
		#region Constructor & Dispose
		public SimpleCurve() {
			InitializeComponent();

			// This call is necessary to reduce flicker
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint, true);
		}
		
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
				if (null != currentGraphicsPath) {
					currentGraphicsPath.Dispose();
				}
				if (null != currentPen) {
					currentPen.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		
		#region Init-Helper
		private void PerformInit() {
			if (initializeDepth < 1) {
				if (DesignMode) {
				} else {
					// runtime
				}
			}
		}
		void ISupportInitialize.BeginInit() {
			initializeDepth+=1;
		}

		void ISupportInitialize.EndInit() {
			initializeDepth-=1;
			if (initializeDepth < 1) PerformInit();
		}
		#endregion
		
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			// 
			// SimpleCurve
			// 
			this.Name = "SimpleCurve";
		}
		#endregion
		
		#region Properties
		[DefaultValue(null)]
		public string GraphicsPath {
			get {
				return _GraphicsPath;
			}
			set {
				if (value != _GraphicsPath) {
					_GraphicsPath = value;
					// OnResize is called to rebuild the cached path even though the size did not
					// change.
					OnResize(EventArgs.Empty);
				}
			}
		}

		[DefaultValue(false)]
		public bool AbsoluteCoordinates {
			get {
				return _AbsoluteCoordinates;
			}
			set {
				if (value != _AbsoluteCoordinates) {
					_AbsoluteCoordinates = value;
					OnResize(EventArgs.Empty);
				}
			}
		}

		public float PenWidth {
			get {
				return currentPen.Width;
			}
			set {
				if (value != currentPen.Width) {
					currentPen.Width = value;
					OnResize(EventArgs.Empty);
				}
			}
		}

		public DashStyle PenStyle {
			get {
				return currentPen.DashStyle;
			}
			set {
				if (value != currentPen.DashStyle) {
					currentPen.DashStyle = value;
					OnResize(EventArgs.Empty);
				}
			}
		}
		#endregion
		
		#region Event Handlers
		protected override void OnPaint(PaintEventArgs e) {
			// Nothing is drawn while the path string is null or blank.
			if (null != currentGraphicsPath) {
				e.Graphics.DrawPath(currentPen, currentGraphicsPath);
			}
		}

		protected override void OnResize(EventArgs e) {
			InternalRefresh();
			base.OnResize(e);
		}

		protected override void OnForeColorChanged(EventArgs e) {
			currentPen.Color = ForeColor;
			base.OnForeColorChanged(e);
		}
		#endregion
		
		#region Misc.
		private void InternalRefresh() {
			// A null or whitespace-only string clears the cached path instead of parsing it.
			if (null == GraphicsPath || GraphicsPath.Trim() == "") {
				if (null != currentGraphicsPath) {
					currentGraphicsPath.Dispose();
				}
				currentGraphicsPath = null;
			} else {
				// In absolute mode 1 and 1 are passed; otherwise the size is, e.g. 200 and 100 for
				// a 200x100 control.
				System.Drawing.Drawing2D.GraphicsPath newGraphicsPath = GraphicsUtil.CreateGraphicsPathFromString(GraphicsPath, AbsoluteCoordinates ? 1 : Width, AbsoluteCoordinates ? 1 : Height);
				// The new path is built before the old one is disposed, so a parse that throws
				// keeps the previous path.
				if (null != currentGraphicsPath) {
					currentGraphicsPath.Dispose();
				}
				currentGraphicsPath = newGraphicsPath;
			}
		}
		#endregion
	}
}
