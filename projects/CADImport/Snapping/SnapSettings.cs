global using SnapTracker = Snapping.SnapSettings;

namespace Snapping
{
    using CADImport;
    using CADImport.FaceModule;
    using SnapModule = CADImport.FaceModule.SnapModule;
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

        /// <summary>
        /// Screen point of the last trace: the snapped point, or the mouse point when nothing was snapped.
        /// </summary>
        public Point ScreenPoint
        {
            get { return this.point0; }
        }

        /// <summary>
        /// Drawing point of the last trace: the snapped point, or the mouse point in drawing units.
        /// </summary>
        public DPoint RealPoint
        {
            get { return this.point; }
        }

        public bool Enable
        {
            get { return this.enabled; }
            set
            {
                this.enabled = value;
                if (!value)
                {
                    this.snapped = false;
                    this.entity = null;
                }
            }
        }

        /// <summary>
        /// True when the last trace snapped to a point of an entity.
        /// </summary>
        public bool IsObject
        {
            get { return this.snapped; }
        }

        /// <summary>
        /// Screen frame of the snap marker now on screen; Empty when no marker is shown.
        /// Setting Empty forgets the marker without erasing it (after a full repaint).
        /// </summary>
        public Rectangle BoundsRect
        {
            get { return this.rectangleRefPoint; }
            set { this.rectangleRefPoint = value; }
        }

        public SnapModule.SnapMode Mode
        {
            get { return this.snapMode; }
            set { this.snapMode = value; }
        }

        /// <summary>
        /// Finds the snap point for the mouse at (x, y), client coordinates of control, and shows it
        /// with an XOR marker of the aperture size; the old marker is erased first.
        /// rect is the drawing's extent box on the control.
        /// </summary>
        public void DrawTrace(int x, int y, Control control, CADImage image, RectangleF rect)
        {
            if (this.locked)
                return;
            this.locked = true;
            try
            {
                this.ClearTrace(control);
                this.point0 = new Point(x, y);
                this.snapped = false;
                this.entity = null;
                if (image == null)
                    return;
                this.point0Mouse = CADConst.GetRealPoint(x, y, image, rect);
                this.point = this.point0Mouse;
                if (!this.enabled || this.snapMode == SnapModule.SnapMode.None || image.CurrentLayout == null)
                    return;
                // The aperture in drawing units: the distance between the mouse point and a point
                // apertureSize pixels to its right.
                DPoint side = CADConst.GetRealPoint(x + this.apertureSize, y, image, rect);
                double aperture = Math.Abs(DPoint.Distance(side, this.point0Mouse));
                if (aperture <= 0 || double.IsNaN(aperture))
                    return;
                DRect box = new DRect(this.point0Mouse.X - aperture, this.point0Mouse.Y + aperture,
                    this.point0Mouse.X + aperture, this.point0Mouse.Y - aperture);
                CADEntityCollection entities = image.CurrentLayout.Entities;
                double best = double.MaxValue;
                DPoint found = this.point0Mouse;
                CADEntity foundEntity = null;
                for (int i = 0; entities != null && i < entities.Count; i++)
                {
                    CADEntity ent = entities[i];
                    if (ent == null || !ent.Visibility || !BoxesMeet(ent.Box, box))
                        continue;
                    DPoint candidate;
                    if (!this.TryNearPoint(ent, this.point0Mouse, box, out candidate))
                        continue;
                    double d = DPoint.Distance(candidate, this.point0Mouse);
                    if (d < best)
                    {
                        best = d;
                        found = candidate;
                        foundEntity = ent;
                    }
                }
                if (foundEntity == null)
                    return;
                this.point = found;
                this.entity = foundEntity;
                this.snapped = true;
                this.point0 = image.GetPoint(found);
                this.rectangleRefPoint = new Rectangle(this.point0.X - this.apertureSize, this.point0.Y - this.apertureSize,
                    2 * this.apertureSize, 2 * this.apertureSize);
                this.DrawMarker(control);
            }
            finally
            {
                this.locked = false;
            }
        }

        /// <summary>
        /// Erases the marker drawn by DrawTrace (drawing the XOR frame again) and forgets it.
        /// </summary>
        public void ClearTrace(Control control)
        {
            if (this.rectangleRefPoint.IsEmpty)
                return;
            this.DrawMarker(control);
            this.rectangleRefPoint = Rectangle.Empty;
        }

        /// <summary>
        /// Draws the current marker again, after a repaint has wiped it from the screen.
        /// </summary>
        public void RefreshTrace(Control control)
        {
            if (!this.rectangleRefPoint.IsEmpty)
                this.DrawMarker(control);
        }

        /// <summary>
        /// The snap point of ent nearest to point inside box (drawing units), or point itself when
        /// the entity has no snap point in the box.
        /// </summary>
        public DPoint FindNearPoint(CADEntity ent, DPoint point, DRect box)
        {
            DPoint res;
            return this.TryNearPoint(ent, point, box, out res) ? res : point;
        }

        public DPoint GetSnapPoint(CADEntity ent, DPoint point, DRect box)
        {
            return this.FindNearPoint(ent, point, box);
        }

        private void DrawMarker(Control control)
        {
            Rectangle r = this.rectangleRefPoint;
            PenXorDrawing.DrawXORRectangle(r.Left, r.Top, r.Right, r.Bottom, false, true, control, false);
        }

        private bool TryNearPoint(CADEntity ent, DPoint point, DRect box, out DPoint result)
        {
            result = point;
            if (ent == null)
                return false;
            System.Collections.Generic.List<DPoint> pts = new System.Collections.Generic.List<DPoint>();
            this.CollectSnapPoints(ent, pts, 0);
            double best = double.MaxValue;
            bool found = false;
            foreach (DPoint p in pts)
            {
                if (!InBox(p, box))
                    continue;
                double d = DPoint.Distance(p, point);
                if (d < best)
                {
                    best = d;
                    result = p;
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// Object mode takes ends, vertices and midpoints; Point mode ends and vertices only;
        /// Middle mode midpoints only. An entity without known points gives its box corners and centre.
        /// </summary>
        private void CollectSnapPoints(CADEntity ent, System.Collections.Generic.List<DPoint> pts, int depth)
        {
            bool ends = this.snapMode != SnapModule.SnapMode.Middle;
            bool middles = this.snapMode != SnapModule.SnapMode.Point;
            CADLine line = ent as CADLine;
            if (line != null)
            {
                if (ends)
                {
                    pts.Add(line.Point);
                    pts.Add(line.Point1);
                }
                if (middles)
                    pts.Add(Middle(line.Point, line.Point1));
                return;
            }
            CADCustomVertex vertex = ent as CADCustomVertex;
            if (vertex != null)
            {
                if (ends)
                    pts.Add(vertex.Point);
                return;
            }
            CADEntityCollection children = (depth < 2 && !(ent is CADInsert)) ? ent.Entities : null;
            if (children != null && children.Count > 0)
            {
                DPoint prev = DPoint.Empty;
                bool hasPrev = false;
                for (int i = 0; i < children.Count; i++)
                {
                    CADCustomVertex v = children[i] as CADCustomVertex;
                    if (v == null)
                    {
                        if (children[i] != null)
                            this.CollectSnapPoints(children[i], pts, depth + 1);
                        continue;
                    }
                    if (ends)
                        pts.Add(v.Point);
                    if (middles && hasPrev)
                        pts.Add(Middle(prev, v.Point));
                    prev = v.Point;
                    hasPrev = true;
                }
                return;
            }
            DRect b = ent.Box;
            if (DRect.IsBadRect(b))
                return;
            if (ends)
            {
                pts.Add(new DPoint(b.left, b.top, 0));
                pts.Add(new DPoint(b.right, b.top, 0));
                pts.Add(new DPoint(b.left, b.bottom, 0));
                pts.Add(new DPoint(b.right, b.bottom, 0));
            }
            if (middles)
                pts.Add(new DPoint((b.left + b.right) / 2, (b.top + b.bottom) / 2, 0));
        }

        private static DPoint Middle(DPoint a, DPoint b)
        {
            return new DPoint((a.X + b.X) / 2, (a.Y + b.Y) / 2, (a.Z + b.Z) / 2);
        }

        private static bool InBox(DPoint p, DRect box)
        {
            return p.X >= Math.Min(box.left, box.right) && p.X <= Math.Max(box.left, box.right)
                && p.Y >= Math.Min(box.top, box.bottom) && p.Y <= Math.Max(box.top, box.bottom);
        }

        private static bool BoxesMeet(DRect a, DRect b)
        {
            if (DRect.IsBadRect(a))
                return true;
            return Math.Max(a.left, a.right) >= Math.Min(b.left, b.right) && Math.Min(a.left, a.right) <= Math.Max(b.left, b.right)
                && Math.Max(a.top, a.bottom) >= Math.Min(b.top, b.bottom) && Math.Min(a.top, a.bottom) <= Math.Max(b.top, b.bottom);
        }
    }
}
