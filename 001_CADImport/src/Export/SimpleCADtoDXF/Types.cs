namespace CADImport.Export.SimpleCADtoDXF;

public enum ArcType
{
	Circle = 0,
	Ellipse = 1
}

/// <summary>
/// R14 is 0, so a default-initialized value selects R14.
/// </summary>
public enum AutoCADVersion
{
	R14 = 0,
	R2000 = 1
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
/// None is last (19), so a default-initialized value is ClosedFilled, not None.
/// </summary>
public enum DimensionArrowType
{
	ClosedFilled = 0,
	ClosedBlank = 1,
	Closed = 2,
	Dot = 3,
	ArchitecturalTick = 4,
	Oblique = 5,
	Open = 6,
	Origin = 7,
	Origin2 = 8,
	RightAngle = 9,
	Open30 = 10,
	DotSmall = 11,
	DotBlank = 12,
	DotSmallBlank = 13,
	Box = 14,
	BoxFilled = 15,
	DatumTriangle = 16,
	Integral = 17,
	UserArrow = 18,
	None = 19
}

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
	Rotated = 0,
	Aligned = 1,
	Angular = 2,
	Diameter = 3,
	Radius = 4,
	Angular3Point = 5,
	Ordinate = 6
}

public enum HatchBoundaryType
{
	PolyPolyline = 0,
	Circle = 1,
	Ellipse = 2
}

/// <summary>
/// Names and values match CADHatchStyle, so a cast between the two keeps the style.
/// </summary>
public enum HatchStyle
{
	Solid = 0,
	PatternData = 1,
	Horizontal = 2,
	Vertical = 3,
	FDiagonal = 4,
	BDiagonal = 5,
	Cross = 6,
	DiagCross = 7
}
