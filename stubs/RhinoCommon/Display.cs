// Stand-in for the CAD host's SDK (RhinoCommon): a display pipeline that only records what it is asked to draw.
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
    public partial class DisplayPipeline
    {
        public readonly List<DrawnPolyline> Drawn = new List<DrawnPolyline>();

        public void DrawPolyline(IEnumerable<Point3d> polyline, Color color, int thickness) =>
            Drawn.Add(new DrawnPolyline(new Polyline(polyline), color, thickness));
    }

    public partial class DrawnPolyline
    {
        public readonly Polyline Polyline;
        public readonly Color Color;
        public readonly int Thickness;

        public DrawnPolyline(Polyline polyline, Color color, int thickness) { Polyline = polyline; Color = color; Thickness = thickness; }
    }
}
