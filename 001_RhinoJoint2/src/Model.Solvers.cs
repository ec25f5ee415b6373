/*
 * Fits the tiles of a single joint and adds the resulting male and female cuts to its two
 * elements. SideTop and SideSide build pairs of rectangles from outline planes and the joint's
 * lines, map each tile onto them with TransformChangeBasis, and keep the rectangles in
 * jointVolume. CrossLap maps tiles onto the two rectangles found by SearchPlaneFace. SolveJoints
 * calls these after filtering the tiles, and FF runs after SideSide or SideTop on the same joint,
 * so the joint lines that SideTop rewrites feed into it.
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

using ClipType = NGonsCore.Clipper642.ClipType;

namespace RhinoJoint2
{
    public partial class Model
    {
        public void End(Joint j)
        {
        }

        public void TopTop(Joint j)
        {
            Element m = elements[j.f0];
            Element f = elements[j.f1];
        }

        /// <summary>
        /// F2 is j.f0 when its type is B0 and j.f1 otherwise, and M2 is the other element. F2 gets
        /// the male cuts and M2 the female ones; M3 is M2's outline plane at the joint.
        /// </summary>
        public void SideTop(Joint j)
        {
            Element m = elements[j.f0];
            Element f = elements[j.f1];

            int f0 = (j.types[0] == OutlineType.B0) ? 0 : 1;
            int m0 = (j.types[0] == OutlineType.B0) ? 1 : 0;

            string[] keys = new string[] { j.f0, j.f1 };
            int[] idd = new int[] { j.e0, j.e1 };

            string F2 = keys[f0];
            string M2 = keys[m0];

            Plane F2_0 = elements.GetOutlinePlane(F2, 0);
            Plane F2_1 = elements.GetOutlinePlane(F2, 1);

            Plane M2_0 = elements.GetOutlinePlane(M2, 0);
            Plane M2_1 = elements.GetOutlinePlane(M2, 1);

            Plane M3 = elements.GetOutlinePlane(keys[m0], idd[m0]);

            Polyline ms = elements.GetOutlinePlines(keys[f0], idd[f0])[0];

            // M4 is whichever of M2's outline planes 0 and 1 does not hold M3's origin (squared
            // distance 0.001), which makes it the opposite face when M3 is one of them.
            Plane M4 = M2_0.ClosestPoint(M3.Origin).DistanceToSquared(M3.Origin) < 0.001 ? M2_1 : M2_0;

            int index = 0;
            foreach (Polyline jy in j.jointArea)
            {
                ///=== add intersections of unbounded line and mesh element

                Polyline jyr = new Polyline(jy);

                // Each joint area is cut by F2's center plane, and that line's infinite
                // intersections with F2's joint outline decide its direction.
                Line ovP = PolylineUtil.PlinePlane(
                    jyr, 
                    elements[F2].outlinesCenter.plane);

                Polyline mFC_ = ms;

                List<Point3d> oPoints = ovP.LinePolylineInfinite(mFC_);
                // With two hits, the line is rebuilt from the projections of this area's joint
                // line ends and flipped so that oPoints[1] comes before oPoints[0] along it. Any
                // other count is logged and baked, and the uncut line is kept.
                if (oPoints.Count == 2)
                {
                    ovP = new Line(ovP.ClosestPoint(j.jointLines[index].From, false), ovP.ClosestPoint(j.jointLines[index].To, false));

                    if (ovP.ClosestParameter(oPoints[0]) < ovP.ClosestParameter(oPoints[1]))
                    {
                        ovP.Flip();
                    }
                }
                else
                {
                    Debug.Log("Increase the Tolerance -> NOfPoints " + oPoints.Count.ToString(), true);

                    BakeUtil.Bake(oPoints);
                    BakeUtil.Bake(ovP);
                    BakeUtil.Bake(mFC_);
                }


                // jointLines[index] is replaced before validity is checked; an invalid line is
                // baked along with the plane and ends SideTop for all remaining areas.
                j.jointLines[index] = ovP;
                index++;
                if (!ovP.IsValid)
                {
                    BakeUtil.Bake(jyr);
                    BakeUtil.Bake(elements[F2].outlinesCenter.plane, 200);
                    return;
                }

                // Only the first AB_TenonMortise tile is read. When its [0] is 0 or 3 and its [6]
                // is above 10, the tenon count is the line length over [6], rounded up, so 230
                // over 50 gives 5.
                double tenonCut = .0;

                foreach (Tile t in j.tiles)
                {
                    if (t.name != "AB_TenonMortise") continue;
                    if (t.tileParameters[0] == 0 || t.tileParameters[0] == 3)
                    {
                        if (t.tileParameters[6] > 10)
                        {
                            tenonCut = Math.Ceiling(t.tileParameters[6]);
                        }
                    }
                    break;
                }

                if (tenonCut > 0)
                {
                    tenonCut = Math.Ceiling(ovP.Length / tenonCut);
                }
                

                // These are the end planes of the line. A plane stored by the valence step in
                // GetNeighbours replaces their orientation but keeps these origins.
                Plane pl0 = ovP.ToPlane(true);
                Plane pl1 = ovP.ToPlane(false);
                if (j.jointLinesPlane.Count > 0)
                {
                    pl0 = j.jointLinesPlane[0].ChangeOrigin(ovP.From);
                    pl1 = j.jointLinesPlane[0].ChangeOrigin(ovP.To);
                }

                // cP_ is a rectangle on M3, bounded by the two end planes and by F2's two outline
                // planes.
                Polyline cP_ = PolylineUtil.PolylineFromPlanes(M3, new List<Plane>() { pl0, F2_0, pl1, F2_1 }, true);
                Line o1 = PlaneUtil.PlanePlane(M3, F2_0);
                Line o2 = PlaneUtil.PlanePlane(M4, F2_0);

                // The shift direction comes from F2's ev vector when it is set, and from o1 toward
                // o2 otherwise. It is then rebuilt between M3 and M4, so its length spans the gap
                // between those planes, and moved to the line's midpoint.
                Line randomLine = elements[F2].ev[idd[f0] - 2] == Vector3d.Unset ?
                            new Line(o1.From, o2.ClosestPoint(o1.From, false)) :
                            VectorUtil.ToLine(elements[F2].ev[idd[f0] - 2], M3.Origin, 1);

                randomLine = new Line(PlaneUtil.LinePlane(randomLine, M3), PlaneUtil.LinePlane(randomLine, M4));

                randomLine = VectorUtil.ToLine(ovP.PointAt(0.5), randomLine.Direction, 1);

                // cP2_ is cP_ moved across to M4. cPLines joins corners 1 and 2 of both rectangles
                // and cPPlane joins corners 0 and 3, giving the two rectangles that the AB tiles
                // are mapped onto.
                Polyline cP2_ = cP_.Translate(randomLine.Direction);

                PolylineUtil.ExtendTwoRectangles(ref cP_, ref cP2_, extend);

                Polyline cPLines = new Polyline(); 
                cPLines.Add(cP_[1]); 
                cPLines.Add(cP_[2]); 
                cPLines.Add(cP2_[2]); 
                cPLines.Add(cP2_[1]); 
                cPLines.Add(cP_[1]);

                Polyline cPPlane = new Polyline(); 
                cPPlane.Add(cP_[0]); 
                cPPlane.Add(cP_[3]); 
                cPPlane.Add(cP2_[3]); 
                cPPlane.Add(cP2_[0]); 
                cPPlane.Add(cP_[0]);

                foreach (Tile t in j.tiles)
                {
                    if (t.name.Substring(0, 2) != "AB") continue;

                    Tile piece = t.Duplicate();
                    // A TenonMortise tile is rebuilt with the tenon count in place of parameter 2;
                    // all its other parameters come from the tile.
                    if (tenonCut > 0 && t.name == "AB_TenonMortise")
                    {
                        ////[0]:OrthogonalToggle 
                        ////[1]:Clearance  ////[2]:Axes 
                        ////[3]:RotFactor ////[4]:CenterOffset  
                        ////[5]MortiseSizePercentage  
                        ////[6]:SurfacePercent

                        piece = TileModels.AB_TenonMortise(piece.tileParameters[0], piece.tileParameters[1], tenonCut, piece.tileParameters[3], piece.tileParameters[4], piece.tileParameters[5], piece.tileParameters[6]);
                    }

                    piece.Transform (Rhino.Geometry.Transform.Scale (Point3d.Origin, 1));

                    piece.TransformChangeBasis(new List<Polyline>() { cPPlane, cPLines }, fromLocalToGlobal: 1);

                    // Male cuts go to F2 at its joint outline and female cuts to M2 at its own.
                    elements[F2].cuts.AddRange(piece.GetMaleCut(idd[f0]));
                    elements[M2].cuts.AddRange(piece.GetFemaleCut(idd[m0]));
                }

                j.jointVolume.Add(cPPlane);
                j.jointVolume.Add(cPLines);
            }
        }

        /// <summary>
        /// Handles a side-to-side FaceFace joint. When the overlap lines are not parallel, it
        /// builds one rectangle pair from a box. When they are parallel, it builds rectangle pairs
        /// from both elements' side planes, chosen by the dihedral angle.
        /// </summary>
        public void SideSide(Joint j, double scale = 1)
        {
            Polyline f0Clines = elements[j.f0].outlines[j.e0].plines[0];
            Polyline f1Clines = elements[j.f1].outlines[j.e1].plines[0];

            Plane f0Bi = elements.GetOutlinePlane(j.f0, j.e0);
            Plane f1Bi = elements.GetOutlinePlane(j.f1, j.e1);

            Line ov = PolylineUtil.PlinePlane(f0Clines, elements[j.f0].outlinesCenter.plane);
            Line ovv = PolylineUtil.PlinePlane(f1Clines, elements[j.f1].outlinesCenter.plane);

            Plane side0On0 = elements.GetOutlinePlane(j.f0, 0);
            Plane side0On1 = elements.GetOutlinePlane(j.f0, 1);

            Plane side1On0 = elements.GetOutlinePlane(j.f1, 0);
            Plane side1On1 = elements.GetOutlinePlane(j.f1, 1);

            // maxW is half the wider element's w times scale: widths 120 and 100 give 60.
            double maxW = Math.Max(elements[j.f0].w, elements[j.f1].w) * 0.5 * scale;

            Vector3d e = Vector3d.Unset;
            // e is read from f0's ev at e0 - 2. When it lies more than 45° from f0's joint plane
            // normal, BB tiles are rebuilt with TileModels.RebuildTile.
            if (j.e0 > 0 && j.e1 > 0)
            {
                e = elements[j.f0].ev[j.e0 - 2];
            }

            int index = 0;
            foreach (Polyline jy in j.jointArea)
            {
                bool planeAxis = true;
                if (e != Vector3d.Unset)
                    if (e.GetAngle90(f0Bi.ZAxis) > 45)
                    {
                        planeAxis = false;
                    }
              
                // The volume is cleared before the first area, so every area's volume stays.
                if (index == 0) joints[j.id].jointVolume.Clear();

                // IsParallelTo returns 0 for lines that are neither parallel nor antiparallel
                // within 0.001.
                if (ov.Direction.IsParallelTo(ovv.Direction, 0.001) == 0)
                {

                    // Side1's normal is flipped, where needed, to point the same way as side0's
                    // and added to it, giving an axis between the two side faces. The box around
                    // both outline polylines in that frame gives a base rectangle, which is moved
                    // ±maxW along the axis.
                    Vector3d remappedAxis = Vector3d.VectorAngle(side0On0.ZAxis, side1On0.ZAxis) > Vector3d.VectorAngle(side0On0.ZAxis, -side1On0.ZAxis) ? side0On0.ZAxis - side1On0.ZAxis : side0On0.ZAxis + side1On0.ZAxis;

                    Plane remapPlane = new Plane(f0Bi.Origin, f0Bi.ZAxis);
                    remapPlane = PlaneUtil.AlignPlane(remapPlane, remappedAxis);

                    List<Point3d> daPoints = new List<Point3d>(f0Clines);
                    daPoints.AddRange(f1Clines);

                    Box remapBox = BoundingBoxUtil.GetBoundingBoxAligned(daPoints, remapPlane, 0);

                    Polyline f0DupLinesSidePlane = new Polyline(new Point3d[]{remapBox.PointAt ( 0,0, 0),
                    remapBox.PointAt ( 1,0, 0),
                    remapBox.PointAt ( 1,1, 0),
                    remapBox.PointAt ( 0,1, 0),
                    remapBox.PointAt ( 0,0, 0)});

                    Polyline f0DupLinesSidePlaneTranslate = f0DupLinesSidePlane.Translate(remapPlane.ZAxis * maxW);
                    Polyline f0DupLinesSidePlaneTranslateInv = f0DupLinesSidePlane.Translate(remapPlane.ZAxis * -maxW);

                    // master takes corners 0 and 1 of both moved rectangles and fem takes corners
                    // 3 and 2, making them two opposite faces of the box.
                    Polyline master = new Polyline();
                    master.Add (f0DupLinesSidePlaneTranslateInv[0]); 
                    master.Add (f0DupLinesSidePlaneTranslate[0]); 
                    master.Add (f0DupLinesSidePlaneTranslate[1]); 
                    master.Add (f0DupLinesSidePlaneTranslateInv[1]);
                    master.Close();

                    Polyline fem = new Polyline(); 
                    fem.Add (f0DupLinesSidePlaneTranslateInv[3]);
                    fem.Add (f0DupLinesSidePlaneTranslate[3]); 
                    fem.Add (f0DupLinesSidePlaneTranslate[2]); 
                    fem.Add (f0DupLinesSidePlaneTranslateInv[2]);
                    fem.Close();

                    PolylineUtil.ExtendTwoRectangles(ref master, ref fem, extend);

                    joints[j.id].jointVolume.Add(f0DupLinesSidePlaneTranslate);
                    joints[j.id].jointVolume.Add(f0DupLinesSidePlaneTranslateInv);

                    foreach (Tile t in j.tiles)
                    {
                        if (t.name.Substring(0, 2) != "BB" || t.name.Contains("_ScrewDowels")) continue;
                        Tile piece = t.Duplicate();

                        if (!planeAxis) piece = TileModels.RebuildTile(t);

                        piece.TransformChangeBasis(new List<Polyline>() { master, fem }, fromLocalToGlobal: 1);

                        elements[j.f0].cuts.AddRange(piece.GetMaleCut(j.e0));
                        elements[j.f1].cuts.AddRange(piece.GetFemaleCut(j.e1));
                    }

                }


                else
                {
                    ////=== Parallel Check Extension
                    Line jjLn = ov.LineLineOverlapAverage(ovv).ExtendLineProportionally(-0.1, -0.1);
                    // The averaged overlap, passed through ExtendLineProportionally with -0.1 at
                    // both ends, replaces this area's joint line.
                    j.jointLines[index] = jjLn;
                    joints[j.id].jointVolume.Add(jjLn.ToPolyline());
               
                    // uv and uu are planes at the line's two ends. Their X axis runs along f0's ev
                    // vector when it is set, and along f0's joint plane normal otherwise.
                    Plane uv = elements[j.f0].ev[j.e0 - 2] != Vector3d.Unset ?
                    new Plane(j.jointLines[index].From, elements[j.f0].ev[j.e0 - 2], Vector3d.CrossProduct(jjLn.Direction, elements[j.f0].ev[j.e0 - 2])) :
                    new Plane(j.jointLines[index].From, f0Bi.ZAxis, Vector3d.CrossProduct (jjLn.Direction, f0Bi.ZAxis));

                    Plane uu = uv.ChangeOrigin(j.jointLines[index].To);

                    //=== NORMAL TEST
                    double aa = side0On0.DihedralAngle(side1On0);
                    // A DihedralAngle above 160 between the two outline-0 planes ends SideSide,
                    // with no cuts for this area or later ones.
                    if (aa > 160) return;

                    foreach (Tile t in j.tiles)
                    {
                        if (t.name.Substring(0, 2) != "BB" || t.name.Contains("_ScrewDowels")) continue;
                        ///=== BUTTERFLY & HALFLAP >> 30
                        if (aa >= 30 && t.name != "BB_Finger_In" && t.name != "BB_Butterfy")
                        {
                            //=== asign big cut plane
                            Line ov00 = jjLn.XForm(Rhino.Geometry.Transform.Rotation(Math.PI / 2, f0Bi.ZAxis, f0Bi.Origin));
                            // At 30° and above, tiles other than BB_Finger_In and BB_Butterfy use
                            // four side planes. Side1's face that lies farther from side0On0 along
                            // ov00 comes second. The two Shift(1) steps then give the rectangle
                            // pairs for f0 and f1.
                            Plane[] bLinePlanes = new Plane[4];

                            bLinePlanes[0] = side0On0;
                            Point3d ov0 = PlaneUtil.LinePlane(ov00, side0On0);
                            Point3d ov1 = PlaneUtil.LinePlane(ov00, side1On0);
                            Point3d ov2 = PlaneUtil.LinePlane(ov00, side1On1);

                            if (ov0.DistanceToSquared(ov1) > ov0.DistanceToSquared(ov2))
                            {
                                bLinePlanes[1] = side1On0;
                                bLinePlanes[2] = side0On1;
                                bLinePlanes[3] = side1On1;
                            }
                            else
                            {
                                bLinePlanes[1] = side1On1;
                                bLinePlanes[2] = side0On1;
                                bLinePlanes[3] = side1On0;
                            }
                            bLinePlanes = bLinePlanes.Shift(1);
                            Polyline cornerMaxPlanes = PolylineUtil.PolylineFromPlanes(uv, bLinePlanes.ToList<Plane>(), true);
                            Polyline cornerMaxPlanes2 = PolylineUtil.PolylineFromPlanes(uu, bLinePlanes.ToList<Plane>(), true);
                            bLinePlanes = bLinePlanes.Shift(1);
                            Polyline cornerMaxPlanes3 = PolylineUtil.PolylineFromPlanes(uv, bLinePlanes.ToList<Plane>(), true);
                            Polyline cornerMaxPlanes3x = PolylineUtil.PolylineFromPlanes(uu, bLinePlanes.ToList<Plane>(), true);

                            PolylineUtil.ExtendTwoRectangles(ref cornerMaxPlanes, ref cornerMaxPlanes2, extend);
                            PolylineUtil.ExtendTwoRectangles(ref cornerMaxPlanes3, ref cornerMaxPlanes3x, extend);

                            Tile pieceM, pieceF;
                            ///=== Input could be any number, to change finger amount.
                            if (t.name == "BB_Finger_Out" && t.tileParameters.Last () > 0)
                            {
                                // The finger count is the joint length over [6], held to 1–100 and
                                // truncated: 300 over 40 gives 7.
                                double rr = MathUtil.Constrain(jjLn.Length / t.tileParameters[6], 1, 100);
                                pieceM = TileModels.BB_Finger((int)t.tileParameters[0], (int)rr, t.tileParameters[2] > 0, t.tileParameters[3] > 0, t.tileParameters[4], t.tileParameters[5]);
                                pieceF = pieceM.Duplicate();

                                pieceM.TransformChangeBasis(new List<Polyline>() { cornerMaxPlanes, cornerMaxPlanes2 }, fromLocalToGlobal: 1);
                                pieceF.TransformChangeBasis(new List<Polyline>() { cornerMaxPlanes3, cornerMaxPlanes3x }, fromLocalToGlobal: 1);
                            }
                            else
                            {
                                pieceM = t.Duplicate();
                                pieceF = t.Duplicate();

                                pieceM.TransformChangeBasis(new List<Polyline>() { cornerMaxPlanes, cornerMaxPlanes2 }, fromLocalToGlobal: 1);
                                pieceF.TransformChangeBasis(new List<Polyline>() { cornerMaxPlanes3, cornerMaxPlanes3x }, fromLocalToGlobal: 1);
                            }

                            joints[j.id].jointVolume.Add(cornerMaxPlanes);
                            joints[j.id].jointVolume.Add(cornerMaxPlanes2);
                            joints[j.id].jointVolume.Add(cornerMaxPlanes3);
                            joints[j.id].jointVolume.Add(cornerMaxPlanes3x);

                            ///==
                            Point3d ss = PlaneUtil.MovePlanebyAxis(f0Bi, 10000, 2).Origin;
                            double dis0 = pieceM.M[0][0].ClosestPoint(ss).DistanceToSquared(ss);
                            double dis1 = pieceM.F[0][0].ClosestPoint(ss).DistanceToSquared(ss);
                            if (dis0 < dis1)
                                elements[j.f0].cuts.AddRange(pieceM.GetMaleCut(j.e0));
                            else
                                elements[j.f0].cuts.AddRange(pieceM.GetFemaleCut(j.e0));

                            Point3d ss2 = PlaneUtil.MovePlanebyAxis(f1Bi, 10000, 2).Origin;
                            double dis02 = pieceF.M[0][0].ClosestPoint(ss2).DistanceToSquared(ss2);
                            double dis12 = pieceF.F[0][0].ClosestPoint(ss2).DistanceToSquared(ss2);
                            if (dis02 < dis12)
                                elements[j.f1].cuts.AddRange(pieceF.GetMaleCut(j.e1));
                            else
                                elements[j.f1].cuts.AddRange(pieceF.GetFemaleCut(j.e1));
                            ///==
                        }

                        ///=== FINGER IN, BUTTERFLY >> 30
                        else if (aa < 30 && t.name != "BB_Finger_Out")
                        {
                            // Below 30°, tiles other than BB_Finger_Out use planes at ±maxW from
                            // f0's joint plane plus each element's side faces. Tiles other than
                            // BB_Finger_In and BB_Butterfy take f1's rectangles for both pieces.
                            // BB_Finger_In at 30° or more and BB_Finger_Out below 30° get no cuts.
                            List<Plane> pllns = new List<Plane> { PlaneUtil.MovePlanebyAxis(f0Bi, -maxW, 2), side0On0, PlaneUtil.MovePlanebyAxis(f0Bi, maxW, 2), side0On1 };
                            List<Plane> pllns2 = new List<Plane> { PlaneUtil.MovePlanebyAxis(f0Bi, -maxW, 2), side1On0, PlaneUtil.MovePlanebyAxis(f0Bi, +maxW, 2), side1On1 };

                            Polyline cornerMaxPlinesTop = PolylineUtil.PolylineFromPlanes(uv, pllns, true);
                            Polyline cornerMaxPlinesSide = PolylineUtil.PolylineFromPlanes(uu, pllns, true);
                            
                            Polyline cornerMaxPlinesTop2 = PolylineUtil.PolylineFromPlanes(uv, pllns2, true);
                            Polyline cornerMaxPlinesSide2 = PolylineUtil.PolylineFromPlanes(uu, pllns2, true);

                            PolylineUtil.ExtendTwoRectangles(ref cornerMaxPlinesTop, ref cornerMaxPlinesSide, extend);
                            PolylineUtil.ExtendTwoRectangles(ref cornerMaxPlinesTop2, ref cornerMaxPlinesSide2, extend);

                            if (t.name != "BB_Finger_In" && t.name != "BB_Butterfy")
                            {
                                cornerMaxPlinesTop = cornerMaxPlinesTop2;
                                cornerMaxPlinesSide = cornerMaxPlinesSide2;
                            }

                            ///=== Input could be any number, to change finger amount.
                            Tile pieceM, pieceF;
                            if (t.name == "BB_Finger_In" && t.tileParameters.Last() > 0)
                            {
                                double rr = MathUtil.Constrain(jjLn.Length / t.tileParameters[6], 1, 100);
                                pieceM = TileModels.BB_Finger((int)t.tileParameters[0], (int)rr, t.tileParameters[2] > 0, t.tileParameters[3] > 0, t.tileParameters[4], t.tileParameters[5]);
                                pieceF = pieceM.Duplicate();
                                pieceM.TransformChangeBasis(new List<Polyline>() { cornerMaxPlinesTop, cornerMaxPlinesSide }, fromLocalToGlobal: 1);
                                pieceF.TransformChangeBasis(new List<Polyline>() { cornerMaxPlinesTop2, cornerMaxPlinesSide2 }, fromLocalToGlobal: 1);
                            }
                            else
                            {
                                pieceM = t.Duplicate();
                                pieceF = t.Duplicate();
                                pieceM.TransformChangeBasis(new List<Polyline>() { cornerMaxPlinesTop, cornerMaxPlinesSide }, fromLocalToGlobal: 1);
                                pieceF.TransformChangeBasis(new List<Polyline>() { cornerMaxPlinesTop2, cornerMaxPlinesSide2 }, fromLocalToGlobal: 1);
                            }

                            joints[j.id].jointVolume.Add(cornerMaxPlinesTop);
                            joints[j.id].jointVolume.Add(cornerMaxPlinesSide);
                            joints[j.id].jointVolume.Add(cornerMaxPlinesTop2);
                            joints[j.id].jointVolume.Add(cornerMaxPlinesSide2);

                            elements[j.f0].cuts.AddRange(pieceM.GetMaleCut(j.e0));
                            elements[j.f1].cuts.AddRange(pieceF.GetFemaleCut(j.e1));
                        }
                    }
                }
                index++;
            }
        }

        /// <summary>
        /// Both elements become plates for Merge, and each tile is mapped onto the two rectangles
        /// from SearchPlaneFace. AA_CrossLap adds its cuts directly, while ScrewDowels add theirs
        /// after their drills are fitted to the meshes.
        /// </summary>
        public void CrossLap(Joint j)
        {
            elements[j.f0].beamOrPlate = false;
            elements[j.f1].beamOrPlate = false;

            Polyline za = new Polyline(j.jointArea[0]);
            Polyline zb = new Polyline(j.jointArea[1].Duplicate());

            foreach (Tile t in j.tiles)
            {
                Tile piece = t.Duplicate();
                piece.TransformChangeBasis(new List<Polyline>() { za, zb }, fromLocalToGlobal: 1);

                if (piece.name == "AA_CrossLap")
                {
                    elements[j.f0].cuts.AddRange(piece.GetMaleCut(j.e0));
                    elements[j.f1].cuts.AddRange(piece.GetFemaleCut(j.e1));
                }
                else if (t.name.Contains("ScrewDowels"))
                {
                    RebuildCuttingVolumesFromTile(piece, elements[j.f0], elements[j.f1]);
                    elements[j.f0].cuts.AddRange(piece.GetMaleCut(j.e0));
                    elements[j.f1].cuts.AddRange(piece.GetFemaleCut(j.e1));
                }
            }
        }
    }
}
