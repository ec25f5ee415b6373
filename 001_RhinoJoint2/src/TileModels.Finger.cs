using System;
using System.Collections.Generic;
using System.Linq;
using NGonsCore;
using Rhino.Geometry;

namespace RhinoJoint2
{
    public static partial class TileModels
    {
        /// <summary>
        /// How Tile.TransformChangeBasis lays the unit box onto a joint volume.
        /// </summary>
        public enum Align { Edge }

        /// <summary>
        /// Finger joint between two plates whose faces are the z = -0.5 and z = 0.5 faces of the
        /// unit box. The seam runs along y and the fingers alternate between x = -0.5 and x = 0.5;
        /// the male plate lies on the -x side, the female one on the +x side. Each side gets two
        /// merged cuts: first the region beyond the seam is taken out (also its cutting volume),
        /// then the region up to the seam is added. In plane the count is made even and the seam
        /// ends at x = 0 ("BB_Finger_In"); out of plane it is made odd ("BB_Finger_Out") and miter
        /// pulls its end fingers in. An even type mirrors the seam in x, depth lengthens the
        /// fingers and dovetail widens each finger's tip by that share of its width.
        /// Male cuts start on the z = -0.5 face, female ones on z = 0.5. At a corner the solvers give
        /// each plate the side whose first face lies nearer the far side of its end, which need not
        /// be the side the plate is on, so out of plane the regions stop at the fingers' tips.
        /// </summary>
        public static Tile BB_Finger(int type = 1, int divisions = 6, bool inPlane = true, bool miter = false, double depth = 0, double dovetail = 0)
        {
            int n = Math.Max(divisions, 1);
            n += inPlane ? n % 2 : n % 2 - 1;
            double h = (0.5 + depth) * (type % 2 == 0 ? -1 : 1), s = dovetail * 0.5 / n;

            // Each step crosses the seam at y, the tip sides of the two fingers it parts pulled
            // apart by s.
            List<Point3d> w = new List<Point3d>();
            for (int i = 0; i <= n; i++)
            {
                double y = -0.5 + (double)i / n, d = i % 2 == 0 ? s : -s;
                Point3d a = new Point3d(h, y + d, 0), b = new Point3d(-h, y - d, 0);
                w.AddRange(i % 2 == 0 ? new[] { a, b } : new[] { b, a });
            }

            int l = w.Count - 1;
            if (inPlane || miter)
            {
                double t0 = inPlane ? 0.5 : 0.001 / w[0].DistanceTo(w[1]), t1 = inPlane ? 0.5 : 0.001 / w[l].DistanceTo(w[l - 1]);
                w[0] = w[1] + (w[0] - w[1]) * t0;
                w[l] = w[l - 1] + (w[l] - w[l - 1]) * t1;
            }
            w.Insert(0, w[0] - Vector3d.YAxis * 0.001);
            w.Add(w[w.Count - 1] + Vector3d.YAxis * 0.001);

            // The region between the seam and x = far. Its last four points close the part beyond
            // x = g (none when far = g, out of plane), which lies wholly inside it.
            Polyline Region(double g, double z)
            {
                double y0 = w[0].Y, y1 = w[w.Count - 1].Y, far = inPlane ? g * 2 : g;
                Polyline p = new Polyline { new Point3d(g, y0, z) };
                p.AddRange(w.Select(q => new Point3d(q.X, q.Y, z)));
                p.AddRange(new[] { new Point3d(g, y1, z), new Point3d(far, y1, z), new Point3d(far, y0, z), p[0] });
                return p;
            }
            Cut Side(double g, bool add, double z) =>
                new Cut(-1, Region(g, z), Region(g, -z), CutType.Mill, false, false, 0, false, add, true);

            double m = Math.Abs(h);
            Cut[] male = { Side(m, false, -0.5), Side(-m, true, -0.5) }, female = { Side(-m, false, 0.5), Side(m, true, 0.5) };
            return new Tile(inPlane ? "BB_Finger_In" : "BB_Finger_Out", male, female, -1,
                new double[] { type, divisions, inPlane ? 1 : 0, miter ? 1 : 0, depth, dovetail, 0, 0, 0, 0 })
            {
                MVol = new[] { BrepUtil.Loft(male[0][0], male[0][1], true) },
                FVol = new[] { BrepUtil.Loft(female[0][0], female[0][1], true) }
            };
        }
    }
}
