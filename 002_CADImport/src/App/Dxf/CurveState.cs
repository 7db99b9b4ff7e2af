using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Adds nothing of its own; it is the base for the arc, ellipse and bounded states.
    /// </summary>
    internal class CurveState : EntityState
    {
        // Constructors
        public CurveState()
        {
        }
    }
}
