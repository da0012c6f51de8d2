/*
 * Lays out a panel's child controls as a vertical stack of rows under a painted caption header,
 * and draws that header and optional dividers between the rows. OnLayout computes one height per
 * row from VerticalConstraints and stores the heights in nHeights, and OnPaint later reads them to
 * place the dividers. Colors resolve in order: an explicit instance color, then a class-wide
 * static color, then the parent's or a system color. Each resolved color is cached in a brush that
 * the change handlers rebuild. Property setters that affect geometry go through PerformInit, which
 * BeginInit/EndInit can hold back so that a batch of changes causes a single layout.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

using de.dordato.util;
using de.dordato.interfaces;

namespace de.dordato.winforms {
	[ToolboxBitmap(typeof(System.Windows.Forms.Panel))]
	public class FlexColumn : System.Windows.Forms.Panel, ISupportStaticDesignProperties, ISupportInitialize {

		private System.ComponentModel.Container components	= null;
		/// <summary>
		/// Set between BeginInit and EndInit; while it is true, PerformInit skips layout, so
		/// designer code that sets many properties ends with one layout at EndInit.
		/// </summary>
		private bool initializing = false;

		// implementations of class properties
		private Font _HeaderFont				= null;
		private bool _StaticColorsEnabled		= true;

		/// <summary>
		/// Color.Empty in any of the four instance color fields means "not set", and the matching
		/// getter then falls back to a design, static or inherited color.
		/// </summary>
		private Color	_BackColor				= Color.Empty;
		private Brush	_BackBrush				= new SolidBrush( Color.LightBlue );
		private Color	_ForeColor				= Color.Empty;
		private Brush	_ForeBrush				= new SolidBrush( Color.Black );
		private Color	_HeaderBackColor		= Color.Empty;
		private Brush	_HeaderBackBrush 		= new SolidBrush( SystemColors.ControlDarkDark );
		private Color	_HeaderForeColor		= Color.Empty;
		private Brush	_HeaderForeBrush 		= new SolidBrush( SystemColors.ControlLightLight );

		/// <summary>
		/// Shared by every FlexColumn; their setters only store the value, so an existing instance
		/// takes up a change only when NotifyStaticDesignPropertyChanged next runs.
		/// </summary>
		private static Color	_StaticBackColor		= SystemColors.Control;
		private static Color	_StaticForeColor		= SystemColors.ControlText;
		private static Color	_StaticHeaderBackColor	= SystemColors.ControlDarkDark;
		private static Color	_StaticHeaderForeColor	= SystemColors.ControlLightLight;

		/// <summary>
		/// Copy of the parent's background kept by parentChanged; it paints around the header box
		/// and the strip under the header.
		/// </summary>
		private Color _ParentBackColor	= SystemColors.Control;
		private Brush _ParentBackBrush 	= new SolidBrush( SystemColors.Control );

		/// <summary>
		/// May exceed the number of child controls; the extra rows still get a share of the height
		/// but hold no control.
		/// </summary>
		private int rowCount = 0;
		private int borderWidth = 0;
		private string verticalConstraints = "";
		private bool _DrawDividers = false;
		/// <summary>
		/// Row heights from the last OnLayout, reused by OnPaint for the dividers; null before the
		/// first layout, and then no dividers are drawn.
		/// </summary>
		private int[] nHeights = null;
		private StringFormat stringFormat = new StringFormat();


		public FlexColumn() {
			SetStyle(ControlStyles.ResizeRedraw, true);
			InitializeComponent();
			((ISupportStaticDesignProperties)this).NotifyStaticDesignPropertyChanged();
		}

		protected override void Dispose( bool	disposing ) {
			if( disposing ) {
				if( _BackBrush != null )
					_BackBrush.Dispose();
				if( _ForeBrush != null )
					_ForeBrush.Dispose();
				if( _HeaderBackBrush != null )
					_HeaderBackBrush.Dispose();
				if( _HeaderForeBrush != null )
					_HeaderForeBrush.Dispose();
				if( _ParentBackBrush != null )
					_ParentBackBrush.Dispose();

				if(components != null)
					components.Dispose();
             }
            base.Dispose(disposing);
		}


		#region ISupportStaticDesignProperties implementations

		/// <summary>
		/// Re-raises the four color change handlers so that every brush is rebuilt from its getter
		/// and picks up the current static colors; with static colors disabled it does nothing and
		/// the brushes keep their colors.
		/// </summary>
		void ISupportStaticDesignProperties.NotifyStaticDesignPropertyChanged() {
			if( StaticColorsEnabled ) {
				OnBackColorChanged( EventArgs.Empty );
				OnForeColorChanged( EventArgs.Empty );
				OnHeaderBackColorChanged( EventArgs.Empty );
				OnHeaderForeColorChanged( EventArgs.Empty );
			}
		}

		/// <summary>
		/// Repeated at handle creation so that static colors set after construction reach this
		/// instance.
		/// </summary>
		protected override void OnCreateControl() {
			base.OnCreateControl();
			((ISupportStaticDesignProperties)this).NotifyStaticDesignPropertyChanged();
		}

		protected override void OnVisibleChanged(EventArgs e) {
			((ISupportStaticDesignProperties)this).NotifyStaticDesignPropertyChanged();
			base.OnVisibleChanged(e);
		}

		#endregion ISupportStaticDesignProperties implementations

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			Size = new System.Drawing.Size(152, 72);
       }

		#endregion

		#region ISupportInitialize implementation

		/// <summary>
		/// Lays out at once unless an initialization batch is open.
		/// </summary>
		private void PerformInit() {
			if( !initializing ) {
				// Any exception from layout is discarded, so bad constraints or geometry leave the
				// children where they were instead of failing the property setter that asked for
				// layout.
				try { PerformLayout(); } catch(Exception) {}/// NOP anything bad is beeing done elsewhere.
			}
		}

		public void BeginInit() {
			initializing = true;
		}
		
		public void EndInit() {
			initializing = false;
			PerformInit();
		}

		#endregion


		[
		Category("Appearance"),
		DefaultValue(null),
		Description("Font for the header text (caption).")
		]
		public Font HeaderFont {
			get { return _HeaderFont; }
			set {
				if( value != _HeaderFont ) {
					
					_HeaderFont = value;

					Invalidate();

					PerformInit();
				}
			}
		}
		protected Font getHeaderFont() {
			// A null HeaderFont means the header uses the control's own Font.
			return ( _HeaderFont == null ) ? Font : _HeaderFont;
		}




		#region Color properties

		[DefaultValue( true )]
		public virtual bool StaticColorsEnabled {
			get { return _StaticColorsEnabled; }
			// Only repaints; the brushes are not rebuilt until the next notify or color change.
			set {
				if( value != _StaticColorsEnabled ) {
					_StaticColorsEnabled = value;
					Invalidate();
				}
			}
		}


		static public Color StaticBackColor {
			get { return _StaticBackColor; }
			set {
				if( value != _StaticBackColor ) {
					_StaticBackColor = value;
				}
			}
		}

		[ Category("Appearance"), DefaultValue(typeof(Color), "Control") ]
		public override Color BackColor {
			get {
				// Fallback when no instance color is set: the design surface shows the system
				// color; at run time the static color wins unless static colors are off or the
				// static color is empty, and then the parent's color is used, or Color.Empty with
				// no parent.
				if(_BackColor == Color.Empty) {
					if ( DesignMode ) return SystemColors.Control;
					else if ( !StaticColorsEnabled || _StaticBackColor == Color.Empty ) return ( Parent != null ? Parent.BackColor : _BackColor );
					else return _StaticBackColor;
				}
				return _BackColor;
			}
			set {
				if( value != _BackColor ) {
					_BackColor = value;
					OnBackColorChanged(EventArgs.Empty);
				}
			}
		}

		virtual protected Brush BackBrush {
			get { return _BackBrush; }
		}

		protected override void OnBackColorChanged(EventArgs e) {
			// The old brush is disposed before it is replaced; the new one is built from the
			// getter, so it reflects any fallback.
			if(_BackBrush != null) _BackBrush.Dispose();
			_BackBrush = new SolidBrush( BackColor );

			base.OnBackColorChanged( e );
		}


		static public Color StaticForeColor {
			get { return _StaticForeColor; }
			set {
				if( value != _StaticForeColor ) {
					_StaticForeColor = value;
				}
			}
		}

		[ Category("Appearance"), DefaultValue(typeof(Color), "ControlText") ]
		public override Color ForeColor {
			get {
				if(_ForeColor == Color.Empty) {
					if ( DesignMode ) return SystemColors.ControlText;
					else if ( !StaticColorsEnabled || _StaticForeColor == Color.Empty ) return ( Parent != null ? Parent.ForeColor : _ForeColor );
					else return _StaticForeColor;
				}
				return _ForeColor;
			}
			set {
				if( value != _ForeColor ) {
					_ForeColor = value;
					OnForeColorChanged(EventArgs.Empty);
				}
			}
		}

    	virtual protected Brush ForeBrush {
			get { return _ForeBrush; }
		}

		protected override void OnForeColorChanged(EventArgs e) {
			if(_ForeBrush != null) _ForeBrush.Dispose();
			_ForeBrush = new SolidBrush( ForeColor );

			base.OnForeColorChanged( e );
		}

		static public Color StaticHeaderBackColor {
			get { return _StaticHeaderBackColor; }
			set {
				if( value != _StaticHeaderBackColor ) {
					_StaticHeaderBackColor = value;
				}
			}
		}

		[ Category("Appearance"), DefaultValue(typeof(Color), "ControlDarkDark") ]
		virtual public Color HeaderBackColor {
			get {
				// Unlike BackColor and ForeColor, the header colors never inherit from the parent
				// and fall back to fixed system colors.
				if(_HeaderBackColor == Color.Empty) {
					if ( DesignMode ) return SystemColors.ControlDarkDark;
					else if ( !StaticColorsEnabled || _StaticHeaderBackColor == Color.Empty ) return SystemColors.ControlDarkDark;
					else return _StaticHeaderBackColor;
				}
				return _HeaderBackColor;
			}
			set {
				if( value != _HeaderBackColor ) {
					_HeaderBackColor = value;
					OnHeaderBackColorChanged( EventArgs.Empty );
				}
			}
		}

		public event EventHandler HeaderBackColorChanged;
		/// <summary>
		/// Raises this class's own event and repaints, because the base control knows nothing about
		/// header colors.
		/// </summary>
		virtual protected void OnHeaderBackColorChanged( EventArgs e ) {
			if(_HeaderBackBrush != null) _HeaderBackBrush.Dispose();
			_HeaderBackBrush = new SolidBrush( HeaderBackColor );

			if( HeaderBackColorChanged != null ) {
				HeaderBackColorChanged(this, e);
			}

			Invalidate();
		}


		static public Color StaticHeaderForeColor {
			get { return _StaticHeaderForeColor; }
			set {
				if( value != _StaticHeaderForeColor ) {
					_StaticHeaderForeColor = value;
				}
			}
		}

		[ Category("Appearance"), DefaultValue(typeof(Color), "ControlLightLight") ]
		virtual public Color HeaderForeColor {
			get {
				if(_HeaderForeColor == Color.Empty) {
					if ( DesignMode ) return SystemColors.ControlLightLight;
					else if ( !StaticColorsEnabled || _StaticHeaderForeColor == Color.Empty ) return SystemColors.ControlLightLight;
					else return _StaticHeaderForeColor;
				}
				return _HeaderForeColor;
			}
			set {
				if( value != _HeaderForeColor ) {
					_HeaderForeColor = value;
					OnHeaderForeColorChanged( EventArgs.Empty );
				}
			}
		}

		public event EventHandler HeaderForeColorChanged;
		virtual protected void OnHeaderForeColorChanged( EventArgs e ) {
			if(_HeaderForeBrush != null) _HeaderForeBrush.Dispose();
			_HeaderForeBrush = new SolidBrush( HeaderForeColor );

			if( HeaderForeColorChanged != null ) {
				HeaderForeColorChanged(this, e);
			}

			Invalidate();
		}

		[ Browsable(false) ]
		virtual public Color ParentBackColor {
			get { return _ParentBackColor; }
		}

		/// <summary>
		/// Shared by the parent-change and parent-back-color-change handlers; with no parent it
		/// uses the system control color.
		/// </summary>
		private void parentChanged() {
			if( Parent == null )
				_ParentBackColor = SystemColors.Control;
			else
				_ParentBackColor = Parent.BackColor;

			if(_ParentBackBrush != null) _ParentBackBrush.Dispose();
			_ParentBackBrush = new SolidBrush( _ParentBackColor );

			Invalidate();
		}


		protected override void OnParentBackColorChanged( EventArgs e ) {
			base.OnParentBackColorChanged(e);
			parentChanged();
		}

		protected override void OnParentChanged( EventArgs e ) {
			base.OnParentChanged(e);
			parentChanged();
		}

		#endregion Color properties




		#region Important UI properties

		/// <summary>
		/// The Text property is the actual caption text in this context. Parent implementation made browsable.
		/// </summary>
		[ Browsable(true) ]
		public override string Text {
			get { return base.Text; }
			set {
				if( value != base.Text ) {
					base.Text = value;
					Invalidate();
				}
			}
		}
		
		#endregion Important UI properties




		/// <summary>
		/// Returns and sets the RowCount of the FlexColumn. The number of child controls does not decide, how many rows there are.
		/// </summary>
		public int RowCount {
			get { return rowCount; }
			set {
				// No equality check, so every assignment triggers a layout.
				rowCount = value;
				PerformInit();
			}
		}

		public int BorderWidth {
			get { return borderWidth; }
			set {
				if( value != borderWidth ) {
					borderWidth = value;
					Invalidate();
					PerformInit();
				}
			}
		}

		public string VerticalConstraints {
			get { return verticalConstraints; }
			set {
				// Passed unchanged to Parsing.GetFieldWidthsFromConstraints on each layout.
				verticalConstraints = value;
				PerformInit();
			}
		}

		[
		Category("Appearance"),
		DefaultValue( false )
		]
		public bool DrawDividers {
			get { return _DrawDividers; }
			set {
				if( value != _DrawDividers ) {
					_DrawDividers = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Sums entries 0 through nIndex inclusive; nIndex -1 gives 0, which is the offset of the
		/// first row.
		/// </summary>
		private int getSum( int[] nArray, int nIndex ) {
			int nSum = 0;
			for( int i = 0; i <= nIndex; i++ ) {
				nSum += nArray[i];
			}
			return nSum;
		}


		public int HeaderHeight {
			// One and a quarter times the header font height, truncated: a font height of 16 gives
			// 20 pixels.
			get { return ((int)(getHeaderFont().Height * 1.25d)); }
		}

		protected override void OnLayout(LayoutEventArgs e) {
			base.OnLayout(e);

			// Space is split among at least as many rows as there are children, with a 6-pixel gap
			// between neighbouring rows.
			int nNumRows = Math.Max(RowCount,Controls.Count);
			int nMaxWidth = Width - 2*BorderWidth;
			// Example: Height 150, HeaderHeight 20, BorderWidth 2, 3 rows gives 150-20-4-12 = 114
			// pixels to split among the rows.
			int nMaxHeight = Height - HeaderHeight - 2*BorderWidth - (nNumRows-1)*6;
			nHeights = Parsing.GetFieldWidthsFromConstraints( nMaxHeight, nNumRows, VerticalConstraints );
			
			for( int i = 0; i < Controls.Count; i++ ) {
				
				int nX = BorderWidth;
				// Row i starts below the header and border, after i gaps and the heights of rows
				// 0..i-1: with heights [30,40], row 1 starts at 20+2+6+30 = 58.
				int nY = HeaderHeight + BorderWidth + i*6 + getSum(nHeights,i-1);
				int nWidth = Width - 2 * BorderWidth;
				int nHeight = nHeights[i];

				Controls[i].SetBounds( nX, nY, nWidth, nHeight );
			}
		}

		protected override void OnTextChanged(EventArgs e) {
			base.OnTextChanged(e);
			Invalidate();
		}

		protected override void OnFontChanged(EventArgs e) {
			base.OnFontChanged(e);
			// HeaderHeight depends on Font when HeaderFont is null, so the rows must be placed
			// again.
			PerformLayout(); // may have changed the header height
		}


		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint( e );

			// TRIMMING
			stringFormat.Trimming = StringTrimming.EllipsisCharacter;
			stringFormat.FormatFlags = StringFormatFlags.NoWrap;

			Rectangle rectHeader	= new Rectangle( 0, 0, Width, HeaderHeight );
			// The height is measured on a fixed sample string rather than on Text, so the
			// caption's vertical position does not change with its contents.
			SizeF captionSize = e.Graphics.MeasureString( "Wg,É", getHeaderFont() );
			// Centred vertically in the header: a header of 20 and a measured height of 14 put the
			// caption at y = 3, inset by BorderWidth on both sides.
			Rectangle rectCaption	= new Rectangle(	BorderWidth,
														rectHeader.Y + (int)Math.Round((rectHeader.Height-captionSize.Height)/2),
														rectHeader.Width - 2* BorderWidth,
														(int)Math.Round(captionSize.Height) );

			FlexControlPaint.DrawBoxHeader ( e.Graphics, rectHeader, HeaderBackColor, _HeaderBackBrush,
				ParentBackColor, _ParentBackBrush );
			e.Graphics.DrawString( Text, getHeaderFont(), _HeaderForeBrush, rectCaption, stringFormat );

			// A 2-pixel strip in the parent's color separates the header from the first row.
			e.Graphics.FillRectangle(	_ParentBackBrush, 0, HeaderHeight, Width, 2 );

			if (DrawDividers && nHeights != null) {
				int nX = BorderWidth;
				int nWidth = Width - 2*BorderWidth;
				for( int i = 1; i < nHeights.Length; i++ ) {
					// (i-1)*2 + i*4 + 1 equals 6i-1, so each divider lies one pixel above the top
					// of row i as OnLayout computes it, inside the gap: with heights [30,40] the
					// first divider is at y 57, and row 1 starts at 58.
					int nY = HeaderHeight+BorderWidth + (i-1)*2 + i*4 + 1 + getSum(nHeights,i-1);
					FlexControlPaint.DrawEtchedLine(e.Graphics, new Point(nX, nY), new Point(nX+nWidth, nY), BackColor);
				}
			}
		}
	}
}
