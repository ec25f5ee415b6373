// Stand-in for the CAD host's SDK (RhinoCommon): an oriented box, intervals X, Y, Z in a plane's frame.
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public partial struct Box
    {
        public Plane Plane;
        public Interval X, Y, Z;

        public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize) { Plane = basePlane; X = xSize; Y = ySize; Z = zSize; }

        // The smallest box in the plane's frame that holds all points.
        public Box(Plane basePlane, IEnumerable<Point3d> points)
        {
            Plane = basePlane;
            BoundingBox b = BoundingBox.Unset;
            foreach (Point3d p in points)
                if (basePlane.RemapToPlaneSpace(p, out Point3d q)) b.Union(q);
            if (!b.IsValid) { X = Y = Z = Interval.Unset; return; }
            X = new Interval(b.Min.X, b.Max.X);
            Y = new Interval(b.Min.Y, b.Max.Y);
            Z = new Interval(b.Min.Z, b.Max.Z);
        }

        public bool IsValid => Plane.IsValid && X.IsValid && Y.IsValid && Z.IsValid;
        public Point3d Center => PointAt(0.5, 0.5, 0.5);

        // Normalized parameters: (0,0,0) is the corner at X.T0, Y.T0, Z.T0; (1,1,1) the opposite one.
        public Point3d PointAt(double x, double y, double z) => Plane.PointAt(X.ParameterAt(x), Y.ParameterAt(y), Z.ParameterAt(z));

        // Bottom four counter-clockwise from (X.T0, Y.T0), then the top four.
        public Point3d[] GetCorners() => new[]
        {
            PointAt(0, 0, 0), PointAt(1, 0, 0), PointAt(1, 1, 0), PointAt(0, 1, 0),
            PointAt(0, 0, 1), PointAt(1, 0, 1), PointAt(1, 1, 1), PointAt(0, 1, 1),
        };

        // The frame is carried by the transform and the box refitted around the moved corners.
        public bool Transform(Transform xform)
        {
            if (!IsValid) return false;
            Plane p = Plane;
            if (!p.Transform(xform)) return false;
            this = new Box(p, GetCorners().Select(q => xform * q));
            return IsValid;
        }
    }
}
