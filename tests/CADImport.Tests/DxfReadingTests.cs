using System;
using System.Drawing;
using System.IO;
using System.Linq;
using CADImport;
using Xunit;

namespace CADImport.Tests
{
    // DXF reading: Data/drawing.dxf (R2000, made with ezdxf) holds three layers (Walls red, Doors
    // blue, Frozen frozen), a block DOOR with an attribute definition inserted twice, text, mtext, a
    // dimension, a hatch, a bulged lwpolyline, a spline and a paper-space layout; Data/binary.dxf is
    // a binary DXF with a line and a circle; Data/image.dxf (R2000, ezdxf) an IMAGE of 64 by 32
    // units at (200,-80) whose IMAGEDEF names pic.png, beside the drawing; Data/thick.dxf (R12,
    // ezdxf) a red DASHDOT circle and a blue arc, both 10 thick.
    public class DxfReadingTests
    {
        static string Data(string name)
        {
            // Data files are looked up beside the test assembly, so they must be copied into a
            // Data folder in the build output.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }

        static CADImage Load(string path)
        {
            // The reader is picked by the file's extension, and nothing is read until LoadFromFile
            // is called.
            CADImage img = CADImage.CreateImageByExtension(path);
            img.LoadFromFile(path);
            return img;
        }

        static CADLayer LayerNamed(CADImage img, string name)
        {
            // Single fails the test if the layer is missing or if two layers share the name.
            return img.Converter.Layers.Cast<CADLayer>().Single(l => l.Name == name);
        }

        [Fact]
        public void DrawingLoadsLayersBlocksLayoutsAndEntities()
        {
            CADImage img = Load(Data("drawing.dxf"));

            Assert.Equal(Color.Red.ToArgb(), LayerNamed(img, "Walls").Color.ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), LayerNamed(img, "Doors").Color.ToArgb());
            Assert.True(LayerNamed(img, "Frozen").Frozen);
            Assert.False(LayerNamed(img, "Walls").Frozen);

            // Two layouts: one of them is the paper-space Layout1 checked below.
            Assert.Equal(2, img.LayoutsCount);
            Assert.Contains("Layout1", Enumerable.Range(0, img.LayoutsCount).Select(i => img.GetLayoutName(i)));

            CADEntity[] ents = img.CurrentLayout.Entities.Cast<CADEntity>().ToArray();
            CADLine wall = ents.OfType<CADLine>().Single(l => l.Layer.Name == "Walls");
            Assert.Equal(0, wall.Point.X, 6);
            Assert.Equal(100, wall.Point1.X, 6);
            // Arcs are CADCircles too, so they are left out to keep only the full circle.
            CADCircle circle = ents.OfType<CADCircle>().Single(c => !(c is CADArc));
            Assert.Equal(10, circle.Radius, 6);
            Assert.Equal(50, circle.Point.X, 6);
            // Attributes and attribute definitions are also CADText, so they are left out to leave
            // only the plain "Hello" text.
            Assert.Equal("Hello", ents.OfType<CADText>().Single(t => !(t is CADAttrib) && !(t is CADAttdef)).Text);
            Assert.Single(ents.OfType<CADMText>());
            Assert.Single(ents.OfType<CADDimension>());
            Assert.Single(ents.OfType<CADHatch>());
            Assert.Single(ents.OfType<CADSpline>());
            Assert.Single(ents.OfType<CADLWPolyLine>());

            // The exact type match leaves out anything derived from CADInsert, so only the two
            // DOOR insertions count.
            CADInsert[] doors = ents.OfType<CADInsert>().Where(i => i.GetType() == typeof(CADInsert)).ToArray();
            Assert.Equal(2, doors.Length);
            Assert.All(doors, d => Assert.Equal("DOOR", d.Block.Name));
            // The values are sorted because the order of the inserts in the layout is not part of
            // the check.
            Assert.Equal(new[] { "D20", "D60" },
                doors.Select(d => d.Attribs.Cast<CADAttrib>().Single(a => a.Tag == "TAG").Value).OrderBy(v => v).ToArray());
            // The attribute definition stays in the block, while each insert carries its own TAG
            // value.
            Assert.Contains(img.Converter.BlockByName("DOOR").Entities.Cast<CADEntity>(), e => e is CADAttdef);
        }

        [Fact]
        public void DrawingPutsInkWhereTheEntitiesAreAndNoneForTheFrozenLayer()
        {
            CADImage img = Load(Data("drawing.dxf"));
            using (Bitmap bmp = CoreTests.Render(img, 400, 400))
            {
                Assert.True(CoreTests.Count(bmp, CoreTests.Red) > 50);  // the wall line
                Assert.True(CoreTests.Count(bmp, CoreTests.Blue) > 50); // circle and doors
                // The frozen layer's line must not be drawn at all, so even one green pixel fails
                // the test.
                Assert.Equal(0, CoreTests.Count(bmp, CoreTests.Green)); // the frozen line
            }
        }

        [Fact]
        public void BinaryDxfLoadsThroughTheBinaryReader()
        {
            CADImage img = Load(Data("binary.dxf"));
            CADEntity[] ents = img.CurrentLayout.Entities.Cast<CADEntity>().ToArray();
            CADLine line = Assert.Single(ents.OfType<CADLine>());
            Assert.Equal(10, line.Point1.Y, 6);
            Assert.Equal(2, Assert.Single(ents.OfType<CADCircle>()).Radius, 6);
        }

        [Fact]
        public void ImageLoadsThePictureItsDefinitionNamesAndDrawsIt()
        {
            // The DXF is copied to a temp folder so the picture can be written beside it without
            // touching Data.
            string path = CoreTests.TempFile("image.dxf");
            File.Copy(Data("image.dxf"), path);
            using (Bitmap pic = new Bitmap(64, 32))
            {
                using (Graphics g = Graphics.FromImage(pic))
                    g.Clear(Color.Red);
                // The IMAGEDEF names pic.png with no folder, so the picture must sit next to the
                // DXF and exist before Load.
                pic.Save(Path.Combine(Path.GetDirectoryName(path), "pic.png"));
            }
            CADImage img = Load(path);
            CADImageEnt image = Assert.Single(img.CurrentLayout.Entities.Cast<CADEntity>().OfType<CADImageEnt>());
            Assert.Equal(new Size(64, 32), image.Picture.Size);
            using (Bitmap bmp = CoreTests.Render(img, 200, 100))
                Assert.True(CoreTests.Count(bmp, CoreTests.Red) > 10000);
        }

        [Fact]
        public void ThickCircleAndArcDrawSeenFromTheTop()
        {
            CADImage img = Load(Data("thick.dxf"));
            using (Bitmap bmp = CoreTests.Render(img, 400, 200))
            {
                // The DASHDOT circle, about 520 pixels round, with gaps; the arc, solid.
                int dashed = CoreTests.Count(bmp, CoreTests.Red);
                // A solid circle would give about 520 red pixels. Under 450 shows that the gaps
                // are drawn, and over 200 shows that the dashes are.
                Assert.InRange(dashed, 200, 450);
                Assert.True(CoreTests.Count(bmp, CoreTests.Blue) > 100);
            }
        }

        // An R12 file names its code page in the header: "ISO8859-1" is code page 28591, so the
        // text's byte E9 reads as "\u00e9".
        [Fact]
        public void IsoCodePageOfAnR12HeaderDecodesTheText()
        {
            string path = CoreTests.TempFile("latin1.dxf");
            File.WriteAllText(path, string.Join("\r\n", new[] {
                "0", "SECTION", "2", "HEADER", "9", "$ACADVER", "1", "AC1009", "9", "$DWGCODEPAGE", "3", "ISO8859-1",
                "0", "ENDSEC", "0", "SECTION", "2", "ENTITIES",
                "0", "TEXT", "8", "0", "10", "0", "20", "0", "30", "0", "40", "2.5", "1", "caf\u00e9",
                "0", "ENDSEC", "0", "EOF", "" }), System.Text.Encoding.GetEncoding(28591));
            CADImage img = Load(path);
            // The text is looked up through the converter's own entity list rather than the
            // layout.
            Assert.Equal("caf\u00e9", img.Converter.Entities.Cast<CADEntity>().OfType<CADText>().Single().Text);
        }

        [Fact]
        public void MissingOrBrokenFileIsRefusedQuietly()
        {
            string broken = CoreTests.TempFile("broken.dxf");
            File.WriteAllText(broken, "this is\nnot a\ndrawing\n");
            foreach (string path in new[] { broken, CoreTests.TempFile("missing.dxf") })
            {
                CADImage img = CADImage.CreateImageByExtension(path);
                img.LoadFromFile(path);
                // Both files must load without throwing, leaving either no layout or an empty one.
                Assert.True(img.CurrentLayout == null || img.CurrentLayout.Entities.Count == 0);
            }
        }
    }
}
