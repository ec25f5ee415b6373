// Stand-in for the Grasshopper host program: component parameters and the managers that register them.
using System.Collections.Generic;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list, tree }

    public partial class GH_Param
    {
        public bool Optional;
        // Inputs: the data the host gives (or the default until it does). Outputs: what the solve set.
        public List<object> Data = new List<object>();
        public object Value;
    }

    public partial class GH_InputParamManager
    {
        readonly List<GH_Param> list;
        public GH_InputParamManager(List<GH_Param> list) { this.list = list; }

        public GH_Param this[int index] => list[index];

        int Add(params object[] defaults)
        {
            var p = new GH_Param();
            p.Data.AddRange(defaults);
            list.Add(p);
            return list.Count - 1;
        }

        /// <summary>
        /// Name, nickname, description and access are ignored in this stub and the parameter keeps
        /// only its data, unlike Grasshopper, where the registered parameter carries them.
        /// </summary>
        public int AddGenericParameter(string name, string nickName, string description, GH_ParamAccess access) => Add();
        public int AddBooleanParameter(string name, string nickName, string description, GH_ParamAccess access, bool @default) => Add(@default);
    }

    public partial class GH_OutputParamManager
    {
        readonly List<GH_Param> list;
        public GH_OutputParamManager(List<GH_Param> list) { this.list = list; }

        int Add()
        {
            list.Add(new GH_Param());
            return list.Count - 1;
        }

        public int AddGenericParameter(string name, string nickName, string description, GH_ParamAccess access) => Add();
        public int AddCurveParameter(string name, string nickName, string description, GH_ParamAccess access) => Add();
        public int AddBrepParameter(string name, string nickName, string description, GH_ParamAccess access) => Add();
    }
}
