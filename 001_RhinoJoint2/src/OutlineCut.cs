/*
 * Stores a cut polyline and its paired normal polyline, together with cut settings, and keeps
 * private copies of both.
 */
using Rhino.Geometry;

using NGonsCore;


namespace RhinoJoint2
{
    public class OutlineCut
    {
        public Polyline cut, normal;
        public CutType cutType;
        public bool project = true;
        public bool notches = false;
        public double filletR = 0;

        /// <summary>
        /// Both polylines are duplicated, so the caller's polylines are not changed by later
        /// Transform calls.
        /// </summary>
        public OutlineCut(Polyline cut, Polyline normal, CutType cutype = CutType.Mill, bool project = true, bool notches = false, double filletR = 0)
        {
            this.cut = cut.Duplicate();
            this.normal = normal.Duplicate();
            this.cutType = cutype;
            this.project = project;
            this.notches = notches;
            this.filletR = filletR;
        }
        public void Transform(Transform xform)
        {
            this.cut.Transform(xform);
            this.normal.Transform(xform);
        }
        /// <summary>
        /// Goes through the constructor, so the copy gets its own duplicated polylines.
        /// </summary>
        public OutlineCut Duplicate()
        {
            return new OutlineCut(this.cut, this.normal, this.cutType, this.project, this.notches, this.filletR);
        }
        public override string ToString()
        {
            return $"OutlineCut {this.cutType.ToString()}";
        }
    }
}
