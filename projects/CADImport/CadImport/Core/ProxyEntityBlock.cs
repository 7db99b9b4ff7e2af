using System;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntityBlock : ProxyEntityBase
    {
        internal ProxyEntityBlock() { }
    }
}
