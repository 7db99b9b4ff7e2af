using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Adds nothing of its own; it is the base for polyline, hatch and text states.
    /// </summary>
    internal class ShapeState : EntityState
    {
        // Constructors
        public ShapeState()
        {
        }
    }
}
