using System;
using ExportPresenters;

namespace CADImport.Export
{
	/// <summary>
	/// Exports a CADImage to an HP-GL/2 plot file: every exported layout is plotted with the
	/// drawing's lines, fills and text, scaled by HPGLExportSettings.
	/// </summary>
	public class CADToHPGL : ExportSimple<HPGLExportSettings>
	{
		/// <summary>
		/// Creates an HP-GL/2 exporter for the image.
		/// </summary>
		/// <param name="img">An instance of the CADImage class to be exported</param>
		public CADToHPGL(CADImage img)
			: base(img)
		{
		}

		protected override void CreatePresenter()
		{
			ExportOptions = new HPGLExportSettings();
			Presenter = new HpglPresenter();
		}
	}
}
