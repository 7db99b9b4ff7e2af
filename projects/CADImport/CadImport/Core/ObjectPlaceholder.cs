using System;

namespace CadImport.Core
{
    [Serializable]
    internal class ObjectPlaceholder : DwgObjectBase
    {
        internal ObjectPlaceholder() { }
    }
}
