/*
 * Builds two plate elements from pairs of closed outlines, gathers the joints that
 * Model.GetNeighbours finds for one tile, wraps both in a PlateModel and runs PlatesSolverGH
 * through the same calls a host makes. The outputs are read back by index: the model first, then
 * trees of outlines, joint polylines and cutter breps. These are summarised on the console
 * together with the component's preview lists. The inputs must be set before ComputeData, which
 * clears every output and skips the solve when a required input has no data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel.Data;
using NGonGh.RhinoJointGH;
using Rhino.Geometry;
using RhinoJoint2;

namespace PlatesSolverExample
{
    // Hosts PlatesSolverGH as Grasshopper would: two 100 x 50 x 10 plates meeting at a right-angled
    // corner, joined with a tenon-mortise tile.
    static class Program
    {
        /// <summary>
        /// Repeats the first corner at the end, so four corners give a five-point closed polyline.
        /// </summary>
        static Polyline Closed(params Point3d[] corners)
        {
            var p = new Polyline(corners);
            p.Add(corners[0]);
            return p;
        }

        static void PrintTree<T>(string name, DataTree<T> tree)
        {
            Console.WriteLine($"{name}: {tree.BranchCount} branches, {tree.DataCount} items");
            foreach (GH_Path path in tree.Paths)
                Console.WriteLine($"  {path} N = {tree.Branch(path).Count}");
        }

        static void Main()
        {
            // Plate A lies flat; plate B stands on A's end, so B's end face sits on A's top face.
            Polyline a0 = Closed(new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(100, 50, 0), new Point3d(0, 50, 0));
            // Each plate's two outlines are its faces, 10 apart: a1 is a0 raised in Z, and b1 is
            // b0 moved along X, with B rising from z 10 to 110.
            Polyline a1 = Closed(new Point3d(0, 0, 10), new Point3d(100, 0, 10), new Point3d(100, 50, 10), new Point3d(0, 50, 10));
            Polyline b0 = Closed(new Point3d(0, 0, 10), new Point3d(0, 50, 10), new Point3d(0, 50, 110), new Point3d(0, 0, 110));
            Polyline b1 = Closed(new Point3d(10, 0, 10), new Point3d(10, 50, 10), new Point3d(10, 50, 110), new Point3d(10, 0, 110));

            var elements = new Elements(new List<Element>
            {
                new Element(0, Line.Unset, a0, a1, Plane.Unset),
                new Element(1, Line.Unset, b0, b1, Plane.Unset),
            });

            Tile tile = TileModels.AB_TenonMortise();
            // The tile is set up before GetNeighbours uses it, and the same list is later passed
            // to the solver as input 3.
            tile.tileParameters[2] = 1;
            tile.idOfGlobalJointList = -1;
            var tiles = new List<Tile> { tile };

            var joints = new Joints();
            foreach (Joint j in new Model(elements).GetNeighbours(tiles))
                joints.Add(j);
            var model = new PlateModel(elements, joints);
            Console.WriteLine("Input: " + model);
            foreach (Joint j in model.plateJoints)
                Console.WriteLine("  " + j);

            var solver = new PlatesSolverGH();
            solver.SetInput(0, model);
            solver.SetInput(1, false);
            solver.SetInput(2, true);
            solver.SetInput(3, tiles.ToArray());
            solver.ComputeData();
            // GetOutput gives null when the solve was skipped or did not set output 0, so no trees
            // are read in that case.
            if (solver.GetOutput(0) == null)
            {
                Console.WriteLine("The solve failed; no output was set.");
                return;
            }

            Console.WriteLine("Model: " + solver.GetOutput(0));
            PrintTree("Outlines", solver.GetOutput<DataTree<Polyline>>(1));
            PrintTree("Joints", solver.GetOutput<DataTree<Polyline>>(2));
            PrintTree("Cutters", solver.GetOutput<DataTree<Brep>>(3));

            // Polyline is a class, so FirstOrDefault gives null on an empty tree, hence the check.
            Polyline cut = solver.GetOutput<DataTree<Polyline>>(2).AllData().FirstOrDefault();
            if (cut != null)
                Console.WriteLine("First joint polyline: " + string.Join("  ", cut.Select(p => $"({p.X:0.##}, {p.Y:0.##}, {p.Z:0.##})")));

            Console.WriteLine($"Preview: {solver.PreviewAreas.Count} joint areas, {solver.PreviewVolumes.Count} joint volumes, {solver.PreviewCuts.Count} cut polylines; " +
                $"{solver.DrawPreview().Drawn.Count} polylines drawn");
        }
    }
}
