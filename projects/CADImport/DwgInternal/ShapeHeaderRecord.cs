/*
 * Record with a code, 6- and 7-character prefix and suffix buffers, an index and a start-to-end
 * range.
 */
using System;

namespace CADImport.DwgInternal
{
	internal class ShapeHeaderRecord
	{
		public int Code;
		public char[] Prefix=new char[6];
		public char[] Suffix=new char[7];
		public int Index;
		public uint Start;
		public uint End;
	}
}
