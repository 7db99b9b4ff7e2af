/*
 * Declares a DwgDimensionBase subclass that adds no members of its own.
 */
using System;
using CADImport;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgAlignedDimension : DwgDimensionBase
	{
	}
}
