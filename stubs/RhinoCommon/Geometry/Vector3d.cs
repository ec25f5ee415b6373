// Stand-in for the CAD host's SDK (RhinoCommon): a vector in 3D.
using System;
using System.Globalization;

namespace Rhino.Geometry
{
    public partial struct Vector3d
    {
        public double X, Y, Z;

        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
        public double SquareLength => X * X + Y * Y + Z * Z;
        /// <summary>
        /// Plain square root of the summed squares, which overflows to infinity for very large
        /// components; RhinoCommon scales by the largest component first, so it avoids that
        /// overflow.
        /// </summary>
        public double Length => Math.Sqrt(SquareLength);
        public bool IsZero => X == 0 && Y == 0 && Z == 0;
        public bool IsTiny(double tolerance = RhinoMath.ZeroTolerance) => Math.Abs(X) <= tolerance && Math.Abs(Y) <= tolerance && Math.Abs(Z) <= tolerance;

        public double this[int i]
        {
            // Any index other than 0 or 1 gives Z here, and there is no setter; RhinoCommon's
            // indexer can be set and throws IndexOutOfRangeException for an index outside 0 to 2.
            get => i == 0 ? X : i == 1 ? Y : Z;
        }

        public bool Unitize()
        {
            double l = Length;
            if (!IsValid || l <= RhinoMath.ZeroTolerance) return false;
            X /= l; Y /= l; Z /= l;
            return true;
        }

        public bool Reverse() { X = -X; Y = -Y; Z = -Z; return true; }

        // Answers 1 (parallel), -1 (antiparallel) or 0, within angleTolerance radians.
        public int IsParallelTo(Vector3d other, double angleTolerance = RhinoMath.DefaultAngleTolerance)
        {
            double a = VectorAngle(this, other);
            if (a == RhinoMath.UnsetValue) return 0;
            return a <= angleTolerance ? 1 : a >= Math.PI - angleTolerance ? -1 : 0;
        }

        // Sets this to a unit vector perpendicular to v (for v along Z this is the X axis).
        public bool PerpendicularTo(Vector3d v)
        {
            double ax = Math.Abs(v.X), ay = Math.Abs(v.Y), az = Math.Abs(v.Z);
            Vector3d r = az >= ax && az >= ay ? YAxis : ax >= ay ? ZAxis : XAxis;
            this = CrossProduct(r, v);
            return Unitize();
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        // Angle in [0, pi]; UnsetValue for a zero vector.
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            if (!a.Unitize() || !b.Unitize()) return RhinoMath.UnsetValue;
            return Math.Atan2(CrossProduct(a, b).Length, a * b);
        }

        // Angle in [0, pi] between the parts of a and b perpendicular to vNormal (unsigned: callers compare both turn senses themselves).
        public static double VectorAngle(Vector3d a, Vector3d b, Vector3d vNormal)
        {
            if (!vNormal.Unitize()) return VectorAngle(a, b);
            return VectorAngle(a - (a * vNormal) * vNormal, b - (b * vNormal) * vNormal);
        }

        // Counter-clockwise angle in [0, 2pi) from a to b, both projected into the plane, seen from its ZAxis.
        public static double VectorAngle(Vector3d a, Vector3d b, Plane plane)
        {
            double ax = a * plane.XAxis, ay = a * plane.YAxis, bx = b * plane.XAxis, by = b * plane.YAxis;
            if ((ax == 0 && ay == 0) || (bx == 0 && by == 0)) return RhinoMath.UnsetValue;
            double t = Math.Atan2(by, bx) - Math.Atan2(ay, ax);
            if (t < 0) t += 2 * Math.PI;
            return t >= 2 * Math.PI ? 0 : t;
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double t) => new Vector3d(a.X * t, a.Y * t, a.Z * t);
        public static Vector3d operator *(double t, Vector3d a) => a * t;
        public static Vector3d operator /(Vector3d a, double t) => new Vector3d(a.X / t, a.Y / t, a.Z / t);
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
        public static explicit operator Point3d(Vector3d v) => new Point3d(v.X, v.Y, v.Z);

        public override bool Equals(object obj) => obj is Vector3d v && this == v;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }
}
