using System;
using System.Globalization;
using System.IO;
using System.Text;
using CADImport;

namespace App.Dxf
{
    /// <summary>
    /// Reads a binary DXF file ("AutoCAD Binary DXF" sentinel). CADImage has already checked the
    /// sentinel and put the stream just after it; every Next() call reads one group code and its
    /// value and gives them to the same states as the text reader, the value in its text form.
    /// </summary>
    internal class BinaryDxfReader : DxfReader
    {
        /// <summary>
        /// 1 when group codes are one byte (R12 and older; 255 is followed by a two-byte code),
        /// 2 when they are two bytes (R13 and later), as DetectBinaryDxf found.
        /// </summary>
        private int codeSize;
        private Stream stream;

        public BinaryDxfReader(CADConverter aConv, int dxfBinary)
            : base(aConv, aConv.reader)
        {
            IsBinary = true;
            codeSize = dxfBinary == 1 ? 1 : 2;
            stream = aConv.reader == null ? null : aConv.reader.BaseStream;
        }

        private int ReadByte()
        {
            int b = stream.ReadByte();
            if (b < 0)
                throw new EndOfStreamException();
            return b;
        }

        private byte[] ReadBytes(int count)
        {
            byte[] buf = new byte[count];
            int pos = 0;
            while (pos < count)
            {
                int n = stream.Read(buf, pos, count - pos);
                if (n <= 0)
                    throw new EndOfStreamException();
                pos += n;
            }
            return buf;
        }

        private string ReadString()
        {
            MemoryStream ms = new MemoryStream();
            int b;
            while ((b = ReadByte()) != 0)
                ms.WriteByte((byte)b);
            byte[] bytes = ms.ToArray();
            return TextEncoding.GetString(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// UTF-8 from AutoCAD 2007 ($ACADVER AC1021) on, before that the header's code page.
        /// </summary>
        private Encoding TextEncoding
        {
            get
            {
                HeadVarStruct head = Converter.HeadStruct;
                if (head.Version >= 8)
                    return Encoding.UTF8;
                if (head.CodePage != 0)
                {
                    try
                    {
                        return Encoding.GetEncoding(head.CodePage);
                    }
                    catch (Exception)
                    {
                    }
                }
                return Encoding.Default;
            }
        }

        /// <summary>
        /// Reads one pair. Returns 1, or -1 at the end of the stream or when it breaks off; the
        /// EOF object comes out as a SEQEND pair of group 0, as in the text reader.
        /// </summary>
        public override sbyte Next()
        {
            if (stream == null)
                return -1;
            int code;
            string value;
            try
            {
                if (codeSize == 1)
                {
                    code = ReadByte();
                    if (code == 255)
                        code = BitConverter.ToInt16(ReadBytes(2), 0);
                }
                else
                {
                    code = BitConverter.ToInt16(ReadBytes(2), 0);
                }
                value = ReadValue(code);
            }
            catch (Exception)
            {
                return -1;
            }
            if (code == 0 && value == "EOF")
                value = "SEQEND";
            SetPair(code, value);
            return 1;
        }

        /// <summary>The value of a group code, by the code's type.</summary>
        private string ReadValue(int code)
        {
            switch (ValueKind(code))
            {
                case 'd':
                    return BitConverter.ToDouble(ReadBytes(8), 0).ToString("R", CultureInfo.InvariantCulture);
                case 's':
                    return BitConverter.ToInt16(ReadBytes(2), 0).ToString(CultureInfo.InvariantCulture);
                case 'i':
                    return BitConverter.ToInt32(ReadBytes(4), 0).ToString(CultureInfo.InvariantCulture);
                case 'l':
                    return BitConverter.ToInt64(ReadBytes(8), 0).ToString(CultureInfo.InvariantCulture);
                case 'b':
                    return ReadByte().ToString(CultureInfo.InvariantCulture);
                case 'x':
                    {
                        int length = ReadByte();
                        byte[] data = ReadBytes(length);
                        StringBuilder sb = new StringBuilder(length * 2);
                        for (int i = 0; i < data.Length; i++)
                            sb.Append(data[i].ToString("X2"));
                        return sb.ToString();
                    }
                default:
                    return ReadString();
            }
        }

        /// <summary>
        /// d double, s 16-bit, i 32-bit, l 64-bit integer, b one byte (booleans 290-299), x binary
        /// chunk, t text.
        /// </summary>
        private char ValueKind(int code)
        {
            if (code >= 10 && code <= 59) return 'd';
            if (code >= 60 && code <= 79) return 's';
            if (code >= 90 && code <= 99) return 'i';
            if (code >= 110 && code <= 149) return 'd';
            if (code >= 160 && code <= 169) return 'l';
            if (code >= 170 && code <= 179) return 's';
            if (code >= 210 && code <= 239) return 'd';
            if (code >= 270 && code <= 279) return 's';
            if (code >= 280 && code <= 289) return 's';
            if (code >= 290 && code <= 299) return 'b';
            if (code >= 310 && code <= 319) return 'x';
            if (code >= 370 && code <= 389) return 's';
            if (code >= 400 && code <= 409) return 's';
            if (code >= 420 && code <= 429) return 'i';
            if (code >= 440 && code <= 459) return 'i';
            if (code >= 460 && code <= 469) return 'd';
            if (code == 1004) return 'x';
            if (code >= 1010 && code <= 1059) return 'd';
            if (code >= 1060 && code <= 1070) return 's';
            if (code == 1071) return 'i';
            return 't';
        }

        public override void Dispose()
        {
            stream = null;
            base.Dispose();
        }
    }
}
