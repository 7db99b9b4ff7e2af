using System;

using CADImport;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntityCollected : ProxyEntityBase
    {
    }
}
