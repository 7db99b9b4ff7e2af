namespace CADImport.Printing
{
    using System.Drawing.Imaging;
    using System.Drawing.Printing;

    /// <summary>
    /// Inches is zero, so it is the default for an unset field.
    /// </summary>
    public enum PlotPaperUnits
    {
        Inches,
        Millimeters,
        Pixels
    }

    public enum DrawingSize
    {
        Real,
        Fit,
        Format
    }

    /// <summary>
    /// Prints a CADImage black on white inside the margins of each page. Fit puts the whole
    /// drawing on one page. Real prints one drawing unit as Scale millimetres, over as many pages
    /// as that takes. Format spreads the drawing over PagesAcross by PagesDown pages. CreatePages
    /// works out the pages for the current image and page settings; printing starts with it too.
    /// </summary>
    public class CADImportDocument : PrintDocument
    {
        // Millimetres in one hundredth of an inch, the unit of the page bounds.
        private const double MMPerDisplayUnit = 0.254;

        private CADImage image;
        private DrawingSize typePage = DrawingSize.Fit;
        private double scale = 1.0;
        private int pagesAcross = 1;
        private int pagesDown = 1;
        private readonly System.Collections.Generic.List<System.Drawing.Point> pages = new System.Collections.Generic.List<System.Drawing.Point>();
        private int pageIndex;
        private int columns = 1;
        private int rows = 1;

        public CADImportDocument()
        {
            DocumentName = "CAD drawing";
        }

        public CADImage Image
        {
            get { return image; }
            set { image = value; }
        }

        public DrawingSize TypePage
        {
            get { return typePage; }
            set { typePage = value; }
        }

        /// <summary>
        /// Millimetres printed for one drawing unit in Real mode; must be positive.
        /// </summary>
        public double Scale
        {
            get { return scale; }
            set { scale = (value > 0 && !double.IsInfinity(value)) ? value : 1.0; }
        }

        public int PagesAcross
        {
            get { return pagesAcross; }
            set { pagesAcross = System.Math.Max(1, value); }
        }

        public int PagesDown
        {
            get { return pagesDown; }
            set { pagesDown = System.Math.Max(1, value); }
        }

        /// <summary>
        /// Number of pages the last CreatePages found.
        /// </summary>
        public int PageCount
        {
            get { return pages.Count; }
        }

        /// <summary>
        /// Works out the pages (column, row) that carry a part of the drawing; empty without an
        /// image or with an image of no size.
        /// </summary>
        public void CreatePages()
        {
            pages.Clear();
            columns = 1;
            rows = 1;
            if (image == null || image.AbsWidth <= 0 || image.AbsHeight <= 0)
            {
                return;
            }
            System.Drawing.SizeF printable = GetPrintableSize();
            double pageW = System.Math.Max(1, printable.Width);
            double pageH = System.Math.Max(1, printable.Height);
            switch (typePage)
            {
                case DrawingSize.Real:
                    System.Drawing.SizeF total = DrawingSizeOnPaper();
                    columns = System.Math.Max(1, (int)System.Math.Ceiling(total.Width / pageW - 1e-9));
                    rows = System.Math.Max(1, (int)System.Math.Ceiling(total.Height / pageH - 1e-9));
                    break;
                case DrawingSize.Format:
                    columns = pagesAcross;
                    rows = pagesDown;
                    break;
            }
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < columns; c++)
                {
                    pages.Add(new System.Drawing.Point(c, r));
                }
            }
        }

        /// <summary>
        /// Size inside the margins of the default page, in hundredths of an inch. Without a
        /// usable printer an A4 page with the default margins of one inch is assumed.
        /// </summary>
        private System.Drawing.SizeF GetPrintableSize()
        {
            try
            {
                System.Drawing.Rectangle bounds = DefaultPageSettings.Bounds;
                Margins m = DefaultPageSettings.Margins;
                return new System.Drawing.SizeF(bounds.Width - m.Left - m.Right, bounds.Height - m.Top - m.Bottom);
            }
            catch (System.Exception)
            {
                return new System.Drawing.SizeF(827 - 200, 1169 - 200);
            }
        }

        /// <summary>
        /// The drawing's size at Scale, in hundredths of an inch.
        /// </summary>
        private System.Drawing.SizeF DrawingSizeOnPaper()
        {
            return new System.Drawing.SizeF((float)(image.AbsWidth * scale / MMPerDisplayUnit), (float)(image.AbsHeight * scale / MMPerDisplayUnit));
        }

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            base.OnBeginPrint(e);
            CreatePages();
            pageIndex = 0;
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);
            if (e.Cancel || image == null || pageIndex >= pages.Count)
            {
                e.HasMorePages = false;
                return;
            }
            System.Drawing.Point page = pages[pageIndex];
            System.Drawing.Rectangle bounds = e.MarginBounds;
            System.Drawing.RectangleF area = GetDrawingArea(bounds);
            // Each page shows its own part of the whole area.
            area.Offset(-page.X * bounds.Width, -page.Y * bounds.Height);
            DrawImage(e.Graphics, bounds, area);
            pageIndex++;
            e.HasMorePages = pageIndex < pages.Count;
        }

        /// <summary>
        /// The rectangle the whole drawing is drawn into, with the first page's margin corner as
        /// origin; Fit and Format keep the drawing's proportions and centre it.
        /// </summary>
        private System.Drawing.RectangleF GetDrawingArea(System.Drawing.Rectangle bounds)
        {
            if (typePage == DrawingSize.Real)
            {
                System.Drawing.SizeF size = DrawingSizeOnPaper();
                return new System.Drawing.RectangleF(bounds.Left, bounds.Top, size.Width, size.Height);
            }
            float boxW = bounds.Width * columns;
            float boxH = bounds.Height * rows;
            double ratio = image.AbsWidth / image.AbsHeight;
            float w = boxW;
            float h = (float)(boxW / ratio);
            if (h > boxH)
            {
                h = boxH;
                w = (float)(boxH * ratio);
            }
            return new System.Drawing.RectangleF(bounds.Left + (boxW - w) / 2f, bounds.Top + (boxH - h) / 2f, w, h);
        }

        private void DrawImage(System.Drawing.Graphics g, System.Drawing.Rectangle clip, System.Drawing.RectangleF area)
        {
            CADPresenterSettings settings = image.Painter.Settings;
            // The screen settings are saved before the print colours and widths replace them and
            // are restored whatever happens while drawing.
            settings.SaveParams();
            double ratio = image.MMToPixelX;
            System.Drawing.Drawing2D.GraphicsState state = g.Save();
            try
            {
                settings.DefaultColor = System.Drawing.Color.Black.ToArgb();
                settings.BackgroundColor = System.Drawing.Color.White.ToArgb();
                // Millimetres per unit of the page graphics, for the line widths.
                image.MMToPixelX = (g.PageUnit == System.Drawing.GraphicsUnit.Display) ? MMPerDisplayUnit : 25.4 / g.DpiX;
                image.NullWidth = (float)(image.NullWidth / image.MMToPixelX);
                image.printDraw = true;
                g.SetClip(clip);
                image.Draw(g, area, null);
            }
            finally
            {
                image.printDraw = false;
                g.Restore(state);
                settings.RestoreParams();
                image.MMToPixelX = ratio;
            }
        }
    }
}
