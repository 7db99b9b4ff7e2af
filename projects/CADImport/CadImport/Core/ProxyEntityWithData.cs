using System;

using CADImport;
using CADImport.DWG;

namespace CadImport.Core
{
    [Serializable]
    internal class ProxyEntityWithData : ProxyEntityCollected
    {
        /// <summary>
        /// Unlike the base, this reads the size and throws it away. The proxy data is then parsed
        /// from ProxyStream instead of skipped.
        /// </summary>
        internal override void ReadEntProxyData(DwgReader r_r)
        {
            if (r_r.Version > DWGVersion.AC1009)
            {
                r_r.ReadRawUInt(ref r_r.BitPosition);
            }
            else
            {
                r_r.fvu(ref r_r.BitPosition);
            }

          // Entity must be a CADProxy at this point, or the cast throws.
          ObjectTypeRegistry.ParseProxyGraphics((CADProxy)this.Entity, r_r.ProxyStream, ref r_r.BitPosition, r_r.Converter);
        }
    }
}
