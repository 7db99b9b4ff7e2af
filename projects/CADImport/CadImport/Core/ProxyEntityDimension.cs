using System;

using CADImport;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntityDimension : ProxyEntityBase
    {
        protected int LineStyle;
        protected double StartValue;
        protected double EndValue;
        protected UInt64 HandleRef;
        protected bool IsClosed;
        protected UInt64 StyleHandle;
        protected int NodeCount;

        /// <summary>
        /// Accepts extended data for any application handle.
        /// </summary>
        public override bool CanApplyED(DwgReader r_r, UInt64 AHandle)
        {
            return true;
        }
    }
}
