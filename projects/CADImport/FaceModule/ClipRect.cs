namespace CADImport.FaceModule
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    /// <summary>
    /// Rubber-band rectangle over a control, drawn in the control's Paint after its own drawing.
    /// A Zooming rectangle starts at the point given to EnableRect, follows the mouse while a
    /// button is held and switches itself off when the button is released, after the control's
    /// earlier MouseUp handlers have read ClientRectangle. A Selecting rectangle is drawn by a
    /// left-button drag and stays on screen until DisableRect; a new drag replaces it.
    /// </summary>
    public class ClipRect : IDisposable
    {
        private Control control;
        private bool enabled;
        private bool tracking;
        private bool multySelect;
        private RectangleType type = RectangleType.Zooming;
        private Color color = Color.White;
        private Point startPoint;
        private Point endPoint;

        public ClipRect(Control control)
        {
            this.control = control;
            if (control != null)
            {
                control.MouseDown += new MouseEventHandler(Control_MouseDown);
                control.MouseMove += new MouseEventHandler(Control_MouseMove);
                control.MouseUp += new MouseEventHandler(Control_MouseUp);
                control.Paint += new PaintEventHandler(Control_Paint);
            }
        }

        /// <summary>
        /// True from EnableRect until the rectangle is switched off.
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
        }

        public RectangleType Type
        {
            get { return type; }
        }

        /// <summary>
        /// Set while the drag selects entities; the frame is then drawn dashed.
        /// </summary>
        public bool MultySelect
        {
            get { return multySelect; }
            set
            {
                multySelect = value;
                InvalidateFrame();
            }
        }

        /// <summary>
        /// Colour of the frame; callers choose the opposite of the background.
        /// </summary>
        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                InvalidateFrame();
            }
        }

        /// <summary>
        /// The rectangle in client coordinates of the control, with a non-negative size whichever
        /// way it was dragged.
        /// </summary>
        public Rectangle ClientRectangle
        {
            get
            {
                int left = Math.Min(startPoint.X, endPoint.X);
                int top = Math.Min(startPoint.Y, endPoint.Y);
                return new Rectangle(left, top, Math.Abs(endPoint.X - startPoint.X), Math.Abs(endPoint.Y - startPoint.Y));
            }
        }

        /// <summary>
        /// Switches a selection rectangle on; it is drawn by the next left-button drag.
        /// </summary>
        public void EnableRect(RectangleType rectType)
        {
            InvalidateFrame();
            type = rectType;
            enabled = true;
            tracking = false;
            startPoint = Point.Empty;
            endPoint = Point.Empty;
        }

        /// <summary>
        /// Switches the rectangle on starting from rect, which is tracked at once.
        /// </summary>
        public void EnableRect(RectangleType rectType, Rectangle rect)
        {
            InvalidateFrame();
            type = rectType;
            enabled = true;
            tracking = true;
            startPoint = rect.Location;
            endPoint = new Point(rect.Right, rect.Bottom);
            InvalidateFrame();
        }

        public void DisableRect()
        {
            InvalidateFrame();
            enabled = false;
            tracking = false;
        }

        public void Dispose()
        {
            if (control != null)
            {
                control.MouseDown -= new MouseEventHandler(Control_MouseDown);
                control.MouseMove -= new MouseEventHandler(Control_MouseMove);
                control.MouseUp -= new MouseEventHandler(Control_MouseUp);
                control.Paint -= new PaintEventHandler(Control_Paint);
                control = null;
            }
        }

        private void Control_MouseDown(object sender, MouseEventArgs e)
        {
            // A zooming rectangle is started by its owner through EnableRect; only the selection
            // rectangle starts here.
            if (!enabled || tracking || type != RectangleType.Selecting || e.Button != MouseButtons.Left)
            {
                return;
            }
            InvalidateFrame();
            startPoint = new Point(e.X, e.Y);
            endPoint = startPoint;
            tracking = true;
        }

        private void Control_MouseMove(object sender, MouseEventArgs e)
        {
            if (!enabled || !tracking)
            {
                return;
            }
            if (e.Button == MouseButtons.None)
            {
                // The button was released outside the control.
                EndTracking();
                return;
            }
            Rectangle old = FrameBounds();
            endPoint = new Point(e.X, e.Y);
            Invalidate(Rectangle.Union(old, FrameBounds()));
        }

        private void Control_MouseUp(object sender, MouseEventArgs e)
        {
            if (enabled && tracking)
            {
                EndTracking();
            }
        }

        private void EndTracking()
        {
            tracking = false;
            if (type == RectangleType.Zooming)
            {
                DisableRect();
            }
        }

        private void Control_Paint(object sender, PaintEventArgs e)
        {
            Rectangle rect = ClientRectangle;
            if (!enabled || (rect.Width == 0 && rect.Height == 0))
            {
                return;
            }
            using (Pen pen = new Pen(color))
            {
                if (multySelect || type == RectangleType.Selecting)
                {
                    pen.DashStyle = DashStyle.Dash;
                }
                e.Graphics.DrawRectangle(pen, rect);
            }
        }

        private Rectangle FrameBounds()
        {
            Rectangle rect = ClientRectangle;
            rect.Inflate(2, 2);
            return rect;
        }

        private void InvalidateFrame()
        {
            if (enabled)
            {
                Invalidate(FrameBounds());
            }
        }

        private void Invalidate(Rectangle rect)
        {
            if (control != null && !control.IsDisposed)
            {
                control.Invalidate(rect);
            }
        }
    }
}
