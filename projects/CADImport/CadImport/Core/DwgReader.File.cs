using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using CADImport;
using CADImport.DWG;

namespace CadImport.Core
{
    /// <summary>
    /// The file side of the reader: the version, the file header and section locators (R13-R2000)
    /// or the paged sections (R2004 and later), the header variables, the classes, the object map
    /// and then every object through ObjectTypeRegistry. R12 and older files go to DwgObjectReader.
    /// A damaged file (bad sentinel, bad CRC, unknown version) makes ReadDrawing throw; DWGImage catches it.
    /// </summary>
    internal partial class DwgReader
    {
        #region file-level state

        SectionLocator locator;
        byte[] fileBytes;
        int maintenanceVersion;

        // R2004 and later: the page addresses by page number and the sections by name.
        Dictionary<long, PageEntry> pageMap;
        Dictionary<string, SectionDescriptor> sectionMap;

        // Where the object map offsets count from, in bytes of buffer.
        long objectsBase;
        byte[] objectsData;
        byte[] objectState;
        const byte stateReading = 1;
        const byte stateDone = 2;

        /// <summary>The readers of the objects read so far, in object map order.</summary>
        internal CADCollection<DwgObjectBase> ObjectReaders = new CADCollection<DwgObjectBase>();

        /// <summary>
        /// From R2007 the texts of an object are in a string stream at the end of its data; this
        /// is the bit position of the next text there, or -1 when texts are read in line.
        /// </summary>
        internal long StringPosition = -1;

        const uint sysPageMapType = 0x41630E3B;
        const uint sysSectionMapType = 0x4163003B;
        const uint dataPageType = 0x4163043B;
        const uint dataPageMask = 0x4164536B;

        #endregion

        #region ReadDrawing

        /// <summary>
        /// Reads the DWG drawing in <paramref name="str"/> (from its current position) into the
        /// converter.
        /// </summary>
        internal void ReadDrawing(Stream str)
        {
            if (str == null)
                throw new ArgumentNullException("str");
            MemoryStream ms = new MemoryStream();
            str.CopyTo(ms);
            fileBytes = ms.ToArray();
            if (fileBytes.Length < 0x19)
                throw new InvalidDataException("DWG: the file is too short");
            if (mConverter == null)
                mConverter = Converter;
            isLoaded = false;

            SetBuffer(fileBytes);
            string magic = Encoding.ASCII.GetString(fileBytes, 0, 6);
            dwgVersion = VersionFromMagic(magic, out versionCode);
            Version = dwgVersion;

            if (dwgVersion <= DWGVersion.ACR12)
            {
                // R12 and older files are byte records, read by the R12 reader into the same
                // converter.
                MemoryStream data = new MemoryStream(fileBytes, 0, fileBytes.Length, false, true);
                DwgObjectReader r12 = new DwgObjectReader(Converter, data, dwgVersion);
                isLoaded = true;
                return;
            }
            if (dwgVersion == DWGVersion.ACR2007)
                throw new NotSupportedException("DWG: R2007 (AC1021) files are not supported");

            ReadHeader();
            ReadTables();
            isLoaded = true;
        }

        /// <summary>
        /// The version from the first six bytes: "AC1012" R13, "AC1014" R14, "AC1015" R2000,
        /// "AC1018" R2004, "AC1021" R2007, "AC1024" R2010, "AC1027"/"AC1032" R2013 and later;
        /// "AC1009" R11/R12, "AC1006" R10, older magics R9 and before. Anything else is refused.
        /// </summary>
        static DWGVersion VersionFromMagic(string magic, out int code)
        {
            code = 0;
            if (magic.StartsWith("AC1.") || magic.StartsWith("AC2."))
                return DWGVersion.ACR9;
            if (!magic.StartsWith("AC") || !int.TryParse(magic.Substring(2), out code))
                throw new InvalidDataException("DWG: not a DWG file");
            switch (code)
            {
                case 1001:
                case 1002:
                case 1003:
                case 1004: return DWGVersion.ACR9;
                case 1006: return DWGVersion.ACR10;
                case 1009: return DWGVersion.ACR12;
                case 1012: return DWGVersion.ACR13;
                case 1014: return DWGVersion.ACR14;
                case 1015: return DWGVersion.ACR2000;
                case 1018: return DWGVersion.ACR2004;
                case 1021: return DWGVersion.ACR2007;
                case 1024: return DWGVersion.ACR2010;
                case 1027:
                case 1032: return DWGVersion.ACR2013;
            }
            throw new NotSupportedException("DWG: unknown version " + magic);
        }

        #endregion

        #region file header

        /// <summary>
        /// R13-R2000: the file header with its section locators. R2004 and later: the same first
        /// bytes, then the encrypted header, the page map and the section map, and the sections
        /// the reader needs are put together from their pages.
        /// </summary>
        protected override void ReadHeader()
        {
            locator = new SectionLocator();
            locator.ReadFrom(fileBytes, dwgVersion < DWGVersion.ACR2004);
            maintenanceVersion = fileBytes[0x0B];
            textEncoding = EncodingFromCodePage(locator.CodePage);

            // The preview address points at the preview sentinel; a file whose preview address
            // leads elsewhere is damaged.
            long preview = locator.PreviewAddress;
            if (preview > 0 && preview + 16 <= fileBytes.Length && !CheckSentinel(fileBytes, preview, fileHeaderSentinel))
                throw new InvalidDataException("DWG: bad preview sentinel");

            if (dwgVersion >= DWGVersion.ACR2004)
                ReadPagedHeader();
        }

        void ReadPagedHeader()
        {
            if (fileBytes.Length < 0x100)
                throw new InvalidDataException("DWG: the file header is too short");
            // The 0x6C bytes at 0x80 are XOR-ed with the bytes of a linear congruential sequence.
            byte[] hdr = new byte[0x6C];
            uint seed = 1;
            for (int i = 0; i < hdr.Length; i++)
            {
                seed = unchecked(seed * 0x343FD + 0x269EC3);
                hdr[i] = (byte)(fileBytes[0x80 + i] ^ (byte)(seed >> 16));
            }
            if (Encoding.ASCII.GetString(hdr, 0, 11) != "AcFssFcAJMB" || hdr[11] != 0)
                throw new InvalidDataException("DWG: bad file header id");

            DWG2010FileHeader fh = new DWG2010FileHeader();
            MemoryStream hs = new MemoryStream(hdr);
            hs.Position = 0x18;
            fh.ReadFrom(hdr, hs);
            // 0x44 to 0x4F hold the constants 0x20, 0x80 and 0x40.
            fh.PagesMapId = BitConverter.ToUInt32(hdr, 0x50);
            fh.PagesMapOffset = BitConverter.ToUInt64(hdr, 0x54);
            fh.SectionsMapId = BitConverter.ToUInt32(hdr, 0x5C);
            fh.PagesMaxId = BitConverter.ToUInt32(hdr, 0x60);
            fh.GapsMaxId = BitConverter.ToUInt32(hdr, 0x64);

            // The page map: pairs of page number and size; pages follow each other from 0x100.
            byte[] map = ReadSystemPage((long)fh.PagesMapOffset + 0x100, sysPageMapType);
            pageMap = new Dictionary<long, PageEntry>();
            long address = 0x100;
            int p = 0;
            while (p + 8 <= map.Length)
            {
                int number = BitConverter.ToInt32(map, p);
                uint size = BitConverter.ToUInt32(map, p + 4);
                p += 8;
                if (number >= 0)
                    pageMap[number] = new PageEntry(number, size, address);
                else
                    p += 16; // a gap: parent, left, right and a zero
                address += size;
            }

            PageEntry sectionsPage;
            if (!pageMap.TryGetValue(fh.SectionsMapId, out sectionsPage))
                throw new InvalidDataException("DWG: the section map page is missing");
            byte[] smap = ReadSystemPage(sectionsPage.Offset, sysSectionMapType);
            sectionMap = new Dictionary<string, SectionDescriptor>();
            int count = BitConverter.ToInt32(smap, 0);
            p = 20;
            for (int i = 0; i < count && p + 96 <= smap.Length; i++)
            {
                SectionDescriptor sd = new SectionDescriptor();
                sd.Size = (long)BitConverter.ToUInt64(smap, p);
                sd.PageCount = BitConverter.ToUInt32(smap, p + 8);
                sd.MaxPageSize = BitConverter.ToUInt32(smap, p + 12);
                sd.CompressedSize = BitConverter.ToUInt32(smap, p + 20);   // 1: stored, 2: compressed
                sd.Type = BitConverter.ToUInt32(smap, p + 24);             // section id
                sd.Flags = BitConverter.ToUInt32(smap, p + 28);            // 1: encrypted
                int nameLen = 0;
                while (nameLen < 64 && smap[p + 32 + nameLen] != 0) nameLen++;
                sd.Name = Encoding.ASCII.GetString(smap, p + 32, nameLen);
                p += 96;
                for (int k = 0; k < sd.PageCount && p + 16 <= smap.Length; k++)
                {
                    SectionPageInfo pi = new SectionPageInfo();
                    pi.Id = BitConverter.ToInt32(smap, p);
                    pi.Size = BitConverter.ToUInt32(smap, p + 4);
                    pi.Offset = (long)BitConverter.ToUInt64(smap, p + 8);
                    PageEntry pe;
                    if (pageMap.TryGetValue(pi.Id, out pe))
                        pi.Address = pe.Offset;
                    sd.Pages.Add(pi);
                    p += 16;
                }
                if (sd.Name.Length > 0)
                    sectionMap[sd.Name] = sd;
            }
        }

        /// <summary>
        /// A system page (page map or section map): RL type, RL decompressed size, RL compressed
        /// size, RL compression type (2: compressed), RL checksum, then the data.
        /// </summary>
        byte[] ReadSystemPage(long address, uint type)
        {
            if (address < 0 || address + 20 > fileBytes.Length)
                throw new InvalidDataException("DWG: system page out of the file");
            DWG2010SysPage sp = new DWG2010SysPage();
            sp.PageType = BitConverter.ToUInt32(fileBytes, (int)address);
            sp.DecompSize = BitConverter.ToUInt32(fileBytes, (int)address + 4);
            sp.CompSize = BitConverter.ToUInt32(fileBytes, (int)address + 8);
            sp.CompType = BitConverter.ToUInt32(fileBytes, (int)address + 12);
            sp.CRC = BitConverter.ToUInt32(fileBytes, (int)address + 16);
            if (sp.PageType != type)
                throw new InvalidDataException("DWG: bad system page type");
            if (address + 20 + sp.CompSize > fileBytes.Length)
                throw new InvalidDataException("DWG: system page out of the file");
            // The checksum: of the 20 header bytes with the checksum field 0, then of the data.
            byte[] head = new byte[20];
            Array.Copy(fileBytes, address, head, 0, 16);
            if (PageChecksum(PageChecksum(0, head, 0, 20), fileBytes, address + 20, sp.CompSize) != sp.CRC)
                throw new InvalidDataException("DWG: bad system page checksum");
            byte[] res = new byte[sp.DecompSize];
            if (sp.CompType == 2)
                DecompressR2004(fileBytes, (int)address + 20, (int)sp.CompSize, res, 0, res.Length);
            else
                Array.Copy(fileBytes, address + 20, res, 0, Math.Min(sp.CompSize, sp.DecompSize));
            return res;
        }

        /// <summary>
        /// Puts a section together from its data pages. Each page starts with a 32-byte header
        /// XOR-ed with 0x4164536B ^ page address; its data is decompressed to where the header's
        /// start offset says. Null when the file has no such section or it is encrypted.
        /// </summary>
        byte[] ReadSection(string name)
        {
            SectionDescriptor sd;
            if (sectionMap == null || !sectionMap.TryGetValue(name, out sd) || sd.Flags == 1)
                return null;
            long total = sd.Size;
            if (total <= 0)
                total = sd.PageCount * sd.MaxPageSize;
            byte[] res = new byte[total];
            byte[] hdr = new byte[32];
            byte[] page = new byte[sd.MaxPageSize > 0 ? sd.MaxPageSize : 0x7400];
            foreach (SectionPageInfo pi in sd.Pages)
            {
                long address = pi.Address;
                if (address <= 0 || address + 32 > fileBytes.Length)
                    throw new InvalidDataException("DWG: section page out of the file");
                uint mask = dataPageMask ^ (uint)address;
                for (int i = 0; i < 32; i += 4)
                {
                    uint v = BitConverter.ToUInt32(fileBytes, (int)address + i) ^ mask;
                    Array.Copy(BitConverter.GetBytes(v), 0, hdr, i, 4);
                }
                DWG2010PageHeader ph = new DWG2010PageHeader();
                ph.ReadFrom(hdr);
                if (ph.PageType != dataPageType)
                    throw new InvalidDataException("DWG: bad data page type");
                long start = (long)ph.StartOffset;
                if (start < 0 || start >= res.Length)
                    continue;
                int room = (int)Math.Min(res.Length - start, page.Length);
                if (address + 32 + ph.DataSize > fileBytes.Length)
                    throw new InvalidDataException("DWG: section page out of the file");
                // The data checksum (seed 0) and the header checksum (seeded with the data one,
                // over the decoded header with its own checksum field 0).
                uint dataSum = PageChecksum(0, fileBytes, address + 32, ph.DataSize);
                Array.Clear(hdr, 24, 4);
                if (dataSum != ph.CRC2 || PageChecksum(dataSum, hdr, 0, 32) != ph.CRC1)
                    throw new InvalidDataException("DWG: bad data page checksum");
                if (sd.CompressedSize == 2)
                {
                    Array.Clear(page, 0, page.Length);
                    DecompressR2004(fileBytes, (int)address + 32, (int)ph.DataSize, page, 0, page.Length);
                    Array.Copy(page, 0, res, start, room);
                }
                else
                {
                    Array.Copy(fileBytes, address + 32, res, start, Math.Min(room, (int)ph.DataSize));
                }
            }
            return res;
        }

        /// <summary>
        /// The checksum of R2004 and later pages: two sums modulo 0xFFF1 (the running sum of the
        /// bytes and the sum of those sums), taken in blocks of 0x15B0 bytes, high half the second.
        /// </summary>
        internal static uint PageChecksum(uint seed, byte[] data, long start, long length)
        {
            uint sum1 = seed & 0xFFFF, sum2 = seed >> 16;
            long end = Math.Min(data.Length, start + length);
            while (start < end)
            {
                long block = Math.Min(0x15B0, end - start);
                for (long i = start; i < start + block; i++)
                {
                    sum1 += data[i];
                    sum2 += sum1;
                }
                sum1 %= 0xFFF1;
                sum2 %= 0xFFF1;
                start += block;
            }
            return (sum2 << 16) | (sum1 & 0xFFFF);
        }

        static bool CheckSentinel(byte[] data, long offset, int[] sentinel)
        {
            if (sentinel == null || offset < 0 || offset + sentinel.Length > data.Length)
                return false;
            for (int i = 0; i < sentinel.Length; i++)
                if (data[offset + i] != sentinel[i])
                    return false;
            return true;
        }

        #endregion

        #region tables: header variables, classes, object map, objects

        /// <summary>
        /// Reads the header variables, the classes and the object map, then every object.
        /// </summary>
        protected override void ReadTables()
        {
            byte[] handles;
            long handlesStart, handlesSize;
            if (dwgVersion < DWGVersion.ACR2004)
            {
                SectionLocatorRecord hdr = locator.Record(0);
                SectionLocatorRecord cls = locator.Record(1);
                SectionLocatorRecord map = locator.Record(2);
                ReadHeaderVariables(hdr.Seeker);
                ReadClasses(cls.Seeker);
                handles = fileBytes;
                handlesStart = map.Seeker;
                handlesSize = map.Size;
                objectsData = fileBytes;
            }
            else
            {
                byte[] data = ReadSection("AcDb:Header");
                if (data == null)
                    throw new InvalidDataException("DWG: no header section");
                SetBuffer(data);
                ReadHeaderVariables(0);
                data = ReadSection("AcDb:Classes");
                if (data != null)
                {
                    SetBuffer(data);
                    ReadClasses(0);
                }
                handles = ReadSection("AcDb:Handles");
                objectsData = ReadSection("AcDb:AcDbObjects");
                if (handles == null || objectsData == null)
                    throw new InvalidDataException("DWG: no object map or objects section");
                handlesStart = 0;
                handlesSize = handles.Length;
            }
            SetBuffer(handles);
            ReadObjectMap(handlesStart, handlesSize);
            SetBuffer(objectsData);
            objectsBase = 0;
            ReadObjects();
            ObjectTypeRegistry.LoadObjects(Converter);
        }

        /// <summary>
        /// The header variables: the sentinel, RL size, the data and an RS CRC (seed 0xC0C1 over
        /// size and data). Up to R2004 the variables are read as far as the current layer, styles
        /// and line type; later files keep their defaults.
        /// </summary>
        void ReadHeaderVariables(long start)
        {
            if (!CheckSentinel(buffer, start, headerVarsSentinel))
                throw new InvalidDataException("DWG: bad header variables sentinel");
            long pos = (start + 16) << 3;
            long size = ReadRawLongAsUInt(ref pos);
            CheckCrc(start + 16, size + SizeFieldsLength(ref pos), "header variables");
            if (dwgVersion >= DWGVersion.ACR2007)
                return;
            try
            {
                ReadHeaderValues(ref pos);
            }
            catch (EndOfStreamException)
            {
                // A header shorter than this version's list keeps the remaining defaults.
            }
        }

        /// <summary>
        /// The bytes of the size fields after a sentinel: RL size, and in R2010 (maintenance
        /// version above 3) and R2013+ one more RL, which pos is moved past.
        /// </summary>
        long SizeFieldsLength(ref long pos)
        {
            if (dwgVersion >= DWGVersion.ACR2013 || (dwgVersion >= DWGVersion.ACR2010 && maintenanceVersion > 3))
            {
                ReadRawLong(ref pos);
                return 8;
            }
            return 4;
        }

        void CheckCrc(long start, long length, string what)
        {
            long crcPos = start + length;
            if (crcPos + 2 > buffer.Length || length < 0)
                throw new InvalidDataException("DWG: " + what + " out of the data");
            int stored = buffer[crcPos] | (buffer[crcPos + 1] << 8);
            if (Crc8(0xC0C1, buffer, start, length) != stored)
                throw new InvalidDataException("DWG: bad " + what + " CRC");
        }

        void ReadHeaderValues(ref long pos)
        {
            bool r13r14 = dwgVersion <= DWGVersion.ACR14;
            bool r2004 = dwgVersion >= DWGVersion.ACR2004;
            for (int i = 0; i < 4; i++) ReadBD(ref pos);
            for (int i = 0; i < 4; i++) ReadTV(ref pos);
            ReadBL(ref pos);
            ReadBL(ref pos);
            if (r13r14) ReadBS(ref pos);
            if (!r2004) ReadH(ref pos);                 // current viewport entity header
            ReadB(ref pos);                             // DIMASO
            ReadB(ref pos);                             // DIMSHO
            if (r13r14) ReadB(ref pos);                 // DIMSAV
            ReadB(ref pos);                             // PLINEGEN
            ReadB(ref pos);                             // ORTHOMODE
            ReadB(ref pos);                             // REGENMODE
            ReadB(ref pos);                             // FILLMODE
            ReadB(ref pos);                             // QTEXTMODE
            bool psltscale = ReadB(ref pos);            // PSLTSCALE
            ReadB(ref pos);                             // LIMCHECK
            if (r13r14) ReadB(ref pos);                 // BLIPMODE
            if (r2004) ReadB(ref pos);
            ReadB(ref pos);                             // USRTIMER
            ReadB(ref pos);                             // SKPOLY
            ReadB(ref pos);                             // ANGDIR
            ReadB(ref pos);                             // SPLFRAME
            if (r13r14) { ReadB(ref pos); ReadB(ref pos); } // ATTREQ, ATTDIA
            ReadB(ref pos);                             // MIRRTEXT
            ReadB(ref pos);                             // WORLDVIEW
            if (r13r14) ReadB(ref pos);                 // WIREFRAME
            bool tilemode = ReadB(ref pos);             // TILEMODE
            ReadB(ref pos);                             // PLIMCHECK
            ReadB(ref pos);                             // VISRETAIN
            if (r13r14) ReadB(ref pos);                 // DELOBJ
            ReadB(ref pos);                             // DISPSILH
            ReadB(ref pos);                             // PELLIPSE
            ReadBS(ref pos);                            // PROXYGRAPHICS
            if (r13r14) ReadBS(ref pos);                // DRAGMODE
            ReadBS(ref pos);                            // TREEDEPTH
            ReadBS(ref pos);                            // LUNITS
            ReadBS(ref pos);                            // LUPREC
            ReadBS(ref pos);                            // AUNITS
            ReadBS(ref pos);                            // AUPREC
            if (r13r14) ReadBS(ref pos);                // OSMODE
            int attmode = ReadBS(ref pos);              // ATTMODE
            if (r13r14) ReadBS(ref pos);                // COORDS
            int pdmode = ReadBS(ref pos);               // PDMODE
            if (r13r14) ReadBS(ref pos);                // PICKSTYLE
            if (r2004) { ReadBL(ref pos); ReadBL(ref pos); ReadBL(ref pos); }
            for (int i = 0; i < 5; i++) ReadBS(ref pos); // USERI1-5
            for (int i = 0; i < 14; i++) ReadBS(ref pos); // SPLINESEGS ... TEXTQLTY
            double ltscale = ReadBD(ref pos);           // LTSCALE
            double textsize = ReadBD(ref pos);          // TEXTSIZE
            ReadBD(ref pos);                            // TRACEWID
            ReadBD(ref pos);                            // SKETCHINC
            double filletrad = ReadBD(ref pos);         // FILLETRAD
            ReadBD(ref pos);                            // THICKNESS
            ReadBD(ref pos);                            // ANGBASE
            double pdsize = ReadBD(ref pos);            // PDSIZE
            ReadBD(ref pos);                            // PLINEWID
            for (int i = 0; i < 5; i++) ReadBD(ref pos); // USERR1-5
            for (int i = 0; i < 4; i++) ReadBD(ref pos); // CHAMFERA-D
            ReadBD(ref pos);                            // FACETRES
            ReadBD(ref pos);                            // CMLSCALE
            double celtscale = ReadBD(ref pos);         // CELTSCALE
            ReadTV(ref pos);                            // MENUNAME
            for (int i = 0; i < 4; i++) ReadBL(ref pos); // TDCREATE, TDUPDATE
            if (r2004) { ReadBL(ref pos); ReadBL(ref pos); ReadBL(ref pos); }
            for (int i = 0; i < 4; i++) ReadBL(ref pos); // TDINDWG, TDUSRTIMER
            CADColor cecolor = ReadCMCColor(ref pos);   // CECOLOR
            ReadH(ref pos);                             // HANDSEED
            HeaderHandles.CLAYER = ReadH(ref pos);
            HeaderHandles.TEXTSTYLE = ReadH(ref pos);
            HeaderHandles.CELTYPE = ReadH(ref pos);
            HeaderHandles.DIMSTYLE = ReadH(ref pos);
            HeaderHandles.CMLSTYLE = ReadH(ref pos);

            DefaultScale = ltscale;
            HeadVarStruct hv = Converter != null ? Converter.headerVars : null;
            if (hv != null)
            {
                hv.LScale = ltscale;
                hv.TextSize = textsize;
                hv.FilledRadius = filletrad;
                hv.PointDisplayMode = pdmode;
                hv.PointDisplaySize = pdsize;
                hv.PSLTScale = psltscale ? 1 : 0;
                hv.TileMode = tilemode ? 1 : 0;
                hv.ELTScale = celtscale;
                hv.CodePage = locator.CodePage;
                hv.color = cecolor.ToColor();
                if (attmode >= 0 && attmode <= 2)
                    hv.attributeMode = (HeadVarStruct.sgAttributeMode)attmode;
            }
        }

        /// <summary>
        /// The classes: the sentinel, RL size, the class records and an RS CRC. A record is BS
        /// number, BS proxy flags, T application, T C++ name, T DXF name, B was-a-zombie, BS item
        /// class id (0x1F2 entity, 0x1F3 object); R2004 adds five BL after it and a BS highest
        /// class number, two RC and a B before the records.
        /// </summary>
        void ReadClasses(long start)
        {
            if (!CheckSentinel(buffer, start, classesSentinel))
                throw new InvalidDataException("DWG: bad classes sentinel");
            long pos = (start + 16) << 3;
            long size = ReadRawLongAsUInt(ref pos);
            long sizeFields = SizeFieldsLength(ref pos);
            CheckCrc(start + 16, size + sizeFields, "classes");
            proxyInfos.Clear();
            long end = (start + 16 + sizeFields + size) << 3;
            StringPosition = -1;
            if (dwgVersion >= DWGVersion.ACR2007)
            {
                // R2007+: RL size in bits of the data, counted from after the size fields; the
                // texts are in the string stream at its end.
                long dataStart = (start + 16 + sizeFields) << 3;
                long bitSize = ReadRawLongAsUInt(ref pos);
                StringPosition = FindStringStream(dataStart, bitSize);
                end = dataStart + bitSize;
            }
            int maxClass = int.MaxValue;
            if (dwgVersion >= DWGVersion.ACR2004)
            {
                maxClass = ReadBS(ref pos);
                ReadRC(ref pos);
                ReadRC(ref pos);
                ReadB(ref pos);
            }
            while (end - pos > 8)
            {
                int number = (ushort)ReadBS(ref pos);
                int flags = (ushort)ReadBS(ref pos);
                string app = ReadTV(ref pos);
                string cpp = ReadTV(ref pos);
                string dxf = ReadTV(ref pos);
                bool zombie = ReadB(ref pos);
                int itemClassId = (ushort)ReadBS(ref pos);
                if (dwgVersion >= DWGVersion.ACR2004)
                    for (int i = 0; i < 5; i++) ReadBL(ref pos);
                proxyInfos.Add(new ProxyEntityInfo(number, flags, app, cpp, dxf, zombie, itemClassId));
                if (number >= maxClass)
                    break;
            }
            StringPosition = -1;
        }

        /// <summary>
        /// The object map: parts of at most 2032 bytes, each a big-endian RS size, pairs of MC
        /// handle step and MC offset step, and a big-endian RS CRC (seed 0xC0C1 over the part).
        /// A part of size 2 ends the map.
        /// </summary>
        void ReadObjectMap(long start, long size)
        {
            handleList.Clear();
            offsetList.Clear();
            HandleToIndex.Clear();
            long p = start;
            long end = start + size;
            ulong handle = 0;
            long offset = 0;
            while (p + 2 <= buffer.Length)
            {
                int partSize = (buffer[p] << 8) | buffer[p + 1];
                if (partSize <= 2)
                    break;
                long partEnd = p + partSize;
                if (partEnd + 2 > buffer.Length)
                    throw new InvalidDataException("DWG: object map out of the data");
                long pos = (p + 2) << 3;
                while (pos < partEnd << 3)
                {
                    handle = unchecked(handle + (ulong)(long)ReadMC(ref pos));
                    offset += ReadMC(ref pos);
                    HandleToIndex[handle] = handleList.Count;
                    handleList.Add(handle);
                    offsetList.Add((int)offset);
                }
                int stored = (buffer[partEnd] << 8) | buffer[partEnd + 1];
                if (Crc8(0xC0C1, buffer, p, partSize) != stored)
                    throw new InvalidDataException("DWG: bad object map CRC");
                p = partEnd + 2;
                if (p >= end)
                    break;
            }
        }

        /// <summary>Reads every object of the object map that is not read yet, in map order.</summary>
        void ReadObjects()
        {
            ObjectCount = handleList.Count;
            Entities.Clear();
            ObjectReaders.Clear();
            for (int i = 0; i < ObjectCount; i++)
            {
                Entities.Add(null);
                ObjectReaders.Add(null);
            }
            objectState = new byte[ObjectCount];
            for (int i = 0; i < ObjectCount; i++)
                ReadObjectAt(i);
        }

        /// <summary>
        /// Reads the object at this index of the object map, unless it is read already or being
        /// read (a reference back to it while it is read gives null). The bit position is kept.
        /// A damaged object is skipped and gives null.
        /// </summary>
        internal CADEntity ReadObjectAt(int index)
        {
            if (objectState == null || index < 0 || index >= objectState.Length)
                return null;
            if (objectState[index] != 0)
                return Entities[index];
            objectState[index] = stateReading;
            long savedPosition = BitPosition;
            ulong savedHandle = CurrentHandle;
            long savedStrings = StringPosition;
            byte[] savedBuffer = buffer;
            if (buffer != objectsData)
                SetBuffer(objectsData);
            try
            {
                DwgObjectBase obj = ReadObject(objectsBase + offsetList[index], handleList[index]);
                if (obj != null)
                {
                    ObjectReaders[index] = obj;
                    Entities[index] = obj.Entity;
                }
            }
            catch (Exception)
            {
                Entities[index] = null;
            }
            finally
            {
                if (buffer != savedBuffer)
                    SetBuffer(savedBuffer);
                BitPosition = savedPosition;
                CurrentHandle = savedHandle;
                StringPosition = savedStrings;
                objectState[index] = stateDone;
            }
            return Entities[index];
        }

        /// <summary>
        /// Reads one object: MS size (R2010+: MC size of the handle data), the type, (R2000+: RL
        /// size in bits), the handle, the extended data and, for entities, the proxy graphics.
        /// The reader ObjectTypeRegistry names for the type then reads the rest through
        /// DwgObjectBase.ReadData, with BitPosition where the common part ends. Types without a
        /// reader are passed over (null).
        /// </summary>
        DwgObjectBase ReadObject(long byteOffset, ulong mapHandle)
        {
            long pos = byteOffset << 3;
            long size = ReadMS(ref pos);
            long handleBits = 0;
            if (dwgVersion >= DWGVersion.ACR2010)
                handleBits = ReadUMC(ref pos);
            long dataStart = pos;
            int type = ReadOT(ref pos);
            long bitSize = -1;
            if (dwgVersion >= DWGVersion.ACR2010)
                bitSize = (size << 3) - handleBits;
            else if (dwgVersion >= DWGVersion.ACR2000)
                bitSize = ReadRawLongAsUInt(ref pos);
            ulong handle = ReadH(ref pos);

            bool isEntity;
            int code = TypeCode(type, out isEntity);
            if (code <= 0 || code >= ObjectTypeRegistry.ReaderTypes.Length || ObjectTypeRegistry.ReaderTypes[code] == null)
                return null;
            DwgObjectBase obj = Activator.CreateInstance(ObjectTypeRegistry.ReaderTypes[code], true) as DwgObjectBase;
            if (obj == null)
                return null;
            Type entType = ObjectTypeRegistry.EntityTypes[code];
            if (entType != null && !entType.IsAbstract)
            {
                CADEntity ent = Activator.CreateInstance(entType, true) as CADEntity;
                if (ent != null)
                    ent.Handle = handle;
                obj.Entity = ent;
            }
            obj.Handle = handle;
            obj.Version = dwgVersion;
            obj.DataSize = size;
            obj.BitOffset = dataStart;
            CurrentHandle = handle;

            // R2007+: the texts are in a string stream at the end of the data.
            StringPosition = -1;
            if (dwgVersion >= DWGVersion.ACR2007 && bitSize > 0)
                StringPosition = FindStringStream(dataStart, bitSize);

            // Extended data: BS size, H application, the data; a size of 0 ends it.
            int edSize = (ushort)ReadBS(ref pos);
            while (edSize != 0)
            {
                ulong app = ReadH(ref pos);
                long edEnd = pos + ((long)edSize << 3);
                if (obj.CanApplyED(this, app))
                {
                    BitPosition = pos;
                    obj.ReadED(this, app, edSize);
                }
                pos = edEnd;
                edSize = (ushort)ReadBS(ref pos);
            }

            if (isEntity && ReadBit(ref pos) == 1)
            {
                ProxyEntityBase pe = obj as ProxyEntityBase;
                if (pe != null && dwgVersion < DWGVersion.ACR2010)
                {
                    BitPosition = pos;
                    pe.ReadEntProxyData(this);
                    pos = BitPosition;
                }
                else
                {
                    long graphics = dwgVersion >= DWGVersion.ACR2010 ? (long)ReadBLL(ref pos) : ReadRawLongAsUInt(ref pos);
                    pos += graphics << 3;
                }
            }

            if (bitSize < 0)
            {
                // R13-R14: the RL size in bits comes here; it is looked at, not read, because
                // the object's own reader reads it.
                long peek = pos;
                bitSize = ReadRawLongAsUInt(ref peek);
            }
            obj.HandleOffset = dataStart + bitSize;
            obj.HeaderSize = pos - dataStart;

            BitPosition = pos;
            obj.ReadData(this);
            return obj;
        }

        /// <summary>
        /// The start of an R2007+ object's string stream: the last bit of the data says whether
        /// there is one; the RS before it (and another RS before that when the high bit is set)
        /// gives its size in bits, and the texts end where the size is stored.
        /// </summary>
        long FindStringStream(long dataStart, long bitSize)
        {
            long p = dataStart + bitSize - 1;
            if (ReadBit(ref p) == 0)
                return -1;
            long at = dataStart + bitSize - 1 - 16;
            p = at;
            long strSize = (ushort)ReadRS(ref p);
            if ((strSize & 0x8000) != 0)
            {
                at -= 16;
                p = at;
                long hi = (ushort)ReadRS(ref p);
                strSize = (strSize & 0x7FFF) | (hi << 15);
            }
            return at - strSize;
        }

        /// <summary>
        /// The ObjectTypeRegistry index for a DWG object type. Types below 500 are the fixed
        /// types (their number is the index); 498 (proxy entity) goes to the proxy reader; types
        /// from 500 are classes, found by their DXF name; an unknown class entity is read as a
        /// proxy, an unknown class object is passed over (0).
        /// </summary>
        int TypeCode(int type, out bool isEntity)
        {
            const int proxyCode = 83;
            if (type < 500)
            {
                isEntity = (type >= 1 && type <= 41) || (type >= 43 && type <= 47) || type == 77 || type == 78 || type == 498;
                if (type == 498)
                    return proxyCode;
                if (type == 499)
                    return 0;
                return type;
            }
            isEntity = false;
            foreach (ProxyEntityInfo info in proxyInfos)
            {
                if (info.ClassNumber != type)
                    continue;
                isEntity = info.IsEntity;
                int code = info.TypeCode;
                if (code == 0 && isEntity)
                    return proxyCode;
                return code;
            }
            return 0;
        }

        #endregion

        #region CRC and decompression

        static ushort[] crcTable;

        /// <summary>
        /// The 16-bit CRC of R13-R2000 files (the reflected 0xA001 polynomial, table driven).
        /// </summary>
        internal static int Crc8(int seed, byte[] data, long start, long length)
        {
            if (crcTable == null)
            {
                ushort[] t = new ushort[256];
                for (int i = 0; i < 256; i++)
                {
                    int c = i;
                    for (int k = 0; k < 8; k++)
                        c = (c & 1) != 0 ? (c >> 1) ^ 0xA001 : c >> 1;
                    t[i] = (ushort)c;
                }
                crcTable = t;
            }
            int crc = seed & 0xFFFF;
            for (long i = start; i < start + length; i++)
                crc = (crc >> 8) ^ crcTable[(crc ^ data[i]) & 0xFF];
            return crc & 0xFFFF;
        }

        /// <summary>
        /// The LZ77 of R2004 and later pages. Opcodes: 0x00-0x0F a literal run; 0x10 and
        /// 0x12-0x1F a match with an offset above 0x3FFF; 0x11 the end; 0x20-0x3F a match with a
        /// two-byte offset; 0x40-0xFF a short match. After a match, its low two bits (or a
        /// literal-length opcode) give the literals that follow. The state is kept in a
        /// CompressionContext: Position in the source, OutputLength written.
        /// </summary>
        internal void DecompressR2004(byte[] src, int srcOffset, int srcLength, byte[] dst, int dstOffset, int dstLength)
        {
            CompressionContext cc = new CompressionContext();
            cc.Position = srcOffset;
            int srcEnd = Math.Min(src.Length, srcOffset + srcLength);
            int dstEnd = Math.Min(dst.Length, dstOffset + dstLength);
            int outPos = dstOffset;

            int opcode;
            int literal = LiteralLength(src, cc, srcEnd, out opcode);
            outPos = CopyLiteral(src, cc, srcEnd, dst, outPos, dstEnd, literal);
            while (cc.Position < srcEnd && outPos < dstEnd)
            {
                if (opcode == 0)
                    opcode = src[cc.Position++];
                int count, offset;
                if (opcode >= 0x40)
                {
                    count = ((opcode & 0xF0) >> 4) - 1;
                    int op2 = NextByte(src, cc, srcEnd);
                    offset = (op2 << 2) | ((opcode & 0x0C) >> 2);
                    literal = opcode & 0x03;
                }
                else if (opcode >= 0x21)
                {
                    count = opcode - 0x1E;
                    offset = TwoByteOffset(src, cc, srcEnd, out literal);
                }
                else if (opcode == 0x20)
                {
                    count = LongCount(src, cc, srcEnd) + 0x21;
                    offset = TwoByteOffset(src, cc, srcEnd, out literal);
                }
                else if (opcode >= 0x12)
                {
                    count = (opcode & 0x0F) + 2;
                    offset = TwoByteOffset(src, cc, srcEnd, out literal) + 0x3FFF;
                }
                else if (opcode == 0x10)
                {
                    count = LongCount(src, cc, srcEnd) + 9;
                    offset = TwoByteOffset(src, cc, srcEnd, out literal) + 0x3FFF;
                }
                else if (opcode == 0x11)
                {
                    break;
                }
                else
                {
                    throw new InvalidDataException("DWG: bad compressed data");
                }

                int from = outPos - offset - 1;
                if (from < dstOffset)
                    throw new InvalidDataException("DWG: bad compressed data");
                for (int i = 0; i < count && outPos < dstEnd; i++)
                    dst[outPos++] = dst[from + i];

                opcode = 0;
                if (literal == 0)
                    literal = LiteralLength(src, cc, srcEnd, out opcode);
                outPos = CopyLiteral(src, cc, srcEnd, dst, outPos, dstEnd, literal);
            }
            cc.OutputLength = outPos - dstOffset;
        }

        static int NextByte(byte[] src, CompressionContext cc, int srcEnd)
        {
            if (cc.Position >= srcEnd)
                throw new InvalidDataException("DWG: compressed data ends early");
            return src[cc.Position++];
        }

        /// <summary>
        /// A literal length: 0x01-0x0F give 3 more than the value; 0x00 starts a long length
        /// (0x0F, plus 0xFF per further 0x00 byte, plus the closing byte, plus 3). Any other byte
        /// is an opcode, handed back with length 0.
        /// </summary>
        static int LiteralLength(byte[] src, CompressionContext cc, int srcEnd, out int opcode)
        {
            opcode = 0;
            int b = NextByte(src, cc, srcEnd);
            if (b >= 0x01 && b <= 0x0F)
                return b + 3;
            if (b == 0)
            {
                int total = 0x0F;
                while ((b = NextByte(src, cc, srcEnd)) == 0)
                    total += 0xFF;
                return total + b + 3;
            }
            opcode = b;
            return 0;
        }

        static int LongCount(byte[] src, CompressionContext cc, int srcEnd)
        {
            int total = 0;
            int b = NextByte(src, cc, srcEnd);
            if (b == 0)
            {
                total = 0xFF;
                while ((b = NextByte(src, cc, srcEnd)) == 0)
                    total += 0xFF;
            }
            return total + b;
        }

        static int TwoByteOffset(byte[] src, CompressionContext cc, int srcEnd, out int literal)
        {
            int first = NextByte(src, cc, srcEnd);
            int second = NextByte(src, cc, srcEnd);
            literal = first & 0x03;
            return (first >> 2) | (second << 6);
        }

        static int CopyLiteral(byte[] src, CompressionContext cc, int srcEnd, byte[] dst, int outPos, int dstEnd, int count)
        {
            if (count <= 0)
                return outPos;
            if (cc.Position + count > srcEnd)
                throw new InvalidDataException("DWG: compressed data ends early");
            int n = Math.Min(count, dstEnd - outPos);
            Array.Copy(src, cc.Position, dst, outPos, n);
            cc.Position += count;
            return outPos + n;
        }

        #endregion
    }
}
