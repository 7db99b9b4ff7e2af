/*
 * DwgEntity subclass with no members of its own; DwgOleFrameEntity derives from it.
 */
using System;
using CADImport;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgOleBase : DwgEntity
	{
	}
}
