/*
 * Holds a group of polylines with a plane, a type and a slightly inflated bounding box, and can
 * copy, reorient and transform them.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using System.Linq;
using NGonsCore;
using Rhino;

namespace RhinoJoint2
{
    public class Outline
    {
        public List<Polyline> plines;
        public Plane plane;
        public OutlineType name;
        public string[] tileNames;
        public BoundingBox bbox;
        public Outline()
        {
            this.plines = new List<Polyline>();
            this.plane = Plane.Unset;
            this.name = OutlineType.Unset;
            this.bbox = BoundingBox.Unset;
            this.tileNames = null;
        }

        /// <summary>
        /// The plane comes from the given polyline, and the box is inflated by 0.02 on each side.
        /// </summary>
        public Outline(Polyline pline, OutlineType name) : this()
        {
            this.plines = new List<Polyline>{new Polyline(pline)};
            this.plane = pline.plane();
            this.name = name;
            this.bbox = pline.BoundingBox;
            this.bbox.Inflate(0.02);
        }

        /// <summary>
        /// The plane comes from the first polyline, so the list must not be empty; the box is the
        /// union of all the polylines' boxes, inflated by 0.02.
        /// </summary>
        public Outline(List<Polyline> outline, OutlineType name) : this()
        {
            this.plines = outline.Duplicate();
            this.plane = outline[0].plane();
            this.name = name;
            foreach (var p in outline) this.bbox.Union(p.BoundingBox);
            this.bbox.Inflate(0.02);
        }
        /// <summary>
        /// Flips this outline's plane and the partner's plane together, so a pair of outlines keeps
        /// matching orientations.
        /// </summary>
        public void FlipPlane(ref Outline optionalOutline)
        {
            this.plane = PlaneUtil.FlipAndRotate(this.plane);
            optionalOutline.plane = PlaneUtil.FlipAndRotate(optionalOutline.plane);

        }
        /// <summary>
        /// Makes the first polyline non-clockwise and every later one clockwise, relative to plane.
        /// Each reversal is repeated on the partner's polyline at the same position, so the partner
        /// needs at least as many polylines.
        /// </summary>
        public void CheckPolygonOrientation(ref Outline optionalOutline)
        {
            for (int i = 0; i < plines.Count; i++)
            {
                if (i == 0)
                {
                    if (plines[i].IsClockwiseClosedPolyline(plane))
                    {
                        plines[i].Reverse();
                        optionalOutline.plines[i].Reverse();
                    }
                }

                else
                {
                   if(!plines[i].IsClockwiseClosedPolyline(plane))
                    {
                        plines[i].Reverse();
                        optionalOutline.plines[i].Reverse();
                    }
                }
            }
        }
        public void Insert()
        {
            
        }
        /// <summary>
        /// Copies the polylines, the plane and tileNames into new objects, so changing the copy
        /// leaves this outline as it is.
        /// </summary>
        public Outline Duplicate()
        {
            Outline dout = new Outline();
            dout.bbox = this.bbox;
            dout.plines = this.plines.Duplicate();
            dout.plane = new Plane(this.plane);
            dout.name = this.name;
            if (this.tileNames != null)
            {
                dout.tileNames = new string[tileNames.Length];
                for (int i = 0; i < tileNames.Length; i++)
                {
                    dout.tileNames[i] = tileNames[i];
                }
            }
            else dout.tileNames = null;
            return dout;
        }

        /// <summary>
        /// Transforms every polyline and the plane in place. The bounding box is recomputed from
        /// its transformed corners, so it can grow under rotation.
        /// </summary>
        public void Transform(Transform xform)
        {
            for (int i = 0; i < this.plines.Count; i++) this.plines[i].Transform(xform);
            this.plane.Transform(xform);
            this.bbox.Transform(xform);
        }
    }
}
