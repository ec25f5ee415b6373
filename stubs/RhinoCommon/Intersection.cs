// Stand-in for the CAD host's SDK (RhinoCommon): intersections computed on lines, planes, boxes, polylines and mesh triangles.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    public partial class IntersectionEvent
    {
        /// <summary>
        /// Only the A side of an event is kept in this stub; RhinoCommon's IntersectionEvent also
        /// carries PointB, ParameterB, the second end points and the IsPoint and IsOverlap flags.
        /// </summary>
        public Point3d PointA { get; internal set; }
        public double ParameterA { get; internal set; }
    }

    public partial class CurveIntersections
    {
        readonly List<IntersectionEvent> events;
        internal CurveIntersections(List<IntersectionEvent> e) { events = e; }

        public int Count => events.Count;
        public IntersectionEvent this[int index] => events[index];
    }

    public static partial class Intersection
    {
        // t is the parameter on the infinite line (0 at From, 1 at To).
        public static bool LinePlane(Line line, Plane plane, out double lineParameter)
        {
            lineParameter = 0;
            double den = line.Direction * plane.ZAxis;
            if (Math.Abs(den) <= 1e-12 * line.Length) return false;
            lineParameter = -plane.DistanceTo(line.From) / den;
            return true;
        }

        // Closest points of the two infinite lines; false when they are parallel.
        public static bool LineLine(Line lineA, Line lineB, out double a, out double b)
        {
            Vector3d u = lineA.Direction, v = lineB.Direction, w = lineA.From - lineB.From;
            double uu = u * u, uv = u * v, vv = v * v, uw = u * w, vw = v * w, den = uu * vv - uv * uv;
            a = b = 0;
            if (den <= 1e-12 * uu * vv) return false;
            a = (uv * vw - vv * uw) / den;
            b = (uu * vw - uv * uw) / den;
            return true;
        }

        public static bool PlanePlanePlane(Plane planeA, Plane planeB, Plane planeC, out Point3d intersectionPoint)
        {
            Vector3d n1 = planeA.ZAxis, n2 = planeB.ZAxis, n3 = planeC.ZAxis;
            Vector3d c23 = Vector3d.CrossProduct(n2, n3), c31 = Vector3d.CrossProduct(n3, n1), c12 = Vector3d.CrossProduct(n1, n2);
            double det = n1 * c23;
            intersectionPoint = Point3d.Unset;
            if (Math.Abs(det) <= 1e-12) return false;
            double d1 = n1 * (Vector3d)planeA.Origin, d2 = n2 * (Vector3d)planeB.Origin, d3 = n3 * (Vector3d)planeC.Origin;
            intersectionPoint = (Point3d)((d1 * c23 + d2 * c31 + d3 * c12) / det);
            return true;
        }

        // The infinite line clipped to the box grown by tolerance on every side.
        public static bool LineBox(Line line, Box box, double tolerance, out Interval lineParameters)
        {
            lineParameters = Interval.Unset;
            Plane pl = box.Plane;
            Vector3d Local(Point3d p) => new Vector3d((p - pl.Origin) * pl.XAxis, (p - pl.Origin) * pl.YAxis, (p - pl.Origin) * pl.ZAxis);
            Vector3d o = Local(line.From), d = Local(line.To) - o;
            Interval[] slabs = { box.X, box.Y, box.Z };
            double t0 = double.NegativeInfinity, t1 = double.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                double lo = slabs[i].Min - tolerance, hi = slabs[i].Max + tolerance;
                if (Math.Abs(d[i]) <= 1e-15)
                {
                    if (o[i] < lo || o[i] > hi) return false;
                    continue;
                }
                double a = (lo - o[i]) / d[i], b = (hi - o[i]) / d[i];
                t0 = Math.Max(t0, Math.Min(a, b));
                t1 = Math.Min(t1, Math.Max(a, b));
            }
            if (t0 > t1 || double.IsInfinity(t0)) return false;
            lineParameters = new Interval(t0, t1);
            return true;
        }

        // Crossing points and in-plane runs (overlaps) of the polyline; null when there are none.
        public static CurveIntersections CurvePlane(Curve curve, Plane plane, double tolerance)
        {
            List<Point3d> P = curve.P;
            bool closed = curve.IsClosed;
            int m = closed ? P.Count - 1 : P.Count;
            double[] d = P.Take(m).Select(p => plane.DistanceTo(p)).ToArray();
            int s = 0;
            if (closed) s = Array.FindIndex(d, x => Math.Abs(x) > tolerance);
            if (s < 0) return new CurveIntersections(new List<IntersectionEvent> { Event(P[0], 0) });
            int cnt = closed ? m + 1 : m, r0 = -1;
            var ev = new List<IntersectionEvent>();
            for (int k = 0; k <= cnt; k++)
            {
                int i = (s + k) % m;
                if (k < cnt && Math.Abs(d[i]) <= tolerance)
                {
                    if (r0 < 0) r0 = i;
                    continue;
                }
                // An in-plane run is reported as one point event at its first vertex, with that
                // vertex index as its parameter; RhinoCommon reports such a run as an overlap
                // event with a parameter interval.
                if (r0 >= 0) ev.Add(Event(P[r0], r0));
                r0 = -1;
                int j = (s + k - 1) % m;
                if (k > 0 && k < cnt && Math.Abs(d[j]) > tolerance && d[j] * d[i] < 0)
                {
                    double f = d[j] / (d[j] - d[i]);
                    Point3d p = P[j] + (P[j + 1] - P[j]) * f;
                    ev.Add(Event(p, j + f));
                }
            }
            return ev.Count == 0 ? null : new CurveIntersections(ev.OrderBy(e => e.ParameterA).ToList());
        }

        static IntersectionEvent Event(Point3d a, double t0) => new IntersectionEvent { PointA = a, ParameterA = t0 };

        // Hits of the polyline segments on the mesh triangles, ordered along the polyline, repeats (shared edges) removed.
        static Point3d[] MeshSegments(Mesh mesh, IList<Point3d> pts, out int[] faceIds)
        {
            var hits = new List<(double T, Point3d P, int F)>();
            var tris = mesh.Triangles().ToList();
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                Vector3d d = pts[i + 1] - pts[i];
                foreach (var t in tris)
                    if (Geo.RayTriangle(pts[i], d, t.A, t.B, t.C, out double s) && s >= 0 && s <= 1) hits.Add((i + s, pts[i] + d * s, t.Face));
            }
            var kept = new List<(double T, Point3d P, int F)>();
            foreach (var h in hits.OrderBy(h => h.T))
                if (kept.Count == 0 || kept[kept.Count - 1].P.DistanceTo(h.P) > Geo.Tiny * 1000) kept.Add(h);
            faceIds = kept.Select(h => h.F).ToArray();
            return kept.Select(h => h.P).ToArray();
        }

        public static Point3d[] MeshLine(Mesh mesh, Line line, out int[] faceIds) => MeshSegments(mesh, new[] { line.From, line.To }, out faceIds);

        public static Point3d[] MeshPolyline(Mesh mesh, PolylineCurve curve, out int[] faceIds) => MeshSegments(mesh, curve.P, out faceIds);

        // Segments where triangles of the two meshes cross (coplanar contact gives none).
        public static Line[] MeshMeshFast(Mesh meshA, Mesh meshB)
        {
            var ta = meshA.Triangles().Select(t => new[] { t.A, t.B, t.C }).ToList();
            var tb = meshB.Triangles().Select(t => new[] { t.A, t.B, t.C }).ToList();
            var boxes = tb.Select(t => new BoundingBox(t)).ToList();
            var lines = new List<Line>();
            foreach (Point3d[] a in ta)
            {
                var ba = new BoundingBox(a);
                Vector3d na = Vector3d.CrossProduct(a[1] - a[0], a[2] - a[0]);
                na.Unitize();
                for (int j = 0; j < tb.Count; j++)
                {
                    if (!ba.Overlaps(boxes[j], Geo.Tiny)) continue;
                    Point3d[] b = tb[j];
                    Vector3d nb = Vector3d.CrossProduct(b[1] - b[0], b[2] - b[0]);
                    nb.Unitize();
                    Vector3d dir = Vector3d.CrossProduct(na, nb);
                    if (dir.Length < 1e-9) continue;
                    if (!Cut(a, b[0], nb, dir, out double sa0, out double sa1, out Point3d pa0, out Point3d pa1)) continue;
                    if (!Cut(b, a[0], na, dir, out double sb0, out double sb1, out _, out _)) continue;
                    double lo = Math.Max(sa0, sb0), hi = Math.Min(sa1, sb1);
                    if (hi - lo <= Geo.Tiny) continue;
                    lines.Add(new Line(pa0 + (pa1 - pa0) * ((lo - sa0) / (sa1 - sa0)), pa0 + (pa1 - pa0) * ((hi - sa0) / (sa1 - sa0))));
                }
            }
            return lines.ToArray();
        }

        // The piece of triangle t on the plane (o, n), as positions s0 <= s1 along dir and its end points.
        static bool Cut(Point3d[] t, Point3d o, Vector3d n, Vector3d dir, out double s0, out double s1, out Point3d p0, out Point3d p1)
        {
            double[] d = t.Select(p => (p - o) * n).ToArray();
            var pts = new List<Point3d>();
            for (int i = 0; i < 3; i++)
            {
                int j = (i + 1) % 3;
                if (Math.Abs(d[i]) <= Geo.Tiny) pts.Add(t[i]);
                else if (Math.Abs(d[j]) > Geo.Tiny && d[i] * d[j] < 0) pts.Add(t[i] + (t[j] - t[i]) * (d[i] / (d[i] - d[j])));
            }
            s0 = s1 = 0;
            p0 = p1 = Point3d.Unset;
            if (pts.Count == 0 || pts.Count == 3) return false;
            var ordered = pts.OrderBy(p => (Vector3d)p * dir).ToList();
            p0 = ordered[0];
            p1 = ordered[ordered.Count - 1];
            s0 = (Vector3d)p0 * dir;
            s1 = (Vector3d)p1 * dir;
            return true;
        }
    }
}
