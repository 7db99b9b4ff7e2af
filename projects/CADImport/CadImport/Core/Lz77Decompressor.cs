using System;

namespace CadImport.Core
{
	/// <summary>
	/// The helpers Decompress uses (the R2007 flavour of the DWG LZ77). Each one stops quietly
	/// when it would read past source, as Decompress does.
	/// </summary>
	partial class Lz77Decompressor
	{
		/// <summary>
		/// The length of a literal run from its opcode (in literalLength): opcode + 8; at 0x17 a
		/// byte follows that is added, and when that byte is 0xFF, 16-bit words follow that are
		/// added until one is not 0xFFFF.
		/// </summary>
		private void readCompressedBytes3(byte[] source)
		{
			literalLength += 8;
			if (literalLength != 0x17 || srcIndex >= srcEndIndex)
				return;
			uint n = source[srcIndex++];
			literalLength += n;
			if (n != 0xFF)
				return;
			do
			{
				if (srcIndex + 1 >= srcEndIndex)
					return;
				n = (uint)(source[srcIndex] | (source[srcIndex + 1] << 8));
				srcIndex += 2;
				literalLength += n;
			}
			while (n == 0xFFFF);
		}

		/// <summary>
		/// Reads a match from opcode1 and the bytes after it: opcode2 becomes the back offset and
		/// literalLength the match length; opcode1 becomes the last byte read, whose low three
		/// bits count the literals after the match.
		/// </summary>
		private void readLiteralLength(byte[] source)
		{
			uint op = opcode1;
			switch (op >> 4)
			{
				case 0:
					if (srcIndex + 1 >= srcEndIndex) { literalLength = 0; return; }
					literalLength = (op & 0x0F) + 0x13;
					opcode2 = source[srcIndex++];
					opcode1 = source[srcIndex++];
					literalLength = ((opcode1 >> 3) & 0x10) + literalLength;
					opcode2 = ((opcode1 & 0x78) << 5) + 1 + opcode2;
					break;
				case 1:
					if (srcIndex + 1 >= srcEndIndex) { literalLength = 0; return; }
					literalLength = (op & 0x0F) + 3;
					opcode2 = source[srcIndex++];
					opcode1 = source[srcIndex++];
					opcode2 = ((opcode1 & 0xF8) << 5) + 1 + opcode2;
					break;
				case 2:
					if (srcIndex + 1 >= srcEndIndex) { literalLength = 0; return; }
					opcode2 = source[srcIndex++];
					opcode2 = (uint)((source[srcIndex++] << 8) & 0xFF00) | opcode2;
					literalLength = op & 7;
					if ((op & 8) == 0)
					{
						if (srcIndex >= srcEndIndex) { literalLength = 0; return; }
						opcode1 = source[srcIndex++];
						literalLength = (opcode1 & 0xF8) + literalLength;
					}
					else
					{
						if (srcIndex + 1 >= srcEndIndex) { literalLength = 0; return; }
						opcode2++;
						literalLength = ((uint)source[srcIndex++] << 3) + literalLength;
						opcode1 = source[srcIndex++];
						literalLength = (((opcode1 & 0xF8) << 8) + literalLength) + 0x100;
					}
					break;
				default:
					if (srcIndex >= srcEndIndex) { literalLength = 0; return; }
					literalLength = op >> 4;
					opcode2 = op & 0x0F;
					opcode1 = source[srcIndex++];
					opcode2 = (((opcode1 & 0xF8) << 1) + opcode2) + 1;
					break;
			}
		}

		/// <summary>
		/// Copies a match: length bytes from offset bytes back in dest, one by one, so a match may
		/// overlap what it writes.
		/// </summary>
		private void copyLongCompressionOffset(int destIndex, byte[] dest, int length, int offset)
		{
			int from = destIndex - offset;
			for (int i = 0; i < length && destIndex + i < dest.Length; i++)
				dest[destIndex + i] = dest[from + i];
		}

		/// <summary>
		/// Copies a literal run. The run is stored in blocks of 32 bytes whose two halves, and the
		/// 8- and 4-byte groups inside them, are in reverse order; a shorter tail is stored the same
		/// way for its own length.
		/// </summary>
		private void copyCompressedBytes(byte[] source, int srcPos, byte[] dest, int destPos, int length)
		{
			while (length >= 32)
			{
				copy16(source, srcPos + 16, dest, ref destPos);
				copy16(source, srcPos, dest, ref destPos);
				srcPos += 32;
				length -= 32;
			}
			int s = srcPos;
			switch (length)
			{
				case 0: break;
				case 1: copy1(source, s, dest, ref destPos); break;
				case 2: copy2(source, s, dest, ref destPos); break;
				case 3: copy3(source, s, dest, ref destPos); break;
				case 4: copy4(source, s, dest, ref destPos); break;
				case 5: copy1(source, s + 4, dest, ref destPos); copy4(source, s, dest, ref destPos); break;
				case 6: copy1(source, s + 5, dest, ref destPos); copy4(source, s + 1, dest, ref destPos); copy1(source, s, dest, ref destPos); break;
				case 7: copy2(source, s + 5, dest, ref destPos); copy4(source, s + 1, dest, ref destPos); copy1(source, s, dest, ref destPos); break;
				case 8: copy8(source, s, dest, ref destPos); break;
				case 9: copy1(source, s + 8, dest, ref destPos); copy8(source, s, dest, ref destPos); break;
				case 10: copy1(source, s + 9, dest, ref destPos); copy8(source, s + 1, dest, ref destPos); copy1(source, s, dest, ref destPos); break;
				case 11: copy2(source, s + 9, dest, ref destPos); copy8(source, s + 1, dest, ref destPos); copy1(source, s, dest, ref destPos); break;
				case 12: copy4(source, s + 8, dest, ref destPos); copy8(source, s, dest, ref destPos); break;
				case 13: copy1(source, s + 12, dest, ref destPos); copy4(source, s + 8, dest, ref destPos); copy8(source, s, dest, ref destPos); break;
				case 14: copy1(source, s + 13, dest, ref destPos); copy4(source, s + 9, dest, ref destPos); copy8(source, s + 1, dest, ref destPos); copy1(source, s, dest, ref destPos); break;
				case 15: copy2(source, s + 13, dest, ref destPos); copy4(source, s + 9, dest, ref destPos); copy8(source, s + 1, dest, ref destPos); copy1(source, s, dest, ref destPos); break;
				case 16: copy16(source, s, dest, ref destPos); break;
				case 17: copy8(source, s + 9, dest, ref destPos); copy1(source, s + 8, dest, ref destPos); copy8(source, s, dest, ref destPos); break;
				case 18: copy1(source, s + 17, dest, ref destPos); copy16(source, s + 1, dest, ref destPos); copy1(source, s, dest, ref destPos); break;
				case 19: copy3(source, s + 16, dest, ref destPos); copy16(source, s, dest, ref destPos); break;
				case 20: copy4(source, s + 16, dest, ref destPos); copy16(source, s, dest, ref destPos); break;
				case 21: copy1(source, s + 20, dest, ref destPos); copy4(source, s + 16, dest, ref destPos); copy16(source, s, dest, ref destPos); break;
				case 22: copy2(source, s + 20, dest, ref destPos); copy4(source, s + 16, dest, ref destPos); copy16(source, s, dest, ref destPos); break;
				case 23: copy3(source, s + 20, dest, ref destPos); copy4(source, s + 16, dest, ref destPos); copy16(source, s, dest, ref destPos); break;
				case 24: copy8(source, s + 16, dest, ref destPos); copy16(source, s, dest, ref destPos); break;
				case 25: copy8(source, s + 17, dest, ref destPos); copy1(source, s + 16, dest, ref destPos); copy16(source, s, dest, ref destPos); break;
				case 26: copy1(source, s + 25, dest, ref destPos); copy8(source, s + 17, dest, ref destPos); copy1(source, s + 16, dest, ref destPos); copy16(source, s, dest, ref destPos); break;
				case 27: copy2(source, s + 25, dest, ref destPos); copy8(source, s + 17, dest, ref destPos); copy1(source, s + 16, dest, ref destPos); copy16(source, s, dest, ref destPos); break;
				case 28: copy4(source, s + 24, dest, ref destPos); copy8(source, s + 16, dest, ref destPos); copy16(source, s, dest, ref destPos); break;
				case 29: copy1(source, s + 28, dest, ref destPos); copy4(source, s + 24, dest, ref destPos); copy8(source, s + 16, dest, ref destPos); copy16(source, s, dest, ref destPos); break;
				case 30: copy2(source, s + 28, dest, ref destPos); copy4(source, s + 24, dest, ref destPos); copy8(source, s + 16, dest, ref destPos); copy16(source, s, dest, ref destPos); break;
				default: copy1(source, s + 30, dest, ref destPos); copy4(source, s + 26, dest, ref destPos); copy8(source, s + 18, dest, ref destPos); copy1(source, s + 17, dest, ref destPos); copy16(source, s + 1, dest, ref destPos); copy1(source, s, dest, ref destPos); break;
			}
		}

		static void put(byte[] source, int s, byte[] dest, ref int d)
		{
			if (s < source.Length && d < dest.Length)
				dest[d] = source[s];
			d++;
		}

		static void copy1(byte[] source, int s, byte[] dest, ref int d)
		{
			put(source, s, dest, ref d);
		}

		static void copy2(byte[] source, int s, byte[] dest, ref int d)
		{
			put(source, s + 1, dest, ref d);
			put(source, s, dest, ref d);
		}

		static void copy3(byte[] source, int s, byte[] dest, ref int d)
		{
			put(source, s + 2, dest, ref d);
			put(source, s + 1, dest, ref d);
			put(source, s, dest, ref d);
		}

		static void copy4(byte[] source, int s, byte[] dest, ref int d)
		{
			for (int i = 0; i < 4; i++)
				put(source, s + i, dest, ref d);
		}

		static void copy8(byte[] source, int s, byte[] dest, ref int d)
		{
			copy4(source, s + 4, dest, ref d);
			copy4(source, s, dest, ref d);
		}

		static void copy16(byte[] source, int s, byte[] dest, ref int d)
		{
			copy8(source, s + 8, dest, ref d);
			copy8(source, s, dest, ref d);
		}
	}
}
