using System;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntityLine : ProxyEntityBase
    {
    }
}
