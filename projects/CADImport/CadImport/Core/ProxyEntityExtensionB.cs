using System;

using CADImport;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntityExtensionB : ProxyEntityExtension
    {
        internal ProxyEntityExtensionB() { }
    }
}
