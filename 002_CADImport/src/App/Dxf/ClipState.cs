using CADImport;



namespace App.Dxf
{
    internal class ClipState : EntityState
    {

        public ClipState()
        {
            // Unlike ExtentState, Points[1] starts at double.MaxValue in every coordinate.
            Points[1] = new DPoint(double.MaxValue, double.MaxValue, double.MaxValue);
            Doubles[1] = 1;
        }
    }
}
