using Rhino.Geometry;

namespace NGonsCore
{
    public static class GrasshopperUtil
    {
        // Cyclic shift: item i of the result is item i + offset of the input.
        public static Plane[] Shift(this Plane[] planes, int offset)
        {
            int n = planes.Length;
            var r = new Plane[n];
            for (int i = 0; i < n; i++) r[i] = planes[(((i + offset) % n) + n) % n];
            return r;
        }
    }
}
