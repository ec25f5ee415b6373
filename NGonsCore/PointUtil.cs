using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace NGonsCore
{
    public static class PointUtil
    {
        // n evenly spaced points between a and b, plus both ends when includeEnds.
        public static Point3d[] InterpolatePoints(Point3d a, Point3d b, int n, bool includeEnds = true)
        {
            var pts = new List<Point3d>();
            if (includeEnds) pts.Add(a);
            for (int i = 1; i <= n; i++) pts.Add(a + (b - a) * ((double)i / (n + 1)));
            if (includeEnds) pts.Add(b);
            return pts.ToArray();
        }

        // Point-wise blend of two arrays: t = 0 gives a, t = 1 gives b.
        public static Point3d[] TweenPoints(Point3d[] a, Point3d[] b, double t)
        {
            var pts = new Point3d[a.Length];
            for (int i = 0; i < a.Length; i++) pts[i] = a[i] + (b[i] - a[i]) * t;
            return pts;
        }

        public static Vector3d Unit(this Vector3d v)
        {
            v.Unitize();
            return v;
        }

        public static Point3d[] XForm(this Point3d[] pts, Transform xform)
        {
            return pts.Select(p => xform * p).ToArray();
        }

        public static Point3d XForm(this Point3d p, Transform xform) => xform * p;
    }
}
