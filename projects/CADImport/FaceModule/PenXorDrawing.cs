namespace CADImport.FaceModule
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Rubber-band drawing for editing. Every figure is drawn by inverting screen pixels
    /// (ControlPaint.DrawReversibleLine / DrawReversibleFrame), so the same call made twice
    /// erases what the first call drew. Coordinates are client coordinates of the control.
    /// </summary>
    public static class PenXorDrawing
    {
        private const int DashLength = 4;

        public static void DrawXORLine(int x1, int y1, int x2, int y2, Control control)
        {
            DrawXORLine(x1, y1, x2, y2, control, true);
        }

        /// <summary>
        /// Draws a reversible line. A solid line is drawn in one piece; otherwise it is drawn as
        /// dashes of DashLength pixels with gaps of the same length.
        /// </summary>
        public static void DrawXORLine(int x1, int y1, int x2, int y2, Control control, bool solid)
        {
            if (control == null || control.IsDisposed)
                return;
            Point p1 = control.PointToScreen(new Point(x1, y1));
            Point p2 = control.PointToScreen(new Point(x2, y2));
            if (solid)
            {
                ControlPaint.DrawReversibleLine(p1, p2, Color.Black);
                return;
            }
            double dx = p2.X - p1.X;
            double dy = p2.Y - p1.Y;
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len < 1)
            {
                ControlPaint.DrawReversibleLine(p1, p2, Color.Black);
                return;
            }
            for (double t = 0; t < len; t += 2 * DashLength)
            {
                double t2 = Math.Min(t + DashLength, len);
                Point a = new Point((int)Math.Round(p1.X + dx * t / len), (int)Math.Round(p1.Y + dy * t / len));
                Point b = new Point((int)Math.Round(p1.X + dx * t2 / len), (int)Math.Round(p1.Y + dy * t2 / len));
                ControlPaint.DrawReversibleLine(a, b, Color.Black);
            }
        }

        /// <summary>
        /// Draws the open polyline through the points (a caller closes it by repeating the first point).
        /// </summary>
        public static void DrawXORLines(Point[] points, Control control)
        {
            if (points == null)
                return;
            for (int i = 1; i < points.Length; i++)
                DrawXORLine(points[i - 1].X, points[i - 1].Y, points[i].X, points[i].Y, control, true);
        }

        /// <summary>
        /// Draws a reversible rectangle with corners (x1, y1) and (x2, y2). With fill the inside is
        /// inverted, otherwise only the frame; nothing is drawn when rect is false. The frame is
        /// dashed when dashed is true.
        /// </summary>
        public static void DrawXORRectangle(int x1, int y1, int x2, int y2, bool fill, bool rect, Control control, bool dashed)
        {
            if (!rect || control == null || control.IsDisposed)
                return;
            Point p1 = control.PointToScreen(new Point(Math.Min(x1, x2), Math.Min(y1, y2)));
            Point p2 = control.PointToScreen(new Point(Math.Max(x1, x2), Math.Max(y1, y2)));
            Rectangle r = new Rectangle(p1.X, p1.Y, p2.X - p1.X, p2.Y - p1.Y);
            if (fill)
                ControlPaint.FillReversibleRectangle(r, Color.Black);
            else
                ControlPaint.DrawReversibleFrame(r, Color.Black, dashed ? FrameStyle.Dashed : FrameStyle.Thick);
        }
    }
}
