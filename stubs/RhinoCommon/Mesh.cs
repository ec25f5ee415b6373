// Stand-in for the CAD host's SDK (RhinoCommon): a mesh of vertices and triangle/quad faces.
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public partial struct MeshFace
    {
        public int A, B, C, D;

        public MeshFace(int a, int b, int c) : this(a, b, c, c) { }
        public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }
        public bool IsQuad => C != D;
    }

    public partial class Mesh : GeometryBase
    {
        public MeshVertexList Vertices { get; } = new MeshVertexList();
        public MeshFaceList Faces { get; } = new MeshFaceList();

        // Triangles of all faces (a quad gives A-B-C and A-C-D), with their face index; slivers are skipped.
        internal IEnumerable<(Point3d A, Point3d B, Point3d C, int Face)> Triangles()
        {
            for (int i = 0; i < Faces.Count; i++)
            {
                MeshFace f = Faces[i];
                Point3d a = Vertices[f.A], b = Vertices[f.B], c = Vertices[f.C], d = Vertices[f.D];
                if (Vector3d.CrossProduct(b - a, c - a).Length > Geo.Tiny * Geo.Tiny) yield return (a, b, c, i);
                if (f.IsQuad && Vector3d.CrossProduct(c - a, d - a).Length > Geo.Tiny * Geo.Tiny) yield return (a, c, d, i);
            }
        }

        public void Append(Mesh other)
        {
            int n = Vertices.Count;
            for (int i = 0; i < other.Vertices.Count; i++) Vertices.Add(other.Vertices[i]);
            for (int i = 0; i < other.Faces.Count; i++)
            {
                MeshFace f = other.Faces[i];
                Faces.AddFace(new MeshFace(f.A + n, f.B + n, f.C + n, f.D + n));
            }
        }

        public Point3d ClosestPoint(Point3d testPoint)
        {
            Point3d best = Point3d.Unset;
            foreach (var t in Triangles())
            {
                Point3d q = Geo.ClosestOnTriangle(testPoint, t.A, t.B, t.C);
                if (!best.IsValid || q.DistanceToSquared(testPoint) < best.DistanceToSquared(testPoint)) best = q;
            }
            return best;
        }

        // Ray parity along three skew directions, majority vote; points on the surface count as inside unless strictlyIn.
        public bool IsPointInside(Point3d point, double tolerance, bool strictlyIn)
        {
            Point3d cp = ClosestPoint(point);
            if (!cp.IsValid) return false;
            if (cp.DistanceTo(point) <= tolerance) return !strictlyIn;
            var rays = new[] { new Vector3d(0.5377, 0.8189, 0.2013), new Vector3d(-0.4265, 0.2973, 0.8545), new Vector3d(0.7311, -0.5124, -0.4505) };
            int votes = rays.Count(d => Triangles().Count(t => Geo.RayTriangle(point, d, t.A, t.B, t.C, out double s) && s > 0) % 2 == 1);
            return votes >= 2;
        }

        public Mesh DuplicateMesh()
        {
            var m = new Mesh();
            m.Append(this);
            return m;
        }

        public override GeometryBase Duplicate() => DuplicateMesh();
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Vertices);

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Vertices.Count; i++) Vertices[i] = xform * Vertices[i];
            return true;
        }
    }
}

namespace Rhino.Geometry.Collections
{
    public partial class MeshVertexList : IEnumerable<Point3d>
    {
        readonly List<Point3d> items = new List<Point3d>();

        public int Count => items.Count;
        /// <summary>
        /// Vertices keep full double precision in this stub; RhinoCommon's vertex list holds
        /// single-precision Point3f values by default, so coordinates read back from it can be
        /// rounded.
        /// </summary>
        public Point3d this[int index] { get => items[index]; set => items[index] = value; }
        public int Add(Point3d vertex) { items.Add(vertex); return items.Count - 1; }
        public IEnumerator<Point3d> GetEnumerator() => items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public partial class MeshFaceList
    {
        readonly List<MeshFace> items = new List<MeshFace>();

        public int Count => items.Count;
        public MeshFace this[int index] { get => items[index]; set => items[index] = value; }
        public int AddFace(MeshFace face) { items.Add(face); return items.Count - 1; }
        public int AddFace(int a, int b, int c) => AddFace(new MeshFace(a, b, c));
        public int AddFace(int a, int b, int c, int d) => AddFace(new MeshFace(a, b, c, d));
    }
}
