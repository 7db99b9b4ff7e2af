namespace CADImport.Extensions.WinApiModule.Mailer.MAPI32;

/// <summary>
/// MAPI recipient classes, starting from the originator at 0.
/// </summary>
internal enum HowTo
{
	MAPI_ORIG = 0,
	MAPI_TO = 1,
	MAPI_CC = 2,
	MAPI_BCC = 3
}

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
