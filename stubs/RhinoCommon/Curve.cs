// Stand-in for the CAD host's SDK (RhinoCommon): curves kept as polylines, domain [0, segment count], t = segment index + fraction.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public partial class Curve : GeometryBase
    {
        internal List<Point3d> P;

        internal Curve(IEnumerable<Point3d> points) { P = new List<Point3d>(points); }

        // The interpolated curve is the polyline through the points.
        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree) => new NurbsCurve(points);

        int N => P.Count - 1;
        int Seg(double t) => Math.Max(0, Math.Min(N - 1, (int)Math.Floor(t)));

        public Interval Domain => new Interval(0, N);
        public bool IsValid => P.Count > 1 && GetLength() > 0;
        public bool IsClosed => P.Count > 3 && P[0].DistanceTo(P[N]) <= Geo.Tiny;
        public Point3d PointAtStart => P[0];
        public Point3d PointAtEnd => P[N];
        public Vector3d TangentAtStart => TangentAt(0);
        public Vector3d TangentAtEnd => TangentAt(N);

        public Point3d PointAt(double t)
        {
            int i = Seg(t);
            return P[i] + (P[i + 1] - P[i]) * (t - i);
        }

        public Vector3d TangentAt(double t)
        {
            int i = Seg(t);
            Vector3d v = P[i + 1] - P[i];
            v.Unitize();
            return v;
        }

        public double GetLength() => new Polyline(P).Length;

        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            t = new Polyline(P).ClosestParameter(testPoint);
            return P.Count > 1;
        }

        public bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance) =>
            ClosestPoint(testPoint, out t) && (maximumDistance <= 0 || PointAt(t).DistanceTo(testPoint) <= maximumDistance);

        public bool ClosestPoints(Curve otherCurve, out Point3d pointOnThisCurve, out Point3d pointOnOtherCurve)
        {
            pointOnThisCurve = pointOnOtherCurve = Point3d.Unset;
            double best = double.MaxValue;
            for (int i = 0; i < N; i++)
                for (int j = 0; j < otherCurve.N; j++)
                {
                    Geo.SegmentSegment(P[i], P[i + 1], otherCurve.P[j], otherCurve.P[j + 1], out double s, out double t);
                    Point3d a = PointAt(i + s), b = otherCurve.PointAt(j + t);
                    if (a.DistanceToSquared(b) < best) { best = a.DistanceToSquared(b); pointOnThisCurve = a; pointOnOtherCurve = b; }
                }
            return best < double.MaxValue;
        }

        double ParameterAtLength(double length)
        {
            for (int i = 0; i < N; i++)
            {
                double l = P[i].DistanceTo(P[i + 1]);
                if (length <= l && l > 0) return i + length / l;
                length -= l;
            }
            return N;
        }

        // Equal arc-length division; a closed curve does not repeat its start point.
        public double[] DivideByCount(int segmentCount, bool includeEnds, out Point3d[] points)
        {
            points = null;
            if (segmentCount < 1 || !IsValid) return null;
            double length = GetLength();
            int last = includeEnds && !IsClosed ? segmentCount : segmentCount - 1;
            var ts = new List<double>();
            for (int k = includeEnds ? 0 : 1; k <= last; k++) ts.Add(ParameterAtLength(length * k / segmentCount));
            points = ts.Select(PointAt).ToArray();
            return ts.ToArray();
        }

        public bool IsPlanar(double tolerance = Geo.Tiny) => TryGetPlane(out _, tolerance);

        // A straight curve gets some plane through it.
        public bool TryGetPlane(out Plane plane, double tolerance = Geo.Tiny)
        {
            if (Geo.FitPlane(P, out plane)) return Geo.IsPlanar(P, tolerance, out plane);
            Vector3d d = P[N] - P[0], n = Vector3d.Zero;
            if (!n.PerpendicularTo(d)) return false;
            plane = new Plane(P[0], n);
            return true;
        }

        /// <summary>
        /// Always true here, even for interpolated curves and circle polygons; RhinoCommon returns
        /// false for a curve that is not a polyline, such as a smooth interpolated curve or a
        /// circle.
        /// </summary>
        public bool TryGetPolyline(out Polyline polyline)
        {
            polyline = new Polyline(P);
            return true;
        }

        public NurbsCurve ToNurbsCurve() => new NurbsCurve(P);

        public Curve DuplicateCurve()
        {
            var c = (Curve)MemberwiseClone();
            c.P = new List<Point3d>(P);
            return c;
        }

        public override GeometryBase Duplicate() => DuplicateCurve();
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(P);

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < P.Count; i++) P[i] = xform * P[i];
            return true;
        }
    }

    public partial class NurbsCurve : Curve
    {
        internal NurbsCurve(IEnumerable<Point3d> points) : base(points) { }
    }

    public partial class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> points) : base(points) { }
    }

    public partial class Polyline
    {
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(this);
    }

    public partial struct Line
    {
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(new[] { From, To });
    }

    public partial struct Circle
    {
        // A closed 64-gon on the circle.
        public NurbsCurve ToNurbsCurve()
        {
            Circle c = this;
            // RhinoCommon gives an exact rational circle; this stub gives 65 points, where i % 64
            // makes the last point the first one again, so length, closest points and division
            // only approximate the circle.
            return new NurbsCurve(Enumerable.Range(0, 65).Select(i => c.PointAt(2 * Math.PI * (i % 64) / 64)));
        }
    }
}
