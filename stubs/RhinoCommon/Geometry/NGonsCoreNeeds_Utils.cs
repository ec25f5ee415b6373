// Stand-in for the CAD host's SDK (RhinoCommon): an empty brep and Append, which NGonsCore's BrepUtil needs.
namespace Rhino.Geometry
{
    public partial class Brep
    {
        public Brep() { }

        public void Append(Brep other)
        {
            foreach (BrepFace f in other.F) F.Add(new BrepFace(this, f.R));
        }
    }
}
