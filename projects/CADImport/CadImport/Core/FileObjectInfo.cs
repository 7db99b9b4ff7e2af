/*
 * Holds a flags byte, a name, a number and an array of ten doubles.
 */
namespace CadImport.Core
{
	internal class FileObjectInfo
	{
		private byte flags;
		private string name;
		private ushort number;
		internal double[] Values = new double[10];
	}
}
