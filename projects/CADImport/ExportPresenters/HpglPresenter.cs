using System;
using System.Drawing;
using System.IO;
using CADImport;
using CADImport.Export;
using ExportContracts;
namespace ExportPresenters;

/// <summary>
/// Plots the layouts of CADToHPGL as HP-GL/2. The drawing rectangle comes from
/// HPGLExportSettings.GetExportRect, whose XScale of 40 makes one drawing unit (millimetre) 40
/// plotter units, so device units are written as plotter units, rounded to whole units. Each
/// colour gets its own pen; widths go from plotter units to millimetres; text outlines and
/// fills are filled polygons; the trial text is a label.
/// </summary>
internal class HpglPresenter : VectorPresenter<HPGLExportSettings>, IExportPainter<HPGLExportSettings>
{
	/// <summary>
	/// Part of the font size above the base line, for text placed by its top.
	/// </summary>
	private const double Ascent = 0.8;

	/// <summary>
	/// Centimetres in one plotter unit.
	/// </summary>
	private const double CMPerUnit = 0.1 / HpglPlotWriter.UnitsPerMM;

	private HpglPlotWriter writer;

	private int pageCount;

	public HpglPresenter()
	{
		presenterSettings = new HPGLExportSettings();
	}

	public override void BeforeExport(Stream stream, CADImage image)
	{
		base.BeforeExport(stream, image);
		pageCount = 0;
		writer = new HpglPlotWriter(stream);
		writer.Begin();
	}

	/// <summary>
	/// Every layout after the first goes on a new page.
	/// </summary>
	public override void BeforeLayoutExport(int n)
	{
		base.BeforeLayoutExport(n);
		if (pageCount > 0)
		{
			writer.NextPage();
		}
		pageCount++;
	}

	/// <summary>
	/// The plot has no background of its own: the paper is.
	/// </summary>
	protected override void DrawBackground(int backColor, DRect rect)
	{
	}

	/// <summary>
	/// Puts the pen away and flushes the plot into the stream, which the base then closes.
	/// </summary>
	public override void AfterExport()
	{
		if (writer != null)
		{
			writer.End();
			writer.Dispose();
			writer = null;
		}
		base.AfterExport();
	}

	public override void DrawLine(PointF p1, PointF p2)
	{
		DrawPolyline(new PointF[] { p1, p2 }, false);
	}

	public override void DrawPolyline(PointF[] points, bool closed)
	{
		BeginStroke();
		writer.Polyline(ToWholeUnits(points), 0, points.Length);
	}

	public override void DrawPolyPolyLine(PointF[] intPoints, int[] counts, bool allClosed)
	{
		BeginStroke();
		StrokeParts(intPoints, counts, allClosed, writer.Polyline);
	}

	public override void FillPolyline(PointF[] points)
	{
		FillPolyPolyLine(points, new int[] { points.Length });
	}

	public override void FillPolyPolyLine(PointF[] intPoints, int[] counts)
	{
		writer.SelectPen(DrawingColor);
		writer.FillPolygon(ToWholeUnits(intPoints), counts);
	}

	/// <summary>
	/// A label whose character height is the font size (device units are plotter units); the
	/// point is the top left corner of the text, so the base line is moved down by the ascent.
	/// </summary>
	public override void DrawString(string text, Font font, int color, PointF point, CADTextHorizontalAlign align)
	{
		double size = font.Size;
		writer.SelectPen(Color.FromArgb(255, Color.FromArgb(color)));
		Point start = new Point((int)Math.Round(point.X), (int)Math.Round(OutY(point.Y + size * Ascent)));
		writer.Label(start, text, size * CMPerUnit * 0.5, size * CMPerUnit * Ascent, 0);
	}

	/// <summary>
	/// Raster images produce no output in this export.
	/// </summary>
	public override void DrawImage(Image image, PointF[] points, bool transparent, Color transparentColor)
	{
	}

	private void BeginStroke()
	{
		writer.SelectPen(DrawingColor);
		writer.SetWidth(CurrentDrawingWidth / HpglPlotWriter.UnitsPerMM);
	}
}
