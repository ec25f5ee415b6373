/*
 * Builds joint cuts for a set of plates. Tiles are attached to joints, and each joint is sent, by
 * its outline types and edge indices, to one of several geometric routines. Those routines add cut
 * geometry to the affected plates' cut lists and preview polylines to the joint's volume list.
 * Plates and joints live in two keyed collections that every routine reads and writes, so joint
 * handling depends on the outlines, planes and edge vectors already stored on the plates.
 * SolveJoints must run before Merge, because Merge only folds in cuts that the joint routines
 * added and flagged for merging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using NGonsCore;
using Rhino.Geometry.Intersect;
using Rhino;

namespace RhinoJoint2
{
    public class PlateModel
    {
        /// <summary>
        /// Plates keyed by string; joints refer to them through f0 and f1. Edge indices 0 and 1
        /// select the two outline faces read through GetOutlinePlane, and higher side-edge indices
        /// read the ev vectors at edge - 2.
        /// </summary>
        public Elements plates;
        /// <summary>
        /// Joints are reached by integer position, both through j.id and through a tile's
        /// idOfGlobalJointList, as well as by enumeration.
        /// </summary>
        public Joints plateJoints;

        // precomputing
        public Dictionary<string, Tile> precomputedTiles;

        /// <summary>
        /// Both collections and the tile table start empty. Tiles must be put into precomputedTiles
        /// before SolveJoints for any joint to receive them.
        /// </summary>
        public PlateModel()
        {
            this.plates     = new Elements();
            this.plateJoints = new Joints();

            this.precomputedTiles = new Dictionary<string, Tile>();
        }

        /// <summary>
        /// Chains to the empty constructor so precomputedTiles exists, then stores the Duplicate
        /// results of the arguments rather than the arguments themselves. Precomputed tiles are not
        /// carried over.
        /// </summary>
        public PlateModel(Elements plates, Joints plateJoints) : this()
        {
            this.plates      = plates.Duplicate(); 
            this.plateJoints = plateJoints.Duplicate();
        }

        /// <summary>
        /// Attaches the precomputed tiles to joints, then runs one joint routine per joint, since
        /// every routine reads j.tiles. Tiles are appended on each call, so calling this twice
        /// gives each joint its tiles a second time.
        /// </summary>
        public void SolveJoints()
        {
            foreach (KeyValuePair<string, Tile> kp in precomputedTiles)
            {
                // An id of -1 means the tile applies to all joints: the same tile object goes into
                // every joint's list. A tile with an index is duplicated and goes only to the
                // joint at that position.
                if(kp.Value.idOfGlobalJointList == -1)
                {
                    foreach(Joint j in plateJoints)
                    {
                        j.tiles.Add(kp.Value);
                    }
                }
                else
                {
                    this.plateJoints[kp.Value.idOfGlobalJointList].tiles.Add(kp.Value.Duplicate());
                }
                
            }

            // search for editable joints
            foreach (Joint j in plateJoints) 
            {
                // Dispatch by absolute outline type. Two type-2 sides with no edge index (-1) take
                // the half-lap path, and two type-2 sides with edge indices take SmallSmall. Types
                // whose absolute values sum to 3, such as 1 and 2, take SmallBig. Any other joint
                // reaches CustomCut only when both sides name the same plate; the rest get no cuts
                // here.
                if (Math.Abs((int)j.types[0]) == 2 && Math.Abs((int)j.types[1]) == 2 &&
                    j.e0 == -1 && j.e1 == -1)
                {
                    HalfLap(j);
                }
                else if (Math.Abs((int)j.types[0]) == 2 && Math.Abs((int)j.types[1]) == 2 &&
                         j.e0 > -1 && j.e1 > -1)
                {
                    SmallSmall(j);
                }
                else if(Math.Abs((int)j.types[0]) + Math.Abs((int)j.types[1]) == 3) 
                {
                    SmallBig(j);
                }
                else
                {
                    if(j.f0 == j.f1)
                    {
                        CustomCut(j);
                    }
                }
            }
        }

        /// <summary>
        /// Folds merge-flagged cuts into each plate's outlines. Hole pairs are appended as extra
        /// polylines, and other cuts are spliced into the first polyline of each outline. Elements
        /// whose beamOrPlate flag is true are skipped; HalfLap sets this flag to false on both of
        /// its plates.
        /// </summary>
        public void Merge()
        {
            foreach (KeyValuePair<string, Element> kp in plates)
            {
                if (kp.Value.beamOrPlate) continue;
                if (kp.Value.cuts.Count == 0)
                    continue;
                for (int i = 0; i < kp.Value.cuts.Count; i++) 
                {
                    // Cut polylines are read in pairs (j, j + 1), one per outline face, so a
                    // merged cut needs an even polyline count. The side a pair belongs to is
                    // decided by which member starts within 0.01 of the plane of outlines[0].
                    if (!kp.Value.cuts[i].merge) continue;

                    // Holes are added as copies next to the outline (shared with the cut, they would move
                    // twice in Transform). A pair where neither polyline touches the plane of outlines[0]
                    // is skipped without notice.
                    if (kp.Value.cuts[i].CutOrHole)
                    {
                        for (int j = 0; j < kp.Value.cuts[i].plines.Count; j +=2)
                        {
                            if (Math.Abs(kp.Value.outlines[0].plane.DistanceTo(kp.Value.cuts[i].plines[j][0])) < 0.01)
                            {
                                kp.Value.outlines[0].plines.Add(kp.Value.cuts[i].plines[j].Duplicate());
                                kp.Value.outlines[1].plines.Add(kp.Value.cuts[i].plines[j + 1].Duplicate());
                                continue;
                            }
                            else if (Math.Abs(kp.Value.outlines[0].plane.DistanceTo(kp.Value.cuts[i].plines[j + 1][0])) < 0.01)
                            {
                                kp.Value.outlines[1].plines.Add(kp.Value.cuts[i].plines[j].Duplicate());
                                kp.Value.outlines[0].plines.Add(kp.Value.cuts[i].plines[j+1].Duplicate());
                                continue;
                            }

                        }
                    }
                    else
                    {
                        // BIG MERGE
                        Polyline outline0 = kp.Value.outlines[0].plines[0];
                        // The running outline0 and outline1 start from the current first polylines
                        // and absorb every pair of this cut before being written back. The backup
                        // outlines are handed to each insertion next to them.
                        Polyline outline0B = kp.Value.outlinesBackUp[0].plines[0];

                        Polyline outline1 = kp.Value.outlines[1].plines[0];
                        Polyline outline1B = kp.Value.outlinesBackUp[1].plines[0];

                        for (int j = 0; j < kp.Value.cuts[i].plines.Count; j += 2)
                        {
                            if (Math.Abs(kp.Value.outlines[0].plane.DistanceTo(kp.Value.cuts[i].plines[j][0])) < 0.01)
                            {
                                // The piece to splice is the last four points of the cut polyline,
                                // closed into a loop. A polyline with fewer than four points makes
                                // GetRange throw.
                                Polyline dif0 = new Polyline(kp.Value.cuts[i].plines[j].GetRange(kp.Value.cuts[i].plines[j].Count - 4, 4));
                                NGonsCore.PolylineUtil.Close(dif0);
                                // Each insertion takes the previous result as its input, so
                                // several pairs in one cut build on each other.
                                // PolylineMergeTakeOutside is passed through unchanged.
                                Polyline dif1 = PolylineUtil.InsertClosedPlineToClosedPline(dif0, kp.Value.cuts[i].plines[j], outline0, outline0B, kp.Value.cuts[i].PolylineMergeTakeOutside);

                                outline0 = dif1;

                                Polyline dif20 = new Polyline(kp.Value.cuts[i].plines[j + 1].GetRange(kp.Value.cuts[i].plines[j + 1].Count - 4, 4));
                                NGonsCore.PolylineUtil.Close(dif20);
                                Polyline dif21 = PolylineUtil.InsertClosedPlineToClosedPline(dif20, kp.Value.cuts[i].plines[j + 1], outline1, outline1B, kp.Value.cuts[i].PolylineMergeTakeOutside);

                                outline1 = dif21;
                            }
                            else if (Math.Abs(kp.Value.outlines[0].plane.DistanceTo(kp.Value.cuts[i].plines[j + 1][0])) < 0.01)
                            {
                                // Mirror of the branch above for a pair stored the other way
                                // round: pline j belongs to outlines[1] and pline j + 1 to
                                // outlines[0].
                                Polyline dif20 = new Polyline(kp.Value.cuts[i].plines[j].GetRange(kp.Value.cuts[i].plines[j].Count - 4, 4));
                                NGonsCore.PolylineUtil.Close(dif20);
                                Polyline dif21 = PolylineUtil.InsertClosedPlineToClosedPline(dif20, kp.Value.cuts[i].plines[j], outline1, outline1B, kp.Value.cuts[i].PolylineMergeTakeOutside);

                                outline1 = dif21;

                                Polyline dif30 = new Polyline(kp.Value.cuts[i].plines[j + 1].GetRange(kp.Value.cuts[i].plines[j + 1].Count - 4, 4));
                                NGonsCore.PolylineUtil.Close(dif30);
                                Polyline dif31 = PolylineUtil.InsertClosedPlineToClosedPline(dif30, kp.Value.cuts[i].plines[j + 1], outline0, outline0B, kp.Value.cuts[i].PolylineMergeTakeOutside);

                                outline0 = dif31;
                            }
                        }

                        // Written back once, after all pairs, and only into the first polyline of
                        // each outline. Hole polylines appended by earlier cuts stay where they
                        // are.
                        kp.Value.outlines[0].plines[0] = outline0;
                        kp.Value.outlines[1].plines[0] = outline1;
                    }
                    
                }
            }
        }

        /// <summary>
        /// Plates and joints move together, so joint volumes keep matching the plate outlines.
        /// precomputedTiles are not transformed.
        /// </summary>
        public void Transform(Transform xform)
        {
            plates.Transform(xform);
            plateJoints.Transform(xform);
        }

        public PlateModel Duplicate()
        {
            // Goes through the two-argument constructor, so the copy holds Duplicate results of
            // both collections and an empty precomputedTiles table.
            PlateModel anotherPlateModelCopy = new PlateModel(plates, this.plateJoints);

            return anotherPlateModelCopy;
        }

        public override string ToString()
        {
            return "Elements: " + plates.Count().ToString() + " PlatesJoints: " + plateJoints.Count().ToString();
        }

        /// <summary>
        /// SolveJoints calls this only for joints that match none of the other type rules and whose
        /// two sides name the same plate. It adds no cuts or volumes.
        /// </summary>
        public void CustomCut(Joint j)
        {
        }

        /// <summary>
        /// Looks up the first plate of the joint and adds nothing to cuts or volumes.
        /// </summary>
        public void End(Joint j)
        {
            Element f0 = plates[j.f0];
        }

        /// <summary>
        /// Looks up both plates of the joint and adds nothing to cuts or volumes.
        /// </summary>
        public void BigBig(Joint j)
        {
            Element f0 = plates[j.f0];
            Element f1 = plates[j.f1];
        }

        /// <summary>
        /// Handles one joint area at a time. It projects the area to a line, trims that line,
        /// builds two rectangles spanning the insertion depth from plane fp0 to eop, and maps each
        /// AB tile onto them. Male cuts go to the side chosen as i0 and female cuts to the other
        /// side. It writes to the joint's jointVolume and to both plates' cut lists.
        /// </summary>
        public void SmallBig(Joint j)
        {
            Element f0 = plates[j.f0];
            Element f1 = plates[j.f1];

            // SMALL - BIG
            int i0 = j.types[0] == OutlineType.B0 ? 0 : 1;
            // i0 is the side whose type is B0 and i1 is the other. If types[0] is B0 they are 0
            // and 1; anything else gives 1 and 0, so when neither side is B0, side 1 is taken as
            // i0.
            int i1 = j.types[0] == OutlineType.B0 ? 1 : 0;

            // flip if the indexs are not set in order (small first, big second)
            string[] fs = new string[2] { j.f0, j.f1 };
            // Names, edge indices and planes are all read through these arrays, so the rest of the
            // method works in i0/i1 order however the joint stored its sides.
            int[] es = new int[2] { j.e0, j.e1 };
            string f0name = fs[i0];
            string f1name = fs[i1];
            Plane fp0 = plates.GetOutlinePlane(fs[i0], es[i0]);
            Plane fp1 = plates.GetOutlinePlane(fs[i1], es[i1]);
            // assume a rectangular big beam outline
            Plane eip0 = plates.GetOutlinePlane(fs[i0], 0);
            Plane eip1 = plates.GetOutlinePlane(fs[i0], 1);
            Plane oep = plates[fs[i0]].outlinesCenter.plane;
            Plane eop0 = plates.GetOutlinePlane(fs[i1], 0);
            Plane eop1 = plates.GetOutlinePlane(fs[i1], 1);
            // eop is whichever of the i1 plate's two outline planes has its origin nearer to fp1.
            // The insertion line is later cut off on it.
            Plane eop = (fp1.DistanceTo(eop0.Origin) < fp1.DistanceTo(eop1.Origin)) ? eop0 : eop1;

            foreach (Polyline jointArea in j.jointArea)
            {
                // Each joint area is reduced to a line on the i0 plate's centre plane. If that
                // fails, the polyline and plane are baked for inspection and the whole method
                // returns, so later joint areas of this joint get no cuts either.
                Line jointAreaPlanar = NGonsCore.PolylineUtil.PlinePlane(jointArea, plates[f0name].outlinesCenter.plane);
                if (!jointAreaPlanar.IsValid)
                {
                    NGonsCore.BakeUtil.Bake(jointArea);
                    NGonsCore.BakeUtil.Bake(plates[f0name].outlinesCenter.plane, 200);
                    return;
                }

                // read the joint spacing settings from the tile
                double joinDistance = 0;
                // With no AB tile setting, a third of the joint length is trimmed from each end.
                double xform = 0.3333333333333333;
                // noxform scales the trim. For example, tileParameters[5] = 0.4 gives 0.6, and any
                // value of 0.9 or more is held at 0.1 by the clamp.
                double noxform = 1; 
                // Only the first tile whose name starts with AB supplies settings, because the
                // loop breaks on it. Its values apply only when tileParameters[0] is 0. Tile names
                // need at least two characters for Substring.
                foreach (Tile jTile in j.tiles)
                {
                    if (jTile.name.Substring(0, 2) != "AB") continue;
                    if (jTile.tileParameters[0] == 0)
                    {
                        if (jTile.tileParameters[6] > 10)
                        {
                            // this is a cm level settings
                            joinDistance = (int)Math.Ceiling(jTile.tileParameters[6]);
                            // A tileParameters[6] above 10 is read as a spacing. The xform set
                            // here is replaced below, because joinDistance is then positive.
                            xform = jTile.tileParameters[6];
                        }
                        else
                        {
                            // The count comes from tileParameters[2], truncated: 2 or 2.7 both
                            // give xform = 1 / (1 + 4) = 0.2.
                            xform = 1d / (1 + 2 * (int)jTile.tileParameters[2]);
                        }
                        noxform = MathUtil.Constrain(1 - jTile.tileParameters[5], 0.1, 1.0);
                    }
                    break;
                }
                // create custom line for 
                if (joinDistance > 0)
                {
                    joinDistance = Math.Ceiling(jointAreaPlanar.Length / joinDistance);
                    xform = 1.0 / (1 + 2 * (int)joinDistance);
                }

                // Between two plates both ends of the line are shortened, each by length times
                // xform times noxform. For example, a length of 90 with xform 1/3 and noxform 1
                // gives 30. With a beam on either side both ends are trimmed by 1 percent.
                if (plates[j.f0].beamOrPlate == false && plates[j.f1].beamOrPlate == false)
                {
                    // Whether a side is a beam is read from j.f0 and j.f1 directly, not in i0/i1
                    // order.
                    jointAreaPlanar = CurveUtil.ExtendLine(jointAreaPlanar,
                         - jointAreaPlanar.Length * xform * noxform, // constrain by defaaults
                         - jointAreaPlanar.Length * xform * noxform);
                }
                else
                {
                    jointAreaPlanar = CurveUtil.ExtendLine(jointAreaPlanar,
                        - jointAreaPlanar.Length * 0.01, 
                        - jointAreaPlanar.Length * 0.01);
                }
                // line to plane
                Plane jointFromPlane = jointAreaPlanar.ToPlane(true);
                // The two end planes are re-anchored at the line's From and To further down, so
                // each must stay paired with its end.
                Plane jointToPlane = jointAreaPlanar.ToPlane(false);

                // Get mechanical movement planes
                var a = PolylineUtil.PolylineFromPlanes(fp0, new List<Plane>()
                {
                        jointFromPlane, eip0, jointToPlane, eip1
                    }, true);

                // ajoint lies where fp0 meets the i0 centre plane. bjoint does the same after fp0
                // is moved by 1 with axis argument 2, which gives a fallback direction out of fp0.
                var ajoint = PlaneUtil.PlanePlane(fp0, oep);
                var bjoint = PlaneUtil.PlanePlane(fp0.MovePlanebyAxis(1, 2), oep);

                // Edge vectors are stored per side edge at index edge - 2, so es[i0] must be at
                // least 2. An Unset vector falls back to the ajoint-to-bjoint line; otherwise a
                // line along the edge vector through the trimmed line's midpoint is used.
                var joinLine = plates[f0name].ev[es[i0] - 2] == Vector3d.Unset ? new Line(ajoint.From, bjoint.ClosestPoint(ajoint.From, false)) : VectorUtil.ToLine(plates[f0name].ev[es[i0] - 2], jointAreaPlanar.PointAt(0.5), 1);

                // line to to line needs to be intersected from the right plane (bigger element outline)
                joinLine = new Line(PlaneUtil.LinePlane(joinLine, fp0), PlaneUtil.LinePlane(joinLine, eop));

                // insertion faces and cheeks
                if (joinDistance > 0)
                {
                    // After being recut between fp0 and eop, joinLine spans the insertion depth.
                    // vSmall is its start minus its end projected onto the plane of a, so it is
                    // nonzero when the insertion is not square to that plane.
                    var vSmall = joinLine.From - PolylineUtil.plane(a).ClosestPoint(joinLine.To);
                    if (vSmall.Length > 0.01)
                    {
                        Line jLinePush = new Line(jointAreaPlanar.PointAt(0.5), jointAreaPlanar.PointAt(0.5) + joinLine.Direction);
                        Point3d projectedSmallPoint = jointAreaPlanar.ClosestPoint(jLinePush.To, false);
                        // The end whose projection lies nearer the point reached by stepping from
                        // the midpoint along joinLine is the one moved by vSmall. The end planes
                        // and outline a are then rebuilt from the moved line.
                        if (jointAreaPlanar.From.DistanceToSquared(projectedSmallPoint) < jointAreaPlanar.To.DistanceToSquared(projectedSmallPoint))
                        {
                            jointAreaPlanar = new Line(jointAreaPlanar.From + vSmall, jointAreaPlanar.To);
                        }
                        else
                        {
                            jointAreaPlanar = new Line(jointAreaPlanar.From, jointAreaPlanar.To + vSmall);
                        }
                        jointFromPlane = jointFromPlane.ChangeOrigin(jointAreaPlanar.From);
                        jointToPlane = jointToPlane.ChangeOrigin(jointAreaPlanar.To);

                        a = PolylineUtil.PolylineFromPlanes(fp0, new List<Plane>()
                    {
                            jointFromPlane, eip0, jointToPlane, eip1
                        }, true);
                    }
                }

                // join plines for the small element
                var aOutlineBig = PolylineUtil.Translate(a, joinLine.Direction);

                // aOutlineBig is a moved by the full joinLine vector, so its corners sit at the
                // far end of the insertion. Corners 1-2 and 0-3 of a and of its moved copy form
                // the outside and inside rectangles that the tiles are mapped onto.
                var jointlinesOutside = new Polyline();
                jointlinesOutside.Add(a[1]);
                jointlinesOutside.Add(a[2]);
                jointlinesOutside.Add(aOutlineBig[2]);
                jointlinesOutside.Add(aOutlineBig[1]);
                jointlinesOutside.Add(a[1]);

                var jointlinesInside = new Polyline();
                jointlinesInside.Add(a[0]);
                jointlinesInside.Add(a[3]);
                jointlinesInside.Add(aOutlineBig[3]);
                jointlinesInside.Add(aOutlineBig[0]);
                jointlinesInside.Add(a[0]);

                // Appended without clearing, so several joint areas, or repeated runs, accumulate
                // in jointVolume.
                j.jointVolume.Add(jointlinesInside);
                j.jointVolume.Add(jointlinesOutside);

                // Unlike the settings loop, every AB tile is applied here, each as a duplicate, so
                // the joint's own tile object is not placed.
                foreach (Tile jTile in j.tiles)
                {
                    if (jTile.name.Substring(0, 2) != "AB") continue;

                    Tile abTile = jTile.Duplicate();
                    if (joinDistance > 0)
                    {
                        // With a spacing-driven count, the tile is rebuilt from the original
                        // parameters with the count as the third argument.
                        abTile = TileModels.AB_TenonMortise(abTile.tileParameters[0], abTile.tileParameters[1], joinDistance,
                            abTile.tileParameters[3], abTile.tileParameters[4], abTile.tileParameters[5], abTile.tileParameters[6]);
                    }
                    abTile.Transform(Rhino.Geometry.Transform.Scale(Point3d.Origin, 1));
                    abTile.TransformChangeBasis(new List<Polyline>() { jointlinesInside, jointlinesOutside },
                        TileModels.Align.Edge);

                    // Male cuts go to the i0 plate on edge es[i0], and female cuts to the i1 plate
                    // on edge es[i1].
                    plates[f0name].cuts.AddRange(abTile.GetMaleCut(es[i0]));
                    plates[f1name].cuts.AddRange(abTile.GetFemaleCut(es[i1]));
                }
            }
        }

        /// <summary>
        /// Builds cuts between two plates meeting at side edges e0 and e1, one pass per joint area.
        /// Projected edges that are not parallel get a fixed finger tile in a box around the area.
        /// Parallel ones are judged by the angles between the plates' face normals: the result
        /// picks a corner layout built from both plates' face planes or an overlap layout built
        /// from plane0 offset by half the thickness. scale multiplies depthOffset and is passed to
        /// the box fitting.
        /// </summary>
        public void SmallSmall(Joint j, double scale = 1)
        {
            Plane plane0 = plates.GetOutlinePlane(j.f0, j.e0);
            Plane plane1 = plates.GetOutlinePlane(j.f1, j.e1);
            Plane backupPlaneFrom0 = plates.GetOutlinePlane(j.f0, 0);
            Plane backupPlaneTo0 = plates.GetOutlinePlane(j.f0, 1);
            Plane backupPlaneFrom1 = plates.GetOutlinePlane(j.f1, 0);
            Plane backupPlaneTo1 = plates.GetOutlinePlane(j.f1, 1);
            // Get apprpriate depth

            double depthOffset = Math.Abs(backupPlaneFrom0.DistanceTo(backupPlaneTo0.Origin)) * scale * 0.5;
            // depthOffset is half the distance between f0's two outline planes times scale, so a
            // thickness of 40 gives 20. count indexes the current joint area and advances on every
            // path that does not return.
            int count = 0;
            // The joint's jointVolume is cleared only before the first area. Earlier runs are
            // dropped, while later areas add to the list.
            foreach (Polyline jj in j.jointArea)
            {
                // empty list with the current jiont id, before the first joint area only
                if (count == 0) plateJoints[j.id].jointVolume.Clear();

                Polyline outLine0 = plates[j.f0].outlines[j.e0].plines[0];
                Polyline outLine1 = plates[j.f1].outlines[j.e1].plines[0];

                // if not parallel
                Line dirOutlineLCS0 = PolylineUtil.PlinePlane(outLine0, plates[j.f0].outlinesCenter.plane);
                Line dirOutlineLCS1 = PolylineUtil.PlinePlane(outLine1, plates[j.f1].outlinesCenter.plane);
                // IsParallelTo returns 0 when the directions are neither parallel nor opposite
                // within 0.01 radians. That case uses a fixed box layout rather than the joint's
                // attached tiles.
                if (dirOutlineLCS0.Direction.IsParallelTo(dirOutlineLCS1.Direction, 0.01) == 0)
                {
                    // JOINTVOLUME FOR COMPLEX OVERLAP SITUATION
                    // create a secondary plane that is perpendicular to plane0.
                    Vector3d planeNormal = (backupPlaneFrom0.ZAxis + backupPlaneFrom1.ZAxis);
                    // The box frame has its Y axis along the sum of both plates' face normals and
                    // its X axis square to that and to plane0's normal. The rectangle is then
                    // pushed depthOffset each way along plane0's normal.
                    Vector3d planeNormalPerpY = plane0.ZAxis;
                    Vector3d planeNormalPerpX = Vector3d.CrossProduct(planeNormalPerpY, planeNormal);
                    Plane planePerp = new Plane(plane0.Origin, planeNormalPerpX, planeNormal);
                    List<Point3d> joinPolylinesList = new List<Point3d>(outLine0);
                    joinPolylinesList.AddRange(outLine1);
                    Box b = BoundingBoxUtil.GetBoundingBoxAligned(joinPolylinesList, planePerp, scale);
                    // The box that is kept is the one fitted to this joint area's own points.
                    b = BoundingBoxUtil.GetBoundingBoxAligned(j.jointArea[count].ToList(), planePerp, scale);
                    Polyline rect = new Polyline(new Point3d[]
                    {
                        b.PointAt(0,0,0),
                        b.PointAt(1,0,0),
                        b.PointAt(1,1,0),
                        b.PointAt(0,1,0),
                        b.PointAt(0,0,0)
                    });
                    Polyline outlineSideA = PolylineUtil.Translate(rect, planeNormalPerpY * depthOffset);
                    Polyline outlineSideB = PolylineUtil.Translate(rect, planeNormalPerpY * -depthOffset);

                    // The two side quads take rectangle edges 0-1 and 3-2 across both offsets;
                    // they are the pair the tile is aligned to.
                    Polyline polylineConnection0 = new Polyline(new Point3d[]
                    {
                        outlineSideA[0],
                        outlineSideA[1],
                        outlineSideB[1],
                        outlineSideB[0],
                        outlineSideA[0]
                    });
                    Polyline polylineConnection1 = new Polyline(new Point3d[]
                    {
                        outlineSideA[3],
                        outlineSideA[2],
                        outlineSideB[2],
                        outlineSideB[3],
                        outlineSideA[3]
                    });

                    plateJoints[j.id].jointVolume.Add(polylineConnection0);
                    plateJoints[j.id].jointVolume.Add(polylineConnection1);

                    // A fixed finger tile with arguments 1, 6, true, false, 0, 0 is used whatever
                    // tiles the joint holds. Male cut ids are set to e0 and female ids to e1
                    // before the cuts are added.
                    Tile dovetailTile = TileModels.BB_Finger(1, 6, true, false, 0, 0);
                    dovetailTile.TransformChangeBasis(new List<Polyline>() { polylineConnection0, polylineConnection1 }, TileModels.Align.Edge);
                    // indexes
                    for (int p = 0; p < dovetailTile.malePlines.Length; p++)
                        dovetailTile.malePlines[p].id = j.e0;
                    for (int q = 0; q < dovetailTile.femalePlines.Length; q++)
                        dovetailTile.femalePlines[q].id = j.e1;

                    plates[j.f0].cuts.AddRange(dovetailTile.malePlines);
                    plates[j.f1].cuts.AddRange(dovetailTile.femalePlines);

                    count++;
                    continue;
                }

                // initial calculations
                Line joinLine = LineUtil.LineLineOverlapAverage(dirOutlineLCS0, dirOutlineLCS1);
                // The overlap of the two projected edges is shortened by 10 percent of its length
                // at each end, so a 200-long overlap becomes 160.
                double joinLineLength = joinLine.Length;
                joinLine.Extend(-joinLineLength * 0.1, -joinLineLength * 0.1);
                // join area lines, one per joint area
                if (count == 0) j.jointLines.Clear();
                // jointLines is cleared before the first area and gets one line per area, so
                // jointLines[count] is the line just added.
                j.jointLines.Add(joinLine);
                plateJoints[j.id].jointVolume.Add(joinLine.ToPolyline());

                // select edge seam plane 
                Plane joinPlaneBig = (plates[j.f0].ev[j.e0 - 2] != Vector3d.Unset)
                    ? new Plane(j.jointLines[count].From, plates[j.f0].ev[j.e0 - 2], Vector3d.CrossProduct(joinLine.Direction, plates[j.f0].ev[j.e0 - 2]))
                    : new Plane(j.jointLines[count].From, plane0.ZAxis, Vector3d.CrossProduct(plane0.ZAxis, j.jointLines[count].Direction));
                // Both seam planes share one orientation. With an edge vector set, they use that
                // vector and its cross product with the joint line; otherwise plane0's normal and
                // its cross product with the line. The big plane sits at the line's start and the
                // small one at its end.
                Plane joinPlaneSmall = joinPlaneBig.ChangeOrigin(j.jointLines[count].To);

                Plane nominalPlane = new Plane(j.jointLines[count].From, plane0.ZAxis, j.jointLines[count].Direction);
                // nominalPlane uses the same axes as the fallback seam plane and is the reference
                // for signed angles between the two face normals.
                nominalPlane = new Plane(j.jointLines[count].From, plane0.ZAxis, Vector3d.CrossProduct(plane0.ZAxis, j.jointLines[count].Direction));

                // calculate angles
                double angle1 = (backupPlaneFrom0.ZAxis.IsParallelTo(backupPlaneFrom1.ZAxis) == 0)
                    ? Math.Abs(Math.Tan(Vector3d.VectorAngle(backupPlaneFrom0.ZAxis, backupPlaneFrom1.ZAxis, nominalPlane)))
                    : 0;
                // With parallel face normals, angle1, angle2 and angle4 all stay 0, so the method
                // neither returns nor takes the corner layout; it takes the overlap layout.
                double angle3 = 0;
                double angle2 = (backupPlaneFrom0.ZAxis.IsParallelTo(backupPlaneFrom1.ZAxis) == 0)
                    ? Vector3d.VectorAngle(backupPlaneFrom0.ZAxis, backupPlaneFrom1.ZAxis, nominalPlane)
                    : 0;
                // project angle
                // for projected rotation , first project i0 to i1
                double angle4 = 0;
                Line l0 = VectorUtil.ToLine(backupPlaneFrom0.ZAxis, backupPlaneFrom0.Origin, 1);
                Line l1 = VectorUtil.ToLine(backupPlaneFrom1.ZAxis, backupPlaneFrom1.Origin, 1);

                // angle4 is measured at the point on the line along face normal 0 that comes
                // closest to the line along face normal 1 (LineLine works on unbounded lines). It
                // is the angle between the directions from there to each face origin.
                if (backupPlaneFrom0.ZAxis.IsParallelTo(backupPlaneFrom1.ZAxis) == 0)
                {
                    // get intersection point
                    Intersection.LineLine(l0, l1, out double ma, out double mb);
                    // get point at
                    var pi = l0.PointAt(ma);

                    // use i0 as z
                    Vector3d pz0 = (backupPlaneFrom0.Origin - pi).Unit();

                    // use i1 as x
                    Vector3d pz1 = (backupPlaneFrom1.Origin - pi).Unit();
                    Plane projectedOrigin = new Plane(pi, pz0, pz1);
                    angle4 = Vector3d.VectorAngle(pz0, pz1, projectedOrigin);
                }

                // OVERRIDE 
                if (backupPlaneFrom0.ZAxis.IsParallelTo(backupPlaneFrom1.ZAxis) == 0)
                {
                    // angle2 is recomputed here. The joint line, turned 90 degrees about plane0's
                    // normal, meets both normal lines at x0 and x1. The angle is taken between
                    // x0-to-origin0 and x1-to-origin1 in the plane those two directions span.
                    Line lineTemp = new Line(joinLine.From, joinLine.To);
                    lineTemp.Transform(Rhino.Geometry.Transform.Rotation(Math.PI * 0.5f, plane0.ZAxis, plane0.Origin));

                    Line lTest0 = new Line(backupPlaneFrom0.Origin, backupPlaneFrom0.Origin + backupPlaneFrom0.ZAxis);
                    Line lTest1 = new Line(backupPlaneFrom1.Origin, backupPlaneFrom1.Origin + backupPlaneFrom1.ZAxis);
                    Point3d x0 = LineUtil.LineLine(lineTemp, lTest0);
                    Point3d x1 = LineUtil.LineLine(lineTemp, lTest1);

                    lTest0 = new Line(x0, backupPlaneFrom0.Origin);
                    lTest1 = new Line(x1, backupPlaneFrom1.Origin);


                    angle2 = Vector3d.VectorAngle(lTest0.Direction, lTest1.Direction,
                        new Plane(x0, Vector3d.CrossProduct(lTest0.Direction, lTest1.Direction)));
                }

                bool zProximity = angle1 < (Math.PI / 4);
                bool angleWindow = (angle2 > Rhino.RhinoMath.ToRadians(30) && angle2 < Rhino.RhinoMath.ToRadians(165));
                // Above 165 degrees the method returns, so this area and every later area of the
                // joint get no cuts, while earlier areas keep theirs.
                if (angle2 > Rhino.RhinoMath.ToRadians(165)) return;

                // new calculations
                bool joinPointIntersection = (angle4 > Rhino.RhinoMath.ToRadians(30));

                // An angle4 over 30 degrees selects the corner layout; smaller angles use the
                // overlap layout below.
                if (joinPointIntersection)
                {
                    Line lineTemp = new Line(joinLine.From, joinLine.To);
                    lineTemp.Transform(Rhino.Geometry.Transform.Rotation(Math.PI * 0.5f, plane0.ZAxis, plane0.Origin));

                    Plane[] conditionalPlanes = new Plane[4];
                    conditionalPlanes[0] = backupPlaneFrom0;
                    // calculate distances of coninciding point
                    Point3d distTest00 = PlaneUtil.LinePlane(lineTemp, backupPlaneFrom0);
                    Point3d distTest01 = PlaneUtil.LinePlane(lineTemp, backupPlaneFrom1);
                    Point3d distTest10 = PlaneUtil.LinePlane(lineTemp, backupPlaneTo1);
                    bool conditionalSubsituteRay = false;
                    // The rotated line is cut by f0's first face and by both faces of f1. If f1's
                    // second face (backupPlaneTo1) meets it closer to f0's hit, backupPlaneFrom1
                    // goes second in the ring, and the flag records this so bb2's cut order is
                    // reversed later.
                    if (distTest00.DistanceToSquared(distTest01) > distTest00.DistanceToSquared(distTest10))
                    {
                        conditionalSubsituteRay = true;
                        conditionalPlanes[1] = backupPlaneFrom1;
                        conditionalPlanes[2] = backupPlaneTo0;
                        conditionalPlanes[3] = backupPlaneTo1;
                    }
                    else
                    {
                        conditionalPlanes[1] = backupPlaneTo1;
                        conditionalPlanes[2] = backupPlaneTo0;
                        conditionalPlanes[3] = backupPlaneFrom1;
                    }
                    // The plane ring is shifted by one before each pair of outlines, so the second
                    // pair comes from the ring shifted twice. Inner outlines lie on joinPlaneBig
                    // and outer ones on joinPlaneSmall.
                    conditionalPlanes =
                        GrasshopperUtil.Shift(conditionalPlanes, 1);

                    Polyline conditionalPlineInner = PolylineUtil.PolylineFromPlanes(joinPlaneBig,
                        conditionalPlanes.ToList(),
                        true);
                    Polyline conditionalPlineOuter = PolylineUtil.PolylineFromPlanes(joinPlaneSmall,
                        conditionalPlanes.ToList(),
                        true);
                    conditionalPlanes =
                        GrasshopperUtil.Shift(conditionalPlanes, 1);

                    Polyline conditionalPlineInner1 = PolylineUtil.PolylineFromPlanes(joinPlaneBig,
                        conditionalPlanes.ToList(),
                        true);
                    Polyline conditionalPlineOuter1 = PolylineUtil.PolylineFromPlanes(joinPlaneSmall,
                        conditionalPlanes.ToList(),
                        true);
                    foreach (Tile jTile in j.tiles)
                    {
                        if (jTile.name.Substring(0, 2) != "BB") continue;
                        // Any BB tile needs a name of at least nine characters for this Substring.
                        // In the corner layout only a tile named exactly BB_Finger_Out produces
                        // cuts.
                        if (jTile.name.Substring(0, 9) == "BB_Finger")
                        {
                            if (jTile.name == "BB_Finger_Out")
                            {
                                // create appropriate tiles for divisions of 
                                Tile bb1;
                                Tile bb2;
                                if (jTile.tileParameters[6] > 0) // this is a cm spacing setups
                                {
                                    // With tileParameters[6] > 0, the finger count is the joint
                                    // line length over that spacing, clamped to 1..100 and then
                                    // truncated: 160 over 25 gives 6.
                                    double num = MathUtil.Constrain(joinLine.Length / jTile.tileParameters[6], 1, 100);
                                    bb1 = TileModels.BB_Finger((int)jTile.tileParameters[0], (int)num, jTile.tileParameters[2] > 0, jTile.tileParameters[3] > 0, jTile.tileParameters[4], jTile.tileParameters[5]);
                                    bb2 = bb1.Duplicate();

                                    // first tile
                                    bb1.TransformChangeBasis(new List<Polyline>() { conditionalPlineInner, conditionalPlineOuter },
                                     TileModels.Align.Edge);
                                    bb2.TransformChangeBasis(new List<Polyline>() { conditionalPlineInner1, conditionalPlineOuter1 },
                                     TileModels.Align.Edge);
                                }
                                else
                                {
                                    bb1 = jTile.Duplicate();
                                    bb2 = jTile.Duplicate();
                                    bb1.TransformChangeBasis(new List<Polyline>() { conditionalPlineInner, conditionalPlineOuter },
                                         TileModels.Align.Edge);
                                    bb2.TransformChangeBasis(new List<Polyline>() { conditionalPlineInner1, conditionalPlineOuter1 },
                                     TileModels.Align.Edge);
                                }
                                plateJoints[j.id].jointVolume.Add(conditionalPlineInner);
                                plateJoints[j.id].jointVolume.Add(conditionalPlineOuter);
                                plateJoints[j.id].jointVolume.Add(conditionalPlineInner1);
                                plateJoints[j.id].jointVolume.Add(conditionalPlineOuter1);

                                // get the closest and furthest profiles of the plate to cut the cutters 
                                var vectorTest = PlaneUtil.MovePlanebyAxis(plane0, Math.Pow(10, 4), 2).Origin;
                                // The test point lies 10^4 from plane0's origin with axis argument
                                // 2. Whichever of bb1's first male or first female polyline is
                                // nearer to it decides which set is given to f0, with id e0. f1
                                // gets the same test on plane1 using bb2.
                                var distance00 = bb1.malePlines[0][0].ClosestPoint(vectorTest).DistanceToSquared(vectorTest);
                                var distance01 = bb1.femalePlines[0][0].ClosestPoint(vectorTest).DistanceToSquared(vectorTest);

                                // When the plane order was swapped, bb2's male and female arrays
                                // are reversed before the f1 test.
                                if (conditionalSubsituteRay)
                                {
                                    Array.Reverse(bb2.malePlines);
                                    Array.Reverse(bb2.femalePlines);
                                }

                                if (distance00 < distance01)
                                    plates[j.f0].cuts.AddRange(bb1.ChangeMaleID(j.e0));
                                else
                                    plates[j.f0].cuts.AddRange(bb1.ChangeFemaleID(j.e0));


                                var vectorTest1 = PlaneUtil.MovePlanebyAxis(plane1, Math.Pow(10, 4), 2).Origin;
                                var distance10 = bb2.malePlines[0][0].ClosestPoint(vectorTest1).DistanceToSquared(vectorTest1);
                                var distance11 = bb2.femalePlines[0][0].ClosestPoint(vectorTest1).DistanceToSquared(vectorTest1);

                                if (distance10 < distance11)
                                    plates[j.f1].cuts.AddRange(bb2.ChangeMaleID(j.e1));
                                else
                                    plates[j.f1].cuts.AddRange(bb2.ChangeFemaleID(j.e1));
                            }
                        }
                    }
                }
                else
                {
                    // for overlapped jointty
                    var c = new List<Plane>() { PlaneUtil.MovePlanebyAxis(plane0, -depthOffset, 2), backupPlaneFrom0, PlaneUtil.MovePlanebyAxis(plane0, depthOffset, 2), backupPlaneTo0 };
                    // The overlap frames run between plane0 moved by -depthOffset and by
                    // +depthOffset, bounded by each plate's two face planes: c uses f0's faces and
                    // d uses f1's.
                    var d = new List<Plane>() { PlaneUtil.MovePlanebyAxis(plane0, -depthOffset, 2), backupPlaneFrom1, PlaneUtil.MovePlanebyAxis(plane0, depthOffset, 2), backupPlaneTo1 };

                    // Each frame is cut into an inner outline on joinPlaneBig and an outer one on
                    // joinPlaneSmall.
                    Polyline polylineConnection0 = PolylineUtil.PolylineFromPlanes(joinPlaneBig, c, true);
                    Polyline polylineConnection01 = PolylineUtil.PolylineFromPlanes(joinPlaneSmall, c, true);
                    Polyline polylineConnection1 = PolylineUtil.PolylineFromPlanes(joinPlaneBig, d, true);
                    Polyline polylineConnection11 = PolylineUtil.PolylineFromPlanes(joinPlaneSmall, d, true);
                    foreach (Tile jTile in j.tiles)
                    {
                        if (jTile.name.Substring(0, 2) != "BB") continue;
                        // Non-finger BB tiles are placed on f0's frame only, and both the male and
                        // the female cuts come from that one placement.
                        if (jTile.name.Substring(0, 9) != "BB_Finger")
                        {
                            Tile dovetailTile = jTile.Duplicate();
                            dovetailTile.TransformChangeBasis(new List<Polyline>() { polylineConnection0, polylineConnection01 }, TileModels.Align.Edge);
                            // For ScrewDowels tiles, each cut polyline is read as a line, and a
                            // cylinder of radius tileParameters[3] is lofted between circles at
                            // its two ends. The male and female cutters then refer to one array.
                            if (jTile.name.Contains("ScrewDowels"))
                            {
                                List<Brep> dovetailSpoolBreps = new List<Brep>();
                                foreach (Cut dct in dovetailTile.malePlines)
                                {
                                    for (int dcti = 0; dcti < dct.plines.Count; dcti++)
                                    {
                                        Line lTemp = dct.plines[dcti].ToLine();
                                        Vector3d lTempDir = lTemp.Direction;
                                        Circle tempCircle0 = new Circle(new Plane(lTemp.From, lTempDir),
                                            (dovetailTile.tileParameters[3]));
                                        Circle tempCircle1 = new Circle(new Plane(lTemp.To, lTempDir),
                                            (dovetailTile.tileParameters[3]));

                                        Polyline polycir0 = PolylineUtil.Polygon(9, new Circle(new Plane(lTemp.From, lTempDir),
    (dovetailTile.tileParameters[3])), Math.PI / 4, true);
                                        Polyline polycir1 = PolylineUtil.Polygon(9, new Circle(new Plane(lTemp.To, lTempDir),
    (dovetailTile.tileParameters[3])), Math.PI / 4, true);
                                        Brep canned1 = BrepUtil.Loft(tempCircle0.ToNurbsCurve(), tempCircle1.ToNurbsCurve(), true);

                                        dovetailSpoolBreps.Add(canned1);
                                    }
                                }
                                foreach (Cut dct in dovetailTile.femalePlines)
                                {
                                    for (int dcti = 0; dcti < dct.plines.Count; dcti++)
                                    {
                                        Line lTemp = dct.plines[dcti].ToLine();
                                        Vector3d lTempDir = lTemp.Direction;
                                        Circle tempCircle0 = new Circle(new Plane(lTemp.From, lTempDir),
                                            (dovetailTile.tileParameters[3]));
                                        Circle tempCircle1 = new Circle(new Plane(lTemp.To, lTempDir),
                                            (dovetailTile.tileParameters[3]));

                                        Polyline polycir0 = PolylineUtil.Polygon(9, new Circle(new Plane(lTemp.From, lTempDir),
                                            (dovetailTile.tileParameters[3])), Math.PI / 4, true);
                                        Polyline polycir1 = PolylineUtil.Polygon(9, new Circle(new Plane(lTemp.To, lTempDir),
                                            (dovetailTile.tileParameters[3])), Math.PI / 4, true);

                                        Brep canned0 = BrepUtil.Loft(tempCircle0.ToNurbsCurve(), tempCircle1.ToNurbsCurve(), true);

                                        dovetailSpoolBreps.Add(canned0);
                                    }
                                }
                                dovetailTile.cuttersMale = dovetailSpoolBreps.ToArray();
                                dovetailTile.cuttersFemale = dovetailTile.cuttersMale;
                            }
                            plates[j.f0].cuts.AddRange(dovetailTile.GetMaleCut(j.e0));
                            plates[j.f1].cuts.AddRange(dovetailTile.GetFemaleCut(j.e1));

                            plateJoints[j.id].jointVolume.Add(polylineConnection0);
                            plateJoints[j.id].jointVolume.Add(polylineConnection01);
                        }

                        // BB_Finger_Out and BB_Finger_In are handled alike. One tile placed on
                        // f0's frame gives f0's male cuts, and a second placed on f1's frame gives
                        // f1's female cuts. Other finger names add nothing.
                        if (jTile.name.Substring(0, 9) == "BB_Finger")
                        {

                            Tile dovetailTile2, dovetailTile22;
                            if (jTile.name == "BB_Finger_Out")
                            {
                                if (jTile.tileParameters[6] > 0) // this is a cm spacing setups
                                {
                                    // Same count rule as in the corner layout: length over
                                    // spacing, clamped to 1..100 and truncated.
                                    double num = MathUtil.Constrain(joinLine.Length / jTile.tileParameters[6], 1, 100);
                                    dovetailTile2 = TileModels.BB_Finger((int)jTile.tileParameters[0], (int)num, jTile.tileParameters[2] > 0, jTile.tileParameters[3] > 0, jTile.tileParameters[4], jTile.tileParameters[5]);
                                    dovetailTile22 = dovetailTile2.Duplicate();

                                    // first tile
                                    dovetailTile2.TransformChangeBasis(new List<Polyline>() { polylineConnection0, polylineConnection01 },
                                     TileModels.Align.Edge);
                                    dovetailTile22.TransformChangeBasis(new List<Polyline>() { polylineConnection1, polylineConnection11 },
                                     TileModels.Align.Edge);
                                }
                                else
                                {
                                    dovetailTile2 = jTile.Duplicate();
                                    dovetailTile22 = jTile.Duplicate();
                                    dovetailTile2.TransformChangeBasis(new List<Polyline>() { polylineConnection0, polylineConnection01 },
                                     TileModels.Align.Edge);
                                    dovetailTile22.TransformChangeBasis(new List<Polyline>() { polylineConnection1, polylineConnection11 },
  TileModels.Align.Edge);
                                }
                                plateJoints[j.id].jointVolume.Add(polylineConnection0);
                                plateJoints[j.id].jointVolume.Add(polylineConnection01);
                                plateJoints[j.id].jointVolume.Add(polylineConnection1);
                                plateJoints[j.id].jointVolume.Add(polylineConnection11);

                                plates[j.f0].cuts.AddRange(dovetailTile2.GetMaleCut(j.e0));
                                plates[j.f1].cuts.AddRange(dovetailTile22.GetFemaleCut(j.e1));

                            }
                            else if (jTile.name == "BB_Finger_In")
                            {
                                if (jTile.tileParameters[6] > 0) // this is a cm spacing setups
                                {
                                    double num = MathUtil.Constrain(joinLine.Length / jTile.tileParameters[6], 1, 100);
                                    dovetailTile2 = TileModels.BB_Finger((int)jTile.tileParameters[0], (int)num, jTile.tileParameters[2] > 0, jTile.tileParameters[3] > 0, jTile.tileParameters[4], jTile.tileParameters[5]);
                                    dovetailTile22 = dovetailTile2.Duplicate();

                                    // first tile
                                    dovetailTile2.TransformChangeBasis(new List<Polyline>() { polylineConnection0, polylineConnection01 },
                                     TileModels.Align.Edge);
                                    dovetailTile22.TransformChangeBasis(new List<Polyline>() { polylineConnection1, polylineConnection11 },
                                     TileModels.Align.Edge);
                                }
                                else
                                {
                                    dovetailTile2 = jTile.Duplicate();
                                    dovetailTile22 = jTile.Duplicate();
                                    dovetailTile2.TransformChangeBasis(new List<Polyline>() { polylineConnection0, polylineConnection01 },
                                     TileModels.Align.Edge);
                                    dovetailTile22.TransformChangeBasis(new List<Polyline>() { polylineConnection1, polylineConnection11 },
  TileModels.Align.Edge);
                                }
                                plateJoints[j.id].jointVolume.Add(polylineConnection0);
                                plateJoints[j.id].jointVolume.Add(polylineConnection01);
                                plateJoints[j.id].jointVolume.Add(polylineConnection1);
                                plateJoints[j.id].jointVolume.Add(polylineConnection11);

                                plates[j.f0].cuts.AddRange(dovetailTile2.GetMaleCut(j.e0));
                                plates[j.f1].cuts.AddRange(dovetailTile22.GetFemaleCut(j.e1));

                            }
                        }
                    }
                }
                count++;
            }
        }

        /// <summary>
        /// Cuts a half-lap from the joint's first two areas, which must each hold at least four
        /// points in matching corner order. Matching corners are joined into four lines, and a
        /// plane across the lap cuts them into a profile. Two copies of that profile are pushed out
        /// along the lap direction, and every tile is mapped onto that pair.
        /// </summary>
        public void HalfLap(Joint j)
        {
            // Setting the flag false on both sides lets Merge process their cuts, since Merge
            // skips elements whose flag is true.
            plates[j.f0].beamOrPlate = false;
            plates[j.f1].beamOrPlate = false;

            // a / b are the projected outlines.
            Polyline a = new Polyline(j.jointArea[0]);
            Polyline b = new Polyline(j.jointArea[1].Duplicate());

            // a0..a3 join matching corners of the two areas, so a corner-order mismatch twists the
            // profile.
            Line a0 = new Line(a[0], b[0]);
            Line a1 = new Line(a[1], b[1]);
            Line a2 = new Line(a[2], b[2]);
            Line a3 = new Line(a[3], b[3]);

            Line a02 = PolylineUtil.tweenLine(a0, a1, 0.5f);
            a02.Extend(a02.Length * 10, a02.Length * 10); // kicking out a line.

            // The lap line and the two extreme points are taken from the corners' closest points
            // on that long line. a0Largest comes from the first area and b0Largest from the
            // second.
            Line lapLengthLine = LineUtil.GetLargestLineFromCP(a02,
                new Point3d[] { a[0], a[1], a[2], a[3], b[0], b[1], b[2], b[3] }
                );
            Point3d a0Largest = LineUtil.GetLargestPointLineFromCP(a02,
                a.GetRange(0, 4).ToArray());
            Point3d b0Largest = LineUtil.GetSmallestPointLineFromCP(a02,
                b.GetRange(0, 4).ToArray());
            Line a02Largest = new Line(a0Largest, b0Largest);

            // project the lines onto a plane
            // this plane is the cutting profile
            lapLengthLine.Extend(lapLengthLine.Length * 0.015, lapLengthLine.Length * 0.015);

            // The cutting plane passes through the middle of the a0Largest-to-b0Largest line, with
            // that line's direction as its normal.
            Plane lapLengthPlane = new Plane(a02Largest.PointAt(0.5f), a02Largest.Direction);
            Polyline lapLengthPolyline = PolylineUtil.PlaneLines(lapLengthPlane, new Line[] { a0, a1, a2, a3 },true);
            Intersection.LinePlane(lapLengthLine, lapLengthPlane, out double t);
            // f is the longer of the two distances from the lap line's ends, after the 1.5 percent
            // extension, to the point where the line crosses the plane.
            double f = Math.Max(lapLengthLine.From.DistanceTo(lapLengthLine.PointAt(t)),
                lapLengthLine.To.DistanceTo(lapLengthLine.PointAt(t)));

            // create newPlines
            a = PolylineUtil.Translate(lapLengthPolyline, PointUtil.Unit(lapLengthLine.Direction) * -1.5 * f);
            // The profile is moved 1.5 f each way along the lap line. With ends 40 and 60 from the
            // crossing, f = 60 and the copies sit 90 on either side.
            b = PolylineUtil.Translate(lapLengthPolyline, PointUtil.Unit(lapLengthLine.Direction) * 1.5 * f);

            // Each tile is duplicated before placement. A tile named HalfLap, or containing
            // ScrewDowels, adds cuts; other names add nothing.
            foreach (Tile jTile in j.tiles)
            {
                Tile jTileLocal = jTile.Duplicate();

                jTileLocal.TransformChangeBasis(new List<Polyline>() { a, b }, TileModels.Align.Edge);
                // compare both sides
                if (jTileLocal.name == "HalfLap")
                {
                    // For HalfLap tiles, if the first male point is nearer f0's second outline
                    // plane than its first, the male array is reversed. The female array is
                    // checked the same way against f1.
                    if (plates[j.f0].outlines[0].plane.ClosestPoint(jTileLocal.malePlines[0][0][0])
                        .DistanceToSquared(jTileLocal.malePlines[0][0][0])
                      > plates[j.f0].outlines[1].plane.ClosestPoint(jTileLocal.malePlines[0][0][0])
                        .DistanceToSquared(jTileLocal.malePlines[0][0][0]))
                    {
                        jTileLocal.malePlines = jTileLocal.malePlines.Reverse().ToArray();
                    }
                    if (plates[j.f1].outlines[0].plane.ClosestPoint(jTileLocal.femalePlines[0][0][0])
                        .DistanceToSquared(jTileLocal.femalePlines[0][0][0])
                       > plates[j.f1].outlines[1].plane.ClosestPoint(jTileLocal.femalePlines[0][0][0])
                        .DistanceToSquared(jTileLocal.femalePlines[0][0][0]))
                    {
                        jTileLocal.femalePlines = jTileLocal.femalePlines.Reverse().ToArray();
                    }
                    // projected cuts
                    plateJoints[j.id].jointVolume.AddRange(jTileLocal.GetMalePlines());
                    plateJoints[j.id].jointVolume.AddRange(jTileLocal.GetFemalePlines());

                    plates[j.f0].cuts.AddRange(jTileLocal.GetMaleCut(j.e0));
                    plates[j.f1].cuts.AddRange(jTileLocal.GetFemaleCut(j.e1));
                }


                // RADIAL TENON
                if (jTile.name.Contains("ScrewDowels"))
                {
                    if (jTile.name.Contains("ScrewDowels"))
                    {
                        // Cutters are cylinders of radius tileParameters[3] lofted along each cut
                        // line. The male and female cutter arrays refer to one array, and the cuts
                        // are added after them.
                        List<Brep> dovetailSpoolBreps = new List<Brep>();
                        foreach (Cut dct in jTileLocal.malePlines)
                        {
                            for (int dcti = 0; dcti < dct.plines.Count; dcti++)
                            {
                                Line lTemp = dct.plines[dcti].ToLine();
                                Vector3d lTempDir = lTemp.Direction;
                                Circle tempCircle0 = new Circle(new Plane(lTemp.From, lTempDir),
                                    (jTileLocal.tileParameters[3]));
                                Circle tempCircle1 = new Circle(new Plane(lTemp.To, lTempDir),
                                    (jTileLocal.tileParameters[3]));

                                Polyline polycir0 = PolylineUtil.Polygon(9, new Circle(new Plane(lTemp.From, lTempDir),
(jTileLocal.tileParameters[3])), Math.PI / 4, true);
                                Polyline polycir1 = PolylineUtil.Polygon(9, new Circle(new Plane(lTemp.To, lTempDir),
(jTileLocal.tileParameters[3])), Math.PI / 4, true);
                                Brep canned1 = BrepUtil.Loft(tempCircle0.ToNurbsCurve(), tempCircle1.ToNurbsCurve(), true);

                                dovetailSpoolBreps.Add(canned1);
                            }
                        }
                        foreach (Cut dct in jTileLocal.femalePlines)
                        {
                            for (int dcti = 0; dcti < dct.plines.Count; dcti++)
                            {
                                Line lTemp = dct.plines[dcti].ToLine();
                                Vector3d lTempDir = lTemp.Direction;
                                Circle tempCircle0 = new Circle(new Plane(lTemp.From, lTempDir),
                                    (jTileLocal.tileParameters[3]));
                                Circle tempCircle1 = new Circle(new Plane(lTemp.To, lTempDir),
                                    (jTileLocal.tileParameters[3]));

                                Polyline polycir0 = PolylineUtil.Polygon(9, new Circle(new Plane(lTemp.From, lTempDir),
                                    (jTileLocal.tileParameters[3])), Math.PI / 4, true);
                                Polyline polycir1 = PolylineUtil.Polygon(9, new Circle(new Plane(lTemp.To, lTempDir),
                                    (jTileLocal.tileParameters[3])), Math.PI / 4, true);

                                Brep canned0 = BrepUtil.Loft(tempCircle0.ToNurbsCurve(), tempCircle1.ToNurbsCurve(), true);

                                dovetailSpoolBreps.Add(canned0);
                            }
                        }
                        jTileLocal.cuttersMale = dovetailSpoolBreps.ToArray();
                        jTileLocal.cuttersFemale = jTileLocal.cuttersMale;
                    }
                    plates[j.f0].cuts.AddRange(jTileLocal.GetMaleCut(j.e0));
                    plates[j.f1].cuts.AddRange(jTileLocal.GetFemaleCut(j.e1));
                }
            }
        }
        
    }
}
