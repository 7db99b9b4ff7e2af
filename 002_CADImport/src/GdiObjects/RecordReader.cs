using CADImport;
using CADImport.Export;


namespace GdiObjects
{
	/// <summary>
	/// This is base class for all metafile record readers
	/// </summary>
    internal abstract class RecordReader
    {
        /// <summary>
        /// Reads WMF record
        /// </summary>
        /// <param name="arr"></param>
        public virtual void ReadWMFRecord(byte[] arr)
        {
            // Empty by default so a reader only overrides the formats it understands; other
            // formats are ignored.
            return;
        }

        /// <summary>
        /// Reads EMF record
        /// </summary>
        /// <param name="arr"></param>
        public virtual void ReadEMFRecord(byte[] arr)
        {
            return;
        }

        /// <summary>
        /// Reads EMF+ record
        /// </summary>
        /// <param name="arr"></param>
        public virtual void ReadEMFPlusRecord(byte[] arr)
        {
            return;
        }
        /// <summary>
        /// Reads a record of the given type
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="emfTpRec"></param>
        public virtual void ReadRecord(byte[] arr, MetaExport.EmfTypeRecords emfTpRec)
        {
            // A record type outside the three cases is skipped silently with no exception.
            switch (emfTpRec)
            {
                case MetaExport.EmfTypeRecords.Wmf:
                    {
                        ReadWMFRecord(arr); break;
                    }
                case MetaExport.EmfTypeRecords.Emf:
                    {
                        ReadEMFRecord(arr); break;
                    }
                case MetaExport.EmfTypeRecords.EmfPlus:
                    {
                        ReadEMFPlusRecord(arr); break;
                    }
            }
        }
    }
}
