// Stand-in for the Grasshopper host program: the path of a data tree branch, e.g. {0;1}.
using System.Linq;

namespace Grasshopper.Kernel.Data
{
    public partial class GH_Path
    {
        public int[] Indices { get; }

        public GH_Path(params int[] indices) { Indices = (int[])indices.Clone(); }

        public override bool Equals(object obj) => obj is GH_Path other && Indices.SequenceEqual(other.Indices);
        public override int GetHashCode() => Indices.Aggregate(17, (h, i) => h * 31 + i);

        public override string ToString() => "{" + string.Join(";", Indices) + "}";
    }
}
