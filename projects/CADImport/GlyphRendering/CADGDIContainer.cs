/*
 * GdiNative exposes gdi32 entry points for reading glyph outlines and outline text metrics, and
 * for selecting and freeing GDI objects. Glyph holds one character's origin, box and outline as a
 * list of point lists. TextGlyph binds a font name and style, stored in Key, to a dictionary of
 * such glyphs, and seeds it through AddGlyph with an empty string when it is built.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Drawing;

using CADImport;
using CADImport.Extensions;
using CADImport.Extensions.TTFGDI32Module;

namespace GlyphRendering 
{   
    /// <summary>
    /// базовый класс для извлечени€ аутлайна (установки) € символа из gdi-шрифта
    /// </summary>      
    internal abstract class GdiNative
	{
        /// <summary>
        /// In Win32, passing a zero cbBuffer and a null buffer returns the size the outline needs,
        /// so callers can size the buffer first.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern uint GetGlyphOutline(IntPtr hdc, uint uChar, uint uFormat,
            out GlyphMetrics lpgm, uint cbBuffer, IntPtr lpBuffer, ref Mat2 lpmat2);
        
         [DllImport("gdi32.dll")]
        public static extern uint GetGlyphOutlineW(
            System.IntPtr hdc, 
            uint uChar, 
            uint uFormat, 
            out GlyphMetrics lpgm, 
            uint cbBuffer, 
            System.IntPtr lpBuffer, 
            ref Mat2 lpmat2
        );


        /// <summary>
        /// Likewise returns the needed size when cbData is zero.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern uint GetOutlineTextMetrics(IntPtr hdc,
            uint cbData, IntPtr lpOTM);
        
        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(
            [In] IntPtr hdc,
            [In] IntPtr hgdiobj
        );
 
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        public static extern bool DeleteObject(IntPtr hObject);
        
        
        [DllImport("gdi32.dll")]
        public static extern uint SetTextAlign(IntPtr hdc, uint fMode);

        protected GdiNative()
        {
        }
    }

    internal class Glyph
	{
        internal double OriginX;
        internal double OriginY;
        internal Rect2D gSize;
        /// <summary>
        /// A list of point lists, handed whole to the painter's AddCollection in
        /// GlyphTextPainter.Draw.
        /// </summary>
        internal CADCollection<CADCollection<CAD2DPoint>> Outline;
        /// <summary>
        /// Static, so one value is shared by every glyph.
        /// </summary>
        internal static double DefaultAdvance;

        public Glyph()
        {
            Outline = new CADCollection<CADCollection<CAD2DPoint>>();
            gSize = new Rect2D(0, 0, 0, 0);
        }
    }


    internal class GlyphEventArgs
    {
        private Glyph glyph;
        private uint chIndex;

        public GlyphEventArgs(Glyph glyph, uint code)
        {
            this.glyph = glyph;
            chIndex = code;
        }
    }


    internal partial class TextGlyph
    {
        private Font font;
        private Dictionary<uint, Glyph> Glyphs;
        
        internal double Spacing;
        internal int Ascent;
        internal int Descent;
        /// <summary>
        /// The same name and style pair that TextGlyphCache uses to find this instance.
        /// </summary>
        internal CellOfContainer Key;

        public TextGlyph(string fName, FontStyle fStyle)
        {
            Key = new CellOfContainer(fStyle, fName);
            Spacing = 0;
            Glyphs = new Dictionary<uint, Glyph>(256);
            AddGlyph(string.Empty);
        }

        internal delegate void GlyphEventHandler(TextGlyph sender, GlyphEventArgs e);
    }
}
