using System;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntityExtensionA : ProxyEntityExtension
    {
        internal ProxyEntityExtensionA() { }
    }
}
