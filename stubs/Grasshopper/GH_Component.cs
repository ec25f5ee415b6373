// Stand-in for the Grasshopper host program: the component base class and what a host does to run a component.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Rhino.Display;

namespace Grasshopper.Kernel
{
    public enum GH_Exposure { primary, tertiary }

    public interface IGH_PreviewArgs
    {
        DisplayPipeline Display { get; }
    }

    public partial class GH_PreviewArgs : IGH_PreviewArgs
    {
        public GH_PreviewArgs(DisplayPipeline display) { Display = display; }
        public DisplayPipeline Display { get; }
    }

    public abstract partial class GH_Component
    {
        public readonly List<GH_Param> Inputs = new List<GH_Param>();
        public readonly List<GH_Param> Outputs = new List<GH_Param>();

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            RegisterInputParams(new GH_InputParamManager(Inputs));
            RegisterOutputParams(new GH_OutputParamManager(Outputs));
        }

        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public virtual bool Write(GH_IWriter writer) => true;
        public virtual bool Read(GH_IReader reader) => true;

        // Nothing is drawn unless a component overrides this.
        public virtual void DrawViewportWires(IGH_PreviewArgs args) { }

        // A component adds its own items to its context menu here.
        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { }

        public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click, bool enabled = true, bool @checked = false)
        {
            var item = new ToolStripMenuItem(text) { Enabled = enabled, Checked = @checked };
            if (click != null) item.Click += click;
            menu.Items.Add(item);
            return item;
        }

        // Host side ---------------------------------------------------------------

        // Gives an input its data; with no items the input is left empty.
        public void SetInput(int index, params object[] items)
        {
            Inputs[index].Data.Clear();
            Inputs[index].Data.AddRange(items);
        }

        public object GetOutput(int index) => Outputs[index].Value;
        public T GetOutput<T>(int index) => Outputs[index].Value is T value ? value : default;

        // Clears the outputs and solves again; as in the host, a required input without data means no solve.
        public bool ComputeData()
        {
            foreach (GH_Param p in Outputs) p.Value = null;
            if (Inputs.Any(p => !p.Optional && p.Data.Count == 0)) return false;
            SolveInstance(new GH_DataAccess(Inputs, Outputs));
            return true;
        }

        public void ExpireSolution(bool recompute)
        {
            foreach (GH_Param p in Outputs) p.Value = null;
            if (recompute) ComputeData();
        }

        public ToolStripDropDown BuildContextMenu()
        {
            var menu = new ToolStripDropDown();
            AppendAdditionalComponentMenuItems(menu);
            return menu;
        }

        public DisplayPipeline DrawPreview()
        {
            var display = new DisplayPipeline();
            DrawViewportWires(new GH_PreviewArgs(display));
            return display;
        }
    }
}
