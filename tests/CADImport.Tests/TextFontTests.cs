using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using CADImport;
using Xunit;

namespace CADImport.Tests
{
    // Text drawn with SHX and TrueType fonts. Each test writes a tiny SHX font byte by byte, in the
    // layout SHXFont reads for its signature (shapes 1.0, unifont or bigfont): 'A' is a bar up the
    // left of its 10-unit cell, 'B' a bar along the top, 'C' a half circle open to the right. The
    // drawing holds a red diagonal from (0,0) to (100,100), which gives the picture's scale, a blue
    // TEXT "ABC" 40 high at (10,50) and a green MTEXT "ABC" 20 high with its top left at (10,40),
    // both in a style naming the font file. The
    // font settings are those of CADConst.DefaultSHXParameters, which every load copies (the viewer
    // programs set them there).
    public class TextFontTests : IDisposable
    {
        public void Dispose()
        {
            CADConst.DefaultSHXParameters.UseSHXFonts = true;
            CADConst.SHXSearchPaths = "";
        }

        static byte[] Shape(string name, params int[] spec)
        {
            List<byte> bytes = new List<byte>(Encoding.ASCII.GetBytes(name));
            bytes.Add(0);
            foreach (int b in spec)
                bytes.Add((byte)b);
            return bytes.ToArray();
        }

        static byte[] Font(string kind)
        {
            // The font's own entry: name, 10 units above the baseline, 2 below, modes (unifont:
            // also encoding and type), end.
            byte[] info = kind == "unifont" ? Shape("tiny", 10, 2, 0, 0, 0, 0) : Shape("tiny", 10, 2, 0, 0);
            ushort[] codes = { 65, 66, 67 };
            byte[][] shapes =
            {
                Shape("A", 1, 0xA4, 2, 8, 10, 0xF6, 0),          // pen down, 10 up; pen up, move (10,-10)
                Shape("B", 2, 0xA4, 1, 0x80, 2, 8, 2, 0xF6, 0),  // pen up 10 up; pen down 8 right; pen up, move (2,-10)
                Shape("C", 2, 8, 5, 10, 1, 12, 0, 0xF6, 127, 2, 8, 5, 0, 0), // from (5,10) a half circle (bulge 1) through (0,5) to (5,0)
            };
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("AutoCAD-86 " + kind + " 1.0\r\n\x1a"));
            if (kind == "unifont")
            {
                // Shape count (4 bytes), the font entry, then number, length and bytes of each shape.
                w.Write(codes.Length + 1);
                w.Write((ushort)info.Length);
                w.Write(info);
                for (int i = 0; i < codes.Length; i++)
                {
                    w.Write(codes[i]);
                    w.Write((ushort)shapes[i].Length);
                    w.Write(shapes[i]);
                }
                return ms.ToArray();
            }
            if (kind == "bigfont")
            {
                // Counts, no escape ranges, then an index of number, length and file offset.
                w.Write((ushort)(codes.Length + 1));
                w.Write((ushort)(codes.Length + 1));
                w.Write((ushort)0);
                int offset = (int)ms.Length + 8 * (codes.Length + 1);
                w.Write((ushort)0);
                w.Write((ushort)info.Length);
                w.Write(offset);
                offset += info.Length;
                for (int i = 0; i < codes.Length; i++)
                {
                    w.Write(codes[i]);
                    w.Write((ushort)shapes[i].Length);
                    w.Write(offset);
                    offset += shapes[i].Length;
                }
            }
            else
            {
                // First and last number, count, then an index of number and length.
                w.Write((ushort)0);
                w.Write((ushort)67);
                w.Write((ushort)(codes.Length + 1));
                w.Write((ushort)0);
                w.Write((ushort)info.Length);
                for (int i = 0; i < codes.Length; i++)
                {
                    w.Write(codes[i]);
                    w.Write((ushort)shapes[i].Length);
                }
            }
            w.Write(info);
            foreach (byte[] shape in shapes)
                w.Write(shape);
            return ms.ToArray();
        }

        static string Dxf(string font)
        {
            string[] codes =
            {
                "0", "SECTION", "2", "TABLES", "0", "TABLE", "2", "STYLE", "70", "1",
                "0", "STYLE", "2", "TINY", "70", "0", "40", "0", "41", "1", "50", "0", "71", "0", "42", "2.5", "3", font, "4", "",
                "0", "ENDTAB", "0", "ENDSEC", "0", "SECTION", "2", "ENTITIES",
                "0", "LINE", "8", "0", "62", "1", "10", "0", "20", "0", "30", "0", "11", "100", "21", "100", "31", "0",
                "0", "TEXT", "8", "0", "62", "5", "10", "10", "20", "50", "30", "0", "40", "40", "1", "ABC", "7", "TINY",
                "0", "MTEXT", "8", "0", "62", "3", "10", "10", "20", "40", "30", "0", "40", "20", "71", "1", "1", "ABC", "7", "TINY",
                "0", "ENDSEC", "0", "EOF",
            };
            return string.Join("\n", codes) + "\n";
        }

        // Loads the drawing with the style's font file named `font`, fonts searched in `dir`.
        static Bitmap Draw(string dir, string font, bool useShx)
        {
            string dxf = Path.Combine(dir, "text.dxf");
            File.WriteAllText(dxf, Dxf(font));
            CADConst.DefaultSHXParameters.UseSHXFonts = useShx;
            CADConst.SHXSearchPaths = dir;
            CADImage img = CADImage.CreateImageByExtension(dxf);
            img.LoadFromFile(dxf);
            return CoreTests.Render(img, 400, 400);
        }

        // Ink of the colour within 2 pixels of the drawing point (x, y); the red diagonal's ends
        // map the drawing's 0..100 square onto the picture.
        static bool Ink(Bitmap bmp, Rectangle frame, double x, double y, Func<Color, bool> colour)
        {
            int px = frame.Left + (int)Math.Round(x / 100 * frame.Width);
            int py = frame.Bottom - (int)Math.Round(y / 100 * frame.Height);
            for (int dy = -2; dy <= 2; dy++)
                for (int dx = -2; dx <= 2; dx++)
                    if (colour(bmp.GetPixel(px + dx, py + dy)))
                        return true;
            return false;
        }

        static Rectangle Frame(Bitmap bmp)
        {
            int left = bmp.Width, right = -1, top = bmp.Height, bottom = -1;
            for (int y = 0; y < bmp.Height; y++)
                for (int x = 0; x < bmp.Width; x++)
                    if (CoreTests.Red(bmp.GetPixel(x, y)))
                    {
                        left = Math.Min(left, x);
                        right = Math.Max(right, x);
                        top = Math.Min(top, y);
                        bottom = Math.Max(bottom, y);
                    }
            return Rectangle.FromLTRB(left, top, right, bottom);
        }

        // The tiny font's strokes and nothing more: A's bar up x = 10, B's bar along the top and the
        // leftmost point of C's arc, of the text (y 50..90, B from x 50, C from x 90) and of the
        // MText (y 20..40, B from x 30, C from x 50).
        static bool ShxStrokes(Bitmap bmp)
        {
            Rectangle frame = Frame(bmp);
            for (int k = 0; k <= 6; k++)
            {
                if (!Ink(bmp, frame, 10, 54 + 5 * k, CoreTests.Blue) || !Ink(bmp, frame, 53 + 4 * k, 90, CoreTests.Blue))
                    return false;
                if (!Ink(bmp, frame, 10, 22 + 2.5 * k, CoreTests.Green) || !Ink(bmp, frame, 31 + 2 * k, 40, CoreTests.Green))
                    return false;
            }
            if (!Ink(bmp, frame, 90, 70, CoreTests.Blue) || Ink(bmp, frame, 105, 70, CoreTests.Blue) || !Ink(bmp, frame, 50, 30, CoreTests.Green))
                return false;
            return CoreTests.Count(bmp, CoreTests.Blue) < 1000 && CoreTests.Count(bmp, CoreTests.Green) < 600;
        }

        static bool TrueTypeOutlines(Bitmap bmp)
        {
            return CoreTests.Count(bmp, CoreTests.Blue) > 3000 && CoreTests.Count(bmp, CoreTests.Green) > 700;
        }

        [Theory]
        [InlineData("shapes")]
        [InlineData("unifont")]
        [InlineData("bigfont")]
        public void ShxStyleDrawsTheShapesOfItsFont(string kind)
        {
            // The font file's name is in lower case; the font list looks names up in upper case.
            string dir = Path.GetDirectoryName(CoreTests.TempFile("x"));
            File.WriteAllBytes(Path.Combine(dir, "tiny.shx"), Font(kind));
            using (Bitmap bmp = Draw(dir, "tiny.shx", true))
                Assert.True(ShxStrokes(bmp));
        }

        [Fact]
        public void WithShxFontsOffTheTrueTypeOutlinesAreDrawn()
        {
            string dir = Path.GetDirectoryName(CoreTests.TempFile("x"));
            File.WriteAllBytes(Path.Combine(dir, "tiny.shx"), Font("shapes"));
            using (Bitmap bmp = Draw(dir, "tiny.shx", false))
            {
                Assert.True(TrueTypeOutlines(bmp));
                Assert.False(ShxStrokes(bmp));
            }
        }

        // A font not on the search path is replaced by the default SHX font (simplex.shx) when
        // that is there; with neither, or with a file SHXFont cannot read, the text is drawn with
        // TrueType outlines.
        [Theory]
        [InlineData("missing.shx", "simplex.shx", "shapes", true)]
        [InlineData("missing.shx", "other.shx", "shapes", false)]
        [InlineData("tiny.shx", "tiny.shx", "unknown", false)]
        public void FontThatCannotBeUsedFallsBack(string styleFont, string file, string kind, bool shx)
        {
            string dir = Path.GetDirectoryName(CoreTests.TempFile("x"));
            File.WriteAllBytes(Path.Combine(dir, file), Font(kind));
            using (Bitmap bmp = Draw(dir, styleFont, true))
            {
                Assert.Equal(shx, ShxStrokes(bmp));
                Assert.Equal(!shx, TrueTypeOutlines(bmp));
            }
        }
    }
}
