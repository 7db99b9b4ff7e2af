using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Inherits TableState, so its defaults match EntityState.
    /// </summary>
    internal class TableRowState : TableState
    {
        public TableRowState()
        {
        }
    }
}
