// Stand-in for the CAD host's SDK (RhinoCommon): an axis-aligned box Min..Max.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public partial struct BoundingBox
    {
        public Point3d Min, Max;

        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }

        public BoundingBox(IEnumerable<Point3d> points)
        {
            this = Unset;
            foreach (Point3d p in points) Union(p);
        }

        public static BoundingBox Unset => new BoundingBox(Point3d.Unset, Point3d.Unset);

        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;

        // Bottom four counter-clockwise from Min, then the top four.
        public Point3d[] GetCorners() => new[]
        {
            new Point3d(Min.X, Min.Y, Min.Z), new Point3d(Max.X, Min.Y, Min.Z), new Point3d(Max.X, Max.Y, Min.Z), new Point3d(Min.X, Max.Y, Min.Z),
            new Point3d(Min.X, Min.Y, Max.Z), new Point3d(Max.X, Min.Y, Max.Z), new Point3d(Max.X, Max.Y, Max.Z), new Point3d(Min.X, Max.Y, Max.Z),
        };

        public void Union(Point3d p)
        {
            if (!p.IsValid) return;
            if (!IsValid) { Min = Max = p; return; }
            Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
            Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
        }

        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            if (!IsValid) { this = other; return; }
            Union(other.Min);
            Union(other.Max);
        }

        public void Inflate(double amount) => Inflate(amount, amount, amount);

        public void Inflate(double xAmount, double yAmount, double zAmount)
        {
            if (!IsValid) return;
            Vector3d d = new Vector3d(xAmount, yAmount, zAmount);
            Min -= d;
            Max += d;
        }

        // Touching, or apart by no more than tol, counts as overlapping.
        internal bool Overlaps(BoundingBox b, double tol) =>
            !(Min.X > b.Max.X + tol || b.Min.X > Max.X + tol || Min.Y > b.Max.Y + tol || b.Min.Y > Max.Y + tol || Min.Z > b.Max.Z + tol || b.Min.Z > Max.Z + tol);

        public bool Contains(Point3d p) => IsValid && p.X >= Min.X && p.X <= Max.X && p.Y >= Min.Y && p.Y <= Max.Y && p.Z >= Min.Z && p.Z <= Max.Z;

        // The box of the transformed corners.
        public bool Transform(Transform xform)
        {
            if (!IsValid) return false;
            this = new BoundingBox(GetCorners().Select(p => xform * p));
            return IsValid;
        }
    }
}
