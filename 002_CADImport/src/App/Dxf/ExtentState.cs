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
    }
}
