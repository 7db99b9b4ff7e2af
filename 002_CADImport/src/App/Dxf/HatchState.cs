using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Inherits ShapeState, so its defaults match EntityState.
    /// </summary>
    internal class HatchState : ShapeState
    {
        // Constructors
        public HatchState()
        {
        }
    }
}
