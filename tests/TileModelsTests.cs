using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using NGonsCore;
using RhinoJoint2;
using Xunit;

public class TileModelsTests
{
    // Joint volume: a is the y = 0 face (Box 0, 1, 5, 4) and b the y = 10 face (Box 3, 2, 6, 7) of
    // x 0..20, z 0..4, so box point (x, y, z) lands on (10 + 20x, 5 + 10y, 2 + 4z).
    static Polyline Rect(double y) => Scenes.Rect(new Point3d(0, y, 0), new Vector3d(20, 0, 0), new Vector3d(0, 0, 4));
    static List<Polyline> Vol => new List<Polyline> { Rect(0), Rect(10) };
    static Point3d OnVol(Point3d p) => new Point3d(10 + 20 * p.X, 5 + 10 * p.Y, 2 + 4 * p.Z);
    static IEnumerable<Point3d> Points(Tile t) => t.M.Concat(t.F).SelectMany(c => c.plines).SelectMany(p => p);
    static Polyline Quad(params double[] c) => new Polyline(Enumerable.Range(0, 5).Select(i => new Point3d(c[i % 4 * 3], c[i % 4 * 3 + 1], c[i % 4 * 3 + 2])));
    // A BB_Surface tile whose saved parameters are those of BB_Surface(0, 1, 0.5, 1, 0, 2).
    static Tile Saved() => new Tile("BB_Surface", new Cut[0], new Cut[0], -1, new double[] { 0, 1, 0.5, 1, 0, 2, 0, 0, 0, 0 });

    [Fact]
    public void EveryFactoryMakesItsCutsAndVolumesAndTheyMapIntoTheJointVolume()
    {
        // margin: how far the factory's cuts and volumes reach from the box centre, read from its code.
        var cases = new (Tile tile, string name, int m, int f, int mVol, int fVol, double margin)[]
        {
            (TileModels.BB_Key(1), "BB_Butterfy", 1, 1, 1, 1, 0.5),
            (TileModels.BB_Surface(0, 1), "BB_Surface", 1, 1, 1, 1, 1.1),   // height 1 + p1 = 2, times tileScale 1.1
            (TileModels.DD_QuadBeamCollision(), "DD_QuadBeamCollision", 1, 0, 1, 0, 0.5),
            (TileModels.AB_TenonMortiseDovetailSaw(0.2, 0.4, 0.4, 0.3, 0.05, 0.3, 0.1), "AB_TenonMortiseDovetail", 5, 3, 1, 1, 0.8), // saw cuts overrun
            (TileModels.AB_TenonMortiseInset(0.2, 0.3, 0.2, 0.5), "AB_TenonMortiseInset", 6, 2, 1, 1, 0.6), // cuts extended by 0.1
            (TileModels.AB_TenonMortiseInsetSaw(0.2, 0.3, 0.2, 0.5), "AB_TenonMortiseInsetSaw", 5, 2, 1, 1, 0.6),
            (TileModels.BB_Scarf(1), "BB_ScarfRaw", 3, 3, 1, 1, 0.75),      // scaled 1.5 in z
            (TileModels.AB_TenonMortise(1, 0, 1, 0.2, 0.2), "AB_TenonMortise", 4, 5, 1, 1, 0.9), // floor plate 0.4 past the faces
            (TileModels.AA_CrossLap(0.2, 1), "AA_CrossLap", 5, 5, 3, 3, 0.825), // notch grown to 1.5, times tileScale 1.1
            (TileModels.BB_Finger(1, 6, true, false, 0, 0), "BB_Finger_In", 2, 2, 1, 1, 1), // regions reach x = ±1
            (TileModels.RebuildTile(Saved()), "BB_Surface", 1, 1, 1, 1, 2),   // tileScale p[5] = 2
        };
        foreach (var c in cases)
        {
            Tile t = c.tile;
            Assert.Equal((c.name, c.m, c.f, c.mVol, c.fVol), (t.name, t.M.Length, t.F.Length, t.MVol.Length, t.FVol.Length));
            Assert.All(t.MVol.Concat(t.FVol), b => Assert.True(b.Faces.Count >= 4));
            Tile local = t.Duplicate();
            Point3d[] lp = Points(local).ToArray();
            Brep[] lv = local.MVol.Concat(local.FVol).ToArray();
            var reach = lp.Concat(lv.SelectMany(b => new[] { b.GetBoundingBox(true).Min, b.GetBoundingBox(true).Max }));
            Assert.InRange(reach.Max(p => Math.Max(Math.Abs(p.X), Math.Max(Math.Abs(p.Y), Math.Abs(p.Z)))), c.margin - 1e-6, c.margin + 1e-6);

            t.TransformChangeBasis(Vol, 1);
            BoundingBox allowed = new BoundingBox(OnVol(new Point3d(-c.margin, -c.margin, -c.margin)), OnVol(new Point3d(c.margin, c.margin, c.margin)));
            allowed.Inflate(1e-6);
            Point3d[] gp = Points(t).ToArray();
            for (int i = 0; i < gp.Length; i++)
            {
                Assert.True(allowed.Contains(gp[i]), c.name + " " + gp[i]);
                Assert.True(gp[i].DistanceTo(OnVol(lp[i])) < 1e-9, c.name);
            }
            Brep[] gv = t.MVol.Concat(t.FVol).ToArray();
            for (int i = 0; i < gv.Length; i++)
            {
                BoundingBox lb = lv[i].GetBoundingBox(true), gb = gv[i].GetBoundingBox(true);
                Assert.True(gb.Min.DistanceTo(OnVol(lb.Min)) < 1e-9 && gb.Max.DistanceTo(OnVol(lb.Max)) < 1e-9, c.name);
            }
        }
    }

    [Fact]
    public void ChangeBasisPutsBoxCornersOnTheVolumeCornersAndMapsBack()
    {
        // A skewed volume: Box i goes to a0, a1, b1, b0, a3, a2, b2, b3.
        var skew = new List<Polyline> { Quad(0, 0, 0, 4, 0, 0, 5, 1, 3, 0, 0, 2), Quad(1, 6, 0, 6, 5, 1, 5, 7, 4, 0, 6, 3) };
        Point3d[] expected = { skew[0][0], skew[0][1], skew[1][1], skew[1][0], skew[0][3], skew[0][2], skew[1][2], skew[1][3] };
        Tile box = new Tile("box", new[] { new Cut(-1, new List<Polyline> { new Polyline(TileModels.Box) }) }, new Cut[0]);
        Tile edge = box.Duplicate();
        box.TransformChangeBasis(skew, fromLocalToGlobal: 1);
        edge.TransformChangeBasis(skew, TileModels.Align.Edge);
        for (int i = 0; i < 8; i++)
        {
            Assert.True(box.M[0][0][i].DistanceTo(expected[i]) < 1e-9);
            Assert.True(edge.M[0][0][i].DistanceTo(expected[i]) < 1e-9);
        }
        // A midpoint follows the trilinear blend, so back from the skewed volume gives the box again.
        Tile dd = TileModels.DD_QuadBeamCollision();
        dd.M[0].plines.Add(new Polyline { new Point3d(0.1, -0.2, 0.3) });
        Point3d[] before = Points(dd).ToArray();
        dd.TransformChangeBasis(skew, 1);
        dd.TransformChangeBasis(skew, 0);
        Assert.All(Points(dd).Zip(before, (p, q) => p.DistanceTo(q)), d => Assert.True(d < 1e-9));
        Assert.Equal(1, dd.MVol[0].GetVolume(), 9);
        Assert.Equal(0.5, dd.MVol[0].GetBoundingBox(true).Max.Z, 9);

        // On a parallelepiped the volume is mapped with the cut: same box, volume |det| = 20 * 10 * 4.
        var slanted = new List<Polyline> { Rect(0), Rect(10).Translate(new Vector3d(3, 0, 1)) };
        Tile p = TileModels.DD_QuadBeamCollision();
        p.TransformChangeBasis(slanted, 1);
        BoundingBox cutBox = new BoundingBox(Points(p)), volBox = p.MVol[0].GetBoundingBox(true);
        Assert.True(cutBox.Min.DistanceTo(volBox.Min) < 1e-9 && cutBox.Max.DistanceTo(volBox.Max) < 1e-9);
        Assert.Equal(800, p.MVol[0].GetVolume(), 6);
    }

    [Fact]
    public void GetCutsCarryTheIdAndVolumesAndTransformMovesSharedVolumesOnce()
    {
        Tile t = TileModels.BB_Key(0);
        Assert.Same(t.MVol[0], t.FVol[0]);
        t.Transform(Transform.Translation(new Vector3d(1, 0, 0)));
        Assert.Equal(0.5, t.MVol[0].GetBoundingBox(true).Min.X, 9);
        Assert.Equal(0.5, t.M[0][0][0].X, 9);

        Cut[] male = t.GetMaleCut(7), female = t.GetFemaleCut(8);
        Assert.Equal((7, 8, 1, 1), (male[0].id, female[0].id, male[0].breps.Count, female[0].breps.Count));
        Assert.NotSame(t.MVol[0], male[0].breps[0]);
        male[0].Transform(Transform.Translation(new Vector3d(0, 0, 5)));
        Assert.Equal((-1, -0.5, 0), (t.M[0].id, t.M[0][0][0].Z, t.M[0].breps.Count));

        Tile dd = TileModels.DD_QuadBeamCollision();
        Assert.Empty(dd.GetFemaleCut(3));
        Assert.Equal(3, dd.ChangeMaleID(3)[0].id);
        Assert.Equal(3, dd.M[0].id);

        Tile copy = dd.Duplicate();
        copy.Transform(Transform.Translation(new Vector3d(0, 0, 5)));
        Assert.Equal(0.5, dd.MVol[0].GetBoundingBox(true).Max.Z, 9);
        Assert.Equal(5.5, copy.MVol[0].GetBoundingBox(true).Max.Z, 9);
    }

    [Fact]
    public void FactoryParametersPlaceThePartsWhereTheCodeSays()
    {
        // BB_Key type 0 pinches the waist to half the width.
        Polyline key = TileModels.BB_Key(0).M[0][0];
        Assert.True(key[1].DistanceTo(new Point3d(0, -0.25, -0.5)) < 1e-9 && key[4].DistanceTo(new Point3d(0, 0.25, -0.5)) < 1e-9);

        // AB_TenonMortise plate case 0, two joints, tenon half the depth, margins 0.2: tenons at
        // y -0.3..-0.1 and 0.1..0.3, through the whole box in x and z.
        Tile tm = TileModels.AB_TenonMortise(0, 0, 2, 0.5, 0.2);
        Assert.Equal((2, 2), (tm.M.Length, tm.F.Length));
        for (int j = 0; j < 2; j++)
        {
            BoundingBox b = new BoundingBox(tm.M[j].plines.SelectMany(p => p));
            Assert.True(b.Min.DistanceTo(new Point3d(-0.5, j == 0 ? -0.3 : 0.1, -0.5)) < 1e-9 && b.Max.DistanceTo(new Point3d(0.5, j == 0 ? -0.1 : 0.3, 0.5)) < 1e-9);
        }

        // Fingers: in plane an even count with the seam ending at x = 0, out of plane an odd one.
        Polyline fin = TileModels.BB_Finger(1, 5, true).M[0][0], fout = TileModels.BB_Finger(1, 6, false).M[0][0];
        Assert.Equal((2 * 6 + 9, 2 * 5 + 9), (fin.Count, fout.Count));
        Assert.Equal((0, 0), (fin[2].X, fin[fin.Count - 6].X));

        // AA_CrossLap's volume mode 2 at angle 0: the three-point corner faces are degenerate, so its
        // volume is joined from the faces that exist and capped into a closed solid.
        Tile lap = TileModels.AA_CrossLap(0, 2);
        Assert.Equal((9, 9, 1, 1), (lap.M.Length, lap.F.Length, lap.MVol.Length, lap.FVol.Length));
        Assert.Equal((8, true), (lap.MVol[0].Faces.Count, lap.MVol[0].IsSolid));

        // RebuildTile knows BB_Surface only, and keeps its volumetric parameter.
        Assert.Null(TileModels.RebuildTile(TileModels.BB_Finger()));
        Assert.Equal(Points(TileModels.BB_Surface(0, 1, 0.5, 1, 0, 2)), Points(TileModels.RebuildTile(Saved())));

        // AB_TenonMortise plate case 3 with the default scale 0 gives finite points.
        Assert.All(Points(TileModels.AB_TenonMortise(3)), p => Assert.True(p.IsValid));

        // AA_CrossLap volume mode 1: the fabrication volumes are the capped solids too.
        Assert.All(TileModels.AA_CrossLap(0.2, 1).FVol, b => Assert.True(b.IsSolid));
    }
}
