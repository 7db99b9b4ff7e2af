using XamlWriting;

namespace CADImport.Export.Xaml
{
    /// <summary>
    /// Exports a CADImage to XAML: XamlExporter paints the drawing as shapes of one root Canvas
    /// (lines, polylines, paths, filled paths and text blocks).
    /// </summary>
    public class CadToXaml : ExportSimple<XamlExportSettings>
    {
        public CadToXaml(CADImage cadImage)
            : base(cadImage)
        {
        }

        protected override void CreatePresenter()
        {
            ExportOptions = new XamlExportSettings();
            Presenter = new XamlExporter();
        }
    }
}
