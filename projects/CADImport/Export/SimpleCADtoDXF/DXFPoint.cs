namespace CADImport.Export.SimpleCADtoDXF
{
    /// <summary>
    /// A point (or a vector, or three scale factors) handed to DXFExport. A value type, so a
    /// point copied into a DXFData field or an ArrayList of points is not changed when the
    /// original is changed afterwards.
    /// </summary>
    public struct DXFPoint
    {
        public float X;
        public float Y;
        public float Z;

        public DXFPoint(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
