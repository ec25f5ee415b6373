/*
 * Finds which elements of the model touch and records each contact as a Joint in the shared joints
 * list. The tile overload turns tile-name prefixes into collision type numbers and calls the int[]
 * overload. That overload resets the search state, takes candidate index pairs from an RTree of
 * inflated boxes or from a given list, and passes each pair through SearchCallBackMain to the
 * search method of every requested type. Afterwards, among LineLine joints grouped under the same
 * component pair, only the one with the shortest area keeps its id, and the tile overload can then
 * realign joint lines for given valence quadruples. Merge is separate: it folds the merge cuts of
 * plate elements into their outlines.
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
        /// <summary>
        /// Returns the list built by the int[] overload, which is the same object as the joints
        /// field after the call, so the valence step below edits the returned joints in place.
        /// </summary>
        public List<Joint> GetNeighbours(List<Tile> tiles, 
            bool igoreComponents = true, 
            List<Tuple<int, int>> neighbours = null,
            List<List<int>> valences = null)
        {
            // Starts from an empty joint list; the int[] overload appends to it through the search
            // methods and never clears it itself.
            joints = new List<Joint>();
            HashSet<int> collType = new HashSet<int>();

            foreach (Tile t in tiles)
            {
                // Substring(0, 2) needs every tile name to have at least two characters. The
                // SetMesh pass over all elements runs once per DD or NN tile, so several such
                // tiles repeat it.
                var preFix = t.name.Substring(0, 2);
                if (preFix == "DD" || preFix == "NN")
                {
                    foreach (KeyValuePair<string, Element> k in elements)
                        k.Value.SetMesh();
                }
            }

            foreach (Tile t in tiles)
            {
                // Maps each tile prefix to collision type numbers, and the HashSet drops repeats,
                // so tiles AB, BB and DD give the types 2 and 4. NN picks its type from
                // idOfGlobalJointList (-2, -3 or -4); X_ and unknown prefixes add nothing.
                switch (t.name.Substring(0, 2))
                {
                    case "AA":
                        collType.Add(3); break;

                    case "AB":
                    case "BB":
                        collType.Add(2); break;

                    case "NN":
                        if (t.idOfGlobalJointList == -2) collType.Add(2);
                        else if (t.idOfGlobalJointList == -3) collType.Add(3);
                        else if (t.idOfGlobalJointList == -4) collType.Add(4);
                        break;

                    case "DD":
                        collType.Add(4); break;

                    case "X_":
                        break;

                    default: break;
                }
            }

            // With no tile that maps to a type, the array is empty: pairs are still visited, but
            // no search method runs and no joints are added.
            List <Joint> neighbs = GetNeighbours(collType.ToArray(), igoreComponents, neighbours);

            if (valences != null && valences.Count > 0)
            {
                // The key is "min;max" of the two fIDs, so either order finds the same joint. If
                // two joints share a pair, the first one is kept.
                Dictionary<string, int> linesMap = new Dictionary<string, int>();
                // neighbs and joints are the same list here, so i indexes both.
                for (int i = 0; i < neighbs.Count; i++)
                {
                    int f0 = elements[joints[i].f0].fID;
                    int f1 = elements[joints[i].f1].fID;

                    string pairName = f0 < f1 ? String.Join(";", f0, f1) : String.Join(";", f1, f0);
                    if (!linesMap.ContainsKey(pairName)) linesMap.Add(pairName, i);
                }

                for (int i = 0; i < valences.Count; i++)
                {
                    // Each valence entry names two fID pairs, [0],[1] and [2],[3], and entries of
                    // any other length are skipped. Both pairs must be keys of linesMap, or the
                    // lookups below throw KeyNotFoundException.
                    if (valences[i].Count != 4) continue;

                    string pairName0 = valences[i][0] < valences[i][1] ? String.Join(";", valences[i][0], valences[i][1]) : String.Join(";", valences[i][1], valences[i][0]);
                    string pairName1 = valences[i][2] < valences[i][3] ? String.Join(";", valences[i][2], valences[i][3]) : String.Join(";", valences[i][3], valences[i][2]);

                    // Only the first joint line of each joint is read here, and it is replaced
                    // further down.
                    Line pair1 = joints[linesMap[pairName0]].jointLines[0];
                    Line pair2 = joints[linesMap[pairName1]].jointLines[0];

                    // The plane from ToPlane(true) is the fallback orientation, used when either
                    // element vector below stays unset.
                    Line overlap = pair1.LineLineOverlapAverage(pair2);
                    Plane overlapPlane = overlap.ToPlane(true);

                    // e takes the ev vector of whichever element of the first joint has an outline
                    // index above 1. ev starts at outline 2, so outline index 3 reads ev[1]; e
                    // stays Unset when both indices are 0, 1 or -1.
                    var f0_ = joints[linesMap[pairName0]].f0;
                    var f1_ = joints[linesMap[pairName0]].f1;
                    var e0_ = joints[linesMap[pairName0]].e0;
                    var e1_ = joints[linesMap[pairName0]].e1;
                    var e = Vector3d.Unset;
                    
                    if (e0_ > 1) e = elements[f0_].ev[e0_ - 2];
                    else if (e1_ > 1) e = elements[f1_].ev[e1_ - 2];

                    //=== Pair 2
                    f0_ = joints[linesMap[pairName1]].f0;
                    f1_ = joints[linesMap[pairName1]].f1;
                    e0_ = joints[linesMap[pairName1]].e0;
                    e1_ = joints[linesMap[pairName1]].e1;
                    var e2 = Vector3d.Unset;
                    
                    if (e0_ > 1) e2 = elements[f0_].ev[e0_ - 2];
                    else if (e1_ > 1) e2 = elements[f1_].ev[e1_ - 2];

                    ///=== Set first axis vector from both beam orientations, orthogonal to overlap
                    if (e != Vector3d.Unset && e2 != Vector3d.Unset)
                    {
                        // When both vectors are set, the plane's X axis becomes e - e2 and its Y
                        // axis is perpendicular to both that vector and the overlap direction.
                        var vv = e - e2; 
                        overlapPlane = new Plane (overlap.From, vv, Vector3d.CrossProduct(vv, overlap.Direction));
                    }
                    
                    // These are copies of the plane at both overlap ends; each joint line is cut
                    // by them, so both lines start and end on the same two planes.
                    var op0 = overlapPlane.ChangeOrigin(overlap.From);
                    var op1 = overlapPlane.ChangeOrigin(overlap.To);

                    pair1 = new Line(PlaneUtil.LinePlane(pair1, op0), PlaneUtil.LinePlane(pair1, op1));
                    pair2 = new Line(PlaneUtil.LinePlane(pair2, op0), PlaneUtil.LinePlane(pair2, op1));

                    // The cut lines replace jointLines[0], and both joints store op0 moved to
                    // pair2's midpoint. SideTop later reads jointLinesPlane[0] to orient the end
                    // planes of its joint line.
                    joints[linesMap[pairName0]].jointLines[0] = pair1;
                    joints[linesMap[pairName1]].jointLines[0] = pair2;

                    joints[linesMap[pairName0]].jointLinesPlane.Add(op0.ChangeOrigin(pair2.Mid()));
                    joints[linesMap[pairName1]].jointLinesPlane.Add(op0.ChangeOrigin(pair2.Mid()));
                }
            }

            return neighbs;

        }

        /// <summary>
        /// Clears the per-search state that SearchCallBackMain and the search methods read, so it
        /// must run before any of them; it does not reset joints.
        /// </summary>
        public List<Joint> GetNeighbours(
            int[] types, 
            bool igoreComponents = true, 
            List<Tuple<int, int>> neighbours = null)
        {
            CollisionPairs = new HashSet<long>();
            CollisionPairsFE = new HashSet<IList<int>>();
            CollisionTypes = types;
            IgoreComponents = igoreComponents;

            componentGroups = new Dictionary<long, List<int>>();
            componentGroupsId = new HashSet<long>();

            // A null or empty neighbours list means candidates come from bounding-box overlap;
            // otherwise only the given index pairs are tested.
            if ((neighbours == null) || (neighbours.Count == 0))
            {
                RTree rtree = new RTree();
                Dictionary<int, BoundingBox> bboxes = new Dictionary<int, BoundingBox>();

                int index = 0;
                // Boxes get integer ids in the enumeration order of elements, and these ids are
                // what SearchCallBackMain later passes to elements[a]. Inflate(1.1) grows each box
                // by 1.1 on every side, so boxes with a gap below 2.2 become candidates.
                foreach (KeyValuePair<string, Element> item in elements)
                {
                    BoundingBox b = item.Value.bbox;
                    b.Inflate(1.1);
                    bboxes.Add(index, b);
                    index++;
                }

                for (int i = 0; i < bboxes.Count; i++) rtree.Insert(bboxes[i], i);

                // Every box but the last queries the tree, and the last box still shows up as a
                // hit of the other queries. A box also finds itself, and SearchCallBackMain drops
                // that hit.
                for (int i = 0; i < rtree.Count - 1; i++)
                {
                    // The query index travels as the boxed Tag and comes back in SearchCallback as
                    // e.Tag.
                    int? tag = i;
                    bool found = rtree.Search(bboxes[i], SearchCallback, tag);
                }
            }
            else
            {
                // Pairs are used as given. Unlike in SearchCallback they are not ordered, so (3,
                // 5) and (5, 3) give different keys in CollisionPairs.
                for (int i = 0; i < neighbours.Count; i++)
                    SearchCallBackMain(neighbours[i].Item1, neighbours[i].Item2);
            }

            // Within each component pair group, which only SearchLineLine fills, the joint whose
            // first area polyline is shortest keeps its id and the rest get -1. For lengths 5, 2
            // and 8 on joints 10, 11 and 12, sorting gives items 1, 0, 2, so joints 10 and 12 get
            // -1.
            foreach (KeyValuePair<long, List<int>> item in componentGroups)
            {
                double[] areas = new double[item.Value.Count];
                int[] items = Enumerable.Range(0, item.Value.Count).ToArray();

                for (int i = 0; i < areas.Length; i++)
                    areas[i] = joints[item.Value[i]].jointArea[0].Length;

                Array.Sort(areas, items);

                for (int i = 1; i < areas.Length; i++)
                    joints[item.Value[items[i]]].id = -1;
            }

            // Both the field and the return value become the list from JointUil.Duplicate.
            joints = JointUil.Duplicate(joints);

            return joints;
        }

        
        /// <summary>
        /// Orders the query index and the hit id so the smaller comes first: query 7 hitting box 3
        /// calls SearchCallBackMain(3, 7).
        /// </summary>
        public void SearchCallback(Object s, Rhino.Geometry.RTreeEventArgs e)
        {
            int firstIndex = (e.Tag as int?).Value;
            int i = firstIndex < e.Id ? firstIndex : e.Id;
            int j = firstIndex < e.Id ? e.Id : firstIndex;
            
            SearchCallBackMain(i, j);
        }

        public void SearchCallBackMain(int a, int b)
        {
            // Rejects self hits, then packs the pair into one long, (a << 32) + b, so 3 and 7 give
            // 3·2^32 + 7. A failed Add means the pair was already handled.
            if (a == b) return;
            if (!CollisionPairs.Add(((long)a << 32) + b)) return;

            int[] x = elements[a].KeyToIntArray();
            int[] y = elements[b].KeyToIntArray();

            // With IgoreComponents on, elements that share their first key integer are never
            // joined.
            if (IgoreComponents) if (x[0] == y[0]) return;

            // The aligned boxes must touch within 0.001; the inflated RTree boxes only narrow the
            // search.
            if (!BoundingBoxUtil.BoxBoxCollision(elements[a].bboxAligned, elements[b].bboxAligned, 0.001))
            {
                return;
            }

            // Each requested type runs on its own, so one pair can get several joints. LineLine
            // groups its joint under a key built from both elements' first key integers, which
            // lets the grouping step compare all beam pairs of the same two components.
            foreach (var c in CollisionTypes)
            {
                switch ((CollisionType)c)
                {
                    case CollisionType.LineLine:
                        SearchLineLine(elements[a], elements[b], (((long)x[0] << 32) + y[0])); break;

                    case CollisionType.FaceFace:
                        SearchFaceFace(elements[a], elements[b]); break;

                    case CollisionType.PlaneFace:
                        SearchPlaneFace(elements[a], elements[b]
                            , angleTol: 15, checkOverlap: true);
                        break;

                    case CollisionType.QuadBeamCollision:
                        SearchMeshMesh(elements[a], elements[b]
                            , angleTol: 15, skipTheSamePosition: true); break;

                    default: break;
                }
            }
        }

        /// <summary>
        /// Builds a LineLine joint from the closest-approach segment of the two axis lines x.d and
        /// y.d. Both elements must have beamOrPlate set, and the segment must have both ends set.
        /// </summary>
        public void SearchLineLine(Element x, Element y, long longKey, bool sideEnd = false)
        {
            if (!x.beamOrPlate || !y.beamOrPlate) return;

            double t0 = 0, t1 = 0;
            Line ccx = NGonsCore.LineUtil.LineLineProximity(x.d, y.d, ref t0, ref t1);
            if (ccx == Line.Unset || ccx.From == Point3d.Unset || ccx.To == Point3d.Unset) return;

            // The two -1 outline indices make SolveJoints keep every tile for this joint; t0 and
            // t1 are the closest-point parameters on each axis.
            Joint j = new Joint(joints.Count, x.key, y.key, -1, -1, t0, t1
                , new List<Polyline> { PolylineUtil.ToPolyline(ccx) }
                , new List<Line> { ccx }
                , new OutlineType[] { OutlineType.B0, OutlineType.B0 }, CollisionType.LineLine);


            //=== Make end-side joint if the closest point of both beams close enough to the 0.5 parameter of second beam
            if (sideEnd)
            {
                if (Math.Abs(1 - Math.Min(t0, t1)) < 0.25) return;
                int male = CurveUtil.GetMale(x.d.ToNurbsCurve(), y.d.ToNurbsCurve().ToNurbsCurve(), t0, t1);
                int female = Math.Abs(male - 1);

                Element m = female == 0 ? x : y;//end side lap
                Element f = female == 0 ? y : x;//main beam
                j.types = female == 0 ? new OutlineType[] { OutlineType.A0, OutlineType.B0 } : new OutlineType[] { OutlineType.B0, OutlineType.A0 };

                Line fL = f.d;//main beam
                double[] dist = new double[m.outlines.Count];
                int[] idx = Enumerable.Range(0, m.outlines.Count).ToArray();

                List<int> indices = new List<int>(2);
                List<double> inds = new List<double>(2);

                for (int i = 0; i < m.outlines.Count; i++)
                {
                    Intersection.LinePlane(fL, m.outlines[i].plane, out double pp);
                    indices.Add(i);
                    inds.Add(Math.Abs(0.5 - pp));
                }

                dist = inds.ToArray();
                idx = indices.ToArray();

                Array.Sort(dist, idx);

                Plane intPlane = m.outlines[idx[0]].plane;
                Rhino.Geometry.Intersect.CurveIntersections crvb = Rhino.Geometry.Intersect.Intersection.CurvePlane(f.outlines[0].plines[0].ToNurbsCurve(), intPlane, 0.0001);

                if (crvb == null) return;

                List<Point3d> newCrvPtsA = new List<Point3d>();
                for (int i = 0; i < crvb.Count; i++)
                {
                    Point3d pt = crvb[i].PointA;
                    newCrvPtsA.Add(pt);
                }

                Rhino.Geometry.Intersect.CurveIntersections crvb2 = Rhino.Geometry.Intersect.Intersection.CurvePlane(f.outlines[1].plines[0].ToNurbsCurve(), intPlane, 0.0001);

                if (crvb2 == null) return;

                List<Point3d> newCrvPtsB = new List<Point3d>();
                for (int i = 0; i < crvb2.Count; i++)
                {
                    Point3d pt = crvb2[i].PointA;
                    newCrvPtsB.Add(pt);
                }

                newCrvPtsB.Reverse();
                newCrvPtsA.AddRange(newCrvPtsB);

                Polyline ovelap_polyline = new Polyline(newCrvPtsA);
                ovelap_polyline.Close();

                List<Polyline> niceCrvCorners = NGonsCore.Geometry.Polyline3D.Boolean(ClipType.Intersection
                    , new List<Polyline>() { ovelap_polyline }
                    , new List<Polyline>() { m.outlines[idx[0]].plines[0] }
                    , intPlane
                    , 0.001
                    , true
                    , 0.01);
                if (niceCrvCorners.Count == 0) return;

                j.jointArea = niceCrvCorners;

                Point3d[] pts = PolylineUtil.PolylinePlane(niceCrvCorners[0], f.outlinesCenter.plane);
                if (pts.Length == 2)
                {
                    Line ll = new Line(pts[0], pts[1]);
                    ll.Transform(Rhino.Geometry.Transform.Scale((pts[0] + pts[1]) * 0.5, 0.90));
                    j.jointLines.Add (ll);
                }
            }

            // The joint's id is its index in joints. It is then listed under longKey, which starts
            // a new group the first time that component pair appears.
            joints.Add(j);

            if (componentGroupsId.Add (longKey)) componentGroups.Add (longKey, new List<int> { joints.Count - 1 });
            else componentGroups[longKey].Add(joints.Count - 1);
        }

        /// <summary>
        /// Creates one FaceFace joint for each pair of coplanar outlines of x and y whose polygons
        /// overlap.
        /// </summary>
        public void SearchFaceFace(Element x, Element y)
        {
            int xfID = x.fID;
            int yfID = y.fID;
            int k = -1, l = -1;

            for (int i = 0; i < x.outlines.Count; i++)
            {
                for (int j = 0; j < y.outlines.Count; j++)
                {
                    ///=== Updated to have one face2face collision between two.
                    ///=== This cause an ignore of the topTop collision on the same pair of beams. 
                    k = i;
                    l = j;
                    // The key orders the pair by fID and keeps each outline index with its
                    // element. With x at fID 5, outline 2, and y at fID 3, outline 0, it is {3, 0,
                    // 5, 2}, so the same faces found from the other direction match.
                    var pairA = xfID >= yfID ? new List<int> { yfID, l, xfID, k } : new List<int> { xfID, k, yfID, l };
             
                    // CollisionPairsFE compares lists by reference, so duplicates are found by
                    // scanning with SequenceEqual. The key is only added once a joint has been
                    // made.
                    if (CollisionPairsFE.Any(p => p.SequenceEqual(pairA))) continue;
             
                    // Coplanarity uses the active document's absolute tolerance, so
                    // RhinoDoc.ActiveDoc must exist.
                    if (!NGonsCore.PlaneUtil.IsCoplanar(x.outlines[i].plane, y.outlines[j].plane, true, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)) continue;
                  
                    // Intersects the two outlines' polylines in x's outline plane. An empty result
                    // means the faces touch without an overlapping area.
                    var clines = NGonsCore.Geometry.Polyline3D.Boolean(ClipType.Intersection
                        , x.outlines[i].plines
                        ,  y.outlines[j].plines
                        , x.outlines[i].plane
                        , 0.001
                        , true
                        , 0.01);

                    List<Polyline> crvs = new List<Polyline>(clines.Count);

                    for (int k1 = 0; k1 < clines.Count; k1++)
                    {
                        crvs.Add(clines[k1]);
                    }

                    if (crvs.Count == 0) continue;

                    List<Line> middle = new List<Line>();

                    // For an outline named B0 (x's first, otherwise y's), each overlap region is
                    // cut by that element's center plane. Exactly two points make a line, shrunk
                    // to 90% about its midpoint, so points 0 and 10 apart give a line from 0.5 to
                    // 9.5. middle can therefore hold fewer lines than crvs holds regions.
                    for (int k2 = 0; k2 < crvs.Count; k2++)
                    {
                        if (x.outlines[i].name == OutlineType.B0)
                        {
                            Point3d[] mm = PolylineUtil.PolylinePlane(crvs[k2], x.outlinesCenter.plane);

                            if (mm.Length != 2) continue;
                            Line ll = new Line(mm[0], mm[1]);
                            ll.Transform(Rhino.Geometry.Transform.Scale((mm[0] + mm[1]) * 0.5, 0.9));
                            middle.Add(ll);
                        }

                        else if (y.outlines[j].name == OutlineType.B0)
                        {
                            Point3d[] mm = PolylineUtil.PolylinePlane(crvs[k2], y.outlinesCenter.plane);

                            if (mm.Length != 2) continue;
                            Line ll = new Line(mm[0], mm[1]);
                            ll.Transform(Rhino.Geometry.Transform.Scale((mm[0] + mm[1]) * 0.5, 0.9));
                            middle.Add(ll);
                        }
                    }

                    // k and l become the joint's outline indices. SolveJoints uses them to look up
                    // tile names, and SideSide, SideTop and FF use them to pick outlines.
                    Joint J = new Joint(joints.Count, x.key, y.key, k, l, crvs, middle
                        , new OutlineType[] { x.outlines[i].name, y.outlines[j].name }, CollisionType.FaceFace);

                    joints.Add(J);

                    CollisionPairsFE.Add(pairA);
                }
            }
        }

        /// <summary>
        /// Builds a PlaneFace joint where two elements cross at an angle: two end rectangles around
        /// the crossing of their outlines, plus two lines along it.
        /// </summary>
        public void SearchPlaneFace(Element x, Element y, double angleTol = 15, bool checkOverlap = false)
        {
            // Pairs whose outline-0 normals are less than angleTol degrees apart, as measured by
            // GetAngle90, are skipped.
            if (VectorUtil.GetAngle90(x.outlines[0].plane.ZAxis, y.outlines[0].plane.ZAxis) < angleTol) return;

            ///If center lines of two elements significantly overlap, they make no joint as it's a plane2face
            if (checkOverlap)
                if (CurveUtil.CurvesOverlap(x.outlinesCenter.plines[0].ToNurbsCurve(), y.outlinesCenter.plines[0].ToNurbsCurve(), 0.01)) return;

            //=== Two center lines of options
            Line line = Line.Unset;
            Line cornerMaxLine = Line.Unset;

            // The center outlines must cut each other's planes as PlanePolyline requires, or no
            // joint is made.
            if (!PlanePolyline(x.outlinesCenter.plines[0], y.outlinesCenter.plines[0]
                , x.outlinesCenter.plane, y.outlinesCenter.plane, ref line, ref cornerMaxLine))
                return;

            Polyline c0 = x.outlines[0].plines[0];
            Polyline c1 = x.outlines[1].plines[0];
            Polyline c2 = y.outlines[0].plines[0];
            Polyline c3 = y.outlines[1].plines[0];

            Plane p0 = x.outlines[0].plane;
            Plane p1 = x.outlines[1].plane;
            Plane p2 = y.outlines[0].plane;
            Plane p3 = y.outlines[1].plane;

            Line l0 = Line.Unset; Line l1 = Line.Unset; Line l2 = Line.Unset; Line l3 = Line.Unset;
            Line l4 = Line.Unset; Line l5 = Line.Unset; Line l6 = Line.Unset; Line l7 = Line.Unset;

            // Each of x's two outlines is cut against each of y's. l0 to l3 are the crossing
            // segments, and l4 to l7 are the overlaps that PlanePolyline returns through
            // cornerMaxLine. Any failure ends the method without a joint.
            if (!PlanePolyline(c0, c2, p0, p2, ref l0, ref l4)) return;
            if (!PlanePolyline(c0, c3, p0, p3, ref l1, ref l5)) return;
            if (!PlanePolyline(c1, c2, p1, p2, ref l2, ref l6)) return;
            if (!PlanePolyline(c1, c3, p1, p3, ref l3, ref l7)) return;

            // Flips l1 to l3 to run the same way as l0, so all From ends sit on one side and all
            // To ends on the other.
            if (Vector3d.VectorAngle(l0.Direction, l1.Direction) > Vector3d.VectorAngle(l0.Direction, -l1.Direction)) l1.Flip();
            if (Vector3d.VectorAngle(l0.Direction, l2.Direction) > Vector3d.VectorAngle(l0.Direction, -l2.Direction)) l2.Flip();
            if (Vector3d.VectorAngle(l0.Direction, l3.Direction) > Vector3d.VectorAngle(l0.Direction, -l3.Direction)) l3.Flip();

            // The corners go l0, l1, l3, l2 so that neighbouring corners share an outline (l0 is
            // c0 with c2, l1 is c0 with c3, l3 is c1 with c3, l2 is c1 with c2). As a result the
            // quad does not cross itself.
            Polyline pl0 = new Polyline(new Point3d[] { l0.From, l1.From, l3.From, l2.From, l0.From });
            Polyline pl1 = new Polyline(new Point3d[] { l0.To, l1.To, l3.To, l2.To, l0.To });

            //====== Adjust the UP point
            Line ee = PolylineUtil.tweenLine(l1, l2, 0.5);
            // ee runs midway between l1 and l2 and is lengthened by ten times its length at each
            // end. Every endpoint is then measured by its parameter along ee.
            ee.Extend(ee.Length * 10, ee.Length * 10);
            List<double> ts = new List<double> {
                 ee.ClosestParameter(l0.From),
                 ee.ClosestParameter(l0.To),
                 ee.ClosestParameter(l1.From),
                 ee.ClosestParameter(l1.To),
                 ee.ClosestParameter(l2.From),
                 ee.ClosestParameter(l2.To),
                 ee.ClosestParameter(l3.From),
                 ee.ClosestParameter(l3.To),
                };
            ts.Sort();

            List<double> tFrom = new List<double> {
                 ee.ClosestParameter(l0.From),
                 ee.ClosestParameter(l1.From),
                 ee.ClosestParameter(l2.From),
                 ee.ClosestParameter(l3.From),
                };
            tFrom.Sort();

            List<double> tTo = new List<double> {
                 ee.ClosestParameter(l0.To),
                 ee.ClosestParameter(l1.To),
                 ee.ClosestParameter(l2.To),
                 ee.ClosestParameter(l3.To),
            };
            // With From parameters 0.40, 0.41, 0.42, 0.45 and To parameters 0.55, 0.56, 0.58,
            // 0.60, l5_ runs from 0.45 to 0.55 and l5_b from 0.40 to 0.60; both become the joint
            // lines.
            tTo.Sort();
            // l5_ runs from the largest From parameter to the smallest To parameter; l5_b spans
            // all eight projections.
            Line l5_ = new Line(ee.PointAt(tFrom[tFrom.Count - 1]), ee.PointAt(tTo[0]));
            Line l5_b = new Line(ee.PointAt(ts[0]), ee.PointAt(ts[ts.Count - 1]));

            List<Line> l4_ = new List<Line> { l5_, l5_b };
            //=====
            ///Not planar
            if (!pl0.ToNurbsCurve().IsPlanar() || !pl1.ToNurbsCurve().IsPlanar())
            {
                // When an end quad is not planar, l5_b is trimmed to a box on its own plane that
                // holds the endpoints of l4 to l7.
                Point3d[] pppp = new Point3d[] { l4.From, l4.To, l5.From, l5.To, l6.From, l6.To, l7.From, l7.To };
                Box bb = new Box(l5_b.ToPlane(true), pppp);
                Intersection.LineBox(l5_b, bb, 0.01, out Interval dom);
                l5_b = new Line(l5_b.PointAt(dom.T0), l5_b.PointAt(dom.T1));
            }


            // The section plane sits at l5_'s midpoint, normal to it; plx is the closed polygon
            // where this plane cuts l0, l1, l3 and l2.
            Plane p_ = new Plane(l5_.PointAt(0.5), l5_.Direction);

            Polyline plx = PolylineUtil.PlaneLines(p_, new List<Line> { l0, l1, l3, l2 }, true);

            Rhino.Geometry.Intersect.Intersection.LinePlane(l5_b, p_, out double dsd);

            // mRef is the longer distance from an end of l5_b to where l5_b crosses that plane, so
            // the two copies of plx reach past both ends. With mRef 40 and extend[2] 0.1, they
            // move 44 each way along l5_b.
            double mRef = Math.Max(l5_b.From.DistanceTo (l5_b.PointAt (dsd)), l5_b.To.DistanceTo(l5_b.PointAt(dsd)));

            pl0 = PolylineUtil.Translate(plx, PointUtil.Unit(l5_b.Direction) * (-(1 + extend[2]) + 0) * mRef);
            pl1 = PolylineUtil.Translate(plx, PointUtil.Unit(l5_b.Direction) * (1 + extend[2] + 0) * mRef);

            // On each rectangle, segments 0 and 2 are lengthened by extend[0] and segments 1 and 3
            // by extend[1], at both ends.
            pl0 = PolylineUtil.Extend(pl0, 0, 0, 0, extend[0], extend[0]);
            pl0 = PolylineUtil.Extend(pl0, 2, 0, 0, extend[0], extend[0]);
            pl0 = PolylineUtil.Extend(pl0, 1, 0, 0, extend[1], extend[1]);
            pl0 = PolylineUtil.Extend(pl0, 3, 0, 0, extend[1], extend[1]);

            pl1 = PolylineUtil.Extend(pl1, 0, 0, 0, extend[0], extend[0]);
            pl1 = PolylineUtil.Extend(pl1, 2, 0, 0, extend[0], extend[0]);
            pl1 = PolylineUtil.Extend(pl1, 1, 0, 0, extend[1], extend[1]);
            pl1 = PolylineUtil.Extend(pl1, 3, 0, 0, extend[1], extend[1]);

            // The -1 outline indices keep all tiles on this joint in SolveJoints; CrossLap reads
            // the two rectangles as jointArea[0] and jointArea[1].
            Joint J = new Joint(joints.Count, x.key, y.key, -1, -1, new List<Polyline> { pl0, pl1 }, l4_
                , new OutlineType[] { OutlineType.B0, OutlineType.B0 }, CollisionType.PlaneFace);

            joints.Add(J);
        }

        /// <summary>
        /// Finds where two planar outlines meet along the crossing of their planes and puts the
        /// result in line. Each outline must cut the other's plane in exactly two points, and line
        /// is built from crossing points that lie inside the other outline. Returns false when no
        /// such points fit or the resulting ends are closer than 0.01.
        /// </summary>
        public bool PlanePolyline(Polyline c0, Polyline c1, Plane p0, Plane p1, ref Line line, ref Line cornerMaxLine)
        {
            double t = 0.01;
            bool debug = false;

            // c0 is cut against p1 and c1 against p0, with tolerance 0.01. A closed outline
            // crossing a plane gives two events, so any other count fails.
            var e0 = Intersection.CurvePlane(c0.ToNurbsCurve(), p1, t);
            var e1 = Intersection.CurvePlane(c1.ToNurbsCurve(), p0, t);

            //=== DebugEvents
            if (e0 == null)
            {
                if (debug) Debug.Log("FailEvents0 Null", true);
                return false;
            }
            else if (e0.Count != 2)
            {
                if (debug) Debug.Log("FailEvents0 Not2", true);
                return false;
            }

            if (e1 == null)
            {
                if (debug) Debug.Log("FailEvents1 Null", true);
                return false;
            }
            else if (e1.Count != 2)
            {
                if (debug) Debug.Log("FailEvents1 Not2", true);
                return false;
            }
            //====================

            Point3d pt0 = Point3d.Unset;
            Point3d[] pts0 = new Point3d[2] { e0[0].PointA, e0[1].PointA };
            int f = 0;

            Point3d pt1 = Point3d.Unset;
            Point3d[] pts1 = new Point3d[2] { e1[0].PointA, e1[1].PointA };
            int ff = 0;

            // Each crossing point is tested against the other outline, with tolerance 0.01.
            bool[] pt0In = new bool[2]
                        { NGonsCore.Geometry.RhinClip.IsPointInside(c1, pts0[0], 1e10, t),
                          NGonsCore.Geometry.RhinClip.IsPointInside(c1, pts0[1],1e10, t) };

            bool[] pt1In = new bool[2]
                        { NGonsCore.Geometry.RhinClip.IsPointInside(c0, pts1[0],1e10, t),
                          NGonsCore.Geometry.RhinClip.IsPointInside(c0, pts1[1],1e10, t) };

            cornerMaxLine = Line.Unset;

            // cornerMaxLine is the overlap of the two crossing segments; it is set whenever both
            // event counts are two.
            cornerMaxLine = new Line(pts0[0], pts0[1]).LineLineOverlap(new Line(pts1[0], pts1[1]));

            // pt0 ends up as the last of c0's crossing points that lies inside c1, and f counts
            // how many do.
            for (int i = 0; i < e0.Count; i++)
            {
                if (pt0In[i])
                {
                    pt0 = pts0[i];
                    f++;
                }
            }

            // When both of c1's points are inside c0 and c0 has none or both of its points inside
            // c1, line is c0's crossing segment. If none of c0's points are inside and this case
            // does not apply, the method fails.
            if ((pt0 == Point3d.Unset || f == 2) && (pt1In[0] && pt1In[1]))
            {
                line = new Line(pts0[0], pts0[1]);
                if (debug) Debug.Log("Not Fail0 - Curve inside Curve", true);
                return true;
            }

            else if (pt0 == Point3d.Unset) return false;

            // pt1 is the last of c1's inside points whose squared distance from pt0 exceeds 0.01,
            // so two coincident corners are not both used.
            for (int i = 0; i < e1.Count; i++)
            {
                if (pt1In[i])
                {
                    ff++;
                    if (pt0.DistanceToSquared(pts1[i]) > t) pt1 = pts1[i];
                }
            }

            // Mirror case: when both of c0's points are inside c1 and c1 has none or both inside
            // c0, line is c1's crossing segment.
            if ((pt1 == Point3d.Unset || ff == 2) && (pt0In[0] && pt0In[1]))
            {
                line = new Line(pts1[0], pts1[1]);
                if (debug) Debug.Log("Not Fail1 - Curve inside Curve", true);
                return true;
            }

            else if (pt1 == Point3d.Unset) return false;

            // Otherwise the line joins one inside point from each outline. Ends closer than 0.01
            // (squared 0.0001) count as no line.
            if (pt0.DistanceToSquared(pt1) < 0.0001)
            {
                if (debug) Debug.Log("FailDistance", true);
                return false;
            }
            else
            {
                line = new Line(pt0, pt1);
                return true;
            }
        }

        /// <summary>
        /// Builds a QuadBeamCollision joint from a mesh intersection. It takes two rectangles from
        /// a box around the intersection points, plus the axes' closest-approach line when both
        /// axes exist.
        /// </summary>
        public void SearchMeshMesh(Element x, Element y, double angleTol = 15, bool skipTheSamePosition = true)
        {

            // Elements whose center planes sit at the same position within 0.0001 are skipped, as
            // are axes closer than angleTol to parallel when both axes are set.
            if (skipTheSamePosition)
                if (PlaneUtil.IsSamePosition(x.outlinesCenter.plane, y.outlinesCenter.plane, 0.0001)) return;

            ///=====
            if (x.d != Line.Unset && y.d != Line.Unset)
                if (VectorUtil.GetAngle90(x.d.Direction, y.d.Direction) < angleTol) return;

            // MeshMeshFast returns intersection segments; fewer than two means there is no usable
            // contact.
            var mmx = Rhino.Geometry.Intersect.Intersection.MeshMeshFast(x.mesh, y.mesh);
            if (mmx == null) return;

            if (mmx.Length < 2) return;

            ///==========
            Point3d[] pts = new Point3d[mmx.Length * 2];
            for (int i = 0; i < mmx.Length; i++)
            {
                pts[i * 2] = mmx[i].From;
                pts[i * 2 + 1] = mmx[i].To;
            }

            // Two boxes around all segment endpoints, one aligned to each element's outline-0
            // plane.
            Box xBox = new Box(x.outlines[0].plane, pts);
            Box yBox = new Box(y.outlines[0].plane, pts);

            double[] delX = new double[]
                {
                    xBox.PointAt (0, 0, 0).DistanceToSquared(xBox.PointAt(1, 0, 0)),
                    xBox.PointAt (0, 0, 0).DistanceToSquared(xBox.PointAt(0, 1, 0)),
                    xBox.PointAt (0, 0, 0).DistanceToSquared(xBox.PointAt(0, 0, 1)),

                };

            double[] delY = new double[]
                {
                    yBox.PointAt (0, 0, 0).DistanceToSquared(yBox.PointAt(1, 0, 0)),
                    yBox.PointAt (0, 0, 0).DistanceToSquared(yBox.PointAt(0, 1, 0)),
                    yBox.PointAt (0, 0, 0).DistanceToSquared(yBox.PointAt(0, 0, 1)),

                };

            // After sorting, [0] holds each box's smallest squared edge. The element with the
            // larger smallest edge provides the box and the mesh whose faces are taken. With delX
            // [4, 25, 100] and delY [1, 30, 90], x is used and the joint's first key is y.
            Array.Sort(delX);
            Array.Sort(delY);

            bool isCrossLap = false;

            List<Polyline> pp = delX[0] > delY[0] ?
                BoundingPairOfRectangles(x.mesh, y.mesh, xBox, ref isCrossLap) :
                BoundingPairOfRectangles(y.mesh, x.mesh, yBox, ref isCrossLap);

            if (pp == null) return;

            string k0 = delX[0] > delY[0] ? x.key : y.key;
            string k1 = delX[0] > delY[0] ? y.key : x.key;
            // ccx stays empty when either axis line is Unset.
            List<Line> ccx = new List<Line>(1);

            if (x.d != Line.Unset && y.d != Line.Unset)
            {
                double t0 = 0, t1 = 0;
                var ccx0 = NGonsCore.LineUtil.LineLineProximity(x.d, y.d, ref t0, ref t1);
                ccx.Add(ccx0);
            }

            CollisionType ss = CollisionType.QuadBeamCollision;

            Joint J = new Joint(joints.Count, k1, k0, -1, -1, pp, ccx
                , new OutlineType[] { OutlineType.B0, OutlineType.B0 }, ss);

            joints.Add(J);
        }

        /// <summary>
        /// Returns two rectangles for a mesh-to-mesh joint, or null. The first is the largest box
        /// face lying on meshForCp; the second is that face moved through the box along its normal.
        /// isCrossLap reports three or four touching faces.
        /// </summary>
        public List<Polyline> BoundingPairOfRectangles(Mesh meshForCp, Mesh meshForCpNext, Box boxForTakingFaces, ref bool isCrossLap)
        {
            isCrossLap = false;

            List<Polyline> outPlines = new List<Polyline>(4);

            Brep bR = boxForTakingFaces.ToBrep();
            if (bR == null) return null;

            if (!bR.IsValid) return null;

            // A box face counts as touching when the closest point on meshForCp to the face's
            // center is within squared distance 0.001.
            SortedSet<int> brepFaces = new SortedSet<int>();
            for (int i = 0; i < bR.Surfaces.Count; i++)
            {
                Point3d p = bR.Surfaces[i].PointAt(bR.Surfaces[i].Domain(0).Mid, bR.Surfaces[i].Domain(1).Mid);
                Point3d p0 = meshForCp.ClosestPoint(p);

                if (p0.DistanceToSquared(p) < 0.001) brepFaces.Add(i);
            }

            if (brepFaces.Count == 0) return null;

            /// 3 faces (closest point hits 3 faces) means the pair of beams are cross-lapped
            /// two of those faces will share a common edge. 
            /// So if two from 3 faces share common edges, we are searching for only two faces -> the outcome will be identical to the 2 face OverLap solution

            switch (brepFaces.Count)
            {
                case 2:

                    break;

                // With three or four touching faces, only the first face in index order that is
                // adjacent to exactly two of the touching faces is kept.
                case 3:
                case 4:

                    isCrossLap = true;
                    List<int> triFailTake = new List<int>(2);
                    foreach (int i in brepFaces)
                    {
                        int[] ii = bR.Faces[i].AdjacentFaces();
                        if (ii.Intersect(brepFaces.ToArray()).Count() == 2)
                        {
                            triFailTake.Add(i);
                            break;
                        }
                    }

                    brepFaces.Clear();
                    brepFaces = new SortedSet<int>(triFailTake);
                    break;

                // Six touching faces, and any count other than 2, 3 or 4, leave no faces, so the
                // method returns null.
                case 6:
                    brepFaces.Clear();
                    break;

                default:
                    brepFaces.Clear();
                    break;
            }

            HashSet<Point3d> ptHashSet = new HashSet<Point3d>();

            if (brepFaces.Count == 0) return null;

            /// We can not identify, the surface direction of cutting planes pair, right away
            /// we will take overlaps of both surfaces and one of those surfaces
            /// when identifying direction of the second pair, we can use precalculate values, saving some performance.

            double[] areas = new double[brepFaces.Count];
            // Face areas are sorted ascending and only the largest face is kept, so with two
            // touching faces the smaller one is dropped.
            int[] items = brepFaces.ToArray();

            int jj = 0;
            foreach (int i in brepFaces)
            {
                areas[jj++] = bR.Surfaces[i].ToBrep().GetArea();
            }

            Array.Sort(areas, items);//smaller -> bigger

            ///last 
            int dirSurface = items.Last();

            brepFaces = new SortedSet<int>();
            brepFaces.Add(dirSurface);

            foreach (int i in brepFaces)
            {
                Rhino.Geometry.Interval dom = bR.Surfaces[i].Domain(0); // 0 is the U (width) direction
                Rhino.Geometry.Interval dom2 = bR.Surfaces[i].Domain(1); // 1 is the V (height) direction

                double midPar = dom.Mid;
                double midPar2 = dom2.Mid;

                Point3d m = bR.Surfaces[i].PointAt(midPar, midPar2);
                // A normal line from the face center is clipped to the box and flipped to start at
                // the face, so bLine spans the box depth from this face.
                Line pLine = new Line(m, m + bR.Surfaces[i].NormalAt(midPar, midPar2));

                Intersection.LineBox(pLine, boxForTakingFaces, 0.01, out Interval vdom);
                Line bLine = new Line(pLine.PointAt(vdom.T0), pLine.PointAt(vdom.T1));

                if (bLine.From.DistanceToSquared(m) > bLine.To.DistanceToSquared(m)) bLine.Flip();

                // The ends are rounded to three decimals and checked against ptHashSet, so a
                // repeated depth line would be skipped.
                Point3d from = new Point3d(Math.Round(bLine.FromX, 3), Math.Round(bLine.FromY, 3), Math.Round(bLine.FromZ, 3));
                Point3d to = new Point3d(Math.Round(bLine.ToX, 3), Math.Round(bLine.ToY, 3), Math.Round(bLine.ToZ, 3));

                if (!ptHashSet.Add(from)) continue;
                if (!ptHashSet.Add(to)) continue;

                // The rectangle comes from the face's four parameter corners. p2 is the same
                // object as p, so Close acts on both.
                Polyline p = new Polyline(new Point3d[] { bR.Surfaces[i].PointAt(dom.Min, dom2.Min),
                    bR.Surfaces[i].PointAt(dom.Min, dom2.Max), bR.Surfaces[i].PointAt(dom.Max, dom2.Max), bR.Surfaces[i].PointAt(dom.Max, dom2.Min) });

                Polyline p2 = p;
                p2.Close();

                int meshOnLinePt = 0;

                // Looks for the first side whose points at 0.1 and 0.9 are both off
                // meshForCpNext's surface (squared distance over 0.001), with at least one of them
                // inside the mesh. That side's index, or 0 if there is none, sets the start shift
                // ShiftPline(4 - index).
                for (int j = 0; j < p2.SegmentCount; j++)
                {
                    Point3d pl = meshForCpNext.ClosestPoint(p2.SegmentAt(j).PointAt(0.1));
                    if (pl.DistanceToSquared(p2.SegmentAt(j).PointAt(0.1)) > 0.001)
                    {
                        pl = meshForCpNext.ClosestPoint(p2.SegmentAt(j).PointAt(0.9));
                        if (pl.DistanceToSquared(p2.SegmentAt(j).PointAt(0.9)) > 0.001)
                        {
                            if (meshForCpNext.IsPointInside(p2.SegmentAt(j).PointAt(0.1), 0.001, true)
                             || meshForCpNext.IsPointInside(p2.SegmentAt(j).PointAt(0.9), 0.001, true))
                            {
                                meshOnLinePt = j;
                                break;
                            }
                        }
                    }
                }

                p2 = p2.ShiftPline(4 - meshOnLinePt);

                // Segments 0 and 2 are lengthened by 0.25 at both ends, and p3 is p2 moved by the
                // full bLine vector to the opposite face.
                p2 = p2.Extend(0, 0, 0, 0.25, 0.25);
                p2 = p2.Extend(2, 0, 0, 0.25, 0.25);
                Polyline p3 = p2.Translate(bLine.Direction);

                outPlines.Add(p2);
                outPlines.Add(p3);
            }

            ///3 FACES
            if (brepFaces.Count == 3) return null;

            if (brepFaces.Count == 0) return null;
            return outPlines;
        }

        /// <summary>
        /// Folds each plate's merge cuts, except drills, into its two outlines: holes are added as
        /// extra polylines, and other cuts are inserted into the first polyline of each face.
        /// </summary>
        public void Merge()
        {

            ///=== FELEMENTS
            foreach (KeyValuePair<string, Element> ff in elements)
            {
                // Only plates (beamOrPlate false) are merged; CrossLap and QuadBeamCollision set
                // that flag on both of their elements.
                if (ff.Value.beamOrPlate) continue;

                if (ff.Value.cuts.Count == 0) continue;

                for (int i = 0; i < ff.Value.cuts.Count; i++)
                {
                    if (!ff.Value.cuts[i].merge) continue;

                    if (ff.Value.cuts[i].cutType == CutType.Drill) continue;

                    if (ff.Value.cuts[i].CutOrHole)
                    {
                        // Cut polylines come in pairs, one per face. The pair is swapped when its
                        // first polyline lies on the second face (tolerance 0.01). Holes are added as
                        // copies: shared with the cut, they would move twice in Transform.
                        for (int j = 0; j < ff.Value.cuts[i].plines.Count; j += 2)
                        {
                            if (Math.Abs(ff.Value.outlines[0].plane.DistanceTo(ff.Value.cuts[i].plines[j][0])) < 0.01)
                            {
                                ff.Value.outlines[0].plines.Add(ff.Value.cuts[i].plines[j].Duplicate());
                                ff.Value.outlines[1].plines.Add(ff.Value.cuts[i].plines[j + 1].Duplicate());
                            }

                            else if (Math.Abs(ff.Value.outlines[0].plane.DistanceTo(ff.Value.cuts[i].plines[j + 1][0])) < 0.01)
                            {
                                ff.Value.outlines[1].plines.Add(ff.Value.cuts[i].plines[j].Duplicate());
                                ff.Value.outlines[0].plines.Add(ff.Value.cuts[i].plines[j + 1].Duplicate());
                            }
                        }
                    }

                    else
                    {
                        // c and cF take in every cut of this kind in turn and are written back
                        // after the loop. Each insertion also receives the matching first polyline
                        // from outlinesBackUp.
                        Polyline c = ff.Value.outlines[0].plines[0];
                        Polyline cBack = ff.Value.outlinesBackUp[0].plines[0];

                        Polyline cF = ff.Value.outlines[1].plines[0];
                        Polyline cikBackUp = ff.Value.outlinesBackUp[1].plines[0];

                        for (int j = 0; j < ff.Value.cuts[i].plines.Count; j += 2)
                        {
                            ///[0]_[0] merge
                            if (Math.Abs(ff.Value.outlines[0].plane.DistanceTo(ff.Value.cuts[i].plines[j][0])) < 0.01)
                            {
                                // tK is the last four points of the cut polyline, closed, so each
                                // cut polyline needs at least four points. The polylines pair by
                                // face as they do for holes, and the pair is swapped when the
                                // second one lies on outline 0's plane.
                                Polyline tK = new Polyline(ff.Value.cuts[i].plines[j].GetRange(ff.Value.cuts[i].plines[j].Count - 4, 4));
                                tK.Close();
                                Polyline mPlX = PolylineUtil.InsertClosedPlineToClosedPline(tK, ff.Value.cuts[i].plines[j], c, cBack, ff.Value.cuts[i].PolylineMergeTakeOutside);
                                c = mPlX;

                                Polyline tK2 = new Polyline(ff.Value.cuts[i].plines[j + 1].GetRange(ff.Value.cuts[i].plines[j + 1].Count - 4, 4));
                                tK2.Close();
                                Polyline mPlX2 = PolylineUtil.InsertClosedPlineToClosedPline(tK2, ff.Value.cuts[i].plines[j + 1], cF, cikBackUp, ff.Value.cuts[i].PolylineMergeTakeOutside);
                                cF = mPlX2;
                            }

                            else if (Math.Abs(ff.Value.outlines[0].plane.DistanceTo(ff.Value.cuts[i].plines[j + 1][0])) < 0.01)
                            {
                                Polyline tK = new Polyline(ff.Value.cuts[i].plines[j].GetRange(ff.Value.cuts[i].plines[j].Count - 4, 4));
                                tK.Close();
                                Polyline mPlX = PolylineUtil.InsertClosedPlineToClosedPline(tK, ff.Value.cuts[i].plines[j], cF, cikBackUp, ff.Value.cuts[i].PolylineMergeTakeOutside);
                                cF = mPlX;

                                Polyline tK2 = new Polyline(ff.Value.cuts[i].plines[j + 1].GetRange(ff.Value.cuts[i].plines[j + 1].Count - 4, 4));
                                tK2.Close();
                                Polyline mPlX2 = PolylineUtil.InsertClosedPlineToClosedPline(tK2, ff.Value.cuts[i].plines[j + 1], c, cBack, ff.Value.cuts[i].PolylineMergeTakeOutside);
                                c = mPlX2;
                            }
                        }

                        ff.Value.outlines[0].plines[0] = c;
                        ff.Value.outlines[1].plines[0] = cF;
                    }
                }
            }

        }

    }
}
