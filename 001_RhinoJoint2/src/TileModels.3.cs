/*
 * Builds two variants of an inset tenon-and-mortise tile from the shared corner arrays Rec20,
 * Rec21 and Rec01: one with milled cuts and one with saw-blade cuts. Each method clamps its
 * parameters, lays out closed polylines in pairs, and stores each pair as a Cut in MCuts or FCuts.
 * Each pair is then lofted into a brep, the breps of each list are unioned and their coplanar
 * faces merged. The tile is turned a quarter turn about world Y before it is returned. Both
 * methods read the active Rhino document's tolerance, so a document must be open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using NGonsCore;
using Rhino;

namespace RhinoJoint2
{
    public static partial class TileModels
    {

        /// <summary>
        /// Offset is used as a normalized parameter along the inset lines and is not clamped; 0.25
        /// keeps the middle half of each line, and 0.5 collapses the inset rectangle to a line.
        /// </summary>
        public static Tile AB_TenonMortiseInset(double InlayT0, double InlayT1, double Offset, double Extrusion)
        {

            List<Cut> FCuts = new List<Cut>();
            List<Cut> MCuts = new List<Cut>();


            Point3d[] pt0 = Rec20;
            Point3d[] pt1 = Rec21;

            // t0 stays in [0.05, 0.45], and t1 is forced to lie at least 0.1 past t0 and at most
            // 0.95; for InlayT0 = 0.6 and InlayT1 = 0.05, t0 = 0.45 and t1 = Constrain(0.5, 0.55,
            // 0.95) = 0.55.
            double t0 = MathUtil.Constrain(InlayT0, 0.05, 0.45);
            double t1 = MathUtil.Constrain(t0 + InlayT1, t0 + 0.1, 0.95);

            // rec0Pt and rec1Pt are derived from pt0 and pt1 at t0 and t1; only their entries 2
            // and 3 are read below.
            Point3d[] rec0Pt = PointUtil.TweenPoints(pt0, pt1, t0);
            Point3d[] rec1Pt = PointUtil.TweenPoints(pt0, pt1, t1);

            // Extrusion is clamped to [0.1, 2] and used as a downward depth along world Z for the
            // mortise and the ring strips.
            double extrusion = MathUtil.Constrain(Extrusion, 0.1, 2);
            Vector3d dir = new Vector3d(0, 0, -extrusion);

            Polyline baseCut0 = new Polyline(Rec01);
            baseCut0.Close();

            // Two copies of the Rec01 loop, lifted 0.0001 and 0.1 along its own plane normal, make
            // the first MCuts entry a thin slab that starts just off the base plane.
            Polyline mCut0 = PolylineUtil.XForm(baseCut0, Transform.Translation(PolylineUtil.plane(baseCut0).ZAxis * 0.0001));
            Polyline mCut1 = PolylineUtil.XForm(baseCut0, Transform.Translation(PolylineUtil.plane(baseCut0).ZAxis * 0.1));

            MCuts.Add(new Cut(-1, mCut0, mCut1, CutType.Mill));

            // Mortise

            Line rMid0 = new Line(rec0Pt[2], rec0Pt[3]);
            Line rMid1 = new Line(rec1Pt[2], rec1Pt[3]);

            // The inset rectangle spans Offset to 1 - Offset on each line and is ordered to run
            // along rMid0, then back along rMid1.
            Polyline mRec1 = new Polyline{rMid0.PointAt(Offset), rMid0.PointAt(1-Offset),
                rMid1.PointAt(1-Offset), rMid1.PointAt(Offset)};

            mRec1.Close();

            Polyline mCrv0 = PolylineUtil.XForm(mRec1, Transform.Translation(dir));
            Polyline mCrv1 = PolylineUtil.XForm(mRec1, Transform.Translation(new Vector3d(0, 0, 0.1)));
            // mRec1 is copied down by dir and up by 0.1, and both copies go through the same Flip
            // and ShiftPline calls so their vertices still correspond for the loft.
            MCuts.Add(new Cut(-1, PolylineUtil.ShiftPline(PolylineUtil.Flip(mCrv0), 1), PolylineUtil.ShiftPline(PolylineUtil.Flip(mCrv1), 1), CutType.Mill, false, new byte[] { 2, 3, 2, 3 }, 0, true));


            // A 0.5-deep rectangle hangs below edge pt0[2]-pt0[3] at the extrusion depth, with
            // segments 0 and 2 extended, and serves as the profile for the side cuts.
            Polyline mFCrv = new Polyline{pt0[2] + dir, pt0[3] + dir,
                pt0[3] + dir - Vector3d.ZAxis*0.5, pt0[2] + dir - Vector3d.ZAxis*0.5};
            mFCrv.Close();

            mFCrv = PolylineUtil.Extend(mFCrv, 0, 0, 0, 0.1, 0.1);
            mFCrv = PolylineUtil.Extend(mFCrv, 2, 0, 0, 0.1, 0.1);

            // Copies offset +0.1 and -0.55 along X bound one side cut; rotating both by pi about
            // the world Z axis through the origin gives the mirrored pair on the opposite side.
            Polyline mvCut = PolylineUtil.XForm(mFCrv, Transform.Translation(new Vector3d(0.1, 0, 0)));
            Polyline mvCut2 = PolylineUtil.XForm(mFCrv, Transform.Translation(new Vector3d(-0.55, 0, 0)));
            Polyline mhCut = PolylineUtil.XForm(mvCut, Transform.Rotation(Math.PI, Point3d.Origin));
            Polyline mhCut2 = PolylineUtil.XForm(mvCut2, Transform.Rotation(Math.PI, Point3d.Origin));

            FCuts.Add(new Cut(-1, PolylineUtil.Flip(mvCut), PolylineUtil.Flip(mvCut2), CutType.Cut));
            FCuts.Add(new Cut(-1, mhCut2, mhCut, CutType.Cut));

            // Mortise
            Line rFMid0 = new Line(pt0[2], pt0[3]);
            Line rFMid1 = new Line(pt1[2], pt1[3]);

            // fRec is the full rectangle between edges 2-3 of pt0 and pt1, with all four segments
            // extended by the same amounts.
            Polyline fRec = new Polyline{rFMid0.PointAt(0), rFMid0.PointAt(1),
                rFMid1.PointAt(1), rFMid1.PointAt(0)};

            fRec.Close();
            fRec = PolylineUtil.Extend(fRec, 0, 0, 0, 0.1, 0.1);
            fRec = PolylineUtil.Extend(fRec, 2, 0, 0, 0.1, 0.1);
            fRec = PolylineUtil.Extend(fRec, 1, 0, 0, 0.1, 0.1);
            fRec = PolylineUtil.Extend(fRec, 3, 0, 0, 0.1, 0.1);

            Polyline fRec2 = PolylineUtil.XForm(fRec, Transform.Translation(dir));

            // Each of the four fRec segments is paired with the same-index mRec1 segment; the quad
            // from its endpoints to their closest points on the unbounded inset line is one strip
            // of the ring between the two rectangles, swept down by dir. This relies on both loops
            // having four segments in matching order. fRec2 only supplies the count.
            for(int i = 0; i < fRec2.SegmentCount; ++i)
            {
                Line line0 = fRec.SegmentAt(i);
                Line line1 = mRec1.SegmentAt(i);

                Polyline poly = new Polyline { line0.From, line0.To,
                    line1.ClosestPoint(line0.To, false), line1.ClosestPoint(line0.From, false)};

                poly.Close();

                FCuts.Add(new Cut(-1, poly, PolylineUtil.XForm(poly, Transform.Translation(dir)), CutType.Mill));
            }

            // The capacity is only an initial size; every cut adds one brep lofted from its two
            // polylines.
            List<Brep> MVol = new List<Brep>((int)(MCuts.Count * 0.5));

            for (int i = 0; i < MCuts.Count; ++i)
            {
                Brep brep = BrepUtil.Loft(MCuts[i][0], MCuts[i][1], true);
                MVol.Add(brep);
            }

            List<Brep> FVol = new List<Brep>((int)(FCuts.Count * 0.5));

            for (int i = 0; i < FCuts.Count; ++i)
            {
                Brep brep = BrepUtil.Loft(FCuts[i][0], FCuts[i][1], true);
                FVol.Add(brep);
            }
            // FVol is reversed, so the union starts from the last cut added.
            FVol.Reverse();

            // Only the first brep returned by each union is kept, and its coplanar faces are
            // merged at the document's absolute tolerance.
            Brep MUnion = BrepUtil.BooleanUnion(MVol)[0];
            Brep FUnion = BrepUtil.BooleanUnion(FVol)[0];

            MUnion.MergeCoplanarFaces(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            FUnion.MergeCoplanarFaces(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

            Tile tile2 = new Tile("AB_TenonMortiseInset", FCuts, MCuts, -1, null);
            // MVol receives the union built from FCuts, and FVol receives the union built from
            // MCuts.
            tile2.MVol = new Brep[] { FUnion };
            tile2.FVol = new Brep[] { MUnion };

            // The -90 degree turn about world Y through the origin is applied after all cuts and
            // volumes are built.
            tile2.Transform(Transform.Rotation(-0.5 * Math.PI, Vector3d.YAxis, Point3d.Origin));

            return tile2;

        }


        /// <summary>
        /// Follows the same layout as AB_TenonMortiseInset, but the side and ring cuts use
        /// CutType.SawBlade, and the second MCuts entry passes true where the milled variant passes
        /// a byte array.
        /// </summary>
        public static Tile AB_TenonMortiseInsetSaw(double InlayT0, double InlayT1, double Offset, double Extrusion)
        {

            List<Cut> FCuts = new List<Cut>();
            List<Cut> MCuts = new List<Cut>();


            Point3d[] pt0 = Rec20;
            Point3d[] pt1 = Rec21;

            // The clamping is identical: t0 in [0.05, 0.45], and t1 between t0 + 0.1 and 0.95.
            double t0 = MathUtil.Constrain(InlayT0, 0.05, 0.45);
            double t1 = MathUtil.Constrain(t0 + InlayT1, t0 + 0.1, 0.95);

            Point3d[] rec0Pt = PointUtil.TweenPoints(pt0, pt1, t0);
            Point3d[] rec1Pt = PointUtil.TweenPoints(pt0, pt1, t1);

            double extrusion = MathUtil.Constrain(Extrusion, 0.1, 2);
            Vector3d dir = new Vector3d(0, 0, -extrusion);

            Polyline baseCut0 = new Polyline(Rec01);
            baseCut0.Close();

            Polyline mCut0 = PolylineUtil.XForm(baseCut0, Transform.Translation(PolylineUtil.plane(baseCut0).ZAxis * 0.0001));
            Polyline mCut1 = PolylineUtil.XForm(baseCut0, Transform.Translation(PolylineUtil.plane(baseCut0).ZAxis * 0.1));

            MCuts.Add(new Cut(-1, mCut0, mCut1, CutType.Mill));

            // Mortise

            Line rMid0 = new Line(rec0Pt[2], rec0Pt[3]);
            Line rMid1 = new Line(rec1Pt[2], rec1Pt[3]);

            Polyline mRec1 = new Polyline{rMid0.PointAt(Offset), rMid0.PointAt(1-Offset),
                rMid1.PointAt(1-Offset), rMid1.PointAt(Offset)};

            mRec1.Close();

            Polyline mCrv0 = PolylineUtil.XForm(mRec1, Transform.Translation(dir));
            Polyline mCrv1 = PolylineUtil.XForm(mRec1, Transform.Translation(new Vector3d(0, 0, 0.1)));
            MCuts.Add(new Cut(-1, PolylineUtil.ShiftPline(PolylineUtil.Flip(mCrv0), 1), PolylineUtil.ShiftPline(PolylineUtil.Flip(mCrv1), 1), CutType.Mill, false, true, 0, true));


            Polyline mFCrv = new Polyline{pt0[2] + dir, pt0[3] + dir,
                pt0[3] + dir - Vector3d.ZAxis*0.5, pt0[2] + dir - Vector3d.ZAxis*0.5};
            mFCrv.Close();

            mFCrv = PolylineUtil.Extend(mFCrv, 0, 0, 0, 0.1, 0.1);
            mFCrv = PolylineUtil.Extend(mFCrv, 2, 0, 0, 0.1, 0.1);

            Polyline mvCut = PolylineUtil.XForm(mFCrv, Transform.Translation(new Vector3d(0.1, 0, 0)));
            // A single saw-blade side cut spans from -1.1 to +0.1 along X in place of the two
            // mirrored pairs; both loops go through ShiftPline with 2 so their vertices still
            // correspond.
            Polyline mvCut2 = PolylineUtil.XForm(mFCrv, Transform.Translation(new Vector3d(-1.1, 0, 0)));



            FCuts.Add(new Cut(-1, PolylineUtil.ShiftPline(mvCut2, 2), PolylineUtil.ShiftPline(mvCut, 2), CutType.SawBlade));

            // Mortise
            Line rFMid0 = new Line(pt0[2], pt0[3]);
            Line rFMid1 = new Line(pt1[2], pt1[3]);

            Polyline fRec = new Polyline{rFMid0.PointAt(0), rFMid0.PointAt(1),
                rFMid1.PointAt(1), rFMid1.PointAt(0)};

            fRec.Close();
            fRec = PolylineUtil.Extend(fRec, 0, 0, 0, 0.1, 0.1);
            fRec = PolylineUtil.Extend(fRec, 2, 0, 0, 0.1, 0.1);
            fRec = PolylineUtil.Extend(fRec, 1, 0, 0, 0.1, 0.1);
            fRec = PolylineUtil.Extend(fRec, 3, 0, 0, 0.1, 0.1);

            Polyline fRec2 = PolylineUtil.XForm(fRec, Transform.Translation(dir));

            for (int i = 0; i < fRec2.SegmentCount; ++i)
            {
                Line line0 = fRec.SegmentAt(i);
                Line line1 = mRec1.SegmentAt(i);

                Polyline poly = new Polyline { line0.From, line0.To,
                    line1.ClosestPoint(line0.To, false), line1.ClosestPoint(line0.From, false)};

                poly.Close();

                // Only the last ring strip, index 3, uses the longer constructor with extra flags;
                // the other three use the default saw-blade settings.
                if (i == fRec2.SegmentCount - 1)
                {
                    FCuts.Add(new Cut(-1, poly, PolylineUtil.XForm(poly, Transform.Translation(dir)), CutType.SawBlade, false, false, 0, true, false, false, false, true));
                }
                else
                {
                    FCuts.Add(new Cut(-1, poly, PolylineUtil.XForm(poly, Transform.Translation(dir)), CutType.SawBlade));
                }
            }


            List<Brep> MVol = new List<Brep>((int)(MCuts.Count * 0.5));

            for (int i = 0; i < MCuts.Count; ++i)
            {
                Brep brep = BrepUtil.Loft(MCuts[i][0], MCuts[i][1], true);
                MVol.Add(brep);
            }

            List<Brep> FVol = new List<Brep>((int)(FCuts.Count * 0.5));

            for (int i = 0; i < FCuts.Count; ++i)
            {
                Brep brep = BrepUtil.Loft(FCuts[i][0], FCuts[i][1], true);
                FVol.Add(brep);
            }
            // As in the milled variant, the FCuts breps are unioned in reverse order.
            FVol.Reverse();

            Brep MUnion = BrepUtil.BooleanUnion(MVol)[0];
            Brep FUnion = BrepUtil.BooleanUnion(FVol)[0];

            MUnion.MergeCoplanarFaces(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            FUnion.MergeCoplanarFaces(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

            Tile tile2 = new Tile("AB_TenonMortiseInsetSaw", FCuts, MCuts, -1, null);
            // The assignment is crossed here as well: MVol holds the FCuts union.
            tile2.MVol = new Brep[] { FUnion };
            tile2.FVol = new Brep[] { MUnion };

            tile2.Transform(Transform.Rotation(-0.5 * Math.PI, Vector3d.YAxis, Point3d.Origin));

            return tile2;

        }
    }
}
