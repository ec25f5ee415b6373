/*
 * Builds a solid element from two matching sets of polylines used as caps, with an optional axis
 * line that marks it as a beam rather than a plate. The constructor orients the two cap outlines,
 * makes a centre outline halfway between them and one side-face outline per polyline segment. When
 * a line is given, it tags two side faces per polyline as B0 and the rest as A1. It then stores an
 * axis-aligned and a cap-aligned box, a backup copy of the outlines, the group plane and a depth
 * w. Transform and Duplicate keep all of this state together, and ElementsUtil.MergeElements
 * copies element collections while renumbering keys and family IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry;

using NGonsCore;
using Rhino.Geometry.Intersect;

namespace RhinoJoint2
{
    public class Element
    {
        /// <summary>
        /// Semicolon-separated integers, read by KeyToIntArray; the constructor defaults it to the
        /// fID text.
        /// </summary>
        public string key;
        public int fID;            // Family ID, -1 = isolated
        /// <summary>
        /// Defaults to one -1 per segment across all p0 polylines.
        /// </summary>
        public List<int> eID;           // Index for unique elemnet inside family                 
        public List<Cut> cuts;             // Cuts for element


        public Outline outlinesCenter;
        public List<Outline> outlines; // Outlines (0, A0 | A0, B0 | B0, A1 | A1, B1 | B1, A0)
        public List<Outline> outlinesBackUp;  // BackUp

        public Plane plGroup;   // Main plane on which the outlines are based on.
        public BoundingBox bbox;
        public Box bboxAligned;
        public Mesh mesh;
        /// <summary>
        /// Axis line; Line.Unset when the element was built without one.
        /// </summary>
        public Line d;
        /// <summary>
        /// One entry per side face, each Line.Unset-style Vector3d.Unset at construction; Transform
        /// leaves Unset entries untouched.
        /// </summary>
        public List<Vector3d> ev;

        public double w;        // Measure of depth, optional

        public bool beamOrPlate = false;// false -> Beam

        /// <summary>
        /// Initialises every collection empty and the planes and line to Unset; Duplicate starts
        /// from this and fills the fields in.
        /// </summary>
        public Element()
        {
            outlinesCenter = new Outline();
            outlines = new List<Outline>();
            outlinesBackUp = new List<Outline>();

            fID = -1;
            eID = new List<int>();

            d = Line.Unset;

            ev = new List<Vector3d>();

            plGroup = Plane.Unset;
            bbox = new BoundingBox();
            mesh = null;

            cuts = new List<Cut>();

            w = 0.0;
        }
        /// <summary>
        /// Element construction - only have two Polyline
        /// </summary>
        /// <param name="fID"></param>
        /// <param name="p0"></param>
        /// <param name="p1"></param>
        /// <param name="plGroup"></param>
        /// <param name="eID"></param>
        /// <param name="key"></param>
        public Element(int fID, Line v, Polyline p0, Polyline p1, Plane plGroup, List<int> eID = null, string key = "") :
            this(fID, v, new List<Polyline> { p0 }, new List<Polyline> { p1 }, plGroup, eID, key)
        {
        }
        /// <summary>
        /// Element construction - has list of Polyline as a holes
        /// </summary>
        /// <param name="fID"></param>
        /// <param name="p0"></param>
        /// <param name="p1"></param>
        /// <param name="plGroup"></param>
        /// <param name="eID"></param>
        /// <param name="key"></param>
        public Element(int fID, Line v, List<Polyline> p0, List<Polyline> p1, Plane plGroup, List<int> eID = null, string key = "") : this()
        {
            // Only a valid, set line makes the element beam-like, which turns on side-face
            // classification below.
            if (v.IsValid && v != Line.Unset)
                beamOrPlate = true;
            else
                beamOrPlate = false;

            this.fID = fID;
            // An empty key falls back to the family ID, e.g. fID 7 gives key "7".
            this.key = key == "" ? fID.ToString() : key;

            int count = 0;

            // A closed square polyline of 5 points adds 4 segments.
            for (int i = 0; i < p0.Count; i++) count += p0[i].SegmentCount;
            this.eID = eID ?? Enumerable.Repeat(-1, count).ToList();

            d = new Line(v.From, v.To);

            //Outline A0 and Outline A1
            Outline outline0 = new Outline(p0, OutlineType.A0);
            // Both caps start as A0; the second cap's plane is then flipped and rotated.
            Outline outline1 = new Outline(p1, OutlineType.A0);
            outline1.plane = outline1.plane.FlipAndRotate();

            // Each cap plane is nudged 0.01 along its own Z; if the origins get closer, the
            // normals point toward each other and FlipPlane is called, e.g. caps 10 apart with
            // inward normals end up 9.98 apart.
            Plane pl0 = outline0.plane.Translation(outline0.plane.ZAxis * 0.01);
            Plane pl1 = outline1.plane.Translation(outline1.plane.ZAxis * 0.01);


            if (pl0.Origin.DistanceToSquared(pl1.Origin) < outline0.plane.Origin.DistanceToSquared(outline1.plane.Origin))
            {
                outline0.FlipPlane(ref outline1);
            }

            outline0.CheckPolygonOrientation(ref outline1);

            outlines.Add(outline0);
            outlines.Add(outline1);



            //Center A Line
            List<Polyline> pls = new List<Polyline>();
            // p1 must hold at least as many polylines as p0, with matching vertex counts, since
            // both are read with p0's indices.
            for (int i = 0; i < p0.Count; i++)
                pls.Add(PolylineUtil.tweenPolylines(outline0.plines[i], outline1.plines[i], 0.5));

            // The centre plane sits midway between the cap origins and keeps the first cap's axes.
            Outline outline = new Outline(pls, OutlineType.Center)
            {
                plane = new Plane((outline0.plane.Origin + outline1.plane.Origin) * 0.5, outline0.plane.XAxis, outline0.plane.YAxis)
            };

            outlinesCenter = outline;

            for (int i = 0; i < p0.Count; i++)
            {
                // temp holds one sort key per segment and index the segment numbers that
                // Array.Sort reorders with it.
                double[] temp = new double[p0[i].Count - 1];
                int[] index = Enumerable.Range(0, p0[i].Count - 1).ToArray();

                for (int j = 0; j < p0[i].Count - 1; j++)
                {
                    // Closed quad through cap0 vertex j+1 and j, then cap1 vertex j and j+1, and
                    // back to the start.
                    Polyline temp2 = new Polyline();
                    temp2.Add(outline0.plines[i][j + 1]);
                    temp2.Add(outline0.plines[i][j]);
                    temp2.Add(outline1.plines[i][j]);
                    temp2.Add(outline1.plines[i][j + 1]);
                    temp2.Add(outline0.plines[i][j + 1]);
                    Outline bOut = new Outline(temp2, OutlineType.B0);
                    // X runs along the cap0 edge from j to j+1, Y from cap1 vertex j toward cap0
                    // vertex j.
                    bOut.plane = new Plane(bOut.plane.Origin, outline0.plines[i][j + 1] - outline0.plines[i][j], outline0.plines[i][j] - outline1.plines[i][j]);
                    outlines.Add(bOut);
                    ev.Add(Vector3d.Unset);

                    if (beamOrPlate)
                    {
                        // Faces whose plane the axis line does not cross keep the large key and
                        // sort last.
                        temp[j] = 999999;
                        double lpPar;
                        bool lpBool = Rhino.Geometry.Intersect.Intersection.LinePlane(d, bOut.plane, out lpPar);
                        if (lpBool)
                        {
                            // lpPar is the parameter on d (0 at From, 1 at To) with a small
                            // tolerance; the test is against the face's infinite plane, not the
                            // quad itself.
                            if (lpPar > -0.001 && lpPar < 1.0001) temp[j] = 0;
                        }
                    }

                }
                if (beamOrPlate)
                {
                    // Sorting puts the faces crossed by the line first. The first two become B0
                    // and the rest A1. The offset skips the two cap outlines and the side faces
                    // of earlier polylines.
                    Array.Sort(temp, index);
                    // Index of this polyline's first side face in outlines, e.g. 6 outlines after
                    // adding 4 faces gives 2.
                    int first = outlines.Count - (p0[i].Count - 1);
                    for (int j = 0; j < p0[i].Count - 1; j++)
                    {
                        if (j < 2)
                            outlines[index[j] + first].name = OutlineType.B0;
                        else
                            outlines[index[j] + first].name = OutlineType.A1;
                    }
                }
            }

            // The axis-aligned box covers every vertex of both caps, grown by 0.01.
            List<Point3d> temp1 = new List<Point3d>();
            foreach (Polyline p in p0) temp1.AddRange(p);
            foreach (Polyline p in p1) temp1.AddRange(p);


            bbox = new BoundingBox(temp1);
            bbox.Inflate(0.01);

            // This box is aligned to the first cap's plane.
            bboxAligned = BoundingBoxUtil.GetBoundingBoxAligned(temp1, outlines[0].plane, 0.01);

            // The backup is taken after the B0 and A1 naming, so it holds the final names.
            foreach (Outline outline_ in outlines)
                outlinesBackUp.Add(outline_.Duplicate());

            // Transform(Plane) maps from this plane, so it defaults to the first cap's plane.
            this.plGroup = plGroup == Plane.Unset ? outlines[0].plane : new Plane(plGroup);

            // d copies v's ends, so it equals Line.Unset only when v was Unset; w is then the gap
            // between the two cap origins.
            if (d == Line.Unset)
            {
                w = outlines[0].plane.Origin.DistanceTo(outlines[1].plane.Origin);
            }
            else
            {
                // With a line, w is the larger of the cap-to-cap distances measured at the
                // projections of the line's two ends.
                w = Math.Max(outlines[0].plane.ClosestPoint(d.From).DistanceTo(
                        outlines[1].plane.ClosestPoint(d.From)),
                    outlines[0].plane.ClosestPoint(d.To).DistanceTo(
                        outlines[1].plane.ClosestPoint(d.To)));
            }
        }

        /// <summary>
        /// To allow on demand meshing
        /// </summary>
        public void SetMesh()
        {
            // SetMesh keeps the loft in mesh; GetMesh builds a new one each call without storing
            // it.
            mesh = MeshCreate.LoftPolylineWithHoles(outlines[0].plines, outlines[1].plines, false);
        }

        public Mesh GetMesh()
        {
            return MeshCreate.LoftPolylineWithHoles(outlines[0].plines, outlines[1].plines, false);
        }

        public Element Duplicate()
        {
            // BoundingBox and Box are structs, so assignment copies them.
            Element e = new Element
            {
                fID = fID,
                d = new Line(d.From, d.To),
                outlinesCenter = outlinesCenter.Duplicate(),
                beamOrPlate = beamOrPlate,
                bbox = bbox,
                bboxAligned = bboxAligned,
                key = key,
                plGroup = new Plane(plGroup),
                w = w,

            };
            foreach (var outline in outlines)
            {
                e.outlines.Add(outline.Duplicate());
            }

            foreach (var outline in outlinesBackUp)
                e.outlinesBackUp.Add(outline.Duplicate());

            foreach (int i in eID)
                e.eID.Add(i);
            foreach (var cut in cuts)
                e.cuts.Add(cut.Duplicate());

            foreach (var evv in ev)
                e.ev.Add(evv);

            if (mesh != null)
                e.mesh = mesh.DuplicateMesh();

            return e;
        }

        public Plane GetPlane(double t)
        {
            // Only elements with an axis line have a plane along it.
            if (d == Line.Unset) return Plane.Unset;
            // X is perpendicular to both the axis and the first cap's normal, Y is that normal,
            // and the origin is at d.PointAt(t), with t running 0 to 1 from From to To.
            Vector3d v = Vector3d.CrossProduct(d.Direction, outlines[0].plane.ZAxis);
            Vector3d v2 = outlines[0].plane.ZAxis;
            return new Plane(d.PointAt(t), v, v2);
        }

        public void Transform(Plane targetPlane)
        {
            // Maps from plGroup to the target; plGroup itself is moved along by the transform.
            Transform(Rhino.Geometry.Transform.PlaneToPlane(plGroup, targetPlane));
        }

        public void Transform(Transform x)
        {
            d.Transform(x);

            for (int i = 0; i < outlines.Count; i++)
                outlines[i].Transform(x);

            for (int i = 0; i < outlinesBackUp.Count; i++)
                outlinesBackUp[i].Transform(x);

            outlinesCenter.Transform(x);

            for (int i = 0; i < cuts.Count; i++)
                cuts[i].Transform(x);

            for (int i = 0; i < ev.Count; i++)
            {
                // Unset placeholders are skipped so they stay Unset.
                if (ev[i] != Vector3d.Unset)
                    ev[i] = x * ev[i];
            }

            plGroup.Transform(x);
            bbox.Transform(x);
            bboxAligned.Transform(x);

            if (mesh != null) mesh.Transform(x);

        }
        public int[] KeyToIntArray()
        {
            // For example "3;1;2" gives {3, 1, 2}; a field that fails to parse becomes 0.
            string[] s = key.Split(';');
            int[] result = new int[s.Length];
            for (int i = 0; i < s.Length; i++)
            {
                int.TryParse(s[i], out int x);
                result[i] = x;
            }
            return result;
        }
        override public string ToString()
        {
            string procent = beamOrPlate == true ? "->B/P" : "B/P<-";
            return "Element " + procent + " ID_" + fID + " Key_" + key + " Cuts_" + cuts.Count;
        }
    }

    public static class ElementsUtil
    {

        /// <summary>
        /// Returns new collections of duplicated elements, so the input is left unchanged.
        /// </summary>
        public static List<Elements> MergeElements(this List<Elements> elements)
        {
            List<Elements> pass = new List<Elements>();
            int count = 0;
            for (int i = 0; i < elements.Count; i++)
            {

                Elements elements_ = new Elements();

                foreach (KeyValuePair<string, Element> element_ in elements[i])
                {
                    Element temp = element_.Value.Duplicate();
                    int[] t = temp.KeyToIntArray();
                    // The first key field becomes the collection index, e.g. key "5;2" in
                    // collection 1 becomes "1;2".
                    t[0] = i;
                    temp.key = string.Join(";", t);
                    // fID counts across all collections, e.g. two collections of 3 elements get 0
                    // to 5.
                    temp.fID = count;
                    count++;
                    elements_.Add(temp);
                }

                pass.Add(elements_);
            }
            return pass;
        }
    }
}
