/*
 * Internal enum of three point or line kinds: Solid, Dotted and Lines.
 */
namespace CADImport
{
	internal enum CADTypePoints 
	{
		Solid, 
		
		Dotted, 
		
		Lines

	}
}
