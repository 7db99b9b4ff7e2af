using System;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntitySimpleB : ProxyEntitySimple
    {
    }
}
