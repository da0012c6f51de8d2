/*
 * Builds a circle figure from one stored point and a radius, as an ellipse inside a square with
 * sides of twice the radius. RadiusF clamps to at least 0.01 and calls Invalidate when it changes.
 * Paint checks bInvalidate and, when it is set, disposes the old path, resets the point's offset
 * to (radius, radius) and rebuilds the path before the base class paints.
 * GenerateGraphicsPathString writes the position and the radius, followed by whatever the base
 * class appends.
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
    /// GraphicElementCircle
    /// </summary>
    public class GraphicElementCircle : GraphicElement {
        #region Private Declaration 
        private PointElement peOffset = null;
        private float _RadiusF = 0;
        #endregion Private Declaration 

        #region Constructor and Destructor 
        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicElementCircle">GraphicElementCircle</see> class.
        /// </summary>
        public GraphicElementCircle(Control associatedControl, GraphicElementController graphicsPathController, GrabberController grabberController, float fX, float fY, float fRadius)
            : base(associatedControl, graphicsPathController, grabberController) {
            // The radius is set before the offset because OffsetF uses it; createFigure comes last
            // because it reads the point that was just added.
            RadiusF = fRadius;
            peOffset = AddPoint(new PointF(fX, fY));
            peOffset.OffsetF = new PointF(RadiusF, RadiusF);
            createFigure();
        }
        #endregion Constructor and Destructor 

        #region Properties 
        public float RadiusF {
            get { 
                return _RadiusF; 
            }
            set {
                if (_RadiusF != value) {
                    // Radii below 0.01, including zero and negatives, become 0.01; a radius of 0
                    // passed to the constructor gives an ellipse 0.02 wide.
                    if (value < 0.01f) {
                        _RadiusF = 0.01f;
                    } else {
                        _RadiusF = value;
                    }
                    Invalidate();
                }
            }
        }
        #endregion Properties 

        #region Paint Method 
        public override void Paint(Graphics g) {
            if (bInvalidate) {
                if (Element != null) {
                    Element.Dispose();
                }
                // The offset follows the current radius; a radius of 15 gives (15,15).
                peOffset.OffsetF = new PointF(RadiusF, RadiusF);
                createFigure();
            }
            base.Paint(g);
        }
        #endregion Paint Method 
        
        #region Other Methods 
        /// <summary>
        /// This override is empty and, unlike the arc's, does not call base.CloseFigure.
        /// </summary>
        public override void CloseFigure() {
        }
        public override string GenerateGraphicsPathString() {
            string strResult = "Circle";
            // Four values are written, with the radius given twice as width and height; point
            // (0,0) and radius 15 give "Circle(0,0,15,15)", and invariant culture keeps a dot as
            // the decimal mark.
            string[] arrParameter = new string[4];
            PointF[] arrPoint = GetPointData();
            arrParameter[0] = Convert.ToString(arrPoint[0].X, CultureInfo.InvariantCulture);
            arrParameter[1] = Convert.ToString(arrPoint[0].Y, CultureInfo.InvariantCulture);
            arrParameter[2] = Convert.ToString(RadiusF, CultureInfo.InvariantCulture);
            arrParameter[3] = Convert.ToString(RadiusF, CultureInfo.InvariantCulture);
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
            // The point is the top-left of a square with side 2r, so radius 15 at (0,0) gives a
            // 30x30 ellipse centred at (15,15).
            Element.AddEllipse(arrPoint[0].X, arrPoint[0].Y, RadiusF * 2.0f, RadiusF * 2.0f);
        }
        #endregion Other Methods 
    }
}
