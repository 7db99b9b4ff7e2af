/*
 * Collects the byte offsets, field sizes, GDI enumeration values and default objects used to parse
 * and replay metafile records, together with little-endian readers that the record readers call
 * with offsets into a record's data. The offsets index the data array handed to each reader, so
 * they line up only with data laid out that way. The stock-object indices choose, in the
 * SelectObject handling, which brush, pen or font template is copied into the current drawing
 * state.
 */
namespace GdiObjects
{
	/// <summary>
	/// This is class for metafile constants and default GDI objects
	/// </summary>
    internal abstract partial class MetafileConstants
    {
        // enhanced metafile header offsets
        internal const byte HeaderBoundsOffset = 0;
        /// <summary>
        /// The header starts with two 16-byte rectangles, bounds and then frame, so the signature
        /// falls at 32. ReadHeader checks a 32-bit value there before it uses the later fields.
        /// </summary>
        internal const byte HeaderFrameOffset = 16;
        internal const byte HeaderSignatureOffset = 32;
        internal const byte HeaderRecordCountOffset = 44;
        /// <summary>
        /// Device size and millimetre size are each an x,y pair of 32-bit values, so ReadHeader
        /// needs at least 72 + 8 = 80 bytes. It derives DPI as pixels times 25.4 over millimetres,
        /// e.g. 1920 px across 508 mm gives 1920 * 25.4 / 508 = 96.
        /// </summary>
        internal const byte HeaderDeviceSizeOffset = 64;
        internal const byte HeaderMillimetersSizeOffset = 72;

        // placeable metafile header
        internal const uint PlaceableKey = 2596720087u;
        /// <summary>
        /// The key is a 32-bit value at offset 0. The bounds follow as four 16-bit values at 6, 8,
        /// 10 and 12, and the units-per-inch value sits at 14, all within 22 bytes; offsets 4 and 5
        /// have no constant.
        /// </summary>
        internal const byte PlaceableHeaderSize = 22;
        internal const byte PlaceableKeyOffset = 0;
        internal const byte PlaceableLeftOffset = 6;
        internal const byte PlaceableTopOffset = 8;
        internal const byte PlaceableRightOffset = 10;
        internal const byte PlaceableBottomOffset = 12;
        internal const byte PlaceableInchOffset = 14;

        // metafile header and record layout
        internal const byte WmfHeaderTypeOffset = 0;
        /// <summary>
        /// A record in the 16-bit format starts with a 4-byte size followed by a 2-byte function
        /// number, which makes the record header 6 bytes long.
        /// </summary>
        internal const byte WmfHeaderSizeOffset = 2;
        internal const byte RecordSizeOffset = 0;
        internal const byte RecordFunctionOffset = 4;
        internal const byte RecordParamSize = 2;
        internal const byte RecordDataOffset = 0;

        // stock objects
        internal const long StockObjectFlag = 2147483648L;
        internal const byte WhiteBrush = 0;
        internal const byte LightGrayBrush = 1;
        internal const byte GrayBrush = 2;
        internal const byte DarkGrayBrush = 3;
        internal const byte BlackBrush = 4;
        internal const byte NullBrush = 5;
        internal const byte WhitePen = 6;
        internal const byte BlackPen = 7;
        internal const byte NullPen = 8;
        /// <summary>
        /// Index 9 has no constant, so a stock handle with that index matches no case in
        /// SelectObject and changes nothing.
        /// </summary>
        internal const byte OemFixedFont = 10;
        internal const byte AnsiFixedFont = 11;
        internal const byte AnsiVarFont = 12;
        internal const byte SystemFont = 13;
        internal const byte DeviceDefaultFont = 14;
        internal const byte DefaultPalette = 15;
        internal const byte SystemFixedFont = 16;

        // record bounds
        internal const byte BoundsLeftOffset = 0;
        internal const byte BoundsTopOffset = 4;
        internal const byte BoundsRightOffset = 8;
        /// <summary>
        /// ReadRectangle finds the bottom edge at BoundsRightOffset plus one int field, which is
        /// 12; 16 is the size of the whole rectangle.
        /// </summary>
        internal const byte BoundsEndOffset = 16;

        internal const byte ObjectTypeOffset = 0;
        internal const byte ObjectFlagsOffset = 2;
        internal const byte ObjectDataOffset = 6;

        // polygons
        internal const byte PolyCountOffset = 16;
        internal const byte PolyPointCountOffset = 20;
        internal const byte WmfPolyCountOffset = 0;
        internal const byte WmfPolyCountsStart = 2;

        // text output
        internal const byte TextReferenceOffset = 28;
        /// <summary>
        /// The reference point at 28 is read as two 32-bit values, the character count sits at 36
        /// and the string's offset at 40. The text reader subtracts 8 from the stored string offset
        /// before using it.
        /// </summary>
        internal const byte TextCharCountOffset = 36;
        internal const byte TextStringOffset = 40;
        internal const byte TextOptionsOffset = 44;
        internal const byte TextRectOffset = 48;
        /// <summary>
        /// In the 16-bit text record the count is at 4 and the options at 6. The 8-byte clip
        /// rectangle at 8 is present only when option bit 0x2 or 0x4 is set; otherwise the text
        /// starts at 8.
        /// </summary>
        internal const byte WmfTextCountOffset = 4;
        internal const byte WmfTextOptionsOffset = 6;
        internal const byte WmfTextRectOffset = 8;

        internal const byte ShortFieldSize = 2;
        internal const byte IntFieldSize = 4;

        // fonts
        internal const byte EmfFontHeightOffset = 4;
        internal const byte EmfFontEscapementOffset = 12;
        internal const byte EmfFontWeightOffset = 20;
        internal const byte EmfFontItalicOffset = 24;
        internal const byte EmfFontUnderlineOffset = 25;
        internal const byte EmfFontStrikeOutOffset = 26;
        internal const byte EmfFontFaceNameOffset = 32;
        /// <summary>
        /// The face name is read as 32 UTF-16 characters, 64 bytes, and cut at the first null
        /// character.
        /// </summary>
        internal const byte FaceNameLength = 32;
        internal const byte WmfFontHeightOffset = 0;
        internal const byte WmfFontWeightOffset = 8;
        internal const byte WmfFontItalicOffset = 10;
        internal const byte WmfFontUnderlineOffset = 11;
        internal const byte WmfFontStrikeOutOffset = 12;
        internal const byte WmfFontFaceNameOffset = 18;
        internal const byte WmfFaceNameLength = 32;

        // world transform
        internal const byte TransformOffset = 0;
        /// <summary>
        /// The matrix of six 4-byte floats fills bytes 0 to 23, so the mode follows at 24.
        /// </summary>
        internal const byte TransformModeOffset = 24;
        /// <summary>
        /// This is pi / 180 as a float, for turning degrees into radians.
        /// </summary>
        internal const float DegreesToRadians = 0.017453292f;

        // poly draw
        internal const byte PolyDrawCountOffset = 16;
        internal const byte PolyDrawPointsOffset = 20;
        /// <summary>
        /// Close-figure is a bit added to the other types. DrawTypedPoints clears bit 0 and
        /// compares the rest as a whole value, because MoveTo (6) shares bits with LineTo (2) and
        /// BezierTo (4). For example, a type byte of 7 is a move-to that also closes the figure.
        /// </summary>
        internal const byte PointTypeCloseFigure = 1;
        internal const byte PointTypeLineTo = 2;
        internal const byte PointTypeBezierTo = 4;
        internal const byte PointTypeMoveTo = 6;

        // mapping modes
        internal const byte MapModeText = 1;
        internal const byte MapModeLoMetric = 2;
        internal const byte MapModeHiMetric = 3;
        internal const byte MapModeLoEnglish = 4;
        internal const byte MapModeHiEnglish = 5;
        internal const byte MapModeTwips = 6;
        internal const byte MapModeIsotropic = 7;
        internal const byte MapModeAnisotropic = 8;

        // world transform modes
        internal const byte TransformIdentity = 1;
        internal const byte TransformLeftMultiply = 2;
        internal const byte TransformRightMultiply = 3;

        // units per inch
        internal const byte PointsPerInch = 72;
        internal const int HiMetricPerInch = 2540;
        internal const byte LoMetricPerInch = 254;
        internal const int HiEnglishPerInch = 1000;
        internal const byte LoEnglishPerInch = 100;
        internal const int TwipsPerInch = 1440;

        internal const byte WmfRecordHeaderSize = 6;
        internal const byte MinRecordSize = 12;

        // brush styles
        internal const byte BrushSolid = 0;
        internal const byte BrushNull = 1;
        /// <summary>
        /// Null and hollow are two names for the same style value 1; ReadBrush gives that style
        /// colour -1, so it fills nothing.
        /// </summary>
        internal const byte BrushHollow = 1;
        /// <summary>
        /// Only the hatched style makes ReadBrush read a hatch style at byte 12; every other style
        /// stores -1 in its place.
        /// </summary>
        internal const byte BrushHatched = 2;
        internal const byte BrushPattern = 3;
        internal const byte BrushIndexed = 4;
        internal const byte BrushDibPattern = 5;
        internal const byte BrushDibPatternPt = 6;
        internal const byte BrushPattern8x8 = 7;
        internal const byte BrushDibPattern8x8 = 8;
        internal const byte BrushMonoPattern = 9;

        // pen styles
        internal const byte PenSolid = 0;
        internal const byte PenDash = 1;
        internal const byte PenDot = 2;
        internal const byte PenDashDot = 3;
        internal const byte PenDashDotDot = 4;
        internal const byte PenNull = 5;
        internal const byte PenInsideFrame = 6;
        internal const byte PenUserStyle = 7;
        internal const byte PenAlternate = 8;
        /// <summary>
        /// The low four bits of a pen style hold the line style, and ReadPen keeps only those. End
        /// cap and join sit in the next two nibbles, 0xF00 and 0xF000. For example, 0x2201 splits
        /// into line style 1 (dash), end cap 0x200 (flat) and join 0x2000 (miter).
        /// </summary>
        internal const byte PenStyleMask = 15;
        internal const byte PenEndCapRound = 0;
        internal const int PenEndCapSquare = 256;
        internal const int PenEndCapFlat = 512;
        internal const int PenEndCapMask = 3840;
        internal const int PenJoinRound = 0;
        internal const int PenJoinBevel = 4096;
        internal const int PenJoinMiter = 8192;
        internal const int PenJoinMask = 61440;

        // rectangle offsets in 16-bit records
        internal const byte WmfRectBottomOffset = 0;
        internal const byte WmfRectRightOffset = 2;
        internal const byte WmfRectTopOffset = 4;
        internal const byte WmfRectLeftOffset = 6;

        /// <summary>
        /// This is a one-character string holding '\0'; text playback removes every occurrence of
        /// it before writing the text.
        /// </summary>
        internal static readonly string NullCharText = string.Format("{0}", '\0');

        /// <summary>
        /// These are the brush templates for the stock indices. HatchIndex is the field the fill
        /// code reads as the colour, so these values are what a selected stock brush fills with.
        /// </summary>
        internal static readonly GdiBrush WhiteOpaqueFill = new GdiBrush { HatchIndex = 255, ColorIndex = 0 };
        internal static readonly GdiBrush NearWhiteFill = new GdiBrush { HatchIndex = 254, ColorIndex = 0 };
        internal static readonly GdiBrush ThinLineStyle = new GdiBrush { HatchIndex = 8, ColorIndex = 0 };
        internal static readonly GdiBrush LightGrayFill = new GdiBrush { HatchIndex = 251, ColorIndex = 0 };
        internal static readonly GdiBrush DarkLineStyle = new GdiBrush { HatchIndex = 7, ColorIndex = 0 };
        internal static readonly GdiBrush NoFillStyle = null;

        /// <summary>
        /// These are the pen templates for the stock white and black pens. The line code reads
        /// LineStyle as the colour number, so these LineStyle values are the pens' colours.
        /// </summary>
        internal static readonly GdiPen FullOpaqueFontStyle = new GdiPen { LineStyle = 255, PenWidth = 1f, PenColorIndex = 0 };
        internal static readonly GdiPen DefaultFontStyle = new GdiPen { LineStyle = 7, PenWidth = 1f, PenColorIndex = 0 };
        internal static readonly GdiPen NoFontStyle = null;

        /// <summary>
        /// These are the font templates for the stock fonts; the three fixed-pitch stock fonts all
        /// map to MonospacedFont.
        /// </summary>
        internal static readonly GdiFont MonospacedFont = new GdiFont { FontSize = 10f, FontName = "Monospaced" };
        internal static readonly GdiFont SansSerifFont = new GdiFont { FontSize = 10f, FontName = "SanSerif" };
        internal static readonly GdiFont SystemFont12 = new GdiFont { FontSize = 12f, FontName = "System" };
        internal static readonly GdiFont DialogFont = new GdiFont { FontSize = 10f, FontName = "Dialog" };

        // little-endian field readers; offsets are relative to the record data passed in, which
        // starts after the record type and size
        internal static short ReadInt16(byte[] arr, int offset)
        {
            // Bytes are read little-endian, low byte first, so 0x34, 0x12 gives 0x1234. The cast
            // to short restores the sign, so 0xFF, 0xFF gives -1 rather than 65535. There is no
            // bounds check: offset + 1 must lie inside the array, or an IndexOutOfRangeException
            // is thrown.
            return (short)(arr[offset] | (arr[offset + 1] << 8));
        }
        internal static int ReadInt32(byte[] arr, int offset)
        {
            // The bytes are shifted into place and OR-ed together, low byte first. The top byte's
            // shift carries its high bit into the sign, so four 0xFF bytes give -1.
            return arr[offset] | (arr[offset + 1] << 8) | (arr[offset + 2] << 16) | (arr[offset + 3] << 24);
        }
        internal static uint ReadUInt32(byte[] arr, int offset)
        {
            // The same bits are reinterpreted, so four 0xFF bytes give 4294967295. Handles and ids
            // use this so a set top bit does not make them negative.
            return (uint)ReadInt32(arr, offset);
        }
        /// <summary>
        /// EMF+ coordinates, widths and angles are IEEE 4-byte floats.
        /// </summary>
        internal static float ReadSingle(byte[] arr, int offset)
        {
            // BitConverter reads in the machine's byte order, which matches the little-endian
            // records on little-endian hardware.
            return System.BitConverter.ToSingle(arr, offset);
        }
        /// <summary>
        /// Copies count bytes; a count running past the end is cut at the end of the array.
        /// </summary>
        internal static byte[] ReadBytes(byte[] arr, int offset, int count)
        {
            // An offset exactly at the end is allowed and yields an empty array; a negative or
            // larger offset also yields an empty array instead of throwing.
            if (offset < 0 || offset > arr.Length)
                return new byte[0];
            // The count is clamped to what remains and to zero: with 10 bytes, offset 8 and count
            // 5 give min(5, 2) = 2, and a negative count gives 0.
            count = System.Math.Max(0, System.Math.Min(count, arr.Length - offset));
            byte[] result = new byte[count];
            System.Array.Copy(arr, offset, result, 0, count);
            return result;
        }
        /// <summary>
        /// Reads count UTF-16 characters (two bytes each).
        /// </summary>
        internal static char[] ReadWideChars(byte[] arr, int offset, int count)
        {
            byte[] bytes = ReadBytes(arr, offset, count * 2);
            // Masking with ~1 drops a trailing odd byte, so only whole two-byte characters are
            // decoded: 5 bytes left for a count of 3 gives 4 bytes and 2 characters.
            // Encoding.Unicode is UTF-16 little-endian.
            return System.Text.Encoding.Unicode.GetChars(bytes, 0, bytes.Length & ~1);
        }
        /// <summary>
        /// A POINTL: two 32-bit values, x then y.
        /// </summary>
        internal static System.Drawing.Point ReadPoint(byte[] arr, int offset)
        {
            // The y value follows the x value four bytes further on.
            return new System.Drawing.Point(ReadInt32(arr, offset), ReadInt32(arr, offset + IntFieldSize));
        }
        /// <summary>
        /// A RECTL: left, top, right, bottom as 32-bit values.
        /// </summary>
        internal static System.Drawing.Rectangle ReadRectangle(byte[] arr, int offset)
        {
            int left = ReadInt32(arr, offset + BoundsLeftOffset);
            int top = ReadInt32(arr, offset + BoundsTopOffset);
            int right = ReadInt32(arr, offset + BoundsRightOffset);
            // The bottom edge is at BoundsRightOffset + 4 = 12. FromLTRB takes width and height as
            // right - left and bottom - top, so 10, 20, 110, 70 gives width 100 and height 50;
            // reversed edges give negative sizes.
            int bottom = ReadInt32(arr, offset + BoundsRightOffset + IntFieldSize);
            return System.Drawing.Rectangle.FromLTRB(left, top, right, bottom);
        }
        /// <summary>
        /// A 16-bit rectangle stored bottom, right, top, left.
        /// </summary>
        internal static System.Drawing.Rectangle ReadRectangle16(byte[] arr, int offset)
        {
            int bottom = ReadInt16(arr, offset + WmfRectBottomOffset);
            int right = ReadInt16(arr, offset + WmfRectRightOffset);
            int top = ReadInt16(arr, offset + WmfRectTopOffset);
            int left = ReadInt16(arr, offset + WmfRectLeftOffset);
            // The same FromLTRB rule applies once the four values have been read back from their
            // reversed storage.
            return System.Drawing.Rectangle.FromLTRB(left, top, right, bottom);
        }
        /// <summary>
        /// Reads the 32-bit mode value of a one-parameter record (map mode, background mode).
        /// </summary>
        internal static int ReadMode(byte[] arr, int offset)
        {
            // This is the same as ReadInt32; the separate name marks reads of one-parameter mode
            // records.
            return ReadInt32(arr, offset);
        }
    }
}
