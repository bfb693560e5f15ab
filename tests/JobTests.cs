using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Example;
using Xunit;

namespace CP_Load.Tests
{
    /// <summary>The jobs, run as the host runs them, on the example's drawing with the default settings.</summary>
    public class JobTests
    {
        // Handles in the example's drawing, as it lists them.
        const string Straight = "C", StraightSupports = "D E F", Curve = "14", CurveSupports = "15 16 17 18";

        static Database ExampleDrawing()
        {
            Database db = Drawings.New();
            Program.DrawConveyors(db);
            return db;
        }

        [Fact]
        public void CPLOAD_on_a_straight_conveyor_prints_and_labels_each_support_reaction()
        {
            Database db = ExampleDrawing();

            string output = Drawings.Run(db, "CPLOAD", $"{Straight}\n{StraightSupports}\n");

            // Conveyor x: frame 0..6000 at 0.31 + 54/1000 per unit, motor 120 at (4500, 100),
            // supports 500, 3000, 5500, a frame 1000 wide.
            // Span 0..3000: frame 1092 at 1500 (a 1000 of 2500, b 500): 327.6 ×2 left, 218.4 ×2 right.
            // Span 3000..: frame 1092 at 4500: 218.4 ×2 left, 327.6 ×2 right; motor (a 1500,
            // b 600): up 28.8 and down 19.2 left, up 43.2 and down 28.8 right.
            // Truncated and summed: up 327, 464, 370, down 327, 455, 355; in tens 330 460 370,
            // 330 460 360 (45.5 and 35.5 go to the even ten).
            Assert.Contains("    330     460     370 \n    330     460     360 ", output);
            Assert.Contains("#Total Loadings : 2310 Kg", output);
            // Conveyor at (10000, 5000) turned 90°: (x − 50, ±800) lands at (10000 ∓ 800, 4950 + x).
            var labels = Drawings.Texts(db).Select(t => $"{t.TextString} {t.Position}");
            Assert.Equal(new[]
            {
                "3.3 (9200,5450,0)", "3.3 (10800,5450,0)",
                "4.6 (9200,7950,0)", "4.6 (10800,7950,0)",
                "3.7 (9200,10450,0)", "3.6 (10800,10450,0)",
            }, labels);
        }

        [Fact]
        public void CPLOAD_on_a_curve_conveyor_labels_the_curve_supports_only()
        {
            Database db = ExampleDrawing();

            string output = Drawings.Run(db, "CPLOAD", $"{Curve}\n{CurveSupports}\n");

            // Left90, W800, R1000: (2 × 90 + 20) × 0.8 = 160, arc 1570.8 adds 30 and 24 per
            // 1000 of it: 244.8 over 4 supports and 2 sides = 30.6; the inner head support
            // adds 30. Labels at (0, ±800) turned about (0, 1000) by 7.5°, 32.5°, 57.5°, 82.5°.
            Assert.DoesNotContain("#Parse Load Elemenets", output);
            var texts = Drawings.Texts(db);
            Assert.Equal(new[] { "0.3", "0.3", "0.3", "0.3", "0.3", "0.3", "0.6", "0.3" }, texts.Select(t => t.TextString));
            for (int i = 0; i < 4; i++)
            {
                double a = (7.5 + 25 * i) * Math.PI / 180;
                AssertAt(texts[2 * i], 30000 + 200 * Math.Sin(a), 6000 - 200 * Math.Cos(a));
                AssertAt(texts[2 * i + 1], 30000 + 1800 * Math.Sin(a), 6000 - 1800 * Math.Cos(a));
            }
        }

        static void AssertAt(DBText text, double x, double y)
        {
            Assert.Equal(x, text.Position.X, 6);
            Assert.Equal(y, text.Position.Y, 6);
        }

        [Fact]
        public void CPLOAD_with_one_support_says_so_and_adds_no_label()
        {
            Database db = ExampleDrawing();

            string output = Drawings.Run(db, "CPLOAD", $"{Straight}\nD\n");

            Assert.Contains("not enough supports.", output);
            Assert.Empty(Drawings.Texts(db));
        }

        [Theory]
        [InlineData("\n")]    // cancelled
        [InlineData("2\n")]   // model space, no block reference
        [InlineData("FF\n")]  // names nothing
        public void CPLOAD_ends_at_a_failed_conveyor_pick(string answer)
        {
            Database db = ExampleDrawing();

            string output = Drawings.Run(db, "CPLOAD", answer);

            Assert.DoesNotContain("Please Select Supports", output);
        }

        [Fact]
        public void CPLOADSETTING_saves_the_values_CPLOAD_reads()
        {
            var before = new settings_vm();
            try
            {
                new settings_vm { LiveLoad = 45, SupportWeight = 25, SafetyFactor = 1.5 }.Save();

                Properties.Settings.Default.Reload(); // from the saved user settings
                var reread = new settings_vm();
                Assert.Equal((45.0, 25.0, 1.5), (reread.LiveLoad, reread.SupportWeight, reread.SafetyFactor));
                var stored = Properties.Settings.Default;
                Assert.Equal((45.0, 25.0, 1.5), (stored.LiveLoad, stored.SupportWeight, stored.SafetyFactor));
            }
            finally
            {
                before.Save();
            }
        }
    }
}
