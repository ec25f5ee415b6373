/*
 * Holds the connection record between two elements and the list helpers that copy or move many
 * such records at once. Each record stores a pair of face keys, edge indices, thicknesses and
 * outline types in a canonical order, plus the geometry that describes the connection. Duplicate
 * builds independent copies through the constructor and then restores the fields that the
 * constructor may have reordered or zeroed. Transform moves all of the record's stored geometry in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NGonsCore;
using Rhino.Geometry;

namespace RhinoJoint2
{
    public static class JointUil
    {
        /// <summary>
        /// Copies only the joints whose id is not negative and numbers the copies consecutively
        /// from zero, so source ids 4, -1 and 9 become 0 and 1 in the new list.
        /// </summary>
        public static List<Joint> Duplicate(this List<Joint> joints)
        {
            List<Joint> newJoints = new List<Joint>(joints.Count);
            int index = 0;
            foreach (var joint in joints)
            {
                if (joint.id < 0) continue;
                var dJ = joint.Duplicate();
                dJ.id= index ++;
                newJoints.Add(dJ);
            }
            return newJoints;
        }

        /// <summary>
        /// Transforms every joint in place, so the caller's list is modified and not copied.
        /// </summary>
        public static void Transform(this List<Joint> joints, Transform xform)
        {
            foreach (var joint in joints)
            {
                joint.Transform(xform);
            }
        }
    }

    public class Joint
    {
        public int id;
        public string f0;
        public string f1;
        public int e0;
        public int e1;
        public double t0;
        public double t1;


        public OutlineType[] types;
        public List<Polyline> jointArea;
        public List<Line> jointLines;
        public List<Plane> jointLinesPlane;
        public List<Polyline> jointVolume;
        public List<Tile> tiles;
        public CollisionType collisionType;

        public Joint(
            int id,
            string f0, string f1,
            int e0, int e1,
            List<Polyline> jointArea,
            List<Line> jointLine,
            OutlineType[] types,
            CollisionType collisionType
            )
        {
            this.id = id;
            // Puts the pair in canonical order. When the first type is not B0, faces, edges and
            // types are all swapped, so a pair given as types X,B0 with faces "5","2" is stored as
            // B0,X with "2","5". This swap also happens when neither type is B0.
            if (types[0] == OutlineType.B0)
            {
                this.f0 = f0;
                this.f1 = f1;
                this.e0 = e0;
                this.e1 = e1;
                this.types = types;
                this.t0 = 0;
                this.t1 = 0;
            }
            else
            {
                this.f0 = f1;
                this.f1 = f0;
                this.e0 = e1;
                this.e1 = e0;
                // Builds a new array so that the caller's array is not reordered; the B0 branch
                // stores the caller's array by reference.
                this.types = new OutlineType[2] { types[1], types[0] };
                this.t0 = 0;
                this.t1 = 0;
            }

            this.jointArea = jointArea.Duplicate();
            // The list is stored by reference, so a later Transform writes into the caller's list.
            this.jointLines = jointLine;
            this.jointLinesPlane = new List<Plane>();
            this.jointVolume = new List<Polyline>();
            this.tiles = new List<Tile>();
            this.collisionType = collisionType;
        }

        public Joint(
            int id,
            string f0, string f1,
            int e0, int e1,
            double t0, double t1,
            List<Polyline> jointArea,
            List<Line> jointLine,
            OutlineType[] types,
            CollisionType collisionType
            )
        {
            this.id = id;
            if (types[0] == OutlineType.B0)
            {
                this.f0 = f0;
                this.f1 = f1;
                this.e0 = e0;
                this.e1 = e1;
                this.types = types;
                this.t0 = t0;
                this.t1 = t1;
            }
            else
            {
                this.f0 = f1;
                this.f1 = f0;
                this.e0 = e1;
                this.e1 = e0;
                this.types = new OutlineType[2] { types[1], types[0] };
                // The thicknesses are swapped together with the rest of the pair so that t0 stays
                // with f0 and e0.
                this.t0 = t1;
                this.t1 = t0;
            }

            this.jointArea = jointArea.Duplicate();
            this.jointLines = jointLine;
            this.jointLinesPlane = new List<Plane>();
            this.jointVolume = new List<Polyline>();
            this.tiles = new List<Tile>();
            this.collisionType = collisionType;
        }

        public Joint Duplicate()
        {
            // Gives the constructor a new list of lines. Line is a value type, so the copy's lines
            // are independent of this joint's lines.
            Joint joint = new Joint(id, f0, f1, e0, e1,
                jointArea, new List<Line>(jointLines), types, collisionType
                );
            for (int i = 0; i < jointVolume.Count; i++)
                joint.jointVolume.Add(new Polyline(jointVolume[i]));

            for (int i = 0; i < jointLinesPlane.Count; i++)
                joint.jointLinesPlane.Add(new Plane(jointLinesPlane[i]));

            foreach (var t in tiles)
                joint.tiles.Add(t.Duplicate());

            // The constructor used above sets thicknesses to zero, and swaps the pair again when
            // neither type is B0, so both are restored afterwards.
            joint.f0 = f0;
            joint.f1 = f1;
            joint.e0 = e0;
            joint.e1 = e1;
            // Uses a fresh array so that the copy never shares its types array with this joint.
            joint.types = new OutlineType[] { types[0], types[1] };
            joint.t0 = t0;
            joint.t1 = t1;

            return joint;
        }

        /// <summary>
        /// Changes the stored areas, lines, volumes and planes in place. Tiles are left unchanged
        /// by this method.
        /// </summary>
        public void Transform(Transform xform)
        {
            for (int k = 0; k < jointArea.Count; k++)
                jointArea[k].Transform(xform);

            for (int j = 0; j < jointLines.Count; j++)
            {
                // Line and Plane are value types. Each one is copied out, transformed and written
                // back; without the write-back the change would be lost.
                Line line = jointLines[j];
                line.Transform(xform);
                jointLines[j] = line;
            }

            for (int j = 0; j < jointVolume.Count; j++)
                jointVolume[j].Transform(xform);

            for (int j = 0; j < jointLinesPlane.Count; j++)
            {
                Plane plane = jointLinesPlane[j];
                plane.Transform(xform);
                jointLinesPlane[j] = plane;
            }
        }

        /// <summary>
        /// Builds "f0;f1;e0;e1", e.g. "2;5;1;3" for faces "2","5" and edges 1,3. Because of the
        /// constructor's canonical ordering, a pair given as B0,X and the same pair given as X,B0
        /// produce the same key.
        /// </summary>
        public string GetKey()
        {
            return f0.ToString() + ";" + f1.ToString() + ";" + e0.ToString() + ";" + e1.ToString();
        }

        public override string ToString()
        {
            string s =
                "Fa_" + f0.ToString() + "; Fb_" + f1.ToString() +
                "; Ea_" + e0.ToString() + "; Eb_" + e1.ToString() +
                "; OutlineType: " + $"{types[0]}-{types[1]}"
                + $"; Tiles: {tiles.Count}" +
                $"; Collision Type: {collisionType}";
            return s;

        }
    }
}
