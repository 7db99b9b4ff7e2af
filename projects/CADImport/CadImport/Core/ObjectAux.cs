using System;

namespace CadImport.Core
{
    [Serializable]
    internal class ObjectAux : DwgObjectBase
    {
    }
}
