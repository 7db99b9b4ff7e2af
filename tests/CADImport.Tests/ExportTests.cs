using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using CADImport;
using CADImport.CGM;
using CADImport.Export;
using CADImport.Export.Xaml;
using CADImport.HPGL2;
using Xunit;

namespace CADImport.Tests
{
    // Vector export of Data/drawing.dxf the way the viewer's File > Save does it (new exporter,
    // SaveToFile, Dispose): PDF rendered by Debian's pdftoppm (poppler-utils), HPGL and CGM read
    // back by the library's own readers, XAML loaded as XML. The drawing's red wall runs from
    // (0,0) to (100,0); the blue door circle has its centre at (50,25) and a radius of 10.
    public class ExportTests
    {
        static CADImage Load()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "drawing.dxf");
            CADImage img = CADImage.CreateImageByExtension(path);
            img.LoadFromFile(path);
            return img;
        }

        static CADImage ReadBack(string path)
        {
            CADImage img = CADImage.CreateImageByExtension(path);
            img.LoadFromFile(path);
            return img;
        }

        static CADEntity[] Entities(CADImage img, Color color)
        {
            return img.CurrentLayout.Entities.Cast<CADEntity>().Where(e => e.Color.ToArgb() == color.ToArgb()).ToArray();
        }

        // Wall and circle read back from a plot or metafile: the wall is the one red polyline, the
        // circle the blue polyline as high as it is wide. Their sizes and places keep the drawing's
        // proportions: the wall 5 diameters long, the centre 25 units (a quarter of it) above it.
        static void AssertWallAndCircle(CADImage back, double wallLength)
        {
            double tolerance = wallLength / 1000;
            back.GetExtents();
            DRect wall = Assert.IsType<CADPolyLine>(Assert.Single(Entities(back, Color.Red))).Box;
            DRect circle = Entities(back, Color.Blue).OfType<CADPolyLine>().Select(e => e.Box)
                .Single(b => b.right - b.left > 0 && Math.Abs((b.top - b.bottom) / (b.right - b.left) - 1) < 0.05);
            Assert.Equal(wallLength, wall.right - wall.left, tolerance);
            Assert.Equal(wall.top, wall.bottom, tolerance);
            Assert.Equal(wallLength / 5, circle.right - circle.left, tolerance);
            Assert.Equal(wall.left + wallLength / 2, (circle.left + circle.right) / 2, tolerance);
            Assert.Equal(wall.bottom + wallLength / 4, (circle.bottom + circle.top) / 2, tolerance);
        }

        [Fact]
        public void PdfPageInTheSettingsSizeShowsTheDrawingWhenPdftoppmRendersIt()
        {
            string pdf = CoreTests.TempFile("drawing.pdf");
            CADImage img = Load();
            DRect view = img.Extents;
            CADToPDF export = new CADToPDF(img);
            try
            {
                export.Settings.PageWidth = 297; // A4 landscape, in millimetres
                export.Settings.PageHeight = 210;
                export.SaveToFile(pdf);
            }
            finally
            {
                export.Dispose();
            }
            // The viewer's drawing keeps its layout and its margins.
            Assert.Equal("Model", img.CurrentLayout.Name);
            Assert.Equal(view.left, img.Extents.left, 6);
            Assert.Equal(view.top, img.Extents.top, 6);

            // One page a layout; the watermark of the trial version is written as text.
            string text = File.ReadAllText(pdf);
            Assert.StartsWith("%PDF-1.4", text);
            Assert.Contains("/Count 2", text);
            Assert.Contains("/MediaBox [0 0 841.89 595.28]", text);
            Assert.Contains("(Trial version) Tj", text);

            string png = Path.Combine(Path.GetDirectoryName(pdf), "page");
            ProcessStartInfo start = new ProcessStartInfo("pdftoppm", "-r 50 -f 1 -l 1 -singlefile -png \"" + pdf + "\" \"" + png + "\"");
            start.UseShellExecute = false;
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
            using (Bitmap page = new Bitmap(png + ".png"))
            {
                Assert.True(page.Width > page.Height);
                Assert.True(CoreTests.Count(page, CoreTests.Red) > 50);  // the wall
                Assert.True(CoreTests.Count(page, CoreTests.Blue) > 50); // circle and doors
                Assert.Equal(0, CoreTests.Count(page, CoreTests.Green)); // the frozen line
            }
        }

        [Fact]
        public void HpglPlotReadsBackWithTheDrawingsPensAt40UnitsAMillimetre()
        {
            string plt = CoreTests.TempFile("drawing.plt");
            using (CADToHPGL export = new CADToHPGL(Load()))
                export.SaveToFile(plt);
            Assert.Contains("SP1;", File.ReadAllText(plt));

            CADImage back = ReadBack(plt);
            Assert.IsType<HPGLImage>(back);
            AssertWallAndCircle(back, 100 * 40);
        }

        [Fact]
        public void CgmMetafileReadsBackWithTheDrawingFittedTo32000Units()
        {
            string cgm = CoreTests.TempFile("drawing.cgm");
            CADImage img = Load();
            DRect box = img.PureExtents;
            double size = Math.Max(box.right - box.left, box.top - box.bottom);
            using (CADToCGM export = new CADToCGM(img))
                export.SaveToFile(cgm);

            CADImage back = ReadBack(cgm);
            Assert.IsType<CGMImage>(back);
            AssertWallAndCircle(back, 100 * CGMExportSettings.DefaultVDCSize / size);
        }

        [Fact]
        public void XamlIsWellFormedAndItsShapesCarryTheDrawingsCoordinates()
        {
            string file = CoreTests.TempFile("drawing.xaml");
            CADImage img = Load();
            using (CadToXaml export = new CadToXaml(img))
                export.SaveToFile(file);

            XmlDocument xaml = new XmlDocument();
            xaml.Load(file);
            XmlElement canvas = xaml.DocumentElement;
            Assert.Equal("Canvas", canvas.Name);
            Assert.Equal("http://schemas.microsoft.com/winfx/2006/xaml/presentation", canvas.NamespaceURI);
            XmlElement[] shapes = canvas.ChildNodes.OfType<XmlElement>().ToArray();
            Assert.Contains(shapes, s => s.Name == "TextBlock" && s.GetAttribute("Text") == "Trial version");

            // The canvas is the drawing's size; Y runs down from the drawing's top.
            Assert.Equal(img.PureExtents.right - img.PureExtents.left, double.Parse(canvas.GetAttribute("Width"), System.Globalization.CultureInfo.InvariantCulture), 6);
            PointF[] wall = Points(shapes.Single(s => s.Name == "Polyline" && s.GetAttribute("Stroke") == "#FFFF0000"));
            PointF[] circle = Points(shapes.First(s => s.Name == "Polyline" && s.GetAttribute("Stroke") == "#FF0000FF"));
            Assert.Equal(new float[] { 0, 100 }, wall.Select(p => p.X).ToArray());
            Assert.Equal(wall[0].Y, wall[1].Y);
            Assert.Equal(40, circle.Min(p => p.X), 1);
            Assert.Equal(60, circle.Max(p => p.X), 1);
            Assert.Equal(wall[0].Y - 25, (circle.Min(p => p.Y) + circle.Max(p => p.Y)) / 2, 2);
        }

        static PointF[] Points(XmlElement polyline)
        {
            return polyline.GetAttribute("Points").Split(' ').Select(p => p.Split(','))
                .Select(p => new PointF(float.Parse(p[0], System.Globalization.CultureInfo.InvariantCulture),
                    float.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture))).ToArray();
        }
    }
}
