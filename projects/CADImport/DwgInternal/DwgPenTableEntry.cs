/*
 * Declares an internal CADPenTableItem subclass that adds no members of its own.
 */
using CADImport;

namespace CADImport.DwgInternal
{
	internal class DwgPenTableEntry : CADPenTableItem
	{
	}
}
