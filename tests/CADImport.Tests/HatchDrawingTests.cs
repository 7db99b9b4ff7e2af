using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using CADImport;
using CADImport.Export;
using Xunit;

namespace CADImport.Tests
{
    // Hatches: a solid hatch (Data/drawing.dxf: colour 2, the square 70..90 x 30..40) is filled on
    // screen and in the exports; a dashed pattern hatch draws every one of its lines.
    public class HatchDrawingTests
    {
        static bool Yellow(Color c) { return c.R > 180 && c.G > 180 && c.B < 90; }

        [Fact]
        public void SolidHatchFillsItsSquareOnScreenAndInExports()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "drawing.dxf");
            CADImage img = CADImage.CreateImageByExtension(path);
            img.LoadFromFile(path);
            using (Bitmap bmp = CoreTests.Render(img, 400, 400))
            {
                // The yellow ink fills a rectangle twice as wide as high: the 20 x 10 square.
                int left = bmp.Width, right = -1, top = bmp.Height, bottom = -1;
                for (int y = 0; y < bmp.Height; y++)
                    for (int x = 0; x < bmp.Width; x++)
                        if (Yellow(bmp.GetPixel(x, y)))
                        {
                            left = Math.Min(left, x); right = Math.Max(right, x);
                            top = Math.Min(top, y); bottom = Math.Max(bottom, y);
                        }
                Assert.True(right > left, "no yellow ink");
                int w = right - left + 1, h = bottom - top + 1;
                Assert.InRange((double)w / h, 1.8, 2.2);
                Assert.True(CoreTests.Count(bmp, Yellow) > 0.9 * w * h);
            }

            string png = CoreTests.TempFile("hatch.png");
            img.SaveToFile(png, ImageFormat.Png, img.Extents);
            using (Bitmap saved = new Bitmap(png))
                Assert.True(CoreTests.Count(saved, Yellow) > 20);

            string pdf = CoreTests.TempFile("hatch.pdf");
            using (CADToPDF export = new CADToPDF(img))
                export.SaveToFile(pdf);
            Assert.Contains("1 1 0 rg", File.ReadAllText(pdf));
        }

        // A 100 x 100 square hatched by one pattern line at the angle, lines 10 apart, dashes 5 on
        // and the gap off.
        static CADImage PatternHatch(string name, string angle, string gap)
        {
            string path = CoreTests.TempFile(name);
            File.WriteAllLines(path, new[] {
                "0", "SECTION", "2", "ENTITIES",
                "0", "HATCH", "8", "0", "62", "3", "100", "AcDbEntity", "100", "AcDbHatch",
                "10", "0", "20", "0", "30", "0", "210", "0", "220", "0", "230", "1",
                "2", "USER", "70", "0", "71", "0", "91", "1", "92", "2", "72", "0", "73", "1", "93", "4",
                "10", "0", "20", "0", "10", "100", "20", "0", "10", "100", "20", "100", "10", "0", "20", "100",
                "97", "0", "75", "0", "76", "0", "52", angle, "41", "1", "77", "0", "78", "1",
                "53", angle, "43", "0", "44", "0", "45", "-7.0710678", "46", "7.0710678",
                "79", "2", "49", "5", "49", gap, "98", "0",
                "0", "ENDSEC", "0", "EOF" });
            CADImage img = CADImage.CreateImageByExtension(path);
            img.LoadFromFile(path);
            return img;
        }

        [Fact]
        public void DashedPatternHatchDrawsEveryLine()
        {
            // A 100 x 100 square hatched at 45 degrees, lines 10 apart, dashes 5 on and 5 off.
            CADImage img = PatternHatch("pattern.dxf", "45", "-5");
            CADHatch hatch = img.CurrentLayout.Entities.Cast<CADEntity>().OfType<CADHatch>().Single();

            // 15 lines cross the square (y - x = -98.99 .. 98.99), each cut into dashes no longer than 5.
            DPoint[] p = hatch.ParsedLines.ToArray();
            Assert.Equal(15, Enumerable.Range(0, p.Length / 2).Select(i => Math.Round(p[2 * i].Y - p[2 * i].X)).Distinct().Count());
            Assert.All(Enumerable.Range(0, p.Length / 2), i => Assert.InRange(DPoint.Distance(p[2 * i], p[2 * i + 1]), 0.1, 5.01));
            using (Bitmap bmp = CoreTests.Render(img, 300, 300))
            {
                int green = CoreTests.Count(bmp, CoreTests.Green);
                Assert.InRange(green, 300, 300 * 300 / 4); // lines, not a fill
            }
        }

        // A dashed pattern line at 225 degrees (dashes 5 on, 3 off) draws the same lines however
        // often the hatch is loaded again, and is written back with its dashes in the file's order.
        [Fact]
        public void DashedPatternAt225KeepsItsDashesOnReloadAndExport()
        {
            CADImage img = PatternHatch("pattern225.dxf", "225", "-3");
            CADHatch hatch = img.CurrentLayout.Entities.Cast<CADEntity>().OfType<CADHatch>().Single();
            DPoint[] first = hatch.ParsedLines.ToArray();

            img.Converter.Loads(hatch);
            DPoint[] again = hatch.ParsedLines.ToArray();
            Assert.Equal(first.Length, again.Length);
            Assert.All(Enumerable.Range(0, first.Length), i => Assert.True(DPoint.Distance(first[i], again[i]) < 1e-6));

            string saved = CoreTests.TempFile("pattern225-out.dxf");
            new CADImport.Export.DirectCADtoDXF.CADtoDXF(img).SaveToFile(saved);
            string[] lines = File.ReadAllLines(saved).Select(l => l.Trim()).ToArray();
            int at = Array.IndexOf(lines, "79", Array.IndexOf(lines, "HATCH"));
            Assert.Equal(new[] { "49", "5", "49", "-3" }, lines.Skip(at + 2).Take(4).ToArray());
        }
    }
}
