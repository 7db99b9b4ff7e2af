using System;
using System.Security.Cryptography;
using System.IO;

namespace PkzipCipher
{
    /// <summary>
    /// Read-only decrypting stream. The trailing 10-byte authentication code is kept out of the
    /// returned data and checked at the end.
    /// </summary>
    internal class AesDecryptionStream : CryptoStream
	{
		const int AuthCodeLength = 10;
		const int BlockSize = 16; // The block size of the Rijndael cipher.

		Stream stream;
		AesTransform transform;
		byte[] slideBuffer;
		int slideBufStartPos;
		int slideBufFreePos;
		int blockAndAuth;
		byte[] plainBuffer = new byte[BlockSize];
		int plainStartPos;
		int plainFreePos;

		public AesDecryptionStream(Stream stream, AesTransform transform, CryptoStreamMode mode) : 
			base(stream, transform, mode)
		{
			this.stream = stream;
			this.transform = transform;
			slideBuffer = new byte[1024];
            // One cipher block plus the auth code: 16 + 10 = 26.
            blockAndAuth = 26;
			if (mode != CryptoStreamMode.Read)
            {
				throw new Exception("ZipAESStream only for read");
            }
		}

		public override int Read(byte[] outBuffer, int offset, int count)
		{
			// bytesRead is the total used bytes in outBuffer
			var bytesRead = 0;
			while (bytesRead < count)
			{
				if (plainStartPos < plainFreePos)
				{
					int take = Math.Min(plainFreePos - plainStartPos, count - bytesRead);
					Buffer.BlockCopy(plainBuffer, plainStartPos, outBuffer, offset, take);
					plainStartPos += take;
					bytesRead += take;
					offset += take;
					continue;
				}
				// process unused buffer
				int availBytes = slideBufFreePos - slideBufStartPos;
				int needBytes = blockAndAuth - availBytes;

				// move remaining buffer (extra HmacSize) to start of buffer to make room for read
				if (slideBuffer.Length - slideBufFreePos < needBytes)
				{
					int moveSource = 0;
					// Shift unread bytes to the buffer start so the next read of up to 26 bytes
					// fits.
					for (int moveDest = slideBufStartPos; moveDest < slideBufFreePos; moveDest++)
					{
						slideBuffer[moveSource] = slideBuffer[moveDest];
						moveSource++;
					}
					slideBufFreePos = slideBufFreePos - slideBufStartPos;
					slideBufStartPos = 0;
				}

				// read required within buffer space 
				int justRead = stream.Read(slideBuffer, slideBufFreePos, needBytes);
				slideBufFreePos += justRead;

				// process as many blocks as possible, but don't process the buffer hmac'd
				availBytes = slideBufFreePos - slideBufStartPos;
				// A full block is decrypted only while 26 or more bytes are buffered, so the final
				// 10 are never treated as data.
				if (availBytes >= blockAndAuth)
				{
					if (count - bytesRead < BlockSize)
					{
						transform.TransformBlock(slideBuffer, slideBufStartPos, BlockSize, plainBuffer, 0);
						plainStartPos = 0;
						plainFreePos = BlockSize;
						slideBufStartPos += BlockSize;
						continue;
					}
					transform.TransformBlock(slideBuffer, slideBufStartPos, BlockSize, outBuffer, offset);
					bytesRead += BlockSize;
					offset += BlockSize;
					slideBufStartPos += BlockSize;
				}
				else
				{
					// last buffer is read, transform and check hmac
					if (availBytes > 10)
					{
						// Final short block: with 17 bytes buffered, 7 are decrypted and 10 are
						// left as the code.
						int rb = availBytes - 10;
						if (rb > count - bytesRead)
						{
							transform.TransformBlock(slideBuffer, slideBufStartPos, rb, plainBuffer, 0);
							plainStartPos = 0;
							plainFreePos = rb;
						}
						else
						{
							transform.TransformBlock(slideBuffer, slideBufStartPos, rb, outBuffer, offset);
							bytesRead += rb;
						}
						slideBufStartPos += rb;
					}
					else if (availBytes < 10)
					{
						// Fewer than 10 bytes means the source ended before the whole code
						// arrived.
						throw new Exception("Internal error missed auth code");
					}

					// Last 10 bytes is the hash - these have to be computed after decrypt finished
					byte[] hash = transform.auy();
					for (int i = 0; i < 10; i++)
					{
						if (hash[i] != slideBuffer[slideBufStartPos + i])
						{
							throw new Exception(
								"AES Authentication Code does not match. This is a super-CRC check on the data in the file after compression and encryption. \r\n" +
								"The file may be damaged.");
						}
					}
					if (plainStartPos < plainFreePos)
						continue;
					break;
				}
			}
			// return total bytes EXCLUDING the HMAC final bytes
			return bytesRead;
		}
		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException("ZipAESStream only for read");
		}
	}
}
