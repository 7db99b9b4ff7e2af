using System;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntityExtended : ProxyEntityBase
    {
        protected int ApplicationFlags;
        protected int ExtensionCount;
        protected UInt64 ApplicationHandle;
        protected int DataCount;

        /// <summary>
        /// Accepts extended data for any application handle.
        /// </summary>
        public override bool CanApplyED(DwgReader r_r, UInt64 AHandle)
        {
            return true;
        }
    }
}
