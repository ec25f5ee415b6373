using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace RhinoJoint2
{
    /// <summary>
    /// Polylines to machine on one element, in pairs (one per face) for merged cuts. After cutType,
    /// the positional flags are project, notches, filletR (as in OutlineCut), then CutOrHole,
    /// PolylineMergeTakeOutside, merge, rotatable and SawFlip90Cut. The polylines are copied.
    /// </summary>
    public class Cut
    {
        public int id;
        public List<Polyline> plines;
        public CutType cutType;
        public bool project, notches;
        public List<byte[]> notchesTypes = new List<byte[]>();
        public double filletR;
        public bool CutOrHole, PolylineMergeTakeOutside, merge, rotatable, SawFlip90Cut;
        public int weight;
        public List<Brep> breps = new List<Brep>();
        // Set by SetBinary: a reference outline and the side (1 or 0) this cut lies on.
        public Polyline binaryPline;
        public int binary = -1;

        public Cut(int id, List<Polyline> plines, CutType cutType = CutType.Mill, bool project = false, bool notches = false, double filletR = 0,
            bool CutOrHole = false, bool PolylineMergeTakeOutside = false, bool merge = false, bool rotatable = false, bool SawFlip90Cut = false)
        {
            this.id = id;
            this.plines = plines.Select(p => p.Duplicate()).ToList();
            this.cutType = cutType;
            this.project = project;
            this.notches = notches;
            this.filletR = filletR;
            this.CutOrHole = CutOrHole;
            this.PolylineMergeTakeOutside = PolylineMergeTakeOutside;
            this.merge = merge;
            this.rotatable = rotatable;
            this.SawFlip90Cut = SawFlip90Cut;
        }

        public Cut(int id, Polyline a, Polyline b, CutType cutType = CutType.Mill, bool project = false, bool notches = false, double filletR = 0,
            bool CutOrHole = false, bool PolylineMergeTakeOutside = false, bool merge = false, bool rotatable = false, bool SawFlip90Cut = false)
            : this(id, new List<Polyline> { a, b }, cutType, project, notches, filletR, CutOrHole, PolylineMergeTakeOutside, merge, rotatable, SawFlip90Cut) { }

        /// <summary>
        /// Two face outlines, two end caps and the inner outline that close the cut's ends.
        /// </summary>
        public Cut(int id, Polyline a, Polyline b, Polyline capA, Polyline capB, Polyline inner, CutType cutType, bool project, bool notches, double filletR,
            bool CutOrHole, bool PolylineMergeTakeOutside, bool merge, bool rotatable)
            : this(id, new List<Polyline> { a, b, capA, capB, inner }, cutType, project, notches, filletR, CutOrHole, PolylineMergeTakeOutside, merge, rotatable) { }

        /// <summary>
        /// notchesTypes holds one byte per edge of the outlines, so notches is on.
        /// </summary>
        public Cut(int id, Polyline a, Polyline b, CutType cutType, bool project, byte[] notchesTypes, double filletR = 0, bool CutOrHole = false)
            : this(id, a, b, cutType, project, true, filletR, CutOrHole)
        {
            this.notchesTypes.Add(notchesTypes);
        }

        public Polyline this[int i] => plines[i];

        public void SetBinary(Polyline pline, int binary)
        {
            binaryPline = pline.Duplicate();
            this.binary = binary;
        }

        public Cut Duplicate()
        {
            Cut c = (Cut)MemberwiseClone();
            c.plines = plines.Select(p => p.Duplicate()).ToList();
            c.notchesTypes = new List<byte[]>(notchesTypes);
            c.breps = breps.Select(b => b.DuplicateBrep()).ToList();
            c.binaryPline = binaryPline?.Duplicate();
            return c;
        }

        public void Transform(Transform xform)
        {
            foreach (Polyline p in plines) p.Transform(xform);
            foreach (Brep b in breps) b.Transform(xform);
            binaryPline?.Transform(xform);
        }

        /// <summary>
        /// Transformed copy; this cut is left as it is.
        /// </summary>
        public Cut XForm(Transform xform)
        {
            Cut c = Duplicate();
            c.Transform(xform);
            return c;
        }
    }
}
