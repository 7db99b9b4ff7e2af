/*
 * Decompresses an LZ77-style byte stream from source into dest. Literal runs are copied directly,
 * and back-references copy bytes already written to dest. Reading stops silently when any bound
 * would be crossed, so dest may be only partly filled.
 */
namespace CadImport.Core
{
	#region LZ77 Decompressors for all DWG's
	partial class Lz77Decompressor
	{
		private uint opcode1, opcode2, literalLength;
		private int srcIndex;
		private int srcEndIndex;
		private int dataLenToCompress;

		public Lz77Decompressor()
		{
			opcode1 = 0;
			opcode2 = 0;
			literalLength = 0;
		}

		public virtual void Decompress(byte[] source, uint srcSize, byte[] dest, uint dstSize)
		{
			int destIndex = 0;
			srcIndex = 0;

			// These three lines leave dataLenToCompress equal to dstSize.
			dataLenToCompress = destIndex;
			dataLenToCompress += (int)dstSize;
			dataLenToCompress = (int)dstSize;

			srcEndIndex = srcIndex;
			// The input end is clipped to the real array length.
			if (srcSize > (uint)source.Length)
			{
				srcEndIndex += source.Length;
			}
			else
			{
				srcEndIndex += (int)srcSize;
			}

			opcode2 = 0;

			literalLength = 0;

			if (srcIndex >= srcEndIndex)
			{
				return;
			}

			opcode1 = source[srcIndex];
			srcIndex++;
			if (srcIndex >= srcEndIndex)
			{
				return;
			}

			// When the first opcode's high nibble is 0x20, three bytes are skipped. The literal
			// length is the low three bits of the last of those bytes.
			if ((opcode1 & 0xF0) == 0x20)
			{
				srcIndex += 3;
				if (srcIndex > srcEndIndex)
				{
					return;
				}
				literalLength = source[srcIndex - 1];
				literalLength &= 0x07;
			}

			while (true)
			{
				if (srcIndex >= srcEndIndex)
				{
					return;
				}
				if (literalLength == 0)
				{
					literalLength = opcode1;

					readCompressedBytes3(source);
				}
				// A run that would write past dest or read past source ends decompression.
				if (destIndex + literalLength > dest.Length || srcIndex + literalLength > source.Length)
				{
					return;
				}
				copyCompressedBytes(source, srcIndex, dest, destIndex, (int)literalLength);
				destIndex += (int)literalLength;
				if (destIndex >= dest.Length)
				{
					return;
				}

				srcIndex += (int)literalLength;
				literalLength = 0;
				if (srcIndex >= source.Length)
				{
					return;
				}

				opcode1 = source[srcIndex];
				srcIndex++;
				readLiteralLength(source);

				while (true)
				{
					// A back-reference offset larger than the number of bytes already written has
					// nothing to copy, so decompression stops.
					if (destIndex + literalLength > dest.Length || opcode2 > destIndex)
					{
						return;
					}
					copyLongCompressionOffset(destIndex, dest, (int)literalLength, (int)opcode2);

					destIndex += (int)literalLength;
					if (destIndex > dataLenToCompress)
					{
						return;
					}

					// A nonzero low three bits of the opcode starts a new literal run in the outer
					// loop. An opcode whose high nibble is zero also ends the match loop.
					literalLength = opcode1 & 0x07;
					if (literalLength != 0 || srcIndex >= srcEndIndex)
					{
						break;
					}

					opcode1 = source[srcIndex];
					srcIndex++;
					if (srcIndex > srcEndIndex || (opcode1 >> 4) == 0)
					{
						break;
					}

					// When the high nibble is 0xF, only the low nibble is kept for
					// readLiteralLength.
					if ((opcode1 >> 4) == 0xF)
					{
						opcode1 &= 0xF;
					}

					readLiteralLength(source);
				}
			}
		}
	}

	class Lz77VariantDecoder : Lz77Decompressor
	{
		private int literalCount;
		private uint lastOpcode;
		private int matchLength;
	}
	#endregion
}
