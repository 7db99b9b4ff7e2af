using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using CADImport.Export.MetaExport;
using CADImport.Export.SimpleCADtoDXF;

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
        /// <summary>
        /// Reads pointCount x/y pairs from start: 2-byte values in the 16-bit form, 4-byte values
        /// otherwise.
        /// </summary>
        protected void ReadPoints(int start, byte[] arr)
        {
            xCoords = new int[pointCount];
            yCoords = new int[pointCount];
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
        }
        /// <summary>
        /// Maps the points read to device space and keeps them in workX/workY. The -To records
        /// start at the current position, so fromCurrent puts it before the points read.
        /// </summary>
        protected PointF[] ToDevicePoints(MetaForm form, bool fromCurrent)
        {
            int first = fromCurrent ? 1 : 0;
            workX = new int[pointCount + first];
            workY = new int[pointCount + first];
            PointF[] result = new PointF[pointCount + first];
            if (fromCurrent)
                result[0] = ToDevice(form, form.currentPosition.X, form.currentPosition.Y);
            for (int i = 0; i < pointCount; i++)
                result[i + first] = ToDevice(form, xCoords[i], yCoords[i]);
            for (int i = 0; i < result.Length; i++)
            {
                workX[i] = (int)result[i].X;
                workY[i] = (int)result[i].Y;
            }
            return result;
        }
        /// <summary>
        /// The -To records leave the current position at their last point.
        /// </summary>
        protected void MoveCurrentToLast(MetaForm form)
        {
            if (pointCount > 0)
                form.currentPosition = new Point(xCoords[pointCount - 1], yCoords[pointCount - 1]);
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
        /// <summary>
        /// Poly-Bezier: the points are the start point and three per segment; the -To form starts
        /// at the current position and moves it to the last point.
        /// </summary>
        internal void PlayPolyBezier(MetaForm form, byte[] data, EmfTypeRecords type)
        {
            ReadRecord(data, type);
            AddBezier(form, ToDevicePoints(form, lineTo));
            if (lineTo)
                MoveCurrentToLast(form);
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
        /// <summary>
        /// Open polyline through the points; the current position is not used or changed.
        /// </summary>
        internal void PlayPolyline(MetaForm form, byte[] data, EmfTypeRecords type)
        {
            ReadRecord(data, type);
            AddPolyline(form, ToDevicePoints(form, false), false);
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
            // Option bits 0x2 and 0x4 mark a rectangle of 8 bytes; when both are absent the text
            // starts directly at offset 8.
            if ((options & 0x6) != 0)
            {
                clipRect = MetafileConstants.ReadRectangle16(arr, 8);
                sart += 8;
            }
            else
            {
                clipRect = new Rectangle();
            }

            // The bytes are decoded as single-byte characters with the default encoding.
            text = Encoding.Default.GetString(MetafileConstants.ReadBytes(arr, sart, count));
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
                text = Encoding.Default.GetString(MetafileConstants.ReadBytes(arr, offsetToString, chcount));
            }
        }
        /// <summary>
        /// Writes the text at its reference point in the text colour, with the selected font's
        /// height mapped to device units and its escapement as the rotation. The reference point
        /// is the top of the text unless the alignment asks for the bottom (8) or the baseline
        /// (24), while DXF text stands on its baseline, so top-aligned text is moved down by its
        /// height.
        /// </summary>
        internal void PlayTextOut(MetaForm form, byte[] data, EmfTypeRecords type)
        {
            ReadRecord(data, type);
            string value = text == null ? string.Empty : text.Replace(MetafileConstants.NullCharText, "");
            if (value.Length == 0)
                return;
            GdiFont font = form.textState;
            float height = font == null ? 0 : Math.Abs((float)form.ScaleLengthY((int)font.FontSize));
            if (height == 0)
                height = font == null ? 1 : font.FontSize;
            DXFData dxfData = form.dxfData;
            dxfData.Clear();
            DXFPoint point = ToOutput(form, ToDevice(form, referencePoint.X, referencePoint.Y));
            if ((form.textAlign & 24) == 0)
                point.Y -= height;
            dxfData.point = point;
            dxfData.height = height;
            dxfData.rotation = font == null ? 0 : font.Rotation;
            dxfData.color = form.textColor;
            dxfData.text = value;
            form.dxfExporter.AddText(dxfData);
        }

    }
    /// <summary>
    /// 
    /// </summary>
    internal abstract class RecordBase
    {
        /// <summary>
        /// A point record: two 32-bit values x, y in enhanced records; 16-bit y then x in the
        /// 16-bit format.
        /// </summary>
        internal static Point ReadPoint(byte[] data, EmfTypeRecords type)
        {
            if (type == EmfTypeRecords.Wmf)
                return new Point(MetafileConstants.ReadInt16(data, 2), MetafileConstants.ReadInt16(data, 0));
            return MetafileConstants.ReadPoint(data, 0);
        }
        /// <summary>
        /// Window extent (cx, cy), stored like a point.
        /// </summary>
        internal static Point ReadWindowExtent(byte[] data, EmfTypeRecords type)
        {
            return ReadPoint(data, type);
        }
        /// <summary>
        /// Viewport extent or origin of an enhanced record.
        /// </summary>
        internal static Point ReadViewportPoint(byte[] data)
        {
            return ReadPoint(data, EmfTypeRecords.Emf);
        }
        /// <summary>
        /// Mode of a one-parameter record: 32-bit in enhanced records, 16-bit otherwise.
        /// </summary>
        internal static int ReadMode(byte[] data, EmfTypeRecords type)
        {
            if (type == EmfTypeRecords.Wmf)
                return MetafileConstants.ReadInt16(data, 0);
            return MetafileConstants.ReadInt32(data, 0);
        }
        /// <summary>
        /// The binary raster operation of a SetROP2 record.
        /// </summary>
        internal static Rop2Mode aas(byte[] data)
        {
            return (Rop2Mode)MetafileConstants.ReadInt32(data, 0);
        }
        /// <summary>
        /// Text alignment flags of a SetTextAlign record.
        /// </summary>
        internal static int aas(byte[] data, EmfTypeRecords type)
        {
            return ReadMode(data, type);
        }
        /// <summary>
        /// Reads a colour at offset and returns its DXF colour number. GDI colours are
        /// COLORREF (red, green, blue bytes); EMF+ colours are 32-bit ARGB (blue, green, red,
        /// alpha bytes).
        /// </summary>
        internal static int aas(byte[] data, EmfTypeRecords type, int offset)
        {
            Color color;
            if (type == EmfTypeRecords.EmfPlus)
                color = Color.FromArgb(data[offset + 2], data[offset + 1], data[offset]);
            else
                color = Color.FromArgb(data[offset], data[offset + 1], data[offset + 2]);
            return DXFExport.ColorToDXF(color);
        }
        /// <summary>
        /// SelectObject: a handle with the stock flag picks a default object by index (a copy,
        /// so later changes do not alter the defaults). The null pen and brush select objects
        /// with colour -1, which draw nothing; they are not null because the EMF+ records change
        /// the current pen and brush in place.
        /// Otherwise the object created under that handle becomes the current font, pen or brush.
        /// Unknown handles change nothing.
        /// </summary>
        internal static void aas(byte[] data, MetaForm form, EmfTypeRecords type)
        {
            long handle = type == EmfTypeRecords.Wmf ? (long)(ushort)MetafileConstants.ReadInt16(data, 0) : (long)MetafileConstants.ReadUInt32(data, 0);
            if ((handle & MetafileConstants.StockObjectFlag) != 0)
            {
                switch ((int)(handle & ~MetafileConstants.StockObjectFlag))
                {
                    case MetafileConstants.WhiteBrush: form.SetBrushState(CopyBrush(MetafileConstants.WhiteOpaqueFill)); break;
                    case MetafileConstants.LightGrayBrush: form.SetBrushState(CopyBrush(MetafileConstants.NearWhiteFill)); break;
                    case MetafileConstants.GrayBrush: form.SetBrushState(CopyBrush(MetafileConstants.ThinLineStyle)); break;
                    case MetafileConstants.DarkGrayBrush: form.SetBrushState(CopyBrush(MetafileConstants.LightGrayFill)); break;
                    case MetafileConstants.BlackBrush: form.SetBrushState(CopyBrush(MetafileConstants.DarkLineStyle)); break;
                    case MetafileConstants.NullBrush: form.SetBrushState(new GdiBrush { ColorIndex = -1, PatternStyle = -1, HatchIndex = -1 }); break;
                    case MetafileConstants.WhitePen: form.SetPenState(CopyPen(MetafileConstants.FullOpaqueFontStyle)); break;
                    case MetafileConstants.BlackPen: form.SetPenState(CopyPen(MetafileConstants.DefaultFontStyle)); break;
                    case MetafileConstants.NullPen: form.SetPenState(new GdiPen { LineStyle = -1 }); break;
                    case MetafileConstants.OemFixedFont:
                    case MetafileConstants.AnsiFixedFont:
                    case MetafileConstants.SystemFixedFont: form.SetTextState(CopyFont(MetafileConstants.MonospacedFont)); break;
                    case MetafileConstants.AnsiVarFont: form.SetTextState(CopyFont(MetafileConstants.SansSerifFont)); break;
                    case MetafileConstants.SystemFont: form.SetTextState(CopyFont(MetafileConstants.SystemFont12)); break;
                    case MetafileConstants.DeviceDefaultFont: form.SetTextState(CopyFont(MetafileConstants.DialogFont)); break;
                }
                return;
            }
            GdiObject obj = form.gdiObjects[handle] as GdiObject;
            if (obj == null)
                return;
            switch (obj.Type)
            {
                case GDITypeObject.Font: form.SetTextState((GdiFont)obj); break;
                case GDITypeObject.Pen: form.SetPenState((GdiPen)obj); break;
                case GDITypeObject.Brush: form.SetBrushState((GdiBrush)obj); break;
            }
        }
        private static GdiBrush CopyBrush(GdiBrush brush)
        {
            return new GdiBrush { ColorIndex = brush.ColorIndex, PatternStyle = brush.PatternStyle, HatchIndex = brush.HatchIndex };
        }
        private static GdiPen CopyPen(GdiPen pen)
        {
            return new GdiPen { LineStyle = pen.LineStyle, PenWidth = pen.PenWidth, PenColorIndex = pen.PenColorIndex };
        }
        private static GdiFont CopyFont(GdiFont font)
        {
            return new GdiFont(font.FontName, font.FontSize, font.FontStyle);
        }
        /// <summary>
        /// Header: an enhanced metafile header (signature " EMF" at byte 32) gives the bounds and
        /// the resolution from the device size in pixels over its size in millimetres; an EMF+
        /// header gives its flags (bit 0 set for a video display reference, clear for a printer)
        /// and its logical DPI at bytes 8 and 12.
        /// </summary>
        internal static PrinterMetrics ReadHeader(byte[] data, EmfTypeRecords type)
        {
            PrinterMetrics metrics = new PrinterMetrics();
            if (data.Length >= MetafileConstants.HeaderMillimetersSizeOffset + 8 && MetafileConstants.ReadInt32(data, MetafileConstants.HeaderSignatureOffset) == 0x464D4520)
            {
                metrics.Bounds = MetafileConstants.ReadRectangle(data, MetafileConstants.HeaderBoundsOffset);
                Point device = MetafileConstants.ReadPoint(data, MetafileConstants.HeaderDeviceSizeOffset);
                Point millimeters = MetafileConstants.ReadPoint(data, MetafileConstants.HeaderMillimetersSizeOffset);
                if (millimeters.X > 0)
                    metrics.DpiX = (int)Math.Round(device.X * 25.4 / millimeters.X);
                if (millimeters.Y > 0)
                    metrics.DpiY = (int)Math.Round(device.Y * 25.4 / millimeters.Y);
            }
            else if (data.Length >= 16)
            {
                metrics.Mode = MetafileConstants.ReadInt32(data, 4);
                metrics.DpiX = MetafileConstants.ReadInt32(data, 8);
                metrics.DpiY = MetafileConstants.ReadInt32(data, 12);
            }
            return metrics;
        }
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
        /// <summary>
        /// Poly-polyline: one open polyline per stored count. The reader keeps enhanced Y values
        /// negated, so they are negated back before mapping to device space.
        /// </summary>
        internal void DrawPolyPolyline(MetaForm form, byte[] data, EmfTypeRecords type)
        {
            ReadRecord(data, type);
            int ySign = type == EmfTypeRecords.Wmf ? 1 : -1;
            int start = 0;
            for (int i = 0; i < polygonCount && start < pointCount; i++)
            {
                int count = Math.Min(polygonPointCounts[i], pointCount - start);
                if (count <= 0)
                    continue;
                PointF[] points = new PointF[count];
                for (int j = 0; j < count; j++)
                    points[j] = ToDevice(form, xCoords[start + j], ySign * yCoords[start + j]);
                AddPolyline(form, points, false);
                start += count;
            }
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
        /// <summary>
        /// Polyline-to: lines from the current position through the points, which then leaves
        /// the current position at the last point.
        /// </summary>
        internal void DrawPolylineTo(MetaForm form, byte[] data, EmfTypeRecords type)
        {
            ReadRecord(data, type);
            AddPolyline(form, ToDevicePoints(form, true), false);
            MoveCurrentToLast(form);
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
        /// <summary>
        /// Polygon: filled with the selected brush, then outlined and closed with the pen.
        /// </summary>
        internal void DrawPolygon(MetaForm form, byte[] data, EmfTypeRecords type)
        {
            ReadRecord(data, type);
            PointF[] points = ToDevicePoints(form, false);
            AddFill(form, points);
            AddPolyline(form, points, true);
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
            recordSize = MetafileConstants.ReadInt32(arr, 0);

            // The value is read and discarded; only the region values after it are kept.
            MetafileConstants.ReadInt32(arr, 4);

            // The region is read as four floats: X, Y, width and height.
            regionX = MetafileConstants.ReadSingle(arr, 8);
            regionY = MetafileConstants.ReadSingle(arr, 12);
            regionWidth = MetafileConstants.ReadSingle(arr, 16);
            regionHeight = MetafileConstants.ReadSingle(arr, 20);
        }
        /// <summary>
        /// Reads a drawing record of the given format.
        /// </summary>
        internal void ReadImageRecord(byte[] data, EmfTypeRecords type)
        {
            ReadRecord(data, type);
        }
        /// <summary>
        /// Reads an EMF+ image object: version, then the image type (1 bitmap, 2 metafile). A
        /// bitmap holds width, height, stride, pixel format and a type (0 raw pixels, 1 a
        /// compressed file such as PNG or JPEG) before its data at byte 28; a metafile holds its
        /// type and data size before its data at byte 16.
        /// </summary>
        internal void ReadImageRecord(byte[] data)
        {
            ReleaseImage();
            if (data.Length < 16)
                return;
            int imageType = MetafileConstants.ReadInt32(data, 4);
            if (imageType == (int)DrawImageType.Bitmap && data.Length >= 28)
            {
                int width = MetafileConstants.ReadInt32(data, 8);
                int height = MetafileConstants.ReadInt32(data, 12);
                int stride = MetafileConstants.ReadInt32(data, 16);
                PixelFormat format = (PixelFormat)MetafileConstants.ReadInt32(data, 20);
                if (MetafileConstants.ReadInt32(data, 24) == 1)
                    image = LoadImage(data, 28, data.Length - 28, false);
                else if (width > 0 && height > 0 && stride > 0 && 28 + (long)stride * height <= data.Length)
                {
                    GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
                    try
                    {
                        using (Bitmap raw = new Bitmap(width, height, stride, format, Marshal.UnsafeAddrOfPinnedArrayElement(data, 28)))
                            image = new Bitmap(raw);
                    }
                    finally
                    {
                        pin.Free();
                    }
                }
            }
            else if (imageType == (int)DrawImageType.Metafile)
                image = LoadImage(data, 16, Math.Min(MetafileConstants.ReadInt32(data, 12), data.Length - 16), true);
        }
        private static Image LoadImage(byte[] data, int offset, int count, bool isMetafile)
        {
            if (count <= 0)
                return null;
            MemoryStream stream = new MemoryStream(data, offset, count);
            if (isMetafile)
                return new Metafile(stream);
            return Image.FromStream(stream);
        }
        /// <summary>
        /// Releases the image read for the current record.
        /// </summary>
        internal void ReleaseImage()
        {
            if (image != null)
            {
                image.Dispose();
                image = null;
            }
        }
    }
    internal abstract class ObjectRecordBase
    {
        /// <summary>
        /// The point of a MoveToEx record.
        /// </summary>
        internal static Point ReadMoveToPoint(byte[] data, EmfTypeRecords type)
        {
            return RecordBase.ReadPoint(data, type);
        }
    }
    internal abstract class StateRecordBase
    {
        /// <summary>
        /// The end point of a LineTo record.
        /// </summary>
        internal static Point ReadLineToPoint(byte[] data, EmfTypeRecords type)
        {
            return RecordBase.ReadPoint(data, type);
        }
    }
    internal abstract class ClipRecordBase
    {
        /// <summary>
        /// CreatePen: handle, then a logical pen (style, width as a point, colour). The pen
        /// colour is kept as a DXF colour number in LineStyle, where the form reads it, and the
        /// width is mapped to device units. The null pen style gets colour -1, which draws
        /// nothing.
        /// </summary>
        internal static GdiPen ReadPen(byte[] data, MetaForm form, EmfTypeRecords type)
        {
            GdiPen pen = new GdiPen();
            pen.Id = MetafileConstants.ReadUInt32(data, 0);
            int style = MetafileConstants.ReadInt32(data, 4) & MetafileConstants.PenStyleMask;
            pen.PenWidth = Math.Abs(form.ScaleLengthX(MetafileConstants.ReadInt32(data, 8)));
            pen.LineStyle = style == MetafileConstants.PenNull ? -1 : RecordBase.aas(data, type, 16);
            return pen;
        }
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

        /// <summary>
        /// CreateBrushIndirect: handle, style, colour (COLORREF), hatch. HatchIndex holds the
        /// brush colour as a DXF colour number and PatternStyle the hatch style (-1 when not
        /// hatched), as for EMF+ brushes; the hollow brush gets colour -1, which fills nothing.
        /// </summary>
        internal static GdiBrush ReadBrush(byte[] data, MetaForm form, EmfTypeRecords type)
        {
            GdiBrush brush = new GdiBrush();
            brush.Id = MetafileConstants.ReadUInt32(data, 0);
            int style = MetafileConstants.ReadInt32(data, 4);
            brush.PatternStyle = style == MetafileConstants.BrushHatched ? MetafileConstants.ReadInt32(data, 12) : -1;
            brush.ColorIndex = brush.PatternStyle;
            brush.HatchIndex = style == MetafileConstants.BrushNull ? -1 : RecordBase.aas(data, type, 8);
            return brush;
        }
    }

    /// <summary>
    /// 
    /// </summary>
    internal class PenStyleHolder
    {
        /// <summary>
        /// Reads a font. Enhanced records (ExtCreateFontIndirectW) hold the handle and a logical
        /// font: height, escapement in tenths of a degree, weight, italic, underline, strike-out
        /// and a 32-character face name. An EMF+ font object holds version, em size, size unit,
        /// style flags (1 bold, 2 italic, 4 underline, 8 strike-out), a reserved field, the name
        /// length and the family name; its size is turned into pixels at 96 DPI.
        /// FontStyle uses the EMF+ flag values in both cases.
        /// </summary>
        internal static GdiFont ReadFont(byte[] data, EmfTypeRecords type)
        {
            GdiFont font = new GdiFont();
            if (type == EmfTypeRecords.EmfPlus)
            {
                font.FontSize = MetafileConstants.ReadSingle(data, 4) * UnitToPixels(MetafileConstants.ReadInt32(data, 8));
                font.FontStyle = MetafileConstants.ReadInt32(data, 12);
                int length = MetafileConstants.ReadInt32(data, 20);
                font.FontName = new string(MetafileConstants.ReadWideChars(data, 24, length));
                font.Weight = (font.FontStyle & 1) != 0 ? 700 : 400;
                font.Italic = (font.FontStyle & 2) != 0;
                font.Underline = (font.FontStyle & 4) != 0;
                font.Strikeout = (font.FontStyle & 8) != 0;
                return font;
            }
            font.Id = MetafileConstants.ReadUInt32(data, 0);
            font.FontSize = Math.Abs(MetafileConstants.ReadInt32(data, MetafileConstants.EmfFontHeightOffset));
            font.Rotation = MetafileConstants.ReadInt32(data, MetafileConstants.EmfFontEscapementOffset) / 10;
            font.Weight = MetafileConstants.ReadInt32(data, MetafileConstants.EmfFontWeightOffset);
            font.Italic = data[MetafileConstants.EmfFontItalicOffset] != 0;
            font.Underline = data[MetafileConstants.EmfFontUnderlineOffset] != 0;
            font.Strikeout = data[MetafileConstants.EmfFontStrikeOutOffset] != 0;
            string name = new string(MetafileConstants.ReadWideChars(data, MetafileConstants.EmfFontFaceNameOffset, MetafileConstants.FaceNameLength));
            int end = name.IndexOf('\0');
            font.FontName = end >= 0 ? name.Substring(0, end) : name;
            font.FontStyle = (font.Weight >= 700 ? 1 : 0) | (font.Italic ? 2 : 0) | (font.Underline ? 4 : 0) | (font.Strikeout ? 8 : 0);
            return font;
        }
        /// <summary>
        /// Pixels per unit at 96 DPI for the EMF+ units: world, display and pixel are kept,
        /// then point, inch, document (1/300 inch) and millimetre.
        /// </summary>
        private static float UnitToPixels(int unit)
        {
            switch (unit)
            {
                case 3: return 96f / MetafileConstants.PointsPerInch;
                case 4: return 96f;
                case 5: return 96f / 300f;
                case 6: return 96f / 25.4f;
                default: return 1f;
            }
        }
    }
    /// <summary>
    /// 
    /// </summary>
    internal class BrushStyleHolder
    {
        /// <summary>
        /// ModifyWorldTransform: a 2x3 matrix of six floats (M11, M12, M21, M22, dx, dy), then the
        /// mode. The identity mode gives the identity matrix whatever the record holds.
        /// </summary>
        internal static AffineTransform ReadWorldTransform(byte[] data, EmfTypeRecords type)
        {
            AffineTransform transform = new AffineTransform();
            transform.Mode = MetafileConstants.ReadInt32(data, MetafileConstants.TransformModeOffset);
            if (transform.Mode != MetafileConstants.TransformIdentity)
            {
                for (int i = 0; i < 6; i++)
                    transform.Elements[i] = MetafileConstants.ReadSingle(data, MetafileConstants.TransformOffset + i * 4);
            }
            return transform;
        }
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
        /// <summary>
        /// Draws the typed points: a move-to starts a new figure, line-to points are joined by
        /// lines, Bezier-to points come in threes after the previous point, and the close-figure
        /// bit adds a line back to the figure's start. The current position ends at the last
        /// point.
        /// </summary>
        internal void DrawTypedPoints(byte[] data, MetaForm form, EmfTypeRecords type)
        {
            ReadRecord(data, type);
            PointF current = ToDevice(form, form.currentPosition.X, form.currentPosition.Y);
            PointF figureStart = current;
            for (int i = 0; i < pointCount && i < pointTypes.Length; i++)
            {
                PointF point = ToDevice(form, xCoords[i], yCoords[i]);
                int pointType = pointTypes[i] & ~MetafileConstants.PointTypeCloseFigure;
                if (pointType == MetafileConstants.PointTypeMoveTo)
                    figureStart = point;
                else if (pointType == MetafileConstants.PointTypeBezierTo && i + 2 < pointCount)
                {
                    PointF[] bezier = new PointF[] { current, point, ToDevice(form, xCoords[i + 1], yCoords[i + 1]), ToDevice(form, xCoords[i + 2], yCoords[i + 2]) };
                    AddBezier(form, bezier);
                    i += 2;
                    point = bezier[3];
                }
                else
                    AddPolyline(form, new PointF[] { current, point }, false);
                current = point;
                if ((pointTypes[i] & MetafileConstants.PointTypeCloseFigure) != 0)
                {
                    AddPolyline(form, new PointF[] { current, figureStart }, false);
                    current = figureStart;
                }
            }
            if (pointCount > 0)
                form.currentPosition = new Point(xCoords[pointCount - 1], yCoords[pointCount - 1]);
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
        /// <summary>
        /// Rectangle: filled with the selected brush, then outlined with the pen.
        /// </summary>
        internal void DrawRectangle(byte[] data, MetaForm form, EmfTypeRecords type)
        {
            ReadRecord(data, type);
            PointF[] corners = new PointF[] {
                ToDevice(form, bounds.Left, bounds.Top), ToDevice(form, bounds.Right, bounds.Top),
                ToDevice(form, bounds.Right, bounds.Bottom), ToDevice(form, bounds.Left, bounds.Bottom) };
            AddFill(form, corners);
            AddPolyline(form, corners, true);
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
        public float[] Elements = new float[] { 1, 0, 0, 1, 0, 0 };
    }
    /// <summary>
    /// Field readers for EMF+ records, which hold floats, 16-bit compressed coordinates and
    /// bit fields in the record flags.
    /// </summary>
    internal abstract partial class RecordFactory
    {
        /// <summary>
        /// The object type of an Object record: the 7 bits at shift in the flags. EMF+ numbers
        /// them from 1 (brush) in the order of TypeObject, which starts at 0.
        /// </summary>
        internal static TypeObject ObjectTypeFromFlags(int flags, int shift)
        {
            return (TypeObject)(((flags >> shift) & 0x7F) - 1);
        }
        /// <summary>
        /// The 4-bit field at shift in a flags value.
        /// </summary>
        internal static int FlagNibble(int flags, int shift)
        {
            return (flags >> shift) & 0xF;
        }
        /// <summary>
        /// The offset of a pen object's brush: the pen data (version, type, flags, unit, width)
        /// takes 20 bytes and the optional data the flags announce follows in flag order: a
        /// 24-byte transform, six 4-byte values, a counted list of dash floats, the alignment, a
        /// counted list of compound floats and two custom caps of stated byte size.
        /// </summary>
        internal static int PenBrushOffset(byte[] data, int penFlags)
        {
            int offset = 20;
            if ((penFlags & 0x1) != 0)
                offset += 24;
            for (int flag = 0x2; flag <= 0x80; flag <<= 1)
            {
                if ((penFlags & flag) != 0)
                    offset += 4;
            }
            if ((penFlags & 0x100) != 0)
                offset += 4 + 4 * MetafileConstants.ReadInt32(data, offset);
            if ((penFlags & 0x200) != 0)
                offset += 4;
            if ((penFlags & 0x400) != 0)
                offset += 4 + 4 * MetafileConstants.ReadInt32(data, offset);
            if ((penFlags & 0x800) != 0)
                offset += 4 + MetafileConstants.ReadInt32(data, offset);
            if ((penFlags & 0x1000) != 0)
                offset += 4 + MetafileConstants.ReadInt32(data, offset);
            return offset;
        }
        /// <summary>
        /// The colour of the brush object at offset (version, type, then data) as a DXF colour
        /// number: a solid brush's colour, or a hatch brush's foreground colour after its style.
        /// </summary>
        internal static int ReadBrushColor(byte[] data, int offset)
        {
            int brushType = MetafileConstants.ReadInt32(data, offset + 4);
            return RecordBase.aas(data, EmfTypeRecords.EmfPlus, brushType == 1 ? offset + 12 : offset + 8);
        }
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
		/// Bounds; its left and top are subtracted from device coordinates
		/// </summary>
		public Rectangle Bounds;
		/// <summary>
		/// Horizontal resolution, dots per inch
		/// </summary>
		public int DpiX = 96;
		/// <summary>
		/// Vertical resolution, dots per inch
		/// </summary>
		public int DpiY = 96;
	}
}
