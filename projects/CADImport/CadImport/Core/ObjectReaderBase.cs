using System;
using System.Collections.Generic;

using CADImport;
using CADImport.FaceModule;

namespace CadImport.Core
{
    /// <summary>
    /// Base of the readers of non-entity objects (table records, dictionaries, layouts ...).
    /// </summary>
    [Serializable]
    internal class ObjectReaderBase : DwgObjectBase
    {
        /// <summary>The NULL / external reference handle every table record has.</summary>
        protected ulong XRefHandle;

        /// <summary>The rest of the object, after what DwgReader read (up to the extended data).</summary>
        public override void ReadData(DwgReader r_r)
        {
            ReadBody(r_r);
        }

        internal override void Resolve(DwgReader r)
        {
            if (Entity == null)
            {
                return;
            }
            if (Handle != 0)
            {
                Entity.Handle = Handle;
            }
            r.Converter.SetHandle(Entity);
        }
    }

    /// <summary>
    /// Base of the entity readers: the common entity data (ProxyEntityBase), then the entity's own
    /// data; Resolve sets the common values and adds the entity to its owner.
    /// </summary>
    [Serializable]
    internal class EntityObjectReader : ProxyEntityBase
    {
        protected double Thickness;
        protected DPoint Extrusion = new DPoint(0, 0, 1);

        /// <summary>False for entities that are only parts of another (vertices, attributes).</summary>
        protected virtual bool AddsToOwner
        {
            get { return true; }
        }

        internal override void Resolve(DwgReader r)
        {
            if (Entity == null)
            {
                return;
            }
            ApplyCommon(r);
            CADPenLine pen = Entity as CADPenLine;
            if (pen != null)
            {
                pen.ZThick = (float)Thickness;
                if (Extrusion.X != 0 || Extrusion.Y != 0 || Extrusion.Z != 1)
                {
                    pen.Extrusion = Extrusion;
                }
            }
            ResolveData(r);
            if (AddsToOwner)
            {
                CADEntity owner = FindOwner(r);
                if (owner != null && owner != Entity)
                {
                    owner.AddEntity(Entity);
                }
            }
        }

        /// <summary>Finds what the entity's own handles name (block, style, image ...).</summary>
        protected virtual void ResolveData(DwgReader r)
        {
        }
    }

    /// <summary>
    /// TEXT, and the base of ATTRIB / ATTDEF: the text fields of R13-R14 and the
    /// data-flag-compressed ones of R2000.
    /// </summary>
    [Serializable]
    internal class TextObjectReader : EntityObjectReader
    {
        protected ulong StyleHandle;

        protected override void ReadData()
        {
            ReadTextData();
        }

        protected void ReadTextData()
        {
            CADText t = Entity as CADText;
            double elevation = 0, oblique = 0, rotation = 0, height, width = 1;
            int generation = 0, hAlign = 0, vAlign = 0;
            DPoint ins, align;
            string text;
            if (IsR2000)
            {
                int df = RC();
                if ((df & 1) == 0)
                {
                    elevation = RD();
                }
                ins = Point2RD();
                align = ins;
                if ((df & 2) == 0)
                {
                    align = Point2DD(ins);
                }
                Extrusion = BE();
                Thickness = BT();
                if ((df & 4) == 0)
                {
                    oblique = RD();
                }
                if ((df & 8) == 0)
                {
                    rotation = RD();
                }
                height = RD();
                if ((df & 0x10) == 0)
                {
                    width = RD();
                }
                text = TV();
                if ((df & 0x20) == 0)
                {
                    generation = BS();
                }
                if ((df & 0x40) == 0)
                {
                    hAlign = BS();
                }
                if ((df & 0x80) == 0)
                {
                    vAlign = BS();
                }
            }
            else
            {
                elevation = BD();
                ins = Point2RD();
                align = Point2RD();
                Extrusion = Point3BD();
                Thickness = BD();
                oblique = BD();
                rotation = BD();
                height = BD();
                width = BD();
                text = TV();
                generation = BS();
                hAlign = BS();
                vAlign = BS();
            }
            if (t == null)
            {
                return;
            }
            t.Point = new DPoint(ins.X, ins.Y, elevation);
            t.Point1 = new DPoint(align.X, align.Y, elevation);
            t.Height = height;
            t.XScale = (float)(width == 0 ? 1 : width);
            t.Rotation = (float)(rotation * 180.0 / Math.PI);
            t.ObliqueAngle = (float)(oblique * 180.0 / Math.PI);
            t.Generation = (byte)(generation & 0x06);
            t.HAlign = (byte)hAlign;
            t.VAlign = (byte)vAlign;
            t.Text = text;
        }

        protected override void ReadHandleData()
        {
            StyleHandle = H();
        }

        protected override void ResolveData(DwgReader r)
        {
            CADText t = Entity as CADText;
            if (t == null)
            {
                return;
            }
            CADStyle style = Find<CADStyle>(StyleHandle);
            t.Style = style != null ? style : r.Converter.StyleByName("STANDARD");
            t.Extrusion = Extrusion;
        }
    }

    /// <summary>
    /// Base of the readers of entities with ACIS data (REGION, 3DSOLID, BODY) and tables: the
    /// data is kept as read, not turned into drawing entities.
    /// </summary>
    [Serializable]
    internal class ComplexObjectReader : EntityObjectReader
    {
        /// <summary>The ACIS (SAT) text of the entity, decoded.</summary>
        protected System.Text.StringBuilder AcisData = new System.Text.StringBuilder();

        /// <summary>
        /// ACIS data of format 1: blocks of a BL size and that many bytes, each byte stored as
        /// 159 minus the character (characters below 33 kept), up to a block of size 0.
        /// </summary>
        protected void ReadAcisData()
        {
            if (B()) // empty
            {
                return;
            }
            B(); // unknown
            int version = BS();
            if (version != 1)
            {
                return;
            }
            int size = BL();
            while (size > 0)
            {
                for (int i = 0; i < size; i++)
                {
                    int c = RC();
                    AcisData.Append((char)(c <= 32 ? c : 159 - c));
                }
                size = BL();
            }
        }

        protected override void ReadData()
        {
            ReadAcisData();
        }
    }
}
