using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using RhinoJoint2;
using Xunit;
using static Scenes;

public class ModelSearchTests
{
    static readonly Vector3d X = Vector3d.XAxis, Y = Vector3d.YAxis, Z = Vector3d.ZAxis;

    // A 10 x 10 beam: Scenes.Plate given its axis and flagged afterwards, as ElementsFromCCX does.
    static Element Beam(int id, Point3d o, Vector3d u, Vector3d v, Vector3d w, Line axis, string key)
    {
        Element e = Scenes.Plate(id, o, u, v, w);
        e.d = axis; e.beamOrPlate = true; e.key = key;
        return e;
    }

    // Along x with its axis at (y, z), or along y with its axis at height z.
    static Element BeamX(int id, double y, double z, string key) =>
        Beam(id, new Point3d(-50, y - 5, z - 5), 10 * Y, 10 * Z, 100 * X, new Line(new Point3d(-50, y, z), new Point3d(50, y, z)), key);
    static Element BeamY(int id, double z, string key) =>
        Beam(id, new Point3d(-5, -50, z - 5), 10 * X, 10 * Z, 100 * Y, new Line(new Point3d(0, -50, z), new Point3d(0, 50, z)), key);

    static Tile Named(string name, int idOfGlobalJointList = -1) =>
        new Tile(name, new List<Cut>(), new List<Cut>()) { idOfGlobalJointList = idOfGlobalJointList };

    static (Point3d min, Point3d max) Extent(IEnumerable<Point3d> pts) => (
        new Point3d(pts.Min(p => p.X), pts.Min(p => p.Y), pts.Min(p => p.Z)),
        new Point3d(pts.Max(p => p.X), pts.Max(p => p.Y), pts.Max(p => p.Z)));

    // Scenes keys every plate "0;<id>", one component, so the plate searches pass igoreComponents: false.
    [Fact]
    public void CornerPlatesWithABTileGiveOneFaceFaceJointOnTheTouchingFaces()
    {
        var model = new Model(Scenes.Corner());
        List<Joint> joints = model.GetNeighbours(new List<Tile> { TileModels.AB_TenonMortise() }, false);

        Joint j = Assert.Single(joints);
        Assert.Equal(CollisionType.FaceFace, j.collisionType);
        // The standing plate's side face (B0) comes first, then the flat plate's top cap.
        Assert.Equal(new[] { "0;1", "0;0" }, new[] { j.f0, j.f1 });
        Assert.Equal(new[] { OutlineType.B0, OutlineType.A0 }, j.types);
        Assert.Equal(1, j.e1);
        Assert.Equal(10, model.elements["0;1"].outlines[j.e0].plane.Origin.Z, 6);
        // Area: the 10 x 50 footprint of the standing plate on z = 10.
        var (min, max) = Extent(Assert.Single(j.jointArea));
        Near(new Point3d(0, 0, 10), min);
        Near(new Point3d(10, 50, 10), max);
        // Line: on the standing plate's centre plane x = 5, 90% of the 50 long side.
        Line l = Assert.Single(j.jointLines);
        Assert.Equal(45, l.Length, 6);
        Near(new Point3d(5, 25, 10), l.PointAt(0.5));
        Assert.Equal(0, Math.Abs(l.Direction.X) + Math.Abs(l.Direction.Z), 6);
    }

    [Fact]
    public void TileNamePrefixesPickTheCollisionTypes()
    {
        CollisionType[] Types(Elements e, params Tile[] t) => new Model(e).GetNeighbours(t.ToList(), false).Select(j => j.collisionType).ToArray();
        Elements corner = Scenes.Corner(), crossing = Scenes.Crossing();

        Assert.Empty(Types(corner, Named("AA")));
        Assert.Empty(Types(corner, Named("X_")));
        Assert.Equal(new[] { CollisionType.FaceFace }, Types(corner, Named("BB")));
        Assert.Equal(new[] { CollisionType.FaceFace }, Types(corner, Named("NN", -2)));
        Assert.Empty(Types(corner, Named("NN", -3)));
        Assert.Equal(new[] { CollisionType.PlaneFace }, Types(crossing, Named("AA")));
        Assert.Equal(new[] { CollisionType.PlaneFace }, Types(crossing, Named("NN", -3)));
        Assert.Empty(Types(crossing, Named("AB")));
        // Several tiles add their types; AA with AB on the corner still gives the one FaceFace joint.
        Assert.Equal(new[] { CollisionType.FaceFace }, Types(corner, Named("AA"), Named("AB")));
        // Two upright 80 x 8 x 30 plates crossing (both z 0..30): their bottoms, and their tops, overlap
        // but point the same way, so they give no FaceFace joint, only the PlaneFace one.
        var eggCrate = new Elements(new List<Element> {
            Scenes.Plate(0, new Point3d(-40, -4, 0), 80 * X, 30 * Z, 8 * Y), Scenes.Plate(1, new Point3d(-4, -40, 0), 80 * Y, 30 * Z, 8 * X) });
        Assert.Equal(new[] { CollisionType.PlaneFace }, Types(eggCrate, Named("AA"), Named("AB")));
    }

    [Fact]
    public void CrossingPlatesGiveAPlaneFaceJointAcrossTheLongerChord()
    {
        Joint j = Assert.Single(new Model(Scenes.Crossing()).GetNeighbours(new List<Tile> { TileModels.AA_CrossLap() }, false));

        Assert.Equal(CollisionType.PlaneFace, j.collisionType);
        // The crossing section x 45..55, z 0..10, set at both ends of the standing plate's chord y -25..75.
        var ends = j.jointArea.Select(Extent).OrderBy(e => e.min.Y).ToArray();
        Assert.Equal(2, ends.Length);
        Near(new Point3d(45, -25, 0), ends[0].min); Near(new Point3d(55, -25, 10), ends[0].max);
        Near(new Point3d(45, 75, 0), ends[1].min); Near(new Point3d(55, 75, 10), ends[1].max);
        Line l = j.jointLines[0];
        Assert.Equal(100, l.Length, 6);
        Near(new Point3d(50, 25, 5), l.PointAt(0.5));

        // Chords on the x axis, 0..10 of a flat square and 9.95..20 of an upright one: the end that each
        // has inside the other are 0.05 apart, so no line is made.
        Line line = Line.Unset, corner = Line.Unset;
        Assert.False(new Model(Scenes.Crossing()).PlanePolyline(Scenes.Rect(new Point3d(0, -5, 0), 10 * X, 10 * Y), Scenes.Rect(new Point3d(9.95, 0, -5), 10.05 * X, 10 * Z),
            Plane.WorldXY, new Plane(Point3d.Origin, Y), ref line, ref corner));
    }

    [Fact]
    public void BeamsGiveLineLineAndQuadBeamCollisionJoints()
    {
        // The y beam sits on the x beam: LineLine is the segment between both axes.
        var touching = new Elements(new List<Element> { BeamX(0, 0, 0, "0"), BeamY(1, 10, "1") });
        Joint ll = Assert.Single(new Model(touching).GetNeighbours(new[] { (int)CollisionType.LineLine }));
        Assert.Equal(CollisionType.LineLine, ll.collisionType);
        Near(new Point3d(0, 0, 0), ll.jointLines[0].From);
        Near(new Point3d(0, 0, 10), ll.jointLines[0].To);

        // Half-lapped beams (z -5..5 and 0..10): a DD tile meshes them and boxes the lap x, y -5..5, z 0..5.
        var lapped = new Elements(new List<Element> { BeamX(0, 0, 0, "0"), BeamY(1, 5, "1") });
        Joint q = Assert.Single(new Model(lapped).GetNeighbours(new List<Tile> { TileModels.DD_QuadBeamCollision() }));
        Assert.Equal(CollisionType.QuadBeamCollision, q.collisionType);
        Assert.Equal(2, q.jointArea.Count);
        var (min, max) = Extent(q.jointArea[0]);
        // The face lies on the y beam's underside; edges across the x beam grow by 25% at both ends.
        Near(new Point3d(-5, -7.5, 0), min); Near(new Point3d(5, 7.5, 0), max);
        // The opposite face: moved across the box (LineBox adds its 0.01 tolerance on both sides).
        Assert.All(q.jointArea[1], p => Assert.Equal(5.02, p.Z, 6));
        Near(new Point3d(0, 0, 0), q.jointLines[0].From);
        Near(new Point3d(0, 0, 5), q.jointLines[0].To);
    }

    [Fact]
    public void ComponentsAreSkippedAndLineLineKeepsTheClosestJointPerComponentPair()
    {
        // Keys sharing the first integer form one component: skipped unless igoreComponents is false.
        Assert.Empty(new Model(Scenes.Corner()).GetNeighbours(new List<Tile> { Named("AB") }));

        // Two x beams cross the y beam (axis gaps 10 and 8). Separate components: both joints;
        // beams 0;0 and 0;1 of one component: only the closer pair survives.
        Elements Beams(string k0, string k1, string k2) => new Elements(new List<Element> { BeamX(0, 0, 0, k0), BeamX(1, 20, 2, k1), BeamY(2, 10, k2) });
        Assert.Equal(2, new Model(Beams("0", "1", "2")).GetNeighbours(new[] { 1 }).Count);
        Joint j = Assert.Single(new Model(Beams("0;0", "0;1", "1;0")).GetNeighbours(new[] { 1 }));
        Assert.Equal(new[] { "0;1", "1;0" }, new[] { j.f0, j.f1 });
        Assert.Equal(0, j.id);
        Assert.Equal(8, j.jointLines[0].Length, 6);
    }

    [Fact]
    public void ExplicitNeighboursLimitTheSearchAndValencesTrimBothJointLines()
    {
        // The corner plus a shorter standing plate at x 90..100 over y 10..40.
        Elements Three()
        {
            Elements e = Scenes.Corner();
            e.Add(Scenes.Plate(2, new Point3d(90, 10, 10), 30 * Y, 100 * Z, 10 * X));
            return e;
        }
        var tiles = new List<Tile> { Named("AB") };

        Assert.Equal(2, new Model(Three()).GetNeighbours(tiles, false).Count);
        Joint only = Assert.Single(new Model(Three()).GetNeighbours(tiles, false, new List<Tuple<int, int>> { Tuple.Create(0, 2) }));
        Assert.Equal("0;2", only.f0);

        // Pairs given both ways give one joint each. Valence 0-1 with 0-2 (fIDs): both lines are cut to the
        // common span y 11.5..38.5 (the shorter line).
        var bothWays = new List<Tuple<int, int>> { Tuple.Create(0, 1), Tuple.Create(1, 0), Tuple.Create(0, 2), Tuple.Create(2, 0) };
        List<Joint> js = new Model(Three()).GetNeighbours(tiles, false, bothWays, new List<List<int>> { new List<int> { 0, 1, 0, 2 } });
        Assert.Equal(2, js.Count);
        foreach (Joint j in js)
        {
            Line l = j.jointLines[0];
            Assert.Equal(27, l.Length, 6);
            Assert.Equal(25, l.PointAt(0.5).Y, 6);
            Assert.Equal(j.f0 == "0;1" ? 5 : 95, l.From.X, 6);
            Plane p = Assert.Single(j.jointLinesPlane);
            Assert.Equal(1, Math.Abs(p.ZAxis.Y), 6);
        }
        Near(js[0].jointLinesPlane[0].Origin, js[1].jointLinesPlane[0].Origin);

        // A square plate set into the notch of a U-shaped one touches it on three sides: three joints for
        // one pair, which a valence on that pair takes in.
        var u = new Polyline { new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(100, 50, 0), new Point3d(60, 50, 0), new Point3d(60, 30, 0),
            new Point3d(40, 30, 0), new Point3d(40, 50, 0), new Point3d(0, 50, 0), new Point3d(0, 0, 0) };
        var notched = new Elements(new List<Element> { new Element(0, Line.Unset, u, new Polyline(u.Select(p => p + 10 * Z)), Plane.Unset, null, "0;0"),
            Scenes.Plate(1, new Point3d(40, 30, 0), 20 * X, 20 * Y, 10 * Z) });
        Assert.Equal(3, new Model(notched).GetNeighbours(tiles, false, null, new List<List<int>> { new List<int> { 0, 1, 0, 1 } }).Count);
    }
}
