using System;
using System.Collections.Generic;

using CADImport;
using CADImport.FaceModule;

namespace CadImport.Core
{
    /// <summary>
    /// How one object of an R13 to R2000 file is read once DwgReader has read its common start
    /// (size, type, handle, extended data, proxy graphics) and called ReadData(DwgReader): ReadBody
    /// reads the rest of the common data, the object's own data (ReadData()), then its handle
    /// references (ReadHandleData), and Resolve puts the entity where it belongs, finding the
    /// objects it names through DwgReader.fvu. The derived bit values (RC, RS, RL, RD, BB, DD, BE,
    /// BT, handles) are built here from the reader's single bits and bit codes.
    /// </summary>
    internal partial class DwgObjectBase
    {
        /// <summary>The reader of the object being read.</summary>
        internal DwgReader Input;
        /// <summary>The DWG type code read at the start of the object.</summary>
        internal int TypeCode;
        /// <summary>Number of bits of the object up to its handle references (R2000 on).</summary>
        internal long BitSize;
        /// <summary>The bit where the object starts (its type code).</summary>
        internal long ObjectStart;

        internal UInt64 OwnerHandle
        {
            get { return ownerHandle; }
        }

        /// <summary>
        /// The same test as CanApplyED(DwgReader, ...) for callers that hold the common base.
        /// </summary>
        public virtual bool CanApplyED(DwgReaderBase reader, ulong AHandle)
        {
            return false;
        }

        protected bool IsR2000
        {
            get { return Version >= DWGVersion.ACR2000; }
        }

        /// <summary>True for the entities (their common data differs from that of objects).</summary>
        internal virtual bool IsEntity
        {
            get { return this is ProxyEntityBase; }
        }

        #region bit values

        protected bool B()
        {
            return Convert.ToBoolean(Input.ReadB(ref Input.BitPosition));
        }

        protected int BB()
        {
            int hi = B() ? 2 : 0;
            return hi | (B() ? 1 : 0);
        }

        protected int BS()
        {
            return Convert.ToInt32(Input.ReadBS(ref Input.BitPosition));
        }

        protected int BL()
        {
            return Convert.ToInt32(Input.ReadBL(ref Input.BitPosition));
        }

        protected double BD()
        {
            return Convert.ToDouble(Input.ReadBD(ref Input.BitPosition));
        }

        protected string TV()
        {
            string s = Input.ReadText(ref Input.BitPosition);
            return s == null ? string.Empty : s;
        }

        /// <summary>A raw byte: eight bits, the highest first.</summary>
        protected byte RC()
        {
            int b = 0;
            for (int i = 0; i < 8; i++)
            {
                b = (b << 1) | (B() ? 1 : 0);
            }
            return (byte)b;
        }

        protected byte[] RCs(int count)
        {
            byte[] res = new byte[count];
            for (int i = 0; i < count; i++)
            {
                res[i] = RC();
            }
            return res;
        }

        protected short RS()
        {
            return BitConverter.ToInt16(RCs(2), 0);
        }

        protected int RL()
        {
            return BitConverter.ToInt32(RCs(4), 0);
        }

        protected double RD()
        {
            return BitConverter.ToDouble(RCs(8), 0);
        }

        /// <summary>
        /// A bit double with default: 0 keeps the default, 1 replaces its first four bytes, 2 its
        /// bytes 5 and 6 and then the first four, 3 gives a full raw double.
        /// </summary>
        protected double DD(double defValue)
        {
            int code = BB();
            if (code == 0)
            {
                return defValue;
            }
            if (code == 3)
            {
                return RD();
            }
            byte[] bytes = BitConverter.GetBytes(defValue);
            if (code == 2)
            {
                bytes[4] = RC();
                bytes[5] = RC();
            }
            for (int i = 0; i < 4; i++)
            {
                bytes[i] = RC();
            }
            return BitConverter.ToDouble(bytes, 0);
        }

        protected DPoint Point2RD()
        {
            double x = RD();
            double y = RD();
            return new DPoint(x, y, 0);
        }

        protected DPoint Point3RD()
        {
            double x = RD();
            double y = RD();
            double z = RD();
            return new DPoint(x, y, z);
        }

        protected DPoint Point2BD()
        {
            double x = BD();
            double y = BD();
            return new DPoint(x, y, 0);
        }

        protected DPoint Point3BD()
        {
            double x = BD();
            double y = BD();
            double z = BD();
            return new DPoint(x, y, z);
        }

        /// <summary>Two bit doubles with defaults taken from def.</summary>
        protected DPoint Point2DD(DPoint def)
        {
            double x = DD(def.X);
            double y = DD(def.Y);
            return new DPoint(x, y, 0);
        }

        /// <summary>Extrusion: from R2000 one bit says it is the default (0, 0, 1).</summary>
        protected DPoint BE()
        {
            if (IsR2000 && B())
            {
                return new DPoint(0, 0, 1);
            }
            return Point3BD();
        }

        /// <summary>Thickness: from R2000 one bit says it is 0.</summary>
        protected double BT()
        {
            if (IsR2000 && B())
            {
                return 0.0;
            }
            return BD();
        }

        /// <summary>A colour (R13 to R2000 store only the colour index).</summary>
        protected System.Drawing.Color CMC()
        {
            return Input.ReadCMC(this, ref Input.BitPosition);
        }

        /// <summary>
        /// A handle reference: a byte with the code (high four bits) and the count of bytes that
        /// follow (low four bits), then the value, highest byte first. Codes 6, 8, 10 and 12 are
        /// relative to the handle of this object.
        /// </summary>
        protected ulong H()
        {
            byte b = RC();
            int code = b >> 4;
            int counter = b & 0x0F;
            ulong value = 0;
            for (int i = 0; i < counter; i++)
            {
                value = (value << 8) | RC();
            }
            switch (code)
            {
                case 6:
                    return Handle + 1;
                case 8:
                    return Handle - 1;
                case 0x0A:
                    return Handle + value;
                case 0x0C:
                    return Handle - value;
                default:
                    return value;
            }
        }

        #endregion

        #region reading

        /// <summary>Name, 64-flag, xref index and xref-dependent bit of a table record.</summary>
        protected string ReadEntryName(out byte flags)
        {
            string name = TV();
            flags = 0;
            if (Version >= DWGVersion.ACR2007)
            {
                // R2007+: one BS, the xref index + 1 with 0x100 for xref-dependent.
                if ((BS() & 0x100) != 0)
                {
                    flags |= 16;
                }
                return name;
            }
            if (B())
            {
                flags |= 64;
            }
            BS(); // xref index + 1
            if (B())
            {
                flags |= 16;
            }
            return name;
        }


        /// <summary>
        /// Reads the object after its common start; r.BitPosition is where DwgReader left it,
        /// HandleOffset the bit where the handle references start.
        /// </summary>
        protected void ReadBody(DwgReader r)
        {
            Input = r;
            ObjectStart = BitOffset;
            if (IsEntity)
            {
                ReadEntityCommon();
            }
            else
            {
                if (!IsR2000)
                {
                    BitSize = RL();
                }
                numReactors = BL();
                ReadXDicMissing();
            }
            ReadData();
            // The handle references start at HandleOffset; data read short of that point is
            // skipped, never read twice.
            if (HandleOffset > r.BitPosition)
            {
                r.BitPosition = HandleOffset;
            }
            ReadCommonHandles();
            ReadHandleData();
            endOffset = r.BitPosition;
            Resolve(r);
        }

        protected int numReactors;
        /// <summary>R2004+: set when the object has no extension dictionary handle.</summary>
        protected bool xdicMissing;

        /// <summary>R2004+: the no-extension-dictionary bit; R2013+: the has-DS-data bit.</summary>
        protected void ReadXDicMissing()
        {
            xdicMissing = Version >= DWGVersion.ACR2004 && B();
            if (Version >= DWGVersion.ACR2013)
            {
                B();
            }
        }

        /// <summary>The common data of an entity (see ProxyEntityBase).</summary>
        protected virtual void ReadEntityCommon()
        {
        }

        /// <summary>The object's own data.</summary>
        protected virtual void ReadData()
        {
        }

        /// <summary>Owner, reactors and extension dictionary of an object.</summary>
        protected virtual void ReadCommonHandles()
        {
            ReadObjectHandles();
        }

        protected void ReadObjectHandles()
        {
            ownerHandle = H();
            ReactorHandles = new CADCollection<UInt64>();
            for (int i = 0; i < numReactors; i++)
            {
                ReactorHandles.Add(H());
            }
            if (!xdicMissing)
            {
                extDictionaryHandle = H();
            }
        }

        /// <summary>The object's own handle references.</summary>
        protected virtual void ReadHandleData()
        {
        }

        /// <summary>
        /// Called once the object is read: finds the objects this one names and adds Entity to
        /// its owner.
        /// </summary>
        internal virtual void Resolve(DwgReader r)
        {
        }

        /// <summary>The entity of the object with that handle, when it is a T (read if need be).</summary>
        protected T Find<T>(ulong handle) where T : CADEntity
        {
            if (handle == 0 || Input == null)
            {
                return null;
            }
            return Input.fvu<T>(handle);
        }

        /// <summary>The reader of the object with that handle, read if need be.</summary>
        protected DwgObjectBase FindObject(ulong handle)
        {
            int index;
            if (handle == 0 || Input == null || Input.HandleToIndex == null || !Input.HandleToIndex.TryGetValue(handle, out index))
            {
                return null;
            }
            Input.fvu<CADEntity>(handle);
            return index < Input.ObjectReaders.Count ? Input.ObjectReaders[index] : null;
        }

        /// <summary>
        /// Adds a table record to its table in the converter; a record the converter already has
        /// under that name (a standard one) takes the file's values instead.
        /// </summary>
        protected void AddTableRecord(CADConverter conv, ConvSection section, string name)
        {
            CADTable tbl = conv.GetSection(section) as CADTable;
            if (tbl == null)
            {
                tbl = new CADTable();
                conv.SetSection(section, tbl);
                conv.GetSection(ConvSection.Tables).AddEntity(tbl);
            }
            CADEntity old = null;
            if (name != null && tbl.EntityIndex != null && tbl.EntityIndex.TryGetValue(name.ToUpper(), out old) && old != null && old != Entity)
            {
                try
                {
                    old.AssignEntity(Entity);
                    if (Entity.Handle != 0)
                    {
                        old.Handle = Entity.Handle;
                    }
                    Entity = old;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                tbl.AddEntity(Entity);
            }
            conv.Loads(Entity);
        }

        #endregion
    }
}
