// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.DatabaseServices): an in-memory drawing
// whose objects are opened by ObjectId, with only the members CP_Load and its host here call.
// Transactions open objects directly; there is no undo, so Commit and Dispose have nothing to do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead,
        ForWrite,
    }

    /// <summary>The number a drawing gives each of its objects; written in hexadecimal.</summary>
    public struct Handle
    {
        public Handle(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public override string ToString()
        {
            return Value.ToString("X");
        }
    }

    public struct ObjectId
    {
        internal ObjectId(DBObject target)
        {
            Target = target;
        }

        internal DBObject Target { get; }

        public static ObjectId Null => default(ObjectId);

        public Handle Handle => Target.Handle;

        public RXClass ObjectClass => new RXClass(Target.DxfName);

        public static bool operator ==(ObjectId a, ObjectId b) => a.Target == b.Target;

        public static bool operator !=(ObjectId a, ObjectId b) => a.Target != b.Target;

        public override bool Equals(object obj) => obj is ObjectId other && other == this;

        public override int GetHashCode() => Target == null ? 0 : Target.GetHashCode();
    }

    public static class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; }
    }

    public sealed class Database
    {
        private readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();

        /// <summary>A new drawing: a block table holding an empty model space.</summary>
        internal Database()
        {
            TransactionManager = new TransactionManager();
            var blockTable = new BlockTable();
            BlockTableId = Add(blockTable);
            blockTable.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
        }

        public TransactionManager TransactionManager { get; }

        public ObjectId BlockTableId { get; }

        internal ObjectId Add(DBObject o)
        {
            o.Database = this;
            o.Handle = new Handle(objects.Count + 1);
            objects.Add(o.Handle.Value, o);
            return o.ObjectId;
        }

        internal bool TryGetObjectId(long handle, out ObjectId id)
        {
            id = objects.TryGetValue(handle, out DBObject o) ? o.ObjectId : ObjectId.Null;
            return o != null;
        }
    }

    public sealed class TransactionManager
    {
        internal TransactionManager() { }

        public Transaction StartTransaction() => new Transaction();
    }

    public sealed class Transaction : IDisposable
    {
        internal Transaction() { }

        public DBObject GetObject(ObjectId id, OpenMode mode) => id.Target;

        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }

        public void Commit() { }

        public void Dispose() { }
    }

    public abstract class DBObject
    {
        internal Database Database { get; set; }

        internal Handle Handle { get; set; }

        internal abstract string DxfName { get; }

        public ObjectId ObjectId => Database == null ? ObjectId.Null : new ObjectId(this);
    }

    public abstract class Entity : DBObject
    {
        /// <summary>The extents of the entity's geometry; null where it has none.</summary>
        public Extents3d? Bounds
        {
            get
            {
                List<Point3d> points = Points().ToList();
                if (points.Count == 0)
                    return null;
                return new Extents3d(
                    new Point3d(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
                    new Point3d(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z)));
            }
        }

        /// <summary>The points whose extents bound the entity.</summary>
        internal virtual IEnumerable<Point3d> Points() => Enumerable.Empty<Point3d>();

        /// <summary>A drawing here is not shown on a screen, so there is nothing to highlight.</summary>
        public void Highlight() { }

        /// <summary>The layer, colour and style defaults: a drawing here has none of them.</summary>
        public void SetDatabaseDefaults() { }
    }

    public sealed class BlockTable : DBObject
    {
        private readonly Dictionary<string, ObjectId> records = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        internal override string DxfName => "TABLE";

        public ObjectId this[string name] => records[name];

        public ObjectId Add(BlockTableRecord record)
        {
            ObjectId id = Database.Add(record);
            records.Add(record.Name, id);
            return id;
        }
    }

    /// <summary>A block definition; enumerating it gives the ids of its entities.</summary>
    public sealed class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        private readonly List<ObjectId> entities = new List<ObjectId>();

        public static string ModelSpace => "*Model_Space";

        internal override string DxfName => "BLOCK_RECORD";

        public string Name { get; set; }

        /// <summary>The record must already be in a drawing's block table.</summary>
        public ObjectId AppendEntity(Entity entity)
        {
            ObjectId id = Database.Add(entity);
            entities.Add(id);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator() => entities.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class BlockReference : Entity
    {
        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position;
            BlockTableRecord = blockTableRecord;
        }

        internal override string DxfName => "INSERT";

        public Point3d Position { get; set; }

        /// <summary>Radians, counter-clockwise about the Z axis through Position.</summary>
        public double Rotation { get; set; }

        public ObjectId BlockTableRecord { get; }

        public string Name => ((BlockTableRecord)BlockTableRecord.Target).Name;

        /// <summary>Takes block coordinates to those of the space the reference stands in.</summary>
        public Matrix3d BlockTransform =>
            Matrix3d.Displacement(new Point3d(0, 0, 0).GetVectorTo(Position))
            * Matrix3d.Rotation(Rotation, new Vector3d(0, 0, 1), new Point3d(0, 0, 0));

        internal override IEnumerable<Point3d> Points()
        {
            Matrix3d transform = BlockTransform;
            return ((BlockTableRecord)BlockTableRecord.Target)
                .SelectMany(id => ((Entity)id.Target).Points())
                .Select(p => p.TransformBy(transform));
        }
    }

    public sealed class Line : Entity
    {
        private readonly Point3d start;
        private readonly Point3d end;

        public Line(Point3d startPoint, Point3d endPoint)
        {
            start = startPoint;
            end = endPoint;
        }

        internal override string DxfName => "LINE";

        internal override IEnumerable<Point3d> Points() => new[] { start, end };
    }

    public sealed class DBText : Entity
    {
        internal override string DxfName => "TEXT";

        public Point3d Position { get; set; }

        public double Height { get; set; }

        public string TextString { get; set; }
    }
}
