// Stand-in for the CAD host's SDK (RhinoCommon): a rectangle spanning intervals X, Y in a plane.
namespace Rhino.Geometry
{
    public partial struct Rectangle3d
    {
        public Plane Plane;
        public Interval X, Y;

        public Rectangle3d(Plane plane, Interval width, Interval height) { Plane = plane; X = width; Y = height; }
        public Point3d Center => Plane.PointAt(X.Mid, Y.Mid);

        // 0: (X.T0, Y.T0), 1: (X.T1, Y.T0), 2: (X.T1, Y.T1), 3: (X.T0, Y.T1).
        public Point3d Corner(int index) => Plane.PointAt(index == 1 || index == 2 ? X.T1 : X.T0, index >= 2 ? Y.T1 : Y.T0);

        public Polyline ToPolyline() => new Polyline { Corner(0), Corner(1), Corner(2), Corner(3), Corner(0) };
    }
}
