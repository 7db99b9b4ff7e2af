/*
 * Declares two generic contracts over a point type T. One is a canvas that draws images, lines,
 * pixels, polylines, fills and text at T points. The other adds, subtracts and compares T values
 * and converts a DPoint into T.
 */
using System.Drawing;

namespace BSplines
{
	internal interface IGraphicsCanvas<T>
	{
		void DrawImage(Image image, T[] points, bool transparent, Color transparentColor);
		void DrawPolyPolyLine(T[] intPoints, int[] counts, bool allClosed);
		void DrawLine(T p1, T p2);
		void DrawPixel(T p);
		void DrawPolyline(T[] points, bool closed);
		void FillPolyline(T[] points);
		void FillPolyPolyLine(T[] intPoints, int[] counts);
		void DrawString(string text, Font font, int color, T point, CADImport.CADTextHorizontalAlign align);
	}
	internal interface IPointMath<T>
	{
		T Add_T(T p1, T p2);
		T Sub_T(T p1, T p2);
		bool IsEqual_T(T p1, T p2);
		T ConvertTo_T(CADImport.DPoint point);
	}
}
