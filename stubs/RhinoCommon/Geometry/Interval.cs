// Stand-in for the CAD host's SDK (RhinoCommon): a parameter interval [T0, T1].
using System;

namespace Rhino.Geometry
{
    public partial struct Interval
    {
        public double T0, T1;

        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }

        public static Interval Unset => new Interval(RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Mid => 0.5 * (T0 + T1);
        public double Length => T1 - T0;
        public bool IsValid => RhinoMath.IsValidDouble(T0) && RhinoMath.IsValidDouble(T1);

        public double ParameterAt(double normalizedParameter) => T0 + normalizedParameter * (T1 - T0);
        public double NormalizedParameterAt(double intervalParameter) => T1 == T0 ? 0 : (intervalParameter - T0) / (T1 - T0);
    }
}
