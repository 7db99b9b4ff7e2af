using CADImport;



namespace App.Dxf
{
    internal class BoxState : EntityState
    {

        // Constructors
        public BoxState()
        {
            // This is the same Points[1] start value as ExtentState, plus Doubles[4] and Ints[13]
            // at 1.
            Points[1] = new DPoint(-9.382356058112E+13, -9.382356058112E+13, -9.382356058112E+13);
            Doubles[4] = 1;
            Ints[13] = 1;
        }

        private System.Text.StringBuilder text = new System.Text.StringBuilder();

        /// <summary>
        /// An MTEXT: insertion point 10, direction 11 (or rotation 50, written in degrees), height 40,
        /// rectangle width 41, attachment 71, drawing direction 72, line spacing style 73 and
        /// factor 44, style 7, the text in groups 3 followed by the last part in group 1.
        /// </summary>
        internal override void ReadCode(DxfReader r)
        {
            if (r.Code == 3 || r.Code == 1)
            {
                text.Append(r.StrValue);
                return;
            }
            base.ReadCode(r);
        }

        internal override CADEntity CreateEntity()
        {
            return new CADMText();
        }

        internal override void Apply(DxfReader r)
        {
            CADMText mtext = Entity as CADMText;
            if (mtext == null)
                return;
            mtext.Style = r.Converter.StyleByName(Strings[7] == null ? string.Empty : Strings[7].Trim());
            mtext.Point = Points[0];
            DPoint dir = Points[1];
            if (dir.X == -9.382356058112E+13 && Doubles[10] != 0)
                dir = new DPoint(System.Math.Cos(Doubles[10] * System.Math.PI / 180), System.Math.Sin(Doubles[10] * System.Math.PI / 180), 0);
            mtext.Point1 = dir;
            mtext.Height = Doubles[0];
            mtext.RectWidth = (float)Doubles[1];
            mtext.RectHeight = (float)Doubles[6];
            mtext.Align = (byte)(Ints[11] == 0 ? 1 : Ints[11]);
            mtext.LineSpacingStyle = (byte)Ints[13];
            mtext.LineSpacingFactor = (float)(Doubles[4] == 0 ? 1 : Doubles[4]);
            mtext.Extrusion = Position;
            mtext.Text = text.ToString();
        }
    }
}
