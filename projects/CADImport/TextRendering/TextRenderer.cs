using System;
using System.Collections.Generic;
using System.Drawing;
using CADImport;

namespace TextRendering
{
    /// <summary>
    /// Fills the glyph outlines of a text on a CADPainter: every contour is transformed by the
    /// matrix, converted to the painter's point type and the whole text is filled in one
    /// FillPolyPolyLine call (alternate fill makes the holes of letters).
    /// </summary>
    internal class TextRenderer<TGlyph, T> : TextRendererBase where TGlyph : GlyphBase where T : new()
    {
        private CADPainter<T> painter;

        public TextRenderer(CADPainter<T> painter)
        {
            this.painter = painter;
        }

        public override void Draw(string text, FontHandle font, FontStyle style, CADMatrix matrix)
        {
            if (this.painter == null || font == null || string.IsNullOrEmpty(text) || matrix == null)
                return;
            List<T> points = new List<T>();
            List<int> counts = new List<int>();
            double x = 0;
            double px = 0, py = 0;
            foreach (char c in text)
            {
                GlyphBase glyph = font.GetGlyph(c);
                int index = 0;
                for (int k = 0; k < glyph.Counts.Length; k++)
                {
                    int count = glyph.Counts[k];
                    if (count >= 3)
                    {
                        for (int i = index; i < index + count; i++)
                        {
                            CADMath.TransformPoint3DToXY(new DPoint(x + glyph.Points[i].X, glyph.Points[i].Y, 0), matrix, ref px, ref py);
                            points.Add(this.painter.ConvertTo_T(new DPoint(px, py, 0)));
                        }
                        counts.Add(count);
                    }
                    index += count;
                }
                x += glyph.Advance;
            }
            if (counts.Count > 0)
                this.painter.FillPolyPolyLine(points.ToArray(), counts.ToArray());
        }

        public override void Dispose()
        {
            this.painter = null;
        }
    }
}
