/*
 * Base class for Grasshopper components in the RhinoJoint category that show joint geometry in the
 * viewport. PreparePreview fills three polyline lists from the joints and from every plate's cuts,
 * and DrawViewportWires draws whatever those lists held after the last PreparePreview call.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using RhinoJoint2;

namespace NGonGh.RhinoJointGH
{
    public abstract class GH_Component_RhinoJoint : GH_Component
    {
        // What the viewport preview shows, filled by PreparePreview.
        public readonly List<Polyline> PreviewAreas = new List<Polyline>();
        public readonly List<Polyline> PreviewVolumes = new List<Polyline>();
        public readonly List<Polyline> PreviewCuts = new List<Polyline>();

        protected GH_Component_RhinoJoint(string name, string nickname, string description, string subCategory)
            : base(name, nickname, description, "RhinoJoint", subCategory)
        {
        }

        protected void PreparePreview(Elements plates, Joints joints, bool displayArea, bool displayVolume, bool displayJoints)
        {
            // Clearing first means each call replaces the previous preview, and a display flag
            // that is off leaves its list empty.
            PreviewAreas.Clear();
            PreviewVolumes.Clear();
            PreviewCuts.Clear();

            foreach (Joint j in joints)
            {
                if (displayArea) PreviewAreas.AddRange(j.jointArea.Select(p => new Polyline(p)));
                if (displayVolume) PreviewVolumes.AddRange(j.jointVolume.Select(p => new Polyline(p)));
            }

            // Cut outlines come from each plate's cuts list, not from the joints.
            if (displayJoints)
                foreach (KeyValuePair<string, Element> plate in plates)
                    foreach (Cut cut in plate.Value.cuts)
                        PreviewCuts.AddRange(cut.plines.Select(p => new Polyline(p)));
        }

        /// <summary>
        /// Areas are drawn thickest (3), cuts at 2 and volumes thinnest (1).
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            foreach (Polyline p in PreviewAreas) args.Display.DrawPolyline(p, Color.Orange, 3);
            foreach (Polyline p in PreviewVolumes) args.Display.DrawPolyline(p, Color.DeepSkyBlue, 1);
            foreach (Polyline p in PreviewCuts) args.Display.DrawPolyline(p, Color.Red, 2);
        }
    }
}
