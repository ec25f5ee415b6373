/*
 * Builds a joint tile by cutting shapes out of two reference point rings, Rec20 and Rec21. Points
 * blended between the two rings set two inlay levels. Around these levels the method builds pairs
 * of closed polylines for a milled inlay pocket, a dovetail and several saw-blade cuts. The pocket
 * and dovetail pairs go into inlayCuts and the saw pairs go into cuts. Each pair is lofted into a
 * solid, and each group is unioned into one Brep. The Tile stores both the cut lists and the two
 * volumes, and is then rotated into its final orientation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NGonsCore;

using Rhino.Geometry;

namespace RhinoJoint2
{
    public static partial class TileModels
	{
        public static Tile AB_TenonMortiseDovetailSaw(
            double InlayT0,
            double InlayT1,
            double InlayZ,
            double DovetailT0,
            double DovetailT1,
            double DovetailT2,
            double DovetailT3)
        {
            List<Cut> cuts = new List<Cut>();
            // Pairs in inlayCuts later become FVol and pairs in cuts become MVol, so which list a
            // new cut is added to decides which volume it joins.
            List<Cut> inlayCuts = new List<Cut>();

            // Define Points
            Point3d[] polyline0Points = Rec20;
            Point3d[] polyline1Points = Rec21;

            // Inlay construction
            double inlayT0 = MathUtil.Constrain(InlayT0, 0.05, 0.45);
            // Example: InlayT0 = 0.6 is clamped to 0.45, so inlayPoints0 is the blend of the two
            // rings at parameter 0.45.
            Point3d[] inlayPoints0 = PointUtil.TweenPoints(polyline0Points, polyline1Points, inlayT0);

            // The lower bound keeps the second level at least 0.05 past the first. Example:
            // inlayT0 = 0.2 and InlayT1 = 0.1 gives the range [0.25, 0.65], so inlayT1 = 0.25.
            double inlayT1 = MathUtil.Constrain(InlayT1, inlayT0 + 0.05, inlayT0 + 0.45);
            Point3d[] inlayPoints1 = PointUtil.TweenPoints(polyline0Points, polyline1Points, inlayT1);

            Point3d[] closingPoints = PointUtil.TweenPoints(polyline0Points, polyline1Points, inlayT1 - 0.01);

            Point3d[] inlayPoints2 = PointUtil.TweenPoints(inlayPoints1, polyline1Points, 0.5);

            Polyline inlayProfile0 = new Polyline(polyline0Points);
            inlayProfile0.Close();

            // The two offsets along the profile plane's normal (+0.0001 and -0.2) bound a slab
            // under the outer ring, which is lofted as the first milled cut.
            Polyline offsetTop0 = PolylineUtil.XForm(inlayProfile0, Transform.Translation(inlayProfile0.plane().ZAxis * 0.0001));
            Polyline offsetBottom0 = PolylineUtil.XForm(inlayProfile0, Transform.Translation(-inlayProfile0.plane().ZAxis * 0.2));

            inlayCuts.Add(new Cut(-1, offsetTop0.Flip(), offsetBottom0.Flip(), CutType.Mill));

            // Make Polylines
            Polyline polyline0 = new Polyline(inlayPoints0);
            // polyline1 is the outer ring moved 0.05 in X and is lofted against the first inlay
            // ring. Every vertex edit below is applied to both polylines so the two outlines stay
            // matched.
            Polyline polyline1 = new Polyline(polyline0Points).XForm(Transform.Translation(new Vector3d(0.05, 0.0, 0.0)));

            // Vertices 0 and 1 are raised by InlayZ, which is not clamped, while vertices 2 and 3
            // below are raised by a fixed 0.2.
            polyline0[0] += new Vector3d(0.0, 0.0, InlayZ);
            polyline1[0] += new Vector3d(0.0, 0.0, InlayZ);

            polyline0[1] += new Vector3d(0.0, 0.0, InlayZ);
            polyline1[1] += new Vector3d(0.0, 0.0, InlayZ);

            polyline0[2] += new Vector3d(0.0, 0.0, 0.2);
            polyline1[2] += new Vector3d(0.0, 0.0, 0.2);

            polyline0[3] += new Vector3d(0.0, 0.0, 0.2);
            polyline1[3] += new Vector3d(0.0, 0.0, 0.2);

            // Close polylines
            polyline0.Close();
            polyline1.Close();

            // Add cuts
            inlayCuts.Add(new Cut(-1, polyline0, polyline1, CutType.Mill, false, new byte[] { 2, 3, 10, 10 }));

            // Dovetail construction
            double dovetailT0 = MathUtil.Constrain(DovetailT0, 0.15, 1.0);
            // dovetailT0 sets the half-width of the dovetail along the ring edge and dovetailT1
            // sets its taper.
            double dovetailT1 = MathUtil.Constrain(DovetailT1, 0.01, 0.1);

            // Polyline from inlayPoints
            Line line0 = new Line(inlayPoints0[2], inlayPoints0[3]);
            Line line1 = new Line(inlayPoints1[2], inlayPoints1[3]);

            // Corners sit on edge 2–3 of both inlay rings. Example: dovetailT0 = 0.3 and
            // dovetailT1 = 0.05 give parameters 0.25 and 0.75 on line0 and 0.85 and 0.15 on line1,
            // so the shape widens toward the inlayT1 ring.
            Polyline DT0 = new Polyline
            {
                line0.PointAt(0.5 - dovetailT0 + dovetailT1),
                line0.PointAt(0.5 + dovetailT0 - dovetailT1),
                line1.PointAt(0.5 + dovetailT0 + dovetailT1),
                line1.PointAt(0.5 - dovetailT0 - dovetailT1)
            };

            DT0.Close();

            var dovetailT3 = DovetailT3;
            // DovetailT3 is used unclamped and widens segments 1 and 3 of the closed outline.
            DT0 = DT0.Extend(1, 0.0, 0.0, 0.0, dovetailT3);
            DT0 = DT0.Extend(3, 0.0, 0.0, dovetailT3, 0.0);

            // dovetail Shape
            double dovetailT2 = MathUtil.Constrain(DovetailT2, 0.1, 0.75);

            // The top copy sits 0.05 above and the bottom copy dovetailT2 below, so the lofted
            // dovetail is 0.05 + dovetailT2 deep.
            Polyline topTransform = PolylineUtil.XForm(DT0, Transform.Translation(new Vector3d(0.0, 0.0, 0.05)));
            Polyline bottomTransform = PolylineUtil.XForm(DT0, Transform.Translation(new Vector3d(0.0, 0.0, -dovetailT2)));

            // Both copies get identical extensions so the loft joins corresponding vertices.
            Polyline DT1 = topTransform.Extend(1, 0.2, 0.2, 0.0, 0.0);
            DT1 = DT1.Extend(3, 0.2, 0.2, 0.0, 0.0);

            Polyline DT2 = bottomTransform.Extend(1, 0.2, 0.2, 0.0, 0.0);
            DT2 = DT2.Extend(3, 0.2, 0.2, 0.0, 0.0);

            // Add dovetail cut
            inlayCuts.Add(new Cut(-1, DT2.Flip(), DT1.Flip(), CutType.Mill));

            // saw cut construction

            Polyline sawCutBase = new Polyline
                    {

                        inlayPoints1[1],
                        inlayPoints1[2],
                        polyline1Points[2],
                        polyline1Points[1]
                    };

            sawCutBase.Close();



            // Extending segments 0 and 2 of the quad lets the saw profile overrun the edges
            // between the inlay ring and the outer ring.
            sawCutBase = sawCutBase.Extend(0, 0.0, 0.0, 0.15, 0.15);
            sawCutBase = sawCutBase.Extend(2, 0.0, 0.0, 0.15, 0.15);

            Polyline lowerSawCutBase = sawCutBase.XForm(Transform.Translation(new Vector3d(0.0, -0.55, 0.0)));
            Polyline upperSawCutBase = sawCutBase.XForm(Transform.Translation(new Vector3d(0.0, 0.1, 0.0)));

            Polyline lowerSawCutBase2 = sawCutBase.XForm(Transform.Translation(new Vector3d(0.0, -0.45, 0.0)));
            Polyline upperSawCutBase1 = sawCutBase.XForm(Transform.Translation(new Vector3d(0.0, -1.1, 0.0)));

            // The saw cut is lofted between copies moved +0.1 and -1.1 in Y, so it sweeps 1.2
            // along Y.
            cuts.Add(new Cut(-1, upperSawCutBase.ShiftPline(2), upperSawCutBase1.ShiftPline(2), CutType.SawBlade));

            Polyline SC0 = new Polyline(inlayPoints1);
            // SC1 is built the same way as polyline1, the outer ring moved 0.05 in X.
            Polyline SC1 = new Polyline(polyline0Points).XForm(Transform.Translation(new Vector3d(0.05, 0.0, 0.0)));


            SC0[0] += new Vector3d(0.0, 0.0, InlayZ);
            SC1[0] += new Vector3d(0.0, 0.0, InlayZ);

            SC0[1] += new Vector3d(0.0, 0.0, InlayZ);
            SC1[1] += new Vector3d(0.0, 0.0, InlayZ);

            // Unlike the pocket, vertices 2 and 3 drop by dovetailT2 here, so this saw profile
            // reaches the dovetail floor.
            SC0[2] += new Vector3d(0.0, 0.0, -dovetailT2);
            SC1[2] += new Vector3d(0.0, 0.0, -dovetailT2);

            SC0[3] += new Vector3d(0.0, 0.0, -dovetailT2);
            SC1[3] += new Vector3d(0.0, 0.0, -dovetailT2);

            SC0.Close();
            SC1.Close();

            SC0 = SC0.Extend(0, 0.0, 0.0, 0.2, 0.2);
            SC0 = SC0.Extend(2, 0.0, 0.0, 0.2, 0.2);

            SC1 = SC1.Extend(0, 0.0, 0.0, 0.2, 0.2);
            SC1 = SC1.Extend(2, 0.0, 0.0, 0.2, 0.2);

            // Segments 1 and 3 are extended at one end only, first for SC1 and then identically
            // for SC0, so both outlines keep matching vertices.
            SC1 = SC1.Extend(1, 0.0, 0.0, 0.2, 0.0);
            SC1 = SC1.Extend(3, 0.0, 0.0, 0.0, 0.2);

            SC0 = SC0.Extend(1, 0.0, 0.0, 0.2, 0.0);
            SC0 = SC0.Extend(3, 0.0, 0.0, 0.0, 0.2);

            // The shift of -(inlayT0 + 0.05) cancels the earlier +0.05, so offsetSC1 lies -inlayT0
            // in X from the outer ring. Example: inlayT0 = 0.2 gives a net shift of -0.2.
            Polyline offsetSC1 = new Polyline(SC1.XForm(Transform.Translation(new Vector3d(-inlayT0 - 0.05, 0.0, 0.0))));

            cuts.Add(new Cut(-1, offsetSC1.Flip(), SC0.Flip(), CutType.SawBlade));

            // SC2 is moved -inlayT0 in X here and +inlayT0 after closing, so it ends up at the
            // inlayPoints1 position.
            Polyline SC2 = new Polyline(inlayPoints1.XForm(Transform.Translation(new Vector3d(-inlayT0, 0.0, 0.0))));
            Polyline SC3 = new Polyline(polyline0Points.XForm(Transform.Translation(new Vector3d(0.0, 0.0, 0.0))));

            SC3[0] += new Vector3d(0.0, 0.0, -0.2);
            SC2[0] += new Vector3d(0.0, 0.0, -0.2);

            SC3[1] += new Vector3d(0.0, 0.0, -0.2);
            SC2[1] += new Vector3d(0.0, 0.0, -0.2);

            // The added Z is -dovetailT2 - (1 - InlayZ) + DovetailT2. Example: InlayZ = 0.3 and
            // DovetailT2 = 0.4 give -0.7. DovetailT2 = 1.0 clamps to 0.75 and gives -0.45.
            SC3[2] += new Vector3d(0.0, 0.0, -dovetailT2) + new Vector3d(0.0, 0.0, -(1.0 - InlayZ) + DovetailT2);
            SC2[2] += new Vector3d(0.0, 0.0, -dovetailT2) + new Vector3d(0.0, 0.0, -(1.0 - InlayZ) + DovetailT2);

            SC3[3] += new Vector3d(0.0, 0.0, -dovetailT2) + new Vector3d(0.0, 0.0, -(1.0 - InlayZ) + DovetailT2);
            SC2[3] += new Vector3d(0.0, 0.0, -dovetailT2) + new Vector3d(0.0, 0.0, -(1.0 - InlayZ) + DovetailT2);

            SC3.Close();
            SC2.Close();

            SC2 = new Polyline(SC2.XForm(Transform.Translation(new Vector3d(inlayT0, 0.0, 0.0))));

            SC3 = SC3.Extend(0, 0.0, 0.0, 0.2, 0.2);
            SC3 = SC3.Extend(2, 0.0, 0.0, 0.2, 0.2);

            SC2 = SC2.Extend(0, 0.0, 0.0, 0.2, 0.2);
            SC2 = SC2.Extend(2, 0.0, 0.0, 0.2, 0.2);

            cuts.Add(new Cut(-1, SC3.Flip(), SC2.Flip(), CutType.SawBlade));

            // Polyline from inlayPoints
             line0 = new Line(inlayPoints0[2], inlayPoints0[3]);
             line1 = new Line(inlayPoints1[2], inlayPoints1[3]);

            // The eight points close to nine, so segments 0–7 exist. Segment 2 runs from line0 to
            // line1 and segment 4 from line1 back to line0; these are the two dovetail flanks. The
            // outer points are pushed ±0.2 in Y.
            Polyline DT0T1 = new Polyline
            {
                (polyline1Points[3] + inlayPoints1[3]) * 0.5 + new Vector3d(0.0, -0.2, 0.0),
                inlayPoints0[3]+ new Vector3d(0.0, -0.2, 0.0) ,
                line0.PointAt(0.5 + dovetailT0 - dovetailT1),
                line1.PointAt(0.5 + dovetailT0 + dovetailT1),
                line1.PointAt(0.5 - dovetailT0 - dovetailT1),
                line0.PointAt(0.5 - dovetailT0 + dovetailT1),
                inlayPoints0[2]+ new Vector3d(0.0, 0.2, 0.0) ,
                (polyline1Points[2] + inlayPoints1[2]) * 0.5+ new Vector3d(0.0, 0.2, 0.0)
                
            };

            DT0T1.Close();

            // Current and offset polyline
            Polyline topTransformT0T1 = PolylineUtil.XForm(DT0T1, Transform.Translation(new Vector3d(0.0, 0.0, 0.05)));
            Polyline bottomTransformT0T1 = PolylineUtil.XForm(DT0T1, Transform.Translation(new Vector3d(0.0, 0.0, -dovetailT2)));

            // Dovetail shape

            Line side = topTransformT0T1.SegmentAt(2);
            Line otherSide = bottomTransformT0T1.SegmentAt(2);

            // The first point is added again at the end so the four-corner outline is closed.
            Polyline side_ = new Polyline();


            side_.Add(side.From);
            side_.Add(side.To);
            side_.Add(otherSide.To);
            side_.Add(otherSide.From);

            side_.Add(side.From);

            Polyline sideProfile = side_;
            // The flank face is swept backward along segment 1, the segment that leads into it, so
            // the saw clears the material beside the flank.
            Polyline DovetailSideTranslate = sideProfile.XForm(Transform.Translation(-topTransformT0T1.SegmentAt(1).Direction));

            cuts.Add(new Cut(-1, sideProfile.ShiftPline(2), DovetailSideTranslate.ShiftPline(2), CutType.SawBlade));


            Line oTopSide = topTransformT0T1.SegmentAt(4);
            Line oBottomSide = bottomTransformT0T1.SegmentAt(4);

            Polyline oSide_ = new Polyline();

            oSide_.Add(oTopSide.From);
            oSide_.Add(oTopSide.To);
            oSide_.Add(oBottomSide.To);
            oSide_.Add(oBottomSide.From);

            oSide_.Add(oTopSide.From);

            Polyline otherSideProfile = oSide_;
            // The opposite flank is swept forward along segment 5, the segment leaving it, which
            // mirrors the first flank cut.
            Polyline DovetailSideTranslate1 = otherSideProfile.XForm(Transform.Translation(topTransformT0T1.SegmentAt(5).Direction));

            cuts.Add(new Cut(-1, otherSideProfile.ShiftPline(0), DovetailSideTranslate1.ShiftPline(0), CutType.SawBlade));

            List<Brep> inlayCutPieces = new List<Brep>(Convert.ToInt32(inlayCuts.Count * 0.5));
            // Each Cut holds two outlines at indices 0 and 1, which are lofted into a capped
            // solid.
            for (int i = 0; i < inlayCuts.Count; i++)
            {
                Brep inlayCutPiece = BrepUtil.Loft(inlayCuts[i][0], inlayCuts[i][1], true);
                inlayCutPieces.Add(inlayCutPiece);
            }

            List<Brep> cutPieces = new List<Brep>(Convert.ToInt32(cuts.Count * 0.5));
            for (int i = 0; i < cuts.Count; i++)
            {
                Brep cutPiece = BrepUtil.Loft(cuts[i][0], cuts[i][1], true);
                cutPieces.Add(cutPiece);
            }

            // Only the first Brep of each union result is kept.
            Brep union = BrepUtil.BooleanUnion(inlayCutPieces)[0];
            Brep union1 = BrepUtil.BooleanUnion(cutPieces)[0];

            // The tolerance comes from the active Rhino document, so one must be open when this
            // runs.
            union.MergeCoplanarFaces(Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            union1.MergeCoplanarFaces(Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

            Tile tile = new Tile("AB_TenonMortiseDovetail", cuts, inlayCuts);
            tile.MVol = new Brep[] { union1 };
            tile.FVol = new Brep[] { union };
            // The two 90° rotations about the origin are applied in this order, first about -Z and
            // then about X. Swapping them would give a different final orientation.
            tile.Transform(Transform.Rotation(Math.PI / 2, -Vector3d.ZAxis, Point3d.Origin));
            tile.Transform(Transform.Rotation(Math.PI / 2, Vector3d.XAxis, Point3d.Origin));

            return tile;
        }
	}
}
