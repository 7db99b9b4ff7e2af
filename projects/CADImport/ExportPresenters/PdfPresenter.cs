using System;
using System.Drawing;
using System.IO;
using CADImport;
using CADImport.Export;
using ExportContracts;
namespace ExportPresenters;

/// <summary>
/// Draws the layouts of CADToPDF into a PDF document, one page per layout. The drawing
/// rectangle comes from PDFExportSettings.GetExportRect in PDF units divided by the quality
/// (0.05 by default, so 20 units a point); the page scales them back with its matrix. Lines are
/// stroked paths, fills even-odd filled paths, text outlines filled paths, raster images image
/// objects; viewports and clipped inserts clip with their outlines. The trial text is written
/// in Helvetica.
/// </summary>
internal class PdfPresenter : VectorPresenter<PDFExportSettings>, IExportPainter<PDFExportSettings>
{
	/// <summary>
	/// Part of the font size above the base line, for text placed by its top.
	/// </summary>
	private const double Ascent = 0.8;

	/// <summary>
	/// Mean Helvetica character width in font sizes, for centred and right aligned text.
	/// </summary>
	private const double MeanCharWidth = 0.5;

	private PdfDocumentWriter writer;

	/// <summary>
	/// XScale of the settings before the layout, restored after it.
	/// </summary>
	private double layoutXScale;

	public PdfPresenter()
	{
		presenterSettings = new PDFExportSettings();
	}

	public override void BeforeExport(Stream stream, CADImage image)
	{
		base.BeforeExport(stream, image);
		writer = new PdfDocumentWriter(stream);
	}

	/// <summary>
	/// Starts the layout's page in the page size of the settings (millimetres to points). The
	/// XScale is kept to be given back after the layout, so every page gets the same scale.
	/// </summary>
	public override void BeforeLayoutExport(int n)
	{
		base.BeforeLayoutExport(n);
		PDFExportSettings settings = Settings;
		layoutXScale = settings.XScale;
		double unit = settings.Quality > 0 ? settings.Quality : 1.0;
		writer.BeginPage(settings.PageWidth / PDFExportSettings.MMPerPDFUnit, settings.PageHeight / PDFExportSettings.MMPerPDFUnit, unit, (int)settings.Precision);
	}

	/// <summary>
	/// Clips the page to the margins, when they are enabled, and to the clip rectangle of the
	/// settings, when there is one (both are given with Y upward).
	/// </summary>
	protected override RectangleF GetDrawingRect(RectangleF Rect)
	{
		RectangleF rect = base.GetDrawingRect(Rect);
		PDFExportSettings settings = Settings;
		if (settings.Margins.Enabled)
		{
			RectangleF margins = settings.GetMarginRect();
			writer.ClipRectangle(margins.X, margins.Y, margins.Width, margins.Height);
		}
		if (settings.HasClipRect())
		{
			RectangleF clip = settings.GetClipRect((DRect)Rect);
			writer.ClipRectangle(clip.X, clip.Y, clip.Width, clip.Height);
		}
		return rect;
	}

	/// <summary>
	/// A white background is the paper itself and is not painted.
	/// </summary>
	protected override void DrawBackground(int backColor, DRect rect)
	{
		if (Color.FromArgb(backColor).ToArgb() != Color.White.ToArgb())
		{
			base.DrawBackground(backColor, rect);
		}
	}

	public override void AfterLayoutExport(int n)
	{
		writer.EndPage();
		Settings.XScale = layoutXScale;
		base.AfterLayoutExport(n);
	}

	/// <summary>
	/// Writes the document into the stream, which the base then closes.
	/// </summary>
	public override void AfterExport()
	{
		if (writer != null)
		{
			writer.Close();
			writer = null;
		}
		base.AfterExport();
	}

	public override void DrawLine(PointF p1, PointF p2)
	{
		BeginStroke();
		writer.MoveTo(p1.X, OutY(p1.Y));
		writer.LineTo(p2.X, OutY(p2.Y));
		writer.Stroke();
	}

	public override void DrawPolyline(PointF[] points, bool closed)
	{
		if (points.Length == 0)
		{
			return;
		}
		BeginStroke();
		AddFigure(points, 0, points.Length, false);
		writer.Stroke();
	}

	public override void DrawPolyPolyLine(PointF[] intPoints, int[] counts, bool allClosed)
	{
		BeginStroke();
		bool any = false;
		ForEachPart(intPoints, counts, delegate(int start, int count)
		{
			AddFigure(intPoints, start, count, allClosed);
			any = true;
		});
		if (any)
		{
			writer.Stroke();
		}
	}

	public override void FillPolyline(PointF[] points)
	{
		if (points.Length < 3)
		{
			return;
		}
		writer.SetFillColor(DrawingColor);
		AddFigure(points, 0, points.Length, true);
		writer.FillEvenOdd();
	}

	public override void FillPolyPolyLine(PointF[] intPoints, int[] counts)
	{
		writer.SetFillColor(DrawingColor);
		bool any = false;
		ForEachPart(intPoints, counts, delegate(int start, int count)
		{
			if (count >= 3)
			{
				AddFigure(intPoints, start, count, true);
				any = true;
			}
		});
		if (any)
		{
			writer.FillEvenOdd();
		}
	}

	/// <summary>
	/// The point is the top left corner of the text, as for Graphics.DrawString; the font size
	/// is in device units.
	/// </summary>
	public override void DrawString(string text, Font font, int color, PointF point, CADTextHorizontalAlign align)
	{
		double size = font.Size;
		double x = point.X;
		if (align != CADTextHorizontalAlign.Left)
		{
			double width = text.Length * size * MeanCharWidth;
			x -= align == CADTextHorizontalAlign.Center ? width / 2 : width;
		}
		writer.Text(text, x, OutY(point.Y + size * Ascent), size, 0, Color.FromArgb(255, Color.FromArgb(color)));
	}

	/// <summary>
	/// Clips to the polygon (viewports, clipped inserts and images) inside a saved graphics
	/// state; the returned object is handed back to EndClip. Fewer than three points set no clip
	/// and give null.
	/// </summary>
	protected override object BeginClip(DynamicArray<PointF> points)
	{
		if (points == null || points.Length < 3)
		{
			return null;
		}
		writer.SaveState();
		AddFigure(points.GetBuffer(), 0, points.Length, true);
		writer.ClipPath();
		return writer;
	}

	/// <summary>
	/// Ends a clip that BeginClip set.
	/// </summary>
	protected override void EndClip(object sender)
	{
		if (sender != null && sender == writer)
		{
			writer.RestoreState();
		}
	}

	/// <summary>
	/// The points are the upper left, upper right and lower left corners of the image, as for
	/// Graphics.DrawImage; the lower right one follows from them.
	/// </summary>
	public override void DrawImage(Image image, PointF[] points, bool transparent, Color transparentColor)
	{
		if (image == null || points == null || points.Length < 3)
		{
			return;
		}
		PointF upperLeft = points[0];
		PointF upperRight = points[1];
		PointF lowerLeft = points[2];
		PointF lowerRight = Add_T(lowerLeft, Sub_T(upperRight, upperLeft));
		writer.DrawImage(image, lowerLeft.X, OutY(lowerLeft.Y), lowerRight.X, OutY(lowerRight.Y),
			upperLeft.X, OutY(upperLeft.Y), transparent, transparentColor);
	}

	private void BeginStroke()
	{
		writer.SetStrokeColor(DrawingColor);
		writer.SetLineWidth(CurrentDrawingWidth);
	}

	private void AddFigure(PointF[] points, int start, int count, bool close)
	{
		writer.MoveTo(points[start].X, OutY(points[start].Y));
		for (int i = start + 1; i < start + count; i++)
		{
			writer.LineTo(points[i].X, OutY(points[i].Y));
		}
		if (close)
		{
			writer.ClosePath();
		}
	}
}
