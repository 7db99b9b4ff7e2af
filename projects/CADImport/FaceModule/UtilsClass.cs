namespace CADImport.FaceModule
{
    /// <summary>
    /// X, Y and Z match Axes values 0-2. XY (3) has no Axes counterpart.
    /// </summary>
    public enum s3DStates
    {
        X,
        Y,
        Z,
        XY
    }

    public enum ScrollOrientation
    {
        HorizontalScroll,
        VerticalScroll
    }

    public enum ScrollBarsShow
    {
        Automatic,
        Always
    }

    public enum RectangleType
    {
        Zooming,
        Selecting
    }

    public enum Axes
    {
        X,
        Y,
        Z
    }

    public delegate void ScrollEventHandlerExt(object sender, ScrollEventArgsExt e);
}
