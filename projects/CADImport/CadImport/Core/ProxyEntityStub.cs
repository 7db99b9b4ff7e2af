using System;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntityStub : ProxyEntityBase
    {
    }
}
