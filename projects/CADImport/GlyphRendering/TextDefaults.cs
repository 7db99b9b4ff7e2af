/*
 * Holds the numeric constants of glyph rendering and a few static values shared by all callers:
 * the decoration codes, one TextGlyphCache, a 1x1 bitmap, and the last scale, offset, width and
 * style.
 */
using System.Drawing;

using CADImport.Extensions;
using CADImport.Extensions.TTFGDI32Module;
using CADImport;
using GlyphRendering;


namespace GlyphRendering 
{
    internal abstract class TextDefaults
    {
       public const int MaxGlyphIndex = 5472;
       public const byte DefaultDepth = 0x10;
       public const double TinyValue = 1E-30;
       public const double DefaultWidth = 50;
       
       public const double SmallStep = 0.1;
       public const int DefaultMode = 0;

       public const double Tolerance = 0.01;

       public const double DefaultHeight = 40;
       /// <summary>
       /// Equals 1/65536; e.g. 98304 times it gives 1.5.
       /// </summary>
       public const double FixedPointUnit = 1.52587890625E-05;
       public const byte TrueColorBits = 0x18;
       public const byte LeftAlign = 0x01;
       public const byte CenterAlign = 0x02;
       public const int GlyphCacheSize = 256;
       public const uint GlyphIndexNone = 0;
       public const uint MinGlyphCode = 0x02;
       public const byte RightAlign = 0x2;
       public const byte TopAlign = 0x3;
       public const byte BottomAlign = 0x4;
       public const byte BaselineAlign = 0x5;
       public const byte Enabled = 0x1;
       public const byte SymbolCode = 0x7;
       public const byte ShortCode = 0x6;
       public const byte LongCode = 0x2;
       public const int NoIndex = -1;
       /// <summary>
       /// TopGlyphCode and BottomGlyphCode equal the codes 81 and 121 that DrawMidline reads.
       /// </summary>
       public const uint TopGlyphCode = 81;
       public const uint ShortGlyphCode = 104;
       public const uint BottomGlyphCode = 121;
       public const uint BaseGlyphCode = 24;

       public static readonly uint[] DecorationGlyphCodes;

       /// <summary>
       /// Static, so every caller in the process shares this one cache; its indexer locks while it
       /// looks up or adds an entry.
       /// </summary>
       public static TextGlyphCache SharedCache;
       public static Bitmap MeasureBitmap;

       public static double LastScale;
       public static double LastOffset;

       public static double LastWidth;

       public static byte LastStyle;

        /// <summary>
        /// Runs once before the first read of a static field, so the cache and bitmap exist before
        /// anything uses them.
        /// </summary>
        static TextDefaults()
        {
            DecorationGlyphCodes = new uint[] { 0x68, 0x48, 0x57, 0x51, 0x58, 0x79 };
            SharedCache = new TextGlyphCache();
            MeasureBitmap = new Bitmap(1, 1);
        }

        protected TextDefaults()
        {
        }
    }	
}
