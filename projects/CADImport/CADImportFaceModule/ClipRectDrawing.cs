/*
 * Draws dashed reversible frames over a control, either one rectangle or a pair; because the frame
 * inverts what is on screen, drawing the same frame again removes it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CADImportFaceModule
{
    public class ClipRectDrawing
    {
        public void DrawXORRectangle(Graphics grp, int X1, int Y1, int X2, int Y2, bool fill, bool rect, Control control)
        {
            if (rect)
            {

                // The frame is drawn in screen coordinates, so both corners are mapped from client
                // coordinates; corners (10,20) and (110,70) give width 100 and height 50.
                Point p1 = control.PointToScreen(new Point(X1, Y1));
                Point p2 = control.PointToScreen(new Point(X2, Y2));
                ControlPaint.DrawReversibleFrame(
                new Rectangle(p1.X,
                    p1.Y,
                    p2.X - p1.X,
                    p2.Y - p1.Y),
                    Color.Black, FrameStyle.Dashed);
            }
        }

        public void DrawXORRectangles(Graphics grp, Rectangle rect1, Rectangle rect2,
    bool fill, Control control)
        {
            DrawXORRectangle(grp, rect1.X, rect1.Y,
                rect1.Right, rect1.Bottom, fill, true, control);
            DrawXORRectangle(grp, rect2.X, rect2.Y,
                rect2.Right, rect2.Bottom, fill, true, control);
        }
    }
}
