// Stand-in for the Grasshopper host program: the path of a data tree branch, e.g. {0;1}.
using System;
using System.Linq;

namespace Grasshopper.Kernel.Data
{
    public partial class GH_Path : IEquatable<GH_Path>
    {
        public int[] Indices { get; }

        public GH_Path(params int[] indices) { Indices = (int[])indices.Clone(); }

        public int Length => Indices.Length;
        public int this[int index] => Indices[index];

        public bool Equals(GH_Path other) => !(other is null) && Indices.SequenceEqual(other.Indices);
        public override bool Equals(object obj) => Equals(obj as GH_Path);
        public override int GetHashCode() => Indices.Aggregate(17, (h, i) => h * 31 + i);
        public static bool operator ==(GH_Path a, GH_Path b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(GH_Path a, GH_Path b) => !(a == b);

        public override string ToString() => "{" + string.Join(";", Indices) + "}";
    }
}
