using System;

using CADImport;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntityWithBlock : ProxyEntityBase
    {
        internal BSplines.SizeRecord BlockDescriptor;
        protected UInt64 BlockHandle;

        protected CADCollection<UInt64> BlockHandles;
    }
}
