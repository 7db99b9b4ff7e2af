/*
 * Draws cells in a scrollable grid below a header row. Each cell is painted as a colour rectangle,
 * an image or text. Items and Columns are ListControlCollection instances whose every insert, set,
 * remove or clear calls ListChanged; that drops a selection past the end, recomputes the scroll
 * area and repaints. GetCellRectangle and GetCellIndex convert between a cell index and its client
 * rectangle, both allowing for AutoScrollPosition and the header row. A left click goes through
 * GetCellIndex, updates SelectedIndex, repaints the old and new cells and raises SelectItemEvent
 * through OnSelectItem.
 */
namespace CADImport.FaceModule
{
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    /// <summary>
    /// Handlers draw into graph. The four integers give position and size.
    /// </summary>
    public delegate void DrawListItemCell(Graphics graph, int posX, int posY, int sizeX, int sizeY);

    /// <summary>
    /// A grid of cells under a header row. Items holds the cells row by row, so with n Columns
    /// cell i sits in row i / n and column i % n. A cell shows its text, an image of ImageList or
    /// a rectangle filled with its BackColor. A click on a cell raises SelectItemEvent with that
    /// cell and its index.
    /// </summary>
    public class ListControl : System.Windows.Forms.ScrollableControl
    {
        /// <summary>
        /// Insets text and colour rectangles from the cell edges. SetAutoSize adds it twice to each
        /// column width and once to the row height.
        /// </summary>
        private const int CellPadding = 4;

        private readonly ListControlCollection<ListItem> items;
        private readonly ListControlCollection<ListHeader> columns;
        private ImageList imageList;
        /// <summary>
        /// Also the height of the header row, so the cell row r starts at (r + 1) * rowHeight in
        /// content coordinates.
        /// </summary>
        private int rowHeight = 18;
        private int selectedIndex = -1;
        private ListItemSelectEventHandler selectItemEvent;

        public ListControl()
        {
            items = new ListControlCollection<ListItem>(this);
            columns = new ListControlCollection<ListHeader>(this);
            // All drawing happens in OnPaint into a double buffer, and ResizeRedraw repaints the
            // whole control after a resize.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            BackColor = SystemColors.Window;
            AutoScroll = true;
        }

        public event ListItemSelectEventHandler SelectItemEvent
        {
            add { selectItemEvent += value; }
            remove { selectItemEvent -= value; }
        }

        public ListControlCollection<ListItem> Items
        {
            get { return items; }
        }

        public ListControlCollection<ListHeader> Columns
        {
            get { return columns; }
        }

        /// <summary>
        /// Images shown by cells whose ImageIndex is 0 or above.
        /// </summary>
        public ImageList ImageList
        {
            get { return imageList; }
            set
            {
                imageList = value;
                UpdateScrollSize();
                Invalidate();
            }
        }

        public int RowHeight
        {
            get { return rowHeight; }
            set
            {
                // Values below 8 become 8, so rowHeight stays positive for the division in
                // GetCellIndex.
                rowHeight = Math.Max(8, value);
                UpdateScrollSize();
                Invalidate();
            }
        }

        /// <summary>
        /// Index of the last clicked cell, or -1.
        /// </summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
        }

        public int RowCount
        {
            // Ceiling division, so a partly filled last row counts: 7 items in 3 columns give (7 +
            // 2) / 3 = 3 rows.
            get { return columns.Count == 0 ? 0 : (items.Count + columns.Count - 1) / columns.Count; }
        }

        /// <summary>
        /// Removes all cells and columns.
        /// </summary>
        public void Clear()
        {
            selectedIndex = -1;
            items.Clear();
            columns.Clear();
        }

        /// <summary>
        /// Widens every column to its caption and its widest cell.
        /// </summary>
        public void SetAutoSize()
        {
            using (Graphics g = CreateGraphics())
            {
                for (int c = 0; c < columns.Count; c++)
                {
                    float w = g.MeasureString(columns[c].Caption, Font).Width;
                    // Visits only this column's cells by stepping Columns.Count from c: with 3
                    // columns, column 1 checks items 1, 4, 7 and so on.
                    for (int i = c; i < items.Count; i += columns.Count)
                    {
                        ListItem item = items[i];
                        float cell = g.MeasureString(item.Text, Font).Width;
                        if (item.ImageIndex >= 0 && imageList != null)
                            cell = Math.Max(cell, imageList.ImageSize.Width);
                        // Colour rectangle cells ask for at least twice the row height in width.
                        if (item.DrawColorRect)
                            cell = Math.Max(cell, rowHeight * 2);
                        w = Math.Max(w, cell);
                    }
                    // For example, a widest measure of 50.3 becomes 51 + 2 * 4 = 59 pixels.
                    columns[c].Width = (int)Math.Ceiling(w) + 2 * CellPadding;
                }
                // The row height can only grow here, to the font height plus padding.
                rowHeight = Math.Max(rowHeight, (int)Math.Ceiling(Font.GetHeight(g)) + CellPadding);
            }
            UpdateScrollSize();
            Invalidate();
        }

        /// <summary>
        /// Repaints the cell with the given index.
        /// </summary>
        public void InvalidateCell(int index)
        {
            Rectangle r = GetCellRectangle(index);
            if (!r.IsEmpty)
                Invalidate(r);
        }

        /// <summary>
        /// The cell's rectangle in client coordinates; empty for an index outside the list.
        /// </summary>
        public Rectangle GetCellRectangle(int index)
        {
            if (index < 0 || index >= items.Count || columns.Count == 0)
                return Rectangle.Empty;
            // Index 7 with 3 columns lands in row 2, column 1. Its top is 3 * rowHeight because
            // the header takes the first row.
            int row = index / columns.Count;
            int col = index % columns.Count;
            int x = 0;
            for (int c = 0; c < col; c++)
                x += ColumnWidth(c);
            // AutoScrollPosition is zero or negative once scrolled, so adding it moves the content
            // position into client coordinates.
            return new Rectangle(x + AutoScrollPosition.X, (row + 1) * rowHeight + AutoScrollPosition.Y, ColumnWidth(col), rowHeight);
        }

        /// <summary>
        /// Index of the cell under the client point, or -1.
        /// </summary>
        public int GetCellIndex(Point point)
        {
            if (columns.Count == 0)
                return -1;
            // Undoes the scroll offset so the point is measured in content coordinates, the
            // reverse of GetCellRectangle.
            int y = point.Y - AutoScrollPosition.Y;
            int x = point.X - AutoScrollPosition.X;
            // Subtracting one skips the header. A point in the header gives row -1 and so no cell.
            int row = y / rowHeight - 1;
            if (y < 0 || row < 0)
                return -1;
            int left = 0;
            for (int c = 0; c < columns.Count; c++)
            {
                int w = ColumnWidth(c);
                if (x >= left && x < left + w)
                {
                    int index = row * columns.Count + c;
                    // In a partly filled last row, a column past the last cell gives -1. A point
                    // right of every column falls through to -1 below.
                    return index < items.Count ? index : -1;
                }
                left += w;
            }
            return -1;
        }

        public virtual void OnSelectItem(ArrayList selected, ListEventSelectArgs e)
        {
            if (selectItemEvent != null)
                selectItemEvent(selected, e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left)
                return;
            int index = GetCellIndex(e.Location);
            if (index < 0)
                return;
            // old may be -1; InvalidateCell then gets an empty rectangle and does nothing.
            int old = selectedIndex;
            selectedIndex = index;
            InvalidateCell(old);
            InvalidateCell(index);
            // The list passed to handlers holds only the clicked ListItem, and the args carry its
            // index.
            ArrayList selected = new ArrayList();
            selected.Add(items[index]);
            OnSelectItem(selected, new ListEventSelectArgs(index));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            int ox = AutoScrollPosition.X;
            int oy = AutoScrollPosition.Y;
            using (Pen grid = new Pen(SystemColors.ControlDark))
            using (Brush text = new SolidBrush(ForeColor))
            using (StringFormat format = new StringFormat())
            {
                format.LineAlignment = StringAlignment.Center;
                format.Trimming = StringTrimming.EllipsisCharacter;
                format.FormatFlags = StringFormatFlags.NoWrap;
                int x = ox;
                for (int c = 0; c < columns.Count; c++)
                {
                    // The header is always drawn at y 0 and moves only horizontally, so it stays
                    // on top while the rows scroll vertically.
                    Rectangle h = new Rectangle(x, 0, ColumnWidth(c), rowHeight);
                    g.FillRectangle(SystemBrushes.Control, h);
                    g.DrawRectangle(grid, h.X, h.Y, h.Width - 1, h.Height - 1);
                    Rectangle tr = Rectangle.Inflate(h, -CellPadding, 0);
                    g.DrawString(columns[c].Caption, Font, SystemBrushes.ControlText, tr, format);
                    x += h.Width;
                }
                for (int i = 0; i < items.Count; i++)
                {
                    Rectangle r = GetCellRectangle(i);
                    // Skips cells that lie wholly above the bottom of the header and cells outside
                    // the area being repainted.
                    if (r.Bottom < rowHeight || !r.IntersectsWith(e.ClipRectangle))
                        continue;
                    ListItem item = items[i];
                    if (i == selectedIndex)
                        g.FillRectangle(SystemBrushes.Highlight, r);
                    // A colour rectangle wins over an image, and an image wins over text. An
                    // ImageIndex outside ImageList falls back to text.
                    if (item.DrawColorRect)
                    {
                        // The swatch is inset 4 pixels from the sides and 3 from the top and
                        // bottom, with a black outline.
                        Rectangle cr = Rectangle.Inflate(r, -CellPadding, -3);
                        using (Brush b = new SolidBrush(item.BackColor))
                            g.FillRectangle(b, cr);
                        g.DrawRectangle(Pens.Black, cr);
                    }
                    else if (item.ImageIndex >= 0 && imageList != null && item.ImageIndex < imageList.Images.Count)
                    {
                        Size s = imageList.ImageSize;
                        // Centres the image in the cell. An image larger than the cell reaches
                        // past its edges.
                        imageList.Draw(g, r.X + (r.Width - s.Width) / 2, r.Y + (r.Height - s.Height) / 2, item.ImageIndex);
                    }
                    else
                    {
                        // BackColor fills the cell only when it is not selected, so the highlight
                        // stays visible behind the text.
                        if (item.BackColor != Color.Empty && i != selectedIndex)
                            using (Brush b = new SolidBrush(item.BackColor))
                                g.FillRectangle(b, r);
                        g.DrawString(item.Text, Font, i == selectedIndex ? SystemBrushes.HighlightText : text, Rectangle.Inflate(r, -CellPadding, 0), format);
                    }
                    g.DrawRectangle(grid, r.X, r.Y, r.Width - 1, r.Height - 1);
                }
            }
        }

        /// <summary>
        /// Called by both collections after every change. It keeps SelectedIndex in range and
        /// resizes the scroll area before repainting.
        /// </summary>
        internal void ListChanged()
        {
            if (selectedIndex >= items.Count)
                selectedIndex = -1;
            UpdateScrollSize();
            Invalidate();
        }

        private int ColumnWidth(int c)
        {
            int w = columns[c].Width;
            // A column width of 0 or less is shown as 80 pixels. Painting, hit testing and scroll
            // size all go through here.
            return w > 0 ? w : 80;
        }

        private void UpdateScrollSize()
        {
            int w = 0;
            for (int c = 0; c < columns.Count; c++)
                w += ColumnWidth(c);
            // The height counts the header row plus RowCount rows, so the last row can be scrolled
            // fully into view.
            AutoScrollMinSize = new Size(w, (RowCount + 1) * rowHeight);
        }
    }

    /// <summary>
    /// The cells or the columns of a ListControl; changes repaint the list.
    /// </summary>
    public class ListControlCollection<T> : System.Collections.ObjectModel.Collection<T>
    {
        private readonly ListControl owner;

        internal ListControlCollection(ListControl owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Each override lets the base collection change first, so ListChanged sees the new count.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            owner.ListChanged();
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            owner.ListChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            owner.ListChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            owner.ListChanged();
        }
    }
}
