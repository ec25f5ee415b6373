/*
 * Mode passed to MathUtil.Interpolate, which blends neighbouring samples linearly; Linear is the
 * only member.
 */
namespace NGonsCore
{
    public enum Interpolation
    {
        Linear
    }
}
