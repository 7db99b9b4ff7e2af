using System;
using System.Collections.Generic;
using System.Drawing;

using CADImport;
using TextRendering;

namespace GlyphRendering
{
    /// <summary>
    /// The glyph set of one TrueType font and style. The outlines come from the shared
    /// TextRendering.FontHandle of the same name and style (System.Drawing outlines), so they are
    /// in the same font units (an em of 5472) the painter draws with; Spacing is the em divided by
    /// the height of a capital, so TextHeight * Spacing / 5472 maps font units to drawing units.
    /// </summary>
    internal partial class TextGlyph
    {
        private FontHandle handle;

        /// <summary>
        /// Glyphs loaded so far, by character code.
        /// </summary>
        internal Dictionary<uint, Glyph> GlyphCollection
        {
            get { return Glyphs; }
        }

        /// <summary>
        /// The glyph of a character code; a code not loaded yet is loaded now.
        /// </summary>
        internal Glyph this[uint code]
        {
            get
            {
                return LoadGlyph(code);
            }
        }

        private Glyph LoadGlyph(uint code)
        {
            lock (Glyphs)
            {
                Glyph g;
                if (!Glyphs.TryGetValue(code, out g))
                {
                    g = CreateGlyph(code);
                    Glyphs.Add(code, g);
                }
                return g;
            }
        }

        /// <summary>
        /// The font behind the glyphs; loading it also sets Spacing, Ascent and Descent.
        /// </summary>
        private FontHandle Handle
        {
            get
            {
                lock (Glyphs)
                {
                    if (handle == null)
                    {
                        handle = FontCache.Shared[Key.fontName, Key.fontStyle];
                        Spacing = handle.BaseFontHeight;
                        Ascent = (int)Math.Round(handle.Ascent);
                        Descent = (int)Math.Round(handle.Descent);
                    }
                    return handle;
                }
            }
        }

        /// <summary>
        /// Loads the font metrics and the glyph of every character of text not loaded yet.
        /// </summary>
        internal void AddGlyph(string text)
        {
            // The font is loaded (and the metrics set) even for an empty text.
            if (Handle == null || string.IsNullOrEmpty(text))
                return;
            foreach (char c in text)
                LoadGlyph(c);
        }

        /// <summary>
        /// Makes the glyphs of text ready before it is measured (same as AddGlyph).
        /// </summary>
        internal void PrepareGlyphs(string text)
        {
            AddGlyph(text);
        }

        /// <summary>
        /// Box of text laid out from the origin along X, in font units (Y up, baseline at 0); the
        /// caller maps it with the text matrix itself. metrics receives the same box with the
        /// font's ascent, descent and the advance after the last character (see
        /// FontHandle.Rectangle).
        /// </summary>
        internal DRect amb(string text, CADMatrix matrix, ref FontParams metrics)
        {
            AddGlyph(text);
            return Handle.Rectangle(text, null, ref metrics);
        }

        /// <summary>
        /// Extent box of a text box in font units: the same left and right, with the full-line
        /// height from the top of 'Q' and 'h' down to the bottom of 'y' (the probe string the SHX
        /// layout measures for the same box).
        /// </summary>
        internal DRect amb(DRect textBox)
        {
            Glyph top = this[TextDefaults.TopGlyphCode];
            Glyph high = this[TextDefaults.ShortGlyphCode];
            Glyph low = this[TextDefaults.BottomGlyphCode];
            double t = Math.Max(top.gSize.top, high.gSize.top);
            double b = Math.Min(low.gSize.bottom, Math.Min(top.gSize.bottom, high.gSize.bottom));
            return new DRect(textBox.left, t, 0, textBox.right, b, 0);
        }

        /// <summary>
        /// Same as GetTextContour.
        /// </summary>
        internal void amb(string text, CADMatrix matrix, CADCollection<CADCollection<DPoint>> contours)
        {
            GetTextContour(text, matrix, contours);
        }

        /// <summary>
        /// Adds the outline of text to contours: one closed polyline per glyph contour, each point
        /// mapped from font units by matrix (no matrix leaves them in font units).
        /// </summary>
        internal void GetTextContour(string text, CADMatrix matrix, CADCollection<CADCollection<DPoint>> contours)
        {
            if (string.IsNullOrEmpty(text) || contours == null)
                return;
            AddGlyph(text);
            double x = 0;
            foreach (char c in text)
            {
                Glyph g = this[(uint)c];
                for (int k = 0; k < g.Outline.Count; k++)
                {
                    CADCollection<CAD2DPoint> contour = g.Outline[k];
                    if (contour.Count < 2)
                        continue;
                    CADCollection<DPoint> line = new CADCollection<DPoint>();
                    for (int i = 0; i <= contour.Count; i++)
                    {
                        // The first point is repeated at the end to close the contour.
                        CAD2DPoint p = contour[i % contour.Count];
                        DPoint dp = new DPoint(x + p.X, p.Y, 0);
                        if (matrix != null)
                            dp = matrix.PtXMat(dp);
                        line.Add(dp);
                    }
                    contours.Add(line);
                }
                x += g.gSize.Width;
            }
        }

        /// <summary>
        /// Converts the font's outline of a character into a Glyph: the contours as 2D point
        /// lists, gSize from 0 to the advance across and from the ink top to the ink bottom, and
        /// the origin at the top left of the ink. Codes above 0xFFFF get the glyph of '?'.
        /// </summary>
        private Glyph CreateGlyph(uint code)
        {
            char c = code <= 0xFFFF ? (char)code : '?';
            GlyphBase source = Handle.GetGlyph(c);
            Glyph g = new Glyph();
            int index = 0;
            for (int k = 0; k < source.Counts.Length; k++)
            {
                int count = source.Counts[k];
                CADCollection<CAD2DPoint> contour = new CADCollection<CAD2DPoint>();
                for (int i = index; i < index + count; i++)
                    contour.Add(new CAD2DPoint(source.Points[i].X, source.Points[i].Y));
                g.Outline.Add(contour);
                index += count;
            }
            if (source.IsBlank)
            {
                g.gSize = new Rect2D(0, 0, source.Advance, 0);
            }
            else
            {
                // Bounds is Y up: its Bottom is the highest Y and its Top the lowest.
                g.OriginX = source.Bounds.Left;
                g.OriginY = source.Bounds.Bottom;
                g.gSize = new Rect2D(0, source.Bounds.Bottom, source.Advance, source.Bounds.Top);
            }
            return g;
        }
    }
}
