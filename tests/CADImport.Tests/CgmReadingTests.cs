using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using CADImport;
using CADImport.CGM;
using Xunit;

namespace CADImport.Tests
{
    // CGM reading: one picture (red polyline, blue-filled polygon, circle, circular arc, two-segment
    // poly-Bezier, rotated green text; in clear text also a three-point arc, a marker and a cell
    // array) as a binary metafile written element by element here (ISO 8632-3: a 16-bit header of
    // class, id and parameter length, then the parameters padded to an even length) and in clear
    // text (ISO 8632-4), loaded the way the viewer opens a file.
    public class CgmReadingTests
    {
        static readonly List<byte> bin = new List<byte>();

        static void El(int cls, int id, params int[] bytes)
        {
            int header = (cls << 12) | (id << 5) | bytes.Length;
            bin.Add((byte)(header >> 8));
            bin.Add((byte)header);
            bin.AddRange(bytes.Select(b => (byte)b));
            if (bytes.Length % 2 == 1)
                bin.Add(0);
        }

        // 16-bit big-endian integers (the default integer and VDC precision).
        static int[] W(params int[] values)
        {
            return values.SelectMany(v => new[] { (v >> 8) & 0xFF, v & 0xFF }).ToArray();
        }

        static int[] Str(string s)
        {
            return new[] { s.Length }.Concat(s.Select(c => (int)c)).ToArray();
        }

        static byte[] Binary()
        {
            bin.Clear();
            El(0, 1, Str("T"));                                   // BEGIN METAFILE
            El(1, 1, W(1));                                       // METAFILE VERSION 1
            El(2, 2, W(1));                                       // COLOUR SELECTION MODE direct
            El(0, 3, Str("P"));                                   // BEGIN PICTURE
            El(2, 6, W(0, 0, 100, 100));                          // VDC EXTENT
            El(0, 4);                                             // BEGIN PICTURE BODY
            El(5, 4, 255, 0, 0);                                  // LINE COLOUR red
            El(4, 1, W(10, 10, 50, 10, 50, 40));                  // POLYLINE
            El(5, 22, W(1));                                      // INTERIOR STYLE solid
            El(5, 23, 0, 0, 255);                                 // FILL COLOUR blue
            El(4, 7, W(60, 60, 90, 60, 75, 90));                  // POLYGON
            El(4, 12, W(30, 70, 10));                             // CIRCLE (at byte 72)
            El(4, 15, W(70, 20, 10, 0, 0, 10, 15));               // CIRCULAR ARC CENTRE
            El(4, 26, W(2, 10, 80, 10, 90, 20, 90, 20, 80, 30, 70, 30, 60, 20, 60)); // POLYBEZIER continuous
            El(5, 14, 0, 128, 0);                                 // TEXT COLOUR green
            El(5, 15, W(5));                                      // CHARACTER HEIGHT
            El(5, 16, W(-1, 0, 0, 1));                            // CHARACTER ORIENTATION up (-1,0)
            El(4, 4, W(5, 95, 0).Concat(Str("H")).ToArray());     // TEXT, not final
            El(4, 6, W(1).Concat(Str("i")).ToArray());            // APPEND TEXT, final
            El(0, 5);                                             // END PICTURE
            El(0, 2);                                             // END METAFILE
            return bin.ToArray();
        }

        const string ClearText =
            "BEGMF 'T';\nMFVERSION 1;\nFONTLIST \"Arial\", \"Courier\";\nBEGPIC 'P';\nVDCEXT 0 0 100 100;\nBEGPICBODY;\n" +
            "LINECOLR 255 0 0;\nLINE 10,10 50,10 50,40;\n" +
            "INTSTYLE SOLID;\nFILLCOLR 0 0 255;\nPOLYGON 60,60 90,60 75,90;\n" +
            "CIRCLE 30,70 10.5;\nARCCTR 70,20 10,0 0,10 15;\nPOLYBEZIER 2 10,80 10,90 20,90 20,80 30,70 30,60 20,60;\n" +
            "ARC3PT 60,40 80,40 70,20;\nMARKERTYPE 2;\nMARKERSIZE 3;\nMARKER 80,40;\n" +
            "CELLARRAY 60.5,5.5 70.5,15.5 70.5,5.5 1 1 8 0 0 255;\n" +
            "TEXTCOLR 0 128 0;\nCHARHEIGHT 5;\nCHARORI -1.0 0.0 0.0 1.0;\nTEXT 5,95 FINAL 'Hi';\nENDPIC;\nENDMF;\n";

        static byte[] Picture(bool binary)
        {
            return binary ? Binary() : Encoding.ASCII.GetBytes(ClearText);
        }

        static CADImage Load(byte[] content)
        {
            string path = CoreTests.TempFile("x.cgm");
            File.WriteAllBytes(path, content);
            CADImage img = CADImage.CreateImageByExtension(path);
            Assert.IsType<CGMImage>(img);
            img.LoadFromFile(path);
            return img;
        }

        static CADEntity[] Entities(CADImage img)
        {
            return img.Converter.Entities.Cast<CADEntity>().ToArray();
        }

        static double[] Xy(CADPolyLine p)
        {
            return p.Entities.Cast<CADVertex>().SelectMany(v => new[] { v.Point.X, v.Point.Y }).ToArray();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PictureLoadsIntoEntitiesAndDraws(bool binary)
        {
            CADImage img = Load(Picture(binary));
            CADEntity[] ents = Entities(img);

            CADPolyLine line = ents.OfType<CADPolyLine>().Single(p => !p.Closed);
            Assert.Equal(new double[] { 10, 10, 50, 10, 50, 40 }, Xy(line));
            Assert.Equal(Color.Red.ToArgb(), line.Color.ToArgb());
            CADPolyLine polygon = ents.OfType<CADPolyLine>().Single(p => p.Closed);
            Assert.Equal(new double[] { 60, 60, 90, 60, 75, 90 }, Xy(polygon));
            Assert.Contains(ents.OfType<CADCurvePolygon>(), f => f.Color.ToArgb() == Color.Blue.ToArgb());

            CADCircle circle = ents.OfType<CADCircle>().Single(c => c.Radius == (binary ? 10 : 10.5));
            Assert.Equal(new[] { 30.0, 70.0 }, new[] { circle.Point.X, circle.Point.Y });
            CADArc arc = ents.OfType<CADArc>().Single(a => a.Radius == 15);
            Assert.Equal(new[] { 70.0, 20.0, 0, 90 }, new[] { arc.Point.X, arc.Point.Y, arc.StartAngle, arc.EndAngle });
            Assert.Equal(Color.Red.ToArgb(), arc.Color.ToArgb());
            // Each segment's four controls once (the joint repeated), the knots clamped per segment.
            CADSpline bezier = ents.OfType<CADSpline>().Single();
            Assert.Equal(new double[] { 10, 80, 10, 90, 20, 90, 20, 80, 20, 80, 30, 70, 30, 60, 20, 60 },
                bezier.Controls.Cast<DPoint>().SelectMany(p => new[] { p.X, p.Y }));
            Assert.Equal(new float[] { 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2 }, bezier.Knots.Cast<float>());
            if (!binary)
            {
                // Through (60,40), (80,40) and (70,20), clockwise: drawn counterclockwise from its end.
                CADArc arc3 = ents.OfType<CADArc>().Single(a => a != arc);
                Assert.Equal(new[] { 70, 32.5, 12.5, 270, 143.13 }, new[] { arc3.Point.X, arc3.Point.Y, arc3.Radius, arc3.StartAngle,
                    arc3.EndAngle }.Select(v => Math.Round(v, 2)));
                CADSolid marker = ents.OfType<CADSolid>().Single();
                Assert.Equal(new[] { 77.0, 37, 83, 43 }, new[] { marker.Point.X, marker.Point.Y, marker.Point3.X, marker.Point3.Y });
                CADImageEnt cells = ents.OfType<CADImageEnt>().Single();
                Assert.Equal(new[] { 60.5, 5.5, 70.5, 15.5 }, new[] { cells.Point.X, cells.Point.Y, cells.Point1.X, cells.Point2.Y });
            }

            CADText text = ents.OfType<CADText>().Single();
            Assert.Equal("Hi", text.Text);
            Assert.Equal(new[] { 5.0, 95.0, 5.0 }, new[] { text.Point.X, text.Point.Y, text.Height });
            Assert.Equal(Color.FromArgb(0, 128, 0).ToArgb(), text.Color.ToArgb());
            Assert.Equal(90, text.Rotation, 3);
            if (!binary)
                Assert.Equal(new[] { "Arial", "Courier" }, img.Converter.Styles.Cast<CADStyle>().Skip(1).Select(s => s.Name));

            using (Bitmap bmp = CoreTests.Render(img, 200, 200))
            {
                Assert.True(CoreTests.Count(bmp, CoreTests.Red) > 50);   // polyline and arc
                Assert.True(CoreTests.Count(bmp, CoreTests.Blue) > 500); // the filled polygon and circle
            }
        }

        // GNU plotutils' clear-text frame (`CGM_ENCODING=clear_text graph -T cgm`) writes its
        // keywords in lower case: an empty rectangle with visible edges.
        [Fact]
        public void LowerCaseEdgeVisibilityShowsTheEdges()
        {
            CADImage img = Load(Encoding.ASCII.GetBytes("BEGMF \"CGM plot\";\nMFVERSION 3;\nBEGPIC \"picture_1\";\n" +
                "VDCEXT -8191 -8191 8191 8191;\nBEGPICBODY;\nEDGECOLR 0 0 0;\nINTSTYLE empty;\nEDGEVIS on;\n" +
                "RECT (-4915, -4915) (4915, 4915);\nENDPIC;\nENDMF;\n"));
            Assert.True(Assert.Single(Entities(img).OfType<CADPolyLine>()).Visibility);
        }

        // Cut inside the circle: the elements before it load, nothing is made of the missing bytes.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TruncatedFileLoadsTheElementsItHolds(bool binary)
        {
            byte[] all = Picture(binary);
            int cut = binary ? 76 : ClearText.IndexOf("CIRCLE") + 14;
            CADEntity[] ents = Entities(Load(all.Take(cut).ToArray()));

            Assert.Equal(2, ents.OfType<CADPolyLine>().Count());
            Assert.Empty(ents.OfType<CADCircle>());
            Assert.Empty(ents.OfType<CADText>());
        }
    }
}
