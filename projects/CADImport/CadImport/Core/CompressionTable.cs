using System;

namespace CadImport.Core
{
    /// <summary>
    /// Prefix and suffix arrays have fixed lengths of 6 and 7.
    /// </summary>
    internal class CompressionTable
    {
        internal int CodeLength;
        internal UInt32 CodeValue;
        internal UInt32 CodeMask;
        internal int CodeCount;
        internal char[] PrefixChars = new char[6];
        internal char[] SuffixChars = new char[7];

    }
}
