// Stand-in for the CAD host's SDK (RhinoCommon): a display pipeline that only records what it is asked to draw.
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
    public partial class DisplayPipeline
    {
        public readonly List<Polyline> Drawn = new List<Polyline>();

        public void DrawPolyline(IEnumerable<Point3d> polyline, Color color, int thickness) => Drawn.Add(new Polyline(polyline));
    }
}
