/*
 * Renders a CAD image as XAML text, turning each drawing call from the export base into one
 * element. The elements are written through a XamlWriter that BeforeExport creates over the output
 * stream. All of them sit inside one root Canvas sized from the current image, which is opened on
 * the first layout, or at the end if no layout ran, and closed in AfterExport. BeforeExport must
 * therefore come first and AfterExport last.
 */
using System.Drawing;
using System.IO;
using CADImport;
using CADImport.Export.Xaml;
using ExportContracts;

namespace XamlWriting
{
    internal partial class XamlExporter : ExportBase<PointF, XamlExportSettings>
    {
        /// <summary>
        /// Created per export in BeforeExport; every drawing method writes through it, so none can
        /// run before BeforeExport.
        /// </summary>
        private XamlWriter writer;

        /// <summary>
        /// Reset in BeforeExport so each export writes its own Canvas.
        /// </summary>
        private bool canvasOpen;

        public XamlExporter()
        {
            settings = new XamlExportSettings();
            UseDoubleBuffering = false;
        }

        /// <summary>
        /// Applies the matrix and narrows to float without rounding, so fractional positions reach
        /// the markup.
        /// </summary>
        protected override PointF CalcPoint(DPoint point, CADMatrix matrix)
        {
            DPoint transformed = matrix.PtXMat(point);
            return new PointF((float)transformed.X, (float)transformed.Y);
        }

        public override void Dispose()
        {
            if (writer != null)
            {
                writer.Dispose();
                writer = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Every entity is reported as drawable, so nothing is culled by the view volume.
        /// </summary>
        protected override CADPresenter.CADViewMode IsInViewVolume(CADEntity Ent)
        {
            return CADPresenter.CADViewMode.Draw;
        }

        public override void DrawImage(Image image, PointF[] points, bool transparent, Color transparentColor)
        {
        }

        /// <summary>
        /// BeginShape writes the element with its points; the closing tag here must name the same
        /// element.
        /// </summary>
        public override void DrawPolyline(PointF[] points, bool closed)
        {
            BeginShape(points);
            writer.EndContainer("Polyline");
        }

        /// <summary>
        /// A line is one self-contained element; stroke colour and thickness come from the current
        /// drawing state.
        /// </summary>
        public override void DrawLine(PointF p1, PointF p2)
        {
            writer.WriteShape("Line",
                XamlWriter.FormatAttribute("Stroke", ColorToString(CurrentDrawingColor.ToArgb())),
                XamlWriter.FormatNumber("X1", p1.X),
                XamlWriter.FormatNumber("Y1", p1.Y),
                XamlWriter.FormatNumber("X2", p2.X),
                XamlWriter.FormatNumber("Y2", p2.Y),
                XamlWriter.FormatNumber("StrokeThickness", CurrentDrawingWidth));
        }

        public override void DrawPolyPolyLine(PointF[] intPoints, int[] counts, bool allClosed)
        {
            BeginShape(intPoints, counts);
            writer.EndContainer("Path");
        }

        /// <summary>
        /// The fill is written as a property element between the opening and closing tags, so it
        /// belongs to this Path.
        /// </summary>
        public override void FillPolyPolyLine(PointF[] intPoints, int[] counts)
        {
            BeginShape(intPoints, counts);
            WriteFill("Path.Fill");
            writer.EndContainer("Path");
        }

        public override void FillPolyline(PointF[] points)
        {
            BeginShape(points);
            WriteFill("Polyline.Fill");
            writer.EndContainer("Polyline");
        }

        /// <summary>
        /// Only a style of exactly Bold or exactly Italic is mapped; Bold|Italic, underline or any
        /// other combination matches neither case and leaves both values Normal.
        /// </summary>
        public override void DrawString(string text, Font font, int color, PointF point, CADTextHorizontalAlign align)
        {
            string fontStyle = "Normal";
            string fontWeight = "Normal";
            switch (font.Style)
            {
                case FontStyle.Bold:
                    fontWeight = "Bold";
                    break;
                case FontStyle.Italic:
                    fontStyle = "Italic";
                    break;
            }
            // isInner false makes XamlWriter add the presentation namespace to this element as
            // well; the text is escaped before it goes into the attribute, and position comes from
            // the Canvas.Left and Canvas.Top attached properties.
            writer.BeginContainer("TextBlock", false,
                XamlWriter.FormatAttribute("FontFamily", font.FontFamily.Name),
                XamlWriter.FormatNumber("FontSize", font.Size),
                XamlWriter.FormatAttribute("Text", EscapeText(text)),
                XamlWriter.FormatAttribute("FontStyle", fontStyle),
                XamlWriter.FormatAttribute("FontWeight", fontWeight),
                XamlWriter.FormatNumber("Canvas.Left", point.X),
                XamlWriter.FormatNumber("Canvas.Top", point.Y),
                XamlWriter.FormatAttribute("Foreground", ColorToString(color)));
            writer.EndContainer("TextBlock");
        }

        public override void BeforeExport(Stream stream, CADImage image)
        {
            // The base runs first; the new writer then writes to the same stream.
            base.BeforeExport(stream, image);
            writer = new XamlWriter(stream);
            canvasOpen = false;
        }

        /// <summary>
        /// The layout is current by now, so the image's extents are the ones it is drawn by (the
        /// export's own painter settings keep no margins); the drawing rectangle and the Canvas
        /// take their size from them.
        /// </summary>
        public override void BeforeLayoutExport(int n)
        {
            base.BeforeLayoutExport(n);
            settings.Extents = currentImage.Extents;
            OpenCanvas();
        }

        /// <summary>
        /// The root Canvas opens once, before the first layout, and stays open until AfterExport,
        /// so every shape drawn in between becomes its child.
        /// </summary>
        private void OpenCanvas()
        {
            if (canvasOpen)
            {
                return;
            }
            canvasOpen = true;
            writer.BeginContainer("Canvas", false,
                XamlWriter.FormatAttribute("Background", ColorToString(settings.BackgroundColor)),
                XamlWriter.FormatAttribute("Name", "CADImage"),
                XamlWriter.FormatNumber("Height", currentImage.AbsHeight),
                XamlWriter.FormatNumber("Width", currentImage.AbsWidth));
        }

        /// <summary>
        /// Empty because the background colour is written as the Canvas Background attribute
        /// instead.
        /// </summary>
        protected override void DrawBackground(int backColor, DRect rect)
        {
        }

        /// <summary>
        /// Closing the Canvas before the base call keeps the closing tag ahead of any finishing
        /// work the base performs. A Canvas no layout opened is opened here, so the markup stays
        /// well formed.
        /// </summary>
        public override void AfterExport()
        {
            OpenCanvas();
            writer.EndContainer("Canvas");
            base.AfterExport();
        }

        public override PointF Add_T(PointF p1, PointF p2)
        {
            return new PointF(p1.X + p2.X, p1.Y + p2.Y);
        }

        public override PointF Sub_T(PointF p1, PointF p2)
        {
            return new PointF(p1.X - p2.X, p1.Y - p2.Y);
        }

        public override bool IsEqual_T(PointF p1, PointF p2)
        {
            // Exact float comparison, with no tolerance.
            return p1.X == p2.X && p1.Y == p2.Y;
        }

        public override PointF ConvertTo_T(DPoint p)
        {
            // Each coordinate goes through CADConst.ToInt before the float cast, whereas CalcPoint
            // casts directly.
            return new PointF((float)CADConst.ToInt(p.X), (float)CADConst.ToInt(p.Y));
        }
    }
}
