using System;
using ExportPresenters;

namespace CADImport.Export
{
	/// <summary>
	/// Exports a CADImage to PDF: every exported layout becomes a page of the size in Settings
	/// (PDFExportSettings: page size, margins, centring or shift, clip rectangle, quality and
	/// precision), with the drawing's lines, curves, fills and text as vector paths.
	/// </summary>
	public class CADToPDF : ExportSimple<PDFExportSettings>
	{
		/// <summary>
		/// Creates a PDF exporter for the image.
		/// </summary>
		/// <param name="img">An instance of the CADImage class to be exported</param>
		public CADToPDF(CADImage img)
			: base(img)
		{
		}

		protected override void CreatePresenter()
		{
			ExportOptions = new PDFExportSettings();
			Presenter = new PdfPresenter();
		}
	}
}
