using System;

using CADImport;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntityWithOwner : ProxyEntityBase
    {
        protected UInt64 OwnerHandle;
    }
}
