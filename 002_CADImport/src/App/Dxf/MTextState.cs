using CADImport;



namespace App.Dxf
{
    internal class MTextState : ShapeState
    {

        // Constructors
        public MTextState()
        {
            Strings[2] = CADConst.cav;
            Strings[3] = "txt";
            Doubles[1] = 1;
            // Doubles[2] starts at 2.5, while Doubles[1] starts at 1.
            Doubles[2] = 2.5;
        }
    }
}
