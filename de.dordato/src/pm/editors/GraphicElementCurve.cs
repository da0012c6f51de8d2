using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Globalization;

namespace de.dordato.pm.editors
{
	/// <summary>
	/// GraphicElementCurve
	/// </summary>
	[Serializable]
	public class GraphicElementCurve : GraphicElement
	{
		/// <summary>
		/// The starting value matches the lower limit of TensionF, so the field holds a value in
		/// range even before the constructor assigns it.
		/// </summary>
		float _TensionF = 0.01F;
		/// <summary>
		/// Create a new GraphicElementCurve.
		/// </summary>
		/// <param name="associatedControl">Who will paint with us.</param>
		/// <param name="graphicsPathController">The graphic elements container.</param>
		/// <param name="grabberController">The points container.</param>
		/// <param name="pointsF">Flattened point defining a curve to cardinal spline.</param>
		/// <param name="fTension">Value that specifies a tension of a curve.</param>
		public GraphicElementCurve(Control associatedControl, GraphicElementController graphicsPathController, GrabberController grabberController, PointF[] pointsF,float fTension): base(associatedControl, graphicsPathController, grabberController)
		{
			foreach ( PointF fPoint in pointsF )
				base.AddPoint(fPoint);
			PointEditable = true;
			// Tension is set before createFigure so the first outline already uses the clamped
			// value.
			TensionF = fTension;
			createFigure();
		}

		/// <summary>
		/// Property TensionF
		/// </summary>
		public float TensionF
		{
			get { return _TensionF;}
			set
			{
				// An equal value returns early, so assigning the same tension does not mark the
				// shape for rebuilding.
				if ( _TensionF == value )
					return;

				// Tension is held within 0.01 to 1; for example 0 is stored as 0.01 and 2.5 as 1,
				// and only the stored value is written out.
				if ( value < 0.01F )
					_TensionF = 0.01F;
				else
					if ( value  > 1F )
						_TensionF = 1F;
					else
						_TensionF = value;
				Invalidate();
			}
		}

		public override string GenerateGraphicsPathString()
		{
			PointF[] f = GetPointData();
			// One slot more than the x,y pairs is reserved, because the tension goes first;
			// tension 0.5 with one point gives "Curve(0.5,1,2)".
			string[] strings = new string[f.Length*2+1];
			for ( int nSource=0, nDest=1; nSource < f.Length; nSource++ )
			{
				strings[nDest++] = Convert.ToString(f[nSource].X,System.Globalization.CultureInfo.InvariantCulture); //x
				strings[nDest++] = Convert.ToString(f[nSource].Y,System.Globalization.CultureInfo.InvariantCulture); //y
			}
			strings[0] = Convert.ToString(TensionF,System.Globalization.CultureInfo.InvariantCulture); // tension
			string result = "Curve(";
			for ( int i=0; i<strings.Length; i++ )
			{
				result += strings[i];
				if ( i < (strings.Length-1) ) result += ","; //strings.Length-1 Because of last point has no another point
			}
			return result +")"+base.GenerateGraphicsPathString();
		}

		/// <summary>
		/// Paint the element.
		/// </summary>
		/// <param name="g">Device for drawing.</param>
		public override void Paint(Graphics g)
		{
			// Dispose the stale path before rebuilding so GDI+ handles are not left behind on each
			// change.
			if ( bInvalidate)
			{
				if ( Element != null )
				{
					Element.Dispose();
				}
				createFigure();
			}
			base.Paint(g);
		}

		/// <summary>
		/// Close the figure.
		/// </summary>
		public override void CloseFigure()
		{
			base.CloseFigure();
		}

		/// <summary>
		/// Scale the figure using the specified matrix.
		/// </summary>
		/// <param name="matrix">Matrix of scaling.</param>
		public override void ScaleFigure(Matrix matrix)
		{
			
		}

		/// <summary>
		/// Rotate the figure using the specified matrix.
		/// </summary>
		/// <param name="matrix">Matrix of rotation.</param>
		public override void RotateFigure(Matrix matrix)
		{
			
		}

		/// <summary>
		/// Create Graphicspath of the object.
		/// </summary>
		protected override void createFigure()
		{
			Element = new GraphicsPath();
			Element.AddCurve(GetPointData(),TensionF);
		}
	}
}
