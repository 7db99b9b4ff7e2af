using System;
using CADImport;

namespace CADImport.DwgInternal
{
	/// <summary>
	/// графический объект
	/// </summary>
	[Serializable()]
	internal class DwgArcEntity : DwgCircleBase
	{
	}
}
