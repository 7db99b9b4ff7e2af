using System;
using System.Drawing;
namespace CADImport;

[Serializable]
public enum CADActiveColor
{
	acIndexColor = 0,
	acRGBColor = 1
}

[Serializable]
public enum CADBorderType
{
	None = 0,
	Global = 1,
	Ratio = 2
}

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
	Gray = 2
}

/// <summary>
/// Called once per entity. In the export presenters, the counting handlers always return true.
/// </summary>
public delegate bool CADEntityProc(CADEntity Ent);

/// <summary>
/// Names and values match SimpleCADtoDXF.HatchStyle, so a cast between the two keeps the style.
/// </summary>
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
	DiagCross = 7
}

[Serializable]
public enum CADHatchType
{
	None = 0,
	Polyline = 1,
	Circle = 2,
	Ellipse = 3,
	Spline = 4,
	Stop = 5
}

[Serializable]
public enum CADSpace
{
	S2D = 0,
	S3D = 1,
	Undefined = 2
}

public enum CADTextHorizontalAlign
{
	Left = 0,
	Center = 1,
	Right = 2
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
	Indexes = 6
}

public enum CADTypePoints
{
	Solid = 0,
	Dotted = 1,
	Lines = 2
}

/// <summary>
/// Default (10) comes after the six face views and the four isometric views.
/// </summary>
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
	Default = 10
}

/// <summary>
/// Numbered in release order, so versions can be compared with &lt; and &gt;.
/// </summary>
[Serializable]
internal enum DWGVersion
{
	ACR9 = 0,
	ACR10 = 1,
	ACR11 = 2,
	ACR12 = 3,
	ACR13 = 4,
	ACR14 = 5,
	ACR2000 = 6,
	ACR2004 = 7,
	ACR2007 = 8,
	ACR2010 = 9
}

/// <summary>
/// Each member is a single bit in a ulong, so members can be combined. Example: DIMASZ | DIMTXT is
/// 32769.
/// </summary>
[Flags]
public enum DimName : ulong
{
	None = 0uL,
	DIMASZ = 1uL,
	DIMBLK1 = 2uL,
	DIMBLK2 = 4uL,
	DIMSD1 = 8uL,
	DIMSD2 = 16uL,
	DIMSE1 = 32uL,
	DIMSE2 = 64uL,
	DIMCLRD = 128uL,
	DIMCLRE = 256uL,
	DIMCLRT = 512uL,
	DIMLWD = 1024uL,
	DIMLWE = 2048uL,
	DIMTIX = 4096uL,
	DIMLFAC = 8192uL,
	DIMDEC = 16384uL,
	DIMTXT = 32768uL,
	DIMTAD = 65536uL,
	DIMTXSTY = 131072uL,
	DIMGAP = 262144uL,
	DIMEXE = 524288uL,
	DIMEXO = 1048576uL,
	DIMTIH = 2097152uL,
	DIMTOH = 4194304uL
}

[Serializable]
public struct DimStyleStruct
{
	public bool Alt;

	public double AltF;

	public string APost;

	public double Asz;

	public byte Blk;

	public byte Blk1;

	public byte Blk2;

	public byte LrBlk;

	public double Cen;

	public Color ClrD;

	public Color ClrE;

	public Color ClrT;

	public bool SD1;

	public bool SD2;

	public bool SE1;

	public bool SE2;

	public int Dec;

	public double Exe;

	public double Exo;

	public double Gap;

	public double LFac;

	public double LwD;

	public double LwE;

	public string Post;

	public double Scale;

	public int Tad;

	public bool Tih;

	public int Tix;

	public bool Toh;

	public double Txt;
}

/// <summary>
/// Stored in one byte. Center (0) is the default value.
/// </summary>
[Serializable]
public enum DimTextPosVert : byte
{
	Center = 0,
	Above = 1,
	OutSide = 2,
	JIS = 3
}

public enum DrawGraphicsMode : byte
{
	None = 0,
	GDIPlus = 1,
	Export = 2,
	WPF = 3
}

public delegate void EndDraw(RectangleF rect, Graphics graph);

public delegate void EndThread();

/// <summary>
/// Entity is -1, outside the specific kinds, which start at 0.
/// </summary>
[Serializable]
public enum EntityType
{
	Entity = -1,
	Line = 0,
	Solid = 1,
	Circle = 2,
	Arc = 3,
	Ellipse = 4,
	Polyline = 5,
	LWPolyline = 6,
	Spline = 7,
	Insert = 8,
	Dimension = 9,
	MText = 10,
	Text = 11,
	Attdef = 12,
	Attrib = 13,
	_3DFace = 14,
	Point = 15,
	Hatch = 16,
	Viewport = 17,
	Leader = 18,
	PolyPolygon = 19,
	CurvePolygon = 20,
	ImageEnt = 21,
	GradientPolygon = 22,
	CurvePolygon2 = 23,
	Region = 24,
	_3DSolid = 25,
	Body = 26,
	FlatPoly = 27,
	FlatHatch = 28,
	Ole2Frame = 29,
	DWGPolyline = 30,
	Trace = 31,
	Pattern = 32,
	Gradient = 33,
	ACADTable = 33,
	XRef = 43,
	Proxy = 44,
	Layer = 45,
	FlatEntity = 46,
	ImageDef = 47,
	EmptyObject = 32,
	Wipeout = 40,
	Tolerance = 41,
	MLine = 42,
	Shape = 34,
	Helix = 35
}

public delegate void EventHandler(object Sender);

public delegate void FPointProc(DPoint P);

/// <summary>
/// Each file extension has its own member. Undefined (33) follows the last real format.
/// </summary>
public enum FileFormat
{
	Bmp = 0,
	Wmf = 1,
	Emf = 2,
	Jpg = 3,
	Jpeg = 4,
	Tif = 5,
	Tiff = 6,
	Gif = 7,
	Png = 8,
	Dxf = 9,
	Dxt = 10,
	Plt = 11,
	Hgl = 12,
	Hg = 13,
	Hpg = 14,
	Plo = 15,
	Hp = 16,
	Hp1 = 17,
	Hp2 = 18,
	Hp3 = 19,
	Hpgl = 20,
	Hpgl2 = 21,
	Hpp = 22,
	Gl = 23,
	Gl2 = 24,
	Prn = 25,
	Spl = 26,
	Rtl = 27,
	Pcl = 28,
	Cgm = 29,
	Svg = 30,
	Swf = 31,
	Pdf = 32,
	Undefined = 33
}

[Serializable]
internal enum FloatFormat
{
	General = 0,
	Exponent = 1,
	Fixed = 2,
	Number = 3,
	Currency = 4
}

[Serializable]
internal struct FontParams
{
	public double above;

	public double below;

	public double width;

	public double height;

	public double left;

	public double bottom;

	public double right;

	public double top;

	public double after;

	public double dy;

	public double dx;
}

/// <summary>
/// Copies state from entity into the implementing object.
/// </summary>
public interface IAssign<T>
{
	void Assign(T entity);
}

[Serializable]
internal enum ImportMode
{
	View = 0,
	Import = 1
}

/// <summary>
/// Values 0 to 20 follow the DXF INSUNITS codes, so they can be written and read back as those
/// integers.
/// </summary>
[Serializable]
public enum InsUnitsStruct
{
	Unitless = 0,
	Inches = 1,
	Feet = 2,
	Miles = 3,
	Millimeters = 4,
	Centimeters = 5,
	Meters = 6,
	Kilometers = 7,
	Microinches = 8,
	Mils = 9,
	Yards = 10,
	Angstroms = 11,
	Nanometers = 12,
	Microns = 13,
	Decimeters = 14,
	Decameters = 15,
	Hectometers = 16,
	Gigameters = 17,
	Astronomical = 18,
	Lightyears = 19,
	Parsecs = 20
}

[Serializable]
internal enum IntersectionMode
{
	None = 0,
	Point = 1,
	Line = 2,
	Plane = 3
}

/// <summary>
/// Starts at 1, so a zero-initialized field holds no defined member.
/// </summary>
public enum LicenseType
{
	Register = 1,
	Floating = 2
}

[Serializable]
internal struct LineWithBaseP
{
	public DPoint P1;

	public DPoint P2;

	public DPoint BP;
}

[Serializable]
public enum PenStyle
{
	Solid = 0,
	Dash = 1,
	Dot = 2,
	DashDot = 3,
	DashDotDot = 4,
	Clear = 5,
	InsideFrame = 6
}

[Serializable]
internal enum PointClassify
{
	LEFT = 0,
	RIGHT = 1,
	BEYOND = 2,
	BEHIND = 3,
	BETWEEN = 4,
	ORIGIN = 5,
	DESTINATION = 6
}

public delegate void PointValueChange(Point3D val);

internal enum PrimitiveType : byte
{
	Lines = 0,
	LineStrip = 1,
	Polygon = 2
}

[Serializable]
internal enum ProductType
{
	Viewer = 0,
	Editor = 1
}

[Serializable]
public enum ProgressStage
{
	Starting = 0,
	Running = 1,
	Ending = 2
}

internal struct RegNetStatus
{
	public string host;

	public int port;

	public bool connected;
}

public enum RenderMode
{
	Wireframe = 0,
	Solid = 1,
	Points = 2
}

public enum SHXKinds
{
	NormSHX = 0,
	BigSHX = 1,
	UnicodeSHX = 2
}

public enum SelectionEntityMode
{
	Disabled = 0,
	Enabled = 1
}

[Serializable]
public enum TextGeneration
{
	Normal = 0,
	Backward = 1,
	UpSideDown = 2
}

public delegate void VertexValueChange(Vertex3D val);
