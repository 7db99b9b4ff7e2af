namespace ak
{
	/// <summary>
	/// The string table CADViewerControl reads its status texts, message and caption texts, the
	/// coordinate separator, the extension it hands to EmfConvertToDXF, the layer-list column
	/// captions and keys and the protection-settings keys and values from. The code hides these
	/// strings from a reader; they are not decoded or restored here, so every entry holds its own
	/// member name, a value that is not the hidden text but keeps every entry distinct. With these
	/// values the status texts, captions and layer-list headers show those names, the coordinates
	/// in the status bar are joined by "dqf", no raster image counts as an EMF for DXF conversion
	/// (no extension is "dqk"), and NewProtectionSettings adds its entries under distinct keys.
	/// </summary>
	internal static class fy
	{
		// Status bar texts: loading, the suffix after the loaded file's name, and failure.
		internal static readonly string dpz = nameof(dpz);
		internal static readonly string dqb = nameof(dqb);
		internal static readonly string dqc = nameof(dqc);

		// Message box texts and captions.
		internal static readonly string dqa = nameof(dqa);
		internal static readonly string dqd = nameof(dqd);
		internal static readonly string dqe = nameof(dqe);

		// Separator between the X, Y and Z values in the coordinate panel.
		internal static readonly string dqf = nameof(dqf);

		// Upper-case extension (with the dot) of the raster files SaveAsDXF converts through
		// EmfConvertToDXF.
		internal static readonly string dqk = nameof(dqk);

		// Layer list column captions (name, visible, colour, freeze) and keys.
		internal static readonly string drg = nameof(drg);
		internal static readonly string drh = nameof(drh);
		internal static readonly string dri = nameof(dri);
		internal static readonly string drj = nameof(drj);
		internal static readonly string drk = nameof(drk);
		internal static readonly string drl = nameof(drl);
		internal static readonly string drm = nameof(drm);
		internal static readonly string drn = nameof(drn);

		// Protection settings: the licence-type key with its floating and registered values, and
		// the keys of the floating licence's host, port and application.
		internal static readonly string dqy = nameof(dqy);
		internal static readonly string dqz = nameof(dqz);
		internal static readonly string drf = nameof(drf);
		internal static readonly string dra = nameof(dra);
		internal static readonly string drb = nameof(drb);
		internal static readonly string drc = nameof(drc);
	}
}
