/*
 * Shared enums and delegate types for the CAD import layer. They cover colour modes, border and
 * draw modes, hatch styles and boundary types, 2D or 3D space, text alignment and text positions,
 * point styles and view directions. Two callbacks are also declared, one taking an entity and one
 * taking an external reference.
 */
using System;

namespace CADImport
{
    [Serializable]
    internal enum CADActiveColor
    {
        acIndexColor = 0,
        acRGBColor = 1,
    }

    [Serializable]
    public enum CADBorderType
    {
        None = 0,
        Global = 1,
        Ratio = 2,
    }

    /// <summary>
    /// Working values for coordinate calculation: scaled and unscaled x and y, a rotation matrix,
    /// the real layout centre and an integer nullCoord flag.
    /// </summary>
    [Serializable]
    internal struct CADCalcCoordsStruct
    {
        public double xScaled;
        public double yScaled;
        public double x;
        public double y;
        public CADMatrix rot;
        public DPoint realLayoutCenter;
        public int nullCoord;
    }

    [Serializable]
    public enum CADDrawMode
    {
        Normal = 0,
        Black = 1,
        Gray = 2,
    }

    /// <summary>
    /// Callback over one entity; the bool it returns goes back to whoever invokes it.
    /// </summary>
    public delegate bool CADEntityProc(CADEntity Ent);

    [Serializable]
    public enum CADHatchStyle
    {
        Solid = 0,
        PatternData = 1,
        Horizontal = 2,
        Vertical = 3,
        FDiagonal = 4,
        BDiagonal = 5,
        Cross = 6,
        DiagCross = 7,
    }

    [Serializable]
    public enum CADHatchType
    {
        None = 0,
        Polyline = 1,
        Circle = 2,
        Ellipse = 3,
        Spline = 4,
        Stop = 5,
    }

    [Serializable]
    public enum CADSpace
    {
        S2D = 0,
        S3D = 1,
        Undefined = 2,
    }

    public enum CADTextHorizontalAlign
    {
        Left = 0,
        Center = 1,
        Right = 2,
    }

    [Serializable]
    internal enum CADTextPos
    {
        None = 0,
        Fraction = 1,
        Denominator = 2,
        Word = 3,
        HiWord = 4,
        LowWord = 5,
        Indexes = 6,
        Division = 7,
        DivisionHi = 8,
        DivisionLow = 9,
        DivisionD = 10,
    }

    internal enum CADTypePoints
    {
        Solid = 0,
        Dotted = 1,
        Lines = 2,
    }

    [Serializable]
    public enum CADViewDirection
    {
        Top = 0,
        Bottom = 1,
        Left = 2,
        Right = 3,
        Front = 4,
        Back = 5,
        SWIsometric = 6,
        SEIsometric = 7,
        NWIsometric = 8,
        NEIsometric = 9,
        Default = 10,
    }

    /// <summary>
    /// Resolver for an external reference and its file name; AIsResolve is passed by ref so the
    /// resolver can set it for the caller.
    /// </summary>
    public delegate bool CADXRefResolver(CADXRef AXref, string AFileName, ref bool AIsResolve);
}
