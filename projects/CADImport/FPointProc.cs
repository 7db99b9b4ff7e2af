/*
 * Callback that receives one DPoint and returns nothing.
 */
namespace CADImport
{
	public delegate void FPointProc(DPoint P);
}
