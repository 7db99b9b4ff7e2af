using System;
using System.Runtime.InteropServices;
namespace CADImport.Extensions.TTFGDI32Module;

/// <summary>
/// The ten bytes stay in this order, since field order is the layout this struct maps.
/// </summary>
internal struct PANOSE
{
	public byte bFamilyType;

	public byte bSerifStyle;

	public byte bWeight;

	public byte bProportion;

	public byte bContrast;

	public byte bStrokeVariation;

	public byte bArmStyle;

	public byte bLetterform;

	public byte bMidline;

	public byte bXHeight;
}
