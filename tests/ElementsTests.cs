using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.Geometry;
using RhinoJoint2;
using Xunit;
using static Scenes;

[Collection("Console")]
public class ElementsTests
{
    [Fact]
    public void ElementHasCapsSidesCentreAndBoxes()
    {
        Elements els = Scenes.Corner();
        Element b = els["0;1"]; // x 0..10, y 0..50, z 10..110, caps at x = 0 and x = 10
        Assert.Same(b, els[1]);
        Assert.Equal(new[] { OutlineType.A0, OutlineType.A0, OutlineType.B0, OutlineType.B0, OutlineType.B0, OutlineType.B0 }, b.outlines.Select(o => o.name).ToArray());
        Near(b.outlines[0].plane.ZAxis, -Vector3d.XAxis);
        Near(b.outlines[1].plane.ZAxis, Vector3d.XAxis);
        Point3d c = b.outlinesCenter.plane.Origin;
        Near(c, new Point3d(5, 25, 60));
        Assert.All(b.outlinesCenter.plines[0], p => Assert.Equal(5, p.X, 9));
        // One closed quad per cap segment, lying on its face of the box, facing outwards.
        var sides = b.outlines.Skip(2).ToList();
        Assert.Equal(new[] { new Point3d(5, 0, 60), new Point3d(5, 25, 110), new Point3d(5, 50, 60), new Point3d(5, 25, 10) }, sides.Select(o => o.plane.Origin));
        foreach (Outline s in sides)
        {
            Assert.True(s.plines[0].IsClosed);
            Assert.All(s.plines[0], p => Assert.True(Math.Abs(s.plane.DistanceTo(p)) < 1e-9));
            Vector3d n = s.plane.Origin - c;
            n.Unitize();
            Near(s.plane.ZAxis, n);
        }
        Assert.Equal(10, b.w, 9);
        Near(b.bbox.Min, new Point3d(-0.01, -0.01, 9.99));
        Near(b.bbox.Max, new Point3d(10.01, 50.01, 110.01));
        Assert.Equal(new[] { 10.02, 50.02, 100.02 }, new[] { b.bboxAligned.X.Length, b.bboxAligned.Y.Length, b.bboxAligned.Z.Length }.Select(x => Math.Round(x, 6)).OrderBy(x => x));
        Assert.Equal(4, b.ev.Count(v => v == Vector3d.Unset));

        // With an axis line the depth is measured at its ends, and GetPlane walks along it.
        Polyline r0 = Scenes.Rect(Point3d.Origin, new Vector3d(100, 0, 0), new Vector3d(0, 50, 0));
        var beam = new Element(7, new Line(new Point3d(0, 25, 5), new Point3d(100, 25, 5)), r0, Scenes.Rect(new Point3d(0, 0, 10), new Vector3d(100, 0, 0), new Vector3d(0, 50, 0)), Plane.Unset);
        Assert.Equal(10, beam.w, 9);
        Plane pl = beam.GetPlane(0.25);
        Near(pl.Origin, new Point3d(25, 25, 5));
        Near(pl.XAxis, Vector3d.YAxis);
        Near(pl.YAxis, -Vector3d.ZAxis);
        Assert.Equal(Plane.Unset, b.GetPlane(0.5));
        // The sides the axis runs through (x = 0 and x = 100) are B0, the sides along it A1.
        Assert.All(beam.outlines.Skip(2), o => Assert.Equal(Math.Abs(o.plane.Origin.X - 50) > 49 ? OutlineType.B0 : OutlineType.A1, o.name));

        // The integer indexer sets the element stored at that index.
        els[1] = beam;
        Assert.Same(beam, els["0;1"]);
    }

    [Fact]
    public void DirectionsMeshDuplicateAndTransform()
    {
        Elements els = Scenes.SideBySide(); // touching sides: outline 4 of "0;0" and outline 2 of "0;1"
        els.GetEdgeDirections(new List<Line> {
            new Line(new Point3d(100, 25, 0), new Point3d(110, 30, 3)),  // starts on both bottom caps, on the touching sides
            new Line(new Point3d(100, 25, 5), new Point3d(110, 25, 5)) }); // on the sides but off the caps: skipped
        Near(els[0].ev[2], new Vector3d(10, 5, 0)); // flattened onto the cap
        Near(els[1].ev[0], new Vector3d(10, 5, 0));
        Assert.Equal(6, els.SelectMany(e => e.Value.ev).Count(v => v == Vector3d.Unset));

        // A line on a cap sets every side of that element, each turned away from the centre.
        els.GetElementDirections(new List<Line> { new Line(new Point3d(150, 25, 10), new Point3d(150, 35, 10)) });
        Assert.Equal(new[] { new Vector3d(0, 10, 0), new Vector3d(0, 10, 0), new Vector3d(0, 10, 0), new Vector3d(0, -10, 0) }, els[1].ev);
        Near(els[0].ev[2], new Vector3d(10, 5, 0));

        Mesh m = els[0].GetMesh();
        Assert.Equal(8, m.Vertices.Count);
        Assert.True(m.IsPointInside(new Point3d(50, 25, 5), 0.001, true));
        Assert.False(m.IsPointInside(new Point3d(150, 25, 5), 0.001, true));

        els[0].SetMesh();
        Elements dup = els.Duplicate();
        els.Transform(Transform.Rotation(Math.PI / 2, Vector3d.ZAxis, Point3d.Origin)); // (x, y) -> (-y, x)
        Element a = els["0;0"];
        Near(a.outlines[4].plane.Origin, new Point3d(-25, 100, 5));
        Near(a.outlinesCenter.plane.Origin, new Point3d(-25, 50, 5));
        Near(a.ev[2], new Vector3d(-5, 10, 0));
        Assert.Equal(Vector3d.Unset, a.ev[0]);
        Assert.True(a.bbox.Contains(new Point3d(-25, 50, 5)) && !a.bbox.Contains(new Point3d(50, 25, 5)));
        Assert.True(a.mesh.IsPointInside(new Point3d(-25, 50, 5), 0.001, true));
        // The copy stays where it was.
        Near(dup["0;0"].outlines[4].plane.Origin, new Point3d(100, 25, 5));
        Near(dup["0;0"].ev[2], new Vector3d(10, 5, 0));
        Assert.True(dup["0;0"].mesh.IsPointInside(new Point3d(50, 25, 5), 0.001, true));
    }

    [Fact]
    public void MergeRekeysAndPartitionGroupsByKey()
    {
        List<Elements> parts = new List<Elements> { Scenes.Corner(), Scenes.SideBySide() };
        List<Elements> merged = parts.MergeElements();
        Assert.Equal(new[] { "0;0", "0;1", "1;0", "1;1" }, merged.SelectMany(es => es.Select(e => e.Key)));
        Assert.Equal(new[] { 0, 1, 2, 3 }, merged.SelectMany(es => es.Select(e => e.Value.fID)));
        Near(merged[1]["1;1"].outlines[0].plane.Origin, new Point3d(150, 25, 0));
        Assert.Equal("0;1", parts[1][1].key); // the inputs keep their keys

        // Keys sort part by part as numbers, and Partition groups runs of equal parts at a level.
        var all = new Elements(merged.SelectMany(es => es.GetList()).Reverse().ToList());
        all.Add(Scenes.Plate(10, Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis));
        all.Add(Scenes.Plate(9, Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis));
        Assert.Equal(new[] { "0;0", "0;1", "0;9", "0;10", "1;0", "1;1" }, all.Select(e => e.Key));
        Assert.Equal(new[] { 0, 10 }, all[3].KeyToIntArray());
        Assert.Equal(new[] { 4, 2 }, all.Partition(0).Select(es => es.Count()));
        // Each group takes the reference geometry of its key value once.
        all.r.Add(new Line(Point3d.Origin, new Point3d(1, 0, 0)).ToNurbsCurve());
        all.r.Add(new Line(Point3d.Origin, new Point3d(0, 1, 0)).ToNurbsCurve());
        Assert.Equal(new[] { 1, 1 }, all.Partition(0).Select(es => es.r.Count));
        Assert.Equal(new[] { 1, 1, 1, 1, 1, 1 }, all.Partition(1).Select(es => es.Count()));
    }

    [Fact]
    public void ModelDuplicateAndTransformCarryJoints()
    {
        Elements els = Scenes.Corner();
        // B's bottom side (outline 5) lies on A's top cap (outline 1), as a FaceFace joint records it.
        var area = new List<Polyline> { Scenes.Rect(new Point3d(0, 0, 10), new Vector3d(10, 0, 0), new Vector3d(0, 50, 0)) };
        var joint = new Joint(3, "0;0", "0;1", 1, 5, 0.5, 2.0, area, new List<Line> { new Line(new Point3d(5, 2.5, 10), new Point3d(5, 47.5, 10)) },
            new[] { OutlineType.A0, OutlineType.B0 }, CollisionType.FaceFace);
        joint.jointVolume.Add(Scenes.Rect(new Point3d(0, 0, 5), new Vector3d(10, 0, 0), new Vector3d(0, 50, 0)));
        joint.jointLinesPlane.Add(new Plane(new Point3d(5, 25, 10), Vector3d.ZAxis));
        var model = new Model(els, new List<Joint> { joint });

        Model copy = model.Duplicate();
        model.Transform(Transform.Translation(new Vector3d(0, 0, 100)));
        Joint j = model.joints[0];
        Near(j.jointLines[0].From, new Point3d(5, 2.5, 110));
        Near(j.jointArea[0][0], new Point3d(0, 0, 110));
        Near(j.jointVolume[0][0], new Point3d(0, 0, 105));
        Near(j.jointLinesPlane[0].Origin, new Point3d(5, 25, 110));
        Near(model.elements["0;1"].outlines[5].plane.Origin, new Point3d(5, 25, 110));

        Joint c = copy.joints[0];
        Assert.Equal(("0;1", "0;0", 5, 1, 2.0, 0.5, 0), (c.f0, c.f1, c.e0, c.e1, c.t0, c.t1, c.id));
        Near(c.jointLines[0].From, new Point3d(5, 2.5, 10));
        Near(c.jointVolume[0][0], new Point3d(0, 0, 5));
        Near(copy.elements["0;1"].outlines[5].plane.Origin, new Point3d(5, 25, 10));
        Near(joint.jointLines[0].From, new Point3d(5, 2.5, 10)); // the caller's joint is not moved
        Near(els["0;1"].outlines[5].plane.Origin, new Point3d(5, 25, 10));

        // A joint between two caps (no B0) keeps its pair order in the copy.
        var caps = new Joint(0, "0;0", "0;1", 1, 0, area, new List<Line>(), new[] { OutlineType.A0, OutlineType.A0 }, CollisionType.FaceFace);
        Joint cc = caps.Duplicate();
        Assert.Equal((caps.f0, caps.f1, caps.e0, caps.e1), (cc.f0, cc.f1, cc.e0, cc.e1));
    }

    [Fact]
    public void JointsDropNegativeIdsAndDebugLogWrites()
    {
        Joint J(int id) => new Joint(id, "0;0", "0;1", 4, 2, new List<Polyline>(), new List<Line> { new Line(Point3d.Origin, new Point3d(1, 0, 0)) },
            new[] { OutlineType.B0, OutlineType.B0 }, CollisionType.FaceFace);
        var list = new List<Joint> { J(3), J(-1), J(7) };
        Assert.Equal(new[] { 0, 1 }, JointUil.Duplicate(list).Select(j => j.id));
        var joints = new Joints { J(3), J(-1), J(7) };
        Joints dj = joints.Duplicate();
        Assert.Equal(new[] { 0, 1 }, dj.Select(j => j.id));
        joints.Transform(Transform.Translation(new Vector3d(0, 5, 0)));
        Near(joints[2].jointLines[0].To, new Point3d(1, 5, 0));
        Near(dj[1].jointLines[0].To, new Point3d(1, 0, 0));

        TextWriter old = Console.Out;
        var sw = new StringWriter();
        Console.SetOut(sw);
        try { Debug.Log("joints ", false); Debug.Log(dj.Count); }
        finally { Console.SetOut(old); }
        Assert.Contains("joints 2" + Environment.NewLine, sw.ToString());
    }
}
