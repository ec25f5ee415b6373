// Stand-in for the Grasshopper host program: the archive a component writes its settings to and reads them from.
using System.Collections.Generic;

namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        void SetBoolean(string itemName, bool itemValue);
    }

    public interface GH_IReader
    {
        bool TryGetBoolean(string itemName, ref bool value);
    }

    // An in-memory archive: what is written to it can be read back from it.
    public partial class GH_Archive : GH_IWriter, GH_IReader
    {
        readonly Dictionary<string, bool> booleans = new Dictionary<string, bool>();

        public void SetBoolean(string itemName, bool itemValue) => booleans[itemName] = itemValue;

        public bool TryGetBoolean(string itemName, ref bool value)
        {
            if (!booleans.TryGetValue(itemName, out bool v)) return false;
            value = v;
            return true;
        }
    }
}
