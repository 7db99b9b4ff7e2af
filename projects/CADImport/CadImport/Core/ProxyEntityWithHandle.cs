using System;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntityWithHandle : ProxyEntityBase
    {
        protected UInt64 LinkedObjectHandle;
    }
}
