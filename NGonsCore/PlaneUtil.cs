using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace NGonsCore
{
    public static class PlaneUtil
    {
        public static Plane ChangeOrigin(this Plane plane, Point3d origin)
        {
            return new Plane(origin, plane.XAxis, plane.YAxis);
        }

        // Z is reversed while X is kept: (X, -Y, -Z).
        public static Plane FlipAndRotate(this Plane plane)
        {
            return new Plane(plane.Origin, plane.XAxis, -plane.YAxis);
        }

        public static Plane MovePlanebyAxis(this Plane plane, double distance, int axis = 2)
        {
            Vector3d v = axis == 0 ? plane.XAxis : axis == 1 ? plane.YAxis : plane.ZAxis;
            return plane.ChangeOrigin(plane.Origin + v * distance);
        }

        // Turns the plane about its normal so its X axis follows v projected into the plane.
        public static Plane AlignPlane(this Plane plane, Vector3d v)
        {
            Vector3d x = v - (v * plane.ZAxis) * plane.ZAxis;
            if (!x.Unitize()) return plane;
            return new Plane(plane.Origin, x, Vector3d.CrossProduct(plane.ZAxis, x));
        }

        public static Plane AlignPlane(Plane reference, Plane plane)
        {
            return plane.AlignPlane(reference.XAxis);
        }

        public static Line PlanePlane(Plane a, Plane b)
        {
            Vector3d n0 = a.ZAxis, n1 = b.ZAxis, d = Vector3d.CrossProduct(n0, n1);
            double det = d.SquareLength;
            if (det < 1e-20) return Line.Unset;
            double h0 = n0 * (Vector3d)a.Origin, h1 = n1 * (Vector3d)b.Origin, n01 = n0 * n1;
            Point3d p = (Point3d)((n0 * (h0 * n1.SquareLength - h1 * n01) + n1 * (h1 * n0.SquareLength - h0 * n01)) / det);
            d.Unitize();
            p += d * ((a.Origin - p) * d);
            return new Line(p, p + d);
        }

        // Point where the unbounded line crosses the plane; Unset when parallel.
        public static Point3d LinePlane(Line line, Plane plane)
        {
            double den = line.Direction * plane.ZAxis;
            if (Math.Abs(den) < 1e-12) return Point3d.Unset;
            return line.PointAt(((plane.Origin - line.From) * plane.ZAxis) / den);
        }

        // Flipped: the normals point opposite ways, as two touching outward faces do; else the same way.
        public static bool IsCoplanar(Plane a, Plane b, bool flipped = true, double tolerance = 0.001)
        {
            double dot = a.ZAxis * b.ZAxis;
            if (!(flipped ? dot < -1 + tolerance : dot > 1 - tolerance)) return false;
            return Math.Abs(a.DistanceTo(b.Origin)) < tolerance && Math.Abs(b.DistanceTo(a.Origin)) < tolerance;
        }

        public static bool IsSamePosition(Plane a, Plane b, double tolerance)
        {
            return a.Origin.DistanceTo(b.Origin) < tolerance;
        }

        // 1 above the plane (on its normal side), -1 below, 0 on it.
        public static int IsAbovePlane(Plane plane, Point3d p, double tolerance = 1e-9)
        {
            double d = plane.DistanceTo(p);
            return d > tolerance ? 1 : d < -tolerance ? -1 : 0;
        }

        // Perpendicular frame at t: Z along the tangent.
        public static Plane GetPlane(this Curve curve, double t)
        {
            Vector3d z = curve.TangentAt(t), x = Vector3d.CrossProduct(Vector3d.ZAxis, z);
            if (!x.Unitize()) x = Vector3d.XAxis;
            return new Plane(curve.PointAt(t), x, Vector3d.CrossProduct(z, x));
        }

        // Each frame is moved onto the curve at its parameter and turned perpendicular to the tangent.
        public static void RecalculateFrames(Curve curve, ref List<Tuple<double, Plane>> frames)
        {
            for (int i = 0; i < frames.Count; i++)
            {
                double t = frames[i].Item1;
                Vector3d z = curve.TangentAt(t), x = Project(frames[i].Item2.XAxis, z);
                if (!x.IsValid) x = Project(frames[i].Item2.YAxis, z);
                if (!x.IsValid) x = curve.GetPlane(t).XAxis;
                frames[i] = new Tuple<double, Plane>(t, new Plane(curve.PointAt(t), x, Vector3d.CrossProduct(z, x)));
            }
        }

        // Frame at t: the X axes of the neighbouring frames are carried along the curve and their twist blended.
        public static Plane GetPlane(this Curve curve, List<Tuple<double, Plane>> frames, double t)
        {
            if (frames.Count == 0) return curve.GetPlane(t);
            int i = 0;
            while (i < frames.Count - 1 && frames[i + 1].Item1 <= t) i++;
            if (t < frames[0].Item1) i = -1;
            Vector3d z = curve.TangentAt(t);
            z.Unitize();
            Vector3d x = i < 0 ? Carry(curve, frames[0], t) : Carry(curve, frames[i], t);
            if (i >= 0 && i < frames.Count - 1 && frames[i + 1].Item1 > frames[i].Item1)
            {
                Vector3d x1 = Carry(curve, frames[i + 1], t);
                double a = Math.Atan2(Vector3d.CrossProduct(x, x1) * z, x * x1);
                double s = (t - frames[i].Item1) / (frames[i + 1].Item1 - frames[i].Item1);
                x = x * Math.Cos(a * s) + Vector3d.CrossProduct(z, x) * Math.Sin(a * s);
            }
            return new Plane(curve.PointAt(t), x, Vector3d.CrossProduct(z, x));
        }

        public static Plane GetPlane(this Curve curve, List<Tuple<double, Plane>> frames, Point3d p)
        {
            return curve.GetPlane(frames, curve.TCP(p));
        }

        // Item1 and Item2 are offset by the radius on both sides of the frame: along Y (XZ pair) or along X (YZ pair), normals outward.
        public static Tuple<Plane, Plane> GetSidePlanes(Curve curve, List<Tuple<double, Plane>> frames, List<double> radii, double t, bool XZ_YZ = true)
        {
            Plane p = curve.GetPlane(frames, t);
            double r = MathUtil.Interpolate(radii, curve.TXAB(t), Interpolation.Linear);
            Point3d o = p.Origin;
            return XZ_YZ
                ? Tuple.Create(new Plane(o + p.YAxis * r, p.ZAxis, p.XAxis), new Plane(o - p.YAxis * r, p.XAxis, p.ZAxis))
                : Tuple.Create(new Plane(o + p.XAxis * r, p.YAxis, p.ZAxis), new Plane(o - p.XAxis * r, p.ZAxis, p.YAxis));
        }

        static Vector3d Project(Vector3d v, Vector3d z)
        {
            z.Unitize();
            Vector3d x = v - (v * z) * z;
            return x.Unitize() ? x : Vector3d.Unset;
        }

        // Carries a frame's X axis along the curve, turning it each step by the rotation between successive tangents.
        static Vector3d Carry(Curve curve, Tuple<double, Plane> frame, double t)
        {
            double t0 = frame.Item1;
            Vector3d a = curve.TangentAt(t0), x = Project(frame.Item2.XAxis, a);
            if (!x.IsValid) x = Project(frame.Item2.YAxis, a);
            int n = Math.Max(1, (int)Math.Ceiling(64 * Math.Abs(t - t0) / Math.Max(curve.Domain.Length, 1e-12)));
            for (int k = 1; k <= n; k++)
            {
                Vector3d b = curve.TangentAt(t0 + (t - t0) * k / n), axis = Vector3d.CrossProduct(a, b);
                double angle = Math.Atan2(axis.Length, a * b);
                if (axis.Unitize()) x = x * Math.Cos(angle) + Vector3d.CrossProduct(axis, x) * Math.Sin(angle) + axis * (axis * x) * (1 - Math.Cos(angle));
                Vector3d y = Project(x, b);
                if (y.IsValid) x = y;
                a = b;
            }
            return x;
        }
    }
}
