using System;

namespace CADImport
{
    /// <summary>
    /// Summary description for CADAttdef.
    /// </summary>
    [System.Serializable]
	public class CADAttdef : CADText
    {
		private bool FHasChanging;
		/// <summary>
		/// Value of attribute
		/// </summary>
		protected string valueText;
		/// <summary>
		/// Tag of attribute
		/// </summary>
		protected string tagText = string.Empty;
		/// <summary>
		/// Flags of field
		/// </summary>
        private byte FFlags;

        /// <summary>
        /// Dispose items
        /// </summary>
        public override void Dispose()
        {
            valueText = null;
            tagText = null;
            base.Dispose();
        }

        /// <summary>
        /// Assign entity from source
        /// </summary>
        /// <param name="source">source</param>
        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            if (source is CADAttdef)
            {
                CADAttdef attdef = source as CADAttdef;
                // Copies the changing flag, tag and flags; Value is copied only by the CADAttrib
                // override, not here.
                this.FHasChanging = attdef.FHasChanging;
                tagText = attdef.tagText;
                FFlags = attdef.FFlags;
            }
        }

		/// <summary>
		/// EntType
		/// </summary>
		public override EntityType EntType
		{
			get { return EntityType.Attdef;}
		}

		/// <summary>
		/// Get or set Tag value
		/// </summary>
		public virtual string Tag
		{
			get{return tagText;}
			set
			{
                // The tag goes through the Text setter first, so tagText keeps whatever Text holds
                // after that setter runs.
                Text = value;
                tagText = Text;
			}
		}
		/// <summary>
		/// Get or set Flags value
		/// </summary>
		public byte Flags
		{
			get{return FFlags;}
			set{FFlags = value;}
		}

		internal bool HasChanging
		{
			get{return FHasChanging;}
			set{FHasChanging = value;}
		}

		public override string EntName
		{
			get
			{
				return this.GetType().ToString().Replace("CADImport.CAD", string.Empty);
			}
		}

		/// <summary>
		/// Create attdef entity
		/// </summary>
        public CADAttdef()
        {
            FHasChanging = false;
        }
		/// <summary>
		/// Value of attribute
		/// </summary>
		public virtual string Value
		{
			get{return valueText;}
			set{this.valueText = value;}
		}

		internal bool NotApepear
		{
			get{return ( FFlags & 0x01 ) != 0;}
			// Only bit 0 is written; the other seven flag bits are kept. Example: flags 0x06 with
			// value true gives 0x07.
			set{FFlags = (byte)(FFlags & 0xfe | Convert.ToInt32( value ));}
		}
		internal override void Traverse( CADConverter Convertor, CADEntityProc convProc, CADEntityProc Proc )
		{
			// The exact-type check keeps CADAttrib and other subclasses out of this branch; they
			// are skipped only when bit 0 is set.
			if ( GetType().Equals(typeof( CADAttdef )))
			{ 
				if ( Convertor.Params.insert != null )
				{
					// Inside an insert, a definition with no flags at all or with bit 0 set is not
					// drawn.
					if ( FFlags == 0 || NotApepear )
						return;
				}
				// A pending change makes this one pass do nothing, and the flag is cleared so the
				// next pass draws.
				if ( FHasChanging )
				{
					FHasChanging = false;
					return;
				}
				// Inside an insert the shown text is swapped for the value and the entity is
				// reloaded before it is drawn.
				if ( Convertor.Params.insert != null && TextContent != valueText )
				{
					TextContent = valueText;
					Convertor.Loads( this );
				}
			}
			else
			{
				if ( NotApepear )
					return;
			}
			base.ProcessEntity( Convertor, convProc, Proc );
		}
    }
}
