using System;
using System.Collections.Generic;
using System.Linq;
using NGonsCore;
using Rhino.Geometry;

namespace RhinoJoint2
{
    public static partial class TileModels
    {
        /// <summary>
        /// How Tile.TransformChangeBasis lays the unit box onto a joint volume.
        /// </summary>
        public enum Align { Edge }

        /// <summary>
        /// Finger joint between two plates whose faces are the z = -0.5 and z = 0.5 faces of the
        /// unit box. The seam runs along y and the fingers alternate between x = -0.5 and x = 0.5;
        /// the male plate lies on the -x side, the female one on the +x side. Each side gets two
        /// merged cuts: first the region beyond the seam is taken out (also its cutting volume),
        /// then the region up to the seam is added. In plane the count is made even and the seam
        /// ends at x = 0 ("BB_Finger_In"); out of plane it is made odd ("BB_Finger_Out") and miter
        /// pulls its end fingers in. An even type mirrors the seam in x, depth lengthens the
        /// fingers and dovetail widens each finger's tip by that share of its width.
        /// Male cuts start on the z = -0.5 face, female ones on z = 0.5. At a corner the solvers give
        /// each plate the side whose first face lies nearer the far side of its end, which need not
        /// be the side the plate is on, so out of plane the regions stop at the fingers' tips.
        /// </summary>
        public static Tile BB_Finger(int type = 1, int divisions = 6, bool inPlane = true, bool miter = false, double depth = 0, double dovetail = 0)
        {
            int fingerCount = Math.Max(divisions, 1);
            if (inPlane) fingerCount += fingerCount % 2;
            else fingerCount += fingerCount % 2 - 1;

            // The finger tips lie at x = tipX and x = -tipX.
            double tipX = 0.5 + depth;
            if (type % 2 == 0) tipX = -tipX;
            double dovetailShift = dovetail * 0.5 / fingerCount;

            // Each step crosses the seam at y, the tip sides of the two fingers it parts pulled
            // apart by dovetailShift.
            List<Point3d> seam = new List<Point3d>();
            for (int i = 0; i <= fingerCount; i++)
            {
                double y = -0.5 + (double)i / fingerCount;
                double shift = i % 2 == 0 ? dovetailShift : -dovetailShift;
                Point3d tipPt = new Point3d(tipX, y + shift, 0);
                Point3d oppositePt = new Point3d(-tipX, y - shift, 0);

                if (i % 2 == 0)
                {
                    seam.Add(tipPt);
                    seam.Add(oppositePt);
                }
                else
                {
                    seam.Add(oppositePt);
                    seam.Add(tipPt);
                }
            }

            // In plane the end steps stop halfway, at x = 0; a miter pulls them to 0.001 from the
            // next seam point.
            int last = seam.Count - 1;
            if (inPlane || miter)
            {
                double startT = inPlane ? 0.5 : 0.001 / seam[0].DistanceTo(seam[1]);
                double endT = inPlane ? 0.5 : 0.001 / seam[last].DistanceTo(seam[last - 1]);
                seam[0] = new Line(seam[1], seam[0]).PointAt(startT);
                seam[last] = new Line(seam[last - 1], seam[last]).PointAt(endT);
            }
            seam.Insert(0, seam[0] - Vector3d.YAxis * 0.001);
            seam.Add(seam[seam.Count - 1] + Vector3d.YAxis * 0.001);

            double seamX = Math.Abs(tipX);

            List<Cut> MCuts = new List<Cut>();
            MCuts.Add(FingerCut(seam, seamX, false, -0.5, inPlane));
            MCuts.Add(FingerCut(seam, -seamX, true, -0.5, inPlane));

            List<Cut> FCuts = new List<Cut>();
            FCuts.Add(FingerCut(seam, -seamX, false, 0.5, inPlane));
            FCuts.Add(FingerCut(seam, seamX, true, 0.5, inPlane));

            double[] parameters = { type, divisions, inPlane ? 1 : 0, miter ? 1 : 0, depth, dovetail, 0, 0, 0, 0 };
            Tile tile = new Tile(inPlane ? "BB_Finger_In" : "BB_Finger_Out", MCuts, FCuts, -1, parameters);
            tile.MVol = new Brep[] { BrepUtil.Loft(MCuts[0][0], MCuts[0][1], true) };
            tile.FVol = new Brep[] { BrepUtil.Loft(FCuts[0][0], FCuts[0][1], true) };
            return tile;
        }

        /// <summary>
        /// A merged mill cut of the finger region on the faces z and -z; add takes the region in,
        /// otherwise it is taken out.
        /// </summary>
        static Cut FingerCut(List<Point3d> seam, double sideX, bool add, double z, bool inPlane)
        {
            Polyline region0 = FingerRegion(seam, sideX, z, inPlane);
            Polyline region1 = FingerRegion(seam, sideX, -z, inPlane);
            return new Cut(-1, region0, region1, CutType.Mill, false, false, 0, false, add, true);
        }

        /// <summary>
        /// The region between the seam and x = farX on the plane at z. Its last four points close
        /// the part beyond x = sideX (none when farX = sideX, out of plane), which lies wholly
        /// inside it.
        /// </summary>
        static Polyline FingerRegion(List<Point3d> seam, double sideX, double z, bool inPlane)
        {
            double startY = seam[0].Y;
            double endY = seam[seam.Count - 1].Y;
            double farX = inPlane ? sideX * 2 : sideX;

            Polyline region = new Polyline();
            region.Add(new Point3d(sideX, startY, z));
            foreach (Point3d seamPt in seam) region.Add(new Point3d(seamPt.X, seamPt.Y, z));
            region.Add(new Point3d(sideX, endY, z));
            region.Add(new Point3d(farX, endY, z));
            region.Add(new Point3d(farX, startY, z));
            region.Add(region[0]);
            return region;
        }
    }
}
