using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;

namespace CADImport.Export.SimpleCADtoDXF
{
    /// <summary>
    /// A simple writer of ASCII DXF files (AutoCAD R14 or R2000, see autoCADVer). Entities are
    /// collected by the Add... methods, in model space or, between BeginBlock and EndBlock, in a
    /// block, and written by SaveToFile, SaveToStream or Save as HEADER, TABLES (VPORT, LTYPE,
    /// LAYER, STYLE, VIEW, UCS, APPID, DIMSTYLE, BLOCK_RECORD), BLOCKS, ENTITIES, OBJECTS and EOF.
    /// Coordinates are kept as given and transformed only when the file is written: model-space
    /// X and Y get offsetX and offsetY added, then every coordinate and length is multiplied by
    /// UnitSize, so UnitSize and the offsets may be set after the entities were added.
    /// </summary>
    public class DXFExport
    {
        /// <summary>
        /// Added to every model-space X coordinate before UnitSize is applied; static, so it is
        /// shared by every export until it is set again.
        /// </summary>
        public static float offsetX;
        /// <summary>Added to every model-space Y coordinate before UnitSize is applied.</summary>
        public static float offsetY;
        /// <summary>
        /// DXF version of every file written afterwards ($ACADVER AC1014 or AC1015); static, so the
        /// choice applies to all exporters.
        /// </summary>
        public static AutoCADVersion autoCADVer = AutoCADVersion.R2000;

        /// <summary>
        /// Spacing of the pattern lines of the hatches added afterwards (each hatch keeps the value
        /// it was added with); a value of zero or below gives a spacing of 1.
        /// </summary>
        public float fOffset = 10;
        /// <summary>The file Save writes to.</summary>
        public string FileName = "Export.dxf";

        private float unitSize = 1;
        private readonly List<DXFLayer> layers = new List<DXFLayer>();
        private DXFLayer currentLayer;
        private readonly List<LineTypeDef> lineTypes = new List<LineTypeDef>();
        private readonly List<BlockDef> blocks = new List<BlockDef>();
        private readonly BlockDef modelSpace = new BlockDef("*Model_Space", true);
        private BlockDef container;
        private int dimensionCount;

        private static Color[] aciTable;

        public DXFExport()
        {
            currentLayer = new DXFLayer("0");
            layers.Add(currentLayer);
            container = modelSpace;
        }

        /// <summary>
        /// Size of one unit of the added coordinates in the written drawing: every coordinate and
        /// length is multiplied by it when the file is written. Zero or below is ignored.
        /// </summary>
        public float UnitSize
        {
            get { return unitSize; }
            set
            {
                if (value > 0)
                    unitSize = value;
            }
        }

        /// <summary>
        /// The layer the entities added afterwards go on. Setting a layer adds it to the LAYER
        /// table; a layer whose name is already there is taken as that layer.
        /// </summary>
        public DXFLayer CurrentLayer
        {
            get { return currentLayer; }
            set
            {
                if (value == null)
                    return;
                string name = ValidName(value.Name, "0");
                foreach (DXFLayer layer in layers)
                {
                    if (string.Compare(layer.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        currentLayer = layer;
                        return;
                    }
                }
                value.Name = name;
                layers.Add(value);
                currentLayer = value;
            }
        }

        /// <summary>Makes the layer of this name (added if new) the current layer.</summary>
        public void SetLayerByString(string name)
        {
            CurrentLayer = new DXFLayer(name);
        }

        #region Colours

        /// <summary>
        /// The DXF colour number (AutoCAD colour index) of a colour, the inverse of
        /// CADConst.IntToArgb: CADConst.clByBlock gives 0, clByLayer 256, clNone and black 7 (the
        /// foreground colour, which IntToArgb turns into clNone), a transparent colour 7, and any
        /// other colour the number of the nearest colour of the index table (1 to 255).
        /// </summary>
        public static int ColorToDXF(Color color)
        {
            int argb = color.ToArgb();
            if (argb == CADConst.clByBlock.ToArgb())
                return 0;
            if (argb == CADConst.clByLayer.ToArgb())
                return 256;
            if (argb == CADConst.clNone.ToArgb() || color.A == 0)
                return 7;
            if (aciTable == null)
            {
                Color[] table = new Color[256];
                for (int i = 1; i < 256; i++)
                    table[i] = i == 7 ? Color.Black : CADConst.IntToArgb(i);
                aciTable = table;
            }
            int best = 7;
            int bestDistance = int.MaxValue;
            for (int i = 1; i < 256; i++)
            {
                Color c = aciTable[i];
                int dr = c.R - color.R;
                int dg = c.G - color.G;
                int db = c.B - color.B;
                int distance = dr * dr + dg * dg + db * db;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = i;
                    if (distance == 0)
                        break;
                }
            }
            return best;
        }

        /// <summary>
        /// A colour number as written: 0 to 256 as it is, a negative one (the colour of a null
        /// pen or brush) -1, which makes Add drop the entity, and any larger one 256 (by layer).
        /// </summary>
        private static int EntityColor(int color)
        {
            if (color < 0)
                return -1;
            return color <= 256 ? color : 256;
        }

        #endregion

        #region Tables and blocks

        /// <summary>
        /// Adds a line type to the LTYPE table. pattern lists dash lengths as positive numbers,
        /// gaps as negative ones and dots as 0; entities name it in DXFData.text. A name that is
        /// already there is ignored.
        /// </summary>
        public void AddLType(string name, float[] pattern)
        {
            name = ValidName(name, null);
            if (name == null || FindLineType(name) != null)
                return;
            if (string.Compare(name, "CONTINUOUS", StringComparison.OrdinalIgnoreCase) == 0 ||
                string.Compare(name, "BYLAYER", StringComparison.OrdinalIgnoreCase) == 0 ||
                string.Compare(name, "BYBLOCK", StringComparison.OrdinalIgnoreCase) == 0)
                return;
            lineTypes.Add(new LineTypeDef(name, pattern == null ? new float[0] : (float[])pattern.Clone()));
        }

        /// <summary>
        /// Starts a block definition: the entities added until EndBlock form the block of this
        /// name, placed with Insert. A block begun again under the same name is emptied first.
        /// </summary>
        public void BeginBlock(string name)
        {
            name = ValidName(name, "BLOCK");
            BlockDef block = FindBlock(name);
            if (block == null)
            {
                block = new BlockDef(name, false);
                blocks.Add(block);
            }
            else
                block.Entities.Clear();
            container = block;
        }

        /// <summary>Ends the block definition; entities go to model space again.</summary>
        public void EndBlock()
        {
            container = modelSpace;
        }

        private LineTypeDef FindLineType(string name)
        {
            foreach (LineTypeDef lt in lineTypes)
                if (string.Compare(lt.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                    return lt;
            return null;
        }

        private BlockDef FindBlock(string name)
        {
            foreach (BlockDef block in blocks)
                if (string.Compare(block.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                    return block;
            return null;
        }

        /// <summary>
        /// A table name without the characters DXF does not allow in names (they become '_');
        /// an empty name gives def.
        /// </summary>
        private static string ValidName(string name, string def)
        {
            if (name == null || name.Trim().Length == 0)
                return def;
            StringBuilder sb = new StringBuilder(name.Trim());
            for (int i = 0; i < sb.Length; i++)
                if ("<>/\\\":;?*|=`,".IndexOf(sb[i]) >= 0 || sb[i] < ' ')
                    sb[i] = '_';
            return sb.ToString();
        }

        #endregion

        #region Entities

        private EntityDef NewEntity(string type, DXFData data, bool withLineType)
        {
            EntityDef e = new EntityDef(type, currentLayer.Name, EntityColor(data.color));
            if (withLineType && !string.IsNullOrEmpty(data.text))
            {
                LineTypeDef lt = FindLineType(data.text.Trim());
                if (lt != null)
                    e.LineType = lt.Name;
            }
            return e;
        }

        private void Add(EntityDef e)
        {
            // A null pen or brush draws nothing.
            if (e.Color < 0)
                return;
            container.Entities.Add(e);
        }

        /// <summary>A LINE from point to point1; text names its line type, thickness its thickness.</summary>
        public void AddLine(DXFData data)
        {
            EntityDef e = NewEntity("LINE", data, true);
            e.Marker("AcDbLine");
            e.Thickness(data.thickness);
            e.Point(10, data.point, true);
            e.Point(11, data.point1, true);
            Add(e);
        }

        /// <summary>A closed LWPOLYLINE along the rectangle with opposite corners point and point1.</summary>
        public void AddRectangle(DXFData data)
        {
            List<DXFPoint> pts = new List<DXFPoint>();
            pts.Add(new DXFPoint(data.point.X, data.point.Y, data.point.Z));
            pts.Add(new DXFPoint(data.point1.X, data.point.Y, data.point.Z));
            pts.Add(new DXFPoint(data.point1.X, data.point1.Y, data.point.Z));
            pts.Add(new DXFPoint(data.point.X, data.point1.Y, data.point.Z));
            AddLwPolyline(data, pts, true);
        }

        /// <summary>
        /// An open LWPOLYLINE through the points of the list data.points[index] (every point of
        /// the list, whatever data.count says). Fewer than two points add nothing.
        /// </summary>
        public void AddPolyLine(DXFData data, int index)
        {
            List<DXFPoint> pts = PointList(data, index);
            if (pts.Count >= 2)
                AddLwPolyline(data, pts, false);
        }

        private void AddLwPolyline(DXFData data, List<DXFPoint> pts, bool closed)
        {
            EntityDef e = NewEntity("LWPOLYLINE", data, true);
            e.Marker("AcDbPolyline");
            e.Int(90, pts.Count);
            e.Int(70, closed ? 1 : 0);
            e.Real(43, 0, Kind.Plain);
            if (pts[0].Z != 0)
                e.Real(38, pts[0].Z, Kind.Length);
            e.Thickness(data.thickness);
            foreach (DXFPoint p in pts)
            {
                e.Real(10, p.X, Kind.X);
                e.Real(20, p.Y, Kind.Y);
            }
            Add(e);
        }

        /// <summary>
        /// A chain of cubic Bezier segments through the list data.points[index]: 3n+1 points,
        /// where every fourth point ends a segment and the two between are its control points.
        /// It is written as a degree 3 SPLINE with triple inner knots, which is the same curve;
        /// points beyond the last whole segment are left out, and with fewer than four points the
        /// points are joined by a polyline.
        /// </summary>
        public void AddPolyBezier(DXFData data, int index)
        {
            List<DXFPoint> pts = PointList(data, index);
            int segments = (pts.Count - 1) / 3;
            if (segments < 1)
            {
                if (pts.Count >= 2)
                    AddLwPolyline(data, pts, false);
                return;
            }
            int count = segments * 3 + 1;
            EntityDef e = NewEntity("SPLINE", data, true);
            e.Marker("AcDbSpline");
            e.Real(210, 0, Kind.Plain);
            e.Real(220, 0, Kind.Plain);
            e.Real(230, 1, Kind.Plain);
            e.Int(70, 8);
            e.Int(71, 3);
            e.Int(72, count + 4);
            e.Int(73, count);
            e.Int(74, 0);
            e.Real(42, 0.0000000001, Kind.Plain);
            e.Real(43, 0.0000000001, Kind.Plain);
            for (int i = 0; i < 4; i++)
                e.Real(40, 0, Kind.Plain);
            for (int s = 1; s < segments; s++)
                for (int i = 0; i < 3; i++)
                    e.Real(40, s, Kind.Plain);
            for (int i = 0; i < 4; i++)
                e.Real(40, segments, Kind.Plain);
            for (int i = 0; i < count; i++)
                e.Point(10, pts[i], true);
            Add(e);
        }

        /// <summary>A CIRCLE with centre point and radius; a zero radius adds nothing.</summary>
        public void AddCircle(DXFData data)
        {
            if (data.radius == 0)
                return;
            EntityDef e = NewEntity("CIRCLE", data, true);
            e.Marker("AcDbCircle");
            e.Thickness(data.thickness);
            e.Point(10, data.point, true);
            e.Real(40, Math.Abs(data.radius), Kind.Length);
            Add(e);
        }

        /// <summary>
        /// selfType 0: a circular ARC (centre point, radius, startAngle to endAngle in degrees,
        /// counterclockwise); a sweep of 360 degrees or more gives a CIRCLE. selfType 1: an
        /// elliptical arc, see AddEllipse, from startAngle to endAngle in radians.
        /// </summary>
        public void AddArc(DXFData data)
        {
            if (data.selfType == 1)
            {
                AddEllipse(data, data.startAngle, data.endAngle);
                return;
            }
            if (data.radius == 0)
                return;
            if (Math.Abs((double)data.endAngle - data.startAngle) >= 360)
            {
                AddCircle(data);
                return;
            }
            EntityDef e = NewEntity("ARC", data, true);
            e.Marker("AcDbCircle");
            e.Thickness(data.thickness);
            e.Point(10, data.point, true);
            e.Real(40, Math.Abs(data.radius), Kind.Length);
            e.Marker("AcDbArc");
            e.Real(50, NormalizeDegrees(data.startAngle), Kind.Plain);
            e.Real(51, NormalizeDegrees(data.endAngle), Kind.Plain);
            Add(e);
        }

        /// <summary>
        /// A full ELLIPSE: centre point, end of the major axis relative to the centre point1 and
        /// the ratio of the minor to the major axis in radius. A ratio above 1 is turned into the
        /// same ellipse with the axes swapped; a zero axis adds nothing.
        /// </summary>
        public void AddEllipse(DXFData data)
        {
            AddEllipse(data, 0, 2 * Math.PI);
        }

        private void AddEllipse(DXFData data, double start, double end)
        {
            double mx, my, ratio;
            if (!EllipseAxes(data, ref start, ref end, out mx, out my, out ratio))
                return;
            // Parameters from 0 to 2 pi; an arc that ends before it starts runs on through 0.
            if (Math.Abs(end - start) >= 2 * Math.PI - 1e-6)
            {
                start = 0;
                end = 2 * Math.PI;
            }
            else
            {
                start = NormalizeRadians(start);
                end = NormalizeRadians(end);
            }
            EntityDef e = NewEntity("ELLIPSE", data, true);
            e.Marker("AcDbEllipse");
            e.Point(10, data.point, true);
            e.Real(11, mx, Kind.Length);
            e.Real(21, my, Kind.Length);
            e.Real(31, 0, Kind.Length);
            e.Real(210, 0, Kind.Plain);
            e.Real(220, 0, Kind.Plain);
            e.Real(230, 1, Kind.Plain);
            e.Real(40, ratio, Kind.Plain);
            e.Real(41, start, Kind.Plain);
            e.Real(42, end, Kind.Plain);
            Add(e);
        }

        private static bool EllipseAxes(DXFData data, ref double start, ref double end, out double mx, out double my, out double ratio)
        {
            mx = data.point1.X;
            my = data.point1.Y;
            ratio = Math.Abs((double)data.radius);
            if ((mx == 0 && my == 0) || ratio == 0)
                return false;
            if (ratio > 1)
            {
                double x = -my * ratio;
                my = mx * ratio;
                mx = x;
                ratio = 1 / ratio;
                start -= Math.PI / 2;
                end -= Math.PI / 2;
            }
            return true;
        }

        /// <summary>
        /// A one-line TEXT: insertion point (left end of the base line), height, rotation in
        /// degrees and text. A height of zero or below gives 1.
        /// </summary>
        public void AddText(DXFData data)
        {
            EntityDef e = NewEntity("TEXT", data, false);
            AddTextBody(e, data.point, data.height, data.rotation, data.text, false);
            Add(e);
        }

        private static void AddTextBody(EntityDef e, DXFPoint p, double height, double rotation, string text, bool centred)
        {
            e.Marker("AcDbText");
            e.Point(10, p, true);
            e.Real(40, height > 0 ? height : 1, Kind.Length);
            e.Text(1, EncodeText(text, false));
            if (rotation != 0)
                e.Real(50, rotation, Kind.Plain);
            e.Text(7, "STANDARD");
            if (centred)
            {
                e.Int(72, 1);
                e.Point(11, p, true);
            }
            e.Marker("AcDbText");
            if (centred)
                e.Int(73, 2);
        }

        /// <summary>
        /// An MTEXT whose top left corner is point, with character height, rotation in degrees
        /// and text, which may hold MTEXT format codes such as {\fArial|b1|i0;...}; line breaks
        /// become \P. A height of zero or below gives 1.
        /// </summary>
        public void AddMText(DXFData data)
        {
            EntityDef e = NewEntity("MTEXT", data, false);
            e.Marker("AcDbMText");
            e.Point(10, data.point, true);
            e.Real(40, data.height > 0 ? data.height : 1, Kind.Length);
            e.Int(71, 1);
            e.Int(72, 1);
            string s = EncodeText(data.text, true);
            while (s.Length > 250)
            {
                int n = 250;
                // A chunk must not end inside a \U+XXXX code.
                int slash = s.LastIndexOf('\\', n - 1, 7);
                if (slash > 0)
                    n = slash;
                e.Text(3, s.Substring(0, n));
                s = s.Substring(n);
            }
            e.Text(1, s);
            e.Text(7, "STANDARD");
            double a = data.rotation * Math.PI / 180;
            e.Real(11, Math.Cos(a), Kind.Plain);
            e.Real(21, Math.Sin(a), Kind.Plain);
            e.Real(31, 0, Kind.Plain);
            Add(e);
        }

        /// <summary>
        /// Text as DXF keeps it in an ASCII file: characters outside printable ASCII become
        /// \U+XXXX, other control characters are dropped, and line breaks become a space (TEXT)
        /// or \P (MTEXT).
        /// </summary>
        private static string EncodeText(string text, bool mtext)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            text = text.Replace("\r\n", "\n").Replace('\r', '\n');
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c == '\n')
                    sb.Append(mtext ? "\\P" : " ");
                else if (c < ' ')
                    continue;
                else if (c > '~')
                    sb.Append("\\U+").Append(((int)c).ToString("X4"));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// A HATCH in the HatchStyle given by style (Solid, or lines fOffset apart: Horizontal,
        /// Vertical, FDiagonal, BDiagonal, Cross, DiagCross; PatternData gives horizontal lines).
        /// Its boundary by selfType: 0, one closed polyline loop for each list of points in
        /// data.points (loops of fewer than 3 points are left out); 1, the circle with centre point
        /// and radius; 2, the ellipse of AddEllipse. point2.Z is its elevation and point3 its
        /// normal (0,0,1 when point3 is zero); with another normal the boundary is in the plane's
        /// own coordinates and gets no offset.
        /// </summary>
        public void AddHatch(DXFData data)
        {
            bool planeDefault = data.point3.X == 0 && data.point3.Y == 0;
            EntityDef e = NewEntity("HATCH", data, false);
            Kind kx = planeDefault ? Kind.X : Kind.Length;
            Kind ky = planeDefault ? Kind.Y : Kind.Length;
            int loopCount = 0;
            EntityDef boundary = new EntityDef(null, null, 0);
            switch (data.selfType)
            {
                case 1:
                    if (data.radius == 0)
                        return;
                    boundary.Int(92, 1);
                    boundary.Int(93, 1);
                    boundary.Int(72, 2);
                    boundary.Real(10, data.point.X, kx);
                    boundary.Real(20, data.point.Y, ky);
                    boundary.Real(40, Math.Abs(data.radius), Kind.Length);
                    boundary.Real(50, 0, Kind.Plain);
                    boundary.Real(51, 360, Kind.Plain);
                    boundary.Int(73, 1);
                    boundary.Int(97, 0);
                    loopCount = 1;
                    break;
                case 2:
                    double start = 0, end = 2 * Math.PI, mx, my, ratio;
                    if (!EllipseAxes(data, ref start, ref end, out mx, out my, out ratio))
                        return;
                    boundary.Int(92, 1);
                    boundary.Int(93, 1);
                    boundary.Int(72, 3);
                    boundary.Real(10, data.point.X, kx);
                    boundary.Real(20, data.point.Y, ky);
                    boundary.Real(11, mx, Kind.Length);
                    boundary.Real(21, my, Kind.Length);
                    boundary.Real(40, ratio, Kind.Plain);
                    boundary.Real(50, start * 180 / Math.PI, Kind.Plain);
                    boundary.Real(51, end * 180 / Math.PI, Kind.Plain);
                    boundary.Int(73, 1);
                    boundary.Int(97, 0);
                    loopCount = 1;
                    break;
                default:
                    if (data.points == null)
                        return;
                    for (int i = 0; i < data.points.Count; i++)
                    {
                        List<DXFPoint> pts = PointList(data, i);
                        if (pts.Count < 3)
                            continue;
                        boundary.Int(92, 2);
                        boundary.Int(72, 0);
                        boundary.Int(73, 1);
                        boundary.Int(93, pts.Count);
                        foreach (DXFPoint p in pts)
                        {
                            boundary.Real(10, p.X, kx);
                            boundary.Real(20, p.Y, ky);
                        }
                        boundary.Int(97, 0);
                        loopCount++;
                    }
                    break;
            }
            if (loopCount == 0)
                return;
            bool solid = data.style == (int)HatchStyle.Solid || data.style < 0 || data.style > (int)HatchStyle.DiagCross;
            e.Marker("AcDbHatch");
            e.Real(10, 0, Kind.Plain);
            e.Real(20, 0, Kind.Plain);
            e.Real(30, data.point2.Z, Kind.Length);
            if (planeDefault && data.point3.Z == 0)
            {
                e.Real(210, 0, Kind.Plain);
                e.Real(220, 0, Kind.Plain);
                e.Real(230, 1, Kind.Plain);
            }
            else
            {
                double len = Math.Sqrt((double)data.point3.X * data.point3.X + (double)data.point3.Y * data.point3.Y + (double)data.point3.Z * data.point3.Z);
                e.Real(210, data.point3.X / len, Kind.Plain);
                e.Real(220, data.point3.Y / len, Kind.Plain);
                e.Real(230, data.point3.Z / len, Kind.Plain);
            }
            e.Text(2, solid ? "SOLID" : "_USER");
            e.Int(70, solid ? 1 : 0);
            e.Int(71, 0);
            e.Int(91, loopCount);
            e.Body.AddRange(boundary.Body);
            e.Int(75, 0);
            e.Int(76, solid ? 1 : 0);
            if (!solid)
            {
                double spacing = fOffset > 0 ? fOffset : 1;
                double[] angles;
                switch ((HatchStyle)data.style)
                {
                    case HatchStyle.Vertical: angles = new double[] { 90 }; break;
                    // GDI's forward diagonal runs from top left to bottom right on the screen,
                    // which is -45 degrees once Y points up; the backward one is +45 degrees.
                    case HatchStyle.FDiagonal: angles = new double[] { 135 }; break;
                    case HatchStyle.BDiagonal: angles = new double[] { 45 }; break;
                    case HatchStyle.Cross: angles = new double[] { 0, 90 }; break;
                    case HatchStyle.DiagCross: angles = new double[] { 45, 135 }; break;
                    default: angles = new double[] { 0 }; break;
                }
                e.Real(52, angles[0], Kind.Plain);
                e.Real(41, spacing, Kind.Length);
                e.Int(77, angles.Length > 1 ? 1 : 0);
                e.Int(78, angles.Length);
                foreach (double angle in angles)
                {
                    double a = angle * Math.PI / 180;
                    e.Real(53, angle, Kind.Plain);
                    e.Real(43, 0, Kind.Length);
                    e.Real(44, 0, Kind.Length);
                    e.Real(45, -Math.Sin(a) * spacing, Kind.Length);
                    e.Real(46, Math.Cos(a) * spacing, Kind.Length);
                    e.Int(79, 0);
                }
            }
            e.Int(98, 0);
            Add(e);
        }

        /// <summary>
        /// An INSERT of the block named by text at point, with the X, Y and Z scale factors of
        /// scale (a zero factor counts as 1) and rotation in degrees. A name that no BeginBlock has
        /// defined yet adds nothing, as the file would reference a missing block.
        /// </summary>
        public void Insert(DXFData data)
        {
            string name = ValidName(data.text, null);
            BlockDef block = name == null ? null : FindBlock(name);
            if (block == null || block == container)
                return;
            EntityDef e = NewEntity("INSERT", data, false);
            e.Marker("AcDbBlockReference");
            e.Text(2, block.Name);
            e.Point(10, data.point, true);
            e.Real(41, data.scale.X != 0 ? data.scale.X : 1, Kind.Plain);
            e.Real(42, data.scale.Y != 0 ? data.scale.Y : 1, Kind.Plain);
            e.Real(43, data.scale.Z != 0 ? data.scale.Z : 1, Kind.Plain);
            if (data.rotation != 0)
                e.Real(50, data.rotation, Kind.Plain);
            Add(e);
        }

        /// <summary>
        /// An aligned linear DIMENSION measuring from point1 to point2, its dimension line through
        /// point. styleObject may hold a DimensionStyle (arrows, arrow size, extension line
        /// extension and offset, text height and gap); text overrides the measured value. Its
        /// picture (extension lines, dimension line, arrows, text) is written to an anonymous
        /// block *Dn with the colour by block, so it takes the dimension's colour.
        /// </summary>
        public void AddDimension(DXFData data)
        {
            double x1 = data.point1.X, y1 = data.point1.Y, x2 = data.point2.X, y2 = data.point2.Y;
            double length = Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
            if (length == 0 || EntityColor(data.color) < 0)
                return;
            DimensionStyle ds = data.styleObject is DimensionStyle ? (DimensionStyle)data.styleObject : DefaultDimensionStyle();
            double textHeight = ds.textHeight > 0 ? ds.textHeight : 2.5;
            double ux = (x2 - x1) / length, uy = (y2 - y1) / length;
            double nx = -uy, ny = ux;
            double d = (data.point.X - x1) * nx + (data.point.Y - y1) * ny;
            double side = d < 0 ? -1 : 1;
            double ax1 = x1 + nx * d, ay1 = y1 + ny * d, ax2 = x2 + nx * d, ay2 = y2 + ny * d;
            double z = data.point1.Z;

            dimensionCount++;
            BlockDef block = new BlockDef("*D" + dimensionCount.ToString(CultureInfo.InvariantCulture), container == modelSpace);
            block.Anonymous = true;
            // Extension lines, from the offset beyond the measured point to the extension past
            // the dimension line.
            AddBlockLine(block, x1 + nx * side * ds.extLineOffset, y1 + ny * side * ds.extLineOffset, ax1 + nx * side * ds.extLineExt, ay1 + ny * side * ds.extLineExt, z);
            AddBlockLine(block, x2 + nx * side * ds.extLineOffset, y2 + ny * side * ds.extLineOffset, ax2 + nx * side * ds.extLineExt, ay2 + ny * side * ds.extLineExt, z);
            AddBlockLine(block, ax1, ay1, ax2, ay2, z);
            AddArrow(block, ds.arrow1, ax1, ay1, ux, uy, ds.arrowSize, z);
            AddArrow(block, ds.arrow2, ax2, ay2, -ux, -uy, ds.arrowSize, z);
            double tx = (ax1 + ax2) / 2 + nx * side * (ds.textOffset + textHeight / 2);
            double ty = (ay1 + ay2) / 2 + ny * side * (ds.textOffset + textHeight / 2);
            double angle = NormalizeDegrees(Math.Atan2(uy, ux) * 180 / Math.PI);
            if (angle > 90 && angle <= 270)
                angle -= 180;
            EntityDef text = new EntityDef("TEXT", currentLayer.Name, 0);
            DXFPoint tp = new DXFPoint((float)tx, (float)ty, (float)z);
            text.Marker("AcDbText");
            text.Point(10, tp, true);
            text.Real(40, textHeight, Kind.Length);
            if (string.IsNullOrEmpty(data.text))
                text.Measure(1, length);
            else
                text.Text(1, EncodeText(data.text, false));
            if (angle != 0)
                text.Real(50, angle, Kind.Plain);
            text.Text(7, "STANDARD");
            text.Int(72, 1);
            text.Point(11, tp, true);
            text.Marker("AcDbText");
            text.Int(73, 2);
            block.Entities.Add(text);
            blocks.Add(block);

            EntityDef e = NewEntity("DIMENSION", data, false);
            e.Marker("AcDbDimension");
            e.Text(2, block.Name);
            e.Point(10, new DXFPoint((float)ax2, (float)ay2, (float)z), true);
            e.Point(11, tp, true);
            e.Int(70, 1 | 32);
            if (!string.IsNullOrEmpty(data.text))
                e.Text(1, EncodeText(data.text, false));
            e.Text(3, "STANDARD");
            e.Real(42, length, Kind.Length);
            e.Marker("AcDbAlignedDimension");
            e.Point(13, data.point1, true);
            e.Point(14, data.point2, true);
            Add(e);
        }

        private static DimensionStyle DefaultDimensionStyle()
        {
            DimensionStyle ds = new DimensionStyle();
            ds.arrowSize = 2.5f;
            ds.extLineExt = 1.25f;
            ds.extLineOffset = 0.625f;
            ds.textHeight = 2.5f;
            ds.textOffset = 0.625f;
            return ds;
        }

        private void AddBlockLine(BlockDef block, double x1, double y1, double x2, double y2, double z)
        {
            EntityDef e = new EntityDef("LINE", currentLayer.Name, 0);
            e.Marker("AcDbLine");
            e.Point(10, new DXFPoint((float)x1, (float)y1, (float)z), true);
            e.Point(11, new DXFPoint((float)x2, (float)y2, (float)z), true);
            block.Entities.Add(e);
        }

        /// <summary>
        /// The arrow head at the tip (x,y) of a dimension line that runs on from it in the
        /// direction (dx,dy); size is the arrow length.
        /// </summary>
        private void AddArrow(BlockDef block, DimensionArrowType type, double x, double y, double dx, double dy, double size, double z)
        {
            if (size <= 0 || type == DimensionArrowType.None || type == DimensionArrowType.UserArrow)
                return;
            double px = -dy, py = dx;
            double bx = x + dx * size, by = y + dy * size;
            double w = size / 6;
            switch (type)
            {
                case DimensionArrowType.ClosedFilled:
                case DimensionArrowType.Integral:
                    AddBlockSolid(block, x, y, bx + px * w, by + py * w, bx - px * w, by - py * w, z);
                    break;
                case DimensionArrowType.Closed:
                case DimensionArrowType.ClosedBlank:
                case DimensionArrowType.DatumTriangle:
                    AddBlockLine(block, x, y, bx + px * w, by + py * w, z);
                    AddBlockLine(block, x, y, bx - px * w, by - py * w, z);
                    AddBlockLine(block, bx + px * w, by + py * w, bx - px * w, by - py * w, z);
                    break;
                case DimensionArrowType.Open:
                case DimensionArrowType.Open30:
                case DimensionArrowType.RightAngle:
                    if (type == DimensionArrowType.Open30)
                        w = size * Math.Tan(Math.PI / 12);
                    else if (type == DimensionArrowType.RightAngle)
                        w = size;
                    AddBlockLine(block, x, y, bx + px * w, by + py * w, z);
                    AddBlockLine(block, x, y, bx - px * w, by - py * w, z);
                    break;
                case DimensionArrowType.Oblique:
                case DimensionArrowType.ArchitecturalTick:
                    double h = size / 2;
                    AddBlockLine(block, x - (dx + px) * h, y - (dy + py) * h, x + (dx + px) * h, y + (dy + py) * h, z);
                    break;
                case DimensionArrowType.Box:
                case DimensionArrowType.BoxFilled:
                    h = size / 2;
                    double[] cx = { x + (dx + px) * h, x + (-dx + px) * h, x - (dx + px) * h, x + (dx - px) * h };
                    double[] cy = { y + (dy + py) * h, y + (-dy + py) * h, y - (dy + py) * h, y + (dy - py) * h };
                    if (type == DimensionArrowType.BoxFilled)
                        AddBlockSolid(block, cx[0], cy[0], cx[1], cy[1], cx[3], cy[3], z, cx[2], cy[2]);
                    else
                        for (int i = 0; i < 4; i++)
                            AddBlockLine(block, cx[i], cy[i], cx[(i + 1) % 4], cy[(i + 1) % 4], z);
                    break;
                case DimensionArrowType.Origin2:
                    AddBlockCircle(block, x, y, size / 4, z);
                    AddBlockCircle(block, x, y, size / 2, z);
                    break;
                case DimensionArrowType.DotSmall:
                case DimensionArrowType.DotSmallBlank:
                    AddBlockCircle(block, x, y, size / 8, z);
                    break;
                default:
                    AddBlockCircle(block, x, y, size / 2, z);
                    break;
            }
        }

        private void AddBlockSolid(BlockDef block, double x1, double y1, double x2, double y2, double x3, double y3, double z)
        {
            AddBlockSolid(block, x1, y1, x2, y2, x3, y3, z, x3, y3);
        }

        /// <summary>A SOLID; DXF takes its corners in the order 1, 2, 4, 3 around the outline.</summary>
        private void AddBlockSolid(BlockDef block, double x1, double y1, double x2, double y2, double x3, double y3, double z, double x4, double y4)
        {
            EntityDef e = new EntityDef("SOLID", currentLayer.Name, 0);
            e.Marker("AcDbTrace");
            e.Point(10, new DXFPoint((float)x1, (float)y1, (float)z), true);
            e.Point(11, new DXFPoint((float)x2, (float)y2, (float)z), true);
            e.Point(12, new DXFPoint((float)x3, (float)y3, (float)z), true);
            e.Point(13, new DXFPoint((float)x4, (float)y4, (float)z), true);
            block.Entities.Add(e);
        }

        private void AddBlockCircle(BlockDef block, double x, double y, double r, double z)
        {
            EntityDef e = new EntityDef("CIRCLE", currentLayer.Name, 0);
            e.Marker("AcDbCircle");
            e.Point(10, new DXFPoint((float)x, (float)y, (float)z), true);
            e.Real(40, r, Kind.Length);
            block.Entities.Add(e);
        }

        private static double NormalizeRadians(double angle)
        {
            angle %= 2 * Math.PI;
            if (angle < 0)
                angle += 2 * Math.PI;
            return angle;
        }

        private static double NormalizeDegrees(double angle)
        {
            angle %= 360;
            if (angle < 0)
                angle += 360;
            return angle;
        }

        /// <summary>
        /// The points of the list data.points[index]; DXFPoint and PointF items are taken, any
        /// other item is skipped.
        /// </summary>
        private static List<DXFPoint> PointList(DXFData data, int index)
        {
            List<DXFPoint> result = new List<DXFPoint>();
            if (data.points == null || index < 0 || index >= data.points.Count)
                return result;
            IEnumerable list = data.points[index] as IEnumerable;
            if (list == null)
                return result;
            foreach (object item in list)
            {
                if (item is DXFPoint)
                    result.Add((DXFPoint)item);
                else if (item is PointF)
                    result.Add(new DXFPoint(((PointF)item).X, ((PointF)item).Y, 0));
            }
            return result;
        }

        #endregion

        #region Saving

        /// <summary>Writes the drawing to FileName.</summary>
        public void Save()
        {
            SaveToFile(FileName);
        }

        /// <summary>Writes the drawing as an ASCII DXF file, replacing a file of that name.</summary>
        public void SaveToFile(string fileName)
        {
            using (StreamWriter writer = new StreamWriter(fileName, false, Encoding.ASCII))
            {
                WriteTo(writer);
            }
        }

        /// <summary>Writes the drawing as DXF text to the stream.</summary>
        public void SaveToStream(StringWriter stream)
        {
            WriteTo(stream);
        }

        private void WriteTo(TextWriter writer)
        {
            DxfWriter w = new DxfWriter(unitSize, offsetX, offsetY);
            StringBuilder body = new StringBuilder();
            w.Output = body;
            WriteBody(w);
            StringBuilder header = new StringBuilder();
            w.Output = header;
            WriteHeader(w);
            writer.Write(header.ToString());
            writer.Write(body.ToString());
            writer.Flush();
        }

        private void WriteHeader(DxfWriter w)
        {
            w.Pair(0, "SECTION");
            w.Pair(2, "HEADER");
            w.Pair(9, "$ACADVER");
            w.Pair(1, autoCADVer == AutoCADVersion.R2000 ? "AC1015" : "AC1014");
            w.Pair(9, "$DWGCODEPAGE");
            w.Pair(3, "ANSI_1252");
            w.Pair(9, "$INSBASE");
            w.Pair(10, "0.0");
            w.Pair(20, "0.0");
            w.Pair(30, "0.0");
            w.Pair(9, "$EXTMIN");
            w.Pair(10, DxfWriter.Format(w.MinX));
            w.Pair(20, DxfWriter.Format(w.MinY));
            w.Pair(30, "0.0");
            w.Pair(9, "$EXTMAX");
            w.Pair(10, DxfWriter.Format(w.MaxX));
            w.Pair(20, DxfWriter.Format(w.MaxY));
            w.Pair(30, "0.0");
            w.Pair(9, "$LTSCALE");
            w.Pair(40, "1.0");
            w.Pair(9, "$TEXTSTYLE");
            w.Pair(7, "STANDARD");
            w.Pair(9, "$CLAYER");
            w.Pair(8, "0");
            w.Pair(9, "$DIMSTYLE");
            w.Pair(2, "STANDARD");
            w.Pair(9, "$HANDSEED");
            w.Pair(5, w.NextHandleText());
            w.Pair(0, "ENDSEC");
        }

        private void WriteBody(DxfWriter w)
        {
            // The handles of the tables and block records are known before anything refers to
            // them; C and D are kept for the root dictionary and ACAD_GROUP.
            w.Handle = 0x20;
            Dictionary<BlockDef, string> records = new Dictionary<BlockDef, string>();
            BlockDef paperSpace = new BlockDef("*Paper_Space", false);
            List<BlockDef> allBlocks = new List<BlockDef>();
            allBlocks.Add(modelSpace);
            allBlocks.Add(paperSpace);
            allBlocks.AddRange(blocks);

            // Entities first into a buffer of their own, so the extents are known for VPORT.
            StringBuilder tables = new StringBuilder();
            StringBuilder rest = new StringBuilder();
            StringBuilder output = w.Output;
            string blockRecordTable = w.NextHandle();
            foreach (BlockDef block in allBlocks)
                records[block] = w.NextHandle();

            w.Output = rest;
            w.Pair(0, "SECTION");
            w.Pair(2, "BLOCKS");
            foreach (BlockDef block in allBlocks)
            {
                string owner = records[block];
                w.Pair(0, "BLOCK");
                w.Pair(5, w.NextHandle());
                w.Pair(330, owner);
                w.Pair(100, "AcDbEntity");
                w.Pair(8, "0");
                w.Pair(100, "AcDbBlockBegin");
                w.Pair(2, block.Name);
                w.Pair(70, block.Anonymous ? "1" : "0");
                w.Pair(10, "0.0");
                w.Pair(20, "0.0");
                w.Pair(30, "0.0");
                w.Pair(3, block.Name);
                w.Pair(1, "");
                if (block != modelSpace)
                    foreach (EntityDef e in block.Entities)
                        w.Entity(e, owner, block.Offset);
                w.Pair(0, "ENDBLK");
                w.Pair(5, w.NextHandle());
                w.Pair(330, owner);
                w.Pair(100, "AcDbEntity");
                w.Pair(8, "0");
                w.Pair(100, "AcDbBlockEnd");
            }
            w.Pair(0, "ENDSEC");
            w.Pair(0, "SECTION");
            w.Pair(2, "ENTITIES");
            w.TrackExtents = true;
            foreach (EntityDef e in modelSpace.Entities)
                w.Entity(e, records[modelSpace], true);
            w.TrackExtents = false;
            w.Pair(0, "ENDSEC");
            w.Pair(0, "SECTION");
            w.Pair(2, "OBJECTS");
            w.Pair(0, "DICTIONARY");
            w.Pair(5, "C");
            w.Pair(330, "0");
            w.Pair(100, "AcDbDictionary");
            w.Pair(281, "1");
            w.Pair(3, "ACAD_GROUP");
            w.Pair(350, "D");
            w.Pair(0, "DICTIONARY");
            w.Pair(5, "D");
            w.Pair(330, "C");
            w.Pair(100, "AcDbDictionary");
            w.Pair(281, "1");
            w.Pair(0, "ENDSEC");
            w.Pair(0, "EOF");

            w.Output = tables;
            w.Pair(0, "SECTION");
            w.Pair(2, "TABLES");
            WriteVPortTable(w);
            WriteLineTypeTable(w);
            string table = w.BeginTable("LAYER", layers.Count);
            foreach (DXFLayer layer in layers)
            {
                w.BeginRecord("LAYER", table, "AcDbLayerTableRecord");
                w.Pair(2, layer.Name);
                w.Pair(70, "0");
                w.Pair(62, "7");
                w.Pair(6, "CONTINUOUS");
            }
            w.Pair(0, "ENDTAB");
            table = w.BeginTable("STYLE", 1);
            w.BeginRecord("STYLE", table, "AcDbTextStyleTableRecord");
            w.Pair(2, "STANDARD");
            w.Pair(70, "0");
            w.Pair(40, "0.0");
            w.Pair(41, "1.0");
            w.Pair(50, "0.0");
            w.Pair(71, "0");
            w.Pair(42, "2.5");
            w.Pair(3, "txt");
            w.Pair(4, "");
            w.Pair(0, "ENDTAB");
            w.BeginTable("VIEW", 0);
            w.Pair(0, "ENDTAB");
            w.BeginTable("UCS", 0);
            w.Pair(0, "ENDTAB");
            table = w.BeginTable("APPID", 1);
            w.BeginRecord("APPID", table, "AcDbRegAppTableRecord");
            w.Pair(2, "ACAD");
            w.Pair(70, "0");
            w.Pair(0, "ENDTAB");
            table = w.BeginTable("DIMSTYLE", 1);
            w.Pair(100, "AcDbDimStyleTable");
            w.Pair(0, "DIMSTYLE");
            w.Pair(105, w.NextHandle());
            w.Pair(330, table);
            w.Pair(100, "AcDbSymbolTableRecord");
            w.Pair(100, "AcDbDimStyleTableRecord");
            w.Pair(2, "STANDARD");
            w.Pair(70, "0");
            w.Pair(0, "ENDTAB");
            w.Pair(0, "TABLE");
            w.Pair(2, "BLOCK_RECORD");
            w.Pair(5, blockRecordTable);
            w.Pair(330, "0");
            w.Pair(100, "AcDbSymbolTable");
            w.Pair(70, allBlocks.Count.ToString(CultureInfo.InvariantCulture));
            foreach (BlockDef block in allBlocks)
            {
                w.Pair(0, "BLOCK_RECORD");
                w.Pair(5, records[block]);
                w.Pair(330, blockRecordTable);
                w.Pair(100, "AcDbSymbolTableRecord");
                w.Pair(100, "AcDbBlockTableRecord");
                w.Pair(2, block.Name);
            }
            w.Pair(0, "ENDTAB");
            w.Pair(0, "ENDSEC");

            w.Output = output;
            output.Append(tables.ToString());
            output.Append(rest.ToString());
        }

        private void WriteVPortTable(DxfWriter w)
        {
            string table = w.BeginTable("VPORT", 1);
            w.BeginRecord("VPORT", table, "AcDbViewportTableRecord");
            double width = w.MaxX - w.MinX, height = w.MaxY - w.MinY;
            if (!(width > 0))
                width = 1;
            if (!(height > 0))
                height = 1;
            w.Pair(2, "*ACTIVE");
            w.Pair(70, "0");
            w.Pair(10, "0.0");
            w.Pair(20, "0.0");
            w.Pair(11, "1.0");
            w.Pair(21, "1.0");
            w.Pair(12, DxfWriter.Format((w.MinX + w.MaxX) / 2));
            w.Pair(22, DxfWriter.Format((w.MinY + w.MaxY) / 2));
            w.Pair(13, "0.0");
            w.Pair(23, "0.0");
            w.Pair(14, "1.0");
            w.Pair(24, "1.0");
            w.Pair(15, "0.0");
            w.Pair(25, "0.0");
            w.Pair(16, "0.0");
            w.Pair(26, "0.0");
            w.Pair(36, "1.0");
            w.Pair(17, "0.0");
            w.Pair(27, "0.0");
            w.Pair(37, "0.0");
            w.Pair(40, DxfWriter.Format(Math.Max(height, width / 1.5) * 1.1));
            w.Pair(41, "1.5");
            w.Pair(42, "50.0");
            w.Pair(43, "0.0");
            w.Pair(44, "0.0");
            w.Pair(50, "0.0");
            w.Pair(51, "0.0");
            w.Pair(71, "0");
            w.Pair(72, "100");
            w.Pair(73, "1");
            w.Pair(74, "3");
            w.Pair(75, "0");
            w.Pair(76, "0");
            w.Pair(77, "0");
            w.Pair(78, "0");
            w.Pair(0, "ENDTAB");
        }

        private void WriteLineTypeTable(DxfWriter w)
        {
            string table = w.BeginTable("LTYPE", lineTypes.Count + 3);
            foreach (string name in new string[] { "BYBLOCK", "BYLAYER", "CONTINUOUS" })
            {
                w.BeginRecord("LTYPE", table, "AcDbLinetypeTableRecord");
                w.Pair(2, name);
                w.Pair(70, "0");
                w.Pair(3, name == "CONTINUOUS" ? "Solid line" : "");
                w.Pair(72, "65");
                w.Pair(73, "0");
                w.Pair(40, "0.0");
            }
            foreach (LineTypeDef lt in lineTypes)
            {
                w.BeginRecord("LTYPE", table, "AcDbLinetypeTableRecord");
                w.Pair(2, lt.Name);
                w.Pair(70, "0");
                w.Pair(3, lt.Name);
                w.Pair(72, "65");
                w.Pair(73, lt.Pattern.Length.ToString(CultureInfo.InvariantCulture));
                double total = 0;
                foreach (float f in lt.Pattern)
                    total += Math.Abs(DxfWriter.ToDouble(f));
                w.Pair(40, DxfWriter.Format(total * unitSize));
                foreach (float f in lt.Pattern)
                {
                    w.Pair(49, DxfWriter.Format(DxfWriter.ToDouble(f) * unitSize));
                    w.Pair(74, "0");
                }
            }
            w.Pair(0, "ENDTAB");
        }

        #endregion

        #region Storage

        private enum Kind
        {
            /// <summary>Written as it is: angles, ratios, factors, directions.</summary>
            Plain,
            /// <summary>An X coordinate: gets offsetX in model space, then UnitSize.</summary>
            X,
            /// <summary>A Y coordinate: gets offsetY in model space, then UnitSize.</summary>
            Y,
            /// <summary>A length, a Z coordinate or a relative vector: multiplied by UnitSize.</summary>
            Length,
            /// <summary>An integer or a text, written as it is.</summary>
            Text,
            /// <summary>A measured length written as dimension text, in output units.</summary>
            Measure
        }

        private struct Group
        {
            public int Code;
            public Kind Kind;
            public double Number;
            public string Text;
        }

        private class EntityDef
        {
            public readonly string Type;
            public readonly string Layer;
            public readonly int Color;
            public string LineType;
            public readonly List<Group> Body = new List<Group>();

            public EntityDef(string type, string layer, int color)
            {
                Type = type;
                Layer = layer;
                Color = color;
            }

            public void Real(int code, double value, Kind kind)
            {
                Group g = new Group();
                g.Code = code;
                g.Kind = kind;
                g.Number = value;
                Body.Add(g);
            }

            public void Real(int code, float value, Kind kind)
            {
                Real(code, DxfWriter.ToDouble(value), kind);
            }

            public void Measure(int code, double value)
            {
                Real(code, value, Kind.Measure);
            }

            public void Int(int code, int value)
            {
                Text(code, value.ToString(CultureInfo.InvariantCulture));
            }

            public void Text(int code, string value)
            {
                Group g = new Group();
                g.Code = code;
                g.Kind = Kind.Text;
                g.Text = value ?? string.Empty;
                Body.Add(g);
            }

            public void Marker(string subclass)
            {
                Text(100, subclass);
            }

            public void Thickness(float thickness)
            {
                if (thickness != 0)
                    Real(39, thickness, Kind.Length);
            }

            public void Point(int code, DXFPoint p, bool coordinates)
            {
                Real(code, p.X, coordinates ? Kind.X : Kind.Length);
                Real(code + 10, p.Y, coordinates ? Kind.Y : Kind.Length);
                Real(code + 20, p.Z, Kind.Length);
            }
        }

        private class BlockDef
        {
            public readonly string Name;
            /// <summary>True when the block's coordinates are model-space ones that get the offsets.</summary>
            public readonly bool Offset;
            public bool Anonymous;
            public readonly List<EntityDef> Entities = new List<EntityDef>();

            public BlockDef(string name, bool offset)
            {
                Name = name;
                Offset = offset;
            }
        }

        private class LineTypeDef
        {
            public readonly string Name;
            public readonly float[] Pattern;

            public LineTypeDef(string name, float[] pattern)
            {
                Name = name;
                Pattern = pattern;
            }
        }

        /// <summary>Writes group code/value pairs and hands out the entity handles.</summary>
        private class DxfWriter
        {
            public StringBuilder Output;
            public int Handle;
            public bool TrackExtents;
            public double MinX = double.MaxValue, MinY = double.MaxValue, MaxX = double.MinValue, MaxY = double.MinValue;
            private readonly double unit, dx, dy;

            public DxfWriter(float unitSize, float offsetX, float offsetY)
            {
                unit = ToDouble(unitSize);
                dx = ToDouble(offsetX);
                dy = ToDouble(offsetY);
            }

            /// <summary>
            /// A float as the double it was meant to be (0.1f gives 0.1, not 0.100000001490116):
            /// through decimal, which keeps the float's seven significant digits.
            /// </summary>
            public static double ToDouble(float f)
            {
                if (float.IsNaN(f) || float.IsInfinity(f))
                    return 0;
                if (Math.Abs(f) > 1e28f || (f != 0 && Math.Abs(f) < 1e-20f))
                    return f;
                return (double)(decimal)f;
            }

            public static string Format(double v)
            {
                if (double.IsNaN(v) || double.IsInfinity(v) || v == double.MaxValue || v == double.MinValue)
                    v = 0;
                v = Math.Round(v, 10);
                if (v == 0)
                    v = 0; // no "-0.0"
                return v.ToString("0.0#########", CultureInfo.InvariantCulture);
            }

            public string NextHandle()
            {
                Handle++;
                return Handle.ToString("X", CultureInfo.InvariantCulture);
            }

            public string NextHandleText()
            {
                return (Handle + 1).ToString("X", CultureInfo.InvariantCulture);
            }

            public void Pair(int code, string value)
            {
                Output.Append(code.ToString(CultureInfo.InvariantCulture).PadLeft(3)).Append("\r\n");
                Output.Append(value).Append("\r\n");
            }

            public string BeginTable(string name, int count)
            {
                string handle = NextHandle();
                Pair(0, "TABLE");
                Pair(2, name);
                Pair(5, handle);
                Pair(330, "0");
                Pair(100, "AcDbSymbolTable");
                Pair(70, count.ToString(CultureInfo.InvariantCulture));
                return handle;
            }

            public void BeginRecord(string type, string table, string subclass)
            {
                Pair(0, type);
                Pair(5, NextHandle());
                Pair(330, table);
                Pair(100, "AcDbSymbolTableRecord");
                Pair(100, subclass);
            }

            public void Entity(EntityDef e, string owner, bool offset)
            {
                Pair(0, e.Type);
                Pair(5, NextHandle());
                Pair(330, owner);
                Pair(100, "AcDbEntity");
                Pair(8, e.Layer);
                if (e.LineType != null)
                    Pair(6, e.LineType);
                if (e.Color != 256)
                    Pair(62, e.Color.ToString(CultureInfo.InvariantCulture));
                foreach (Group g in e.Body)
                {
                    double v = g.Number;
                    switch (g.Kind)
                    {
                        case Kind.Text:
                            Pair(g.Code, g.Text);
                            continue;
                        case Kind.Measure:
                            Pair(g.Code, Math.Round(v * unit, 4).ToString("0.####", CultureInfo.InvariantCulture));
                            continue;
                        case Kind.X:
                            v = ((offset ? dx : 0) + v) * unit;
                            if (TrackExtents)
                            {
                                MinX = Math.Min(MinX, v);
                                MaxX = Math.Max(MaxX, v);
                            }
                            break;
                        case Kind.Y:
                            v = ((offset ? dy : 0) + v) * unit;
                            if (TrackExtents)
                            {
                                MinY = Math.Min(MinY, v);
                                MaxY = Math.Max(MaxY, v);
                            }
                            break;
                        case Kind.Length:
                            v *= unit;
                            break;
                    }
                    Pair(g.Code, Format(v));
                }
            }
        }

        #endregion
    }
}
