using System;

namespace CADImport
{
	[Serializable()]
	internal enum DWGVersion 
	{
		ACR9=0,
		ACR10=1,
		ACR11=2,
		ACR12=3,
		ACR13=4,
		ACR14=5,
		ACR2000=6,
		ACR2004=7,
		ACR2007=8,
		ACR2010=9,
		ACR2013=10,
		// The names the DWG readers compare with: the release numbers and the "AC10xx" file magics.
		R11=ACR11,
		AC1009=ACR12,
		AC1012=ACR13,
		AC1018=ACR2004
	}
}
