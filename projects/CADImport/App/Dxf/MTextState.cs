using CADImport;



namespace App.Dxf
{
    internal class MTextState : ShapeState
    {

        // Constructors
        public MTextState()
        {
            Strings[2] = CADConst.StandardStyleName;
            Strings[3] = "txt";
            Doubles[1] = 1;
            // Doubles[2] starts at 2.5, while Doubles[1] starts at 1.
            Doubles[2] = 2.5;
        }

        internal override bool IsTableRecord
        {
            get { return true; }
        }

        /// <summary>
        /// A STYLE record: name 2, flags 70, fixed height 40, width factor 41, last height 42,
        /// oblique angle 50, generation flags 71, font file 3, big font file 4.
        /// </summary>
        internal override CADEntity CreateEntity()
        {
            return new CADStyle();
        }

        internal override void Apply(DxfReader r)
        {
            CADStyle style = Entity as CADStyle;
            if (style == null)
                return;
            style.Name = Str(2);
            style.Flags = (byte)(Ints[10] & 0xFF);
            style.FixedHeight = Doubles[0];
            style.WidthFactor = (float)(Doubles[1] == 0 ? 1 : Doubles[1]);
            style.LastHeightUsed = Doubles[2];
            style.ObliqueAngle = (float)Doubles[10];
            style.TextGenFlags = (byte)(Ints[11] & 0xFF);
            style.PrimaryFont = Str(3);
            style.BigFont = Str(4);
        }
    }
}
