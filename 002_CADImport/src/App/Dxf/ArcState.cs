using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Inherits CurveState; its defaults match EntityState.
    /// </summary>
    internal class ArcState : CurveState
    {
        public ArcState()
        {
        }
    }
}
