namespace CADImport.Export;

/// <summary>
/// Current exports only the active layout. All exports every layout, in list order.
/// </summary>
public enum LayoutsExportOption
{
	Current = 0,
	All = 1
}
