/*
 * Holds the state that the partial Model files share: the elements, the joints from GetNeighbours,
 * the tiles stored for SolveJoints, and the search bookkeeping. Duplicate builds a new Model
 * through the constructors, which use Elements.Duplicate and JointUil.Duplicate. Transform applies
 * one transform to both elements and joints.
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
        bool IgoreComponents = true;
        public Elements elements = new Elements();
        public List<Joint> joints = new List<Joint>();
        public Dictionary<string, Tile> precomputedTiles = new Dictionary<string, Tile>();

        HashSet<long> CollisionPairs; //Just for search
        HashSet<IList<int>> CollisionPairsFE;
        int[] CollisionTypes; //Select version 1 - LineLine etc
        Dictionary<long, List<int>> componentGroups;
        HashSet<long> componentGroupsId;

        public double VolumeExtend = 1.02;
        /// <summary>
        /// extend[0] and extend[1] lengthen rectangle sides, and extend[2] pushes PlaneFace
        /// rectangles and screw rods farther out.
        /// </summary>
        public double[] extend = new double[3];

        public Model() { }

        public Model(Elements elements) : this()
        {
            this.elements = elements.Duplicate();
        }

        public Model (Elements elements, List<Joint> joints):this (elements)
        {
            this.joints = JointUil.Duplicate(joints);
        }

        public Model Duplicate()
        {
            Model m = new Model(elements, joints);
            return m;
        }

        public void Transform(Transform xform)
        {
            elements.Transform(xform);
            JointUil.Transform(joints, xform);
        }

        public override string ToString()
        {
            return "Elements: " + elements.Count().ToString() + " Joints: " + joints.Count().ToString();
        }

    }
}
