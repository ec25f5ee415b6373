/*
 * Keeps an ordered list of Joint objects that can be indexed, enumerated, moved as a group in
 * place and copied, with Duplicate and Transform handing each element to that Joint's own
 * Duplicate or Transform.
 */
using System.Collections;
using System.Collections.Generic;
using Rhino.Geometry;

namespace RhinoJoint2
{
    public class Joints : IEnumerable<Joint>
    {
        List<Joint> plateJoints;
        HashSet<string> keys;

        public Joints()
        {
            plateJoints = new List<Joint>();
            keys = new HashSet<string>();
        }

        public Joint this[int index]
        {
            get => plateJoints[index];
            set => plateJoints[index] = value;
        }

        public int Count => plateJoints.Count;

        /// <summary>
        /// Returns the internal list itself, so adding or removing through it changes this
        /// collection.
        /// </summary>
        public List<Joint> GetList()
        {
            return plateJoints;
        }

        /// <summary>
        /// Skips joints with a negative id and renumbers the copies from 0, so ids 4, -1 and 7 give
        /// copies with ids 0 and 1.
        /// </summary>
        public Joints Duplicate()
        {
            var newJoints = new Joints();
            var id = 0;
            foreach (var joint in plateJoints)
            {
                if (joint.id < 0)
                    continue;
                var copy = joint.Duplicate();
                copy.id = id++;
                newJoints.Add(copy);
            }
               
            return newJoints;
        }

        /// <summary>
        /// Changes every stored joint in place rather than returning transformed copies.
        /// </summary>
        public void Transform(Transform xform)
        {
            foreach (var joint in plateJoints)
            {
                joint.Transform(xform);
            }
        }

        public void Add(Joint item)
        {
            plateJoints.Add(item);
        }

        public IEnumerator<Joint> GetEnumerator() => plateJoints.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => "Joints " + plateJoints.Count;

    }
}
