// The example host: it does AutoCAD's part for CP_Load and no more. It opens a drawing in the
// AutoCAD stand-in, draws a straight and a curve conveyor, loads CP_Load.dll's commands as
// NETLOAD does, and runs the commands named on standard input, which also answers their prompts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            Database db = Application.DocumentManager.Add("acad.dwt").Database;
            DrawConveyors(db);
            Console.WriteLine("Model space:");
            foreach (ObjectId id in ModelSpace(db))
                Console.WriteLine($"  {id.Handle,-4} {Open<BlockReference>(id).Name}");

            Dictionary<string, MethodInfo> commands = LoadCommands(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CP_Load.dll"));
            Console.WriteLine($"Commands: {string.Join(", ", commands.Keys)}");
            string name;
            while ((name = Console.ReadLine()) != null)
            {
                if (name.Trim().Length > 0)
                    Run(commands, name.Trim(), db);
            }
        }

        /// <summary>The straight conveyor, the curve conveyor and their supports.</summary>
        public static void DrawConveyors(Database db)
        {
            ObjectId support = Block(db, "SUPPORT", new Line(new Point3d(-100, 0, 0), new Point3d(100, 0, 0)));
            ObjectId frame = Block(db, "FRAME_L6000", new Line(new Point3d(0, 0, 0), new Point3d(6000, 0, 0)));
            ObjectId motor = Block(db, "MOTOR_M1", new Line(new Point3d(-200, -150, 0), new Point3d(200, 150, 0)));
            ObjectId conveyor = Block(db, "CONVEYOR");
            Insert(conveyor, frame, 0, 0, 0);
            Insert(conveyor, motor, 4500, 100, 0);
            // Placed at (10000, 5000) and turned 90°, so its x axis runs up the drawing.
            Insert(ModelSpaceId(db), conveyor, 10000, 5000, Math.PI / 2);
            // Half a unit past 500, 3000 and 5500 along it: CP_Load truncates each support's x,
            // so a support right on a whole number could come out one less by rounding error.
            foreach (int x in new[] { 500, 3000, 5500 })
                Insert(ModelSpaceId(db), support, 10000, 5000.5 + x, 0);

            ObjectId drive = Block(db, "BGH_CRV_M06_DriveStation_Left90_W800_R1000_InnerHead",
                new Line(new Point3d(-300, -400, 0), new Point3d(300, 400, 0)));
            ObjectId curve = Block(db, "CURVE");
            Insert(curve, drive, 0, 0, 0);
            Insert(ModelSpaceId(db), curve, 30000, 5000, 0);
            // Along the 1000 radius arc turning left about (30000, 6000).
            foreach (double degrees in new[] { 7.5, 32.5, 57.5, 82.5 })
            {
                double a = degrees * Math.PI / 180;
                Insert(ModelSpaceId(db), support, 30000 + 1000 * Math.Sin(a), 6000 - 1000 * Math.Cos(a), a);
            }
        }

        /// <summary>A new block definition holding the entities.</summary>
        public static ObjectId Block(Database db, string name, params Entity[] entities)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var record = new BlockTableRecord { Name = name };
                ((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite)).Add(record);
                tr.AddNewlyCreatedDBObject(record, true);
                foreach (Entity entity in entities)
                {
                    record.AppendEntity(entity);
                    tr.AddNewlyCreatedDBObject(entity, true);
                }
                tr.Commit();
                return record.ObjectId;
            }
        }

        /// <summary>A reference of block, appended to the block definition owner.</summary>
        public static ObjectId Insert(ObjectId owner, ObjectId block, double x, double y, double rotation)
        {
            var reference = new BlockReference(new Point3d(x, y, 0), block) { Rotation = rotation };
            return Open<BlockTableRecord>(owner).AppendEntity(reference);
        }

        public static ObjectId ModelSpaceId(Database db)
        {
            return Open<BlockTable>(db.BlockTableId)[BlockTableRecord.ModelSpace];
        }

        public static List<ObjectId> ModelSpace(Database db)
        {
            return Open<BlockTableRecord>(ModelSpaceId(db)).ToList();
        }

        public static T Open<T>(ObjectId id) where T : DBObject
        {
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                return (T)tr.GetObject(id, OpenMode.ForRead);
        }

        /// <summary>The assembly's [CommandMethod] methods by global name, as AutoCAD finds them.</summary>
        public static Dictionary<string, MethodInfo> LoadCommands(string path)
        {
            Type[] types;
            try
            {
                types = Assembly.LoadFrom(path).GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types built on WPF do not load under Mono; the commands are found on the others.
                types = e.Types.Where(t => t != null).ToArray();
            }
            return types.SelectMany(t => t.GetMethods())
                .Select(m => new { Method = m, Command = m.GetCustomAttribute<CommandMethodAttribute>() })
                .Where(c => c.Command != null)
                .ToDictionary(c => c.Command.GlobalName, c => c.Method, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Runs the command, then lists the texts it added to model space.</summary>
        public static void Run(Dictionary<string, MethodInfo> commands, string name, Database db)
        {
            if (!commands.TryGetValue(name, out MethodInfo method))
            {
                Console.WriteLine($"Unknown command \"{name}\".");
                return;
            }
            var before = new HashSet<ObjectId>(ModelSpace(db));
            try
            {
                method.Invoke(method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType), null);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine($"\nCommand {name} failed: {e.InnerException.Message}");
            }
            foreach (ObjectId id in ModelSpace(db).Where(id => !before.Contains(id)))
            {
                if (Open<DBObject>(id) is DBText text)
                    Console.WriteLine($"  TEXT {text.TextString,-6} at {text.Position}");
            }
        }
    }
}
