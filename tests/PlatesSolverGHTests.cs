using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.Kernel.Data;
using NGonGh.RhinoJointGH;
using Rhino.Geometry;
using RhinoJoint2;
using Xunit;
using static Scenes;

// Tests that swap Console.Out share this collection, so they never run at the same time.
[Collection("Console")]
public class PlatesSolverGHTests
{
    // Scenes.Corner ("0;0" flat, "0;1" standing on its end, both in group 0, so components are not ignored)
    // with one AB_TenonMortise joint: B's bottom side on A's top, x 0..10, y 0..50, z 10.
    static PlateModel CornerModel() => new PlateModel(Scenes.Corner(), Search(Scenes.Corner(), TenonMortise()));

    static PlatesSolverGH Solve(PlateModel model, bool gs, bool merge, params Tile[] tiles)
    {
        var s = new PlatesSolverGH();
        s.SetInput(0, model);
        s.SetInput(1, gs);
        s.SetInput(2, merge);
        s.SetInput(3, tiles);
        Assert.True(s.ComputeData());
        return s;
    }

    static DataTree<Polyline> Tree(PlatesSolverGH s, int i) => s.GetOutput<DataTree<Polyline>>(i);
    static string[] Paths<T>(DataTree<T> t) => t.Paths.Select(p => p.ToString()).ToArray();
    static double Min(IEnumerable<Polyline> ps, Func<Point3d, double> f) => ps.SelectMany(p => p).Min(f);
    static double Max(IEnumerable<Polyline> ps, Func<Point3d, double> f) => ps.SelectMany(p => p).Max(f);

    [Fact]
    public void SolveGivesOutlinesCutsAtTheJointAndPreview()
    {
        PlateModel input = CornerModel();
        PlatesSolverGH s = Solve(input, false, false, TenonMortise());

        // The input stays unsolved; the output has the two plates and the group plate "0;99999".
        Assert.All(input.plates, kv => Assert.Empty(kv.Value.cuts));
        var model = s.GetOutput<PlateModel>(0);
        Assert.Equal(new[] { "0;0", "0;1", "0;99999" }, model.plates.Select(kv => kv.Key).ToArray());

        DataTree<Polyline> outlines = Tree(s, 1), joints = Tree(s, 2);
        Assert.Equal(new[] { "{0;0;0}", "{0;0;1}", "{0;1;0}", "{0;1;1}" }, Paths(outlines));
        Assert.All(outlines.Paths, p => Assert.Equal(5, Assert.Single(outlines.Branch(p)).Count));
        Assert.Equal(new[] { "{0;0}", "{0;1}" }, Paths(joints));
        Assert.Equal(new[] { "{0;0}", "{0;1}" }, Paths(s.GetOutput<DataTree<Brep>>(3)));

        // The joint line (50 long) loses a third at each end; the tenon band keeps 0.001 margins: y 16.683..33.317,
        // through A (z 0..10) and across B's thickness (x 0..10). Mortise rectangles on A's caps, tenon sides on B's.
        List<Polyline> mortise = joints.Branch(new GH_Path(0, 0)), tenon = joints.Branch(new GH_Path(0, 1));
        Assert.Equal(new[] { 0.0, 10.0 }, mortise.Select(p => Math.Round(p[0].Z, 9)).OrderBy(z => z));
        Assert.Equal(new[] { 0.0, 10.0 }, tenon.Select(p => Math.Round(p[0].X, 9)).OrderBy(x => x));
        foreach (List<Polyline> ps in new[] { mortise, tenon })
        {
            Assert.Equal(0, Min(ps, p => p.X), 6);
            Assert.Equal(10, Max(ps, p => p.X), 6);
            Assert.Equal(50 / 3.0 * 1.001, Min(ps, p => p.Y), 6);
            Assert.Equal(50 / 3.0 * 1.999, Max(ps, p => p.Y), 6);
            Assert.Equal(0, Min(ps, p => p.Z), 6);
            Assert.Equal(10, Max(ps, p => p.Z), 6);
        }

        // Preview: the joint area, the two joint volume sides, the four cut polylines.
        Polyline area = Assert.Single(s.PreviewAreas);
        Assert.All(area, p => Assert.Equal(10, p.Z, 6));
        Assert.Equal(2, s.PreviewVolumes.Count);
        Assert.Equal(4, s.PreviewCuts.Count);
        Assert.Equal(7, s.DrawPreview().Drawn.Count);
    }

    [Fact]
    public void MergeWritesTenonIntoOutlineAndMortiseAsHole()
    {
        PlatesSolverGH s = Solve(CornerModel(), false, true, TenonMortise());
        DataTree<Polyline> outlines = Tree(s, 1);
        double tenonArea = 50 / 3.0 * 0.998 * 10;

        // B's caps (x = 0 and 10, 50 x 100) gain the tenon tab reaching down to z = 0.
        foreach (int side in new[] { 0, 1 })
        {
            Polyline b = Assert.Single(outlines.Branch(new GH_Path(0, 1, side)));
            Assert.Equal(9, b.Count);
            Assert.Equal(0, Min(new[] { b }, p => p.Z), 6);
            Assert.Equal(5000 + tenonArea, Area(b, p => p.Y, p => p.Z), 4);
        }
        // A keeps its caps and gets the mortise as a hole on each.
        foreach (int side in new[] { 0, 1 })
        {
            List<Polyline> a = outlines.Branch(new GH_Path(0, 0, side));
            Assert.Equal(2, a.Count);
            Assert.Equal(5000, Area(a[0], p => p.X, p => p.Y), 6);
            Assert.Equal(tenonArea, Area(a[1], p => p.X, p => p.Y), 4);
            Assert.Equal(side * 10, a[1][0].Z, 6);
        }
    }

    [Fact]
    public void GroupedCutsAndCTilesGoToTheGroup()
    {
        // A "C" tile is not solved on a joint: its male cut goes as it is to group plate "<id>;99999".
        Polyline hole = Scenes.Rect(new Point3d(50, 10, 0), new Vector3d(20, 0, 0), new Vector3d(0, 20, 0));
        Polyline hole1 = Scenes.Rect(new Point3d(50, 10, 10), new Vector3d(20, 0, 0), new Vector3d(0, 20, 0));
        var cTile = new Tile("C_Hole", new[] { new Cut(-1, hole, hole1) }, new Cut[0], 0);

        PlatesSolverGH s = Solve(CornerModel(), true, false, TenonMortise(), cTile);
        DataTree<Polyline> joints = Tree(s, 2);
        Assert.Equal(new[] { "{0}" }, Paths(joints));
        Assert.Equal(new[] { "{0}" }, Paths(s.GetOutput<DataTree<Brep>>(3)));
        Assert.Equal(6, joints.Branch(new GH_Path(0)).Count);
        Assert.Equal(hole1.ToList(), joints.Branch(new GH_Path(0))[5].ToList());

        Element group = s.GetOutput<PlateModel>(0).plates["0;99999"];
        Cut c = Assert.Single(group.cuts);
        Assert.Equal(0, c.id);
        Assert.Equal(hole.ToList(), c.plines[0].ToList());
        Assert.Equal(6, s.PreviewCuts.Count);
    }

    [Fact]
    public void FailedSolveIsReportedOnTheCommandLineAndSetsNoOutput()
    {
        TextWriter console = Console.Out;
        try
        {
            // A tile with an empty name; a "C" tile whose id names no group.
            foreach (Tile bad in new[] { new Tile("", new Cut[0], new Cut[0]), new Tile("C_Hole", new Cut[0], new Cut[0], 5) })
            {
                var log = new StringWriter();
                Console.SetOut(log);
                PlatesSolverGH s = Solve(CornerModel(), false, false, TenonMortise(), bad);
                Assert.Contains("Exception", log.ToString());
                Assert.All(Enumerable.Range(0, 4), i => Assert.Null(s.GetOutput(i)));
            }
        }
        finally { Console.SetOut(console); }
    }

    [Fact]
    public void ContextMenuTogglesRecompute()
    {
        PlatesSolverGH s = Solve(CornerModel(), false, false, TenonMortise());
        object before = s.GetOutput(0);
        ToolStripItemCollection items = s.BuildContextMenu().Items;
        Assert.Equal(new[] { "Display Area", "OutputPlanesAndOutlines", "Display Volume", "Display Joints" }, items.Cast<ToolStripItem>().Select(i => i.Text));
        Assert.Equal(new[] { true, false, true, true }, items.Cast<ToolStripMenuItem>().Select(i => i.Checked));

        foreach (ToolStripItem item in items) item.PerformClick();
        Assert.Equal(new[] { false, true, false, false }, new[] { s.DisplayArea, s.OutputPlanesAndOutlines, s.DisplayVolume, s.DisplayJoints });
        Assert.NotNull(s.GetOutput(0));
        Assert.NotSame(before, s.GetOutput(0));
        Assert.Empty(s.PreviewAreas);
        Assert.Empty(s.PreviewVolumes);
        Assert.Empty(s.PreviewCuts);

        items[2].PerformClick();
        Assert.True(s.DisplayVolume);
        Assert.Equal(2, s.PreviewVolumes.Count);
        Assert.Equal(2, s.DrawPreview().Drawn.Count);
    }

    [Fact]
    public void WriteThenReadKeepsTheOptions()
    {
        var a = new PlatesSolverGH { DisplayArea = false, OutputPlanesAndOutlines = true, DisplayVolume = true, DisplayJoints = false };
        var archive = new GH_Archive();
        Assert.True(a.Write(archive));
        var b = new PlatesSolverGH { DisplayVolume = false };
        Assert.True(b.Read(archive));
        Assert.Equal(new[] { false, true, true, false }, new[] { b.DisplayArea, b.OutputPlanesAndOutlines, b.DisplayVolume, b.DisplayJoints });

        // Settings without a key leave that option off, not at its default.
        var partial = new GH_Archive();
        partial.SetBoolean("Display Volume", true);
        var c = new PlatesSolverGH();
        c.Read(partial);
        Assert.Equal(new[] { false, false, true, false }, new[] { c.DisplayArea, c.OutputPlanesAndOutlines, c.DisplayVolume, c.DisplayJoints });
    }
}
