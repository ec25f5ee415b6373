// Stand-in for the CAD host's SDK (RhinoCommon): an RTree that keeps its boxes in a list and reports every overlap.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public partial class RTreeEventArgs : EventArgs
    {
        internal RTreeEventArgs(int id, object tag) { Id = id; Tag = tag; }

        public int Id { get; }
        public object Tag { get; set; }
    }

    public partial class RTree
    {
        readonly List<(BoundingBox Box, int Id)> items = new List<(BoundingBox, int)>();

        public int Count => items.Count;

        public bool Insert(BoundingBox box, int elementId)
        {
            if (!box.IsValid) return false;
            items.Add((box, elementId));
            return true;
        }

        // Calls back for each stored box that overlaps (touching counts); true when any did.
        public bool Search(BoundingBox box, EventHandler<RTreeEventArgs> callback, object tag)
        {
            bool found = false;
            foreach (var (b, id) in items)
            {
                if (!b.Overlaps(box, 0)) continue;
                found = true;
                var e = new RTreeEventArgs(id, tag);
                callback(this, e);
                tag = e.Tag;
            }
            return found;
        }
    }
}
