// Stand-in for the CAD host's SDK (RhinoCommon): a line segment From -> To.

namespace Rhino.Geometry
{
    public partial struct Line
    {
        public Point3d From, To;

        public Line(Point3d from, Point3d to) { From = from; To = to; }

        public static Line Unset => new Line(Point3d.Unset, Point3d.Unset);

        public double FromX => From.X;
        public double FromY => From.Y;
        public double FromZ => From.Z;
        public double ToX => To.X;
        public double ToY => To.Y;
        public double ToZ => To.Z;

        public bool IsValid => From.IsValid && To.IsValid && From != To;
        public Vector3d Direction => To - From;
        public double Length => From.DistanceTo(To);
        public Vector3d UnitTangent
        {
            get
            {
                Vector3d d = Direction;
                d.Unitize();
                return d;
            }
        }

        public Point3d PointAt(double t) => From + (To - From) * t;

        public double ClosestParameter(Point3d testPoint)
        {
            Vector3d d = Direction;
            double l2 = d.SquareLength;
            return l2 == 0 ? 0 : ((testPoint - From) * d) / l2;
        }

        public Point3d ClosestPoint(Point3d testPoint, bool limitToFiniteSegment)
        {
            double t = ClosestParameter(testPoint);
            return PointAt(limitToFiniteSegment ? RhinoMath.Clamp(t, 0, 1) : t);
        }

        public double DistanceTo(Point3d testPoint, bool limitToFiniteSegment) => ClosestPoint(testPoint, limitToFiniteSegment).DistanceTo(testPoint);

        public void Flip()
        {
            Point3d p = From;
            From = To;
            To = p;
        }

        // Moves From back by distanceFrom and To forward by distanceTo (negative values shorten).
        public bool Extend(double distanceFrom, double distanceTo)
        {
            Vector3d d = UnitTangent;
            if (d.IsZero) return false;
            From -= d * distanceFrom;
            To += d * distanceTo;
            return true;
        }

        public bool Transform(Transform xform)
        {
            From = xform * From;
            To = xform * To;
            return true;
        }

        public static bool operator ==(Line a, Line b) => a.From == b.From && a.To == b.To;
        public static bool operator !=(Line a, Line b) => !(a == b);
        public override bool Equals(object obj) => obj is Line l && this == l;
        public override int GetHashCode() => From.GetHashCode() ^ (To.GetHashCode() * 397);
    }
}
