/*
 * Declares private CRC state: three uint values and two 256-entry uint tables.
 */
namespace CADImport.DwgInternal
{
	internal class DwgCrcTable
	{
		private uint paddedsize;
		private uint wSEED;
		private uint avisit_size;
		private uint[] vigoa = new uint[256];
		private uint[] chouju = new uint[256];
	}
}
