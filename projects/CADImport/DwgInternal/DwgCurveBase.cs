/*
 * DwgEntity subclass with no members of its own; DwgLwPolylineEntity, DwgPolylineBase and
 * DwgPolyfaceMeshEntity derive from it.
 */
using System;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgCurveBase : DwgEntity
	{
	}
}
