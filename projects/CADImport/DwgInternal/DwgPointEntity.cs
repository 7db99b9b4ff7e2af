/*
 * DwgEntity subclass with a protected point handle; DwgDimensionBase and DwgMLineEntity derive
 * from it.
 */
using System;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgPointEntity : DwgEntity
	{
		protected ulong pointHandle;
	}
}
