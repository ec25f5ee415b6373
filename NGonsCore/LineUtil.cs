using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace NGonsCore
{
    public static class LineUtil
    {
        // Parameters of the closest points of the two unbounded lines; false when parallel.
        static bool ClosestParameters(Line a, Line b, out double s, out double t) => Rhino.Geometry.Intersect.Intersection.LineLine(a, b, out s, out t);

        // Crossing of two unbounded lines (the middle of their closest points); Unset when parallel.
        public static Point3d LineLine(Line a, Line b)
        {
            if (!ClosestParameters(a, b, out double s, out double t)) return Point3d.Unset;
            return (a.PointAt(s) + b.PointAt(t)) * 0.5;
        }

        // Shortest segment between two finite lines, t0 and t1 its normalized parameters on a and b; Unset when parallel.
        public static Line LineLineProximity(Line a, Line b, ref double t0, ref double t1)
        {
            if (!ClosestParameters(a, b, out double s, out double t)) return Line.Unset;
            s = Clamp(s);
            t = Clamp(b.ClosestParameter(a.PointAt(s)));
            s = Clamp(a.ClosestParameter(b.PointAt(t)));
            t0 = s;
            t1 = t;
            return new Line(a.PointAt(s), b.PointAt(t));
        }

        static double Clamp(double t) => t.Constrain(0, 1);

        // Part of a that b covers when projected onto it; Unset when they do not overlap.
        public static Line LineLineOverlap(this Line a, Line b)
        {
            double s0 = a.ClosestParameter(b.From), s1 = a.ClosestParameter(b.To);
            double lo = Math.Max(0, Math.Min(s0, s1)), hi = Math.Min(1, Math.Max(s0, s1));
            return lo > hi ? Line.Unset : new Line(a.PointAt(lo), a.PointAt(hi));
        }

        // The overlap of a and b taken halfway between both lines.
        public static Line LineLineOverlapAverage(this Line a, Line b)
        {
            Line o = a.LineLineOverlap(b);
            if (o == Line.Unset) return o;
            return new Line((o.From + b.ClosestPoint(o.From, false)) * 0.5, (o.To + b.ClosestPoint(o.To, false)) * 0.5);
        }

        // Points where the unbounded line crosses the polyline's segments.
        public static List<Point3d> LinePolylineInfinite(this Line line, Polyline pline, double tolerance = 0.01)
        {
            var pts = new List<Point3d>();
            for (int i = 0; i < pline.SegmentCount; i++)
            {
                Line seg = pline.SegmentAt(i);
                if (!ClosestParameters(line, seg, out double s, out double t)) continue;
                if (t < -1e-9 || t > 1 + 1e-9) continue;
                Point3d p = seg.PointAt(t);
                if (p.DistanceTo(line.PointAt(s)) > tolerance) continue;
                if (pts.Any(q => q.DistanceTo(p) < tolerance)) continue;
                pts.Add(p);
            }
            return pts;
        }

        // n divisions: n + 1 points with the ends, n - 1 without.
        public static Point3d[] InterpolateLine(this Line line, int n, bool includeEnds = true)
        {
            var pts = new List<Point3d>();
            for (int i = includeEnds ? 0 : 1; i <= (includeEnds ? n : n - 1); i++) pts.Add(line.PointAt((double)i / n));
            return pts.ToArray();
        }

        public static Line ExtendLineProportionally(this Line line, double from, double to)
        {
            double l = line.Length;
            return line.ExtendLine(from * l, to * l);
        }

        // Turns the line about the plane's normal through its origin.
        public static void Rotate(ref this Line line, double angle, Plane plane)
        {
            line.Transform(Transform.Rotation(angle, plane.ZAxis, plane.Origin));
        }

        public static Line XForm(this Line line, Transform xform)
        {
            Line l = line;
            l.Transform(xform);
            return l;
        }

        public static Line XForm(this Line line, Vector3d v)
        {
            return new Line(line.From + v, line.To + v);
        }

        public static Point3d Mid(this Line line) => line.PointAt(0.5);

        public static Polyline ToP(this Line line) => line.ToPolyline();

        // Plane at the start (or end) with its normal along the line.
        public static Plane ToPlane(this Line line, bool start = true)
        {
            return new Plane(start ? line.From : line.To, line.Direction);
        }

        // Span of the points' projections onto the line.
        public static Line GetLargestLineFromCP(Line line, IEnumerable<Point3d> pts)
        {
            var t = pts.Select(p => line.ClosestParameter(p)).ToList();
            return new Line(line.PointAt(t.Min()), line.PointAt(t.Max()));
        }

        public static Point3d GetLargestPointLineFromCP(Line line, IEnumerable<Point3d> pts)
        {
            return line.PointAt(pts.Max(p => line.ClosestParameter(p)));
        }

        public static Point3d GetSmallestPointLineFromCP(Line line, IEnumerable<Point3d> pts)
        {
            return line.PointAt(pts.Min(p => line.ClosestParameter(p)));
        }
    }
}
