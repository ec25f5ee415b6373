/*
 * Writes diagnostic text to Rhino's command-line output. Numbers are turned into text with
 * ToString and sent through the string overload, and a false WriteLine flag writes without ending
 * the line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;

namespace RhinoJoint2
{
    public class Debug
    {
        public static void Log(String s, bool WriteLine = true)
        {
            if (WriteLine == true)
                RhinoApp.WriteLine(s);
            else
                RhinoApp.Write(s);
        }

        public static void Log(bool WriteLine = true)
        {
            if (WriteLine == true)
                RhinoApp.WriteLine("");
            else
                RhinoApp.Write("");
        }

        /// <summary>
        /// Joins the items with "; " and always ends the line, so ["a","b"] prints "a; b".
        /// </summary>
        public static void Log(IEnumerable<string> s)
        {
            RhinoApp.WriteLine(String.Join("; ", s));
        }

        public static void Log(int s, bool WriteLine = true) => Log(s.ToString(), WriteLine);

        public static void Log(double s, bool WriteLine = true) => Log(s.ToString(), WriteLine);
    }
}
