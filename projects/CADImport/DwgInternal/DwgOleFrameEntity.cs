/*
 * DwgOleBase subclass that adds one protected OLE handle field.
 */
using System;
using CADImport;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgOleFrameEntity : DwgOleBase
	{
		protected ulong oleHandle;
	}
}
