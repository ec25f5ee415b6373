/*
 * Describes a joint between two plates by plate keys, edge indices, an outline type for each side,
 * joint areas, joint lines and volume polylines. PlateJoints collects such joints in a list that
 * rejects repeats. Each joint is stored in a fixed side order, so its key does not depend on which
 * side the caller passed first. PlateJoints.Add uses that key to drop duplicates, and Duplicate
 * and Transform walk both classes so a whole joint set can be copied or moved together.
 */
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;
using RhinoJoint2;

namespace RhinoJointPlates
{
    public class PlateJoint
    {
        public int id = new int();
        public OutlineType[] types;
        public string f0 = "";
        public string f1 = "";
        public int e0 = new int();
        public int e1 = new int();
        public List<Polyline> jointArea;
        public List<Line> jointLines;
        public List<Polyline> jointVolume;
        /// <summary>
        /// Side order is normalised here. When types[0] is B0 the arguments are kept; otherwise
        /// both plates, both edges and the type pair are swapped, so a B0 side passed second ends
        /// up first. The jointLine list is stored as the same reference, so edits made through
        /// either the caller's list or jointLines show in both.
        /// </summary>
        public PlateJoint(int id, string f0, string f1, int e0, int e1, List<Polyline> jointArea, List<Line> jointLine, OutlineType[] types)
        {
            this.id = id;
            if (types[0] == OutlineType.B0)
            {
                this.f0 = f0;
                this.f1 = f1;
                this.e0 = e0;
                this.e1 = e1;
                this.types = types;
            }
            else
            {
                this.f0 = f1;
                this.f1 = f0;
                this.e0 = e1;
                this.e1 = e0;
                this.types = new OutlineType[] { types[1], types[0] };
            }
            this.jointArea = NGonsCore.PolylineUtil.Duplicate(jointArea);
            this.jointLines = jointLine;
            this.jointVolume = new List<Polyline>();
        }

        public PlateJoint Duplicate()
        {
            // The constructor reruns the B0 ordering, which swaps the pair again when neither side
            // is B0, so the pair is restored afterwards.
            PlateJoint newJ = new PlateJoint(this.id, this.f0, this.f1, this.e0, this.e1, this.jointArea, new List<Line>(this.jointLines), this.types);
            newJ.f0 = this.f0;
            newJ.f1 = this.f1;
            newJ.e0 = this.e0;
            newJ.e1 = this.e1;
            newJ.types = new OutlineType[] { this.types[0], this.types[1] };
            for (int i = 0; i < this.jointVolume.Count; i++)
            {
                newJ.jointVolume.Add(new Polyline(this.jointVolume[i]));
            }

            return newJ;
        }

        public void Transform(Transform xform)
        {
            for (int i = 0; i < this.jointArea.Count; i++)
            {
                this.jointArea[i].Transform(xform);
            }
            for (int i = 0; i < this.jointLines.Count; i++)
            {
                // Line is a struct: the list hands out a copy, which is moved and written back.
                Line line = this.jointLines[i];
                line.Transform(xform);
                this.jointLines[i] = line;
            }
            for (int i = 0; i < this.jointVolume.Count; i++)
            {
                this.jointVolume[i].Transform(xform);
            }
        }

        /// <summary>
        /// The key is f0;f1;e0;e1; for example, plates "3" and "7" on edges 2 and 4 give "3;7;2;4".
        /// The types are not part of it, so two joints on the same plates and edges count as one in
        /// PlateJoints.Add.
        /// </summary>
        public string GetKey()
        {
            return this.f0.ToString() + ";" + this.f1.ToString() + ";" + this.e0.ToString() + ";" + this.e1.ToString();
        }

        public override string ToString()
        {
            return "Fa_" + this.f0.ToString() + "; Fb_" + this.f1.ToString() + "; Ea_" + this.e0.ToString() + "; Eb_" + this.e1.ToString() + "; OutlineType: " + this.types[0].ToString() + "-" + this.types[1].ToString();
        }

        /// <summary>
        /// Compares two keys field by field as integers, so "2;10" sorts after "2;9", where string
        /// order would put it first. If every shared field is equal, the key with fewer fields
        /// comes first. A field that is not an integer makes Convert.ToInt32 throw.
        /// </summary>
        private int Compare(string x, string y)
        {
            var xParts = x.Split(';');
            var yParts = y.Split(';');

            for (int i = 0; i < Math.Min(xParts.Length, yParts.Length); i++)
            {
                var xValue = Convert.ToInt32(xParts[i]);
                var yValue = Convert.ToInt32(yParts[i]);

                var result = xValue.CompareTo(yValue);
                if (result != 0)
                    return result;
            }

            return xParts.Length.CompareTo(yParts.Length);
        }
    }

    public class PlateJoints : IEnumerable<PlateJoint>
    {
        private List<PlateJoint> plateJoints;
        /// <summary>
        /// Holds the key of every joint accepted by Add, alongside plateJoints, so that repeats can
        /// be rejected.
        /// </summary>
        private HashSet<string> keys;
        public PlateJoints()
        {
            this.plateJoints = new List<PlateJoint>();
            this.keys = new HashSet<string>();
        }

        public PlateJoint this[int index]
        {
            get { return this.plateJoints[index]; }
            // Assigning here replaces the entry without touching the key set, so the old key stays
            // registered and the new one is never checked.
            set { this.plateJoints[index] = value; }
        }

        public int Count
        {
            get { return this.plateJoints.Count; }
        }

        public List<PlateJoint> GetList()
        {
            // Returns the inner list itself, so items added through it bypass the key check.
            return this.plateJoints;
        }

        /// <summary>
        /// Creates a duplicate of this PlateJoints object.
        /// </summary>
        public PlateJoints Duplicate()
        {
            PlateJoints newPlates = new PlateJoints();
            foreach (PlateJoint j in this.plateJoints)
            {
                // Going through Add rebuilds the key set of the copy.
                newPlates.Add(j.Duplicate());
            }

            return newPlates;
        }
        ///<Summary>
        /// Applies the transform to every joint.
        ///</Summary>
        public void Transform(Transform xform)
        {
            foreach (PlateJoint v in this.plateJoints)
            {
                v.Transform(xform);
            }
        }
        public void Add(PlateJoint item)
        {
            // Generate a unique key for the plates and edges of the joint
            string key = item.GetKey();
            // HashSet.Add returns false for a key already present, so a later joint with the same
            // key is dropped and the first one is kept.
            if (this.keys.Add(key))
            {
                this.plateJoints.Add(item);
            }
        }

        public IEnumerator<PlateJoint> GetEnumerator() => this.plateJoints.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        
        public override string ToString()
        {
            return "PlateJoints " + this.plateJoints.Count.ToString();
        }


    }

}
