using System;
using System.IO;

using CADImport;

namespace CadImport.Core
{
    /// <summary>
    /// What the two DWG file readers share: the converter the drawing is built in, the stream the
    /// file (or the current section of it) is read from, and the file version. DwgObjectReader
    /// reads R12 and older files byte by byte; DwgReader reads the bit-coded R13 and later files.
    /// </summary>
    internal abstract class DwgReaderBase
    {
        internal CADConverter mConverter;
        internal MemoryStream DataStream;
        internal DWGVersion Version;

        protected DwgReaderBase()
        {
        }

        protected DwgReaderBase(CADConverter conv)
        {
            mConverter = conv;
        }

        /// <summary>
        /// Reads the file header: the version and the addresses of the parts of the file.
        /// </summary>
        protected abstract void ReadHeader();

        /// <summary>
        /// Reads the tables and the objects the header points at.
        /// </summary>
        protected abstract void ReadTables();
    }
}
