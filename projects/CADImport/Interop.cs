namespace CADImport
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using CADImport.Extensions.WinApiModule.OleApi;

    /// <summary>
    /// Stand-ins for system calls, written with System.Drawing so that they also work under Mono.
    /// </summary>
    internal static class Interop
    {
        /// <summary>
        /// The ole32 calls CADOLE2Frame makes to show an embedded object (an OLE2FRAME entity): its
        /// data is an OLE compound file, and what is drawn is the picture its server cached in the
        /// file's presentation streams ("\u0002OlePres000", ...), as OleDraw does when the server
        /// is not running. Results are HRESULTs: negative for a failure.
        /// </summary>
        internal static class OleNative
        {
            /// <summary>
            /// CLSID_StdOleLink.
            /// </summary>
            internal const string StdOleLinkIid = "00000300-0000-0000-C000-000000000046";

            internal const int STGM_READ = 0x0;
            internal const int STGM_READWRITE = 0x2;
            internal const int STGM_SHARE_EXCLUSIVE = 0x10;

            internal const int S_OK = 0;
            internal const int E_FAIL = unchecked((int)0x80004005);
            internal const int E_INVALIDARG = unchecked((int)0x80070057);
            internal const int E_NOTIMPL = unchecked((int)0x80004001);
            /// <summary>
            /// The bytes are not a compound file.
            /// </summary>
            internal const int STG_E_FILEALREADYEXISTS = unchecked((int)0x80030050);
            /// <summary>
            /// The object has no cached picture to draw.
            /// </summary>
            internal const int OLE_E_BLANK = unchecked((int)0x80040007);

            internal static bool Succeeded(int hr)
            {
                return hr >= 0;
            }

            /// <summary>
            /// Wraps the memory block holding a compound file. The bytes the file occupies (worked
            /// out from its header and allocation table) are copied, so the block is no longer read
            /// afterwards. With fDeleteOnRelease the block is owned from here on and freed once
            /// OleLoad has loaded an object from it, or else when the lock bytes are released
            /// (collected). A block that does not start with a compound file header gives empty
            /// bytes, which StgOpenStorageOnILockBytes refuses.
            /// </summary>
            internal static int CreateILockBytesOnHGlobal(IntPtr hGlobal, bool fDeleteOnRelease, out ILockBytes ppLkbyt)
            {
                ppLkbyt = null;
                try
                {
                    ppLkbyt = new HGlobalLockBytes(hGlobal, fDeleteOnRelease);
                    return S_OK;
                }
                catch (Exception)
                {
                    return E_FAIL;
                }
            }

            /// <summary>
            /// Opens the root storage of the compound file in plkbyt. Only reading is done, whatever
            /// grfMode asks for.
            /// </summary>
            internal static int StgOpenStorageOnILockBytes(ILockBytes plkbyt, IStorage pstgPriority, int grfMode, IntPtr snbExclude, int reserved, out IStorage ppstgOpen)
            {
                ppstgOpen = null;
                if (plkbyt == null)
                {
                    return E_INVALIDARG;
                }
                try
                {
                    CompoundStorage storage = CompoundStorage.Open(plkbyt);
                    if (storage == null)
                    {
                        return STG_E_FILEALREADYEXISTS;
                    }
                    ppstgOpen = storage;
                    return S_OK;
                }
                catch (Exception)
                {
                    return E_FAIL;
                }
            }

            /// <summary>
            /// Loads the object stored in pStg: the pictures of its presentation streams. Fails with
            /// OLE_E_BLANK when the storage holds no picture that can be read.
            /// </summary>
            internal static int OleLoad(IStorage pStg, ref Guid riid, IOleClientSite pClientSite, out IOleObject ppvObj)
            {
                ppvObj = null;
                if (pStg == null)
                {
                    return E_INVALIDARG;
                }
                try
                {
                    CachedPictureObject obj = new CachedPictureObject();
                    foreach (string name in pStg.StreamNames)
                    {
                        if (!name.StartsWith("\u0002OlePres", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        int aspect;
                        Image picture = ReadPresentation(pStg.ReadStream(name), out aspect);
                        if (picture != null)
                        {
                            obj.Add(aspect, picture);
                        }
                    }
                    if (obj.IsEmpty)
                    {
                        return OLE_E_BLANK;
                    }
                    ppvObj = obj;
                    CompoundStorage compound = pStg as CompoundStorage;
                    if (compound != null && compound.LockBytes != null)
                    {
                        compound.LockBytes.FreeOwnedMemory();
                    }
                    return S_OK;
                }
                catch (Exception)
                {
                    return E_FAIL;
                }
            }

            /// <summary>
            /// Draws the object's picture for dwAspect stretched over lprcBounds on the device
            /// context. Where System.Drawing runs on libgdiplus (Linux, macOS) a device context
            /// handed out by a metafile's Graphics cannot be drawn on (Graphics.FromHdc crashes
            /// the process), so there nothing is drawn and E_NOTIMPL is returned.
            /// </summary>
            internal static int OleDraw(IOleObject pUnk, int dwAspect, IntPtr hdcDraw, ref RECT lprcBounds)
            {
                if (pUnk == null || hdcDraw == IntPtr.Zero)
                {
                    return E_INVALIDARG;
                }
                if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
                {
                    return E_NOTIMPL;
                }
                Image picture = pUnk.GetPresentation(dwAspect);
                if (picture == null)
                {
                    return OLE_E_BLANK;
                }
                try
                {
                    using (Graphics g = Graphics.FromHdc(hdcDraw))
                    {
                        g.DrawImage(picture, new Rectangle(lprcBounds.left, lprcBounds.top,
                            lprcBounds.right - lprcBounds.left, lprcBounds.bottom - lprcBounds.top));
                    }
                    return S_OK;
                }
                catch (Exception)
                {
                    return E_FAIL;
                }
            }

            #region Presentation streams

            private const int CF_METAFILEPICT = 3;
            private const int CF_DIB = 8;
            private const int CF_ENHMETAFILE = 14;

            /// <summary>
            /// Reads a presentation stream: the clipboard format (a standard one after the marker
            /// -1 or -2), the target device, the aspect, lindex, advise flags, a reserved word, the
            /// width and height (HIMETRIC), the data size and the data. A metafile, a DIB or an
            /// enhanced metafile gives a picture; other formats give null.
            /// </summary>
            private static Image ReadPresentation(byte[] s, out int aspect)
            {
                aspect = 0;
                if (s == null || s.Length < 8)
                {
                    return null;
                }
                int p = 0;
                uint marker = BitConverter.ToUInt32(s, p);
                p += 4;
                int format = 0;
                if (marker == 0xFFFFFFFF || marker == 0xFFFFFFFE)
                {
                    format = BitConverter.ToInt32(s, p);
                    p += 4;
                }
                else if (marker != 0)
                {
                    // A registered format given by name; its data is not a picture known here.
                    return null;
                }
                if (p + 4 > s.Length)
                {
                    return null;
                }
                int deviceSize = BitConverter.ToInt32(s, p);
                p += 4;
                if (deviceSize > 4)
                {
                    p += deviceSize - 4;
                }
                if (p < 0 || p + 28 > s.Length)
                {
                    return null;
                }
                aspect = BitConverter.ToInt32(s, p);
                int width = BitConverter.ToInt32(s, p + 16);
                int height = BitConverter.ToInt32(s, p + 20);
                int size = BitConverter.ToInt32(s, p + 24);
                p += 28;
                if (size <= 0 || p + size > s.Length)
                {
                    size = s.Length - p;
                }
                if (size <= 0)
                {
                    return null;
                }
                byte[] data = new byte[size];
                Buffer.BlockCopy(s, p, data, 0, size);
                switch (format)
                {
                    case CF_METAFILEPICT:
                        return LoadImage(PlaceableMetafile(data, width, height));
                    case CF_DIB:
                        return LoadImage(BitmapFile(data));
                    case CF_ENHMETAFILE:
                        return LoadImage(data);
                }
                return null;
            }

            /// <summary>
            /// The stream stays open for as long as the image lives, as GDI+ requires.
            /// </summary>
            private static Image LoadImage(byte[] data)
            {
                if (data == null)
                {
                    return null;
                }
                try
                {
                    return Image.FromStream(new MemoryStream(data));
                }
                catch (Exception)
                {
                    return null;
                }
            }

            /// <summary>
            /// Puts a BITMAPFILEHEADER before a DIB: the bits start after the info header, the
            /// colour table and, for BI_BITFIELDS with a 40 byte header, the three masks.
            /// </summary>
            private static byte[] BitmapFile(byte[] dib)
            {
                if (dib.Length < 40)
                {
                    return null;
                }
                int headerSize = BitConverter.ToInt32(dib, 0);
                int bitCount = BitConverter.ToUInt16(dib, 14);
                int compression = BitConverter.ToInt32(dib, 16);
                int colorsUsed = BitConverter.ToInt32(dib, 32);
                int colors = colorsUsed != 0 ? colorsUsed : (bitCount <= 8 ? 1 << bitCount : 0);
                int offset = 14 + headerSize + colors * 4;
                if (compression == 3 && headerSize == 40)
                {
                    offset += 12;
                }
                byte[] file = new byte[14 + dib.Length];
                file[0] = (byte)'B';
                file[1] = (byte)'M';
                Array.Copy(BitConverter.GetBytes(file.Length), 0, file, 2, 4);
                Array.Copy(BitConverter.GetBytes(offset), 0, file, 10, 4);
                Buffer.BlockCopy(dib, 0, file, 14, dib.Length);
                return file;
            }

            /// <summary>
            /// Puts a placeable header before a Windows metafile. Its box is the metafile's window
            /// (SetWindowOrg / SetWindowExt records) and its units per inch make that box
            /// width x height HIMETRIC; without a window record the box is the size itself in
            /// HIMETRIC (2540 per inch). Values are halved until they fit in 16 bits.
            /// </summary>
            private static byte[] PlaceableMetafile(byte[] wmf, int width, int height)
            {
                if (wmf.Length < 18)
                {
                    return null;
                }
                int orgX = 0, orgY = 0, extX = 0, extY = 0;
                int p = BitConverter.ToUInt16(wmf, 2) * 2;
                while (p + 6 <= wmf.Length)
                {
                    int words = BitConverter.ToInt32(wmf, p);
                    int function = BitConverter.ToUInt16(wmf, p + 4);
                    if (words < 3 || function == 0)
                    {
                        break;
                    }
                    if (p + 10 <= wmf.Length)
                    {
                        int y = BitConverter.ToInt16(wmf, p + 6);
                        int x = BitConverter.ToInt16(wmf, p + 8);
                        if (function == 0x020B)
                        {
                            orgX = x;
                            orgY = y;
                        }
                        else if (function == 0x020C)
                        {
                            extX = x;
                            extY = y;
                        }
                    }
                    p += words * 2;
                }
                double left, top, right, bottom, inch;
                if (extX != 0 && extY != 0 && width > 0)
                {
                    left = Math.Min(orgX, orgX + extX);
                    right = Math.Max(orgX, orgX + extX);
                    top = Math.Min(orgY, orgY + extY);
                    bottom = Math.Max(orgY, orgY + extY);
                    inch = Math.Abs(extX) * 2540.0 / width;
                }
                else
                {
                    left = 0;
                    top = 0;
                    right = Math.Abs(width);
                    bottom = Math.Abs(height);
                    inch = 2540;
                }
                while (Math.Max(Math.Max(Math.Abs(left), Math.Abs(right)), Math.Max(Math.Abs(top), Math.Abs(bottom))) > short.MaxValue || inch > ushort.MaxValue)
                {
                    left /= 2;
                    top /= 2;
                    right /= 2;
                    bottom /= 2;
                    inch /= 2;
                }
                byte[] file = new byte[22 + wmf.Length];
                Array.Copy(BitConverter.GetBytes(0x9AC6CDD7u), 0, file, 0, 4);
                Array.Copy(BitConverter.GetBytes((short)left), 0, file, 6, 2);
                Array.Copy(BitConverter.GetBytes((short)top), 0, file, 8, 2);
                Array.Copy(BitConverter.GetBytes((short)right), 0, file, 10, 2);
                Array.Copy(BitConverter.GetBytes((short)bottom), 0, file, 12, 2);
                Array.Copy(BitConverter.GetBytes((ushort)Math.Max(1, Math.Round(inch))), 0, file, 14, 2);
                ushort checksum = 0;
                for (int i = 0; i < 20; i += 2)
                {
                    checksum ^= BitConverter.ToUInt16(file, i);
                }
                Array.Copy(BitConverter.GetBytes(checksum), 0, file, 20, 2);
                Buffer.BlockCopy(wmf, 0, file, 22, wmf.Length);
                return file;
            }

            #endregion

            /// <summary>
            /// The pictures of an object by aspect.
            /// </summary>
            private sealed class CachedPictureObject : IOleObject
            {
                private readonly List<KeyValuePair<int, Image>> pictures = new List<KeyValuePair<int, Image>>();

                internal bool IsEmpty
                {
                    get { return pictures.Count == 0; }
                }

                internal void Add(int aspect, Image picture)
                {
                    pictures.Add(new KeyValuePair<int, Image>(aspect, picture));
                }

                public Image GetPresentation(int aspect)
                {
                    foreach (KeyValuePair<int, Image> pair in pictures)
                    {
                        if (pair.Key == aspect)
                        {
                            return pair.Value;
                        }
                    }
                    return pictures.Count > 0 ? pictures[0].Value : null;
                }
            }
        }

        #region Compound files

        /// <summary>
        /// The bytes of a compound file copied from a memory block.
        /// </summary>
        private sealed class HGlobalLockBytes : ILockBytes
        {
            private readonly byte[] data;
            private IntPtr owned;

            internal HGlobalLockBytes(IntPtr hGlobal, bool deleteOnRelease)
            {
                data = hGlobal == IntPtr.Zero ? new byte[0] : Copy(hGlobal);
                owned = deleteOnRelease ? hGlobal : IntPtr.Zero;
            }

            public long Size
            {
                get { return data.Length; }
            }

            public int ReadAt(long offset, byte[] buffer, int index, int count)
            {
                if (offset < 0 || offset >= data.Length)
                {
                    return 0;
                }
                int n = (int)Math.Min(count, data.Length - offset);
                Buffer.BlockCopy(data, (int)offset, buffer, index, n);
                return n;
            }

            ~HGlobalLockBytes()
            {
                FreeOwnedMemory();
            }

            internal void FreeOwnedMemory()
            {
                if (owned != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(owned);
                    owned = IntPtr.Zero;
                }
            }

            /// <summary>
            /// Copies header sector plus sectors 0 .. the last one the allocation table uses; a
            /// block without the compound file signature gives no bytes.
            /// </summary>
            private static byte[] Copy(IntPtr block)
            {
                byte[] head = new byte[CompoundStorage.HeaderSize];
                Marshal.Copy(block, head, 0, 8);
                if (!CompoundStorage.HasSignature(head))
                {
                    return new byte[0];
                }
                Marshal.Copy(block, head, 0, head.Length);
                int shift = BitConverter.ToUInt16(head, 0x1E);
                if (shift != 9 && shift != 12)
                {
                    return new byte[0];
                }
                int sector = 1 << shift;
                int perSector = sector / 4;
                int fatCount = BitConverter.ToInt32(head, 0x2C);
                if (fatCount < 0 || fatCount > (1 << 20))
                {
                    return new byte[0];
                }
                long limit = (long)fatCount * perSector;
                List<int> fatSectors = new List<int>();
                for (int i = 0; i < Math.Min(fatCount, 109); i++)
                {
                    fatSectors.Add(BitConverter.ToInt32(head, 0x4C + 4 * i));
                }
                int difat = BitConverter.ToInt32(head, 0x44);
                int difatCount = BitConverter.ToInt32(head, 0x48);
                byte[] buf = new byte[sector];
                while (fatSectors.Count < fatCount && difat >= 0 && difat < limit && difatCount-- > 0)
                {
                    Marshal.Copy(Offset(block, (difat + 1L) * sector), buf, 0, sector);
                    for (int j = 0; j < perSector - 1 && fatSectors.Count < fatCount; j++)
                    {
                        fatSectors.Add(BitConverter.ToInt32(buf, 4 * j));
                    }
                    difat = BitConverter.ToInt32(buf, sector - 4);
                }
                long last = -1;
                for (int k = 0; k < fatSectors.Count; k++)
                {
                    int fs = fatSectors[k];
                    if (fs < 0 || fs >= limit)
                    {
                        continue;
                    }
                    last = Math.Max(last, fs);
                    Marshal.Copy(Offset(block, (fs + 1L) * sector), buf, 0, sector);
                    for (int j = 0; j < perSector; j++)
                    {
                        if (BitConverter.ToUInt32(buf, 4 * j) != CompoundStorage.FreeSector)
                        {
                            last = Math.Max(last, (long)k * perSector + j);
                        }
                    }
                }
                long length = Math.Max((last + 2) * sector, head.Length);
                if (length > int.MaxValue)
                {
                    return new byte[0];
                }
                byte[] result = new byte[length];
                Marshal.Copy(block, result, 0, result.Length);
                return result;
            }

            private static IntPtr Offset(IntPtr p, long offset)
            {
                return new IntPtr(p.ToInt64() + offset);
            }
        }

        /// <summary>
        /// The root storage of a compound file: the header, the sector allocation table (FAT),
        /// the directory, and the mini stream with its own table for streams under the cutoff
        /// size (4096).
        /// </summary>
        private sealed class CompoundStorage : IStorage
        {
            internal const int HeaderSize = 512;
            internal const uint FreeSector = 0xFFFFFFFF;
            private const uint EndOfChain = 0xFFFFFFFE;
            private const int NoStream = -1;

            private static readonly byte[] Signature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

            internal readonly HGlobalLockBytes LockBytes;
            private readonly byte[] file;
            private readonly int sectorSize;
            private readonly int miniSectorSize;
            private readonly uint miniCutoff;
            private readonly uint[] fat;
            private uint[] miniFat;
            private byte[] miniStream;
            private readonly List<Entry> entries = new List<Entry>();
            private readonly List<Entry> children = new List<Entry>();

            private class Entry
            {
                internal string Name;
                internal int Type;
                internal int Left, Right, Child;
                internal uint Start;
                internal long Size;
            }

            internal static bool HasSignature(byte[] head)
            {
                for (int i = 0; i < Signature.Length; i++)
                {
                    if (head[i] != Signature[i])
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Null when the bytes are not a compound file.
            /// </summary>
            internal static CompoundStorage Open(ILockBytes bytes)
            {
                byte[] file = new byte[bytes.Size];
                bytes.ReadAt(0, file, 0, file.Length);
                if (file.Length < HeaderSize || !HasSignature(file))
                {
                    return null;
                }
                int shift = BitConverter.ToUInt16(file, 0x1E);
                if (shift != 9 && shift != 12)
                {
                    return null;
                }
                return new CompoundStorage(bytes as HGlobalLockBytes, file, shift);
            }

            private CompoundStorage(HGlobalLockBytes lockBytes, byte[] file, int shift)
            {
                LockBytes = lockBytes;
                this.file = file;
                sectorSize = 1 << shift;
                miniSectorSize = 1 << BitConverter.ToUInt16(file, 0x20);
                miniCutoff = BitConverter.ToUInt32(file, 0x38);
                fat = ReadFat();
                ReadDirectory(BitConverter.ToUInt32(file, 0x30));
                if (entries.Count == 0)
                {
                    return;
                }
                Entry root = entries[0];
                miniStream = ReadChain(root.Start, root.Size);
                miniFat = ToUInts(ReadChain(BitConverter.ToUInt32(file, 0x3C), -1));
                CollectChildren(root.Child);
            }

            public string[] StreamNames
            {
                get
                {
                    List<string> names = new List<string>();
                    foreach (Entry e in children)
                    {
                        if (e.Type == 2)
                        {
                            names.Add(e.Name);
                        }
                    }
                    return names.ToArray();
                }
            }

            public byte[] ReadStream(string name)
            {
                foreach (Entry e in children)
                {
                    if (e.Type == 2 && string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return e.Size < miniCutoff ? ReadMiniChain(e.Start, e.Size) : ReadChain(e.Start, e.Size);
                    }
                }
                return null;
            }

            private uint[] ReadFat()
            {
                int perSector = sectorSize / 4;
                int fatCount = BitConverter.ToInt32(file, 0x2C);
                List<uint> sectors = new List<uint>();
                for (int i = 0; i < Math.Min(fatCount, 109); i++)
                {
                    sectors.Add(BitConverter.ToUInt32(file, 0x4C + 4 * i));
                }
                uint difat = BitConverter.ToUInt32(file, 0x44);
                int difatCount = BitConverter.ToInt32(file, 0x48);
                while (sectors.Count < fatCount && difatCount-- > 0 && SectorOffset(difat) + sectorSize <= file.Length)
                {
                    long at = SectorOffset(difat);
                    for (int j = 0; j < perSector - 1 && sectors.Count < fatCount; j++)
                    {
                        sectors.Add(BitConverter.ToUInt32(file, (int)(at + 4 * j)));
                    }
                    difat = BitConverter.ToUInt32(file, (int)(at + sectorSize - 4));
                }
                uint[] table = new uint[sectors.Count * perSector];
                for (int k = 0; k < sectors.Count; k++)
                {
                    long at = SectorOffset(sectors[k]);
                    for (int j = 0; j < perSector; j++)
                    {
                        table[k * perSector + j] = at + sectorSize <= file.Length ? BitConverter.ToUInt32(file, (int)(at + 4 * j)) : FreeSector;
                    }
                }
                return table;
            }

            private void ReadDirectory(uint start)
            {
                byte[] dir = ReadChain(start, -1);
                for (int p = 0; p + 128 <= dir.Length; p += 128)
                {
                    Entry e = new Entry();
                    int nameLength = Math.Min((int)BitConverter.ToUInt16(dir, p + 0x40), 64);
                    e.Name = nameLength >= 2 ? Encoding.Unicode.GetString(dir, p, nameLength - 2) : string.Empty;
                    e.Type = dir[p + 0x42];
                    e.Left = BitConverter.ToInt32(dir, p + 0x44);
                    e.Right = BitConverter.ToInt32(dir, p + 0x48);
                    e.Child = BitConverter.ToInt32(dir, p + 0x4C);
                    e.Start = BitConverter.ToUInt32(dir, p + 0x74);
                    // Version 3 files (512 byte sectors) keep only the low 32 bits of the size.
                    e.Size = sectorSize == 512 ? BitConverter.ToUInt32(dir, p + 0x78) : BitConverter.ToInt64(dir, p + 0x78);
                    entries.Add(e);
                }
            }

            /// <summary>
            /// The entries of a storage form a tree through their left and right links, starting at
            /// the storage's child.
            /// </summary>
            private void CollectChildren(int first)
            {
                Stack<int> stack = new Stack<int>();
                bool[] seen = new bool[entries.Count];
                stack.Push(first);
                while (stack.Count > 0)
                {
                    int i = stack.Pop();
                    if (i == NoStream || i < 0 || i >= entries.Count || seen[i])
                    {
                        continue;
                    }
                    seen[i] = true;
                    children.Add(entries[i]);
                    stack.Push(entries[i].Left);
                    stack.Push(entries[i].Right);
                }
            }

            private long SectorOffset(uint sector)
            {
                return (sector + 1L) * sectorSize;
            }

            /// <summary>
            /// Follows the FAT from start; size -1 reads the whole chain. The walk stops at the end
            /// marker, at a sector outside the file, or after as many steps as the table has entries.
            /// </summary>
            private byte[] ReadChain(uint start, long size)
            {
                MemoryStream ms = new MemoryStream();
                uint s = start;
                int steps = 0;
                while (s < fat.Length && steps++ <= fat.Length && (size < 0 || ms.Length < size))
                {
                    long at = SectorOffset(s);
                    if (at + sectorSize > file.Length)
                    {
                        break;
                    }
                    ms.Write(file, (int)at, sectorSize);
                    s = fat[s];
                }
                return Trim(ms, size);
            }

            private byte[] ReadMiniChain(uint start, long size)
            {
                MemoryStream ms = new MemoryStream();
                if (miniFat == null || miniStream == null)
                {
                    return new byte[0];
                }
                uint s = start;
                int steps = 0;
                while (s < miniFat.Length && steps++ <= miniFat.Length && ms.Length < size)
                {
                    long at = (long)s * miniSectorSize;
                    if (at + miniSectorSize > miniStream.Length)
                    {
                        break;
                    }
                    ms.Write(miniStream, (int)at, miniSectorSize);
                    s = miniFat[s];
                }
                return Trim(ms, size);
            }

            private static byte[] Trim(MemoryStream ms, long size)
            {
                byte[] data = ms.ToArray();
                if (size >= 0 && data.Length > size)
                {
                    Array.Resize(ref data, (int)size);
                }
                return data;
            }

            private static uint[] ToUInts(byte[] data)
            {
                uint[] result = new uint[data.Length / 4];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = BitConverter.ToUInt32(data, 4 * i);
                }
                return result;
            }
        }

        #endregion
    }
}
