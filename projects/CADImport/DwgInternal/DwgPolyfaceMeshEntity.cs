/*
 * Declares a DwgCurveBase subclass that adds no members of its own.
 */
using System;
using CADImport;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgPolyfaceMeshEntity : DwgCurveBase
	{
	}
}
