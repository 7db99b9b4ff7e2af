namespace CADImport.Professional
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Handlers return the result. With several handlers attached, only the last one's value is
    /// kept.
    /// </summary>
    public delegate DPoint GetRealPointEvent(int x, int y, bool useGrid);

    public delegate void CreateNewObjectEventHandler();

    /// <summary>
    /// Undetected is the zero default.
    /// </summary>
    public enum CreatorType
    {
        Undetected,
        Image,
        Solid,
        Line,
        Rectangle,
        Ellipse,
        Text,
        Polyline,
        Pen,
        MText,
        Arc,
        Insert,
        Point,
        Cloud,
        Hatch
    }

    public enum Operation
    {
        Delete,
        Change,
        Create
    }
}
