// Stand-in for the CAD host's SDK (RhinoCommon): a right circular cylinder along a circle's normal.
namespace Rhino.Geometry
{
    public partial struct Cylinder
    {
        public Plane BasePlane;
        public double Radius, Height1, Height2;

        public Cylinder(Circle baseCircle) : this(baseCircle, 0) { }
        public Cylinder(Circle baseCircle, double height) { BasePlane = baseCircle.Plane; Radius = baseCircle.Radius; Height1 = 0; Height2 = height; }

        public bool IsValid => BasePlane.IsValid && Radius > 0 && Height1 != Height2;
        public bool IsFinite => Height1 != Height2;
        public double TotalHeight => System.Math.Abs(Height2 - Height1);
        public Vector3d Axis => BasePlane.ZAxis;
        public Point3d Center => BasePlane.Origin;

        // The circle at height h along the axis.
        public Circle CircleAt(double h) => new Circle(new Plane(BasePlane) { Origin = BasePlane.Origin + h * BasePlane.ZAxis }, Radius);
    }
}
