using CADImport;



namespace App.Dxf
{
    internal class GridState : EntityState
    {

        private int columns;
        private int rows;

        public GridState()
        {
            // Both start at 1 instead of 0. Points[6] keeps X and Y at 0.
            Ints[8] = 1;
            Ints[9] = 1;
            Points[6].Z = 1;
        }
    }
}
