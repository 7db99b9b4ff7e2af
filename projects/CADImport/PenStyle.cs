/*
 * Serializable enum of pen line styles with explicit values 0 to 6.
 */
using System;

namespace CADImport
{
	[Serializable()]
	public enum PenStyle 
	{
		Solid = 0, 
		
		Dash = 1, 
		
		Dot = 2, 
		
		DashDot = 3, 
		
		DashDotDot = 4, 
		
		Clear = 5, 
		
		InsideFrame = 6
	}
}
