/*
 * Attaches tiles to the joints found by GetNeighbours and turns each tile into male and female
 * cuts on the joint's two elements. SolveJoints(tiles) first stores the tiles with
 * AddPrecomputedTiles, where X tiles go straight to an element as a cut. SolveJoints() then copies
 * each stored tile to one joint or to all joints, narrows each joint's tiles to the names listed
 * on its two outlines, and calls the solver for the joint's collision type. FF places screw-dowel
 * drills, using MeshPlaneDir to reach the element surfaces, and RebuildCuttingVolumesFromTile fits
 * a placed tile's drill lines and cylinders to the element meshes. Cuts only accumulate in
 * elements[...].cuts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NGonsCore;

using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.DocObjects;


namespace RhinoJoint2
{
    public partial class Model
    {
        public void SolveJoints(List<Tile> tiles)
        {
            AddPrecomputedTiles(tiles);
            SolveJoints();
        }

        public void SolveJoints()
        {
            foreach (KeyValuePair<string, Tile> t in precomputedTiles)
            {
                // X tiles were already applied as cuts in AddPrecomputedTiles, so they are skipped
                // here.
                if (t.Value.name[0] == 'X')
                {
                    continue;
                }
                else
                {
                    // A negative idOfGlobalJointList gives every joint its own copy; otherwise it
                    // must be a valid index into joints. Separate copies let each joint transform
                    // its tile on its own.
                    if (t.Value.idOfGlobalJointList < 0)
                    {
                        foreach (Joint j in joints)
                            j.tiles.Add(t.Value.Duplicate());
                    }
                    else
                    {
                        joints[t.Value.idOfGlobalJointList].tiles.Add(t.Value.Duplicate());
                    }
                }
            }

            //=== distributing tiles
            foreach (Joint j in joints)
            {
                // Joints whose e0 is -1, as made by the LineLine, PlaneFace and mesh searches,
                // keep every tile given to them.
                if (j.tiles == null) continue;
                if (j.tiles.Count == 0) continue;
                if (j.e0 == -1) continue;

                string[] ss = new string[j.tiles.Count];
                Dictionary<string, Tile> ssT = new Dictionary<string, Tile>();

                for (int i = 0; i < j.tiles.Count; i++)
                {
                    ss[i] = j.tiles[i].name;
                    // Tiles with the same name (such as repeated ScrewDowels) share one entry.
                    ssT[j.tiles[i].name] = j.tiles[i];
                }

                // Tile names listed on either joint outline form the allowed set; when none are
                // listed, the joint keeps all its tiles.
                HashSet<string> tilesF = new HashSet<string>();
                if (elements[j.f0].outlines[j.e0].tileNames != null)
                {
                    foreach (string s in elements[j.f0].outlines[j.e0].tileNames)
                        tilesF.Add(s);
                }


                if (elements[j.f1].outlines[j.e1].tileNames != null)
                {
                    foreach (string s in elements[j.f1].outlines[j.e1].tileNames)
                        tilesF.Add(s);
                }

                if (tilesF.Count == 0) continue;

                // Joint tiles BB_Finger_In and AB_TenonMortise with outline names {BB_Finger_In}
                // leave only BB_Finger_In. No common name leaves an empty list, and Intersect also
                // drops repeated names.
                string[] ii = ss.Intersect(tilesF.ToArray()).ToArray();
                List<Tile> tiles = new List<Tile>();
                if (ii.Length != 0)
                {
                    foreach (string s in ii)
                    {
                        tiles.Add(ssT[s]);
                    }
                }

                j.tiles = tiles;
            }

            // Each joint goes to the solver for its collision type. FaceFace joints run SideSide
            // or SideTop first and FF after, so FF's top-to-side branch reads jointLines[0] as
            // SideTop rewrote it.
            foreach (Joint j in joints)
            {
                if (j.collisionType == CollisionType.PlaneFace)
                {
                    CrossLap(j);
                }
                else if (j.collisionType == CollisionType.QuadBeamCollision)
                {
                    QuadBeamCollision(j);
                }
                else if (j.collisionType == CollisionType.FaceFace)
                {
                    // OutlineType values are compared by absolute integer value: both equal to 2
                    // with real outline indices means side to side, and a sum of 3 means side to
                    // top.
                    if (Math.Abs((int)j.types[0]) == 2 && Math.Abs((int)j.types[1]) == 2 && j.e0 > -1 && j.e1 > -1)
                    {
                        SideSide(j, scale: 1);
                    }
                    else
                    {
                        if (Math.Abs((int)j.types[0]) + Math.Abs((int)j.types[1]) == 3)
                        {
                            SideTop(j);
                        }
                    }

                    FF(j);

                }
                else if (j.collisionType == CollisionType.Unset)
                {
                    End(j);
                }

            }
        }

        /// <summary>
        /// Places ScrewDowels drills across a FaceFace joint. It picks the drill lines and a plane,
        /// divides each line into drill points, and finds from each point the lines to both
        /// elements' far surfaces. It then adds male drill cuts to f0 and female cuts to f1.
        /// </summary>
        public void FF(Joint j)
        {
            Element m = elements[j.f0];
            Element f = elements[j.f1];

            Vector3d e = Vector3d.Unset;
            // When both outline indices exceed 1, e is the ev vector of the element with the
            // larger fID: with fID 4 on f0 and 9 on f1, ev[e1 - 2] of f1 is read.
            if (j.e0 > 1 && j.e1 > 1)
            {
                string ee = m.fID > f.fID ? j.f0 : j.f1;
                int eee = m.fID > f.fID ? j.e0 : j.e1;
                e = elements[ee].ev[eee - 2];
            }

            Polyline f0Clines = elements[j.f0].outlines[j.e0].plines[0];
            Polyline f1Clines = elements[j.f1].outlines[j.e1].plines[0];

            Line ov = Line.Unset;
            Line ovv = Line.Unset;
            bool sjt = false;

            // Type magnitudes that sum to 4 mark beam to beam. A sum of 3 marks top to side, which
            // uses the joint line as both overlap lines.
            bool beamToBeam = (Math.Abs((int)j.types[0]) + Math.Abs((int)j.types[1])) == 4;
            if (Math.Abs((int)j.types[0]) + Math.Abs((int)j.types[1]) == 3)//top to side==3
            {
                ///====l: Overlap
                ov = j.jointLines[0];
                ovv = j.jointLines[0];
                sjt = true;
            }
            else
            {
                ov = PolylineUtil.PlinePlane(f0Clines, elements[j.f0].outlinesCenter.plane);
                ovv = PolylineUtil.PlinePlane(f1Clines, elements[j.f1].outlinesCenter.plane);
            }

            bool beamToQuad = false;
            // An unset overlap line ends FF unless both outline indices are below 2, in which case
            // beamToQuad is set.
            if (ov == Line.Unset || ovv == Line.Unset)
            {
                if (j.e0 < 2 && j.e1 < 2) beamToQuad = true;
                else return;
            }

            // cPl is the averaged overlap and cPlane is cPl turned 90° about the joint area's
            // normal. xxPlane is cPlane turned again about cPl, and its length later scales the
            // twist offsets.
            Line cPl = ov.LineLineOverlapAverage(ovv);
            Line cPlane = cPl.
                XForm(Rhino.Geometry.Transform.Rotation(Math.PI / 2, j.jointArea[0].plane().ZAxis, cPl.Mid()));

            Line xxPlane = cPlane.
                XForm(Rhino.Geometry.Transform.Rotation(Math.PI / 2, cPl.Direction, cPlane.Mid()));

            Line[] pp = new Line[] { cPl };

            foreach (Tile t in j.tiles)
            {
                if (!t.name.Contains("ScrewDowels")) continue;

                // Direction [8] filters the tile: 1 needs beam to beam, 2 needs top to side, and 3
                // or more needs beamToQuad; other values below 3 pass without a check. A mismatch
                // returns from FF, so later tiles of this joint are not placed either.
                var pDir = Math.Abs(t.tileParameters[8]);

                //"[0]: Spirality Factor || [1]: Rod Length || [2]: Tile Axis Cuts || [3]: Rod Diameter"
                //"[4]: Rod Extension || [5]: Twist Angle || [6]: 0"
                //"[7]: ScrewSpace || [8]: Direction || [9]: 0"

                //--------- Screw Direction

                if (pDir > 0)
                {
                    if (pDir == 1)
                    {
                        if (!beamToBeam) return;
                    }
                    else if (pDir == 2)
                    {
                        if (!sjt) return;
                    }
                    else if (pDir >= 3)
                    {
                        if (!beamToQuad) return;
                        Point3d m0 = j.jointArea[0].CenterPoint();
                        // Direction 3 and above drills along the joint area's sides, scaled about
                        // its center by 1 minus the fraction of the direction, held to 0.5–1: 3.2
                        // gives 0.8, 3.7 gives 0.5 and 3 gives 1.
                        double s = MathUtil.Constrain(1 - (pDir % 1), 0.5, 1.0);
                        Polyline xformLs = j.jointArea[0].XForm(Rhino.Geometry.Transform.Scale(m0, s));
                        pp = xformLs.GetSegments();
                    }
                }



                ///=== Duplicate Tile
                Tile piece = t.Duplicate();
                
                for (int i = 0; i < pp.Length; i++)
                {
                    Line c = pp[i];
                    

                    foreach (Polyline jyy in j.jointArea)
                    {
                        Plane pp_ = jyy.plane();
                        // When e is set, an area whose normal is more than 45° from e ends FF;
                        // otherwise the drill plane's normal becomes e.
                        if (e != Vector3d.Unset)
                        {
                            if (e.GetAngle90 (pp_.ZAxis) > 45) {
                                return;
                            }
                            pp_ = new Plane(pp_.Origin, e);
                        }
                            

                        ///=================================================
                        if (Math.Abs((int)j.types[0]) + Math.Abs((int)j.types[1]) == 3)//top to side==3
                        {
                            // For top to side, the plane's normal comes from the joint outline
                            // plane of j.f1 when j.f0's type is B0, and of j.f0 otherwise. The
                            // plane is then aligned to world Z and turned 90° about its own
                            // normal.
                            sjt = true;
                            int m__ = (j.types[0] == OutlineType.B0) ? 1 : 0;

                            string[] keys = new string[] { j.f0, j.f1 };
                            int[] idd = new int[] { j.e0, j.e1 };

                            Plane M3 = elements.GetOutlinePlane(keys[m__], idd[m__]);

                            ///=== Z axis of tile
                            pp_ = new Plane(pp_.Origin, M3.ZAxis);
                            pp_ = pp_.AlignPlane(Vector3d.ZAxis);
                            pp_.Rotate(Math.PI / 2, pp_.ZAxis, pp_.Origin);
                        }

                        ///=================================================
                        double r = t.tileParameters[7] > 0 ? Math.Min (c.ExtendLine(t.tileParameters[1]).Length / t.tileParameters[7], 50) : (int)Math.Abs (t.tileParameters[0]) + 1;
                        if (r < 0.5) return;
                        ///=== Drill line divides
                        c.ExtendLine(t.tileParameters[1]).ToNurbsCurve().
                            DivideByCount((int)r, false, out Point3d[] drill);

                        // Dividing into (int)r segments without the ends gives (int)r - 1 inner
                        // points, for example 3 when r is 4.
                        if (drill == null) return;


                        Plane[] pllns = new Plane[] { pp_ };
                        if (drill != null)
                        {
                            pllns = new Plane[drill.Length];
                            for (int jj = 0; jj < drill.Length; jj++)
                            {
                                pllns[jj] = pp_.ChangeOrigin(drill[jj]);
                            }
                        }

                        ///=============
                        Line[] lns = MeshPlaneDir(m.bboxAligned, f.bboxAligned, m.mesh, f.mesh, pp_);

                        if (lns == null)
                        {
                            continue;
                        }
                        ///============

                        List<Polyline> drillToTakeMaleCut_ = new List<Polyline>();
                        List<Polyline> drillToTakeFemaleCut_ = new List<Polyline>();

                        List<Rhino.Geometry.Brep> vol = new List<Brep>();
                        List<Rhino.Geometry.Brep> vol2 = new List<Brep>();

                        foreach (Plane g in pllns)
                        {
                            Line[] lns2 = new Line[lns.Length];

                            for (int i0 = 0; i0 < lns2.Length; i0++)
                            {
                                Line ln = lns[i0];
                                lns2[i0] = ln.XForm(Rhino.Geometry.Transform.PlaneToPlane(pp_, g));
                            }

                            for (int i0 = 0; i0 < lns2.Length; i0++)
                            {
                                // The floor of [5] picks the rod turn. 1 turns about X and slides
                                // along c by the fraction of [5], so 1.25 moves a quarter of c. 2
                                // and 6 turn about X, then Y, in opposite senses and, when [0] is
                                // negative, slide along the normal. 3, 4 and 5 only turn.
                                switch (Math.Floor(t.tileParameters[5]))
                                {
                                    case 1: lns2[i0].Transform(Rhino.Geometry.Transform.Rotation(Math.PI / 2, pp_.XAxis, pp_.Origin));
                                        lns2[i0].Transform(Rhino.Geometry.Transform.Translation(c.Direction * (t.tileParameters[5] % 1))); break;

                                    case 2: lns2[i0].Transform(Rhino.Geometry.Transform.Rotation(Math.PI / 2, pp_.XAxis, pp_.Origin));
                                        lns2[i0].Transform(Rhino.Geometry.Transform.Rotation(Math.PI / 2, pp_.YAxis, pp_.Origin));
                                        // C# keeps the sign in %, so [0] = -2.3 gives -0.3, and
                                        // the slide goes along +ZAxis by 0.3 of xxPlane's length.
                                        if (t.tileParameters[0] < 0)
                                        {
                                            lns2[i0].Transform(Rhino.Geometry.Transform.Translation(-pp_.ZAxis * xxPlane.Length * (t.tileParameters[0] % 1)));
                                        }
                                        break;
                                        
                                    case 6: lns2[i0].Transform(Rhino.Geometry.Transform.Rotation(-Math.PI / 2, pp_.XAxis, pp_.Origin));
                                        lns2[i0].Transform(Rhino.Geometry.Transform.Rotation(-Math.PI / 2, pp_.YAxis, pp_.Origin));
                            
                                        if (t.tileParameters[0] < 0)
                                        {
                                            lns2[i0].Transform(Rhino.Geometry.Transform.Translation(-pp_.ZAxis * xxPlane.Length * (t.tileParameters[0] % 1)));
                                        }
                                        break;

                                    case 3: lns2[i0].Transform(Rhino.Geometry.Transform.Rotation(Math.PI / 2, pp_.ZAxis, pp_.Origin));
                                        break;

                                    case 4: lns2[i0].Transform(Rhino.Geometry.Transform.Rotation(Math.PI / 2, pp_.YAxis, pp_.Origin));
                                        break;

                                    case 5: lns2[i0].Transform(Rhino.Geometry.Transform.Rotation(Math.PI / 2, pp_.YAxis, pp_.Origin));
                                        lns2[i0].Transform(Rhino.Geometry.Transform.Rotation(Math.PI / 2, pp_.XAxis, pp_.Origin));
                                        break;

                                    default:
                                        break;
                                }
                            }

                            if (lns2 == null) continue;

                            for (int i0 = 0; i0 < lns2.Length; i0++)
                            {
                                Line str = lns2[i0];
                                // A nonzero [6] cuts the rod to that length from its start. The
                                // rod is then lengthened by [4] and by extend[2] at both ends and
                                // becomes a cylinder of radius [3].
                                if (piece.tileParameters[6] != 0)
                                {
                                    str = new Line(str.From, str.From + PointUtil.Unit(str.Direction) * piece.tileParameters[6]);
                                }
                                str = str.ExtendLine(piece.tileParameters[4], piece.tileParameters[4]);
                                str = str.ExtendLine(extend[2], extend[2]);
                                Circle mCir = new Circle(new Plane(str.From, str.Direction), piece.tileParameters[3]);
                                Circle fCir = new Circle(new Plane(lns2[i0].From, lns2[i0].Direction), piece.tileParameters[3]);
                                Circle fCir2 = new Circle(new Plane(lns2[i0].To, lns2[i0].Direction), piece.tileParameters[3]);

                                // lns holds the f0 line and then the f1 line, so even indices make
                                // male volumes and cuts and odd ones female. When elements.r is
                                // empty, each cut is two 10-sided polygons at the rod's unextended
                                // ends; otherwise it is the rod line itself.
                                if (i0 % 2 == 0)
                                {
                                    vol.Add(Rhino.Geometry.Brep.CreateFromCylinder(new Cylinder(mCir, str.Direction.Length), false, false));

                                    if (elements.r.Count == 0)
                                    {
                                        drillToTakeMaleCut_.Add(PolylineUtil.Polygon(10, fCir, 0.7853981633974483, true));
                                        drillToTakeMaleCut_.Add(PolylineUtil.Polygon(10, fCir2, 0.7853981633974483, true));
                                    }
                                    else
                                    {
                                        drillToTakeMaleCut_.Add(str.ToP());
                                    }
                                }
                                else
                                {
                                    vol2.Add(Rhino.Geometry.Brep.CreateFromCylinder(new Cylinder(mCir, str.Direction.Length), false, false));

                                    if (elements.r.Count == 0)
                                    {
                                        drillToTakeFemaleCut_.Add(PolylineUtil.Polygon(10, fCir, 0.7853981633974483, true));
                                        drillToTakeFemaleCut_.Add(PolylineUtil.Polygon(10, fCir2, 0.7853981633974483, true));
                                    }
                                    else
                                    {
                                        drillToTakeFemaleCut_.Add(str.ToP());
                                    }

                                }
                            }
                        }

                        ///=== -3 both M and F
                        if (!(Math.Floor(t.tileParameters[0]) == -3))
                        {
                            // A whole part of [0] equal to -3 leaves out the male cut on f0, and
                            // -2 leaves out the female cut on f1; other values add both. For
                            // example, -2.5 floors to -3, so only the female cut is added.
                            piece.M = new Cut[] { new Cut(-1, drillToTakeMaleCut_, CutType.Drill , true, false, 0, true, false, false,false,false) { merge = true } };
                            piece.MVol = vol.ToArray();
                            elements[j.f0].cuts.AddRange(piece.GetMaleCut(j.e0));

                        }

                        ///===
                        if (!(Math.Floor(t.tileParameters[0]) == -2))
                        {
                            piece.F = new Cut[] { new Cut(-1, drillToTakeFemaleCut_, CutType.Drill , true, false, 0, true, false, false,false,false) { merge = true } };
                            piece.FVol = vol2.ToArray();
                            elements[j.f1].cuts.AddRange(piece.GetFemaleCut(j.e1));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns lines from plane.Origin to where its Z axis, clipped to each box, meets each
        /// mesh away from the origin: first for m0, then for m1. Each clipped line must hit its
        /// mesh exactly twice, or the result is null.
        /// </summary>
        public Line[] MeshPlaneDir(Box b0, Box b1, Mesh m0, Mesh m1, Plane plane)
        {
            Line x = plane.ToLine("Z", 1);
            Intersection.LineBox(x, b0, 0.01, out Interval intv);
            Line xt = new Line(x.PointAt(intv.T0), x.PointAt(intv.T1));

            Intersection.LineBox(x, b1, 0.01, out Interval intvv);
            Line xx = new Line(x.PointAt(intvv.T0), x.PointAt(intvv.T1));

            Point3d[] pts;
            int[] idxM;
            pts = Rhino.Geometry.Intersect.Intersection.MeshPolyline(m0, new PolylineCurve(xt.ToP()), out idxM);

            Point3d[] pts2;
            int[] idxF;
            pts2 = Rhino.Geometry.Intersect.Intersection.MeshPolyline(m1, new PolylineCurve(xx.ToP()), out idxF);

            if (pts.Length != 2 || pts2.Length != 2) return null;

            Point3d ptm = Point3d.Unset;
            Point3d ptfm = Point3d.Unset;

            // A hit counts as far when its squared distance from the origin exceeds 0.1, about
            // 0.32, which skips the hit at the origin itself.
            foreach (Point3d pt in pts)
            {
                if (plane.Origin.DistanceToSquared(pt) > 0.1)
                {
                    ptm = pt;
                    break;
                }
            }

            foreach (Point3d pt in pts2)
            {
                if (plane.Origin.DistanceToSquared(pt) > 0.1)
                {
                    ptfm = pt;
                    break;
                }
            }

            // With no far hit on m0, x is passed to BakeUtil.Bake and the male line ends at
            // Point3d.Unset.
            if (ptm == Point3d.Unset)
            {
                BakeUtil.Bake(x);
            }

            Line mln = new Line(plane.Origin, ptm);
            Line fln = new Line(plane.Origin, ptfm);

            return new Line[] { mln, fln };
        }

        /// <summary>
        /// Both elements become plates for Merge. DD_QuadBeamCollision maps onto the two joint-area
        /// rectangles, and ScrewDowels map onto squares at the ends of the joint line.
        /// </summary>
        public void QuadBeamCollision(Joint j)
        {
            elements[j.f0].beamOrPlate = false;
            elements[j.f1].beamOrPlate = false;

            Polyline c = new Polyline(j.jointArea[0]);
            Polyline cf = new Polyline(j.jointArea[1].Duplicate());

            foreach (Tile t in j.tiles)
            {
                Tile piece = t.Duplicate();
                if (piece.name == "DD_QuadBeamCollision")
                {
                    piece.TransformChangeBasis(new List<Polyline>() { c, cf }, fromLocalToGlobal: 1);
                    elements[j.f0].cuts.AddRange(piece.GetMaleCut(j.e0));
                    elements[j.f1].cuts.AddRange(piece.GetFemaleCut(j.e1));
                }
                else if (t.name.Contains("ScrewDowels"))
                {
                    //"[0]: Spirality Factor || [1]: Rod Length || [2]: Tile Axis Cuts || [3]: Rod Diameter"
                    //"[4]: Rod Extension || [5]: Twist Angle || [6]: 0"
                    //"[7]: ScrewSpace || [8]: Direction || [9]: 0"


                    Line ln = j.jointLines[0];
                    // Squares with side w of f0 are set on planes from the joint line, one at each
                    // end; RebuildCuttingVolumesFromTile then fits the mapped drill lines to the
                    // meshes.
                    Plane pl = ln.ToPlane(true);
                    Interval wInterval = new Interval(-elements[j.f0].w * 0.5, elements[j.f0].w * 0.5);

                    Polyline a0 = new Rectangle3d(pl.ChangeOrigin(ln.From), wInterval, wInterval).ToPolyline();
                    Polyline b0 = new Rectangle3d(pl.ChangeOrigin(ln.To), wInterval, wInterval).ToPolyline();

                    piece.TransformChangeBasis(new List<Polyline>() { a0, b0 }, fromLocalToGlobal: 1);
                    RebuildCuttingVolumesFromTile(piece, elements[j.f0], elements[j.f1]);
                    elements[j.f0].cuts.AddRange(piece.GetMaleCut(j.e0));
                    elements[j.f1].cuts.AddRange(piece.GetFemaleCut(j.e1));
                }
            }
        }

        /// <summary>
        /// Fits a placed tile's drill lines to the meshes. Every male and female polyline is taken
        /// as a line, lengthened by 10000 and cut with its element's mesh. A line that hits the
        /// mesh exactly twice becomes drill lines from an exit point to the midpoint, plus a
        /// cylinder of radius [3] between the hits, lengthened by [4]. Other lines are dropped from
        /// the cut.
        /// </summary>
        public void RebuildCuttingVolumesFromTile(Tile tile, Element m, Element f)
        {
            List<Rhino.Geometry.Brep> vol = new List<Brep>();
            foreach (Cut xx in tile.M)
            {
                List<Polyline> drillToTakeM = new List<Polyline>();

                for (int i = 0; i < xx.plines.Count; i++)
                {
                    Line ln = xx.plines[i].ToLine().ExtendLine(10000);
                    Point3d[] pts;
                    int[] idxM;
                    pts = Rhino.Geometry.Intersect.Intersection.MeshLine(m.mesh, ln, out idxM);
                    if (pts.Length == 2)
                    {
                        // Both halves are kept when [9] is nonzero. Male halves are lengthened by
                        // [4]; the female halves below are not.
                        if (tile.tileParameters[9] != 0)
                            drillToTakeM.Add(new Line(pts[0], (pts[0] + pts[1]) * 0.5).ExtendLine(tile.tileParameters[4]).ToP());

                        drillToTakeM.Add(new Line(pts[1], (pts[0] + pts[1]) * 0.5).ExtendLine(tile.tileParameters[4]).ToP());

                        ln = new Line(pts[0], pts[1]).ExtendLine(tile.tileParameters[4]);

                        Circle mCir = new Circle(new Plane(ln.From, ln.Direction), tile.tileParameters[3]);

                        vol.Add(Rhino.Geometry.Brep.CreateFromCylinder(new Cylinder(mCir, ln.Direction.Length), false, false));
                    }
                }


                xx.plines = drillToTakeM;
            }
            tile.MVol = vol.ToArray();

            List<Rhino.Geometry.Brep> vol2 = new List<Brep>();
            foreach (Cut xx in tile.F)
            {
                List<Polyline> drillToTakeF = new List<Polyline>();

                for (int i = 0; i < xx.plines.Count; i++)
                {
                    Line ln = xx.plines[i].ToLine().ExtendLine(10000);
                    Point3d[] pts;
                    int[] idxM;
                    pts = Rhino.Geometry.Intersect.Intersection.MeshLine(f.mesh, ln, out idxM);
                    if (pts.Length == 2)
                    {
                        if (tile.tileParameters[9] != 0)
                            drillToTakeF.Add(new Line(pts[0], (pts[0] + pts[1]) * 0.5).ToP());

                        drillToTakeF.Add(new Line(pts[1], (pts[0] + pts[1]) * 0.5).ToP());

                        ln = new Line(pts[0], pts[1]).ExtendLine(tile.tileParameters[4]);

                        Circle mCir = new Circle(new Plane(ln.From, ln.Direction), tile.tileParameters[3]);

                        vol2.Add(Rhino.Geometry.Brep.CreateFromCylinder(new Cylinder(mCir, ln.Direction.Length), false, false));

                    }
                }

                xx.plines = drillToTakeF;
            }
            tile.FVol = vol2.ToArray();
        }

        /// <summary>
        /// Stores tiles for SolveJoints under idOfGlobalJointList followed by the name;
        /// precomputedTiles keeps the entries from earlier calls.
        /// </summary>
        public void AddPrecomputedTiles(List<Tile> preComputedTiles_)
        {
            int duplicateCounter = 0;
            foreach (Tile tile in preComputedTiles_)
            {
                // An X tile goes straight to the first element whose first key integer equals its
                // idOfGlobalJointList, as a male cut with outline index 99999. Ids of -1 or above
                // the element count are skipped.
                if (tile.name.Substring(0, 1) == "X")
                {
                    if (tile.idOfGlobalJointList == -1 || tile.idOfGlobalJointList > this.elements.Count())
                        continue;

                    foreach (KeyValuePair<string, Element> j in elements)
                    {
                        int[] ff = j.Value.KeyToIntArray();
                        if (ff[0] == tile.idOfGlobalJointList)
                        {
                            elements[j.Key].cuts.AddRange (tile.GetMaleCut(99999));
                            break;
                        }
                    }
                }
                else
                {
                    // ScrewDowels keys add a running count so that several can share an id: id -1
                    // with count 0 gives "-1" + name + "0". Any other tile whose key repeats makes
                    // Dictionary.Add throw.
                    if (tile.name.Contains("ScrewDowels"))
                    {
                        precomputedTiles.Add(tile.idOfGlobalJointList.ToString() + tile.name + duplicateCounter.ToString(), tile.Duplicate());
                        duplicateCounter++;
                    }
                    else
                    {
                        precomputedTiles.Add(tile.idOfGlobalJointList.ToString() + tile.name, tile.Duplicate());
                    }

                }
            }
        }


    }
}
