using System;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntityQueued : ProxyEntityBase
    {
        protected UInt64 CacheHandle;
    }
}
