/*
 * Drawing primitives generic over the point type T, so one painter can target several outputs;
 * XamlExporter supplies PointF versions of these calls.
 */
using System.Drawing;
using CADImport;

namespace DrawingAbstractions
{
    internal interface IDrawSurface<T>
    {
        void DrawImage(Image image, T[] points, bool transparent, Color transparentColor);

        void DrawPolyPolyLine(T[] intPoints, int[] counts, bool allClosed);

        void DrawLine(T p1, T p2);

        void DrawPixel(T p);

        void DrawPolyline(T[] points, bool closed);

        void FillPolyline(T[] points);

        void FillPolyPolyLine(T[] intPoints, int[] counts);

        void DrawString(string text, Font font, int color, T point, CADTextHorizontalAlign align);
    }
}
