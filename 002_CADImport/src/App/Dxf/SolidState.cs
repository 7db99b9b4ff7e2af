using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Adds nothing of its own; it is the base for the table and face states.
    /// </summary>
    internal class SolidState : EntityState
    {
        // Constructors
        public SolidState()
        {
        }
    }
}
