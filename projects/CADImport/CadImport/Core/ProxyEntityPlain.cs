using System;

namespace CadImport.Core
{
    /// <summary>
    /// Uses the inherited ReadEntProxyData, which skips the proxy graphics.
    /// </summary>
    [Serializable]
    internal class ProxyEntityPlain : ProxyEntityBase
    {
    }
}
