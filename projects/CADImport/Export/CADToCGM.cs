using System;
using ExportPresenters;

namespace CADImport.Export
{
	/// <summary>
	/// Exports a CADImage to a binary CGM metafile (ISO 8632-3): every exported layout becomes a
	/// picture whose extent comes from CGMExportSettings, with the drawing's lines, fills and
	/// text as CGM primitives.
	/// </summary>
	public class CADToCGM : ExportSimple<CGMExportSettings>
	{
		/// <summary>
		/// Creates a CGM exporter for the image.
		/// </summary>
		/// <param name="img">An instance of the CADImage class to be exported</param>
		public CADToCGM(CADImage img)
			: base(img)
		{
		}

		protected override void CreatePresenter()
		{
			ExportOptions = new CGMExportSettings();
			Presenter = new CgmPresenter();
		}
	}
}
