using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Inherits ExtentState's Points[1] and Doubles[1] start values.
    /// </summary>
    internal class BoundsState : ExtentState
    {

        // Constructors
        public BoundsState()
        {
        }
    }
}
