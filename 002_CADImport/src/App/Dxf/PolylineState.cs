using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Inherits ShapeState, so its defaults match EntityState.
    /// </summary>
    internal class PolylineState : ShapeState
    {
        public PolylineState()
        {
        }
    }
}
