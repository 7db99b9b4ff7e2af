using CADImport;

namespace CadImport.Core
{
    internal class PenTableItemStub : CADPenTableItem
    {
    }
}
