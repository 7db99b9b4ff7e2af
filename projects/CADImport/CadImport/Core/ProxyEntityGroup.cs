using System;

using CADImport;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntityGroup : ProxyEntityBase
    {
    }

    [Serializable]
    internal class ProxyEntityGroupChild : ProxyEntityGroup
    {
        internal ProxyEntityGroupChild() { }
    }
}
