// Stand-in for the CAD host's SDK (RhinoCommon): the command line, one active document and its object table.
using System;
using System.Collections.Generic;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
    public static partial class RhinoApp
    {
        public static void Write(string message) => Console.Write(message);
        public static void WriteLine(string message) => Console.WriteLine(message);
    }

    public partial class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; } = new RhinoDoc();

        public double ModelAbsoluteTolerance { get; } = 0.001;
        public ObjectTable Objects { get; } = new ObjectTable();
    }
}

namespace Rhino.DocObjects.Tables
{
    // Keeps a copy of each added geometry, in order.
    public partial class ObjectTable
    {
        readonly List<object> items = new List<object>();

        Guid Add(object geometry)
        {
            items.Add(geometry);
            return Guid.NewGuid();
        }

        public Guid AddPoint(Point3d point) => Add(point);
        public Guid AddLine(Line line) => Add(line);
        public Guid AddPolyline(IEnumerable<Point3d> points) => Add(new Polyline(points));
    }
}
