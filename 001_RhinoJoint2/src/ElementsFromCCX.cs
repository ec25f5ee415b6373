/*
 * Turns axis curves, each with a list of section circles, into pairs of box-shaped elements
 * wherever two axes come close enough to form a joint. The constructor builds one Beam per curve.
 * GetNeighbours then loads the beams' bounding boxes into an RTree, so SearchCallback runs for
 * each overlapping pair of beams. The callback finds the joint parameters on both axes, records
 * them in id and idParams, and builds two boxes for either a crossing or a near-parallel joint.
 * Each box goes into elements and each box pair into adjacency. Component planes are assigned only
 * after all joints exist.
 */
using System;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using NGonsCore;
using System.Collections.Generic;
using Rhino;
using System.Linq;
namespace RhinoJoint2
{
    public class ElementsFromCCX
    { 
        /// <summary>
        /// One entry per joint, holding the fIDs of its two boxes, in the order the joints were
        /// found.
        /// </summary>
        public List<int[]> adjacency = new List<int[]>();
        public Elements elements = new Elements();

        Beam[] beams = null;
        List<Point3d> JointsPts= new List<Point3d>();
        /// <summary>
        /// Pair codes of beam indices already handled, so a pair reported from both of its boxes is
        /// processed once.
        /// </summary>
        HashSet<long> CollisionPairs = new HashSet<long>();

        //original index of pairs of line that are colliding, to be used in adjustment process later.
        public List<Tuple<int, int>> id = new List<Tuple<int, int>>();
        /// <summary>
        /// Parallel to id: entry k holds the curve parameters on the low and high index curves of
        /// pair k.
        /// </summary>
        public List<Tuple<double, double>> idParams = new List<Tuple<double, double>>();

        double closestDistanceTol = 400; //adding this value to deal with sagging joints
        double parallelTol = 0.2;
        /// <summary>
        /// Box length used to offset the end planes; with halfLap the crossing boxes span twice
        /// this value.
        /// </summary>
        double lengthOfBoxes = 300;
        /// <summary>
        /// Running counter shared by all callbacks: it gives each box its id and the second part of
        /// its key, so ids rise in the order joints are found.
        /// </summary>
        int elementCount = 0;
        bool halfLap = false;

        /// <summary>
        /// adjustLines and indices are used only when their count equals the number of curves;
        /// otherwise each beam gets Line.Unset and its own list position as id. Two curves given
        /// the same index count as one beam and are never joined.
        /// </summary>
        public ElementsFromCCX(List<Curve> axis_, List<List<Circle>> C_, int rebuild, List<int> indices, List<Plane> componentPlanes, List<Line> adjustLines, double closestDistanceTol, double parallelTol, double lengthOfBoxes,
            List<Point3d> jointsPoints, bool halfLap)
        {
            var n = axis_.Count;
            this.beams = new Beam[n];
            this.closestDistanceTol = closestDistanceTol;
            this.parallelTol = parallelTol;
            this.lengthOfBoxes = lengthOfBoxes;
            this.elementCount = 0;
            this.JointsPts = jointsPoints;
            this.elements = new Elements();
            this.halfLap = halfLap;

            for (int i = 0; i < n; i++)
            {
                Curve crv = axis_[i];
                // polyline[0] is the reference for the circle order: if the last circle centre is
                // nearer to it than the first, the list is reversed so that circles run from the
                // start of the axis.
                crv.TryGetPolyline(out var polyline);

                //Checking to see if circles in C_ are reversed or not
                if (C_[i][0].Center.DistanceToSquared(polyline[0]) > C_[i].Last().Center.DistanceToSquared(polyline[0]))
                    C_[i].Reverse();

                Line adjustLine = adjustLines.Count == n ? adjustLines[i] : Line.Unset;
                int index = indices.Count == n ? indices[i] : i;
                var radiuses = new List<double>();
                var planes = new List<Plane>();
                for (int j = 0; j < C_[i].Count(); j++)
                {
                    radiuses.Add(C_[i][j].Radius);
                    planes.Add(C_[i][j].Plane);
                }
                // Radii and circle planes are passed as parallel arrays, one entry per circle;
                // rebuild > 0 also sets the flag argument.
                beams[i] = new Beam(index, polyline, radiuses.ToArray(), adjustLine, planes.ToArray(), rebuild, rebuild > 0 ? true : false);
            }

            // Must run before plane assignment, since it is the only step here that fills
            // elements.
            GetNeighbours();


            //Checking to see if componentPlanes should be getting indices as input or not
            int numberOfElements = 0;
            // Counts changes of the first key part while iterating, so consecutive elements of one
            // beam count once; keys "0;0", "0;2", "1;1" give 2.
            int compareIndex = -1;
            foreach (var el in elements)
            {
                int[] id = el.Value.KeyToIntArray();
                if (compareIndex != id[0])
                {
                    numberOfElements += 1;
                    compareIndex = id[0];
                }
            }

            // When indices and componentPlanes pair up one to one, the first plane given for each
            // index wins and later duplicates are ignored.
            if(indices.Count == componentPlanes.Count && (indices.Count + componentPlanes.Count) >0)
            {
                //getting only the unique values of indices, and assigning planes to them for dictionary
                HashSet<int> hashedIndices = new HashSet<int>();
                var dict = new Dictionary<int, Plane>();
                for (int i = 0; i < indices.Count; i++)
                {
                    var index = indices[i];
                    if (hashedIndices.Add(index))
                    {
                        dict.Add(indices[i], componentPlanes[i]);
                    }
                }


                //assigning each element the plane of its beam index
                for (int i = 0; i < elements.Count(); i++)
                {
                    var key = elements[i].KeyToIntArray();
                    // The first key part is the beam id, which is the value from indices, so it
                    // matches the dictionary keys.
                    elements[i].plGroup = dict[key[0]];
                }
            }
            else if(numberOfElements == componentPlanes.Count)
            {
                //assigning componentes in elements
                foreach (var el in elements)
                {
                    int index = el.Value.KeyToIntArray()[0];
                    // Here the beam id is used as a position in componentPlanes, which lines up
                    // when ids are the default 0..n-1.
                    el.Value.plGroup = componentPlanes[index];
                }
            }

        }
        /// <summary>
        /// Fills elements and adjacency through SearchCallback; it depends on beams having been
        /// built and is called once by the constructor.
        /// </summary>
        public void GetNeighbours()
        {
            var bboxDict = new Dictionary<int, BoundingBox>();

            //achtung: don't put the interval values to anything greater than 0.01, it will leave out some of the 
            //joint possibilities
            for (int i = 0; i < beams.Length; i++) bboxDict.Add(i, beams[i].GetBoundingBox(0.001));

            var insertThis = new RTree();
            for (int i = 0; i < bboxDict.Count; i++)
            {
                insertThis.Insert(bboxDict[i], i);
            }

            // The last box is never a query, but every pair it forms is still reported, because
            // overlap is symmetric and an earlier box finds it.
            for (int i = 0; i < insertThis.Count - 1; i++)
            {
                int? k = i;
                // The query box index rides in the tag, so the callback knows both members of the
                // pair: the tag and e.Id.
                var _ = insertThis.Search(bboxDict[i], SearchCallback, k);
            }

        }

        /// <summary>
        /// Decides whether two overlapping beams really meet, then builds their two boxes. Pairs
        /// are ordered low/high so that either search direction gives the same code.
        /// </summary>
        public void SearchCallback(Object sender, RTreeEventArgs e)
        {
            // here, check closest distance between curve to make sure the curves are in fact joints.
            int tagValue = (int)(e.Tag as int?);
            var idxL = tagValue < e.Id ? tagValue : e.Id;
            var idxH = tagValue < e.Id ? e.Id : tagValue;

            if (idxL == idxH) return;
            // Curves sharing one id from indices are treated as a single beam and get no joint
            // between them.
            if (beams[idxL].id == beams[idxH].id) return;

            //to avoid repeting a pair of boxes
            long pairCode = (((long)idxL) << 32) + idxH;
            // The low index sits in the upper 32 bits and the high index in the lower ones; for
            // example, pair (2,5) gives 2·2^32+5 = 8589934597. Add returns false for a code
            // already seen.
            bool needToAdd = CollisionPairs.Add(pairCode);
            if (!needToAdd) return;

            var crv0 = beams[idxL].centreCurve;
            var crv1 = beams[idxH].centreCurve;

            double minDist = -1;
            double p0 = -1, p1 = -1;

            // With joint points given, the first point within the tolerance of both axes whose
            // projections onto them lie closer than the tolerance decides the joint; without a
            // match the pair is dropped.
            if (JointsPts.Count != 0)
            {
                for (int i = 0; i < JointsPts.Count; i++)
                {
                    // ClosestPoint with a maximum distance returns false when the point is farther
                    // than closestDistanceTol from the curve, so that joint point is skipped.
                    if (!crv0.ClosestPoint(JointsPts[i], out double p0FromJoint, closestDistanceTol)) continue;
                    Point3d pt0FromJoint = crv0.PointAt(p0FromJoint);

                    if (!crv1.ClosestPoint(JointsPts[i], out double p1FromJoint, closestDistanceTol)) continue;
                    Point3d pt1FromJoint = crv1.PointAt(p1FromJoint);

                    double dist = pt0FromJoint.DistanceTo(pt1FromJoint);

                    if (dist < closestDistanceTol)
                    {
                        minDist = pt0FromJoint.DistanceTo(pt1FromJoint);
                        p0 = p0FromJoint;
                        p1 = p1FromJoint;
                        break;
                    }
                }

                // No joint point matched both axes, so these two beams get no joint.
                if (minDist == -1) return;
            }

            else if (JointsPts.Count == 0)
            {
                if (minDist == -1)
                {
                    // Without joint points, the closest points between the two whole curves decide
                    // the joint, and their parameters are read back from each curve.
                    crv0.ClosestPoints(crv1, out Point3d pt0FromJoint, out Point3d pt1FromJoint);

                    crv0.ClosestPoint(pt0FromJoint, out p0);
                    crv1.ClosestPoint(pt1FromJoint, out p1);
                    minDist = pt0FromJoint.DistanceTo(pt1FromJoint);
                }
            }

            // This also rejects an unset or NaN distance, because the comparison is false in those
            // cases.
            if (!(minDist < closestDistanceTol)) return;

            var pt0 = crv0.PointAt(p0);
            var pt1 = crv1.PointAt(p1);

            //Getting index to match up closest distance outputs to original inputs.

            int crv0Index = idxL;
            int crv1Index = idxH;

            double crv0Param = p0;
            double crv1Param = p1;



            //New:: orient plane ZAxis towards the end with the shorter radius
            var plane0 = beams[idxL].GetPlane(p0);
            var plane1 = beams[idxH].GetPlane(p1);

            // Recorded before the joint type is chosen, in low/high order, so that id and idParams
            // stay aligned for every joint that passes the distance test.
            id.Add(Tuple.Create(idxL, idxH));
            idParams.Add(Tuple.Create(p0, p1));


            // IsParallelTo returns 0 when the two axes are neither parallel nor antiparallel
            // within parallelTol radians, so this branch handles crossing beams.
            if (plane0.ZAxis.IsParallelTo(plane1.ZAxis, this.parallelTol) == 0) //perpendicular planes
            {
                // ma is the position (0 or 1) of the beam chosen by GetMale. Math.Abs(ma - 1)
                // picks the other beam, so crv0 becomes that beam and crv1 the second one.
                int ma = CurveUtil.GetMale(beams[crv0Index].centreCurve, beams[crv1Index].centreCurve, crv0Param, crv1Param);
                crv0Index = new int[] { idxL, idxH }[ma];
                crv1Index = new int[] { idxL, idxH }[Math.Abs(ma - 1)];

                crv0Param = new double[] { p0, p1 }[ma];
                crv1Param = new double[] { p0, p1 }[Math.Abs(ma - 1)];

                pt0 = beams[crv0Index].centreCurve.PointAt(crv0Param);
                pt1 = beams[crv1Index].centreCurve.PointAt(crv1Param);

                var r0 = beams[crv0Index].GetInterpolatedRadius(crv0Param);
                var r1 = beams[crv1Index].GetInterpolatedRadius(crv1Param);

                var plane0_ = beams[crv0Index].GetPlane(crv0Param);
                var plane1_ = beams[crv1Index].GetPlane(crv1Param);

                var rotationAxis_ = Vector3d.CrossProduct(plane0_.ZAxis, plane1_.ZAxis);

                // Both angles are measured about z0 × z1; angle1 uses the reversed axis, so the
                // smaller of the two is the acute crossing angle.
                var angle0 = Vector3d.VectorAngle(plane0_.ZAxis, plane1_.ZAxis, rotationAxis_);
                var angle1 = Vector3d.VectorAngle(-plane0_.ZAxis, plane1_.ZAxis, rotationAxis_);

                double minAngle = Math.Min(angle0, angle1);
                double minLimit = RhinoMath.ToRadians(30);

                // Widens a shallow crossing to 30°. For example, if the axes meet at 20°, diff is
                // -10°; plane0_ is turned away from z1 when angle0 is smaller, and toward it when
                // angle1 is smaller.
                if (minAngle < minLimit)
                {
                    double diff = minLimit - minAngle;
                    diff *= -1;
                    if (angle1 < angle0)
                    {
                        plane0_.Rotate(-diff, rotationAxis_, plane0_.Origin);
                    }
                    else
                    {
                        plane0_.Rotate(diff, rotationAxis_, plane0_.Origin);
                    }

                }
                // The rotated plane is moved back onto crv0's own axis at the first intersection;
                // the 0.1 value is the intersection tolerance.
                var crvs0intrsection = Intersection.CurvePlane(beams[crv0Index].centreCurve, plane0_, 0.1);

                plane0_ = plane0_.ChangeOrigin(crvs0intrsection[0].PointA);

                rotationAxis_ = Vector3d.CrossProduct(plane0_.ZAxis, plane1_.ZAxis);

                // plane1_'s origin and X axis are saved before it is rebuilt; they later pick the
                // start vertex of box1's faces.
                var pt = plane1_.Origin;
                var pv = plane1_.XAxis;
                // Both planes are rebuilt so that their normal is the negated common perpendicular
                // of the two axes, and each X axis is perpendicular to the old normal.
                plane0_ = new Plane(plane0_.Origin, Vector3d.CrossProduct(plane0_.ZAxis, rotationAxis_), -rotationAxis_);
                plane1_ = new Plane(plane1_.Origin, Vector3d.CrossProduct(plane1_.ZAxis, rotationAxis_), -rotationAxis_);

                // For a half lap both planes are put back on the joint points, and plane0_ is
                // turned a quarter turn about its own normal.
                if (halfLap)
                { 
                    plane0_.Origin = pt0;
                    plane1_.Origin = pt1;
                    plane0_.Rotate(0.5 * Math.PI, plane0_.ZAxis);
                }
                else
                {
                    // Without half lap, box0's plane comes from the beam, oriented toward the
                    // shorter side and then flipped.
                    plane0_ = beams[crv0Index].GetPlaneOrientedToShorterSide(crv0Param);
                    plane0_ = PlaneUtil.FlipAndRotate(plane0_);
                }

                double moveDistance = 1;
                // With lengthOfBoxes 300, a half-lap box0 runs from +300 to -300 along axis 2 of
                // the plane, centred on the joint; otherwise it runs from 0 to 600.
                double negMD = halfLap ? lengthOfBoxes * moveDistance : 0; 
                double translation = halfLap ? -lengthOfBoxes * moveDistance : lengthOfBoxes * 2 * moveDistance;
                var pl0Moved = PlaneUtil.MovePlanebyAxis(plane0_, negMD, 2);
                var pl1Moved = PlaneUtil.MovePlanebyAxis(plane0_, translation, 2);

                // The two squares have side 2·r0. m0 joins corners 0 and 1 of both ends into one
                // long face of box0, and m1 joins corners 3 and 2 into the opposite face.
                Rectangle3d r00 = new Rectangle3d(pl0Moved, new Interval(-r0, r0), new Interval(-r0, r0));
                Rectangle3d r01 = new Rectangle3d(pl1Moved, new Interval(-r0, r0), new Interval(-r0, r0));
                var box0Axis = new Line(r00.Center, r01.Center);

                var m0__ = new Polyline();
                m0__.Add(r00.Corner(0));
                m0__.Add(r00.Corner(1));
                m0__.Add(r01.Corner(1));
                m0__.Add(r01.Corner(0));
                m0__.Add(r00.Corner(0));
                var m0 = m0__;
                var m1__ = new Polyline();
                m1__.Add(r00.Corner(3));
                m1__.Add(r00.Corner(2));
                m1__.Add(r01.Corner(2));
                m1__.Add(r01.Corner(3));
                m1__.Add(r00.Corner(3));
                var m1 = m1__;
                // The key is "beamId;elementCount", the format that KeyComparer and KeyToIntArray
                // split on ';'.
                int m0id = elementCount;
                var box0key = beams[crv0Index].id.ToString() + ";" + elementCount.ToString();
                elementCount += 1;


                // box1 is always centred on plane1_, running ±lengthOfBoxes along axis 2, with
                // side 2·r1.
                var plane1Oriented = PlaneUtil.MovePlanebyAxis(plane1_, -lengthOfBoxes * moveDistance, 2);
                var plane2Oriented = PlaneUtil.MovePlanebyAxis(plane1_, lengthOfBoxes * moveDistance, 2);


                r00 = new Rectangle3d(plane1Oriented, new Interval(-r1, r1), new Interval(-r1, r1));
                r01 = new Rectangle3d(plane2Oriented, new Interval(-r1, r1), new Interval(-r1, r1));
                var m2__ = new Polyline();
                m2__.Add(r00.Corner(0));
                m2__.Add(r00.Corner(1));
                m2__.Add(r01.Corner(1));
                m2__.Add(r01.Corner(0));
                m2__.Add(r00.Corner(0));
                var m2 = m2__;
                var m3__ = new Polyline();
                m3__.Add(r00.Corner(3));
                m3__.Add(r00.Corner(2));
                m3__.Add(r01.Corner(2));
                m3__.Add(r01.Corner(3));
                m3__.Add(r00.Corner(3));
                var m3 = m3__;
                var box1Axis = new Line(r00.Center, r01.Center);

                int m2id = elementCount;

                var box1key = beams[crv1Index].id.ToString() + ";" + elementCount.ToString();


                elementCount += 1;

                // bl0 and bl1 are box1's other two long faces, at corners 1–2 and 0–3 of the end
                // squares.
                var pts = new List<Point3d>();
                pts.Add(r00.Corner(1));
                pts.Add(r00.Corner(2));
                pts.Add(r01.Corner(2));
                pts.Add(r01.Corner(1));
                var bl0 = new Polyline();
                foreach (var p in pts) bl0.Add(p);
                bl0.Add(pts[0]);

                pts = new List<Point3d>();
                pts.Add(r00.Corner(0));
                pts.Add(r00.Corner(3));
                pts.Add(r01.Corner(3));
                pts.Add(r01.Corner(0));
                var bl1 = new Polyline();
                foreach (var p in pts) bl1.Add(p);
                bl1.Add(pts[0]);

                var box0IntersectionPlane = PolylineUtil.plane(bl0);
                var box1IntersectionPlane = PolylineUtil.plane(bl1);

                ////Deciding if ZAxis should be flipped to match the normal direction outside of the box
                var centerPoint = (box0IntersectionPlane.Origin + box1IntersectionPlane.Origin) * 0.5;

                // The flip is applied whenever PlaneUtil.IsAbovePlane returns 1 for the midpoint
                // of the two face origins.
                if (PlaneUtil.IsAbovePlane(box0IntersectionPlane, centerPoint) == 1) box0IntersectionPlane = PlaneUtil.FlipAndRotate(box0IntersectionPlane);

                if (PlaneUtil.IsAbovePlane(box1IntersectionPlane, centerPoint) == 1) box1IntersectionPlane = PlaneUtil.FlipAndRotate(box1IntersectionPlane);

                // Of box1's two side faces, the one nearer to the far end of box0 becomes the
                // plane that box0 is trimmed against.
                var referencePlane = pl1Moved.Origin.DistanceToSquared(box0IntersectionPlane.Origin) < pl1Moved.Origin.DistanceToSquared(box1IntersectionPlane.Origin) ?
                    box0IntersectionPlane : box1IntersectionPlane;


                if (!halfLap)
                {
                    // Each face of box0 is split by that plane, only the first piece in Item1 is
                    // kept, and the piece is closed again.
                    var mSplit0 = PolylineUtil.SplitCurvesByPlane(m0, referencePlane);

                    m0 = mSplit0.Item1.Values.First();
                    mSplit0 = PolylineUtil.SplitCurvesByPlane(m1, referencePlane);
                    m1 = mSplit0.Item1.Values.First();
                    m0.Close();
                    m1.Close();
                }

                var box0 = new Element(m0id, Line.Unset, m0, m1,
                    GeometryProcessing.GetPlane(m0, true), null, box0key);
                
                box0.beamOrPlate = true;
                
                
                var box1 = new Element(m2id, Line.Unset, m2, m3,
                    GeometryProcessing.GetPlane(m2, true), null, box1key);
                
                box1.beamOrPlate = true;
                // The temporary box1 is turned a quarter turn about its own long axis (r00.Center
                // → r01.Center), and its faces are then read back below.
                box1.Transform(Transform.Rotation(0.5 * Math.PI, r01.Center - r00.Center, r00.Center));

                box0.d = box0Axis;
                box1.d = box1Axis;


                m2 = box1.outlines[0].plines[0]; m3 = box1.outlines[1].plines[0];

                // A point at a distance of m2.Length along plane1_'s old X axis picks the nearest
                // face segment. Both faces are shifted by the same amount, so their vertices stay
                // paired.
                var referencePt = pt + pv * m2.Length;
                var refLine = new Line(m2.ClosestPoint(referencePt), referencePt);
                int shiftindex = (int)Math.Floor(m2.ClosestParameter(referencePt));
                m2 = PolylineUtil.ShiftPline(m2, -shiftindex);
                m3 = PolylineUtil.ShiftPline(m3, -shiftindex);


                // box1 is rebuilt from the shifted faces; this replaces the rotated object, so d
                // is set again.
                box1 = new Element(m2id, Line.Unset, m2, m3,
                    GeometryProcessing.GetPlane(m2, true), null, box1key);

                box1.beamOrPlate = true;
                box1.d = box1Axis;

                List<Vector3d> allEv = new List<Vector3d>();
                // There is one vector per segment of box0's face: the box axis direction for
                // segments whose midpoint lies within 0.01 of referencePlane, and Vector3d.Unset
                // for all others.
                for (int i = 0; i < m0.SegmentCount; i++)
                {
                    Line aL = m0.SegmentAt(i);
                    double d = Math.Abs(referencePlane.DistanceTo(aL.PointAt(0.5)));
                    if (d < 0.01)
                    {
                        allEv.Add(box0Axis.Direction);
                    } else
                    {
                        allEv.Add(Vector3d.Unset);
                    }
                }
                
                box0.ev = allEv;


                elements.Add(box0);
                elements.Add(box1);


                // Joint pairs are stored by the fIDs of the two new boxes, in the same order the
                // boxes were added.
                adjacency.Add(new int[] { box0.fID, box1.fID });

            }

            else
            {
                // Axes that are parallel or antiparallel within parallelTol: both boxes start from
                // one plane at the midpoint of the two closest points.
                Point3d midPoint = (pt0 + pt1) * 0.5;

                Plane plane0_ = beams[crv0Index].GetPlaneOrientedToShorterSide(crv0Param);
                Plane plane1_ = beams[crv1Index].GetPlaneOrientedToShorterSide(crv1Param);
                Vector3d v0 = plane0_.ZAxis;
                Vector3d v1 = plane1_.ZAxis;

                var r0 = beams[crv0Index].GetInterpolatedRadius(crv0Param);
                var r1 = beams[crv1Index].GetInterpolatedRadius(crv1Param);


                // If the shorter-side normals still differ (tolerance 0.01), the plane X axis is
                // their sum and the Y axis is v1 × v0; if they are parallel, world Z is used as
                // the reference axis.
                int parallelCheck = v0.IsParallelTo(v1, 0.01);
                Vector3d refAxis = parallelCheck == 0 ? Vector3d.CrossProduct(v1, v0) : Vector3d.ZAxis;
                Vector3d yAxis = parallelCheck == 0 ? v1 + v0 : Vector3d.CrossProduct(refAxis, v0);
                Vector3d xAxis = Vector3d.CrossProduct(refAxis, yAxis);
                var finalPlane = new Plane(midPoint, yAxis, refAxis);
                finalPlane = PlaneUtil.AlignPlane(plane0_, finalPlane);

                var finalOrientationCrv0 = CurveUtil.OrientPlaneTowardsCurveShorterEnd(beams[crv0Index].centreCurve, finalPlane, crv0Param);
                var finalOrientationCrv1 = CurveUtil.OrientPlaneTowardsCurveShorterEnd(beams[crv1Index].centreCurve, finalPlane, crv1Param);
                // box0, keyed to crv0's beam, is built on the plane oriented for crv1 with radius
                // r0, and runs from that plane to lengthOfBoxes along axis 2.
                Rectangle3d box0r0 = new Rectangle3d(finalOrientationCrv1, new Interval(-r0, r0), new Interval(-r0, r0));
                Rectangle3d box0r1 = new Rectangle3d(PlaneUtil.MovePlanebyAxis(finalOrientationCrv1, lengthOfBoxes, 2), new Interval(-r0, r0), new Interval(-r0, r0));

                var m0__ = new Polyline();
                m0__.Add(box0r0.Corner(0));
                m0__.Add(box0r0.Corner(1));
                m0__.Add(box0r1.Corner(1));
                m0__.Add(box0r1.Corner(0));
                m0__.Add(box0r0.Corner(0));
                var m0 = m0__;
                var m1__ = new Polyline();
                m1__.Add(box0r0.Corner(3));
                m1__.Add(box0r0.Corner(2));
                m1__.Add(box0r1.Corner(2));
                m1__.Add(box0r1.Corner(3));
                m1__.Add(box0r0.Corner(3));
                var m1 = m1__;
                // Unlike the crossing case, the axis line here is passed to the constructor
                // directly.
                int m0id = elementCount;
                var box0 = new Element(m0id, new Line(box0r0.Center, box0r1.Center), m0, m1,
                    GeometryProcessing.GetPlane(m0, true), null, beams[crv0Index].id.ToString() + ";" + elementCount.ToString());
              
                box0.beamOrPlate = true;
                
                elementCount += 1;

                // box1 mirrors box0: it is built on crv0's oriented plane with radius r1 and keyed
                // to crv1's beam.
                Rectangle3d box1r0 = new Rectangle3d(finalOrientationCrv0, new Interval(-r1, r1), new Interval(-r1, r1));
                Rectangle3d box1r1 = new Rectangle3d(PlaneUtil.MovePlanebyAxis(finalOrientationCrv0, lengthOfBoxes, 2), new Interval(-r1, r1), new Interval(-r1, r1));
                var m2__ = new Polyline();
                m2__.Add(box1r0.Corner(0));
                m2__.Add(box1r0.Corner(1));
                m2__.Add(box1r1.Corner(1));
                m2__.Add(box1r1.Corner(0));
                m2__.Add(box1r0.Corner(0));
                var m2 = m2__;
                var m3__ = new Polyline();
                m3__.Add(box1r0.Corner(3));
                m3__.Add(box1r0.Corner(2));
                m3__.Add(box1r1.Corner(2));
                m3__.Add(box1r1.Corner(3));
                m3__.Add(box1r0.Corner(3));
                var m3 = m3__;
                int m1id = elementCount;
                var box1 = new Element(m1id, new Line(box1r0.Center, box1r1.Center), m2, m3,
                    GeometryProcessing.GetPlane(m2, true), null, beams[crv1Index].id.ToString() + ";" + elementCount.ToString());
                
                box1.beamOrPlate = true;
                
                elementCount += 1;

                elements.Add(box0);
                elements.Add(box1);
                adjacency.Add(new int[] { box0.fID, box1.fID });
            }
        }

    }
}
