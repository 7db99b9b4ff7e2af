/*
 * Declares a serializable DwgObject subclass that adds no members of its own.
 */
using System;

using CADImport;
using CADImport.Sorting;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgDictionaryObject : DwgObject
	{

	}
}
