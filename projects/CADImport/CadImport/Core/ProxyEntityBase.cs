/*
 * Holds the fields shared by proxy entities and skips their proxy graphics by moving the reader's
 * bit position past them. The subclass ProxyEntityWithData overrides ReadEntProxyData to parse the
 * graphics instead.
 */
using System;

using CADImport;
using CADImport.DWG;
using CADImport.FaceModule;

namespace CadImport.Core
{
    [Serializable]
    internal partial class ProxyEntityBase :DwgObjectBase
    {
        /// <summary>
        /// Stays ByLayer unless other code sets it.
        /// </summary>
        protected CADColor Color = CADColor.GetByLayer();

        byte entityFlags;
        UInt64 ownerRef;

        internal UInt64 LinkedHandle;
        internal UInt64 SourceHandle;
        UInt64 lineTypeHandle;

        UInt64 plotStyleHandle;
        double lineTypeScale;
        UInt64 materialHandle;

        internal virtual void ReadEntProxyData(DwgReader r_r)
        {
            long graphProxySize;
            if (r_r.Version > DWGVersion.AC1009)
            {
                // The stored size is in bytes. Shifting left by 3 turns it into bits, so 12 bytes
                // of proxy graphics skip 96 bits.
                graphProxySize = (long)r_r.ReadRawUInt(ref r_r.BitPosition) << 3;
            }
            else
            {
                // Files up to AC1009 store the size in another encoding, but it is also converted
                // to bits.
                graphProxySize = r_r.fvu(ref r_r.BitPosition) << 3;
            }

            // The graphics are skipped unread, leaving the reader at the next field.
            r_r.BitPosition = r_r.BitPosition + graphProxySize;
        }


    }
}
