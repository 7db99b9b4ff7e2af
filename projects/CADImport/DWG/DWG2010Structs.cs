namespace CADImport.DWG
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Low and Hi overlay the bytes of Word. On little-endian hardware, Word 0x1234 reads as Low
    /// 0x34 and Hi 0x12.
    /// </summary>
    [
        StructLayout(LayoutKind.Explicit, Pack = 1, Size = 2)
    ]
    internal struct WordRec
    {
        [FieldOffset(0)]
        public byte Low;
        [FieldOffset(1)]
        public byte Hi;
        [FieldOffset(0)]
        public ushort Word;
    }

    internal struct DWG2010SysPage
    {
        internal uint PageType;
        internal uint DecompSize;
        internal uint CompSize;
        internal uint CompType;
        internal uint CRC;
    }

    internal struct DWGHeaderHandles
    {
        public ulong CLAYER;
        public ulong TEXTSTYLE;
        public ulong CELTYPE;
        public ulong DIMSTYLE;
        public ulong CMLSTYLE;
    }
}
