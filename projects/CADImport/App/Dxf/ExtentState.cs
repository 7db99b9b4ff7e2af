using CADImport;



namespace App.Dxf
{
    internal class ExtentState : EntityState
    {
        public ExtentState()
        {
            // This is the same Points[1] start value used by BoxState and SlotState.
            Points[1] = new DPoint(-9.382356058112E+13, -9.382356058112E+13, -9.382356058112E+13);
            Doubles[1] = 1;
        }

        /// <summary>
        /// A TEXT: first alignment point 10, second 11 (kept at the unset mark when absent),
        /// height 40, width factor 41, rotation 50, oblique angle 51, style 7, text 1, generation
        /// flags 71 (2 backward, 4 upside down), alignments 72 and 73.
        /// </summary>
        internal override CADEntity CreateEntity()
        {
            return new CADText();
        }

        internal override void Apply(DxfReader r)
        {
            ApplyText(this, Entity as CADText, r, 13);
        }

        /// <summary>
        /// Moves the text values of a TEXT, ATTDEF or ATTRIB into the entity; vAlign is the Ints
        /// slot of the vertical alignment (73 for TEXT, 74 for the attributes).
        /// </summary>
        internal static void ApplyText(EntityState s, CADText text, DxfReader r, int vAlign)
        {
            if (text == null)
                return;
            text.Style = r.Converter.StyleByName(s.Strings[7] == null ? string.Empty : s.Strings[7].Trim());
            text.Point = s.Points[0];
            text.Point1 = s.Points[1];
            text.Height = s.Doubles[0];
            text.XScale = (float)(s.Doubles[1] == 0 ? 1 : s.Doubles[1]);
            text.Rotation = (float)s.Doubles[10];
            text.ObliqueAngle = (float)s.Doubles[11];
            // 2 backward, 4 upside down.
            text.Generation = (byte)(s.Ints[11] & 0x06);
            text.HAlign = (byte)s.Ints[12];
            text.VAlign = (byte)s.Ints[vAlign];
            text.Extrusion = s.Position;
            text.Text = s.Str(1);
        }
    }
}
