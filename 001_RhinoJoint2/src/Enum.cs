/*
 * Declares the enumerations for collision kinds, cut operations, outline sides, plate joint
 * pairings and plate kinds. Several members carry explicit values, and Unset or X mark a choice
 * that has not been made.
 */
namespace RhinoJoint2 {
    public enum CollisionType {  BoxBox, LineLine, FaceFace, PlaneFace, QuadBeamCollision, Unset = -1 }
    public enum CutType {  Cut, Mill, Drill, SawBlade,SawBladeBisector,Engrave,MillPath,MillCircular,SawCircular, SawEnd, Slice , SawBladeSlice, OpenCut}
    public enum OutlineType { A0= -1, B0 = 2, A1 = 1, Center = 9, Unset = 777}
    public enum PlateJointType { AA = 1, BB = -1, AB = 2, BA = -2, X = 777 }
    public enum PlateType { Plate, Beam, Raw}
}
