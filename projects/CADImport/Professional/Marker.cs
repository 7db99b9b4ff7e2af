namespace CADImport.Professional
{
    using CADImport.FaceModule;
    using System;
    using System.Drawing;

    /// <summary>
    /// The Marker class is used for work with vertices of entities.
    /// </summary>
    public class Marker
    {
        /// <summary>
        /// Fields are internal so the painter and selector can change them without going through
        /// the properties.
        /// </summary>
        internal CADEntity SourceEntity;
        internal DPoint PointValue;
        internal int IndexNumber;
        /// <summary>
        /// Kept as given. Nothing here reads it.
        /// </summary>
        internal byte PointType;
        internal bool IsSelected;

        /// <summary>
        /// Get entity. Example Marker.Entity
        /// </summary>
        public CADEntity Entity
        {
            get
            {
                return SourceEntity;
            }
        }

        /// <summary>
        /// Get index of vertex.
        /// </summary>
        public int Index
        {
            get
            {
                return IndexNumber;
            }
        }

        /// <summary>
        /// Get or set position of point
        /// Example: Marker.Point = new DPoint(0,0,0)
        /// </summary>
        public DPoint Point
        {
            get
            {
                return PointValue;
            }
            set
            {
                PointValue = value;
            }
        }

        /// <summary>
        /// Get or set state of selection of marker
        /// </summary>
        public bool Selected
        {
            get
            {
                return IsSelected;
            }
            set
            {
                IsSelected = value;
            }
        }

        public Marker(CADEntity ent, byte typePt, int index, DPoint pt)
        {
            this.SourceEntity = ent;
            this.IndexNumber = index;
            this.PointValue = pt;
            this.PointType = typePt;
        }

        /// <summary>
        /// Draws an 8x8 square centred on the screen point of the vertex: Tomato when selected,
        /// Yellow otherwise, with a blue outline.
        /// </summary>
        public void Paint(System.Drawing.Graphics gr, CADImage img)
        {
            // When drawing to a bitmap, the painter is passed this marker both before and after
            // the square is drawn.
            if (img.Painter.IsDrawOnBitMap)
                img.Painter.ReportCursorTarget(this);

            var pt = img.GDIPainter.GetPoint(PointValue);
            var rect = new Rectangle(pt.X - 4, pt.Y - 4, 8, 8);

            if (IsSelected)
                gr.FillRectangle(Brushes.Tomato, rect);
            else
                gr.FillRectangle(Brushes.Yellow, rect);

            gr.DrawRectangle(Pens.Blue, rect);

            if (img.Painter.IsDrawOnBitMap)
            {
                // Also fills the same rectangle on the selector's surface, so the marker can be
                // hit there.
                img.Selector.markerSurface.Graph.FillRectangle(img.Selector.markerSurface.Brush, rect);

                img.Painter.ReportCursorTarget(this);
            }
        }
    }
}
