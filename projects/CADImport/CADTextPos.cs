/*
 * Serializable internal enum with explicit values from 0 to 10, naming text position kinds such as
 * fraction, word, index and division parts.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing.Imaging;
namespace CADImport
{
	[Serializable()]
	internal enum CADTextPos  
	{
		None = 0, 
		
		Fraction = 1, 
		
		Denominator = 2, 
		
		Word = 3, 
		
		HiWord = 4, 
		
		LowWord = 5, 
		
		Indexes = 6, 
		
		Division = 7, 
		
		DivisionHi = 8, 
		
		DivisionLow = 9, 
		
		DivisionD = 10
	}
}
