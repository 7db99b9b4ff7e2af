/*
 * Pairs a font name with a style into one value-compared key for the glyph caches.
 */
using System.Drawing;


namespace CADImport.Extensions.TTFGDI32Module
{
    internal struct CellOfContainer
	{
		public string fontName;
		public FontStyle fontStyle;
		public CellOfContainer(FontStyle fStyle, string fName)
		{
            fontName = fName;
            fontStyle = fStyle;
        }
	}

}
