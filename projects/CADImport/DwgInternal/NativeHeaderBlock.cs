/*
 * Header record of three ints, a 25-byte reserved block, a 59-character label, a count and an
 * offset.
 */
using System;
using System.Runtime.InteropServices;

namespace CADImport.DwgInternal
{
	/// <summary>
	/// класс описывает заголовок
	/// </summary>
	[StructLayout(LayoutKind.Sequential,Size=104)]
	internal class NativeHeaderBlock
	{
		public int Kind;
		public int Flags;
		public int Length;
		public byte[] Reserved=new byte[25];
		public char[] Label=new char[59];
		public int Count;
		public int Offset;
	}
}
