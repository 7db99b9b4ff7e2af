namespace CADImport.FaceModule
{
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    /// <summary>
    /// Handlers draw into graph. The four integers give position and size.
    /// </summary>
    public delegate void DrawListItemCell(Graphics graph, int posX, int posY, int sizeX, int sizeY);
}
