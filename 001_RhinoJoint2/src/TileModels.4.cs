/*
 * Builds a parametric scarf-joint Tile: one stepped profile is cut across a rectangle, and its two
 * halves become paired cut outlines and lofted volumes for the two members. The rectangle is first
 * stretched in Y by scaleZ and in X by scaleX. The profile comes from a slanted centre line whose
 * tilt is set by angle and whose shoulder positions are set by endsOffsets. The type argument then
 * picks one of three constructions: plain full-height mill cuts, saw-blade cuts derived from
 * offset faces, or two half-height mill layers with a mirrored upper layer. Each branch finishes
 * by rotating the Tile about Z and then by rotation degrees about X.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

using NGonsCore;
using Rhino;

namespace RhinoJoint2
{
    public static partial class TileModels
    {
        /// <summary>
        /// type is compared with == against 0 and 1, so every other value, including fractions such
        /// as 0.5, takes the final branch; rotation is in degrees, and scaleZ and scaleX are added
        /// to 1, so 0 leaves the size unchanged.
        /// </summary>
        public static Tile BB_Scarf(double type = 0, double angle = 0.1, double endsOffsets = 0.1, double scaleZ = 0, double scaleX = 0, double rotation = 0)
        {
            // rec01 is only read by the type 1 branch, where it supplies the far edge of the side
            // quad.
            Point3d[] rec00 = Rec00;

            Point3d[] rec01 = Rec01;
            // Despite its name, scaleZ stretches the outline along world Y about the WorldXY
            // origin, e.g. 0.2 makes it 1.2 times as long in Y.
            rec00 = rec00.XForm(Transform.Scale(Plane.WorldXY, 1, 1 + scaleZ, 1));
            rec01 = rec01.XForm(Transform.Scale(Plane.WorldXY, 1, 1 + scaleZ, 1));

            // scaleX stretches in X here, and each branch later reuses 1 + scaleX as a Z scale for
            // the lofted height.
            rec00 = rec00.XForm(Transform.Scale(Plane.WorldXY, 1 + scaleX, 1, 1));
            rec01 = rec01.XForm(Transform.Scale(Plane.WorldXY, 1 + scaleX, 1, 1));

            List<Cut> cl0 = new List<Cut>(4);
            List<Cut> cl1 = new List<Cut>(4);

            if (type == 0)
            {
                Line l00 = new Line(rec00[0], rec00[1]);
                Line l02 = new Line(rec00[3], rec00[2]);

                Line l01 = new Line(rec00[1], rec00[2]);
                Line l03 = new Line(rec00[0], rec00[3]);

                // A is a fraction of edge length and O a fraction of line length, so out-of-range
                // inputs such as angle 0.4 become 0.25.
                double A = angle.Constrain(-0.25, 0.25);
                double O = endsOffsets.Constrain(0.05, 0.4);


                // With A = 0.1, lh0 runs from 40% along edge 0-1 to 60% along edge 3-2, tilting
                // the scarf; A = 0 gives a line between the two edge midpoints.
                Line lh0 = new Line(l00.PointAt(0.5 - A), l02.PointAt(0.5 + A));

                // p01 and p02 sit O in from each end of lh0, and p03 and p04 sit O from corners 2
                // and 0 on the side edges, so the stepped profile is p03, p01, p02, p04.
                Point3d p01 = lh0.PointAt(1 - O);
                Point3d p02 = lh0.PointAt(0 + O);

                Point3d p03 = l01.PointAt(1 - O);
                Point3d p04 = l03.PointAt(0 + O);

                // Closing the shared step line through corners 0 and 1 gives the half on the edge
                // 0-1 side.
                Polyline pl00 = new Polyline() { p03, p01, p02, p04, l00.From, l00.To };

                pl00.Close();

                // This uses the same step line closed through corners 3 and 2, and is reversed to
                // flip its winding relative to pl00.
                Polyline pl02 = new Polyline() { p03, p01, p02, p04, l02.From, l02.To };

                pl02.Close();

                pl02.Reverse();


                // The top outlines start one unit above the bottom ones; the Z scale about the
                // origin then sets that height to 1 + scaleX, e.g. scaleX = 0.5 gives a height of
                // 1.5.
                Polyline pl00c = pl00.Translate(new Vector3d(0, 0, 1));
                Polyline pl02c = pl02.Translate(new Vector3d(0, 0, 1));

                pl02.Transform(Transform.Scale(PlaneUtil.ChangeOrigin(Plane.WorldXY, new Point3d(0, 0, 0)), 1, 1, 1 + scaleX));
                pl00.Transform(Transform.Scale(PlaneUtil.ChangeOrigin(Plane.WorldXY, new Point3d(0, 0, 0)), 1, 1, 1 + scaleX));

                pl02c.Transform(Transform.Scale(PlaneUtil.ChangeOrigin(Plane.WorldXY, new Point3d(0, 0, 0)), 1, 1, 1 + scaleX));
                pl00c.Transform(Transform.Scale(PlaneUtil.ChangeOrigin(Plane.WorldXY, new Point3d(0, 0, 0)), 1, 1, 1 + scaleX));

                // cl0 takes the pl02 half and cl1 the pl00 half, matching the volumes m0 and f0
                // built from the same outlines below.
                cl0.Add(new Cut(-1, pl02, pl02c, CutType.Mill)
                {
                });

                cl1.Add(new Cut(-1, pl00, pl00c, CutType.Mill)
                {
                });

                Brep m0 = BrepUtil.Loft(pl02.ToNurbsCurve(), pl02c.ToNurbsCurve(), true);
                Brep f0 = BrepUtil.Loft(pl00.ToNurbsCurve(), pl00c.ToNurbsCurve(), true);

                lh0.Rotate(RhinoMath.ToRadians(angle), Plane.WorldXY);

                foreach (Cut c in cl0)
                {
                    // Cuts still at weight 0 get 2, while cuts given an explicit weight keep it.
                    if (c.weight == 0) c.weight = 2;
                }

                foreach (Cut c in cl1)
                {
                    if (c.weight == 0) c.weight = 2;
                }

                Tile t32 = new Tile("BB_ScarfRaw", cl0, cl1, -1);
                t32.MVol = new Brep[] { m0 };
                t32.FVol = new Brep[] { f0 };


                // The Z rotation is applied before the X rotation, so the rotation angle acts on
                // the already turned tile.
                t32.Transform(Transform.Rotation(-Math.PI * 0.5, Vector3d.ZAxis, Point3d.Origin));
                t32.Transform(Transform.Rotation(RhinoMath.ToRadians(rotation), Vector3d.XAxis, Point3d.Origin));

                return t32;

            }
            else if (type == 1)
            {
              
                Line l00 = new Line(rec00[0], rec00[1]);
                Line l02 = new Line(rec00[3], rec00[2]);

                Line l01 = new Line(rec00[1], rec00[2]);
                Line l03 = new Line(rec00[0], rec00[3]);

                double A = angle.Constrain(-0.25, 0.25);
                double O = endsOffsets.Constrain(0.05, 0.4);

                Line lh0 = new Line(l00.PointAt(0.5 - A), l02.PointAt(0.5 + A));

                Point3d p01 = lh0.PointAt(1 - O);
                Point3d p02 = lh0.PointAt(0 + O);

                Point3d p03 = l01.PointAt(1 - O);
                Point3d p04 = l03.PointAt(0 + O);

                Polyline pl00 = new Polyline() { p03, p01, p02, p04, l00.From, l00.To };

                pl00.Close();

                Polyline pl02 = new Polyline() { p03, p01, p02, p04, l02.From, l02.To };

                pl02.Close();

                pl02.Reverse();


                Polyline pl00c = pl00.Translate(new Vector3d(0, 0, 1));
                Polyline pl02c = pl02.Translate(new Vector3d(0, 0, 1));

                pl02.Transform(Transform.Scale(PlaneUtil.ChangeOrigin(Plane.WorldXY, new Point3d(0, 0, 0)), 1, 1, 1 + scaleX));
                pl00.Transform(Transform.Scale(PlaneUtil.ChangeOrigin(Plane.WorldXY, new Point3d(0, 0, 0)), 1, 1, 1 + scaleX));

                pl02c.Transform(Transform.Scale(PlaneUtil.ChangeOrigin(Plane.WorldXY, new Point3d(0, 0, 0)), 1, 1, 1 + scaleX));
                pl00c.Transform(Transform.Scale(PlaneUtil.ChangeOrigin(Plane.WorldXY, new Point3d(0, 0, 0)), 1, 1, 1 + scaleX));


                // This quad joins edge 0-1 of rec00 with the matching edge of rec01.
                Polyline pl00g0 = new Polyline()
                {
                    rec00[0],
                    rec00[1],
                    rec01[1],
                    rec01[0],
                };

                pl00g0.Close();

                // The copy is moved by the gap between p04 and its projection onto the quad's
                // plane, which puts the copy's plane through p04.
                Polyline pl00g1 = pl00g0.Translate(p04 - pl00g0.plane().ClosestPoint(p04));

                pl00g0 = pl00g1.tweenPolylines(pl00g0, 0.35);

                pl00g0.Transform(Transform.Scale(PlaneUtil.ChangeOrigin(Plane.WorldXY, new Point3d(0, 0, 0)), 1, 1, 1 + scaleX));
                pl00g1.Transform(Transform.Scale(PlaneUtil.ChangeOrigin(Plane.WorldXY, new Point3d(0, 0, 0)), 1, 1, 1 + scaleX));

                // These side quads link matching vertices of the two quads: vertices 1 and 2 here,
                // and 0 and 3 in ply04g1.
                Polyline ply04g0 = new Polyline()
                {
                    pl00g0[1],
                    pl00g0[2],
                    pl00g1[2],
                    pl00g1[1],
                };

                ply04g0.Close();


                Polyline ply04g1 = new Polyline()
                {
                    pl00g0[0],
                    pl00g0[3],
                    pl00g1[3],
                    pl00g1[0],

                };

                ply04g1.Close();


                ply04g1 = ply04g1.tweenPolylines(ply04g0, 0.2);

                ply04g0.Reverse();
                ply04g1.Reverse();

                // Vertices 1 and 2 of pl00 are p01 and p02, so this is the vertical face over the
                // slanted middle segment of the scarf.
                Polyline plx04g0 = new Polyline()
                {
                    pl00[1],
                    pl00c[1],
                    pl00c[2],
                    pl00[2],
                };

                plx04g0.Close();


                // This face stands over the step segment p03 to p01.
                Polyline plx04g1 = new Polyline()
                {
                    pl00[0],
                    pl00c[0],
                    pl00c[1],
                    pl00[1],

                };

                plx04g1.Close();


                // Each face is pushed along its normal, taken from the cross product of its first
                // two segments, by 0.6 and 0.5 units to form the far side of the saw region.
                Polyline plx04g0s = plx04g0.XForm(Transform.Translation(Vector3d.CrossProduct(plx04g0.SegmentAt(0).Direction, plx04g0.SegmentAt(1).Direction).Unit() * 0.6));
                Polyline plx04g1s = plx04g1.XForm(Transform.Translation(Vector3d.CrossProduct(plx04g1.SegmentAt(0).Direction, plx04g1.SegmentAt(1).Direction).Unit() * 0.5));


                // These close the gap between plx04g1 and its offset at the p01 edge here and at
                // the p03 edge in plt04g2.
                Polyline plt04g1 = new Polyline()
                {
                    plx04g1[3],
                    plx04g1[2],
                    plx04g1s[2],
                    plx04g1s[3],
                };

                plt04g1.Close();


                Polyline plt04g2 = new Polyline()
                {
                    plx04g1[0],
                    plx04g1[1],
                    plx04g1s[1],
                    plx04g1s[0],

                };

                plt04g2.Close();


                // The middle-face saw cut gets the highest weight, 20, against 10 for the slice
                // cut and the default 2 for the cut without a weight.
                cl0.Add(new Cut(-1, plx04g0.ShiftPline(1), plx04g0s.ShiftPline(1), CutType.SawBlade)
                {
                    weight = 20,
                    project = true,
                    SawFlip90Cut = true,
                });

                // Only entries 0 and 2 of the lofted array are used, flipped and shifted by 2, as
                // the two outlines of the second saw cut.
                Polyline[] lo0 = new Polyline[] { plt04g1, plt04g2 }.LoftTwoPolylines();


                cl0.Add(new Cut(-1, lo0[0].Flip().ShiftPline(2), lo0[2].Flip().ShiftPline(2), CutType.SawBlade, true)
                {
                    SawFlip90Cut = false,
                });


                // Entries 1 and 3 of this loft form the slice cut along the side quads.
                Polyline[] lo1 = new Polyline[] { ply04g1, ply04g0 }.LoftTwoPolylines();


                cl0.Add(new Cut(-1, lo1[1].Flip().ShiftPline(2), lo1[3].Flip().ShiftPline(2), CutType.SawBladeSlice)
                {
                    weight = 10,
                    SawFlip90Cut = false,
                    project = true
                });

                // Every cl1 cut is a cl0 cut turned a half turn about the Z axis at the origin, so
                // both members carry the same saw pattern in opposite orientation, and this branch
                // adds no mill cuts.
                foreach (Cut c in cl0)
                {
                    cl1.Add(c.XForm(Transform.Rotation(Math.PI, Plane.WorldXY.Origin)));

                }

                // Unlike type 0, the male volume comes from pl00 and the female volume from pl02.
                Brep m0 = BrepUtil.Loft(pl00.ToNurbsCurve(), pl00c.ToNurbsCurve(), true);
                Brep f0 = BrepUtil.Loft(pl02.ToNurbsCurve(), pl02c.ToNurbsCurve(), true);

                lh0.Rotate(RhinoMath.ToRadians(angle), Plane.WorldXY);

                foreach (Cut c in cl0)
                {
                    if (c.weight == 0) c.weight = 2;
                }

                foreach (Cut c in cl1)
                {
                    if (c.weight == 0) c.weight = 2;
                }

                Tile t32 = new Tile("BB_ScarfRaw", cl0, cl1, -1);
                t32.MVol = new Brep[] { m0 };
                t32.FVol = new Brep[] { f0 };


                // Scaling by 1.5 about the WorldXY plane stretches the tile in Z before it is
                // turned +90 degrees about Z, the opposite direction to type 0.
                t32.Transform(Transform.Scale(Plane.WorldXY, 1, 1, 1.5));
                t32.Transform(Transform.Rotation(Math.PI * 0.5, Vector3d.ZAxis, Point3d.Origin));
                t32.Transform(Transform.Rotation(RhinoMath.ToRadians(rotation), Vector3d.XAxis, Point3d.Origin));

                return t32;

            }
            else
            {
                
                Line l00 = new Line(rec00[0], rec00[1]);
                Line l02 = new Line(rec00[3], rec00[2]);

                Line l01 = new Line(rec00[1], rec00[2]);
                Line l03 = new Line(rec00[0], rec00[3]);

                double A = angle.Constrain(-0.25, 0.25);
                double O = endsOffsets.Constrain(0.05, 0.4);

                Line lh0 = new Line(l00.PointAt(0.5 - A), l02.PointAt(0.5 + A));

              

                Point3d p01 = lh0.PointAt(1 - O);
                Point3d p02 = lh0.PointAt(0 + O);

                Point3d p03 = l01.PointAt(1 - O);
                Point3d p04 = l03.PointAt(0 + O);

                Polyline pl00 = new Polyline(){ p03, p01, p02, p04, l00.From, l00.To };

                pl00.Close();

                Polyline pl02 = new Polyline() { p03, p01, p02, p04, l02.From, l02.To };

                pl02.Close();

                pl02.Reverse();

                Polyline pl00c = pl00.Translate(new Vector3d(0, 0, 1));
                Polyline pl02c = pl02.Translate(new Vector3d(0, 0, 1));

                pl02.Transform(Transform.Scale(PlaneUtil.ChangeOrigin(Plane.WorldXY, new Point3d(0, 0, 0)), 1, 1, 1 + scaleX));
                pl00.Transform(Transform.Scale(PlaneUtil.ChangeOrigin(Plane.WorldXY, new Point3d(0, 0, 0)), 1, 1, 1 + scaleX));

                pl02c.Transform(Transform.Scale(PlaneUtil.ChangeOrigin(Plane.WorldXY, new Point3d(0, 0, 0)), 1, 1, 1 + scaleX));
                pl00c.Transform(Transform.Scale(PlaneUtil.ChangeOrigin(Plane.WorldXY, new Point3d(0, 0, 0)), 1, 1, 1 + scaleX));

                // Mirroring across the YZ plane negates X, so the outlines taken before the mirror
                // is undone form a mirrored copy of the profile for the upper layer.
                Plane p20 = Plane.WorldYZ;

                pl00.Transform(Transform.Mirror(p20));
                pl00c.Transform(Transform.Mirror(p20));

                pl02.Transform(Transform.Mirror(p20));
                pl02c.Transform(Transform.Mirror(p20));

                // ply03 and ply04 are taken from the mirrored pl00 and pl00c pair at tween
                // parameters 1 and 0.499, and plx03 and plx04 from the mirrored pl02 and pl02c
                // pair, giving the upper layer for each member.
                Polyline ply04 = pl00.tweenPolylines(pl00c, 0.499);

                Polyline ply03 = pl00.tweenPolylines(pl00c, 1);


                Polyline plx04 = pl02.tweenPolylines(pl02c, 0.499);

                Polyline plx03 = pl02.tweenPolylines(pl02c, 1);

                // The second mirror restores the original orientation before the lower-layer
                // outlines are set.
                pl00.Transform(Transform.Mirror(p20));
                pl00c.Transform(Transform.Mirror(p20));

                pl02.Transform(Transform.Mirror(p20));
                pl02c.Transform(Transform.Mirror(p20));

                // The tops drop to parameter 0.501, so the lower layers end at 0.501 and the upper
                // ones start at 0.499, which leaves the two layers overlapping slightly instead of
                // meeting at one plane.
                pl00c = pl00.tweenPolylines(pl00c, 0.501);
                pl02c = pl02.tweenPolylines(pl02c, 0.501);

                // Each member gets two mill cuts, the lower layer in the original profile and the
                // upper layer in the mirrored one.
                cl0.Add(new Cut(-1, pl00, pl00c, CutType.Mill));
                cl1.Add(new Cut(-1, pl02, pl02c, CutType.Mill));

                cl0.Add(new Cut(-1, ply03, ply04, CutType.Mill));
                cl1.Add(new Cut(-1, plx03, plx04, CutType.Mill));

                List<Brep> ml = new List<Brep>();
                List<Brep> fl = new List<Brep>();


                // Each volume list holds two Breps, one lofted per layer in the same order as the
                // cuts.
                Brep m02 = BrepUtil.Loft(pl00.ToNurbsCurve(), pl00c.ToNurbsCurve(), true);
                Brep f02 = BrepUtil.Loft(pl02.ToNurbsCurve(), pl02c.ToNurbsCurve(), true);

                ml.Add(m02);
                fl.Add(f02);

                m02 = BrepUtil.Loft(ply03.ToNurbsCurve(), ply04.ToNurbsCurve(), true);
                f02 = BrepUtil.Loft(plx03.ToNurbsCurve(), plx04.ToNurbsCurve(), true);

                ml.Add(m02);
                fl.Add(f02);

                lh0.Rotate(RhinoMath.ToRadians(angle), Plane.WorldXY);

                foreach (Cut c in cl0)
                {
                    if (c.weight == 0) c.weight = 2;
                }

                foreach (Cut c in cl1)
                {
                    if (c.weight == 0) c.weight = 2;
                }

                Tile t32 = new Tile("BB_ScarfRaw", cl0, cl1, -1);
                t32.MVol = ml.ToArray();
                t32.FVol = fl.ToArray();

                // This branch turns the tile +90 degrees about Z with no extra Z stretch, then
                // applies the rotation degrees about X.
                t32.Transform(Transform.Rotation(Math.PI * 0.5, Vector3d.ZAxis, Point3d.Origin));
                t32.Transform(Transform.Rotation(RhinoMath.ToRadians(rotation), Vector3d.XAxis, Point3d.Origin));

                return t32;

            }

        }
    }
}
