/*
 * Provides two WinForms helpers. FlexResize is an extender component that records each eligible
 * control's bounds when the host's EndInit runs. On every size change of ParentForm, it rescales
 * those bounds by the ratio of the form's current size to the size captured then, and controls can
 * opt out through the AutoScale extender property. FlexRuler draws a ruler scale whose tick
 * spacing follows ViewLength, UserAreaPixelWidth and ViewOffset. It draws either into a caller's
 * Graphics through DrawRuler or into a cached bitmap read from RulerBitmap, and any setter that
 * changes a value invalidates that cache so the next read redraws.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using de.dordato.util;

namespace de.dordato.winforms
{
	/// <summary>
	/// Only controls that pass IsAutoScalableType are tracked. ParentForm must be assigned before
	/// the final EndInit, because PerformInit captures the controls and subscribes to SizeChanged
	/// only then.
	/// </summary>
	[ToolboxItem(true),
	ToolboxBitmap(typeof(de.dordato.winforms.FlexResize)),
	ProvideProperty("AutoScale", typeof(System.Windows.Forms.Control))
	]
	public class FlexResize : System.ComponentModel.Component, System.ComponentModel.IExtenderProvider, System.ComponentModel.ISupportInitialize
	{
		private System.ComponentModel.Container components = null;
		private int initializeDepth = 0;

		/// <summary>
		/// Controls whose AutoScale was set to false. They may still have recorded bounds, but the
		/// resize handler skips them.
		/// </summary>
		ArrayList alNonAutoScaleControls = new ArrayList();
		private Control _ParentForm = null;

		/// <summary>
		/// Cleared at the end of each constructor; while it is true, neither PerformInit nor the
		/// resize handler captures originalSize.
		/// </summary>
		bool bConstructionInProgress = true;
		/// <summary>
		/// Form size that the recorded bounds belong to. It stays Empty until PerformInit or the
		/// first resize captures it, and a zero width or height disables rescaling.
		/// </summary>
		Size originalSize = Size.Empty;

		/// <summary>
		/// Maps each tracked control to its Rectangle bounds at originalSize. AddControlToHashtable
		/// writes an entry once, and only UpdateControl overwrites it.
		/// </summary>
		Hashtable htOriginalControlBounds = new Hashtable();
		/// <summary>
		/// Original TabControl.ItemSize per tracked tab control, scaled together with its bounds.
		/// </summary>
		Dictionary<TabControl, Size> dictOriginalTabControlItemSizes = new Dictionary<TabControl, Size>();

		public FlexResize(System.ComponentModel.IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			InitializeComponent();

			bConstructionInProgress = false;
		}

		public FlexResize()
		{
			///
			/// This call is required by the Windows.Forms Component Designer.
			///
			InitializeComponent();
			bConstructionInProgress = false;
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

		#region ISupportInitialize Interface
		/// <summary>
		/// Does its work only once the outermost EndInit has balanced every BeginInit. Outside
		/// design mode, it captures the form size and the starting bounds of all the form's
		/// controls. The SizeChanged subscription is made in design mode as well, but there the
		/// handler scales nothing.
		/// </summary>
		private void PerformInit()
		{
			if (initializeDepth < 1)
			{
				if (_ParentForm != null)
				{
					if (!this.DesignMode)
					{
						if (!bConstructionInProgress)
						{
							originalSize = ParentForm.Size;
						}
						foreach (Control control in WinFormUtils.GetAllControls(ParentForm))
						{
							AddControlToHashtable(control);
						}
					}
					ParentForm.SizeChanged += new EventHandler(ParentForm_SizeChanged);
				}
			}
		}

		void ISupportInitialize.BeginInit()
		{
			initializeDepth++;
		}

		/// <summary>
		/// Calls may nest. Only the EndInit that brings the depth back below 1 runs PerformInit.
		/// </summary>
		void ISupportInitialize.EndInit()
		{
			initializeDepth--;
			if (initializeDepth < 1)
			{
				PerformInit();
			}
		}

		#endregion
		#region IExtenderProvider Interface
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		/// <summary>
		/// Offers AutoScale on every Control except TabPage, in line with IsAutoScalableType, which
		/// never accepts tab pages.
		/// </summary>
		bool IExtenderProvider.CanExtend(object extendee)
		{
			if (extendee is TabPage)
			{
				return false;
			}

			if (extendee is Control)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// A control counts as auto-scaled unless it is in alNonAutoScaleControls, so a control
		/// never configured reports true.
		/// </summary>
		[DefaultValue(true)]
		public bool GetAutoScale(Control control)
		{
			return !alNonAutoScaleControls.Contains(control);
		}

		/// <summary>
		/// Keeps the exclusion list free of duplicates. Enabling also records the control's current
		/// bounds if it is eligible and not yet recorded. Disabling leaves recorded bounds in
		/// place, and the resize handler skips them.
		/// </summary>
		[DefaultValue(true)]
		public void SetAutoScale(Control control, bool value)
		{
			if (value && alNonAutoScaleControls.Contains(control))
			{
				alNonAutoScaleControls.Remove(control);
			}
			else if (!value && !alNonAutoScaleControls.Contains(control))
			{
				alNonAutoScaleControls.Add(control);
			}
			if (value)
			{
				AddControlToHashtable(control);
			}
		}

		/// <summary>
		/// A control qualifies only if it is not a TabPage, and it and each ancestor below
		/// ParentForm are anchored exactly Top|Left and not docked, with no FlexPanel or
		/// PropertyGrid between it and ParentForm. For example, a button anchored Top|Left inside a
		/// panel anchored Top|Left|Right is rejected because of the panel's anchor. Null returns
		/// false.
		/// </summary>
		private bool IsAutoScalableType(Control control)
		{
			if (control != null)
			{
				if (control is TabPage)
				{
					return false;
				}
				Control parent = control;
				while (true)
				{
					if (parent.Anchor != (AnchorStyles.Top | AnchorStyles.Left))
					{
						return false;
					}
					if (parent.Dock != DockStyle.None)
					{
						return false;
					}
					parent = parent.Parent;
					// The walk ends at ParentForm or at a control without a parent, so
					// ParentForm's own anchor and dock are never checked.
					if (parent != null && parent != ParentForm)
					{
						if (parent is FlexPanel)
						{
							return false;
						}
						else if (parent is PropertyGrid)
						{
							return false;
						}
					}
					else
					{
						break;
					}
				}
				return true;
			}
			return false;
		}

		public Control ParentForm
		{
			get
			{
				return _ParentForm;
			}
			set
			{
				if (!Object.Equals(value, _ParentForm))
				{
					_ParentForm = value;
				}
			}
		}

		/// <summary>
		/// Bounds are stored only the first time, so later calls keep the rectangle from the start.
		/// The TabControl item size, however, is overwritten on every call.
		/// </summary>
		private void AddControlToHashtable(Control control)
		{
			if (IsAutoScalableType(control))
			{
				if (!htOriginalControlBounds.ContainsKey(control))
				{
					htOriginalControlBounds[control] = control.Bounds;
				}
				TabControl tabControl = control as TabControl;
				if (tabControl != null)
				{
					dictOriginalTabControlItemSizes[tabControl] = tabControl.ItemSize;
				}
			}
		}

		/// <summary>
		/// Takes the current bounds of the control and its descendants as new reference values, but
		/// only for controls already recorded; unrecorded ones are not added. The bounds are stored
		/// as if measured at originalSize, so the next rescale multiplies them by the current size
		/// ratio.
		/// </summary>
		public void UpdateControl(Control control)
		{
			if (IsAutoScalableType(control))
			{
				if (htOriginalControlBounds.ContainsKey(control))
				{
					htOriginalControlBounds[control] = control.Bounds;
				}
			}
			Control[] arrChildControls = WinFormUtils.GetAllControls(control);
			foreach (Control childControl in arrChildControls)
			{
				if (IsAutoScalableType(childControl))
				{
					if (htOriginalControlBounds.ContainsKey(childControl))
					{
						htOriginalControlBounds[childControl] = childControl.Bounds;
					}
				}
			}
		}

		bool _Enabled = true;
		/// <summary>
		/// Re-enabling rescales at once by calling the resize handler directly, so size changes
		/// made while disabled are applied. Disabling leaves the controls where they are.
		/// </summary>
		[DefaultValue(true)]
		public bool Enabled
		{
			get
			{
				return _Enabled;
			}
			set
			{
				if (value != _Enabled)
				{
					_Enabled = value;
					if (_Enabled)
					{
						ParentForm_SizeChanged(null, new EventArgs());
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Does nothing while disabled or while initialization is open. Each tracked, non-excluded
		/// control gets its recorded rectangle scaled per axis by current over original form size,
		/// in integer arithmetic that truncates. Example: original form 400 by 300, control at (40,
		/// 30) sized 100 by 50, form now 500 by 450, giving X = 40*500/400 = 50, width 125, Y 45,
		/// height 75.
		/// </summary>
		private void ParentForm_SizeChanged(object sender, EventArgs e)
		{
			if (Enabled)
			{
				if (initializeDepth < 1)
				{
					// Times each rescale under a named StopWatches entry that is reset here and
					// logged at the end.
					StopWatches.Instance.Reset("FlexResize.ParentForm_SizeChanged");
					if (!this.DesignMode)
					{
						// Captures the reference size on the first resize when PerformInit ran
						// during construction and left it Empty.
						if (!bConstructionInProgress && originalSize == Size.Empty)
						{
							originalSize = ParentForm.Size;
						}
						int originalWidth = originalSize.Width;
						int originalHeight = originalSize.Height;
						// Guards the divisions below against a zero original size.
						if (originalWidth > 0 && originalHeight > 0)
						{
							// Suspending layout around the loop collects all Bounds assignments
							// into one layout pass at ResumeLayout.
							ParentForm.SuspendLayout();
							int width = ParentForm.Width;
							int height = ParentForm.Height;

							foreach (Control keyControl in htOriginalControlBounds.Keys)
							{
								if (!alNonAutoScaleControls.Contains(keyControl))
								{
									Rectangle originalControlRec = (Rectangle)htOriginalControlBounds[keyControl];
									Rectangle controlRec;
									controlRec = new Rectangle();
									controlRec.X = originalControlRec.X * width / originalWidth;
									controlRec.Width = originalControlRec.Width * width / originalWidth;
									controlRec.Y = originalControlRec.Y * height / originalHeight;
									controlRec.Height = originalControlRec.Height * height / originalHeight;
									keyControl.Bounds = controlRec;
									TabControl tc = keyControl as TabControl;
									if (tc != null)
									{
										// Tab header sizes use the same ratios. The dictionary
										// entry exists because AddControlToHashtable records it
										// together with the bounds.
										tc.ItemSize = new Size(dictOriginalTabControlItemSizes[tc].Width * width / originalWidth,
									           		dictOriginalTabControlItemSizes[tc].Height * height / originalHeight);
									}
								}
							}
							ParentForm.ResumeLayout();
						}
					}
					StopWatches.Instance.LogTotalTime("FlexResize.ParentForm_SizeChanged");
				}
			}
		}
	}

	/// <summary>
	/// Not a control: owners set size, location and scale properties, then call DrawRuler with
	/// their own Graphics or read RulerBitmap. prepareRuler creates the pens, brushes and font
	/// lazily, and invalidate releases them.
	/// </summary>
	[ToolboxBitmap(typeof(FlexRuler))]
	public class FlexRuler
	{
		//Rectangles
		private Rectangle rulerRec;

		//Graphics
		private Graphics rulerGraphics = null;

		//Pens
		private Pen drawPen = null;

		//Brushes
		private SolidBrush drawBrush = null;
		/// <summary>
		/// Created only when BackColor is not Empty; it fills the bitmap background.
		/// </summary>
		private SolidBrush eraseBrush = null;

		//invalidation
		private bool bInvalidate = true;
		/// <summary>
		/// Set by RulerBitmap and never cleared. While set, prepareRuler lays out at the bitmap
		/// origin instead of at RulerLocation.
		/// </summary>
		private bool bUseBitmap = false;

		/// <summary>
		/// prepareRuler rebuilds the font whenever the size it picks differs from this value, which
		/// stays 8.
		/// </summary>
		private float fFontHeight = 8f;
		private Font _DrawFont = null;

		private FlexRulerScaleAlignment _ScaleAlignment = FlexRulerScaleAlignment.saBottomOrRight;
		private bool _InvertValueSign = false;
		private Size _RulerSize = new Size(0, 0);
		private int _GridMode = 0;
		private int _GridWidth = 0;
		private bool _ShowTextMarks = false;
		private bool _IsVertical = false;
		private int _UserAreaPixelWidth = 0;
		private float _ViewLength = 0;
		private float _ViewOffset = 0;
		/// <summary>
		/// Multiplies every printed label value.
		/// </summary>
		private int _RulerTextScaling = 1;
		private Point _RulerLocation = new Point(0, 0);

		private Bitmap _RulerBitmap = null;
		private Color _LineColor = Color.FromKnownColor(KnownColor.White);
		private Color _BackColor = Color.Empty;
		private float _LineWidth = 1f;
		private bool _UseOwnScaleFactor = false;
		private int _LargeDivisionMarkFactor = 100;

		public FlexRuler()
		{
		}

		~FlexRuler()
		{
			this.bInvalidate = true;
			this.invalidate();
		}

		/// <summary>
		/// Assigning a different font disposes the previous one, either through invalidate or here,
		/// so the ruler owns the font it is given. prepareRuler may still replace it with its own
		/// font, depending on RulerSize.Height.
		/// </summary>
		[DefaultValue(null)]
		public Font DrawFont
		{
			set
			{
				if (_DrawFont != value)
				{
					invalidate();
					if (_DrawFont != null)
					{
						_DrawFont.Dispose();
					}
					_DrawFont = value;
				}
			}
			get
			{
				return _DrawFont;
			}
		}

		[DefaultValue(FlexRulerScaleAlignment.saBottomOrRight), Description("Alignment of the ruler-components (scale-lines, scale-text)")]
		public FlexRulerScaleAlignment ScaleAligment
		{
			set
			{
				if (value != _ScaleAlignment)
				{
					_ScaleAlignment = value;
					this.invalidate();
				}
			}
			get
			{
				return _ScaleAlignment;
			}
		}

		[DefaultValue(1), Description("If true, values will be multiplied by -1 for display.")]
		public bool InvertValueSign
		{
			set
			{
				if (value != _InvertValueSign)
				{
					_InvertValueSign = value;
					this.invalidate();
				}
			}
			get
			{
				return _InvertValueSign;
			}
		}

		/// <summary>
		/// Each dimension below 12 is ignored separately: setting 5 by 30 changes only the height.
		/// Any different value invalidates, even when nothing was stored.
		/// </summary>
		[Description("The Size of the FlexRuler itself")]
		public Size RulerSize
		{
			set
			{
				if (value != _RulerSize)
				{
					if (!(value.Width < 12))
					{
						_RulerSize.Width = value.Width;
					}
					if (!(value.Height < 12))
					{
						_RulerSize.Height = value.Height;
					}
					this.invalidate();
				}
			}
			get
			{
				return _RulerSize;
			}
		}

		[DefaultValue(0)]
		public int GridMode
		{
			set
			{
				if (value != _GridMode)
				{
					_GridMode = value;
					this.invalidate();
				}
			}
			get
			{
				return _GridMode;
			}
		}

		[DefaultValue(0)]
		public int GridWidth
		{
			set
			{
				if (value != _GridWidth)
				{
					_GridWidth = value;
					this.invalidate();
				}
			}
			get
			{
				return _GridWidth;
			}
		}

		[DefaultValue(false), Description("Indicates if the textvalues on the large scalelines will be painted")]
		public bool ShowTextMarks
		{
			set
			{
				if (value != _ShowTextMarks)
				{
					_ShowTextMarks = value;
					this.invalidate();;
				}
			}
			get
			{
				return _ShowTextMarks;
			}
		}

		[DefaultValue(false), Description("Indicates if the FlexRuler will be shown horizontal or vertical")]
		public bool IsVertical
		{
			set
			{
				if (value != _IsVertical)
				{
					_IsVertical = value;
					this.invalidate();
				}
			}
			get
			{
				return _IsVertical;
			}
		}

		[DefaultValue(0), Description("The width of the top-object (the object that will use this flexruler) in pixel. You must set this property, otherwise the pixel/unit-ratio cant be calculated")]
		public int UserAreaPixelWidth
		{
			set
			{
				if (value != _UserAreaPixelWidth)
				{
					_UserAreaPixelWidth = value;
					this.invalidate();
				}
			}
			get
			{
				return _UserAreaPixelWidth;
			}
		}

		[DefaultValue(0f), Description("The physical size to be measured with the ruler. You must set this property, otherwise the pixel/unit-ratio cant be calculated")]
		public float ViewLength
		{
			set
			{
				if (value != _ViewLength)
				{
					_ViewLength = value;
					this.invalidate();
				}
			}
			get
			{
				return _ViewLength;
			}
		}

		[DefaultValue(0f), Description("The physical offset. This value is involved with the calculation of the viewing width (see ViewWidth)")]
		public float ViewOffset
		{
			set
			{
				if (value != _ViewOffset)
				{
					_ViewOffset = value;
					this.invalidate();
				}
			}
			get
			{
				return _ViewOffset;
			}
		}

		[DefaultValue(1), Description("Scaling factor for text")]
		public int RulerTextScaling
		{
			set
			{
				if (value != _RulerTextScaling)
				{
					_RulerTextScaling = value;
					this.invalidate();
				}
			}
			get
			{
				return _RulerTextScaling;
			}
		}

		[Description("The location of the FlexRuler itself. The Ruler calculate the offset from this property")]
		public Point RulerLocation
		{
			set
			{
				if (value != _RulerLocation)
				{
					_RulerLocation = value;
					this.invalidate();
				}
			}
			get
			{
				return _RulerLocation;
			}
		}

		/// <summary>
		/// Rebuilds the bitmap and its Graphics only while invalid; otherwise it returns the cached
		/// image. RulerSize must be set first, because a Bitmap with a zero dimension throws
		/// ArgumentException. The next invalidate or rebuild disposes the returned bitmap, so
		/// callers should not keep it across property changes.
		/// </summary>
		[DefaultValue(null), Description("The generated bitmap of the ruler")]
		public Bitmap RulerBitmap
		{
			get
			{
				if (bInvalidate)
				{
					if (_RulerBitmap != null)
					{
						_RulerBitmap.Dispose();
					}
					_RulerBitmap = new Bitmap(_RulerSize.Width, _RulerSize.Height);
					if (rulerGraphics != null)
					{
						rulerGraphics.Dispose();
					}
					rulerGraphics = Graphics.FromImage(_RulerBitmap);
					bUseBitmap = true;
					DrawRuler(rulerGraphics);
				}
				return _RulerBitmap;
			}
		}

		[DefaultValue(KnownColor.White), Description("The color for the scalelines")]
		public Color LineColor
		{
			set
			{
				if (value != _LineColor)
				{
					_LineColor = value;
					this.invalidate();
				}
			}
		}

		/// <summary>
		/// Color.Empty, the initial value, leaves the bitmap background unfilled.
		/// </summary>
		[DefaultValue(KnownColor.Black), Description("The color to erasure the background")]
		public Color BackColor
		{
			set
			{
				if (value != _BackColor)
				{
					_BackColor = value;
					this.invalidate();
				}
			}
		}

		[DefaultValue(1f), Description("The linewidth of the used pen. This linewidth is also used by the DrawFont")]
		public float LineWidth
		{
			get
			{
				return _LineWidth;
			}
			set
			{
				if (value != _LineWidth)
				{
					_LineWidth = value;
					this.invalidate();
				}
			}
		}

		[DefaultValue(false), Description("Indicates if the FlexRuler will use his own scalefactor-calculation (false)")]
		public bool UseOwnScaleFactor
		{
			get
			{
				return _UseOwnScaleFactor;
			}
			set
			{
				if (value != _UseOwnScaleFactor)
				{
					_UseOwnScaleFactor = value;
					this.invalidate();
				}
			}
		}

		[DefaultValue(100), Description("The scalefactor for external purposes if you dont let the FlexRuler make his calculation")]
		public int LargeDivisionMarkFactor
		{
			get
			{
				return this._LargeDivisionMarkFactor;
			}
			set
			{
				if (value != _LargeDivisionMarkFactor)
				{
					_LargeDivisionMarkFactor = value;
					this.invalidate();
				}
			}
		}

		/// <summary>
		/// Releases the bitmap, its Graphics, pen, brushes and font only when a current drawing
		/// exists, then marks it stale. Further calls before the next draw do nothing. Dropping the
		/// pen and brushes lets prepareRuler rebuild them with the current colors and line width.
		/// </summary>
		private void invalidate()
		{
			if (bInvalidate ==false)
			{
				if (this._RulerBitmap != null)
				{
					this._RulerBitmap.Dispose();
					this._RulerBitmap = null;
				}
				if (this.rulerGraphics != null)
				{
					this.rulerGraphics.Dispose();
					this.rulerGraphics = null;
				}
				if (this.drawPen != null)
				{
					this.drawPen.Dispose();
					drawPen = null;
				}
				if (this.drawBrush != null)
				{
					this.drawBrush.Dispose();
					this.drawBrush = null;
				}
				if (this.eraseBrush != null)
				{
					this.eraseBrush.Dispose();
					this.eraseBrush = null;
				}
				if (this.rulerGraphics != null)
				{
					this.rulerGraphics.Dispose();
					this.rulerGraphics = null;
				}
				if(this._DrawFont != null)
				{
					this._DrawFont.Dispose();
					this._DrawFont = null;
				}
				bInvalidate = true;
			}
		}

		/// <summary>
		/// Creates missing drawing objects from the current properties. It picks a font size from
		/// RulerSize.Height, also for vertical rulers: up to 10 gives 6, up to 20 gives 7, up to 30
		/// gives 8, above that 10. It then sets rulerRec at the origin, with a background fill,
		/// when drawing to the bitmap, or at RulerLocation otherwise.
		/// </summary>
		private void prepareRuler(Graphics g)
		{
			if (drawBrush == null)
			{
				drawBrush = new SolidBrush(_LineColor);
			}
			if (eraseBrush == null && _BackColor != Color.Empty)
			{
				eraseBrush = new SolidBrush(_BackColor);
			}
			if (drawPen == null)
			{
				drawPen = new Pen(drawBrush, _LineWidth);
			}
			float fNewFontHeight;
			if (_RulerSize.Height <= 10)
			{
				fNewFontHeight = 6f;
			}
			else if (_RulerSize.Height <= 20)
			{
				fNewFontHeight = 7f;
			}
			else if (_RulerSize.Height <= 30)
			{
				fNewFontHeight = 8f;
			}
			else
			{
				fNewFontHeight = 10f;
			}
			if (fNewFontHeight != fFontHeight || _DrawFont == null)
			{
				if (_DrawFont != null)
				{
					_DrawFont.Dispose();
				}
				_DrawFont = new Font("Arial Unicode MS", fNewFontHeight);
			}
			if (bUseBitmap)
			{
				rulerRec = new Rectangle(0, 0, _RulerSize.Width, _RulerSize.Height);
				if (_BackColor != Color.Empty)
				{
					g.FillRectangle(eraseBrush, rulerRec);
				}
			}
			else
			{
				rulerRec = new Rectangle(_RulerLocation.X, _RulerLocation.Y, _RulerSize.Width, _RulerSize.Height);
			}
		}

		/// <summary>
		/// Prints the value, negated when InvertValueSign is set, so that the text ends just before
		/// the mark's pixel along the ruler axis, on the side away from the scale lines. For a
		/// horizontal ruler with saTopOrLeft the text sits on the bottom edge; otherwise it sits 2
		/// pixels below the top.
		/// </summary>
		private void drawTextMark(Graphics g, System.Drawing.Rectangle recOffset, int nPixelPosition, int nValue)
		{
			StringFormat strFormat;
			SizeF szTextSize;
			Rectangle drawRec = new Rectangle();

			string sTextMark = (_InvertValueSign ? -nValue : nValue).ToString();

			if (_IsVertical)
			{
				strFormat = new StringFormat(StringFormatFlags.DirectionVertical | StringFormatFlags.MeasureTrailingSpaces);

				szTextSize = g.MeasureString(sTextMark, _DrawFont, _RulerSize.Height, strFormat);
				drawRec.X = recOffset.Left + (_ScaleAlignment == FlexRulerScaleAlignment.saTopOrLeft ? _RulerSize.Width - (int)szTextSize.Width : -2);
				drawRec.Y = (recOffset.Top + nPixelPosition) - (int)szTextSize.Height + 1;
				drawRec.Width = (int)szTextSize.Width;
				drawRec.Height = (int)szTextSize.Height + 2;
			}
			else
			{
				strFormat = new StringFormat(StringFormatFlags.MeasureTrailingSpaces);
				szTextSize = g.MeasureString(sTextMark, _DrawFont, _RulerSize.Width, strFormat);
				drawRec.X = (recOffset.Left + nPixelPosition) - (int)szTextSize.Width - 2;
				drawRec.Y = recOffset.Top + (_ScaleAlignment == FlexRulerScaleAlignment.saTopOrLeft ? _RulerSize.Height - (int)szTextSize.Height : 2);
				drawRec.Width = (int)szTextSize.Width + 2;
				drawRec.Height = (int)szTextSize.Height;
			}
			// When drawing to the bitmap, the caller added the location offset to nPixelPosition.
			// Removing it here puts the text at pixel i inside the bitmap.
			if (g == rulerGraphics)
			{
				if (_IsVertical)
				{
					drawRec.Y -= _RulerLocation.Y;
				}
				else
				{
					drawRec.X -= _RulerLocation.X;
				}
			}

			g.DrawString(sTextMark, _DrawFont, drawBrush, drawRec, strFormat);
		}

		/// <summary>
		/// Walks every pixel along the ruler's length and converts it to a view value. It draws a
		/// tick where that value lies within one pixel past a multiple of the small division; every
		/// fifth multiple gets a longer tick, and every tenth the longest, with optional text. At
		/// the end it marks the drawing as current.
		/// </summary>
		public void DrawRuler(Graphics g)
		{
			prepareRuler(g);

			// Units per pixel. A zero UserAreaPixelWidth gives infinity or NaN here, and unless
			// UseOwnScaleFactor is set, Convert.ToInt32 below then throws OverflowException.
			float fViewWidthPerPixel = _ViewLength / (float)_UserAreaPixelWidth;
			int nMarkMax = _IsVertical ? _RulerSize.Height : _RulerSize.Width;
			int nRulerLocOffset = _IsVertical ? _RulerLocation.Y : _RulerLocation.X;
			int nLargeDivisionMarkValue;

			if (_UseOwnScaleFactor)
			{
				nLargeDivisionMarkValue = _LargeDivisionMarkFactor;
			}
			else
			{
				// Example: ViewLength 1000 over 400 pixels gives 2.5 units per pixel, and 2.5 / 2
				// * 100 = 125 is trimmed to 120. Small divisions are then 12, medium ticks fall
				// every 60 and labelled ticks every 120. Results below 10 are raised to 10.
				nLargeDivisionMarkValue = Convert.ToInt32((fViewWidthPerPixel / 2f * 100f));
				nLargeDivisionMarkValue -= (nLargeDivisionMarkValue % 10);
				if (nLargeDivisionMarkValue < 10)
				{
					nLargeDivisionMarkValue = 10;
				}
			}
			int nSmallDivisionMarkValue = nLargeDivisionMarkValue / 10;
			// Tick length unit taken from the ruler's thickness: at 30 pixels it is 5, so ticks
			// are 10, 15 or 25 pixels long.
			int nMarkSize = (_IsVertical ? _RulerSize.Width : _RulerSize.Height) / 6;

			int nDivisionMarkSize;
			float fMark;
			for (int i = 0; i < nMarkMax; i++)
			{

				// Value under pixel i, counted from the ruler's location plus ViewOffset. At 2.5
				// units per pixel with offsets of 0, pixel 5 gives 12.5, and 12.5 % 12 = 0.5 <
				// 2.5, so it gets a small tick.
				fMark = (float)(i + nRulerLocOffset) * fViewWidthPerPixel + _ViewOffset;
				if (Math.Abs(fMark) % nSmallDivisionMarkValue < fViewWidthPerPixel)
				{
					nDivisionMarkSize = 2;
					if (Math.Abs(fMark) % (nSmallDivisionMarkValue * 5) < fViewWidthPerPixel)
					{
						nDivisionMarkSize = 3;
					}
					if (Math.Abs(fMark) % (nSmallDivisionMarkValue * 10) < fViewWidthPerPixel)
					{
						nDivisionMarkSize = 5;
						if (_ShowTextMarks)
						{
							// The label rounds fMark to an integer and cuts it down to a multiple
							// of the large division, so 120.5 becomes 120, then multiplies by
							// RulerTextScaling.
							drawTextMark(g, this.rulerRec, i + (g == rulerGraphics ? nRulerLocOffset : 0), _RulerTextScaling * ((Convert.ToInt32(fMark) / nLargeDivisionMarkValue) * nLargeDivisionMarkValue));
						}
					}
					// Grid line pen: gray for labelled ticks, light gray otherwise. GridMode 1
					// draws it dotted and 2 solid, GridWidth pixels across; any other mode draws
					// no grid line.
					using (Pen p = new Pen((nDivisionMarkSize >= 4 ? Color.Gray : Color.LightGray), 1f))
					{
						if (_IsVertical)
						{
							if (_GridMode == 1)
							{
								p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
								g.DrawLine(p, rulerRec.Left, i + rulerRec.Top, rulerRec.Left + _GridWidth, i + rulerRec.Top);
							}
							else if (_GridMode == 2)
							{
								g.DrawLine(p, rulerRec.Left, i + rulerRec.Top, rulerRec.Left + _GridWidth, i + rulerRec.Top);
							}
							if (_ScaleAlignment == FlexRulerScaleAlignment.saBottomOrRight)
							{
								g.DrawLine(drawPen, rulerRec.Left + _RulerSize.Width - (nMarkSize * nDivisionMarkSize), i + rulerRec.Top, rulerRec.Left + _RulerSize.Width, i + rulerRec.Top);
							}
							else
							{
								g.DrawLine(drawPen, rulerRec.Left, i + rulerRec.Top, rulerRec.Left + (nMarkSize * nDivisionMarkSize), i + rulerRec.Top);
							}
						}
						else
						{
							if (_GridMode == 1)
							{
								p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
								g.DrawLine(p, i + rulerRec.Left, rulerRec.Top, i + rulerRec.Left, rulerRec.Top + _GridWidth);
							}
							else if (_GridMode == 2)
							{
								g.DrawLine(p, i + rulerRec.Left, rulerRec.Top, i + rulerRec.Left, rulerRec.Top + _GridWidth);
							}
							if (_ScaleAlignment == FlexRulerScaleAlignment.saBottomOrRight)
							{
								g.DrawLine(drawPen, i + rulerRec.Left, rulerRec.Top + _RulerSize.Height - (nMarkSize * nDivisionMarkSize), i + rulerRec.Left, rulerRec.Top + _RulerSize.Height);
							}
							else
							{
								g.DrawLine(drawPen, i + rulerRec.Left, rulerRec.Top, i + rulerRec.Left, (nMarkSize * nDivisionMarkSize) + rulerRec.Top);
							}
						}
					}
				}
			}
			bInvalidate = false;
		}
	}
}
