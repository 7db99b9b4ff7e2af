using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;

namespace ExportContracts
{
    /// <summary>
    /// Builds a PDF document page by page. Each page is a content stream of path, clip and text
    /// operators given in page units (one unit is the page's unit size in PDF points, with Y
    /// upward). Close writes the whole file into the output stream: the PdfTemplate header with
    /// the catalog (object 1) and the page tree (object 2), the info dictionary (3), the text font
    /// (4), every page and its content (5 and 6, 7 and 8, ...), the raster images after the
    /// pages, the cross-reference table and the PdfTemplate trailer.
    /// </summary>
    internal class PdfDocumentWriter
    {
        private class PdfPage
        {
            public double Width;
            public double Height;
            public string Content;
            public List<int> Images = new List<int>();
        }

        /// <summary>
        /// A raster image as 8-bit RGB rows from the top, Flate compressed.
        /// </summary>
        private class PdfImage
        {
            public int Width;
            public int Height;
            public byte[] Data;
            public string Mask;
        }

        private const int CatalogObject = 1;
        private const int InfoObject = 3;
        private const int FontObject = 4;
        private const int FirstPageObject = 5;
        /// <summary>
        /// A4 in points, for a document that ends without any page.
        /// </summary>
        private const double EmptyPageWidth = 595.28;
        private const double EmptyPageHeight = 841.89;

        private Stream output;
        private List<PdfPage> pages = new List<PdfPage>();
        private PdfPage page;
        private StringBuilder content;
        private string numberFormat = "0.##";
        private Color strokeColor;
        private Color fillColor;
        private double lineWidth;
        private long position;
        private int stateDepth;
        private Dictionary<int, long> offsets = new Dictionary<int, long>();
        private List<PdfImage> images = new List<PdfImage>();
        private List<Image> imageSources = new List<Image>();

        public PdfDocumentWriter(Stream output)
        {
            this.output = output;
        }

        public int PageCount
        {
            get { return pages.Count; }
        }

        /// <summary>
        /// Starts a page of the given size in points. unit is the size of one page unit in
        /// points (0.05 makes 20 units a point); decimals is the number of decimal places kept
        /// in the coordinates. Lines get round caps and joins, so a zero-length line shows a dot.
        /// </summary>
        public void BeginPage(double width, double height, double unit, int decimals)
        {
            if (page != null)
            {
                EndPage();
            }
            numberFormat = decimals > 0 ? "0." + new string('#', decimals) : "0";
            page = new PdfPage();
            page.Width = width;
            page.Height = height;
            content = new StringBuilder();
            strokeColor = Color.Empty;
            fillColor = Color.Empty;
            lineWidth = -1;
            stateDepth = 0;
            content.Append("q\n");
            content.Append(unit.ToString("0.##########", CultureInfo.InvariantCulture));
            content.Append(" 0 0 ");
            content.Append(unit.ToString("0.##########", CultureInfo.InvariantCulture));
            content.Append(" 0 0 cm\n1 J 1 j\n");
        }

        public void EndPage()
        {
            if (page == null)
            {
                return;
            }
            // Clips still open end with the page.
            while (stateDepth > 0)
            {
                RestoreState();
            }
            content.Append("Q\n");
            page.Content = content.ToString();
            pages.Add(page);
            page = null;
            content = null;
        }

        /// <summary>
        /// Limits everything drawn later on the page to the rectangle (x, y is its lower left
        /// corner). Successive clips intersect.
        /// </summary>
        public void ClipRectangle(double x, double y, double width, double height)
        {
            if (content == null)
            {
                return;
            }
            AppendNumbers(x, y, width, height);
            content.Append("re W n\n");
        }

        /// <summary>
        /// Saves the graphics state (q), so that a clip set after it ends with RestoreState.
        /// </summary>
        public void SaveState()
        {
            if (content == null)
            {
                return;
            }
            content.Append("q\n");
            stateDepth++;
        }

        /// <summary>
        /// Restores the graphics state saved last (Q): the clip, colours and line width set
        /// since then are dropped.
        /// </summary>
        public void RestoreState()
        {
            if (content == null || stateDepth == 0)
            {
                return;
            }
            content.Append("Q\n");
            stateDepth--;
            strokeColor = Color.Empty;
            fillColor = Color.Empty;
            lineWidth = -1;
        }

        /// <summary>
        /// Limits everything drawn later to the inside of the path built since the last paint
        /// (even-odd rule) and ends the path without painting it.
        /// </summary>
        public void ClipPath()
        {
            if (content != null)
            {
                content.Append("W* n\n");
            }
        }

        public void SetStrokeColor(Color color)
        {
            if (content == null || color.ToArgb() == strokeColor.ToArgb() && !strokeColor.IsEmpty)
            {
                return;
            }
            strokeColor = color;
            AppendColor(color);
            content.Append("RG\n");
        }

        public void SetFillColor(Color color)
        {
            if (content == null || color.ToArgb() == fillColor.ToArgb() && !fillColor.IsEmpty)
            {
                return;
            }
            fillColor = color;
            AppendColor(color);
            content.Append("rg\n");
        }

        /// <summary>
        /// Line width in page units; 0 is the thinnest line the device can show.
        /// </summary>
        public void SetLineWidth(double width)
        {
            if (content == null || width == lineWidth)
            {
                return;
            }
            lineWidth = width;
            AppendNumbers(Math.Max(width, 0));
            content.Append("w\n");
        }

        public void MoveTo(double x, double y)
        {
            if (content == null)
            {
                return;
            }
            AppendNumbers(x, y);
            content.Append("m\n");
        }

        public void LineTo(double x, double y)
        {
            if (content == null)
            {
                return;
            }
            AppendNumbers(x, y);
            content.Append("l\n");
        }

        public void ClosePath()
        {
            if (content != null)
            {
                content.Append("h\n");
            }
        }

        public void Stroke()
        {
            if (content != null)
            {
                content.Append("S\n");
            }
        }

        /// <summary>
        /// Fills the path built since the last paint with the even-odd rule, so inner figures
        /// (the holes of letters, islands of hatches) stay open.
        /// </summary>
        public void FillEvenOdd()
        {
            if (content != null)
            {
                content.Append("f*\n");
            }
        }

        /// <summary>
        /// Writes a line of text in the Helvetica font of the document: x, y is the start of the
        /// base line, size the font size in page units, angle the direction in degrees counter
        /// clockwise.
        /// </summary>
        public void Text(string text, double x, double y, double size, double angle, Color color)
        {
            if (content == null || string.IsNullOrEmpty(text))
            {
                return;
            }
            SetFillColor(color);
            content.Append("BT\n/F1 ");
            AppendNumbers(size);
            content.Append("Tf\n");
            double rad = angle * Math.PI / 180.0;
            double cos = Math.Cos(rad);
            double sin = Math.Sin(rad);
            content.Append(cos.ToString("0.######", CultureInfo.InvariantCulture)).Append(' ');
            content.Append(sin.ToString("0.######", CultureInfo.InvariantCulture)).Append(' ');
            content.Append((-sin).ToString("0.######", CultureInfo.InvariantCulture)).Append(' ');
            content.Append(cos.ToString("0.######", CultureInfo.InvariantCulture)).Append(' ');
            AppendNumbers(x, y);
            content.Append("Tm\n(");
            content.Append(EscapeText(text));
            content.Append(") Tj\nET\n");
        }

        /// <summary>
        /// Draws a raster image into the parallelogram given by its lower left, lower right and
        /// upper left corners. A transparent image leaves the pixels of transparentColor out.
        /// The same image drawn again is stored once.
        /// </summary>
        public void DrawImage(Image image, double lowerLeftX, double lowerLeftY, double lowerRightX, double lowerRightY,
            double upperLeftX, double upperLeftY, bool transparent, Color transparentColor)
        {
            if (content == null || image == null || image.Width <= 0 || image.Height <= 0)
            {
                return;
            }
            string mask = string.Empty;
            if (transparent)
            {
                mask = string.Format(CultureInfo.InvariantCulture, " /Mask [{0} {0} {1} {1} {2} {2}]", transparentColor.R, transparentColor.G, transparentColor.B);
            }
            int index = 0;
            while (index < images.Count && (imageSources[index] != image || images[index].Mask != mask))
            {
                index++;
            }
            if (index == images.Count)
            {
                images.Add(CreateImage(image, mask));
                imageSources.Add(image);
            }
            if (!page.Images.Contains(index))
            {
                page.Images.Add(index);
            }
            // The image fills the unit square, which the matrix maps onto the corners.
            content.Append("q\n");
            AppendNumbers(lowerRightX - lowerLeftX, lowerRightY - lowerLeftY, upperLeftX - lowerLeftX, upperLeftY - lowerLeftY, lowerLeftX, lowerLeftY);
            content.Append("cm\n/Im").Append(index.ToString(CultureInfo.InvariantCulture)).Append(" Do\nQ\n");
        }

        /// <summary>
        /// Writes the document into the output stream. A document without pages gets one empty
        /// A4 page, as a page tree must hold at least one page.
        /// </summary>
        public void Close()
        {
            if (output == null)
            {
                return;
            }
            EndPage();
            if (pages.Count == 0)
            {
                BeginPage(EmptyPageWidth, EmptyPageHeight, 1, 0);
                EndPage();
            }
            int firstImageObject = FirstPageObject + pages.Count * 2;
            int objectCount = firstImageObject + images.Count - 1;
            // The header ends with the /Kids key of the page tree (object 2).
            for (int i = 0; i < PdfTemplate.HeaderLines.Length; i++)
            {
                WriteLine(PdfTemplate.HeaderLines[i]);
            }
            StringBuilder kids = new StringBuilder("[");
            for (int i = 0; i < pages.Count; i++)
            {
                if (i > 0)
                {
                    kids.Append(' ');
                }
                kids.Append(FirstPageObject + i * 2).Append(" 0 R");
            }
            kids.Append(']');
            WriteLine(kids.ToString());
            WriteLine("/Count " + pages.Count.ToString(CultureInfo.InvariantCulture));
            WriteLine(">>");
            WriteLine("endobj");
            WriteLine(InfoObject + " 0 obj");
            WriteLine("<< /Producer (CADImport) /CreationDate (D:" + DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + ") >>");
            WriteLine("endobj");
            WriteLine(FontObject + " 0 obj");
            WriteLine("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            WriteLine("endobj");
            for (int i = 0; i < pages.Count; i++)
            {
                PdfPage item = pages[i];
                int pageObject = FirstPageObject + i * 2;
                WriteLine(pageObject + " 0 obj");
                WriteLine("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 "
                    + item.Width.ToString("0.##", CultureInfo.InvariantCulture) + " "
                    + item.Height.ToString("0.##", CultureInfo.InvariantCulture) + "]");
                StringBuilder resources = new StringBuilder("/Resources << /Font << /F1 " + FontObject + " 0 R >>");
                if (item.Images.Count > 0)
                {
                    resources.Append(" /XObject <<");
                    foreach (int index in item.Images)
                    {
                        resources.Append(" /Im").Append(index).Append(' ').Append(firstImageObject + index).Append(" 0 R");
                    }
                    resources.Append(" >>");
                }
                resources.Append(" >>");
                WriteLine(resources.ToString());
                WriteLine("/Contents " + (pageObject + 1) + " 0 R >>");
                WriteLine("endobj");
                WriteLine((pageObject + 1) + " 0 obj");
                // The content holds only ASCII, so its length in characters is its length in bytes.
                WriteLine("<< /Length " + item.Content.Length.ToString(CultureInfo.InvariantCulture) + " >>");
                WriteLine("stream");
                Write(item.Content);
                WriteLine(string.Empty);
                WriteLine("endstream");
                WriteLine("endobj");
            }
            for (int i = 0; i < images.Count; i++)
            {
                PdfImage image = images[i];
                WriteLine((firstImageObject + i) + " 0 obj");
                WriteLine("<< /Type /XObject /Subtype /Image /Width " + image.Width.ToString(CultureInfo.InvariantCulture)
                    + " /Height " + image.Height.ToString(CultureInfo.InvariantCulture)
                    + " /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /FlateDecode"
                    + image.Mask + " /Length " + image.Data.Length.ToString(CultureInfo.InvariantCulture) + " >>");
                WriteLine("stream");
                output.Write(image.Data, 0, image.Data.Length);
                position += image.Data.Length;
                WriteLine(string.Empty);
                WriteLine("endstream");
                WriteLine("endobj");
            }
            long xref = position;
            WriteLine("xref");
            WriteLine("0 " + (objectCount + 1).ToString(CultureInfo.InvariantCulture));
            // Every entry is 20 bytes long, end of line included.
            WriteLine("0000000000 65535 f ");
            for (int i = 1; i <= objectCount; i++)
            {
                long offset;
                offsets.TryGetValue(i, out offset);
                WriteLine(offset.ToString("D10", CultureInfo.InvariantCulture) + " 00000 n ");
            }
            // The template leaves line 1 for the start of the trailer dictionary with its /Size
            // and line 6 for the offset of the cross-reference table.
            for (int i = 0; i < PdfTemplate.TrailerLines.Length; i++)
            {
                string line = PdfTemplate.TrailerLines[i];
                if (i == 1)
                {
                    line = "<< /Size " + (objectCount + 1).ToString(CultureInfo.InvariantCulture);
                }
                else if (i == 6)
                {
                    line = xref.ToString(CultureInfo.InvariantCulture);
                }
                WriteLine(line);
            }
            output.Flush();
            output = null;
        }

        /// <summary>
        /// Writes a line; a line that opens an object ("5 0 obj") records the object's offset
        /// for the cross-reference table.
        /// </summary>
        private void WriteLine(string line)
        {
            if (line.EndsWith(" 0 obj"))
            {
                int number;
                if (int.TryParse(line.Substring(0, line.Length - 6), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                {
                    offsets[number] = position;
                }
            }
            Write(line);
            Write("\n");
        }

        private void Write(string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            output.Write(bytes, 0, bytes.Length);
            position += bytes.Length;
        }

        /// <summary>
        /// Takes the pixels of the image as RGB on a white ground, so transparent pixels come out
        /// white. mask is the colour key entry that leaves out the transparent colour, or empty.
        /// </summary>
        private static PdfImage CreateImage(Image image, string mask)
        {
            PdfImage result = new PdfImage();
            result.Width = image.Width;
            result.Height = image.Height;
            byte[] rgb = new byte[result.Width * result.Height * 3];
            using (Bitmap bitmap = new Bitmap(result.Width, result.Height, PixelFormat.Format24bppRgb))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                    graphics.DrawImage(image, 0, 0, result.Width, result.Height);
                }
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, result.Width, result.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                try
                {
                    byte[] row = new byte[Math.Abs(data.Stride)];
                    for (int y = 0; y < result.Height; y++)
                    {
                        Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), row, 0, row.Length);
                        // Rows of the bitmap hold blue, green, red.
                        for (int x = 0; x < result.Width; x++)
                        {
                            int target = (y * result.Width + x) * 3;
                            rgb[target] = row[x * 3 + 2];
                            rgb[target + 1] = row[x * 3 + 1];
                            rgb[target + 2] = row[x * 3];
                        }
                    }
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }
            }
            result.Data = Compress(rgb);
            result.Mask = mask;
            return result;
        }

        /// <summary>
        /// Flate (zlib) data: the two header bytes, the deflated bytes and the Adler-32 sum.
        /// </summary>
        private static byte[] Compress(byte[] data)
        {
            MemoryStream stream = new MemoryStream();
            stream.WriteByte(0x78);
            stream.WriteByte(0x9C);
            using (DeflateStream deflate = new DeflateStream(stream, CompressionMode.Compress, true))
            {
                deflate.Write(data, 0, data.Length);
            }
            uint a = 1;
            uint b = 0;
            for (int i = 0; i < data.Length; i++)
            {
                a = (a + data[i]) % 65521;
                b = (b + a) % 65521;
            }
            stream.WriteByte((byte)(b >> 8));
            stream.WriteByte((byte)b);
            stream.WriteByte((byte)(a >> 8));
            stream.WriteByte((byte)a);
            return stream.ToArray();
        }

        private void AppendNumbers(params double[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                string number = values[i].ToString(numberFormat, CultureInfo.InvariantCulture);
                if (number == "-0")
                {
                    number = "0";
                }
                content.Append(number);
                content.Append(' ');
            }
        }

        private void AppendColor(Color color)
        {
            content.Append((color.R / 255.0).ToString("0.###", CultureInfo.InvariantCulture)).Append(' ');
            content.Append((color.G / 255.0).ToString("0.###", CultureInfo.InvariantCulture)).Append(' ');
            content.Append((color.B / 255.0).ToString("0.###", CultureInfo.InvariantCulture)).Append(' ');
        }

        /// <summary>
        /// A PDF string body: backslash and parentheses are escaped; characters outside printable
        /// ASCII up to 255 become octal codes of the WinAnsi font encoding, others a question mark.
        /// </summary>
        private static string EscapeText(string text)
        {
            StringBuilder builder = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c == '\\' || c == '(' || c == ')')
                {
                    builder.Append('\\').Append(c);
                }
                else if (c >= 32 && c < 127)
                {
                    builder.Append(c);
                }
                else if (c < 256)
                {
                    builder.Append('\\').Append(Convert.ToString(c, 8).PadLeft(3, '0'));
                }
                else
                {
                    builder.Append('?');
                }
            }
            return builder.ToString();
        }
    }
}
