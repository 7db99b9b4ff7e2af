/*
 * DwgReferencedEntity subclass with no members of its own; it inherits referenceHandle.
 */
using System;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgFaceEntity : DwgReferencedEntity
	{
	}
}
