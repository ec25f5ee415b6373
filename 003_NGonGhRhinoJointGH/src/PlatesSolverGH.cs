/*
 * A Grasshopper component that takes a plate model, solves its joints on a duplicate, and returns
 * the model plus outline, joint and cutter data trees keyed by each plate's integer key. Input
 * tiles whose names start with "C" are held back, while the others are registered on the model
 * before SolveJoints runs. After the plates are walked, one extra element per plate group, keyed
 * "<group>;99999", is added, and the held-back tiles attach their male cuts to it. Four boolean
 * flags are saved by Write and restored by Read, and each is toggled from the context menu; three
 * of them are passed to PreparePreview.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using RhinoJoint2;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace NGonGh.RhinoJointGH
{
    public class PlatesSolverGH : GH_Component_RhinoJoint
    {
        public bool DisplayArea = true;
        public bool OutputPlanesAndOutlines = false;
        public bool DisplayVolume = true;
        public bool DisplayJoints = true;

        public PlatesSolverGH() : base("Solver", "Solver", "Solver", "Joint")
        { }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return (NGonGh.Properties.Resources.PlateSolver);
            }
        }

        public override System.Guid ComponentGuid
        {
            get { return new Guid("a70e4813-a287-4008-90ea-752794d9bc14"); }
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("Display Area", this.DisplayArea);
            writer.SetBoolean("OutputPlanesAndOutlines", this.OutputPlanesAndOutlines);
            writer.SetBoolean("Display Volume", this.DisplayVolume);
            writer.SetBoolean("Display Joints", this.DisplayJoints);
            return base.Write(writer);

        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // All four flags are cleared before reading, so a file without a given key loads that
            // flag as false rather than the field default, which is true for three of them.
            this.DisplayArea = false;
            this.DisplayVolume = false;
            this.OutputPlanesAndOutlines = false;
            this.DisplayJoints = false;
            reader.TryGetBoolean("Display Area", ref this.DisplayArea);
            reader.TryGetBoolean("OutputPlanesAndOutlines", ref this.OutputPlanesAndOutlines);
            reader.TryGetBoolean("Display Volume", ref this.DisplayVolume);
            reader.TryGetBoolean("Display Joints", ref this.DisplayJoints);
            return base.Read(reader);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            // Each item shows a check mark that mirrors its flag's current value, and clicking it
            // calls the matching handler below.
            ToolStripMenuItem toolStripMenuItemA = Menu_AppendItem(menu, "Display Area", FooHandlerA, true, this.DisplayArea);
            toolStripMenuItemA.ToolTipText = "Display Area";
            ToolStripMenuItem toolStripMenuItemB = Menu_AppendItem(menu, "OutputPlanesAndOutlines", FooHandlerB, true, this.OutputPlanesAndOutlines);
            toolStripMenuItemB.ToolTipText = "OutputPlanesAndOutlines";
            ToolStripMenuItem toolStripMenuItemC = Menu_AppendItem(menu, "Display Volume", FooHandlerC, true, this.DisplayVolume);
            toolStripMenuItemC.ToolTipText = "Display Volume";
            ToolStripMenuItem toolStripMenuItemD = Menu_AppendItem(menu, "Display Joints", FooHandlerD, true, this.DisplayJoints);
            toolStripMenuItemD.ToolTipText = "Display Joints";
        }


        /// <summary>
        /// Each handler flips its flag and calls ExpireSolution(true), so SolveInstance runs again
        /// and the preview is rebuilt with the new setting.
        /// </summary>
        protected void FooHandlerA(object sender, EventArgs e)
        {
            this.DisplayArea = !this.DisplayArea;
            base.ExpireSolution(true);
        }
        protected void FooHandlerB(object sender, EventArgs e)
        {
            this.OutputPlanesAndOutlines = !this.OutputPlanesAndOutlines;
            base.ExpireSolution(true);
        }
        protected void FooHandlerC(object sender, EventArgs e)
        {
            this.DisplayVolume = !this.DisplayVolume;
            base.ExpireSolution(true);
        }
        protected void FooHandlerD(object sender, EventArgs e)
        {
            this.DisplayJoints = !this.DisplayJoints;
            base.ExpireSolution(true);
        }


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Only Model is required. G/S defaults to false, which groups joints and cutters by
            // the full plate key, and Merge defaults to false, which skips model.Merge.
            pManager.AddGenericParameter("Model", "Model", "Model", GH_ParamAccess.item);
            pManager.AddBooleanParameter("G/S", "G/S", "Group Or Separate cutters per branch", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Merge", "Join", "Try to merge outlines with polylines", GH_ParamAccess.item, false);
            pManager.AddGenericParameter("Tile", "Tile", "Tile", GH_ParamAccess.list);

            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Model", "Model", "Model", GH_ParamAccess.item);
            pManager.AddCurveParameter("Outlines", "ECurves", "Outlines", GH_ParamAccess.tree);
            pManager.AddCurveParameter("Joints", "JCurves", "Joints", GH_ParamAccess.tree);
            pManager.AddBrepParameter("Cutters", "Cutters", "Cutters", GH_ParamAccess.tree);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            try
            {
                PlateModel model = new PlateModel();
                // Everything below changes the object returned by Duplicate, not the input
                // reference: tiles are added to it, it is solved and merged, and elements are
                // appended to it.
                DA.GetData<PlateModel>(0, ref model);
                model = model.Duplicate();

                bool grpOrSeparate = false;
                DA.GetData<bool>(1, ref grpOrSeparate);
                bool merge = false;
                DA.GetData<bool>(2, ref merge);


                List<Tile> pTiles = new List<Tile>();
                List<Tile> cTiles = new List<Tile>();

                DA.GetDataList<Tile>(3, pTiles);
                foreach (Tile tile in pTiles )
                {
                    // Tiles named with a leading "C" are handled after solving. Every other tile
                    // is stored under its id followed by its name, so id 3 with name "M" gives the
                    // key "3M".
                    if (tile.name.Substring(0,1) == "C")
                        cTiles.Add(tile);
                    else
                      model.precomputedTiles.Add(tile.idOfGlobalJointList.ToString() + tile.name, tile);
                }

                // Joints are solved before the optional merge, so Merge works on outlines that
                // already carry their joints.
                model.SolveJoints();

                if (merge)
                    model.Merge();



                var outlineTree = new DataTree<Polyline>();
                var jointTree = new DataTree<Polyline>();
                var cutterTree = new DataTree<Brep>();

                // The set keeps only the first plate seen for each first key component, and that
                // plate's plGroup becomes the plane of its group.
                HashSet<int> set = new HashSet<int>();
                Dictionary<int, Plane> planeDict = new Dictionary<int, Plane>();

                foreach (KeyValuePair<string, Element> plate in model.plates)
                {
                    // For a plate key of [2,5], the first outline goes to path {2;5;0} and the
                    // second to {2;5;1}. The loop stops after the second outline, so at most two
                    // outlines per plate are output.
                    int[] key = plate.Value.KeyToIntArray();
                    List<int> kkk = key.ToList();

                    int count = 0;
                    if (set.Add(key[0]))
                    {
                        planeDict.Add(key[0], plate.Value.plGroup);
                    }

                    foreach (Outline outline in plate.Value.outlines)
                    {
                        if (count == 0)
                            kkk.Add(0);
                        else
                            kkk.Add(1);

                        outlineTree.AddRange(outline.plines, new GH_Path(kkk.ToArray<int>()));
                        // The appended index is removed again so the next path starts from the
                        // plate key.
                        kkk.RemoveAt(kkk.Count - 1);

                        if (count == 1)
                        {
                            break;

                        }
                        count++;
                    }

                    foreach (Cut cut in plate.Value.cuts)
                    {
                        // With G/S true, plate [2,5] writes to path {2}, which merges every plate
                        // of group 2. Otherwise it writes to {2;5}.
                        var path = grpOrSeparate ? new GH_Path(key[0]) : new GH_Path(key);
                        jointTree.AddRange(cut.plines, path);
                        cutterTree.AddRange(cut.breps, path);
                    }
                }

                // One element is added per group, holding that group's plane. Its fID is the plate
                // count at the time it is added, and its key has the form "2;99999".
                foreach (KeyValuePair<int, Plane> item in planeDict)
                {
                    Element k = new Element();
                    k.plGroup = item.Value;
                    k.fID = model.plates.Count();
                    k.key = item.Key.ToString() + ";99999";
                    model.plates.Add(k);
                }


                for (int i = 0; i < cTiles.Count; i++)
                {
                    // The lookup needs a group element whose first key component equals the tile's
                    // idOfGlobalJointList. These tiles' polylines and cutters always go to a path
                    // made of that id alone, whatever G/S is set to.
                    model.plates[cTiles[i].idOfGlobalJointList.ToString() + ";99999"].cuts.AddRange(cTiles[i].GetMaleCut(0));
                    jointTree.AddRange(cTiles[i].GetMalePlines(), new GH_Path(cTiles[i].idOfGlobalJointList));
                    cutterTree.AddRange(cTiles[i].cuttersMale, new GH_Path(cTiles[i].idOfGlobalJointList));
                }



                // The preview is built from the plate list, which now includes the added group
                // elements, and uses the current display flags.
                PreparePreview(model.plates, model.plateJoints, DisplayArea, DisplayVolume, DisplayJoints);

                DA.SetData(0, model);
                DA.SetDataTree(1, outlineTree);
                DA.SetDataTree(2, jointTree);
                DA.SetDataTree(3, cutterTree);
                
            }
            catch (Exception ex)
            {
                // Any exception is printed to the Rhino command line. The outputs are then left
                // unset for this solve.
                RhinoApp.WriteLine(ex.ToString());
            }


        }


    }

}
