namespace OpenGL.Math
{
    /// <summary>
    /// A point or vector of three doubles, as the tesselator takes and gives vertices.
    /// </summary>
    public struct Vector3d
    {
        public double X;
        public double Y;
        public double Z;

        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
