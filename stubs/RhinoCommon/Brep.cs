// Stand-in for the CAD host's SDK (RhinoCommon): a brep as a set of planar polygon faces (no solid Booleans).
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    // An untrimmed planar surface: a frame and the domains over it.
    public partial class Surface
    {
        internal Plane Frame = Plane.Unset;
        internal Interval U = Interval.Unset, V = Interval.Unset;

        public Interval Domain(int direction) => direction == 0 ? U : V;
        public Point3d PointAt(double u, double v) => Frame.PointAt(u, v);
        public Vector3d NormalAt(double u, double v) => Frame.ZAxis;
        public Brep ToBrep() => new Brep(new[] { new[] { PointAt(U.T0, V.T0), PointAt(U.T1, V.T0), PointAt(U.T1, V.T1), PointAt(U.T0, V.T1) } });
    }

    // A face bounded by one polygon R (no repeated end point); its surface is the face plane over the polygon's extent.
    public partial class BrepFace : Surface
    {
        internal Point3d[] R;
        internal Brep Owner;

        internal BrepFace(Brep owner, IEnumerable<Point3d> ring)
        {
            Owner = owner;
            var r = new List<Point3d>();
            foreach (Point3d p in ring)
                if (r.Count == 0 || r[r.Count - 1].DistanceTo(p) > Geo.Tiny) r.Add(p);
            while (r.Count > 1 && r[0].DistanceTo(r[r.Count - 1]) <= Geo.Tiny) r.RemoveAt(r.Count - 1);
            R = r.ToArray();
            if (R.Length < 3) return;
            Vector3d x = R[1] - R[0];
            Frame = new Plane(R[0], x, Vector3d.CrossProduct(Geo.Normal(R), x));
            var uv = R.Select(p => { Frame.ClosestParameter(p, out double u, out double v); return new Point3d(u, v, 0); }).ToList();
            U = new Interval(uv.Min(q => q.X), uv.Max(q => q.X));
            V = new Interval(uv.Min(q => q.Y), uv.Max(q => q.Y));
        }

        internal double Area => Geo.Normal(R).Length / 2;

        public int[] AdjacentFaces() =>
            Enumerable.Range(0, Owner.F.Count).Where(j => Owner.F[j] != this && Brep.Touch(R, Owner.F[j].R, Brep.Weld)).ToArray();
    }

    public partial class Brep : GeometryBase
    {
        internal const double Weld = 1e-6;
        internal List<BrepFace> F = new List<BrepFace>();

        public Brep() { }

        public void Append(Brep other)
        {
            foreach (BrepFace f in other.F) F.Add(new BrepFace(this, f.R));
        }

        internal Brep(IEnumerable<IEnumerable<Point3d>> rings)
        {
            foreach (var r in rings)
            {
                var f = new BrepFace(this, r);
                if (f.R.Length >= 3) F.Add(f);
            }
        }

        public BrepFaceList Faces => new BrepFaceList(this);
        public BrepSurfaceList Surfaces => new BrepSurfaceList(this);
        /// <summary>
        /// Validity in this stub only means there is at least one face and every face has more than
        /// a tiny area, whereas RhinoCommon's IsValid also checks the brep's full topology.
        /// </summary>
        public bool IsValid => F.Count > 0 && F.All(f => f.Area > Geo.Tiny * Geo.Tiny);
        public bool IsSolid => F.Count > 0 && Uses().All(u => u.All(n => n == 1));

        public double GetArea() => F.Sum(f => f.Area);
        public double GetVolume() => Math.Abs(F.Sum(f => VolumeOf(f.R)) / 6);

        // +1 when edge k of r and edge m of s coincide in the same direction, -1 when opposite, 0 otherwise.
        static int Match(Point3d[] r, int k, Point3d[] s, int m, double tol)
        {
            Point3d a = r[k], b = r[(k + 1) % r.Length], c = s[m], d = s[(m + 1) % s.Length];
            if (a.DistanceTo(d) <= tol && b.DistanceTo(c) <= tol) return -1;
            return a.DistanceTo(c) <= tol && b.DistanceTo(d) <= tol ? 1 : 0;
        }

        internal static bool Touch(Point3d[] r, Point3d[] s, double tol) =>
            Enumerable.Range(0, r.Length).Any(k => Enumerable.Range(0, s.Length).Any(m => Match(r, k, s, m, tol) != 0));

        // Coincident edge pairs (face I edge K, face J edge M, direction), I < J.
        List<(int I, int K, int J, int M, int Dir)> SharedEdges()
        {
            var list = new List<(int, int, int, int, int)>();
            for (int i = 0; i < F.Count; i++)
                for (int j = i + 1; j < F.Count; j++)
                    for (int k = 0; k < F[i].R.Length; k++)
                        for (int m = 0; m < F[j].R.Length; m++)
                        {
                            int d = Match(F[i].R, k, F[j].R, m, Weld);
                            if (d != 0) list.Add((i, k, j, m, d));
                        }
            return list;
        }

        // How many other face edges coincide with each face edge (0 = naked).
        int[][] Uses()
        {
            var u = F.Select(f => new int[f.R.Length]).ToArray();
            foreach (var e in SharedEdges()) { u[e.I][e.K]++; u[e.J][e.M]++; }
            return u;
        }

        // Turns faces so that neighbours run their shared edges in opposite directions; a closed brep faces outward.
        void Orient()
        {
            var shared = SharedEdges();
            var flip = new bool?[F.Count];
            for (int s = 0; s < F.Count; s++)
            {
                if (flip[s] != null) continue;
                flip[s] = false;
                var queue = new Queue<int>(new[] { s });
                while (queue.Count > 0)
                {
                    int i = queue.Dequeue();
                    foreach (var e in shared.Where(e => e.I == i || e.J == i))
                    {
                        int j = e.I == i ? e.J : e.I;
                        if (flip[j] != null) continue;
                        flip[j] = (e.Dir == 1) != flip[i].Value;
                        queue.Enqueue(j);
                    }
                }
            }
            bool inward = IsSolid && F.Select((f, i) => flip[i].Value ? f.R.Reverse() : f.R).Sum(VolumeOf) < 0;
            for (int i = 0; i < F.Count; i++)
                if (flip[i].Value != inward) F[i] = new BrepFace(this, F[i].R.Reverse());
        }

        // Six times the signed volume of the cone from the world origin to the face.
        static double VolumeOf(IEnumerable<Point3d> ring)
        {
            var r = ring.ToArray();
            return Enumerable.Range(1, r.Length - 2).Sum(k => (Vector3d)r[0] * Vector3d.CrossProduct((Vector3d)r[k], (Vector3d)r[k + 1]));
        }

        internal static Brep Oriented(IEnumerable<IEnumerable<Point3d>> rings)
        {
            var b = new Brep(rings);
            b.Orient();
            return b.IsValid ? b : null;
        }

        /// <summary>
        /// The tolerance argument is ignored in this stub, whereas RhinoCommon takes it into
        /// account when building the face.
        /// </summary>
        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, double tolerance) =>
            Oriented(new[] { new[] { corner1, corner2, corner3 } });

        // Four corners off one plane give two triangles.
        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4, double tolerance)
        {
            var p = new[] { corner1, corner2, corner3, corner4 };
            // RhinoCommon gives one face here instead, a bilinear surface through the four
            // corners; in this stub the tolerance is used only for the planarity test.
            return Oriented(Geo.IsPlanar(p, tolerance, out _) ? new[] { p } : new[] { new[] { p[0], p[1], p[2] }, new[] { p[0], p[2], p[3] } });
        }

        // A 32-sided prism.
        public static Brep CreateFromCylinder(Cylinder cylinder, bool capBottom, bool capTop)
        {
            // RhinoCommon gives a smooth round cylinder, while the flat sides here lie inside it
            // with their vertices on the radius, so area and volume come out slightly smaller.
            const int n = 32;
            Point3d At(int i, double h) =>
                cylinder.BasePlane.PointAt(cylinder.Radius * Math.Cos(2 * Math.PI * (i % n) / n), cylinder.Radius * Math.Sin(2 * Math.PI * (i % n) / n), h);
            double h1 = cylinder.Height1, h2 = cylinder.Height2;
            var rings = Enumerable.Range(0, n).Select(i => new[] { At(i, h1), At(i + 1, h1), At(i + 1, h2), At(i, h2) }).ToList();
            if (capBottom) rings.Add(Enumerable.Range(0, n).Select(i => At(n - i, h1)).ToArray());
            if (capTop) rings.Add(Enumerable.Range(0, n).Select(i => At(i, h2)).ToArray());
            return Oriented(rings);
        }

        // Vertices are welded within tolerance; breps sharing an edge become one brep.
        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            var bs = brepsToJoin.Where(b => b != null).ToList();
            var reps = new List<Point3d>();
            Point3d Snap(Point3d p)
            {
                foreach (Point3d r in reps) if (r.DistanceTo(p) <= tolerance) return r;
                reps.Add(p);
                return p;
            }
            var rings = bs.Select(b => b.F.Select(f => f.R.Select(Snap).ToArray()).ToList()).ToList();
            int[] g = Enumerable.Range(0, bs.Count).ToArray();
            int Root(int i) => g[i] == i ? i : (g[i] = Root(g[i]));
            for (int i = 0; i < bs.Count; i++)
                for (int j = i + 1; j < bs.Count; j++)
                    if (rings[i].Any(r => rings[j].Any(s => Touch(r, s, Weld)))) g[Root(i)] = Root(j);
            return Enumerable.Range(0, bs.Count).GroupBy(Root).Select(grp => Oriented(grp.SelectMany(i => rings[i]))).Where(b => b != null).ToArray();
        }

        // Each closed, planar loop of naked edges gets a face; null when there were holes but none could be capped.
        public Brep CapPlanarHoles(double tolerance)
        {
            var b = DuplicateBrep();
            var u = b.Uses();
            var naked = new List<(Point3d A, Point3d B)>();
            for (int i = 0; i < b.F.Count; i++)
                for (int k = 0; k < u[i].Length; k++)
                    if (u[i][k] == 0) naked.Add((b.F[i].R[k], b.F[i].R[(k + 1) % u[i].Length]));
            if (naked.Count == 0) return b;
            bool capped = false;
            while (naked.Count > 0)
            {
                var loop = new List<Point3d> { naked[0].A, naked[0].B };
                naked.RemoveAt(0);
                while (loop.Count < 3 || loop[loop.Count - 1].DistanceTo(loop[0]) > tolerance)
                {
                    Point3d end = loop[loop.Count - 1];
                    int k = naked.FindIndex(e => e.A.DistanceTo(end) <= tolerance || e.B.DistanceTo(end) <= tolerance);
                    if (k < 0) break;
                    loop.Add(naked[k].A.DistanceTo(end) <= tolerance ? naked[k].B : naked[k].A);
                    naked.RemoveAt(k);
                }
                if (loop.Count < 4 || loop[loop.Count - 1].DistanceTo(loop[0]) > tolerance) continue;
                loop.RemoveAt(loop.Count - 1);
                if (!Geo.IsPlanar(loop, tolerance, out _)) continue;
                loop.Reverse();
                b.F.Add(new BrepFace(b, loop));
                capped = true;
            }
            if (!capped) return null;
            b.Orient();
            return b;
        }

        // Merges pairs of coplanar faces that share one chain of edges; straight vertices no other face uses are dropped.
        public bool MergeCoplanarFaces(double tolerance)
        {
            bool merged = false;
            for (bool again = true; again;)
            {
                again = false;
                var used = new HashSet<int>();
                var removed = new List<int>();
                foreach (var g in SharedEdges().Where(e => e.Dir == -1).GroupBy(e => (e.I, e.J)))
                {
                    var e = g.First();
                    if (used.Contains(e.I) || used.Contains(e.J)) continue;
                    BrepFace a = F[e.I], b = F[e.J];
                    if (a.Frame.ZAxis * b.Frame.ZAxis <= 0 || b.R.Any(p => Math.Abs(a.Frame.DistanceTo(p)) > tolerance)) continue;
                    int n = a.R.Length, m = b.R.Length, c = g.Count();
                    var ks = g.Select(x => x.K).ToList();
                    var ms = g.Select(x => x.M).ToList();
                    var k0 = ks.Where(k => !ks.Contains((k + n - 1) % n)).ToList();
                    var m0 = ms.Where(k => !ms.Contains((k + m - 1) % m)).ToList();
                    // The shared edges must form one chain.
                    if (c >= n || c >= m || k0.Count != 1 || m0.Count != 1 || b.R[m0[0]].DistanceTo(a.R[(k0[0] + c) % n]) > Weld) continue;
                    var ring = Enumerable.Range(c, n - c + 1).Select(q => a.R[(k0[0] + q) % n])
                        .Concat(Enumerable.Range(c + 1, m - c - 1).Select(q => b.R[(m0[0] + q) % m])).ToList();
                    if (ring.Where((p, i) => ring.Skip(i + 1).Any(q => q.DistanceTo(p) <= Weld)).Any()) continue;
                    var others = F.Where((f, i) => i != e.I && i != e.J).SelectMany(f => f.R).ToList();
                    for (int k = 0; k < ring.Count && ring.Count > 3;)
                    {
                        Point3d p = ring[(k + ring.Count - 1) % ring.Count], q = ring[k], s = ring[(k + 1) % ring.Count];
                        bool straight = Vector3d.CrossProduct(q - p, s - p).Length <= tolerance * (s - p).Length && (q - p) * (s - q) > 0;
                        if (straight && !others.Any(o => o.DistanceTo(q) <= Weld)) ring.RemoveAt(k);
                        else k++;
                    }
                    F[e.I] = new BrepFace(this, ring);
                    used.Add(e.I);
                    used.Add(e.J);
                    removed.Add(e.J);
                    merged = again = true;
                }
                foreach (int j in removed.OrderByDescending(j => j)) F.RemoveAt(j);
            }
            return merged;
        }

        public Brep DuplicateBrep() => new Brep(F.Select(f => f.R));
        public override GeometryBase Duplicate() => DuplicateBrep();
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(F.SelectMany(f => f.R));

        // A mirroring transform reverses the faces so they keep facing the same side.
        public override bool Transform(Transform xform)
        {
            bool mirror = Geo.Determinant(xform) < 0;
            for (int i = 0; i < F.Count; i++)
            {
                var r = F[i].R.Select(p => xform * p);
                F[i] = new BrepFace(this, mirror ? r.Reverse() : r);
            }
            return true;
        }
    }

    public partial struct Box
    {
        public Brep ToBrep()
        {
            if (!IsValid) return null;
            var c = new Point3d[8];
            for (int i = 0; i < 8; i++) c[i] = Plane.PointAt(i % 2 == 0 ? X.T0 : X.T1, i / 2 % 2 == 0 ? Y.T0 : Y.T1, i < 4 ? Z.T0 : Z.T1);
            int[][] faces = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            return Brep.Oriented(faces.Select(f => f.Select(i => c[i])));
        }
    }
}

namespace Rhino.Geometry.Collections
{
    public partial class BrepFaceList
    {
        readonly Brep brep;
        internal BrepFaceList(Brep b) { brep = b; }

        public int Count => brep.F.Count;
        public BrepFace this[int index] => brep.F[index];
        public void RemoveAt(int index) => brep.F.RemoveAt(index);
    }

    public partial class BrepSurfaceList
    {
        readonly Brep brep;
        internal BrepSurfaceList(Brep b) { brep = b; }

        public int Count => brep.F.Count;
        public Surface this[int index] => brep.F[index];
    }
}
