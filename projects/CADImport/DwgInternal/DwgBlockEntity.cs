/*
 * Declares a serializable DwgEntity subclass with no members of its own.
 */
using System;
using CADImport;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgBlockEntity:DwgEntity
	{
	}
}
