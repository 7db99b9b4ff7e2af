/*
 * Describes how raster rows are read: colour space, pixel encoding, bits per index and per
 * component, and 16-bit white and black references.
 */
namespace CADImport.HPGL2
{
	/// <summary>
	/// Raster data description.
	/// </summary>
	internal struct HpBmpData
	{
		public byte ClrSpace;
		public byte Encode;
		public byte BitsNdx;
		public byte BitsRed;
		public byte BitsGrn;
		public byte BitsBlue;
		public ushort WRed;
		public ushort WhitePointGreen;
		public ushort WhitePointBlue;
		public ushort BRed;
		public ushort BlackPointGreen;
		public ushort BlackPointBlue;

		/// <summary>
		/// Reset leaves 8 bits per index and everything else zero.
		/// </summary>
		public void Reset()
		{
			ClrSpace = 0;
			Encode = 0;
			BitsNdx = 8;
			BitsRed = 0;
			BitsGrn = 0;
			BitsBlue = 0;
			WRed = 0;
			WhitePointGreen = 0;
			WhitePointBlue = 0;
			BRed = 0;
			BlackPointGreen = 0;
			BlackPointBlue = 0;
		}
	}
}
