namespace CADImport.Printing
{
    using System.Drawing.Imaging;
    using System.Drawing.Printing;

    /// <summary>
    /// Inches is zero, so it is the default for an unset field.
    /// </summary>
    public enum PlotPaperUnits
    {
        Inches,
        Millimeters,
        Pixels
    }

    public enum DrawingSize
    {
        Real,
        Fit,
        Format
    }
}
