// Stand-in for the CAD host's SDK (RhinoCommon): numeric constants and helpers.
using System;

namespace Rhino
{
    public static class RhinoMath
    {
        public const double UnsetValue = -1.23432101234321e+308;
        /// <summary>
        /// RhinoCommon's value is 2^-32, about 2.3e-10, not 1e-12.
        /// </summary>
        public const double ZeroTolerance = 1e-12;
        public const double SqrtEpsilon = 1.490116119385e-8;
        public const double DefaultAngleTolerance = Math.PI / 180.0;
        public const double HalfPI = Math.PI * 0.5;

        public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
        public static double ToDegrees(double radians) => radians * 180.0 / Math.PI;
        public static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
        public static double Clamp(double value, double min, double max) => value < min ? min : value > max ? max : value;
    }
}
