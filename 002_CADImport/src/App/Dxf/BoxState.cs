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
    }
}
