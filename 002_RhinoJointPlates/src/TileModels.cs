/*
 * Builds tile geometry from a unit cube centred at the origin. The corner arrays give the cube and
 * its six faces as four-point rectangles: Rec00/Rec01 at z -0.5/0.5, Rec10/Rec11 at y -0.5/0.5,
 * Rec20/Rec21 at x 0.5/-0.5. ZigZag turns one rectangle into a square-wave polyline running
 * between two opposite edges plus two closed rectangles on either side of it.
 * BB_InPlane_Rectangular runs it on the bottom and top faces and packs selected results into a
 * Tile named after the method.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Reflection;

using NGonsCore;

namespace RhinoJointPlates
{
    public static class TileModels
    {
        /// <summary>
        /// Each property returns a new array on every read, so callers may change the points
        /// without affecting later reads.
        /// </summary>
        public static Point3d[] Box => new Point3d[] { new Point3d(-.5, -.5, -.5), new Point3d(.5, -.5 , -.5), new Point3d(.5, .5, -.5), new Point3d(-.5, .5, -.5),
            new Point3d(-.5, -.5 , .5), new Point3d(.5, -.5, .5), new Point3d(.5, .5, .5), new Point3d(-.5, .5, .5) };
        public static Point3d[] Rec00 => new Point3d[] { new Point3d(-.5, -.5, -.5), new Point3d(.5, -.5, -.5), new Point3d(.5, .5, -.5), new Point3d(-.5, .5, -.5) };
        public static Point3d[] Rec01 => new Point3d[] { new Point3d(-.5, -.5, .5), new Point3d(.5, -.5, .5), new Point3d(.5, .5, .5), new Point3d(-.5, .5, .5) };
        public static Point3d[] Rec10 => new Point3d[] { new Point3d(-.5, -.5, -.5), new Point3d(.5, -.5, -.5), new Point3d(.5, -.5, .5), new Point3d(-.5, -.5, .5) };
        public static Point3d[] Rec11 => new Point3d[] { new Point3d(-.5, .5, -.5), new Point3d(.5, .5, -.5), new Point3d(.5, .5, .5), new Point3d(-.5, .5, .5) };
        public static Point3d[] Rec20 => new Point3d[] { new Point3d(.5, -.5, -.5), new Point3d(.5, .5, -.5), new Point3d(.5, .5, .5), new Point3d(.5, -.5, .5) };
        public static Point3d[] Rec21 => new Point3d[] { new Point3d(-.5, -.5, -.5), new Point3d(-.5, .5, -.5), new Point3d(-.5, .5, .5), new Point3d(-.5, -.5, .5) };


        /// <summary>
        /// divisions is used as given unless it is -1, when ZigZag derives the count from distance.
        /// rectangle01 and rectangle10 pass MiterOutOfPlane while rectangle00 and rectangle11 run
        /// without it; the Tile gets the left results of 00 and 01, the right results of 10 and 11,
        /// then the left and right rectangles in the same pattern.
        /// </summary>
        public static Tile BB_InPlane_Rectangular(int distance, int divisions = 10, bool InPlane_OutOfPlane = true, bool MiterOutOfPlane = false)
        {
            Point3d[] rect1 = Rec00;
            Point3d[] rect2 = Rec01;

            var plane2 = PlaneUtil.MovePlanebyAxis(PolylineUtil.plane(new Polyline(Rec10)), 0.05, 2);
            var plane3 = PlaneUtil.MovePlanebyAxis(PolylineUtil.plane(new Polyline(Rec10)), 0.05, 2);


            var L1 = new Line(rect1[1], rect1[2]);

            var rectangle00 = ZigZag(new Polyline(rect1), false, distance, divisions, InPlane_OutOfPlane);
            var rectangle01 = ZigZag(new Polyline(rect2), false, distance, divisions, InPlane_OutOfPlane, MiterOutOfPlane);
            var rectangle10 = ZigZag(new Polyline(rect1), false, distance, divisions, InPlane_OutOfPlane, MiterOutOfPlane);
            var rectangle11 = ZigZag(new Polyline(rect2), false, distance, divisions, InPlane_OutOfPlane, false);


            var tile = new Tile(MethodBase.GetCurrentMethod().Name,
                                new List<Polyline>() { rectangle00.Item1, rectangle01.Item1 }, new List<Polyline>() { rectangle10.Item2, rectangle11.Item2 }, null,
                                new List<Polyline>() { rectangle00.Item3, rectangle01.Item3 }, new List<Polyline>() { rectangle10.Item4, rectangle11.Item4 });
            return tile;
        }

        /// <summary>
        /// With flip false, AB runs from corner 1 to 2 and BC from corner 0 to 3; with flip true,
        /// from 0 to 1 and 3 to 2. The path steps along AB and crosses to BC, so the rectangle
        /// needs at least four points.
        /// </summary>
        public static Tuple<Polyline, Polyline, Polyline, Polyline> ZigZag(this Polyline rectangle, bool flip, double dist, int divisions = -1, bool InPlane_OutOfPlane = true, bool MiterOutOfPlane = false)
        {
            var AB = (flip) ? new Line(rectangle[0], rectangle[1]) : new Line(rectangle[1], rectangle[2]);
            var BC = (flip) ? new Line(rectangle[3], rectangle[2]) : new Line(rectangle[0], rectangle[3]);
            int divs = (divisions == -1) ? (int)Math.Ceiling(AB.Length / dist) : divisions;
            // In-plane rounds the count up to even (7 becomes 8); out-of-plane rounds it down to
            // odd (10 becomes 9, 9 stays).
            if (InPlane_OutOfPlane) divs += divs % 2;
            else divs -= Math.Abs(divs % 2 - 1);

            var ab = AB.Length / divs;

            var pts = new Polyline();

            //Construct points
            var axis = VectorUtil.UnitVector(AB.Direction) * ab;
            // Points alternate sides in pairs, AB,BC then BC,AB, so each step crosses the gap and
            // then advances: Rec00 with 10 divisions has step 0.1 and runs
            // (.5,-.5),(-.5,-.5),(-.5,-.4),(.5,-.4),(.5,-.3) in x and y, giving 2·divs+2 points.
            for (int i = 0; i < divs; i++)
            {
                if (i % 2 == 0)
                {
                    pts.Add(AB.From + axis * i);
                    pts.Add(BC.From + axis * i);
                }
                else
                {
                    pts.Add(BC.From + axis * i);
                    pts.Add(AB.From + axis * i);
                }
            }
            // The end pair keeps the same alternation as the loop so the last crossing lands on
            // the far corners.
            if (divs % 2 == 0)
            {
                pts.Add(AB.To);
                pts.Add(BC.To);
            }
            else
            {
                pts.Add(BC.To);
                pts.Add(AB.To);
            }


            //Adjust Limits
            if (InPlane_OutOfPlane)
            {
                // Pulls both ends to the midpoint of their crossing; in the Rec00 example the ends
                // become (0,-.5) and (0,.5).
                pts[0] = (pts[0] + pts[1]) * .5;
                pts[pts.Count - 1] = (pts[pts.Count - 1] + pts[pts.Count - 2]) * .5;
            }
            else
            {
                // Unit vector from the BC side toward the AB side, taken from the first crossing.
                var norm = PointUtil.Unit(pts[0] - pts[1]);

                if (MiterOutOfPlane)
                {
                    // Out of plane the count is odd, so both ends move onto the neighbouring
                    // BC-side corners and then 0.001 toward AB.
                    pts[0] = pts[1];
                    pts[pts.Count - 1] = pts[pts.Count - 2];

                    pts[0] += norm * (0.001);
                    pts[pts.Count - 1] += norm * (0.001);
                }
            }

            var linePtsZigZag = new Line(pts[0], pts[pts.Count - 1]);

            // The chord between the ends is lengthened at each end by 0.1% of its length in-plane,
            // or by 100.1% out of plane; the offset uses the length before extending.
            double extendPlateJoint = (InPlane_OutOfPlane) ? linePtsZigZag.Length * 0.001 : linePtsZigZag.Length * 1.001;
            double moveLinesDist = (InPlane_OutOfPlane) ? linePtsZigZag.Length * 2.0000 : linePtsZigZag.Length * 2;
            linePtsZigZag.Extend(extendPlateJoint, extendPlateJoint);

            // Offset points from AB's end to BC's end, so left lies on the AB side and right on
            // the BC side: for Rec00 in-plane the chord is (0,-.501)-(0,.501), left spans x 0 to 2
            // and right x -2 to 0.
            var dist2 = PointUtil.Unit(BC.To - AB.To) * moveLinesDist;

            Line leftL = new Line(linePtsZigZag.From - dist2, linePtsZigZag.To - dist2);
            Line rightL = new Line(linePtsZigZag.From + dist2, linePtsZigZag.To + dist2);
            Polyline left = new Polyline(new Point3d[] { linePtsZigZag.From, linePtsZigZag.To, leftL.To, leftL.From, linePtsZigZag.From });
            Polyline right = new Polyline(new Point3d[] { linePtsZigZag.From, linePtsZigZag.To, rightL.To, rightL.From, linePtsZigZag.From });

            // The zigzag points are passed to each closed rectangle; the returned tuple holds
            // these two results followed by the rectangles themselves.
            var leftResult = left.InsertPline(pts);
            var rightResult = right.InsertPline(pts);

            return Tuple.Create(leftResult, rightResult, left, right);
        }
    }
}
