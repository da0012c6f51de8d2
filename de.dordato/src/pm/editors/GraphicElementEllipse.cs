using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Globalization;

namespace de.dordato.pm.editors
{
	/// <summary>
	/// GraphicElementEllipse
	/// </summary>
	[Serializable()]
	public class GraphicElementEllipse : GraphicElement
	{
		private PointElement peOffset = null;
		private float _WidthF = 0F;
		private float _HeightF = 0F;

		/// <summary>
		/// Creates a new GraphicElementEllipse.
		/// </summary>
		/// <param name="associatedControl">Will paint with us.</param>
		/// <param name="graphicsPathController">The graphic objects container.</param>
		/// <param name="grabberController">The points container.</param>
		/// <param name="fX">x-coordinate of upperleft corner of the rectangle.</param>
		/// <param name="fY">y-coordinate of upperleft corner of the rectangle.</param>
		/// <param name="fWidth">Width of the rectangle.</param>
		/// <param name="fHeight">Height of the rectangle.</param>
		public GraphicElementEllipse(Control associatedControl, GraphicElementController graphicsPathController, GrabberController grabberController, float fX, float fY, float fWidth, float fHeight ): base(associatedControl, graphicsPathController, grabberController)
		{
			// Size goes through the properties so values below 0.01 are raised to 0.01 before the
			// offset and the path use them.
			WidthF = fWidth; //Ensure validation
			HeightF = fHeight;

			// The ellipse has one point, the upper-left corner of its bounding rectangle; width
			// and height are kept apart from the point list.
			peOffset = base.AddPoint(new PointF(fX,fY));
			// The offset puts the grabber at the centre of the rectangle, for example 40 by 20
			// gives an offset of 20,10 from the corner.
			peOffset.OffsetF = new PointF(WidthF/2F,HeightF/2F);
			createFigure();
		}

		/// <summary>
		/// WidthF
		/// </summary>
		public float WidthF
		{
			get{ return _WidthF; }
			set
			{
				// Assigning the current width returns early, so no rebuild is queued.
				if ( _WidthF == value )
					return;

				// Width never drops below 0.01, keeping the rectangle passed to AddEllipse
				// non-empty.
				if ( value < 0.01F )
					_WidthF = 0.01F;
				else
					_WidthF = value;
				Invalidate();
			}
		}

		/// <summary>
		/// HeightF
		/// </summary>
		public float HeightF
		{
			get{ return _HeightF;}
			set
			{
				if ( _HeightF == value )
					return;

				if ( value < 0.01F )
					_HeightF = 0.01F;
				else
					_HeightF = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Paint the graphicspath.
		/// </summary>
		/// <param name="g">Device for painting.</param>
		public override void Paint(Graphics g)
		{
			if ( bInvalidate)
			{
				if ( Element != null )
				{
					Element.Dispose();
				}
				// The grabber offset is recomputed here because width or height may have changed
				// since the last paint.
				peOffset.OffsetF = new PointF(WidthF/2F,HeightF/2F);
				createFigure();
			}
			base.Paint(g);
		}

		/// <summary>
		/// Close the figure.
		/// </summary>
		public override void CloseFigure()
		{
		}

		/// <summary>
		/// Generate the string capable of creating the same figure (having the same position,scale and rotation).
		/// </summary>
		/// <returns>The string.</returns>
		public override string GenerateGraphicsPathString()
		{
			string buffer = "Ellipse";
			string[] strings = new string[4];
			// Only the first point is read; the format is corner x, corner y, width, height, such
			// as "Ellipse(10,5,40,20)".
			PointF[] offsetPoints = GetPointData();
			strings[0] = Convert.ToString(offsetPoints[0].X,System.Globalization.CultureInfo.InvariantCulture); // x
			strings[1] = Convert.ToString(offsetPoints[0].Y,System.Globalization.CultureInfo.InvariantCulture); // y
			strings[2] = Convert.ToString(this.WidthF,System.Globalization.CultureInfo.InvariantCulture);
			strings[3] = Convert.ToString(this.HeightF,System.Globalization.CultureInfo.InvariantCulture);
			string result = buffer+"(";
			for ( int i=0; i<strings.Length; i++ )
			{
				result += strings[i];
				if ( i < (strings.Length-1) ) result += ","; //strings.Length-1 Because of last point has no another point
			}
			return result +")"+base.GenerateGraphicsPathString();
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
		/// Creates the graphicspath of the figure.
		/// </summary>
		protected override void createFigure()
		{
			Element = new GraphicsPath();
			// The path is rebuilt from the stored corner and size, so moving the point moves the
			// whole ellipse.
			PointF[] results = GetPointData();
			Element.AddEllipse(results[0].X,results[0].Y,WidthF,HeightF);
		}
	}
}
