/*
 * Serializable enum of six orthographic views, four isometric views and a Default value.
 */
using System;

namespace CADImport
{
	[Serializable()]
	public enum CADViewDirection 
	{
		Top, 
		Bottom, 
		Left, 
		Right,
		Front, 
		Back, 
		SWIsometric, 
		SEIsometric,
		NWIsometric, 
		NEIsometric, 
		Default
	}
}
