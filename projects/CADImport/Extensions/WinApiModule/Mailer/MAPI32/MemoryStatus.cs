namespace CADImport.Extensions.WinApiModule.Mailer.MAPI32;

/// <summary>
/// dwLength must hold the structure size, 32 bytes, before the call.
/// </summary>
internal struct MemoryStatus
{
	internal uint dwLength;

	internal uint dwMemoryLoad;

	internal uint dwTotalPhys;

	internal uint dwAvailPhys;

	internal uint dwTotalPageFile;

	internal uint dwAvailPageFile;

	internal uint dwTotalVirtual;

	internal uint dwAvailVirtual;
}
