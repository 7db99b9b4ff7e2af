namespace CADImport.Export.MetaExport
{
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Drawing.Text;

    public enum EmfTypeRecords
    {
        Wmf,
        Emf,
        EmfPlus
    }

    /// <summary>
    /// Unknown is zero, so unset fields read as Unknown.
    /// </summary>
    internal enum DrawImageType
    {
        Unknown,
        Bitmap,
        Metafile
    }
}
