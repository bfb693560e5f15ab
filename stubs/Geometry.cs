// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Geometry): points, vectors, extents and
// 4x4 affine matrices with real arithmetic, only the members CP_Load and its host here call.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public Point3d TransformBy(Matrix3d m)
        {
            return new Point3d(
                m[0, 0] * X + m[0, 1] * Y + m[0, 2] * Z + m[0, 3],
                m[1, 0] * X + m[1, 1] * Y + m[1, 2] * Z + m[1, 3],
                m[2, 0] * X + m[2, 1] * Y + m[2, 2] * Z + m[2, 3]);
        }

        public Vector3d GetVectorTo(Point3d point)
        {
            return new Vector3d(point.X - X, point.Y - Y, point.Z - Z);
        }

        public static Point3d operator +(Point3d p, Vector3d v)
        {
            return new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        }

        public override string ToString()
        {
            return FormattableString.Invariant($"({X},{Y},{Z})");
        }
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Vector3d operator /(Vector3d v, double d)
        {
            return new Vector3d(v.X / d, v.Y / d, v.Z / d);
        }
    }

    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max)
        {
            MinPoint = min;
            MaxPoint = max;
        }

        public Point3d MinPoint { get; }
        public Point3d MaxPoint { get; }
    }

    /// <summary>A 4x4 matrix acting on column vectors, kept row by row.</summary>
    public struct Matrix3d
    {
        private readonly double[] m;

        private Matrix3d(double[] values)
        {
            m = values;
        }

        internal double this[int row, int column] => m[row * 4 + column];

        public static Matrix3d Displacement(Vector3d v)
        {
            return new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });
        }

        /// <summary>Rotation by angle (radians, counter-clockwise) about axis through center.</summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            double length = Math.Sqrt(axis.X * axis.X + axis.Y * axis.Y + axis.Z * axis.Z);
            double x = axis.X / length, y = axis.Y / length, z = axis.Z / length;
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            var rotation = new Matrix3d(new double[]
            {
                t * x * x + c,     t * x * y - s * z, t * x * z + s * y, 0,
                t * x * y + s * z, t * y * y + c,     t * y * z - s * x, 0,
                t * x * z - s * y, t * y * z + s * x, t * z * z + c,     0,
                0,                 0,                 0,                 1,
            });
            return Displacement(new Vector3d(center.X, center.Y, center.Z)) * rotation
                * Displacement(new Vector3d(-center.X, -center.Y, -center.Z));
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var product = new double[16];
            for (int row = 0; row < 4; row++)
                for (int column = 0; column < 4; column++)
                    for (int k = 0; k < 4; k++)
                        product[row * 4 + column] += a[row, k] * b[k, column];
            return new Matrix3d(product);
        }

        /// <summary>leftSide × this.</summary>
        public Matrix3d PreMultiplyBy(Matrix3d leftSide)
        {
            return leftSide * this;
        }

        /// <summary>Gauss-Jordan elimination with partial pivoting.</summary>
        public Matrix3d Inverse()
        {
            var a = (double[])m.Clone();
            var inverse = Displacement(new Vector3d(0, 0, 0)).m; // the identity
            for (int column = 0; column < 4; column++)
            {
                int pivot = column;
                for (int row = column + 1; row < 4; row++)
                    if (Math.Abs(a[row * 4 + column]) > Math.Abs(a[pivot * 4 + column]))
                        pivot = row;
                if (a[pivot * 4 + column] == 0)
                    throw new InvalidOperationException("The matrix is singular.");
                for (int k = 0; k < 4; k++)
                {
                    Swap(a, pivot * 4 + k, column * 4 + k);
                    Swap(inverse, pivot * 4 + k, column * 4 + k);
                }
                double divisor = a[column * 4 + column];
                for (int k = 0; k < 4; k++)
                {
                    a[column * 4 + k] /= divisor;
                    inverse[column * 4 + k] /= divisor;
                }
                for (int row = 0; row < 4; row++)
                {
                    double factor = a[row * 4 + column];
                    if (row == column || factor == 0)
                        continue;
                    for (int k = 0; k < 4; k++)
                    {
                        a[row * 4 + k] -= factor * a[column * 4 + k];
                        inverse[row * 4 + k] -= factor * inverse[column * 4 + k];
                    }
                }
            }
            return new Matrix3d(inverse);
        }

        private static void Swap(double[] values, int i, int j)
        {
            double kept = values[i];
            values[i] = values[j];
            values[j] = kept;
        }
    }
}
