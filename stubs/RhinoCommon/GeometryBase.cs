// Stand-in for the CAD host's SDK (RhinoCommon): the base of curves, meshes and breps, and shared polygon math.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public abstract partial class GeometryBase
    {
        /// <summary>
        /// Transform and GetBoundingBox are abstract in this stub, so each subclass must supply its
        /// own; in RhinoCommon both are concrete methods of GeometryBase itself.
        /// </summary>
        public abstract bool Transform(Transform xform);
        public abstract GeometryBase Duplicate();
        public abstract BoundingBox GetBoundingBox(bool accurate);
    }

    internal static class Geo
    {
        public const double Tiny = 1e-9;

        // Newell normal: its length is twice the polygon area, its direction follows the winding.
        public static Vector3d Normal(IList<Point3d> r)
        {
            var n = Vector3d.Zero;
            for (int i = 0; i < r.Count; i++)
            {
                Point3d a = r[i], b = r[(i + 1) % r.Count];
                n += new Vector3d((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
            }
            return n;
        }

        // A plane through the points, or false when they are (nearly) collinear.
        public static bool FitPlane(IList<Point3d> pts, out Plane plane)
        {
            plane = Plane.Unset;
            if (pts.Count < 3) return false;
            Point3d o = pts[0], a = pts.OrderBy(p => -p.DistanceToSquared(o)).First();
            Vector3d d = a - o;
            if (d.Length < Tiny) return false;
            Point3d b = pts.OrderBy(p => -Vector3d.CrossProduct(p - o, d).SquareLength).First();
            Vector3d n = Vector3d.CrossProduct(d, b - o);
            if (n.Length < Tiny * d.Length) return false;
            if (n * Normal(pts) < 0) n = -n;
            plane = new Plane(o, n);
            return true;
        }

        public static bool IsPlanar(IList<Point3d> pts, double tol, out Plane plane)
        {
            Plane pl = Plane.Unset;
            bool ok = FitPlane(pts, out pl) && pts.All(p => Math.Abs(pl.DistanceTo(p)) <= tol);
            plane = pl;
            return ok;
        }

        // Closest points of two segments (parameters s on p0-p1 and t on q0-q1, both in [0,1]).
        public static void SegmentSegment(Point3d p0, Point3d p1, Point3d q0, Point3d q1, out double s, out double t)
        {
            Vector3d d1 = p1 - p0, d2 = q1 - q0, r = p0 - q0;
            double a = d1 * d1, e = d2 * d2, f = d2 * r;
            if (a <= Tiny * Tiny) { s = 0; t = e <= Tiny * Tiny ? 0 : Clamp(f / e); return; }
            double c = d1 * r;
            if (e <= Tiny * Tiny) { t = 0; s = Clamp(-c / a); return; }
            double b = d1 * d2, den = a * e - b * b;
            s = den > Tiny * a * e ? Clamp((b * f - c * e) / den) : 0;
            t = (b * s + f) / e;
            if (t < 0) { t = 0; s = Clamp(-c / a); }
            else if (t > 1) { t = 1; s = Clamp((b - c) / a); }
        }

        public static double Clamp(double x) => x < 0 ? 0 : x > 1 ? 1 : x;

        public static Point3d ClosestOnTriangle(Point3d p, Point3d a, Point3d b, Point3d c)
        {
            Vector3d ab = b - a, ac = c - a, ap = p - a;
            double d1 = ab * ap, d2 = ac * ap;
            if (d1 <= 0 && d2 <= 0) return a;
            Vector3d bp = p - b;
            double d3 = ab * bp, d4 = ac * bp;
            if (d3 >= 0 && d4 <= d3) return b;
            double vc = d1 * d4 - d3 * d2;
            if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
            Vector3d cp = p - c;
            double d5 = ab * cp, d6 = ac * cp;
            if (d6 >= 0 && d5 <= d6) return c;
            double vb = d5 * d2 - d1 * d6;
            if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
            double va = d3 * d6 - d5 * d4;
            if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            double den = 1 / (va + vb + vc);
            return a + ab * (vb * den) + ac * (vc * den);
        }

        // Ray/segment o + t*d against a triangle (Moller-Trumbore); t is returned unbounded.
        public static bool RayTriangle(Point3d o, Vector3d d, Point3d a, Point3d b, Point3d c, out double t)
        {
            t = 0;
            Vector3d e1 = b - a, e2 = c - a, h = Vector3d.CrossProduct(d, e2);
            double det = e1 * h;
            if (Math.Abs(det) <= 1e-12 * e1.Length * e2.Length * d.Length) return false;
            Vector3d s = o - a, q = Vector3d.CrossProduct(s, e1);
            double u = (s * h) / det, v = (d * q) / det;
            if (u < 0 || v < 0 || u + v > 1) return false;
            t = (e2 * q) / det;
            return true;
        }

        public static double Determinant(Transform x) =>
            x.M00 * (x.M11 * x.M22 - x.M12 * x.M21) - x.M01 * (x.M10 * x.M22 - x.M12 * x.M20) + x.M02 * (x.M10 * x.M21 - x.M11 * x.M20);
    }
}
