namespace CADImport.Export
{
    using System;

    public enum LayoutsExportOption
    {
        Current,
        All
    }

    /// <summary>
    /// Values are explicit and not contiguous, so keep them when editing.
    /// </summary>
    public enum PDFPrecision
    {
        Integer = 0,
        Quarter = 1,
        Half = 2,
        Single = 4,
        Double = 8
    }
}
