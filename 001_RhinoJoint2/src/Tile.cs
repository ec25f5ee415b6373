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
            Polyline side0 = jointVolume[0];
            Polyline side1 = jointVolume[1];

            // The volume's corners numbered by their place in the unit box (not TileModels.Box's order):
            // 0 (-x -y -z), 1 (+x -y -z), 2 (-x +y -z), 3 (+x +y -z),
            // 4 (-x -y +z), 5 (+x -y +z), 6 (-x +y +z), 7 (+x +y +z).
            Point3d[] corners = { side0[0], side0[1], side1[0], side1[1], side0[3], side0[2], side1[3], side1[2] };

            foreach (Polyline pline in Plines)
            {
                for (int i = 0; i < pline.Count; i++)
                {
                    if (fromLocalToGlobal == 0) pline[i] = Untrilinear(corners, pline[i]);
                    else pline[i] = Trilinear(corners, pline[i]);
                }
            }

            // The affine fit: the centre of the corners and the mean of the four edges along each axis.
            Point3d centre = Point3d.Origin;
            for (int i = 0; i < 8; i++) centre += corners[i] / 8;

            Vector3d xAxis = (corners[1] - corners[0]) / 4 + (corners[3] - corners[2]) / 4 + (corners[5] - corners[4]) / 4 + (corners[7] - corners[6]) / 4;
            Vector3d yAxis = (corners[2] - corners[0]) / 4 + (corners[3] - corners[1]) / 4 + (corners[6] - corners[4]) / 4 + (corners[7] - corners[5]) / 4;
            Vector3d zAxis = (corners[4] - corners[0]) / 4 + (corners[5] - corners[1]) / 4 + (corners[6] - corners[2]) / 4 + (corners[7] - corners[3]) / 4;

            Transform affine = Rhino.Geometry.Transform.Identity;
            for (int row = 0; row < 3; row++)
            {
                affine[row, 0] = xAxis[row];
                affine[row, 1] = yAxis[row];
                affine[row, 2] = zAxis[row];
                affine[row, 3] = centre[row];
            }
            if (fromLocalToGlobal == 0 && affine.TryGetInverse(out Transform inverse)) affine = inverse;

            foreach (Brep volume in Volumes) volume.Transform(affine);
        }

        /// <summary>
        /// The box point, -0.5 to 0.5 on each axis, blended from the eight corners by its
        /// coordinates.
        /// </summary>
        static Point3d Trilinear(Point3d[] corners, Point3d boxPt)
        {
            double u = boxPt.X + 0.5;
            double v = boxPt.Y + 0.5;
            double w = boxPt.Z + 0.5;

            Point3d pt = Point3d.Origin;
            pt += corners[0] * ((1 - u) * (1 - v) * (1 - w));
            pt += corners[1] * (u * (1 - v) * (1 - w));
            pt += corners[2] * ((1 - u) * v * (1 - w));
            pt += corners[3] * (u * v * (1 - w));
            pt += corners[4] * ((1 - u) * (1 - v) * w);
            pt += corners[5] * (u * (1 - v) * w);
            pt += corners[6] * ((1 - u) * v * w);
            pt += corners[7] * (u * v * w);
            return pt;
        }

        /// <summary>
        /// The box point that Trilinear maps onto pt, found by ten Newton steps. The map is linear
        /// along each axis, so its differences over one unit are its exact derivatives; each step
        /// solves for the offset by Cramer's rule.
        /// </summary>
        static Point3d Untrilinear(Point3d[] corners, Point3d pt)
        {
            Point3d boxPt = Point3d.Origin;
            for (int step = 0; step < 10; step++)
            {
                Point3d mappedPt = Trilinear(corners, boxPt);
                Vector3d dx = Trilinear(corners, boxPt + Vector3d.XAxis) - mappedPt;
                Vector3d dy = Trilinear(corners, boxPt + Vector3d.YAxis) - mappedPt;
                Vector3d dz = Trilinear(corners, boxPt + Vector3d.ZAxis) - mappedPt;
                Vector3d residual = pt - mappedPt;

                Vector3d dyCrossDz = Vector3d.CrossProduct(dy, dz);
                double determinant = dx * dyCrossDz;
                Vector3d offset = new Vector3d(residual * dyCrossDz, dx * Vector3d.CrossProduct(residual, dz), dx * Vector3d.CrossProduct(dy, residual));
                boxPt += offset / determinant;
            }
            return boxPt;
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
