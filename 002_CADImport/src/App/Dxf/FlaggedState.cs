using CADImport;



namespace App.Dxf
{
    internal class FlaggedState : BoundedState
    {

        /// <summary>
        /// Inherits BoundedState; flag starts as false.
        /// </summary>
        private bool flag;

        // Constructors
        public FlaggedState()
        {
        }
    }
}
