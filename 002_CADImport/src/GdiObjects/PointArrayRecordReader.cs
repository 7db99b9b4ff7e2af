using System;
using System.Drawing;

namespace GdiObjects
{
    /// <summary>
    /// 
    /// </summary>
    internal abstract partial class PointArrayRecordReader : RecordReader
    {
        /// <summary>
        /// 
        /// </summary>
        internal int pointCount;
        /// <summary>
        /// 
        /// </summary>
        internal int[] xCoords;
        /// <summary>
        /// 
        /// </summary>
        internal int[] yCoords;
        /// <summary>
        /// 
        /// </summary>
        protected int[] workX;
        /// <summary>
        /// 
        /// </summary>
        protected int[] workY;
        /// <summary>
        /// 
        /// </summary>
        private bool is16Bit = true;

        public PointArrayRecordReader(bool b16Bits)
        {
            is16Bit = b16Bits;
        }

        /// <summary>
        /// Same clamping as the polygon reader: stored counts never drive a read past the end of
        /// the array.
        /// </summary>
        private static int FitPointCount(int count, int start, int length, int itemSize)
        {
            if (count <= 0 || start < 0 || start >= length)
                return 0;
            return Math.Min(count, (length - start) / itemSize);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="arr"></param>
        public override void ReadWMFRecord(byte[] arr)
        {
            // The 16-bit layout is a 2-byte count followed directly by 4-byte point pairs.
            pointCount = FitPointCount(MetafileConstants.ReadInt16(arr, 0), 2, arr.Length, 4);
            ReadPoints(2, arr);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="arr"></param>
        public override void ReadEMFRecord(byte[] arr)
        {
            // Enhanced points follow a 16-byte bounds rectangle and a 4-byte count, so they begin
            // at 20.
            pointCount = FitPointCount(MetafileConstants.ReadInt32(arr, 16), 20, arr.Length, is16Bit ? 4 : 8);
            ReadPoints(20, arr);
        }
    }

    /// <summary>
    /// 
    /// </summary>
    internal class LegacyPointArrayRecordReader : PointArrayRecordReader
    {
        private bool lineTo;

        public LegacyPointArrayRecordReader(bool b16Bits, bool aM_bTo)
            : base(b16Bits)
        {
            this.lineTo = aM_bTo;
        }
    }
    /// <summary>
    /// 
    /// </summary>
    internal class PointArrayRecordVariant : PointArrayRecordReader
    {
        public PointArrayRecordVariant(bool b16Bits)
            : base(b16Bits)
        {
        }
    }

    /// <summary>
    /// This is reader for text output records
	/// Implements abstract RecordReader.
    /// </summary>
    internal class TextOutRecordReader : RecordReader
    {
        /// <summary>
        /// 
        /// </summary>
        private Point referencePoint = new Point();
        private int options;
        /// <summary>
        /// 
        /// </summary>
        private Rectangle clipRect = new Rectangle(0, 0, 0, 0);
        /// <summary>
        /// 
        /// </summary>
        private string text;
        /// <summary>
        /// 
        /// </summary>
        private bool isWideChar = true;


        public TextOutRecordReader(bool bWideCharVersion)
        {
            isWideChar = bWideCharVersion;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="arr"></param>
        public override void ReadWMFRecord(byte[] arr)
        {
            // The 16-bit text record stores Y before X.
            int y = MetafileConstants.ReadInt16(arr, 2);
            int x = MetafileConstants.ReadInt16(arr, 0);
            int count = MetafileConstants.ReadInt16(arr, 4);
            int options = MetafileConstants.ReadInt16(arr, 6);
            this.options = options;
            // The point is built as (y, x) from the values read above, which puts the first stored
            // field in X.
            referencePoint = new Point(y, x);

            int sart = 8;
            // Option bit 0x4 marks a clip rectangle of 8 bytes; when it is absent the text starts
            // directly at offset 8.
            if ((options & 0x4) == 0x4)
            {
                clipRect = MetafileConstants.ReadRectangle16(arr, 8);
                sart += 8;
            }
            else
            {
                clipRect = new Rectangle();
            }

            // BitConverter.ToString gives hyphen-separated hex pairs, not decoded characters.
            text = BitConverter.ToString(MetafileConstants.ReadBytes(arr, sart, count), 0);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="arr"></param>
        public override void ReadEMFRecord(byte[] arr)
        {
            referencePoint = MetafileConstants.ReadPoint(arr, 28);
            this.options = MetafileConstants.ReadInt32(arr, 44);
            clipRect = MetafileConstants.ReadRectangle(arr, 48);

            int chcount = MetafileConstants.ReadInt32(arr, 36);
            // The stored offset counts from the start of the full record, while this array omits
            // the 8-byte header.
            int offsetToString = MetafileConstants.ReadInt32(arr, 40) - 8;

            if (isWideChar)
            {
                // Wide text uses two bytes per character, so the byte span is twice the character
                // count.
                text = new string(MetafileConstants.ReadWideChars(arr, offsetToString, chcount));
            }
            else
            {
                text = BitConverter.ToString(MetafileConstants.ReadBytes(arr, offsetToString, chcount), 0);
            }
        }

    }
    /// <summary>
    /// 
    /// </summary>
    internal abstract class RecordBase
    {
    }
    /// <summary>
    /// 
    /// </summary>
    internal class PolyPolygonRecord : PolyPolygonRecordReader
    {
        public PolyPolygonRecord(bool b16Bits)
            : base(b16Bits)
        {
        }
    }
    /// <summary>
    /// 
    /// </summary>
    internal class PolylineRecord : PointArrayRecordReader
    {
        public PolylineRecord(bool b16Bits)
            : base(b16Bits)
        {
        }
    }
    /// <summary>
    /// 
    /// </summary>
    internal class PolygonRecord : PointArrayRecordReader
    {
        public PolygonRecord(bool b16Bits)
            : base(b16Bits)
        {
        }
    }
    /// <summary>
    /// Implements abstract RecordReader.
    /// </summary>
    internal class WorldTransformRecord : RecordReader
    {
        /// <summary>
        /// 
        /// </summary>
        internal int recordSize;

        /// <summary>
        /// 
        /// </summary>
        internal GraphicsUnit units;
        /// <summary>
        /// 
        /// </summary>
        internal float regionX;
        /// <summary>
        /// 
        /// </summary>
        internal float regionY;
        /// <summary>
        /// 
        /// </summary>
        internal float regionWidth;
        /// <summary>
        /// 
        /// </summary>
        internal float regionHeight;
        /// <summary>
        /// 
        /// </summary>
        internal Image image;
        /// <summary>
        /// 
        /// </summary>
        public WorldTransformRecord()
        {
            units = GraphicsUnit.Display;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="arr"></param>
        public override void ReadEMFPlusRecord(byte[] arr)
        {
            // size in bytes of the record
            recordSize = RecordFactory.ReadInt32(arr, 0);

            // The value is read and discarded; only the region values after it are kept.
            RecordFactory.ReadInt32(arr, 4);

            // The region is read as four floats: X, Y, width and height.
            regionX = RecordFactory.ReadSingle(arr, 8);
            regionY = RecordFactory.ReadSingle(arr, 12);
            regionWidth = RecordFactory.ReadSingle(arr, 16);
            regionHeight = RecordFactory.ReadSingle(arr, 20);
        }
    }
    internal abstract class ObjectRecordBase
    {
    }
    internal abstract class StateRecordBase
    {
    }
    internal abstract class ClipRecordBase
    {
    }
    internal abstract class EmfPlusObjectBase
    {
        private const int RectLeftOffset = 0;
        private const int RectTopOffset = 4;
        private const int RectRightOffset = 8;
        private const int RectBottomOffset = 12;
        private const int PointXOffset = 0;
        private const int PointYOffset = 2;
        private const int PointEndOffset = 6;
    }

    /// <summary>
    /// 
    /// </summary>
    internal class PenStyleHolder
    {
    }
    /// <summary>
    /// 
    /// </summary>
    internal class BrushStyleHolder
    {
    }
    /// <summary>
    /// This is reader for poly draw records
    /// Implements abstract RecordReader.
    /// </summary>
    internal class PolyDrawRecord : RecordReader
    {

        /// <summary>
        /// 
        /// </summary>
        private int pointCount;//point count

        /// <summary>
        /// 
        /// </summary>
        private int[] xCoords;//x array
        /// <summary>
        /// 
        /// </summary>
        private int[] yCoords;//y array
        /// <summary>
        /// 
        /// </summary>
        private byte[] pointTypes;//types array
        private bool is16Bit;
        public PolyDrawRecord(bool b16Bits)
        {
            is16Bit = b16Bits;
        }

        /// <summary>
        /// Same clamping rule as the point readers so a wrong count cannot overrun the buffer.
        /// </summary>
        private static int FitPointCount(int count, int start, int length, int itemSize)
        {
            if (count <= 0 || start < 0 || start >= length)
                return 0;
            return Math.Min(count, (length - start) / itemSize);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="arr"></param>
        public override void ReadEMFRecord(byte[] arr)
        {
            int COUNT_OFFSET = 16;
            int OFFSET_POINTS = 12 + 8;// Polygon record + Rectangle
            // Each point takes its coordinate bytes plus one type byte, so the fit uses 5 or 9
            // bytes per point; for example, 45 bytes left with 32-bit points fits 5 points.
            pointCount = FitPointCount((int)MetafileConstants.ReadUInt32(arr, COUNT_OFFSET), OFFSET_POINTS, arr.Length, (is16Bit ? 4 : 8) + 1);
            xCoords = new int[pointCount];
            yCoords = new int[pointCount];
            pointTypes = new byte[pointCount];
            int start = OFFSET_POINTS;
            for (int i = 0; i < pointCount; i++)
            {
                if (is16Bit)
                {
                    xCoords[i] = MetafileConstants.ReadInt16(arr, start);
                    yCoords[i] = MetafileConstants.ReadInt16(arr, start + 2);
                    start += 4;
                }
                else
                {
                    xCoords[i] = MetafileConstants.ReadInt32(arr, start);
                    yCoords[i] = MetafileConstants.ReadInt32(arr, start + 4);
                    start += 8;
                }
            }

            // The type bytes follow all coordinates, one per point, in the same order as the
            // points.
            pointTypes = MetafileConstants.ReadBytes(arr, start, pointCount);
        }
    }
    /// <summary>
    /// 
    /// </summary>
    internal class BoundsRecord : RecordReader
    {
        /// <summary>
        /// 
        /// </summary>
        internal Rectangle bounds;
        /// <summary>
        /// Reads EMF record
        /// </summary>
        /// <param name="arr"></param>
        public override void ReadEMFRecord(byte[] arr)
        {

            // The rectangle is read from the first byte of the array, so callers pass it without
            // the record header.
            bounds = MetafileConstants.ReadRectangle(arr, 0);// start of record
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="arr"></param>
        public override void ReadWMFRecord(byte[] arr)
        {
            int y1 = MetafileConstants.ReadInt16(arr, 0);
            int x2 = MetafileConstants.ReadInt16(arr, 2);
            int y2 = MetafileConstants.ReadInt16(arr, 4);
            int x1 = MetafileConstants.ReadInt16(arr, 6);
            // The stored order is bottom, right, top, left; width and height are computed from
            // those edges. For example, left 10, top 20, right 110, bottom 70 gives a 100 by 50
            // rectangle.
            bounds = new Rectangle(x1, y2, x2 - x1, y1 - y2);
        }
    }
    /// <summary>
    /// 
    /// </summary>
    internal class AffineTransform
    {
        public int Mode;
        /// <summary>
        /// Elements are M11, M12, M21, M22, dx, dy and start as the identity.
        /// </summary>
        public float[] Matrix = new float[] { 1, 0, 0, 1, 0, 0 };
    }
    internal abstract partial class RecordFactory
    {
    }
    /// <summary>
    /// 
    /// </summary>
    internal class PrinterMetrics
    {
		/// <summary>
		/// 
		/// </summary>
        public int Mode;
		/// <summary>
		/// 
		/// </summary>
		public Rectangle Bounds;
		/// <summary>
		/// 
		/// </summary>
		public int DpiX = 96;
		/// <summary>
		/// 
		/// </summary>
		public int DpiY = 96;
	}
}
