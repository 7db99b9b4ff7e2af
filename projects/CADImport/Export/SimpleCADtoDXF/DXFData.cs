using System.Collections;

namespace CADImport.Export.SimpleCADtoDXF
{
    /// <summary>
    /// The parameters of one entity handed to a DXFExport.Add... method. One instance is usually
    /// reused for many entities, so Clear must be called between them. What each field means
    /// depends on the method:
    /// <list type="bullet">
    /// <item>point: start of a line, first corner of a rectangle, centre of a circle, arc or
    /// ellipse, insertion point of a text or block, dimension line position;</item>
    /// <item>point1: end of a line, opposite corner of a rectangle, end of the major axis of an
    /// ellipse relative to its centre, first measured point of a dimension;</item>
    /// <item>point2: second measured point of a dimension, elevation point of a hatch;</item>
    /// <item>point3: normal (extrusion direction) of a hatch;</item>
    /// <item>points: ArrayList of boundary loops / vertex lists, each an ArrayList of DXFPoint;</item>
    /// <item>radius: radius, or the minor to major axis ratio of an ellipse (selfType 1 or 2);</item>
    /// <item>text: the text of TEXT/MTEXT, the block name of an insert, the dimension text
    /// override, and for every other entity the name of a line type added with AddLType;</item>
    /// <item>selfType: kind of arc (0 circular, 1 elliptical) and of hatch boundary
    /// (0 polylines, 1 circle, 2 ellipse);</item>
    /// <item>style: a HatchStyle value for hatches;</item>
    /// <item>startAngle/endAngle: degrees for circular arcs, radians for elliptical ones;</item>
    /// <item>color: DXF colour number (0 by block, 256 by layer, see DXFExport.ColorToDXF); a
    /// negative number (a null pen or brush) adds nothing, a number above 256 counts as 256;</item>
    /// <item>styleObject: a boxed DimensionStyle for dimensions.</item>
    /// </list>
    /// </summary>
    public class DXFData
    {
        public DXFPoint point;
        public DXFPoint point1;
        public DXFPoint point2;
        public DXFPoint point3;
        /// <summary>X, Y and Z scale factors of an insert; 1,1,1 after Clear.</summary>
        public DXFPoint scale;
        public ArrayList points;
        /// <summary>Number of items the caller put in points; the writer uses what the lists hold.</summary>
        public int count;
        public int color;
        public int style;
        public int selfType;
        public float thickness;
        public float height;
        public float rotation;
        public float radius;
        public float startAngle;
        public float endAngle;
        public string text;
        public object styleObject;

        public DXFData()
        {
            Clear();
        }

        /// <summary>
        /// Resets every field: zero points, scale 1,1,1, an empty new points list, colour by layer
        /// (256), empty text and no dimension style.
        /// </summary>
        public void Clear()
        {
            point = new DXFPoint();
            point1 = new DXFPoint();
            point2 = new DXFPoint();
            point3 = new DXFPoint();
            scale = new DXFPoint(1, 1, 1);
            points = new ArrayList();
            count = 0;
            color = 256;
            style = 0;
            selfType = 0;
            thickness = 0;
            height = 0;
            rotation = 0;
            radius = 0;
            startAngle = 0;
            endAngle = 0;
            text = string.Empty;
            styleObject = null;
        }
    }
}
