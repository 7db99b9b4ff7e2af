using System;

namespace CADImport
{
	[Serializable()]
	internal enum ImportMode 
	{
		View, 
		Import
	}
}
