/*
 * DwgPointEntity subclass that is the base for dimension types and adds an internal dimension
 * handle.
 */
using System;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgDimensionBase : DwgPointEntity
	{
		internal ulong DimensionHandle;
	}
}
