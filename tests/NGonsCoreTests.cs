using System;
using System.Collections.Generic;
using System.Linq;
using NGonsCore;
using NGonsCore.Geometry;
using Rhino.Geometry;
using Xunit;
using ClipType = NGonsCore.Clipper642.ClipType;

// The core geometry the joint search, solving and merging rest on, checked against hand-worked shapes.
public class NGonsCoreTests
{
    // Tilted out of every world axis and away from the origin.
    static readonly Plane Tilt = new Plane(new Point3d(3, -2, 5), new Vector3d(1, 1, 0), new Vector3d(-1, 1, 2));

    static Polyline Rect(Plane pl, double x0, double y0, double x1, double y1) =>
        Scenes.Rect(pl.PointAt(x0, y0), pl.XAxis * (x1 - x0), pl.YAxis * (y1 - y0));

    static Polyline Pts(Plane pl, params double[] xy)
    {
        var p = new Polyline();
        for (int i = 0; i < xy.Length; i += 2) p.Add(pl.PointAt(xy[i], xy[i + 1]));
        p.Add(p[0]);
        return p;
    }

    // Signed area in the plane's frame, counter-clockwise positive.
    static double Area(Polyline p, Plane pl)
    {
        double a = 0;
        for (int i = 0; i < p.Count - 1; i++)
        {
            pl.ClosestParameter(p[i], out double u0, out double v0);
            pl.ClosestParameter(p[i + 1], out double u1, out double v1);
            a += u0 * v1 - u1 * v0;
        }
        return a / 2;
    }

    static void Near(Point3d expected, Point3d actual) => Scenes.Near(expected, actual, 1e-5);

    static void Same(Polyline expected, Polyline actual)
    {
        Assert.Equal(expected.Count, actual.Count);
        for (int i = 0; i < expected.Count; i++) Near(expected[i], actual[i]);
    }

    [Fact]
    public void Boolean_ClipsClosedPolylinesInATiltedPlane_KeepingHoles()
    {
        var a = new List<Polyline> { Rect(Tilt, 0, 0, 10, 10) };
        List<Polyline> Clip(ClipType t, List<Polyline> x, Polyline y, Plane pl) => Polyline3D.Boolean(t, x, new List<Polyline> { y }, pl, 0.001, true, 0.01);

        Polyline b = Rect(Tilt, 5, 5, 15, 15);
        foreach (var (type, area) in new[] { (ClipType.Intersection, 25.0), (ClipType.Union, 175.0), (ClipType.Difference, 75.0) })
        {
            Polyline r = Assert.Single(Clip(type, a, b, Tilt));
            Assert.True(r.IsClosed);
            Assert.All(r, q => Assert.Equal(0, Tilt.DistanceTo(q), 9));
            Assert.Equal(area, Area(r, Tilt), 6);
        }
        // Apart or only sharing an edge: no area, no joint.
        Assert.Empty(Clip(ClipType.Intersection, a, Rect(Tilt, 11, 0, 20, 5), Tilt));
        Assert.Empty(Clip(ClipType.Intersection, a, Rect(Tilt, 10, 0, 20, 5), Tilt));

        // A plate with a hole wound like its outline (even-odd makes it a hole anyway), in the plane
        // with the normal reversed: the outer loop comes back counter-clockwise there, the hole clockwise.
        var flipped = new Plane(Tilt.Origin, Tilt.YAxis, Tilt.XAxis);
        var withHole = new List<Polyline> { a[0], Rect(Tilt, 2, 2, 4, 4) };
        var res = Clip(ClipType.Intersection, withHole, Rect(Tilt, 0, 0, 5, 5), flipped);
        Assert.Equal(new[] { -4.0, 25.0 }, res.Select(p => Math.Round(Area(p, flipped), 6)).OrderBy(x => x));
    }

    [Fact]
    public void InsertClosedPline_AddsTheTenonOrTakesItOut_KeepingStartAndWinding()
    {
        // Merge's call: the shape is the cut's last four points closed; outline 10 x 5, tenon 3 x 3 reaching 2 past its edge.
        Polyline outline = Rect(Tilt, 0, 0, 10, 5), cut = Rect(Tilt, 3, 4, 6, 7);
        var shape = new Polyline(cut.GetRange(cut.Count - 4, 4));
        shape.Close();

        Same(Pts(Tilt, 0, 0, 10, 0, 10, 5, 6, 5, 6, 7, 3, 7, 3, 5, 0, 5),
            PolylineUtil.InsertClosedPlineToClosedPline(shape, cut, outline, outline, true));
        Same(Pts(Tilt, 0, 0, 10, 0, 10, 5, 6, 5, 6, 4, 3, 4, 3, 5, 0, 5),
            PolylineUtil.InsertClosedPlineToClosedPline(shape, cut, outline, outline, false));

        // A clockwise outline stays clockwise and starts where it started.
        Polyline cw = outline.Flip();
        Polyline r = PolylineUtil.InsertClosedPlineToClosedPline(shape, cut, cw, cw, true);
        Assert.Equal(-56, Area(r, Tilt), 6);
        Near(cw[0], r[0]);
    }

    [Fact]
    public void PlaneCrossings_PointsChordsInsideTestsAndLineProximity()
    {
        Polyline o = Scenes.Rect(Point3d.Origin, new Vector3d(10, 0, 0), new Vector3d(0, 4, 0));
        Point3d[] Cross(Polyline p, Point3d at, Vector3d n) => PolylineUtil.PolylinePlane(p, new Plane(at, n));

        Assert.Equal(new[] { new Point3d(3, 0, 0), new Point3d(3, 4, 0) }, Cross(o, new Point3d(3, 0, 0), Vector3d.XAxis));
        // A corner on the plane counts once.
        Assert.Equal(new[] { new Point3d(10, 0, 0), new Point3d(10, 4, 0) }, Cross(o, new Point3d(10, 0, 0), Vector3d.XAxis));
        Point3d[] diag = Cross(o, new Point3d(5, 2, 0), new Vector3d(1, -1, 0));
        Near(new Point3d(3, 0, 0), diag[0]);
        Near(new Point3d(7, 4, 0), diag[1]);

        // The chord joins the two crossings farthest apart; a U crosses y = 5 four times.
        Polyline u = Pts(Plane.WorldXY, 0, 0, 10, 0, 10, 10, 7, 10, 7, 3, 3, 3, 3, 10, 0, 10);
        Line chord = PolylineUtil.PlinePlane(u, new Plane(new Point3d(0, 5, 0), Vector3d.YAxis));
        Assert.Equal(10, chord.Length, 9);
        Assert.Equal(5, chord.From.Y, 9);
        Assert.False(PolylineUtil.PlinePlane(o, new Plane(new Point3d(20, 0, 0), Vector3d.XAxis)).IsValid);

        // Inside test in the polyline's own plane, far from the origin, on a concave L; the band of
        // the tolerance (0.01) around the outline counts as inside.
        var far = new Plane(new Point3d(5000, -3000, 2000), new Vector3d(1, 2, 0), new Vector3d(0, 1, 3));
        Polyline l = Pts(far, 0, 0, 100, 0, 100, 30, 30, 30, 30, 100, 0, 100);
        bool In(double x, double y) => RhinClip.IsPointInside(l, far.PointAt(x, y), 1e10, 0.01);
        Assert.Equal(new[] { false, true, true, true, false }, new[] { In(50, 50), In(20, 50), In(50, 20), In(50, 30.005), In(50, 30.05) });

        // Unbounded lines meet halfway between their closest points; segments are clamped to their ends.
        Near(new Point3d(5, 0, 1), LineUtil.LineLine(new Line(Point3d.Origin, new Point3d(1, 0, 0)), new Line(new Point3d(5, -1, 2), new Point3d(5, 1, 2))));
        var ax = new Line(Point3d.Origin, new Point3d(10, 0, 0));
        double t0 = -1, t1 = -1;
        Line p = LineUtil.LineLineProximity(ax, new Line(new Point3d(5, -1, 2), new Point3d(5, 1, 2)), ref t0, ref t1);
        Near(new Point3d(5, 0, 0), p.From);
        Near(new Point3d(5, 0, 2), p.To);
        Assert.Equal(new[] { 0.5, 0.5 }, new[] { t0, t1 });
        p = LineUtil.LineLineProximity(ax, new Line(new Point3d(12, 1, 0), new Point3d(12, 5, 3)), ref t0, ref t1);
        Near(new Point3d(10, 0, 0), p.From);
        Near(new Point3d(12, 1, 0), p.To);
        Assert.Equal(new[] { 1.0, 0.0 }, new[] { t0, t1 });
        Assert.Equal(Line.Unset, LineUtil.LineLineProximity(ax, new Line(new Point3d(0, 1, 0), new Point3d(5, 1, 0)), ref t0, ref t1));
    }

    [Fact]
    public void JointVolume_RectangleFromPlanes_GrowsAndMovesApart()
    {
        // The sides of a 10 x 4 box cut at z = 1: corner i lies on planes i and i + 1, so edge i lies on plane i + 1.
        var planes = new List<Plane> {
            new Plane(Point3d.Origin, -Vector3d.YAxis), new Plane(new Point3d(10, 0, 0), Vector3d.XAxis),
            new Plane(new Point3d(0, 4, 0), Vector3d.YAxis), new Plane(Point3d.Origin, -Vector3d.XAxis) };
        Polyline a = PolylineUtil.PolylineFromPlanes(new Plane(new Point3d(0, 0, 1), Vector3d.ZAxis), planes, true);
        Same(Pts(Plane.WorldXY, 10, 0, 10, 4, 0, 4, 0, 0).Translate(Vector3d.ZAxis), a);

        // Segment 0 ((10,0)-(10,4)) moved back by 1 at its start and on by 2 at its end, the closing point following.
        Polyline e = a.Extend(0, 1, 2, 0, 0);
        Near(new Point3d(10, -1, 1), e[0]);
        Near(new Point3d(10, 6, 1), e[1]);
        Near(e[0], e[4]);

        // Edges 0 and 2 grow by 0.1 of their length (4) at both ends, edges 1 and 3 by 0.25 of theirs (10);
        // the two rectangles, 2 apart, move apart by 0.5 of that distance.
        Polyline b = a.Translate(2 * Vector3d.ZAxis);
        PolylineUtil.ExtendTwoRectangles(ref a, ref b, new[] { 0.1, 0.25, 0.5 });
        Same(Pts(Plane.WorldXY, 12.5, -0.4, 12.5, 4.4, -2.5, 4.4, -2.5, -0.4).Translate(0.5 * Vector3d.ZAxis), a);
        Same(Pts(Plane.WorldXY, 12.5, -0.4, 12.5, 4.4, -2.5, 4.4, -2.5, -0.4).Translate(3.5 * Vector3d.ZAxis), b);
    }

    // Signed volume of a closed mesh, positive when its faces point outwards.
    static double Volume(Mesh m)
    {
        double v = 0;
        for (int i = 0; i < m.Faces.Count; i++)
            foreach (int[] t in Triangles(m.Faces[i]))
                v += (Vector3d)m.Vertices[t[0]] * Vector3d.CrossProduct((Vector3d)m.Vertices[t[1]], (Vector3d)m.Vertices[t[2]]);
        return v / 6;
    }

    static IEnumerable<int[]> Triangles(MeshFace f) => f.IsQuad ? new[] { new[] { f.A, f.B, f.C }, new[] { f.A, f.C, f.D } } : new[] { new[] { f.A, f.B, f.C } };

    // Every edge is walked once each way: closed, with the faces wound alike and not folded over each other.
    static bool IsClosed(Mesh m)
    {
        var edges = new List<(int, int)>();
        for (int i = 0; i < m.Faces.Count; i++)
        {
            MeshFace f = m.Faces[i];
            int[] v = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
            for (int k = 0; k < v.Length; k++) edges.Add((v[k], v[(k + 1) % v.Length]));
        }
        var count = edges.GroupBy(e => e).ToDictionary(g => g.Key, g => g.Count());
        return count.All(e => e.Value == 1 && count.TryGetValue((e.Key.Item2, e.Key.Item1), out int c) && c == 1);
    }

    [Fact]
    public void LoftPolylineWithHoles_GivesAClosedPlateThatHolesAreOutsideOf()
    {
        // 100 x 50 x 10 with two 10 x 10 holes side by side: the left hole's bridge meets the right one's.
        var up = new Vector3d(0, 0, 10);
        var caps = new List<Polyline> { Rect(Plane.WorldXY, 0, 0, 100, 50), Rect(Plane.WorldXY, 20, 20, 30, 30), Rect(Plane.WorldXY, 60, 20, 70, 30) };
        Mesh m = MeshCreate.LoftPolylineWithHoles(caps, caps.Select(p => p.Translate(up)).ToList(), false);
        Assert.True(IsClosed(m));
        Assert.Equal(48000, Volume(m), 6);
        Assert.Equal(new[] { false, true, false, false }, new[] { new Point3d(25, 25, 5), new Point3d(45, 25, 5), new Point3d(65, 25, 5), new Point3d(45, 25, 15) }
            .Select(q => m.IsPointInside(q, 0.001, true)));

        // Tilted, the hole wound clockwise, the first caps on top: still closed and pointing outwards; flip turns it inside out.
        var top = new List<Polyline> { Rect(Tilt, 0, 0, 10, 10), Rect(Tilt, 3, 3, 7, 7).Flip() };
        var bottom = top.Select(p => p.Translate(-2 * Tilt.ZAxis)).ToList();
        Mesh t = MeshCreate.LoftPolylineWithHoles(top, bottom, false);
        Assert.True(IsClosed(t));
        Assert.Equal(168, Volume(t), 6);
        Assert.False(t.IsPointInside(Tilt.PointAt(5, 5, -1), 0.001, true));
        Assert.True(t.IsPointInside(Tilt.PointAt(1, 5, -1), 0.001, true));
        Assert.Equal(-168, Volume(MeshCreate.LoftPolylineWithHoles(top, bottom, true)), 6);

        // The brep loft of two rectangles 4 apart is the capped 2 x 3 x 4 box.
        Brep box = BrepUtil.Loft(Rect(Plane.WorldXY, 0, 0, 2, 3), Rect(Plane.WorldXY, 0, 0, 2, 3).Translate(4 * Vector3d.ZAxis), true);
        Assert.Equal(6, box.Faces.Count);
        Assert.True(box.IsSolid);
        Assert.Equal(24, box.GetVolume(), 6);
    }

    [Fact]
    public void NeighbourSearch_AlignedBoxesCollideWithinTolerance_AndCoplanarFacesFaceOppositeWays()
    {
        Polyline cap = Rect(Tilt, 0, 0, 10, 10);
        Box aligned = BoundingBoxUtil.GetBoundingBoxAligned(cap.Concat(cap.Translate(2 * Tilt.ZAxis)), Tilt, 0.01);
        Assert.Equal(new[] { -0.01, 10.01, -0.01, 10.01, -0.01, 2.01 },
            new[] { aligned.X.T0, aligned.X.T1, aligned.Y.T0, aligned.Y.T1, aligned.Z.T0, aligned.Z.T1 }.Select(x => Math.Round(x, 9)));

        // A 2-cube and one turned 45 degrees facing it across the diagonal: they touch when 1 + sqrt 2 apart.
        var cube = new Box(Plane.WorldXY, new Interval(0, 2), new Interval(0, 2), new Interval(0, 2));
        var r = new Interval(-1, 1);
        bool FaceToCorner(double d) => BoundingBoxUtil.BoxBoxCollision(cube,
            new Box(new Plane(new Point3d(1 + d / Math.Sqrt(2), 1 + d / Math.Sqrt(2), 1), new Vector3d(1, 1, 0), new Vector3d(-1, 1, 0)), r, r, r), 0.001);
        double touch = 1 + Math.Sqrt(2);
        Assert.Equal(new[] { false, true, true }, new[] { FaceToCorner(touch + 0.1), FaceToCorner(touch - 0.1), FaceToCorner(touch + 0.0005) });
        // Edge to edge: only the axis across both edges separates them.
        var post = new Box(new Plane(Point3d.Origin, new Vector3d(1, 1, 0), new Vector3d(-1, 1, 0)), r, r, new Interval(-5, 5));
        bool EdgeToEdge(double gap) => BoundingBoxUtil.BoxBoxCollision(post,
            new Box(new Plane(new Point3d(2 * Math.Sqrt(2) + gap, 0, 0), new Vector3d(1, 0, 1), Vector3d.YAxis), r, new Interval(-5, 5), r), 0.001);
        Assert.Equal(new[] { false, true, true }, new[] { EdgeToEdge(0.1), EdgeToEdge(-0.1), EdgeToEdge(0.0005) });

        // A plate side lying on another plate's top face, normals opposite (SearchFaceFace's case): flipped
        // asks for opposite normals, so faces pointing the same way are not coplanar then.
        var face = new Plane(new Point3d(0, 0, 10), Vector3d.ZAxis);
        var side = new Plane(new Point3d(5, 25, 10), -Vector3d.ZAxis);
        Assert.True(PlaneUtil.IsCoplanar(face, side, true, 0.001));
        Assert.False(PlaneUtil.IsCoplanar(face, new Plane(new Point3d(40, -3, 10), Vector3d.ZAxis), true, 0.001));
        Assert.False(PlaneUtil.IsCoplanar(face, side, false, 0.001));
        Assert.False(PlaneUtil.IsCoplanar(face, new Plane(new Point3d(5, 25, 10.01), -Vector3d.ZAxis), true, 0.001));
        Assert.False(PlaneUtil.IsCoplanar(face, new Plane(new Point3d(5, 25, 10), new Vector3d(0.1, 0, -1)), true, 0.001));
    }
}
