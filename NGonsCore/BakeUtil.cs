using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

namespace NGonsCore
{
    // Adds geometry to the active document for inspection.
    public static class BakeUtil
    {
        public static void Bake(Line line) => RhinoDoc.ActiveDoc.Objects.AddLine(line);

        public static void Bake(Polyline pline) => RhinoDoc.ActiveDoc.Objects.AddPolyline(pline);

        public static void Bake(IEnumerable<Point3d> points)
        {
            foreach (Point3d p in points) RhinoDoc.ActiveDoc.Objects.AddPoint(p);
        }

        // The plane as a square of the given size around its origin and its normal.
        public static void Bake(Plane plane, double size = 1)
        {
            double s = size * 0.5;
            Bake(new Polyline { plane.PointAt(-s, -s), plane.PointAt(s, -s), plane.PointAt(s, s), plane.PointAt(-s, s), plane.PointAt(-s, -s) });
            Bake(new Line(plane.Origin, plane.Origin + plane.ZAxis * s));
        }
    }
}
