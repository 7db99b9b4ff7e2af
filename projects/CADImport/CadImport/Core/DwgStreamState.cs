/*
 * Describes one stream section by its handle, flags, type, alignment, sizes, level, name, page
 * list and buffer. Clone produces an independent copy that can be read without moving the
 * original's position.
 */
using System;
using System.IO;
using CADImport;
using CADImport.DWG;

namespace CadImport.Core
{
    class DwgStreamState : System.ICloneable
    {
        /// <summary>
        /// Static, so it is shared by all instances and Clone does not copy it.
        /// </summary>
        internal static int DefaultPageSize = 32;

        internal UInt64 Handle;
        internal UInt32 Flags;
        internal UInt32 Type;
        internal UInt32 Alignment;
        internal UInt32 Length;
        internal UInt32 Offset;
        internal UInt32 Size;
        internal Int32 Level;
        internal string Name;
        internal CADCollection<DWG2010StreamPage> Pages;
        internal MemoryStream Buffer;

        public object Clone()
        {
            // Scalar fields are copied directly. The buffer is copied as bytes, and the page
            // collection is copied through its own Clone.
            DwgStreamState clon = new DwgStreamState();
            clon.Length = Length;
            if (Buffer != null)
            {
                clon.Buffer = new MemoryStream();
                // GetBuffer can return more bytes than the stream holds, so only the first Length
                // bytes are written.
                clon.Buffer.Write(Buffer.GetBuffer(), 0, (int)Buffer.Length);
                // Restoring the position makes the copy continue reading at the same offset as the
                // original.
                clon.Buffer.Position = Buffer.Position;
            }
            clon.Handle = Handle;
            clon.Size = Size;
            if (Pages != null)
            {
                clon.Pages = (CADCollection<DWG2010StreamPage>)Pages.Clone();
            }
            clon.Flags = Flags;
            clon.Type = Type;
            clon.Name = Name;
            clon.Level = Level;
            clon.Offset = Offset;
            clon.Alignment = Alignment;
            return clon;
        }
    }
}
