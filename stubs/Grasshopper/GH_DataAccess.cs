// Stand-in for the Grasshopper host program: what a solving component reads its inputs from and sets its outputs on.
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Kernel
{
    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetData(int index, object data);
        bool SetDataTree<T>(int index, DataTree<T> tree);
    }

    public partial class GH_DataAccess : IGH_DataAccess
    {
        readonly List<GH_Param> inputs, outputs;

        public GH_DataAccess(List<GH_Param> inputs, List<GH_Param> outputs) { this.inputs = inputs; this.outputs = outputs; }

        // An input with no item, or an item of another type, leaves the destination as it was.
        public bool GetData<T>(int index, ref T destination)
        {
            if (inputs[index].Data.Count == 0 || !(inputs[index].Data[0] is T value)) return false;
            destination = value;
            return true;
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            List<T> items = inputs[index].Data.OfType<T>().ToList();
            list.AddRange(items);
            return items.Count > 0;
        }

        public bool SetData(int index, object data)
        {
            outputs[index].Value = data;
            return true;
        }

        public bool SetDataTree<T>(int index, DataTree<T> tree) => SetData(index, tree);
    }
}
