using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Inherits ShapeState; the handle field starts at zero.
    /// </summary>
    internal class HandleState : ShapeState
    {

        private ulong handle;

        // Constructors
        public HandleState()
        {
        }
    }
}
