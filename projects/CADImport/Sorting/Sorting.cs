using System.Drawing;
using CADImport;
namespace CADImport.Sorting;

internal delegate void ErrorCallback(string errorMessage, int errorCode);

/// <summary>
/// The converted point is returned through the ref output parameter, not as a return value.
/// </summary>
internal delegate void PointConverter<T>(T input, ref DPoint output);

internal delegate SelectionEntityMode SelectionModeGetter();

internal delegate void SelectionModeSetter(SelectionEntityMode mode);

/// <summary>
/// Drawing calls over device point type T; in the PolyPolyLine calls, counts divides intPoints into
/// separate figures.
/// </summary>
internal interface IPainter<T>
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

/// <summary>
/// Point arithmetic and conversion from DPoint, so drawing code can stay generic over T.
/// </summary>
internal interface IDrawSurface<T>
{
	T Add_T(T p1, T p2);

	T Sub_T(T p1, T p2);

	bool IsEqual_T(T p1, T p2);

	T ConvertTo_T(DPoint point);
}

internal delegate object ObjectProvider();

internal delegate void VoidAction();
