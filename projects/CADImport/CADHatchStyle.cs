/*
 * Serializable enum of hatch styles: Solid, PatternData and six line patterns.
 */
using System;

namespace CADImport
{
	[Serializable()]
	public enum CADHatchStyle 
	{
		Solid, 
		PatternData, 
		Horizontal, 
		Vertical, 
		FDiagonal, 
		BDiagonal, 
		Cross, 
		DiagCross
	}
}
