using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace NGonsCore
{
    public static class MeshCreate
    {
        // Closed mesh of a plate from its two cap loops: outlines0[i] pairs with outlines1[i], the
        // first is the outer loop and the others are holes. Caps are ear-clipped with the holes
        // bridged in; the faces point outwards (inwards when flip).
        public static Mesh LoftPolylineWithHoles(List<Polyline> outlines0, List<Polyline> outlines1, bool flip)
        {
            var mesh = new Mesh();
            // Every loop is turned counter-clockwise (outer) or clockwise (holes) about the axis
            // running from cap 0 to cap 1.
            Plane pl = outlines0[0].plane();
            if (pl.ZAxis * (outlines1[0].CenterPoint() - outlines0[0].CenterPoint()) < 0) pl = new Plane(pl.Origin, pl.YAxis, pl.XAxis);
            var caps0 = new List<List<int>>();
            var caps1 = new List<List<int>>();
            for (int i = 0; i < outlines0.Count; i++)
            {
                caps0.Add(AddLoop(mesh, outlines0[i], pl, i == 0));
                caps1.Add(AddLoop(mesh, outlines1[i], pl, i == 0));
                Sides(mesh, caps0[i], caps1[i]);
            }
            Cap(mesh, caps0, pl, true);
            Cap(mesh, caps1, pl, false);
            if (flip)
                for (int i = 0; i < mesh.Faces.Count; i++)
                {
                    MeshFace f = mesh.Faces[i];
                    mesh.Faces[i] = f.IsQuad ? new MeshFace(f.D, f.C, f.B, f.A) : new MeshFace(f.C, f.B, f.A);
                }
            return mesh;
        }

        static List<int> AddLoop(Mesh mesh, Polyline loop, Plane pl, bool outer)
        {
            // Flip keeps the start corner, so paired loops of opposite winding still match.
            Polyline p = loop.IsClockwiseClosedPolyline(pl) == outer ? loop.Flip() : loop;
            return p.Take(p.IsClosed ? p.Count - 1 : p.Count).Select(q => mesh.Vertices.Add(q)).ToList();
        }

        // Quads between loops of equal count; otherwise triangles zipped along the loops' lengths.
        static void Sides(Mesh mesh, List<int> a, List<int> b)
        {
            int na = a.Count, nb = b.Count;
            if (na == nb)
            {
                for (int i = 0; i < na; i++) mesh.Faces.AddFace(a[i], a[(i + 1) % na], b[(i + 1) % nb], b[i]);
                return;
            }
            Point3d a0 = mesh.Vertices[a[0]];
            int s = Enumerable.Range(0, nb).OrderBy(k => mesh.Vertices[b[k]].DistanceToSquared(a0)).First();
            b = b.Skip(s).Concat(b.Take(s)).ToList();
            double[] ta = Params(mesh, a), tb = Params(mesh, b);
            for (int i = 0, j = 0; i < na || j < nb;)
            {
                if (j >= nb || (i < na && ta[i + 1] <= tb[j + 1])) mesh.Faces.AddFace(a[i], a[++i % na], b[j % nb]);
                else mesh.Faces.AddFace(a[i % na], b[++j % nb], b[j - 1]);
            }
        }

        // Normalised length along the closed loop at each vertex, the start repeated as 1.
        static double[] Params(Mesh mesh, List<int> loop)
        {
            var t = new double[loop.Count + 1];
            for (int i = 1; i <= loop.Count; i++) t[i] = t[i - 1] + mesh.Vertices[loop[i - 1]].DistanceTo(mesh.Vertices[loop[i % loop.Count]]);
            return t.Select(x => x / t[loop.Count]).ToArray();
        }

        static void Cap(Mesh mesh, List<List<int>> loops, Plane pl, bool reverse)
        {
            var uv = new Dictionary<int, Point3d>();
            foreach (int k in loops.SelectMany(l => l))
            {
                pl.ClosestParameter(mesh.Vertices[k], out double u, out double v);
                uv[k] = new Point3d(u, v, 0);
            }
            var poly = new List<int>(loops[0]);
            // Each hole, rightmost first, is joined to the outer loop by a bridge from its rightmost
            // vertex to a visible vertex of the outer loop.
            foreach (List<int> hole in loops.Skip(1).OrderByDescending(h => h.Max(k => uv[k].X)))
            {
                int mi = hole.IndexOf(hole.OrderByDescending(k => uv[k].X).First());
                Point3d m = uv[hole[mi]];
                int edge = -1;
                double hitX = double.MaxValue;
                for (int i = 0; i < poly.Count; i++)
                {
                    Point3d a = uv[poly[i]], b = uv[poly[(i + 1) % poly.Count]];
                    // Seen from inside, the ray leaves through a rising edge; this also picks the right copy of a bridge.
                    if (a.Y > m.Y || b.Y <= m.Y) continue;
                    double x = a.X + (m.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y);
                    if (x >= m.X && x < hitX) { hitX = x; edge = i; }
                }
                if (edge < 0) continue;
                int pi = uv[poly[edge]].X > uv[poly[(edge + 1) % poly.Count]].X ? edge : (edge + 1) % poly.Count, p0 = poly[pi];
                Point3d hit = new Point3d(hitX, m.Y, 0), p = uv[p0];
                double best = double.MaxValue;
                for (int i = 0; i < poly.Count; i++)
                {
                    Point3d q = uv[poly[i]];
                    if (poly[i] == p0 || !InTriangle(q, m, hit, p) && !InTriangle(q, m, p, hit)) continue;
                    // Of the copies of a bridged vertex only the one whose corner opens towards m will do.
                    if (!InCone(uv[poly[(i + poly.Count - 1) % poly.Count]], q, uv[poly[(i + 1) % poly.Count]], m)) continue;
                    double angle = Math.Atan2(Math.Abs(q.Y - m.Y), q.X - m.X);
                    if (angle < best) { best = angle; pi = i; }
                }
                var bridge = hole.Skip(mi).Concat(hole.Take(mi + 1)).Append(poly[pi]);
                poly.InsertRange(pi + 1, bridge);
            }
            foreach (int[] t in EarClip(poly, uv))
                if (reverse) mesh.Faces.AddFace(t[0], t[2], t[1]);
                else mesh.Faces.AddFace(t[0], t[1], t[2]);
        }

        // Triangles of a counter-clockwise polygon of vertex indices (bridges repeat indices).
        static List<int[]> EarClip(List<int> poly, Dictionary<int, Point3d> uv)
        {
            var tris = new List<int[]>();
            var v = new List<int>(poly);
            while (v.Count > 3)
            {
                int n = v.Count, ear = -1, convex = 0;
                double best = double.MinValue;
                for (int i = 0; i < n && ear < 0; i++)
                {
                    int a = v[(i + n - 1) % n], b = v[i], c = v[(i + 1) % n];
                    double cross = Cross(uv[a], uv[b], uv[c]);
                    if (cross > best) { best = cross; convex = i; }
                    if (cross > Eps * Eps && !v.Any(k => k != a && k != b && k != c && InTriangle(uv[k], uv[a], uv[b], uv[c]))) ear = i;
                }
                // Without a clean ear (degenerate input) the most convex corner is cut.
                if (ear < 0) ear = convex;
                tris.Add(new[] { v[(ear + n - 1) % n], v[ear], v[(ear + 1) % n] });
                v.RemoveAt(ear);
            }
            if (v.Count == 3) tris.Add(v.ToArray());
            return tris;
        }

        const double Eps = 1e-9;

        static double Cross(Point3d a, Point3d b, Point3d c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);

        // m lies inside the corner at b of the counter-clockwise polygon (a before b, c after it).
        static bool InCone(Point3d a, Point3d b, Point3d c, Point3d m) =>
            Cross(a, b, c) >= 0 ? Cross(a, b, m) > 0 && Cross(b, c, m) > 0 : Cross(a, b, m) > 0 || Cross(b, c, m) > 0;

        static bool InTriangle(Point3d p, Point3d a, Point3d b, Point3d c) =>
            Cross(a, b, p) >= -Eps && Cross(b, c, p) >= -Eps && Cross(c, a, p) >= -Eps;
    }
}
