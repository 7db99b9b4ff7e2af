/*
 * Flags enum on ulong that gives each dimension variable its own bit, from DIMASZ at 1 up to
 * DIMTOH at 4194304, so several of them can be combined in one value.
 */
using System;

namespace CADImport
{
	[Flags]
public enum DimName : ulong
	{
None = 0L, 
		DIMASZ = 1L, 
		DIMBLK1 = 2L, 
		DIMBLK2 = 4L, 
		DIMSD1 = 8L, 
		DIMSD2 = 16L, 
		DIMSE1 = 32L, 
		DIMSE2 = 64L, 
		DIMCLRD = 128L, 
		DIMCLRE = 256L, 
DIMCLRT = 512L, 
DIMLWD = 1024L,
DIMLWE = 2048L, 
DIMTIX = 4096L,
DIMLFAC = 8192L,
DIMDEC = 16384L, 
DIMTXT = 32768L, 
DIMTAD = 65536L,
DIMTXSTY = 131072L, 
DIMGAP = 262144L, 
DIMEXE = 524288L, 
DIMEXO = 1048576L, 
DIMTIH = 2097152L, 
DIMTOH = 4194304L
	}
}
