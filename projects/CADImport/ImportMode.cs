using System;

namespace CADImport
{
	[Serializable()]
	internal enum ImportMode 
	{
		View, 
		Import,
		// Printing: entities partly inside the viewport clip are kept (CADEntity.IsVisibleIn).
		Print
	}
}
