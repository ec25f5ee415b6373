using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using RhinoJoint2;
using Xunit;

public class ModelSolveTests
{
    static Element Plate(int id, Polyline a, Polyline b, Line axis = default) => new Element(id, axis == default ? Line.Unset : axis, a, b, Plane.Unset);

    static Polyline Rect(double x, double y, double z, Vector3d u, Vector3d v) => Scenes.Rect(new Point3d(x, y, z), u, v);

    static readonly Vector3d X = Vector3d.XAxis, Y = Vector3d.YAxis, Z = Vector3d.ZAxis;

    // A lies flat (y 0..50, z 0..10), B stands on it (z 0..50, y 40..50); their 45-degree mitred sides meet along x.
    static Elements Miter() => new Elements(new List<Element> {
        Plate(0, Rect(0, 0, 0, 100 * X, 50 * Y), Rect(0, 0, 10, 100 * X, 40 * Y)),
        Plate(1, Rect(0, 50, 0, 100 * X, 50 * Z), Rect(0, 40, 10, 100 * X, 40 * Z)) });

    static Model Solve(Elements elements, params Tile[] tiles)
    {
        Model m = new Model(elements);
        // Scenes' plates share one component key, so components are not ignored.
        m.GetNeighbours(tiles.ToList(), false);
        m.SolveJoints(tiles.ToList());
        return m;
    }

    static Tile Dowels(string name, params double[] p) =>
        new Tile(name, new Cut[0], new Cut[0], -1, p.Concat(new double[10]).Take(10).ToArray());

    static bool Has(Polyline p, double x, double y, double z) => p.Any(q => q.DistanceTo(new Point3d(x, y, z)) < 1e-6);

    static BoundingBox Box(Cut c) => new BoundingBox(c.plines.SelectMany(p => p));

    static double AreaXY(Polyline p) => Scenes.Area(p, q => q.X, q => q.Y);

    static Point3d Centre(Polyline p) => new Point3d(p.Take(p.Count - 1).Average(q => q.X), p.Take(p.Count - 1).Average(q => q.Y), p.Take(p.Count - 1).Average(q => q.Z));

    static void Near(double expected, double actual) => Assert.Equal(expected, actual, 6);

    [Fact]
    public void SideTop_TenonMortise_CutsTenonOnStandingPlateAndMortiseOnFlatOne()
    {
        Model m = Solve(Scenes.Corner(), Scenes.TenonMortise());

        Joint j = Assert.Single(m.joints);
        Assert.Equal(CollisionType.FaceFace, j.collisionType);
        // Joint line y 2.5..47.5 (90% of the seam); the tile keeps a 0.001 margin of it at each end.
        Cut tenon = Assert.Single(m.elements["0;1"].cuts), mortise = Assert.Single(m.elements["0;0"].cuts);
        Assert.Equal(5, tenon.id);
        Assert.Equal(1, mortise.id);
        Assert.False(tenon.CutOrHole);
        Assert.True(mortise.CutOrHole);
        foreach (BoundingBox b in new[] { Box(tenon), Box(mortise) })
        {
            Near(0, b.Min.X); Near(10, b.Max.X);
            Near(2.545, b.Min.Y); Near(47.455, b.Max.Y);
            Near(0, b.Min.Z); Near(10, b.Max.Z);
        }

        // The tenon is merged into B's outline down to A's underside; the mortise becomes a hole in both caps of A.
        m.Merge();
        Polyline b0 = m.elements["0;1"].outlines[0].plines[0];
        Assert.Equal(9, b0.Count);
        Assert.True(Has(b0, 0, 2.545, 0) && Has(b0, 0, 47.455, 0) && Has(b0, 0, 2.545, 10) && Has(b0, 0, 47.455, 10));
        for (int i = 0; i < 2; i++)
        {
            List<Polyline> a = m.elements["0;0"].outlines[i].plines;
            Assert.Equal(2, a.Count);
            Assert.Equal(5, a[0].Count);
            Assert.True(a[1].All(p => Math.Abs(p.Z - 10 * i) < 1e-9));
            Near(44.91 * 10, AreaXY(a[1]));
        }

        // Holes are copies of the cut: moving the merged model moves each hole once, with its cap.
        m.elements.Transform(Transform.Translation(new Vector3d(0, 0, 100)));
        for (int i = 0; i < 2; i++)
            Assert.True(m.elements["0;0"].outlines[i].plines[1].All(p => Math.Abs(p.Z - 100 - 10 * i) < 1e-9));
    }

    [Fact]
    public void SideSide_FingerIn_MergesOneSharedSeamIntoBothOutlines()
    {
        Model m = Solve(Scenes.SideBySide(), TileModels.BB_Finger(1, 6, true, false, 0, 0));

        Assert.Single(m.joints);
        Assert.All(m.elements, e => Assert.Equal(2, e.Value.cuts.Count));
        m.Merge();

        // Six fingers of 40/6 on the seam y 5..45, reaching half the thickness (5) across x = 100.
        double[] ys = Enumerable.Range(0, 7).Select(i => 5 + 40.0 * i / 6).ToArray();
        Polyline[] o = m.elements.Select(e => e.Value.outlines[0].plines[0]).ToArray();
        Func<Polyline, IEnumerable<Tuple<double, double>>> seam = p => p.Where(q => Math.Abs(q.X - 100) > 1e-6 && q.X > 1 && q.X < 199)
            .Select(q => Tuple.Create(Math.Round(q.X, 6), Math.Round(q.Y, 6))).OrderBy(q => q);
        Assert.Equal(12, seam(o[0]).Count());
        Assert.Equal(seam(o[0]), seam(o[1]));
        Assert.All(seam(o[0]), q => Assert.Contains(ys, y => Math.Abs(q.Item2 - y) < 1e-6));
        Assert.True(Has(o[0], 105, ys[0], 0) && Has(o[0], 95, ys[6], 0) && Has(o[1], 105, ys[0], 0) && Has(o[1], 95, ys[6], 0));
        // Three fingers out and three notches in leave each plate's area as it was.
        Assert.All(o, p => Near(5000, AreaXY(p)));
        Assert.All(m.elements, e => Near(5000, AreaXY(e.Value.outlines[1].plines[0])));

        // Merge leaves beams alone.
        m = Solve(Scenes.SideBySide(), TileModels.BB_Finger(1, 6, true, false, 0, 0));
        m.elements["0;0"].beamOrPlate = true;
        m.Merge();
        Assert.Equal(5, m.elements["0;0"].outlines[0].plines[0].Count);
        Assert.NotEqual(5, m.elements["0;1"].outlines[0].plines[0].Count);
    }

    [Fact]
    public void SideSide_OutOfPlane_TakesFingerOutOnly_AndRebuildsFingersFromSpacing()
    {
        // A right-angled mitre: the In tile is for plates in one plane and gives nothing here.
        Model m = Solve(Miter(), TileModels.BB_Finger(1, 6, true, false, 0, 0));
        Assert.All(m.elements, e => Assert.Empty(e.Value.cuts));

        // Out: 6 is made odd, 5 fingers of 16 on the seam 10..90; A stops at B's inner face (y 40)
        // where B reaches A's underside (z 0), and B stops at A's top (z 10) where A reaches y 50.
        m = Solve(Miter(), TileModels.BB_Finger(1, 6, false, false, 0, 0));
        m.Merge();
        Polyline a = m.elements["0"].outlines[0].plines[0], b = m.elements["1"].outlines[0].plines[0];
        double[] xs = { 10, 26, 42, 58, 74, 90 };
        for (int i = 0; i < 5; i++)
        {
            double ya = i % 2 == 0 ? 40 : 50, zb = i % 2 == 0 ? 0 : 10;
            Assert.True(Has(a, xs[i], ya, 0) && Has(a, xs[i + 1], ya, 0), $"A finger {i}");
            Assert.True(Has(b, xs[i], 50, zb) && Has(b, xs[i + 1], 50, zb), $"B finger {i}");
        }

        // tileParameters[9] > 0 rebuilds the tile with 80 / [6] fingers: 80 / 20 = 4, made odd to 3.
        Tile t = TileModels.BB_Finger(1, 6, false, false, 0, 0);
        t.tileParameters[6] = 20;
        t.tileParameters[9] = 1;
        m = Solve(Miter(), t);
        m.Merge();
        a = m.elements["0"].outlines[0].plines[0];
        Assert.True(Has(a, 10, 40, 0) && Has(a, 10 + 80.0 / 3, 40, 0) && Has(a, 10 + 160.0 / 3, 50, 0) && Has(a, 90, 40, 0));
        Assert.False(Has(a, 26, 40, 0));
    }

    [Fact]
    public void CrossLap_AACrossLap_SlotsBothPlatesToMeetHalfway()
    {
        Model m = Solve(Scenes.Crossing(), TileModels.AA_CrossLap());

        Assert.Equal(CollisionType.PlaneFace, Assert.Single(m.joints).collisionType);
        Assert.All(m.elements, x => Assert.Single(x.Value.cuts));
        m.Merge();
        // The slots meet halfway across the crossing (y 25); the tile widens them by half the other plate's thickness (10 -> 15).
        Polyline a = m.elements["0;0"].outlines[0].plines[0], b = m.elements["0;1"].outlines[0].plines[0];
        Assert.Equal(9, a.Count);
        Assert.True(Has(a, 42.5, 50, 0) && Has(a, 42.5, 25, 0) && Has(a, 57.5, 25, 0) && Has(a, 57.5, 50, 0));
        Near(5000 - 15 * 25, AreaXY(a));
        Assert.Equal(9, b.Count);
        Assert.True(Has(b, 45, -25, -2.5) && Has(b, 45, 25, -2.5) && Has(b, 45, 25, 12.5) && Has(b, 45, -25, 12.5));
    }

    [Fact]
    public void FF_ScrewDowels_DrillsThroughBothPlates_UnderItsParameterRules()
    {
        Model solve(params Tile[] t)
        {
            Elements e = Scenes.Corner();
            foreach (var x in e) x.Value.SetMesh();
            return Solve(e, t);
        }
        Func<Model, string, Point3d[]> centres = (m, k) => m.elements[k].cuts.SelectMany(c => c.plines).Select(Centre).OrderBy(p => p.Y).ThenBy(p => p.Z).ToArray();
        Action<Point3d[], Point3d[]> same = (a, b) => Assert.True(a.Length == b.Length && a.Zip(b, (p, q) => p.DistanceTo(q)).All(d => d < 1e-6), string.Join(" ", b));

        // [0] = 2 divides the joint line y 2.5..47.5 in three: drills at y 17.5 and 32.5 on B's mid-plane (x 5),
        // one end on the seam (z 10), the other on the far side of each plate.
        Model m = solve(Dowels("BB_ScrewDowels", 2, 0, 0, 1));
        Assert.All(m.elements, x => Assert.Equal(CutType.Drill, Assert.Single(x.Value.cuts).cutType));
        same(new[] { new Point3d(5, 17.5, 10), new Point3d(5, 17.5, 110), new Point3d(5, 32.5, 10), new Point3d(5, 32.5, 110) }, centres(m, "0;1"));
        same(new[] { new Point3d(5, 17.5, 0), new Point3d(5, 17.5, 10), new Point3d(5, 32.5, 0), new Point3d(5, 32.5, 10) }, centres(m, "0;0"));
        Assert.All(m.elements["0;1"].cuts[0].plines, p => Near(1, Centre(p).DistanceTo(p[0])));
        Assert.Equal(2, m.elements["0;1"].cuts[0].breps.Count);
        // Merge skips drills.
        m.Merge();
        Assert.All(m.elements, x => Assert.Single(x.Value.outlines[0].plines));

        // [7] = 10 makes (int)(45 / 10) = 4 spaces; [0] = -2 drills the male plate only.
        m = solve(Dowels("BB_ScrewDowels", -2, 0, 0, 1, 0, 0, 0, 10));
        Assert.Empty(m.elements["0;0"].cuts);
        same(new[] { 13.75, 13.75, 25, 25, 36.25, 36.25 }.Select((y, i) => new Point3d(5, y, i % 2 == 0 ? 10 : 110)).ToArray(), centres(m, "0;1"));

        // Two ScrewDowels tiles with the same name both drill.
        m = solve(Dowels("BB_ScrewDowels", 2, 0, 0, 1), Dowels("BB_ScrewDowels", 2, 0, 0, 1));
        Assert.All(m.elements, x => Assert.Equal(2, x.Value.cuts.Count));

        // [8] = 1 allows beam-to-beam joints only.
        m = solve(Dowels("BB_ScrewDowels", 2, 0, 0, 1, 0, 0, 0, 0, 1));
        Assert.All(m.elements, x => Assert.Empty(x.Value.cuts));
    }

    [Fact]
    public void QuadBeamCollision_DDTiles_NotchOneBeamAndDowelBoth()
    {
        // Beam 0 along x (z 0..10) and beam 1 along y (z 5..15) overlap in x 45..55, y 0..10, z 5..10.
        Func<Tile, Model> solve = t => Solve(new Elements(new List<Element> {
            Plate(0, Rect(0, 0, 0, 100 * X, 10 * Y), Rect(0, 0, 10, 100 * X, 10 * Y), new Line(new Point3d(0, 5, 5), new Point3d(100, 5, 5))),
            Plate(1, Rect(45, -45, 5, 10 * X, 100 * Y), Rect(45, -45, 15, 10 * X, 100 * Y), new Line(new Point3d(50, -45, 10), new Point3d(50, 55, 10))) }), t);

        Model m = solve(TileModels.DD_QuadBeamCollision());
        Assert.Equal(CollisionType.QuadBeamCollision, Assert.Single(m.joints).collisionType);
        Assert.Empty(m.elements["1"].cuts);
        Cut notch = Assert.Single(m.elements["0"].cuts);
        BoundingBox b = Box(notch);
        // The notch covers the overlap (its 10 across grown by a quarter at each end) from z 5 up through the top.
        Near(45, b.Min.X); Near(55, b.Max.X);
        Near(-2.5, b.Min.Y); Near(12.5, b.Max.Y);
        Near(5, b.Min.Z); Assert.True(b.Max.Z >= 10);
        Assert.Single(notch.breps);

        // Dowels follow the line between the two axes (x 50, y 5): each runs from a beam's far face to its middle.
        Polyline axis = new Polyline { new Point3d(0, -0.5, 0), new Point3d(0, 0.5, 0) };
        Tile d = new Tile("DD_ScrewDowels", new[] { new Cut(-1, new List<Polyline> { axis }, CutType.Drill) }, new[] { new Cut(-1, new List<Polyline> { axis }, CutType.Drill) });
        d.tileParameters[3] = 1;
        m = solve(d);
        Polyline d0 = Assert.Single(Assert.Single(m.elements["0"].cuts).plines), d1 = Assert.Single(Assert.Single(m.elements["1"].cuts).plines);
        Assert.True(Has(d0, 50, 5, 10) && Has(d0, 50, 5, 5));
        Assert.True(Has(d1, 50, 5, 15) && Has(d1, 50, 5, 10));
    }

    [Fact]
    public void SolveJoints_TileRouting_XTilesByKey_JointIndexAndOutlineTileNames()
    {
        // An X tile cuts the first element whose key starts with its id, without any joint.
        Tile x = new Tile("X_Hole", new[] { new Cut(-1, Rect(40, 20, 0, 20 * X, 10 * Y), Rect(40, 20, 10, 20 * X, 10 * Y),
            CutType.Mill, false, false, 0, true, false, true) }, new Cut[0], 0);
        Model m = Solve(Scenes.Corner(), x);
        Assert.Empty(m.joints);
        Assert.Equal(99999, Assert.Single(m.elements["0;0"].cuts).id);
        Assert.Empty(m.elements["0;1"].cuts);
        m.Merge();
        Assert.Equal(2, m.elements["0;0"].outlines[0].plines.Count);
        Assert.True(m.elements["0;0"].outlines[1].plines[1].All(p => p.Z == 10));

        // A tile with idOfGlobalJointList >= 0 goes to that joint only.
        Tile t = TileModels.AB_TenonMortise();
        t.idOfGlobalJointList = 0;
        Assert.Single(Solve(Scenes.Corner(), t).elements["0;1"].cuts);

        // Tile names on either touching outline keep only those tiles.
        foreach (string name in new[] { "AB_TenonMortise", "AB_Other" })
        {
            Elements e = Scenes.Corner();
            e["0;0"].outlines[1].tileNames = new[] { name };
            Assert.Equal(name == "AB_TenonMortise" ? 1 : 0, Solve(e, TileModels.AB_TenonMortise()).elements["0;1"].cuts.Count);
        }
    }
}
