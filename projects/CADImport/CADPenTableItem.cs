using System;

namespace CADImport
{
    /// <summary>
    /// Named entry of a drawing table (layer, line type, text style, dimension style, block
    /// record, application id). Tables index their entries by EntName, which is the entry name.
    /// </summary>
    [Serializable]
    public class CADPenTableItem : CADPenEntity
    {
        /// <summary>
        /// Name of the entry.
        /// </summary>
        internal string name;

        /// <summary>
        /// Flags of the entry (DXF group 70).
        /// </summary>
        internal byte flags;

        public CADPenTableItem()
        {
            this.name = string.Empty;
        }

        /// <summary>
        /// Copies the name and the flags besides the pen data.
        /// </summary>
        public override void AssignEntity( CADEntity source )
        {
            base.AssignEntity( source );
            CADPenTableItem item = source as CADPenTableItem;
            if ( item != null )
            {
                this.name = item.name;
                this.flags = item.flags;
            }
        }

        /// <summary>
        /// Takes the handle from the converter; a missing name is loaded as an empty one.
        /// </summary>
        public override void Loaded( CADConverter AConverter )
        {
            if ( this.name == null )
            {
                this.name = string.Empty;
            }
            base.Loaded( AConverter );
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public byte Flags
        {
            get
            {
                return this.flags;
            }
            set
            {
                this.flags = value;
            }
        }

        /// <summary>
        /// The entry name, or the base name when the entry has none.
        /// </summary>
        public override string EntName
        {
            get
            {
                string result = this.name;
                if ( string.IsNullOrEmpty( result ) )
                {
                    result = base.EntName;
                }
                return result;
            }
        }
    }
}
