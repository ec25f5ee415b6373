/*
 * Builds a tenon-and-mortise joint as a Tile, choosing one of five constructions from the rounded
 * plateCase: 1, 2, 0, 3, or any other value. Each construction derives offset lines and outlines
 * from the corner arrays pt_A and pt_B. It pairs those outlines into Cut objects and collects them
 * in cuts0 and cuts1, which go to the Tile constructor in that order. Cases 1, 2 and the default
 * also loft each cut pair into a Brep, union the lofts into the MVol and FVol volumes, and rotate
 * the finished tile. Cases 0 and 3 return only the cut outlines, sized by TenonScale0,
 * TenonScale1, numberOfJoints and extend.
 */
using NGonsCore;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RhinoJoint2
{
    public static partial class TileModels
    {
        //tiles
        public static Tile AB_TenonMortise(double plateCase = 0, double extend = 0, double numberOfJoints = 1, double TenonScale0 = 0, double TenonScale1 = 0, double ZScale = 0, double divisionDistance = 0)
        {
            // pt_B and pt_C both start from Rec10, and pt_C gets its own values only when a branch
            // reassigns it to a translated result. pt_A (Rec11) is never reassigned, so every
            // offset below is measured against the same starting corners.
            Point3d[] pt_A = Rec11;
            Point3d[] pt_B = Rec10;
            Point3d[] pt_C = Rec10;

            // cuts0 gathers the cuts for the first part and cuts1 those for the second. In the
            // branches that build volumes, lofts of cuts0 become MVol and lofts of cuts1 become
            // FVol.
            List<Cut> cuts0 = new List<Cut>();
            List<Cut> cuts1 = new List<Cut>();

            //A
            if (Math.Round(plateCase) == 1)
            {
                // Branches are chosen on Math.Round(plateCase), which rounds halves to the even
                // number: 1.4 gives 1, 1.5 and 2.5 give 2, 0.5 gives 0. sc_system stretches only Z
                // about the world XY plane by 1 + ZScale, so ZScale 0 leaves heights alone and
                // ZScale 0.2 makes them 1.2 times as tall.
                Transform sc_system = Transform.Scale(Plane.WorldXY, 1, 1, 1 + ZScale);

                // A1B1 runs from the first A corner to the first B corner. Moving pt_C by a
                // quarter of it places the C corners a quarter of that distance beyond pt_B, which
                // gives the end slab its thickness.
                Vector3d A1B1 = pt_B[0] - pt_A[0];
                pt_C = pt_C.XForm(Transform.Translation(A1B1 * 0.25));

                // extVec points from B back toward A, scaled by extend, and moves pt_B and pt_C
                // together. Extend 0 leaves them in place; extend 0.5 moves pt_B[0] halfway to
                // pt_A[0], and the C corners keep their quarter-step lead.
                Vector3d extVec = (pt_A[0] - pt_B[0]) * extend;
                pt_B = pt_B.XForm(Transform.Translation(extVec));
                pt_C = pt_C.XForm(Transform.Translation(extVec));

                // pl_lft and pl_rgt are closed four-corner outlines on the two long sides, each
                // spanning from the B corners to the C corners.
                Polyline pl_lft = new Polyline(new List<Point3d> { pt_B[0], pt_C[0], pt_C[1], pt_B[1], pt_B[0] });
                Polyline pl_rgt = new Polyline(new List<Point3d> { pt_B[3], pt_C[3], pt_C[2], pt_B[2], pt_B[3] });
                // The tweens at 0.55 and 0.45 are taken between the left and right outlines. If
                // tweenPolylines interpolates linearly, the first slab runs from the left to 55%
                // of the way and the second from the right back to 45%. The two then overlap in
                // the middle 10%, so their lofts can be unioned into one volume.
                Polyline pl_pn = pl_lft.tweenPolylines(pl_rgt, 0.55);
                Polyline pl_pn_flip = pl_rgt.Duplicate().Flip();
                Polyline pl_pn_flip_60 = pl_lft.tweenPolylines(pl_rgt, 0.45).Flip();
                // Reverse changes point order in place, so the profiles used by the two cuts below
                // already have their final orientation when they are paired.
                pl_lft.Reverse();
                pl_pn.Reverse();
                pl_pn_flip.Reverse();
                pl_pn_flip_60.Reverse();

                // Each Cut pairs a lower and an upper outline. Only the outer outline of each pair
                // is stretched by sc_system, while the inner tweened outline keeps its original
                // height.
                cuts0.Add(new Cut(-1, pl_lft.XForm(sc_system), pl_pn, CutType.Mill, false, false, 0, true, false, false, false, false));
                cuts0.Add(new Cut(-1, pl_pn_flip.XForm(sc_system), pl_pn_flip_60, CutType.Mill, false, false, 0, true, false, false, false, false));

                pt_B = pt_B.XForm(Transform.Translation(new Vector3d(0, -0, 0)));

                // AB_A follows the A edge from corner 3 to corner 2, and AB_B does the same on the
                // shifted B corners. AB_C and AB_D join B to A along sides 2 and 3, so the four
                // lines frame the joint area in plan.
                Line AB_A = new Line(
                    new Point3d(pt_A[3].X, pt_A[3].Y, pt_A[3].Z),
                    new Point3d(pt_A[2].X, pt_A[2].Y, pt_A[2].Z));
                Line AB_B = new Line(
                    new Point3d(pt_B[3].X, pt_B[3].Y, pt_B[3].Z),
                    new Point3d(pt_B[2].X, pt_B[2].Y, pt_B[2].Z));
                Line AB_C = new Line(
                    new Point3d(pt_B[2].X, pt_B[2].Y, pt_B[2].Z),
                    new Point3d(pt_A[2].X, pt_A[2].Y, pt_A[2].Z));
                Line AB_D = new Line(
                    new Point3d(pt_B[3].X, pt_B[3].Y, pt_B[3].Z),
                    new Point3d(pt_A[3].X, pt_A[3].Y, pt_A[3].Z));

                // TenonScale0 is clamped to 0.05..0.4 and sets the tenon inset, while TenonScale1
                // is clamped to 0.1..0.4 and sets the shim depth. The defaults of 0 therefore
                // become 0.05 and 0.1.
                double AB_A_t = MathUtil.Constrain(TenonScale0, 0.05, 0.4);
                double AB_B_t = MathUtil.Constrain(TenonScale1, 0.1, 0.4);
                // AB_B_mult remaps AB_B_t from 0..0.5 onto 0.5..0. For a linear remap, AB_B_t 0.1
                // gives 0.4, so the depths 0.5 - AB_B_mult and 0.5 + AB_B_mult used below equal
                // 0.1 and 0.9, that is AB_B_t and 1 - AB_B_t.
                double AB_B_mult = MathUtil.RemapNumbers(AB_B_t, 0, 0.5, 0.5, 0);

                // These are unit directions of the A edge and of the B-to-A side, each scaled to
                // the clamped tenon inset AB_A_t.
                Vector3d AB_A_v = PointUtil.Unit(AB_A.Direction) * AB_A_t;
                Vector3d AB_C_v = PointUtil.Unit(AB_C.Direction) * AB_A_t;

                // AB_A_2 and AB_B_2 move back against the B-to-A direction by AB_A_t. AB_C_2 moves
                // toward the corner-3 side and AB_D_2 toward the corner-2 side, so both side lines
                // step inward by AB_A_t and narrow the tenon.
                Line AB_A_2 = LineUtil.XForm(AB_A, -AB_C_v * 1);
                Line AB_B_2 = LineUtil.XForm(AB_B, -AB_C_v * 1);
                Line AB_C_2 = LineUtil.XForm(AB_C, -AB_A_v);
                Line AB_D_2 = LineUtil.XForm(AB_D, AB_A_v);

                AB_A = LineUtil.XForm(AB_A, PointUtil.Unit(AB_C_v) * 0);
                AB_C = LineUtil.XForm(AB_C, PointUtil.Unit(AB_A_v) * 0.1);
                AB_D = LineUtil.XForm(AB_D, -PointUtil.Unit(AB_A_v) * 0.1);

                //tenon
                Polyline AB_Ten_A = new Polyline(
                    new List<Point3d> {
                        LineUtil.LineLine(AB_A, AB_D),
                        LineUtil.LineLine(AB_A_2, AB_D_2),
                        LineUtil.LineLine(AB_D_2, AB_B_2),
                        LineUtil.LineLine(AB_D, AB_B_2),
                        LineUtil.LineLine(AB_A, AB_D),
                    });

                // Mirroring in the world YZ plane negates X. This produces the opposite side of
                // the joint from geometry built on one side only.
                Transform AB_Ten_mirror = Transform.Mirror(Plane.WorldYZ);
                // AB_Ten_B keeps three corners from one side and adds their mirror images in
                // reverse order, giving an open six-point profile across both sides.
                Polyline AB_Ten_B = new Polyline(
                    new List<Point3d> {
                        LineUtil.LineLine(AB_A, AB_D),
                        LineUtil.LineLine(AB_A_2, AB_D_2),
                        LineUtil.LineLine(AB_D_2, AB_B),
                        LineUtil.LineLine(AB_D_2, AB_B).XForm(AB_Ten_mirror),
                        LineUtil.LineLine(AB_A_2, AB_D_2).XForm(AB_Ten_mirror),
                        LineUtil.LineLine(AB_A, AB_D).XForm(AB_Ten_mirror),
                    });

                // Four copies of the profile sit at depths 0, -0.51, -1 and -0.49; the last two
                // are flipped. Read as pairs, these form two slabs that overlap by 0.02 around
                // mid-depth.
                List<Polyline> AB_shims = new List<Polyline> { AB_Ten_B, AB_Ten_B.Translate(new Vector3d(0, 0, -0.51)),
                                    AB_Ten_B.Translate(new Vector3d(0, 0, -1)).Flip(), AB_Ten_B.Translate(new Vector3d(0, 0, -0.49)).Flip() };

                // There is one type code per shim cut, read later at index i / 2. It must keep as
                // many entries as AB_shims has pairs, which is four.
                List<byte[]> AB_junctions_type = new List<byte[]> { new byte[] { 2 }, new byte[] { 2 }, new byte[] { 2 }, new byte[] { 2 } };

                //shim cut lines
                Vector3d AB_A_v_0 = new Vector3d(0, 0, -(0.5 - AB_B_mult));
                // With a linear remap, these drops equal -AB_B_t, -(1 - AB_B_t) and -1, the levels
                // of the stepped housing profile.
                Vector3d AB_A_v_1 = new Vector3d(0, 0, -(0.5 + AB_B_mult));
                Vector3d AB_A_v_2 = new Vector3d(0, 0, -1);

                // AB_house is a six-point stepped profile. It starts at the inner tenon corner,
                // drops to the upper shim level, runs across to the B edge, steps down to the
                // lower level, comes back, and ends at full depth.
                Polyline AB_house = new Polyline(new List<Point3d>{
                    LineUtil.LineLine(AB_A_2, AB_D),
                    LineUtil.LineLine(AB_A_2, AB_D) + AB_A_v_0,
                    LineUtil.LineLine(AB_D, AB_B) + AB_A_v_0,
                    LineUtil.LineLine(AB_D, AB_B) + AB_A_v_1,
                    LineUtil.LineLine(AB_A_2, AB_D) + AB_A_v_1,
                    LineUtil.LineLine(AB_A_2, AB_D) + AB_A_v_2,
                });
                AB_house.Reverse();

                // AB_L is the X of the profile's first point. The copies shift by about -AB_L and
                // -2 * AB_L, placing the profile at mirrored positions, with 0.01 offsets so that
                // neighbouring copies overlap slightly.
                double AB_L = AB_house[0].X;
                List<Polyline> AB_junctions = new List<Polyline> { AB_house, AB_house.Translate(new Vector3d(-AB_L + 0.01, 0, 0)),
                                    AB_house.Translate(new Vector3d(-AB_L * 2, 0, 0)).Flip(), AB_house.Translate(new Vector3d(-AB_L - 0.01, 0, 0)).Flip() };
                // After this, AB_shims holds eight polylines that are read in pairs later.
                // AB_Ten_B and AB_house themselves sit at indices 0 and 4.
                AB_shims.AddRange(AB_junctions);

                // The reversal is in place, so AB_house is turned back to its first order, having
                // already been reversed once above.
                foreach (Polyline P in AB_shims)
                {
                    P.Reverse();
                }

                // AB_floorplate lifts the top outline 0.4 above the slab and drops the bottom one
                // 0.4 below, so the cut passes fully through both faces.
                double AB_floorplate = 0.4;

                // Entries 0 and 1 form the upper pair, running from 0.4 above down to -0.51.
                // Entries 2 and 3 form the lower pair, running from -1.4 up to -0.49. The two
                // pairs overlap between -0.49 and -0.51.
                List<Polyline> AB_junctions_L = new List<Polyline> { AB_Ten_A.Flip().XForm(sc_system).Translate(new Vector3d(0, 0, 0 + AB_floorplate)),
                                                                        AB_Ten_A.Translate(new Vector3d(0, 0, -0.51)).Flip(),
                                                                        AB_Ten_A.Translate(new Vector3d(0, 0, -1 - AB_floorplate)).XForm(sc_system),
                                                                        AB_Ten_A.Translate(new Vector3d(0, 0, -0.49)) };

                // The right side mirrors each left outline in X and flips it, keeping the same
                // pairing by index.
                List<Polyline> AB_junctions_R = new List<Polyline> { AB_junctions_L[0].XForm(AB_Ten_mirror).Flip(),
                                                                     AB_junctions_L[1].XForm(AB_Ten_mirror).Flip(),
                                                                     AB_junctions_L[2].XForm(AB_Ten_mirror).Flip(),
                                                                     AB_junctions_L[3].XForm(AB_Ten_mirror).Flip()
                };

                // T_tenon6_L uses the inner side line AB_A_2 and the widened AB_C and AB_D, giving
                // the region beside the tenon that is cleared.
                Polyline T_tenon6_L = new Polyline(new List<Point3d>{
                    LineUtil.LineLine(AB_A_2, AB_D),
                    LineUtil.LineLine(AB_D, AB_B_2),
                    LineUtil.LineLine(AB_C, AB_B_2),
                    LineUtil.LineLine(AB_A_2, AB_C),
                    LineUtil.LineLine(AB_A_2, AB_D)
                    });

                // Its copies sit at -AB_B_t (upper layer), -1.4 (below the plate) and -(1 -
                // AB_B_t) (lower layer). The removed material therefore stops at the shim levels
                // and leaves the middle band.
                Polyline T_tenon6_L_FP = T_tenon6_L.Translate(new Vector3d(0, 0, -(0.5 - AB_B_mult)));
                Polyline T_tenon6_L_FP_P1 = T_tenon6_L.Translate(new Vector3d(0, 0, -1 - AB_floorplate)).Flip();
                Polyline T_tenon6_L_FP_P2 = T_tenon6_L.Translate(new Vector3d(0, 0, -(0.5 + AB_B_mult))).Flip();
                // T_tenon6_L is raised only after the copies above are taken, so those copies
                // still use the unraised height.
                T_tenon6_L = T_tenon6_L.Translate(new Vector3d(0, 0, 0 + AB_floorplate));

                // Both loops step by two and read i + 1, so each junction list must hold an even
                // count; here each holds four.
                for (int i = 0; i < AB_junctions_L.Count; i += 2)
                    cuts0.Add(new Cut(-1, AB_junctions_L[i], AB_junctions_L[i + 1], CutType.Mill, false, false, 0, true, false, false, false, false));
                for (int i = 0; i < AB_junctions_R.Count; i += 2)
                    cuts0.Add(new Cut(-1, AB_junctions_R[i], AB_junctions_R[i + 1], CutType.Mill, false, false, 0, true, false, false, false, false));

                // These two cuts clear from above the plate down to -AB_B_t and from below the
                // plate up to -(1 - AB_B_t).
                cuts0.Add(new Cut(-1, T_tenon6_L.XForm(sc_system), T_tenon6_L_FP, CutType.Mill, false, false, 0, true, false, false, false, false));
                cuts0.Add(new Cut(-1, T_tenon6_L_FP_P1.XForm(sc_system), T_tenon6_L_FP_P2, CutType.Mill, false, false, 0, true, false, false, false, false));

                //B mortice lines
                Polyline AB_mort_inner = new Polyline(
                    new List<Point3d> {
                        LineUtil.LineLine(AB_A_2, AB_D_2),
                        LineUtil.LineLine(AB_C_2, AB_A_2),
                        LineUtil.LineLine(AB_C_2, AB_A_2) + new Vector3d(0, 0, -1),
                        LineUtil.LineLine(AB_A_2, AB_D_2) + new Vector3d(0, 0, -1),
                        LineUtil.LineLine(AB_A_2, AB_D_2),
                    });

                // The inner outline spans from the inset A line AB_A_2, and the outer one from the
                // A edge AB_A, between AB_D_2 and AB_C_2, each a full unit deep. Lofted together
                // they form the mortise slot.
                Polyline AB_mort_outer = new Polyline(
                    new List<Point3d> {
                        LineUtil.LineLine(AB_A, AB_D_2),
                        LineUtil.LineLine(AB_C_2, AB_A),
                        LineUtil.LineLine(AB_C_2, AB_A) + new Vector3d(0, 0, -1),
                        LineUtil.LineLine(AB_A, AB_D_2) + new Vector3d(0, 0, -1),
                        LineUtil.LineLine(AB_A, AB_D_2),
                    });

                // The face outline lies on the side of the tenon between the outer and inset
                // corners and spans the full depth.
                Polyline AB_mort_face = new Polyline(
                    new List<Point3d> {
                        LineUtil.LineLine(AB_A, AB_D),
                        LineUtil.LineLine(AB_A_2, AB_D_2),
                        LineUtil.LineLine(AB_A_2, AB_D_2) + new Vector3d(0, 0, -1),
                        LineUtil.LineLine(AB_A, AB_D) + new Vector3d(0, 0, -1),
                        LineUtil.LineLine(AB_A, AB_D),
                    });

                // The face is offset along the normal formed by its first two segments (their
                // cross product) by AB_A_t. Reversing its point order would flip the side it
                // offsets toward.
                Polyline AB_mort_face_offset = AB_mort_face.Translate(PointUtil.Unit(Vector3d.CrossProduct(AB_mort_face.SegmentAt(0).Direction, AB_mort_face.SegmentAt(1).Direction)) * AB_A_t * 1);
                Polyline AB_mort_face_mir = AB_mort_face.XForm(AB_Ten_mirror).Flip();
                Polyline AB_mort_face_offset_mir = AB_mort_face_offset.XForm(AB_Ten_mirror).Flip();

                // Every mortise outline is stretched by sc_system, so the mortise keeps the same
                // height as the scaled tenon.
                cuts1.Add(new Cut(-1, AB_mort_inner.XForm(sc_system), AB_mort_outer.XForm(sc_system), CutType.Mill, false, false, 0, true, false, false, false, false));
                cuts1.Add(new Cut(-1, AB_mort_face.XForm(sc_system), AB_mort_face_offset.XForm(sc_system), CutType.Mill, false, false, 0, true, false, false, false, false));
                // The face cut and its mirror each get the inner mortise outline through
                // SetBinary, with 1 on the first and 0 on the mirrored one.
                cuts1.Last().SetBinary(AB_mort_inner.XForm(sc_system), 1);
                cuts1.Add(new Cut(-1, AB_mort_face_mir.XForm(sc_system), AB_mort_face_offset_mir.XForm(sc_system), CutType.Mill, false, false, 0, true, false, false, false, false));
                cuts1.Last().SetBinary(AB_mort_inner.XForm(sc_system), 0);

                //C SHIM CUT LINES
                Polyline AB_shim_A = new Polyline(
                    new List<Point3d> {
                        LineUtil.LineLine(AB_A_2, AB_D_2) + new Vector3d(0, 0, -AB_B_t),
                        LineUtil.LineLine(AB_C_2, AB_A_2) + new Vector3d(0, 0, -AB_B_t),
                        LineUtil.LineLine(AB_C_2, AB_A_2) + new Vector3d(0, 0, -1 + AB_B_t),
                        LineUtil.LineLine(AB_A_2, AB_D_2) + new Vector3d(0, 0, -1 + AB_B_t),
                        LineUtil.LineLine(AB_A_2, AB_D_2) + new Vector3d(0, 0, -AB_B_t),
                    });

                // The same shim outline is built on the B edge, so tweening between AB_shim_A and
                // AB_shim_B moves it along the joint.
                Polyline AB_shim_B = new Polyline(
                    new List<Point3d> {
                        LineUtil.LineLine(AB_B, AB_D_2) + new Vector3d(0, 0, -AB_B_t),
                        LineUtil.LineLine(AB_C_2, AB_B) + new Vector3d(0, 0, -AB_B_t),
                        LineUtil.LineLine(AB_C_2, AB_B) + new Vector3d(0, 0, -1 + AB_B_t),
                        LineUtil.LineLine(AB_B, AB_D_2) + new Vector3d(0, 0, -1 + AB_B_t),
                        LineUtil.LineLine(AB_B, AB_D_2) + new Vector3d(0, 0, -AB_B_t),
                    });

                // The 0.55 and 0.45 tweens split the shim into two pieces that overlap between 45%
                // and 55%. The 1.0 tween reproduces the B-side outline.
                Polyline AB_shim_55 = AB_shim_A.tweenPolylines(AB_shim_B, 0.55);
                Polyline AB_shim_100 = AB_shim_A.tweenPolylines(AB_shim_B, 1);
                Polyline AB_shim_45 = AB_shim_A.tweenPolylines(AB_shim_B, 0.45);
                AB_shim_100.Reverse();
                AB_shim_45.Reverse();

                // Only an exact zero extend produces the two split shim cuts. Any other value,
                // even a tiny one, gives a single shim cut from B to A.
                if (extend == 0)
                {
                    cuts1.Add(new Cut(-1, AB_shim_55, AB_shim_A, CutType.OpenCut, false, true, 0, true, false, false, false, false) { notches = true, notchesTypes = new List<byte[]> { new byte[] { 3 } } });
                    cuts1.Add(new Cut(-1, AB_shim_45, AB_shim_100, CutType.OpenCut, false, true, 0, true, false, false, false, false) { notches = true, notchesTypes = new List<byte[]> { new byte[] { 3 } } });
                }
                else
                {
                    cuts1.Add(new Cut(-1, AB_shim_B, AB_shim_A, CutType.OpenCut, false, true, 0, true, false, false, false, false) { notches = true, notchesTypes = new List<byte[]> { new byte[] { 3 } } });
                }

                // Lofts are made from cuts0 before it is cleared below. The order matters, because
                // after the clear cuts0 holds only shim cuts and the mill volumes would be lost.
                List<Brep> cuts0S = new List<Brep>(cuts0.Count);
                List<Brep> cuts1S = new List<Brep>(cuts1.Count);

                for (int i = 0; i < cuts0.Count; i++)
                {
                    // Each Cut is indexed as [0] and [1] for its two outlines, and the loft is
                    // made between them.
                    cuts0S.Add(BrepUtil.Loft(cuts0[i][0], cuts0[i][1], true));
                }

                //adding shim cuts
                cuts0.Clear();
                // cuts0 is rebuilt as four shim OpenCuts from the eight AB_shims entries, each
                // pairing i + 1 with i. For i = 6, the type comes from AB_junctions_type[3].
                for (int i = 0; i < AB_shims.Count; i += 2)
                    cuts0.Add(new Cut(-1, AB_shims[i + 1], AB_shims[i], CutType.OpenCut, false, true, 0, true, false, false, false, false) { notchesTypes = new List<byte[]> { AB_junctions_type[(int)(i * 0.5)] } });
                // The cuts1 lofts include the shim cuts added above, so FVol contains the shim
                // volumes while MVol does not.
                for (int i = 0; i < cuts1.Count; i++)
                    cuts1S.Add(BrepUtil.Loft(cuts1[i][0], cuts1[i][1], true));

                // Only the first Brep returned by each union is kept as the volume.
                Brep cuts0F = BrepUtil.BooleanUnion(cuts0S)[0];
                Brep cuts1F = BrepUtil.BooleanUnion(cuts1S)[0];

                // The tile receives the shim cuts as its first array, while MVol comes from the
                // mill lofts computed earlier.
                Tile t = new Tile("AB_TenonMortise", cuts0.ToArray(), cuts1.ToArray(), -1);
                t.MVol = new[] { cuts0F };
                t.FVol = new[] { cuts1F };

                // The tile is turned -90 degrees about the world X axis through the origin.
                t.Transform(Transform.Rotation(-0.5 * Math.PI, Vector3d.XAxis, Point3d.Origin));

                return t;
            }
            //B
            else if (Math.Round(plateCase) == 2)
            {
                // This branch sets up the same Z stretch, quarter-step C corners and extend shift
                // as plateCase 1.
                Transform sc_system = Transform.Scale(Plane.WorldXY, 1, 1, 1 + ZScale);

                Vector3d A1B1 = pt_B[0] - pt_A[0];
                pt_C = pt_C.XForm(Transform.Translation(A1B1 * 0.25));

                Vector3d extVec = (pt_A[0] - pt_B[0]) * extend;
                pt_B = pt_B.XForm(Transform.Translation(extVec));
                pt_C = pt_C.XForm(Transform.Translation(extVec));

                // Each outline is built open from four corners and closed with PolylineUtil.Close,
                // here in B, B, C, C order.
                Polyline pl_lft = new Polyline(new List<Point3d> { pt_B[0], pt_B[1], pt_C[1], pt_C[0] });
                PolylineUtil.Close(pl_lft);
                Polyline pl_rgt = new Polyline(new List<Point3d> { pt_B[3], pt_B[2], pt_C[2], pt_C[3] });
                PolylineUtil.Close(pl_rgt);
                // pl_lft is replaced by the tween 75% of the way from the right outline toward the
                // left one. The cut below therefore spans from that point to the right outline,
                // not the full width.
                pl_lft = pl_rgt.tweenPolylines(pl_lft, 0.75);

                // Transforms compose right to left, so the X doubling applies before the Z
                // stretch. Both scale about the world XY plane and commute, so ZScale 0.2 gives
                // factors (2, 1, 1.2).
                Transform sc_system_far_scale = Transform.Scale(Plane.WorldXY, 2, 1, 1);
                Transform SpaceReduction_90 = sc_system * sc_system_far_scale;

                // This cut alone is given weight 10. Cuts left at weight 0 are raised to 1 at the
                // end of this branch.
                cuts0.Add(new Cut(-1, pl_lft.XForm(SpaceReduction_90).Flip(), pl_rgt.XForm(SpaceReduction_90).Flip(), CutType.Cut, false, false, 0, true, false, false, false, false) { weight = 10 });

                pt_B = pt_B.XForm(Transform.Translation(new Vector3d(0, -0, 0)));

                Line AB_A = new Line(
                    new Point3d(pt_A[3].X, pt_A[3].Y, pt_A[3].Z),
                    new Point3d(pt_A[2].X, pt_A[2].Y, pt_A[2].Z));
                Line AB_B = new Line(
                    new Point3d(pt_B[3].X, pt_B[3].Y, pt_B[3].Z),
                    new Point3d(pt_B[2].X, pt_B[2].Y, pt_B[2].Z));
                Line AB_C = new Line(
                    new Point3d(pt_B[2].X, pt_B[2].Y, pt_B[2].Z),
                    new Point3d(pt_A[2].X, pt_A[2].Y, pt_A[2].Z));
                Line AB_D = new Line(
                    new Point3d(pt_B[3].X, pt_B[3].Y, pt_B[3].Z),
                    new Point3d(pt_A[3].X, pt_A[3].Y, pt_A[3].Z));

                // The clamping and depth remap match plateCase 1.
                double AB_A_t = MathUtil.Constrain(TenonScale0, 0.05, 0.4);
                double AB_B_t = MathUtil.Constrain(TenonScale1, 0.1, 0.4);
                double AB_B_mult = MathUtil.RemapNumbers(AB_B_t, 0, 0.5, 0.5, 0);

                Vector3d AB_A_v = PointUtil.Unit(AB_A.Direction) * AB_A_t;
                Vector3d AB_C_v = PointUtil.Unit(AB_C.Direction) * AB_A_t;

                Line AB_A_2 = LineUtil.XForm(AB_A, -AB_C_v * 1);
                Line AB_B_2 = LineUtil.XForm(AB_B, -AB_C_v * 1);
                // The side lines step in by 1.3 times AB_A_t here, not 1.0, so the mortise side
                // lines sit farther in than AB_A_2 and AB_B_2 do.
                Line AB_C_2 = LineUtil.XForm(AB_C, -AB_A_v * 1.3);
                Line AB_D_2 = LineUtil.XForm(AB_D, AB_A_v * 1.3);

                // The outer side lines are widened by only 0.01 each in this branch.
                AB_C = LineUtil.XForm(AB_C, PointUtil.Unit(AB_A_v) * 0.01);
                AB_D = LineUtil.XForm(AB_D, -PointUtil.Unit(AB_A_v) * 0.01);

                //tenon
                Polyline AB_tenon_end = new Polyline(
                    new List<Point3d> {
                        LineUtil.LineLine(AB_A, AB_D),
                        LineUtil.LineLine(AB_A_2, AB_D_2),
                        LineUtil.LineLine(AB_A_2, AB_D_2) + new Vector3d(0,0,-1),
                        LineUtil.LineLine(AB_A, AB_D) + new Vector3d(0,0,-1),
                        LineUtil.LineLine(AB_A, AB_D),
                    });
                // PolylineUtil.Extend is applied at indices 0 and 2 with 1.5 in different argument
                // slots. The result is then stretched by sc_system, so the offset normal below is
                // taken from the stretched shape.
                AB_tenon_end = PolylineUtil.Extend(AB_tenon_end, 0, 0, 0, 1.5, 0);
                AB_tenon_end = PolylineUtil.Extend(AB_tenon_end, 2, 0, 0, 0, 1.5);
                AB_tenon_end = AB_tenon_end.XForm(sc_system);

                // The end outline is offset 0.4 against the normal of its first two segments to
                // give the thickness of the end cut.
                Polyline AB_tenon_end_offset = AB_tenon_end.Translate(-VectorUtil.UnitVector(Vector3d.CrossProduct(AB_tenon_end.SegmentAt(0).Direction, AB_tenon_end.SegmentAt(1).Direction)) * 0.4);

                // The side outline runs along AB_D_2 from the inset A line to the inset B line, a
                // full unit deep.
                Polyline AB_tenon_side = new Polyline(
                    new List<Point3d> {
                        LineUtil.LineLine(AB_A_2, AB_D_2),
                        LineUtil.LineLine(AB_D_2, AB_B_2),
                        LineUtil.LineLine(AB_D_2, AB_B_2) + new Vector3d(0,0,-1),
                        LineUtil.LineLine(AB_A_2, AB_D_2) + new Vector3d(0,0,-1),
                        LineUtil.LineLine(AB_A_2, AB_D_2),
                    });
                AB_tenon_side = AB_tenon_side.XForm(sc_system);

                Polyline AB_tenon_side_offset = AB_tenon_side.Translate(-VectorUtil.UnitVector(Vector3d.CrossProduct(AB_tenon_side.SegmentAt(0).Direction, AB_tenon_side.SegmentAt(1).Direction)) * 0.4);

                // The order end, end offset, side, side offset is relied on by index in the four
                // cuts below.
                List<Polyline> AB_tenon_plines = new List<Polyline> { AB_tenon_end, AB_tenon_end_offset, AB_tenon_side, AB_tenon_side_offset };

                Transform AB_Ten_mirror = Transform.Mirror(Plane.WorldYZ);

                // The unmirrored cuts flip both outlines. The mirrored ones below skip the flip,
                // because mirroring already reverses their handedness.
                cuts0.Add(new Cut(-1, AB_tenon_plines[0].Flip(), AB_tenon_plines[1].Flip(), CutType.Mill, true, false, 0, true, false, false, false, false));
                cuts0.Add(new Cut(-1, AB_tenon_plines[2].Flip(), AB_tenon_plines[3].Flip(), CutType.Mill, true, false, 0, true, false, false, true, false));

                // XForm on the list returns an array of mirrored copies; AB_tenon_plines itself is
                // not changed.
                Polyline[] AB_tenon_plines_mir = AB_tenon_plines.XForm(AB_Ten_mirror);

                cuts0.Add(new Cut(-1, AB_tenon_plines_mir[0], AB_tenon_plines_mir[1], CutType.Mill, true, false, 0, true, false, false, false, false));
                // The mirrored side outlines are passed through ShiftPline(1) before pairing. The
                // side cuts also differ from the end cuts by one flag in the Cut arguments.
                cuts0.Add(new Cut(-1, AB_tenon_plines_mir[2].ShiftPline(1), AB_tenon_plines_mir[3].ShiftPline(1), CutType.Mill, true, false, 0, true, false, false, true, false));

                // RS_ment is the area beside the tenon, bounded by AB_A_2, the widened AB_C and
                // AB_D, and the inset B line AB_B_2.
                Polyline RS_ment = new Polyline(
                    new List<Point3d> {
                        LineUtil.LineLine(AB_A_2, AB_D),
                        LineUtil.LineLine(AB_D, AB_B_2),
                        LineUtil.LineLine(AB_C, AB_B_2),
                        LineUtil.LineLine(AB_A_2, AB_C),
                        LineUtil.LineLine(AB_A_2, AB_D),
                    });

                // Copies sit at -AB_B_t, -1 and -(1 - AB_B_t), which are the upper and lower
                // limits of the removed layers.
                Polyline RS_ment_top = RS_ment.Translate(new Vector3d(0, 0, -(0.5 - AB_B_mult)));
                Polyline RS_ment_mid = RS_ment.Translate(new Vector3d(0, 0, -1));
                Polyline RS_ment_bot = RS_ment.Translate(new Vector3d(0, 0, -(0.5 + AB_B_mult)));
                // Only RS_ment and RS_ment_mid get the Z stretch. All four are then scaled in X by
                // 1 + ZScale, so ZScale here affects width as well.
                Transform RS_ment_Scale = Transform.Scale(Plane.WorldXY, 1 + ZScale, 1, 1);
                RS_ment = RS_ment.XForm(sc_system); RS_ment_mid = RS_ment_mid.XForm(sc_system);
                RS_ment.Transform(RS_ment_Scale); RS_ment_top.Transform(RS_ment_Scale);
                RS_ment_mid.Transform(RS_ment_Scale); RS_ment_bot.Transform(RS_ment_Scale);

                // Inov1 and Inov2 are the two end faces of the upper layer, between RS_ment and
                // its copy at -AB_B_t. Inov3 and Inov4 are the matching ends of the lower layer.
                Polyline TenonFlor_Inov1 = new Polyline(
                    new List<Point3d> {
                        RS_ment[0],
                        RS_ment_top[0],
                        RS_ment_top[3],
                        RS_ment[3],
                        RS_ment[0],
                    });

                Polyline TenonFlor_Inov2 = new Polyline(
                    new List<Point3d> {
                        RS_ment[1],
                        RS_ment_top[1],
                        RS_ment_top[2],
                        RS_ment[2],
                        RS_ment[1],
                    });

                Polyline TenonFlor_Inov3 = new Polyline(
                    new List<Point3d> {
                        RS_ment_mid[0],
                        RS_ment_bot[0],
                        RS_ment_bot[3],
                        RS_ment_mid[3],
                        RS_ment_mid[0],
                    });

                Polyline TenonFlor_Inov4 = new Polyline(
                    new List<Point3d> {
                        RS_ment_mid[1],
                        RS_ment_bot[1],
                        RS_ment_bot[2],
                        RS_ment_mid[2],
                        RS_ment_mid[1],
                    });

                // Only the upper pair is reversed, so both layer cuts are lofted with consistent
                // orientation after the flips below.
                TenonFlor_Inov1.Reverse(); TenonFlor_Inov2.Reverse();

                // The upper layer runs from the top down to -AB_B_t, and the lower layer from -1
                // up to -(1 - AB_B_t).
                cuts0.Add(new Cut(-1, TenonFlor_Inov1.Flip(), TenonFlor_Inov2.Flip(), CutType.Mill, true, false, 0, true, false, false, false, false));
                cuts0.Add(new Cut(-1, TenonFlor_Inov3.Flip(), TenonFlor_Inov4.Flip(), CutType.Mill, true, false, 0, true, false, false, false, false));

                //mortise
                Polyline AB_mort_inner = new Polyline(
                    new List<Point3d> {
                        LineUtil.LineLine(AB_A_2, AB_D_2),
                        LineUtil.LineLine(AB_C_2, AB_A_2),
                        LineUtil.LineLine(AB_C_2, AB_A_2) + new Vector3d(0, 0, -1),
                        LineUtil.LineLine(AB_A_2, AB_D_2) + new Vector3d(0, 0, -1),
                        LineUtil.LineLine(AB_A_2, AB_D_2),
                    });

                // The mortise outlines match plateCase 1 but use the 1.3-times inset side lines.
                Polyline AB_mort_outer = new Polyline(
                    new List<Point3d> {
                        LineUtil.LineLine(AB_A, AB_D_2),
                        LineUtil.LineLine(AB_C_2, AB_A),
                        LineUtil.LineLine(AB_C_2, AB_A) + new Vector3d(0, 0, -1),
                        LineUtil.LineLine(AB_A, AB_D_2) + new Vector3d(0, 0, -1),
                        LineUtil.LineLine(AB_A, AB_D_2),
                    });

                // The face is built with four corners and closed explicitly before being extended
                // at indices 0 and 2 by 0.25.
                Polyline AB_mort_face = new Polyline(
                    new List<Point3d> {
                        LineUtil.LineLine(AB_A, AB_D),
                        LineUtil.LineLine(AB_A_2, AB_D_2),
                        LineUtil.LineLine(AB_A_2, AB_D_2) + new Vector3d(0, 0, -1),
                        LineUtil.LineLine(AB_A, AB_D) + new Vector3d(0, 0, -1),
                    });
                PolylineUtil.Close(AB_mort_face);
                AB_mort_face = PolylineUtil.Extend(AB_mort_face, 0, 0.25, 0, 0, 0);
                AB_mort_face = PolylineUtil.Extend(AB_mort_face, 2, 0, 0.25, 0, 0);

                // The face is offset along its own normal by the tenon inset AB_A_t, the same way
                // as in plateCase 1.
                Polyline AB_mort_face_offset = AB_mort_face.Translate(PointUtil.Unit(Vector3d.CrossProduct(AB_mort_face.SegmentAt(0).Direction, AB_mort_face.SegmentAt(1).Direction)) * AB_A_t * 1);

                // The caps close the two open ends of the face slab: cap A joins corners 1 and 2
                // of the face and its offset, and cap B joins corners 0 and 3.
                Polyline AB_mort_cap_A = new Polyline(
                    new List<Point3d> {
                        AB_mort_face[1],
                        AB_mort_face[2],
                        AB_mort_face_offset[2],
                        AB_mort_face_offset[1],
                        AB_mort_face[1],
                    });

                Polyline AB_mort_cap_B = new Polyline(
                    new List<Point3d> {
                        AB_mort_face[0],
                        AB_mort_face[3],
                        AB_mort_face_offset[3],
                        AB_mort_face_offset[0],
                        AB_mort_face[0],
                    });
                // The caps are reversed and the mirrored copies are flipped, so every piece gets
                // its final orientation before being passed to the five-outline Cut constructor.
                AB_mort_cap_A.Reverse();
                AB_mort_cap_B.Reverse();

                Polyline AB_mort_face_mir = AB_mort_face.XForm(AB_Ten_mirror).Flip();
                Polyline AB_mort_face_offset_mir = AB_mort_face_offset.XForm(AB_Ten_mirror).Flip();
                Polyline AB_mort_cap_A_mir = AB_mort_cap_A.XForm(AB_Ten_mirror).Flip();
                Polyline AB_mort_cap_B_mir = AB_mort_cap_B.XForm(AB_Ten_mirror).Flip();

                // The two face cuts use the longer Cut constructor that takes the face, its
                // offset, both caps and the inner mortise outline.
                cuts1.Add(new Cut(-1, AB_mort_inner, AB_mort_outer, CutType.Mill, true, false, 0, true, false, false, false, false));
                cuts1.Add(new Cut(-1, AB_mort_face, AB_mort_face_offset, AB_mort_cap_A, AB_mort_cap_B, AB_mort_inner, CutType.Mill, true, false, 0, true, false, false, false));
                cuts1.Add(new Cut(-1, AB_mort_face_mir, AB_mort_face_offset_mir, AB_mort_cap_A_mir, AB_mort_cap_B_mir, AB_mort_inner, CutType.Mill, true, false, 0, true, false, false, false));

                // The Z stretch is applied to the three mortise cuts only. The shim cuts added
                // afterwards keep their unstretched heights.
                for (int i = 0; i < cuts1.Count; i++)
                    cuts1[i].Transform(sc_system);

                //shim cut lines
                Polyline AB_shim_A = new Polyline(
                    new List<Point3d> {
                        LineUtil.LineLine(AB_A_2, AB_D_2) + new Vector3d(0, 0, -AB_B_t),
                        LineUtil.LineLine(AB_C_2, AB_A_2) + new Vector3d(0, 0, -AB_B_t),
                        LineUtil.LineLine(AB_C_2, AB_A_2) + new Vector3d(0, 0, -1 + AB_B_t),
                        LineUtil.LineLine(AB_A_2, AB_D_2) + new Vector3d(0, 0, -1 + AB_B_t),
                        LineUtil.LineLine(AB_A_2, AB_D_2) + new Vector3d(0, 0, -AB_B_t),
                    });

                // The shim outlines, trimmed AB_B_t top and bottom, match those in plateCase 1.
                Polyline AB_shim_B = new Polyline(
                    new List<Point3d> {
                        LineUtil.LineLine(AB_B, AB_D_2) + new Vector3d(0, 0, -AB_B_t),
                        LineUtil.LineLine(AB_C_2, AB_B) + new Vector3d(0, 0, -AB_B_t),
                        LineUtil.LineLine(AB_C_2, AB_B) + new Vector3d(0, 0, -1 + AB_B_t),
                        LineUtil.LineLine(AB_B, AB_D_2) + new Vector3d(0, 0, -1 + AB_B_t),
                        LineUtil.LineLine(AB_B, AB_D_2) + new Vector3d(0, 0, -AB_B_t),
                    });

                Polyline AB_shim_55 = AB_shim_A.tweenPolylines(AB_shim_B, 0.55);
                Polyline AB_shim_100 = AB_shim_A.tweenPolylines(AB_shim_B, 1);
                Polyline AB_shim_45 = AB_shim_A.tweenPolylines(AB_shim_B, 0.45);
                AB_shim_100.Reverse();
                AB_shim_45.Reverse();

                // With extend exactly 0, two overlapping Mill shim cuts are added, A to 55% and B
                // back to 45%. Otherwise one cut runs from B to A.
                if (extend == 0)
                {
                    cuts1.Add(new Cut(-1, AB_shim_A, AB_shim_55, CutType.Mill, false, true, 0, true, false, false, false, false));
                    cuts1.Add(new Cut(-1, AB_shim_100, AB_shim_45, CutType.Mill, false, true, 0, true, false, false, false, false));
                }
                else
                {
                    cuts1.Add(new Cut(-1, AB_shim_B, AB_shim_A, CutType.Mill, false, true, 0, true, false, false, false, false));
                }

                // These capacities are only hints. The lists grow past half of each count as
                // needed.
                List<Brep> cuts0S = new List<Brep>((int)(cuts0.Count * 0.5));
                List<Brep> cuts0S_B = new List<Brep>((int)(cuts0.Count * 0.5));
                List<Brep> cuts1S = new List<Brep>((int)(cuts1.Count * 0.5));

                // Each cuts0 pair is lofted once and sorted into one of two groups for a two-step
                // union.
                for (int i = 0; i < cuts0.Count; i++)
                {
                    Brep lofted = BrepUtil.Loft(cuts0[i][0], cuts0[i][1], true);
                    // Indices 1 and 3 are the unmirrored and mirrored end cuts added above. Adding
                    // or reordering cuts0 entries before them changes which lofts are set aside.
                    if (i != 1 && i != 3)
                        cuts0S.Add(lofted);
                    else
                        cuts0S_B.Add(lofted);
                }

                for (int i = 0; i < cuts1.Count; i++)
                    cuts1S.Add(BrepUtil.Loft(cuts1[i][0], cuts1[i][1], true));

                // All other lofts are unioned first. That result is added to the two end-cut lofts
                // and unioned again, and only the first Brep of each union is kept.
                Brep cuts0F = BrepUtil.BooleanUnion(cuts0S)[0];
                cuts0S_B.Add(cuts0F);

                cuts0F = BrepUtil.BooleanUnion(cuts0S_B)[0];
                Brep cuts1F = BrepUtil.BooleanUnion(cuts1S)[0];

                // Coplanar faces are merged using the active Rhino document's absolute tolerance,
                // so this branch reads RhinoDoc.ActiveDoc.
                cuts0F.MergeCoplanarFaces(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                cuts1F.MergeCoplanarFaces(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

                // Any cut still at weight 0 is set to 1, which leaves the end slab cut at 10.
                for (int i = 0; i < cuts0.Count; i++) if (cuts0[i].weight == 0) cuts0[i].weight = 1;
                for (int i = 0; i < cuts1.Count; i++) if (cuts1[i].weight == 0) cuts1[i].weight = 1;

                Tile t = new Tile("AB_TenonMortise", cuts0, cuts1, -1);
                t.MVol = new[] { cuts0F };
                t.FVol = new[] { cuts1F };

                // This tile is turned +90 degrees about the world Z axis instead of about X.
                t.Transform(Transform.Rotation(0.5 * Math.PI, Vector3d.ZAxis, Point3d.Origin));

                return t;
            }
            else if (Math.Round(plateCase) == 0)
            {
                // TenonScale0 is clamped to 0.1..0.9 and pt_B becomes the tween of pt_A toward
                // pt_B at that fraction. If TweenPoints is linear, 0.5 puts pt_B halfway, giving a
                // shorter tenon.
                double AB_t = MathUtil.Constrain(TenonScale0, 0.1, 0.9);
                pt_B = PointUtil.TweenPoints(pt_A, pt_B, AB_t);

                // The joint count is the larger of 1 and numberOfJoints, truncated to an int: 0 or
                // 0.5 give 1, and 2.7 gives 2.
                int AB_count = (int)Math.Max(1, numberOfJoints);

                // The tenon outlines join corners 1, 2 and 0, 3 of the A and shortened B sets,
                // each closed back to its first point.
                Polyline AB_Ten_AB = new Polyline(new[] { pt_A[1], pt_A[2], pt_B[2], pt_B[1], pt_A[1] });
                Polyline AB_Ten_CD = new Polyline(new[] { pt_A[0], pt_A[3], pt_B[3], pt_B[0], pt_A[0] });

                // The tenon outlines are stretched in Z about the plane at z = -0.5 by 1 + extend,
                // so extend 0.2 makes them 1.2 times as tall around that level.
                Plane AB_converted = new Plane(new Point3d(0, 0, -0.5), Vector3d.XAxis, Vector3d.YAxis);
                AB_Ten_CD.Transform(Transform.Scale(AB_converted, 1, 1, 1 + extend));
                AB_Ten_AB.Transform(Transform.Scale(AB_converted, 1, 1, 1 + extend));

                // The mortise outlines use the other corner pairs, 0, 1 and 3, 2, with extend not
                // applied.
                Polyline AB_Mort_AB = new Polyline(new[] { pt_A[0], pt_A[1], pt_B[1], pt_B[0], pt_A[0] });
                Polyline AB_Mort_CD = new Polyline(new[] { pt_A[3], pt_A[2], pt_B[2], pt_B[3], pt_A[3] });

                //CUTS

                Cut cl_sup = new Cut(-1, AB_Ten_CD, AB_Ten_AB, CutType.Cut, false, false, 0, false, true, true, false, false);
                // cl_sup and cl_inf differ in the boolean flags of the Cut constructor, the tenon
                // cut and mortise cut swapping two of them.
                Cut cl_inf = new Cut(-1, AB_Mort_AB, AB_Mort_CD, CutType.Cut, false, false, 0, true, false, true, false, false);

                // Repeated joints are spread in Y about the plane at y = -0.5.
                Plane AB_converted_2 = new Plane(new Point3d(0, -0.5, 0), Vector3d.XAxis, Vector3d.YAxis);
                // TenonScale1 is clamped to 0.001..0.4 as the margin at each end of the row of
                // joints.
                double AB_t2 = MathUtil.Constrain(TenonScale1, 0.001, 0.4);
                double AB_sos = 1d / AB_count;
                // Worked example: count 1, AB_t 0.5 and AB_t2 0.1 give AB_sos 1 and AB_sods 0.1 -
                // 1 * 0.5 = -0.4.
                double AB_sods = AB_t2 - AB_sos * (1 - AB_t);
                // The translation runs first and the scale second. A Y value becomes -0.5 + (y + j
                // + 0.5) / count, so with count 2, j = 0 fills -0.5..0 and j = 1 fills 0..0.5.
                for (int j = 0; j < AB_count; j++)
                {
                    Transform AB_tx = Transform.Translation(new Vector3d(0, j, 0));
                    Transform AB_sc = Transform.Scale(AB_converted_2, 1, AB_sos, 1);
                    Transform AB_mod = AB_sc * AB_tx;

                    // Each joint gets its own transformed copy of the two template cuts, appended
                    // in the same order to cuts1 and cuts0.
                    cuts1.Add(cl_inf.XForm(AB_mod));
                    cuts0.Add(cl_sup.XForm(AB_mod));
                }
                // The list starts empty in this branch, so indices 0..count-1 are exactly the
                // copies added above. All of them shift in Y by AB_sods.
                for (int j = 0; j < AB_count; j++)
                {
                    Transform AB_sc_f = Transform.Translation(new Vector3d(0, AB_sods, 0));
                    cuts1[j].Transform(AB_sc_f);
                    cuts0[j].Transform(AB_sc_f);
                }
                for (int j = 0; j < AB_count; j++)
                {
                    // Each copy is then scaled in Y about y = AB_t2 - 0.5 by 1 - 2 * AB_t2. With
                    // AB_t2 0.1 that is a factor of 0.8 about y = -0.4.
                    Transform AB_sc_Cent = Transform.Scale(Plane.WorldXY.ChangeOrigin(new Point3d(0, AB_t2 - 0.5, 0)), 1, 1 - (AB_t2 * 2), 1);
                    cuts1[j].Transform(AB_sc_Cent);
                    cuts0[j].Transform(AB_sc_Cent);
                }

                // AB_sod equals AB_t3 * (1 - (1 - AB_t) / count). With AB_t3 0.8, AB_t 0.5 and
                // count 1 it is 0.4, so the next scale factor is 0.8 / 0.4 = 2.
                double AB_t3 = 1d - AB_t2 * 2;
                double AB_sod = AB_t3 - AB_t3 / AB_count * (1 - AB_t);
                for (int j = 0; j < AB_count; j++)
                {
                    // This scale uses the same origin as the previous one, and the factors
                    // multiply. In the example the overall Y factor is 0.8 * 2 = 1.6.
                    Transform AB_sc_Cent = Transform.Scale(Plane.WorldXY.ChangeOrigin(new Point3d(0, AB_t2 - 0.5, 0)), 1, AB_t3 / AB_sod, 1);
                    cuts1[j].Transform(AB_sc_Cent);
                    cuts0[j].Transform(AB_sc_Cent);
                }

                // This tile gets no MVol, no FVol and no rotation.
                Tile t = new Tile("AB_TenonMortise", cuts0, cuts1, -1);
                return t;
            }
            else if (Math.Round(plateCase) == 3)
            {
                // AB runs along corner 1 and DC along corner 2, each from the A set to the B set.
                Line AB = new Line(pt_A[1], pt_B[1]);
                Line DC = new Line(pt_A[2], pt_B[2]);

                // The cast applies to Math.Max before the multiply, so numberOfJoints 1 gives 5
                // points, 2 gives 9 and 2.9 also gives 9.
                int AB_joints = (int)Math.Max(numberOfJoints, 1) * 4 + 1;
                // Both edges are divided with the same count, so points at equal indices face each
                // other across the joint.
                Point3d[] AB_Tenon = AB.InterpolateLine(AB_joints - 1, true);
                Point3d[] AB_CD_Tenon = DC.InterpolateLine(AB_joints - 1, true);

                // A scale of zero or less (the default 0) leaves the points unscaled instead of
                // dividing by zero.
                double AB_scale = TenonScale1 > 0 ? TenonScale1 : 1;
                // The sideways shift is TenonScale0 divided by the scale, so the same
                // TenonScale0 moves the points further when the scale is smaller.
                Vector3d AB_dif = -Vector3d.YAxis * TenonScale0 * 1 / AB_scale;

                // The first and last points are skipped, so the joint ends stay on the original
                // corners and only interior points shift.
                for (int j = 1; j < AB_Tenon.Length - 1; j++)
                {
                    AB_Tenon[j] += AB_dif;
                    AB_CD_Tenon[j] += AB_dif;
                }

                // Scales the interior points about each line's midpoint by the scale.
                Transform AB_tx_75_tenon = Transform.Scale(AB.Mid(), AB_scale);
                Transform AB_tx_75_m = Transform.Scale(DC.Mid(), AB_scale);

                // The endpoints are again left out, so they keep their positions while the
                // interior points are scaled toward or away from the midpoints.
                for (int j = 1; j < AB_Tenon.Length - 1; j++)
                {
                    AB_Tenon[j].Transform(AB_tx_75_tenon);
                    AB_CD_Tenon[j].Transform(AB_tx_75_m);
                }

                // There is one entry per tenon segment in each list, and the four lists stay
                // aligned by index.
                List<Polyline> AB_Tenon_L = new List<Polyline>();
                List<Polyline> AB_Tenon_R = new List<Polyline>();
                List<Polyline> AB_Mort_L = new List<Polyline>();
                List<Polyline> AB_Mort_R = new List<Polyline>();

                //tenon

                for (int i = 1; i < AB_Tenon.Length - 1; i += 4)
                {
                    // Starting at 1 and stepping 4, each quad takes points i and i + 1 from both
                    // edges, so every fourth span becomes a tenon. With 5 points only i = 1 is
                    // used.
                    Polyline AB_part = new Polyline(
                    new List<Point3d> {
                        AB_Tenon[i],
                        AB_Tenon[i + 1],
                        AB_CD_Tenon[i + 1],
                        AB_CD_Tenon[i],
                    });
                    PolylineUtil.Close(AB_part);
                    // The opposite outline is the same quad moved one unit along -X, giving the
                    // far face of the cut.
                    Polyline AB_part_opp = AB_part.Translate(-Vector3d.XAxis);

                    AB_Tenon_L.Add(AB_part);
                    AB_Tenon_R.Add(AB_part_opp);

                    // The mortise outlines are the tenon quads turned 90 degrees about the world Y
                    // axis through the origin.
                    AB_Mort_L.Add(AB_part.XForm(Transform.Rotation(0.5 * Math.PI, Vector3d.YAxis, Point3d.Origin)));
                    AB_Mort_R.Add(AB_part_opp.XForm(Transform.Rotation(0.5 * Math.PI, Vector3d.YAxis, Point3d.Origin)));
                }

                // Each tenon Cut and mortise Cut at the same index come from the same quad and
                // differ only in their flags.
                for (int i = 0; i < AB_Tenon_L.Count; i++)
                {
                    Cut AB_a = new Cut(-1, AB_Tenon_L[i], AB_Tenon_R[i], CutType.Cut, false, false, 0, false, true, true, false, false);
                    Cut AB_b = new Cut(-1, AB_Mort_L[i], AB_Mort_R[i], CutType.Cut, false, false, 0, true, false, true, false, false);

                    cuts0.Add(AB_a);
                    cuts1.Add(AB_b);
                }

                // This tile also gets no MVol, no FVol and no rotation.
                Tile t = new Tile("AB_TenonMortise", cuts0, cuts1, -1);
                return t;
            }
            else
            {
                // The final branch handles any other rounded plateCase, such as 4 or -1. Its setup
                // matches plateCase 1.
                Transform sc_system = Transform.Scale(Plane.WorldXY, 1, 1, 1 + ZScale);

                Vector3d A1B1 = pt_B[0] - pt_A[0];
                pt_C = pt_C.XForm(Transform.Translation(A1B1 * 0.25));

                // As in plateCase 1, extend moves the B and C corners toward A.
                Vector3d extVec = (pt_A[0] - pt_B[0]) * extend;
                pt_B = pt_B.XForm(Transform.Translation(extVec));
                pt_C = pt_C.XForm(Transform.Translation(extVec));

                // The two end slabs overlap between 45% and 55%, the same as in plateCase 1.
                Polyline pl_lft = new Polyline(new List<Point3d> { pt_B[0], pt_C[0], pt_C[1], pt_B[1], pt_B[0] });
                Polyline pl_rgt = new Polyline(new List<Point3d> { pt_B[3], pt_C[3], pt_C[2], pt_B[2], pt_B[3] });
                Polyline pl_pn = pl_lft.tweenPolylines(pl_rgt, 0.55);
                Polyline pl_pn_flip = pl_rgt.Duplicate().Flip();
                Polyline pl_pn_flip_60 = pl_lft.tweenPolylines(pl_rgt, 0.45).Flip();
                pl_lft.Reverse();
                pl_pn.Reverse();
                pl_pn_flip.Reverse();
                pl_pn_flip_60.Reverse();

                // Only the outer outline of each end cut gets the Z stretch.
                cuts0.Add(new Cut(-1, pl_lft.XForm(sc_system), pl_pn, CutType.Mill, false, false, 0, true, false, false, false, false));
                cuts0.Add(new Cut(-1, pl_pn_flip.XForm(sc_system), pl_pn_flip_60, CutType.Mill, false, false, 0, true, false, false, false, false));

                pt_B = pt_B.XForm(Transform.Translation(new Vector3d(0, -0, 0)));

                // These four framing lines match the ones in plateCase 1.
                Line AB_A = new Line(
                    new Point3d(pt_A[3].X, pt_A[3].Y, pt_A[3].Z),
                    new Point3d(pt_A[2].X, pt_A[2].Y, pt_A[2].Z));
                Line AB_B = new Line(
                    new Point3d(pt_B[3].X, pt_B[3].Y, pt_B[3].Z),
                    new Point3d(pt_B[2].X, pt_B[2].Y, pt_B[2].Z));
                Line AB_C = new Line(
                    new Point3d(pt_B[2].X, pt_B[2].Y, pt_B[2].Z),
                    new Point3d(pt_A[2].X, pt_A[2].Y, pt_A[2].Z));
                Line AB_D = new Line(
                    new Point3d(pt_B[3].X, pt_B[3].Y, pt_B[3].Z),
                    new Point3d(pt_A[3].X, pt_A[3].Y, pt_A[3].Z));

                // The clamping and remap also match plateCase 1: inset 0.05..0.4 and shim depth
                // 0.1..0.4.
                double AB_A_t = MathUtil.Constrain(TenonScale0, 0.05, 0.4);
                double AB_B_t = MathUtil.Constrain(TenonScale1, 0.1, 0.4);
                double AB_B_mult = MathUtil.RemapNumbers(AB_B_t, 0, 0.5, 0.5, 0);

                Vector3d AB_A_v = PointUtil.Unit(AB_A.Direction) * AB_A_t;
                Vector3d AB_C_v = PointUtil.Unit(AB_C.Direction) * AB_A_t;

                Line AB_A_2 = LineUtil.XForm(AB_A, -AB_C_v * 1);
                Line AB_B_2 = LineUtil.XForm(AB_B, -AB_C_v * 1);
                // The side lines step inward by AB_A_t.
                Line AB_C_2 = LineUtil.XForm(AB_C, -AB_A_v);
                Line AB_D_2 = LineUtil.XForm(AB_D, AB_A_v);

                AB_A = LineUtil.XForm(AB_A, PointUtil.Unit(AB_C_v) * 0);
                // As before, the outer side lines widen by 0.1.
                AB_C = LineUtil.XForm(AB_C, PointUtil.Unit(AB_A_v) * 0.1);
                AB_D = LineUtil.XForm(AB_D, -PointUtil.Unit(AB_A_v) * 0.1);

                //tenon
                Polyline AB_Ten_A = new Polyline(
                    new List<Point3d> {
                        LineUtil.LineLine(AB_A, AB_D),
                        LineUtil.LineLine(AB_A_2, AB_D_2),
                        LineUtil.LineLine(AB_D_2, AB_B_2),
                        LineUtil.LineLine(AB_D, AB_B_2),
                        LineUtil.LineLine(AB_A, AB_D),
                    });

                // Unlike plateCase 1 there is no floor plate: the upper pair runs from the top to
                // -0.51 and the lower pair from -1 to -0.49.
                List<Polyline> AB_junctions_L = new List<Polyline> { AB_Ten_A.Flip().XForm(sc_system),
                                                                        AB_Ten_A.Translate(new Vector3d(0, 0, -0.51)).Flip(),
                                                                        AB_Ten_A.Translate(new Vector3d(0, 0, -1)).XForm(sc_system),
                                                                        AB_Ten_A.Translate(new Vector3d(0, 0, -0.49)) };

                Transform AB_Ten_mirror = Transform.Mirror(Plane.WorldYZ);

                // The right-side junctions mirror and flip each left outline, keeping the index
                // pairing.
                List<Polyline> AB_junctions_R = new List<Polyline> { AB_junctions_L[0].XForm(AB_Ten_mirror).Flip(),
                                                                     AB_junctions_L[1].XForm(AB_Ten_mirror).Flip(),
                                                                     AB_junctions_L[2].XForm(AB_Ten_mirror).Flip(),
                                                                     AB_junctions_L[3].XForm(AB_Ten_mirror).Flip()
                };

                // T_tenon7_A has the same corners as T_tenon6_L in plateCase 1.
                Polyline T_tenon7_A = new Polyline(new List<Point3d> {
                    LineUtil.LineLine(AB_A_2, AB_D),
                    LineUtil.LineLine(AB_D, AB_B_2),
                    LineUtil.LineLine(AB_C, AB_B_2),
                    LineUtil.LineLine(AB_A_2, AB_C),
                    LineUtil.LineLine(AB_A_2, AB_D)
                    });
                // Its copies are not lowered below -1, so the cleared layers end at the slab
                // faces.
                Polyline T_tenon7_A2 = T_tenon7_A.Translate(new Vector3d(0, 0, -(0.5 - AB_B_mult)));
                Polyline T_tenon7_A_1 = T_tenon7_A.Translate(new Vector3d(0, 0, -1)).Flip();
                Polyline T_tenon7_A_2 = T_tenon7_A.Translate(new Vector3d(0, 0, -(0.5 + AB_B_mult))).Flip();

                // Both loops read pairs and need an even count, four in each list.
                for (int i = 0; i < AB_junctions_L.Count; i += 2)
                    cuts0.Add(new Cut(-1, AB_junctions_L[i], AB_junctions_L[i + 1], CutType.Mill, false, false, 0, true, false, false, false, false));
                for (int i = 0; i < AB_junctions_R.Count; i += 2)
                    cuts0.Add(new Cut(-1, AB_junctions_R[i], AB_junctions_R[i + 1], CutType.Mill, false, false, 0, true, false, false, false, false));

                // These two cuts clear from the top to -AB_B_t and from -1 up to -(1 - AB_B_t).
                cuts0.Add(new Cut(-1, T_tenon7_A.XForm(sc_system), T_tenon7_A2, CutType.Mill, false, false, 0, true, false, false, false, false));
                cuts0.Add(new Cut(-1, T_tenon7_A_1.XForm(sc_system), T_tenon7_A_2, CutType.Mill, false, false, 0, true, false, false, false, false));

                //B mortice lines
                Polyline AB_mort_inner = new Polyline(
                    new List<Point3d> {
                        LineUtil.LineLine(AB_A_2, AB_D_2),
                        LineUtil.LineLine(AB_C_2, AB_A_2),
                        LineUtil.LineLine(AB_C_2, AB_A_2) + new Vector3d(0, 0, -1),
                        LineUtil.LineLine(AB_A_2, AB_D_2) + new Vector3d(0, 0, -1),
                        LineUtil.LineLine(AB_A_2, AB_D_2),
                    });

                // The mortise outlines match plateCase 1.
                Polyline AB_mort_outer = new Polyline(
                    new List<Point3d> {
                        LineUtil.LineLine(AB_A, AB_D_2),
                        LineUtil.LineLine(AB_C_2, AB_A),
                        LineUtil.LineLine(AB_C_2, AB_A) + new Vector3d(0, 0, -1),
                        LineUtil.LineLine(AB_A, AB_D_2) + new Vector3d(0, 0, -1),
                        LineUtil.LineLine(AB_A, AB_D_2),
                    });

                // The face outline spans the full depth between the outer and inset corners.
                Polyline AB_mort_face = new Polyline(
                    new List<Point3d> {
                        LineUtil.LineLine(AB_A, AB_D),
                        LineUtil.LineLine(AB_A_2, AB_D_2),
                        LineUtil.LineLine(AB_A_2, AB_D_2) + new Vector3d(0, 0, -1),
                        LineUtil.LineLine(AB_A, AB_D) + new Vector3d(0, 0, -1),
                        LineUtil.LineLine(AB_A, AB_D),
                    });

                // The face is offset along its own normal by AB_A_t.
                Polyline AB_mort_face_offset = AB_mort_face.Translate(PointUtil.Unit(Vector3d.CrossProduct(AB_mort_face.SegmentAt(0).Direction, AB_mort_face.SegmentAt(1).Direction)) * AB_A_t * 1);
                Polyline AB_mort_face_mir = AB_mort_face.XForm(AB_Ten_mirror).Flip();
                Polyline AB_mort_face_offset_mir = AB_mort_face_offset.XForm(AB_Ten_mirror).Flip();

                // These face cuts get no SetBinary link to the inner outline.
                cuts1.Add(new Cut(-1, AB_mort_inner.XForm(sc_system), AB_mort_outer.XForm(sc_system), CutType.Mill, false, false, 0, true, false, false, false, false));
                cuts1.Add(new Cut(-1, AB_mort_face.XForm(sc_system), AB_mort_face_offset.XForm(sc_system), CutType.Mill, false, false, 0, true, false, false, false, false));
                cuts1.Add(new Cut(-1, AB_mort_face_mir.XForm(sc_system), AB_mort_face_offset_mir.XForm(sc_system), CutType.Mill, false, false, 0, true, false, false, false, false));

                //C SHIM CUT LINES
                Polyline AB_shim_A = new Polyline(
                    new List<Point3d> {
                        LineUtil.LineLine(AB_A_2, AB_D_2) + new Vector3d(0, 0, -AB_B_t),
                        LineUtil.LineLine(AB_C_2, AB_A_2) + new Vector3d(0, 0, -AB_B_t),
                        LineUtil.LineLine(AB_C_2, AB_A_2) + new Vector3d(0, 0, -1 + AB_B_t),
                        LineUtil.LineLine(AB_A_2, AB_D_2) + new Vector3d(0, 0, -1 + AB_B_t),
                        LineUtil.LineLine(AB_A_2, AB_D_2) + new Vector3d(0, 0, -AB_B_t),
                    });

                // The shim outlines are trimmed AB_B_t at top and bottom on the B edge.
                Polyline AB_shim_B = new Polyline(
                    new List<Point3d> {
                        LineUtil.LineLine(AB_B, AB_D_2) + new Vector3d(0, 0, -AB_B_t),
                        LineUtil.LineLine(AB_C_2, AB_B) + new Vector3d(0, 0, -AB_B_t),
                        LineUtil.LineLine(AB_C_2, AB_B) + new Vector3d(0, 0, -1 + AB_B_t),
                        LineUtil.LineLine(AB_B, AB_D_2) + new Vector3d(0, 0, -1 + AB_B_t),
                        LineUtil.LineLine(AB_B, AB_D_2) + new Vector3d(0, 0, -AB_B_t),
                    });

                // The 0.55 and 0.45 tweens overlap in the middle, and the 1.0 tween reproduces the
                // B outline.
                Polyline AB_shim_55 = AB_shim_A.tweenPolylines(AB_shim_B, 0.55);
                Polyline AB_shim_100 = AB_shim_A.tweenPolylines(AB_shim_B, 1);
                Polyline AB_shim_45 = AB_shim_A.tweenPolylines(AB_shim_B, 0.45);
                AB_shim_100.Reverse();
                AB_shim_45.Reverse();

                // With extend exactly 0, two Mill shim cuts are added. Otherwise one cut runs from
                // A to B, the reverse of the pair order used in the other two branches.
                if (extend == 0)
                {
                    cuts1.Add(new Cut(-1, AB_shim_A, AB_shim_55, CutType.Mill, false, true, 0, true, false, false, false, false));
                    cuts1.Add(new Cut(-1, AB_shim_100, AB_shim_45, CutType.Mill, false, true, 0, true, false, false, false, false));
                }
                else
                {
                    cuts1.Add(new Cut(-1, AB_shim_A, AB_shim_B, CutType.Mill, false, true, 0, true, false, false, false, false));
                }

                // Both lists are lofted without clearing cuts0, so the tile keeps the mill cuts
                // that formed MVol.
                List<Brep> cuts0S = new List<Brep>(cuts0.Count);
                List<Brep> cuts1S = new List<Brep>(cuts1.Count);

                for (int i = 0; i < cuts0.Count; i++)
                {
                    cuts0S.Add(BrepUtil.Loft(cuts0[i][0], cuts0[i][1], true));
                }

                for (int i = 0; i < cuts1.Count; i++) cuts1S.Add(BrepUtil.Loft(cuts1[i][0], cuts1[i][1], true));

                // Only the first Brep of each union is kept.
                Brep cuts0F = BrepUtil.BooleanUnion(cuts0S)[0];
                Brep cuts1F = BrepUtil.BooleanUnion(cuts1S)[0];

                // The tile is built from the cut arrays together with both volumes.
                Tile t = new Tile("AB_TenonMortise", cuts0.ToArray(), cuts1.ToArray(), -1);
                t.MVol = new[] { cuts0F };
                t.FVol = new[] { cuts1F };

                // The rotations are applied in order: -90 degrees about world X, then -90 degrees
                // about world Z, both through the origin.
                t.Transform(Transform.Rotation(-0.5 * Math.PI, Vector3d.XAxis, Point3d.Origin));
                t.Transform(Transform.Rotation(-0.5 * Math.PI, Vector3d.ZAxis, Point3d.Origin));

                return t;
            }
        }
    }
}
