using Rhino.Geometry;

namespace NGonsCore
{
    public static class GeometryProcessing
    {
        // Best-fit plane of a polygon: Newell normal, origin at the vertex average, X along the first edge.
        // closed: the last vertex repeats the first and is left out.
        public static Plane GetPlane(Polyline pline, bool closed = true)
        {
            int n = closed && pline.Count > 1 ? pline.Count - 1 : pline.Count;
            Vector3d normal = Vector3d.Zero;
            Point3d o = Point3d.Origin;
            for (int i = 0; i < n; i++)
            {
                Point3d a = pline[i], b = pline[(i + 1) % n];
                normal += new Vector3d((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
                o += a;
            }
            o /= n;
            normal.Unitize();
            Vector3d x = pline[1] - pline[0];
            x -= (x * normal) * normal;
            return new Plane(o, x, Vector3d.CrossProduct(normal, x));
        }
    }
}
