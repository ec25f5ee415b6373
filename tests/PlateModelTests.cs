using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using RhinoJoint2;
using Xunit;
using static Scenes;

public class PlateModelTests
{
    static PlateModel Solve(Elements elements, Tile searchTile, Tile tile, bool solve = true)
    {
        var m = new PlateModel(elements, Search(elements, searchTile));
        if (!solve) return m;
        m.precomputedTiles.Add("t", tile);
        m.SolveJoints();
        m.Merge();
        return m;
    }

    // Even-odd test in the XY projection.
    static bool Inside(Polyline p, double x, double y)
    {
        bool r = false;
        for (int i = 0, k = p.Count - 2; i < p.Count - 1; k = i++)
            if ((p[i].Y > y) != (p[k].Y > y) && x < p[k].X + (y - p[k].Y) * (p[i].X - p[k].X) / (p[i].Y - p[k].Y)) r = !r;
        return r;
    }

    static Interval Range(IEnumerable<Point3d> pts, Func<Point3d, double> f) => new Interval(pts.Min(f), pts.Max(f));

    static void Near(Interval expected, Interval actual)
    {
        Assert.Equal(expected.T0, actual.T0, 6);
        Assert.Equal(expected.T1, actual.T1, 6);
    }

    [Fact]
    public void CornerTenonMortise_TenonReachesThroughTheFlatPlateAndItsMortiseIsBelow()
    {
        Elements input = Scenes.Corner();
        PlateModel m = Solve(input, TenonMortise(), TenonMortise());

        Joint j = Assert.Single(m.plateJoints);
        Assert.Equal(CollisionType.FaceFace, j.collisionType);
        Assert.Equal("0;1", j.f0);
        Element standing = m.plates["0;1"], flat = m.plates["0;0"];
        Assert.All(input, kp => Assert.Empty(kp.Value.cuts));
        Cut male = Assert.Single(standing.cuts), female = Assert.Single(flat.cuts);
        Assert.True(male.id == j.e0 && !male.CutOrHole && female.id == j.e1 && female.CutOrHole);

        // The standing plate's face outlines take in the tenon: down from z = 10 through the flat plate to z = 0,
        // along the middle third of the 50 long joint (a third trimmed at each end for one tenon).
        for (int i = 0; i < 2; i++)
        {
            Polyline o = standing.outlines[i].plines[0];
            Assert.Equal(9, o.Count);
            List<Point3d> tenon = o.Where(p => p.Z < 10 - 1e-6).ToList();
            Assert.Equal(2, tenon.Count);
            Assert.All(tenon, p => Assert.Equal(0, p.Z, 6));
            Assert.All(o, p => Assert.Equal(i == 0 ? 0 : 10, p.X, 6));
            Interval y = Range(tenon, p => p.Y);
            Assert.Equal(50 / 3.0, y.T0, 1);
            Assert.Equal(100 / 3.0, y.T1, 1);
        }

        // The flat plate keeps its outline and gets the mortise on each face exactly under the tenon.
        Interval tenonY = Range(standing.outlines[0].plines[0].Where(p => p.Z < 1), p => p.Y);
        for (int i = 0; i < 2; i++)
        {
            Assert.Equal(5, flat.outlines[i].plines[0].Count);
            Polyline hole = flat.outlines[i].plines[1];
            Assert.All(hole, p => Assert.Equal(i * 10, p.Z, 6));
            Near(new Interval(0, 10), Range(hole, p => p.X));
            Near(tenonY, Range(hole, p => p.Y));
        }

        // With the flat plate a beam, the joint line y 0..50 loses only 1% at each end (less the tile's margin).
        Elements onBeam = Scenes.Corner();
        onBeam["0;0"].beamOrPlate = true;
        Polyline b0 = Solve(onBeam, TenonMortise(), TenonMortise()).plates["0;1"].outlines[0].plines[0];
        Near(new Interval(0.549, 49.451), Range(b0.Where(p => p.Z < 10 - 1e-6), p => p.Y));
    }

    [Fact]
    public void SpacingRebuildsTheTenonTileAndATileForOneJointReachesIt()
    {
        // Spacing 20 on the 50 long joint: ceil(50 / 20) = 3 tenons, each with its mortise.
        Tile tile = TenonMortise();
        tile.tileParameters[6] = 20;
        tile.idOfGlobalJointList = 0;
        PlateModel m = Solve(Scenes.Corner(), tile, tile);
        Assert.Single(m.plateJoints[0].tiles);

        Polyline o = m.plates["0;1"].outlines[0].plines[0];
        Assert.Equal(5 + 3 * 4, o.Count);
        List<Polyline> holes = m.plates["0;0"].outlines[0].plines.Skip(1).ToList();
        Assert.Equal(3, holes.Count);
        List<double> tenonYs = o.Where(p => p.Z < 1).Select(p => p.Y).OrderBy(y => y).ToList();
        List<double> holeYs = holes.SelectMany(h => new[] { Range(h, p => p.Y).T0, Range(h, p => p.Y).T1 }).OrderBy(y => y).ToList();
        Assert.Equal(6, tenonYs.Count);
        for (int i = 0; i < 6; i++) Assert.Equal(tenonYs[i], holeYs[i], 6);
        Assert.True(tenonYs[2] - tenonYs[1] > 10);
    }

    [Fact]
    public void SideBySideFingers_InterlockWithoutGapOrOverlap()
    {
        Tile finger = TileModels.BB_Finger(1, 6, true, false, 0, 0);
        PlateModel m = Solve(Scenes.SideBySide(), finger, finger);

        Joint j = Assert.Single(m.plateJoints);
        Assert.Equal(new[] { OutlineType.B0, OutlineType.B0 }, j.types);
        Polyline a = m.plates[j.f0].outlines[0].plines[0], b = m.plates[j.f1].outlines[0].plines[0];
        Assert.NotEmpty(m.plates[j.f0].cuts);
        Assert.NotEmpty(m.plates[j.f1].cuts);
        Assert.True(a.Count > 5 && b.Count > 5);
        Assert.Equal(a.Count, m.plates[j.f0].outlines[1].plines[0].Count);

        // Across the seam band (x 95..105, the joint line 5..45 less 10% at each end) every point belongs to
        // exactly one plate, and each plate reaches into the other's half.
        bool aOver = false, bOver = false;
        for (double y = 5.5; y < 45; y += 1)
            foreach (double x in new[] { 96.0, 99.0, 101.0, 104.0 })
            {
                bool inA = Inside(a, x, y), inB = Inside(b, x, y);
                Assert.True(inA != inB, $"({x}, {y}) in A {inA}, in B {inB}");
                aOver |= inA && x > 100;
                bOver |= inB && x < 100;
            }
        Assert.True(aOver && bOver);
        Assert.True(Inside(a, 99, 2) && Inside(b, 101, 48));

        // The same seam given as two joint areas: a joint line for each area.
        Elements side = Scenes.SideBySide();
        Joints split = Search(side, finger);
        split[0].jointArea = new List<Polyline> { Scenes.Rect(new Point3d(100, 0, 0), new Vector3d(0, 25, 0), new Vector3d(0, 0, 10)),
            Scenes.Rect(new Point3d(100, 25, 0), new Vector3d(0, 25, 0), new Vector3d(0, 0, 10)) };
        var two = new PlateModel(side, split);
        two.precomputedTiles.Add("t", finger);
        two.SolveJoints();
        Assert.Equal(2, two.plateJoints[0].jointLines.Count);
    }

    [Fact]
    public void CrossingPlates_HalfLapOnlyForTheTileNamedHalfLap()
    {
        Tile lap = TileModels.AA_CrossLap();
        lap.name = "HalfLap";
        PlateModel m = Solve(Scenes.Crossing(), TileModels.AA_CrossLap(), lap);

        Joint j = Assert.Single(m.plateJoints);
        Assert.Equal(CollisionType.PlaneFace, j.collisionType);
        Assert.True(j.e0 == -1 && j.e1 == -1);

        // The flat A is slotted from its edge y = 50 to mid-width, the standing B from the other side up to the
        // same line; each slot is 1.5 times the other plate's thickness (the tile's default widening).
        Polyline a = m.plates["0;0"].outlines[0].plines[0], b = m.plates["0;1"].outlines[0].plines[0];
        Assert.Equal(9, a.Count);
        Assert.Equal(9, b.Count);
        List<Point3d> slotA = a.Where(p => p.X > 40 && p.X < 60).ToList(), slotB = b.Where(p => p.Z > -10 && p.Z < 20).ToList();
        Near(new Interval(42.5, 57.5), Range(slotA, p => p.X));
        Near(new Interval(25, 50), Range(slotA, p => p.Y));
        Near(new Interval(-2.5, 12.5), Range(slotB, p => p.Z));
        Assert.Equal(25, Range(slotB, p => p.Y).T1, 6);

        PlateModel other = Solve(Scenes.Crossing(), TileModels.AA_CrossLap(), TileModels.AA_CrossLap());
        Assert.All(other.plates, kp => Assert.Empty(kp.Value.cuts));
    }

    [Fact]
    public void DuplicateIsIndependentAndTransformCommutesWithSolveAndMerge()
    {
        PlateModel m = Solve(Scenes.Corner(), TenonMortise(), null, false);
        PlateModel d = m.Duplicate();
        m.precomputedTiles.Add("t", TenonMortise());
        m.SolveJoints();
        m.Merge();
        Assert.Empty(d.precomputedTiles);
        Assert.All(d.plates, kp => Assert.Empty(kp.Value.cuts));

        Transform xf = Transform.Translation(new Vector3d(7, -3, 20)) * Transform.Rotation(0.7, new Vector3d(1, 2, 3), Point3d.Origin);
        d.Transform(xf);
        d.precomputedTiles.Add("t", TenonMortise());
        d.SolveJoints();
        d.Merge();
        m.Transform(xf);

        foreach (string k in new[] { "0;0", "0;1" })
            for (int i = 0; i < 2; i++)
            {
                List<Polyline> pm = m.plates[k].outlines[i].plines, pd = d.plates[k].outlines[i].plines;
                Assert.Equal(pm.Count, pd.Count);
                for (int q = 0; q < pm.Count; q++)
                {
                    Assert.Equal(pm[q].Count, pd[q].Count);
                    for (int n = 0; n < pm[q].Count; n++) Assert.True(pm[q][n].DistanceTo(pd[q][n]) < 1e-6, $"{k} outline {i}.{q} point {n}");
                }
            }
        Assert.Equal(m.plateJoints[0].jointArea[0].Count, d.plateJoints[0].jointArea[0].Count);
        Assert.True(m.plateJoints[0].jointArea[0][0].DistanceTo(d.plateJoints[0].jointArea[0][0]) < 1e-6);
    }
    [Fact]
    public void MitredCornerFingers_InterlockWhicheverWayTheStandingPlatesFacesRun()
    {
        // A lies flat (z 0..10), B stands at its end (x 90..100); their 45-degree ends meet on x + z = 100.
        // Swapping B's caps swaps its faces, which sends SmallSmall through its other plane order.
        Vector3d x = new Vector3d(100, 0, 0), y = new Vector3d(0, 50, 0), z = new Vector3d(0, 0, 100), t = new Vector3d(-10, 0, 10);
        foreach (bool swap in new[] { false, true })
        {
            Element standing = swap ? Scenes.Plate(1, new Point3d(90, 0, 10), y, z, -t) : Scenes.Plate(1, new Point3d(100, 0, 0), y, z, t);
            Tile finger = TileModels.BB_Finger(1, 6, false, false, 0, 0);
            PlateModel m = Solve(new Elements(new List<Element> { Scenes.Plate(0, Point3d.Origin, x, y, t), standing }), finger, finger);
            Assert.Single(m.plateJoints);

            // 6 is made odd: five fingers of 8 on the joint line y 5..45. Across the corner square (x 90..100,
            // z 0..10) each point belongs to exactly one plate, alike on both faces of each, and the owner
            // changes from finger to finger.
            Polyline[] a = m.plates["0;0"].outlines.Take(2).Select(o => o.plines[0]).ToArray();
            Polyline[] b = m.plates["0;1"].outlines.Take(2).Select(o => new Polyline(o.plines[0].Select(p => new Point3d(p.Y, p.Z, 0)))).ToArray();
            bool[] owner = new bool[5];
            for (double v = 5.5; v < 45; v += 1)
                foreach (double u in new[] { 91.0, 99.0 })
                    foreach (double w in new[] { 1.0, 9.0 })
                    {
                        bool inA = Inside(a[0], u, v), inB = Inside(b[0], v, w);
                        Assert.True(inA == Inside(a[1], u, v) && inB == Inside(b[1], v, w) && inA != inB, $"{swap}: ({u}, {v}, {w}) in A {inA}, in B {inB}");
                        int k = (int)((v - 5) / 8);
                        if (v - 5 - 8 * k < 1) owner[k] = inA;
                        Assert.Equal(owner[k], inA);
                    }
            for (int k = 0; k < 4; k++) Assert.NotEqual(owner[k], owner[k + 1]);
        }
    }
}
