using System;
using Rhino.Geometry;

namespace NGonsCore
{
    public static class VectorUtil
    {
        public static Vector3d UnitVector(Vector3d v) => v.Unit();

        // Angle in degrees between the directions taken as undirected lines: 0 to 90.
        public static double GetAngle90(this Vector3d a, Vector3d b)
        {
            double d = Vector3d.VectorAngle(a, b);
            if (d == Rhino.RhinoMath.UnsetValue) return 0;
            return Rhino.RhinoMath.ToDegrees(Math.Min(d, Math.PI - d));
        }

        public static Line ToLine(this Vector3d v, Point3d p, double scale = 1) => p.ToLine(v, scale);

        public static Line ToLine(this Point3d p, Vector3d v, double scale = 1) => new Line(p, p + v * scale);

        // Line from the origin along the named axis ("X", "Y" or "Z") with the given length.
        public static Line ToLine(this Plane plane, string axis, double length = 1)
        {
            Vector3d v = axis == "X" ? plane.XAxis : axis == "Y" ? plane.YAxis : plane.ZAxis;
            return new Line(plane.Origin, plane.Origin + v * length);
        }

        public static Line ToLine(this Polyline pline) => new Line(pline[0], pline[pline.Count - 1]);
    }
}
