/*
 * DwgEntity subclass with a protected reference handle; DwgFaceEntity and DwgViewportEntity derive
 * from it.
 */
using System;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgReferencedEntity : DwgEntity
	{
		protected ulong referenceHandle;
	}
}
