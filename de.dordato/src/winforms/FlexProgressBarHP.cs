/*
 * Draws a Windows Forms progress bar whose value is a float, with optional gradient shading,
 * dashed separators, color changes at two percentage levels, a signed mode that fills outward from
 * the zero point, four orientations and a numeric or percentage label. Every property setter
 * stores its value and calls Invalidate, so all drawing happens in OnPaint. OnPaint clamps the
 * value into fActValue and picks the bar and back colors. It then fills the background, turns the
 * value into a pixel fill length, draws the two shaded halves and the separators, and finishes
 * with PaintText and DrawBorder. PaintText reads fActValue from the paint that calls it, and the
 * tolerance and format fields are kept in step with the decimal digit count by the
 * DisplayValueDecimalDigits setter.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using de.dordato.util;

namespace de.dordato.winforms
{
	/// <summary>
	/// bar with higher performance
	/// </summary>

	[Description("Flex Progress Bar")]
	[ToolboxBitmap(typeof(ProgressBar))]
	public class FlexProgressBarHP : Control
	{
		#region fields

		/// <summary>
		/// Read through the BarColor property, whose getter returns Gray while the control is
		/// disabled, so a disabled bar is painted gray.
		/// </summary>
		private Color _BarColor=Color.Blue;
		/// <summary>
		/// When Empty, OnPaint passes ForeColor as the text color over the filled part too.
		/// </summary>
		private Color _ForeColorOnBar=Color.Empty;
		
		/// <summary>
		/// The four level colors stay unused while Empty, because OnPaint only takes a level color
		/// when it differs from Color.Empty.
		/// </summary>
		private Color _BarColorLevel1=Color.Empty;
		private Color _BarColorLevel2=Color.Empty;
		private Color _BackColorLevel1=Color.Empty;
		private Color _BackColorLevel2=Color.Empty;
		/// <summary>
		/// DrawBorder passes this field itself to FlexControlPaint.DrawBorder3D, so the Gray
		/// returned by the BorderColor getter for a disabled control is not what gets drawn.
		/// </summary>
		private Color _BorderColor=Color.Empty;
		/// <summary>
		/// When true, OnPaint replaces the background with a darkened bar color, which overrides
		/// BackColor and both level back colors.
		/// </summary>
		private bool bBackColorAutomatic=true;
		private bool bGradientStyle=false;
		private FlexProgressBarFillStyles _FillStyle=FlexProgressBarFillStyles.Solid;
		/// <summary>
		/// 0 makes OnPaint space separators at 0.67 times the bar thickness; any other value
		/// divides the control length by this count.
		/// </summary>
		private int nSeparatorCounts=0;
		private FlexProgressBarDisplayValueStyles _DisplayValueStyle=FlexProgressBarDisplayValueStyles.None;
		/// <summary>
		/// Digit count, format string and tolerance change together in the
		/// DisplayValueDecimalDigits setter; the tolerance 1.0 matches the default of 0 digits.
		/// </summary>
		private int nDisplayValueDecimalDigits=0;
		private string sDisplayValueDecimalDigitsFormat="0";
		private float fValueTolerance=1.0F;
		private float nDisplayValueFactor=1.0F;
		private float nDisplayValueOffset=0;
		private string sDisplayValueUnit="";
		private int nDisplayValuePosition=50; //position in percentage of the control width. Range={left 0..100 right}
		private Border3DStyle _Border3DStyle=Border3DStyle.Flat;
		private FlexOrientations _Orientation=FlexOrientations.Horizontal;
		/// <summary>
		/// The Value setter does not clamp, so this can lie outside Minimum..Maximum and also
		/// drives the step methods; only OnPaint clamps, into fActValue.
		/// </summary>
		private float fValue=0;
		private float fMinimum=0;
		private float fMaximum=100;
		/// <summary>
		/// In signed mode the bar is drawn from the pixel position of zero instead of from the
		/// start of the control.
		/// </summary>
		private bool bSigned=false;
		/// <summary>
		/// Both levels are percentages of the range kept within 0..100 with level 1 never above
		/// level 2 by their setters; the default 100 means no color change, since a percentage must
		/// be strictly greater than the level.
		/// </summary>
		private int nColorChangeLevel1=100;
		private int nColorChangeLevel2=100;
		private float fStep=10;
		/// <summary>
		/// Set at the start of each OnPaint: fValue clamped to the range, then reduced by Minimum
		/// when not signed, so 0 means an empty bar; PaintText reads it afterwards.
		/// </summary>
		private float fActValue;

		#endregion

		#region constructor

		public FlexProgressBarHP()
		{
			// ResizeRedraw repaints the whole control after a resize, and double buffering with
			// all painting in WM_PAINT keeps the full repaint from flickering.
			this.Size=new Size(150,15);
			this.SetStyle(ControlStyles.ResizeRedraw|ControlStyles.AllPaintingInWmPaint|ControlStyles.DoubleBuffer,true);
		}

		#endregion

		#region designer properties

        [Description("Color of the progress bar")]
        [DefaultValue(typeof(Color), "Blue")]
        [Category("FlexProgressBar")]
        public Color BarColor
        {
            set
            {
                if(this._BarColor!=value)
                {
                    this._BarColor=value;
                    this.Invalidate();
                }
            }
            [System.Diagnostics.DebuggerStepThrough]get
            {
                if(!this.Enabled)
                    return Color.Gray;
                return this._BarColor;
            }
        }

        [Description("Color of the fore color if the bar is beyond the text")]
        [DefaultValue(typeof(Color), "Empty")]
        [Category("Appearance")]
        public Color ForeColorOnBar
        {
            set
            {
                if(this._ForeColorOnBar!=value)
                {
                    this._ForeColorOnBar=value;
                    this.Invalidate();
                }
            }
            [System.Diagnostics.DebuggerStepThrough]get
            {
                return this._ForeColorOnBar;
            }
        }

		[Description("Color of the progress bar,if value is greater than level 1")]
		[DefaultValue(typeof(Color),"Empty")]
		[Category("FlexProgressBar")]
		public Color BarColorLevel1
		{
			set
			{
				if(this._BarColorLevel1!=value)
				{
					this._BarColorLevel1=value;
					Invalidate();
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				// Gray is only returned when a level color was set, so an unset level stays Empty
				// and OnPaint still skips it when disabled.
				if(!this.Enabled && _BarColorLevel1!=Color.Empty)
					return Color.Gray;
				return this._BarColorLevel1;
			}
		}

		[Description("Color of the progress bar,if value is greater than level 2")]
		[DefaultValue(typeof(Color),"Empty")]
		[Category("FlexProgressBar")]
		public Color BarColorLevel2
		{
			set
			{
				if(this._BarColorLevel2!=value)
				{
					this._BarColorLevel2=value;
					this.Invalidate();
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				if(!this.Enabled && _BarColorLevel2!=Color.Empty)
					return Color.Gray;
				return this._BarColorLevel2;
			}
		}

		[Description("Color of the background,if value is greater than level 1")]
		[DefaultValue(typeof(Color),"Empty")]
		[Category("FlexProgressBar")]
		public Color BackColorLevel1
		{
			set
			{
				if(this._BackColorLevel1!=value)
				{
					this._BackColorLevel1=value;
					Invalidate();
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				return this._BackColorLevel1;
			}
		}

		[Description("Color of the background,if value is greater than level 2")]
		[DefaultValue(typeof(Color),"Empty")]
		[Category("FlexProgressBar")]
		public Color BackColorLevel2
		{
			set
			{
				if(this._BackColorLevel2!=value)
				{
					this._BackColorLevel2=value;
					Invalidate();
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				return this._BackColorLevel2;
			}
		}

		[Description("Border color of FlexProgressBarHP")]
		[DefaultValue(typeof(Color),"Empty")]
		[Category("FlexProgressBar")]
		public Color BorderColor
		{
			set
			{
				if(this._BorderColor!=value)
				{
					this._BorderColor=value;
					Invalidate();
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				if(!this.Enabled && _BorderColor!=Color.Empty)
					return Color.Gray;
				return this._BorderColor;
			}
		}

		[Description("Automatic determination of back color")]
		[DefaultValue(typeof(bool),"true")]
		[Category("FlexProgressBar")]
		public bool BackColorAutomatic
		{
			set
			{
				if (bBackColorAutomatic!=value)
				{
					bBackColorAutomatic=value;
					Invalidate();
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				return bBackColorAutomatic;
			}
		}

		[Description("Style of progress bar gradient")]
		[DefaultValue(typeof(bool),"false")]
		[Category("FlexProgressBar")]
		public bool GradientStyle
		{
			set
			{
				if (bGradientStyle!=value)
				{
					bGradientStyle=value;
					Invalidate();
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				return bGradientStyle;
			}
		}

		[Description("The fill style of the progress bar.")]
		[DefaultValue(typeof(FlexProgressBarFillStyles),"Solid")]
		[Category("FlexProgressBar")]
		public FlexProgressBarFillStyles FillStyle
		{
			set
			{
				if (_FillStyle!=value)
				{
					_FillStyle=value;
					Invalidate();
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				return _FillStyle;
			}
		}

		[Description("Counts of separators in the progress bar0 uses internal default heigth/width ratio")]
		[DefaultValue(typeof(int),"0")]
		[Category("FlexProgressBar")]
		public int SeparatorCount
		{
			set
			{
				if (nSeparatorCounts!=value)
				{
					nSeparatorCounts=value;
					Invalidate();
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				return nSeparatorCounts;
			}
		}

		[Description("Style to display the progress value")]
		[DefaultValue(typeof(FlexProgressBarDisplayValueStyles),"None")]
		[Category("FlexProgressBar")]
		public FlexProgressBarDisplayValueStyles DisplayValueStyle
		{
			set
			{
				if (_DisplayValueStyle!=value)
				{
					_DisplayValueStyle=value;
					Invalidate();
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				return _DisplayValueStyle;
			}
		}

		[Description("Number of decimal digits for the display value")]
		[DefaultValue(0)]
		[Category("FlexProgressBar")]
		public int DisplayValueDecimalDigits
		{
			set
			{
				if (nDisplayValueDecimalDigits!=value)
				{
					nDisplayValueDecimalDigits=value;

					// Builds the format and the tolerance one digit finer than the shown
					// precision: 2 digits give the format "0.00" and parse "0.001" to 0.001; 0 or
					// a negative count gives "0" and parses "01" to 1.
					string sTmpFormat="0";
					float nTmpToleranceValue=1.0F;
					if (DisplayValueDecimalDigits>0)
					{
						sTmpFormat="0.";
						for (int i=0;i<DisplayValueDecimalDigits;i++)
						{
							sTmpFormat+="0";
						}
					}
				
					sDisplayValueDecimalDigitsFormat=sTmpFormat;
					// The invariant culture makes "." parse as the decimal point whatever the
					// current culture; if parsing fails the old tolerance is kept.
					if (float.TryParse(sTmpFormat+"1",NumberStyles.Float,CultureInfo.InvariantCulture,out nTmpToleranceValue))
					{
						fValueTolerance=nTmpToleranceValue;
					}

					Invalidate();
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				return nDisplayValueDecimalDigits;
			}
		}

		[Description("Factor for the display value")]
		[DefaultValue(1.0F)]
		[Category("FlexProgressBar")]
		public float DisplayValueFactor
		{
			set
			{
				if (nDisplayValueFactor!=value)
				{
					nDisplayValueFactor=value;
					Invalidate();
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				return nDisplayValueFactor;
			}
		}

		[Description("Offset for the display value")]
		[DefaultValue(0.0F)]
		[Category("FlexProgressBar")]
		public float DisplayValueOffset
		{
			set
			{
				if (nDisplayValueOffset!=value)
				{
					nDisplayValueOffset=value;
					Invalidate();
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				return nDisplayValueOffset;
			}
		}

		[Description("Unit for the display value")]
		[DefaultValue("")]
		[Category("FlexProgressBar")]
		public string DisplayValueUnit
		{
			set
			{
				if (this.sDisplayValueUnit!=value)
				{
					sDisplayValueUnit=value;
					Invalidate();
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				return sDisplayValueUnit;
			}
		}

		[Description("The position of the display value in percentage of the control width (100=right,0=left)")]
		[DefaultValue(50)]
		[Category("FlexProgressBar")]
		public int DisplayValuePosition
		{
			set
			{
				if (nDisplayValuePosition!=value)
				{
					// A value outside 0..100 throws, but only when it differs from the stored
					// value.
					if (value>=0 && value<=100)
					{
						nDisplayValuePosition=value;
						Invalidate();
					}
					else 
					{
						throw new ArgumentOutOfRangeException("Value has to be 0 <= value <= 100");
					}
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				return nDisplayValuePosition;
			}
		}
		
		[Description("3D Borderstyle for the progres bar")]
		[DefaultValue(typeof(Border3DStyle),"Flat")]
		[Category("FlexProgressBar")]
		public Border3DStyle Border3DStyle
		{
			set
			{
				if(this._Border3DStyle!=value)
				{
					this._Border3DStyle = value;
					Invalidate();
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				return _Border3DStyle;
			}
		}

		[Description("The orientation of the progress bar")]
		[DefaultValue(typeof(FlexOrientations),"Horizontal")]
		[Category("FlexProgressBar")]
		public FlexOrientations Orientation
		{
			set
			{
				if(this._Orientation!=value)
				{
					this._Orientation=value;
					// Width and Height are swapped on every change of orientation, whichever two
					// values are involved.
					int tmp=this.Width;
					this.Width=this.Height;
					this.Height=tmp;
					Invalidate();
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				return _Orientation;
			}
		}

		[Description("The current value for the FlexProgressBarHP, in the range specified by the Minimum and Maximum properties.")]
		[Category("FlexProgressBar")]
		[RefreshProperties(RefreshProperties.All)]
		[DefaultValue(typeof(float),"25.0")]
		public float Value
		{
			set
			{
				if (this.fValue != value)
				{
					// No clamping here; a value beyond Maximum or below Minimum is drawn as full
					// or empty by OnPaint.
					this.fValue = value;
					Invalidate();
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				return fValue;
			}
		}

		[Description("The lower bound of the range this FlexProgressbar is working with.")]
		[Category("FlexProgressBar")]
		[DefaultValue(typeof(float),"0.0")]
		[RefreshProperties(RefreshProperties.All)]
		public float Minimum 
		{
			set
			{
				if (fMinimum != value)
				{
					// Raising the minimum drags Maximum and the value up with it: with 0..100 and
					// value 10, setting 150 makes minimum, maximum and value all 150.
					fMinimum = value;
					if (fMinimum > fMaximum)
						fMaximum = fMinimum;
					if (fMinimum > fValue)
						fValue = fMinimum;
					Invalidate();
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				return fMinimum;
			}
		}

		[Description("The upper bound of the range this FlexProgressbar is working with.")]
		[DefaultValue(typeof(float),"100.0")]
		[Category("FlexProgressBar")]
		[RefreshProperties(RefreshProperties.All)]
		public float Maximum 
		{
			set
			{
				if (fMaximum != value)
				{
					// Lowering the maximum drags the value and Minimum down with it, the mirror of
					// the Minimum setter.
					fMaximum = value;
					if (fMaximum < this.fValue)
						fValue = fMaximum;
					if (fMaximum < fMinimum)
						fMinimum = fMaximum;
					Invalidate();
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				return fMaximum;
			}
		}

		[Description("Enables or disables signed calculation and display")]
		[DefaultValue(typeof(bool),"false")]
		[Category("FlexProgressBar")]
		[RefreshProperties(RefreshProperties.All)]
		public bool Signed
		{
			set
			{
				if (bSigned != value)
				{
					bSigned=value;
					Invalidate();
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				return bSigned;
			}
		}

		[Description("The pecentage value for the level 1.If the percentage equivalent of value exceeds level 1,the bar color changes to the predefined bar color for level 1.")]
		[Category("FlexProgressBar")]
		[DefaultValue(typeof(int),"100")]
		public int ColorChangeLevel1
		{
			set
			{
				if (this.nColorChangeLevel1 != value) 
				{
					// Clamped to 0..100 and then to level 2: with level 2 at 60, setting 80 stores
					// 60.
					nColorChangeLevel1 = value;
					if (nColorChangeLevel1 > 100) nColorChangeLevel1 = 100;
					if (nColorChangeLevel1 < 0) nColorChangeLevel1 = 0;
					if (nColorChangeLevel1 > nColorChangeLevel2)
						nColorChangeLevel1 = nColorChangeLevel2;
					Invalidate();
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				return nColorChangeLevel1;
			}
		}
		
		[Description("The pecentage value for the level 2.If the percentage equivalent of value exceeds level 2,the bar color changes to the predefined bar color for level 2.")]
		[Category("FlexProgressBar")]
		[DefaultValue(typeof(int),"100")]
		public int ColorChangeLevel2
		{
			set
			{
				if (this.nColorChangeLevel2 != value) 
				{
					// Clamped to 0..100 and then raised to level 1 if it would fall below it.
					nColorChangeLevel2 = value;
					if (nColorChangeLevel2 > 100) nColorChangeLevel2 = 100;
					if (nColorChangeLevel2 < 0) nColorChangeLevel2 = 0;
					if (nColorChangeLevel2 < nColorChangeLevel1)
						nColorChangeLevel2 = nColorChangeLevel1;
					Invalidate();
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				return nColorChangeLevel2;
			}
		}
		
		[Description("The amount to jump the current value of the control by when the Step() method is called.")]
		[DefaultValue(typeof(float),"10")]
		[Category("FlexProgressBar")]
		public float Step
		{
			set
			{
				if (this.fStep != value) 
				{
					fStep = value;
					Invalidate();
				}
			}
			[System.Diagnostics.DebuggerStepThrough]get
			{
				return fStep;
			}
		}

		#endregion

		#region ui methods

		public void PerformStep()
		{
			// The step is added only while the value is below the maximum, so it can overshoot: 95
			// with step 10 becomes 105, and the next call sets it back to 100; OnPaint draws the
			// overshoot as full.
			if (fValue < fMaximum) 
			{
				fValue += fStep;
			}
			else 
			{
				fValue = fMaximum;
			}
			Invalidate();
		}

		public void PerformStepBack()
		{
			// Mirror of PerformStep: it can go below the minimum by up to one step, and the next
			// call snaps it to the minimum.
			if (fValue > fMinimum) 
			{
				fValue -= fStep;
			}
			else 
			{
				fValue = fMinimum;
			}
			Invalidate();
		}

		public void Increment(float value) 
		{
			// Same overshoot pattern as PerformStep, with the given amount instead of Step.
			if (fValue < fMaximum) 
			{
				fValue += value;
			}
			else 
			{
				fValue = fMaximum;
			}
			Invalidate();
		}

		public void Decrement(float value) 
		{
			if (fValue > fMinimum) 
				fValue -= value;
			else 
				fValue = fMinimum;
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Clamp into the range for drawing only; fValue itself is left as set.
			if (fValue<fMinimum)
				fActValue=fMinimum;
			else if (fValue>fMaximum)
				fActValue=fMaximum;
			else
				fActValue=fValue;

			// Unsigned values become distances from the minimum: range 20..120 with value 70 gives
			// fActValue 50.
			if(!this.bSigned)
				fActValue-=fMinimum;

			Color tmpBarColor=BarColor;
			Color tmpBarColor2;
			Color tmpBackColor=this.BackColor;
			float fTmpValueLength = fMaximum - fMinimum;
					
			// A zero or negative range skips the level colors and avoids dividing by it. The
			// integer percentage is measured from the minimum in both modes: signed -50..50 with
			// value 0 gives (0+50)*100/100 = 50; unsigned 20..120 with fActValue 50 gives 50.
			// Level 2 is tested after level 1, so its colors win when both are exceeded.
			if (fTmpValueLength > 0)
			{
				//level 1
				int nTmpPercentage=(int)(((bSigned ? fActValue-fMinimum : fActValue)*100.0F)/fTmpValueLength);
				if (nTmpPercentage > nColorChangeLevel1)
				{					
					if (BarColorLevel1!=Color.Empty)
					{
						tmpBarColor=BarColorLevel1;
					}
					if (BackColorLevel1!=Color.Empty)
					{
						tmpBackColor=BackColorLevel1;
					}
				}
				//level 2
				if (nTmpPercentage > nColorChangeLevel2)
				{					
					if (BarColorLevel2!=Color.Empty)
					{
						tmpBarColor=BarColorLevel2;
					}
					if (BackColorLevel2!=Color.Empty)
					{
						tmpBackColor=BackColorLevel2;
					}
				}
			}

			// Without gradient both brush colors are equal, so the gradient brushes below paint a
			// flat color.
			if(!this.bGradientStyle)
				tmpBarColor2=tmpBarColor;
			else
				tmpBarColor2=ControlPaint.Dark(tmpBarColor);

			if(this.bBackColorAutomatic)
				tmpBackColor=ControlPaint.Dark(tmpBarColor);
			
			// The whole client area gets the back color first; the bar, separators, text and
			// border are drawn over it.
			using (SolidBrush tmpTransparentBrush=new SolidBrush(tmpBackColor))
			{
				e.Graphics.FillRectangle(tmpTransparentBrush, this.ClientRectangle);
			}
			
			
			Color tmpTextColorOnBackground=this.ForeColor;
			Color tmpTextColorOnBar=(ForeColorOnBar==Color.Empty)?ForeColor:ForeColorOnBar;
			
			// check, if something have to be drawn		
			if(FloatEqual(this.fMaximum,fMinimum,fValueTolerance) ||
				FloatEqual(this.fActValue,0,fValueTolerance))
			{
				// Reached when the range or fActValue is within fValueTolerance of zero. With 0
				// decimal digits the tolerance is 1, so an unsigned value less than 1 unit above
				// the minimum paints an empty bar.
				this.DrawBorder(e.Graphics);
				this.PaintText(e.Graphics,tmpTextColorOnBackground,tmpTextColorOnBar,0);
				return;
			}


			//calculate fill level
			int nFillLevel=0;
			// nFillLevel is the bar length in pixels; in signed mode it is negative for negative
			// values.
			if(this.bSigned)
			{				
				if(this._Orientation==FlexOrientations.Horizontal ||
					this._Orientation==FlexOrientations.HorizontalReversed)
				{
					if(fActValue>=0)
					{
						// Positive side: the part of the width right of zero is max/range*Width.
						// With -50..50 and width 200 that is 100 px, and a value of 25 fills
						// 100*25/50 = 50 px.
						int nFullWidth=(int)(((float)fMaximum/(float)(fMaximum-fMinimum))*(float)this.Width);
						nFillLevel=(int)((float)nFullWidth*fActValue/(float)fMaximum);
					}
					else
					{
						// Negative side: both factors are negative, so with -50..50, width 200 and
						// value -25 this gives -100*(-25)/(-50) = -50 px, a fill to the left of
						// zero.
						int nFullWidth=(int)(((float)fMinimum/(float)(fMaximum-fMinimum))*(float)this.Width);
						nFillLevel=(int)((float)nFullWidth*fActValue/(float)fMinimum);
					}
				}
				else
				{
					// Vertical signed fill is value/range times Height, keeping the sign of the
					// value: height 100, range 100 and value -25 give -25.
					nFillLevel=(int)((float)this.Height*(float)(fActValue)/(float)(fMaximum-fMinimum));
				}
			}
			else
			{
				if(this._Orientation==FlexOrientations.Horizontal ||
					this._Orientation==FlexOrientations.HorizontalReversed)
				{
					// Unsigned fill is fActValue/range times the length: width 150, range 100 and
					// fActValue 50 give 75 px. Truncation to 0 falls through to the else branch
					// that draws no bar.
					nFillLevel=(int)((float)this.Width*(float)(fActValue)/(float)(fMaximum-fMinimum));
				}
				else
				{
					nFillLevel=(int)((float)this.Height*(float)(fActValue)/(float)(fMaximum-fMinimum));
				}
			}


			//draw filled level, if it's greater than 0				
			if(nFillLevel!=0)
			{
				// Computes the critcal length
				int nTmpControlLength=(this._Orientation==FlexOrientations.Horizontal
											|| _Orientation==FlexOrientations.HorizontalReversed)?
											this.Width:this.Height;
				// Pixel distance from the start to the zero point, |min|/range times the length:
				// -50..50 over 200 px gives 100. Only the signed branches use it.
				int nCriticalLength=(int)((((float)System.Math.Abs(this.fMinimum)/(float)(this.fMaximum-this.fMinimum))*nTmpControlLength));


				// r1 and r2 are the two halves of the bar across its thickness, top and bottom or
				// left and right, so each can get its own gradient.
				Rectangle r1=new Rectangle(0,0,0,0);
				Rectangle r2=new Rectangle(0,0,0,0);

				//determine rectangle points
				if(this._Orientation==FlexOrientations.Horizontal ||
					this._Orientation==FlexOrientations.HorizontalReversed)
				{
					if(!this.bSigned)
					{
						// Unsigned horizontal halves start at x 0; an odd height gives the extra
						// pixel to r2, so height 15 splits into 7 and 8.
						r1.Size=new System.Drawing.Size(nFillLevel,this.Height/2);
						r2.Location=new System.Drawing.Point(0,this.Height/2);
						r2.Size=new System.Drawing.Size(nFillLevel,this.Height/2);
						if(this.Height%2==1)
							r2.Height+=1;
					}
					else
					{
						if(fActValue>=0)
						{
							r1.Location=new System.Drawing.Point(nCriticalLength,0);
							r1.Size=new Size(nFillLevel,this.Height/2);
							r2.Location=new System.Drawing.Point(nCriticalLength,this.Height/2);
							r2.Size=new System.Drawing.Size(nFillLevel,this.Height/2);
						}
						else
						{
							// A negative fill starts left of zero and extends right by |fill|:
							// zero at 100 px with fill -50 gives x 50 and width 50.
							r1.Location=new System.Drawing.Point(nCriticalLength+nFillLevel,0);
							r1.Size=new System.Drawing.Size((int)System.Math.Abs(nFillLevel),this.Height/2);
							r2.Location=new System.Drawing.Point(nCriticalLength+nFillLevel,this.Height/2);
							r2.Size=new System.Drawing.Size((int)System.Math.Abs(nFillLevel),this.Height/2);
						}
						if(this.Height%2==1)
							r2.Height+=1;
					}
				}
				else
				{
					if(!this.bSigned)
					{
						// Vertical bars grow up from the bottom edge, so the top is Height minus
						// the fill.
						r1.Location=new System.Drawing.Point(0,this.Height-nFillLevel);
						r1.Size=new System.Drawing.Size(this.Width/2,nFillLevel);
						r2.Location=new System.Drawing.Point(this.Width/2,this.Height-nFillLevel);
						r2.Size=new System.Drawing.Size(this.Width/2,nFillLevel);
						if(this.Width%2==1)
							r2.Width+=1;
					}
					else
					{
						if(fActValue>=0)
						{
							// Signed vertical positive values sit above the zero line at Height
							// minus the critical length; negative ones start on that line and
							// extend downward.
							r1.Location=new System.Drawing.Point(0,this.Height-nFillLevel-nCriticalLength);
							r1.Size=new System.Drawing.Size(this.Width/2,nFillLevel);
							r2.Location=new System.Drawing.Point(this.Width/2,this.Height-nFillLevel-nCriticalLength);
							r2.Size=new System.Drawing.Size(this.Width/2,nFillLevel);
						}
						else
						{
							r1.Location=new System.Drawing.Point(0,this.Height-nCriticalLength);
							r1.Size=new System.Drawing.Size(this.Width/2,(int)System.Math.Abs(nFillLevel));
							r2.Location=new System.Drawing.Point(this.Width/2,this.Height-nCriticalLength);
							r2.Size=new System.Drawing.Size(this.Width/2,(int)System.Math.Abs(nFillLevel));
						}
						if(this.Width%2==1)
							r2.Width+=1;
					}
				}

				//determine position of the vertical orientated content
				if (this._Orientation==FlexOrientations.VerticalReversed)
				{
					// VerticalReversed moves both halves to the top so the bar grows downward; Y
					// is set to 0 in every case, signed or not.
					r1=new Rectangle(r1.X,0,r1.Width,r1.Height);
					r2=new Rectangle(r2.X,0,r2.Width,r2.Height);
				}
				//determine position of the horizontal orientated content
				else if (this._Orientation==FlexOrientations.HorizontalReversed)
				{
					// HorizontalReversed right-aligns both halves so the bar grows leftward from
					// the right edge.
					r1=new Rectangle(this.Width-r1.Width,r1.Y,r1.Width,r1.Height);
					r2=new Rectangle(this.Width-r2.Width,r2.Y,r2.Width,r2.Height);
				}

				//draw horizontal orientated content
				if(this._Orientation==FlexOrientations.Horizontal || 
					this._Orientation==FlexOrientations.HorizontalReversed)
				{				
					// The top half shades from the edge color at y 0 to the main color at mid
					// height, and the bottom half shades back. With gradient on this gives a bar
					// that is darker at both edges; without it both colors match.
					using (LinearGradientBrush gradBrush=new LinearGradientBrush(new Point(0,0),new Point(0,this.Height/2),tmpBarColor2,tmpBarColor))
					{
						e.Graphics.FillRectangle(gradBrush,r1);
					}
					using (LinearGradientBrush gradBrush=new LinearGradientBrush(new Point(0,this.Height/2-1),new Point(0,this.Height),tmpBarColor,tmpBarColor2))
					{
						e.Graphics.FillRectangle(gradBrush,r2);
					}
				}
				//draw vertically orientated content
				else
				{
					using (LinearGradientBrush gradBrush=new LinearGradientBrush(new Point(0,0),new Point(this.Width/2,0),tmpBarColor2,tmpBarColor))
					{
						e.Graphics.FillRectangle(gradBrush,r1);
					}
					using (LinearGradientBrush gradBrush=new LinearGradientBrush(new Point(this.Width/2-1,0),new Point(this.Width,0),tmpBarColor,tmpBarColor2))
					{
						e.Graphics.FillRectangle(gradBrush,r2);
					}
				}
				

				//draw separators
				float nSeparatorWidthInPixels=1.0f;//width or height of a separator
				// Separator spacing: width 150 with 10 separators gives 15 px; with the default
				// count of 0 and height 15 it is 10.05 px.
				if(this._Orientation==FlexOrientations.Horizontal ||
					_Orientation==FlexOrientations.HorizontalReversed)
				{
					if(this.nSeparatorCounts!=0)//use selected value
						nSeparatorWidthInPixels=(float)this.ClientRectangle.Width/(float)this.nSeparatorCounts;
					else//use internal default ratio
						nSeparatorWidthInPixels=(float)(Height*0.67);
				}
				else
				{
					if(this.nSeparatorCounts!=0)//use selected value
						nSeparatorWidthInPixels=(float)this.ClientRectangle.Height/(float)this.nSeparatorCounts;
					else//use internal default ratio
						nSeparatorWidthInPixels=(float)(Width*0.67);
				}
				// Separators stop at the filled length: fill 75 with 15 px spacing gives lines at
				// 15, 30, 45, 60 and 75. A negative fill gives a negative count, so the loop draws
				// none.
				int nNumOfSeparators=(int)((nFillLevel/nSeparatorWidthInPixels));//counts of separators
				Color tmpSepColor=ControlPaint.LightLight(tmpBarColor);//color of sepator
				//draw separators
				switch(this._FillStyle)
				{
					// Lines are placed at multiples of the spacing measured from the left edge, or
					// from the bottom when vertical, in a much lighter tint of the bar color.
					case FlexProgressBarFillStyles.Dashed:
						using (Pen myPen=new Pen(tmpSepColor,1))
						{
							for(int i=1;i<=nNumOfSeparators;i++)
							{
								if (this._Orientation==FlexOrientations.Horizontal ||
									_Orientation==FlexOrientations.HorizontalReversed)
								{
									e.Graphics.DrawLine(myPen,
										nSeparatorWidthInPixels*i, 0,
										nSeparatorWidthInPixels*i,this.Height);
								}
								else
								{
									e.Graphics.DrawLine(myPen,
										0,this.Height-nSeparatorWidthInPixels*i,
										this.Width,this.Height-nSeparatorWidthInPixels*i);
								}						
							}
						}
						break;

					case FlexProgressBarFillStyles.Solid:
						break;
				}
				// With a bar drawn, the text comes before the border so the border stays on top;
				// without a fill the border is drawn first.
				this.PaintText(e.Graphics,tmpTextColorOnBackground,tmpTextColorOnBar,nFillLevel);
				DrawBorder(e.Graphics);
			}
			else
			{
				DrawBorder(e.Graphics);
				this.PaintText(e.Graphics,tmpTextColorOnBackground,tmpTextColorOnBar,nFillLevel);
			}
		}

		/// <summary>
		/// Draws the label and colors it with a gradient brush that has a hard edge where the bar
		/// ends, so the part of the text over the bar uses textColorOnBar and the rest
		/// textColorOnBackground.
		/// </summary>
		private void PaintText(Graphics graphics,Color textColorOnBackground,
			Color textColorOnBar, int fillLevel)
		{
			// Computes the critcal length
			int nCriticalLength=0;
			// The value and the unit are measured and drawn as one string.
			string sValueAsText="";
			string sValueUnit="";

			// Pixel position of zero across the width, used only for signed horizontal bars.
			if(this.bSigned)
				nCriticalLength=(int)(((float)System.Math.Abs(this.fMinimum)/
					(float)(this.fMaximum-this.fMinimum))*this.Width);

			switch(this._DisplayValueStyle)
			{
				case FlexProgressBarDisplayValueStyles.None:
					// Returns before any measuring or drawing, so no label is painted.
					return;

				case FlexProgressBarDisplayValueStyles.Numeric:
					double dTmpValue=0;
					if(Signed)
					{
						// Signed fActValue is already the real value; unsigned needs the Minimum
						// added back that OnPaint subtracted. With 20..120, fActValue 50, factor 1
						// and offset 0 this shows 70 in the current culture's format.
						dTmpValue = fActValue * DisplayValueFactor + DisplayValueOffset;
					}
					else
					{
						dTmpValue = (fActValue + Minimum) * DisplayValueFactor + DisplayValueOffset;
					}

					sValueAsText=dTmpValue.ToString(sDisplayValueDecimalDigitsFormat)+sDisplayValueUnit;
					
					break;

				case FlexProgressBarDisplayValueStyles.Percentage:
					float fTmpValueLength = fMaximum - fMinimum;
					if (fTmpValueLength>0)
					{
						// fActValue divided by the range, shown with one decimal and the invariant
						// "." separator. Unsigned 20..120 with fActValue 50 shows "50.0"; in
						// signed mode the raw value is used, so -50..50 with value 25 shows
						// "25.0".
						sValueAsText=(this.fActValue*100/fTmpValueLength).ToString("0.0",NumberFormatInfo.InvariantInfo);
						sValueUnit="%";
					}
					else
					{
						// A zero or negative range shows a blank and the percent sign.
						sValueAsText=" ";
						sValueUnit="%";
					}

					break;
			}
			

			Font fnt=this.Font;
			SizeF textSizeF=graphics.MeasureString(sValueAsText+sValueUnit,fnt);
			int textWidth=(int)textSizeF.Width+1;
			int textHeight=(int)textSizeF.Height+1;
			// The text's right edge sits at DisplayValuePosition percent of the width: width 150,
			// position 50 and text width 31 give x 44.
			int textXpos=(this.ClientRectangle.Width*DisplayValuePosition/100)-textWidth;
			int textYpos=this.ClientRectangle.Height/2-(textHeight/2);
			Rectangle textRectangle=new Rectangle(textXpos,textYpos,textWidth,textHeight);
			// Only the size is replaced, by the rounded-up measurement; the position computed
			// above is kept.
			textRectangle.Size=new Size((int)Math.Ceiling(textSizeF.Width),(int)Math.Ceiling(textSizeF.Height));

			//calculate angle
			int nAngle = 0;//left to right
			// Fraction of the text rectangle covered by the bar, used as the split point of the
			// brush blend.
			float fFillLevel=0;//precentage filllevel for the blend method of brush

			if(this._Orientation==FlexOrientations.Horizontal ||
			_Orientation==FlexOrientations.HorizontalReversed)
			{
				if(!this.bSigned)
				{
					nAngle=0; //left to right
					// Pixels of the text covered by the bar, clamped to 0..text width: fill 60
					// with text at x 44 and width 31 covers 16 px, which becomes 16/31, about
					// 0.52.
					fFillLevel=(float)fillLevel - (float)textRectangle.X;
					if(fFillLevel<0) fFillLevel=0;
					if(fFillLevel>textRectangle.Width) fFillLevel=textRectangle.Width;
				}
				else
				{
					if(fActValue>=0)
					{
						nAngle=0;//left to right

						// The bar starts at the zero point, so its end is fillLevel plus the
						// critical length; if zero is not left of the text, fFillLevel stays 0 and
						// the whole label uses the background color.
						if(nCriticalLength<textRectangle.X)	//critical length is before text
						{
							fillLevel+=nCriticalLength;
							fFillLevel=(float)fillLevel - (float)textRectangle.X;
							if(fFillLevel<0) fFillLevel=0;
							if(fFillLevel>textRectangle.Width) fFillLevel=textRectangle.Width;
						}
					}
					else
					{
						// The 180 degree angle runs the gradient right to left, so the split is
						// measured from the text's right edge: zero at 100 and fill -50 put the
						// bar's left end at 50, and text at x 44 with width 31 has 75 - 50 = 25 px
						// covered.
						nAngle=180;	//right to left
						fillLevel+=nCriticalLength;
						fFillLevel=(float)(textRectangle.X+textRectangle.Width) - 
							(float)System.Math.Abs(fillLevel);
						if(fFillLevel<0)fFillLevel=0;
						if(fFillLevel>textRectangle.Width) fFillLevel=textRectangle.Width;
					}
				}
				fFillLevel=fFillLevel/(float)textRectangle.Width;
			}
			else
			{
				nAngle=0;
				// In vertical orientation the fill length is compared with the text top and the
				// fraction taken of the text height, while the gradient angle stays 0.
				float y=this.Height/2-textRectangle.Height/2;
				fFillLevel = (float)fillLevel - y;
				if (fFillLevel<0) fFillLevel = 0;
				if (fFillLevel > textRectangle.Height) fFillLevel = textRectangle.Height;
				fFillLevel=fFillLevel/(float)textRectangle.Height;
			}
			
			//calculating brush
			Brush brush = new LinearGradientBrush(textRectangle
				,textColorOnBar,textColorOnBackground,(float)nAngle);
			// Positions 0, f, f, 1 with factors 0, 0, 1, 1 turn the gradient into a hard step at
			// fraction f. If building or assigning the blend throws, the exception is ignored and
			// the brush keeps its plain two-color gradient.
			try
			{
				Blend blend=new Blend();
				blend.Positions=new float[]{0.0F,fFillLevel,fFillLevel,1.0F};
				blend.Factors=new float[]{0.0F,0.0F,1.0F,1.0F};
				((LinearGradientBrush)brush).Blend=blend;
			}
			catch {}

			// DrawString clips and wraps the label to the text rectangle; the brush is disposed
			// right after.
			graphics.DrawString(sValueAsText+sValueUnit,fnt,brush,textRectangle);
			brush.Dispose();
		}

		protected	void DrawBorder(Graphics g)
		{
			Rectangle r=new Rectangle(0,0,this.ClientRectangle.Width,this.ClientRectangle.Height);
			// Covers the whole client area with the border color field and the 3D style.
			FlexControlPaint.DrawBorder3D(g, r,this._BorderColor,this.Border3DStyle);
		}

		private bool FloatEqual(float nVal1, float nVal2, float nTolerance)
		{
			// The comparison is strict and uses the absolute tolerance: with tolerance 1, values
			// 0.5 apart count as equal and values exactly 1 apart do not.
			return (System.Math.Abs(nVal1 - nVal2) < System.Math.Abs(nTolerance));
		}

		#endregion
	}
}
