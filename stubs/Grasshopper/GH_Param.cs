// Stand-in for the Grasshopper host program: component parameters and the managers that register them.
using System.Collections.Generic;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list, tree }

    public partial class GH_Param
    {
        public string Name, NickName, Description, TypeName;
        public GH_ParamAccess Access;
        public bool Optional;
        // Inputs: the data the host gives (or the default until it does). Outputs: what the solve set.
        public List<object> Data = new List<object>();
        public object Value;

        public GH_Param(string typeName, string name, string nickName, string description, GH_ParamAccess access)
        {
            TypeName = typeName; Name = name; NickName = nickName; Description = description; Access = access;
        }
    }

    public partial class GH_InputParamManager
    {
        readonly List<GH_Param> list;
        public GH_InputParamManager(List<GH_Param> list) { this.list = list; }

        public GH_Param this[int index] => list[index];

        int Add(string type, string name, string nickName, string description, GH_ParamAccess access, params object[] defaults)
        {
            var p = new GH_Param(type, name, nickName, description, access);
            p.Data.AddRange(defaults);
            list.Add(p);
            return list.Count - 1;
        }

        public int AddGenericParameter(string name, string nickName, string description, GH_ParamAccess access) =>
            Add("Generic", name, nickName, description, access);
        public int AddBooleanParameter(string name, string nickName, string description, GH_ParamAccess access, bool @default) =>
            Add("Boolean", name, nickName, description, access, @default);
    }

    public partial class GH_OutputParamManager
    {
        readonly List<GH_Param> list;
        public GH_OutputParamManager(List<GH_Param> list) { this.list = list; }

        public GH_Param this[int index] => list[index];

        int Add(string type, string name, string nickName, string description, GH_ParamAccess access)
        {
            list.Add(new GH_Param(type, name, nickName, description, access));
            return list.Count - 1;
        }

        public int AddGenericParameter(string name, string nickName, string description, GH_ParamAccess access) =>
            Add("Generic", name, nickName, description, access);
        public int AddCurveParameter(string name, string nickName, string description, GH_ParamAccess access) =>
            Add("Curve", name, nickName, description, access);
        public int AddBrepParameter(string name, string nickName, string description, GH_ParamAccess access) =>
            Add("Brep", name, nickName, description, access);
    }
}
