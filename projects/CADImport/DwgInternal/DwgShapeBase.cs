/*
 * DwgEntity subclass with no members of its own; DwgEllipseEntity and DwgSplineEntity derive from
 * it.
 */
using System;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgShapeBase : DwgEntity
	{
	}
}
