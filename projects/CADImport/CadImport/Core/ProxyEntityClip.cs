using System;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntityClip : ProxyEntityBase
    {
        internal ProxyEntityClip() { }
    }
}
