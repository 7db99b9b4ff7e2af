/*
 * Gives byte-level access to a 32-bit integer by overlaying four byte fields on it. Each
 * constructor fills either the integer or the bytes, and the indexer reads and writes single bytes
 * by position.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;

namespace CADImport
{
    [StructLayout(LayoutKind.Explicit)]
    struct Int32Bytes
    {
        /// <summary>
        /// With little-endian byte order b0 is the least significant byte, so 0x01020304 gives b0 =
        /// 0x04 and b3 = 0x01.
        /// </summary>
        [FieldOffset(0)]
        public Int32 i32;
        [FieldOffset(0)]
        public byte b0;
        [FieldOffset(1)]
        public byte b1;
        [FieldOffset(2)]
        public byte b2;
        [FieldOffset(3)]
        public byte b3;

        public Int32Bytes(Int32 value)
        {
            // A struct constructor must assign every field, so the bytes are zeroed first and are
            // then overwritten by the later write to i32.
            b3 = b2 = b1 = b0 = 0;
            i32 = value;
        }

        public Int32Bytes(byte byte0, byte byte1, byte byte2, byte byte3)
        {
            // Here the order is reversed: i32 is zeroed first, and the four byte writes then
            // define its value.
            i32 = 0;
            b0 = byte0;
            b1 = byte1;
            b2 = byte2;
            b3 = byte3;
        }

        public Int32Bytes(byte[] bytes)
        {
            i32 = 0;
            b0 = bytes[0];
            b1 = bytes[1];
            b2 = bytes[2];
            b3 = bytes[3];
        }


        public Int32Bytes(byte[] bytes, int index)
        {
            i32 = 0;
            b0 = bytes[index];
            b1 = bytes[index + 1];
            b2 = bytes[index + 2];
            b3 = bytes[index + 3];
        }

        /// <summary>
        /// Elements must be boxed bytes; a boxed int fails the unboxing cast with
        /// InvalidCastException.
        /// </summary>
        public Int32Bytes(ArrayList bytes)
        {
            i32 = 0;
            b0 = (byte)bytes[0];
            b1 = (byte)bytes[1];
            b2 = (byte)bytes[2];
            b3 = (byte)bytes[3];
        }

        public Int32Bytes(ArrayList bytes, int index)
        {
            i32 = 0;
            b0 = (byte)bytes[index];
            b1 = (byte)bytes[index + 1];
            b2 = (byte)bytes[index + 2];
            b3 = (byte)bytes[index + 3];
        }

        /// <summary>
        /// Positions outside 0 to 3 read as 0, and writes to them are ignored.
        /// </summary>
        public byte this[int a]
        {
            get
            {
                switch (a)
                {
                    case 0: return b0;
                    case 1: return b1;
                    case 2: return b2;
                    case 3: return b3;
                    default: return 0;
                }
            }
            set
            {
                switch (a)
                {
                    case 0: b0 = value; break;
                    case 1: b1 = value; break;
                    case 2: b2 = value; break;
                    case 3: b3 = value; break;
                }
            }
        }
    }
}
