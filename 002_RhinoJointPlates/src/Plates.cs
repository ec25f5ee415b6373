/*
 * Keeps plates in a list sorted by their string key and finds where pairs of plates meet.
 * GetNeighbours puts each plate's box, widened by 1.1, into an R-tree under its sorted position,
 * then queries with those boxes; for each hit SearchCallback tests all outline pairs of the two
 * plates for coplanar, not same-facing contact, intersects the matching polylines and appends a
 * PlateJoint to plateJoints. CollisionPairs holds the ids of joints already built, so a pair met
 * from both sides is recorded once. GetEdgeDirections separately writes into each plate's ev the
 * direction of any input line touching one of its outlines from index 2 on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using NGonsCore;
using NGonsCore.Clipper642;
using NGonsCore.Geometry;
using Rhino;
using Rhino.Geometry;
using RhinoJoint2;
using Plate = RhinoJoint2.Element;

namespace RhinoJointPlates
{
    public class Plates : IEnumerable<KeyValuePair<string, Plate>>
    {
        /// <summary>
        /// Joint ids already recorded, written as "minPlate;maxPlate;minOutline;maxOutline"; reset
        /// by both search methods.
        /// </summary>
        public HashSet<string> CollisionPairs;
        /// <summary>
        /// SearchCallback appends to this collection and takes each new joint's id from its current
        /// count.
        /// </summary>
        public PlateJoints plateJoints = new PlateJoints();

        /// <summary>
        /// Ordered by KeyComparer; a plate's position in this list is the id used in the R-tree and
        /// in joint ids, so adding a plate can shift the positions of others.
        /// </summary>
        private SortedList<string, Plate> sortedPlates;
        public Plates()
        {
            sortedPlates = new SortedList<string, Plate>(new KeyComparer());
        }

        /// <summary>
        /// These getters look up a plate by key f and one of its outlines by index e; an absent key
        /// makes SortedList throw KeyNotFoundException.
        /// </summary>
        public Plane GetOutlinePlane(string f, int e) => sortedPlates[f].outlines[e].plane;
        public Vector3d GetOutlinePlaneX(string f, int e) => sortedPlates[f].outlines[e].plane.XAxis;
        public Vector3d GetOutlinePlaneY(string f, int e) => sortedPlates[f].outlines[e].plane.YAxis;
        public Vector3d GetOutlinePlaneZ(string f, int e) => sortedPlates[f].outlines[e].plane.ZAxis;
        public List<Polyline> GetOutlinePlines(string f, int e) => sortedPlates[f].outlines[e].plines;
        public OutlineType GetOutlineType(string f, int e) => sortedPlates[f].outlines[e].name;

        /// <summary>
        /// Index access is by sorted position, not insertion order; the setter replaces the plate
        /// stored under the key at that position and keeps that key even if the new plate's own key
        /// differs.
        /// </summary>
        public Plate this[int index]
        {
            get => sortedPlates.Values[index];
            set => sortedPlates[sortedPlates.Keys[index]] = value;
        }
        /// <summary>
        /// The setter replaces the plate under an existing key or adds a new entry when the key is
        /// absent.
        /// </summary>
        public Plate this[string key]
        {
            get => sortedPlates[key];
            set => sortedPlates[key] = value;
        }


        //Utility
        public List<Plate> GetList()
        {
            return sortedPlates.Values.ToList();
        }


        /// <summary>
        /// For each plate, every line with an end inside the plate's widened box is tested against
        /// outlines from index 2 on: when an end lies in that outline's box and within 0.01 of its
        /// plane, the line's direction goes into ev at the outline index minus 2, so outline 2 maps
        /// to ev[0]. A later matching line overwrites an earlier one, and CollisionPairs is reset
        /// as a side effect.
        /// </summary>
        public void GetEdgeDirections(List<Line> lines)
        {
            var t = new Interval(0, 1);

            var dictionaryBounds = new Dictionary<int, BoundingBox>();

            CollisionPairs = new HashSet<string>();

            int i = 0;
            foreach (KeyValuePair<string, Plate> keyValue in sortedPlates)
            {
                var bb = keyValue.Value.bbox;
                // BoundingBox is a struct, so inflating this copy leaves the plate's own box
                // unchanged.
                bb.Inflate(1.1);


                dictionaryBounds.Add(i, bb);

                for (int l = 0; l < lines.Count; l++)
                {
                    // The cheap plate-box test comes first, so outline boxes and plane distances
                    // are checked only for lines near this plate.
                    if (bb.Contains(lines[l].From) || bb.Contains(lines[l].To))
                    {
                        for (int j = 2; j < keyValue.Value.outlines.Count; j++)
                        {
                            if (keyValue.Value.outlines[j].bbox.Contains(lines[l].From) || keyValue.Value.outlines[j].bbox.Contains(lines[l].To))
                            {
                                if (Math.Abs(keyValue.Value.outlines[j].plane.DistanceTo(lines[l].From)) < 0.01
                                    || Math.Abs(keyValue.Value.outlines[j].plane.DistanceTo(lines[l].To)) < 0.01)
                                {
                                    keyValue.Value.ev[j - 2] = lines[l].Direction;
                                }
                            }
                        }
                    }
                }

                i += 1;
            }
        }

        /// <summary>
        /// Resets CollisionPairs, indexes all plate boxes and returns plateJoints once every query
        /// has run through SearchCallback.
        /// </summary>
        public PlateJoints GetNeighbours()
        {
            var dictionaryBounds = new Dictionary<int, BoundingBox>();

            CollisionPairs = new HashSet<string>();

            int i = 0;
            foreach (KeyValuePair<string, Plate> keyValue in sortedPlates)
            {
                var bb = keyValue.Value.bbox;
                bb.Inflate(1.1);

                dictionaryBounds.Add(i, bb);
                i += 1;
            }

            var searchTrees = new RTree();
            // Each box's tree id is its sorted position, which SearchCallback uses to index
            // sortedPlates.Values.
            for (int j = 0; j < dictionaryBounds.Count; j++)
            {
                searchTrees.Insert(dictionaryBounds[j], j);
            }

            // The last plate is not used as a query, yet a pair including it is still reached from
            // the other plate's query because box overlap is symmetric.
            for (int j = 0; j < searchTrees.Count - 1; j++)
            {
                // The index goes in as the search tag so the callback knows which plate asked.
                int? searchNumber = j;

                bool doSearch = searchTrees.Search(dictionaryBounds[j], SearchCallback, searchNumber);
            }

            return plateJoints;
        }

        /// <summary>
        /// Runs once per tree hit, with e.Tag the querying plate and e.Id the hit plate. Ordering
        /// them as min and max gives the same id from either side: a query from 12 hitting 3 and
        /// one from 3 hitting 12 both give "3;12". A plate hitting its own box returns at once.
        /// </summary>
        public void SearchCallback(Object sender, RTreeEventArgs e)
        {
            var tile = (e.Tag as int?).Value;

            int minPlateIndex = (tile < e.Id) ? tile : e.Id;
            int maxPlateIndex = (tile < e.Id) ? e.Id : tile;
            string result = minPlateIndex.ToString() + ";" + maxPlateIndex.ToString();
            if (minPlateIndex == maxPlateIndex) return;

            int intMinPlate = minPlateIndex;
            int intMaxPlate = maxPlateIndex;

            int intMinPlateOutline = -1;
            int intMaxPlateOutline = -1;

            for (int j = 0; j < sortedPlates.Values[minPlateIndex].outlines.Count; j++)
            {
                for (int i = 0; i < sortedPlates.Values[maxPlateIndex].outlines.Count; i++)
                {
                    intMinPlateOutline = j;
                    intMaxPlateOutline = i;

                    // Example: plates 3 and 12, outlines 4 and 5 give "3;12;4;5".
                    string testID = result + ";" + intMinPlateOutline + ";" + intMaxPlateOutline;

                    // Skipping outline pairs already joined is what stops the second visit of a
                    // plate pair from adding the same joints twice.
                    if (CollisionPairs.Contains(testID)) continue;

                    var matePtA = sortedPlates.Values[minPlateIndex].outlines[j].plane.Origin;

                    // Contact test: the origin of the min plate's outline must lie within 0.01 of
                    // the max plate's outline plane.
                    var distance = Math.Abs(sortedPlates.Values[maxPlateIndex].outlines[i].plane.DistanceTo(matePtA));

                    // IsParallelTo returns 1 only for normals pointing the same way within 0.01
                    // radians, so opposite or angled faces pass and same-facing ones are rejected.
                    if (distance < 0.01 &&
                       sortedPlates.Values[minPlateIndex].outlines[j].plane.ZAxis.IsParallelTo(sortedPlates.Values[maxPlateIndex].outlines[i].plane.ZAxis, 0.01) != 1)
                    {
                        // The overlap is computed in the min plate outline's plane; an empty
                        // result means no joint is made.
                        List<Polyline> booleanJointOutlines = Polyline3D.Boolean(
                            ClipType.Intersection,
                            sortedPlates.Values[minPlateIndex].outlines[j].plines,
                            sortedPlates.Values[maxPlateIndex].outlines[i].plines,
                            sortedPlates.Values[minPlateIndex].outlines[j].plane, 0.001, true, 0.01);


                        if (booleanJointOutlines.Count > 0)
                        {
                            var markingGeometryA = new List<Line>();

                            for (int l = 0; l < booleanJointOutlines.Count; l++)
                            {
                                // Marking lines come from whichever outline of the pair is of type
                                // B0, the min plate's first; each overlap polyline is cut with
                                // that plate's centre plane and kept only when exactly two points
                                // result.
                                if (sortedPlates.Values[minPlateIndex].outlines[j].name == OutlineType.B0)
                                {
                                    var pts = PolylineUtil.PolylinePlane(booleanJointOutlines[l], sortedPlates.Values[minPlateIndex].outlinesCenter.plane);
                                    if (pts.Length == 2)
                                    {
                                        var e1 = new Line(pts[0], pts[1]);
                                        // Shrinks the segment to 90% about its midpoint:
                                        // (0,0,0)-(10,0,0) becomes (0.5,0,0)-(9.5,0,0).
                                        e1.Transform(Rhino.Geometry.Transform.Scale((pts[0] + pts[1]) * 0.5, 0.9));

                                        markingGeometryA.Add(e1);
                                    }
                                }
                                else if (sortedPlates.Values[maxPlateIndex].outlines[i].name == OutlineType.B0)
                                {
                                    var pts = PolylineUtil.PolylinePlane(booleanJointOutlines[l], sortedPlates.Values[maxPlateIndex].outlinesCenter.plane);
                                    if (pts.Length == 2)
                                    {
                                        var e1 = new Line(pts[0], pts[1]);
                                        e1.Transform(Rhino.Geometry.Transform.Scale((pts[0] + pts[1]) * 0.5, 0.9));

                                        markingGeometryA.Add(e1);
                                    }
                                }
                            }

                            if (markingGeometryA.Count != markingGeometryA.Count) RhinoApp.WriteLine("Not equal");

                            // The joint id is the number of joints held before it, so ids run 0,
                            // 1, 2 in the order joints are found; plates are stored by key and
                            // outlines by index.
                            PlateJoint plateJoint = new PlateJoint(plateJoints.Count, sortedPlates.Keys[minPlateIndex], sortedPlates.Keys[maxPlateIndex],
                                                                   intMinPlateOutline, intMaxPlateOutline,
                                                                   booleanJointOutlines, markingGeometryA,
                                                                   new OutlineType[] { sortedPlates.Values[minPlateIndex].outlines[j].name, sortedPlates.Values[maxPlateIndex].outlines[i].name });
                            plateJoints.Add(plateJoint);
                            // Recorded only when a joint is made, so a rejected outline pair is
                            // tested again on a later visit.
                            CollisionPairs.Add(testID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new collection from each plate's Duplicate; the copy starts with no joints and
        /// CollisionPairs unset.
        /// </summary>
        public Plates Duplicate()
        {
            Plates duplicateFoamElement = new Plates();
            foreach (var item in sortedPlates)
            {
                duplicateFoamElement.Add(item.Value.Duplicate());
            }
            return duplicateFoamElement;
        }

        /// <summary>
        /// Applies xform to every plate in place; joints already in plateJoints are left as they
        /// are.
        /// </summary>
        public void Transform(Transform xform)
        {
            foreach (KeyValuePair<string, Plate> keyValue in sortedPlates)
            {
                keyValue.Value.Transform(xform);
            }
        }

        /// <summary>
        /// Stores the plate under its own key; SortedList.Add throws ArgumentException when that
        /// key is already present.
        /// </summary>
        public void Add(Plate item) => sortedPlates.Add(item.key, item);

        public IEnumerator<KeyValuePair<string, Plate>> GetEnumerator() => sortedPlates.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => "Elements " + sortedPlates.Count;
    }
}
