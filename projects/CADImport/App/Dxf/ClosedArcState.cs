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

        /// <summary>
        /// An MLINE: read for its pairs only (the model's CADMLine needs its style's elements,
        /// which the reader does not build), so it is dropped.
        /// </summary>
        internal override CADEntity CreateEntity()
        {
            isClosed = (Ints[11] & 2) != 0;
            return null;
        }
    }
}
