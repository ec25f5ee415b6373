/*
 * Orders element keys of the form "a;b;..." by comparing each ';'-separated part as an integer,
 * left to right.
 */
using System;
using System.Collections.Generic;

namespace RhinoJoint2
{
    class KeyComparer : IComparer<string>
    {
        /// <summary>
        /// Numeric comparison puts "2;9" before "2;10", which plain string order would reverse.
        /// When all shared parts are equal, the key with fewer parts comes first. A part that is
        /// not an integer makes Convert.ToInt32 throw FormatException.
        /// </summary>
        public int Compare(string x, string y)
        {
            // Split the key at each ";" and parse as int
            string[] xParts = x.Split(';');
            string[] yParts = y.Split(';');
            int minParts = Math.Min(xParts.Length, yParts.Length);
            for (int i = 0; i < minParts; i++)
            {
                int xPart = Convert.ToInt32(xParts[i]);
                int yPart = Convert.ToInt32(yParts[i]);
                int cmp = xPart.CompareTo(yPart);
                if (cmp != 0)
                    return cmp;
            }
            return xParts.Length.CompareTo(yParts.Length);
        }
    }
}
