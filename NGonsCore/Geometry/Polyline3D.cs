using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;
using Rhino.Geometry;

namespace NGonsCore.Geometry
{
    public static class Polyline3D
    {
        // Boolean of closed polylines lying in plane, done by Clipper2 on the plane's 2D coordinates.
        // tolerance sets the rounding (0.001 keeps three decimals); vertices closer than simplify to
        // the line through their neighbours are dropped. The results are closed polylines in plane.
        public static List<Polyline> Boolean(Clipper642.ClipType clipType, IEnumerable<Polyline> a, IEnumerable<Polyline> b,
            Plane plane, double tolerance, bool evenOdd, double simplify)
        {
            int precision = Math.Max(0, Math.Min(8, (int)Math.Round(-Math.Log10(tolerance))));
            // Clipper2's ClipType starts with NoClip, so each member sits one further on.
            PathsD res = Clipper.BooleanOp((Clipper2Lib.ClipType)((int)clipType + 1), ToPaths(a, plane), ToPaths(b, plane),
                evenOdd ? FillRule.EvenOdd : FillRule.NonZero, precision);
            if (simplify > 0) res = Clipper.SimplifyPaths(res, simplify, true);
            return res.Where(p => p.Count > 2).Select(p => ToPolyline(p, plane)).ToList();
        }

        internal static PathD ToPath(Polyline pline, Plane plane)
        {
            int n = pline.IsClosed ? pline.Count - 1 : pline.Count;
            var path = new PathD(n);
            for (int i = 0; i < n; i++)
            {
                plane.ClosestParameter(pline[i], out double u, out double v);
                path.Add(new PointD(u, v));
            }
            return path;
        }

        internal static PathsD ToPaths(IEnumerable<Polyline> plines, Plane plane) => new PathsD(plines.Select(p => ToPath(p, plane)));

        internal static Polyline ToPolyline(PathD path, Plane plane)
        {
            var pline = new Polyline(path.Select(p => plane.PointAt(p.x, p.y)));
            pline.Add(pline[0]);
            return pline;
        }
    }
}
