using System;

namespace CADImport.Export
{
    /// <summary>
    /// Settings of the CGM export (CADToCGM). The metafile keeps its coordinates as 16-bit
    /// integers, so by default the larger side of the drawing is fitted to 32000 units; XScale
    /// enlarges on top of that, and points beyond the 16-bit range are clamped to it.
    /// </summary>
    public class CGMExportSettings : ExportSettings
    {
        /// <summary>
        /// Size in VDC units of the larger side of the drawing by default.
        /// </summary>
        public const int DefaultVDCSize = 32000;

        public CGMExportSettings() : base()
        {
            XSize = DefaultVDCSize;
        }
    }
}
