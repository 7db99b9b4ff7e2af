namespace CADImport.FaceModule
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// 3D orbit over a picture box. While it is visible and enabled it draws the orbit circle with
    /// its four grips in the middle of Parent and turns the CADImage with left-button drags: a drag
    /// that starts inside the circle turns about the screen axes (sideways about Y, up and down
    /// about X), one that starts outside rolls the drawing about Z by the angle swept around the
    /// centre. Each turn clears the image buffer, repaints Parent and raises RotateEvent, where the
    /// owner refits the view to the new extents.
    /// </summary>
    public class Orbit3D : IDisposable
    {
        // Degrees of turn per pixel of drag inside the circle.
        private const float DegreesPerPixel = 0.5f;
        /// <summary>
        /// Pixel radius of the small circles drawn on the orbit circle at its top, bottom, left and
        /// right.
        /// </summary>
        private const int GripRadius = 5;

        private Control parent;
        private CADImage cadImage;
        private bool visible;
        private bool enabled;
        private bool dragging;
        private bool rolling;
        private Point lastPoint;
        private Color color = Color.LimeGreen;
        private CADImportEventHandler rotateEvent;

        public event CADImportEventHandler RotateEvent
        {
            add { rotateEvent += value; }
            remove { rotateEvent -= value; }
        }

        /// <summary>
        /// The control the orbit is drawn on and takes its mouse input from.
        /// </summary>
        public Control Parent
        {
            get { return parent; }
            set
            {
                // Assigning the same control again returns here, so its handlers are never
                // attached twice.
                if (parent == value)
                {
                    return;
                }
                // Handlers come off the old control before the new one is stored, so a replaced
                // control no longer drives the orbit.
                Unhook();
                parent = value;
                if (parent != null)
                {
                    parent.MouseDown += new MouseEventHandler(Parent_MouseDown);
                    parent.MouseMove += new MouseEventHandler(Parent_MouseMove);
                    parent.MouseUp += new MouseEventHandler(Parent_MouseUp);
                    parent.Paint += new PaintEventHandler(Parent_Paint);
                }
            }
        }

        public CADImage CADImage
        {
            get { return cadImage; }
            set { cadImage = value; }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    // Showing or hiding drops any drag in progress, so the next move does not
                    // continue a turn begun before.
                    dragging = false;
                    InvalidateParent();
                }
            }
        }

        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                InvalidateParent();
            }
        }

        public bool Enabled
        {
            get { return enabled; }
        }

        public void Enable3dOrbit()
        {
            enabled = true;
            InvalidateParent();
        }

        public void Disable3dOrbit()
        {
            enabled = false;
            // Once disabled, MouseMove no longer sets the cursor, so it is reset here and not left
            // as a drag cursor.
            dragging = false;
            if (parent != null)
            {
                parent.Cursor = Cursors.Default;
            }
            InvalidateParent();
        }

        /// <summary>
        /// Detaches from Parent and drops both references; neither the control nor the image is
        /// disposed here.
        /// </summary>
        public void Dispose()
        {
            Unhook();
            parent = null;
            cadImage = null;
        }

        public virtual void OnRotate()
        {
            if (rotateEvent != null)
            {
                rotateEvent();
            }
        }

        /// <summary>
        /// Mouse handling needs all four; painting checks only the first three, so the circle is
        /// drawn even without an image.
        /// </summary>
        private bool Active
        {
            get { return visible && enabled && parent != null && cadImage != null; }
        }

        private Point Center
        {
            // Integer halves: a client area 401 wide puts the centre at x 200.
            get
            {
                Rectangle r = parent.ClientRectangle;
                return new Point(r.Left + r.Width / 2, r.Top + r.Height / 2);
            }
        }

        private int Radius
        {
            get
            {
                // 40% of the shorter side, at least 1: 500 x 300 gives 120.
                Rectangle r = parent.ClientRectangle;
                return Math.Max(1, (int)(Math.Min(r.Width, r.Height) * 0.4));
            }
        }

        private void Parent_MouseDown(object sender, MouseEventArgs e)
        {
            if (!Active || e.Button != MouseButtons.Left)
            {
                return;
            }
            Point c = Center;
            double dx = e.X - c.X;
            double dy = e.Y - c.Y;
            // The mode is fixed at the press and kept for the whole drag, even if the pointer
            // later crosses the circle.
            rolling = Math.Sqrt(dx * dx + dy * dy) > Radius;
            dragging = true;
            lastPoint = new Point(e.X, e.Y);
        }

        private void Parent_MouseMove(object sender, MouseEventArgs e)
        {
            if (!Active)
            {
                return;
            }
            if (!dragging)
            {
                Point c = Center;
                double dx = e.X - c.X;
                double dy = e.Y - c.Y;
                // The cursor shows which mode a press here would start.
                parent.Cursor = Math.Sqrt(dx * dx + dy * dy) > Radius ? Cursors.PanWest : Cursors.SizeAll;
                return;
            }
            // The left button is no longer held, for example when it was released where MouseUp
            // did not reach Parent, so the drag ends.
            if (e.Button != MouseButtons.Left)
            {
                dragging = false;
                return;
            }
            Point p = new Point(e.X, e.Y);
            if (rolling)
            {
                Point c = Center;
                double a1 = Math.Atan2(lastPoint.Y - c.Y, lastPoint.X - c.X);
                double a2 = Math.Atan2(p.Y - c.Y, p.X - c.X);
                // Screen Y grows downward, so the swept angle is positive for a clockwise sweep. A
                // sweep of 2.6 degrees rounds to 3 and turns by -3.
                float angle = (float)((a2 - a1) * 180.0 / Math.PI);
                // The Z turn acts only on whole degrees, so small moves are gathered until they
                // reach one.
                if (Math.Abs(Math.Round(angle)) < 1)
                {
                    return;
                }
                cadImage.Rotate(Axes.Z, -(float)Math.Round(angle));
            }
            else
            {
                // Half a degree per pixel: a 10 pixel move right turns 5 degrees about Y.
                int dx = p.X - lastPoint.X;
                int dy = p.Y - lastPoint.Y;
                if (dx == 0 && dy == 0)
                {
                    return;
                }
                // Y is turned before X on each move, and the result depends on that order.
                if (dx != 0)
                {
                    cadImage.Rotate(Axes.Y, dx * DegreesPerPixel);
                }
                if (dy != 0)
                {
                    cadImage.Rotate(Axes.X, dy * DegreesPerPixel);
                }
            }
            // Reached only after a turn, so lastPoint marks where the last applied turn ended.
            lastPoint = p;
            // The buffer is cleared before RotateEvent so handlers refit against the turned image,
            // and the repaint comes last.
            cadImage.ClearBuffer();
            OnRotate();
            InvalidateParent();
        }

        /// <summary>
        /// Ends the drag for any button and whether or not the orbit is active.
        /// </summary>
        private void Parent_MouseUp(object sender, MouseEventArgs e)
        {
            dragging = false;
        }

        private void Parent_Paint(object sender, PaintEventArgs e)
        {
            if (!visible || !enabled || parent == null)
            {
                return;
            }
            Point c = Center;
            int r = Radius;
            using (Pen pen = new Pen(color, 1f))
            {
                e.Graphics.DrawEllipse(pen, c.X - r, c.Y - r, 2 * r, 2 * r);
                Point[] grips = new Point[] {
                    new Point(c.X, c.Y - r), new Point(c.X, c.Y + r),
                    new Point(c.X - r, c.Y), new Point(c.X + r, c.Y) };
                foreach (Point g in grips)
                {
                    e.Graphics.DrawEllipse(pen, g.X - GripRadius, g.Y - GripRadius, 2 * GripRadius, 2 * GripRadius);
                }
            }
        }

        private void InvalidateParent()
        {
            if (parent != null && !parent.IsDisposed)
            {
                parent.Invalidate();
            }
        }

        private void Unhook()
        {
            if (parent != null)
            {
                parent.MouseDown -= new MouseEventHandler(Parent_MouseDown);
                parent.MouseMove -= new MouseEventHandler(Parent_MouseMove);
                parent.MouseUp -= new MouseEventHandler(Parent_MouseUp);
                parent.Paint -= new PaintEventHandler(Parent_Paint);
            }
        }
    }
}
