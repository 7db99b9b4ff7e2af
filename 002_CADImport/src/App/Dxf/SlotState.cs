using CADImport;



namespace App.Dxf
{
    internal class SlotState : EntityState
    {

        private int slotIndex;

        public SlotState()
        {
            // Only Points[1] changes; Doubles[1] stays 0, unlike ExtentState.
            Points[1] = new DPoint(-9.382356058112E+13, -9.382356058112E+13, -9.382356058112E+13);
        }
    }
}
