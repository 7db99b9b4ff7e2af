/*
 * Reads a DWG object stream through a BinaryReader over the given memory stream. The constructor
 * does all the work: it reads the header, then the tables, then the entities, in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CADImport;

namespace CadImport.Core
{
    internal partial class DwgObjectReader : DwgReaderBase
    {
        internal CADEntity LastEntity;
        internal CADEntity CurrentEntity;
        private int position;
        private int endPosition;
        private int entityCount;
        private DwgTableSet tables;
        private BinaryReader binaryReader;
        private List<int> recordOffsets = new List<int>();
        private List<string> recordNames = new List<string>();

        public DwgObjectReader(CADConverter conv, MemoryStream fStream, DWGVersion ver)
            : base(conv)
        {
            mConverter = conv;
            DataStream = fStream;
            Version = ver;
            // The BinaryReader wraps the same stream as DataStream, so reads through either one
            // move the same position.
            binaryReader = new BinaryReader(fStream);
            // Each step depends on the previous ones, so the order is fixed. Any exception stops
            // reading at the step where it happened, and the constructor still returns normally.
            try
            {
                ReadHeader();
                ReadTables();
                ReadEntities();
            }
            catch (Exception)
            {
            }
        }
    }
}
