using System;
using System.Runtime.InteropServices;
namespace CADImport.Extensions.TTFGDI32Module;

/// <summary>
/// Win32 FIXED layout, with fract before val. The value is val + fract / 65536; for example, val 1
/// and fract 16384 give 1.25.
/// </summary>
internal struct Fixed
{
	public short fract;

	public short val;
}

/// <summary>
/// Field order and sizes follow Win32 GLYPHMETRICS, which marshaling depends on.
/// </summary>
internal struct GlyphMetrics
{
	public int gmBlackBoxX;

	public int gmBlackBoxY;

	public POINT gmptGlyphOrigin;

	public short gmCellIncX;

	public short gmCellIncY;
}

/// <summary>
/// Win32 MAT2 glyph transform. Identity is eM11 and eM22 with val 1 and every other field zero.
/// </summary>
internal struct Mat2
{
	[MarshalAs(UnmanagedType.Struct)]
	public Fixed eM11;

	[MarshalAs(UnmanagedType.Struct)]
	public Fixed eM12;

	[MarshalAs(UnmanagedType.Struct)]
	public Fixed eM21;

	[MarshalAs(UnmanagedType.Struct)]
	public Fixed eM22;
}

/// <summary>
/// Field order must follow Win32 OUTLINETEXTMETRIC. The otmp name fields are byte offsets from the
/// start of the structure, not pointers.
/// </summary>
internal struct OutlineTextmetric
{
	public uint otmSize;

	[MarshalAs(UnmanagedType.Struct)]
	public TEXTMETRIC otmTextMetrics;

	public byte otmFiller;

	[MarshalAs(UnmanagedType.Struct)]
	public PANOSE otmPanoseNumber;

	public uint otmfsSelection;

	public uint otmfsType;

	public int otmsCharSlopeRise;

	public int otmsCharSlopeRun;

	public int otmItalicAngle;

	public uint otmEMSquare;

	public int otmAscent;

	public int otmDescent;

	public uint otmLineGap;

	public uint otmsCapEmHeight;

	public uint otmsXHeight;

	[MarshalAs(UnmanagedType.Struct)]
	public RECT otmrcFontBox;

	public int otmMacAscent;

	public int otmMacDescent;

	public uint otmMacLineGap;

	public uint otmusMinimumPPEM;

	[MarshalAs(UnmanagedType.Struct)]
	public POINT otmptSubscriptSize;

	[MarshalAs(UnmanagedType.Struct)]
	public POINT otmptSubscriptOffset;

	[MarshalAs(UnmanagedType.Struct)]
	public POINT otmptSuperscriptSize;

	[MarshalAs(UnmanagedType.Struct)]
	public POINT otmptSuperscriptOffset;

	public uint otmsStrikeoutSize;

	public int otmsStrikeoutPosition;

	public int otmsUnderscoreSize;

	public int otmsUnderscorePosition;

	public int otmpFamilyName;

	public int otmpFaceName;

	public int otmpStyleName;

	public int otmpFullName;
}

/// <summary>
/// A point in fixed-point form, as used in glyph outline buffers.
/// </summary>
internal struct PointFX
{
	[MarshalAs(UnmanagedType.Struct)]
	public Fixed x;

	[MarshalAs(UnmanagedType.Struct)]
	public Fixed y;
}

/// <summary>
/// Header of a curve record. cpfx PointFX entries follow it in the buffer.
/// </summary>
internal struct TTPolyCurve
{
	public short wType;

	public short cpfx;
}

/// <summary>
/// cb is this contour's byte size including its curves, so the next contour starts cb bytes after
/// this header.
/// </summary>
internal struct TTPolygonHeader
{
	public int cb;

	public int dwType;

	[MarshalAs(UnmanagedType.Struct)]
	public PointFX start;
}
