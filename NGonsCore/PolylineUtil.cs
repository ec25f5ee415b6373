using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;
using NGonsCore.Geometry;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using ClipType = NGonsCore.Clipper642.ClipType;

namespace NGonsCore
{
    public static class PolylineUtil
    {
        const double Eps = 1e-9;

        // Origin at the vertex average, Z by the winding (Newell), X along the first edge. A polyline
        // without area gets a Z perpendicular to its direction.
        public static Plane plane(this Polyline pline)
        {
            int n = pline.IsClosed ? pline.Count - 1 : pline.Count;
            Point3d o = pline.CenterPoint();
            Vector3d z = Vector3d.Zero, x = Vector3d.Zero;
            for (int i = 0; i < n; i++)
            {
                z += Vector3d.CrossProduct(pline[i] - o, pline[(i + 1) % n] - o);
                if (x.IsTiny(Eps)) x = pline[(i + 1) % n] - pline[i];
            }
            if (z.IsTiny(Eps)) z.PerpendicularTo(x);
            return new Plane(o, x, Vector3d.CrossProduct(z, x));
        }

        public static bool IsClockwiseClosedPolyline(this Polyline pline, Plane plane)
        {
            Vector3d z = Vector3d.Zero;
            for (int i = 0; i < pline.Count; i++) z += Vector3d.CrossProduct(pline[i] - plane.Origin, pline[(i + 1) % pline.Count] - plane.Origin);
            return z * plane.ZAxis < 0;
        }

        public static void Close(this Polyline pline)
        {
            if (pline.Count > 0 && !pline.IsClosed) pline.Add(pline[0]);
        }

        public static Polyline Flip(this Polyline pline)
        {
            var p = new Polyline(pline);
            p.Reverse();
            return p;
        }

        // Vertex i of the answer is vertex i - shift of the input; a closed polyline stays closed.
        public static Polyline ShiftPline(this Polyline pline, int shift)
        {
            bool closed = pline.IsClosed;
            int n = closed ? pline.Count - 1 : pline.Count;
            var p = new Polyline(pline.Count);
            for (int i = 0; i < n; i++) p.Add(pline[((i - shift) % n + n) % n]);
            if (closed) p.Add(p[0]);
            return p;
        }

        public static Polyline XForm(this Polyline pline, Transform xform)
        {
            var p = new Polyline(pline);
            p.Transform(xform);
            return p;
        }

        public static Polyline[] XForm(this List<Polyline> plines, Transform xform) => plines.Select(p => p.XForm(xform)).ToArray();

        public static void Transform(IEnumerable<Polyline> plines, Transform xform)
        {
            foreach (Polyline p in plines) p.Transform(xform);
        }

        public static Polyline Translate(this Polyline pline, Vector3d v) => new Polyline(pline.Select(p => p + v));

        public static List<Polyline> Duplicate(this List<Polyline> plines) => plines.Select(p => new Polyline(p)).ToList();

        public static Polyline ToPolyline(this Line line) => new Polyline { line.From, line.To };

        public static Polyline ToPolyline(this Point3d[] pts, bool close)
        {
            var p = new Polyline(pts);
            if (close) p.Close();
            return p;
        }

        public static Line tweenLine(Line l0, Line l1, double t) => new Line(l0.From + (l1.From - l0.From) * t, l0.To + (l1.To - l0.To) * t);

        public static Polyline tweenPolylines(this Polyline p0, Polyline p1, double t)
        {
            var p = new Polyline();
            for (int i = 0; i < Math.Min(p0.Count, p1.Count); i++) p.Add(p0[i] + (p1[i] - p0[i]) * t);
            return p;
        }

        // Moves both ends of one segment along its line: the start back by dist0 plus prop0 times
        // the segment length, the end on by dist1 plus prop1 times it. The neighbouring segments follow.
        public static Polyline Extend(this Polyline pline, int segment, double dist0, double dist1, double prop0, double prop1)
        {
            var p = new Polyline(pline);
            bool closed = p.IsClosed;
            int i0 = segment, i1 = segment + 1, last = p.Count - 1;
            Vector3d d = p[i1] - p[i0];
            double length = d.Length;
            d.Unitize();
            p[i0] -= d * (dist0 + prop0 * length);
            p[i1] += d * (dist1 + prop1 * length);
            if (closed && i0 == 0) p[last] = p[0];
            if (closed && i1 == last) p[0] = p[last];
            return p;
        }

        // Grows two joint-volume rectangles: edges 0 and 2 by extend[0] and edges 1 and 3 by extend[1]
        // of their length at both ends; the two move apart by extend[2] of the distance between them.
        public static void ExtendTwoRectangles(ref Polyline a, ref Polyline b, double[] extend)
        {
            Vector3d v = (b.CenterPoint() - a.CenterPoint()) * (extend[2] * 0.5);
            a = Grow(a, extend).Translate(-v);
            b = Grow(b, extend).Translate(v);
        }

        static Polyline Grow(Polyline p, double[] e) =>
            p.Extend(0, 0, 0, e[0], e[0]).Extend(2, 0, 0, e[0], e[0]).Extend(1, 0, 0, e[1], e[1]).Extend(3, 0, 0, e[1], e[1]);

        // The polygon in plane whose edges lie on planes in their order: corner i is where plane,
        // planes[i] and planes[i + 1] meet.
        public static Polyline PolylineFromPlanes(Plane plane, List<Plane> planes, bool close)
        {
            var p = new Polyline();
            int n = planes.Count;
            for (int i = 0; i < (close ? n : n - 1); i++)
                if (Intersection.PlanePlanePlane(plane, planes[i], planes[(i + 1) % n], out Point3d pt)) p.Add(pt);
            if (close) p.Close();
            return p;
        }

        // The points where the (unbounded) lines cross plane, in their order.
        public static Polyline PlaneLines(Plane plane, IEnumerable<Line> lines, bool close)
        {
            var p = new Polyline();
            foreach (Line l in lines)
            {
                double den = plane.ZAxis * l.Direction;
                if (Math.Abs(den) > Eps) p.Add(l.PointAt(plane.ZAxis * (plane.Origin - l.From) / den));
            }
            if (close) p.Close();
            return p;
        }

        // Where the polyline crosses plane, in polyline order; a vertex on the plane counts once.
        public static Point3d[] PolylinePlane(Polyline pline, Plane plane)
        {
            var pts = new List<Point3d>();
            int n = pline.IsClosed ? pline.Count - 1 : pline.Count;
            for (int i = 0; i < pline.Count - 1; i++)
            {
                double d0 = plane.DistanceTo(pline[i]), d1 = plane.DistanceTo(pline[i + 1]);
                if (Math.Abs(d0) < Eps) pts.Add(pline[i]);
                else if (Math.Abs(d1) >= Eps && d0 * d1 < 0) pts.Add(pline[i] + (pline[i + 1] - pline[i]) * (d0 / (d0 - d1)));
            }
            if (n == pline.Count && n > 0 && Math.Abs(plane.DistanceTo(pline[n - 1])) < Eps) pts.Add(pline[n - 1]);
            return pts.ToArray();
        }

        // The crossing of the polyline and plane as a line between the two crossing points farthest
        // apart; Line.Unset when it crosses fewer than twice.
        public static Line PlinePlane(Polyline pline, Plane plane)
        {
            Point3d[] pts = PolylinePlane(pline, plane);
            Line line = Line.Unset;
            for (int i = 0; i < pts.Length; i++)
                for (int j = i + 1; j < pts.Length; j++)
                    if (!line.IsValid || pts[i].DistanceToSquared(pts[j]) > line.Length * line.Length) line = new Line(pts[i], pts[j]);
            return line;
        }

        // Pieces of the polyline on either side of plane, split where it crosses: Item1 holds those
        // above (on the normal side), Item2 those below, each keyed in order along the polyline.
        public static Tuple<SortedDictionary<int, Polyline>, SortedDictionary<int, Polyline>> SplitCurvesByPlane(Polyline pline, Plane plane)
        {
            var result = Tuple.Create(new SortedDictionary<int, Polyline>(), new SortedDictionary<int, Polyline>());
            bool closed = pline.IsClosed;
            int n = closed ? pline.Count - 1 : pline.Count;
            var pts = new List<Point3d>();
            var cut = new List<bool>();
            for (int i = 0; i < n; i++)
            {
                double d0 = plane.DistanceTo(pline[i]);
                pts.Add(pline[i]);
                cut.Add(Math.Abs(d0) < Eps);
                if (!closed && i == n - 1) break;
                Point3d b = pline[(i + 1) % n];
                double d1 = plane.DistanceTo(b);
                if (Math.Abs(d0) >= Eps && Math.Abs(d1) >= Eps && d0 * d1 < 0)
                {
                    pts.Add(pline[i] + (b - pline[i]) * (d0 / (d0 - d1)));
                    cut.Add(true);
                }
            }
            int m = pts.Count, start = closed ? Math.Max(0, cut.IndexOf(true)) : 0, steps = closed ? m : m - 1;
            var piece = new Polyline { pts[start] };
            for (int k = 1; k <= steps; k++)
            {
                int i = (start + k) % m;
                piece.Add(pts[i]);
                if (!cut[i] && k < steps) continue;
                double side = piece.Select(p => plane.DistanceTo(p)).OrderBy(d => -Math.Abs(d)).First();
                var dict = side > 0 ? result.Item1 : result.Item2;
                if (Math.Abs(side) >= Eps) dict.Add(dict.Count, piece);
                piece = new Polyline { pts[i] };
            }
            return result;
        }

        // Regular polygon with sides corners on the circle, the first at angle rotation (radians).
        public static Polyline Polygon(int sides, Circle circle, double rotation, bool close)
        {
            var p = new Polyline(sides + 1);
            for (int i = 0; i < sides; i++) p.Add(circle.PointAt(rotation + 2 * Math.PI * i / sides));
            if (close) p.Close();
            return p;
        }

        // The side faces of the loft between the first two polylines: face i runs along segment i.
        public static Polyline[] LoftTwoPolylines(this Polyline[] plines)
        {
            Polyline a = plines[0], b = plines[1];
            var faces = new Polyline[Math.Min(a.Count, b.Count) - 1];
            for (int i = 0; i < faces.Length; i++) faces[i] = new Polyline { a[i], a[i + 1], b[i + 1], b[i], a[i] };
            return faces;
        }

        // Merge's splice of a cut into an element outline: the cut's region (the cut polyline closed,
        // together with the closed shape of its last points) is added to the outline when takeOutside
        // and taken out of it otherwise. The work is done in the plane of the uncut outline; the answer
        // keeps the outline's winding and starts at the corner nearest the outline's start.
        public static Polyline InsertClosedPlineToClosedPline(Polyline shape, Polyline cut, Polyline outline, Polyline outlineBackup, bool takeOutside = false)
        {
            Plane pl = outlineBackup.plane();
            // Cleaned first: zero-width parts of the region on an edge the outline touches keep Clipper from joining them.
            List<Polyline> region = Polyline3D.Boolean(ClipType.Union, new List<Polyline> { cut, shape }.Select(p => p.IsClockwiseClosedPolyline(pl) ? p.Flip() : p),
                new List<Polyline>(), pl, 1e-6, false, 0);
            List<Polyline> res = Polyline3D.Boolean(takeOutside ? ClipType.Union : ClipType.Difference,
                new List<Polyline> { outline }, region, pl, 1e-6, false, 0);
            if (res.Count == 0) return new Polyline(outline);
            Polyline r = res.OrderByDescending(p => Math.Abs(Clipper.Area(Polyline3D.ToPath(p, pl)))).First();
            if (r.IsClockwiseClosedPolyline(pl) != outline.IsClockwiseClosedPolyline(pl)) r.Reverse();
            int start = 0;
            for (int i = 1; i < r.Count - 1; i++)
                if (r[i].DistanceToSquared(outline[0]) < r[start].DistanceToSquared(outline[0])) start = i;
            return r.ShiftPline(-start);
        }
    }
}
