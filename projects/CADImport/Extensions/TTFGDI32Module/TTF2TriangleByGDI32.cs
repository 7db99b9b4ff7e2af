namespace CADImport.Extensions.TTFGDI32Module
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Laid out field for field like the Win32 OUTLINETEXTMETRIC. Inserting, removing or retyping a
    /// member shifts every later offset.
    /// </summary>
    [
        StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)
    ]
    internal struct OutlineTextmetric
    {
        public uint otmSize;
        [MarshalAs(UnmanagedType.Struct)]
        public TEXTMETRIC otmTextMetrics;
        public byte otmFiller;
        [MarshalAs(UnmanagedType.Struct)]
        public PANOSE otmPanoseNumber;
        public uint otmfsSelection;
        public uint otmfsType;
        public int otmsCharSlopeRise;
        public int otmsCharSlopeRun;
        public int otmItalicAngle;
        public uint otmEMSquare;
        public int otmAscent;
        public int otmDescent;
        public uint otmLineGap;
        public uint otmsCapEmHeight;
        public uint otmsXHeight;
        [MarshalAs(UnmanagedType.Struct)]
        public RECT otmrcFontBox;
        public int otmMacAscent;
        public int otmMacDescent;
        public uint otmMacLineGap;
        public uint otmusMinimumPPEM;
        [MarshalAs(UnmanagedType.Struct)]
        public POINT otmptSubscriptSize;
        [MarshalAs(UnmanagedType.Struct)]
        public POINT otmptSubscriptOffset;
        [MarshalAs(UnmanagedType.Struct)]
        public POINT otmptSuperscriptSize;
        [MarshalAs(UnmanagedType.Struct)]
        public POINT otmptSuperscriptOffset;
        public uint otmsStrikeoutSize;
        public int otmsStrikeoutPosition;
        public int otmsUnderscoreSize;
        public int otmsUnderscorePosition;
        /// <summary>
        /// These four hold byte offsets from the start of the filled buffer to the name strings,
        /// not pointers.
        /// </summary>
        public int otmpFamilyName;
        public int otmpFaceName;
        public int otmpStyleName;
        public int otmpFullName;
    }

    [
        StructLayout(LayoutKind.Sequential, Pack=1, CharSet=CharSet.Auto)
    ]
    internal struct GlyphMetrics
    {
        public int gmBlackBoxX;
        public int gmBlackBoxY;
        public POINT gmptGlyphOrigin;
        public short gmCellIncX;
        public short gmCellIncY;
    }

    internal struct PointFX
    {
        [MarshalAs(UnmanagedType.Struct)]
        public Fixed x;
        [MarshalAs(UnmanagedType.Struct)]
        public Fixed y;
    }

    /// <summary>
    /// The value is val + fract / 65536, so val 1 with fract 16384 is 1.25. Field order matches
    /// Win32 FIXED.
    /// </summary>
    internal struct Fixed
    {
        public short fract;
        public short val;
    }

    internal struct TTPolygonHeader
    {
        public int cb;
        public int dwType;
        [MarshalAs(UnmanagedType.Struct)]
        public PointFX start;
    }

    /// <summary>
    /// The cpfx POINTFX entries follow this header directly in the outline buffer.
    /// </summary>
    internal struct TTPolyCurve
    {
        public short wType;
        public short cpfx;
    }

    /// <summary>
    /// For the identity transform, eM11 and eM22 have val 1, and eM12 and eM21 are zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct Mat2
    {
        [MarshalAs(UnmanagedType.Struct)]
        public Fixed eM11;
        [MarshalAs(UnmanagedType.Struct)]
        public Fixed eM12;
        [MarshalAs(UnmanagedType.Struct)]
        public Fixed eM21;
        [MarshalAs(UnmanagedType.Struct)]
        public Fixed eM22;
    }
}
