using Rhino.Geometry;

namespace NGonsCore
{
    public static class GeometryProcessing
    {
        // Best-fit plane of a closed polygon (callers pass closed = true): see PolylineUtil.plane.
        public static Plane GetPlane(Polyline pline, bool closed = true) => pline.plane();
    }
}
