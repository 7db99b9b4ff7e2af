/*
 * Declares a serializable DwgEntity subclass with no members of its own.
 */
using System;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgXLineEntity : DwgEntity
	{
	}
}
