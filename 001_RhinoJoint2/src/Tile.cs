using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace RhinoJoint2
{
    /// <summary>
    /// A joint drawn in the unit box TileModels.Box: male and female cuts and their cutting volumes.
    /// idOfGlobalJointList -1 gives the tile to every joint; tileParameters starts as ten zeros.
    /// </summary>
    public class Tile
    {
        public string name;
        public int idOfGlobalJointList;
        public double[] tileParameters;
        public Cut[] malePlines, femalePlines;
        public Brep[] cuttersMale = new Brep[0], cuttersFemale = new Brep[0];

        public Cut[] M { get => malePlines; set => malePlines = value; }
        public Cut[] F { get => femalePlines; set => femalePlines = value; }
        public Brep[] MVol { get => cuttersMale; set => cuttersMale = value; }
        public Brep[] FVol { get => cuttersFemale; set => cuttersFemale = value; }

        public Tile(string name, IEnumerable<Cut> male, IEnumerable<Cut> female, int idOfGlobalJointList = -1, double[] tileParameters = null)
        {
            this.name = name;
            malePlines = male.ToArray();
            femalePlines = female.ToArray();
            this.idOfGlobalJointList = idOfGlobalJointList;
            this.tileParameters = tileParameters ?? new double[10];
        }

        public Tile Duplicate()
        {
            return new Tile(name, malePlines.Select(c => c.Duplicate()), femalePlines.Select(c => c.Duplicate()), idOfGlobalJointList, (double[])tileParameters.Clone())
            {
                cuttersMale = cuttersMale.Select(b => b?.DuplicateBrep()).ToArray(),
                cuttersFemale = cuttersFemale.Select(b => b?.DuplicateBrep()).ToArray()
            };
        }

        // Shared cuts or volumes (one instance in both lists) are moved once.
        IEnumerable<Cut> Cuts => malePlines.Concat(femalePlines).Distinct();
        IEnumerable<Polyline> Plines => Cuts.SelectMany(c => c.plines.Append(c.binaryPline)).Where(p => p != null);
        IEnumerable<Brep> Volumes => cuttersMale.Concat(cuttersFemale).Concat(Cuts.SelectMany(c => c.breps)).Where(b => b != null).Distinct();

        public void Transform(Transform xform)
        {
            foreach (Polyline p in Plines) p.Transform(xform);
            foreach (Brep b in Volumes) b.Transform(xform);
        }

        public void TransformChangeBasis(List<Polyline> jointVolume, TileModels.Align align)
        {
            TransformChangeBasis(jointVolume, 1);
        }

        /// <summary>
        /// fromLocalToGlobal 1 maps the unit box onto the volume, 0 maps the volume back into the
        /// box. The corners of jointVolume[0] take the places of Box 0, 1, 5, 4 (the y = -0.5 face),
        /// those of jointVolume[1] of Box 3, 2, 6, 7. Cut points follow the trilinear map; volumes
        /// get its best affine fit, the same map when the volume is a parallelepiped.
        /// </summary>
        public void TransformChangeBasis(List<Polyline> jointVolume, int fromLocalToGlobal = 1)
        {
            Polyline a = jointVolume[0], b = jointVolume[1];
            // Indexed by corner bits: 1 = +x, 2 = +y, 4 = +z.
            Point3d[] c = { a[0], a[1], b[0], b[1], a[3], a[2], b[3], b[2] };
            Func<Point3d, Point3d> map = p => Trilinear(c, p);
            if (fromLocalToGlobal == 0) map = p => Untrilinear(c, p);

            foreach (Polyline p in Plines)
                for (int i = 0; i < p.Count; i++) p[i] = map(p[i]);

            Vector3d[] ax = new Vector3d[3];
            Point3d o = Point3d.Origin;
            for (int i = 0; i < 8; i++)
            {
                o += c[i] / 8;
                for (int k = 0; k < 3; k++)
                    if ((i >> k & 1) == 0) ax[k] += (c[i | 1 << k] - c[i]) / 4;
            }
            Transform t = Rhino.Geometry.Transform.Identity;
            for (int r = 0; r < 3; r++)
            {
                for (int k = 0; k < 3; k++) t[r, k] = ax[k][r];
                t[r, 3] = o[r];
            }
            if (fromLocalToGlobal == 0 && t.TryGetInverse(out Transform inverse)) t = inverse;
            foreach (Brep v in Volumes) v.Transform(t);
        }

        static Point3d Trilinear(Point3d[] c, Point3d p)
        {
            double[] u = { p.X + 0.5, p.Y + 0.5, p.Z + 0.5 };
            Point3d r = Point3d.Origin;
            for (int i = 0; i < 8; i++)
            {
                double w = 1;
                for (int k = 0; k < 3; k++) w *= (i >> k & 1) == 1 ? u[k] : 1 - u[k];
                r += c[i] * w;
            }
            return r;
        }

        // Newton steps; the map is linear along each axis, so unit differences are its exact derivatives.
        static Point3d Untrilinear(Point3d[] c, Point3d p)
        {
            Point3d q = Point3d.Origin;
            for (int n = 0; n < 10; n++)
            {
                Point3d m = Trilinear(c, q);
                Vector3d x = Trilinear(c, q + Vector3d.XAxis) - m, y = Trilinear(c, q + Vector3d.YAxis) - m, z = Trilinear(c, q + Vector3d.ZAxis) - m, r = p - m;
                Vector3d yz = Vector3d.CrossProduct(y, z);
                q += new Vector3d(r * yz, x * Vector3d.CrossProduct(r, z), x * Vector3d.CrossProduct(y, r)) / (x * yz);
            }
            return q;
        }

        /// <summary>
        /// Copies of the male cuts with the outline id; the first one carries copies of the male
        /// volumes.
        /// </summary>
        public Cut[] GetMaleCut(int id) => Take(malePlines, cuttersMale, id);

        public Cut[] GetFemaleCut(int id) => Take(femalePlines, cuttersFemale, id);

        static Cut[] Take(Cut[] cuts, Brep[] volumes, int id)
        {
            Cut[] r = cuts.Select(c => c.Duplicate()).ToArray();
            foreach (Cut c in r) c.id = id;
            if (r.Length > 0) r[0].breps.AddRange(volumes.Where(b => b != null).Select(b => b.DuplicateBrep()));
            return r;
        }

        /// <summary>
        /// Sets the outline id on the tile's own cuts and returns them as GetMaleCut does.
        /// </summary>
        public Cut[] ChangeMaleID(int id)
        {
            foreach (Cut c in malePlines) c.id = id;
            return GetMaleCut(id);
        }

        public Cut[] ChangeFemaleID(int id)
        {
            foreach (Cut c in femalePlines) c.id = id;
            return GetFemaleCut(id);
        }

        public List<Polyline> GetMalePlines() => malePlines.SelectMany(c => c.plines).Select(p => p.Duplicate()).ToList();

        public List<Polyline> GetFemalePlines() => femalePlines.SelectMany(c => c.plines).Select(p => p.Duplicate()).ToList();
    }
}
