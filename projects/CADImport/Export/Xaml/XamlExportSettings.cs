/*
 * Settings type for XAML export; it adds nothing to ExportSettings.
 */
namespace CADImport.Export.Xaml
{
    public class XamlExportSettings : ExportSettings
    {
    }
}
