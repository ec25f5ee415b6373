// Stand-in for the Grasshopper host program: a tree of data lists, one list (branch) per path.
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;

namespace Grasshopper
{
    public partial class DataTree<T>
    {
        // Branches keep the order in which their paths were first used.
        readonly List<GH_Path> paths = new List<GH_Path>();
        readonly Dictionary<GH_Path, List<T>> branches = new Dictionary<GH_Path, List<T>>();

        public IList<GH_Path> Paths => paths.AsReadOnly();
        public int BranchCount => paths.Count;
        public int DataCount => branches.Values.Sum(b => b.Count);

        public List<T> Branch(GH_Path path) => branches.TryGetValue(path, out List<T> b) ? b : null;
        public void AddRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

        List<T> EnsurePath(GH_Path path)
        {
            if (!branches.TryGetValue(path, out List<T> b))
            {
                b = new List<T>();
                branches.Add(path, b);
                paths.Add(path);
            }
            return b;
        }

        public List<T> AllData() => paths.SelectMany(p => branches[p]).ToList();
    }
}
