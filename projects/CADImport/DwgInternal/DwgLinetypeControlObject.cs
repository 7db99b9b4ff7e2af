/*
 * Declares a DwgTextStyleBase subclass that adds no members of its own.
 */
using System;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgLinetypeControlObject : DwgTextStyleBase
	{
	}
}
