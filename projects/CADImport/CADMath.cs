namespace CADImport
{
    /// <summary>
    ///     Some static math functions.
    /// </summary>
    public abstract class CADMath
    {
        /// <summary>
        ///     accuracy.
        /// </summary>
        public const double accuracy = 1e-6;

        /// <summary>
        /// A constant for 1/64.
        /// </summary>
        public const double one_64 = 1.0 / 64;

        ///<summary>
        ///     Double sqr.
        ///</summary>
        public static double Sqr(double X)
        {
            return X * X;
        }

        ///<summary>
        ///     Degree to radian.
        ///</summary>
        /// <param name="Angle">The angle in degrees. Angle can be in any range</param>
        public static double Radian(double Angle)
        {
            return Angle * System.Math.PI / 180;
        }

        /// <summary>
        ///     Swap two doubles.
        /// </summary>
        /// <param name="A">Double A</param>
        /// <param name="B">Double B</param>     
        public static void SwapDouble(ref double A, ref double B)
        {
            double x = A;
            A = B;
            B = x;
        }

        /// <summary>
        /// Makes a projection computation for a 3D to 2D. 
        /// This picks only the X and Y component of the transformation.
        /// </summary>
        /// <param name="inPoint">The 3D point to transform.</param>
        /// <param name="matrix">The transformation matrix.</param>
        /// <param name="x">The resulting X component.</param>
        /// <param name="y">The resulting Y component.</param>
        internal static void TransformPoint3DToXY(DPoint inPoint, CADMatrix matrix, ref double x, ref double y)
        {
            // Row-major 4x4 layout: indices 0, 4 and 8 are the X column, and 12 is the X
            // translation.
            x = inPoint.X * matrix.data[0] +
                inPoint.Y * matrix.data[4] +
                inPoint.Z * matrix.data[8] +
                matrix.data[12];

            // Indices 1, 5, 9 and 13 give Y the same way; Z is not computed.
            y = inPoint.X * matrix.data[1] +
                inPoint.Y * matrix.data[5] +
                inPoint.Z * matrix.data[9] +
                matrix.data[13];
        }

        /// <summary>
        /// Makes a projection computation for a 2D to 2D.
        /// </summary>
        /// <param name="inPoint">The 2D point to transform.</param>
        /// <param name="matrix">The transformation matrix.</param>
        /// <param name="x">The resulting X component.</param>
        /// <param name="y">The resulting Y component.</param>
        internal static void TransformPoint2DToXY(CAD2DPoint inPoint, CADMatrix matrix, ref double x, ref double y)
        {
            // Same layout as the 3D form with Z taken as 0, so indices 8 and 9 are skipped.
            x = inPoint.X * matrix.data[0] +
            inPoint.Y * matrix.data[4] +
            matrix.data[12];

            y = inPoint.X * matrix.data[1] +
                inPoint.Y * matrix.data[5] +
                matrix.data[13];
        }

        /// <summary>
        /// Makes a transformation computation for a 3D to 3D.
        /// </summary>
        /// <param name="inPoint">The 3D point to transform.</param>
        /// <param name="matrix">The transformation matrix.</param>
        /// <param name="x">The resulting X component.</param>
        /// <param name="y">The resulting Y component.</param>
        /// <param name="z">The resulting Z component.</param>
        internal static void TransformPoint3DToXYZ(DPoint inPoint, CADMatrix matrix, ref double x, ref double y, ref double z)
        {
            // Uses the [row, column] indexer; row 3 is the translation, matching data[12..14] in
            // the flat layout.
            x = inPoint.X * matrix[0,0] + inPoint.Y * matrix[1,0] + inPoint.Z * matrix[2,0] + matrix[3,0];

            y = inPoint.X * matrix[0,1] + inPoint.Y * matrix[1,1] + inPoint.Z * matrix[2,1] + matrix[3,1];

            z = inPoint.X * matrix[0,2] + inPoint.Y * matrix[1,2] + inPoint.Z * matrix[2,2] + matrix[3,2];
        }
    }
}
