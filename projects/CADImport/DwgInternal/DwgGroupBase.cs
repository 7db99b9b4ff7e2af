/*
 * DwgEntity subclass with no members of its own; DwgProxyEntity and DwgTextStyleBase derive from
 * it.
 */
using System;
using CADImport;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgGroupBase : DwgEntity
	{
	}
}
