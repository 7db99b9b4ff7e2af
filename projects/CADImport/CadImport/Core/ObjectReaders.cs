/*
 * Parses the type-specific part of several DWG objects and entities, then links them to other
 * objects after loading. Each reader fills its Entity from the main data stream in ReadData and
 * collects handles from the handle stream in ReadHandleData. ResolveData or Resolve later turns
 * those stored handles into objects with Find, uses converter defaults when a lookup fails, and
 * registers the result with the converter. Counts read in ReadData (SortEntsTableReader,
 * SeqendHandleReader) set how many handles ReadHandleData reads, so the data must be read before
 * the handles.
 */
using System;
using System.Collections.Generic;
using CADImport;
using CADImport.FaceModule;

namespace CadImport.Core
{
    [Serializable]
    internal class SortEntsTableReader : ObjectReaderBase
    {
        /// <summary>
        /// Set in ReadData and reused in ReadHandleData, so HandlesNew and HandlesOld get the same
        /// number of entries.
        /// </summary>
        private int count;

        /// <summary>
        /// The sort handles are in the data; the block record and the entities they sort are
        /// handle references.
        /// </summary>
        protected override void ReadData()
        {
            CADSortEntsTable t = (CADSortEntsTable)Entity;
            // A count of zero or less skips the loop, which leaves HandlesNew unchanged.
            count = BL();
            for (int i = 0; i < count; i++)
            {
                t.HandlesNew.Add(H());
            }
        }

        protected override void ReadHandleData()
        {
            CADSortEntsTable t = (CADSortEntsTable)Entity;
            // The first handle goes to handleSeed and the count handles come after it; reading
            // them in another order would shift every old handle by one.
            t.handleSeed = H();
            for (int i = 0; i < count; i++)
            {
                t.HandlesOld.Add(H());
            }
        }

        /// <summary>The table registers itself with the converter when it loads.</summary>
        internal override void Resolve(DwgReader r)
        {
            base.Resolve(r);
            // Registration comes after base.Resolve, so the converter gets the table after the
            // base resolution has run.
            r.Converter.Loads(Entity);
        }
    }

    [Serializable]
    internal class PenTableItemReader : ObjectReaderBase
    {
        /// <summary>APPID: a name and one unknown byte.</summary>
        protected override void ReadData()
        {
            CADPenTableItem item = (CADPenTableItem)Entity;
            byte flags;
            item.Name = ReadEntryName(out flags);
            item.Flags = flags;
            // The byte is read only to move past it, which keeps later reads aligned.
            RC();
        }

        protected override void ReadHandleData()
        {
            XRefHandle = H();
        }
    }

    [Serializable]
    internal class AcadTableReader : ComplexObjectReader
    {
        private ulong tableStyleHandle;
        private ulong blockHeaderHandle;

        /// <summary>The insert part of the table; the cell data is not read.</summary>
        protected override void ReadData()
        {
            // The data is read even when Entity is not a CADInsert, so the stream position stays
            // correct; only the assignments below are skipped.
            CADInsert ins = Entity as CADInsert;
            DPoint p = Point3BD();
            DPoint scale;
            if (IsR2000)
            {
                // The two-bit code picks how the scale is stored. 3 gives (1,1,1) without reading
                // a value. 2 reads one RD and uses it for all axes, so 2.5 gives (2.5,2.5,2.5). 1
                // fixes x at 1 and 0 reads x as RD; in both, y and z are then read with DD using x
                // as the default, y before z.
                int code = BB();
                double x = code == 3 || code == 1 ? 1 : RD();
                scale = code == 3 ? new DPoint(1, 1, 1) : (code == 2 ? new DPoint(x, x, x) : new DPoint(x, DD(x), DD(x)));
            }
            else
            {
                scale = Point3BD();
            }
            double rotation = BD();
            Extrusion = Point3BD();
            // The value is read only to keep the stream aligned and is not stored.
            B(); // has attributes
            if (ins != null)
            {
                ins.Point = p;
                ins.Scale = scale;
                // Radians are converted to degrees, so π/2 becomes 90.
                ins.RotationAngle = (float)(rotation * 180.0 / Math.PI);
            }
        }

        protected override void ReadHandleData()
        {
            blockHeaderHandle = H();
        }

        protected override void ResolveData(DwgReader r)
        {
            CADInsert ins = Entity as CADInsert;
            // If the block handle does not resolve, the insert keeps whatever Block and BlockName
            // it already had.
            CADBlock block = Find<CADBlock>(blockHeaderHandle);
            if (ins != null && block != null)
            {
                ins.Block = block;
                ins.BlockName = block.Name;
            }
        }
    }

    [Serializable]
    internal class ToleranceReader : EntityObjectReader
    {
        private ulong dimStyleHandle;
        private ulong textStyleHandle;
        private double height;
        private int textLength;

        /// <summary>
        /// This always accepts extended data, whatever handle is passed.
        /// </summary>
        public override bool CanApplyED(DwgReaderBase reader, ulong AHandle)
        {
            return true;
        }

        protected override void ReadData()
        {
            CADTolerance tol = (CADTolerance)Entity;
            // Height and gap are only read before R2000. From R2000 on, height stays 0 and
            // ResolveData takes the height from the style.
            if (!IsR2000)
            {
                BS();
                height = BD();
                tol.GAP = BD();
            }
            tol.Point = Point3BD();
            tol.Point1 = Point3BD(); // x direction
            Extrusion = Point3BD();
            string text = TV();
            textLength = text.Length;
            tol.Text = text;
        }

        protected override void ReadHandleData()
        {
            dimStyleHandle = H();
        }

        protected override void ResolveData(DwgReader r)
        {
            CADTolerance tol = (CADTolerance)Entity;
            // When the handle does not resolve, the default dimension style is looked up by name;
            // that can also return null, in which case only DimStyle and Extrusion are set.
            CADDimensionStyle style = Find<CADDimensionStyle>(dimStyleHandle);
            if (style == null)
            {
                style = r.Converter.DimensionStyleByName(CADConst.clDimensionDefStyleName);
            }
            tol.DimStyle = style;
            if (style != null)
            {
                // A height of 0 means none was stored. For example, with height 0 and a style
                // TextHeight of 2.5, the tolerance height becomes 2.5.
                tol.Height = height != 0 ? height : style.TextHeight;
                if (tol.GAP == 0)
                {
                    tol.GAP = style.TextOffset;
                }
                tol.Style = style.TextStyle;
            }
            // Extrusion is kept on the reader during ReadData and is only copied to the tolerance
            // here.
            tol.Extrusion = Extrusion;
        }
    }

    [Serializable]
    internal class SeqendHandleReader : ObjectReaderBase
    {
        private CADCollection<ulong> handles = new CADCollection<ulong>();
        private int count;

        /// <summary>A table control object: the number of records, then their handles.</summary>
        protected override void ReadData()
        {
            count = BL();
        }

        protected override void ReadHandleData()
        {
            // The first handle is discarded before the record handles; each of the count handles
            // that follow is added to the list.
            H(); // NULL
            for (int i = 0; i < count; i++)
            {
                handles.Add(H());
            }
        }

        /// <summary>
        /// The collection is empty until ReadHandleData has run.
        /// </summary>
        internal CADCollection<ulong> Handles
        {
            get { return handles; }
        }
    }

    [Serializable]
    internal class MLineStyleReader : ObjectReaderBase
    {
        /// <summary>
        /// Holds one line type index for each style element, in the same order as the entries
        /// created by NewEntry.
        /// </summary>
        private CADCollection<int> elementValues = new CADCollection<int>();
        private CADCollection<ulong> lineTypes = new CADCollection<ulong>();

        protected override void ReadData()
        {
            CADMLineStyle style = (CADMLineStyle)Entity;
            style.Name = TV();
            TV(); // description
            style.Flags = (byte)BS();
            CMC(); // fill colour
            BD(); // start angle
            BD(); // end angle
            // The element count is a single byte, so a style has at most 255 elements.
            int n = RC();
            for (int i = 0; i < n; i++)
            {
                double offset = BD();
                System.Drawing.Color color = CMC();
                int ltIndex = BS();
                elementValues.Add(ltIndex);
                // The line type is not passed here: the entry gets null and 0, and the index is
                // kept only in elementValues.
                style.NewEntry(offset, color, null, 0);
            }
        }

        internal override void Resolve(DwgReader r)
        {
            base.Resolve(r);
            // The style is added to the MLine section and then passed to Loads.
            r.Converter.GetSection(ConvSection.MLine).AddEntity(Entity);
            r.Converter.Loads(Entity);
        }
    }

    [Serializable]
    internal class MLineReader : EntityObjectReader
    {
        private ulong styleHandle;

        protected override void ReadData()
        {
            CADMLine ml = (CADMLine)Entity;
            ml.ScaleFactor = BD();
            ml.Justify = RC();
            Point3BD(); // base point
            Extrusion = Point3BD();
            ml.Flags = (UInt16)BS(); // open / closed
            // This is the number of element lines per vertex; it sets how many parameter groups
            // each vertex reads.
            int lines = RC();
            int n = BS();
            for (int i = 0; i < n; i++)
            {
                MVertex v = new MVertex();
                v.Point = Point3BD();
                v.Direction = Point3BD();
                v.Miter = Point3BD();
                // With lines = 2, each vertex gets two segment parameter collections in Params.
                // The area fill values that follow each group are read only to keep the stream
                // aligned.
                for (int j = 0; j < lines; j++)
                {
                    CADCollection<double> prms = new CADCollection<double>();
                    int k = BS();
                    for (int m = 0; m < k; m++)
                    {
                        prms.Add(BD());
                    }
                    v.Params.Add(prms);
                    k = BS(); // area fill parameters
                    for (int m = 0; m < k; m++)
                    {
                        BD();
                    }
                }
                ml.Items.Add(v);
            }
        }

        protected override void ReadHandleData()
        {
            styleHandle = H();
        }

        protected override void ResolveData(DwgReader r)
        {
            CADMLine ml = (CADMLine)Entity;
            // Style is null when the handle does not resolve.
            ml.Style = Find<CADMLineStyle>(styleHandle);
        }
    }

    [Serializable]
    internal class ShapeReader : TextObjectReader
    {
        protected override void ReadData()
        {
            CADShape shape = (CADShape)Entity;
            shape.Point = Point3BD();
            shape.Scale = (float)BD();
            // The shape's height is the same as its scale.
            shape.Height = shape.Scale;
            shape.Rotation = (float)(BD() * 180.0 / Math.PI);
            double width = BD();
            // A stored width of 0 becomes an X scale of 1, so the shape is not flattened.
            shape.XScale = (float)(width == 0 ? 1 : width);
            shape.ObliqueAngle = (float)(BD() * 180.0 / Math.PI);
            // Thickness and extrusion are stored on the reader, not on the shape.
            Thickness = BD();
            shape.ShapeNumber = (ushort)BS();
            Extrusion = Point3BD();
        }
    }

    [Serializable]
    internal class DimensionStyleReader : TextObjectReader
    {
        private ulong textStyleHandle;
        private string blockName = string.Empty, block1Name = string.Empty, block2Name = string.Empty;
        private ulong blockHandle, block1Handle, block2Handle;

        /// <summary>A table record, not an entity.</summary>
        internal override bool IsEntity
        {
            get { return false; }
        }

        protected override void ReadCommonHandles()
        {
            // Table records use the object handle layout instead of the entity handle layout.
            ReadObjectHandles();
        }

        /// <summary>The DIMxxx values, in the order of R13-R14 or of R2000.</summary>
        protected override void ReadData()
        {
            CADDimensionStyle s = (CADDimensionStyle)Entity;
            byte flags;
            s.Name = ReadEntryName(out flags);
            s.Flags = flags;
            // The two branches read mostly the same variables in different orders and sizes.
            // Several values are BS from R2000 on and RC before it, and the arrow blocks are text
            // names before R2000 but handles from R2000 on.
            if (IsR2000)
            {
                TV(); // DIMPOST
                TV(); // DIMAPOST
                BD(); // DIMSCALE
                s.ArrowSize = BD();
                s.ExtLineOffset = BD();
                BD(); // DIMDLI
                s.ExtLineExt = BD();
                BD(); // DIMRND
                BD(); // DIMDLE
                BD(); // DIMTP
                BD(); // DIMTM
                B(); // DIMTOL
                B(); // DIMLIM
                s.DIMTIH = B();
                s.DIMTOH = B();
                s.DIMSE1 = B();
                s.DIMSE2 = B();
                s.TextPosVert = (DimTextPosVert)BS();
                BS(); // DIMZIN
                BS(); // DIMAZIN
                s.TextHeight = BD();
                s.SizeCenterMark = BD();
                BD(); // DIMTSZ
                BD(); // DIMALTF
                s.DIMLFAC = BD();
                BD(); // DIMTVP
                BD(); // DIMTFAC
                s.TextOffset = BD();
                BD(); // DIMALTRND
                B(); // DIMALT
                BS(); // DIMALTD
                B(); // DIMTOFL
                B(); // DIMSAH
                // The boolean is stored as 1 or 0.
                s.DIMTIX = B() ? 1 : 0;
                B(); // DIMSOXD
                // Each colour is read as an index and converted to a Color with IntToArgb.
                s.DIMCLRD = CADConst.IntToArgb(BS());
                s.DIMCLRE = CADConst.IntToArgb(BS());
                s.DIMCLRT = CADConst.IntToArgb(BS());
                BS(); // DIMADEC
                s.DIMDEC = BS();
                BS(); // DIMTDEC
                BS(); // DIMALTU
                BS(); // DIMALTTD
                BS(); // DIMAUNIT
                BS(); // DIMFRAC
                BS(); // DIMLUNIT
                BS(); // DIMDSEP
                BS(); // DIMTMOVE
                BS(); // DIMJUST
                s.DIMSD1 = B();
                s.DIMSD2 = B();
                BS(); // DIMTOLJ
                BS(); // DIMTZIN
                BS(); // DIMALTZ
                BS(); // DIMALTTZ
                B(); // DIMUPT
                BS(); // DIMFIT
                // Stored in hundredths of a millimetre; negative values are by layer / block.
                int lwd = BS();
                int lwe = BS();
                // A stored 25 becomes 0.25, and a negative value such as -1 is kept unchanged.
                s.DIMLWD = lwd < 0 ? lwd : lwd / 100.0;
                s.DIMLWE = lwe < 0 ? lwe : lwe / 100.0;
            }
            else
            {
                B(); // DIMTOL
                B(); // DIMLIM
                s.DIMTIH = B();
                s.DIMTOH = B();
                s.DIMSE1 = B();
                s.DIMSE2 = B();
                B(); // DIMALT
                B(); // DIMTOFL
                B(); // DIMSAH
                s.DIMTIX = B() ? 1 : 0;
                B(); // DIMSOXD
                RC(); // DIMALTD
                RC(); // DIMZIN
                s.DIMSD1 = B();
                s.DIMSD2 = B();
                RC(); // DIMTOLJ
                RC(); // DIMJUST
                RC(); // DIMFIT
                B(); // DIMUPT
                RC(); // DIMTZIN
                RC(); // DIMALTZ
                RC(); // DIMALTTZ
                s.TextPosVert = (DimTextPosVert)RC();
                BS(); // DIMUNIT
                BS(); // DIMAUNIT
                s.DIMDEC = BS();
                BS(); // DIMTDEC
                BS(); // DIMALTU
                BS(); // DIMALTTD
                BD(); // DIMSCALE
                s.ArrowSize = BD();
                s.ExtLineOffset = BD();
                BD(); // DIMDLI
                s.ExtLineExt = BD();
                BD(); // DIMRND
                BD(); // DIMDLE
                BD(); // DIMTP
                BD(); // DIMTM
                s.TextHeight = BD();
                s.SizeCenterMark = BD();
                BD(); // DIMTSZ
                BD(); // DIMALTF
                s.DIMLFAC = BD();
                BD(); // DIMTVP
                BD(); // DIMTFAC
                s.TextOffset = BD();
                TV(); // DIMPOST
                TV(); // DIMAPOST
                // These names are only read before R2000. From R2000 on they stay empty and the
                // block handles are used instead.
                blockName = TV();
                block1Name = TV();
                block2Name = TV();
                s.DIMCLRD = CADConst.IntToArgb(BS());
                s.DIMCLRE = CADConst.IntToArgb(BS());
                s.DIMCLRT = CADConst.IntToArgb(BS());
            }
        }

        /// <summary>The external reference, the text style and (R2000) the arrow blocks.</summary>
        protected override void ReadHandleData()
        {
            H(); // xref
            textStyleHandle = H();
            if (IsR2000)
            {
                // The leader block handle is read only to move past it. Before R2000 the three
                // block handles stay 0.
                H(); // DIMLDRBLK
                blockHandle = H();
                block1Handle = H();
                block2Handle = H();
            }
        }

        /// <summary>
        /// The resolved block's name is preferred. The stored text name is used only when Find
        /// returns null.
        /// </summary>
        private string BlockName(ulong handle, string name)
        {
            CADBlock block = Find<CADBlock>(handle);
            return block != null ? block.Name : name;
        }

        internal override void Resolve(DwgReader r)
        {
            CADDimensionStyle s = (CADDimensionStyle)Entity;
            // A handle of 0 leaves the style's existing handle in place before it is registered
            // with SetHandle.
            if (Handle != 0)
            {
                s.Handle = Handle;
            }
            r.Converter.SetHandle(s);
            string blk = BlockName(blockHandle, blockName).Trim();
            string blk1 = BlockName(block1Handle, block1Name).Trim();
            string blk2 = BlockName(block2Handle, block2Name).Trim();
            // An arrow whose own block name is empty after trimming uses the shared block. For
            // example, if blk is "A", blk1 is empty and blk2 is "B", arrow 1 uses "A" and arrow 2
            // uses "B".
            s.ArrowType1 = r.Converter.GetArrowTypeByName(blk1 != string.Empty ? blk1 : blk, 0);
            s.ArrowType2 = r.Converter.GetArrowTypeByName(blk2 != string.Empty ? blk2 : blk, 0);
            CADStyle style = Find<CADStyle>(textStyleHandle);
            // When the text style handle does not resolve, the STANDARD style is used.
            s.TextStyle = style != null ? style : r.Converter.StyleByName("STANDARD");
            // The record is added to the DimStyles table under the style's name, which is read in
            // ReadData.
            AddTableRecord(r.Converter, ConvSection.DimStyles, s.Name);
        }
    }

    [Serializable]
    internal class SeqendFlagReader : ObjectReaderBase
    {
        private bool flag;

        /// <summary>WIPEOUTVARIABLES: whether wipeout frames are shown.</summary>
        protected override void ReadData()
        {
            // Any nonzero value means true.
            flag = BS() != 0;
        }

        internal bool DisplayFrame
        {
            get { return flag; }
        }
    }
}
