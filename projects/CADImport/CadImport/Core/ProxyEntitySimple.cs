using System;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntitySimple : ProxyEntityBase
    {
    }

    [Serializable]
    internal class ProxyEntitySimpleChild : ProxyEntitySimple
    {
    }
}
