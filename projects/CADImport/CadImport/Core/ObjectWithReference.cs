using System;

namespace CadImport.Core
{
    [Serializable]
    internal class ObjectWithReference : DwgObjectBase
    {
        int classId;
        UInt64 referenceHandle;
    }
}
