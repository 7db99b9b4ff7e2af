/*
 * Lets one 32-bit integer be read as two 16-bit halves, because all three fields share the same
 * four bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace BSplines
{
    [StructLayout(LayoutKind.Explicit)]
    class IntWordOverlay
    {
        #region ATTRIBUTE
        [FieldOffset(0)]
        public int intValue;
        /// <summary>
        /// On little-endian hardware lowWord holds the low 16 bits of intValue and highWord the
        /// high 16 bits.
        /// </summary>
        [FieldOffset(0)]
        public UInt16 lowWord;
        [FieldOffset(2)]
        public UInt16 highWord;
        #endregion
        #region CONSTRUCTORS
        public IntWordOverlay(int val)
        {
            lowWord = highWord;
            intValue = val;
        }
        #endregion
    }
}
