/*
 * Writes a CADImage as text DXF: SaveToStream builds the output in a MemoryStream and emits the
 * HEADER, CLASSES, TABLES, BLOCKS, ENTITIES and OBJECTS sections in that order, each as lines of a
 * right-aligned group code followed by a value. Handles come from one counter, nextHandle, which
 * starts above the converter's MaxHandle and advances whenever an object without its own handle is
 * written, so later code can compute the handles of objects not yet written. Block records are
 * numbered from blockHandleBase in ForEachBlock order, and GetHandle maps blocks back to those
 * numbers. The chosen DWGVersion decides which groups, subclasses and tables appear.
 */
namespace CADImport.Export.DirectCADtoDXF
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using CADImport.Export.SimpleCADtoDXF;
    using ConvSection = CADImport.FaceModule.ConvSection;

    /// <summary>
    /// Everything is read through base.bzj, which supplies the converter, layouts and extents. One
    /// instance carries handle and block state through a SaveToStream call; nextHandle and
    /// writtenBlocks are not reset there, so a second call continues from the values the first one
    /// left.
    /// </summary>
    public class CADtoDXF : CADExport
    {
        /// <summary>
        /// Created only when Protection.licenseState is zero or below. When present, ForEachBlock
        /// writes it as a block and WriteEntities inserts it as an 8 by 8 grid over the model
        /// layout.
        /// </summary>
        internal CADBlock watermarkBlock;
        /// <summary>
        /// Next handle to give out. WriteEntityHandle and WriteBlockRecord take the current value
        /// and increment it, while WriteObjects and WriteEof read ahead from it to point at objects
        /// that are written later.
        /// </summary>
        private ulong nextHandle;
        /// <summary>
        /// Handle of the first block record; GetHandle adds a block's position in writtenBlocks to
        /// this value. It stays 0 when the block record table is skipped for versions below 5.
        /// </summary>
        public ulong blockHandleBase;
        /// <summary>
        /// Cleared by WriteLayout for each layout and set by WriteViewport once a viewport with ID
        /// 1 is written; if it is still false after a paper layout, WriteLayout adds a default
        /// viewport.
        /// </summary>
        private bool hasMainViewport;
        /// <summary>
        /// While true, WriteEntityHeader adds group 67 with value 1 to each entity header.
        /// WriteLayout sets it per layout and WriteEntities clears it at the end.
        /// </summary>
        private bool isPaperSpace;
        /// <summary>
        /// Created in SaveToStream over a MemoryStream. Every Write helper goes through it, and
        /// WriteEof seeks its base stream, so that stream must be seekable.
        /// </summary>
        private StreamWriter writer;
        /// <summary>
        /// Target format, ACR2000 unless changed through Version before saving. The code compares
        /// its integer value, as in &gt;= 5 or &gt; 3, to choose between older and newer layouts of
        /// the same data.
        /// </summary>
        private DWGVersion version;
        /// <summary>
        /// Written as a group 999 comment line right after the first comment at the top of the
        /// output.
        /// </summary>
        internal static readonly string DxfVersion = "1.0";
        private static string BlockRecordName = "BLOCK_RECORD";
        private static string AppIdName = "APPID";
        private static string AcadAppName = "ACAD";
        private static string DimStyleName = "DIMSTYLE";
        /// <summary>
        /// Degree written for every spline edge in a hatch boundary by WriteBoundary, whatever the
        /// edge's own data holds.
        /// </summary>
        private static int SplineDegree = 3;
        /// <summary>
        /// Length of each group 3 piece WriteMText cuts from long text before the group 1
        /// remainder.
        /// </summary>
        private static int MaxMTextChunk = 250;
        /// <summary>
        /// DXF entity names indexed by the numeric EntityType value plus one, as
        /// WriteEntityCommon(CADPlotEntity) does; entry 0 is a placeholder, and WritePolyline reads
        /// entry 6, POLYLINE, directly. It must keep the same length and order as SubclassNames.
        /// </summary>
        private static string[] DxfEntityNames = new string[] { "#ENTITY", "LINE", "SOLID", "CIRCLE", "ARC", "ELLIPSE", "POLYLINE", "LWPOLYLINE", "SPLINE", "INSERT", "DIMENSION", "MTEXT", 
            "TEXT", "ATTDEF", "ATTRIB", "3DFACE", "POINT", "HATCH", "VIEWPORT", "LEADER", "HATCH", "HATCH", "IMAGE", "HATCH", 
            "HATCH", "REGION", "3DSOLID", "BODY", "LWPOLYLINE", "HATCH", "OLE2FRAME", "POLYLINE", "#PATTERN", "HATCH", "ACAD_TABLE", "XREF", 
            "ACAD_PROXY_ENTITY", "", "", "", "", "", "TOLERANCE" };
        /// <summary>
        /// Subclass names matched by position with DxfEntityNames; WriteSubclass adds the AcDb
        /// prefix. Arc maps to Circle here, and WriteArc writes the Arc marker itself after the
        /// radius.
        /// </summary>
        private static string[] SubclassNames = new string[] { "#Entity", "Line", "Trace", "Circle", "Circle", "Ellipse", "3dPolyline", "Polyline", "Spline", "BlockReference", "Dimension", "MText", 
            "Text", "Text", "Text", "Face", "Point", "Hatch", "Viewport", "Leader", "Hatch", "Hatch", "RasterImage", "Hatch", 
            "Hatch", "ModelerGeometry", "ModelerGeometry", "ModelerGeometry", "Polyline", "Hatch", "Ole2Frame", "Polyline", "#Pattern", "Hatch", "Table", "Xref", 
            "ProxyEntity", "", "", "", "", "", "Fcf" };
        /// <summary>
        /// Blocks in the order their BLOCK_RECORD entries were written; a block's index here is its
        /// offset from blockHandleBase. A null entry is added when there is no paper space block.
        /// </summary>
        private CADCollection<CADBlock> writtenBlocks;

        /// <summary>
        /// Callback ForEachBlock calls with each block and the encoded name to write it under.
        /// WriteBlock and WriteBlockRecord both fit it, so the record pass and the block pass visit
        /// blocks in the same order.
        /// </summary>
        internal delegate void BlockVisitor(CADBlock block, string name);

        /// <summary>
        /// Starts nextHandle one above Converter.MaxHandle so handles made here begin above that
        /// value. When the license state is zero or less it builds a block named defender holding
        /// one light gray MText in an Arial style, 0.1 units high.
        /// </summary>
        public CADtoDXF(CADImage img)
            : base(img)
        {
            this.writtenBlocks = new CADCollection<CADBlock>();
            this.nextHandle = base.bzj.Converter.MaxHandle + ((ulong) 1L);
            if (Protection.licenseState <= 0)
            {
                this.watermarkBlock = new CADBlock();
                this.watermarkBlock.Name = "defender";
                CADStyle style = new CADStyle();
                style.Name = "Arial";
                style.FontName = "Arial.ttf";
                CADMText entity = new CADMText();
                entity.Style = style;
                entity.RectWidth = 0.1f;
                entity.LineSpacingFactor = 1f;
                entity.Height = 0.1;
                entity.Color = Color.LightGray;
                entity.Text = "Trial version";
                this.watermarkBlock.AddEntity(entity);
            }
            // ACR2000 is the default target; callers can change it through the Version property.
            this.version = DWGVersion.ACR2000;
        }

        /// <summary>
        /// Read by the writers throughout SaveToStream, so set it before calling that method.
        /// </summary>
        internal DWGVersion Version
        {
            get
            {
                return this.version;
            }
            set
            {
                this.version = value;
            }
        }

        /// <summary>
        /// Delegates to DXFExport.ColorToDXF so header, entity and dimension colors share one
        /// mapping; WriteLayer calls that function directly.
        /// </summary>
        private int ColorToDxf(Color color)
        {
            return DXFExport.ColorToDXF(color);
        }

        /// <summary>
        /// The file is built in a MemoryStream first because WriteEof seeks back to patch
        /// $HANDSEED, which the target stream may not support. Section order matters: WriteTables
        /// sets blockHandleBase and fills writtenBlocks before the blocks, entities and objects ask
        /// GetHandle for block handles.
        /// </summary>
        public override void SaveToStream(Stream wr)
        {
            MemoryStream stream = new MemoryStream();
            // Encoding.Default turns the written text into bytes; the $HANDSEED patch in WriteEof
            // works on byte offsets within that output.
            this.writer = new StreamWriter(stream, Encoding.Default);
            // The returned offset points at the group code line of the $HANDSEED value, or is 0
            // when that variable is not written.
            long lHandseedPos = this.WriteHeader();
            this.WriteClasses();
            this.WriteTables();
            this.WriteBlocks();
            this.WriteEntities();
            this.WriteObjects();
            // Patched last because nextHandle reaches its final value only after every section has
            // been written.
            this.WriteEof(lHandseedPos);
            this.writer.Flush();
            // WriteTo copies the finished buffer into the caller's stream; only the buffer is
            // closed here.
            stream.WriteTo(wr);
            stream.Close();
            stream.Dispose();
        }

        /// <summary>
        /// Writes the EOF marker, then overwrites the $HANDSEED placeholder in place. The
        /// placeholder, a zero right-aligned to width 16, and the patch, nextHandle + 1 as 16 hex
        /// digits, have the same length, so the group code line and everything after stay intact.
        /// Example: nextHandle 0x1A3 is written as 00000000000001A4.
        /// </summary>
        private void WriteEof(long lHandseedPos)
        {
            this.WriteString(0, "EOF");
            // Skipped when WriteHeader returned 0, that is for versions where it leaves $HANDSEED
            // out.
            if (lHandseedPos > 0L)
            {
                this.writer.BaseStream.Seek(lHandseedPos, SeekOrigin.Begin);
                string str = (this.nextHandle + ((ulong) 1L)).ToString("X16");
                this.WriteString(5, string.Format("{0}", str));
            }
        }

        /// <summary>
        /// Writes one LAYOUT object with PlotSettings and Layout subclasses, using the layout box
        /// for limits and extents and fixed X and Y UCS axes. The caller passes the layout's index
        /// plus one as the tab order. Group 330 takes the paper space block's record handle from
        /// GetHandle, so the block record table must already be written.
        /// </summary>
        private void WriteLayoutObject(CADLayout lt, int tabOrder)
        {
            this.WriteString(0, "LAYOUT");
            // A nonzero layout handle is kept, which is the value the ACAD_LAYOUT dictionary lists
            // for that layout; a zero handle gets a fresh one here.
            this.WriteEntityHandle(lt, 5, 0u);
            this.WriteSubclass("PlotSettings");
            this.WriteSubclass("Layout");
            this.WriteString(1, lt.Name);
            this.WriteInt(70, 1);
            this.WriteInt(0x47, tabOrder);
            DRect box = lt.Box;
            // Groups 10/20 and 11/21 are the 2D corners of the box; groups 14 and 15 repeat them
            // in 3D with the box's z1 and z2.
            this.WritePoint2D(10, new CAD2DPoint(box.left, box.bottom));
            this.WritePoint2D(11, new CAD2DPoint(box.right, box.top));
            this.WritePoint(12, DPoint.Empty);
            this.WritePoint(14, new DPoint(box.left, box.bottom, box.z1));
            this.WritePoint(15, new DPoint(box.right, box.top, box.z2));
            this.WriteDouble(0x92, 0.0);
            this.WritePoint(13, DPoint.Empty);
            this.WritePoint(0x10, new DPoint(1.0, 0.0, 0.0));
            this.WritePoint(0x11, new DPoint(0.0, 1.0, 0.0));
            this.WriteInt(0x4c, 0);
            this.WriteHandle(330, this.GetHandle(lt.PaperSpaceBlock));
        }

        /// <summary>
        /// Writes the root dictionary and the objects it names, relying on each
        /// WriteEntityHandle(null, ...) taking the next handle in turn. With nextHandle N at the
        /// start, the root takes N, so its entries point at N+1 (group), N+2 (material), N+3
        /// (wipeout variables), N+4 (mline style) and N+6 (layouts), because the mline style
        /// dictionary takes N+4 and its STANDARD style takes N+5. Reordering these writes, or
        /// adding another one that takes a handle between them, breaks these links.
        /// </summary>
        private void WriteObjects()
        {
            int layoutsCount = base.bzj.Converter.LayoutsCount;
            this.BeginSection("OBJECTS");
            this.WriteString(0, "DICTIONARY");
            this.WriteEntityHandle(null, 5, 0u);
            this.WriteSubclass("Dictionary");
            this.WriteString(3, "ACAD_GROUP");
            this.WriteHandle(350, this.nextHandle);
            this.WriteString(3, "ACAD_MATERIAL");
            this.WriteHandle(350, this.nextHandle + ((ulong) 1L));
            this.WriteString(3, "ACAD_WIPEOUT_VARS");
            this.WriteHandle(350, this.nextHandle + ((ulong) 2L));
            this.WriteString(3, "ACAD_MLINESTYLE");
            this.WriteHandle(350, this.nextHandle + ((ulong) 3L));
            // The layout entry needs a version above 5 and more than one layout; the same test is
            // repeated below, so the entry and the dictionary it names are written together.
            if ((((int) this.version) > 5) && (layoutsCount > 1))
            {
                this.WriteString(3, "ACAD_LAYOUT");
                this.WriteHandle(350, this.nextHandle + ((ulong) 5L));
            }
            this.WriteString(0, "DICTIONARY");
            this.WriteEntityHandle(null, 5, 0u);
            this.WriteSubclass("Dictionary");
            this.WriteString(0, "DICTIONARY");
            this.WriteEntityHandle(null, 5, 0u);
            this.WriteSubclass("Dictionary");
            this.WriteString(0, "WIPEOUTVARIABLES");
            this.WriteEntityHandle(null, 5, 0u);
            this.WriteSubclass("WipeoutVariables");
            // Group 70 is 1 when IsHideWipeouts is false and 0 when it is true.
            this.WriteInt(70, Convert.ToInt32(!base.bzj.Converter.IsHideWipeouts));
            this.WriteString(0, "DICTIONARY");
            this.WriteEntityHandle(null, 5, 0u);
            this.WriteSubclass("Dictionary");
            this.WriteString(3, "STANDARD");
            // Read before the MLINESTYLE below is written, so it names the handle that object is
            // about to take.
            this.WriteHandle(350, this.nextHandle);
            this.WriteString(0, "MLINESTYLE");
            this.WriteEntityHandle(null, 5, 0u);
            this.WriteSubclass("MlineStyle");
            this.WriteString(2, "STANDARD");
            this.WriteInt(70, 0);
            this.WriteString(3, "");
            // Group 62 value 256 is the DXF by-layer color; it is written for the style itself and
            // again for each of its two elements.
            this.WriteInt(0x3e, 0x100);
            this.WriteDouble(0x33, 90.0);
            this.WriteDouble(0x34, 90.0);
            // Two elements follow, each with an offset under group 49, a color and a line type:
            // one at +0.5 and one at -0.5.
            this.WriteInt(0x47, 2);
            this.WriteDouble(0x31, 0.5);
            this.WriteInt(0x3e, 0x100);
            this.WriteString(6, CADConst.ByLayerLineTypeName);
            this.WriteDouble(0x31, -0.5);
            this.WriteInt(0x3e, 0x100);
            this.WriteString(6, CADConst.ByLayerLineTypeName);
            if ((((int) this.version) > 5) && (layoutsCount > 1))
            {
                this.WriteString(0, "DICTIONARY");
                this.WriteEntityHandle(null, 5, 0u);
                this.WriteSubclass("Dictionary");
                // Names and handles are listed first, then the LAYOUT objects, with tab order num
                // + 1, so the first layout gets 1.
                for (int num2 = 0; num2 < layoutsCount; num2++)
                {
                    this.WriteString(3, base.bzj.Layouts[num2].Name);
                    this.WriteHandle(350, base.bzj.Layouts[num2].Handle);
                }
                for (int num = 0; num < layoutsCount; num++)
                {
                    this.WriteLayoutObject(base.bzj.Layouts[num], num + 1);
                }
            }
            // One IMAGEDEF per converter image definition, after the dictionaries; IMAGE entities
            // written earlier point at these through each definition's Handle.
            for (int i = 0; i < base.bzj.Converter.ImageDefs.Count; i++)
            {
                this.WriteImageDef(i);
            }
            this.EndSection();
        }

        /// <summary>
        /// Writes the model layout's entities, then the watermark grid if there is one, then the
        /// paper layout chosen by GetPaperLayout. WriteBlocks runs earlier while isPaperSpace is
        /// still false, so block contents never get the paper space flag; the flag is cleared again
        /// here after the paper layout.
        /// </summary>
        private void WriteEntities()
        {
            this.BeginSection("ENTITIES");
            this.WriteLayout(base.bzj.Layouts[0]);
            if (this.watermarkBlock != null)
            {
                DRect box = base.bzj.Layouts[0].Box;
                // The box is split into num4 by num4 cells, and each cell gets one watermark
                // insert scaled to the cell size in X and Y. Example: a box 800 wide and 400 tall
                // gives cells of 100 by 50 and 64 inserts.
                int num4 = 8;
                DPoint point = new DPoint(Math.Abs(box.BottomRight.X - box.TopLeft.X) / ((double) num4), Math.Abs(box.BottomRight.Y - box.TopLeft.Y) / ((double) num4), Math.Abs(box.BottomRight.Z - box.TopLeft.Z) / ((double) num4));
                for (int num = 0; num < num4; num++)
                {
                    for (int i = 0; i < num4; i++)
                    {
                        CADInsert entity = new CADInsert();
                        entity.Block = this.watermarkBlock;
                        entity.Scale = new DPoint(point.X, point.Y, 1.0);
                        // Columns step from TopLeft.X and rows from BottomRight.Y; Z is the middle
                        // of the box's Z range.
                        entity.Point = new DPoint(box.TopLeft.X + (num * point.X), box.BottomRight.Y + (i * point.Y), (box.BottomRight.Z + box.TopLeft.Z) / 2.0);
                        this.WriteEntity(entity);
                    }
                }
            }
            this.WriteLayout(this.GetPaperLayout());
            this.isPaperSpace = false;
            this.EndSection();
        }

        /// <summary>
        /// Sets isPaperSpace from the layout and writes its entities. For a paper layout whose
        /// entities held no viewport with ID 1, it appends a default viewport covering the layout
        /// box. A null layout writes nothing but still clears hasMainViewport.
        /// </summary>
        private void WriteLayout(CADLayout l)
        {
            this.hasMainViewport = false;
            if (l != null)
            {
                this.isPaperSpace = !l.IsModel;
                for (int num2 = 0; num2 < l.Count; num2++)
                {
                    this.WriteEntity(l.Entities[num2]);
                }
                if (!l.IsModel && !this.hasMainViewport)
                {
                    CADViewPort entity = new CADViewPort();
                    DRect box = l.Box;
                    // Example: a box from (0,0) to (420,297) gives center (210,148.5), width 420
                    // and height 297; the model view uses the same center and height.
                    entity.PSpaceCenter = new DPoint(0.5 * (box.right + box.left), 0.5 * (box.top + box.bottom), 0.0);
                    entity.PSpaceWidth = box.right - box.left;
                    entity.PSpaceHeight = box.top - box.bottom;
                    entity.statusValue = 1;
                    entity.thisHandleId = 1;
                    entity.MSpaceCenter = entity.PSpaceCenter;
                    entity.ViewDirection = new DPoint(0.0, 0.0, 1.0);
                    entity.ViewTarget = DPoint.Empty;
                    entity.Flags = 0x8020;
                    entity.FrontClipPlane = 0f;
                    entity.BackClipPlane = 0f;
                    entity.MSpaceHeight = entity.PSpaceHeight;
                    entity.ViewTwistAngle = 0f;
                    this.WriteEntity(entity);
                }
            }
        }

        /// <summary>
        /// Writes one CLASS entry. subclassName gets the AcDb prefix, the instance count line is
        /// added only for versions of 7 and above, and wasProxy is written as 0 or 1 under group
        /// 281.
        /// </summary>
        private void WriteClass(string name, string subclassName, string appName, int proxyFlags, bool wasProxy, int instanceCount)
        {
            this.WriteString(0, "CLASS");
            this.WriteString(1, name);
            this.WriteString(2, "AcDb" + subclassName);
            this.WriteString(3, appName);
            this.WriteInt(90, proxyFlags);
            if (((int) this.version) >= 7)
            {
                this.WriteInt(90, instanceCount);
            }
            this.WriteInt(280, 0);
            this.WriteInt(0x119, Convert.ToByte(wasProxy));
        }

        /// <summary>
        /// Declares the four classes behind the IMAGE, IMAGEDEF, WIPEOUT and WIPEOUTVARIABLES
        /// entries written later in the file.
        /// </summary>
        private void WriteClasses()
        {
            this.BeginSection("CLASSES");
            this.WriteClass("IMAGE", "RasterImage", "ISM", 0x87f, true, 1);
            this.WriteClass("IMAGEDEF", "RasterImageDef", "ISM", 0, false, 1);
            this.WriteClass("WIPEOUT", "Wipeout", "\"WipeOut\"", 0x87f, true, 1);
            this.WriteClass("WIPEOUTVARIABLES", "WipeoutVariables", "\"Wipeout\"", 0, false, 1);
            this.EndSection();
        }

        /// <summary>
        /// Writes empty model and paper space blocks first, then the rest in ForEachBlock order,
        /// the same order WriteBlockRecordTable used.
        /// </summary>
        private void WriteBlocks()
        {
            this.BeginSection("BLOCKS");
            this.WriteBlock(null, CADConst.ModelSpaceBlockName);
            this.WriteBlock(null, CADConst.PaperSpaceBlockName);
            this.ForEachBlock(new BlockVisitor(this.WriteBlock));
            this.EndSection();
        }

        /// <summary>
        /// The block record table comes second, so blockHandleBase and writtenBlocks are set before
        /// any BLOCK, entity or object refers to a block. The BLOCK_RECORD and DIMSTYLE tables are
        /// written only for versions of 5 and above.
        /// </summary>
        private void WriteTables()
        {
            this.BeginSection("TABLES");
            this.WriteAppIdTable();
            if (((int) this.version) >= 5)
            {
                this.WriteBlockRecordTable();
            }
            this.WriteStyleTable();
            this.WriteLineTypeTable();
            this.WriteLayerTable();
            this.WriteVPortTable();
            this.WriteUcsTable();
            this.WriteViewTable();
            if (((int) this.version) >= 5)
            {
                this.WriteDimStyleTable();
            }
            this.EndSection();
        }

        /// <summary>
        /// Written as an empty table holding only its header and end marker.
        /// </summary>
        private void WriteUcsTable()
        {
            this.BeginTable(null, CADConst.UcsTableName);
            this.EndTable();
        }

        private void WriteVPortTable()
        {
            this.BeginTable(null, CADConst.VPortTableName);
            this.WriteActiveVPort(null);
            this.EndTable();
        }

        /// <summary>
        /// Empty, like the UCS table.
        /// </summary>
        private void WriteViewTable()
        {
            this.BeginTable(null, CADConst.ViewTableName);
            this.EndTable();
        }

        /// <summary>
        /// Writes the single *ACTIVE viewport record, sized to the model layout box after
        /// GetLayoutMatrix is applied. A CADViewPort serves as a holder for the computed center,
        /// size and clip values.
        /// </summary>
        private void WriteActiveVPort(CADVPort vport)
        {
            CADViewPort view = new CADViewPort();
            DRect box = base.bzj.Layouts[0].Box;
            // The model layout box is transformed by the matrix from bzj.GetLayoutMatrix() before it is used
            // as the active view size. Only the copy in the local variable is changed.
            box.TransRectCorners(base.bzj.GetLayoutMatrix());
            view.PSpaceCenter = new DPoint(0.5 * (box.right + box.left), 0.5 * (box.top + box.bottom), 0.0);
            view.PSpaceWidth = box.right - box.left;
            view.PSpaceHeight = box.top - box.bottom;
            view.MSpaceCenter = view.PSpaceCenter;
            view.ViewDirection = new DPoint(0.0, 0.0, 1.0);
            view.ViewTarget = DPoint.Empty;
            view.FrontClipPlane = 0f;
            view.BackClipPlane = 0f;
            view.MSpaceHeight = view.PSpaceHeight;
            if (base.bzj.Converter.IsCrossoverMatrix)
            {
                view.ViewDirection = base.bzj.Converter.VPort;
                view.ViewTwistAngle = base.bzj.Converter.Angle;
            }
            else
            {
                view.ViewDirection = new DPoint(0.0, 0.0, -1.0);
                view.ViewTwistAngle = 180f;
            }
            this.WriteTableRecord(vport, CADConst.VPortTableName, "Viewport", "*ACTIVE", 5, 0);
            this.WritePoint2D(10, CAD2DPoint.Empty);
            this.WritePoint2D(11, new CAD2DPoint(1.0, 1.0));
            // Versions up to 3 get the view center as a 2D point, later ones as a 3D point.
            if (((int) this.version) <= 3)
            {
                this.WritePoint2D(12, view.MSpaceCenter);
            }
            else
            {
                this.WritePoint(12, view.MSpaceCenter);
            }
            this.WritePoint2D(13, CAD2DPoint.Empty);
            this.WritePoint2D(14, new CAD2DPoint(1.0, 1.0));
            this.WritePoint2D(15, new CAD2DPoint(1.0, 1.0));
            this.WritePoint(0x10, base.bzj.Converter.VPort);
            this.WritePoint(0x11, view.ViewTarget);
            this.WriteDouble(40, view.PSpaceHeight);
            // Group 41 is the aspect ratio width / height; a 420 by 297 box gives about 1.414.
            this.WriteDouble(0x29, view.PSpaceWidth / view.PSpaceHeight);
            this.WriteDouble(0x2a, 50.0);
            this.WriteDouble(0x2b, view.FrontClipPlane);
            this.WriteDouble(0x2c, view.BackClipPlane);
            this.WriteDouble(50, 0.0);
            this.WriteDouble(0x33, base.bzj.Converter.Angle);
            this.WriteInt(0x47, 0);
            this.WriteInt(0x48, 100);
            this.WriteInt(0x49, 1);
            this.WriteInt(0x4a, 1);
            this.WriteInt(0x4b, 0);
            this.WriteInt(0x4c, 0);
            this.WriteInt(0x4d, 0);
            this.WriteInt(0x4e, 0);
        }

        /// <summary>
        /// Writes two comment lines and the HEADER variables taken from the converter's current
        /// settings, dimension properties and header structure. For versions above 3 it writes
        /// $HANDSEED as a fixed-width placeholder and returns that placeholder's byte offset so
        /// WriteEof can fill it in; for other versions it returns 0.
        /// </summary>
        private long WriteHeader()
        {
            long currentPosition = 0L;
            this.WriteString(999, "Created by Sample Vendor Ltd. www.vendor.example");
            this.WriteString(999, DxfVersion);
            this.BeginSection("HEADER");
            this.WriteString(9, "$ACADVER");
            this.WriteString(1, this.GetVersionString());
            this.WriteString(9, "$CECOLOR");
            this.WriteInt(0x3e, this.ColorToDxf(base.bzj.Converter.ark.color));
            this.WriteString(9, "$CLAYER");
            this.WriteString(8, base.bzj.Converter.ark.layer);
            this.WriteString(9, "$CELTYPE");
            this.WriteString(6, base.bzj.Converter.ark.ELType);
            this.WriteString(9, "$CELTSCALE");
            this.WriteDouble(40, base.bzj.Converter.ark.ELTScale);
            this.WriteString(9, "$CELWEIGHT");
            // The current line weight goes through RoundLineWeight and is floored to an integer
            // for group 370; for example 0.25 becomes 25 before it is snapped to the standard
            // table.
            this.WriteInt(370, (int) Math.Floor(this.RoundLineWeight(base.bzj.Converter.ark.ELWeight)));
            this.WriteString(9, "$DIMSTYLE");
            this.WriteString(2, base.bzj.Converter.HeadStruct.DimStyle);
            // On/off dimension settings such as $DIMALT, $DIMTIH and $DIMTOH are written as 0 or 1
            // through Convert.ToInt32, and dimension colors go through ColorToDxf under group 70.
            this.WriteString(9, "$DIMALT");
            this.WriteInt(70, Convert.ToInt32(base.bzj.Converter.ark.DimProps.Alt));
            this.WriteString(9, "$DIMALTF");
            this.WriteDouble(40, base.bzj.Converter.ark.DimProps.AltF);
            this.WriteString(9, "$DIMAPOST");
            this.WriteString(1, base.bzj.Converter.ark.DimProps.APost);
            this.WriteString(9, "$DIMASZ");
            this.WriteDouble(40, base.bzj.Converter.ark.DimProps.Asz);
            this.WriteString(9, "$DIMCLRD");
            this.WriteInt(70, this.ColorToDxf(base.bzj.Converter.ark.DimProps.ClrD));
            this.WriteString(9, "$DIMCLRE");
            this.WriteInt(70, this.ColorToDxf(base.bzj.Converter.ark.DimProps.ClrE));
            this.WriteString(9, "$DIMCLRT");
            this.WriteInt(70, this.ColorToDxf(base.bzj.Converter.ark.DimProps.ClrT));
            this.WriteString(9, "$DIMEXE");
            this.WriteDouble(40, base.bzj.Converter.ark.DimProps.Exe);
            this.WriteString(9, "$DIMEXO");
            this.WriteDouble(40, base.bzj.Converter.ark.DimProps.Exo);
            this.WriteString(9, "$DIMGAP");
            this.WriteDouble(40, base.bzj.Converter.ark.DimProps.Gap);
            this.WriteString(9, "$DIMLFAC");
            this.WriteDouble(40, base.bzj.Converter.ark.DimProps.LFac);
            this.WriteString(9, "$DIMDEC");
            this.WriteInt(70, base.bzj.Converter.ark.DimProps.Dec);
            this.WriteString(9, "$DIMTAD");
            this.WriteInt(70, base.bzj.Converter.ark.DimProps.Tad);
            this.WriteString(9, "$DIMTIH");
            this.WriteInt(70, Convert.ToInt32(base.bzj.Converter.ark.DimProps.Tih));
            this.WriteString(9, "$DIMTIX");
            this.WriteInt(70, base.bzj.Converter.ark.DimProps.Tix);
            this.WriteString(9, "$DIMTOH");
            this.WriteInt(70, Convert.ToInt32(base.bzj.Converter.ark.DimProps.Toh));
            this.WriteString(9, "$DIMPOST");
            this.WriteString(1, base.bzj.Converter.ark.DimProps.Post);
            this.WriteString(9, "$DIMBLK");
            // $DIMBLK falls back to the first arrow name. The other arrow variables fall back to
            // an empty string when the stored index is outside CADConst.ArrowBlockNames.
            this.WriteString(1, this.GetArrowBlockName(base.bzj.Converter.ark.DimProps.Blk, CADConst.ArrowBlockNames[0]));
            this.WriteString(9, "$DIMBLK1");
            this.WriteString(1, this.GetArrowBlockName(base.bzj.Converter.ark.DimProps.Blk1, ""));
            this.WriteString(9, "$DIMBLK2");
            this.WriteString(1, this.GetArrowBlockName(base.bzj.Converter.ark.DimProps.Blk2, ""));
            this.WriteString(9, "$DIMLDRBLK");
            this.WriteString(1, this.GetArrowBlockName(base.bzj.Converter.ark.DimProps.LrBlk, ""));
            this.WriteString(9, "$DIMTXT");
            this.WriteDouble(40, base.bzj.Converter.ark.DimProps.Txt);
            this.WriteString(9, "$DIMTXSTY");
            // Style names here go through EncodeName, as the names in the STYLE table do, so the
            // same source name is written the same way.
            this.WriteString(7, this.EncodeName(base.bzj.Converter.ark.DimTextStyle));
            this.WriteString(9, "$TEXTSIZE");
            this.WriteDouble(40, base.bzj.Converter.ark.TextSize);
            this.WriteString(9, "$TEXTSTYLE");
            this.WriteString(7, this.EncodeName(base.bzj.Converter.ark.TextStyle));
            if (((int) this.version) > 3)
            {
                this.WriteString(9, "$HANDSEED");
                // AutoFlush makes BaseStream.Position include every line written so far, so the
                // recorded offset is exact; it stays on for the rest of the save.
                this.writer.AutoFlush = true;
                currentPosition = this.writer.BaseStream.Position;
                // The format {0, 16:D} right-aligns 0 in 16 characters, reserving room for the 16
                // hex digits WriteEof writes over it.
                this.WriteString(5, string.Format("{0, 16:D}", 0));
            }
            this.WriteString(9, "$FILLETRAD");
            this.WriteDouble(40, base.bzj.Converter.HeadStruct.FilledRadius);
            this.WriteString(9, "$INSUNITS");
            this.WriteInt(70, (int) base.bzj.Converter.HeadStruct.InsUnits);
            DRect extents = base.bzj.Extents;
            this.WriteString(9, "$LIMMIN");
            this.WritePoint2D(10, new CAD2DPoint(extents.left, extents.bottom));
            this.WriteString(9, "$LIMMAX");
            this.WritePoint2D(10, new CAD2DPoint(extents.right, extents.top));
            this.WriteString(9, "$LTSCALE");
            this.WriteDouble(40, base.bzj.Converter.LScale);
            this.WriteString(9, "$MEASUREMENT");
            this.WriteInt(70, Convert.ToInt32(base.bzj.Converter.HeadStruct.Measurement));
            this.WriteString(9, "$PDMODE");
            this.WriteInt(70, base.bzj.Converter.HeadStruct.PointDisplayMode);
            this.WriteString(9, "$PDSIZE");
            this.WriteDouble(40, base.bzj.Converter.HeadStruct.PointDisplaySize);
            // Paper space limits come from Layouts[1] and are written only when there is more than
            // one layout and that layout exists.
            if ((base.bzj.Converter.LayoutsCount > 1) && (base.bzj.Layouts[1] != null))
            {
                DRect box = base.bzj.Layouts[1].Box;
                this.WriteString(9, "$PLIMMIN");
                this.WritePoint2D(10, new CAD2DPoint(box.left, box.bottom));
                this.WriteString(9, "$PLIMMAX");
                this.WritePoint2D(10, new CAD2DPoint(box.right, box.top));
            }
            this.WriteString(9, "$TILEMODE");
            // $TILEMODE is 1 when the current layout is the model layout and 0 otherwise.
            this.WriteInt(70, Convert.ToInt32(base.bzj.CurrentLayout.IsModel));
            this.WriteString(9, "$UCSORG");
            this.WritePoint(10, base.bzj.Converter.ark.UCSORG);
            this.WriteString(9, "$UCSXDIR");
            this.WritePoint(10, base.bzj.Converter.ark.UCSXDir);
            this.WriteString(9, "$UCSYDIR");
            this.WritePoint(10, base.bzj.Converter.ark.UCSYDir);
            this.EndSection();
            return currentPosition;
        }

        /// <summary>
        /// Maps the target version to the $ACADVER string. Several releases share one string, and
        /// versions not listed give an empty string.
        /// </summary>
        private string GetVersionString()
        {
            switch (this.version)
            {
                case DWGVersion.ACR9:
                case DWGVersion.ACR10:
                case DWGVersion.ACR11:
                case DWGVersion.ACR12:
                    return "AC1009";

                case DWGVersion.ACR13:
                case DWGVersion.ACR14:
                    return "AC1014";

                case DWGVersion.ACR2000:
                    return "AC1015";

                case DWGVersion.ACR2004:
                    return "AC1018";

                case DWGVersion.ACR2007:
                    return "AC1021";

                default:
                    return "";
            }
        }

        /// <summary>
        /// The byte is an index into CADConst.ArrowBlockNames. Values at or beyond its length give defValue
        /// instead of throwing.
        /// </summary>
        private string GetArrowBlockName(byte nLineWeight, string defValue)
        {
            if (nLineWeight >= CADConst.ArrowBlockNames.Length)
            {
                return defValue;
            }
            return CADConst.ArrowBlockNames[nLineWeight];
        }

        /// <summary>
        /// Writes X under the given code and Y under code + 10, for example 10 and 20; no Z line is
        /// written.
        /// </summary>
        private void WritePoint2D(int DXF, CAD2DPoint pnt)
        {
            this.WriteDouble(DXF, pnt.X);
            this.WriteDouble(DXF + 10, pnt.Y);
        }

        /// <summary>
        /// Same as the CAD2DPoint overload, for a DPoint; its Z is dropped.
        /// </summary>
        private void WritePoint2D(int DXF, DPoint pnt)
        {
            this.WriteDouble(DXF, pnt.X);
            this.WriteDouble(DXF + 10, pnt.Y);
        }

        /// <summary>
        /// Writes one STYLE record; when bit 1 of the flags is set, the record name is written
        /// empty. A style whose primary font contains .TTF in any case, and whose FontName is not
        /// empty, also gets ACAD extended data holding the encoded font name, for versions of 5 and
        /// above.
        /// </summary>
        private void WriteStyle(CADStyle style)
        {
            string changeEncodingName = this.EncodeName(style.Name);
            if ((style.Flags & 1) != 0)
            {
                changeEncodingName = string.Empty;
            }
            this.WriteTableRecord(style, CADConst.StyleTableName, "TextStyle", changeEncodingName, 5, (int) style.Flags);
            this.WriteDouble(40, style.FixedHeight);
            this.WriteDouble(0x29, style.WidthFactor);
            this.WriteDouble(50, style.ObliqueAngle);
            this.WriteInt(0x47, style.TextGenFlags);
            this.WriteDouble(0x2a, style.LastHeightUsed);
            this.WriteString(3, this.EncodeName(style.PrimaryFont));
            this.WriteString(4, this.EncodeName(style.BigFont));
            if (((((int) this.version) >= 5) && (style.FontName != "")) && (style.PrimaryFont.ToUpper().IndexOf(".TTF") > -1))
            {
                this.WriteString(0x3e9, AcadAppName);
                this.WriteString(0x3e8, this.EncodeName(style.FontName));
                this.WriteInt(0x42f, 0);
            }
        }

        /// <summary>
        /// The stored styles are written through WriteStyle in the converter's order, after the
        /// default record when one is needed.
        /// </summary>
        private void WriteStyleTable()
        {
            this.BeginTable(base.bzj.Converter.GetSection(ConvSection.Styles), CADConst.StyleTableName);
            // A default style record under the CADConst.StandardStyleName name is written first when the style
            // section is missing or lacks that name. The stored styles follow.
            if ((base.bzj.Converter.GetSection(ConvSection.Styles) == null) || (((CADTable) base.bzj.Converter.GetSection(ConvSection.Styles)).atm[CADConst.StandardStyleName] == null))
            {
                this.WriteTableRecord(null, CADConst.StyleTableName, "TextStyle", CADConst.StandardStyleName, 5, 0);
                this.WriteDouble(40, 0.0);
                this.WriteDouble(0x29, 1.0);
                this.WriteDouble(50, 0.0);
                this.WriteInt(0x47, 0);
                this.WriteDouble(0x2a, 10.0);
                this.WriteString(3, SHXFontsParameters.sDefaultSHXFont);
                this.WriteString(4, "");
            }
            int countByConvSection = base.bzj.Converter.GetCounts(ConvSection.Styles);
            for (int i = 0; i < countByConvSection; i++)
            {
                this.WriteStyle((CADStyle) base.bzj.Converter.Styles[i]);
            }
            this.EndTable();
        }

        /// <summary>
        /// Writes each stored line type, tracking through the ref flags whether Continuous and
        /// ByLayer were among them, then appends whichever is missing. Both appended records come
        /// from one new CADLineType whose name is changed between the two calls.
        /// </summary>
        private void WriteLineTypeTable()
        {
            this.BeginTable(base.bzj.Converter.GetSection(ConvSection.LTypes), CADConst.LineTypeTableName);
            bool bContinuousFound = false;
            bool bByLayerFound = false;
            int countByConvSection = base.bzj.Converter.GetCounts(ConvSection.LTypes);
            for (int i = 0; i < countByConvSection; i++)
            {
                this.WriteLineType((CADLineType) base.bzj.Converter.LTypes[i], ref bContinuousFound, ref bByLayerFound);
            }
            CADLineType element = new CADLineType();
            if (!bContinuousFound)
            {
                element.Name = CADConst.ContinuousLineTypeName;
                this.WriteLineType(element, ref bContinuousFound, ref bByLayerFound);
            }
            if (!bByLayerFound)
            {
                element.Name = CADConst.ByLayerLineTypeName;
                this.WriteLineType(element, ref bContinuousFound, ref bByLayerFound);
            }
            this.EndTable();
        }

        /// <summary>
        /// Writes one LTYPE record. Names are compared ignoring case, and a flag that has become
        /// true stays true. Group 3 gets a text sketch of the pattern and group 40 the sum of
        /// absolute dash lengths. Example: dashes 0.5, -0.25, 0 and -0.25 give the sketch "_ . "
        /// and a length of 1.0.
        /// </summary>
        private void WriteLineType(CADLineType lt, ref bool bContinuousFound, ref bool bByLayerFound)
        {
            this.WriteTableRecord(lt, CADConst.LineTypeTableName, "Linetype", this.EncodeName(lt.Name), 5, (int) lt.Flags);
            if (!bContinuousFound)
            {
                bContinuousFound = lt.Name.ToUpper() == CADConst.ContinuousLineTypeName.ToUpper();
            }
            if (!bByLayerFound)
            {
                bByLayerFound = lt.Name.ToUpper() == CADConst.ByLayerLineTypeName.ToUpper();
            }
            int count = lt.Lines.Elements.Count;
            double num2 = 0.0;
            StringBuilder text = new StringBuilder(count);
            for (int i = 0; i < count; i++)
            {
                LTypeElementStruct struct2 = lt.Lines.Elements[i];
                double num4 = struct2.Dash;
                num2 += Math.Abs(num4);
                if (num4 > 0.0)
                {
                    text.Append('_');
                }
                else if (num4 == 0.0)
                {
                    text.Append('.');
                }
                else
                {
                    text.Append(' ');
                }
            }
            this.WriteString(3, text.ToString());
            // Group 72 is written as 65, the character code of 'A'.
            this.WriteInt(0x48, 0x41);
            this.WriteInt(0x49, count);
            this.WriteDouble(40, num2);
            for (int j = 0; j < count; j++)
            {
                LTypeElementStruct struct3 = lt.Lines.Elements[j];
                this.WriteDouble(0x31, Convert.ToDouble(struct3.Dash));
                // Per-element shape and text data is written only for versions above 3, and then
                // only when the element's ComplexType is above 0.
                if (((int) this.version) > 3)
                {
                    this.WriteInt(0x4a, struct3.ComplexType);
                    if (struct3.ComplexType > 0)
                    {
                        if (struct3.Text != string.Empty)
                        {
                            // Group 75 takes the character code of the text's first character, or
                            // 0 when the text is empty.
                            this.WriteInt(0x4b, struct3.Text[0]);
                        }
                        else
                        {
                            this.WriteInt(0x4b, 0);
                        }
                        ulong handle = this.GetHandle(struct3.Style);
                        if (handle > 0L)
                        {
                            this.WriteHandle(340, handle);
                        }
                        else
                        {
                            this.WriteHandle(340, 0UL);
                        }
                        this.WriteDouble(0x2e, struct3.Scale);
                        this.WriteDouble(50, struct3.Rotation);
                        this.WriteDouble(0x2c, struct3.XOffset);
                        this.WriteDouble(0x2d, struct3.YOffset);
                        // The text itself goes under group 9 only when bit 2 of ComplexType is
                        // set.
                        if ((struct3.ComplexType & 2) != 0)
                        {
                            this.WriteString(9, struct3.Text);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a layer named 0 with color 7 and the Continuous line type when the layer table has
        /// none; for versions above 5 that layer also gets line weight -3 and group 390 as 0. The
        /// stored layers follow in the converter's order.
        /// </summary>
        private void WriteLayerTable()
        {
            this.BeginTable(base.bzj.Converter.GetSection(ConvSection.Layers), CADConst.LayerTableName);
            if (((CADTable) base.bzj.Converter.GetSection(ConvSection.Layers)).atm["0"] == null)
            {
                this.WriteTableRecord(null, CADConst.LayerTableName, "Layer", "0", 5, 0);
                this.WriteInt(0x3e, 7);
                this.WriteString(6, "Continuous");
                if (((int) this.version) > 5)
                {
                    this.WriteInt(370, -3);
                    this.WriteInt(390, 0);
                }
            }
            int countByConvSection = base.bzj.Converter.GetCounts(ConvSection.Layers);
            for (int i = 0; i < countByConvSection; i++)
            {
                this.WriteLayer((CADLayer) base.bzj.Converter.Layers[i]);
            }
            this.EndTable();
        }

        /// <summary>
        /// Clears flag bits 16, 32 and 64, since -113 equals ~112. Visibility is carried by the
        /// sign of the color: a hidden layer gets the negative value, and a by-layer color becomes
        /// 7 or -7. For versions above 5 it adds a plot flag, with a layer named DEFPOINTS in any
        /// case always marked not to plot, then the line weight and group 390 as "0". Returns true
        /// in every case.
        /// </summary>
        private bool WriteLayer(CADLayer layer)
        {
            this.WriteTableRecord(layer, CADConst.LayerTableName, "Layer", this.EncodeLayerName(layer.Name), 5, layer.Flags & -113);
            if (layer.Color == CADConst.clByLayer)
            {
                if (layer.Visible)
                {
                    this.WriteInt(0x3e, 7);
                }
                else
                {
                    this.WriteInt(0x3e, -7);
                }
            }
            else if (layer.Visible)
            {
                this.WriteInt(0x3e, DXFExport.ColorToDXF(layer.Color));
            }
            else
            {
                this.WriteInt(0x3e, -DXFExport.ColorToDXF(layer.Color));
            }
            this.WriteLineTypeName(layer.bba);
            if (((int) this.version) > 5)
            {
                if (layer.Name.ToUpper() != "DEFPOINTS")
                {
                    this.WriteInt(290, Convert.ToInt32(layer.IsPlotting));
                }
                else
                {
                    this.WriteInt(290, 0);
                }
                this.WriteLineWeight(layer.LineWeight);
                this.WriteString(390, "0");
            }
            return true;
        }

        /// <summary>
        /// A null line type writes no group 6 line.
        /// </summary>
        private void WriteLineTypeName(CADLineType lt)
        {
            if (lt != null)
            {
                this.WriteString(6, this.EncodeName(lt.Name));
            }
        }

        /// <summary>
        /// Group 370 is written only for versions of 6 and above and for nonzero weights, after
        /// RoundLineWeight maps the value.
        /// </summary>
        private void WriteLineWeight(double layer_lineweight)
        {
            if ((layer_lineweight != 0.0) && (((int) this.version) >= 6))
            {
                this.WriteDouble(370, this.RoundLineWeight(layer_lineweight));
            }
        }

        /// <summary>
        /// Maps a weight to a DXF line weight value. The value is multiplied by 100, floored,
        /// capped at 211, then snapped down to the nearest preceding entry of CADConst.StandardLineWeights. Zero
        /// and negative inputs are returned unchanged. A value at or above the last table entry but
        /// below 211 is kept as floored. Example: 0.357 becomes 35 before snapping.
        /// </summary>
        private double RoundLineWeight(double layer_lineweight)
        {
            double num2 = layer_lineweight;
            if (num2 <= 0.0)
            {
                return num2;
            }
            num2 = Math.Floor((double) (layer_lineweight * 100.0));
            if (num2 >= 211.0)
            {
                return 211.0;
            }
            for (int i = 1; i < CADConst.StandardLineWeights.Length; i++)
            {
                if (num2 < CADConst.StandardLineWeights[i])
                {
                    num2 = CADConst.StandardLineWeights[i - 1];
                    break;
                }
            }
            return num2;
        }

        /// <summary>
        /// clByLayer writes no group 62 at all; any other color is mapped by ColorToDxf.
        /// </summary>
        private void WriteColor(Color col)
        {
            if (col != CADConst.clByLayer)
            {
                this.WriteInt(0x3e, this.ColorToDxf(col));
            }
        }

        /// <summary>
        /// Writes an extended data pair: group 1070 with iGroup, then group 1005 with the entity's
        /// handle. Nothing is written when the entity is null or its handle is 0; for a block the
        /// handle comes from the block record numbering.
        /// </summary>
        private void WriteXDataHandle(int iGroup, CADEntity ent)
        {
            ulong handle = this.GetHandle(ent);
            if (handle > 0)
            {
                this.WriteInt(0x42e, iGroup);
                this.WriteHandle(0x3ed, handle);
            }
        }

        /// <summary>
        /// Writes one DIMSTYLE record with its handle under group 105 and flags 0. The text style
        /// and both arrow blocks are written as extended data pairs through WriteXDataHandle, so
        /// each of them is left out when no handle is found. Returns true.
        /// </summary>
        private bool WriteDimStyle(CADDimensionStyle dimStyle)
        {
            this.WriteTableRecord(dimStyle, DimStyleName, "DimStyle", dimStyle.Name, 105, 0);
            this.WriteDouble(0x29, dimStyle.ArrowSize);
            this.WriteDouble(0x2a, dimStyle.ExtLineOffset);
            this.WriteDouble(0x2c, dimStyle.ExtLineExt);
            this.WriteInt(0x4d, Convert.ToInt32(dimStyle.TextPosVert));
            this.WriteDouble(140, dimStyle.TextHeight);
            this.WriteDouble(141, dimStyle.SizeCenterMark);
            this.WriteDouble(144, dimStyle.DIMLFAC);
            this.WriteDouble(147, dimStyle.TextOffset);
            this.WriteInt(174, dimStyle.DIMTIX);
            this.WriteInt(271, dimStyle.DIMDEC);
            this.WriteXDataHandle(340, dimStyle.TextStyle);
            // The arrow type is used as an index into CADConst.ArrowBlockNames to find the arrow block by
            // name.
            this.WriteXDataHandle(343, base.bzj.Converter.asb(CADConst.ArrowBlockNames[(int) dimStyle.ArrowType1]));
            this.WriteXDataHandle(344, base.bzj.Converter.asb(CADConst.ArrowBlockNames[(int) dimStyle.ArrowType2]));
            return true;
        }

        /// <summary>
        /// For versions of 6 and above, the table header also gets group 70, the DimStyleTable
        /// subclass and group 71. The stored styles are read from the section's Entities and
        /// written in that order.
        /// </summary>
        private void WriteDimStyleTable()
        {
            this.BeginTable(base.bzj.Converter.GetSection(ConvSection.DimStyles), DimStyleName);
            if (((int) this.version) >= 6)
            {
                this.WriteInt(70, 1);
                this.WriteSubclass("DimStyleTable");
                this.WriteInt(0x47, 0);
            }
            // A default dimension style under the CADConst.StandardStyleName name is written when the section is
            // missing or lacks it.
            if ((base.bzj.Converter.GetSection(ConvSection.DimStyles) == null) || (((CADTable) base.bzj.Converter.GetSection(ConvSection.DimStyles)).atm[CADConst.StandardStyleName] == null))
            {
                this.WriteTableRecord(null, DimStyleName, "DimStyle", CADConst.StandardStyleName, 105, 0);
                this.WriteString(340, "0");
            }
            if (base.bzj.Converter.GetSection(ConvSection.DimStyles) != null)
            {
                for (int i = 0; i < base.bzj.Converter.GetSection(ConvSection.DimStyles).Count; i++)
                {
                    this.WriteDimStyle((CADDimensionStyle) base.bzj.Converter.GetSection(ConvSection.DimStyles).Entities[i]);
                }
            }
            this.EndTable();
        }

        /// <summary>
        /// Sets blockHandleBase, then writes records for model space, paper space and each block
        /// ForEachBlock visits. WriteBlockRecord takes one handle per record and appends to
        /// writtenBlocks, so the record at index i has handle blockHandleBase + i, which is what
        /// GetHandle returns for that block. The model space record is tied to the first layout's
        /// PaperSpaceBlock, the paper space record to GetPaperLayout's block or to null.
        /// </summary>
        private void WriteBlockRecordTable()
        {
            this.BeginTable(null, BlockRecordName);
            // Taken after BeginTable, which itself takes a handle for the table, so the first
            // record gets exactly this value.
            this.blockHandleBase = this.nextHandle;
            this.WriteBlockRecord(base.bzj.Layouts[0].PaperSpaceBlock, CADConst.ModelSpaceBlockName);
            CADBlock paperBlock;
            CADLayout paperLayout = this.GetPaperLayout();
            if (paperLayout != null)
            {
                paperBlock = paperLayout.PaperSpaceBlock;
            }
            else
            {
                paperBlock = null;
            }
            this.WriteBlockRecord(paperBlock, CADConst.PaperSpaceBlockName);
            this.ForEachBlock(new BlockVisitor(this.WriteBlockRecord));
            this.EndTable();
        }

        /// <summary>
        /// Registers ACAD as the single application, the name used by the group 1001 extended data
        /// written elsewhere in this class.
        /// </summary>
        private void WriteAppIdTable()
        {
            this.BeginTable(null, AppIdName);
            this.WriteTableRecord(null, AppIdName, "RegApp", AcadAppName, 5, 0);
            this.EndTable();
        }

        /// <summary>
        /// Writes the TABLE header with the group's handle, or a new handle when group is null or
        /// its handle is 0, followed by the SymbolTable subclass for versions of 5 and above.
        /// </summary>
        private void BeginTable(CADGroup group, string name)
        {
            this.WriteString(0, "TABLE");
            this.WriteString(2, name);
            this.WriteEntityHandle(group, 5, 0u);
            this.WriteSubclass("SymbolTable");
        }

        private void EndTable()
        {
            this.WriteString(0, "ENDTAB");
        }

        private void BeginSection(string name)
        {
            this.WriteString(0, "SECTION");
            this.WriteString(2, name);
        }

        private void EndSection()
        {
            this.WriteString(0, "ENDSEC");
        }

        /// <summary>
        /// Encodes the name, then for versions up to 5 replaces '#' and spaces with underscores.
        /// Example: "Wall #2" becomes "Wall__2".
        /// </summary>
        private string EncodeLayerName(string name)
        {
            string str = this.EncodeName(name);
            if (((int) this.version) <= 5)
            {
                if (str.IndexOf('#') > -1)
                {
                    str = str.Replace('#', '_');
                }
                if (str.IndexOf(' ') > -1)
                {
                    str = str.Replace(' ', '_');
                }
            }
            return str.ToString();
        }

        /// <summary>
        /// Returns the current layout when it is not the first one; otherwise the second layout if
        /// there are at least two, else null. Example: with layouts model, A and B and B current, B
        /// is chosen; with model current, A is chosen.
        /// </summary>
        private CADLayout GetPaperLayout()
        {
            CADLayout item = null;
            if (base.bzj.CurrentLayout != base.bzj.Layouts[0])
            {
                item = base.bzj.CurrentLayout;
            }
            else if (base.bzj.LayoutsCount > 1)
            {
                item = base.bzj.Layouts[1];
            }
            return item;
        }

        /// <summary>
        /// Visits the converter's blocks, skipping those marked SpecPaperSpace and those whose
        /// normalized upper-case name is $MODEL_SPACE, *MODEL_SPACE, $PAPER_SPACE or *PAPER_SPACE,
        /// then the watermark block, then each paper layout other than the one GetPaperLayout
        /// picks. The record pass and the block pass both go through here, which keeps their orders
        /// aligned.
        /// </summary>
        private void ForEachBlock(BlockVisitor blockWriter)
        {
            for (int blockId = 0; blockId < base.bzj.Converter.GetCounts(ConvSection.Blocks); blockId++)
            {
                CADBlock element = (CADBlock) base.bzj.Converter.Blocks[blockId];
                if (!element.SpecPaperSpace)
                {
                    // The name is normalized and upper-cased before the comparisons, and this
                    // upper-case form is the one passed on to be encoded and written.
                    string name = this.NormalizeBlockName(element.Name).ToUpper();
                    if ((name != "$MODEL_SPACE") && (name != "*MODEL_SPACE") && (name != "$PAPER_SPACE") && (name != "*PAPER_SPACE"))
                    {
                        if (name == "")
                        {
                            // An empty name is replaced by the block object's hash code as text,
                            // so the entry still has a name.
                            name = element.GetHashCode().ToString();
                        }
                        blockWriter(element, this.EncodeName(name));
                    }
                }
            }
            if (this.watermarkBlock != null)
            {
                blockWriter(this.watermarkBlock, this.EncodeName(this.watermarkBlock.Name));
            }
            // Paper layouts other than the one written to ENTITIES become blocks named CADConst.PaperSpaceBlockName
            // plus the layout index. Example: layout 2 gives CADConst.PaperSpaceBlockName + "2".
            for (int index = 1; index < base.bzj.Converter.LayoutsCount; index++)
            {
                if (base.bzj.Layouts[index] != this.GetPaperLayout())
                {
                    blockWriter(base.bzj.Layouts[index].PaperSpaceBlock, CADConst.PaperSpaceBlockName + index.ToString());
                }
            }
        }

        /// <summary>
        /// Takes exactly one handle from nextHandle and appends the block, possibly null, to
        /// writtenBlocks. GetHandle relies on these two staying in step, so no other handle may be
        /// taken here.
        /// </summary>
        private void WriteBlockRecord(CADBlock block, string name)
        {
            this.WriteString(0, BlockRecordName);
            this.WriteHandle(5, this.nextHandle);
            this.writtenBlocks.Add(block);
            this.nextHandle++;
            this.WriteSubclass("SymbolTableRecord");
            this.WriteSubclass("BlockTableRecord");
            this.WriteString(2, name);
        }

        /// <summary>
        /// Versions above 5 keep the block name's case; older versions get it upper-cased.
        /// </summary>
        private void WriteBlockBegin(string aType, int iFlags, CADBlock bl)
        {
            this.WriteEntityHeader(bl, "BLOCK");
            this.WriteSubclass("BlockBegin");
            if (((int) this.version) > 5)
            {
                this.WriteString(2, aType);
            }
            else
            {
                this.WriteString(2, aType.ToUpper());
            }
            this.WriteInt(70, iFlags);
        }

        /// <summary>
        /// Writes the entity name, its handle, the Entity subclass, group 67 with value 1 while
        /// isPaperSpace is true, and the encoded layer name, falling back to layer 0 when the
        /// entity or its layer is null.
        /// </summary>
        private void WriteEntityHeader(CADEntity ent, string val)
        {
            this.WriteString(0, val);
            this.WriteEntityHandle(ent, 5, 0u);
            this.WriteSubclass("Entity");
            if (this.isPaperSpace)
            {
                this.WriteInt(0x43, 1);
            }
            if ((ent != null) && (ent.Layer != null))
            {
                this.WriteString(8, this.EncodeLayerName(ent.Layer.Name));
            }
            else
            {
                this.WriteString(8, "0");
            }
        }

        /// <summary>
        /// A null block, as used for the model and paper space entries, gets flags 0 and a 2D base
        /// point at the origin with no contents. Otherwise the block's flags, offset, name, xref
        /// path and entities are written. Both cases end with ENDBLK.
        /// </summary>
        private void WriteBlock(CADBlock block, string strName)
        {
            if (block != null)
            {
                this.WriteBlockBegin(strName, (int) block.Flags, block);
                this.WritePoint(10, block.Offset);
                this.WriteString(3, strName);
                this.WriteString(1, block.XrefPath);
                for (int i = 0; i < block.Count; i++)
                {
                    this.WriteEntity(block.Entities[i]);
                }
            }
            else
            {
                this.WriteBlockBegin(strName, 0, block);
                this.WritePoint2D(10, CAD2DPoint.Empty);
            }
            this.WriteEntityHeader(null, "ENDBLK");
            this.WriteSubclass("BlockEnd");
        }

        private void WritePoint(int DXF, DPoint pnt)
        {
            this.WriteDouble(DXF, pnt.X);
            this.WriteDouble(DXF + 10, pnt.Y);
            this.WriteDouble(DXF + 20, pnt.Z);
        }

        /// <summary>
        /// Doubles are formatted with CADConst.InvariantNumberFormat, while WriteInt uses the plain
        /// ToString of int.
        /// </summary>
        private void WriteDouble(int DXF, double db)
        {
            this.WriteGroupCode(DXF);
            string str = db.ToString(CADConst.InvariantNumberFormat);
            this.writer.WriteLine(str);
        }

        /// <summary>
        /// Common start of each table record: table name, handle under iDxf, the SymbolTableRecord
        /// and given subclasses, the name under group 2, and flags under group 70 unless flags is
        /// negative.
        /// </summary>
        private void WriteTableRecord(CADEntity ent, string tableName, string SubClassName, string val, int iDxf, int flags)
        {
            this.WriteString(0, tableName);
            this.WriteEntityHandle(ent, iDxf, 0u);
            this.WriteSubclass("SymbolTableRecord");
            this.WriteSubclass(SubClassName + "TableRecord");
            this.WriteString(2, val);
            if (flags >= 0)
            {
                this.WriteInt(70, flags);
            }
        }

        /// <summary>
        /// Subclass markers, group 100 with the AcDb prefix, are written only for versions of 5 and
        /// above; older output has none.
        /// </summary>
        private void WriteSubclass(string SubType)
        {
            if (((int) this.version) >= 5)
            {
                this.WriteString(100, "AcDb" + SubType);
            }
        }

        private void WriteInt(int DXF, int iVal)
        {
            this.WriteGroupCode(DXF);
            string str = iVal.ToString();
            this.writer.WriteLine(str);
        }

        /// <summary>
        /// For versions of 5 and above, writes the entity's handle, or takes and advances
        /// nextHandle when the entity is null or its handle is 0. Older versions write nothing and
        /// take no handle, so the handle offsets in WriteObjects hold only from version 5. The
        /// owner line under group 330 is added for versions of 6 and above when ownerHandle is
        /// above 0.
        /// </summary>
        private void WriteEntityHandle(CADEntity ent, int dxfCode, uint ownerHandle)
        {
            if (((int) this.version) >= 5)
            {
                ulong handle = 0L;
                if (ent != null)
                {
                    handle = ent.Handle;
                }
                if (handle == 0L)
                {
                    handle = this.nextHandle;
                    this.nextHandle++;
                }
                this.WriteHandle(dxfCode, handle);
                if ((((int) this.version) >= 6) && (ownerHandle > 0))
                {
                    this.WriteHandle(330, (ulong) ownerHandle);
                }
            }
        }

        /// <summary>
        /// Writes the value as uppercase hex without leading zeros: X10 pads to ten digits and
        /// TrimStart removes the zeros. Example: 0x2A gives "000000002A" and then "2A"; 0 trims to
        /// an empty string and is written as "0".
        /// </summary>
        private void WriteHandle(int DXF, ulong ui64)
        {
            this.WriteGroupCode(DXF);
            string str = ui64.ToString("X10", CADConst.InvariantNumberFormat).TrimStart(new char[] { '0' });
            if (str == string.Empty)
            {
                str = "0";
            }
            this.writer.WriteLine(str);
        }

        private void WriteString(int iGroup, string sVal)
        {
            this.WriteGroupCode(iGroup);
            this.writer.WriteLine(sVal);
        }

        /// <summary>
        /// Right-aligns the code in three characters: 5 becomes "  5" and 100 stays "100";
        /// four-digit codes such as 1001 are written in full.
        /// </summary>
        private void WriteGroupCode(int iGroup)
        {
            this.writer.WriteLine(string.Format("{0, 3:D}", iGroup));
        }

        /// <summary>
        /// Dispatches on EntType; a type with no case below writes nothing. Several types share one
        /// writer, for example images and wipeouts both go through WriteWipeout.
        /// </summary>
        private void WriteEntity(CADEntity ent)
        {
            switch (ent.EntType)
            {
                case EntityType.Line:
                    this.WriteLine((CADLine) ent);
                    break;

                case EntityType.Point:
                    this.WritePointEntity((CADPoint) ent);
                    break;

                case EntityType.Solid:
                case EntityType.Trace:
                    this.WriteSolid((CADSolid) ent);
                    break;

                case EntityType.Circle:
                    this.WriteCircle((CADCircle) ent);
                    break;

                case EntityType.Arc:
                    this.WriteArc((CADArc) ent);
                    break;

                case EntityType.Ellipse:
                    this.WriteEllipse((CADEllipse) ent);
                    break;

                case EntityType.Polyline:
                case EntityType.LWPolyline:
                case EntityType.DWGPolyline:
                    this.WritePolyline((CADPolyLine) ent);
                    break;

                case EntityType.Spline:
                    this.WriteSpline((CADSpline) ent);
                    break;

                case EntityType.Insert:
                    this.WriteInsert((CADInsert) ent);
                    break;

                case EntityType.Text:
                case EntityType.Attdef:
                case EntityType.Attrib:
                    this.WriteText((CADText) ent);
                    break;

                case EntityType.Shape:
                    this.WriteShape((CADShape) ent);
                    break;

                case EntityType.MText:
                    this.WriteMText((CADMText) ent);
                    break;

                case EntityType.Dimension:
                    this.WriteDimension((CADDimension) ent);
                    break;

                case EntityType.Tolerance:
                    this.WriteTolerance((CADTolerance) ent);
                    break;

                case EntityType._3DFace:
                    this.Write3dFace((CAD3dFace) ent);
                    break;

                case EntityType.Leader:
                    this.WriteLeader((CADLeader) ent);
                    break;

                case EntityType.Hatch:
                case EntityType.PolyPolygon:
                case EntityType.CurvePolygon:
                    this.WriteHatch((CADPolyPolygon) ent);
                    break;

                case EntityType.Viewport:
                    this.WriteViewport((CADViewPort) ent);
                    break;

                case EntityType.Region:
                case EntityType._3DSolid:
                case EntityType.Body:
                    this.WriteAcisEntity((CADACISEntity) ent);
                    break;

                case EntityType.FlatPoly:
                    this.WriteFlatPoly((FlatPoly) ent);
                    break;

                case EntityType.FlatHatch:
                    this.WriteFlatHatch((FlatHatch) ent);
                    break;

                case EntityType.ImageEnt:
                case EntityType.Wipeout:
                    this.WriteWipeout((CADWipeout) ent);
                    break;
            }
        }

        /// <summary>
        /// Writes the TOLERANCE entity, then a DSTYLE override in ACAD extended data between
        /// braces: the dimension line color under 176, the style handle under 340 when it is
        /// nonzero, the overall scale under 40 and the text height under 140.
        /// </summary>
        private void WriteTolerance(CADTolerance tt)
        {
            this.WriteEntityCommon(tt);
            this.WriteString(3, this.EncodeName(tt.DimStyle.Name));
            this.WritePoint(10, tt.Point);
            this.WriteString(1, tt.Text);
            if (tt.HasSecond)
            {
                this.WritePoint(11, tt.Point1);
            }
            this.WriteExtrusion(tt.Extrusion);
            this.WriteString(0x3e9, "ACAD");
            this.WriteString(0x3e8, "DSTYLE");
            this.WriteString(0x3ea, "{");
            this.WriteInt(0x42e, 0xb0);
            this.WriteInt(0x42e, this.ColorToDxf(tt.DimlineColor));
            ulong handle = this.GetHandle(tt.Style);
            if (handle > 0L)
            {
                this.WriteInt(0x42e, 340);
                this.WriteHandle(0x3ed, handle);
            }
            this.WriteInt(0x42e, 40);
            this.WriteDouble(0x410, tt.DimScaleOverall);
            this.WriteInt(0x42e, 140);
            this.WriteDouble(0x410, tt.Height);
            this.WriteString(0x3ea, "}");
        }

        /// <summary>
        /// Null gives 0. A block gets blockHandleBase plus its position in writtenBlocks, so the
        /// third block record written has blockHandleBase + 2; any other entity gives its own
        /// Handle.
        /// </summary>
        private ulong GetHandle(CADEntity ent)
        {
            if (ent == null)
            {
                return 0L;
            }
            if (ent is CADBlock)
            {
                return ((ulong) this.writtenBlocks.IndexOf((CADBlock) ent)) + this.blockHandleBase;
            }
            return ent.Handle;
        }

        private void WriteShape(CADShape sh)
        {
            this.WriteEntityCommon(sh);
            this.WritePoint(10, sh.Point);
            this.WriteDouble(40, sh.Height);
            this.WriteString(2, sh.ShapeName);
            this.WriteDouble(50, sh.Rotation);
            this.WriteDouble(0x29, sh.XScale);
            this.WriteDouble(0x33, sh.ObliqueAngle);
        }

        /// <summary>
        /// Writes one IMAGEDEF with the definition's file name; the image size and pixel size are
        /// written as zeros.
        /// </summary>
        private void WriteImageDef(int imgIndex)
        {
            this.WriteString(0, "IMAGEDEF");
            this.WriteEntityHandle(base.bzj.Converter.ImageDefs[imgIndex], 5, 0u);
            this.WriteSubclass("RasterImageDef");
            this.WriteInt(90, 0);
            this.WriteString(1, ((CADImageDef) base.bzj.Converter.ImageDefs[imgIndex]).FileName);
            this.WritePoint2D(10, new CAD2DPoint(0.0, 0.0));
            this.WritePoint2D(11, new CAD2DPoint(0.0, 0.0));
            this.WriteInt(280, 1);
            this.WriteInt(0x119, 2);
        }

        /// <summary>
        /// Serves both wipeouts and images. Only an image with an ImageDef gets a nonzero handle
        /// under group 340; every other case writes 0. Clip points are written only when
        /// ClippingBoundaryType is nonzero, after their count under group 91. Returns true.
        /// </summary>
        private bool WriteWipeout(CADWipeout wp)
        {
            this.WriteEntityCommon(wp);
            this.WritePoint(10, wp.Point);
            this.WritePoint(11, wp.UVector);
            this.WritePoint(12, wp.VVector);
            this.WritePoint2D(13, wp.Size);
            ulong handle = 0L;
            if ((wp.EntType == EntityType.ImageEnt) && (((CADImageEnt) wp).ImageDef != null))
            {
                handle = ((CADImageEnt) wp).ImageDef.Handle;
            }
            this.WriteHandle(340, handle);
            this.WriteInt(70, wp.Flags);
            this.WriteInt(280, Convert.ToInt32(wp.IsUseClipping));
            // Groups 281, 282 and 283 are written with the fixed values 50, 50 and 0.
            this.WriteInt(0x119, 50);
            this.WriteInt(0x11a, 50);
            this.WriteInt(0x11b, 0);
            this.WriteHandle(360, 0UL);
            if (wp.ClippingBoundaryType != 0)
            {
                this.WriteInt(0x47, wp.ClippingBoundaryType);
                this.WriteInt(0x5b, wp.ClipPoints.Count);
                for (int i = 0; i < wp.ClipPoints.Count; i++)
                {
                    this.WritePoint2D(14, (CAD2DPoint) wp.ClipPoints[i]);
                }
            }
            return true;
        }

        /// <summary>
        /// Counts holds groups of the form [ring count, ring 1 length, ring 2 length, ..., total
        /// point count] (FlatHatch.Add), one after another. Each group becomes one solid HATCH
        /// entity. A ring count of 0 ends the whole list.
        /// </summary>
        private bool WriteFlatHatch(FlatHatch fl)
        {
            int index = 0;
            int num2 = 0;
            for (; num2 < fl.Counts.Count; num2++)
            {
                int num3 = fl.Counts[num2];
                // The ring count entry is consumed here, the per-ring increments below consume the
                // ring lengths, and the outer loop's increment skips the group's total.
                num2++;
                if (num3 == 0)
                {
                    break;
                }
                this.WriteEntityCommon(fl);
                // Each hatch here sits at elevation zero with a +Z extrusion and is written as a
                // SOLID fill with group 70 set to 1.
                this.WritePoint(10, new DPoint(0.0, 0.0, 0.0));
                this.WritePoint(210, new DPoint(0.0, 0.0, 1.0));
                this.WriteString(2, "SOLID");
                this.WriteInt(70, 1);
                this.WriteInt(0x47, 0);
                this.WriteInt(0x5b, num3);
                for (int i = 0; i < num3; i++)
                {
                    this.WriteInt(0x5c, 1);
                    int num4 = fl.Counts[num2];
                    num2++;
                    this.WriteInt(0x5d, num4);
                    // One line edge is written from each point to the next within the ring, and
                    // then a closing edge. Example: a ring of 4 points at index 0 gives edges 0-1,
                    // 1-2, 2-3 and then 3-0.
                    for (int num5 = index + 1; num5 < (index + num4); num5++)
                    {
                        this.WriteInt(0x48, 1);
                        this.WritePoint2D(10, fl.GetXY(num5 - 1));
                        this.WritePoint2D(11, fl.GetXY(num5));
                    }
                    this.WriteInt(0x48, 1);
                    this.WritePoint2D(10, fl.GetXY((index + num4) - 1));
                    this.WritePoint2D(11, fl.GetXY(index));
                    this.WriteInt(0x61, 0);
                    index += num4;
                }
                // Groups 75, 76 and 98 close each hatch with 0, 1 and 0, the same closing values
                // WriteHatch writes for its polygon paths.
                this.WriteInt(0x4b, 0);
                this.WriteInt(0x4c, 1);
                this.WriteInt(0x62, 0);
            }
            return true;
        }

        /// <summary>
        /// Splits the point list by Counts: a run of more than two points becomes one entity named
        /// from the type tables, with its point count under group 90; a run of two becomes a LINE;
        /// shorter runs only advance the index. Example: Counts 4, 2, 1 writes points 0 to 3 as one
        /// entity, points 4 and 5 as a line, and skips point 6.
        /// </summary>
        private bool WriteFlatPoly(FlatPoly fl)
        {
            int index = 0;
            for (int i = 0; i < fl.Counts.Count; i++)
            {
                int num4 = fl.Counts[i];
                if (num4 > 2)
                {
                    this.WriteEntityCommon(fl);
                    this.WriteInt(90, num4);
                    for (int k = index; k < (index + num4); k++)
                    {
                        this.WritePoint2D(10, fl.GetXY(k));
                    }
                }
                else if (num4 == 2)
                {
                    this.WriteEntityCommon(fl, "LINE", "Line");
                    this.WritePoint2D(10, fl.GetXY(index));
                    this.WritePoint2D(11, fl.GetXY(index + 1));
                }
                index += num4;
            }
            return true;
        }

        /// <summary>
        /// Writes the entity's child entities in place of any ACIS data: polylines go straight to
        /// WritePolyline and others through WriteEntity, so a child of a type WriteEntity has no
        /// case for writes nothing.
        /// </summary>
        private bool WriteAcisEntity(CADACISEntity vT)
        {
            for (int counter = 0; counter < vT.Count; counter++)
            {
                if (vT.atg[counter] is CADPolyLine)
                {
                    this.WritePolyline((CADPolyLine) vT.atg[counter]);
                }
                else
                {
                    this.WriteEntity(vT.atg[counter]);
                }
            }
            return true;
        }

        /// <summary>
        /// Notes whether this is the viewport with ID 1, which WriteLayout checks later. Versions
        /// above 5 write the model view as plain groups ending with the boundary handle under 340;
        /// older versions carry the same view data in ACAD MVIEW extended data, with points under
        /// 1010 and reals under 1040.
        /// </summary>
        private bool WriteViewport(CADViewPort cl)
        {
            if (!this.hasMainViewport)
            {
                this.hasMainViewport = cl.ThisID == 1;
            }
            this.WriteEntityCommon(cl);
            this.WritePoint(10, cl.PSpaceCenter);
            this.WriteDouble(40, cl.PSpaceWidth);
            this.WriteDouble(0x29, cl.PSpaceHeight);
            this.WriteInt(0x44, cl.StatusField);
            this.WriteInt(0x45, cl.ThisID);
            if (((int) this.version) > 5)
            {
                this.WritePoint(12, cl.MSpaceCenter);
                this.WritePoint(0x10, cl.ViewDirection);
                this.WritePoint(0x11, cl.ViewTarget);
                this.WriteDouble(0x2a, 50.0);
                this.WriteDouble(0x2b, cl.FrontClipPlane);
                this.WriteDouble(0x2c, cl.BackClipPlane);
                this.WriteDouble(0x2d, cl.MSpaceHeight);
                this.WriteDouble(0x33, cl.ViewTwistAngle);
                this.WriteInt(90, cl.Flags);
                ulong handle = this.GetHandle(cl.GetBoundary(base.bzj.Converter));
                if (handle > 0L)
                {
                    this.WriteHandle(340, handle);
                }
                else
                {
                    this.WriteHandle(340, 0UL);
                }
            }
            else
            {
                this.WriteString(0x3e9, AcadAppName);
                this.WriteString(0x3e8, "MVIEW");
                this.WriteString(0x3ea, "{");
                this.WriteInt(0x42e, 0x10);
                this.WritePoint(0x3f2, cl.ViewTarget);
                this.WritePoint(0x3f2, cl.ViewDirection);
                this.WriteDouble(0x410, cl.ViewTwistAngle);
                this.WriteDouble(0x410, cl.MSpaceHeight);
                this.WriteDouble(0x410, cl.MSpaceCenter.X);
                this.WriteDouble(0x410, cl.MSpaceCenter.Y);
                this.WriteDouble(0x410, 50.0);
                this.WriteDouble(0x410, cl.FrontClipPlane);
                this.WriteDouble(0x410, cl.BackClipPlane);
                this.WriteString(0x3ea, "}");
            }
            return true;
        }

        /// <summary>
        /// Curve polygons write their own elevation, extrusion and boundary lists through
        /// WriteBoundary; other polygons get elevation zero, a +Z extrusion and one path of line
        /// edges per boundary through WritePolygonBoundary. Every type other than Hatch is written
        /// as a SOLID fill. A pattern is written only for a hatch curve polygon that has pattern
        /// lines; otherwise group 76 is 1. Returns true.
        /// </summary>
        private bool WriteHatch(CADPolyPolygon hBud)
        {
            bool bypassMinArea = false;
            this.WriteEntityCommon(hBud);
            if (hBud is CADCurvePolygon)
            {
                this.WritePoint(10, ((CADCurvePolygon) hBud).Elevation);
                this.WritePoint(210, ((CADCurvePolygon) hBud).Extrusion);
            }
            else
            {
                this.WritePoint(10, new DPoint(0.0, 0.0, 0.0));
                this.WritePoint(210, new DPoint(0.0, 0.0, 1.0));
            }
            if (hBud.EntType != EntityType.Hatch)
            {
                this.WriteString(2, "SOLID");
                this.WriteInt(70, 1);
            }
            else
            {
                this.WriteString(2, ((CADHatch) hBud).HatchName);
                this.WriteInt(70, 0);
            }
            this.WriteInt(0x47, 0);
            if (hBud is CADCurvePolygon)
            {
                this.WriteInt(0x5b, ((CADCurvePolygon) hBud).BoundaryData.Count);
                int counter = 0;
                while (counter < ((CADCurvePolygon) hBud).BoundaryData.Count)
                {
                    this.WriteBoundary(((CADCurvePolygon) hBud).BoundaryData[counter], ref bypassMinArea);
                    counter++;
                }
                this.WriteInt(0x4b, 0);
                if ((hBud.EntType == EntityType.Hatch) && (((CADHatch) hBud).HatchPatternData.Count > 0))
                {
                    this.WriteHatchPattern(hBud as CADHatch);
                }
                else
                {
                    this.WriteInt(0x4c, 1);
                }
            }
            else
            {
                this.WriteInt(0x5b, hBud.Boundaries.Count);
                this.WriteInt(0x5c, 2);
                int counter = 0;
                while (counter < hBud.Boundaries.Count)
                {
                    this.WritePolygonBoundary(hBud.Boundaries[counter]);
                    counter++;
                }
                this.WriteInt(0x4b, 0);
                this.WriteInt(0x4c, 1);
            }
            // Set when any boundary had flag bit 2 or 4; the hatch then gets group 47 with 1E-06.
            if (bypassMinArea)
            {
                this.WriteDouble(0x2f, 1E-06);
            }
            this.WriteInt(0x62, 0);
            // Gradient data is added for versions of 7 and above when the polygon is a
            // CADGradientPolygon with a nonempty name. Its angle is converted from degrees to
            // radians, so 90 gives about 1.5708, and both colors are rebuilt from R, G and B
            // alone, so ToArgb always carries alpha 255.
            if ((((int) this.version) >= 7) && (hBud is CADGradientPolygon) && (((CADGradientPolygon) hBud).GradientName != string.Empty))
            {
                CADGradientPolygon poly = hBud as CADGradientPolygon;
                this.WriteInt(0x1c2, 1);
                this.WriteInt(0x1c3, 0);
                this.WriteDouble(0x1cc, (poly.bit * Math.PI) / 180.0);
                this.WriteDouble(0x1cd, Convert.ToDouble(poly.GradientFlag));
                this.WriteInt(0x1c4, 1);
                this.WriteDouble(0x1ce, 1.0);
                this.WriteInt(0x1c5, 2);
                this.WriteDouble(0x1cf, 0.0);
                this.WriteInt(0x1a5, Color.FromArgb(poly.Color.R, poly.Color.G, poly.Color.B).ToArgb());
                this.WriteDouble(0x1cf, 1.0);
                this.WriteInt(0x1a5, Color.FromArgb(poly.GradientColor.R, poly.GradientColor.G, poly.GradientColor.B).ToArgb());
                this.WriteString(0x1d6, poly.GradientName);
            }
            return true;
        }

        /// <summary>
        /// Writes one boundary path with its flags under group 92. With bit 2 set the path is the
        /// polyline at bl[0], with bulges only when it has any; otherwise each curve is written by
        /// EdgeType: 1 line, 2 arc, 3 ellipse, 4 spline with the fixed SplineDegree. Any other edge
        /// type writes only the type line. Both forms end with group 97 set to 0.
        /// </summary>
        private void WriteBoundary(CAD2DBoundaryList bl, ref bool bypassMinArea)
        {
            this.WriteInt(0x5c, bl.BoundaryFlags);
            bypassMinArea = bypassMinArea || ((bl.BoundaryFlags & 2) != 0) || ((bl.BoundaryFlags & 4) != 0);
            if ((bl.BoundaryFlags & 2) != 0)
            {
                CAD2DPolyline polyline = (CAD2DPolyline) bl[0];
                bool flag = polyline.Bulges != null;
                if (flag)
                {
                    flag = polyline.Bulges.Count > 0;
                }
                this.WriteInt(0x48, Convert.ToInt32(flag));
                this.WriteInt(0x49, Convert.ToInt32(polyline.Closed));
                this.WriteInt(0x5d, polyline.VertexList.Count);
                for (int i = 0; i < polyline.VertexList.Count; i++)
                {
                    this.WritePoint2D(10, polyline.VertexList[i]);
                    if (flag)
                    {
                        this.WriteDouble(0x2a, Convert.ToDouble(polyline.BulgeValues[i]));
                    }
                }
                this.WriteInt(0x61, 0);
            }
            else
            {
                this.WriteInt(0x5d, bl.Count);
                for (int j = 0; j < bl.Count; j++)
                {
                    int k;
                    CAD2DCurve curve = bl[j];
                    this.WriteInt(0x48, curve.EdgeType);
                    switch (curve.EdgeType)
                    {
                        case 1:
                            this.WritePoint2D(10, curve.StartPoint);
                            this.WritePoint2D(11, curve.EndPoint);
                            break;

                        case 2:
                            this.WritePoint2D(10, ((CAD2DArc) curve).CenterPoint);
                            this.WriteDouble(40, ((CAD2DArc) curve).Radius);
                            this.WriteDouble(50, ((CAD2DArc) curve).StartParam);
                            this.WriteDouble(0x33, ((CAD2DArc) curve).EndParam);
                            this.WriteInt(0x49, Convert.ToInt32(((CAD2DArc) curve).CounterClockWise));
                            break;

                        case 3:
                            this.WritePoint2D(10, ((CAD2DEllipse) curve).CenterPoint);
                            this.WritePoint2D(11, ((CAD2DEllipse) curve).majorAxisPoint);
                            this.WriteDouble(40, ((CAD2DEllipse) curve).Radius);
                            this.WriteDouble(50, ((CAD2DEllipse) curve).StartParam);
                            this.WriteDouble(0x33, ((CAD2DEllipse) curve).EndParam);
                            // Ellipse edges always get 1 under group 73, while arc edges use their
                            // own CounterClockWise value.
                            this.WriteInt(0x49, 1);
                            break;

                        case 4:
                        {
                            CAD2DSpline spline = (CAD2DSpline) curve;
                            this.WriteInt(0x5e, SplineDegree);
                            this.WriteInt(0x49, 0);
                            this.WriteInt(0x4a, 0);
                            this.WriteInt(0x5f, spline.Knots.Count);
                            this.WriteInt(0x60, spline.ControlPoints.Count);
                            k = 0;
                            while (k < spline.Knots.Count)
                            {
                                this.WriteDouble(40, spline.Knots[k]);
                                k++;
                            }
                            k = 0;
                            while (k < spline.ControlPoints.Count)
                            {
                                this.WritePoint2D(10, spline.ControlPoints[k]);
                                k++;
                            }
                            break;
                        }
                    }
                }
                this.WriteInt(0x61, 0);
            }
        }

        /// <summary>
        /// Writes a closed path of line edges, one from each point to the next plus a closing edge
        /// from the last point back to the first, so n points give n edges, matching the count
        /// under group 93.
        /// </summary>
        private void WritePolygonBoundary(CADCollection<CAD2DPoint> points)
        {
            this.WriteInt(0x5c, 1);
            this.WriteInt(0x5d, points.Count);
            for (int counter = 1; counter < points.Count; counter++)
            {
                this.WriteInt(0x48, 1);
                this.WritePoint2D(10, points[counter - 1]);
                this.WritePoint2D(11, points[counter]);
            }
            this.WriteInt(0x48, 1);
            this.WritePoint2D(10, points[points.Count - 1]);
            this.WritePoint2D(11, points[0]);
            this.WriteInt(0x61, 0);
        }

        /// <summary>
        /// Group 76 is 0 for a null name or a name equal to USER in any case, and 1 otherwise. The
        /// pattern angle and scale are fixed at 0 and 1, and each pattern line gets its angle, base
        /// point and offset with a dash count of 0.
        /// </summary>
        private void WriteHatchPattern(CADHatch ha)
        {
            if (ha.HatchName == null)
            {
                this.WriteInt(0x4c, 0);
            }
            else
            {
                this.WriteInt(0x4c, Convert.ToInt32(ha.HatchName.ToUpper() != "USER"));
            }
            this.WriteDouble(0x34, 0.0);
            this.WriteDouble(0x29, 1.0);
            this.WriteInt(0x4d, 0);
            this.WriteInt(0x4e, ha.HatchPatternData.Count);
            for (int counter = 0; counter < ha.HatchPatternData.Count; counter++)
            {
                HatchPatternData data = ha.HatchPatternData[counter];
                this.WriteDouble(0x35, data.lineAngle);
                this.WriteDouble(0x2b, data.baseP.X);
                this.WriteDouble(0x2c, data.baseP.Y);
                this.WriteDouble(0x2d, data.offset.X);
                this.WriteDouble(0x2e, data.offset.Y);
                this.WriteInt(0x4f, 0);
            }
        }

        /// <summary>
        /// Writes the leader with the standard style name, its arrowhead and spline flags and its
        /// control points, then a DSTYLE override in ACAD extended data with arrow scale under 40,
        /// arrow size under 41 and, when the leader's insert block has a nonzero record handle,
        /// that handle under 341. Returns true.
        /// </summary>
        private bool WriteLeader(CADLeader la)
        {
            this.WriteEntityCommon(la);
            this.WriteString(3, CADConst.StandardStyleName);
            this.WriteInt(0x47, Convert.ToInt32(la.Arrowhead));
            this.WriteInt(0x48, Convert.ToInt32(la.IsSpline));
            this.WriteInt(0x49, 0);
            this.WriteInt(0x4a, 0);
            this.WriteDouble(40, 1.0);
            this.WriteDouble(0x29, 1.0);
            this.WriteInt(0x4c, la.ControlCount);
            for (int i = 0; i < la.ControlCount; i++)
            {
                this.WritePoint(10, la.Controls[i]);
            }
            this.WriteInt(340, 0);
            this.WriteString(0x3e9, AcadAppName);
            this.WriteString(0x3e8, "DSTYLE");
            this.WriteString(0x3ea, "{");
            this.WriteInt(0x42e, 40);
            this.WriteDouble(0x410, la.ArrowScale);
            this.WriteInt(0x42e, 0x29);
            this.WriteDouble(0x410, la.ArrowSize);
            ulong handle = this.GetHandle(la.Insert.Block);
            if (handle > 0L)
            {
                this.WriteInt(0x42e, 0x155);
                this.WriteHandle(0x3ed, handle);
            }
            this.WriteString(0x3ea, "}");
            return true;
        }

        private bool Write3dFace(CAD3dFace ThD)
        {
            this.WriteEntityCommon(ThD);
            this.WritePoint(10, ThD.Point);
            this.WritePoint(11, ThD.Point1);
            this.WritePoint(12, ThD.Point2);
            this.WritePoint(13, ThD.Point3);
            this.WriteInt(70, ThD.Flags);
            return true;
        }

        /// <summary>
        /// Returns false and writes nothing when the dimension has no block. The block name goes
        /// through NormalizeBlockName, group 70 is fixed at 32, and the subclasses written are
        /// AlignedDimension then RotatedDimension whatever kind the dimension is. The point under
        /// group 12 is passed through the extrusion by WriteExtrudedPoint.
        /// </summary>
        private bool WriteDimension(CADDimension cg)
        {
            string[] strArray = new string[] { "Aligned", "2LineAngular", "Diametric", "Radial", "3PointAngular", "Ordinate" };
            if (cg.Block == null)
            {
                return false;
            }
            this.WriteEntityCommon(cg);
            if (cg.TextOverride != string.Empty)
            {
                this.WriteString(1, cg.TextOverride);
            }
            if (cg.Style != null)
            {
                this.WriteString(3, cg.Style.Name);
            }
            this.WriteString(2, this.NormalizeBlockName(cg.Block.Name));
            this.WritePoint(10, cg.DefPoint);
            this.WritePoint(11, cg.MiddlePoint);
            this.WriteExtrusion(cg.Extrusion);
            this.WriteInt(70, 0x20);
            this.WriteExtrudedPoint(12, cg.Point, cg.Extrusion);
            this.WriteSubclass(strArray[0] + "Dimension");
            this.WritePoint(13, cg.LinDefPoint1);
            this.WritePoint(14, cg.LinDefPoint2);
            this.WriteDouble(50, cg.Angle);
            this.WriteSubclass("RotatedDimension");
            return true;
        }

        /// <summary>
        /// Writes long text as group 3 pieces of MaxMTextChunk characters followed by the rest
        /// under group 1. The loop runs from 1 to floor(length / 250) - 1: 600 characters give one
        /// piece and a 350 remainder, 500 give one piece and a 250 remainder, and 300 give no
        /// pieces. The style name and second point are written only when present.
        /// </summary>
        private bool WriteMText(CADMText tt)
        {
            this.WriteEntityCommon(tt);
            this.WriteColor(tt.Color);
            this.WritePoint(10, tt.Point);
            this.WriteDouble(40, tt.Height);
            string source = this.EncodeText(tt);
            int num2 = (int) Math.Floor((double) (((double) source.Length) / ((double) MaxMTextChunk)));
            for (int i = 1; i < num2; i++)
            {
                this.WriteStringChunk(3, MaxMTextChunk, source);
                if (source.Length > MaxMTextChunk)
                {
                    source = source.Substring(MaxMTextChunk);
                }
            }
            this.WriteString(1, source);
            this.WriteDouble(50, tt.Angle);
            this.WriteDouble(0x29, tt.RectWidth);
            if (tt.Style != null)
            {
                this.WriteString(7, this.EncodeName(tt.Style.Name));
            }
            this.WriteInt(0x47, tt.Align);
            if (tt.HasSecond)
            {
                this.WritePoint(11, tt.Point1);
            }
            this.WriteExtrusion(tt.Extrusion);
            return true;
        }

        /// <summary>
        /// Writes at most MaxLineLength characters of the string under the group code; the caller
        /// drops the written part afterwards.
        /// </summary>
        private void WriteStringChunk(int GroupCode, int MaxLineLength, string sSourceString)
        {
            this.WriteGroupCode(GroupCode);
            if (sSourceString.Length < MaxLineLength)
            {
                this.writer.WriteLine(sSourceString);
            }
            else
            {
                this.writer.WriteLine(sSourceString.Substring(0, MaxLineLength));
            }
        }

        /// <summary>
        /// Shared by TEXT, ATTRIB and ATTDEF. Plain text ends with the Text subclass and the
        /// vertical alignment under 73. Attributes and definitions are cast to CADAttdef for their
        /// tag, flags and vertical alignment under 74, and a definition also writes its tag as the
        /// prompt under group 3.
        /// </summary>
        private bool WriteText(CADText tt)
        {
            this.WriteEntityCommon(tt);
            this.WritePoint(10, tt.Point);
            this.WriteDouble(40, tt.Height);
            this.WriteString(1, this.EncodeText(tt));
            this.WriteDouble(50, tt.Rotation);
            this.WriteDouble(0x29, tt.WidthScale);
            this.WriteDouble(0x33, tt.ObliqueAngle);
            this.WriteString(7, this.EncodeName(tt.Style.Name));
            this.WriteInt(0x47, tt.Generation);
            this.WriteInt(0x48, tt.HAlign);
            if (tt.HasSecond)
            {
                this.WritePoint(11, tt.Point1);
            }
            this.WriteExtrusion(tt.Extrusion);
            switch (tt.EntType)
            {
                case EntityType.Text:
                    this.WriteSubclass("Text");
                    this.WriteInt(0x49, tt.VAlign);
                    return true;

                case EntityType.Attrib:
                    this.WriteSubclass("Attribute");
                    break;

                default:
                    this.WriteSubclass("AttributeDefinition");
                    this.WriteString(3, ((CADAttdef) tt).Tag);
                    break;
            }
            this.WriteString(2, ((CADAttdef) tt).Tag);
            this.WriteInt(70, ((CADAttdef) tt).Flags);
            this.WriteInt(0x4a, tt.VAlign);
            return true;
        }

        /// <summary>
        /// Returns false without output when the block is missing. Group 66 is set when there are
        /// attributes, which then follow as ATTRIB entities closed by SEQEND. The block name is
        /// encoded and upper-cased, the rotation is written only when nonzero, and a CADMInsert
        /// adds column and row counts and their spacing.
        /// </summary>
        private bool WriteInsert(CADInsert ci)
        {
            if (ci.Block == null)
            {
                return false;
            }
            int count = ci.Attribs.Count;
            this.WriteEntityCommon(ci);
            if (count > 0)
            {
                this.WriteInt(0x42, 1);
            }
            this.WriteString(2, this.EncodeName(ci.Block.Name).ToUpper());
            this.WritePoint(10, ci.aus);
            this.WriteDouble(0x29, ci.Scale.X);
            this.WriteDouble(0x2a, ci.Scale.Y);
            this.WriteDouble(0x2b, ci.Scale.Z);
            if (ci.Angle != 0f)
            {
                this.WriteDouble(50, ci.Angle);
            }
            this.WriteExtrusion(ci.Extrusion);
            if (ci is CADMInsert)
            {
                CADMInsert insert = ci as CADMInsert;
                this.WriteInt(70, insert.NumCols);
                this.WriteInt(0x47, insert.NumRows);
                this.WriteDouble(0x2c, insert.ColSpacing);
                this.WriteDouble(0x2d, insert.RowSpacing);
            }
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    this.WriteText((CADAttrib) ci.Attribs[i]);
                }
                this.WriteEntityHeader(null, "SEQEND");
            }
            return true;
        }

        /// <summary>
        /// Versions above 3 get a SPLINE; older ones a polyline through WritePolyline. With at most
        /// ControlCount + 4 knots the control form is written, plus fit data when IsByAngles is
        /// set; otherwise only the fit points from PolyPoints are written. Example: 6 control
        /// points with 10 knots take the control form, with 11 knots the fit form. Knots and
        /// weights are narrowed to float before writing.
        /// </summary>
        private bool WriteSpline(CADSpline bz)
        {
            if (((int) this.version) > 3)
            {
                this.WriteEntityCommon(bz);
                this.WriteInt(70, bz.Flags);
                this.WriteInt(0x47, bz.Degree);
                if (bz.Knots.Count <= (bz.ControlCount + 4))
                {
                    this.WriteInt(0x48, bz.Knots.Count);
                    this.WriteInt(0x49, bz.ControlCount);
                    if (bz.IsByAngles)
                    {
                        this.WriteInt(0x4a, bz.FitCount);
                        this.WritePoint(12, bz.BeginningTangent);
                        this.WritePoint(13, bz.EndingTangent);
                    }
                    for (int counter = 0; counter < bz.Knots.Count; counter++)
                    {
                        this.WriteDouble(40, Convert.ToSingle(bz.Knots[counter]));
                    }
                    for (int i = 0; i < bz.ControlCount; i++)
                    {
                        this.WritePoint(10, bz.Controls[i]);
                    }
                    for (int j = 0; j < bz.Weights.Count; j++)
                    {
                        this.WriteDouble(0x29, Convert.ToSingle(bz.Weights[j]));
                    }
                    if (bz.IsByAngles)
                    {
                        for (int k = 0; k < bz.FitCount; k++)
                        {
                            this.WritePoint(11, bz.Fit[k]);
                        }
                    }
                }
                else
                {
                    this.WriteInt(0x4a, bz.PolyPoints.Count);
                    for (int m = 0; m < bz.PolyPoints.Count; m++)
                    {
                        this.WritePoint(11, bz.PolyPoints[m]);
                    }
                }
            }
            else
            {
                this.WritePolyline(bz);
            }
            return true;
        }

        /// <summary>
        /// Writes one VERTEX of a heavy polyline. A polyface mesh vertex whose flags equal exactly
        /// 128 is a face record; otherwise the subclass follows the mesh kind and the vertex flags.
        /// The color comes from the polyline, the point passes through CADConst.abk with the
        /// polyline's extrusion, widths and bulge appear only when nonzero, and the four face
        /// indices only when any of them is nonzero.
        /// </summary>
        private void WriteVertex(CADVertex vert, bool MeshFaceFlag, bool PolygonMeshFlag, CADPolyLine pl)
        {
            this.WriteEntityHeader(null, "VERTEX");
            if (MeshFaceFlag && (vert.flags == 128))
            {
                this.WriteSubclass("FaceRecord");
            }
            else
            {
                this.WriteSubclass("Vertex");
                if (PolygonMeshFlag && ((vert.flags & 64) != 0))
                {
                    this.WriteSubclass("PolygonMeshVertex");
                }
                else if (MeshFaceFlag && (vert.flags != 128))
                {
                    this.WriteSubclass("PolyFaceMeshVertex");
                }
                else
                {
                    this.WriteSubclass("3dPolylineVertex");
                }
            }
            this.WriteColor(pl.Color);
            DPoint point = vert.Point;
            CADConst.abk(ref point, pl.Extrusion);
            this.WritePoint(10, point);
            if (vert.StartWidth != 0f)
            {
                this.WriteDouble(40, vert.StartWidth);
            }
            if (vert.EndWidth != 0f)
            {
                this.WriteDouble(0x29, vert.EndWidth);
            }
            if (vert.Bulge != 0.0)
            {
                this.WriteDouble(0x2a, vert.Bulge);
            }
            this.WriteInt(70, vert.Flags);
            if (((vert.PolyFaceVertexIndex1 != 0) || (vert.PolyFaceVertexIndex2 != 0)) || ((vert.PolyFaceVertexIndex3 != 0) || (vert.PolyFaceVertexIndex4 != 0)))
            {
                this.WriteInt(0x47, vert.PolyFaceVertexIndex1);
                this.WriteInt(0x48, vert.PolyFaceVertexIndex2);
                this.WriteInt(0x49, vert.PolyFaceVertexIndex3);
                this.WriteInt(0x4a, vert.PolyFaceVertexIndex4);
            }
        }

        /// <summary>
        /// Returns false without writing when the polyline has neither vertices nor PolyPoints.
        /// Polyline and DWGPolyline become a heavy POLYLINE followed by VERTEX entities and SEQEND,
        /// and LWPolyline becomes one LWPOLYLINE; any other type, as passed in by WriteSpline or
        /// WriteEllipse for older versions, is written as a 3D polyline built from PolyPoints.
        /// </summary>
        private bool WritePolyline(CADPolylineBase polyBase)
        {
            CADPolyLine item = polyBase as CADPolyLine;
            bool flag = (item.Count > 0) || (item.PolyPoints.Count > 0);
            if (!flag)
            {
                return flag;
            }
            switch (item.EntType)
            {
                case EntityType.Polyline:
                case EntityType.DWGPolyline:
                {
                    bool flag2 = item.IsPolygonMesh;
                    bool flag3 = item.IsPolyFaceMesh;
                    if (flag2)
                    {
                        this.WriteEntityCommon(item, DxfEntityNames[6], "PolygonMesh");
                    }
                    else if (flag3)
                    {
                        this.WriteEntityCommon(item, DxfEntityNames[6], "PolyFaceMesh");
                    }
                    else
                    {
                        this.WriteEntityCommon(item, DxfEntityNames[6], "3dPolyline");
                    }
                    this.WriteInt(0x42, 1);
                    this.WritePoint(10, DPoint.Empty);
                    this.WriteThickness(item.ZThick);
                    this.WriteInt(70, item.Flags);
                    // A zero GlobalWidth means the default start and end widths are written;
                    // otherwise the global width is used for both.
                    if (item.GlobalWidth == 0f)
                    {
                        this.WriteDouble(40, item.DefaultStartWidth);
                        this.WriteDouble(0x29, item.DefaultEndWidth);
                    }
                    else
                    {
                        this.WriteDouble(40, item.GlobalWidth);
                        this.WriteDouble(0x29, item.GlobalWidth);
                    }
                    if (item.MeshM > 0)
                    {
                        this.WriteInt(0x47, item.MeshM);
                    }
                    if (item.MeshN > 0)
                    {
                        this.WriteInt(0x48, item.MeshN);
                    }
                    int count = item.Count;
                    for (int num4 = 0; num4 < count; num4++)
                    {
                        this.WriteVertex((CADVertex) item.Entities[num4], flag3, flag2, item);
                    }
                    this.WriteEntityHeader(null, "SEQEND");
                    return flag;
                }
                case EntityType.LWPolyline:
                {
                    this.WriteEntityCommon(item);
                    this.WriteThickness(item.ZThick);
                    if (item.Count > 0)
                    {
                        // The first vertex's Z becomes the elevation under group 38 for the whole
                        // lightweight polyline, whose vertices are then written in 2D.
                        this.WriteDouble(0x26, ((CADVertex) item.Entities[0]).Point.Z);
                    }
                    this.WriteInt(90, item.Count);
                    this.WriteInt(70, item.Flags);
                    if (item.GlobalWidth != 0f)
                    {
                        this.WriteDouble(0x2b, item.GlobalWidth);
                    }
                    int num5 = item.Count;
                    for (int i = 0; i < num5; i++)
                    {
                        CADVertex entity = (CADVertex) item.Entities[i];
                        this.WritePoint2D(10, new DPoint(entity.vertexPoint.X, entity.vertexPoint.Y, 0.0));
                        if ((entity.StartWidth != 0f) || (entity.EndWidth != 0f))
                        {
                            this.WriteDouble(40, entity.StartWidth);
                            this.WriteDouble(0x29, entity.EndWidth);
                        }
                        if (entity.Bulge != 0.0)
                        {
                            this.WriteDouble(0x2a, entity.Bulge);
                        }
                    }
                    this.WriteExtrusion(item.Extrusion);
                    return flag;
                }
            }
            this.WriteEntityCommon(item, DxfEntityNames[6], "3dPolyline");
            this.WriteInt(0x42, 1);
            this.WritePoint(10, DPoint.Empty);
            this.WriteThickness(item.ZThick);
            // Bit 8 is added to the polyline flags, and each vertex below is written with flags
            // 32.
            this.WriteInt(70, item.Flags | 8);
            int num6 = item.PolyPoints.Count;
            for (int j = 0; j < num6; j++)
            {
                this.WriteEntityHeader(null, "VERTEX");
                this.WriteSubclass("Vertex");
                this.WriteSubclass("3dPolylineVertex");
                this.WritePoint(10, item.PolyPoints[j]);
                this.WriteInt(70, 0x20);
            }
            this.WriteEntityHeader(null, "SEQEND");
            return flag;
        }

        /// <summary>
        /// Versions above 3 write an ELLIPSE whose center and major axis point are passed through
        /// the extrusion; start and end parameters, converted by CADMath.Radian and narrowed to
        /// float, are written only when the angles differ by more than 1E-06, so equal angles leave
        /// them out. Older versions get a polyline.
        /// </summary>
        private bool WriteEllipse(CADEllipse elli)
        {
            if (((int) this.version) > 3)
            {
                this.WriteEntityCommon(elli);
                this.WriteExtrudedPoint(10, elli.Point, elli.Extrusion);
                this.WriteExtrudedPoint(11, elli.RadPt, elli.Extrusion);
                this.WriteDouble(40, elli.Ratio);
                if (Math.Abs(elli.StartAngle - elli.EndAngle) > 1E-06)
                {
                    this.WriteDouble(0x29, (float) CADMath.Radian(elli.StartAngle));
                    this.WriteDouble(0x2a, (float) CADMath.Radian(elli.EndAngle));
                }
            }
            else
            {
                this.WritePolyline(elli);
            }
            return true;
        }

        /// <summary>
        /// The radius is written under the Circle subclass taken from the tables, then the Arc
        /// subclass carries the start and end angles as stored.
        /// </summary>
        private bool WriteArc(CADArc a)
        {
            this.WriteEntityCommon(a);
            this.WriteThickness(a.ZThick);
            this.WritePoint(10, a.Point);
            this.WriteDouble(40, a.Radius);
            this.WriteSubclass("Arc");
            this.WriteDouble(50, a.StartAngle);
            this.WriteDouble(0x33, a.EndAngle);
            return true;
        }

        private bool WriteCircle(CADCircle ci)
        {
            this.WriteEntityCommon(ci);
            this.WriteThickness(ci.ZThick);
            this.WritePoint(10, ci.Point);
            this.WriteDouble(40, ci.Radius);
            return true;
        }

        private bool WriteSolid(CADSolid so)
        {
            this.WriteEntityCommon(so);
            this.WriteExtrudedPoint(10, so.Point, so.Extrusion);
            this.WriteExtrudedPoint(11, so.Point1, so.Extrusion);
            this.WriteExtrudedPoint(12, so.Point2, so.Extrusion);
            this.WriteExtrudedPoint(13, so.Point3, so.Extrusion);
            return true;
        }

        private bool WriteLine(CADLine line)
        {
            this.WriteEntityCommon(line);
            this.WriteThickness(line.ZThick);
            this.WritePoint(10, line.Point);
            this.WritePoint(11, line.Point1);
            return true;
        }

        private bool WritePointEntity(CADPoint p)
        {
            this.WriteEntityCommon(p);
            this.WritePoint(10, p.Point);
            return true;
        }

        /// <summary>
        /// Looks up the entity name and subclass at index EntType + 1 of the two parallel tables;
        /// an EntType value of 0, for example, gives LINE and Line.
        /// </summary>
        private void WriteEntityCommon(CADPlotEntity ent)
        {
            this.WriteEntityCommon(ent, DxfEntityNames[((int) ent.EntType) + 1], SubclassNames[((int) ent.EntType) + 1]);
        }

        /// <summary>
        /// When DPoint.Extruded reports the extrusion, the point passes through
        /// CADExtrusion.DoPreExtrusion before it is written; otherwise it is written as given.
        /// </summary>
        private void WriteExtrudedPoint(int DXF, DPoint pnt, DPoint ext)
        {
            DPoint point = pnt;
            if (DPoint.Extruded(ext))
            {
                CADExtrusion.DoPreExtrusion(ref point, ext);
                this.WritePoint(DXF, point);
            }
            else
            {
                this.WritePoint(DXF, pnt);
            }
        }

        /// <summary>
        /// Common entity start: header and subclass, then only values that differ from the
        /// defaults: group 60 when hidden, the line weight, the color unless by layer, the line
        /// type scale unless 1, the line type for pen lines, and the extrusion for arcs, circles,
        /// ellipses and solids, which are cast to CADPenLine for it.
        /// </summary>
        private void WriteEntityCommon(CADPlotEntity ent, string dxfName, string subclassName)
        {
            this.WriteEntityHeader(ent, dxfName);
            this.WriteSubclass(subclassName);
            this.WriteInvisible(!ent.Visibility);
            this.WriteLineWeight(ent.LineWeight);
            this.WriteColor(ent.Color);
            this.WriteLineTypeScale(ent.LineTypeScale);
            if (ent is CADPenLine)
            {
                this.WriteLineTypeName(((CADPenLine) ent).LineType);
            }
            if ((((ent.EntType == EntityType.Arc) || (ent.EntType == EntityType.Circle)) || (ent.EntType == EntityType.Ellipse)) || (ent.EntType == EntityType.Solid))
            {
                this.WriteExtrusion((ent as CADPenLine).Extrusion);
            }
        }

        /// <summary>
        /// Group 39 is written only for a nonzero thickness.
        /// </summary>
        private void WriteThickness(double layer_zthk)
        {
            if (layer_zthk != 0.0)
            {
                this.WriteDouble(0x27, layer_zthk);
            }
        }

        private void WriteInvisible(bool invisible)
        {
            if (invisible)
            {
                this.WriteInt(60, 1);
            }
        }

        private void WriteExtrusion(DPoint extrusion)
        {
            if (DPoint.Extruded(extrusion))
            {
                this.WritePoint(210, extrusion);
            }
        }

        /// <summary>
        /// Group 48 is left out for the default scale of 1.
        /// </summary>
        private void WriteLineTypeScale(double pLTScale)
        {
            if (pLTScale != 1.0)
            {
                this.WriteDouble(0x30, pLTScale);
            }
        }

        private string NormalizeBlockName(string name)
        {
            // When the name contains CADConst.DimensionBlockPrefix with text after it, the result is the marker,
            // "0", then the remainder. Anything before the marker is dropped. Example, with marker
            // M: "xMabc" becomes "M0abc".
            int index = name.IndexOf(CADConst.DimensionBlockPrefix);
            if (index >= 0)
            {
                int num2 = index + CADConst.DimensionBlockPrefix.Length;
                if (name.Length > num2)
                {
                    return CADConst.DimensionBlockPrefix + "0" + name.Substring(num2, (name.Length - num2));
                }
            }
            return name;
        }

        /// <summary>
        /// Picks the text by entity type, then for code pages 932, 936, 949 and 950 escapes it: the
        /// text is encoded with HeadStruct.CodePage, printable ASCII bytes and spaces are kept, and
        /// every other byte pair becomes \M+ followed by a digit for the code page and the two
        /// bytes in hex. Example with 932: bytes 0x82 and 0xA0 become \M+182A0. Other code pages
        /// return the text unchanged.
        /// </summary>
        private string EncodeText(CADEntity tx)
        {
            byte num17;
            string str2;
            switch (tx.EntType)
            {
                case EntityType.Attdef:
                case EntityType.Attrib:
                    str2 = ((CADAttdef) tx).Value;
                    break;

                case EntityType.Text:
                    str2 = ((CADText) tx).Text;
                    break;

                case EntityType.MText:
                case EntityType.Tolerance:
                    str2 = ((CADMText) tx).Text;
                    break;

                default:
                    str2 = string.Empty;
                    break;
            }
            switch (base.bzj.Converter.CodePage)
            {
                case 932:
                    num17 = 1;
                    break;

                case 936:
                    num17 = 5;
                    break;

                case 949:
                    num17 = 3;
                    break;

                case 950:
                    num17 = 2;
                    break;

                default:
                    return str2;
            }
            Encoding encoding = Encoding.GetEncoding(base.bzj.Converter.HeadStruct.CodePage);
            byte[] bytes = encoding.GetBytes(str2.ToCharArray());
            str2 = string.Empty;
            int num = 0;
            int length = bytes.Length;
            while (num < length)
            {
                // A non-ASCII byte in the last position is copied on its own, so bytes[num + 1] is
                // never read past the end.
                if (((bytes[num] >= 0x21) && (bytes[num] <= 0x7e)) || ((bytes[num] == 0x20) || ((num + 1) >= length)))
                {
                    str2 = str2 + ((char) bytes[num]);
                    num++;
                }
                else
                {
                    str2 = str2 + @"\M+" + num17 + string.Format("{0:X2}{1:X2}", bytes[num], bytes[num + 1]);
                    num += 2;
                }
            }
            return str2;
        }

        /// <summary>
        /// Uses the same double-byte escaping as EncodeText for the four code pages. For any other
        /// code page, each character outside printable ASCII and space becomes \U+ and four hex
        /// digits of its character code, so é gives \U+00E9.
        /// </summary>
        private string EncodeName(string name)
        {
            byte num17;
            Encoding encoding = Encoding.GetEncoding(base.bzj.Converter.HeadStruct.CodePage);
            byte[] bytes = encoding.GetBytes(name.ToCharArray());
            switch (base.bzj.Converter.CodePage)
            {
                case 932:
                    num17 = 1;
                    break;

                case 936:
                    num17 = 5;
                    break;

                case 949:
                    num17 = 3;
                    break;

                case 950:
                    num17 = 2;
                    break;

                default:
                {
                    int num4 = 0;
                    string result = "";
                    for (int i = 0; i < name.Length; i++)
                    {
                        num4 = Convert.ToInt32(name[i]);
                        if (((num4 >= 0x21) && (num4 <= 0x7e)) || ((num4 == 0x20) || (i >= name.Length)))
                        {
                            result = result + name[i];
                        }
                        else
                        {
                            result = result + @"\U+" + string.Format("{0:X4}", num4);
                        }
                    }
                    return result;
                }
            }
            string str = string.Empty;
            int num = 0;
            int length = bytes.Length;
            while (num < length)
            {
                if (((bytes[num] >= 0x21) && (bytes[num] <= 0x7e)) || ((bytes[num] == 0x20) || ((num + 1) >= length)))
                {
                    str = str + ((char) bytes[num]);
                    num++;
                }
                else
                {
                    str = str + @"\M+" + num17 + string.Format("{0:X2}{1:X2}", bytes[num], bytes[num + 1]);
                    num += 2;
                }
            }
            return str;
        }
    }
}
