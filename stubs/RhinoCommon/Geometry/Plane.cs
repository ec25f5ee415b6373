// Stand-in for the CAD host's SDK (RhinoCommon): a plane with an orthonormal, right-handed frame.

namespace Rhino.Geometry
{
    public partial struct Plane
    {
        public Point3d Origin;
        public Vector3d XAxis, YAxis, ZAxis;

        public Plane(Plane other) { this = other; }

        public Plane(Point3d origin, Vector3d normal)
        {
            Origin = origin;
            ZAxis = normal;
            XAxis = default;
            if (!ZAxis.Unitize() || !XAxis.PerpendicularTo(ZAxis)) { this = Unset; return; }
            YAxis = Vector3d.CrossProduct(ZAxis, XAxis);
        }

        // The x direction is kept, the y direction is made perpendicular to it in the plane of both.
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Origin = origin;
            XAxis = xDirection;
            ZAxis = Vector3d.CrossProduct(xDirection, yDirection);
            if (!XAxis.Unitize() || !ZAxis.Unitize()) { this = Unset; return; }
            YAxis = Vector3d.CrossProduct(ZAxis, XAxis);
        }

        public static Plane WorldXY => new Plane { Origin = Point3d.Origin, XAxis = Vector3d.XAxis, YAxis = Vector3d.YAxis, ZAxis = Vector3d.ZAxis };
        public static Plane WorldYZ => new Plane { Origin = Point3d.Origin, XAxis = Vector3d.YAxis, YAxis = Vector3d.ZAxis, ZAxis = Vector3d.XAxis };
        public static Plane Unset => new Plane { Origin = Point3d.Unset, XAxis = Vector3d.Unset, YAxis = Vector3d.Unset, ZAxis = Vector3d.Unset };
        public bool IsValid => Origin.IsValid && XAxis.IsValid && YAxis.IsValid && ZAxis.IsValid && !ZAxis.IsTiny(RhinoMath.SqrtEpsilon);

        public Point3d PointAt(double u, double v) => Origin + u * XAxis + v * YAxis;
        public Point3d PointAt(double u, double v, double w) => Origin + u * XAxis + v * YAxis + w * ZAxis;

        public bool ClosestParameter(Point3d p, out double s, out double t)
        {
            Vector3d d = p - Origin;
            s = d * XAxis;
            t = d * YAxis;
            return IsValid;
        }

        public Point3d ClosestPoint(Point3d p) => p - DistanceTo(p) * ZAxis;

        // Signed: positive on the side ZAxis points to.
        public double DistanceTo(Point3d p) => (p - Origin) * ZAxis;
        /// <summary>A copy of this plane moved by v.</summary>
        public Plane Translation(Vector3d v) { Plane p = this; p.Origin += v; return p; }
        /// <summary>Angle between the two planes' normals, in degrees.</summary>
        public double DihedralAngle(Plane other) => RhinoMath.ToDegrees(Vector3d.VectorAngle(ZAxis, other.ZAxis));

        public bool RemapToPlaneSpace(Point3d p, out Point3d mapped)
        {
            Vector3d d = p - Origin;
            mapped = new Point3d(d * XAxis, d * YAxis, d * ZAxis);
            return IsValid;
        }

        public bool Transform(Transform xform)
        {
            if (!IsValid) return false;
            Point3d o = xform * Origin;
            Plane p = new Plane(o, xform * (Origin + XAxis) - o, xform * (Origin + YAxis) - o);
            if (!p.IsValid) return false;
            this = p;
            return true;
        }

        public bool Rotate(double angle, Vector3d axis) => Rotate(angle, axis, Origin);
        public bool Rotate(double angle, Vector3d axis, Point3d centerOfRotation) => Transform(Geometry.Transform.Rotation(angle, axis, centerOfRotation));

        public static bool operator ==(Plane a, Plane b) => a.Origin == b.Origin && a.XAxis == b.XAxis && a.YAxis == b.YAxis && a.ZAxis == b.ZAxis;
        public static bool operator !=(Plane a, Plane b) => !(a == b);
        public override bool Equals(object obj) => obj is Plane p && this == p;
        public override int GetHashCode() => Origin.GetHashCode() ^ (XAxis.GetHashCode() * 31) ^ (YAxis.GetHashCode() * 131);
    }
}
