/*
 * Fixed-layout structs for the DWG 2010 file header and page header. Each ReadFrom fills its
 * fields with BitConverter in the host's byte order, one field after another.
 */
using System;

namespace CADImport.DWG
{
    internal struct DWG2010FileHeader
    {
        internal Int32 GpsRtId;
        internal Int32 GpsLeftId;
        internal Int32 GpsRightId;
        internal Int32 GpsUnknown;
        internal Int32 LastPageId;
        internal UInt64 LastPageEndOffset;
        internal UInt64 Hdr2Offset;
        internal UInt32 GapsAmount;
        internal UInt32 PagesAmount;
        internal UInt32 PagesMapId;
        internal UInt64 PagesMapOffset;
        internal UInt32 SectionsMapId;
        internal UInt32 PagesMaxId;
        internal UInt32 GapsMaxId;

#region AUTO_CODING_MODULE
/// <summary>
/// Reads nine fields, 44 bytes, from pB at pS's position. pS only tracks the offset and moves
/// forward by each field's size. PagesMapId and the fields after it are left unchanged.
/// </summary>
public void ReadFrom(byte[] pB, System.IO.MemoryStream pS)
{
GpsRtId=BitConverter.ToInt32(pB, (int)pS.Position);
pS.Position+=4;
GpsLeftId=BitConverter.ToInt32(pB, (int)pS.Position);
pS.Position+=4;
GpsRightId=BitConverter.ToInt32(pB, (int)pS.Position);
pS.Position+=4;
GpsUnknown=BitConverter.ToInt32(pB, (int)pS.Position);
pS.Position+=4;
LastPageId=BitConverter.ToInt32(pB, (int)pS.Position);
pS.Position+=4;
LastPageEndOffset=BitConverter.ToUInt64(pB, (int)pS.Position);
pS.Position+=8;
Hdr2Offset=BitConverter.ToUInt64(pB, (int)pS.Position);
pS.Position+=8;
GapsAmount=BitConverter.ToUInt32(pB, (int)pS.Position);
pS.Position+=4;
PagesAmount=BitConverter.ToUInt32(pB, (int)pS.Position);
pS.Position+=4;
}
#endregion
    }

    internal struct DWG2010PageHeader
    {
        internal UInt32 PageType;
        internal UInt32 SectionId;  
        internal UInt32 DataSize;
        internal UInt32 PageSize;
        internal UInt64 StartOffset;
        internal UInt32 CRC1;
        internal UInt32 CRC2;

#region AUTO_CODING_MODULE
/// <summary>
/// Reads seven fields from the start of pB, so pB must hold at least 32 bytes. The last field is
/// read without advancing poz.
/// </summary>
public void ReadFrom(byte[] pB)
{
int poz = 0;
PageType=BitConverter.ToUInt32(pB, poz);
poz+=4;
SectionId=BitConverter.ToUInt32(pB, poz);
poz+=4;
DataSize=BitConverter.ToUInt32(pB, poz);
poz+=4;
PageSize=BitConverter.ToUInt32(pB, poz);
poz+=4;
StartOffset=BitConverter.ToUInt64(pB, poz);
poz+=8;
CRC1=BitConverter.ToUInt32(pB, poz);
poz+=4;
CRC2=BitConverter.ToUInt32(pB, poz);
}
#endregion
    }
}
