using System;

using CADImport;

namespace CadImport.Core
{
    [Serializable]
    internal class AcadAppIdEntity : ProxyEntityBase
    {
        /// <summary>
        /// Applies only when the handle resolves to an item named ACAD, compared without regard to
        /// case.
        /// </summary>
        public override bool CanApplyED(DwgReader r_r, UInt64 AHandle)
        {
            bool b = false;
            CADPenTableItem c = r_r.fvu<CADPenTableItem>(AHandle);
            if (c != null)
                if (c.EntName.ToUpper() == "ACAD")
                    b = true;
            return b;
        }
    }
}
