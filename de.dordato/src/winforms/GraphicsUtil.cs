/*
 * Turns a small text language of drawing commands into a GDI+ GraphicsPath, stores a path in a
 * stream and reads it back, and builds a Region from an image's transparency. The parser walks the
 * commands in order: an Offset command sets a shift that is added to all later coordinates, each
 * shape command appends to one shared path, and each Rotate command transforms everything appended
 * before it. The PolyArcs commands and CreateGraphicsPathFromPolyArcs both use
 * AddPolyArcsOpenToGraphicsPath, which rounds the corners of a polygon with arcs of a given radius
 * per corner.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Globalization;
using System.IO;
using de.dordato.util;

namespace de.dordato.winforms
{
    public class GraphicsUtil
    {
        #region Struct PointFwithRadius
        /// <summary>
        /// Polygon corner with a rounding radius, where R = 0 means a sharp corner. IsSimplePointF
        /// marks values made from a plain PointF, so that the + and - operators take the radius
        /// from the other operand.
        /// </summary>
        public struct PointFwithRadius
        {
            public PointF P;
            public float R;
            /// <summary>
            /// Private, so it is set only by the constructors; a default-initialised struct has
            /// false here.
            /// </summary>
            bool IsSimplePointF;
            public PointFwithRadius(PointF ptf, float fR)
            {
                P = ptf;
                R = fR;
                IsSimplePointF = false;
            }
            public PointFwithRadius(PointF ptf)
            {
                P = ptf;
                R = 0;
                IsSimplePointF = true;
            }

            public override string ToString()
            {
                return "X=" + P.X.ToString() +",Y=" + P.Y.ToString()+",R="+R.ToString();
            }
            /// <summary>
            /// Lets a plain PointF be used wherever a PointFwithRadius is expected, as a simple
            /// point with radius 0.
            /// </summary>
            public static implicit operator PointFwithRadius(PointF p)
            {
                return new PointFwithRadius(p);
            }
            /// <summary>
            /// Adds coordinates and keeps the first operand's radius unless it is a simple point.
            /// Example: (1,2,R=5) + PointF(3,4) gives (4,6,R=5), and PointF(3,4) + (1,2,R=5) also
            /// gives R=5. The result is never marked simple, because it comes from the two-argument
            /// constructor.
            /// </summary>
            public static PointFwithRadius operator +(PointFwithRadius pwr1, PointFwithRadius pwr2)
            {
                return new PointFwithRadius(new PointF(pwr1.P.X + pwr2.P.X, pwr1.P.Y + pwr2.P.Y), pwr1.IsSimplePointF ? pwr2.R : pwr1.R);
            }
            /// <summary>
            /// Subtracts coordinates and picks the radius by the same rule as +. Example: (5,5,R=2)
            /// - PointF(1,1) gives (4,4,R=2).
            /// </summary>
            public static PointFwithRadius operator -(PointFwithRadius pwr1, PointFwithRadius pwr2)
            {
                return new PointFwithRadius(new PointF(pwr1.P.X - pwr2.P.X, pwr1.P.Y - pwr2.P.Y), pwr1.IsSimplePointF ? pwr2.R : pwr1.R);
            }   
        }
        #endregion

        /// <summary>
        /// Same as the overload below, using FillMode.Alternate.
        /// </summary>
        public static GraphicsPath CreateGraphicsPathFromString(string sGraphicsPath, float xScale, float yScale, out PointFwithRadius[] ptaEdges)
        {
            return CreateGraphicsPathFromString(sGraphicsPath, xScale, yScale, FillMode.Alternate, out ptaEdges);
        }
        /// <summary>
        /// Returns an empty path for a null or empty string. ptaEdges stays null unless a PolyArcs
        /// or PolyArcsOpen command runs, and when several run, the last one's scaled corners are
        /// returned.
        /// </summary>
        public static GraphicsPath CreateGraphicsPathFromString(string sGraphicsPath, float xScale, float yScale, FillMode fillMode, out PointFwithRadius[] ptaEdges)
        {
            ptaEdges = null;
            GraphicsPath graphicsPath = new GraphicsPath();
            graphicsPath.FillMode = fillMode;
            if (sGraphicsPath != null && sGraphicsPath != "")
            {
                // Each entry holds the function name at index 0 and its arguments after it.
                string[][] arrFunctionsWithArgs = Parsing.GetFunctionsWithArgsFromString(sGraphicsPath);
                // Defaults
                float xOffset = 0;
                // The offset is added to raw coordinates before scaling and lasts for all
                // following commands. Only Offset and RotateAt change it; widths, heights and
                // radii never get it.
                float yOffset = 0;
                foreach (string[] arrFuncWithArgs in arrFunctionsWithArgs)
                {
                    string func = arrFuncWithArgs[0];
                    // Strips the function name so the argument indices in each case below start at
                    // 0.
                    string[] args = new string[arrFuncWithArgs.Length - 1];
                    Array.Copy(arrFuncWithArgs, 1, args, 0, args.Length);

                    // Names are matched case-sensitively, and any name not listed adds nothing to
                    // the path.
                    switch (func)
                    {
                        // Draws nothing; it only changes the shift used by later commands.
                        case "Offset":
                            xOffset = Convert.ToSingle(args[0], CultureInfo.InvariantCulture);
                            yOffset = Convert.ToSingle(args[1], CultureInfo.InvariantCulture);
                            break;
                        // GraphicsPath
                        case "Rotate":
                            {
                                // Rotates, in degrees about the origin, only the part of the path
                                // already built; shapes added later are not rotated.
                                float angle = Convert.ToSingle(args[0], CultureInfo.InvariantCulture);
                                Matrix mtx = new Matrix();
                                mtx.Rotate(angle);
                                graphicsPath.Transform(mtx);
                            }
                            break;
                        case "RotateAt":
                            {
                                // The pivot arguments also replace the current offset, so they
                                // shift every later command as well. The pivot is used unscaled,
                                // while the path points are already scaled.
                                float angle = Convert.ToSingle(args[0], CultureInfo.InvariantCulture);
                                xOffset = Convert.ToSingle(args[1], CultureInfo.InvariantCulture);
                                                                yOffset = Convert.ToSingle(args[2], CultureInfo.InvariantCulture);
                                Matrix mtx = new Matrix();
                                mtx.RotateAt(angle, new PointF(xOffset, yOffset));
                                graphicsPath.Transform(mtx);
                            }
                            break;
                        case "Close":
                            graphicsPath.CloseFigure();
                            break;
                        case "CloseAllFigures":
                            graphicsPath.CloseAllFigures();
                            break;
                        case "Curve":
                            {
                                // The first argument is the tension and the rest are x,y pairs;
                                // integer division drops an odd trailing value. Example: 6
                                // arguments give tension plus (6 - 1) / 2 = 2 points, and the last
                                // argument is ignored.
                                float tension = Convert.ToSingle(args[0], CultureInfo.InvariantCulture);

                                PointF[] pointArr = new PointF[(args.Length - 1) / 2];
                                for (int ptIdx = 0; ptIdx < pointArr.Length; ptIdx++)
                                {
                                    float x = xOffset + Convert.ToSingle(args[1 + 2 * ptIdx], CultureInfo.InvariantCulture);
                                    float y = yOffset + Convert.ToSingle(args[2 + 2 * ptIdx], CultureInfo.InvariantCulture);
                                    pointArr[ptIdx] = new PointF(xScale * x, yScale * y);
                                }
                                graphicsPath.AddCurve(pointArr, tension);
                            }
                            break;
                        case "ClosedCurve":
                            {
                                // Same argument layout as Curve, but GDI+ closes the curve back to
                                // its first point.
                                float tension = Convert.ToSingle(args[0], CultureInfo.InvariantCulture);

                                PointF[] pointArr = new PointF[(args.Length - 1) / 2];
                                for (int ptIdx = 0; ptIdx < pointArr.Length; ptIdx++)
                                {
                                    float x = xOffset + Convert.ToSingle(args[1 + 2 * ptIdx], CultureInfo.InvariantCulture);
                                    float y = yOffset + Convert.ToSingle(args[2 + 2 * ptIdx], CultureInfo.InvariantCulture);
                                    pointArr[ptIdx] = new PointF(xScale * x, yScale * y);
                                }
                                graphicsPath.AddClosedCurve(pointArr, tension);
                            }
                            break;
                        case "Polygon":
                            {
                                // All arguments are x,y pairs with no leading tension; the figure
                                // is closed right after the polygon is added.
                                PointF[] pointArr = new PointF[args.Length / 2];
                                for (int ptIdx = 0; ptIdx < pointArr.Length; ptIdx++)
                                {
                                    float x = xOffset + Convert.ToSingle(args[0 + 2 * ptIdx], CultureInfo.InvariantCulture);
                                    float y = yOffset + Convert.ToSingle(args[1 + 2 * ptIdx], CultureInfo.InvariantCulture);
                                    pointArr[ptIdx] = new PointF(xScale * x, yScale * y);
                                }
                                graphicsPath.AddPolygon(pointArr);
                                graphicsPath.CloseFigure();
                            }
                            break;
                        case "PolyArcsOpen":
                        case "PolyArcs":
                            {
                                // The arguments are x,y,r triples, with leftover values dropped.
                                // Each value is parsed as a number first and, if that fails,
                                // handed to ArithmeticExpressionEvaluator. The radius gets neither
                                // offset nor scale. Example: with xOffset 10, xScale 2 and
                                // arguments "5","0","3", the corner is at x = 2 * (5 + 10) = 30
                                // with radius 3.
                                PointFwithRadius[] pointArr = new PointFwithRadius[args.Length / 3];
                                for (int ptIdx = 0; ptIdx < pointArr.Length; ptIdx++)
                                {
                                    float x, y, r;
                                    if (!float.TryParse(args[0 + 3 * ptIdx], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out x)) {
                                        x = ArithmeticExpressionEvaluator.ResolveExpression(args[0 + 3 * ptIdx]);
                                    }
                                    x += xOffset;
                                    if (!float.TryParse(args[1 + 3 * ptIdx], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out y))
                                    {
                                        y = ArithmeticExpressionEvaluator.ResolveExpression(args[1 + 3 * ptIdx]);
                                    }
                                    y += yOffset;
                                    if (!float.TryParse(args[2 + 3 * ptIdx], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out r))
                                    {
                                        r = ArithmeticExpressionEvaluator.ResolveExpression(args[2 + 3 * ptIdx]);
                                    }
                                    pointArr[ptIdx] = new PointFwithRadius(
                                        new PointF(xScale * x, yScale * y),
                                        r);
                                }
                                // PolyArcs closes the figure and PolyArcsOpen leaves it open for
                                // later commands to continue.
                                AddPolyArcsOpenToGraphicsPath(graphicsPath, pointArr);
                                if (func == "PolyArcs")
                                    graphicsPath.CloseFigure();
                                ptaEdges = pointArr;
                            }
                            break;
                        case "Lines":
                            {
                                // The x,y pairs are joined by straight segments within the current
                                // figure.
                                PointF[] pointArr = new PointF[args.Length / 2];
                                for (int ptIdx = 0; ptIdx < pointArr.Length; ptIdx++)
                                {
                                    float x = xOffset + Convert.ToSingle(args[0 + 2 * ptIdx], CultureInfo.InvariantCulture);
                                    float y = yOffset + Convert.ToSingle(args[1 + 2 * ptIdx], CultureInfo.InvariantCulture);
                                    pointArr[ptIdx] = new PointF(xScale * x, yScale * y);
                                }
                                graphicsPath.AddLines(pointArr);
                            }
                            break;
                        case "Rectangle":
                            {
                                float x1, y1, width, height;
                                // The offset moves only the corner; width and height are scaled
                                // but not offset.
                                x1 = xOffset + Convert.ToSingle(args[0], CultureInfo.InvariantCulture);
                                y1 = yOffset + Convert.ToSingle(args[1], CultureInfo.InvariantCulture);
                                width = Convert.ToSingle(args[2], CultureInfo.InvariantCulture);
                                height = Convert.ToSingle(args[3], CultureInfo.InvariantCulture);
                                graphicsPath.AddRectangle(new RectangleF(xScale * x1, yScale * y1, xScale * width, yScale * height));
                            }
                            break;
                        case "Ellipse":
                            {
                                float x1, y1, width, height;
                                x1 = xOffset + Convert.ToSingle(args[0], CultureInfo.InvariantCulture);
                                y1 = yOffset + Convert.ToSingle(args[1], CultureInfo.InvariantCulture);
                                width = Convert.ToSingle(args[2], CultureInfo.InvariantCulture);
                                height = Convert.ToSingle(args[3], CultureInfo.InvariantCulture);
                                // Same arguments as Rectangle, giving the bounding box of the
                                // ellipse.
                                graphicsPath.AddEllipse(xScale * x1, yScale * y1, xScale * width, yScale * height);
                            }
                            break;
                        case "Arc":
                            {
                                float x1, y1, width, height, startAngle, sweepAngle;
                                x1 = xOffset + Convert.ToSingle(args[0], CultureInfo.InvariantCulture);
                                y1 = yOffset + Convert.ToSingle(args[1], CultureInfo.InvariantCulture);
                                width = Convert.ToSingle(args[2], CultureInfo.InvariantCulture);
                                height = Convert.ToSingle(args[3], CultureInfo.InvariantCulture);
                                // The angles are in degrees and are passed through without
                                // scaling.
                                startAngle = Convert.ToSingle(args[4], CultureInfo.InvariantCulture);
                                sweepAngle = Convert.ToSingle(args[5], CultureInfo.InvariantCulture);
                                graphicsPath.AddArc(xScale * x1, yScale * y1, xScale * width, yScale * height, startAngle, sweepAngle);
                            }
                            break;
                        case "ArcByPoints":
                            {
                                // Three points follow, then a direction: the first point is where
                                // the arc starts, the third is its centre, and only the angle of
                                // the second point matters for where it ends. The radius is the
                                // distance from the first point to the centre.
                                float x1, y1, x2, y2, x3, y3;
                                int iDirection;
                                x1 = xOffset + Convert.ToSingle(args[0], CultureInfo.InvariantCulture);
                                y1 = yOffset + Convert.ToSingle(args[1], CultureInfo.InvariantCulture);
                                x2 = xOffset + Convert.ToSingle(args[2], CultureInfo.InvariantCulture);
                                y2 = yOffset + Convert.ToSingle(args[3], CultureInfo.InvariantCulture);
                                x3 = xOffset + Convert.ToSingle(args[4], CultureInfo.InvariantCulture);
                                y3 = yOffset + Convert.ToSingle(args[5], CultureInfo.InvariantCulture);
                                iDirection = Convert.ToInt32(args[6], CultureInfo.InvariantCulture);
                                float fRadius = (float)Math.Sqrt((x1 - x3) * (x1 - x3) + (y1 - y3) * (y1 - y3));
                                float width = 2 * fRadius;
                                float height = width;
                                float x = x3 - fRadius;
                                float y = y3 - fRadius;
                                // Both angles come from Atan2, in degrees in (-180, 180].
                                float startAngle = (float)(Math.Atan2((y1 - y3), (x1 - x3)) * 180f / Math.PI);
                                float finishAngle = (float)(Math.Atan2((y2 - y3), (x2 - x3)) * 180f / Math.PI);
                                float sweepAngle;
                                // A positive direction gives a sweep in [0, 360) and any other
                                // value gives one in (-360, 0]. Example: start (10,0), end (0,10),
                                // centre (0,0) give angles 0 and 90; direction 1 gives a sweep of
                                // 90, and direction -1 gives 90 - 0 - 360 = -270.
                                if (iDirection > 0)
                                {
                                    if (finishAngle >= startAngle)
                                        sweepAngle = finishAngle - startAngle;
                                    else
                                        sweepAngle = 360f + (finishAngle - startAngle);
                                }
                                else
                                {
                                    if (finishAngle < startAngle)
                                        sweepAngle = finishAngle - startAngle;
                                    else
                                        sweepAngle = finishAngle - startAngle - 360f;
                                }
                                // The arc's bounding square is centred on the third point, with
                                // side 2 * radius.
                                graphicsPath.AddArc(xScale * x, yScale * y, xScale * width, yScale * height, startAngle, sweepAngle);
                            }
                            break;
                        case "String":
                            {
                                string sGenericSansSerif = FontFamily.GenericSansSerif.Name;
                                float x, y;
                                // The arguments are text, font family name, style as an integer,
                                // em size, x and y. Only x and y get the offset, and the text
                                // outline is never scaled by xScale or yScale.
                                x = xOffset + Convert.ToSingle(args[4], CultureInfo.InvariantCulture);
                                y = yOffset + Convert.ToSingle(args[5], CultureInfo.InvariantCulture);
                                GraphicsPath gp = new GraphicsPath();
                                gp.AddString(args[0], new FontFamily(args[1]), Convert.ToInt32(args[2], CultureInfo.InvariantCulture), Convert.ToSingle(args[3], CultureInfo.InvariantCulture), new PointF(x, y), StringFormat.GenericDefault);
                                // Mirror Path on horizontal Axis through midpoint
                                RectangleF rectangleF = gp.GetBounds();
                                // Each point's y becomes 2 * mid - y, so the outline flips inside
                                // its own bounds and the bounds stay in place. Example: bounds
                                // Y=10 and Height=20 give mid 20, and a point at y=12 moves to 28.
                                float fMidpointY = (rectangleF.Y + .5f * rectangleF.Height);
                                PointF[] ptfa = new PointF[gp.PointCount];
                                byte[] pta = new byte[gp.PointCount];
                                for (int ptIdx = 0; ptIdx < gp.PointCount; ptIdx++)
                                {
                                    ptfa[ptIdx] = new PointF(gp.PathPoints[ptIdx].X, 2 * fMidpointY - gp.PathPoints[ptIdx].Y);
                                    pta[ptIdx] = gp.PathTypes[ptIdx];
                                }
                                // The path is rebuilt with the original point types. Reverse then
                                // restores the winding order that the mirroring inverted, which
                                // matters under FillMode.Winding.
                                gp = new GraphicsPath(ptfa, pta);
                                gp.Reverse();
                                // Passing false keeps the text figures from being joined to the
                                // figure already open in the target path.
                                graphicsPath.AddPath(gp, false);
                            }
                            break;
                    }
                }
            }
            return graphicsPath;
        }
        /// <summary>
        /// Writes, in BitConverter's native byte order: an int fill mode, an int point count, 8
        /// bytes per point (float X, float Y), the point count again as the type count, then one
        /// type byte per point. An empty path gives 12 bytes.
        /// </summary>
        public static void SerializeGraphicsPath(GraphicsPath gp, Stream stream)
        {
            byte[] fillModeBytesToSave = BitConverter.GetBytes((int)gp.FillMode);
            stream.Write(fillModeBytesToSave, 0, fillModeBytesToSave.Length);

            List<byte> baPoints = new List<byte>();
            if (gp.PointCount > 0)
            {
                foreach (PointF pt in gp.PathPoints)
                {
                    baPoints.AddRange(BitConverter.GetBytes(pt.X));
                    baPoints.AddRange(BitConverter.GetBytes(pt.Y));
                }
            }
            byte[] pointCountBytesToSave = BitConverter.GetBytes(gp.PointCount);
            stream.Write(pointCountBytesToSave, 0, pointCountBytesToSave.Length);
            stream.Write(baPoints.ToArray(), 0, baPoints.Count);
            // The type count is written separately even though it always equals the point count,
            // and DeSerializeGraphicsPath reads both counts.
            byte[] pointTypeCountBytesToSave = BitConverter.GetBytes(gp.PointCount);
            stream.Write(pointTypeCountBytesToSave, 0, pointTypeCountBytesToSave.Length);
            if (gp.PointCount > 0)
            {
                stream.Write(gp.PathTypes, 0, gp.PathTypes.Length);
            }
        }
        /// <summary>
        /// Reads the layout written by SerializeGraphicsPath. When no points were stored, it
        /// returns a new path with the default fill mode, so the stored fill mode is not applied.
        /// </summary>
        public static GraphicsPath DeSerializeGraphicsPath(Stream stream)
        {
            byte[] fillModeBytesReceived = new byte[4];
            stream.Read(fillModeBytesReceived, 0, fillModeBytesReceived.Length);
            int iFillMode = BitConverter.ToInt32(fillModeBytesReceived, 0);

            byte[] pointCountBytesReceived = new byte[4];
            stream.Read(pointCountBytesReceived, 0, pointCountBytesReceived.Length);
            int iPointCount = BitConverter.ToInt32(pointCountBytesReceived, 0);
            List<PointF> lstPoints = new List<PointF>();
            byte[] XY = new byte[8];
            for (int iPoint = 0; iPoint < iPointCount; iPoint++)
            {
                stream.Read(XY, 0, XY.Length);
                lstPoints.Add(new PointF(BitConverter.ToSingle(XY, 0), BitConverter.ToSingle(XY, 4)));
            }

            byte[] pointTypeCountBytesReceived = new byte[4];
            stream.Read(pointTypeCountBytesReceived, 0, pointTypeCountBytesReceived.Length);
            int iPointTypeCount = BitConverter.ToInt32(pointTypeCountBytesReceived, 0);
            byte[] byteTypes = new byte[iPointTypeCount];
            stream.Read(byteTypes, 0, byteTypes.Length);

            if (lstPoints.Count > 0)
                return new GraphicsPath(lstPoints.ToArray(), byteTypes, (FillMode)iFillMode);
            else
                return new GraphicsPath();
        }
        /// <summary>
        /// Builds a closed, Alternate-filled path from one rounded polygon.
        /// </summary>
        public static GraphicsPath CreateGraphicsPathFromPolyArcs(PointFwithRadius[] points)
        {
            GraphicsPath graphicsPath = new GraphicsPath();
            // Defaults
            graphicsPath.FillMode = FillMode.Alternate;

            AddPolyArcsOpenToGraphicsPath(graphicsPath, points);

            graphicsPath.CloseFigure();
            return graphicsPath;
        }
        /// <summary>
        /// Treats the points as a closed polygon: a corner's neighbours wrap around, so the first
        /// corner's previous point is the last. A corner with radius 0 gets a straight line from
        /// the previous end point; the first corner only sets the start. A rounded corner gets an
        /// arc tangent to both edges. The closing edge back to the start comes from the caller's
        /// CloseFigure. The array must not be empty.
        /// </summary>
        public static void AddPolyArcsOpenToGraphicsPath(GraphicsPath graphicsPath, PointFwithRadius[] points)
        {
            PointF ptEnd = points[0].P;
            for (int i = 0; i < points.Length; i++)
            {
                PointF p1 = points[i == 0 ? points.Length - 1 : i - 1].P;
                PointF p2 = points[i].P;
                PointF p3 = points[i == points.Length - 1 ? 0 : i + 1].P;
                float radius = points[i].R;
                if (radius == 0)
                {
                    if (i != 0)
                        graphicsPath.AddLine(ptEnd.X, ptEnd.Y, p2.X, p2.Y);
                    ptEnd = p2;
                }
                else
                {
                    // direction1 is the heading of the incoming edge and direction2 that of the
                    // outgoing edge.
                    double direction1 = Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);
                    double direction2 = Math.Atan2(p3.Y - p2.Y, p3.X - p2.X);
                    // alpha is the angle between the two edges, normalised into (0, 2π]; a
                    // straight continuation gives π. Example: p1 (0,0), p2 (10,0), p3 (10,10) give
                    // direction1 0 and direction2 π/2, so alpha = π/2.
                    double alpha = (direction1 + Math.PI - direction2);
                    while (alpha > 2 * Math.PI)
                        alpha -= 2 * Math.PI;
                    while (alpha <= 0)
                        alpha += 2 * Math.PI;
                    if (alpha > 0)
                    {
                        double halfangle = .5f * alpha;
                        // The sign tells which side of the corner the centre lies on; an alpha
                        // above π also makes the sweep negative. Example: alpha 3π/2 gives a sweep
                        // of 180 - 270 = -90.
                        int direction = alpha < Math.PI ? 1 : -1;
                        // The distance from the corner to each tangent point along its edge.
                        // Example: alpha π/2 with r=2 gives extend1 = 2/tan(π/4) = 2, so pt1 =
                        // (8,0) and pt2 = (10,2).
                        double extend1 = Math.Abs(radius / Math.Tan(halfangle));
                        PointF pt1 = new PointF(
                            (float)(p2.X - extend1 * Math.Cos(direction1)),
                            (float)(p2.Y - extend1 * Math.Sin(direction1)));
                        PointF pt2 = new PointF(
                            (float)(p2.X + extend1 * Math.Cos(direction2)),
                            (float)(p2.Y + extend1 * Math.Sin(direction2)));
                        // The signed distance from the corner to the arc centre along the
                        // bisector. In the example it is √8 at angle -π/4, which puts the centre
                        // at (8,2), exactly r away from both edges.
                        double extend2 = direction * Math.Sqrt(extend1 * extend1 + radius * radius);
                        double angle = direction1 - halfangle;
                        PointF mid = new PointF(
                            (float)(p2.X - extend2 * Math.Cos(angle)),
                            (float)(p2.Y - extend2 * Math.Sin(angle)));
                        // The arc starts perpendicular to the incoming edge and sweeps 180° minus
                        // alpha. In the example it starts at -90°, which is point (8,0), and
                        // sweeps 90° to 0°, which is point (10,2).
                        float startAngle = (float)((direction1 - direction * .5 * Math.PI) * 180f / Math.PI);
                        float sweepAngle = (float)(180 - alpha * 180f / Math.PI);
                        // The leading line is needed only while the path is still empty, as when
                        // earlier corners had radius 0 and added no segment. Otherwise GDI+ joins
                        // the arc to the figure's last point by itself.
                        if (i != 0 && graphicsPath.PointCount == 0)
                            graphicsPath.AddLine(ptEnd.X, ptEnd.Y, pt1.X, pt1.Y);
                        graphicsPath.AddArc(mid.X - radius, mid.Y - radius, 2 * radius, 2 * radius, startAngle, sweepAngle);
                        ptEnd = pt2;
                    }
                }
            }
        }
        /// <summary>
        /// Same as the overload above, with the rounded corners discarded.
        /// </summary>
        public static GraphicsPath CreateGraphicsPathFromString(string sGraphicsPath, float xScale, float yScale)
        {
            PointFwithRadius[] ptaEdges;
            return CreateGraphicsPathFromString(sGraphicsPath, xScale, yScale, out ptaEdges);
        }
        /// <summary>
        /// Scales the image to newSize and returns an infinite region minus every horizontal run of
        /// pixels whose alpha is below 128. Opaque pixels and everything outside the bitmap stay in
        /// the region, and the caller owns the returned Region.
        /// </summary>
        public static Region CreateRegionFromImage(Image image, Size newSize)
        {
            Region region = null;
            using (Bitmap bitmap2 = new Bitmap(image, newSize))
            {
                region = new Region(new Rectangle(0, 0, bitmap2.Width, bitmap2.Height));

                // Replaces the rectangle just set, so the region starts out covering everything.
                region.MakeInfinite();
                for (int row = 0; row < bitmap2.Height; row++)
                {
                    // start is the first column of the current transparent run, or -1 outside a
                    // run; width holds the column after the run's last pixel.
                    int start = -1;
                    int width = -1;
                    for (int col = 0; col < bitmap2.Width; col++)
                    {
                        byte alpha = (byte)((bitmap2.GetPixel(col, row).A));

                        if (alpha < 128)
                        {
                            if (start < 0)
                                start = col;
                            width = col + 1;
                        }
                        else
                        {
                            // An opaque pixel ends the run, which is excluded as a one-pixel-high
                            // rectangle. Example: alphas 0,0,255 exclude columns 0 and 1.
                            if (start >= 0)
                            {
                                if (width > start)
                                    region.Exclude(new Rectangle(start, row, width - start, 1));
                            }
                            start = -1;
                        }
                    }
                    // A run reaching the right edge has no opaque pixel to end it, so it is
                    // excluded here.
                    if (start >= 0 && width > start)
                        region.Exclude(new Rectangle(start, row, width - start, 1));
                }
            }
            return region;
        }
    }
}
