using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using RhinoJoint2;
using RhinoJointPlates;
using Xunit;
using static Scenes;

public class PlatesTests
{
    static Plates ToPlates(Elements els)
    {
        var ps = new Plates();
        foreach (var e in els) ps.Add(e.Value);
        return ps;
    }

    [Fact]
    public void TouchingSidesGiveOneJoint()
    {
        Plates ps = ToPlates(Scenes.SideBySide()); // "0;0" x 0..100 and "0;1" x 100..200 touch at x = 100
        PlateJoints js = ps.GetNeighbours();
        PlateJoint j = Assert.Single(js);
        Assert.Equal(("0;0", "0;1", 4, 2), (j.f0, j.f1, j.e0, j.e1));
        Assert.Equal(new[] { OutlineType.B0, OutlineType.B0 }, j.types);
        Polyline area = Assert.Single(j.jointArea);
        Assert.Equal(5, area.Count);
        Assert.All(area, p => Assert.Equal(100, p.X, 6));
        Assert.Equal(120, area.Length, 6); // the 50 x 10 side
        Line l = Assert.Single(j.jointLines); // centre line of the side, shortened to 90 %
        Assert.Equal(45, l.Length, 6);
        Near(l.PointAt(0.5), new Point3d(100, 25, 5));
        Assert.Single(ps.GetNeighbours());

        ps.GetEdgeDirections(new List<Line> { new Line(new Point3d(100, 25, 0), new Point3d(100, 25, 10)) });
        Near(ps["0;0"].ev[2], new Vector3d(0, 0, 10));
        Near(ps["0;1"].ev[0], new Vector3d(0, 0, 10));
        Assert.Equal(6, ps.SelectMany(p => p.Value.ev).Count(v => v == Vector3d.Unset));

        Plates dup = ps.Duplicate();
        dup.Transform(Transform.Translation(new Vector3d(0, 0, 100)));
        Assert.Equal(new[] { "0;0", "0;1" }, dup.Select(p => p.Key));
        Near(dup["0;1"].outlines[2].plane.Origin, new Point3d(100, 25, 105));
        Near(ps["0;1"].outlines[2].plane.Origin, new Point3d(100, 25, 5));
        Assert.Single(dup.GetNeighbours());

        // The integer indexer sets the plate stored at that index.
        ps[0] = dup["0;0"];
        Assert.Same(dup["0;0"], ps["0;0"]);

        // With 103 plates, the pairs of plates 0 and 102 and of plates 1 and 2 both give their joint.
        var many = new List<Element>();
        for (int i = 0; i < 103; i++)
        {
            Point3d o = i == 0 ? Point3d.Origin : i == 102 ? new Point3d(100, 0, 0) : i == 1 ? new Point3d(0, 1000, 0) : i == 2 ? new Point3d(100, 1000, 0) : new Point3d(0, 0, 1000 * i);
            many.Add(Scenes.Plate(i, o, new Vector3d(100, 0, 0), new Vector3d(0, 50, 0), new Vector3d(0, 0, 10)));
        }
        Assert.Equal(new[] { "0;0;0;102", "0;1;0;2" }, ToPlates(new Elements(many)).GetNeighbours().Select(pj => pj.f0 + ";" + pj.f1).OrderBy(k => k));
    }

    [Fact]
    public void JointRulesAndJointTransform()
    {
        // At the corner B's bottom side lies on A's top cap: the B0 side comes first.
        PlateJoint j = Assert.Single(ToPlates(Scenes.Corner()).GetNeighbours());
        Assert.Equal(("0;1", "0;0", 5, 1), (j.f0, j.f1, j.e0, j.e1));
        Assert.Equal(new[] { OutlineType.B0, OutlineType.A0 }, j.types);
        Assert.All(j.jointArea[0], p => Assert.Equal(10, p.Z, 6));
        // A joint between two caps (no B0) keeps its pair order in the copy.
        PlateJoint caps = new PlateJoint(0, "0;0", "0;1", 1, 0, j.jointArea, new List<Line>(), new[] { OutlineType.A0, OutlineType.A0 }), cc = caps.Duplicate();
        Assert.Equal((caps.f0, caps.f1, caps.e0, caps.e1), (cc.f0, cc.f1, cc.e0, cc.e1));

        // Sides in one plane that do not overlap, and sides 1 apart, give no joint.
        Vector3d u = new Vector3d(100, 0, 0), v = new Vector3d(0, 50, 0), t = new Vector3d(0, 0, 10);
        Plate(new Point3d(100, 51, 0));
        Plate(new Point3d(101, 0, 0));
        void Plate(Point3d o) => Assert.Empty(ToPlates(new Elements(new List<Element> {
            Scenes.Plate(0, Point3d.Origin, u, v, t), Scenes.Plate(1, o, u, v, t) })).GetNeighbours());

        PlateJoints js = ToPlates(Scenes.SideBySide()).GetNeighbours();
        PlateJoints dj = js.Duplicate();
        js.Transform(Transform.Translation(new Vector3d(0, 0, 100)));
        Near(js[0].jointLines[0].PointAt(0.5), new Point3d(100, 25, 105));
        Assert.All(js[0].jointArea[0], p => Assert.Equal(100, p.X, 6));
        Near(dj[0].jointLines[0].PointAt(0.5), new Point3d(100, 25, 5));
    }
}
