using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Inherits SolidState; the row and cell states build on this.
    /// </summary>
    internal class TableState : SolidState
    {
        public TableState()
        {
        }
    }
}
