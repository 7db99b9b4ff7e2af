using System.Drawing;

namespace CADImport.CADImportForms {
    /// <summary>
    /// Internal structure for name and font of text, and color
    /// </summary>
    internal struct MTextProp {
        public Font font;
        public string fontName;
        public int intColor;
        public Color color;
        public MTextProp(string name, Font fnt, int intCol, Color col) {
            fontName = name;
            // The font is cloned so this value owns its own copy and stays usable after the caller
            // disposes the font it passed in.
            font = (Font)fnt.Clone();
            intColor = intCol;
            color = col;
        }
    }
}
