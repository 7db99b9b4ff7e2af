/*
 * Bitmap color settings: the color space, a run-length flag, bits per index and per channel, and
 * white and black reference values for each channel.
 */
namespace CADImport.HPGL2
{
	internal struct HpBmpData
	{
		public byte ClrSpace; 
		public byte Encode;		// run-length or not (0|1)
		public byte BitsNdx;
		public byte BitsRed;	// number of bits for red component
		public byte BitsGrn;
		public byte BitsBlue;
		public ushort WRed;
		public ushort WhiteGreen;
		public ushort WhiteBlue;
		public ushort BRed;
		public ushort BlackGreen;
		public ushort BlackBlue;

		/// <summary>
		/// Sets 8 bits per index and zeroes every other field.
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
		 WhiteGreen = 0;
		 WhiteBlue = 0;
		 BRed = 0;
		 BlackGreen = 0;
		 BlackBlue = 0;
		}
	}
}
