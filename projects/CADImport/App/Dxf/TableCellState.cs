using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// The deepest table state; it still adds no defaults.
    /// </summary>
    internal class TableCellState : TableRowState
    {

        // Constructors
        public TableCellState()
        {
        }
    }
}
