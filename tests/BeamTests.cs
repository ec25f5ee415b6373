using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using RhinoJoint2;
using Xunit;
using static Scenes;

namespace RhinoJoint.Tests
{
    public class BeamTests
    {
        static Point3d P(double x, double y, double z = 0) => new Point3d(x, y, z);

        // Circles along the axis a-b, n of them, all of radius r.
        static List<Circle> Circles(Point3d a, Point3d b, int n, double r) =>
            Enumerable.Range(0, n).Select(i => new Circle(new Plane(a + (b - a) * (i / (n - 1.0)), b - a), r)).ToList();

        // Beam 0 along X (0..1000, radius 40) crossed at x = 300 by beam 1 along Y (-500..500, radius 50).
        static ElementsFromCCX Crossing(bool halfLap = false, List<Point3d> jointPts = null, List<int> indices = null, List<Plane> planes = null, List<Circle> circles1 = null)
        {
            var axes = new List<Curve> { new Line(P(0, 0), P(1000, 0)).ToNurbsCurve(), new Line(P(300, -500), P(300, 500)).ToNurbsCurve() };
            var circles = new List<List<Circle>> { Circles(P(0, 0), P(1000, 0), 3, 40), circles1 ?? Circles(P(300, -500), P(300, 500), 3, 50) };
            return new ElementsFromCCX(axes, circles, 0, indices ?? new List<int>(), planes ?? new List<Plane>(), new List<Line>(), 10, 0.2, 300, jointPts ?? new List<Point3d>(), halfLap);
        }

        static BoundingBox Box(Element e) => new BoundingBox(e.outlines[0].plines[0].Concat(e.outlines[1].plines[0]));

        [Fact]
        public void CrossingBeams_GiveMaleBoxEndingOnFemaleFace_AndAFaceFaceJoint()
        {
            var ccx = Crossing();
            Assert.Equal(new[] { "0;0", "1;1" }, ccx.elements.Select(k => k.Key).ToArray());
            Assert.Equal(new[] { 0, 1 }, ccx.adjacency.Single());
            Assert.Equal(Tuple.Create(0.3, 0.5), ccx.idParams.Single());

            // Beam 0 meets the joint nearer its end, so it is male: its box runs from the female's face x = 350 out 2 x 300 from the joint.
            Element male = ccx.elements["0;0"], female = ccx.elements["1;1"];
            BoundingBox m = Box(male), f = Box(female);
            Near(P(350, -40, -40), m.Min); Near(P(900, 40, 40), m.Max);
            Near(P(250, -300, -50), f.Min); Near(P(350, 300, 50), f.Max);
            // Every circle gives its radius: beam 1 with circles 30, 45, 60 is 2 x 45 thick where beam 0 crosses its middle.
            var graded = Circles(P(300, -500), P(300, 500), 3, 30).Select((c, i) => new Circle(c.Plane, 30 + 15 * i)).ToList();
            BoundingBox g = Box(Crossing(circles1: graded).elements["1;1"]);
            Assert.Equal(90, g.Max.Z - g.Min.Z, 6);
            Assert.True(female.outlines[0].plines[0].All(p => Math.Abs(p.X - 350) < 1e-9));
            Assert.True(male.beamOrPlate && female.beamOrPlate);
            // Only the male box's end segment, on the female face, carries the box axis.
            Assert.Equal(new[] { false, false, false, true }, male.ev.Select(v => v.IsValid).ToArray());
            Near(new Vector3d(600, 0, 0), male.ev[3]);

            var model = new Model(ccx.elements);
            var joint = model.GetNeighbours(new List<Tile> { TileModels.AB_TenonMortise() }).Single();
            Assert.Equal(CollisionType.FaceFace, joint.collisionType);
            Assert.Equal(new[] { "0;0", "1;1" }, new[] { joint.f0, joint.f1 });
            Assert.Equal(5, joint.e0);
        }

        [Fact]
        public void Beam_FramesRadiiOffsetsCirclesBoxAndLoft()
        {
            var beam = new Beam(0, new Polyline(new[] { P(0, 0), P(500, 0), P(1000, 0) }), new double[] { 10, 20, 30 }, Line.Unset, null, 5);
            Assert.Equal(new[] { 10.0, 15, 20, 25, 30 }, beam.radii.Select(r => Math.Round(r, 9)));
            // The sample count sets how many radii are resampled; the default is 20.
            Assert.Equal(new[] { 10.0, 12.5, 15, 17.5, 20, 22.5, 25, 27.5, 30 }, new Beam(0, beam.centrePline, new double[] { 10, 20, 30 }, Line.Unset, null, 9).radii.Select(r => Math.Round(r, 9)));
            Assert.Equal(20, new Beam(0, beam.centrePline, new double[] { 10, 20, 30 }, Line.Unset).radii.Count);
            Plane mid = beam.GetMidPlane();
            Near(P(500, 0), mid.Origin); Near(Vector3d.XAxis, mid.ZAxis);
            Near(Vector3d.YAxis, mid.XAxis);
            Assert.Equal(15, beam.GetInterpolatedRadius(0.5), 9);
            Assert.Equal(20, beam.GetInterpolatedRadius(P(500, 7, 3)), 9);

            Curve[] off = beam.OffsetCurve4();
            Near(P(0, 10), off[0].PointAtStart); Near(P(1000, 0, 30), off[1].PointAtEnd);
            Near(P(1000, -30), off[2].PointAtEnd); Near(P(500, 0, -20), off[3].PointAt(off[3].Domain.Mid));
            Near(P(250, 5, 7), beam.OffsetCurve(5, 7).PointAt(1));
            Circle[] circles = beam.CreateBeamCircles();
            Assert.Equal(new[] { 10.0, 15, 20, 25, 30 }, circles.Select(c => Math.Round(c.Radius, 9)));
            Near(P(750, 0), circles[3].Center); Near(Vector3d.XAxis, circles[3].Normal);
            var side = beam.GetSidePlanes(1.0);
            Near(P(500, 0, 20), side.Item1.Origin); Near(P(500, 0, -20), side.Item2.Origin);

            BoundingBox bb = beam.GetBoundingBox(0);
            Near(P(0, -30, -30), bb.Min); Near(P(1000, 30, 30), bb.Max);
            Brep loft = beam.CreateBeamLoft();
            Assert.True(loft.IsSolid);
            Near(P(1000, 30, 30), loft.GetBoundingBox(true).Max);
            Near(-Vector3d.XAxis, beam.GetPlaneOrientedToShorterSide(0.8).ZAxis);

            Beam copy = beam.Duplicate();
            copy.Transform(Transform.Translation(new Vector3d(0, 0, 100)));
            Near(P(500, 0, 100), copy.GetMidPlane().Origin);
            Near(P(500, 0, 0), beam.GetMidPlane().Origin);
        }

        [Fact]
        public void Beam_RadiiAndEndsFollowArcLength_OnUnequalSegments()
        {
            // Vertex radii 10, 20, 30 at x = 0, 100, 1000 are resampled every 250 along the length: 10, 21.67, 24.44, 27.22, 30.
            var beam = new Beam(0, new Polyline(new[] { P(0, 0), P(100, 0), P(1000, 0) }), new double[] { 10, 20, 30 }, Line.Unset, null, 5);
            double t550 = beam.GetCP(P(550, 0));
            Assert.Equal(25, beam.GetInterpolatedRadius(t550), 6);
            Assert.Equal(25, beam.CreateBeamCircles().Single(c => c.Center.DistanceTo(P(550, 0)) < 1e-6).Radius, 6);
            Assert.Equal(25, beam.GetSidePlanes(t550).Item1.Origin.Z, 6);
            // x = 400 is nearer the start by length though past the middle of the parameter domain.
            Near(-Vector3d.XAxis, beam.GetPlaneOrientedToShorterSide(P(400, 0)).ZAxis);
        }

        [Fact]
        public void Beam_GivenPlanesAreSortedBlendedAndAdjusted()
        {
            // Planes listed end first: X turns from +Y at the start to +Z at the end.
            var planes = new[] { new Plane(P(1000, 0), Vector3d.ZAxis, -Vector3d.YAxis), new Plane(P(0, 0), Vector3d.YAxis, Vector3d.ZAxis) };
            var beam = new Beam(0, new Polyline(new[] { P(0, 0), P(1000, 0) }), new double[] { 20, 40 }, Line.Unset, planes);
            Assert.Equal(new[] { 0.0, 1.0 }, beam.GetParameters());
            double s = Math.Sqrt(0.5);
            Near(new Vector3d(0, s, s), beam.GetPlane(0.5).XAxis);
            Near(new Vector3d(0, Math.Cos(Math.PI / 8), Math.Sin(Math.PI / 8)), beam.GetXAxis(0.25));
            Assert.Equal(25, beam.GetInterpolatedRadius(0.25), 9);

            // An adjust line turns every frame by the angle that brings X onto the line at its start.
            var adjusted = new Beam(0, new Polyline(new[] { P(0, 0), P(1000, 0) }), new double[] { 20 }, new Line(P(0, 0), P(0, 0, 5)), planes);
            Near(Vector3d.ZAxis, adjusted.GetXAxis(0.0));
            Near(-Vector3d.YAxis, adjusted.GetXAxis(1.0));
        }

        [Fact]
        public void ElementsFromCCX_HalfLapNearParallelAndJointPoints()
        {
            // Half-lap: the male box spans 300 on both sides of the joint and is not trimmed.
            Element halfMale = Crossing(halfLap: true).elements["0;0"];
            BoundingBox half = Box(halfMale);
            Near(P(0, -40, -40), half.Min); Near(P(600, 40, 40), half.Max);
            // None of its segments lies on the female face, so none carries the box axis.
            Assert.All(halfMale.ev, v => Assert.False(v.IsValid));

            // Two beams meeting end to end at a slight angle: one box per beam, each 300 long, running back along its own beam.
            var axes = new List<Curve> { new Line(P(0, 0), P(1000, 0)).ToNurbsCurve(), new Line(P(1000, 0), P(2000, 100)).ToNurbsCurve() };
            var circles = new List<List<Circle>> { Circles(P(0, 0), P(1000, 0), 2, 40), Circles(P(1000, 0), P(2000, 100), 2, 50) };
            var par = new ElementsFromCCX(axes, circles, 0, new List<int>(), new List<Plane>(), new List<Line>(), 10, 0.2, 300, new List<Point3d>(), false);
            Element b0 = par.elements["0;0"], b1 = par.elements["1;1"];
            Near(P(1000, 0), b0.d.From); Near(P(1000, 0), b1.d.From);
            Assert.Equal(300, b0.d.Length, 6); Assert.Equal(300, b1.d.Length, 6);
            Assert.True(b0.d.To.X < 710 && b1.d.To.X > 1290);
            Assert.Equal(80, Box(b0).Max.Z - Box(b0).Min.Z, 6); Assert.Equal(100, Box(b1).Max.Z - Box(b1).Min.Z, 6);

            // Joint points: the first one whose nearest points on both axes are within tolerance decides; none within drops the pair.
            var jp = Crossing(jointPts: new List<Point3d> { P(5000, 0), P(300, 0, 5) });
            Assert.Equal(Tuple.Create(0.3, 0.5), jp.idParams.Single());
            Assert.Equal(2, jp.elements.Count());
            // A point 50 above the crossing is farther than the tolerance 10 from both axes.
            var none = Crossing(jointPts: new List<Point3d> { P(5000, 0), P(300, 0, 50) });
            Assert.Empty(none.elements);
            Assert.Empty(none.adjacency);
        }

        [Fact]
        public void ElementsFromCCX_IndicesNameBeamsAndPickComponentPlanes()
        {
            var planes = new List<Plane> { new Plane(P(1, 2, 3), Vector3d.ZAxis), new Plane(P(4, 5, 6), Vector3d.XAxis) };
            var byIndex = Crossing(indices: new List<int> { 7, 9 }, planes: planes);
            Assert.Equal(new[] { "7;0", "9;1" }, byIndex.elements.Select(k => k.Key).ToArray());
            Near(P(4, 5, 6), byIndex.elements["9;1"].plGroup.Origin);

            // Without indices one plane per beam is taken in beam order; beams sharing an index never join.
            var byBeam = Crossing(planes: planes);
            Near(P(1, 2, 3), byBeam.elements["0;0"].plGroup.Origin);
            Assert.Empty(Crossing(indices: new List<int> { 4, 4 }).elements);
        }
    }
}
