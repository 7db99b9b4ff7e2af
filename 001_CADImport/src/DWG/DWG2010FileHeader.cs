using System;
using System.IO;

namespace CADImport.DWG
{
	/// <summary>
	/// структура DWG2010FileHeader
	/// </summary>
    internal struct DWG2010FileHeader
    {
        internal Int32 GpsRtId;
        internal Int32 GpsLeftId;
        internal Int32 GpsRightId;
        internal Int32 GpsUnknown;
        internal Int32 LastPageId;
        /// <summary>
        /// Размер файла
        /// </summary>
        internal UInt64 LastPageEndOffset;
        /// <summary>
        /// Смещение второго заголовка
        /// </summary>
        internal UInt64 Hdr2Offset;
        internal UInt32 GapsAmount;
        internal UInt32 PagesAmount;
        internal UInt32 PagesMapId;
        internal UInt64 PagesMapOffset;
        internal UInt32 SectionsMapId;
        internal UInt32 PagesMaxId;
        internal UInt32 GapsMaxId;
		/// <summary>
		/// Считывает структуру DWG2010FileHeader из массива байт
		/// </summary>
		/// <param name="arr">Массив байт, из которого считывается заголовок</param>
		/// <param name="fileStream">поток, задающий текущую позицию чтения</param>
        public void ReadFrom(byte[] arr, MemoryStream fileStream)
        {
			// считывание данных и сдвиг по потоку на кол-во считанных байт
            GpsRtId = BitConverter.ToInt32(arr, (Int32)fileStream.Position);
            fileStream.Position += 4;
            GpsLeftId = BitConverter.ToInt32(arr, (Int32)fileStream.Position);
            fileStream.Position += 4;
            GpsRightId = BitConverter.ToInt32(arr, (Int32)fileStream.Position);
            fileStream.Position += 4;
            GpsUnknown = BitConverter.ToInt32(arr, (Int32)fileStream.Position);
            fileStream.Position += 4;
            LastPageId = BitConverter.ToInt32(arr, (Int32)fileStream.Position);
            fileStream.Position += 4;
            // 8-byte fields need a step of 8.
            LastPageEndOffset = BitConverter.ToUInt64(arr, (Int32)fileStream.Position);
            fileStream.Position += 8;
            Hdr2Offset = BitConverter.ToUInt64(arr, (Int32)fileStream.Position);
            fileStream.Position += 8;
            GapsAmount = BitConverter.ToUInt32(arr, (Int32)fileStream.Position);
            fileStream.Position += 4;
            PagesAmount = BitConverter.ToUInt32(arr, (Int32)fileStream.Position);
            fileStream.Position += 4;
        }
    }
}
