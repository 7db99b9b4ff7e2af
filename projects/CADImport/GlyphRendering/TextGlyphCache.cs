using System.Collections.Generic;
using System.Drawing;
using CADImport.Extensions.TTFGDI32Module;

namespace GlyphRendering 
{
    internal class TextGlyphCache
	{
        /// <summary>
        /// Maps a font name and style to its glyph set so each font is loaded only once.
        /// </summary>
        private Dictionary<CellOfContainer, TextGlyph> Cash;

		public TextGlyphCache()
        {
            Cash = new Dictionary<CellOfContainer, TextGlyph>();
        }

        /// <summary>
        /// The glyph set of a font name and style, created on first use.
        /// </summary>
        public TextGlyph this[string fontName, FontStyle fontStyle]
        {
            get
            {
                CellOfContainer key = new CellOfContainer(fontStyle, fontName ?? string.Empty);
                lock (Cash)
                {
                    TextGlyph glyph;
                    if (!Cash.TryGetValue(key, out glyph))
                    {
                        glyph = new TextGlyph(key.fontName, fontStyle);
                        Cash.Add(key, glyph);
                    }
                    return glyph;
                }
            }
        }

        /// <summary>
        /// Drops the glyph set (and the shared font) of a font name and style, so the next use
        /// loads and measures it afresh.
        /// </summary>
        public void Remove(string fontName, FontStyle fontStyle)
        {
            CellOfContainer key = new CellOfContainer(fontStyle, fontName ?? string.Empty);
            lock (Cash)
            {
                Cash.Remove(key);
            }
            TextRendering.FontCache.Shared.Remove(key.fontName, fontStyle);
        }
    }
    
}
