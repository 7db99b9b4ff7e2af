/*
 * Serializable enum of number formatting styles with explicit values 0 to 4.
 */
using System;

namespace CADImport
{
	[Serializable()]
	internal enum FloatFormat 
	{
		General = 0, 
			
			Exponent = 1, 
			
			Fixed = 2, 
			
			Number = 3, 
			
			Currency = 4	}
}
