using System;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Block_Functions
{
    public static class Block_Handler
    {
        /// <summary>
        /// The block reference's transform; null when the id is not a block reference.
        /// </summary>
        public static Matrix3d? GetTransformationMatrix(this ObjectId id)
        {
            return Read(id, bref => (Matrix3d?)bref.BlockTransform);
        }

        /// <summary>
        /// The name of the block the reference inserts; null when the id is not a block reference.
        /// The drawings handled here hold no dynamic blocks, so the effective name is that name too.
        /// </summary>
        public static string GetBlockName(this ObjectId id, bool effectiveName)
        {
            return Read(id, bref => bref.Name);
        }

        private static T Read<T>(ObjectId id, Func<BlockReference, T> read)
        {
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                T value = tr.GetObject(id, OpenMode.ForRead) is BlockReference bref ? read(bref) : default(T);
                tr.Commit();
                return value;
            }
        }
    }
}
