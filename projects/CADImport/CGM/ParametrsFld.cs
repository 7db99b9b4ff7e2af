/*
 * Four parameter bytes, readable as two little-endian 16-bit pairs or as an array.
 */
namespace CADImport.CGM
{
	internal struct ParametrsFld
	{
		public byte Param1;
		public byte Param2;
		public byte Param3;
		public byte Param4;
		public int Parametrs;

		internal int FirstTwoParams
		{
			// Param2 is the high byte: Param1 0x34 with Param2 0x12 gives 0x1234.
			get {return (this.Param2 << 8) + this.Param1;}
		}

		internal int LastTwoParams
		{
			get {return (this.Param4 << 8) + this.Param3;}
		}
		public byte[] Params
		{
			get
			{
				// Returns a fresh copy, so writing to it leaves the struct unchanged.
				byte[] result = new byte[4];
				result[0] = this.Param1;
				result[1] = this.Param2;
				result[2] = this.Param3;
				result[3] = this.Param4;
				return result;
			}
			set
			{
				// A null array is ignored; a short array sets only the leading fields, and extra
				// bytes are ignored.
				if ( value == null ) return;
				if ( value.Length > 0 ) this.Param1 = value[0];
				if ( value.Length > 1 ) this.Param2 = value[1];
				if ( value.Length > 2 ) this.Param3 = value[2];
				if ( value.Length > 3 ) this.Param4 = value[3];
			}
		}
	}
}
