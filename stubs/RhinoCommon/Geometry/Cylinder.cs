// Stand-in for the CAD host's SDK (RhinoCommon): a right circular cylinder along a circle's normal.
namespace Rhino.Geometry
{
    public partial struct Cylinder
    {
        public Plane BasePlane;
        public double Radius, Height1, Height2;
        public Cylinder(Circle baseCircle, double height) { BasePlane = baseCircle.Plane; Radius = baseCircle.Radius; Height1 = 0; Height2 = height; }
    }
}
