using System;

namespace CadImport.Core
{
    [Serializable]
    internal class ObjectWithHandle : DwgObjectBase
    {
        UInt64 targetHandle;
    }
}
