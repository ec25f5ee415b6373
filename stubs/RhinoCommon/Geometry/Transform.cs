// Stand-in for the CAD host's SDK (RhinoCommon): a 4x4 matrix acting on points (w = 1) and vectors (w = 0).
using System;

namespace Rhino.Geometry
{
    public partial struct Transform
    {
        public double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33;

        public Transform(double diagonal) : this() { M00 = M11 = M22 = M33 = diagonal; }

        public static Transform Identity => new Transform(1.0);

        public double this[int row, int column]
        {
            // The pair is flattened as row * 4 + column, so an out-of-range column such as [0, 5]
            // reads M10 here, where RhinoCommon throws IndexOutOfRangeException.
            get => ToArray()[row * 4 + column];
            set
            {
                double[] a = ToArray();
                a[row * 4 + column] = value;
                this = FromArray(a);
            }
        }

        private double[] ToArray() => new[] { M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33 };

        private static Transform FromArray(double[] a) => new Transform
        {
            M00 = a[0], M01 = a[1], M02 = a[2], M03 = a[3], M10 = a[4], M11 = a[5], M12 = a[6], M13 = a[7],
            M20 = a[8], M21 = a[9], M22 = a[10], M23 = a[11], M30 = a[12], M31 = a[13], M32 = a[14], M33 = a[15],
        };

        public static Transform Translation(Vector3d motion)
        {
            Transform t = Identity;
            t.M03 = motion.X; t.M13 = motion.Y; t.M23 = motion.Z;
            return t;
        }

        // Right-hand rule about the axis through the centre.
        public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
        {
            Vector3d a = rotationAxis;
            if (!a.Unitize()) return Identity;
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians), k = 1 - c;
            Transform r = Identity;
            r.M00 = c + a.X * a.X * k; r.M01 = a.X * a.Y * k - a.Z * s; r.M02 = a.X * a.Z * k + a.Y * s;
            r.M10 = a.Y * a.X * k + a.Z * s; r.M11 = c + a.Y * a.Y * k; r.M12 = a.Y * a.Z * k - a.X * s;
            r.M20 = a.Z * a.X * k - a.Y * s; r.M21 = a.Z * a.Y * k + a.X * s; r.M22 = c + a.Z * a.Z * k;
            return AboutPoint(r, rotationCenter);
        }

        public static Transform Rotation(double angleRadians, Point3d rotationCenter) => Rotation(angleRadians, Vector3d.ZAxis, rotationCenter);

        public static Transform Scale(Point3d anchor, double scaleFactor)
        {
            Transform t = new Transform(scaleFactor);
            t.M33 = 1;
            return AboutPoint(t, anchor);
        }

        // Scales by x, y, z along the plane's axes, keeping its origin fixed.
        public static Transform Scale(Plane plane, double xScaleFactor, double yScaleFactor, double zScaleFactor)
        {
            Transform s = Identity;
            s.M00 = xScaleFactor; s.M11 = yScaleFactor; s.M22 = zScaleFactor;
            return PlaneToPlane(Plane.WorldXY, plane) * s * PlaneToPlane(plane, Plane.WorldXY);
        }

        public static Transform Mirror(Plane mirrorPlane) => Mirror(mirrorPlane.Origin, mirrorPlane.ZAxis);

        public static Transform Mirror(Point3d pointOnMirrorPlane, Vector3d normalToMirrorPlane) => AlongNormal(pointOnMirrorPlane, normalToMirrorPlane, 2);

        // I - k n n^T about c: k = 1 projects onto the plane, k = 2 mirrors in it.
        private static Transform AlongNormal(Point3d c, Vector3d n, double k)
        {
            if (!n.Unitize()) return Identity;
            Transform t = Identity;
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    t[i, j] -= k * n[i] * n[j];
            return AboutPoint(t, c);
        }

        // Maps the frame of plane0 onto the frame of plane1.
        public static Transform PlaneToPlane(Plane plane0, Plane plane1) => Frame(plane1) * Frame(plane0).Inverse();

        public static Transform PlanarProjection(Plane plane) => AlongNormal(plane.Origin, plane.ZAxis, 1);

        // (a * b) applies b first, then a.
        public static Transform Multiply(Transform a, Transform b)
        {
            double[] x = a.ToArray(), y = b.ToArray(), r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    r[i * 4 + j] = x[i * 4] * y[j] + x[i * 4 + 1] * y[4 + j] + x[i * 4 + 2] * y[8 + j] + x[i * 4 + 3] * y[12 + j];
            return FromArray(r);
        }

        public static Transform operator *(Transform a, Transform b) => Multiply(a, b);

        public static Point3d operator *(Transform m, Point3d p)
        {
            double w = m.M30 * p.X + m.M31 * p.Y + m.M32 * p.Z + m.M33;
            if (w == 0) w = 1;
            return new Point3d((m.M00 * p.X + m.M01 * p.Y + m.M02 * p.Z + m.M03) / w,
                (m.M10 * p.X + m.M11 * p.Y + m.M12 * p.Z + m.M13) / w,
                (m.M20 * p.X + m.M21 * p.Y + m.M22 * p.Z + m.M23) / w);
        }

        public static Vector3d operator *(Transform m, Vector3d v) =>
            new Vector3d(m.M00 * v.X + m.M01 * v.Y + m.M02 * v.Z, m.M10 * v.X + m.M11 * v.Y + m.M12 * v.Z, m.M20 * v.X + m.M21 * v.Y + m.M22 * v.Z);

        // Gauss-Jordan elimination with partial pivoting.
        public bool TryGetInverse(out Transform inverseTransform)
        {
            double[] m = ToArray(), inv = new double[16];
            double[,] a = new double[4, 8];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++) a[i, j] = m[i * 4 + j];
                a[i, 4 + i] = 1;
            }
            inverseTransform = new Transform();
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
                if (Math.Abs(a[p, c]) <= RhinoMath.ZeroTolerance) return false;
                for (int j = 0; j < 8; j++) { double tmp = a[c, j]; a[c, j] = a[p, j]; a[p, j] = tmp; }
                double d = a[c, c];
                for (int j = 0; j < 8; j++) a[c, j] /= d;
                for (int r = 0; r < 4; r++)
                {
                    if (r == c || a[r, c] == 0) continue;
                    double f = a[r, c];
                    for (int j = 0; j < 8; j++) a[r, j] -= f * a[c, j];
                }
            }
            for (int i = 0; i < 16; i++) inv[i] = a[i / 4, 4 + i % 4];
            inverseTransform = FromArray(inv);
            return true;
        }

        private Transform Inverse() => TryGetInverse(out Transform t) ? t : Identity;

        // Columns are the plane axes and origin: maps world XY coordinates onto the plane.
        private static Transform Frame(Plane p) => FromArray(new[]
        {
            p.XAxis.X, p.YAxis.X, p.ZAxis.X, p.Origin.X, p.XAxis.Y, p.YAxis.Y, p.ZAxis.Y, p.Origin.Y,
            p.XAxis.Z, p.YAxis.Z, p.ZAxis.Z, p.Origin.Z, 0, 0, 0, 1,
        });

        private static Transform AboutPoint(Transform linear, Point3d c) =>
            Translation(new Vector3d(c.X, c.Y, c.Z)) * linear * Translation(new Vector3d(-c.X, -c.Y, -c.Z));
    }
}
