using System;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntityLayer : ProxyEntityBase
    {
        internal ProxyEntityLayer() { }
    }

    [Serializable]
    internal class ObjectWithOwnerRef : ProxyEntityWithOwner
    {
        internal ObjectWithOwnerRef() { }
    }
}
