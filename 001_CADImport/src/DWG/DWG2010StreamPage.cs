/*
 * Describes one stream page as a page id, a compressed size and a data offset, read from 16
 * consecutive bytes or cleared to zero by Reset.
 */
using System;

namespace CADImport.DWG
{
    internal struct DWG2010StreamPage
    {
        internal UInt32 PageId;
        internal UInt32 ComprSize;
        internal UInt64 DataOffset;
        internal void Reset()
        {
            PageId = 0;
            ComprSize = 0;
            DataOffset = 0;
        }
        /// <summary>
        /// возвращает структуру DWG2010StreamPage, прочитанную из массива байт
        /// </summary>
        /// <param name="arr">массив байт</param>
        /// <param name="pos">позиция</param>
        internal DWG2010StreamPage(byte[] arr, Int32 pos)
        {
            // Fields are read at pos, pos+4 and pos+8, so arr needs at least pos+16 bytes or
            // BitConverter throws.
            Int32 i = pos;

            PageId = BitConverter.ToUInt32(arr, i);
            i += 4;
            ComprSize = BitConverter.ToUInt32(arr, i);
            i += 4;
            DataOffset = BitConverter.ToUInt64(arr, i);
            i += 8;
        }
    }
}
