using System;

using CADImport;
using CADImport.FaceModule;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntityExtension : ProxyEntityBase
    {
    }
}
