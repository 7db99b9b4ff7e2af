using System;
using System.Collections.Generic;

using CADImport;
using CADImport.FaceModule;

namespace CadImport.Core
{
    /// <summary>
    /// The common data every entity of an R13 to R2000 file has, and the way it is moved into the
    /// model entity (the same values the DXF reader sets in ApplyCommon).
    /// </summary>
    internal partial class ProxyEntityBase
    {
        /// <summary>Line weights of the stored index 0 to 23, in hundredths of a millimetre.</summary>
        private static readonly int[] lineWeights = { 0, 5, 9, 13, 15, 18, 20, 25, 30, 35, 40, 50, 53, 60, 70, 80, 90, 100, 106, 120, 140, 158, 200, 211 };

        protected UInt64 LayerHandle;
        protected int LineTypeFlags;
        protected int PlotStyleFlags;
        protected bool IsByLayerLineType;
        protected bool NoLinks;
        protected bool Invisible;
        protected double LineWeightValue = -1;
        protected int MaterialFlags;
        protected int VisualStyles;
        protected bool ColorBook;

        /// <summary>The rest of the entity, after what DwgReader read (up to the proxy graphics).</summary>
        public override void ReadData(DwgReader r_r)
        {
            ReadBody(r_r);
        }

        protected override void ReadEntityCommon()
        {
            if (!IsR2000)
            {
                BitSize = RL();
            }
            entityFlags = (byte)BB();
            numReactors = BL();
            ReadXDicMissing();
            if (!IsR2000)
            {
                IsByLayerLineType = B();
            }
            NoLinks = Version >= DWGVersion.ACR2004 || B(); // R2004+: no links, no bit
            Color = Version >= DWGVersion.ACR2004 ? Input.ReadENC(ref Input.BitPosition) : Input.ReadCMCColor(ref Input.BitPosition);
            ColorBook = Version >= DWGVersion.ACR2004 && Input.ColorBook;
            lineTypeScale = BD();
            if (IsR2000)
            {
                LineTypeFlags = BB();
                PlotStyleFlags = BB();
            }
            else
            {
                LineTypeFlags = IsByLayerLineType ? 0 : 3;
            }
            if (Version >= DWGVersion.ACR2007)
            {
                MaterialFlags = BB();
                RC(); // shadow flags
            }
            if (Version >= DWGVersion.ACR2010)
            {
                VisualStyles = (B() ? 1 : 0) + (B() ? 1 : 0) + (B() ? 1 : 0); // full, face, edge
            }
            Invisible = (BS() & 1) != 0;
            if (IsR2000)
            {
                LineWeightValue = ToLineWeight(RC());
            }
        }

        /// <summary>
        /// The line weight in millimetres of a stored index; -1 by layer, -2 by block, -3 default.
        /// </summary>
        internal static double ToLineWeight(int index)
        {
            if (index >= 0 && index < lineWeights.Length)
            {
                return lineWeights[index] / 100.0;
            }
            switch (index)
            {
                case 29:
                    return -1;
                case 30:
                    return -2;
                default:
                    return -3;
            }
        }

        protected override void ReadCommonHandles()
        {
            // Mode 0: the owner is given; 1 paper space, 2 model space.
            if (entityFlags == 0)
            {
                ownerRef = H();
            }
            ReactorHandles = new CADCollection<UInt64>();
            for (int i = 0; i < numReactors; i++)
            {
                ReactorHandles.Add(H());
            }
            if (!xdicMissing)
            {
                H(); // extension dictionary
            }
            if (!IsR2000)
            {
                LayerHandle = H();
                if (!IsByLayerLineType)
                {
                    lineTypeHandle = H();
                }
            }
            if (!NoLinks && Version < DWGVersion.ACR2004)
            {
                LinkedHandle = H();
                SourceHandle = H();
            }
            if (ColorBook)
            {
                H(); // R2004+: the book colour
            }
            if (IsR2000)
            {
                LayerHandle = H();
                if (LineTypeFlags == 3)
                {
                    lineTypeHandle = H();
                }
                if (MaterialFlags == 3)
                {
                    H(); // material
                }
                if (PlotStyleFlags == 3)
                {
                    plotStyleHandle = H();
                }
                for (int i = 0; i < VisualStyles; i++)
                {
                    H();
                }
            }
        }

        /// <summary>0 model space, 1 paper space, 2 the owner handle names the owner.</summary>
        internal int SpaceKind
        {
            get { return entityFlags == 2 ? 0 : (entityFlags == 1 ? 1 : 2); }
        }

        internal UInt64 EntityOwnerHandle
        {
            get { return ownerRef; }
        }

        /// <summary>
        /// Sets handle, layer, colour, visibility, line type, its scale and the line weight.
        /// </summary>
        protected void ApplyCommon(DwgReader r)
        {
            CADEntity ent = Entity;
            if (ent == null)
            {
                return;
            }
            if (Handle != 0)
            {
                ent.Handle = Handle;
            }
            r.Converter.SetHandle(ent);
            CADLayer layer = Find<CADLayer>(LayerHandle);
            ent.Layer = layer != null ? layer : r.Converter.LayerByName("0");
            ent.Color = Color.ToColor();
            ent.Visibility = !Invisible;
            ent.LineWeight = LineWeightValue;
            CADPlotEntity plot = ent as CADPlotEntity;
            if (plot != null)
            {
                plot.LineTypeScale = (float)(lineTypeScale == 0 ? 1.0 : lineTypeScale);
            }
            CADPenLine pen = ent as CADPenLine;
            if (pen != null)
            {
                CADLineType lt = null;
                if (LineTypeFlags == 3)
                {
                    lt = Find<CADLineType>(lineTypeHandle);
                }
                else if (LineTypeFlags == 1)
                {
                    lt = r.Converter.LTypeByName("ByBlock");
                }
                else if (LineTypeFlags == 2)
                {
                    lt = r.Converter.LTypeByName("Continuous");
                }
                if (lt != null)
                {
                    pen.LineType = lt;
                }
            }
        }

        /// <summary>
        /// The entity that takes this one: the block of the owning block record, the polyline of
        /// a vertex, the insert of an attribute. Model space entities go to the *MODEL_SPACE
        /// block, which the first layout draws.
        /// </summary>
        protected CADEntity FindOwner(DwgReader r)
        {
            if (SpaceKind == 2)
            {
                // The block of a block record, the polyline of a vertex, the insert of an
                // attribute. A vertex or attribute whose owner is not there goes nowhere; other
                // entities go to model space.
                DwgObjectBase owner = FindObject(ownerRef);
                if (owner != null && owner.Entity != null)
                {
                    return owner.Entity;
                }
                if (Entity is CADVertex || Entity is CADAttrib)
                {
                    return null;
                }
            }
            return SpaceBlock(r.Converter, SpaceKind == 1 ? 1 : 0);
        }

        /// <summary>
        /// The *MODEL_SPACE (index 0) or *PAPER_SPACE (1) block, made when the converter has none
        /// yet, and drawn by layout 0 or 1. The block record read later takes this block.
        /// </summary>
        internal static CADBlock SpaceBlock(CADConverter conv, int index)
        {
            string name = index == 1 ? CADConst.PaperSpaceBlockName0 : CADConst.PSpaceBlockName;
            CADBlock block = conv.BlockByName(name);
            if (block == null)
            {
                block = new CADBlock();
                block.Name = name;
                conv.SetHandle(block);
                conv.GetSection(ConvSection.Blocks).AddEntity(block);
            }
            BindLayout(conv, block, index);
            return block;
        }

        /// <summary>Makes layout index draw the block.</summary>
        internal static void BindLayout(CADConverter conv, CADBlock block, int index)
        {
            if (index < 0 || conv.Layouts.Count <= index)
            {
                return;
            }
            CADLayout layout = conv.Layouts[index];
            if (layout.paperBlock != block)
            {
                layout.Converter = conv;
                layout.PaperSpaceBlock = block;
            }
        }
    }
}
