using System;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntityText : ProxyEntityBase
    {
    }
}
