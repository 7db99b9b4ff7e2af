/*
 * Base class for DWG graphic objects. It holds a color that defaults to by-layer and several
 * handles. ReadEntProxyData skips proxy data by reading a length and advancing the reader past it.
 */
using System;

using CADImport;
using CadImport.Core;

namespace CADImport.DwgInternal
{
	/// <summary>
	/// графический объект
	/// </summary>
	[Serializable()]
	internal class DwgEntity : DwgObject
	{
		/// <summary>
		/// цвет
		/// </summary>
        protected CADColor color = CADColor.GetByLayer();
		private byte grpflag;
		private ulong num_presistent;
		internal ulong LinetypeHandle;
		private ulong ls_maker;
		internal ulong MaterialHandle;
		private ulong plotStyleHandle;
		private double scale_xline;
		private ulong handle_material_control;

		/// <summary>
		/// Считывает данные прокси
		/// </summary>
		/// <param name="r_r">ссылка на dwg файл</param>
		public virtual void ReadEntProxyData(DwgReader r_r)
		{
			long length;
			if(r_r.Version > DWGVersion.AC1012)
			{
				// Files newer than AC1012 store the length as unsigned; older files store it as
				// signed.
				length = (long)r_r.ReadRawLongAsUInt(ref r_r.r_pos)<<3;
			}
			else
			{
				length = r_r.ReadRawLong(ref r_r.r_pos)<<3;
			}
			// The length was multiplied by 8 by the shift by 3 before being added to r_pos, so a
			// stored 12 moves r_pos by 96.
			r_r.r_pos += length;
		}
	}
}
