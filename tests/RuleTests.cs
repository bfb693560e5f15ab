/*
 * Checks the rules CPLOAD depends on by calling the parser and processor classes directly, on
 * small conveyors built with the Drawings helper. Each drawing is a conveyor block holding
 * references to named blocks at given x positions. Parse runs the whole pipeline: it starts
 * ConveyorLoadParser on the conveyor and then hands each load element it finds to a single
 * LoadProcessor. The span tests then ask that processor for the point loads between two supports.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace CP_Load.Tests
{
    /// <summary>The rules CPLOAD rests on, each through the class that holds it, on small drawings.</summary>
    public class RuleTests
    {
        [Fact]
        public void A_point_load_is_shared_bilinearly_between_the_four_corners()
        {
            // a = b = 250 on a 1000 by 500 frame: the pinned corner (xe, width) takes 250/1000 × 250/500.
            int[] r = HelperFunctions.CalculatePointLoad(new PointLoad(250, 0, 8000), 0, 1000, 500);

            // The corner load is 8000 × 0.25 × 0.5 = 1000, and truncation may leave 999.
            Assert.InRange(r[2], 999, 1000);
            Assert.InRange(r.Sum(), 7996, 8000); // each reaction is truncated
            // 8000 × 0.75 × 0.5 = 3000 for the corner at (xe, 0).
            Assert.InRange(r[1], 2999, 3000); // (1 − 0.25) × (1 − 0.5)
        }

        [Fact]
        public void Nested_blocks_match_LoadDB_by_name_prefix_and_others_are_skipped()
        {
            Database db = Drawings.New();
            // The expected element list names MOTOR_M1 as MOTOR, and SUPPORT adds no element.
            ObjectId conveyor = Drawings.Conveyor(db, ("MOTOR_M1", 0, Drawings.Box(100)), ("SUPPORT", 0, Drawings.Box(100)));
            var parser = new ConveyorLoadParser();

            Assert.True(parser.InitConveyor(conveyor, out _));
            Assert.Equal(new[] { "MOTOR" }, parser.GetLoadElements().Select(e => e.Item1.name));

            // A conveyor holding only a SUPPORT block has no load element, so InitConveyor fails
            // with an error.
            ObjectId bare = Drawings.Conveyor(Drawings.New(), ("SUPPORT", 0, Drawings.Box(100)));
            Assert.False(new ConveyorLoadParser().InitConveyor(bare, out string error));
            Assert.Equal("no load elements identified.", error);
        }

        static (LoadProcessor processor, bool parsed, string message) Parse(params (string block, double x, Entity[] geometry)[] parts) =>
            Parse(Drawings.Conveyor(Drawings.New(), parts));

        static (LoadProcessor processor, bool parsed, string message) Parse(ObjectId conveyor)
        {
            var parser = new ConveyorLoadParser();
            Assert.True(parser.InitConveyor(conveyor, out _));
            var processor = new LoadProcessor();
            string message = null;
            // All stops at the first element that is refused, so message carries that refusal's
            // text.
            bool parsed = parser.GetLoadElements().All(e => processor.TryParseLoadElement(e.Item2, e.Item1, out message));
            return (processor, parsed, message);
        }

        [Fact]
        public void Load_blocks_without_a_length_or_a_geometry_are_refused()
        {
            var uniform = Parse(("FRAME_X", 0, Drawings.Box(100)));
            Assert.False(uniform.parsed);
            Assert.Equal("Error : FRAME_X's length information is not found", uniform.message);

            var point = Parse(("MOTOR_M1", 0, new Entity[0]));
            Assert.False(point.parsed);
            // The expected text is what reading an empty Extents3d? throws, so a block with no
            // geometry fails with that exception's message.
            Assert.Equal(Assert.Throws<InvalidOperationException>(() => ((Extents3d?)null).Value).Message, point.message);
        }

        [Fact]
        public void Span_loads_take_a_load_on_the_shared_support_right_and_clip_uniform_loads()
        {
            // MOTOR 120 at 3000; FRAME_L6000 is 0.31 per unit from 0 to 6000.
            var loads = Parse(("FRAME_L6000", 0, Drawings.Box(100)), ("MOTOR_M1", 3000, Drawings.Box(100)));
            Assert.True(loads.parsed);

            var left = loads.processor.ExtractPointLoads(1000, 3000);
            var right = loads.processor.ExtractPointLoads(3000, 5000);

            // The frame is clipped to 1000..3000, which gives 0.31 × 2000 = 620 placed at the
            // span's middle. The motor at 3000 stays out of this span.
            Assert.Equal(new[] { "2000 620" }, left.Select(p => $"{p.LoadX} {p.LoadValue}"));
            // The motor, standing on the shared support at 3000, is counted in the right span
            // only.
            Assert.Equal(new[] { "3000 120", "4000 620" }, right.Select(p => $"{p.LoadX} {p.LoadValue}"));

            // The same frame turned half round at 6000 runs back to 0 and loads the span alike.
            var turned = Parse(Drawings.Conveyor(Drawings.New(), ("FRAME_L6000", 6000, Math.PI, Drawings.Box(100))));
            Assert.True(turned.parsed);
            // Turned by π at 6000, the frame covers 0..6000, so the left span again gets 620 at
            // 2000.
            Assert.Equal(new[] { "2000 620" }, turned.processor.ExtractPointLoads(1000, 3000).Select(p => $"{p.LoadX} {p.LoadValue}"));
        }
    }
}
