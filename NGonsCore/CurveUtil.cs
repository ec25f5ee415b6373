using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace NGonsCore
{
    public static class CurveUtil
    {
        public static double TS(this Curve curve) => curve.Domain.T0;

        public static double TE(this Curve curve) => curve.Domain.T1;

        public static double TM(this Curve curve) => curve.Domain.Mid;

        public static double TCP(this Curve curve, Point3d p)
        {
            curve.ClosestPoint(p, out double t);
            return t;
        }

        // Curve parameter remapped to 0..1 by the length up to t, as on a length-parameterised interpolated curve
        // (the stand-in curve's parameter counts segments: t = segment index + fraction).
        public static double TXAB(this Curve curve, double t)
        {
            curve.TryGetPolyline(out Polyline p);
            double len = 0, part = 0;
            for (int i = 0; i < p.Count - 1; i++)
            {
                double l = p[i].DistanceTo(p[i + 1]);
                len += l;
                part += l * Math.Max(0, Math.Min(1, t - i));
            }
            return len > 0 ? part / len : curve.Domain.NormalizedParameterAt(t);
        }

        public static Line ExtendLine(this Line line, double distance) => line.ExtendLine(distance, distance);

        // Moves the start back by 'from' and the end forward by 'to'; negative values shorten.
        public static Line ExtendLine(this Line line, double from, double to)
        {
            line.Extend(from, to);
            return line;
        }

        // Flips the plane when needed so its normal points to the curve end nearer to t.
        public static Plane OrientPlaneTowardsCurveShorterEnd(this Curve curve, Plane plane, double t)
        {
            Vector3d v = curve.TangentAt(t);
            if (curve.TXAB(t) < 0.5) v = -v;
            return plane.ZAxis * v < 0 ? plane.FlipAndRotate() : plane;
        }

        // 0 when the joint lies nearer an end of the first curve than of the second (by length), else 1.
        public static int GetMale(Curve c0, Curve c1, double t0, double t1)
        {
            double a = c0.TXAB(t0), b = c1.TXAB(t1);
            return Math.Min(a, 1 - a) * c0.GetLength() <= Math.Min(b, 1 - b) * c1.GetLength() ? 0 : 1;
        }

        // True when a segment of one curve runs along a segment of the other for more than the tolerance.
        public static bool CurvesOverlap(Curve a, Curve b, double tolerance)
        {
            a.TryGetPolyline(out Polyline pa);
            b.TryGetPolyline(out Polyline pb);
            foreach (Line sa in pa.GetSegments())
                foreach (Line sb in pb.GetSegments())
                {
                    if (sa.Length < tolerance || sa.DistanceTo(sb.From, false) > tolerance || sa.DistanceTo(sb.To, false) > tolerance) continue;
                    Line o = sa.LineLineOverlap(sb);
                    if (o != Line.Unset && o.Length > tolerance) return true;
                }
            return false;
        }

        static double[] Params(Curve curve, int samples, bool rebuild, int rebuildCount)
        {
            int n = Math.Max(2, rebuild ? rebuildCount : samples);
            return Enumerable.Range(0, n).Select(i => curve.Domain.ParameterAt(i / (n - 1.0))).ToArray();
        }

        static Curve ToCurve(IEnumerable<Point3d> pts, bool rebuild)
        {
            return rebuild ? Curve.CreateInterpolatedCurve(pts, 3) : new PolylineCurve(pts);
        }

        static double Radius(Curve curve, List<double> radii, double t) => MathUtil.Interpolate(radii, curve.TXAB(t), Interpolation.Linear);

        // The centre curve moved by x and y along the X and Y axes of the frames.
        public static Curve CreateOffsetCurve(Curve curve, List<Tuple<double, Plane>> frames, int samples, double x, double y, bool rebuild = false, int rebuildCount = 10)
        {
            return ToCurve(Params(curve, samples, rebuild, rebuildCount).Select(t =>
            {
                Plane p = curve.GetPlane(frames, t);
                return p.Origin + p.XAxis * x + p.YAxis * y;
            }), rebuild);
        }

        // The centre curve moved along the frames' X axes by the radius at each sample.
        public static Curve CreateOffsetCurve(Curve curve, List<double> radii, List<Tuple<double, Plane>> frames, int samples, bool rebuild = false, int rebuildCount = 10) =>
            CreateOffsetCurve4(curve, radii, frames, samples, rebuild, rebuildCount)[0];

        // Four offsets by the radius: +X, +Y, -X, -Y of the frames.
        public static Curve[] CreateOffsetCurve4(Curve curve, List<double> radii, List<Tuple<double, Plane>> frames, int samples, bool rebuild = false, int rebuildCount = 10)
        {
            double[] ts = Params(curve, samples, rebuild, rebuildCount);
            Plane[] pl = ts.Select(t => curve.GetPlane(frames, t)).ToArray();
            double[] r = ts.Select(t => Radius(curve, radii, t)).ToArray();
            var crvs = new Curve[4];
            for (int k = 0; k < 4; k++)
            {
                double cx = k == 0 ? 1 : k == 2 ? -1 : 0, cy = k == 1 ? 1 : k == 3 ? -1 : 0;
                crvs[k] = ToCurve(pl.Select((p, i) => p.Origin + (p.XAxis * cx + p.YAxis * cy) * r[i]), rebuild);
            }
            return crvs;
        }

        // Circles in the frames along the curve, sized by the interpolated radius.
        public static Circle[] CreateBeamCircles(Curve curve, List<double> radii, List<Tuple<double, Plane>> frames, int samples, bool rebuild = false, int rebuildCount = 10)
        {
            return Params(curve, samples, rebuild, rebuildCount).Select(t => new Circle(curve.GetPlane(frames, t), Radius(curve, radii, t))).ToArray();
        }
    }
}
