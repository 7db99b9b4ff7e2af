/*
 * Gives byte-level access to a 16-bit unsigned integer by overlaying two byte fields on it. Its
 * constructors fill either the integer or the bytes, and a positional indexer reads and writes
 * single bytes.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;

namespace CADImport
{
    [StructLayout(LayoutKind.Explicit)]
    struct UShortBytes
    {
        /// <summary>
        /// On little-endian hardware b0 is the low byte, so 0x1234 gives b0 = 0x34 and b1 = 0x12.
        /// </summary>
        [FieldOffset(0)]
        public UInt16 uInt16;
        [FieldOffset(0)]
        public byte b0;
        [FieldOffset(1)]
        public byte b1;

        public UShortBytes(UInt16 value)
        {
            // Every field must be assigned, so the bytes are zeroed before uInt16 overwrites them.
            b1 = b0 = 0;
            uInt16 = value;
        }

        public UShortBytes(byte byte0, byte byte1)
        {
            uInt16 = 0;
            b0 = byte0;
            b1 = byte1;
        }

        public UShortBytes(byte[] bytes)
        {
            uInt16 = 0;
            b0 = bytes[0];
            b1 = bytes[1];
        }


        /// <summary>
        /// Reads the bytes at index and index + 1. If fewer than two bytes remain from index, it
        /// throws IndexOutOfRangeException.
        /// </summary>
        public UShortBytes(byte[] bytes, int index)
        {
            uInt16 = 0;
            b0 = bytes[index];
            b1 = bytes[index + 1];
        }

        public UShortBytes(ArrayList bytes)
        {
            uInt16 = 0;
            b0 = (byte)bytes[0];
            b1 = (byte)bytes[1];
        }

        public UShortBytes(ArrayList bytes, int index)
        {
            uInt16 = 0;
            b0 = (byte)bytes[index];
            b1 = (byte)bytes[index + 1];
        }

        /// <summary>
        /// Only positions 0 and 1 map to bytes; other positions read 0 and ignore writes.
        /// </summary>
        public byte this[int a]
        {
            get
            {
                switch (a)
                {
                    case 0: return b0;
                    case 1: return b1;
                    default: return 0;
                }
            }
            set
            {
                switch (a)
                {
                    case 0: b0 = value; break;
                    case 1: b1 = value; break;
                }
            }
        }
    }
}
