/*
 * Serializable enum of three drawing modes: Normal, Black and Gray.
 */
using System;

namespace CADImport
{
	[Serializable()]
public enum CADDrawMode 
	{
		Normal, 
Black, 
Gray
	}
}
