/*
 * Draws a Windows Forms progress bar entirely in OnPaint, with colour levels, an optional signed
 * range around zero, dashed separators and a text value. Each property setter stores its value and
 * calls Invalidate only when the value actually changes, so nothing is painted until the next
 * paint cycle. OnPaint derives nActValue from Value and Minimum, then chooses colours by
 * percentage thresholds. It fills the background, turns nActValue into a pixel fill length, and
 * draws the bar as two half-rectangles with mirrored gradients. It then calls PaintText and
 * DrawBorder. PaintText reads the nActValue field, so it depends on OnPaint having set it earlier
 * in the same paint.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using de.dordato.util;

namespace de.dordato.winforms
{
	/// <summary>
	/// A flexible progressbar
	/// </summary>
	[Description("Flex Progress Bar")]
	[ToolboxBitmap(typeof(System.Windows.Forms.ProgressBar))]
	[Designer(typeof(FlexProgressBarDesigner))]
	[Obsolete("Use FlexProgessBarHP (high precision) instead of this one")]
	public class FlexProgressBar : Control
	{
		#region Members
		
		// transient
		private Color _BarColor = Color.Blue; 
		
		/// <summary>
		/// Color.Empty means OnPaint uses ForeColor for text lying over the bar as well.
		/// </summary>
		private Color _ForeColorOnBar = Color.Empty; 
		/// <summary>
		/// Level bar colours are applied only when they are not Color.Empty; Empty keeps the base
		/// bar colour even after the threshold is passed.
		/// </summary>
		private Color _BarColorLevel1 = Color.Empty;
		private Color _BarColorLevel2 = Color.Empty;
		/// <summary>
		/// Level background colours replace BackColor past their threshold, but BackColorAutomatic,
		/// when true, overrides them afterwards in OnPaint.
		/// </summary>
		private Color _BackColorLevel1 = Color.Empty;
		private Color _BackColorLevel2 = Color.Empty;
		/// <summary>
		/// DrawBorder passes this field directly to FlexControlPaint.DrawBorder3D. It does not use
		/// the BorderColor getter, so the getter's gray substitution for a disabled control is not
		/// applied to the painted border.
		/// </summary>
		private Color _BorderColor = Color.Empty;
		
		/// <summary>
		/// When true, OnPaint paints the background with ControlPaint.Dark of the chosen bar
		/// colour, ignoring BackColor and both level background colours.
		/// </summary>
		private bool bBackColorAutomatic = true;
		/// <summary>
		/// When true, the outer edge of each bar half uses ControlPaint.Dark of the bar colour.
		/// When false, both gradient ends are the same colour and the bar looks solid.
		/// </summary>
		private bool bGradientStyle = false;
		
		/// <summary>
		/// Only Dashed adds drawing in OnPaint's switch; every other fill style draws just the
		/// gradient halves.
		/// </summary>
		private FlexProgressBarFillStyles _FillStyle = FlexProgressBarFillStyles.Solid;
		/// <summary>
		/// Nonzero: the control's length along the bar axis is divided by this count to space the
		/// separators. Zero: the spacing is 0.67 of the control's thickness.
		/// </summary>
		private int nSeparatorCounts = 0;
		
		
		/// <summary>
		/// None makes PaintText return before measuring or drawing anything.
		/// </summary>
		private FlexProgressBarDisplayValueStyles _DisplayValueStyle = FlexProgressBarDisplayValueStyles.None;
		private int nDisplayValueDecimalDigits = 0;
		/// <summary>
		/// Numeric format string kept in step with DisplayValueDecimalDigits by that property's
		/// setter.
		/// </summary>
		private string sDisplayValueDecimalDigitsFormat = "0"; 
		
		// "normalized" value
		private float nDisplayValueFactor = 1.0f;
		/// <summary>
		/// Numeric display shows value times factor plus this offset; see PaintText.
		/// </summary>
		private float nDisplayValueOffset = 0.0f;
		private string sDisplayValueUnit = "";
		/// <summary>
		/// Percentage of the client width at which the right edge of the text rectangle sits.
		/// </summary>
		private int nDisplayValuePosition = 50;
		
		private Border3DStyle _Border3DStyle = Border3DStyle.Flat;
		
		private FlexOrientations _Orientation = FlexOrientations.Horizontal;
		/// <summary>
		/// Stored unclamped. Minimum and Maximum setters pull it back into range, but the Value
		/// setter and the step methods do not.
		/// </summary>
		private int _Value = 0;
		private int _Minimum = 0;
		private int _Maximum = 100;
		/// <summary>
		/// Switches between offset-from-Minimum arithmetic and raw-value arithmetic with a zero
		/// point inside the bar.
		/// </summary>
		private bool bSigned = false;
		
		/// <summary>
		/// Thresholds are compared with a truncated integer percentage using a strict "greater
		/// than". While Value stays within Minimum..Maximum the percentage is at most 100, so a
		/// level of 100 never fires.
		/// </summary>
		private int nColorChangeLevel1 = 100;
		private int nColorChangeLevel2 = 100;

		/// <summary>
		/// Amount added or subtracted by PerformStep and PerformStepBack.
		/// </summary>
		private int _Step = 10;
		
		#endregion

		/// <summary>
		/// </summary>
		public FlexProgressBar()
		{
			// Default size is long and thin, matching the default horizontal orientation.
			Size = new Size(150,15);
			// ResizeRedraw repaints the whole control on resize. AllPaintingInWmPaint with
			// DoubleBuffer draws everything in one buffered WM_PAINT pass, which reduces flicker.
			SetStyle(ControlStyles.ResizeRedraw|ControlStyles.AllPaintingInWmPaint|ControlStyles.DoubleBuffer,true);
		}
		
		#region Properties BarColor
		/// <summary>
		/// color of the progress bar
		/// </summary>
		[Description("Color of the progress bar")]
		[DefaultValue(typeof(Color),"Blue")]
		[Category("FlexProgressBar")]
		public Color BarColor
		{
			// A disabled control always reports gray here. OnPaint reads this getter, not the
			// field, so the bar is painted gray while disabled.
			get
			{
				if (!this.Enabled)
					return Color.Gray;
				else
				return _BarColor;
			}			
			set
			{
				// Same setter pattern throughout: an equal value causes no invalidate and no
				// repaint.
				if(_BarColor != value)
				{
					_BarColor = value;
					Invalidate();
				}
			}
		}
		#endregion

		#region Properties ForeColorOnBar
		/// <summary>
		/// fore color of the text where the bar lies beneath it
		/// </summary>
		[Description("Color of the fore color if the bar is beyond the text")]
		[DefaultValue(typeof(Color),"Empty")]
		[Category("Appearance")]
		public Color ForeColorOnBar
		{
			get
			{
				return _ForeColorOnBar;
			}			
			set
			{
				if(_ForeColorOnBar != value)
				{
					_ForeColorOnBar = value;
					Invalidate();
				}
			}
		}
		#endregion

		#region Properties BarColorLevel1
		/// <summary>
		/// color of the progress bar
		/// </summary>
		[Description("Color of the progress bar,if value is greater than level 1")]
		[DefaultValue(typeof(Color),"Empty")]
		[Category("FlexProgressBar")]
		public Color BarColorLevel1
		{
			get
			{
				// Gray is returned only when a level colour was set. An unset (Empty) level stays
				// Empty, so OnPaint still treats that level as having no colour.
				if (!this.Enabled && _BarColorLevel1 != Color.Empty)
					return Color.Gray;
				else
					return _BarColorLevel1;
			}			
			set
			{
				if(_BarColorLevel1 != value)
				{
					_BarColorLevel1 = value;
					Invalidate();
				}
			}
		}
		#endregion

		#region Properties BarColorLevel2
		/// <summary>
		/// color of the progress bar
		/// </summary>
		[Description("Color of the progress bar,if value is greater than level 2")]
		[DefaultValue(typeof(Color),"Empty")]
		[Category("FlexProgressBar")]
		public Color BarColorLevel2
		{
			get
			{
				// Same rule as BarColorLevel1: Empty stays Empty even when the control is
				// disabled.
				if (!this.Enabled && _BarColorLevel2 != Color.Empty)
					return Color.Gray;
				else
					return _BarColorLevel2;
			}			
			set
			{
				if(_BarColorLevel2 != value)
				{
					_BarColorLevel2 = value;
					Invalidate();
				}
			}
		}
		#endregion

		#region Properties BackColorLevel1
		/// <summary>
		/// background color of the progress bar
		/// </summary>
		[Description("Color of the background,if value is greater than level 1")]
		[DefaultValue(typeof(Color),"Empty")]
		[Category("FlexProgressBar")]
		public Color BackColorLevel1
		{
			get
			{
				return _BackColorLevel1;
			}			
			set
			{
				if(_BackColorLevel1 != value)
				{
					_BackColorLevel1 = value;
					Invalidate();
				}
			}
		}
		#endregion

		#region Properties BackColorLevel2
		/// <summary>
		/// background color of the progress bar
		/// </summary>
		[Description("Color of the background,if value is greater than level 2")]
		[DefaultValue(typeof(Color),"Empty")]
		[Category("FlexProgressBar")]
		public Color BackColorLevel2
		{
			get
			{
				return _BackColorLevel2;
			}			
			set
			{
				if(_BackColorLevel2 != value)
				{
					_BackColorLevel2 = value;
					Invalidate();
				}
			}
		}
		#endregion

		#region Properties BorderColor
		/// <summary>
		/// Border color for flexProgressbar
		/// </summary>
		[Description("Border color of FlexProgressBar")]
		[DefaultValue(typeof(Color),"Empty")]
		[Category("FlexProgressBar")]
		public Color BorderColor
		{
			get
			{
				// Gray replaces only a set colour; note that DrawBorder reads _BorderColor, not
				// this getter.
				if (!this.Enabled && _BorderColor != Color.Empty)
					return Color.Gray;
				else
				return _BorderColor;
			}			
			set
			{
				if(_BorderColor != value)
				{
					_BorderColor = value;
					Invalidate();
				}
			}	
		}
		#endregion
		
		#region Properties BackColorAutomatic
		/// <summary>
		/// switch on/of the automatic determination of the back color
		/// </summary>
		[Description("Automatic determination of back color")]
		[DefaultValue(typeof(bool),"true")]
		[Category("FlexProgressBar")]
		public bool BackColorAutomatic
		{
			get
			{
				return bBackColorAutomatic;
			}			
			set
			{
				// Takes effect at the next paint, where it overrides any level background colour.
				if (bBackColorAutomatic != value)
				{
					bBackColorAutomatic = value;
					Invalidate();
				}
			}
		}
		#endregion
		
		#region Properties GradientStyle
		/// <summary>
		/// style of bar gradients
		/// </summary>
		[Description("Style of progress bar gradient")]
		[DefaultValue(typeof(bool),"false")]
		[Category("FlexProgressBar")]

		public bool GradientStyle
		{
			set
			{
				// Controls whether OnPaint computes the gradient partner with ControlPaint.Dark or
				// reuses the bar colour.
				if (bGradientStyle != value)
				{
					bGradientStyle = value;
					Invalidate();					
				}
			}
			get 
			{
				return bGradientStyle;
			}

		}
		#endregion
		
		#region Properties FillStyle
		/// <summary>
		/// The fill style of the progress bar.
		/// </summary>
		[Description("The fill style of the progress bar.")]
		[DefaultValue(typeof(FlexProgressBarFillStyles),"Solid")]
		[Category("FlexProgressBar")]
		public FlexProgressBarFillStyles FillStyle
		{
			get
			{
				return _FillStyle;
			}
			set
			{
				if (_FillStyle != value)
				{
					_FillStyle = value;
					Invalidate();
				}
			}
		}
		#endregion
		
		#region Properties SeparatorCounts
		/// <summary>
		/// Counts of separator in the progress bar
		/// 0 uses internal default heigth/width ratio
		/// </summary>
		[Description("Counts of separators in the progress bar0 uses internal default heigth/width ratio")]
		[DefaultValue(typeof(int),"0")]
		[Category("FlexProgressBar")]
		public int SeparatorCount
		{
			set
			{
				// Only read by the Dashed fill style, so changing it has no visible effect for
				// other styles.
				if (nSeparatorCounts != value)
				{
					nSeparatorCounts = value;
					Invalidate();					
				}
			}
			get 
			{
				return nSeparatorCounts;
			}

		}
		#endregion
		
		#region Properties DisplayValueStyle
		/// <summary>
		/// Which style is used tovisualize the percentage
		/// </summary>
		[Description("Style to display the progress value")]
		[DefaultValue(typeof(FlexProgressBarDisplayValueStyles),"None")]
		[Category("FlexProgressBar")]
		public FlexProgressBarDisplayValueStyles DisplayValueStyle
		{
			get
			{
				return _DisplayValueStyle;
			}
			set
			{
				// Selects between the None, Numeric and Percentage branches in PaintText.
				if (_DisplayValueStyle != value)
				{
					_DisplayValueStyle = value;
					Invalidate();
				}
			}
		}
		#endregion

		#region DisplayValueDecimalDigits
		/// <summary>
		/// the number of decimal digits for the display value
		/// </summary>
		[Description("Number of decimal digits for the display value")]
		[DefaultValue(0)]
		[Category("FlexProgressBar")]
		public int DisplayValueDecimalDigits
		{
			get
			{
				return nDisplayValueDecimalDigits;
			}
			set
			{
				if (nDisplayValueDecimalDigits != value)
				{
					this.nDisplayValueDecimalDigits = value;
					// Builds a custom numeric format, for example 3 digits gives "0.000" and 0
					// gives "0". A negative count also leaves "0" because the loop needs a
					// positive count.
					string format = "0";
					if (DisplayValueDecimalDigits > 0)
					{
						format = "0.";
						for (int i=0;i<DisplayValueDecimalDigits;i++)
						{
							format += "0";
						}
					}
					sDisplayValueDecimalDigitsFormat = format;
					Invalidate();
				}
			}
		}
		#endregion

		#region Properties DisplayValueFactor
		/// <summary>
		/// factor for percentage output
		/// </summary>
		[Description("Factor for the display value")]
		[DefaultValue(1.0f)]
		[Category("FlexProgressBar")]
		public float DisplayValueFactor
		{
			get
			{
				return nDisplayValueFactor;
			}
			set
			{
				// Applied only in the Numeric display style.
				if (nDisplayValueFactor != value)
				{
					nDisplayValueFactor = value;
					Invalidate();
				}
			}
		}
		#endregion

		#region Properties DisplayValueOffset
		/// <summary>
		/// the offset for percentage output
		/// </summary>
		[Description("Offset for the display value")]
		[DefaultValue(0.0f)]
		[Category("FlexProgressBar")]
		public float DisplayValueOffset
		{
			get
			{
				return nDisplayValueOffset;
			}
			set
			{
				if (nDisplayValueOffset != value)
				{
					nDisplayValueOffset = value;
					Invalidate();
				}
			}
		}
		#endregion

		#region Properties DisplayvalueUnit
		/// <summary>
		/// The unit of the displayed data
		/// </summary>
		[Description("Unit for the display value")]
		[DefaultValue("")]		
		[Category("FlexProgressBar")]
		public string DisplayValueUnit
		{
			get
			{
				return sDisplayValueUnit;
			}			
			set
			{
				// Appended directly after the formatted number, with no separator.
				if (sDisplayValueUnit != value)
				{
					sDisplayValueUnit = value;
					Invalidate();
				}
			}
		}
		#endregion

		#region Properties DisplayvaluePosition
		/// <summary>
		/// percentage position in the control
		/// </summary>
		[Description("The position of the display value in percentage of the control width (100=right,0=left)")]
		[DefaultValue(50)]
		[Category("FlexProgressBar")]
		public int DisplayValuePosition
		{
			get
			{
				return nDisplayValuePosition;
			}			
			set
			{
				if (nDisplayValuePosition != value)
				{
					// Range is checked only when the value differs; an out-of-range value throws
					// and leaves the stored position unchanged.
					if (value >= 0 && value <= 100)
					{
						nDisplayValuePosition = value;
						Invalidate();
					}
					else
					{
						throw new ArgumentOutOfRangeException("Value has to be 0 <= value <= 100");
					}
				}
			}
		}
		#endregion
		
		#region Properties Border3DStyle
		/// <summary>
		/// the border 3d style of the progress bar
		/// </summary>
		/// 
		[Category("FlexProgressBar")]
		[DefaultValue(typeof(Border3DStyle),"Flat")]
		[Description("3D Borderstyle for the progres bar")]
		public Border3DStyle Border3DStyle
		{
			get {
				return _Border3DStyle;
			}
			set {
				if (_Border3DStyle != value)
				{
					_Border3DStyle = value;
					Invalidate();
				}
			}
			
		}
		#endregion

		#region Properties Orientation
		/// <summary>
		/// the orientation of the progress bar
		/// </summary>
		[Category("FlexProgressBar")]
		[DefaultValue(typeof(FlexOrientations),"Horizontal")]
		[Description("The orientation of the progress bar")]
		public FlexOrientations Orientation
		{
			get {
				return _Orientation;
			}
			set {
				if (_Orientation != value)
				{
					// The reversed variants count as the same axis, so switching Horizontal to
					// HorizontalReversed keeps the size and only changes the growth direction.
					bool wasHorizontal = (_Orientation == FlexOrientations.Horizontal || _Orientation == FlexOrientations.HorizontalReversed);
					_Orientation = value;
					bool isHorizontal = (_Orientation == FlexOrientations.Horizontal || _Orientation == FlexOrientations.HorizontalReversed);
					// When the axis changes, width and height are swapped so the control keeps its
					// long side along the new direction.
					if (wasHorizontal != isHorizontal)
					{
						int w = Width;
						int h = Height;
						Width = h;
						Height = w;
					}
					Invalidate();
				}
			}
			
		}
		#endregion

		#region Properties Value
		/// <summary>
		/// The current value for the FlexProgressBar, in the range specified by the Minimum and Maximum properties.
		/// </summary>
		[Description("The current value for the FlexProgressBar, in the range specified by the Minimum and Maximum properties.")]
		[Category("FlexProgressBar")]
		[RefreshProperties(RefreshProperties.All)]
		public int Value
		{
			get { return _Value;}
			set
			{
				// No clamping here: a Value outside Minimum..Maximum is stored as given and
				// OnPaint works with it as is.
				if (_Value != value)
				{
					_Value = value;
					Invalidate();
				}
			}
		}
		#endregion

		#region Properties Minimum
		/// <summary>
		/// The lower bound of the range this FlexProgressbar is working with.
		/// </summary>
		[Description("The lower bound of the range this FlexProgressbar is working with.")]
		[Category("FlexProgressBar")]
		[DefaultValue(typeof(int),"0")]
		[RefreshProperties(RefreshProperties.All)]
		public int Minimum
		{
			get {return _Minimum;}
			set
			{
				if (_Minimum != value )
				{
					// Raising Minimum drags Maximum and Value up with it. For example, with min 0,
					// max 100 and value 20, setting Minimum to 150 leaves all three at 150.
					_Minimum = value;
					if (_Minimum > _Maximum )
					{
						_Maximum = _Minimum;
					}
					if (_Minimum > _Value )
					{
						_Value = _Minimum;
					}
					Invalidate();
				}
			}
		}
		#endregion

		#region Properties Maximum
		/// <summary>
		/// The upper bound of the range this FlexProgressbar is working with.
		/// </summary>
		[Description("The upper bound of the range this FlexProgressbar is working with.")]
		[DefaultValue(typeof(int),"100")]
		[Category("FlexProgressBar")]
		[RefreshProperties(RefreshProperties.All)]
		public int Maximum
		{
			get	{return _Maximum;}
			set
			{
				if (_Maximum != value )
				{
					// Lowering Maximum pulls Value and Minimum down. For example, with min 0, max
					// 100 and value 50, setting Maximum to -10 makes Value and Minimum -10 as
					// well.
					_Maximum = value;
					if (_Maximum < _Value )
					{
						_Value = _Maximum;
					}
					if (_Maximum < _Minimum )
					{
						_Minimum = _Maximum;
					}
					Invalidate();
				}
			}
		}
		#endregion
		
		#region Properties Signed
		/// <summary>
		/// Enables or disables the signed value calculation and display
		/// </summary>
		[Description("Enables or disables signed calculation and display")]
		[DefaultValue(typeof(bool),"false")]
		[Category("FlexProgressBar")]
		[RefreshProperties(RefreshProperties.All)]
		public bool Signed
		{
			get	{return bSigned;}
			set
			{
				if (bSigned != value )
				{
					// Changes how OnPaint and PaintText read Value: signed uses the raw value and
					// draws from the zero point; unsigned uses Value minus Minimum.
					bSigned = value;
					Invalidate();
				}
			}
		}
		#endregion

		#region Properties ColorValueLevel1
		/// <summary>
		/// the color change level 1 in percentage
		/// </summary>
		[Description("The pecentage value for the level 1.If the percentage equivalent of value exceeds level 1,the bar color changes to the predefined bar color for level 1.")]
		[Category("FlexProgressBar")]
		[DefaultValue(typeof(int),"100")]
		public int ColorChangeLevel1 {
			get
			{
				return nColorChangeLevel1;
			}			
			set
			{
				if( nColorChangeLevel1 !=value)
				{
					// Clamped to 0..100 and then kept at or below level 2. For example, with level
					// 2 at 60, setting level 1 to 80 stores 60.
					nColorChangeLevel1 = value;
					if (nColorChangeLevel1>100)
					{
						nColorChangeLevel1 = 100;
					}
					if (nColorChangeLevel1<0)
					{
						nColorChangeLevel1 = 0;
					}
					if (nColorChangeLevel1>nColorChangeLevel2)
					{
						nColorChangeLevel1 = nColorChangeLevel2;
					}
					Invalidate();
				}
			}
		}
		#endregion

		#region Properties ColorValueLevel2
		/// <summary>
		/// the color change level 2 in percentage
		/// </summary>
		[Description("The pecentage value for the level 2.If the percentage equivalent of value exceeds level 2,the bar color changes to the predefined bar color for level 2.")]
		[Category("FlexProgressBar")]
		[DefaultValue(typeof(int),"100")]
		public int ColorChangeLevel2 {
			get
			{
				return nColorChangeLevel2;
			}			
			set
			{
				if( nColorChangeLevel2 !=value)
				{
					// Clamped to 0..100 and then kept at or above level 1. For example, with level
					// 1 at 40, setting 120 stores 100 and setting 20 stores 40.
					nColorChangeLevel2 = value;
					if (nColorChangeLevel2>100)
					{
						nColorChangeLevel2 = 100;
					}
					if (nColorChangeLevel2<0)
					{
						nColorChangeLevel2 = 0;
					}
					if (nColorChangeLevel2<nColorChangeLevel1)
					{
						nColorChangeLevel2 = nColorChangeLevel1;
					}
					Invalidate();
				}
			}
		}
		#endregion

		#region Properties Step
		/// <summary>
		/// The size of the Step()
		/// </summary>
		[Description("The amount to jump the current value of the control by when the Step() method is called.")]
		[DefaultValue(typeof(int),"10")]
		[Category("FlexProgressBar")]
		public int	Step
		{
			get	{return _Step;}
			set
			{
				if (_Step != value )
				{
					// Invalidate is called although Step has no effect on drawing until a step
					// method is called.
					_Step = value;
					Invalidate();
				}
			}
		}
		#endregion
		
		#region incremental/increment/decremental methods
		/// <summary>
		/// increments 
		/// </summary>
		public void PerformStep()
		{
			// Maximum is checked before adding, so Value can overshoot. With Value 95 and Step 10
			// the result is 105; only a later call that finds Value at or above Maximum sets it
			// back to Maximum.
			if (_Value < _Maximum ) _Value += _Step;
			else _Value = _Maximum;
			Invalidate();
		}
		/// <summary>
		/// decrements 
		/// </summary>
		public void PerformStepBack()
		{
			// Mirror of PerformStep: with Value 5, Minimum 0 and Step 10 the result is -5 until
			// the next call resets it to Minimum.
			if (_Value > _Minimum ) _Value -= _Step;
			else _Value = _Minimum;
			Invalidate();
		}
		/// <summary>
		/// incremental 
		/// </summary>
		/// <param name="value"></param>
		public void Increment (int value)
		{
			// Same check-then-add pattern using the caller's amount; a negative amount moves the
			// value down.
			if (_Value < _Maximum ) _Value += value;
			else _Value = _Maximum;
			Invalidate();
		}
		/// <summary>
		/// decremental 
		/// </summary>
		/// <param name="value"></param>
		public void Decrement (int value)
		{
			// Same pattern as PerformStepBack with the caller's amount.
			if (_Value > _Minimum ) _Value -= value;
			else _Value = _Minimum;
			Invalidate();
		}
		#endregion
		
		/// <summary>
		/// Per-paint working value shared between OnPaint and PaintText; OnPaint overwrites it at
		/// the start of every paint.
		/// </summary>
		int nActValue = 0; 
		#region overrides: OnPaint
		/// <summary>
		/// OnPaint method
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (_Value < _Minimum)
			{
				nActValue = _Minimum; 
			}
			if (_Value > _Maximum )
			{
				nActValue = _Maximum; 
			}
			// Unsigned: offset from Minimum, for example min 20 and value 50 give 30. Signed: the
			// raw value, whose sign tells which side of zero the bar lies on.
			if (!bSigned)
			{
				nActValue  = _Value-_Minimum;
			}
			else
			{
				nActValue  = _Value;
			}
			
			// barColor_1 is the gradient partner of barColor; both start from the BarColor getter
			// so a disabled control paints gray.
			Color barColor = this.BarColor;
			Color barColor_1 = this.BarColor;
			Color BackgroundColor = this.BackColor;
			
			// The positive-range guard avoids a division by zero when Minimum equals Maximum.
			int displayRange = _Maximum - _Minimum;
			if (displayRange>0)
			{
				// For example, min 0, max 200, value 150 gives 75. With levels 50 and 90 only the
				// level 1 colours apply. Level 2 is checked after level 1, so when both fire level
				// 2 wins.
				float percent = (_Value-_Minimum) *100f/displayRange;
				int percentInt = (int) percent;
				if (percentInt > this.nColorChangeLevel1)
				{
					if (this.BarColorLevel1 != Color.Empty)
					{
						barColor = this.BarColorLevel1;
					}
					if (this.BackColorLevel1 != Color.Empty)
					{
						BackgroundColor = this.BackColorLevel1;
					}
				}
				if (percentInt > this.nColorChangeLevel2)
				{
					if (this.BarColorLevel2 != Color.Empty)
					{
						barColor = this.BarColorLevel2;
					}
					if (this.BackColorLevel2 != Color.Empty)
					{
						BackgroundColor = this.BackColorLevel2;
					}
				}
			}
			
			if (!this.bGradientStyle)
			{
				barColor_1 = barColor;
			}
			else
			{
				barColor_1 = ControlPaint.Dark(barColor);
			}
			// Runs after the level choice, so the automatic dark background overrides any level
			// background colour.
			if (this.bBackColorAutomatic )
			{
				BackgroundColor = ControlPaint.Dark(barColor);
			}

			// The whole client area is cleared to the background colour before the bar is drawn on
			// top.
			using(SolidBrush BackgroundBrush = new SolidBrush(BackgroundColor)) 
			{
				e.Graphics.FillRectangle(BackgroundBrush, ClientRectangle);
			}
			
			Color textColorOnBackground = this.ForeColor;
			// An Empty ForeColorOnBar falls back to ForeColor, so the text then looks the same on
			// and off the bar.
			Color textColorOnBar = (_ForeColorOnBar==Color.Empty)?ForeColor:_ForeColorOnBar;
			
			//do nothing if max=min, value=min or nActValue==0
			if (_Maximum==_Minimum||nActValue==0)
			{
				// The early exit still draws the border and text, with a fill level of 0.
				DrawBorder(e.Graphics);
				this.PaintText(e.Graphics,textColorOnBackground,textColorOnBar,0);
				return;
			}
			
			//fill bar == percentage
			int fillLevel = 0;
			
			// Signed horizontal: the width is split into a part for positive values and a part for
			// negative values, each sized by its share of the range. For example, min -50, max 150
			// and width 200 give 150 px for positive values, so value 75 fills 150*75/150 = 75 px.
			if (bSigned)
			{
				if (_Orientation == FlexOrientations.Horizontal || _Orientation == FlexOrientations.HorizontalReversed)
				{
					if (nActValue >= 0)
					{
						int maximumpartsize_maximum= (int)((float)this._Maximum/(float)(this._Maximum-this._Minimum)*this.Width);
						fillLevel = maximumpartsize_maximum * nActValue/_Maximum;
					}
					else
					{
						// Negative side: with the same numbers the part is -50 px, and value -25
						// gives -50*-25/-50 = -25, so fillLevel stays negative.
						int maximumpartsize_maximum= (int)((float)this._Minimum/(float)(this._Maximum-this._Minimum)*this.Width);
						fillLevel = maximumpartsize_maximum * nActValue/_Minimum;
					}
				}
				else
				{
					// Signed vertical uses a single proportion of Height over the full range, so
					// the result keeps the value's sign.
					fillLevel = this.Height*nActValue/(_Maximum-_Minimum);
				}
			}
			else //not signed
			{
				if (_Orientation == FlexOrientations.Horizontal || _Orientation == FlexOrientations.HorizontalReversed)
				{
					// For example, width 150, min 0, max 100 and value 40 give 150*40/100 = 60 px.
					// Integer division truncates the result.
					fillLevel = this.Width*nActValue/(_Maximum-_Minimum);
				}
				else
				{
					fillLevel = this.Height*nActValue/(_Maximum-_Minimum);
				}
			}
			
			// Truncation can leave zero pixels for tiny values, so only text and border are drawn.
			if (fillLevel==0)
			{
				DrawBorder(e.Graphics);
				this.PaintText(e.Graphics,textColorOnBackground,textColorOnBar,fillLevel);
				return;
			}
			
			//calculate the adjustment for the beginning
			int width = 0;
			if (_Orientation == FlexOrientations.Horizontal || _Orientation == FlexOrientations.HorizontalReversed)
			{
				width = this.Width;
			}
			else
			{
				width = this.Height;
			}
			// Pixel distance of value 0 from the start edge. For example, min -50, max 150 and
			// width 200 give 50. Only the signed branches use it.
			int zeroPosition = (int)((float)System.Math.Abs(_Minimum)/(float)(_Maximum-_Minimum)*width);
			
			Rectangle Rectangle1 = new Rectangle(0,0,0,0);
			Rectangle Rectangle2 = new Rectangle(0,0,0,0);
			
			// The bar is drawn as two halves across its thickness: Rectangle1 is the top half and
			// Rectangle2 the bottom half. An odd height, such as 15, gives halves of 7 and 8 rows
			// so no row is left unpainted.
			if (_Orientation == FlexOrientations.Horizontal || _Orientation == FlexOrientations.HorizontalReversed)
			{
				if (bSigned == false)
				{
					Rectangle1.Size = new Size(fillLevel,this.Height/2);
					
					Rectangle2.Location = new Point(0,this.Height/2);
					Rectangle2.Size = new Size(fillLevel,this.Height/2);
					if ((this.Height%2)==1) //if height is not divisible by two
						Rectangle2.Height += 1;
				}
				else
				{
					if (nActValue >= 0)
					{
						Rectangle1.Location = new Point(zeroPosition,0);
						Rectangle1.Size = new Size(fillLevel,this.Height/2);
						
						Rectangle2.Location = new Point(zeroPosition,this.Height/2);
						Rectangle2.Size = new Size(fillLevel,this.Height/2);
					}
					else
					{
						//fillLevel ist negativ
						Rectangle1.Location = new Point(zeroPosition+fillLevel,0);
						Rectangle1.Size = new Size(System.Math.Abs(fillLevel),this.Height/2);
						
						Rectangle2.Location = new Point(zeroPosition+fillLevel,this.Height/2);
						Rectangle2.Size = new Size(System.Math.Abs(fillLevel),this.Height/2);
					}
					if ((this.Height%2)==1) //if height is not divisible by two
						Rectangle2.Height += 1;
				}
			}
			else//Vertical
			{
				// Vertical bars grow upward from the bottom edge; Rectangle1 is the left half and
				// Rectangle2 the right half, with any odd column added to the right half.
				if (bSigned == false)
				{
					Rectangle1.Location = new Point(0,this.Height-fillLevel);
					Rectangle1.Size = new Size(this.Width/2,fillLevel);
					
					Rectangle2.Location = new Point(this.Width/2,this.Height-fillLevel);
					Rectangle2.Size = new Size(this.Width/2,fillLevel);
					if ((this.Width%2)==1) //if width is not divisible by two
						Rectangle2.Width += 1;
				}
				else
				{
					if (nActValue >= 0)
					{
						// Signed positive values extend upward from the zero point at Height -
						// zeroPosition; negative values start at that point and extend downward.
						Rectangle1.Location = new Point(0,this.Height-fillLevel-zeroPosition);
						Rectangle1.Size = new Size(this.Width/2,fillLevel);
						
						Rectangle2.Location = new Point(this.Width/2,this.Height-fillLevel-zeroPosition);
						Rectangle2.Size = new Size(this.Width/2,fillLevel);
					}
					else
					{
						Rectangle1.Location = new Point(0,this.Height-zeroPosition);
						Rectangle1.Size = new Size(this.Width/2,System.Math.Abs(fillLevel));
						
						Rectangle2.Location = new Point(this.Width/2,this.Height-zeroPosition);
						Rectangle2.Size = new Size(this.Width/2,System.Math.Abs(fillLevel));
					}
					if ((this.Width%2)==1) //if width is not divisible by two
						Rectangle2.Width += 1;
				}
			}
			
			// Reversed orientations reposition the halves: vertical moves them to the top so the
			// bar grows downward, horizontal moves them to the right edge so it grows leftward.
			if (_Orientation==FlexOrientations.VerticalReversed)
			{
				Rectangle1 = new Rectangle(Rectangle1.X,0,Rectangle1.Width,Rectangle1.Height);
				Rectangle2 = new Rectangle(Rectangle2.X,0,Rectangle2.Width,Rectangle2.Height);
			}
			else if (_Orientation ==FlexOrientations.HorizontalReversed)
			{
				Rectangle1 = new Rectangle(this.Width-Rectangle1.Width,Rectangle1.Y,Rectangle1.Width,Rectangle1.Height);
				Rectangle2 = new Rectangle(this.Width-Rectangle2.Width,Rectangle2.Y,Rectangle2.Width,Rectangle2.Height);
			}
			
			LinearGradientBrush brush;
			
			if (_Orientation == FlexOrientations.Horizontal || _Orientation == FlexOrientations.HorizontalReversed)
			{
				// The first half fades from the partner colour at the outer edge to barColor at
				// the centre and the second half fades back, which gives a centre-lit look when
				// GradientStyle is on. Each brush is disposed right after its fill.
				brush = new LinearGradientBrush(new Point(0,0), new Point(0,this.Height/2), barColor_1, barColor);
				e.Graphics.FillRectangle(brush, Rectangle1);
				brush.Dispose();
			
				brush = new LinearGradientBrush(new Point(0,this.Height/2-1), new Point(0,this.Height), barColor,barColor_1);
				e.Graphics.FillRectangle(brush, Rectangle2);
				brush.Dispose();
			}
			else
			{
				brush = new LinearGradientBrush(new Point(0,0), new Point(this.Width/2,0), barColor_1, barColor);
				e.Graphics.FillRectangle(brush, Rectangle1);
				brush.Dispose();
			
				brush = new LinearGradientBrush(new Point(this.Width/2-1,0), new Point(this.Width,0), barColor,barColor_1);
				e.Graphics.FillRectangle(brush, Rectangle2);
				brush.Dispose();
			}
			
			
			// separators
			
			float separatorSize =1f;
			// For example, width 150 and 10 separators give 15 px spacing; with the count at 0 and
			// a height of 15, the spacing is 10.05 px.
			if (_Orientation == FlexOrientations.Horizontal || _Orientation == FlexOrientations.HorizontalReversed)
			{
				if (nSeparatorCounts != 0)
				{
					separatorSize = (float)ClientRectangle.Width/(float)nSeparatorCounts;
				}
				else
				{
					separatorSize = (float)(Height*0.67);
				}
			}
			else
			{
				if (nSeparatorCounts != 0)
				{
					separatorSize = (float)ClientRectangle.Height/(float)nSeparatorCounts;
				}
				else
				{
					separatorSize = (float)(Width*0.67);
				}
			}
			// Number of separator lines inside the filled length, truncated: fillLevel 60 with
			// spacing 15 gives lines at 15, 30, 45 and 60. A negative fillLevel gives zero or
			// less, so no lines are drawn.
			int nSeparatorPartLevel = (int)(fillLevel/separatorSize);
			// Separators use a very light version of the chosen bar colour so they stand out
			// against the fill.
			Color separatorColor = System.Windows.Forms.ControlPaint.LightLight(barColor);
			
			switch (this._FillStyle)
			{
				case FlexProgressBarFillStyles.Dashed:
					using (Pen p = new Pen (separatorColor,1))
					{
						for (int i=1;i<=nSeparatorPartLevel;i++)
						{
							if (_Orientation == FlexOrientations.Horizontal || _Orientation == FlexOrientations.HorizontalReversed)
							{
								// Lines are measured from the left edge, or upward from the bottom
								// for vertical bars, whatever the orientation or zero point.
								e.Graphics.DrawLine(p, separatorSize*i,0,separatorSize*i,this.Height);
							}
							else
							{
								e.Graphics.DrawLine(p, 0,this.Height-separatorSize*i,this.Width,this.Height-separatorSize*i);
							}
						}
					}
					break;
			}
			
			// The text is drawn before the border so the border is painted over any text that
			// reaches the edge.
			PaintText(e.Graphics,textColorOnBackground,textColorOnBar,fillLevel);
			DrawBorder(e.Graphics);
		}
		#endregion

		#region DrawDisplayValue

		/// <summary>
		/// draws the display value depending on the establish DisplayValueStyle
		/// </summary>
		/// <param name="graphics"></param>
		/// <param name="textColorOnBackground"></param>
		/// <param name="textColorOnBar"></param>
		/// <param name="fillLevel">absolute pixel position for different gradient color</param>
		private void PaintText(System.Drawing.Graphics graphics,Color textColorOnBackground,Color textColorOnBar,int fillLevel)
		{
			// Same zero point as zeroPosition in OnPaint, but always measured along Width.
			int widthForZero = 0;
			
			if (bSigned)
			{
				widthForZero = (int)((float)System.Math.Abs(_Minimum)/(float)(_Maximum-_Minimum)*Width);
			}
			
			string outputValue = "";
			string outputSignString = "";

			switch (_DisplayValueStyle)
			{
				case FlexProgressBarDisplayValueStyles.None:
					//display nothing
					return;
					
				case FlexProgressBarDisplayValueStyles.Numeric:
					//display the value
					double normalizedValue = 0;
					if (Signed)
					{
						// Signed uses the raw value; unsigned adds Minimum back to recover Value.
						// For example, value 40, factor 0.5 and offset 10 give 30, which prints as
						// "30.0" with one decimal digit, plus the unit. No format provider is
						// passed, so the current culture sets the decimal separator.
						normalizedValue = nActValue*DisplayValueFactor + DisplayValueOffset;
					}
					else
					{
						normalizedValue = (nActValue+Minimum)*DisplayValueFactor + DisplayValueOffset;
					}
					outputValue = normalizedValue.ToString(sDisplayValueDecimalDigitsFormat) +this.sDisplayValueUnit;
					break;
						
				case FlexProgressBarDisplayValueStyles.Percentage:
					//display percentage
					int displayRange = _Maximum - _Minimum;
					if (displayRange>0)
					{
						// For example, range 200 and nActValue 50 give "25.0" followed by "%". The
						// invariant culture always uses a dot here.
						outputValue = ((nActValue*100f)/displayRange).ToString("0.0",System.Globalization.NumberFormatInfo.InvariantInfo);
						outputSignString = "%";
					}
					else
					{
						// A zero range shows just a space and the percent sign instead of dividing
						// by zero.
						outputValue = " ";
						outputSignString = "%";
					}
					break;
			}
			

			Font font = this.Font;
			// The measured size of the full string decides both the text rectangle and where the
			// colour split falls.
			SizeF stringSize = graphics.MeasureString(outputValue+outputSignString, font);
			
			int width = (int)stringSize.Width+1;
			int height = (int)stringSize.Height+1;
			// The right edge of the text sits at DisplayValuePosition percent of the width. For
			// example, width 150, position 50 and a 30 px wide text give x = 45. Position 0 puts
			// the text left of the control.
			int x = ClientRectangle.Width * DisplayValuePosition/100 - width;
			int y = ClientRectangle.Height/2 - height/2;
			Rectangle displayValueRectangle = new Rectangle(x,y,width,height);
			// The size is replaced by the rounded-up measured size, while x and y keep the earlier
			// truncated-plus-one values.
			displayValueRectangle.Size = new Size((int)System.Math.Ceiling(stringSize.Width),(int)System.Math.Ceiling(stringSize.Height));
			
			int angle = 0;
			float part = 0;
			// part becomes the fraction of the text rectangle that lies over the bar. For example,
			// fillLevel 60, text x 45 and width 30 give 15/30 = 0.5.
			if (_Orientation == FlexOrientations.Horizontal || _Orientation == FlexOrientations.HorizontalReversed)
			{
				if (bSigned == false)
				{
					//display normal
					angle = 0;
					int relLevel = displayValueRectangle.X;
					part = (fillLevel - relLevel);
					if (part<0)
						part = 0;
					if (part>displayValueRectangle.Width)
						part = displayValueRectangle.Width;
				}
				else
				{
					if (nActValue>=0)
					{
						//display normal
						angle = 0;
						// Computed only when the zero point lies left of the text's start;
						// otherwise part stays 0 and the text uses the background text colour.
						if (widthForZero<displayValueRectangle.X)
						{
							fillLevel = widthForZero + fillLevel;
							part = (fillLevel - displayValueRectangle.X);
							if (part<0)
								part = 0;
							if (part>displayValueRectangle.Width)
								part = displayValueRectangle.Width;
						}
					}
					else
					{
						//display from right
						angle = 180;
						// fillLevel is negative here, so zero plus fill gives the bar's left edge.
						// With angle 180 the gradient runs right to left. For example, zero 50 and
						// fill -25 give 25; text at 45 with width 30 gives 75 - 25 = 50, clamped
						// to 30.
						fillLevel = widthForZero + fillLevel;
						part = (displayValueRectangle.X+displayValueRectangle.Width)-System.Math.Abs(fillLevel);
						if (part <0)
							part = 0;
						if (part > displayValueRectangle.Width)
							part = displayValueRectangle.Width;
					}
				}
				// Normalised to 0..1 so it can serve as a Blend position.
				part = part/(float)displayValueRectangle.Width;
			}
			else //vertikal
			{
				angle = 0;
				// Compares fillLevel with the top of the vertically centred text and normalises by
				// text height, while the gradient angle stays 0.
				int relLevel = this.Height/2 - displayValueRectangle.Height/2;
				part = (fillLevel - relLevel);
				if (part<0)
					part = 0;
				if (part>displayValueRectangle.Height)
					part = displayValueRectangle.Height;
				part = part/(float)displayValueRectangle.Height;
			}
			
			
			// The gradient spans the text rectangle from the on-bar colour to the background text
			// colour.
			LinearGradientBrush brush1 = new LinearGradientBrush(
				displayValueRectangle, 
				textColorOnBar,
				textColorOnBackground,
				angle);
			try 
			{
				// Positions {0, part, part, 1} with factors {0, 0, 1, 1} make a hard switch at
				// part instead of a fade. If assigning the blend throws, the exception is ignored
				// and the brush keeps its plain two-colour gradient.
				Blend b = new Blend();
				b.Positions = new float[] {0, part, part, 1.0f};
				b.Factors = new float[] {0f, 0f, 1f, 1f};
				brush1.Blend = b;
			}
			catch{}
			graphics.DrawString(outputValue+outputSignString, 
				font,
				brush1,
				displayValueRectangle);
			
			brush1.Dispose();
		}
		#endregion
		#region DrawBorder
		/// <summary>
		/// paints a border around the control
		/// </summary>
		/// <param name="g"></param>
		protected void DrawBorder(Graphics g)
		{
			// The border always covers the full client area from the origin, using the stored
			// border colour and the 3D style.
			Rectangle rect = new Rectangle(0,0,this.ClientRectangle.Width,this.ClientRectangle.Height);
			FlexControlPaint.DrawBorder3D(g,rect,_BorderColor,this.Border3DStyle);
		}
		#endregion
	}
}
