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
