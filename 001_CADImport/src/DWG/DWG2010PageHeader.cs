/*
 * Parses a page header from the first 32 bytes of a byte array into four UInt32 values, one UInt64
 * and two CRC values, each read with BitConverter in the machine's byte order.
 */
using System;

namespace CADImport.DWG
{
    internal struct DWG2010PageHeader
    {
        internal UInt32 PageType;
        internal UInt32 SectionId;
        internal UInt32 DataSize;
        internal UInt32 PageSize;
        internal UInt64 StartOffset;
        internal UInt32 CRC1;
        internal UInt32 CRC2;
		/// <summary>
		/// Считывание данных в структуру DWG2010PageHeader
		/// </summary>
		/// <param name="arr"></param>
        public void ReadFrom(byte[] arr)
        {
            // Reading always starts at offset 0, so arr must begin with the header and hold at
            // least 32 bytes; StartOffset sits at offset 16 and CRC2 at offset 28.
            Int32 pos = 0;
            PageType = BitConverter.ToUInt32(arr, pos);
            pos += 4;
            SectionId = BitConverter.ToUInt32(arr, pos);
            pos += 4;
            DataSize = BitConverter.ToUInt32(arr, pos);
            pos += 4;
            PageSize = BitConverter.ToUInt32(arr, pos);
            pos += 4;
            StartOffset = BitConverter.ToUInt64(arr, pos);
            pos += 8;
            CRC1 = BitConverter.ToUInt32(arr, pos);
            pos += 4;
            CRC2 = BitConverter.ToUInt32(arr, pos);
        }
    }
}
