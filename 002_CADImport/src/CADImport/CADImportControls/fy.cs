namespace ak
{
	/// <summary>
	/// The string table CADViewerControl reads its status texts, message and caption texts, the
	/// coordinate separator, the extension it hands to EmfConvertToDXF, the layer-list column
	/// captions and keys and the protection-settings keys and values from. The code hides these
	/// strings from a reader; they are not decoded or restored here, so every entry holds an
	/// empty string. With these values the status texts and captions are blank, the coordinates
	/// in the status bar run together, no raster image counts as an EMF for DXF conversion, the
	/// layer-list headers are blank and NewProtectionSettings adds its entries under empty keys.
	/// </summary>
	internal static class fy
	{
		// Status bar texts: loading, the suffix after the loaded file's name, and failure.
		internal static readonly string dpz = string.Empty;
		internal static readonly string dqb = string.Empty;
		internal static readonly string dqc = string.Empty;

		// Message box texts and captions.
		internal static readonly string dqa = string.Empty;
		internal static readonly string dqd = string.Empty;
		internal static readonly string dqe = string.Empty;

		// Separator between the X, Y and Z values in the coordinate panel.
		internal static readonly string dqf = string.Empty;

		// Upper-case extension (with the dot) of the raster files SaveAsDXF converts through
		// EmfConvertToDXF.
		internal static readonly string dqk = string.Empty;

		// Layer list column captions (name, visible, colour, freeze) and keys.
		internal static readonly string drg = string.Empty;
		internal static readonly string drh = string.Empty;
		internal static readonly string dri = string.Empty;
		internal static readonly string drj = string.Empty;
		internal static readonly string drk = string.Empty;
		internal static readonly string drl = string.Empty;
		internal static readonly string drm = string.Empty;
		internal static readonly string drn = string.Empty;

		// Protection settings: the licence-type key with its floating and registered values, and
		// the keys of the floating licence's host, port and application.
		internal static readonly string dqy = string.Empty;
		internal static readonly string dqz = string.Empty;
		internal static readonly string drf = string.Empty;
		internal static readonly string dra = string.Empty;
		internal static readonly string drb = string.Empty;
		internal static readonly string drc = string.Empty;
	}
}
