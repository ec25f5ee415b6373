/*
 * Holds a set of plates and the joints between them, turns each joint into milling cuts on its two
 * plates, and then splices those cuts into the plate outlines. SolveJoints picks a handler for
 * each joint from its pair of outline types. SmallSmall, the handler that builds geometry, writes
 * volumes into the joint stored at plateJoints[j.id] and adds CutMill entries to both plates' cut
 * lists. Merge reads those cut lists, so it has to run after SolveJoints for the cuts to reach the
 * outlines. Transform, Duplicate and the copy constructor act on plates and joints together.
 */
using NGonsCore;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RhinoJointPlates
{
    public class PlateModel
    {
        public Plates plates;
        public PlateJoints plateJoints;

        public PlateModel()
        {
            this.plates = new Plates();
            this.plateJoints = new PlateJoints();
        }
        /// <summary>
        /// Runs the empty constructor first, then replaces both sets with the results of their
        /// Duplicate methods. For joints this builds new PlateJoint objects, so later changes to
        /// these joints leave the passed-in set untouched.
        /// </summary>
        public PlateModel(Plates plates, PlateJoints plateJoints) : this()
        {
            this.plates = plates.Duplicate();
            this.plateJoints = plateJoints.Duplicate();
        }
        /// <summary>
        /// put joint and plate parameters into the joint
        /// </summary>
        public void SolveJoints()
        {
            foreach(var j in this.plateJoints)
            {
                
                // The handler is chosen by the sum of the absolute integer values of both outline
                // types, so the order of the pair does not matter; for example, values 1 and 3 sum
                // to 4 and go to SmallSmall. Sums outside 2 to 7 match no case, and the joint is
                // left as it is.
                switch (Math.Abs((int)j.types[0]) + Math.Abs((int)j.types[1]))
                {
                    case 2:
                        BigBig(j);
                        break;
                    case 3:
                        SmallBig(j);
                        break;
                    case 4:
                        SmallSmall(j);
                        break;
                    case 5:
                        HalfLap(j);
                        break;
                    case 6:
                        End(j);
                        break;
                    case 7:
                        CustomCut(j);
                        break;
                }
            }
        }

        public void BigBig(PlateJoint j)
        {
            Plate p0 = this.plates[j.f0];
            Plate p1 = this.plates[j.f1];
        }

        public void SmallBig(PlateJoint j)
        {
            Plate p0 = this.plates[j.f0];
            Plate p1 = this.plates[j.f1];
        }

        /// <summary>
        /// Builds the lap between two plates at edges e0 and e1, one pass per joint area. It makes
        /// a box-shaped lap when the two edge outlines are not parallel; otherwise it makes a
        /// line-based lap whose shape depends on the angle between the plates. scale multiplies the
        /// half thickness jd and the bounding boxes.
        /// </summary>
        public void SmallSmall(PlateJoint j, double scale = 1.0)
        {
            // vertical half lap
            bool verticalHalfLap = false;

            // planes of perimeter of small plates
            Plane plane0 = this.plates.GetOutlinePlane(j.f0, j.e0);
            Plane plane1 = this.plates.GetOutlinePlane(j.f1, j.e1);

            // planes to joint at the perimeter of smath plates
            Plane smallPlane0 = this.plates.GetOutlinePlane(j.f0, 0);
            // Outlines 0 and 1 of each plate bound the lap across its thickness: smallPlane0 and
            // smallPlane2 come from outline 0 of f0 and f1, and smallPlane1 and smallPlane3 from
            // outline 1.
            Plane smallPlane1 = this.plates.GetOutlinePlane(j.f0, 1);
            Plane smallPlane2 = this.plates.GetOutlinePlane(j.f1, 0);
            Plane smallPlane3 = this.plates.GetOutlinePlane(j.f1, 1);

            //distance for orto plate thickness
            double jd = Math.Abs(smallPlane0.DistanceTo(smallPlane1.Origin)) * scale * 0.5;
            int jointCounter = 0;
            foreach (Polyline p in j.jointArea)
            {
                // Volumes are cleared before the first area only, so every area's volumes remain;
                // it also assumes j.id equals the joint's index in plateJoints.
                if (jointCounter == 0) this.plateJoints[j.id].jointVolume.Clear();

                // outline of plate0 and plate1
                Polyline p0 = this.plates[j.f0].outlines[j.e0].plines[0];
                // These edge outlines do not depend on the current area, so every pass starts from
                // the same two edges.
                Polyline p1 = this.plates[j.f1].outlines[j.e1].plines[0];

                // outline conversion to plane
                Line l0 = PolylineUtil.PlinePlane(p0, this.plates[j.f0].outlinesCenter.plane);
                // Each edge outline is reduced to a line in its plate's centre plane. IsParallelTo
                // returns 0 only when the two directions are neither parallel nor antiparallel
                // within 0.01 radians.
                Line l1 = PolylineUtil.PlinePlane(p1, this.plates[j.f1].outlinesCenter.plane);

                // if outlines are not parallel create lap between plates with edges end to end
                if (l0.Direction.IsParallelTo(l1.Direction, 0.01) == 0)
                {

                    // The lap plane runs along the summed outline 0 normals of both plates, with
                    // its other axis across the edge normal.
                    Vector3d jointVectorDir = smallPlane0.ZAxis + smallPlane2.ZAxis;

                    Vector3d normalVectorDir = plane0.ZAxis;
                    Vector3d bitangentVectorDir = Vector3d.CrossProduct(normalVectorDir, jointVectorDir);
                    Plane jointPl = new Plane(plane0.Origin, bitangentVectorDir, jointVectorDir);

                    List<Point3d> listPt = new List<Point3d>(p0);
                    listPt.AddRange(p1);

                    Box bx = BoundingBoxUtil.GetBoundingBoxAligned(listPt, jointPl, scale);

                    // Only the current area's points decide this box, in the lap plane frame; the
                    // rectangle pl is the box face at z = 0.
                    bx = BoundingBoxUtil.GetBoundingBoxAligned(j.jointArea[jointCounter].ToList(), jointPl, scale);
                    Polyline pl = new Polyline(new Point3d[]
                    {
                        bx.PointAt(0, 0.0, 0.0),
                        bx.PointAt(1, 0.0, 0.0),
                        bx.PointAt(1, 1, 0.0),
                        bx.PointAt(0, 1, 0.0),
                        bx.PointAt(0, 0.0, 0.0)
                    });

                    // Offsetting the rectangle by -jd and +jd along the edge normal gives a slab
                    // as thick as the plate. majPoly is built from rectangle corners 0 and 1, and
                    // femPoly from corners 3 and 2, the two opposite sides across that thickness.
                    Polyline plA = PolylineUtil.Translate(pl, normalVectorDir * jd);
                    Polyline plB = PolylineUtil.Translate(pl, normalVectorDir * -jd);


                    Polyline majPoly = new Polyline(new Point3d[] { plA[0], plA[1], plB[1], plB[0], plA[0] });
                    Polyline femPoly = new Polyline(new Point3d[] { plA[3], plA[2], plB[2], plB[3], plA[3] });




                    this.plateJoints[j.id].jointVolume.Add(majPoly);
                    this.plateJoints[j.id].jointVolume.Add(femPoly);

                    // The tile is mapped onto the two side loops. Its male polylines become a cut
                    // on plate f0 at edge e0, and its female ones a cut on plate f1 at edge e1.
                    Tile tile = TileModels.BB_InPlane_Rectangular(1, 6, true, false);
                    tile.TransformChangeBasis(new List<Polyline>() { majPoly, femPoly });
                    this.plates[j.f0].cuts.Add(new CutMill(j.e0, tile.malePlinesPlates));
                    this.plates[j.f1].cuts.Add(new CutMill(j.e1, tile.femalePlinesPlates));

                }
                else
                {
                    //lines are parallel create linear lap between plates
                    Line jointLine = LineUtil.LineLineOverlapAverage(l0, l1);
                    double jointLineLength = jointLine.Length;
                    // Shortening both ends by 10% of the length keeps the lap inside the shared
                    // stretch: an overlap 100 long becomes 80, running from 10 to 90.
                    jointLine.Extend(-jointLineLength * 0.1, -jointLineLength * 0.1);

                    // get joint region, one line per joint area
                    if (jointCounter == 0) j.jointLines.Clear();
                    // One line is kept per area, and the clear on the first area drops lines from
                    // earlier runs.
                    j.jointLines.Add(jointLine);
                    this.plateJoints[j.id].jointVolume.Add(jointLine.ToPolyline());


                    // ev is read at index e0 - 2, so e0 must be at least 2. When that vector is
                    // set it becomes the plane's X axis; otherwise the edge normal does. In both
                    // cases Y lies across the joint line and the origin is at the line start.
                    Plane jointPlane0 = this.plates[j.f0].ev[j.e0-2] != Vector3d.Unset ?
                        new Plane(j.jointLines[jointCounter].From, this.plates[j.f0].ev[j.e0-2], Vector3d.CrossProduct(jointLine.Direction, this.plates[j.f0].ev[j.e0 - 2])) :
                        new Plane(j.jointLines[jointCounter].From, plane0.ZAxis, Vector3d.CrossProduct(plane0.ZAxis, j.jointLines[jointCounter].Direction));
                    if (this.plates[j.f0].ev[j.e0 - 2] != Vector3d.Unset)
                    {
                        RhinoApp.WriteLine(this.plates[j.f0].ev[j.e0 - 2].ToString());
                    }
                    // This is the same orientation moved to the line end, so the lap is bounded by
                    // a section at each end.
                    Plane jointPlane1 = PlaneUtil.ChangeOrigin(jointPlane0, j.jointLines[jointCounter].To);

                    


                    Plane jointPlaneAngle = new Plane(j.jointLines[jointCounter].From, plane0.ZAxis, j.jointLines[jointCounter].Direction) ;
                    double jointPlaneAngleTan = 0;
                    // Stays 0 when the outline 0 normals of both plates are parallel.
                    if (smallPlane0.ZAxis.IsParallelTo(smallPlane2.ZAxis) == 0)
                    {
                        jointPlaneAngleTan = Math.Abs(Math.Tan(Vector3d.VectorAngle(smallPlane0.ZAxis, smallPlane2.ZAxis, jointPlaneAngle)));
                    }

                    double jointAngle = 0;
                    // The joint line is turned 90° about the edge normal and met with each plate's
                    // outline 0 normal line. The angle between the two directions from those
                    // meeting points back to the plane origins decides the lap type.
                    if (smallPlane0.ZAxis.IsParallelTo(smallPlane2.ZAxis) == 0)
                    {
                        Line HalfLapLinePlateAXTemp = new Line(jointLine.From, jointLine.To);
                        HalfLapLinePlateAXTemp.Transform(Rhino.Geometry.Transform.Rotation(RhinoMath.HalfPI, plane0.ZAxis, plane0.Origin));
                        Line smallPlaneTempLine0 = new Line(smallPlane0.Origin, smallPlane0.Origin + smallPlane0.ZAxis);
                        Line smallPlaneTempLine1 = new Line(smallPlane2.Origin, smallPlane2.Origin + smallPlane2.ZAxis);
                        Point3d jointIntLine0 = LineUtil.LineLine(HalfLapLinePlateAXTemp, smallPlaneTempLine0);
                        Point3d jointIntLine1 = LineUtil.LineLine(HalfLapLinePlateAXTemp, smallPlaneTempLine1);
                        smallPlaneTempLine0 = new Line(jointIntLine0, smallPlane0.Origin);
                        smallPlaneTempLine1 = new Line(jointIntLine1, smallPlane2.Origin);
                        jointAngle = Vector3d.VectorAngle(smallPlaneTempLine0.Direction, smallPlaneTempLine1.Direction, new Plane(jointIntLine0, Vector3d.CrossProduct(smallPlaneTempLine0.Direction, smallPlaneTempLine1.Direction)));
                    }

                    bool flatJoinst = jointPlaneAngleTan < Math.PI / 4;
                    // Between 30° and 165° the angled lap is used. Above 165° the method returns,
                    // which also ends all remaining areas. Up to 30°, including parallel normals
                    // where jointAngle stays 0, the straight lap is used.
                    bool parallelAngledPlanesToJoint = jointAngle > Rhino.RhinoMath.ToRadians(30) && jointAngle < Rhino.RhinoMath.ToRadians(165);

                    // filter joints at conflicting angles
                    if (jointAngle > Rhino.RhinoMath.ToRadians(165)) return;

                    if (parallelAngledPlanesToJoint)
                    {
                        Line jointLineJoint = new Line(jointLine.From, jointLine.To);
                        jointLineJoint.Transform(Rhino.Geometry.Transform.Rotation(RhinoMath.HalfPI, plane0.ZAxis, plane0.Origin));
                        Plane[] planes0 = new Plane[4];
                        planes0[0] = smallPlane0;
                        Point3d testPt0 = PlaneUtil.LinePlane(jointLineJoint, smallPlane0);
                        Point3d testPt2 = PlaneUtil.LinePlane(jointLineJoint, smallPlane2);
                        Point3d testPt3 = PlaneUtil.LinePlane(jointLineJoint, smallPlane3);
                        bool planeFlipped = false;
                        // If plate f1's outline 0 plane lies farther than its outline 1 plane from
                        // plate f0's outline 0 plane along the turned line, f1's two planes are
                        // swapped in the order. planeFlipped records this so tileB's polylines can
                        // be reversed.
                        if ((testPt0.DistanceToSquared(testPt2) > testPt0.DistanceToSquared(testPt3)))
                        {
                            planeFlipped = true;
                            planes0[1] = smallPlane2;
                            planes0[2] = smallPlane1;
                            planes0[3] = smallPlane3;
                        }
                        else
                        {
                            planes0[1] = smallPlane3;
                            planes0[2] = smallPlane1;
                            planes0[3] = smallPlane2;
                        }

                        // Rotating the four planes by one position before each build gives each
                        // plate its own bounding order from the same set of planes.
                        planes0 = GrasshopperUtil.Shift(planes0, 1);

                        Polyline jointHalfLap0 = PolylineUtil.PolylineFromPlanes(jointPlane0, planes0.ToList(), true);
                        Polyline jointHalfLapRotate0 = PolylineUtil.PolylineFromPlanes(jointPlane1, planes0.ToList(), true);
                        
                        planes0 = GrasshopperUtil.Shift(planes0, 1);

                        Polyline jointHalfLap1 = PolylineUtil.PolylineFromPlanes(jointPlane0, planes0.ToList(), true);
                        Polyline jointHalfLapRotate1 = PolylineUtil.PolylineFromPlanes(jointPlane1, planes0.ToList(), true);

                        Tile tileA = TileModels.BB_InPlane_Rectangular(1, 7, false, verticalHalfLap);
                        tileA.TransformChangeBasis(new List<Polyline>() { jointHalfLap0, jointHalfLapRotate0 });
                        Tile tileB = TileModels.BB_InPlane_Rectangular(1, 7, false, verticalHalfLap);
                        tileB.TransformChangeBasis(new List<Polyline>() { jointHalfLap1, jointHalfLapRotate1 });



                        this.plateJoints[j.id].jointVolume.Add(jointHalfLap0);
                        this.plateJoints[j.id].jointVolume.Add(jointHalfLapRotate0);
                        this.plateJoints[j.id].jointVolume.Add(jointHalfLap1);
                        this.plateJoints[j.id].jointVolume.Add(jointHalfLapRotate1);

                        // A point 1e4 along axis 2 of the edge plane serves as a far reference,
                        // and whichever of the male or female first polylines lies nearer to it is
                        // cut into plate f0. The same test on plane1 picks plate f1's cut.
                        Point3d movePt0 = PlaneUtil.MovePlanebyAxis(plane0, 1e4, 2).Origin;
                        double movePt0DistanceA = tileA.malePlines[0].ClosestPoint(movePt0).DistanceToSquared(movePt0);
                        double movePt0DistanceB = tileA.femalePlines[0].ClosestPoint(movePt0).DistanceToSquared(movePt0);
                        if (planeFlipped)
                        {
                            Array.Reverse(tileB.malePlines);
                            Array.Reverse(tileB.femalePlines);
                        }
                        if (movePt0DistanceA < movePt0DistanceB) this.plates[j.f0].cuts.Add(new CutMill(j.e0, tileA.malePlines));
                        else this.plates[j.f0].cuts.Add(new CutMill(j.e0, tileA.femalePlines));


                        Point3d movePt1 = PlaneUtil.MovePlanebyAxis(plane1, 1e4, 2).Origin;
                        double movePt1DistanceA = tileB.malePlines[0].ClosestPoint(movePt1).DistanceToSquared(movePt1);
                        double movePt1DistanceB = tileB.femalePlines[0].ClosestPoint(movePt1).DistanceToSquared(movePt1);
                        if (movePt1DistanceA < movePt1DistanceB) this.plates[j.f1].cuts.Add(new CutMill(j.e1, tileB.malePlines));
                        else this.plates[j.f1].cuts.Add(new CutMill(j.e1, tileB.femalePlines));

                    }
                    else
                    {
                        // Each plate's lap is bounded by the edge plane shifted by -jd and +jd and
                        // by that plate's two outline planes, in alternating order. Sections taken
                        // at both end planes feed one tile per plate, and plate f0 gets the male
                        // polylines while plate f1 gets the female ones.
                        List<Plane> planes0 = new List<Plane>()
                        {
                            PlaneUtil.MovePlanebyAxis(plane0, -jd, 2),
                            smallPlane0,
                            PlaneUtil.MovePlanebyAxis(plane0, jd, 2),
                            smallPlane1
                        };
                        List<Plane> planes1 = new List<Plane>()
                        {
                            PlaneUtil.MovePlanebyAxis(plane0, -jd, 2),
                            smallPlane2,
                            PlaneUtil.MovePlanebyAxis(plane0, jd, 2),
                            smallPlane3
                        };

                        //create the poylines to match planes

                        Polyline planeOutline0 = PolylineUtil.PolylineFromPlanes(jointPlane0, planes0, true);
                        Polyline planeOutlineRotate0 = PolylineUtil.PolylineFromPlanes(jointPlane1, planes0, true);
                        Polyline planeOutline1 = PolylineUtil.PolylineFromPlanes(jointPlane0, planes1, true);
                        Polyline planeOutlineRotate1 = PolylineUtil.PolylineFromPlanes(jointPlane1, planes1, true);

                        Tile tile0 = TileModels.BB_InPlane_Rectangular(1, 6, true, false);
                        tile0.TransformChangeBasis(new List<Polyline>() { planeOutline0, planeOutlineRotate0});

                        Tile tile1 = TileModels.BB_InPlane_Rectangular(1, 6, true, false);
                        tile1.TransformChangeBasis(new List<Polyline>() { planeOutline1, planeOutlineRotate1 });

                        this.plateJoints[j.id].jointVolume.Add(planeOutline0);
                        this.plateJoints[j.id].jointVolume.Add(planeOutlineRotate0);
                        this.plateJoints[j.id].jointVolume.Add(planeOutline1);
                        this.plateJoints[j.id].jointVolume.Add(planeOutlineRotate1);

                        this.plates[j.f0].cuts.Add(new CutMill(j.e0, tile0.malePlines));
                        this.plates[j.f1].cuts.Add(new CutMill(j.e1, tile1.femalePlines));
                       
                        

                    }
                }
                // Advances the index shared by jointArea and jointLines and checked by the
                // first-area clears.
                jointCounter += 1;
            }

        }

        public void HalfLap(PlateJoint j)
        {
            Plate p0 = this.plates[j.f0];
            Plate p1 = this.plates[j.f1];
        }
        public void End(PlateJoint j)
        {
            Plate p0 = this.plates[j.f0];
        }

        public void CustomCut(PlateJoint j)
        {
            Plate p0 = this.plates[j.f0];
        }


        /// <summary>
        /// Works only on plates whose beamOrPlate is false and that have cuts. Each cut with
        /// exactly two polylines is spliced in, the first polyline into outline 0 and the second
        /// into outline 1.
        /// </summary>
        public void Merge()
        {
            foreach (var p in this.plates)
            {
                if (p.Value.beamOrPlate) continue;
                if (p.Value.cuts.Count == 0)
                {
                    continue;
                }
                else
                {
                    double om = p.Value.bbox.Diagonal.Length;
                    for (int i = 0; i < p.Value.cuts.Count; i++)
                    {
                        if (p.Value.cuts[i].plines.Count != 2) continue;

                        // The last four points of the cut are closed into a loop and inserted into
                        // the current outline, with the backup outline and the full cut polyline
                        // passed as well. The result replaces the outline, so each later cut
                        // builds on the earlier ones.
                        Polyline cut0 = new Polyline(p.Value.cuts[i].plines[0].GetRange(p.Value.cuts[i].plines[0].Count-4,4));
                        cut0.Close();
                        Polyline edge0 = p.Value.outlines[0].plines[0];
                        Polyline edgeBackup0 = p.Value.outlinesBackUp[0].plines[0];
                        Polyline extendOutline0 = PolylineUtil.InsertClosedPlineToClosedPline(cut0, p.Value.cuts[i].plines[0],edge0, edgeBackup0);

                        p.Value.outlines[0].plines[0] = extendOutline0;

                        Polyline cut1 = new Polyline(p.Value.cuts[i].plines[1].GetRange(p.Value.cuts[i].plines[1].Count-4, 4));
                        cut1.Close();
                        Polyline edge1 = p.Value.outlines[1].plines[0];
                        Polyline edgeBackup1 = p.Value.outlinesBackUp[1].plines[0];

                        Polyline extendOutline1 = PolylineUtil.InsertClosedPlineToClosedPline(cut1, p.Value.cuts[i].plines[1],edge1, edgeBackup1);

                        p.Value.outlines[1].plines[0] = extendOutline1;
                    }

                }
            }
        }

        /// <summary>
        /// Moves plates and joints with one transform so their geometry stays aligned.
        /// </summary>
        public void Transform(Transform xform)
        {
            this.plates.Transform(xform);
            this.plateJoints.Transform(xform);
        }
        /// <summary>
        /// Creates a duplicate of this PlateModel object.
        /// </summary>
        public PlateModel Duplicate()
        {
            // The copy constructor does the duplication of both sets.
            PlateModel p = new PlateModel(this.plates, this.plateJoints);
            return p;
        }

        public override string ToString()
        {
            return "Plates: " + this.plates.Count().ToString() + " PlatesJoints: " + this.plateJoints.Count().ToString();
        }
    }
}
