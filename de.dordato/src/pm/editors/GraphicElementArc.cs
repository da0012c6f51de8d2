/*
 * Builds an elliptical arc figure from one stored point, a width, a height, a start angle and a
 * sweep angle; createFigure adds the arc to a new GraphicsPath held in Element. The property
 * setters clamp both sizes to at least 0.01 and call Invalidate only when a value really changes.
 * Paint checks bInvalidate and, when it is set, disposes the old path, resets the point's offset
 * to half the size and rebuilds the path before the base class paints. GenerateGraphicsPathString
 * writes the six arc values, followed by whatever the base class appends.
 */
namespace de.dordato.pm.editors {
    #region Using Directives
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using System.Globalization;
    #endregion Using Directives

    /// <summary>
    /// GraphicElementArc
    /// </summary>
    public class GraphicElementArc : GraphicElement {
        #region Private Declaration 
        /// <summary>
        /// The only point added through AddPoint; GetPointData()[0] gives the top-left of the arc's
        /// bounding rectangle, and its OffsetF is kept at half the width and height.
        /// </summary>
        private PointElement peOffset = null;
        private float _StartAngle = 0;
        private float _SweepAngle = 0;
        private float _WidthF = 0;
        private float _HeightF = 0;
        #endregion Private Declaration 

        #region Constructor and Destructor  
        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicElementArc">GraphicElementArc</see> class.
        /// </summary>
        public GraphicElementArc(Control associatedControl, GraphicElementController graphicsPathController, GrabberController grabberController, 
            float fX, float fY, float fWidth, float fHeight, float fStartAngle, float fSweepAngle)
            : base(associatedControl, graphicsPathController, grabberController) {
            // The size is set before the point so the offset below uses the clamped values; for
            // example, a width of 0 is stored as 0.01, which gives an offset X of 0.005.
            WidthF = fWidth;
            HeightF = fHeight;
            peOffset = AddPoint(new PointF(fX, fY));
            peOffset.OffsetF = new PointF(WidthF / 2, HeightF / 2);
            StartAngle = fStartAngle;
            SweepAngle = fSweepAngle;
            // createFigure reads GetPointData()[0], so it must run after AddPoint.
            createFigure();
        }
        #endregion Constructor and Destructor  

        #region Properties 
        public float StartAngle {
            get {
                return _StartAngle;
            }
            set {
                // Assigning the current angle does nothing; only a real change calls Invalidate.
                if (_StartAngle != value) {
                    _StartAngle = value;
                    Invalidate();
                }
            }
        }
        public float SweepAngle {
            get {
                return _SweepAngle;
            }
            set {
                if (_SweepAngle != value) {
                    _SweepAngle = value;
                    Invalidate();
                }
            }
        } 
        public float WidthF {
            get {
                return _WidthF;
            }
            set {
                if (_WidthF != value) {
                    // Zero and negative values are clamped to 0.01 so the rectangle never
                    // collapses; the equality check runs before clamping, so setting 0 while 0.01
                    // is stored still counts as a change.
                    if (value < 0.01f) {
                        _WidthF = 0.01f;
                    } else {
                        _WidthF = value;
                    }
                    Invalidate();
                }
            }
        }
        public float HeightF {
            get {
                return _HeightF;
            }
            set {
                if (_HeightF != value) {
                    if (value < 0.01f) {
                        _HeightF = 0.01f;
                    } else {
                        _HeightF = value;
                    }
                    Invalidate();
                }
            }
        }
        #endregion Properties 

        #region Paint Method 
        public override void Paint(Graphics g) {
            // The path is rebuilt only when flagged. The old path is disposed before createFigure
            // replaces Element, and the offset is recomputed first because WidthF or HeightF may
            // have changed; 40x20 gives (20,10).
            if (bInvalidate) {
                if (Element != null) {
                    Element.Dispose();
                }
                peOffset.OffsetF = new PointF(WidthF / 2, HeightF / 2);
                createFigure();
            }
            base.Paint(g);
        }
        #endregion Paint Method 
        
        #region Other Methods 
        public override void CloseFigure() {
            base.CloseFigure();
        }
        public override string GenerateGraphicsPathString() {
            string strResult = "Arc";
            string[] arrParameter = new string[6];
            PointF[] arrPoint = GetPointData();
            // Invariant culture keeps a dot as the decimal mark whatever the locale, so numbers
            // never clash with the comma separator; point (10,5), size 40x20, start 0 and sweep 90
            // give "Arc(10,5,40,20,0,90)".
            arrParameter[0] = Convert.ToString(arrPoint[0].X, CultureInfo.InvariantCulture);
            arrParameter[1] = Convert.ToString(arrPoint[0].Y, CultureInfo.InvariantCulture);
            arrParameter[2] = Convert.ToString(WidthF, CultureInfo.InvariantCulture);
            arrParameter[3] = Convert.ToString(HeightF, CultureInfo.InvariantCulture);
            arrParameter[4] = Convert.ToString(StartAngle, CultureInfo.InvariantCulture);
            arrParameter[5] = Convert.ToString(SweepAngle, CultureInfo.InvariantCulture);
            strResult = strResult + "(";
            for (int n = 0; n < arrParameter.Length; n++) {
                strResult = strResult + arrParameter[n];
                if (n < (arrParameter.Length - 1)) {
                    strResult = strResult + ",";
                }
            }
            strResult = strResult + ")";
            strResult = strResult + base.GenerateGraphicsPathString();
            return strResult;
        }
        public override void ScaleFigure(Matrix matrix) {
        }
        public override void RotateFigure(Matrix matrix) {
        }
        protected override void createFigure() {
            Element = new GraphicsPath();
            PointF[] arrPoint = GetPointData();
            // AddArc takes the rectangle's top-left corner and size, and angles in degrees
            // measured clockwise from the x-axis.
            Element.AddArc(arrPoint[0].X, arrPoint[0].Y, WidthF, HeightF, StartAngle, SweepAngle);
        }
        #endregion Other Methods 
    }
}
