/*
 * DwgPointEntity subclass with no members of its own; it inherits pointHandle.
 */
using System;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgMLineEntity : DwgPointEntity
	{
	}
}
