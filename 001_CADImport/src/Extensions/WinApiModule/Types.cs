using System;
namespace CADImport.Extensions.WinApiModule;

[Flags]
internal enum ETOOptions : uint
{
	ETO_CLIPPED = 4u,
	ETO_GLYPH_INDEX = 16u,
	ETO_IGNORELANGUAGE = 4096u,
	ETO_NUMERICSLATIN = 2048u,
	ETO_NUMERICSLOCAL = 1024u,
	ETO_OPAQUE = 2u,
	ETO_PDY = 8192u,
	ETO_RTLREADING = 128u
}

/// <summary>
/// Numbered as the shell CSIDL folder codes; numbers with no member here, such as 15, are not
/// handled.
/// </summary>
public enum SpecialFolder
{
	Desktop = 0,
	Internet = 1,
	Programs = 2,
	Controls = 3,
	Printers = 4,
	Personal = 5,
	Favorites = 6,
	Startup = 7,
	Recent = 8,
	SendTo = 9,
	BitBucket = 10,
	StartMenu = 11,
	MyDocuments = 12,
	MyMusic = 13,
	MyVideo = 14,
	DesktopDirectory = 16,
	Drivers = 17,
	Network = 18,
	Nethood = 19,
	Fonts = 20,
	Templates = 21,
	CommonStartMenu = 22,
	CommonPrograms = 23,
	CommonStartUp = 24,
	CommonDesktopDirectory = 25,
	AppData = 26,
	PrintHood = 27,
	LocalAppData = 28,
	AltStartup = 29,
	CommonAltStartup = 30,
	CommonFavorites = 31,
	InternetCache = 32,
	Cookies = 33,
	History = 34,
	CommonAppData = 35,
	Windows = 36,
	System = 37,
	ProgramFiles = 38,
	MyPictures = 39,
	Profile = 40,
	SystemX86 = 41,
	ProgramFilesX86 = 42,
	ProgramFilesCommon = 43,
	ProgramFilesCommonX86 = 44,
	CommonTemplates = 45,
	CommonDocuments = 46,
	CommonAdminTolls = 47,
	AdminTools = 48,
	Connections = 49,
	CommonMusic = 53,
	CommonPictures = 54,
	CommonVideo = 55,
	CDBurnData = 59
}
