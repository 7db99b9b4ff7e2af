/*
 * Callback with no parameters and no return value.
 */
namespace CADImport
{
	public delegate void EndThread();
}
