namespace CADImport.FaceModule.SnapModule
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// None is zero, so an unset mode reads as None.
    /// </summary>
    internal enum SnapMode
    {
        None,
        Object,
        Point,
        Middle
    }
}
