using CADImport;

namespace GlyphRendering
{
    /// <summary>
    /// The painter calls GlyphTextPainter makes, on top of CADPainter's own drawing methods.
    /// </summary>
    internal static class GlyphPainterExtensions
    {
        /// <summary>
        /// Appends every contour of a glyph outline to bounds (points shifted by horizOffset along
        /// X, then mapped by matrix and converted to the painter's point type) and its point count
        /// to counts.
        /// </summary>
        internal static void AddCollection<U>(this CADPainter<U> painter, DynamicArray<U> bounds, DynamicArray<int> counts,
            CADCollection<CADCollection<CAD2DPoint>> outline, CADMatrix matrix, double horizOffset) where U : new()
        {
            for (int k = 0; k < outline.Count; k++)
            {
                CADCollection<CAD2DPoint> contour = outline[k];
                int added = 0;
                for (int i = 0; i < contour.Count; i++)
                {
                    if (painter.AddTransformedPoint(bounds, matrix, new DPoint(contour[i].X + horizOffset, contour[i].Y, 0), false))
                        added++;
                }
                if (added > 0)
                    counts.Add(added);
            }
        }

        /// <summary>
        /// Draws and fills the collected contours (bounds with their point counts) in one call.
        /// </summary>
        internal static void AddCollection<U>(this CADPainter<U> painter, DynamicArray<U> bounds, DynamicArray<int> counts,
            DynamicArray<U> triangles) where U : new()
        {
            if (counts.Count > 0)
                painter.DrawEdgeAndFillPolyPolyLine(bounds, counts, triangles);
        }

        /// <summary>
        /// Draws the segment (x1, y1) - (x2, y2) mapped by matrix.
        /// </summary>
        internal static void AddLine<U>(this CADPainter<U> painter, double x1, double y1, double x2, double y2, CADMatrix matrix) where U : new()
        {
            painter.DrawSegment(x1, y1, x2, y2, matrix);
        }
    }
}
