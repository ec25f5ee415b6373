// Stand-in for the CAD host's SDK (RhinoCommon): a circle in a plane, centred at the plane origin.
using System;

namespace Rhino.Geometry
{
    public partial struct Circle
    {
        public Plane Plane;
        public double Radius;

        public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }

        public Point3d Center { get => Plane.Origin; }
        public Vector3d Normal => Plane.ZAxis;

        // t in radians from the plane's XAxis, counter-clockwise about its ZAxis.
        public Point3d PointAt(double t) => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));

        // The radius follows the scale of the plane's XAxis.
        public bool Transform(Transform xform)
        {
            Vector3d x = xform * (Plane.XAxis * Radius);
            if (!Plane.Transform(xform)) return false;
            Radius = x.Length;
            return true;
        }
    }
}
