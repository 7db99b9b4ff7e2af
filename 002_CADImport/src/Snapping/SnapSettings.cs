namespace Snapping
{
    using CADImport;
    using CADImport.FaceModule;
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Snap state. It starts enabled, in object snap mode, with an 8-pixel aperture.
    /// </summary>
    internal class SnapSettings
    {
        private Rectangle rectangleRefPoint;
        private Point point0;
        private DPoint point;
        private CADEntity entity;
        private bool enabled;
        private SnapModule.SnapMode snapMode;
        private int apertureSize;
        private bool snapped;
        private bool locked;
        private DPoint point0Mouse;

        public SnapSettings()
        {
            this.rectangleRefPoint = Rectangle.Empty;
            this.point0 = Point.Empty;
            this.enabled = true;
            this.snapMode = SnapModule.SnapMode.Object;
            this.apertureSize = 8;
        }
    }
}
