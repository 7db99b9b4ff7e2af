/*
 * One entry in a stream's page list: a page id, its compressed size and its data offset. The
 * constructor reads these 16 bytes at the given offset, and Reset sets all three to zero.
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

        internal DWG2010StreamPage(byte[] pB, Int32 Offset)
        {
#region AUTO_CODING_MODULE
Int32 poz=Offset;
PageId=BitConverter.ToUInt32(pB, poz);
poz+=4;
ComprSize=BitConverter.ToUInt32(pB, poz);
poz+=4;
DataOffset=BitConverter.ToUInt64(pB, poz);
poz+=8;
#endregion
        }
    }
}
