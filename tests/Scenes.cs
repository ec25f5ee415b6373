using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using RhinoJoint2;
using Xunit;

// Small plate scenes shared by the tests; plates are keyed "0;<id>", the scenes' plates are 100 x 50 x 10.
internal static class Scenes
{
    // Plate whose first cap is the rectangle o, o+u, o+u+v, o+v and whose second cap lies t further on.
    internal static Element Plate(int id, Point3d o, Vector3d u, Vector3d v, Vector3d t) =>
        new Element(id, Line.Unset, Rect(o, u, v), Rect(o + t, u, v), Plane.Unset, null, "0;" + id);

    internal static Polyline Rect(Point3d o, Vector3d u, Vector3d v) => new Polyline { o, o + u, o + u + v, o + v, o };

    // A lies flat (z 0..10); B stands on A's end (x 0..10, z 10..110), its bottom side on A's top cap.
    internal static Elements Corner() => new Elements(new List<Element> {
        Plate(0, Point3d.Origin, new Vector3d(100, 0, 0), new Vector3d(0, 50, 0), new Vector3d(0, 0, 10)),
        Plate(1, new Point3d(0, 0, 10), new Vector3d(0, 50, 0), new Vector3d(0, 0, 100), new Vector3d(10, 0, 0)) });

    // Both flat (z 0..10); A spans x 0..100, B x 100..200, their sides touch at x = 100.
    internal static Elements SideBySide() => new Elements(new List<Element> {
        Plate(0, Point3d.Origin, new Vector3d(100, 0, 0), new Vector3d(0, 50, 0), new Vector3d(0, 0, 10)),
        Plate(1, new Point3d(100, 0, 0), new Vector3d(100, 0, 0), new Vector3d(0, 50, 0), new Vector3d(0, 0, 10)) });

    // A flat (z 0..10); B stands across it (x 45..55, y -25..75, z -20..30); they cross in x 45..55, y 0..50, z 0..10.
    internal static Elements Crossing() => new Elements(new List<Element> {
        Plate(0, Point3d.Origin, new Vector3d(100, 0, 0), new Vector3d(0, 50, 0), new Vector3d(0, 0, 10)),
        Plate(1, new Point3d(45, -25, -20), new Vector3d(0, 100, 0), new Vector3d(0, 0, 50), new Vector3d(10, 0, 0)) });

    // The tenon-mortise tile with parameter 2 set to 1.
    internal static Tile TenonMortise()
    {
        Tile t = TileModels.AB_TenonMortise();
        t.tileParameters[2] = 1;
        return t;
    }

    // The joints the library's own search finds (scene plates share component 0, so components are not ignored).
    internal static Joints Search(Elements elements, Tile tile)
    {
        var joints = new Joints();
        foreach (Joint j in new Model(elements).GetNeighbours(new List<Tile> { tile }, false)) joints.Add(j);
        return joints;
    }

    internal static void Near(Point3d expected, Point3d actual, double tol = 1e-6) => Assert.True(expected.DistanceTo(actual) < tol, $"expected {expected}, got {actual}");
    internal static void Near(Vector3d expected, Vector3d actual, double tol = 1e-6) => Assert.True((expected - actual).Length < tol, $"expected {expected}, got {actual}");

    // Unsigned area of the closed polyline in the coordinates u, v.
    internal static double Area(Polyline p, Func<Point3d, double> u, Func<Point3d, double> v) =>
        Math.Abs(Enumerable.Range(0, p.Count - 1).Sum(i => u(p[i]) * v(p[i + 1]) - u(p[i + 1]) * v(p[i]))) / 2;
}
