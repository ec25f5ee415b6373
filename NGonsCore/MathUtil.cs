using System;
using System.Collections.Generic;

namespace NGonsCore
{
    public static class MathUtil
    {
        public static double Constrain(this double value, double min, double max) => Rhino.RhinoMath.Clamp(value, min, max);

        // Maps value from the range a0..a1 onto b0..b1.
        public static double RemapNumbers(double value, double a0, double a1, double b0, double b1)
        {
            return a1 == a0 ? b0 : b0 + (value - a0) * (b1 - b0) / (a1 - a0);
        }

        // The values are evenly spaced samples over 0..1; t is clamped to that range.
        public static double Interpolate(this List<double> values, double t, Interpolation mode = Interpolation.Linear)
        {
            if (values.Count == 1) return values[0];
            double x = t.Constrain(0, 1) * (values.Count - 1);
            int i = Math.Min((int)Math.Floor(x), values.Count - 2);
            return values[i] + (values[i + 1] - values[i]) * (x - i);
        }
    }
}
