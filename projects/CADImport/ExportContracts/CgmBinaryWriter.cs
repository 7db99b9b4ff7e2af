using System;
using System.Drawing;
using System.IO;
using System.Text;

namespace ExportContracts
{
    /// <summary>
    /// Writes a binary CGM (ISO 8632-3) version 1 metafile with the default precisions: integer
    /// VDC of 16 bits, 16-bit integers and indexes, 8-bit direct colours and 32-bit fixed reals.
    /// Every element is a 16-bit header word (class in bits 15-12, element id in bits 11-5,
    /// parameter length in bits 4-0) followed by its parameters, padded to an even length; lists
    /// longer than 30 bytes use the long form with partitions of at most 32766 bytes. Coordinates
    /// out of the 16-bit range are clamped to it.
    /// </summary>
    internal class CgmBinaryWriter : IDisposable
    {
        /// <summary>
        /// Builds the parameter list of one element, big-endian.
        /// </summary>
        private class Parameters
        {
            private MemoryStream data = new MemoryStream();

            public byte[] GetBytes()
            {
                return data.ToArray();
            }

            public int Length
            {
                get { return (int)data.Length; }
            }

            public Parameters Int16(int value)
            {
                data.WriteByte((byte)((value >> 8) & 0xFF));
                data.WriteByte((byte)(value & 0xFF));
                return this;
            }

            /// <summary>
            /// A VDC value (coordinate or length), clamped to 16 bits.
            /// </summary>
            public Parameters Vdc(int value)
            {
                return Int16(Math.Max(short.MinValue, Math.Min(short.MaxValue, value)));
            }

            public Parameters Point(Point point)
            {
                return Vdc(point.X).Vdc(point.Y);
            }

            /// <summary>
            /// A direct colour: red, green and blue bytes.
            /// </summary>
            public Parameters Colour(Color color)
            {
                data.WriteByte(color.R);
                data.WriteByte(color.G);
                data.WriteByte(color.B);
                return this;
            }

            /// <summary>
            /// A real in the default fixed-point form: 16-bit whole part and 16-bit fraction.
            /// </summary>
            public Parameters Real(double value)
            {
                int whole = (int)Math.Floor(value);
                int fraction = (int)Math.Round((value - whole) * 65536.0);
                if (fraction >= 65536)
                {
                    whole++;
                    fraction -= 65536;
                }
                return Int16(whole).Int16(fraction);
            }

            /// <summary>
            /// A string: a length byte and the characters; 255 and a 16-bit length for long
            /// strings. Characters outside Latin-1 become question marks.
            /// </summary>
            public Parameters String(string text)
            {
                if (text == null)
                {
                    text = string.Empty;
                }
                if (text.Length > short.MaxValue)
                {
                    text = text.Substring(0, short.MaxValue);
                }
                if (text.Length < 255)
                {
                    data.WriteByte((byte)text.Length);
                }
                else
                {
                    data.WriteByte(255);
                    Int16(text.Length);
                }
                foreach (char c in text)
                {
                    data.WriteByte(c < 256 ? (byte)c : (byte)'?');
                }
                return this;
            }
        }

        private const int ShortFormLimit = 30;
        private const int LongFormMarker = 31;
        private const int MaxPartition = 32766;
        private const int MaxPointsPerElement = 8000;

        private Stream output;
        private bool pictureOpen;
        private Color lineColour;
        private int lineWidth;
        private Color fillColour;
        private Color textColour;
        private int characterHeight;

        public CgmBinaryWriter(Stream stream)
        {
            output = stream;
        }

        public bool PictureOpen
        {
            get { return pictureOpen; }
        }

        /// <summary>
        /// BEGIN METAFILE and the metafile descriptor: version 1, the description, the
        /// drawing-plus-control element set and the font list with the text font.
        /// </summary>
        public void BeginMetafile(string name, string description)
        {
            WriteElement(0, 1, new Parameters().String(name));
            WriteElement(1, 1, new Parameters().Int16(1));
            WriteElement(1, 2, new Parameters().String(description));
            WriteElement(1, 11, new Parameters().Int16(1).Int16(-1).Int16(1));
            WriteElement(1, 13, new Parameters().String("Helvetica"));
        }

        /// <summary>
        /// BEGIN PICTURE and the picture descriptor: direct colours, absolute line and edge
        /// widths (in VDC), the VDC extent from 0, 0 to width, height and the background colour;
        /// then BEGIN PICTURE BODY with solid interiors without edges.
        /// </summary>
        public void BeginPicture(string name, int width, int height, Color background)
        {
            if (pictureOpen)
            {
                EndPicture();
            }
            WriteElement(0, 3, new Parameters().String(name));
            WriteElement(2, 2, new Parameters().Int16(1));
            WriteElement(2, 3, new Parameters().Int16(0));
            WriteElement(2, 5, new Parameters().Int16(0));
            WriteElement(2, 6, new Parameters().Vdc(0).Vdc(0).Vdc(width).Vdc(height));
            WriteElement(2, 7, new Parameters().Colour(background));
            WriteElement(0, 4, new Parameters());
            // Interior style solid, edges off.
            WriteElement(5, 22, new Parameters().Int16(1));
            WriteElement(5, 30, new Parameters().Int16(0));
            // Text starts at its top left corner: alignment left, top.
            WriteElement(5, 18, new Parameters().Int16(1).Int16(1).Real(0).Real(0));
            pictureOpen = true;
            lineColour = Color.Empty;
            fillColour = Color.Empty;
            textColour = Color.Empty;
            lineWidth = -1;
            characterHeight = -1;
        }

        public void EndPicture()
        {
            if (pictureOpen)
            {
                WriteElement(0, 5, new Parameters());
                pictureOpen = false;
            }
        }

        public void EndMetafile()
        {
            if (output != null)
            {
                EndPicture();
                WriteElement(0, 2, new Parameters());
                output.Flush();
            }
        }

        public void Dispose()
        {
            output = null;
        }

        public void SetLineColour(Color color)
        {
            if (lineColour.IsEmpty || lineColour.ToArgb() != color.ToArgb())
            {
                lineColour = color;
                WriteElement(5, 4, new Parameters().Colour(color));
            }
        }

        /// <summary>
        /// LINE WIDTH in VDC (absolute mode).
        /// </summary>
        public void SetLineWidth(int width)
        {
            width = Math.Max(width, 0);
            if (width != lineWidth)
            {
                lineWidth = width;
                WriteElement(5, 3, new Parameters().Vdc(width));
            }
        }

        public void SetFillColour(Color color)
        {
            if (fillColour.IsEmpty || fillColour.ToArgb() != color.ToArgb())
            {
                fillColour = color;
                WriteElement(5, 23, new Parameters().Colour(color));
            }
        }

        /// <summary>
        /// POLYLINE through the points; very long lines go out as several polylines that share
        /// their end points. A single point becomes a zero-length line.
        /// </summary>
        public void Polyline(Point[] points, int start, int count)
        {
            if (count <= 0)
            {
                return;
            }
            if (count == 1)
            {
                WriteElement(4, 1, new Parameters().Point(points[start]).Point(points[start]));
                return;
            }
            int index = start;
            int last = start + count - 1;
            while (index < last)
            {
                int end = Math.Min(last, index + MaxPointsPerElement - 1);
                Parameters list = new Parameters();
                for (int i = index; i <= end; i++)
                {
                    list.Point(points[i]);
                }
                WriteElement(4, 1, list);
                index = end;
            }
        }

        /// <summary>
        /// POLYGON SET of the figures (each closed), filled with the fill colour. Figures of
        /// fewer than three points are left out.
        /// </summary>
        public void PolygonSet(Point[] points, int[] counts)
        {
            Parameters list = new Parameters();
            int index = 0;
            bool any = false;
            for (int i = 0; i < counts.Length && index < points.Length; i++)
            {
                int count = Math.Min(counts[i], points.Length - index);
                if (count >= 3)
                {
                    for (int j = 0; j < count; j++)
                    {
                        // Edge out flags: 1 visible edge, 2 close invisible (the figure ends).
                        // Edges are off in the pictures, so the flags only split the figures.
                        list.Point(points[index + j]).Int16(j == count - 1 ? 2 : 1);
                    }
                    any = true;
                }
                index += Math.Max(count, 0);
            }
            if (any)
            {
                WriteElement(4, 8, list);
            }
        }

        /// <summary>
        /// TEXT at the top left point, with the text colour and the character height (VDC).
        /// </summary>
        public void Text(Point point, string text, int height, Color color)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            if (textColour.IsEmpty || textColour.ToArgb() != color.ToArgb())
            {
                textColour = color;
                WriteElement(5, 14, new Parameters().Colour(color));
            }
            height = Math.Max(height, 1);
            if (height != characterHeight)
            {
                characterHeight = height;
                WriteElement(5, 15, new Parameters().Vdc(height));
            }
            WriteElement(4, 4, new Parameters().Point(point).Int16(1).String(text));
        }

        private void WriteElement(int elementClass, int id, Parameters parameters)
        {
            if (output == null)
            {
                return;
            }
            byte[] data = parameters.GetBytes();
            int header = (elementClass << 12) | (id << 5);
            if (data.Length <= ShortFormLimit)
            {
                WriteWord(header | data.Length);
                output.Write(data, 0, data.Length);
            }
            else
            {
                WriteWord(header | LongFormMarker);
                int offset = 0;
                while (offset < data.Length)
                {
                    int length = Math.Min(MaxPartition, data.Length - offset);
                    bool more = offset + length < data.Length;
                    // Bit 15 tells that another partition follows.
                    WriteWord((more ? 0x8000 : 0) | length);
                    output.Write(data, offset, length);
                    offset += length;
                }
            }
            if ((data.Length & 1) != 0)
            {
                output.WriteByte(0);
            }
        }

        private void WriteWord(int value)
        {
            output.WriteByte((byte)((value >> 8) & 0xFF));
            output.WriteByte((byte)(value & 0xFF));
        }
    }
}
