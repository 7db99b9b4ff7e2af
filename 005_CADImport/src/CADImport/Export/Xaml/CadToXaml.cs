namespace CADImport.Export.Xaml
{
    /// <summary>
    /// Holds no state: the image argument is not stored and no presenter is created.
    /// </summary>
    public class CadToXaml : ExportSimple<XamlExportSettings>
    {
        public CadToXaml(CADImage cadImage)
            : base(null)
        {
        }

        protected override void CreatePresenter()
        {
        }
    }
}
