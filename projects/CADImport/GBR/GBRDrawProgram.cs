namespace CADImport.GBR
{
    using CADImport;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Drawing.Text;

    public enum GBRDrawStatus
    {
        RunProgram,
        ProgramStop,
        OptionalStop,
        EndProgram
    }

    public delegate void EndGBRProgramEventHandler(GBRDrawStatus status);

    /// <summary>
    /// Ordinals differ from the G numbers: G10 is 2 and G02 is 5.
    /// </summary>
    public enum GCommand
    {
        G00,
        G01,
        G10,
        G11,
        G12,
        G02,
        G03,
        G74,
        G75,
        G54,
        G36,
        G37
    }

    /// <summary>
    /// Ordinals are one below the D numbers, and SelectByAd is 3.
    /// </summary>
    public enum DCommand
    {
        D01,
        D02,
        D03,
        SelectByAd
    }

    public enum ApertureType
    {
        Circle,
        Rectangle,
        Obround,
        RegularPolygon,
        FromFile
    }
}
