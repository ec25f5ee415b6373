using System.Drawing;

namespace NGonGh.Properties
{
    internal static class Resources
    {
        // A blank placeholder icon.
        internal static Bitmap PlateSolver => new Bitmap(24, 24);
    }
}
