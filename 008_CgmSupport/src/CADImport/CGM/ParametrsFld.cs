/*
 * Holds four raw bytes and an int, reading each byte pair as a 16-bit value with its first byte
 * low.
 */
using System;

namespace CADImport.CGM
{
    internal struct ParametrsFld
    {
        public Byte Param1;
        public Byte Param2;
        public Byte Param3;
        public Byte Param4;

        public int Parametrs;

        internal int FirstTwoParams
        {
            // Example: Param1 = 0x34 and Param2 = 0x12 give 0x1234.
            get { return (Param2 << 8) + Param1; }
        }

        internal int LastTwoParams
        {
            get { return (Param4 << 8) + Param3; }
        }

        public byte[] Params
        {
            get { return new byte[] { Param1, Param2, Param3, Param4 }; }
            // Null is ignored, bytes beyond the fourth are dropped, and a shorter array leaves the
            // later fields unchanged.
            set
            {
                if (value == null) return;
                if (value.Length > 0) Param1 = value[0];
                if (value.Length > 1) Param2 = value[1];
                if (value.Length > 2) Param3 = value[2];
                if (value.Length > 3) Param4 = value[3];
            }
        }


    }
}
