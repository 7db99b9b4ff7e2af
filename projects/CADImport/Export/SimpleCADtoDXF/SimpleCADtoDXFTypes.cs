namespace CADImport.Export.SimpleCADtoDXF
{
    public enum ArcType
    {
        Circle,
        Ellipse
    }

    /// <summary>
    /// R14 is zero, so an unset version means R14.
    /// </summary>
    public enum AutoCADVersion
    {
        R14,
        R2000
    }

    public struct DXFHatchPatternData
    {
        public float angle;
        public float basePointX;
        public float basePointY;
        public float offsetX;
        public float offsetY;
    }

    /// <summary>
    /// None is the last member, not zero, so an unset arrow defaults to ClosedFilled.
    /// </summary>
    public enum DimensionArrowType
    {
        ClosedFilled,
        ClosedBlank,
        Closed,
        Dot,
        ArchitecturalTick,
        Oblique,
        Open,
        Origin,
        Origin2,
        RightAngle,
        Open30,
        DotSmall,
        DotBlank,
        DotSmallBlank,
        Box,
        BoxFilled,
        DatumTriangle,
        Integral,
        UserArrow,
        None
    }

    /// <summary>
    /// A default instance has ClosedFilled arrows and every size and offset at zero.
    /// </summary>
    public struct DimensionStyle
    {
        public DimensionArrowType arrow1;
        public DimensionArrowType arrow2;
        public int arrowBlock1;
        public int arrowBlock2;
        public float arrowSize;
        public float extLineExt;
        public float extLineOffset;
        public float textHeight;
        public float textOffset;
    }

    public enum DimensionType
    {
        Rotated,
        Aligned,
        Angular,
        Diameter,
        Radius,
        Angular3Point,
        Ordinate
    }

    public enum HatchBoundaryType
    {
        PolyPolyline,
        Circle,
        Ellipse
    }

    /// <summary>
    /// Solid is zero, so it is the default for an unset style.
    /// </summary>
    public enum HatchStyle
    {
        Solid,
        PatternData,
        Horizontal,
        Vertical,
        FDiagonal,
        BDiagonal,
        Cross,
        DiagCross
    }
}
