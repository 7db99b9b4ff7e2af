namespace CADImport.HPGL2
{
    using CADImport;
    using System.Drawing.Imaging;

    /// <summary>
    /// Device is zero, which is the value of an unset format.
    /// </summary>
    internal enum HpglImagePixelFormat
    {
        Device,
        Format1bit,
        Format4bit,
        Format8bit,
        Format15bit,
        Format16bit,
        Format24bit,
        Format32bit,
        Custom
    }
}
