using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Globalization;

namespace de.dordato.pm.editors
{
	/// <summary>
	/// GraphicElementLines
	/// </summary>
	[Serializable]
	public class GraphicElementLines : GraphicElement
	{
		/// <summary>
		/// Create GraphicElementLines.
		/// </summary>
		/// <param name="associatedControl">Who will paint with us.</param>
		/// <param name="graphicsPathController">The element container.</param>
		/// <param name="grabberController">The grabber points container.</param>
		/// <param name="pointsF">Set some points.</param>
		public GraphicElementLines(Control associatedControl, GraphicElementController graphicsPathController, GrabberController grabberController, PointF[] pointsF): base(associatedControl, graphicsPathController, grabberController)
		{
			// Each vertex is added as an editable point; the order given is the order in which the
			// segments are drawn.
			foreach ( PointF fPoint in pointsF )
				base.AddPoint(fPoint);
			PointEditable = true;
			createFigure();
		}

		/// <summary>
		/// Generate the string capable of creating the same figure (having the same position,scale and rotation).
		/// </summary>
		public override string GenerateGraphicsPathString()
		{
			// Coordinates are written as x,y pairs in invariant culture so the text reads the same
			// under any locale, for example "Lines(0,0,10,5)".
			PointF[] f = GetPointData();
			string[] strings = new string[f.Length*2];
			for ( int nSource=0, nDest=0; nSource < f.Length; nSource++ )
			{
				strings[nDest++] = Convert.ToString(f[nSource].X,System.Globalization.CultureInfo.InvariantCulture); //x
				strings[nDest++] = Convert.ToString(f[nSource].Y,System.Globalization.CultureInfo.InvariantCulture); //y
			}
			string result = "Lines(";
			for ( int i=0; i<strings.Length; i++ )
			{
				result += strings[i];
				if ( i < (strings.Length-1) ) result += ","; //strings.Length-1 Because of last point has no another point
			}
			return result +")"+base.GenerateGraphicsPathString();
		}

		public override void Paint(Graphics g)
		{
			// The previous path is disposed before a new one is built, so repeated edits do not
			// pile up GDI+ objects.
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

		public override void CloseFigure()
		{
			base.CloseFigure();
		}

		public override void ScaleFigure(Matrix matrix)
		{
			
		}

		public override void RotateFigure(Matrix matrix)
		{
			
		}

		/// <summary>
		/// Create GraphicPath.
		/// </summary>
		protected override void createFigure()
		{
			// AddLines draws an open chain from first to last point, unlike the polygon, which
			// joins its ends.
			Element = new GraphicsPath();
			Element.AddLines(GetPointData());
		}
	}
}
