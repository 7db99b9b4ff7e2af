/*
 * DwgEntity subclass adding a protected image definition handle and a reactor count.
 */
using System;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgImageDefinition:DwgEntity
	{
		protected ulong imageDefHandle;
		protected int reactorCount;
	}
}
