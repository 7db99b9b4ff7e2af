using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using CADImport;
using CADImport.FaceModule;
using CADImport.RasterImage;
using Xunit;

// WinForms and libgdiplus under Mono are not safe for drawing from several threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CADImport.Tests
{
    // The library's core jobs: a raster file opens, a drawing made with the library's own calls
    // draws and saves, another drawing is merged in, and the viewer's settings file round-trips.
    public class CoreTests
    {
        internal static string TempFile(string name)
        {
            // Each call gets a new folder, so files from separate tests or runs never share a
            // path.
            string dir = Path.Combine(Path.GetTempPath(), "cadcore-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        internal static Bitmap Render(CADImage img, int width, int height)
        {
            Bitmap bmp = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                img.Draw(g, new RectangleF(0, 0, width, height));
            }
            return bmp;
        }

        // Counts the pixels close to a colour (the trial overlay is light grey, so it is not counted).
        internal static int Count(Bitmap bmp, Func<Color, bool> match)
        {
            int n = 0;
            for (int y = 0; y < bmp.Height; y++)
                for (int x = 0; x < bmp.Width; x++)
                    if (match(bmp.GetPixel(x, y)))
                        n++;
            return n;
        }

        /// <summary>
        /// The thresholds allow for antialiased edges and leave out the light grey of the trial
        /// overlay.
        /// </summary>
        internal static bool Red(Color c) { return c.R > 180 && c.G < 90 && c.B < 90; }
        internal static bool Blue(Color c) { return c.B > 180 && c.R < 90 && c.G < 90; }
        internal static bool Green(Color c) { return c.G > 150 && c.R < 90 && c.B < 90; }

        [Fact]
        public void RasterFileOpensDrawsAndSaves()
        {
            string png = TempFile("in.png");
            using (Bitmap src = new Bitmap(40, 20))
            {
                using (Graphics g = Graphics.FromImage(src))
                {
                    g.Clear(Color.Red);
                    // The source is red on the left half and blue on the right, 20 by 20 pixels
                    // each. Drawn at 400 by 200, each half fills 200 by 200 pixels.
                    g.FillRectangle(Brushes.Blue, 20, 0, 20, 20);
                }
                src.Save(png, ImageFormat.Png);
            }

            CADImage img = CADImage.CreateImageByExtension(png);
            Assert.IsType<CADRasterImage>(img);
            img.LoadFromFile(png);
            using (Bitmap bmp = Render(img, 400, 200))
            {
                Rectangle left = new Rectangle(0, 0, 200, 200), right = new Rectangle(200, 0, 200, 200);
                // A half holds 40000 pixels, so 2000 only asks for a clear share of the colour.
                // The blue limit on the left allows for the blurred border.
                Assert.True(Count(bmp.Clone(left, bmp.PixelFormat), Red) > 2000);
                Assert.True(Count(bmp.Clone(right, bmp.PixelFormat), Blue) > 2000);
                Assert.True(Count(bmp.Clone(left, bmp.PixelFormat), Blue) < 200);
            }

            string outPng = TempFile("out.png");
            img.SaveToFile(outPng, ImageFormat.Png, img.Extents);
            using (Bitmap saved = new Bitmap(outPng))
            {
                Assert.True(Count(saved, Red) > 0);
                Assert.True(Count(saved, Blue) > 0);
            }

            // Saved over a longer file, only the new image is left.
            File.WriteAllBytes(outPng, new byte[1 << 20]);
            img.SaveToFile(outPng, ImageFormat.Png, img.Extents, new Rectangle(0, 0, 100, 100));
            Assert.True(new FileInfo(outPng).Length < 1 << 20);

            string emf = TempFile("out.emf");
            img.ExportToMetafile(emf, img.Extents);
            Assert.True(File.Exists(emf));
        }

        [Fact]
        public void CursorFileOpens()
        {
            // A 32x32 one-bit cursor: header, one entry, bitmap header (height doubled for the mask),
            // two palette colours, XOR rows, AND rows.
            string cur = TempFile("arrow.cur");
            using (BinaryWriter w = new BinaryWriter(File.Create(cur)))
            {
                // The ICONDIR: reserved 0, type 2 for a cursor, one entry.
                w.Write((short)0); w.Write((short)2); w.Write((short)1);
                // The entry: 32 by 32 pixels, 2 colours, reserved byte.
                w.Write((byte)32); w.Write((byte)32); w.Write((byte)2); w.Write((byte)0);
                // Hotspot (0, 0). Data size 304 = 40 header + 8 palette + 256 rows. Offset 22 = 6
                // bytes of header + 16 bytes of entry.
                w.Write((short)0); w.Write((short)0); w.Write(40 + 8 + 256); w.Write(22);
                // The BITMAPINFOHEADER: size 40, width 32, height 64 (image and mask), one plane,
                // one bit per pixel.
                w.Write(40); w.Write(32); w.Write(64); w.Write((short)1); w.Write((short)1);
                // No compression, 256 bytes of image data, no resolution, two colours used.
                w.Write(0); w.Write(256); w.Write(0); w.Write(0); w.Write(2); w.Write(0);
                w.Write(0); w.Write(0x00FFFFFF);
                // Each one-bit row of 32 pixels takes 4 bytes, so 32 rows take 128 bytes for the
                // image and 128 for the mask.
                for (int i = 0; i < 128; i++) w.Write((byte)0xAA);
                w.Write(new byte[128]);
            }
            CADImage img = CADImage.CreateImageByExtension(cur);
            img.LoadFromFile(cur);
            CADImageEnt ent = Assert.IsType<CADImageEnt>(Assert.Single(img.CurrentLayout.Entities));
            Assert.Equal(32, ent.Picture.Width);
        }

        internal static CADImage NewDrawing()
        {
            CADImage img = new CADImage();
            img.InitialNewImage();
            return img;
        }

        internal static void Add(CADImage img, CADEntity ent)
        {
            // Every entity added by the tests goes through the same three steps.
            img.Converter.Loads(ent);
            img.CurrentLayout.AddEntity(ent);
            img.Converter.OnCreate(ent);
        }

        internal static CADLayer Layer(CADImage img, string name, Color color)
        {
            CADLayer layer = img.Converter.LayerByName(name);
            layer.Color = color;
            return layer;
        }

        [Fact]
        public void DrawingMadeByLibraryCallsDrawsVisibleLayersInTheirColours()
        {
            CADImage img = NewDrawing();
            CADLayer red = Layer(img, "Red", Color.Red);
            CADLayer blue = Layer(img, "Blue", Color.Blue);
            CADLayer hidden = Layer(img, "Hidden", Color.Lime);
            // Both unseen layers use lime, which Green matches, so any pixel drawn from them would
            // show up.
            CADLayer frozen = Layer(img, "Frozen", Color.Lime);

            CADLine line = new CADLine();
            line.Point = new DPoint(0, 0, 0);
            line.Point1 = new DPoint(100, 0, 0);
            line.Layer = red;
            // With clByLayer the line is drawn in the colour of its layer.
            line.Color = CADConst.clByLayer;
            Add(img, line);

            CADCircle circle = new CADCircle();
            circle.Point = new DPoint(50, 50, 0);
            circle.Radius = 30;
            circle.Layer = blue;
            circle.Color = CADConst.clByLayer;
            Add(img, circle);

            CADLine hiddenLine = new CADLine();
            hiddenLine.Point = new DPoint(0, 100, 0);
            hiddenLine.Point1 = new DPoint(100, 100, 0);
            hiddenLine.Layer = hidden;
            hiddenLine.Color = CADConst.clByLayer;
            Add(img, hiddenLine);

            CADLine frozenLine = new CADLine();
            frozenLine.Point = new DPoint(0, 90, 0);
            frozenLine.Point1 = new DPoint(100, 90, 0);
            frozenLine.Layer = frozen;
            frozenLine.Color = CADConst.clByLayer;
            Add(img, frozenLine);

            // The layers are hidden and frozen before GetExtents, so the bounds are worked out
            // without those lines.
            hidden.Visible = false;
            frozen.Frozen = true;
            img.GetExtents();
            // The hidden and frozen lines (at y 100 and 90) are not in the bounds: the circle's top is.
            DRect box = img.PureExtents;
            Assert.Equal(0, box.left, 6);
            Assert.Equal(100, box.right, 6);
            Assert.Equal(0, box.bottom, 6);
            // The circle's top is 50 + 30 = 80. The range allows for the circle being drawn as
            // segments.
            Assert.InRange(box.top, 79.9, 80.0);

            using (Bitmap bmp = Render(img, 300, 300))
            {
                Assert.True(Count(bmp, Red) > 50);
                Assert.True(Count(bmp, Blue) > 50);
                // No green pixel means neither the hidden nor the frozen line was drawn.
                Assert.Equal(0, Count(bmp, Green));
            }

            string png = TempFile("drawing.png");
            img.SaveToFile(png, ImageFormat.Png, img.Extents);
            using (Bitmap saved = new Bitmap(png))
                Assert.True(Count(saved, Red) > 0);
        }

        [Fact]
        public void MergeInsertsTheOtherDrawingAtItsPositionScaleAndRotation()
        {
            CADImage target = NewDrawing();
            CADImage other = NewDrawing();
            CADLine line = new CADLine();
            line.Point = new DPoint(0, 0, 0);
            line.Point1 = new DPoint(10, 0, 0);
            Add(other, line);
            other.GetExtents();

            // The other drawing is inserted at (200, 50), scaled by 2 and turned by 90 degrees.
            CADInsert insert = target.AddScaledDXFEx(other, "part.dxf", new DPoint(200, 50, 0), new DPoint(2, 2, 2), 90);
            Assert.NotNull(insert);
            Assert.Equal(200, insert.Point.X, 6);
            Assert.Equal(50, insert.Point.Y, 6);
            Assert.Equal(2, insert.Scale.X, 6);
            Assert.Equal(90, insert.Angle, 6);
            // The block is named after the file name without its extension.
            Assert.Equal("part", insert.Block.Name);
            CADXRef xref = Assert.IsType<CADXRef>(insert.Block.Entities[0]);
            Assert.Same(other, xref.CADImage);
            // Turned by 90 degrees and doubled, the line runs from (200,50) up to (200,70).
            target.GetExtents();
            Assert.Equal(70, target.PureExtents.top, 3);
            // The turned line stands upright at x 200, so the right edge is 200 as well.
            Assert.Equal(200, target.PureExtents.right, 3);
        }

        [Fact]
        public void SettingsSaveAsKeyValueLinesAndLoadBack()
        {
            string file = TempFile("Settings.txt");
            SaveSettings settings = new SaveSettings(file);
            SortedList options = new SortedList();
            options.Add("BackgroundColor", "Black");
            options.Add("ShowEntity", "True");
            settings.SaveOptions(options);

            string[] lines = File.ReadAllLines(file);
            // Each option is written as its own key=value line.
            Assert.Contains("BackgroundColor=Black", lines);
            SortedList loaded = new SaveSettings(file).LoadOptions();
            Assert.Equal("Black", loaded["BackgroundColor"]);
            Assert.Equal("True", loaded["ShowEntity"]);
        }
    }
}
