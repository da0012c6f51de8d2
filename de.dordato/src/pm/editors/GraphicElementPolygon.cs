using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Globalization;

namespace de.dordato.pm.editors
{
	/// <summary>
	/// GraphicElementPolygon
	/// </summary>
	[Serializable]
	public class GraphicElementPolygon : GraphicElement
	{
		/// <summary>
		/// Creates a new GraphicElementPolygon.
		/// </summary>
		/// <param name="associatedControl">Que paint.</param>
		/// <param name="graphicsPathController">The figures container.</param>
		/// <param name="grabberController">The points container.</param>
		/// <param name="pointsF">Points.</param>
		public GraphicElementPolygon(Control associatedControl, GraphicElementController graphicsPathController, GrabberController grabberController, PointF[] pointsF): base(associatedControl, graphicsPathController, grabberController)
		{
			// Each point goes through base.AddPoint, so every vertex becomes an editable point
			// before the outline is built from them.
			foreach ( PointF fPoint in pointsF )
				base.AddPoint(fPoint);
			PointEditable = true;
			createFigure();
			CloseFigure();
		}

		/// <summary>
		/// Generate the string capable of creating the same figure (having the same position,scale and rotation)
		/// </summary>
		/// <returns>The string.</returns>
		public override string GenerateGraphicsPathString()
		{
			// Points are written as flat x,y pairs in invariant culture, so a decimal comma from
			// the user's locale never splits a number; two points give "Polygon(1.5,2,3,4)".
			PointF[] f = GetPointData();
			string[] strings = new string[f.Length*2];
			for ( int nSource=0, nDest=0; nSource < f.Length; nSource++ )
			{
				strings[nDest++] = Convert.ToString(f[nSource].X,System.Globalization.CultureInfo.InvariantCulture); //x
				strings[nDest++] = Convert.ToString(f[nSource].Y,System.Globalization.CultureInfo.InvariantCulture); //y
			}
			string result = "Polygon(";
			for ( int i=0; i<strings.Length; i++ )
			{
				result += strings[i];
				if ( i < (strings.Length-1) ) result += ","; //strings.Length-1 Because of last point has no another point
			}
			return result +")"+base.GenerateGraphicsPathString();
		}

		/// <summary>
		/// Paint the graphicspath.
		/// </summary>
		/// <param name="g">Device for painting.</param>
		public override void Paint(Graphics g)
		{
			// The old path is disposed before createFigure replaces it, otherwise each edit would
			// leave a GDI+ path undisposed.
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

		public override void ScaleFigure(Matrix matrix)
		{
			
		}

		public override void RotateFigure(Matrix matrix)
		{
			
		}

		/// <summary>
		/// Close the figure.
		/// </summary>
		public override void CloseFigure()
		{
			base.CloseFigure();
		}

		/// <summary>
		/// Creates the figure.
		/// </summary>
		protected override void createFigure()
		{
			// AddPolygon joins the last point back to the first, so the outline is always closed
			// whatever CloseFigure does.
			Element = new GraphicsPath();
			Element.AddPolygon(GetPointData());
		}
	}
}
