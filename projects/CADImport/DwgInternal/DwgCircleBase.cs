/*
 * DwgEntity subclass with no members of its own; DwgArcEntity derives from it.
 */
using System;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgCircleBase : DwgEntity
	{
	}
}
