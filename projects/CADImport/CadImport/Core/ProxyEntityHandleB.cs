using System;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntityHandleB : ProxyEntityWithHandle
    {
        internal ProxyEntityHandleB() { }               
    }
}
