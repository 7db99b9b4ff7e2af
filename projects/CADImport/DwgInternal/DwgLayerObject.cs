/*
 * DwgObject subclass with two private fields: an int and a ulong.
 */
using System;
using CADImport;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgLayerObject : DwgObject
	{
		private int numbytes;
		private ulong num;
	}
}
