/*
 * Proxy entity that reads the length value only to move past it, then parses graphic data into its
 * CADProxy from the reader's current position.
 */
using System;
using CADImport;
using CadImport.Core;
using CADImport.Sorting;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgProxyEntity : DwgGroupBase
	{
		public override void ReadEntProxyData(DwgReader r_r)
		{
			if(r_r.Version > DWGVersion.AC1012)
			{
				r_r.ReadRawLongAsUInt(ref r_r.r_pos);
			}
			else
			{
				r_r.ReadRawLong(ref r_r.r_pos);
			}
			DwgProxyHelper.ReadGraphicData((CADProxy)this.Entity, r_r.r_file, ref r_r.r_pos, r_r.Converter);
		}
	}
}
