// Stand-in for the CAD host's SDK (RhinoCommon): a polyline is the list of its vertices.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public partial class Polyline : List<Point3d>
    {
        public Polyline() { }
        public Polyline(int initialCapacity) : base(initialCapacity) { }
        public Polyline(IEnumerable<Point3d> collection) : base(collection) { }

        public bool IsClosed => Count > 2 && this[0].DistanceTo(this[Count - 1]) <= RhinoMath.ZeroTolerance;
        public int SegmentCount => Math.Max(Count - 1, 0);

        public double Length
        {
            get
            {
                double l = 0;
                for (int i = 1; i < Count; i++) l += this[i - 1].DistanceTo(this[i]);
                return l;
            }
        }

        public BoundingBox BoundingBox => new BoundingBox(this);

        public Line SegmentAt(int index) => index < 0 || index >= SegmentCount ? Line.Unset : new Line(this[index], this[index + 1]);

        public Line[] GetSegments()
        {
            Line[] s = new Line[SegmentCount];
            for (int i = 0; i < s.Length; i++) s[i] = SegmentAt(i);
            return s;
        }

        // t counts segments: the integer part is the segment index, the fraction runs along it.
        public Point3d PointAt(double t)
        {
            if (Count == 0) return Point3d.Unset;
            if (Count == 1) return this[0];
            int i = (int)Math.Floor(RhinoMath.Clamp(t, 0, SegmentCount));
            if (i >= SegmentCount) i = SegmentCount - 1;
            return SegmentAt(i).PointAt(t - i);
        }

        public double ClosestParameter(Point3d testPoint)
        {
            if (Count < 2) return 0;
            double best = double.MaxValue, t = 0;
            for (int i = 0; i < SegmentCount; i++)
            {
                Line s = SegmentAt(i);
                double u = RhinoMath.Clamp(s.ClosestParameter(testPoint), 0, 1);
                double d = s.PointAt(u).DistanceToSquared(testPoint);
                if (d < best) { best = d; t = i + u; }
            }
            return t;
        }

        public Point3d ClosestPoint(Point3d testPoint) => PointAt(ClosestParameter(testPoint));

        // The average of the vertices, a closing duplicate counted once.
        public Point3d CenterPoint()
        {
            int n = IsClosed ? Count - 1 : Count;
            if (n == 0) return Point3d.Unset;
            Point3d c = Point3d.Origin;
            for (int i = 0; i < n; i++) c += this[i];
            return c / n;
        }

        public Polyline Duplicate() => new Polyline(this);

        public bool Transform(Transform xform)
        {
            for (int i = 0; i < Count; i++) this[i] = xform * this[i];
            return true;
        }
    }
}
