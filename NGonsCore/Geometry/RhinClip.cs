using Clipper2Lib;
using Rhino.Geometry;

namespace NGonsCore.Geometry
{
    public static class RhinClip
    {
        // Point in the polyline's plane inside the closed polyline; a point within tolerance of the
        // polyline counts as inside. scale turns plane coordinates into Clipper2's integers.
        public static bool IsPointInside(Polyline pline, Point3d p, double scale, double tolerance)
        {
            if (pline.ClosestPoint(p).DistanceTo(p) <= tolerance) return true;
            Plane plane = pline.plane();
            var path = new Path64();
            foreach (PointD q in Polyline3D.ToPath(pline, plane)) path.Add(new Point64(q, scale));
            plane.ClosestParameter(p, out double u, out double v);
            return Clipper.PointInPolygon(new Point64(u * scale, v * scale), path) != PointInPolygonResult.IsOutside;
        }
    }
}
