/*
 * Boolean operations between polygon sets: overlap, merge, or first minus second.
 */
namespace NGonsCore.Clipper642
{
    public enum ClipType { Intersection, Union, Difference }
}
