using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;

namespace ExportContracts
{
    /// <summary>
    /// Writes HP-GL/2 plotter instructions: absolute pen moves (PU, PD after PA) in plotter
    /// units, one pen per drawing colour (the colour is given to the pen with PC, the pen is
    /// taken with SP), pen widths in millimetres (PW), filled polygons (PM, FP) and labels (SI,
    /// LB). Coordinates are whole plotter units with Y upward.
    /// </summary>
    internal class HpglPlotWriter : IDisposable
    {
        /// <summary>
        /// Size of the palette set with NP; pen 0 stays the "no pen" of SP0.
        /// </summary>
        public const int PenCount = 256;

        /// <summary>
        /// Plotter units per millimetre (one unit is 0.025 mm).
        /// </summary>
        public const double UnitsPerMM = 40.0;

        /// <summary>
        /// Label terminator (DT default).
        /// </summary>
        private const char LabelTerminator = (char)3;

        /// <summary>
        /// Points per PD instruction, so no line gets too long for a plotter buffer.
        /// </summary>
        private const int PointsPerInstruction = 32;

        private StreamWriter writer;
        private Dictionary<int, int> pens = new Dictionary<int, int>();
        private int definedPens;
        private int currentPen = -1;
        private double currentWidth = -1;
        private string currentSize;

        public HpglPlotWriter(Stream stream)
        {
            writer = new StreamWriter(stream, Encoding.ASCII);
            writer.NewLine = "\n";
        }

        /// <summary>
        /// Initializes the plotter: default state, a palette of PenCount pens, solid fill,
        /// pen widths in millimetres and absolute coordinates.
        /// </summary>
        public void Begin()
        {
            writer.WriteLine("IN;NP" + PenCount.ToString(CultureInfo.InvariantCulture) + ";FT1;WU0;PA;PU;");
        }

        /// <summary>
        /// Takes the pen of the colour; a colour seen for the first time gets the next pen and
        /// PC gives it the colour. When the palette is used up, the pens are given new colours
        /// again from pen 1.
        /// </summary>
        public void SelectPen(Color color)
        {
            int argb = color.ToArgb() | unchecked((int)0xFF000000);
            int pen;
            if (!pens.TryGetValue(argb, out pen))
            {
                pen = definedPens % (PenCount - 1) + 1;
                definedPens++;
                // The colour that held this pen before loses it.
                foreach (KeyValuePair<int, int> item in pens)
                {
                    if (item.Value == pen)
                    {
                        pens.Remove(item.Key);
                        break;
                    }
                }
                pens[argb] = pen;
                writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "PC{0},{1},{2},{3};", pen, color.R, color.G, color.B));
                currentPen = -1;
            }
            if (pen != currentPen)
            {
                currentPen = pen;
                writer.WriteLine("SP" + pen.ToString(CultureInfo.InvariantCulture) + ";");
            }
        }

        /// <summary>
        /// Pen width in millimetres for all pens; 0 is the thinnest line.
        /// </summary>
        public void SetWidth(double mm)
        {
            mm = Math.Round(Math.Max(mm, 0), 3);
            if (mm != currentWidth)
            {
                currentWidth = mm;
                writer.WriteLine("PW" + mm.ToString("0.###", CultureInfo.InvariantCulture) + ";");
            }
        }

        /// <summary>
        /// Moves to the first point with the pen up and draws through the others with the pen
        /// down. A single point is drawn as a dot.
        /// </summary>
        public void Polyline(Point[] points, int start, int count)
        {
            if (count <= 0)
            {
                return;
            }
            writer.Write("PU" + FormatPoint(points[start]) + ";");
            if (count == 1)
            {
                writer.WriteLine("PD;PU;");
                return;
            }
            WritePenDown(points, start + 1, count - 1);
            writer.WriteLine("PU;");
        }

        /// <summary>
        /// Fills the figures as one polygon (each figure a closed sub-polygon) with the even-odd
        /// rule, so inner figures stay open.
        /// </summary>
        public void FillPolygon(Point[] points, int[] counts)
        {
            writer.Write("PM0;");
            int index = 0;
            bool first = true;
            for (int i = 0; i < counts.Length && index < points.Length; i++)
            {
                int count = Math.Min(counts[i], points.Length - index);
                if (count >= 3)
                {
                    if (!first)
                    {
                        writer.Write("PM1;");
                    }
                    first = false;
                    writer.Write("PU" + FormatPoint(points[index]) + ";");
                    WritePenDown(points, index + 1, count - 1);
                }
                index += Math.Max(count, 0);
            }
            writer.WriteLine("PM2;FP0;PU;");
        }

        /// <summary>
        /// Writes a label whose base line starts at the point. Width and height are the
        /// character cell in centimetres (SI); angle is the direction in degrees counter
        /// clockwise (DI).
        /// </summary>
        public void Label(Point point, string text, double widthCM, double heightCM, double angle)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            string size = string.Format(CultureInfo.InvariantCulture, "SI{0:0.####},{1:0.####};", Math.Max(widthCM, 0.0001), Math.Max(heightCM, 0.0001));
            if (size != currentSize)
            {
                currentSize = size;
                writer.Write(size);
            }
            double rad = angle * Math.PI / 180.0;
            writer.Write(string.Format(CultureInfo.InvariantCulture, "DI{0:0.####},{1:0.####};", Math.Cos(rad), Math.Sin(rad)));
            StringBuilder label = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                // The terminator and the other control characters cannot stand in a label.
                label.Append(c >= 32 && c < 127 ? c : '?');
            }
            writer.WriteLine("PU" + FormatPoint(point) + ";LB" + label.ToString() + LabelTerminator);
        }

        /// <summary>
        /// Ends the page: the plotter advances to a new one for the next drawing.
        /// </summary>
        public void NextPage()
        {
            writer.WriteLine("PU;PG;");
        }

        /// <summary>
        /// Lifts and puts away the pen, and flushes the instructions into the stream; the stream
        /// stays open.
        /// </summary>
        public void End()
        {
            if (writer != null)
            {
                writer.WriteLine("PU;SP0;");
                writer.Flush();
            }
        }

        public void Dispose()
        {
            if (writer != null)
            {
                writer.Flush();
                writer = null;
            }
        }

        private void WritePenDown(Point[] points, int start, int count)
        {
            for (int i = 0; i < count; i += PointsPerInstruction)
            {
                StringBuilder line = new StringBuilder("PD");
                int last = Math.Min(count, i + PointsPerInstruction);
                for (int j = i; j < last; j++)
                {
                    if (j > i)
                    {
                        line.Append(',');
                    }
                    line.Append(FormatPoint(points[start + j]));
                }
                line.Append(';');
                writer.WriteLine(line.ToString());
            }
        }

        private static string FormatPoint(Point point)
        {
            return point.X.ToString(CultureInfo.InvariantCulture) + "," + point.Y.ToString(CultureInfo.InvariantCulture);
        }
    }
}
