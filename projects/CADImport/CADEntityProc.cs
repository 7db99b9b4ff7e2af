/*
 * Callback that receives one CADEntity and returns a bool.
 */
namespace CADImport
{
	public delegate bool CADEntityProc(CADEntity Ent);
}
