using System;

namespace CADImport
{
    /// <summary>
    /// Summary description for CADAttrib.
    /// </summary>
    [System.Serializable]
	public class CADAttrib : CADAttdef
	{
        /// <summary>
        /// Assign entity from source
        /// </summary>
        /// <param name="source">source</param>
        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            if (source is CADAttrib)
            {
                CADAttrib attrib = source as CADAttrib;
                // Value is set through the Text setter, so the copy also updates the shown text.
                this.Value = attrib.Value;
            }
        }

        /// <summary>
        /// EntType
        /// </summary>
        public override EntityType EntType
		{
			get { return EntityType.Attrib; }
		}
		/// <summary>
		/// Get or set Value value
		/// </summary>
		public override string Value
		{
			get{return base.Value;}
			set
            {
                // Unlike the base Value, setting the value here also sets the shown text.
                Text = value;
                this.valueText = Text;
            }
		}
		/// <summary>
		/// Get or set Tag value
		/// </summary>
		public override string Tag
		{
			get{return base.Tag;}
			// Unlike the base Tag, setting the tag here leaves the shown text unchanged.
			set{this.tagText = value;}
		}
	}
}
