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
		ACR2013=10
	}
}
