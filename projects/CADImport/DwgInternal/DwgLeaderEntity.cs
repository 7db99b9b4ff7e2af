/*
 * DwgEntity subclass that adds one protected leader handle field.
 */
using System;
using CADImport;

namespace CADImport.DwgInternal
{
	/// <summary>
	/// графический объект
	/// </summary>
	[Serializable()]
	internal class DwgLeaderEntity : DwgEntity
	{
		protected ulong leaderHandle;
	}
}
