using System.Drawing;
namespace CADImport.CGM;

/// <summary>
/// Reports done out of count for the given stage.
/// </summary>
public delegate void CGMProgressEvent(ProgressStage stage, int done, int count);

internal enum CGMTypeEntity
{
	None = 0,
	Arc = 1,
	Circle = 2,
	CircularArcCenter = 3,
	CircularArcCenterClose = 4,
	Ellipse = 5,
	EllipticalArc = 6,
	EllipticalArcClose = 7,
	Polygone = 8,
	Polyline = 9,
	Rectangle = 10,
	Text = 11,
	PolyBezier = 12,
	DisjtPolyline = 13,
	Marker = 14
}

internal struct EntProperty
{
	public Color Color;

	public int TypeLine;

	public short Visibility;

	public double Width;

	public int WidthSpecificationMode;
}
