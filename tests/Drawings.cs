using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Example;

namespace CP_Load.Tests
{
    /// <summary>New drawings in the AutoCAD stand-in, and commands run on them as the host runs them.</summary>
    static class Drawings
    {
        static readonly Dictionary<string, MethodInfo> Commands = Program.LoadCommands(typeof(CP_Load.Commands).Assembly.Location);

        public static Database New() => Application.DocumentManager.Add("").Database;

        /// <summary>A conveyor block at the origin holding references of the named blocks at the given x.</summary>
        public static ObjectId Conveyor(Database db, params (string block, double x, Entity[] geometry)[] parts) =>
            Conveyor(db, parts.Select(p => (p.block, p.x, 0.0, p.geometry)).ToArray());

        /// <summary>The same, each block turned by rotation (radians) about its insertion point.</summary>
        public static ObjectId Conveyor(Database db, params (string block, double x, double rotation, Entity[] geometry)[] parts)
        {
            ObjectId conveyor = Program.Block(db, "CONVEYOR");
            foreach (var part in parts)
                Program.Insert(conveyor, Program.Block(db, part.block, part.geometry), part.x, 0, part.rotation);
            return Program.Insert(Program.ModelSpaceId(db), conveyor, 0, 0, 0);
        }

        public static Entity[] Box(double halfSize) =>
            new Entity[] { new Line(new Point3d(-halfSize, -halfSize, 0), new Point3d(halfSize, halfSize, 0)) };

        /// <summary>Runs the command with the answers on standard input; returns what it printed.</summary>
        public static string Run(Database db, string command, string answers)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetIn(new StringReader(answers));
            Console.SetOut(output);
            try
            {
                Program.Run(Commands, command, db);
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        public static List<DBText> Texts(Database db) =>
            Program.ModelSpace(db).Select(Program.Open<DBObject>).OfType<DBText>().ToList();
    }
}
