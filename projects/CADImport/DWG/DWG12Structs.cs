/*
 * Value structs for R12 file records: a table entry, a block record and the fixed part of an
 * entity record.
 */
namespace CADImport.DWG
{
    /// <summary>
    /// A table described by its entry size, Nr and start offset. DwgTableSet keeps one of these
    /// each for blocks, layers, styles and line types.
    /// </summary>
    internal struct DWG12Table
    {
        private ushort size;
        private int nr;
        private int start;

        public ushort Size
        {
            get { return size; }
            set { size = value; }
        }

        public int Nr
        {
            get { return nr; }
            set { nr = value; }
        }

        public int Start
        {
            get { return start; }
            set { start = value; }
        }
    }

    /// <summary>
    /// A block record holding a flag byte and a name.
    /// </summary>
    internal struct BlockRecord
    {
        private byte flag;
        private string name;

        public byte Flag
        {
            get { return flag; }
            set { flag = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }

    /// <summary>
    /// The fixed fields of an entity record: kind, flag, length, layer and opts. The entity readers
    /// keep opts and flag with the same widths as here.
    /// </summary>
    internal struct EntRecord
    {
        private byte kind;
        private byte flag;
        private ushort length;
        private ushort layer;
        private ushort opts;

        public byte Kind
        {
            get { return kind; }
            set { kind = value; }
        }

        public byte Flag
        {
            get { return flag; }
            set { flag = value; }
        }

        public ushort Length
        {
            get { return length; }
            set { length = value; }
        }

        public ushort Layer
        {
            get { return layer; }
            set { layer = value; }
        }

        public ushort Opts
        {
            get { return opts; }
            set { opts = value; }
        }
    }
}
