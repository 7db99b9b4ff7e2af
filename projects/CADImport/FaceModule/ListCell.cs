namespace CADImport.FaceModule
{
    using System.Collections;
    using System.Windows.Forms;

    /// <summary>
    /// Receives every affected item as an untyped ArrayList, so elements need casting.
    /// </summary>
    public delegate void ListItemSelectEventHandler(ArrayList items, ListEventSelectArgs e);

    public delegate void ListCellSelectEventHandler(ListItem item, ListEventSelectArgs e);
}
