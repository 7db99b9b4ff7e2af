using System;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntityGroupMember : ProxyEntityBase
    {
        internal ProxyEntityGroupMember() { }
    }
}
