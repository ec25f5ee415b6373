/*
 * Builds joint tile templates from a unit cube centred on the origin. The cube's eight corners and
 * six faces are returned as fresh point arrays, and the factory methods scale, reshape and loft
 * them into a Tile. Each Tile gets two Cut lists plus MVol and FVol breps, and is then scaled and
 * rotated as a whole, so all construction happens in unit-cube coordinates first. RebuildTile maps
 * a stored tile name and parameter array back onto the matching factory.
 */
using System;
using System.Collections.Generic;
using NGonsCore;
using Rhino.Geometry;
using Rhino;

namespace RhinoJoint2
{
    public static partial class TileModels
    {
        /// <summary>
        /// Corners of the unit cube centred on the origin: first the bottom square (z = -0.5),
        /// counter-clockwise from (-0.5, -0.5), then the top square in the same order. A new array
        /// is built on every get, so callers may edit the result without affecting later reads.
        /// </summary>
        public static Point3d[] Box
        {
            get
            {
                return new Point3d[]
                {
                    new Point3d(-0.5, -0.5, -0.5),
                    new Point3d(0.5, -0.5, -0.5),
                    new Point3d(0.5, 0.5, -0.5),
                    new Point3d(-0.5, 0.5, -0.5),
                    new Point3d(-0.5, -0.5, 0.5),
                    new Point3d(0.5, -0.5, 0.5),
                    new Point3d(0.5, 0.5, 0.5),
                    new Point3d(-0.5, 0.5, 0.5),
                };
            }
        }

        /// <summary>
        /// Bottom face at z = -0.5, in the same corner order as the first four Box points.
        /// </summary>
        public static Point3d[] Rec00
        {
            get
            {
                return new Point3d[]
                {
                    new Point3d(-0.5, -0.5, -0.5),
                    new Point3d(0.5, -0.5, -0.5),
                    new Point3d(0.5, 0.5, -0.5),
                    new Point3d(-0.5, 0.5, -0.5),
                };
            }
        }

        /// <summary>
        /// Top face at z = 0.5, lying directly above Rec00 corner by corner.
        /// </summary>
        public static Point3d[] Rec01
        {
            get
            {
                return new Point3d[]
                {
                    new Point3d(-0.5, -0.5, 0.5),
                    new Point3d(0.5, -0.5, 0.5),
                    new Point3d(0.5, 0.5, 0.5),
                    new Point3d(-0.5, 0.5, 0.5),
                };
            }
        }
        /// <summary>
        /// Face at y = -0.5. Its points match Rec11 index by index except for the sign of y, and
        /// BB_Surface relies on this when it averages the two into a midplane square.
        /// </summary>
        public static Point3d[] Rec10
        {
            get
            {
                return new Point3d[]
                {
                    new Point3d(-0.5, -0.5, -0.5),
                    new Point3d(0.5, -0.5, -0.5),
                    new Point3d(0.5, -0.5, 0.5),
                    new Point3d(-0.5, -0.5, 0.5),
                };
            }
        }
        /// <summary>
        /// Face at y = 0.5, paired index by index with Rec10.
        /// </summary>
        public static Point3d[] Rec11
        {
            get
            {
                return new Point3d[]
                {
                    new Point3d(-0.5, 0.5, -0.5),
                    new Point3d(0.5, 0.5, -0.5),
                    new Point3d(0.5, 0.5, 0.5),
                    new Point3d(-0.5, 0.5, 0.5),
                };
            }
        }
        /// <summary>
        /// Face at x = 0.5.
        /// </summary>
        public static Point3d[] Rec20
        {
            get
            {
                return new Point3d[]
                {
                    new Point3d(0.5, -0.5, -0.5),
                    new Point3d(0.5,  0.5, -0.5),
                    new Point3d(0.5,  0.5, 0.5),
                    new Point3d(0.5, -0.5, 0.5),
                };
            }
        }
        /// <summary>
        /// Face at x = -0.5, matching Rec20 index by index except for the sign of x.
        /// </summary>
        public static Point3d[] Rec21
        {
            get
            {
                return new Point3d[]
                {
                    new Point3d(-0.5, -0.5, -0.5),
                    new Point3d(-0.5,  0.5, -0.5),
                    new Point3d(-0.5,  0.5, 0.5),
                    new Point3d(-0.5, -0.5, 0.5),
                };
            }
        }

        /// <summary>
        /// Recreates a tile from the name and parameter array it carries. Only the BB_Surface name
        /// is recognised, with p[0] to p[5] passed positionally as angle, volumentetric, p0, p1, p2
        /// and tileScale. Every other name, including DD_QuadBeamCollision, yields null.
        /// </summary>
        public static Tile RebuildTile(Tile tile)
        {
            double[] p = tile.tileParameters;
            switch (tile.name)
            {
                case "BB_Surface":
                    // p must hold at least six entries.
                    return BB_Surface(p[0], p[1], p[2], p[3], p[4], p[5]);

                default: return null;
            }
        }

        /// <summary>
        /// Lofts a cut outline between z = -0.5 and z = 0.5, then rotates the tile by rotation
        /// degrees about the world X axis through the origin. Type 0 uses a six-sided outline
        /// pinched at two opposite midpoints, and type 1 uses an eight-sided outline whose female
        /// side is the male one turned half a turn. Any type other than exactly 0 or 1 returns
        /// null.
        /// </summary>
        public static Tile BB_Key(
          double type = 0,
          double angle = 0.1,
          double endsOffsets = 0.1,
          double scaleZ = 0,
          double scaleX = 0, 
          double rotation = 0)
        {
            Point3d[] pa = Rec00;
            Point3d[] pb = Rec01;

            // scaleZ multiplies the y coordinates by 1 + scaleZ about the origin, so the square
            // stays centred. For example, scaleZ = 0.2 moves y = ±0.5 to ±0.6.
            pa = PointUtil.XForm(pa, Transform.Scale(Plane.WorldXY, 1, 1 + scaleZ, 1));
            pb = PointUtil.XForm(pb, Transform.Scale(Plane.WorldXY, 1, 1 + scaleZ, 1));

            // scaleX multiplies x by 1 + scaleX. Both scales are diagonal and centred on the
            // origin, so their order does not change the result.
            pa = PointUtil.XForm(pa, Transform.Scale(Plane.WorldXY, 1 + scaleX, 1, 1));
            pb = PointUtil.XForm(pb, Transform.Scale(Plane.WorldXY, 1 + scaleX, 1, 1));

            List<Cut> cuts0 = new List<Cut>(4);
            List<Cut> cuts1 = new List<Cut>(4);

            if (type == 0)
            {
                // Hexagon around the bottom square, with the midpoints of edges 0-1 and 2-3
                // inserted as vertices 1 and 4.
                Polyline plA = new Polyline() {
                    pa[0],
                    (pa[0] + pa[1]) * 0.5,
                    pa[1],
                    pa[2],
                    (pa[2] + pa[3]) * 0.5,
                    pa[3],
                };
                // Close appends a copy of the first point, so the midpoints stay at indices 1 and
                // 4.
                plA.Close();

                // delta runs from the midpoint of edge 0-1 to the square's centre. Moving vertex 1
                // forward by half of it and vertex 4 back by half pinches both sides toward the
                // middle. Unscaled, delta = (0, 0.5, 0), so vertices 1 and 4 land at y = -0.25 and
                // y = 0.25, a waist half the full width.
                Vector3d delta = (pa[0] + pa[2]) * 0.5 - plA[1];
                plA[1] += delta * 0.5;
                plA[4] -= delta * 0.5;


                // Same construction on the top square, so the two outlines lie vertex for vertex
                // above each other.
                Polyline plB = new Polyline() {
                    pb[0],
                    (pb[0] + pb[1]) * 0.5,
                    pb[1],
                    pb[2],
                    (pb[2] + pb[3]) * 0.5,
                    pb[3],
                };
                plB.Close();

                Vector3d deltaB = (pb[0] + pb[2]) * 0.5 - plB[1];
                plB[1] += deltaB * 0.5;
                plB[4] -= deltaB * 0.5;


                Brep loftedBrep = BrepUtil.Loft(plA, plB, true);

                // The same outline pair goes into both cut lists, and the same loft becomes both
                // MVol and FVol, so both sides of the joint share one shape.
                cuts0.Add(new Cut(-1, plA, plB,
                CutType.Mill,
                false, false, 0, true, false, false)
                { merge = true, CutOrHole = false });
                cuts1.Add(new Cut(-1, plA, plB,
                CutType.Mill,
                false, false, 0, true, false, false)
                { merge = true, CutOrHole = false });




                Tile t = new Tile(
                  "BB_Butterfy",
                  cuts0,
                  cuts1);

                t.MVol = new Brep[] { loftedBrep };
                t.FVol = new Brep[] { loftedBrep };

                // Rotation comes last, after all construction in the cube frame; degrees are
                // converted to radians for the Rhino transform.
                t.Transform(Transform.Rotation(
                  RhinoMath.ToRadians(rotation),
                  Vector3d.XAxis,
                  Point3d.Origin
                  ));

                return t;
            }

            else if (type == 1)
            {
                // Vertices 0 to 3 come from the scaled square pa, while vertices 4 to 7 come from
                // a fresh unscaled Rec00, so scaleX and scaleZ reshape only one side. Unscaled,
                // vertices 3 and 4 coincide at (0, -0.5, -0.5), and vertices 7 and 0 coincide at
                // (0, 0.5, -0.5).
                Polyline plA = new Polyline() {
                  (pa[2] + pa[3]) * 0.5,
                  pa[3],
                  pa[0],
                  (pa[0] + pa[1]) * 0.5,
                  (Rec00[0] + Rec00[1]) * 0.5,
                  Rec00[1],
                  Rec00[2],
                  (Rec00[2] + Rec00[3]) * 0.5,
                };

                // delta goes from vertex 1 (corner pa[3]) to the midpoint of the left edge.
                // Unscaled it is (0, -0.5, 0), so vertex 0 moves to y = 0.25 and vertex 3 to y =
                // -0.25, while vertices 4 and 7 stay on the outer edges and give a stepped
                // outline.
                Vector3d delta = (pa[0] + pa[3]) * 0.5 - plA[1];
                plA[0] += delta * 0.5;
                plA[3] -= delta * 0.5;

                // Close runs after the edit, so the closing point copies the moved vertex 0.
                plA.Close();
                plA = plA.ShiftPline(1);

                // plB sits one unit above plA, at z = 0.5, the top of the cube.
                Polyline plB = plA.Translate(Vector3d.ZAxis);

                // The copy constructor keeps plA and plB unrotated. The half turn about Z through
                // the origin maps (x, y) to (-x, -y), giving the female outline.
                Polyline plArot = new Polyline(plA).XForm(Transform.Rotation(Math.PI, Vector3d.ZAxis, Point3d.Origin));
                Polyline plBrot = new Polyline(plB).XForm(Transform.Rotation(Math.PI, Vector3d.ZAxis, Point3d.Origin));

                Brep loftedBrep = BrepUtil.Loft(plA, plB, true);
                Brep loftedBrepRT = BrepUtil.Loft(plArot, plBrot, true);
                

                cuts0.Add(new Cut(-1, plA, plB,
                CutType.Mill,
                false, false, 0, true, false, false)
                { merge = true, CutOrHole = false });
                cuts1.Add(new Cut(-1, plArot, plBrot,
                CutType.Mill,
                false, false, 0, true, false, false)
                { merge = true, CutOrHole = false });

                var t = new Tile(
                  "BB_Butterfy",
                  cuts0,
                  cuts1);
                // Unlike type 0, MVol and FVol here are separate breps, one per orientation.
                t.MVol = new Brep[] { loftedBrep };
                t.FVol = new Brep[] { loftedBrepRT };

                t.Transform(Transform.Rotation(
                  RhinoMath.ToRadians(rotation),
                  Vector3d.XAxis,
                  Point3d.Origin));

                return t;
            }
            return null;
        }

        /// <summary>
        /// Builds a plate-like tile from the square midway between the y = ±0.5 faces, scaled by 1
        /// + p0 in x and 1 + p1 in z. The rounded volumentetric value picks the branch, and
        /// tileScale scales the finished tile uniformly about the origin before it is turned into
        /// place.
        /// </summary>
        public static Tile BB_Surface(
          double angle = 0,
          double volumentetric = 0,
          double p0 = 0.5, double p1 = 1, double p2 = 0,
          double tileScale = 1.1
        )
        {
            string tName = "BB_Surface";

            // Math.Round uses banker's rounding by default, so 0.5 gives 0 and 1.5 gives 2. Values
            // below 0.5, and negatives, fall to the else branch.
            double vol = Math.Round(volumentetric, 0);

            Point3d[] ptsA = Rec11;
            Point3d[] ptsB = Rec10;

            if (vol > 0.99999)
            {
                // Midplane square at y = 0, with corners (-0.5, 0, -0.5), (0.5, 0, -0.5), (0.5, 0,
                // 0.5) and (-0.5, 0, 0.5).
                Point3d[] pts = new Point3d[] {
                  (ptsA[0] + ptsB[0]) * 0.5,
                  (ptsA[1] + ptsB[1]) * 0.5,
                  (ptsA[2] + ptsB[2]) * 0.5,
                  (ptsA[3] + ptsB[3]) * 0.5,
                };

                // The y factor 1 + p2 has no effect here because every point has y = 0. With the
                // defaults p0 = 0.5 and p1 = 1, the square grows to x = ±0.75 and z = ±1.
                pts = PointUtil.XForm(pts, Transform.Scale(Plane.WorldXY, 1 + p0, 1 + p2, 1 + p1));

                // vec = (0, 0.5, 0), half the cube's depth, used below to offset the outline
                // across y.
                Vector3d vec = (ptsA[0] - ptsB[0]) * 0.5;

                Line ln0 = new Line(pts[0], pts[1]);
                Line ln1 = new Line(pts[3], pts[2]);

                int intvol = (int)vol;
                intvol += intvol % 2;

                var pts0 = PointUtil.InterpolatePoints(pts[1], pts[0], intvol, true);
                var pts1 = PointUtil.InterpolatePoints(pts[2], pts[3], intvol, true);

                if (pts0.Length == 4)
                    if (volumentetric % 1 > 0.1)
                    {
                        Line ln00 = new Line(pts0[1], pts0[2]);
                        Line ln01 = new Line(pts1[1], pts1[2]);

                        ln00.Transform(Transform.Scale(
                          ln00.Mid(),
                          volumentetric % 1
                          ));
                        ln01.Transform(Transform.Scale(
                          ln01.Mid(),
                          volumentetric % 1
                          ));

                        pts0[1] = ln00.From;
                        pts0[2] = ln00.To;

                        pts1[1] = ln01.From;
                        pts1[2] = ln01.To;
                    }

                Polyline[] plsA = new Polyline[pts0.Length - 1];
                Polyline[] plsB = new Polyline[pts0.Length - 1];

                for (int i = 0; i < pts0.Length - 1; i++)
                {
                    plsA[i] = new Polyline() {
                        pts0[i],
                        pts0[i + 1],
                        pts1[i + 1],
                        pts1[i],
                    };
                    plsA[i].Close();

                    int m = i % 2 == 0 ? -1 : -1;
                    plsB[i] = plsA[i].Translate(vec * 0.5 * m);
                }

                List<Cut> cuts0 = new List<Cut>();
                List<Cut> cuts1 = new List<Cut>();

                // plnA is the scaled midplane square. plnB lies on it with zero offset, plnC at y
                // = 0.5, plnD at y = -0.25 and plnE at y = -0.5.
                Polyline plnA = new Polyline(pts);
                plnA.Close();
                Polyline plnB = plnA.Translate(vec * 0);
                var plnC = plnA.Translate(vec);
                var plnD = plnA.Translate(-vec * 0.5);
                var plnE = plnA.Translate(-vec);

                // The female cut spans the slab from y = -0.5 to y = -0.25, a quarter of the
                // depth.
                cuts1.Add(new Cut(-1,
                  plnD.ShiftPline(2),
                  plnE.ShiftPline(2),
                  CutType.SawBlade,
                  false, false, 0, false, false, true)
                { SawFlip90Cut = true }
                );

                // The male cut spans y = 0 to y = 0.5. Both of its outlines get the same flip and
                // shift, so they are treated alike before the loft.
                cuts0.Add(new Cut(-1,
                  plnB.Flip().ShiftPline(1),
                  plnC.Flip().ShiftPline(1),
                  CutType.SawBlade,
                  false, false, 0, false, false, true)
                { SawFlip90Cut = true }
                );

                Tile t = new Tile(tName, cuts0, cuts1);

                // Each cut is lofted between its two outlines, and the lofts of each side are
                // unioned; with one cut per side, each union has a single input.
                Brep[] lofM = new Brep[cuts0.Count];

                for (int i = 0; i < cuts0.Count; i++)
                {
                    lofM[i] = BrepUtil.Loft(cuts0[i].plines[0], cuts0[i].plines[1], true);
                }
                Brep[] lofF = new Brep[cuts1.Count];
                for (int i = 0; i < cuts1.Count; i++)
                {
                    lofF[i] = BrepUtil.Loft(cuts1[i].plines[0], cuts1[i].plines[1], true);
                }

                t.MVol = BrepUtil.BooleanUnion(lofM);
                t.FVol = BrepUtil.BooleanUnion(lofF);

                // Order matters: uniform scale about the origin, then -90° about Z, then 90° about
                // X. Tracing the axes, original x ends on -z, original y on x and original z on
                // -y, so the slab thickness finishes along world X.
                t.Transform(Transform.Scale(Point3d.Origin, tileScale));
                t.Transform(Transform.Rotation(RhinoMath.ToRadians(-90), Vector3d.ZAxis, Point3d.Origin));
                t.Transform(Transform.Rotation(RhinoMath.ToRadians(90), Vector3d.XAxis, Point3d.Origin));
                return t;
            }
            else
            {
                // Same midplane square, left unscaled while the outlines below are built.
                Point3d[] pts = new Point3d[] {
                  (ptsA[0] + ptsB[0]) * 0.5,
                  (ptsA[1] + ptsB[1]) * 0.5,
                  (ptsA[2] + ptsB[2]) * 0.5,
                  (ptsA[3] + ptsB[3]) * 0.5,
                };

                List<Polyline> pls;

                Polyline[] plsB;

                pls = new List<Polyline>();

                pls.Add(new Polyline(new Point3d[] {
          ptsA[0],
          ptsA[1],
          pts[1],
          pts[0],
          ptsA[0],
        }));

                pls.Add(new Polyline(new Point3d[] {
          ptsA[3],
          ptsA[2],
          pts[2],
          pts[3],
          ptsA[3],
        }));

                // plnMid lies at y = 0, plnA at y = 0.5 and plnB at y = -0.5, each closed.
                Polyline plnMid = new Polyline(pts);
                plnMid.Close();
                Polyline plnA = new Polyline(ptsA);
                plnA.Close();
                Polyline plnB = new Polyline(ptsB);
                plnB.Close();

                // The male pair is the midplane and the y = 0.5 face, a half-depth slab.
                pls = new List<Polyline>() {
          plnMid,
          plnA
        };

                // The list holds plnMid and plnA themselves, not copies, and plnMid is reused in
                // plsB below.
                PolylineUtil.Transform(pls,
                    Transform.Scale(Plane.WorldXY, 1 + p0, 1 + p2, 1 + p1));

                List<Polyline> plsSide = new List<Polyline>();

                plsSide.Add(new Polyline(new Point3d[] {
        ptsB[1],
        ptsB[2],
        pts[2],
        pts[1],
        ptsB[1],
      }));

                plsSide.Add(new Polyline(new Point3d[] {
        ptsB[0],
        ptsB[3],
        pts[3],
        pts[0],
        ptsB[0],
      }));

                plsB = plsSide.ToArray();
                PolylineUtil.Transform(plsB,
                    Transform.Scale(Plane.WorldXY, 1 + p0, 1 + p2, 1 + p1));

                // The female pair is the midplane and the y = -0.5 face, so the two slabs meet at
                // y = 0.
                plsB = new Polyline[] { plnMid, plnB };


                // Halving the count gives one cut per consecutive pair of outlines. Both sides
                // hold two outlines, so each array ends up with exactly one cut.
                Cut[] cutsA = new Cut[(int)(pls.Count * 0.5)];
                Cut[] cutsB = new Cut[(int)(plsB.Length * 0.5)];

                for (int i = 0; i < pls.Count; i += 2)
                    cutsA[(int)(i * 0.5)] = new Cut(-1,
                      pls[i],
                      pls[i + 1],
                      CutType.SawBlade,
                      false, false, 0, false, false, true)
                    {
                        SawFlip90Cut = true,
                        rotatable = true
                    };
                
                // Female outlines get ShiftPline(1), while the male ones are used as they are.
                for (int i = 0; i < plsB.Length; i += 2)
                    cutsB[(int)(i * 0.5)] = new Cut(-1,
                      plsB[i].ShiftPline(1),
                      plsB[i + 1].ShiftPline(1),
                      CutType.SawBlade,
                      false, false, 0, false, false, true)
                    {
                        SawFlip90Cut = true,
                        rotatable = true
                    };

                Tile t = new Tile(
                  tName,
                  cutsA,
                  cutsB);

                // Each side is lofted through NURBS curves of its first two outlines.
                Brep lofM = BrepUtil.Loft(pls[0].ToNurbsCurve(),
                  pls[1].ToNurbsCurve(), true);
                Brep lofF = BrepUtil.Loft(plsB[0].ToNurbsCurve(),
                  plsB[1].ToNurbsCurve(), true);

                lofM.Faces.RemoveAt(3);
                lofF.Faces.RemoveAt(3);

                t.MVol = new Brep[] { lofM };
                t.FVol = new Brep[] { lofF };

                // Only the scale and the -90° turn about Z apply here, with no X turn. Original y
                // ends along world X, original x along -Y, and z stays vertical.
                t.Transform(Transform.Scale(Point3d.Origin, tileScale));
                t.Transform(Transform.Rotation(RhinoMath.ToRadians(-90), Vector3d.ZAxis, Point3d.Origin));

                return t;
            }
        }
        /// <summary>
        /// Builds a tile with a single Mill cut lofted straight through the cube, from the y = 0.5
        /// face to the y = -0.5 face, and an empty second cut list. Only MVol is assigned, and no
        /// transform is applied. Only volumentetric values that round to 0, from -0.5 to 0.5 under
        /// banker's rounding, produce a tile; all others return null.
        /// </summary>
        public static Tile DD_QuadBeamCollision(
          double angle = 0,
          double volumentetric = 0,
          double p0 = 0.5, double p1 = 1, double p2 = 0,
          double tileScale = 1.1
        )
        {
            string tName = "DD_QuadBeamCollision";

            double vol = Math.Round(volumentetric, 0);
            if(vol == 0)
            { 
                Point3d[] ptsA = Rec11;
                Point3d[] ptsB = Rec10;
                Point3d[] pts = new Point3d[] {
                  (ptsA[0] + ptsB[0]) * 0.5,
                  (ptsA[1] + ptsB[1]) * 0.5,
                  (ptsA[2] + ptsB[2]) * 0.5,
                  (ptsA[3] + ptsB[3]) * 0.5,
                };
                // The two faces' points correspond index by index, so the loft runs straight along
                // y.
                Polyline[] plsOG = new Polyline[] {
                  ptsA.ToPolyline(true),
                  ptsB.ToPolyline(true),
                };
                Cut[] cutsT = new Cut[]
                {
                    new Cut(-1,
                  plsOG[0],
                  plsOG[1],
                  CutType.Mill,
                  false, false, 0, false, false, true)
                  };

                Cut[] cutsB = new Cut[]
                {

                };

                Tile t = new Tile(
                  tName,
                  cutsT,
                  cutsB);

                Brep brpM = BrepUtil.Loft(plsOG[0].ToNurbsCurve(),
                  plsOG[1].ToNurbsCurve(), true);

                t.MVol = new Brep[] { brpM };

                return t;
            }
            return null;
        }
    }
}
