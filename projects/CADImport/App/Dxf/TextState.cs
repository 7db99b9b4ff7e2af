using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Adds nothing of its own and keeps every EntityState default.
    /// </summary>
    internal class TextState : EntityState
    {
        public TextState()
        {
        }
    }
}
