using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using CADImport;

namespace TextRendering
{
    /// <summary>
    /// A TrueType font of one style with its glyph outlines, measured with System.Drawing.
    /// Outlines are in font units of an em of EmSize; BaseFontHeight is the em divided by the
    /// height of a capital, so EmSize / BaseFontHeight font units make one text height.
    /// </summary>
    internal class FontHandle : IDisposable
    {
        /// <summary>
        /// Em size, in font units, at which the outlines are made.
        /// </summary>
        internal const float EmSize = 5472f;

        private readonly Dictionary<char, GlyphBase> glyphs = new Dictionary<char, GlyphBase>();
        private FontFamily family;
        private readonly FontStyle style;
        private readonly float ascent;
        private readonly float descent;
        private readonly double baseFontHeight;
        private Font measureFont;
        private Bitmap measureBitmap;
        private Graphics measureGraphics;
        private string current = string.Empty;

        internal FontHandle(string fontName, FontStyle fontStyle)
        {
            this.family = ResolveFamily(fontName, fontStyle);
            this.style = SupportedStyle(this.family, fontStyle);
            float em = this.family.GetEmHeight(this.style);
            this.ascent = EmSize * this.family.GetCellAscent(this.style) / em;
            this.descent = EmSize * this.family.GetCellDescent(this.style) / em;
            GlyphBase capital = this.GetGlyph('H');
            double capHeight = capital.IsBlank ? this.ascent : capital.Bounds.Bottom;
            if (capHeight <= 0)
                capHeight = this.ascent;
            this.baseFontHeight = EmSize / capHeight;
        }

        internal FontFamily Family
        {
            get { return this.family; }
        }

        internal FontStyle Style
        {
            get { return this.style; }
        }

        /// <summary>
        /// Ascent of the font in font units.
        /// </summary>
        internal float Ascent
        {
            get { return this.ascent; }
        }

        internal float Descent
        {
            get { return this.descent; }
        }

        /// <summary>
        /// Em size divided by the capital height (a ratio, about 1.4 for common fonts).
        /// </summary>
        public double BaseFontHeight
        {
            get { return this.baseFontHeight; }
        }

        /// <summary>
        /// The string the font was last set to (SetString).
        /// </summary>
        internal string CurrentString
        {
            get { return this.current; }
        }

        /// <summary>
        /// Makes the outlines of every character of text ready for drawing.
        /// </summary>
        public void dku(string text)
        {
            if (text == null)
                return;
            foreach (char c in text)
                this.GetGlyph(c);
        }

        /// <summary>
        /// Sets the string that is about to be measured and loads its characters.
        /// </summary>
        public void SetString(string text)
        {
            this.current = text ?? string.Empty;
            this.dku(this.current);
        }

        internal GlyphBase GetGlyph(char c)
        {
            GlyphBase glyph;
            lock (this.glyphs)
            {
                if (!this.glyphs.TryGetValue(c, out glyph))
                {
                    glyph = new GlyphBase();
                    glyph.Build(this, c);
                    this.glyphs[c] = glyph;
                }
            }
            return glyph;
        }

        /// <summary>
        /// Advance width of c in font units, spaces included.
        /// </summary>
        internal float MeasureAdvance(char c)
        {
            lock (this.glyphs)
            {
                if (this.measureGraphics == null)
                {
                    this.measureBitmap = new Bitmap(1, 1);
                    this.measureGraphics = Graphics.FromImage(this.measureBitmap);
                    // Measured at a tenth of the em, then scaled, to keep GDI+ within its range.
                    this.measureFont = new Font(this.family, EmSize / 10f, this.style, GraphicsUnit.Pixel);
                }
                using (StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone())
                {
                    format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                    SizeF size = this.measureGraphics.MeasureString(c.ToString(), this.measureFont, PointF.Empty, format);
                    return size.Width * 10f;
                }
            }
        }

        /// <summary>
        /// Box of text laid out from the origin along X, transformed by matrix (the corners of the
        /// box in font units are transformed). metrics receives the box in font units: left,
        /// right, top, bottom, width, height, the font's above (ascent) and below (descent), the
        /// advance after the last character, and dx, dy (advance past the ink, top above ascent).
        /// </summary>
        public DRect Rectangle(string text, CADMatrix matrix, ref FontParams metrics)
        {
            double x = 0;
            double left = double.MaxValue, right = double.MinValue, top = double.MinValue, bottom = double.MaxValue;
            if (text != null)
            {
                foreach (char c in text)
                {
                    GlyphBase g = this.GetGlyph(c);
                    if (!g.IsBlank)
                    {
                        left = Math.Min(left, x + g.Bounds.Left);
                        right = Math.Max(right, x + g.Bounds.Right);
                        bottom = Math.Min(bottom, g.Bounds.Top);
                        top = Math.Max(top, g.Bounds.Bottom);
                    }
                    x += g.Advance;
                }
            }
            if (left > right)
            {
                // Blank text: the advance box on the baseline.
                left = 0;
                right = x;
                bottom = 0;
                top = 0;
            }
            metrics.left = left;
            metrics.right = right;
            metrics.top = top;
            metrics.bottom = bottom;
            metrics.width = right - left;
            metrics.height = top - bottom;
            metrics.above = this.ascent;
            metrics.below = this.descent;
            metrics.after = x;
            metrics.dx = x - right;
            metrics.dy = top - this.ascent;
            if (metrics.dy < 1e-6)
                metrics.dy = 0;
            DRect result = DRect.BadRect;
            bool first = true;
            double[,] corners = { { left, bottom }, { right, bottom }, { right, top }, { left, top } };
            for (int i = 0; i < 4; i++)
            {
                DPoint p = new DPoint(corners[i, 0], corners[i, 1], 0);
                if (matrix != null)
                    p = matrix.PtXMat(p);
                if (first)
                {
                    result = new DRect(p.X, p.Y, p.X, p.Y);
                    first = false;
                }
                else
                {
                    result.left = Math.Min(result.left, p.X);
                    result.right = Math.Max(result.right, p.X);
                    result.top = Math.Max(result.top, p.Y);
                    result.bottom = Math.Min(result.bottom, p.Y);
                }
            }
            return result;
        }

        public void Dispose()
        {
            lock (this.glyphs)
            {
                this.glyphs.Clear();
                if (this.measureGraphics != null)
                    this.measureGraphics.Dispose();
                if (this.measureBitmap != null)
                    this.measureBitmap.Dispose();
                if (this.measureFont != null)
                    this.measureFont.Dispose();
                this.measureGraphics = null;
                this.measureBitmap = null;
                this.measureFont = null;
            }
        }

        /// <summary>
        /// The font name may be a family name or a font file name ("arial.ttf"); an unknown font
        /// falls back to the generic sans-serif family.
        /// </summary>
        private static FontFamily ResolveFamily(string fontName, FontStyle fontStyle)
        {
            string name = (fontName ?? string.Empty).Trim();
            string ext = Path.GetExtension(name);
            if (ext.Length > 0 && (string.Equals(ext, ".ttf", StringComparison.OrdinalIgnoreCase)
                || string.Equals(ext, ".ttc", StringComparison.OrdinalIgnoreCase)
                || string.Equals(ext, ".otf", StringComparison.OrdinalIgnoreCase)))
            {
                FontFamily fromFile = LoadFromFile(name);
                if (fromFile != null)
                    return fromFile;
                name = Path.GetFileNameWithoutExtension(name);
            }
            if (name.Length > 0)
            {
                foreach (FontFamily f in FontFamily.Families)
                {
                    if (string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase))
                        return f;
                }
            }
            return FontFamily.GenericSansSerif;
        }

        private static readonly PrivateFontCollection privateFonts = new PrivateFontCollection();

        private static FontFamily LoadFromFile(string fileName)
        {
            string[] places =
            {
                fileName,
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), Path.GetFileName(fileName))
            };
            foreach (string place in places)
            {
                try
                {
                    if (!File.Exists(place))
                        continue;
                    lock (privateFonts)
                    {
                        int before = privateFonts.Families.Length;
                        privateFonts.AddFontFile(place);
                        FontFamily[] all = privateFonts.Families;
                        if (all.Length > before)
                            return Usable(all[all.Length - 1]);
                    }
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// A family loaded from a file that GDI+ cannot measure (libgdiplus under Mono may refuse
        /// private families) is replaced by the installed family of the same name; null when
        /// there is none.
        /// </summary>
        private static FontFamily Usable(FontFamily family)
        {
            try
            {
                family.GetEmHeight(FontStyle.Regular);
                return family;
            }
            catch (ArgumentException)
            {
            }
            foreach (FontFamily f in FontFamily.Families)
            {
                if (string.Equals(f.Name, family.Name, StringComparison.OrdinalIgnoreCase))
                    return f;
            }
            return null;
        }

        private static FontStyle SupportedStyle(FontFamily family, FontStyle wanted)
        {
            if (family.IsStyleAvailable(wanted))
                return wanted;
            FontStyle[] tries = { wanted & ~(FontStyle.Underline | FontStyle.Strikeout), FontStyle.Regular, FontStyle.Bold, FontStyle.Italic };
            foreach (FontStyle s in tries)
            {
                if (family.IsStyleAvailable(s))
                    return s;
            }
            return wanted;
        }
    }
}
