namespace CADImport
{
    using System;

    internal struct RegNetStatus
    {
        public string host;
        public int port;
        public bool connected;
    }

    public enum RenderMode
    {
        Wireframe,
        Solid,
        Points
    }

    public enum SHXKinds
    {
        NormSHX,
        BigSHX,
        UnicodeSHX
    }

    public enum SelectionEntityMode
    {
        Disabled,
        Enabled
    }

    public enum TTFSmoothing
    {
        None,
        Auto,
        Always
    }

    /// <summary>
    /// Serialized as its underlying number, so reordering or inserting members changes what
    /// previously stored values mean.
    /// </summary>
    [Serializable]
    public enum TextGeneration
    {
        Normal,
        Backward,
        UpSideDown
    }

    public delegate void VertexValueChange(Vertex3D val);
}
