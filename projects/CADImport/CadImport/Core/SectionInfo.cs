/*
 * Types for the section layout of newer DWG files: header and page locations, section descriptors
 * with their pages, a plain set of header values, and the file header's section locator.
 * SectionLocator.ReadFrom parses the header bytes at fixed offsets, and Record then finds a
 * locator by its number.
 */
using System;
using System.IO;
using CADImport;
using CADImport.DWG;

namespace CadImport.Core
{
    /// <summary>
    /// Offsets, sizes and a CRC, all stored as long.
    /// </summary>
    internal class SectionHeaderInfo
    {
        public long HeaderOffset;
        public long HeaderSize;
        public long DataOffset;
        public long DataSize;
        public long Crc;
    }

    /// <summary>
    /// A page identified by id, with its size and its offset in the file.
    /// </summary>
    internal class PageEntry
    {
        internal long Id;
        internal long Size;
        internal long Offset;

        public PageEntry(long id, long size, long offset)
        {
            Id = id;
            Size = size;
            Offset = offset;
        }
    }

    /// <summary>
    /// Pages and Buffer are created with the descriptor, so both start empty rather than null.
    /// </summary>
    internal class SectionDescriptor
    {
        internal long Flags;
        internal long Type;
        internal long Offset;
        internal long Size;
        internal long PageCount;
        internal long MaxPageSize;
        internal long CompressedSize;
        internal long Alignment;
        internal string Name;
        internal CADCollection<SectionPageInfo> Pages = new CADCollection<SectionPageInfo>();
        internal MemoryStream Buffer = new MemoryStream();
    }

    /// <summary>
    /// One page of a section: id, size, offset, address, flags, type and a count.
    /// </summary>
    internal class SectionPageInfo
    {
        internal long Id;
        internal long Size;
        internal long Offset;
        internal long Address;
        internal long Flags;
        internal long Type;
        internal long Count;
    }

    /// <summary>
    /// Thirty-four numbered long values with no behavior of their own.
    /// </summary>
    internal class HeaderVariableSet
    {
        public long HeaderValue01;
        public long HeaderValue02;
        public long HeaderValue03;
        public long HeaderValue04;
        public long HeaderValue05;
        public long HeaderValue06;
        public long HeaderValue07;
        public long HeaderValue08;
        public long HeaderValue09;
        public long HeaderValue10;
        public long HeaderValue11;
        public long HeaderValue12;
        public long HeaderValue13;
        public long HeaderValue14;
        public long HeaderValue15;
        public long HeaderValue16;
        public long HeaderValue17;
        public long HeaderValue18;
        public long HeaderValue19;
        public long HeaderValue20;
        public long HeaderValue21;
        public long HeaderValue22;
        public long HeaderValue23;
        public long HeaderValue24;
        public long HeaderValue25;
        public long HeaderValue26;
        public long HeaderValue27;
        public long HeaderValue28;
        public long HeaderValue29;
        public long HeaderValue30;
        public long HeaderValue31;
        public long HeaderValue32;
        public long HeaderValue33;
        public long HeaderValue34;
    }

    internal class SectionLocator
    {
        private int previewAddress;
        private ushort codePage;
        private ushort unknownValue;
        private int recordCount;
        private byte[] sentinel;
        private char[] versionId = new char[6];
        private char[] reserved = new char[7];
        /// <summary>
        /// Holds at most six records. Extra records counted in the header are skipped.
        /// </summary>
        internal SectionLocatorRecord[] Locators = new SectionLocatorRecord[6];

        internal int PreviewAddress { get { return previewAddress; } }
        internal int CodePage { get { return codePage; } }
        internal int RecordCount { get { return recordCount; } }

        /// <summary>
        /// Reads the file header: "AC10xx" (6 chars), 7 reserved bytes, RL preview address at
        /// 0x0D, RS at 0x11, RS code page at 0x13 and, when withRecords (R13-R2000), RL record
        /// count at 0x15, the 9-byte locator records from 0x19 (at most 6 are kept), an RS CRC
        /// and the 16-byte end sentinel.
        /// </summary>
        internal void ReadFrom(byte[] data, bool withRecords)
        {
            for (int i = 0; i < versionId.Length; i++) versionId[i] = (char)data[i];
            for (int i = 0; i < reserved.Length; i++) reserved[i] = (char)data[6 + i];
            // BitConverter reads in the host's byte order and throws when the field runs past the
            // array. The data therefore needs at least 0x15 bytes, or 0x19 when records are read.
            previewAddress = BitConverter.ToInt32(data, 0x0D);
            unknownValue = BitConverter.ToUInt16(data, 0x11);
            codePage = BitConverter.ToUInt16(data, 0x13);
            if (!withRecords)
                return;
            recordCount = BitConverter.ToInt32(data, 0x15);
            // The long cast keeps a very large count from overflowing. For example, a count of 3
            // needs 0x19 + 27 + 2 = 54 bytes.
            if (recordCount < 0 || 0x19 + (long)recordCount * 9 + 2 > data.Length)
                throw new InvalidDataException("DWG: bad section locator count");
            int n = Math.Min(recordCount, Locators.Length);
            for (int i = 0; i < n; i++)
                Locators[i].ReadFromBuffer(data, 0x19 + i * 9);
            int end = 0x19 + recordCount * 9 + 2;
            // The sentinel is copied only when 16 more bytes are present; otherwise it stays null.
            if (end + 16 <= data.Length)
            {
                sentinel = new byte[16];
                Array.Copy(data, end, sentinel, 0, 16);
            }
        }

        /// <summary>The locator record with this record number (an empty record when missing).</summary>
        internal SectionLocatorRecord Record(int number)
        {
            // Only the records kept by ReadFrom are searched, and the first matching RecordID
            // wins.
            int n = Math.Min(recordCount, Locators.Length);
            for (int i = 0; i < n; i++)
                if (Locators[i].RecordID == number)
                    return Locators[i];
            // A missing number gives a new record with that number and zero values, never null.
            return new SectionLocatorRecord((byte)number, 0, 0);
        }
    }
}
