using System;

namespace CADImport
{
    /// <summary>
    /// Part of the property grid for Multeline text entity.
    /// </summary>
    public class AlignConverter : System.ComponentModel.StringConverter
    {
        /// <summary>
        /// The order is the mapping to the stored alignment byte (index + 1), so entries must not
        /// be reordered.
        /// </summary>
        public static readonly System.Collections.ArrayList AlignsConst = new System.Collections.ArrayList(new String[] { "Top left", "Top center", "Top right", "Middle left", "Middle center", "Middle right", "Bottom left", "Bottom center", "Bottom right", "None" });
        public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext context)
        {
            // Turns on the drop-down list in the property grid.
            return true;
        }
        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(System.ComponentModel.ITypeDescriptorContext context)
        {
            return new System.ComponentModel.TypeConverter.StandardValuesCollection(AlignsConst);
        }
        public override bool GetStandardValuesExclusive(System.ComponentModel.ITypeDescriptorContext context)
        {
            // Not exclusive, so the user may also type a value that is not in the list.
            return false;
        }
    }
}
