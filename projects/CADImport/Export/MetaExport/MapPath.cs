namespace CADImport.Export.MetaExport
{
    using System;
    using System.Drawing;
    using System.Drawing.Text;

    internal enum TypeObject
    {
        Brush,
        Pen,
        Path,
        Region,
        Image,
        Font,
        StringFormat,
        ImageAttributes,
        Base
    }

    /// <summary>
    /// Member order differs from TypeObject, so convert between the two by name, not by casting.
    /// </summary>
    internal enum GDITypeObject
    {
        Font,
        Brush,
        Pen,
        Region,
        Object
    }

    internal enum ObjTypeRecord
    {
        objCloseLine,
        objCloseBezier,
        objBezier,
        objLine,
        objPath
    }
}
