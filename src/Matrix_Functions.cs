using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Block_Functions;

namespace Matrix_Functions
{
    public static class Matrix_Handler
    {
        /// <summary>
        /// The block reference's transform, from its block's coordinates to the space it stands in.
        /// </summary>
        public static Matrix3d GetTransMatrix(ObjectId id)
        {
            return id.GetTransformationMatrix().Value;
        }
    }
}
