using System;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntityHandleA : ProxyEntityWithHandle
    {
        internal ProxyEntityHandleA() { }
    }
}
