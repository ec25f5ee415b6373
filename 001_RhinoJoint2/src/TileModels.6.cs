/*
 * Builds a cross-lap joint Tile from the corner arrays TileModels.Rec11 and Rec10, choosing a path
 * from the rounded volumentetric value. In the volumetric path it builds a list of outline
 * polylines in which every two consecutive entries form one Cut, so the order in which they are
 * added fixes each cut's type. It also makes a rotated copy of every outline for the second cut
 * set. For modes 1 and 2 it adds Brep volumes, then scales the whole tile. The flat path builds
 * one milled pair per side and lofted volumes, and does not apply tileScale.
 */
namespace RhinoJoint2 {

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using NGonsCore;

    using Rhino;
    using Rhino.Geometry;

    public static partial class TileModels {

        /// <summary>
        /// angle stretches the rectangles, and volumentetric picks the path. p0 sets the notch or
        /// slot extension. p1 and p2 are read only in mode 1, and tileScale is applied only when
        /// the rounded mode is not zero.
        /// </summary>
        public static Tile AA_CrossLap(double angle = 0, double volumentetric = 0, double p0 = 0.5, double p1 = 1.0, double p2 = 0, double tileScale = 1.1) {
            var id = "AA_CrossLap";

            // Math.Round rounds halves to even by default, so 0.5 gives 0 and the flat path, while
            // 1.5 and 2.5 both give 2. Any other nonzero value, such as 3, takes the volumetric
            // path but skips every mode 1 and mode 2 step, and all of its cuts become Mill.
            double volME = Math.Round(volumentetric, 0);

            if (volME != 0) {
                var A0 = TileModels.Rec11;
                var B0 = TileModels.Rec10;
                // A1 and B1 start as identical midpoints of matching A0 and B0 corners, but they
                // are separate arrays of value-type points, so each can be transformed on its own.
                var A1 = new Point3d[] { (A0[0] + B0[0]) * 0.5, (A0[1] + B0[1]) * 0.5, (A0[2] + B0[2]) * 0.5, (A0[3] + B0[3]) * 0.5 };
                var B1 = new Point3d[] { (A0[0] + B0[0]) * 0.5, (A0[1] + B0[1]) * 0.5, (A0[2] + B0[2]) * 0.5, (A0[3] + B0[3]) * 0.5 };

                var offsetA = 0.0;
                var offsetB = 0.0;

                // scaleF is clamped to 0..0.75. Because both offsets are zero, A1 and B1 shrink
                // only in X, by 1 - scaleF, while A0 and B0 are scaled by 1 on every axis. For
                // example, angle 0.5 halves the X extent of the midpoint rectangles.
                var scaleF = MathUtil.Constrain(angle, 0.0, 0.75);

                for (int i = 0; i < B0.Length; i++) {
                    A1[i].Transform(Transform.Scale(Plane.WorldXY, (1 - (scaleF + offsetA)), 1, 1 + (scaleF * offsetB)));
                    B1[i].Transform(Transform.Scale(Plane.WorldXY, (1 - (scaleF + offsetA)), 1, 1 + (scaleF * offsetB)));

                    B0[i].Transform(Transform.Scale(Plane.WorldXY, (1 + (scaleF * offsetA)), 1, 1 + (scaleF * offsetB)));
                    A0[i].Transform(Transform.Scale(Plane.WorldXY, (1 + (scaleF * offsetA)), 1, 1 + (scaleF * offsetB)));

                }

                // This is a unit normal of the plane through A0[2], A0[1] and B1[1], scaled to
                // length 0.2. It offsets the side outline to make the second outline of its pair.
                var vec = VectorUtil.UnitVector(Vector3d.CrossProduct(A0[1] - A0[2], B1[1] - A0[2])) * 0.2;

                var lines = new List<Polyline>();
                // Pair 0 is the B1 rectangle plus a copy shifted 0.5 along Y.
                lines.Add(PolylineUtil.Flip(new Polyline(new Point3d[] { B1[0], B1[1], B1[2], B1[3], B1[0] })));
                lines.Add(PolylineUtil.Flip(new Polyline(new Point3d[] { B1[0] + Vector3d.YAxis * 0.5, B1[1] + Vector3d.YAxis * 0.5, B1[2] + Vector3d.YAxis * 0.5, B1[3] + Vector3d.YAxis * 0.5, B1[0] + Vector3d.YAxis * 0.5 })));

                // Pair 1 is the side face between the B1 and A0 edges 1-2, together with that face
                // moved by vec.
                lines.Add(new Polyline { 
                    B1[1],
                    B1[2],
                    A0[2],
                    A0[1],
                    B1[1],
                });
                lines.Add(new Polyline {
                    new Point3d(B1[1]+vec),
                    new Point3d(B1[2]+vec),
                    new Point3d(A0[2]+vec),
                    new Point3d(A0[1]+vec),
                    new Point3d(B1[1]+vec),
                });

                // polys refers to the same list as lines, not a copy.
                var polys = lines;

                // All four outlines are stretched by 1.2 in Z about the world XY plane before the
                // side pair is rebuilt from the loft.
                polys[0].Transform(Transform.Scale(Plane.WorldXY, 1, 1, 1.2));
                polys[1].Transform(Transform.Scale(Plane.WorldXY, 1, 1, 1.2));
                polys[2].Transform(Transform.Scale(Plane.WorldXY, 1, 1, 1.2));
                polys[3].Transform(Transform.Scale(Plane.WorldXY, 1, 1, 1.2));

                // The side pair is replaced by entries 0 and 2 of the loft result, each flipped
                // and shifted by one vertex.
                var polysLoftTwoPolys = PolylineUtil.LoftTwoPolylines(new[] { polys[2], polys[3] });
                polys[2] = PolylineUtil.ShiftPline(PolylineUtil.Flip(polysLoftTwoPolys[0]), 1);
                polys[3] = PolylineUtil.ShiftPline(PolylineUtil.Flip(polysLoftTwoPolys[2]), 1);

                // Mirroring the side pair across YZ gives the opposite side as pair 2, so polys
                // now holds three pairs.
                var polys2a = polys[2].Duplicate();
                var polys2b = polys[3].Duplicate();
                polys2a.Transform(Transform.Mirror(Plane.WorldYZ));
                polys2b.Transform(Transform.Mirror(Plane.WorldYZ));

                polys.Add(PolylineUtil.ShiftPline(PolylineUtil.Flip(polys2a), 1));
                polys.Add(PolylineUtil.ShiftPline(PolylineUtil.Flip(polys2b), 1));

                // A1 is shortened in Z by 1 - scaleF only after the side outlines are built, so
                // only the notch and later volumes see the change. For example, scaleF 0.5 halves
                // its Z.
                for (int i = 0; i < A1.Length; i++) A1[i].Transform(Transform.Scale(Plane.WorldXY, 1, 1, 1 - scaleF));
                // The notch outline runs B0[0], B0[1], A1[1], A1[0]. Its partner is moved along
                // the outline's plane normal by 0.2 + 0.1·scaleF, for example 0.275 when scaleF is
                // 0.75.
                Polyline[] crv = {
                    new Polyline {
                       B0[0],
                       B0[1],
                       A1[1],
                       A1[0],
                       B0[0]},
                    PolylineUtil.Translate(new Polyline {
                        B0[0],
                        B0[1],
                        A1[1],
                        A1[0],
                        B0[0]},
                        PolylineUtil.plane(new Polyline {
                        B0[0],
                        B0[1],
                        A1[1],
                        A1[0],
                        B0[0]}).ZAxis * (0.2 + (scaleF * 0.1)))
                };

                // notch is the same array as crv, so writes to notch also change crv.
                Polyline[] notch = crv;

                // In mode 1, edges 0 and 2 are extended by p0/2 at both ends, and edges 1 and 3 by
                // p1/2 and p2/2 in opposite order. The partner is then rebuilt at a fixed 0.2
                // distance, so angle no longer moves it.
                if (volME == 1) {
                    notch[0] = PolylineUtil.Extend(notch[0], 0, 0.0, 0.0, p0 * 0.5, p0 * 0.5);
                    notch[0] = PolylineUtil.Extend(notch[0], 2, 0.0, 0.0, p0 * 0.5, p0 * 0.5);
                    notch[0] = PolylineUtil.Extend(notch[0], 1, 0.0, 0.0, p2 * 0.5, p1 * 0.5);
                    notch[0] = PolylineUtil.Extend(notch[0], 3, 0.0, 0.0, p1 * 0.5, p2 * 0.5);
                    notch[1] = PolylineUtil.Translate(notch[0], PolylineUtil.plane(notch[0]).ZAxis * (0.2 + (scaleF * 0)));
                }
                else if (volME == 2) {
                    // A1vec runs from B0[0] to A1[0]. vecStudAxis is the unit normal of the corner
                    // triangle at B0[0], with length 0.4, and it sets the plate thickness.
                    var A1vec = A1[0] - B0[0];
                    var vecStudAxis = PointUtil.Unit(Vector3d.CrossProduct(A0[0] - B0[0], A1[0] - B0[0])) * 0.4;

                    var hSize = 0.75;

                    // The plate strip spans from A0[0] to A1[0] and extends 0.75·A1vec backward
                    // and 0.1875·A1vec forward.
                    var plateHorizontal = new Polyline {
                        A0[0]-A1vec*hSize,
                        A1[0]-A1vec*hSize,
                        A1[0]+A1vec*hSize*0.25,
                        A0[0]+A1vec*hSize*0.25,
                        A0[0]-A1vec*hSize
                    };
                    var phT = PolylineUtil.Translate(plateHorizontal, vecStudAxis);

                    // The plate pair is replaced by entries 1 and 3 of its loft.
                    var Horoutsell = PolylineUtil.LoftTwoPolylines(new Polyline[] {plateHorizontal,phT});
                    plateHorizontal = Horoutsell[1];
                    phT = Horoutsell[3];

                    var RphR = plateHorizontal.Duplicate();
                    var RphT = phT.Duplicate();

                    // Three mirrored copies fill the other quadrants: across YZ, across XY, and
                    // across both. A single mirror reverses the vertex order, so those copies go
                    // through Flip. LphR and LphT are mirrored twice, which keeps the vertex
                    // order, so they are not flipped.
                    RphR.Transform(Transform.Mirror(Plane.WorldYZ));
                    RphT.Transform(Transform.Mirror(Plane.WorldYZ));

                    var RphamericaTR = plateHorizontal.Duplicate();
                    var RphamericaTT = phT.Duplicate();

                    RphamericaTR.Transform(Transform.Mirror(Plane.WorldXY));
                    RphamericaTT.Transform(Transform.Mirror(Plane.WorldXY));


                    var LphR = RphR.Duplicate();
                    var LphT = RphT.Duplicate();

                    LphR.Transform(Transform.Mirror(Plane.WorldXY));
                    LphT.Transform(Transform.Mirror(Plane.WorldXY));

                    // Mode 2 appends four plate pairs, so the notch pairs land at pair indices 7
                    // and 8.
                    polys.Add(PolylineUtil.ShiftPline(plateHorizontal, 0));
                    polys.Add(PolylineUtil.ShiftPline(phT, 0));

                    polys.Add(PolylineUtil.ShiftPline(PolylineUtil.Flip(RphR), 1));
                    polys.Add(PolylineUtil.ShiftPline(PolylineUtil.Flip(RphT), 1));

                    polys.Add(PolylineUtil.ShiftPline(PolylineUtil.Flip(RphamericaTR), 1));
                    polys.Add(PolylineUtil.ShiftPline(PolylineUtil.Flip(RphamericaTT), 1));

                    polys.Add(PolylineUtil.ShiftPline(LphR, 0));
                    polys.Add(PolylineUtil.ShiftPline(LphT, 0));

                }

                // The notch pair and its XY mirror are appended last. This gives five pairs in
                // mode 1 and other nonzero modes, and nine in mode 2.
                polys.AddRange(new Polyline[] {
                    PolylineUtil.ShiftPline(PolylineUtil.Flip(notch[0].Duplicate()), 1),
                    PolylineUtil.ShiftPline(PolylineUtil.Flip(notch[1].Duplicate()),1)
                });

                var polys2 = new Polyline[] {notch[0].Duplicate(), notch[1].Duplicate()};

                polys2[0].Transform( Transform.Mirror( Plane.WorldXY));
                polys2[1].Transform( Transform.Mirror( Plane.WorldXY));

                polys.AddRange(polys2);

                // xform is a half turn about the world Z axis, and xform2 a quarter turn about Y.
                // Their product applies the Y turn first, and it places every outline and volume
                // in the fabrication frame.
                var xform = Transform.Rotation(Math.PI, Point3d.Origin);
                var xform2 = Transform.Rotation(RhinoMath.HalfPI, Vector3d.YAxis, Point3d.Origin);

                var xformFabFull = xform * xform2;

                var polysFabFull = new List<Polyline>();
                for (int i = 0; i < polys.Count; i++) {
                    var polyCTT = polys[i].Duplicate();
                    polyCTT.Transform(xformFabFull);
                    polysFabFull.Add(polyCTT);
                }

                // Each array holds one cut per consecutive pair. The polyline count is even on
                // every path here, so the truncation drops nothing.
                var CutsB0 = new Cut[(int)(polys.Count * 0.5)];
                var CutsB1 = new Cut[(int)(polysFabFull.Count * 0.5)];

                var cutTypeList = new CutType[CutsB0.Length];

                // Entries are read by pair index. In mode 2 that gives Mill for pair 0, Slice for
                // the two side pairs and four plate pairs, and Mill for both notch pairs. In mode
                // 1 the side pairs are Slice and the rest Mill.
                if (volME == 2) {
                    cutTypeList = new CutType[] {CutType.Mill, CutType.Slice, CutType.Slice, CutType.Slice, CutType.Slice, CutType.Slice, CutType.Slice, CutType.Mill, CutType.Mill};
                } else if (volME == 1) {
                    cutTypeList = new CutType[] {CutType.Mill,CutType.Slice,CutType.Slice,CutType.Mill,CutType.Mill,CutType.Mill};
                }
                else {
                    cutTypeList = Enumerable.Repeat(CutType.Mill,CutsB0.Length).ToArray();
                }

                // Both cut sets share the same type list and flag values, and differ only in which
                // outlines they use: the model frame or the fabrication frame.
                for (int i = 0; i < polys.Count; i += 2) CutsB0[(int)(i * 0.5)] = new Cut(-1, polys[i], polys[i + 1], cutTypeList[(int)(i*0.5)], true, false, 0, true, false, false);
                for (int i = 0; i < polysFabFull.Count; i += 2) CutsB1[(int)(i * 0.5)] = new Cut(-1, polysFabFull[i], polysFabFull[i + 1], cutTypeList[(int)(i*0.5)], true, false, 0, true, false, false);

                var tile = new Tile(id, CutsB0, CutsB1);

                // √2, about 1.414, is used only as the Z stretch of the outer volume in mode 1.
                var rt2 = Math.Sqrt(2);

                if (volME == 1) {
                    // Each offset is a quarter of the vector from an A1 corner back toward A0.
                    // Adding it to A0 places the points beyond A0 on the side away from A1.
                    var offsetvec1 = -(A1[1] - A0[1]) * 0.25;
                    var offsetvec2 = -(A1[2] - A0[2]) * 0.25;

                    // The unit scale leaves the surface unchanged.
                    var outsideCut = BrepUtil.XForm(Brep.CreateFromCornerPoints(A1[0], A1[1], A1[2], A1[3], 0.01), Transform.Scale(Plane.WorldXY, 1, 1, 1 ));
                    var rightSideCut = BrepUtil.XForm(Brep.CreateFromCornerPoints(A1[1], A1[2], A0[2] + offsetvec2, A0[1] + offsetvec1, 0.01), Transform.Scale(Plane.WorldXY, 1, 1, 1));
                    var leftSideCut = BrepUtil.XForm(rightSideCut, Transform.Mirror(Plane.WorldYZ));

                    // Point3d is a value type, so the two copies mirrored across YZ do not move
                    // B1pA1 or A1pB1.
                    var B1pA1 = A0[2] + offsetvec2;
                    var A1pB1 = A0[1] + offsetvec1;
                    var A1pA2 = A0[1] + offsetvec1;
                    var B1pB2 = A0[2] + offsetvec2;
                    A1pA2.Transform(Transform.Mirror(Plane.WorldYZ));
                    B1pB2.Transform(Transform.Mirror(Plane.WorldYZ));

                    var leftouterside = Brep.CreateFromCornerPoints(B1pA1, A1pB1, A1pA2, B1pB2, 0.01);

                    // The first joined piece is taken and stretched by √2 in Z.
                    var outSideBrep = BrepUtil.XForm(Brep.JoinBreps(new[] { outsideCut, rightSideCut, leftSideCut, leftouterside }, 0.01)[0], Transform.Scale(Plane.WorldXY, 1, 1, rt2));
                    // Five faces taken from the two notch outlines, a base plus four sides, are
                    // joined into one open shell.
                    Brep TopCutB = Brep.CreateFromCornerPoints(new Point3d(notch[0][0]), new Point3d(notch[0][1]), new Point3d(notch[0][2]), new Point3d(notch[0][3]), 0.01);
                    Brep TopCutF = Brep.CreateFromCornerPoints(new Point3d(notch[0][0]), new Point3d(notch[0][1]), new Point3d(notch[1][1]), new Point3d(notch[1][0]), 0.01);
                    Brep sideCutR = Brep.CreateFromCornerPoints(new Point3d(notch[0][1]), new Point3d(notch[0][2]), new Point3d(notch[1][2]), new Point3d(notch[1][1]), 0.01);
                    Brep sideCutL = Brep.CreateFromCornerPoints(new Point3d(notch[0][2]), new Point3d(notch[0][3]), new Point3d(notch[1][3]), new Point3d(notch[1][2]), 0.01);
                    Brep roofCut = Brep.CreateFromCornerPoints(new Point3d(notch[0][3]), new Point3d(notch[0][0]), new Point3d(notch[1][0]), new Point3d(notch[1][3]), 0.01);
                    Brep roofPlane = Brep.JoinBreps(new Brep[] { TopCutB, TopCutF, sideCutR, sideCutL, roofCut }, 0.01)[0];

                    Brep midSection = BrepUtil.XForm(roofPlane, Transform.Mirror(Plane.WorldXY));
                    tile.MVol = new[] { outSideBrep, roofPlane, midSection };

                    // CapPlanarHoles returns a new Brep, so each entry is replaced by the result.
                    for (int i = 0; i < tile.MVol.Length; i++) {
                        tile.MVol[i] = tile.MVol[i].CapPlanarHoles(0.01);
                    }
                    // FVol holds the same three volumes moved into the fabrication frame.
                    tile.FVol = new[] { BrepUtil.XForm(tile.MVol[0],xformFabFull),
                                        BrepUtil.XForm(tile.MVol[1],xformFabFull),
                                        BrepUtil.XForm(tile.MVol[2],xformFabFull)
                    };

                }
                else if (volME == 2) {
                    // Mode 2 joins the base, the side faces and their YZ mirrors, the slot faces
                    // and their XY mirrors, and the A0 face, then caps the first joined piece.
                    Brep base0 = Brep.CreateFromCornerPoints(A1[0], A1[1], A1[2], A1[3],0.01);
                    Brep rB0 = Brep.CreateFromCornerPoints(A1[1], A1[2], A0[2], A0[1], 0.01);
                    Brep rLB0 = BrepUtil.XForm(rB0, Transform.Mirror(Plane.WorldYZ));

                    Brep blip1 = Brep.CreateFromCornerPoints(B0[0], B0[1], A1[1], A1[0], 0.01);
                    Brep blip2 = BrepUtil.XForm(blip1, Transform.Mirror(Plane.WorldXY));

                    // This three-corner call makes a triangular face, which is then mirrored into
                    // the other three quadrants.
                    Brep blip3 = Brep.CreateFromCornerPoints(A0[0], A1[0], B0[0], 0.01);
                    Brep blip4 = BrepUtil.XForm(blip3, Transform.Mirror(Plane.WorldYZ ));
                    Brep blip5 = BrepUtil.XForm(blip3, Transform.Mirror(Plane.WorldXY));
                    Brep blip6 = BrepUtil.XForm(blip4, Transform.Mirror(Plane.WorldXY));

                    Brep breeps = Brep.CreateFromCornerPoints(A0[0], A0[1], A0[2], A0[3], 0.01);

                    Brep[] final = Brep.JoinBreps(new Brep[] { base0, rB0, rLB0, blip1, blip2, blip3, blip4,blip5,blip6, breeps } ,0.01);
                    final[0] = final[0].CapPlanarHoles(0.01);
                    tile.MVol = new Brep[] { final[0] };
                    tile.FVol = new Brep[] { BrepUtil.XForm(final[0],xformFabFull )};
                }

                // A uniform scale about the origin is applied to the whole tile. For example, 1.1
                // enlarges it by 10%.
                tile.Transform(Transform.Scale(Point3d.Origin, tileScale));

                return tile;

            }
            else {
                var A0 = TileModels.Rec11;
                var B0 = TileModels.Rec10;
                // A1 is computed before any stretch, so it stays at the midpoints of the unscaled
                // rectangles.
                var A1 = new Point3d[] { (A0[0] + B0[0]) * 0.5, (A0[1] + B0[1]) * 0.5, (A0[2] + B0[2]) * 0.5, (A0[3] + B0[3]) * 0.5 };

                // scaleFactor is clamped to 0.01..2. With angle 0.5, A0 is scaled by 1.5 in X and
                // 1.05 in Y, and B0 by 1.05 in Y and 1.5 in Z.
                if (angle > 0.0) {
                    var scaleFactor = MathUtil.Constrain(angle, 0.01, 2.0);
                    for (int i = 0; i < A0.Length; i++) A0[i].Transform(Transform.Scale(Plane.WorldXY, (1 + scaleFactor), (1 + (scaleFactor * 0.1)), 1));
                    for (int i = 0; i < B0.Length; i++) B0[i].Transform(Transform.Scale(Plane.WorldXY, 1, (1 + (scaleFactor * 0.1)), (1 + scaleFactor)));
                }

                var lines = new List<Polyline>();
                // The two end strips between A0 and A1 form one cut pair and are stretched by 1 +
                // p0 in X. The B0 strips below get the same stretch in Z.
                lines.Add(new Polyline(new Point3d[] { A0[0], A0[1], A1[1], A1[0], A0[0] }));
                lines.Add(new Polyline(new Point3d[] { A0[3], A0[2], A1[2], A1[3], A0[3] }));

                var polys = lines;
                PolylineUtil.Transform(polys, Transform.Scale(Plane.WorldXY, 1.0 + p0, 1, 1));

                lines = new List<Polyline>();
                lines.Add(new Polyline(new Point3d[] { B0[1], B0[2], A1[2], A1[1], B0[1] }));
                lines.Add(new Polyline(new Point3d[] { B0[0], B0[3], A1[3], A1[0], B0[0] }));
                var polys2 = lines;

                PolylineUtil.Transform(polys2, Transform.Scale(Plane.WorldXY, 1, 1, 1.0 + p0));

                // Each side yields exactly one cut, with the same Mill type and flags.
                var CutsB0 = new Cut[(int)(polys.Count * 0.5)];
                var CutsB1 = new Cut[(int)(polys2.Count * 0.5)];

                for (int i = 0; i < polys.Count; i += 2) CutsB0[(int)(i * 0.5)] = new Cut(-1, polys[i], polys[i + 1], CutType.Mill, false, false, 0, false, false, true);
                for (int i = 0; i < polys2.Count; i += 2) CutsB1[(int)(i * 0.5)] = new Cut(-1, polys2[i], polys2[i + 1], CutType.Mill, false, false, 0, false, false, true);

                var tile = new Tile(id, CutsB0, CutsB1);

                // Each volume is a loft between the two outlines of its pair, with the face at
                // index 3 removed before the volume is stored.
                var Brep0 = BrepUtil.Loft(polys[0].ToNurbsCurve(), polys[1].ToNurbsCurve(), true);
                Brep Brep1 = BrepUtil.Loft(polys2[0].ToNurbsCurve(), polys2[1].ToNurbsCurve(), true);
                Brep0.Faces.RemoveAt(3);
                Brep1.Faces.RemoveAt(3);
                tile.MVol = new Brep[] { Brep0 };
                tile.FVol = new Brep[] { Brep1 };

                return tile;
            }
        }
    }
}
