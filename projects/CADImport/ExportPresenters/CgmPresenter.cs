using System;
using System.Drawing;
using System.IO;
using CADImport;
using CADImport.Export;
using ExportContracts;
namespace ExportPresenters;

/// <summary>
/// Writes the layouts of CADToCGM as pictures of a binary CGM metafile. The drawing rectangle
/// comes from CGMExportSettings.GetExportRect (the larger side 32000 units by default) and
/// becomes the VDC extent; device units are written as whole VDC units with Y upward. Lines are
/// POLYLINE elements, fills and text outlines POLYGON SET elements, the trial text a TEXT
/// element.
/// </summary>
internal class CgmPresenter : VectorPresenter<CGMExportSettings>, IExportPainter<CGMExportSettings>
{
	private CgmBinaryWriter writer;

	public CgmPresenter()
	{
		presenterSettings = new CGMExportSettings();
	}

	/// <summary>
	/// Opens the metafile, named after the drawing's file.
	/// </summary>
	public override void BeforeExport(Stream stream, CADImage image)
	{
		base.BeforeExport(stream, image);
		writer = new CgmBinaryWriter(stream);
		string name = "CADImage";
		if (image != null && image.FileInf != null)
		{
			name = image.FileInf.Name;
		}
		writer.BeginMetafile(name, "CADImport CGM export");
	}

	/// <summary>
	/// Opens the layout's picture once the drawing rectangle is known: its size is the VDC
	/// extent and the background colour of the settings the picture's background.
	/// </summary>
	protected override RectangleF GetDrawingRect(RectangleF Rect)
	{
		RectangleF rect = base.GetDrawingRect(Rect);
		string name = "Layout " + LayoutIndex.ToString();
		if (currentImage != null && currentImage.CurrentLayout != null && currentImage.CurrentLayout.Name != null)
		{
			name = currentImage.CurrentLayout.Name;
		}
		int width = (int)Math.Ceiling(Rect.Right);
		int height = (int)Math.Ceiling(OutY(Rect.Top));
		writer.BeginPicture(name, Math.Max(width, 1), Math.Max(height, 1), Color.FromArgb(255, Color.FromArgb(Settings.BackgroundColor)));
		return rect;
	}

	/// <summary>
	/// The background is the picture's BACKGROUND COLOUR, so it is not filled again.
	/// </summary>
	protected override void DrawBackground(int backColor, DRect rect)
	{
	}

	public override void AfterLayoutExport(int n)
	{
		writer.EndPicture();
		base.AfterLayoutExport(n);
	}

	/// <summary>
	/// Ends the metafile in the stream, which the base then closes.
	/// </summary>
	public override void AfterExport()
	{
		if (writer != null)
		{
			writer.EndMetafile();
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
		writer.SetFillColour(DrawingColor);
		writer.PolygonSet(ToWholeUnits(intPoints), counts);
	}

	/// <summary>
	/// The point is the top left corner of the text (the pictures align text left and top);
	/// the character height is the font size in device units.
	/// </summary>
	public override void DrawString(string text, Font font, int color, PointF point, CADTextHorizontalAlign align)
	{
		Point start = new Point((int)Math.Round(point.X), (int)Math.Round(OutY(point.Y)));
		writer.Text(start, text, (int)Math.Round(font.Size), Color.FromArgb(255, Color.FromArgb(color)));
	}

	/// <summary>
	/// Raster images produce no output in this export.
	/// </summary>
	public override void DrawImage(Image image, PointF[] points, bool transparent, Color transparentColor)
	{
	}

	private void BeginStroke()
	{
		writer.SetLineColour(DrawingColor);
		writer.SetLineWidth((int)Math.Round(CurrentDrawingWidth));
	}
}
