using CADImport.DWG;

namespace CadImport.Core
{
    internal class DwgTableSet
    {
        private int entitiesStart;
        private int entitiesEnd;
        private int blocksStart;
        private int blocksSize;
        private int extrasStart;
        private int extrasSize;
        internal DWG12Table BlockTable;
        internal DWG12Table LayerTable;
        internal DWG12Table StyleTable;
        internal DWG12Table LineTypeTable;

        /// <summary>
        /// Each table starts as default, with size, count and start all zero.
        /// </summary>
        public DwgTableSet()
        {
            BlockTable = default(DWG12Table);
            LayerTable = default(DWG12Table);
            StyleTable = default(DWG12Table);
            LineTypeTable = default(DWG12Table);
        }

        internal int EntitiesStart { get { return entitiesStart; } }
        internal int EntitiesEnd { get { return entitiesEnd; } }
        internal int BlocksStart { get { return blocksStart; } }
        internal int BlocksSize { get { return blocksSize; } }

        /// <summary>
        /// Reads the six RL of the R12 file header at the reader's position (0x14): entities
        /// start and end, blocks start and size, extras start and size. The high bits of the
        /// sizes are flags (0x40000000) and are cut off.
        /// </summary>
        internal void ReadSections(System.IO.BinaryReader br)
        {
            entitiesStart = br.ReadInt32();
            entitiesEnd = br.ReadInt32();
            blocksStart = br.ReadInt32();
            blocksSize = br.ReadInt32() & 0x3FFFFFFF;
            extrasStart = br.ReadInt32();
            extrasSize = br.ReadInt32() & 0x3FFFFFFF;
        }
    }

    internal class SummaryInfo
    {
        private byte flags;
        private string name;
        internal byte[] Bytes;
        private byte kind;
        internal double[] Values;

        /// <summary>
        /// The array sizes are fixed: 51 bytes and 13 doubles.
        /// </summary>
        public SummaryInfo()
        {
            Bytes = new byte[51];
            Values = new double[13];
        }
    }

    internal class BoundsRecord
    {
        private byte flags;
        private string name;
        private ushort number;
        private short lowerBound;
        private short upperBound;
    }
}
