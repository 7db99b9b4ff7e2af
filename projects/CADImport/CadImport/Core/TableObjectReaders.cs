using System;
using System.Collections.Generic;

using CADImport;
using CADImport.FaceModule;

namespace CadImport.Core
{
    // The readers of the table records and other objects of R13 to R2000 files.

    /// <summary>
    /// BLOCK_HEADER: the block itself (name, flags, base point, xref path). Its entities name it
    /// as owner and add themselves to the block.
    /// </summary>
    [Serializable]
    internal class BlockObjectReader : ObjectReaderBase
    {
        private int insertCount;
        private bool isXRef;
        private int ownedCount;
        private ulong layoutHandle;

        protected override void ReadData()
        {
            CADBlock block = (CADBlock)Entity;
            byte flags;
            block.Name = ReadEntryName(out flags);
            if (B())
            {
                flags |= 1; // anonymous
            }
            if (B())
            {
                flags |= 2; // has attributes
            }
            if (B())
            {
                flags |= 4; // xref
                isXRef = true;
            }
            if (B())
            {
                flags |= 8; // overlaid
                isXRef = true;
            }
            if (IsR2000)
            {
                B(); // loaded
            }
            if (Version >= DWGVersion.ACR2004 && !isXRef)
            {
                ownedCount = BL();
            }
            block.Offset = Point3BD();
            block.XrefPath = TV();
            if (IsR2000)
            {
                insertCount = 0;
                while (RC() != 0)
                {
                    insertCount++;
                }
                TV(); // description
                int preview = BL();
                Input.BitPosition += (long)preview * 8;
            }
            if (Version >= DWGVersion.ACR2007)
            {
                BS(); // insert units
                B(); // explodable
                RC(); // block scaling
            }
            block.Flags = flags;
        }

        protected override void ReadHandleData()
        {
            XRefHandle = H();
            H(); // BLOCK entity
            if (!isXRef)
            {
                // R13-R2000: first and last entity; R2004+: every owned entity.
                for (int i = Version >= DWGVersion.ACR2004 ? ownedCount : 2; i > 0; i--)
                {
                    H();
                }
            }
            H(); // ENDBLK entity
            if (IsR2000)
            {
                for (int i = 0; i < insertCount; i++)
                {
                    H();
                }
                layoutHandle = H();
            }
        }

        internal ulong LayoutHandle
        {
            get { return layoutHandle; }
        }

        internal override void Resolve(DwgReader r)
        {
            base.Resolve(r);
            CADBlock block = (CADBlock)Entity;
            CADBlock old = r.Converter.BlockByName(block.Name);
            if (old != null && old != block)
            {
                // A block the converter made before (the space blocks) takes the file's one.
                Entity = old;
                old.Offset = block.Offset;
                if (Handle != 0)
                {
                    old.Handle = Handle;
                }
                block = old;
            }
            else
            {
                r.Converter.GetSection(ConvSection.Blocks).AddEntity(block);
            }
            // The model space block is what layout 0 draws, as after a DXF file.
            string name = block.Name.ToUpper();
            int index = name == CADConst.PSpaceBlockName.ToUpper() ? 0 : (name == CADConst.PaperSpaceBlockName0.ToUpper() ? 1 : -1);
            ProxyEntityBase.BindLayout(r.Converter, block, index);
        }
    }

    [Serializable]
    internal class LayerObjectReader : ObjectReaderBase
    {
        private ulong lineTypeHandle;
        private bool isOff;

        protected override void ReadData()
        {
            CADLayer layer = (CADLayer)Entity;
            byte flags;
            layer.Name = ReadEntryName(out flags);
            if (IsR2000)
            {
                int values = BS();
                if ((values & 1) != 0)
                {
                    flags |= 1;
                }
                isOff = (values & 2) != 0;
                if ((values & 4) != 0)
                {
                    flags |= 2;
                }
                if ((values & 8) != 0)
                {
                    flags |= 4;
                }
                layer.IsPlotting = (values & 16) != 0;
                layer.LineWeight = ProxyEntityBase.ToLineWeight((values & 0x03E0) >> 5);
            }
            else
            {
                if (B())
                {
                    flags |= 1;
                }
                isOff = !B();
                if (B())
                {
                    flags |= 2;
                }
                if (B())
                {
                    flags |= 4;
                }
            }
            int color = BS();
            if (Version >= DWGVersion.ACR2004)
            {
                // R2004+: the colour is a full CMC (RGB value and names after the index).
                BL();
                byte names = RC();
                if ((names & 1) != 0)
                {
                    TV(); // colour name
                }
                if ((names & 2) != 0)
                {
                    TV(); // book name
                }
            }
            // A negative colour index also marks a layer that is off.
            isOff = isOff || color < 0;
            layer.Flags = flags;
            layer.Frozen = (flags & 1) != 0;
            layer.Visible = !isOff;
            layer.Color = CADConst.IntToArgb(Math.Abs(color == 256 || color == 0 ? 7 : color));
        }

        protected override void ReadHandleData()
        {
            XRefHandle = H();
            if (IsR2000)
            {
                H(); // plot style
            }
            if (Version >= DWGVersion.ACR2007)
            {
                H(); // material
            }
            lineTypeHandle = H();
        }

        internal override void Resolve(DwgReader r)
        {
            base.Resolve(r);
            CADLayer layer = (CADLayer)Entity;
            CADLineType lt = Find<CADLineType>(lineTypeHandle);
            if (lt != null)
            {
                layer.LineType = lt;
            }
            AddTableRecord(r.Converter, ConvSection.Layers, layer.Name);
        }
    }

    [Serializable]
    internal class StyleObjectReader : ObjectReaderBase
    {
        protected override void ReadData()
        {
            CADStyle style = (CADStyle)Entity;
            byte flags;
            style.Name = ReadEntryName(out flags);
            if (B())
            {
                flags |= 4; // vertical
            }
            if (B())
            {
                flags |= 1; // shape file
            }
            style.Flags = flags;
            style.FixedHeight = BD();
            double width = BD();
            style.WidthFactor = (float)(width == 0 ? 1 : width);
            style.ObliqueAngle = (float)(BD() * 180.0 / Math.PI);
            style.TextGenFlags = RC();
            style.LastHeightUsed = BD();
            style.PrimaryFont = TV();
            style.BigFont = TV();
        }

        protected override void ReadHandleData()
        {
            XRefHandle = H();
        }

        internal override void Resolve(DwgReader r)
        {
            base.Resolve(r);
            CADStyle style = (CADStyle)Entity;
            // A shape file record has no name of its own.
            if (style.Name == null || style.Name == string.Empty)
            {
                return;
            }
            AddTableRecord(r.Converter, ConvSection.Styles, style.Name);
        }
    }

    [Serializable]
    internal class LineTypeObjectReader : ObjectReaderBase
    {
        private int dashCount;

        protected override void ReadData()
        {
            CADLineType lt = (CADLineType)Entity;
            byte flags;
            lt.Name = ReadEntryName(out flags);
            lt.Flags = flags;
            TV(); // description
            BD(); // pattern length
            RC(); // alignment
            dashCount = RC();
            for (int i = 0; i < dashCount; i++)
            {
                LTypeElementStruct element = new LTypeElementStruct(1);
                element.Dash = BD();
                BS(); // complex shape code
                element.XOffset = RD();
                element.YOffset = RD();
                element.Scale = BD();
                element.Rotation = BD();
                BS(); // shape flag
                if (lt.Lines != null)
                {
                    lt.Lines.Elements.Add(element);
                }
            }
            // R13 to R2004 keep 256 bytes of text for the complex line types.
            Input.BitPosition += 256 * 8;
        }

        protected override void ReadHandleData()
        {
            XRefHandle = H();
            for (int i = 0; i < dashCount; i++)
            {
                H(); // shape file
            }
        }

        internal override void Resolve(DwgReader r)
        {
            base.Resolve(r);
            AddTableRecord(r.Converter, ConvSection.LTypes, ((CADLineType)Entity).Name);
        }
    }

    [Serializable]
    internal class VPortObjectReader : ObjectReaderBase
    {
        protected override void ReadData()
        {
            CADVPort vp = (CADVPort)Entity;
            byte flags;
            vp.Name = ReadEntryName(out flags);
            vp.ViewHeight = BD();
            double aspect = BD();
            vp.ViewAspectRatio = vp.ViewHeight == 0 ? 0 : aspect / vp.ViewHeight;
            DPoint c = Point2RD();
            vp.ViewCenterPoint = c;
            vp.ViewTarget = Point3BD();
            DPoint dir = Point3BD();
            vp.ViewDirection = (dir.X == 0 && dir.Y == 0 && dir.Z == 0) ? new DPoint(0, 0, 1) : dir;
            vp.ViewTwistAngle = (float)(BD() * 180.0 / Math.PI);
        }

        internal override void Resolve(DwgReader r)
        {
            base.Resolve(r);
            CADVPort vp = (CADVPort)Entity;
            AddTableRecord(r.Converter, ConvSection.VPorts, vp.Name);
            if (vp.Name != null && vp.Name.ToUpper() == "*ACTIVE" && r.Converter.ActiveVPort == null)
            {
                r.Converter.ActiveVPort = vp;
            }
        }
    }

    [Serializable]
    internal class ImageDefObjectReader : ObjectReaderBase
    {
        protected override void ReadData()
        {
            CADImageDef def = (CADImageDef)Entity;
            BL(); // class version
            Point2RD(); // size in pixels
            def.FileName = TV();
            B(); // loaded
            RC(); // resolution units
            Point2RD(); // pixel size
        }

        internal override void Resolve(DwgReader r)
        {
            base.Resolve(r);
            r.Converter.ImageDefs.Add(Entity);
        }
    }

    /// <summary>LAYOUT: its plot settings, then the layout's name, tab order and UCS.</summary>
    [Serializable]
    internal class LayoutObjectReader : ObjectReaderBase
    {
        private int tabOrder;
        private ulong blockRecordHandle;

        protected override void ReadData()
        {
            CADLayout layout = (CADLayout)Entity;
            // PLOTSETTINGS
            TV(); // page setup name
            TV(); // printer / configuration
            BS(); // plot layout flags
            BD(); BD(); BD(); BD(); // margins
            BD(); BD(); // paper width and height
            TV(); // paper size
            BD(); BD(); // plot origin
            BS(); // paper units
            BS(); // plot rotation
            BS(); // plot type
            BD(); BD(); BD(); BD(); // window
            TV(); // plot view name
            BD(); // real world units
            BD(); // drawing units
            TV(); // style sheet
            BS(); // scale type
            BD(); // scale factor
            BD(); BD(); // paper image origin
            // LAYOUT
            layout.Name = TV();
            tabOrder = BL();
            BS(); // flags
            layout.UCSOrigin = Point3BD();
            Point2RD(); // limits min
            Point2RD(); // limits max
            Point3BD(); // insertion base
            DPoint x = Point3BD();
            DPoint y = Point3BD();
            layout.UCSXDir = (x.X == 0 && x.Y == 0 && x.Z == 0) ? new DPoint(1, 0, 0) : x;
            layout.UCSYDir = (y.X == 0 && y.Y == 0 && y.Z == 0) ? new DPoint(0, 1, 0) : y;
            BD(); // elevation
            BS(); // orthographic view type
            Point3BD(); // extents min
            Point3BD(); // extents max
        }

        protected override void ReadHandleData()
        {
            H(); // plot view
            blockRecordHandle = H();
        }

        internal int TabOrder
        {
            get { return tabOrder; }
        }

        internal override void Resolve(DwgReader r)
        {
            base.Resolve(r);
            CADLayout layout = (CADLayout)Entity;
            CADBlock block = Find<CADBlock>(blockRecordHandle);
            if (block == null)
            {
                return;
            }
            // Layouts of the two space blocks are the converter's own first two layouts.
            string name = block.Name.ToUpper();
            if (name == CADConst.PSpaceBlockName.ToUpper() || name == CADConst.PaperSpaceBlockName0.ToUpper())
            {
                int index = name == CADConst.PSpaceBlockName.ToUpper() ? 0 : 1;
                if (r.Converter.Layouts.Count > index)
                {
                    r.Converter.Layouts[index].Name = layout.Name;
                }
                return;
            }
            // The block's entities may come later in the file, so the layout is added whether
            // or not they are read yet.
            layout.Converter = r.Converter;
            layout.PaperSpaceBlock = block;
            r.Converter.AddLayout(layout);
        }
    }
}
