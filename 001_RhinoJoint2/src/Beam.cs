/*
 * Models a member as a degree-3 curve interpolated through a polyline, with planes stored at curve
 * parameters and a list of radii. The constructor builds the curve, seeds frames or places the
 * given ones, resamples the radii when one is given per polyline vertex, sorts the frames by
 * parameter and passes them to PlaneUtil.RecalculateFrames, then optionally rotates every frame
 * toward a guide line. The query, offset, box and loft methods read centreCurve, frames and radii
 * together through PlaneUtil, CurveUtil, MathUtil, BoundingBoxUtil and BrepUtil. Transform and
 * Duplicate carry the curve, frames, circles, polygons and cuts together.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry;

using NGonsCore;

namespace RhinoJoint2
{
    public class Beam
    {
        // Beam has a centreCurve and planes along the curve domain as positive Tangent. The perpendicular vectors are calculated.
        public Curve centreCurve;
        /// <summary>
        /// The polyline the curve was interpolated through; its parameter (segment index plus
        /// fraction) drives the radius resampling in the constructor.
        /// </summary>
        public Polyline centrePline;
        /// <summary>
        /// Each entry pairs a curve parameter (Item1, the key SortFrames sorts on) with a plane at
        /// that parameter.
        /// </summary>
        public List<Tuple<double, Plane>> frames;
        /// <summary>
        /// Either a copy of the radii given to the constructor or, when one radius was given per
        /// polyline vertex, samples values spaced evenly along the curve.
        /// </summary>
        public List<double> radii;
        public List<Circle> circles;
        public List<Polyline> polygons;
        public List<Cut> cuts;   // List to create cutters for other beams and for beam. 

        public List<int> jointsID;

        public int id = 0;
        /// <summary>
        /// Stays -1 unless set from outside; the constructor resets it to -1.
        /// </summary>
        public int id2 = -1;

        /// <summary>
        /// Sets how many points the radius resampling uses, and is passed as the sample count to
        /// CurveUtil; the constructor only overrides it with values above 1.
        /// </summary>
        public int samples = 5;

        public bool endCuts = true;

        // A wildcard, use to debug or store in particular calculation result.
        public List<Object> debug = new List<object>();

        public Beam()
        {
        }

        public Beam(int id, Polyline centrePline, double[] radii, Line adjustDirection_, Plane[] planes = null, int samples_ = 20, bool rebuild = false)
        {
            this.id = id;
            // ElementsFromCCX passes its rebuild count here, 0 when nothing is rebuilt; a count
            // below 2 cannot be sampled, so the default is kept.
            if (samples_ > 1) samples = samples_;
            // Degree 3 interpolation passes through every vertex of the polyline.
            centreCurve = Curve.CreateInterpolatedCurve(centrePline, 3);

            this.centrePline = centrePline;
            this.radii = new List<double>();

            frames = new List<Tuple<double, Plane>>();

            // No planes given: frames are seeded from the curve itself.
            if (planes == null || planes.Length == 0)
            {
                if (centreCurve.IsPlanar())
                {
                    Plane basePlane;
                    centreCurve.TryGetPlane(out basePlane);
                    // X is the normal of the curve's plane and Y is tangent × normal, so each
                    // frame's Z axis (X × Y) points along the tangent.
                    Plane s = new Plane(centreCurve.PointAtStart, basePlane.ZAxis, Vector3d.CrossProduct(centreCurve.TangentAtStart, basePlane.ZAxis));
                    Plane e = new Plane(centreCurve.PointAtEnd, basePlane.ZAxis, Vector3d.CrossProduct(centreCurve.TangentAtEnd, basePlane.ZAxis));
                    // The planar case stores two frames, at the start and end of the domain.
                    frames.Add(new Tuple<double, Plane>(centreCurve.TS(), s));
                    frames.Add(new Tuple<double, Plane>(centreCurve.TE(), e));
                    this.radii = radii.ToList();
                }
                else
                {
                    // A non-planar curve gets a single frame at the domain start.
                    Plane framePlane = centreCurve.GetPlane(centreCurve.Domain.T0);
                    planes = new Plane[] { framePlane };
                    frames.Add(new Tuple<double, Plane>(centreCurve.TS(), framePlane));
                    this.radii = radii.ToList();
                }
            }
            else
            {
                for (int i = 0; i < planes.Length; i++)
                {
                    double t;
                    // Each given plane is kept unchanged and stored at the parameter of the curve
                    // point nearest its origin.
                    centreCurve.ClosestPoint(planes[i].Origin, out t);
                    frames.Add(new Tuple<double, Plane>(t, planes[i]));
                }
                this.radii = radii.ToList();
            }

            // One radius per polyline vertex: replace the copy with samples values read off the
            // polyline between vertex radii.
            if (radii.Count() == centrePline.Count)
            {
                this.radii.Clear();
                Point3d[] pts;
                // Dividing into samples - 1 segments with ends included gives samples points, e.g.
                // samples 5 gives 4 segments and 5 points.
                centreCurve.DivideByCount(samples - 1, true, out pts);
                for (int i = 0; i < pts.Length; i++)
                {
                    double t = centrePline.ClosestParameter(pts[i]);
                    // The integer part of the polyline parameter picks the two vertex radii and
                    // the fraction places the value between them, e.g. t = 1.25 with radii {10,
                    // 20, 30} lies a quarter of the way from 20 to 30.
                    double r = MathUtil.RemapNumbers(t % 1.0, 0, 1, radii[(int)Math.Floor(t)], radii[(int)Math.Ceiling(t)]);
                    this.radii.Add(r);
                }
            }

            // Given planes arrive in any order along the curve, so the frames are put in ascending
            // parameter order before RecalculateFrames uses them.
            SortFrames();

            PlaneUtil.RecalculateFrames(centreCurve, ref frames);


            this.id2 = -1;

            circles = new List<Circle>();
            polygons = new List<Polyline>();
            cuts = new List<Cut>();

            jointsID = new List<int>();

            // Line.Unset means no alignment; otherwise every frame is turned by one angle about
            // the Z axis of the plane nearest the guide line's start.
            if (adjustDirection_ != Line.Unset)
            {
                Plane pl = PlaneUtil.GetPlane(centreCurve, frames, adjustDirection_.From);
                // The angle runs from that plane's X axis to the guide direction, measured in that
                // plane.
                double a = Vector3d.VectorAngle(pl.XAxis, adjustDirection_.Direction, pl);

                for (int i = 0; i < frames.Count; i++)
                {
                    Plane frame = frames[i].Item2;
                    frame.Rotate(a, pl.ZAxis);
                    frames[i] = new Tuple<double, Plane>(frames[i].Item1, frame);
                }
            }
        }


        /// <summary>
        /// Deep copy of the geometry and lists; debug is not copied, so the copy starts with an
        /// empty debug list.
        /// </summary>
        public Beam Duplicate()
        {
            Beam b = new Beam();

            b.id = id;
            b.id2 = id2;
            b.centreCurve = centreCurve.DuplicateCurve();
            b.centrePline = centrePline.Duplicate();
            b.frames = new List<Tuple<double, Plane>>(frames.Count());
            for (int i = 0; i < frames.Count(); i++)
                b.frames.Add(new Tuple<double, Plane>(frames[i].Item1, new Plane(frames[i].Item2)));
            b.radii = new List<double>(radii);
            b.samples = samples;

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

        /// <summary>
        /// Frame parameters are kept as they are; only the planes move.
        /// </summary>
        public void Transform(Rhino.Geometry.Transform xform)
        {

            centreCurve.Transform(xform);
            centrePline.Transform(xform);


            for (int i = 0; i < frames.Count; i++)
            {
                Plane frame = new Plane(frames[i].Item2);
                frame.Transform(xform);
                frames[i] = new Tuple<double, Plane>(frames[i].Item1, new Plane(frame));
            }

            for (int i = 0; i < circles.Count; i++)
            {
                // Circle is a struct, so it is copied, transformed and written back; the polylines
                // below are transformed in place.
                Circle circle = circles[i];
                circle.Transform(xform);
                circles[i] = circle;
            }

            foreach (var polygon in polygons)
                polygon.Transform(xform);

            foreach (var cutter in cuts)
                cutter.Transform(xform);
        }

        override public string ToString()
        {
            // Length is rounded to 3 decimals.
            return "Beam ID: " + id + " Length: " + Math.Round(centreCurve.GetLength(), 3) + " Cuts: " + cuts.Count();
        }

        public void SortFrames()
        {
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

        public Plane GetPlane(Point3d p)
        {
            return PlaneUtil.GetPlane(centreCurve, frames, p);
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

        //Beam orientation
        public Tuple<Plane, Plane> GetSidePlanes(double t, bool XZ_YZ = true)
        {
            return PlaneUtil.GetSidePlanes(centreCurve, frames, radii, t, XZ_YZ);

        }


        public Tuple<Plane, Plane> GetEndPlanes()
        {
            // Planes at the curve's domain start and end.
            return new Tuple<Plane, Plane>(GetPlane(centreCurve.Domain.T0), GetPlane(centreCurve.Domain.T1));
        }


        public Plane GetMidPlane()
        {
            return GetPlane(centreCurve.Domain.Mid);
        }

        public List<double> GetParameters()
        {
            List<double> t = new List<double>();
            foreach (var frame in frames)
                t.Add(frame.Item1);
            return t;
        }


        public List<Plane> GetPlanes()
        {
            List<Plane> t = new List<Plane>();
            foreach (var frame in frames)
                t.Add(frame.Item2);
            return t;
        }

        public Plane GetPlaneOrientedToShorterSide(double t)
        {
            return centreCurve.OrientPlaneTowardsCurveShorterEnd(PlaneUtil.GetPlane(centreCurve, frames, t), t);
        }

        public Plane GetPlaneOrientedToShorterSide(Point3d p)
        {
            // The point is first turned into the parameter of its closest curve point.
            return centreCurve.OrientPlaneTowardsCurveShorterEnd(PlaneUtil.GetPlane(centreCurve, frames, p), GetCP(p));
        }


        /// <summary>
        /// Does the same alignment as the constructor's guide line, but on an existing beam; the
        /// angle comes from the plane at the point nearest l.From.
        /// </summary>
        public void AdjustPlanes(Line l)
        {
            Plane pl = GetPlane(l.From);
            double a = Vector3d.VectorAngle(pl.XAxis, l.Direction, pl);

            for (int i = 0; i < frames.Count; i++)
            {
                Plane frame = frames[i].Item2;
                frame.Rotate(a, pl.ZAxis);
                frames[i] = new Tuple<double, Plane>(frames[i].Item1, frame);
            }
        }

        public Point3d GetMidPt
        {
            get { return centreCurve.PointAt(centreCurve.TM()); }
        }

        /// <summary>
        /// Index 0 gives the curve start; any other index, negative ones included, gives the end.
        /// </summary>
        public Point3d this[int index]
        {
            get
            {
                if (index == 0)
                    return centreCurve.PointAtStart;
                else
                    return centreCurve.PointAtEnd;
            }
        }

        public double GetInterpolatedRadius(double t)
        {
            // Radii are interpolated linearly.
            return MathUtil.Interpolate(radii, centreCurve.TXAB(t), Interpolation.Linear);
        }
        public double GetInterpolatedRadius(Point3d p)
        {
            return GetInterpolatedRadius(GetCP(p));
        }


        public Curve OffsetCurve(double x, double y, bool rebuild = false)
        {
            // samples is passed both as the sample count and as the last argument.
            return CurveUtil.CreateOffsetCurve(centreCurve, frames, samples, x, y, rebuild, samples);
        }


        public Curve OffsetCurve(bool rebuild = false)
        {
            // Uses the stored radii in place of explicit x and y offsets.
            return CurveUtil.CreateOffsetCurve(centreCurve, radii, frames, samples, rebuild, samples);
        }




        public Curve[] OffsetCurve4(bool rebuild = false)
        {
            return CurveUtil.CreateOffsetCurve4(centreCurve, radii, frames, samples, rebuild, samples);
        }

        public Circle[] CreateBeamCircles(bool rebuild = false)
        {
            return CurveUtil.CreateBeamCircles(centreCurve, radii, frames, samples, rebuild, samples);
        }

        public BoundingBox GetBoundingBox(double inflate = 0.001)
        {
            // The box encloses the four offset curves, grown by inflate (0.001 by default).
            return BoundingBoxUtil.BoundingBox(OffsetCurve4(), inflate);
        }

        public Brep CreateBeamLoft()
        {
            return BrepUtil.CreatePipe(centreCurve, frames, radii);
        }
    }

}
