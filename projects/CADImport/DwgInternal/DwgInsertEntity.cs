using System;

namespace CADImport.DwgInternal
{
	/// <summary>
	/// графический объект
	/// </summary>
	[Serializable()]
	internal class DwgInsertEntity : DwgEntity
	{

	}
}
