/*
 * DwgEntity subclass holding a text style reference and a protected style handle.
 */
using System;
using CADImport;

namespace CADImport.DwgInternal
{
	/// <summary>
	/// графический объект
	/// </summary>
	[Serializable()]
	internal class DwgTextEntity : DwgEntity
	{
		internal CADImport.Sorting.FormatData TextStyleRef;
		protected ulong styleHandle;
	}
}
