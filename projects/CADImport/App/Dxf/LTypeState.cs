/*
 * Reads an LTYPE table record. Each group 49 opens a new dash element, and the complex-element
 * groups after it fill that newest element, while all other pairs go to the EntityState slots.
 * Apply names the line type, sets its flags and appends the elements in file order.
 */
using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Inherits ShapeState, which keeps the EntityState defaults unchanged.
    /// </summary>
    internal class LTypeState : ShapeState
    {

        /// <summary>
        /// Newest element; null until the first 49, so until then the codes in the switch below
        /// reach base instead.
        /// </summary>
        private CADImport.LTypeElementStruct element;

        // Constructors
        public LTypeState()
        {
        }

        private System.Collections.Generic.List<CADImport.LTypeElementStruct> elements = new System.Collections.Generic.List<CADImport.LTypeElementStruct>();

        internal override bool IsTableRecord
        {
            get { return true; }
        }

        /// <summary>
        /// An LTYPE record: name 2, flags 70, then one element per dash length 49 with its complex
        /// type 74, shape number 75, style handle 340, scale 46, rotation 50, offsets 44 and 45,
        /// text 9.
        /// </summary>
        internal override void ReadCode(DxfReader r)
        {
            int code = r.Code;
            if (code == 49)
            {
                element = new CADImport.LTypeElementStruct(1);
                element.Dash = r.DoubleValue;
                elements.Add(element);
                return;
            }
            // After a 49 these codes belong to the element, so a 50, for example, sets its
            // rotation and never reaches Doubles[10].
            if (element != null)
            {
                switch (code)
                {
                    case 74: element.ComplexType = (byte)r.IntValue; return;
                    case 75: element.ShapeNumber = (ushort)r.IntValue; return;
                    case 340: element.StyleHandle = DxfReader.ToHandle(r.StrValue); return;
                    case 46: element.Scale = r.DoubleValue; return;
                    case 50: element.Rotation = r.DoubleValue; return;
                    case 44: element.XOffset = r.DoubleValue; return;
                    case 45: element.YOffset = r.DoubleValue; return;
                    case 9: element.Text = r.StrValue; return;
                }
            }
            base.ReadCode(r);
        }

        internal override CADEntity CreateEntity()
        {
            return new CADLineType();
        }

        internal override void Apply(DxfReader r)
        {
            CADLineType ltype = Entity as CADLineType;
            if (ltype == null)
                return;
            ltype.Name = Str(2);
            // Only the low 8 bits of group 70 are kept, so 260 gives 4.
            ltype.Flags = (byte)(Ints[10] & 0xFF);
            // Elements are added only when the line type already has a Lines object.
            if (ltype.Lines != null)
                for (int i = 0; i < elements.Count; i++)
                    ltype.Lines.Elements.Add(elements[i]);
        }
    }
}
