namespace CADImport.CGM
{
    using System;
    using System.Drawing;

    public delegate void CGMProgressEvent(ProgressStage stage, int done, int count);

    internal enum CGMTypeEntity
    {
        None,
        Arc,
        Circle,
        CircularArcCenter,
        CircularArcCenterClose,
        Ellipse,
        EllipticalArc,
        EllipticalArcClose,
        Polygone,
        Polyline,
        Rectangle,
        Text,
        PolyBezier,
        DisjtPolyline,
        Marker
    }

    internal struct EntProperty
    {
        public Color Color;
        public int TypeLine;
        public short Visibility;
        public double Width;
        public int WidthSpecificationMode;
    }

    /// <summary>
    /// Stored in a byte. None is zero, which is the value of any unset field.
    /// </summary>
    internal enum IntPrecision : byte
    {
        None,
        ShortInt,
        Byte,
        SmallInt,
        Word,
        Int24,
        Int32,
        UInt32
    }

    internal enum RealPrecision : byte
    {
        None,
        Single,
        Double,
        Fixed,
        Fixed64
    }

    /// <summary>
    /// A default instance has every precision None and Type Integer.
    /// </summary>
    internal struct VDCPrecision
    {
        public IntPrecision Index;
        public IntPrecision Integer;
        public RealPrecision Real;
        public VDCType Type;
    }

    /// <summary>
    /// Integer is zero, so it is the default.
    /// </summary>
    internal enum VDCType : byte
    {
        Integer,
        Real
    }
}
