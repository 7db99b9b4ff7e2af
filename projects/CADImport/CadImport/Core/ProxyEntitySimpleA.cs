using System;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntitySimpleA : ProxyEntitySimple
    {
    }
}
