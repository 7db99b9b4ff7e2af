using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using CADImport;
using CADImport.GBR;
using Xunit;

namespace CADImport.Tests
{
    // Gerber (RS-274X) reading: Data/board.gbr (hand-made, millimetres, format 3.4, leading zeros
    // omitted) has a round aperture D10 (0.5) drawing (0,0)-(10,0)-(10,5) and a G75 half circle
    // to (0,5) around (5,5), a rectangle aperture D11 (2 x 1) flashed at (20,0) and (30,0), and a
    // filled region, the square (40,0)-(50,10).
    public class GerberReadingTests
    {
        static CADImage Load(string path)
        {
            CADImage img = CADImage.CreateImageByExtension(path);
            img.LoadFromFile(path);
            return img;
        }

        static string Write(string text)
        {
            string path = CoreTests.TempFile("x.gbr");
            File.WriteAllText(path, text);
            return path;
        }

        static CADEntity[] Entities(CADImage img)
        {
            return img.CurrentLayout.Entities.Cast<CADEntity>().ToArray();
        }

        static CADVertex[] Vertices(CADPolyLine poly)
        {
            return poly.Vertexes.Cast<CADVertex>().ToArray();
        }

        // The corners of a filled shape's only outline, as "x,y" strings.
        static string[] Outline(CADCurvePolygon shape)
        {
            CAD2DPolyline poly = (CAD2DPolyline)Assert.Single(Assert.Single(shape.BoundaryData));
            return poly.Vertexes.Select(p => FormattableString.Invariant($"{p.X:0.###},{p.Y:0.###}")).ToArray();
        }

        [Fact]
        public void BoardLoadsTraceArcFlashesAndRegion()
        {
            CADImage img = Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "board.gbr"));
            Assert.IsType<GBRImage>(img);
            Assert.True(img.Millimetres);
            CADEntity[] ents = Entities(img);

            CADPolyLine trace = Assert.Single(ents.OfType<CADPolyLine>());
            Assert.Equal(0.5, trace.GlobalWidth, 6);
            CADVertex[] v = Vertices(trace);
            Assert.Equal(new[] { 0.0, 10, 10, 0 }, v.Select(p => Math.Round(p.Point.X, 6)));
            Assert.Equal(new[] { 0.0, 0, 5, 5 }, v.Select(p => Math.Round(p.Point.Y, 6)));
            // the counterclockwise half circle is a bulge of 1 on the segment it starts
            Assert.Equal(new[] { 0.0, 0, 1, 0 }, v.Select(p => Math.Round(p.Bulge, 6)));

            CADCurvePolygon[] shapes = ents.OfType<CADCurvePolygon>().ToArray();
            Assert.Equal(3, shapes.Length);
            Assert.Equal(new[] { "19,-0.5", "21,-0.5", "21,0.5", "19,0.5" }, Outline(shapes[0]));
            Assert.Equal(new[] { "29,-0.5", "31,-0.5", "31,0.5", "29,0.5" }, Outline(shapes[1]));
            Assert.Equal(new[] { "40,0", "50,0", "50,10", "40,10", "40,0" }, Outline(shapes[2]));
            Assert.All(ents, e => Assert.Equal(Color.LightSkyBlue.ToArgb(), e.Color.ToArgb()));

            Assert.Equal(-0.25, img.PureExtents.left, 3);
            Assert.Equal(50, img.PureExtents.right, 3);
        }

        [Fact]
        public void BoardDrawsInkAtTheTraceFlashesAndRegion()
        {
            CADImage img = Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "board.gbr"));
            Func<Color, bool> sky = c => c.B > 200 && c.R > 100 && c.R < 170 && c.G > 170;
            using (Bitmap bmp = CoreTests.Render(img, 510, 200))
            {
                // the board fills the width: trace and arc left, flashes in the middle, region right
                Assert.True(CoreTests.Count(bmp.Clone(new Rectangle(0, 0, 120, 200), bmp.PixelFormat), sky) > 300);
                Assert.True(CoreTests.Count(bmp.Clone(new Rectangle(180, 0, 140, 200), bmp.PixelFormat), sky) > 200);
                Assert.True(CoreTests.Count(bmp.Clone(new Rectangle(400, 0, 110, 200), bmp.PixelFormat), sky) > 5000);
            }
        }

        [Fact]
        public void InchFileWithTrailingZerosAndSingleQuadrantArc()
        {
            // %FS T: trailing zeros omitted, so "1" is 10.0000 inches in format 2.4; "01" is 1.0
            string path = Write("%FSTAX24Y24*%\n%MOIN*%\n%ADD10C,0.010*%\n%ADD11C,0.020*%\nD10*\n" +
                "X0Y0D02*\nX01Y0D01*\nG74*\nG03X0Y01I01J0D01*\nD11*\nX1Y0D01*\nM02*\n");
            CADImage img = Load(path);
            Assert.False(img.Millimetres);
            CADPolyLine[] traces = Entities(img).OfType<CADPolyLine>().ToArray();
            Assert.Equal(2, traces.Length);
            Assert.Equal(0.010, traces[0].GlobalWidth, 6);
            CADVertex[] v = Vertices(traces[0]);
            Assert.Equal(new[] { 0.0, 1, 0 }, v.Select(p => Math.Round(p.Point.X, 6)));
            Assert.Equal(new[] { 0.0, 0, 1 }, v.Select(p => Math.Round(p.Point.Y, 6)));
            // a quarter circle counterclockwise around (0,0): the only candidate centre within 90 degrees
            Assert.Equal(Math.Tan(Math.PI / 8), v[1].Bulge, 6);
            // the second aperture starts a new trace from where the pen stood
            CADVertex[] w = Vertices(traces[1]);
            Assert.Equal(0.020, traces[1].GlobalWidth, 6);
            Assert.Equal(new[] { 0.0, 10 }, w.Select(p => Math.Round(p.Point.X, 6)));
            Assert.Equal(1, w[0].Point.Y, 6);
        }

        [Fact]
        public void UndefinedApertureStopsTheParserAndTheFileLoadSwallowsIt()
        {
            string text = "%FSLAX24Y24*%\n%MOIN*%\n%ADD10C,0.010*%\nD10*\nX0Y0D02*\nX10000Y0D01*\nD12*\nX20000Y0D03*\nM02*\n";
            // the file load swallows the error and keeps what was read before D12: the trace, not the flash
            CADImage img = Load(Write(text));
            CADEntity[] ents = Entities(img);
            Assert.Equal(1, Vertices(Assert.Single(ents.OfType<CADPolyLine>()))[1].Point.X, 6);
            Assert.Empty(ents.OfType<CADCurvePolygon>());

            CADImage direct = CADImage.CreateImageByExtension("x.gbr");
            using (MemoryStream ms = new MemoryStream(Encoding.ASCII.GetBytes(text)))
            {
                ArgumentException e = Assert.Throws<ArgumentException>(() => direct.LoadFromStream(ms));
                Assert.Contains("D12", e.Message);
                Assert.Contains("line 7", e.Message);
            }
        }
    }
}
