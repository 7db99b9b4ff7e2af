using System.Collections.Generic;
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
    }
    
}
