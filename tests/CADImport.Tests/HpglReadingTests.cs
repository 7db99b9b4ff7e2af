using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using CADImport;
using Xunit;

namespace CADImport.Tests
{
    // HPGL / HP-GL/2 reading: Data/pens.plt (written by hand) sets pen 1 red 0.5 mm and pen 2 blue
    // 1.2 mm, draws with pen 1 a polyline by absolute and relative moves, a circle and an arc, and
    // with pen 2 a filled polygon, a line and a label; Data/graph.plt is GNU plotutils' HP-GL/2
    // plot of a zigzag (`graph -T hpgl -g 1`: every path as PM0;PD;PA…;PU;PM2;EP, closed glyph
    // rings with the pen down at PM2); the other plots are written by the tests.
    // Coordinates are plotter units (1/40 mm), pen widths too.
    public class HpglReadingTests
    {
        static CADImage Load(string path)
        {
            CADImage img = CADImage.CreateImageByExtension(path);
            img.LoadFromFile(path);
            return img;
        }

        // Writes the plot as bytes 0-255 to a file with the given extension and loads it.
        static CADImage LoadPlot(string plot, string name = "x.plt")
        {
            string path = CoreTests.TempFile(name);
            File.WriteAllBytes(path, Encoding.GetEncoding(28591).GetBytes(plot));
            return Load(path);
        }

        static CADEntity[] Entities(CADImage img)
        {
            return img.CurrentLayout.Entities.Cast<CADEntity>().ToArray();
        }

        static string Vertices(CADPolyLine line)
        {
            return string.Join(" ", line.Entities.Cast<CADVertex>().Select(v => v.Point.X + "," + v.Point.Y));
        }

        [Fact]
        public void PlotLoadsMovesCircleArcFillAndTextOnALayerForEachPen()
        {
            CADImage img = Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "pens.plt"));
            Assert.IsType<CADImport.HPGL2.HPGLImage>(img);

            // One layer per pen that drew, in the pen's colour; pen 0 (SP0) draws nothing.
            CADLayer[] layers = img.Converter.Layers.Cast<CADLayer>().Where(l => l.Name.StartsWith("Pen ")).ToArray();
            Assert.Equal(new[] { "Pen 1", "Pen 2" }, layers.Select(l => l.Name).OrderBy(n => n).ToArray());
            Assert.Equal(Color.Red.ToArgb(), layers.Single(l => l.Name == "Pen 1").Color.ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), layers.Single(l => l.Name == "Pen 2").Color.ToArgb());

            CADEntity[] ents = Entities(img);
            CADEntity[] pen1 = ents.Where(e => e.Layer.Name == "Pen 1").ToArray();
            CADEntity[] pen2 = ents.Where(e => e.Layer.Name == "Pen 2").ToArray();
            Assert.All(pen1, e => Assert.Equal(Color.Red.ToArgb(), e.Color.ToArgb()));
            Assert.All(pen2, e => Assert.Equal(Color.Blue.ToArgb(), e.Color.ToArgb()));

            // PA moves, then PR -3600,0 from (4000,2000).
            CADPolyLine outline = Assert.Single(pen1.OfType<CADPolyLine>());
            Assert.Equal("400,400 4000,400 4000,2000 400,2000", Vertices(outline));
            Assert.False(outline.Closed);
            Assert.Equal(20, outline.LineWeight, 6);

            CADCircle circle = Assert.Single(pen1.OfType<CADCircle>(), c => !(c is CADArc));
            Assert.Equal(6000, circle.Point.X, 6);
            Assert.Equal(1200, circle.Point.Y, 6);
            Assert.Equal(800, circle.Radius, 6);

            // AA round (8000,2000) from the pen at (8000,1200) through 90 degrees counter-clockwise.
            CADArc arc = Assert.Single(pen1.OfType<CADArc>());
            Assert.Equal(8000, arc.Point.X, 6);
            Assert.Equal(2000, arc.Point.Y, 6);
            Assert.Equal(800, arc.Radius, 6);
            Assert.Equal(270, arc.StartAngle, 3);
            Assert.Equal(0, arc.EndAngle % 360, 3);

            CADCurvePolygon fill = Assert.Single(pen2.OfType<CADCurvePolygon>());
            DRect box = fill.Box;
            Assert.Equal(new double[] { 400, 4000, 4000, 6000 }, new[] { box.left, box.bottom, box.right, box.top });

            CADPolyLine line = Assert.Single(pen2.OfType<CADPolyLine>());
            Assert.Equal("400,6500 4000,6500", Vertices(line));
            Assert.Equal(48, line.LineWeight, 6);

            // SI0.5,0.8: characters 0.8 cm high, the label starts at the pen.
            CADText text = Assert.Single(pen2.OfType<CADText>());
            Assert.Equal("Hello", text.Text);
            Assert.Equal(320, text.Height, 6);
            Assert.Equal(6000, text.Point.X, 6);
            Assert.Equal(5000, text.Point.Y, 6);
        }

        [Fact]
        public void DrawingPutsEachPensInkWhereItDrew()
        {
            CADImage img = Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "pens.plt"));
            using (Bitmap bmp = CoreTests.Render(img, 420, 325))
            {
                // The drawing spans y 400..6820: pen 1 below y 2000, pen 2 above y 4000.
                Rectangle top = new Rectangle(0, 0, 420, 150), bottom = new Rectangle(0, 235, 420, 90);
                using (Bitmap up = bmp.Clone(top, bmp.PixelFormat))
                using (Bitmap down = bmp.Clone(bottom, bmp.PixelFormat))
                {
                    Assert.True(CoreTests.Count(up, CoreTests.Blue) > 8000);  // the filled polygon
                    Assert.Equal(0, CoreTests.Count(up, CoreTests.Red));
                    Assert.True(CoreTests.Count(down, CoreTests.Red) > 300);  // polyline, circle, arc
                    Assert.Equal(0, CoreTests.Count(down, CoreTests.Blue));
                }
            }
        }

        [Fact]
        public void EdgedPolygonsDrawOnlyTheSidesRecordedWithThePenDown()
        {
            CADImage img = Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "graph.plt"));
            CADPolyLine[] lines = Entities(img).OfType<CADPolyLine>().ToArray();

            // The zigzag and the axes' L get no side back to their start (the pen is up at PM2).
            Assert.False(lines.Single(l => Vertices(l) == "1625.6,1625.6 3251.2,6502.4 4876.8,1625.6 6502.4,6502.4").Closed);
            Assert.False(lines.Single(l => Vertices(l) == "6502.4,1625.6 1625.6,1625.6 1625.6,6502.4").Closed);
            // Each ring of two points is its one side: 15 ticks and the two strokes of the label 1.
            Assert.Equal(17, lines.Count(l => l.Entities.Count == 2));
            // The outer rings of the two zeros close with the pen down, so they are edged round.
            Assert.Equal(2, lines.Count(l => l.Entities.Count > 10 && Vertices(l).Split(' ').First() == Vertices(l).Split(' ').Last()));
        }

        [Fact]
        public void UnknownInstructionIsSkippedWithItsParameters()
        {
            // ZZ and QQ are no HP-GL/2 instructions; the quoted instructions are ZZ's parameters.
            CADImage img = LoadPlot("IN;SP1;PU0,0;PD100,0;ZZ5,\"PU;PD0,500;\";PD100,100;QQ;PU;");
            CADPolyLine line = Assert.Single(Entities(img).OfType<CADPolyLine>());
            Assert.Equal("0,0 100,0 100,100", Vertices(line));
        }

        [Fact]
        public void ScalingPutsUserUnitsBetweenTheInputPoints()
        {
            // SC 0..100 on both axes between P1 (0,0) and P2 (4000,2000): one user unit is 40 by
            // 20 plotter units; PR moves are scaled too.
            CADImage img = LoadPlot("IN;IP0,0,4000,2000;SC0,100,0,100;SP1;PU10,10;PD90,10;PR0,50;");
            Assert.Equal("400,200 3600,200 3600,1200", Vertices(Assert.Single(Entities(img).OfType<CADPolyLine>())));
        }

        [Fact]
        public void PclJobRunsItsHpgl2PartAndRasterButNotItsText()
        {
            // A printer job: PJL, PCL text (not drawn), HP-GL/2 between ESC%1B and ESC%0A, then a
            // PCL raster picture of 2 rows of 8 pixels.
            const string esc = "\x1b";
            string job = esc + "%-12345X@PJL ENTER LANGUAGE=PCL\n" + esc + "E" + "PD500,500 text" +
                esc + "%1BIN;SP1;PU0,0;PD1000,0;" + esc + "%0A" +
                esc + "*r8S" + esc + "*r1A" + esc + "*b1W\xff" + esc + "*b1W\x81" + esc + "*rB" +
                esc + "E" + esc + "%-12345X";
            CADImage img = LoadPlot(job, "job.prn");
            CADEntity[] ents = Entities(img);
            Assert.Equal("0,0 1000,0", Vertices(Assert.Single(ents.OfType<CADPolyLine>())));
            CADImageEnt raster = Assert.Single(ents.OfType<CADImageEnt>());
            // 8 by 2 pixels at 300 dpi (the PCL default), one pixel 1016 / 300 plotter units.
            Assert.Equal(8 * 1016.0 / 300, raster.Point1.X - raster.Point.X, 6);
            Assert.Equal(2 * 1016.0 / 300, raster.Point2.Y - raster.Point.Y, 6);
            Bitmap picture = (Bitmap)raster.Picture;
            Assert.Equal(new Size(8, 2), picture.Size);
            // Row 2 is 10000001: set pixels are black, clear ones white.
            Assert.Equal(new[] { 0, 255, 255, 0 }, new[] { 0, 1, 6, 7 }.Select(x => (int)picture.GetPixel(x, 1).R).ToArray());
            Assert.Equal(0, picture.GetPixel(3, 0).R);
        }
    }
}
