using System;
using System.Drawing;
using CADImport;
using CADImport.Export;
namespace ExportPresenters;

/// <summary>
/// Base of the presenters that write vector files (PDF, HPGL, CGM). Points stay in the device
/// space of the drawing rectangle, where Y grows downward as on screen; the file formats have Y
/// upward, so OutY mirrors a device Y about the middle of the drawing rectangle. The drawing
/// thereby keeps its place in the rectangle the settings computed.
/// </summary>
internal abstract class VectorPresenter<U> : PresenterBase<PointF, U> where U : ExportSettings
{
	/// <summary>
	/// Sum of the top and bottom of the current drawing rectangle.
	/// </summary>
	protected double MirrorY;

	/// <summary>
	/// Device Y mirrored to the upward Y of the file. Example: with the rectangle from 0 to 100,
	/// device Y 10 (near the top) gives 90.
	/// </summary>
	protected double OutY(double y)
	{
		return MirrorY - y;
	}

	/// <summary>
	/// Each layout is fitted by the extents the image has when the layout is drawn: making the
	/// layout current and loading the export's own blocks can change them after BeforeExport.
	/// </summary>
	public override void BeforeLayoutExport(int n)
	{
		base.BeforeLayoutExport(n);
		if (currentImage != null && Settings != null)
		{
			Settings.Extents = currentImage.Extents;
		}
	}

	/// <summary>
	/// Keeps the rectangle of the frame being drawn; Draw passes it here before the scale is
	/// applied and anything is drawn.
	/// </summary>
	protected override RectangleF GetDrawingRect(RectangleF Rect)
	{
		MirrorY = (double)Rect.Top + Rect.Bottom;
		return base.GetDrawingRect(Rect);
	}

	protected override PointF CalcPoint(DPoint point, CADMatrix matrix)
	{
		DPoint transformed = matrix.PtXMat(point);
		return new PointF((float)transformed.X, (float)transformed.Y);
	}

	/// <summary>
	/// Device coordinates (text outlines, the trial text) are taken as they are.
	/// </summary>
	public override PointF ConvertTo_T(DPoint p)
	{
		return new PointF((float)p.X, (float)p.Y);
	}

	public override PointF Add_T(PointF p1, PointF p2)
	{
		return new PointF(p1.X + p2.X, p1.Y + p2.Y);
	}

	public override PointF Sub_T(PointF p1, PointF p2)
	{
		return new PointF(p1.X - p2.X, p1.Y - p2.Y);
	}

	public override bool IsEqual_T(PointF p1, PointF p2)
	{
		return p1.X == p2.X && p1.Y == p2.Y;
	}

	/// <summary>
	/// Colour of the current entity without its alpha.
	/// </summary>
	protected Color DrawingColor
	{
		get { return Color.FromArgb(255, CurrentDrawingColor); }
	}

	/// <summary>
	/// Calls figure(start, count) for each part of a poly-polyline. Parts run one after another
	/// through the points; a count of 0 (a part the painter dropped) takes no points, and a
	/// count past the end is cut to the points there are.
	/// </summary>
	protected static void ForEachPart(PointF[] points, int[] counts, Action<int, int> figure)
	{
		int index = 0;
		for (int i = 0; i < counts.Length && index < points.Length; i++)
		{
			int count = Math.Min(counts[i], points.Length - index);
			if (count > 0)
			{
				figure(index, count);
				index += count;
			}
		}
	}

	/// <summary>
	/// The points rounded to whole device units, with Y turned upward (plotter and metafile
	/// coordinates).
	/// </summary>
	protected Point[] ToWholeUnits(PointF[] points)
	{
		Point[] result = new Point[points.Length];
		for (int i = 0; i < points.Length; i++)
		{
			result[i] = new Point((int)Math.Round(points[i].X), (int)Math.Round(OutY(points[i].Y)));
		}
		return result;
	}

	/// <summary>
	/// Strokes each part of a poly-polyline in whole device units through
	/// polyline(points, start, count); with allClosed, a part of more than two points is closed
	/// back to its first point.
	/// </summary>
	protected void StrokeParts(PointF[] intPoints, int[] counts, bool allClosed, Action<Point[], int, int> polyline)
	{
		Point[] device = ToWholeUnits(intPoints);
		ForEachPart(intPoints, counts, delegate(int start, int count)
		{
			if (allClosed && count > 2)
			{
				Point[] figure = new Point[count + 1];
				Array.Copy(device, start, figure, 0, count);
				figure[count] = device[start];
				polyline(figure, 0, figure.Length);
			}
			else
			{
				polyline(device, start, count);
			}
		});
	}
}
