using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace NGonsCore
{
    public static class BrepUtil
    {
        const double Tol = 0.001;

        // Side faces between matching vertices of successive sections, joined, capped when asked.
        static Brep Loft(IList<Polyline> sections, bool cap)
        {
            var faces = new List<Brep>();
            for (int s = 0; s < sections.Count - 1; s++)
                foreach (Polyline face in new[] { sections[s], sections[s + 1] }.LoftTwoPolylines())
                {
                    var c = new List<Point3d>();
                    foreach (Point3d p in face.Take(4))
                        if (!c.Any(q => q.DistanceTo(p) < Tol)) c.Add(p);
                    Brep f = c.Count == 4 ? Brep.CreateFromCornerPoints(c[0], c[1], c[2], c[3], Tol)
                        : c.Count == 3 ? Brep.CreateFromCornerPoints(c[0], c[1], c[2], Tol) : null;
                    if (f != null) faces.Add(f);
                }
            Brep brep = Merge(Brep.JoinBreps(faces, Tol));
            if (!cap) return brep;
            return brep.CapPlanarHoles(Tol) ?? brep;
        }

        static Brep Merge(Brep[] breps)
        {
            if (breps.Length == 1) return breps[0];
            var all = new Brep();
            foreach (Brep b in breps) all.Append(b);
            return all;
        }

        // Two polylines with the same vertex count.
        public static Brep Loft(Polyline a, Polyline b, bool cap = true) => Loft(new[] { a, b }, cap);

        public static Brep Loft(Curve a, Curve b, bool cap = true)
        {
            a.TryGetPolyline(out Polyline pa);
            b.TryGetPolyline(out Polyline pb);
            return Loft(pa, pb, cap);
        }

        // No solid Booleans in the stand-in kernel: the breps are joined into one face set, or gathered into one brep when they do not join.
        public static Brep[] BooleanUnion(IEnumerable<Brep> breps)
        {
            return new[] { Merge(Brep.JoinBreps(breps, Tol)) };
        }

        // A 12-sided section in the frame at each vertex of the curve's polyline, sized by the interpolated radius.
        public static Brep CreatePipe(Curve curve, List<Tuple<double, Plane>> frames, List<double> radii)
        {
            curve.TryGetPolyline(out Polyline pline);
            var sections = new List<Polyline>();
            foreach (Point3d v in pline)
            {
                double t = curve.TCP(v);
                Plane p = curve.GetPlane(frames, t);
                double r = MathUtil.Interpolate(radii, curve.TXAB(t), Interpolation.Linear);
                sections.Add(new Polyline(Enumerable.Range(0, 13).Select(k => p.PointAt(r * Math.Cos(k % 12 * Math.PI / 6), r * Math.Sin(k % 12 * Math.PI / 6)))));
            }
            return Loft(sections, true);
        }

        public static Brep XForm(this Brep brep, Transform xform)
        {
            if (brep == null) return null;
            Brep b = brep.DuplicateBrep();
            b.Transform(xform);
            return b;
        }
    }
}
