using CADImport;



namespace App.Dxf
{
    internal class ScaledState : EntityState
    {
        // Constructors
        public ScaledState()
        {
            // Three scale-like slots start at 1 instead of 0.
            Doubles[1] = 1;
            Doubles[2] = 1;
            Doubles[3] = 1;
        }
    }
}
