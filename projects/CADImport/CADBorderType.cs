/*
 * Serializable public enum with three border kinds: None, Global and Ratio.
 */
using System;

namespace CADImport
{
	[Serializable()]
public enum CADBorderType  
{
	None, 
	Global, 
	Ratio
}
}
