/*
 * Models a beam as a degree-3 curve interpolated through a centre polyline, plus a list of (curve
 * parameter, plane) frames, a list of radii and a list of Cut objects. The constructor builds the
 * starting frames, resamples the radii when there is one per polyline vertex, sorts the frames by
 * parameter and passes them by reference to PlaneUtil.RecalculateFrames, then may rotate every
 * frame toward a guide line. Most plane, axis and radius queries pass centreCurve and frames to
 * PlaneUtil. The toolpath methods scan cuts, keep only the matching cut types, wrap each one in a
 * cut-specific class and gather the resulting planes in DataTrees whose branches begin with id and
 * the cut's index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Grasshopper;
using RhinoJoint2;
using NGonsCore;
using Grasshopper.Kernel.Data;

namespace NGonGh.RhinoJointGH
{
    /// <summary>
    /// Duplicate and Transform read circles, polygons and cuts, which are set only by the full
    /// constructor or by Duplicate, so a Beam made with the empty constructor needs them assigned
    /// first.
    /// </summary>
    public class Beam
    {
        public Curve centreCurve;
        public Polyline centrePline;
        /// <summary>
        /// Each entry pairs a parameter on centreCurve with the frame plane at that parameter;
        /// SortFrames orders them by ascending parameter.
        /// </summary>
        public List<Tuple<double, Plane>> frames;
        /// <summary>
        /// Either a copy of the radii passed in, or one interpolated value per sample when one
        /// radius was given per polyline vertex.
        /// </summary>
        public List<double> radii;
        public List<Circle> circles;
        public List<Polyline> polygons;

        /// <summary>
        /// Cuts are filtered by cutType in the toolpath methods, and their list index becomes the
        /// second element of every output branch path.
        /// </summary>
        public List<Cut> cuts;
        public List<int> jointsID;

        
        /// <summary>
        /// Used as the first element of every GH_Path the toolpath methods write.
        /// </summary>
        public int id = 0;
        public int id2 = -1;

        /// <summary>
        /// Number of division points used to resample radii, also passed twice to each offset and
        /// circle helper.
        /// </summary>
        public int samples = 5;

        public bool endCuts = true;

        /// <summary>
        /// Not copied by Duplicate.
        /// </summary>
        public List<object> debug = new List<object>();

        /// <summary>
        /// Leaves every list except debug null; Duplicate fills them in afterwards.
        /// </summary>
        public Beam()
        {

        }

        /// <summary>
        /// Frame parameters are curve parameters of centreCurve, while the radius resampling below
        /// works in polyline parameters, where the integer part is the segment index.
        /// </summary>
        public Beam(int id, Polyline centrePline, double[] radii, Line adjustDirection_, Plane[] planes = null, int samples_ = 20, bool rebuild = false)
        {
            this.id = id;
            // A count below 2 cannot be sampled, so the default is kept.
            if (samples_ > 1) samples = samples_;
            // The chord-interpolated curve passes through the polyline vertices, but its
            // parameters do not match the polyline's.
            centreCurve = Curve.CreateInterpolatedCurve(centrePline, 3, CurveKnotStyle.Chord);
            this.centrePline = centrePline;
            this.radii = new List<double>();

            frames = new List<Tuple<double, Plane>>();


            // With no planes given, a planar curve gets two frames, one at each end, and any other
            // curve gets a single frame at its start.
            if (planes == null || planes.Length == 0)
            {
                if (centreCurve.IsPlanar())
                {
                    Plane p;
                    centreCurve.TryGetPlane(out p);
                    // set twist to zero
                    Plane plane1 = new Plane(centreCurve.PointAtStart, p.ZAxis, Vector3d.CrossProduct(centreCurve.TangentAtStart, p.ZAxis));
                    Plane plane2 = new Plane(centreCurve.PointAtEnd, p.ZAxis, Vector3d.CrossProduct(centreCurve.TangentAtEnd, p.ZAxis));
                    frames.Add(new Tuple<double, Plane>(centreCurve.TS(), plane1));
                    frames.Add(new Tuple<double, Plane>(centreCurve.TE(), plane2));
                    this.radii = radii.ToList();
                }
                else
                {
                    // Only this one start frame is added; RecalculateFrames below is then given
                    // just this one entry.
                    Plane p = centreCurve.GetPlane(centreCurve.Domain.T0, false);
                    planes = new Plane[] { p };
                    frames.Add(new Tuple<double, Plane>(centreCurve.TS(), p));
                    this.radii = radii.ToList();
                }
            }
            else//if planes is not null
            {
                // Each given plane is kept unchanged and placed at the parameter of the curve
                // point closest to its origin, so planes given in any order get sorted by
                // SortFrames.
                for (int i = 0; i < planes.Length; i++)
                {
                    double t;
                    centreCurve.ClosestPoint(planes[i].Origin, out t);
                    frames.Add(new Tuple<double, Plane>(t, planes[i]));
                }
                this.radii = radii.ToList();
            }
            // This tests the radii argument, not the field, so resampling happens only when there
            // is exactly one radius per polyline vertex; otherwise the field keeps the plain copy
            // made above.
            if (radii.Count() == centrePline.Count())
            {
                this.radii.Clear();
                Point3d[] p;
                // The resampled radii list has one entry per sample.
                centreCurve.DivideByCount(samples - 1, true, out p);
                // DivideByCount with samples - 1 segments and ends included gives samples points,
                // for example 20 points for the default of 20, and each is projected back onto the
                // polyline.
                for (int i = 0; i < p.Length; i++)
                {
                    double t = centrePline.ClosestParameter(p[i]);
                    // For vertex radii {10, 20, 30, 40} and polyline parameter 1.25, floor 1 and
                    // ceiling 2 pick 20 and 30 and the fraction 0.25 is remapped between them; at
                    // the last vertex both indices are the same and the fraction is 0.
                    double r = MathUtil.RemapNumbers(t % 1, 0, 1, radii[(int)Math.Floor(t)], radii[(int)Math.Ceiling(t)]);
                    this.radii.Add(r);
                }
            }
           
            // Sorting happens before RecalculateFrames so that it receives the frames in ascending
            // parameter order.
            this.SortFrames();

            PlaneUtil.RecalculateFrames(centreCurve, ref frames);


            this.circles = new List<Circle>();
            this.polygons = new List<Polyline>();

            this.cuts = new List<Cut>();
            this.jointsID = new List<int>();


            //Rotate initial plane to match Direction
            if (adjustDirection_ != Line.Unset)
            {
                // The reference plane is the frame interpolated at the curve point nearest the
                // line's start, not at the curve start.
                Plane ip = PlaneUtil.GetPlane(centreCurve, frames, adjustDirection_.From);

                // VectorAngle measured in plane ip gives the angle from its X axis to the line
                // direction; every frame is then rotated by that same angle about ip's Z axis, so
                // all frames turn together.
                double a = Vector3d.VectorAngle(ip.XAxis, adjustDirection_.Direction, ip);
                for (int i = 0; i < frames.Count; i++)
                {
                    Plane p = frames[i].Item2;
                    p.Rotate(a, ip.ZAxis);
                    frames[i] = new Tuple<double, Plane>(frames[i].Item1, p);
                }
            }



        }

        /// <summary>
        /// Builds a new instance field by field, copying planes, circles, polylines and each cut
        /// through Cut.Duplicate; debug is not carried over.
        /// </summary>
        public Beam Duplicate()
        {
            Beam b = new Beam();
            b.id = this.id;
            b.id2 = this.id2;
            b.centreCurve = centreCurve.DuplicateCurve();
            b.centrePline = centrePline.Duplicate();
            b.frames = new List<Tuple<double, Plane>>(frames.Count());
            for (int i = 0; i < frames.Count(); i++)
                b.frames.Add(new Tuple<double, Plane>(frames[i].Item1, new Plane(frames[i].Item2)));
            b.radii = new List<double>(radii);
            b.samples = this.samples;

            b.circles = new List<Circle>(circles.Count);
            for (int i = 0; i < circles.Count; i++)
                b.circles.Add(new Circle(new Plane(circles[i].Plane), circles[i].Radius));
            b.polygons = new List<Polyline>(polygons.Count);
            for (int i = 0; i < polygons.Count; i++)
                b.polygons.Add(new Polyline(polygons[i]));
            b.cuts = new List<Cut>(cuts.Count());
            for (int i = 0; i < cuts.Count; i++)
                b.cuts.Add(cuts[i].Duplicate());
            b.jointsID = new List<int>(jointsID);
            b.endCuts = endCuts;
            return b;
        }

        public void Transform(Transform xform)
        {
            centreCurve.Transform(xform);
            centrePline.Transform(xform);
            for (int i = 0; i < frames.Count; i++)
            {
                // Only the planes move; each frame keeps its stored parameter, and radii are not
                // changed by the transform.
                Plane p = new Plane(frames[i].Item2);
                p.Transform(xform);
                frames[i] = new Tuple<double, Plane>(frames[i].Item1, new Plane(p));
            }
            // Circle is a struct, so the transformed copy has to be written back into the list,
            // while Polyline and Cut objects are transformed where they are.
            for (int i = 0; i < circles.Count; i++)
            {
                Circle c = circles[i];
                c.Transform(xform);
                circles[i] = c;
            }
            foreach (Polyline pl in polygons)
                pl.Transform(xform);
            foreach (Cut c in cuts)
                c.Transform(xform);
        }

        public override string ToString()
        {
            // Length is the centre curve length rounded to three decimals.
            return "Beam ID: " + id + " Length: " + Math.Round(centreCurve.GetLength(), 3) + " Cuts: " + cuts.Count();
        }

        public void SortFrames()
        {
            // Sorts in place by the parameter in Item1; frames with equal parameters may change
            // order.
            frames.Sort((x, y) => x.Item1.CompareTo(y.Item1));
        }

        public double GetCP(Point3d p)
        {
            return centreCurve.TCP(p); 
        }

        public Point3d GetP(double t)
        {
            return centreCurve.PointAt(t); 
        }

 
        /// <summary>
        /// Gets plane corresponding to closest parameter along pline from input point
        /// </summary>


        public Plane GetPlane(Point3d p)
        {
            // All point and parameter queries below go through PlaneUtil.GetPlane with the current
            // frames, so they reflect any rotation done by AdjustPlanes or Transform.
            return PlaneUtil.GetPlane(centreCurve ,frames, p) ;
        }

        public Plane GetPlane(double t)
        {
            return PlaneUtil.GetPlane(centreCurve, frames, t);
        }


        public Vector3d GetZAxis(Point3d p)
        {
            return PlaneUtil.GetPlane(centreCurve, frames, p).ZAxis;
        }

        public Vector3d GetZAxis(double t)
        {
            return PlaneUtil.GetPlane(centreCurve, frames, t).ZAxis;
        }

        public Vector3d GetXAxis(Point3d p)
        {
            return PlaneUtil.GetPlane(centreCurve, frames, p).XAxis;
        }
        public Vector3d GetXAxis(double t)
        {
            return PlaneUtil.GetPlane(centreCurve, frames, t).XAxis;
        }
        public Vector3d GetYAxis(Point3d p)
        {
            return PlaneUtil.GetPlane(centreCurve, frames, p).YAxis;
        }
        public Vector3d GetYAxis(double t)
        {
            return PlaneUtil.GetPlane(centreCurve, frames, t).YAxis;
        }


        public Tuple<Plane, Plane> GetSidePlanes(double t, bool XZ_YZ = true)
        {
            // Unlike the other plane queries, this one also passes radii to PlaneUtil.
            return PlaneUtil.GetSidePlanes(centreCurve, frames, radii, t, XZ_YZ);
        }


        public Tuple<Plane, Plane> GetEndPlanes()
        {
            // Item1 is the frame at the curve's start parameter and Item2 at its end parameter.
            return new Tuple<Plane, Plane>(GetPlane(centreCurve.Domain.T0), GetPlane(centreCurve.Domain.T1));
        }

        public Plane GetMidPlane()
        {
            return GetPlane(centreCurve.Domain.Mid);
        }

        public List<double> GetParameters()
        {
            List<double> p = new List<double>();
            // Parameters come out in the current frames order, matching GetPlanes index for index.
            foreach (Tuple<double, Plane> planes in frames)
                p.Add(planes.Item1);
            return p;
        }



        public List<Plane> GetPlanes()
        {
            List<Plane> p = new List<Plane>();
            foreach (Tuple<double, Plane> planes in frames)
                p.Add(planes.Item2);
            return p;
        }

        /// <summary>
        /// Get plane in frames closest to point p, if this plane is on the shorter half of the beam, it rotates the plane 180 degrees around Z
        /// </summary>
        public Plane GetPlaneOrientedToShorterSide(double t)
        {
            return centreCurve.OrientPlaneTowardsCurveShorterEnd( PlaneUtil.GetPlane(centreCurve, frames, t), t);
        }

        public Plane GetPlaneOrientedToShorterSide(Point3d p)
        {
            // The point form uses the point's curve parameter from GetCP as the parameter for the
            // orientation.
            return centreCurve.OrientPlaneTowardsCurveShorterEnd(PlaneUtil.GetPlane(centreCurve, frames, p), GetCP(p));
        }

        /// <summary>
        /// Adjust planes according to line, align beam's origin plane up to line,
        /// </summary>
        public void AdjustPlanes(Line l)
        {
            Plane ip = GetPlane(l.From); 

            // Same rotation as the constructor's guide-line step, so calling this after
            // construction with the same line turns the frames again.
            double a = Vector3d.VectorAngle(ip.XAxis, l.Direction, ip);
            for (int i = 0; i < frames.Count; i++)
            {
                Plane p = frames[i].Item2;
                p.Rotate(a, ip.ZAxis);
                frames[i] = new Tuple<double, Plane>(frames[i].Item1, p);
            }
        }
        public Point3d GetMidPt
        {
            get
            {
                return centreCurve.PointAt(centreCurve.TM());

            }
        }

        public Point3d this[int index]
        {
            get
            {
                // Index 0 gives the curve start and any other index, including negatives, gives
                // the curve end.
                if (index == 0)
                    return centreCurve.PointAtStart;
                else
                    return centreCurve.PointAtEnd;

            }
        }


        /// <summary>
        /// Gets interpolated radius in between [start,end] radii given parameter of beam centre curve.
        /// </summary>
        public double GetInterpolatedRadius(double t)
        {
            // The parameter is first mapped with TXAB and then used to interpolate over the radii
            // list. The overload that takes a point maps the point's curve parameter the same way.
            return radii.Interpolate(centreCurve.TXAB(t), Interpolation.HEAVY);

        }
        /// <summary>
        /// Gets interpolated radius in between [start,end] radii given closest parameter in input point to beam centre curve.
        /// </summary>
        public double GetInterpolatedRadius(Point3d p)
        {
            // Maps the point to a curve parameter with GetCP and then uses the parameter overload.
            return GetInterpolatedRadius(GetCP(p));
        }



        public Curve OffsetCurve(double x , double y, bool rebuild = false)
        {
            // This overload offsets by fixed x and y distances and does not use radii.
            return centreCurve.CreateOffsetCurve( frames, samples, x, y, rebuild,samples);
        }


        public Curve OffsetCurve(bool rebuild = false)
        {
            return centreCurve.CreateOffsetCurve(radii, frames, samples , rebuild, samples );
        }

        public Curve[] OffsetCurve4(bool rebuild = false)
        {

            return centreCurve.CreateOffsetCurve4(radii, frames, samples, rebuild, samples);
        }

        public Circle[] CreateBeamCircles(bool rebuild = false)
        {
            return centreCurve.CreateBeamCircles(radii, frames, samples, rebuild, samples);
        }

        public BoundingBox GetBoundingBox(double inflate = 0.001)
        {
            // The box encloses the curves from OffsetCurve4, built with rebuild false, grown by
            // inflate, 0.001 by default.
            return NGonsCore.BoundingBoxUtil.BoundingBox(OffsetCurve4(), inflate);
        }


        public Brep CreateBeamLoft()
        {
           // The pipe is built from the curve, the frames and the radii together, so changing any
           // of them changes the solid.
           return BrepUtil.CreatePipe(centreCurve , frames, radii);
        }

        // Call the functions to create in order different operations
        // The functions are singled owned by the object and can be called at any time 

        public DataTree<Plane> GetSawBladeToolPath(double radius , double divisions , double retreate , double retreateZ  , int stepPyramid, bool cut90Degrees , ref DataTree<Polyline> cutsDisplay)
        { 
            Grasshopper.DataTree<Plane> dt = new DataTree<Plane>();
            // cutsDisplay is replaced on each call, so earlier contents in the caller's tree are
            // dropped.
            cutsDisplay = new DataTree<Polyline>();
            for (int c = 0; c < cuts.Count; c++)
            {
                if (cuts[c].cutType  == CutType.SawBlade)
                {
                    CutSawBlade cut = new CutSawBlade(cuts[c]);
                    List<List<Plane>> toolpath = cut.CreateToolPath(radius,  divisions ,  retreate , retreateZ , stepPyramid , cut90Degrees);                    
                    // Cut outlines for display go under branch (id, c, 0) whatever the number of
                    // toolpath branches, and c counts all cuts, so branch indices can skip
                    // numbers.
                    cutsDisplay.AddRange(cuts[c].plines, new GH_Path(id, c, 0));

                    for (int i = 0; i < toolpath.Count; i++)
                    {
                        dt.AddRange(toolpath[i], new GH_Path(id, c, i));
                        
                    }
                  
                }
            }
            return dt;
        }





        public DataTree<Plane> GetSawBladeBisectorToolPath(double radius, double divisions, double retreate, double retreateZ, double stepPyramid,  ref DataTree<Polyline> cutsDisplay)
        {
            Grasshopper.DataTree<Plane> dt = new DataTree<Plane>();
            cutsDisplay = new DataTree<Polyline>();
            for (int c = 0; c < cuts.Count; c++)
            {
                if (cuts[c].cutType == CutType.SawBladeBisector) 
                {
                    CutSawBladeBisector cut = new CutSawBladeBisector(cuts[c]);
                    // stepPyramid is a double here but an int in the plain saw blade path.
                    List<List<Plane>> toolpath = cut.CreatePyramidCut( radius, divisions, retreate,  retreateZ,  stepPyramid);
                    for (int i = 0; i < toolpath.Count; i++)
                    {
                        dt.AddRange(toolpath[i], new GH_Path(id, c, i));
                        // The cut outlines are added again under every toolpath branch, so a cut
                        // with three branches shows its outlines three times.
                        cutsDisplay.AddRange(cuts[c].plines, new GH_Path(id, c, i));

                    }

                }

            }
            return dt;
        }

        public DataTree<Plane> GetMillingToolPath(double doubleRadius, double heightDivisions, double retreate, double retreateZ, bool PlanarOffset, bool Sort, bool Soft, bool Notch, CutType cutType, bool perpendicularToSurface)
        {

            DataTree<Plane> dt = new DataTree<Plane>();
            
            for (int c = 0; c < cuts.Count; c++)
            {
                if ((cuts[c].cutType == CutType.Milling) || (cuts[c].cutType == CutType.Inscription))
                {
                    CutMill cut = new CutMill(cuts[c]);
                    // Inscription cuts use the same milling path generator with MillOrCut switched
                    // off; the cutType argument is passed through to CreateToolPath as given.
                    if (cuts[c].cutType == CutType.Inscription) cut.MillOrCut = false;                    
                    List<List<Plane>> toolpath = cut.CreateToolPath(doubleRadius, heightDivisions, retreate, retreateZ, PlanarOffset, Sort, Soft, Notch, cutType, perpendicularToSurface);
                  
                    for (int i = 0; i < toolpath.Count; i++)
                    {
                        dt.AddRange(toolpath[i], new GH_Path(id, c, i));
                    }                    
                }
            }
            return dt;

        }

        public DataTree<Plane> GetDrillingToolPath(double radius, double scale, double turns, double retreate, double retreateZ, double toolR_ = 8.9)
        {
            DataTree<Plane> dt = new DataTree<Plane>();

            for (int c = 0; c < cuts.Count; c++)
            {
                if (cuts[c].cutType == CutType.Drilling)
                {
                    CutDrill cut = new CutDrill(cuts[c]);
                    // A radius of zero or less means use the cut's own toolR; the tool radius is
                    // then subtracted, so toolR 20 with the default 8.9 gives 11.1.
                    double r = radius <= 0 ? cuts[c].toolR : radius;
                    r -= toolR_;                    
                    List<List<Plane>> toolpath = cut.CreateToolPath(r , scale , turns , retreate , retreateZ );

                    for (int i = 0; i < toolpath.Count; i++)
                    {
                        dt.AddRange(toolpath[i], new GH_Path(id, c, i));
                    }
                }
            }
            return dt;
        }

        public Tuple<DataTree<Plane>, DataTree<string>, DataTree<string>, DataTree<Arc>> GetDrillingToolPathSpiral(Plane refPlane , List<double> angles,double speed = 200, double speedMin = 200 ,  int smooth = 10, string WObj = "RotatingTool default", int turns = 4 , double radius = 15 , double toolRadius = 8.0, double retreate = 100.0, double retreateZ = 1200.0)
        {
            DataTree<Plane> dt = new DataTree<Plane>();
            DataTree<string> speedsL = new DataTree<string>();
            DataTree<string> smoothL = new DataTree<string>();
            DataTree<Arc> debugL = new DataTree<Arc>();

            
            //Test if Angles has enough data
            int drills = 0;
            // Counts the drilling cuts so there is one angle per drill hole.
            for (int c = 0; c < cuts.Count; c++)
            {
                if (cuts[c].cutType == CutType.Drilling)
                {
                    drills++;
                }
            }
            var ang = new List<double>() { 0 };
            // If the angle count does not match, every hole gets angle 0 and a message with the
            // required count is written to the Rhino command line.
            if (drills != angles.Count )
            {
                ang = Enumerable.Repeat(0.0, drills ).ToList();
                Rhino.RhinoApp.WriteLine("NotEqualToNumberOfDrillHoles Must Be: " + drills);

            }
            else
                ang = angles;                  
                              
            // The counter is reset and reused as the index into ang, so angles are taken in the
            // order drilling cuts appear in cuts.
            drills = 0;
            for (int c = 0; c < cuts.Count; c++)
                {
                    if (cuts[c].cutType == CutType.Drilling)
                    {
                        CutDrill cut = new CutDrill(cuts[c]);
                        double r = radius <= 0 ? cuts[c].toolR : radius;
                        r -= toolRadius;
                                          
                    // The angle passed is π(a + 6) / 4, so a = 0 gives 1.5π and a = 2 gives 2π;
                    // the vector argument is Vector3d.Unset.
                    Tuple<List<Plane>,List<string>, List<string>, List<Arc>> toolpath = cut.CreateToolPathSpiral(Rhino.Geometry.Vector3d.Unset, refPlane,Math.PI*(ang[drills++] + 6) / 4, speed, speedMin, smooth, WObj, turns, r, retreate, retreateZ);
                                                                                                                                    
                    // All four outputs of a hole share the two-level branch (id, c).
                    dt.AddRange(toolpath.Item1, new GH_Path(id, c));
                    speedsL.AddRange(toolpath.Item2, new GH_Path(id, c));
                    smoothL.AddRange(toolpath.Item3, new GH_Path(id, c));
                    debugL.AddRange(toolpath.Item4, new GH_Path(id, c));
                }
            }
            return Tuple.Create(dt, speedsL, smoothL, debugL);
        }


        public DataTree<Plane> GetMillingToolPathCircular(double doubleRadius, double heightDivisions, double retreate, double retreateZ, bool PlanarOffset, bool Sort, bool Soft, bool Notch, bool CutOnly, bool perpendicularToSurface )
        {

            DataTree<Plane> dt = new DataTree<Plane>();

            for (int c = 0; c < cuts.Count; c++)
            {
                // Only Circle and CircleSoft cuts are used, and each is turned into a circular
                // milling path by CutMill.CreateToolPathCircular.
                if ((cuts[c].cutType == CutType.Circle ) || (cuts[c].cutType == CutType.CircleSoft ))
                {
                    CutMill cut = new CutMill(cuts[c]);
                    if (cuts[c].cutType == CutType.Inscription) cut.MillOrCut = false;
                    List<List<Plane>> toolpath = cut.CreateToolPathCircular(doubleRadius, heightDivisions, retreate, retreateZ, PlanarOffset, Sort, Soft, Notch , CutOnly, perpendicularToSurface); 

                    for (int i = 0; i < toolpath.Count; i++)
                    {
                        dt.AddRange(toolpath[i], new GH_Path(id, c, i));
                    }
                }
            }
            return dt;

        }




    }
}
