/*
 * Bounding-box helpers: a world-aligned box around curves, a plane-aligned box around points grown
 * on every side, and a separating-axis overlap test for two oriented boxes.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace NGonsCore
{
    public static class BoundingBoxUtil
    {
        public static BoundingBox BoundingBox(IEnumerable<Curve> curves, double inflate = 0)
        {
            // Union starts from Unset, so with no curves the box stays unset.
            var b = Rhino.Geometry.BoundingBox.Unset;
            foreach (Curve c in curves) b.Union(c.GetBoundingBox(true));
            b.Inflate(inflate);
            return b;
        }

        // Box of the points in the plane's frame, grown by inflate on every side.
        public static Box GetBoundingBoxAligned(IEnumerable<Point3d> points, Plane plane, double inflate = 0)
        {
            Box b = new Box(plane, points);
            // Each interval grows at both ends, e.g. an X of [0, 2] with inflate 0.5 becomes
            // [-0.5, 2.5].
            Interval Grow(Interval i) => new Interval(i.T0 - inflate, i.T1 + inflate);
            return new Box(plane, Grow(b.X), Grow(b.Y), Grow(b.Z));
        }

        // Separating-axis test of two oriented boxes; boxes closer than tolerance count as colliding.
        public static bool BoxBoxCollision(Box a, Box b, double tolerance)
        {
            Vector3d[] ua = { a.Plane.XAxis, a.Plane.YAxis, a.Plane.ZAxis }, ub = { b.Plane.XAxis, b.Plane.YAxis, b.Plane.ZAxis };
            // These are full edge lengths; the 0.5 in the loop below turns them into half-extents.
            double[] ea = { Math.Abs(a.X.Length), Math.Abs(a.Y.Length), Math.Abs(a.Z.Length) }, eb = { Math.Abs(b.X.Length), Math.Abs(b.Y.Length), Math.Abs(b.Z.Length) };
            Vector3d d = b.Center - a.Center;
            var axes = new List<Vector3d>(ua);
            axes.AddRange(ub);
            // The nine cross products complete the fifteen candidate axes; a parallel pair gives a
            // zero vector, which Unitize rejects, so that axis is skipped.
            foreach (Vector3d u in ua)
                foreach (Vector3d v in ub)
                    axes.Add(Vector3d.CrossProduct(u, v));
            foreach (Vector3d axis in axes)
            {
                Vector3d l = axis;
                if (!l.Unitize()) continue;
                double ra = 0, rb = 0;
                for (int k = 0; k < 3; k++)
                {
                    ra += 0.5 * Math.Abs(ea[k] * (ua[k] * l));
                    rb += 0.5 * Math.Abs(eb[k] * (ub[k] * l));
                }
                // A gap along any axis proves the boxes apart: two aligned unit cubes with centres
                // 1.2 apart on x give 1.2 > 0.5 + 0.5 + 0.1, so false at tolerance 0.1, but at 0.3
                // they count as colliding.
                if (Math.Abs(d * l) > ra + rb + tolerance) return false;
            }
            return true;
        }
    }
}
