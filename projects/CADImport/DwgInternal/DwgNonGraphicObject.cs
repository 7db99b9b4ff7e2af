/*
 * DwgObject subclass with one private ulong handle field, initialized to zero.
 */
using System;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgNonGraphicObject : DwgObject
	{
		private ulong ptrblockControl = 0;
	}
}
