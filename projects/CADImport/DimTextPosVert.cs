/*
 * Byte-backed serializable enum of vertical text positions for dimensions, with values 0 to 3.
 */
using System;

namespace CADImport
{
	[Serializable()]
	public enum DimTextPosVert : byte 
	{
		Center = 0, Above = 1, OutSide = 2, JIS = 3
	}
}
