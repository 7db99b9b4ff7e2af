using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Inherits ArcState; isClosed starts as false.
    /// </summary>
    internal class ClosedArcState : ArcState
    {

        private bool isClosed;

        // Constructors
        public ClosedArcState()
        {
        }
    }
}
