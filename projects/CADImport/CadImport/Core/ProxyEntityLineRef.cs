using System;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntityLineRef : ProxyEntityLine
    {
        protected UInt64 ParentHandle;
    }
}
