using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TextRendering
{
    /// <summary>
    /// Outline of one character in font units (see FontHandle.EmSize), Y up, origin on the
    /// baseline at the character's left edge. Curves are flattened into closed contours.
    /// </summary>
    internal class GlyphBase
    {
        /// <summary>
        /// Contour points, one contour after another; Counts gives the number of points of each.
        /// </summary>
        internal PointF[] Points = new PointF[0];
        internal int[] Counts = new int[0];

        /// <summary>
        /// Horizontal advance to the next character.
        /// </summary>
        internal float Advance;

        /// <summary>
        /// Box of the outline (Y up: Top is the highest Y). Empty for blank characters.
        /// </summary>
        internal RectangleF Bounds = RectangleF.Empty;

        internal bool IsBlank
        {
            get { return this.Points.Length == 0; }
        }

        /// <summary>
        /// Builds the outline of c with GraphicsPath.AddString at the font's em size.
        /// </summary>
        internal virtual void Build(FontHandle font, char c)
        {
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddString(c.ToString(), font.Family, (int)font.Style, FontHandle.EmSize, PointF.Empty,
                    StringFormat.GenericTypographic);
                List<PointF> points = new List<PointF>();
                List<int> counts = new List<int>();
                if (path.PointCount > 0)
                {
                    path.Flatten(null, FontHandle.EmSize / 500f);
                    PointF[] pp = path.PathPoints;
                    byte[] types = path.PathTypes;
                    int start = 0;
                    float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
                    for (int i = 0; i < pp.Length; i++)
                    {
                        // The path is Y down from the top of the line; the glyph is Y up from the baseline.
                        PointF p = new PointF(pp[i].X, font.Ascent - pp[i].Y);
                        if ((types[i] & (byte)PathPointType.PathTypeMask) == (byte)PathPointType.Start && i > start)
                        {
                            counts.Add(i - start);
                            start = i;
                        }
                        points.Add(p);
                        minX = Math.Min(minX, p.X);
                        maxX = Math.Max(maxX, p.X);
                        minY = Math.Min(minY, p.Y);
                        maxY = Math.Max(maxY, p.Y);
                    }
                    if (pp.Length > start)
                        counts.Add(pp.Length - start);
                    this.Bounds = RectangleF.FromLTRB(minX, minY, maxX, maxY);
                }
                this.Points = points.ToArray();
                this.Counts = counts.ToArray();
            }
            this.Advance = font.MeasureAdvance(c);
        }
    }
}
