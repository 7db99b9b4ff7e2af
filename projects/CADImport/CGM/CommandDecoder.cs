using System;
using CgmSupport;

namespace CADImport.CGM
{
	/// <summary>
	/// Decodes the big-endian words of a binary CGM (ISO 8632-3). The header of the last element
	/// read with grj(byte, byte) is kept in Header, the ParametrsFld of the holder it extends:
	/// Param1 = element class, Param2 = element id, Param3 = parameter list length (31 means the
	/// long form, whose length follows in the next word), Param4 = free for the caller,
	/// Parametrs = the whole header word. FirstTwoParams (class and id) names the element.
	/// </summary>
	internal class CommandDecoder : ParameterHolder
	{
		/// <summary>
		/// The decoded header: the holder's Parameters under the name the reader uses.
		/// </summary>
		internal ref ParametrsFld Header { get { return ref Parameters; } }

		/// <summary>
		/// Signed 16-bit integer from two bytes, most significant byte first.
		/// </summary>
		internal short ToInt16(byte high, byte low)
		{
			return (short)((high << 8) | low);
		}

		/// <summary>
		/// Signed 32-bit integer from four bytes, most significant byte first.
		/// </summary>
		internal int grj(byte b0, byte b1, byte b2, byte b3)
		{
			return (b0 << 24) | (b1 << 16) | (b2 << 8) | b3;
		}

		/// <summary>
		/// Splits the element header word b0 b1 into Header: class in bits 15-12, id in bits 11-5,
		/// parameter list length in bits 4-0.
		/// </summary>
		internal void grj(byte b0, byte b1)
		{
			int word = (b0 << 8) | b1;
			Parameters.Param1 = (byte)(word >> 12);
			Parameters.Param2 = (byte)((word >> 5) & 0x7F);
			Parameters.Param3 = (byte)(word & 0x1F);
			Parameters.Parametrs = word;
		}
	}
}
