/*
 * Serializable value type that carries one set of dimension style values as public fields: eleven
 * doubles, four bytes, three Color values, seven bools, three ints and two strings. A default
 * instance has null strings, zero numbers, false flags and Color.Empty colours.
 */
using System;
using System.Drawing;
using System.ComponentModel.Design;

namespace CADImport
{
	[Serializable()]
	public struct DimStyleStruct 
	{
		public bool Alt;
		
		public double AltF;
		
		public string APost;
		
		public double Asz;
		
		public byte Blk;
		
		public byte Blk1; 
		
		public byte Blk2; 
		public byte LrBlk;
		public double Cen; 
		public System.Drawing.Color ClrD;
		public System.Drawing.Color ClrE;
		public System.Drawing.Color ClrT;
		public bool SD1; 
		public bool SD2; 
		public bool SE1;
		public bool SE2;
		public int Dec; 
		
		public double Exe;
		
		public double Exo;
		
		public double Gap;
		
		public double LFac;
		
		public double LwD; 
		
		public double LwE;
		
		public string Post;
		
		public double Scale;
		
		public int Tad;
		
		public bool Tih;
		
		public int Tix;
		
		public bool Toh;
		
		public double Txt;
	}
}
