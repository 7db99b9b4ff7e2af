using System;

using CADImport;
using CADImport.FaceModule;
using CADImport.DWG;



namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntityMarker : ProxyEntityBase
    {
        internal ProxyEntityMarker() { }
    }
}
