using System;

using CADImport;
using CADImport.FaceModule;

namespace CadImport.Core
{
    [Serializable]
    internal partial class DwgObjectBase
    {
        /// <summary>
        /// Fields are read in file order, and each read moves BitPosition. Skipping or reordering a
        /// step shifts every later field.
        /// </summary>
        public virtual void ReadObjHeader(DwgReader r_r)
        {
            if (Version < DWGVersion.AC1018)
            {
                r_r.fvu(ref r_r.BitPosition);
            }

            LayerIndex = r_r.ReadBL(ref r_r.BitPosition);

            // A value of 1 marks the object invisible. Any other value leaves it visible.
            if ((int)Version >= 7)
                IsVisible = r_r.ReadBitAsByte(ref r_r.BitPosition) == 1 ? false : true; 
            // From version value 10 on, one bit is skipped without being read.
            if ((int)Version >= 10)
                r_r.BitPosition = r_r.BitPosition + 1;

        }
       
        protected int LayerIndex;
        protected bool IsVisible;

        public virtual bool CanApplyED(DwgReader r_r, UInt64 AHandle)
        {
    return false;
        }

        CADEntity entity;

        /// <summary>The drawing entity this object is read into.</summary>
        internal CADEntity Entity
        {
            get { return entity; }
            set { entity = value; }
        }

        /// <summary>The version of the file the object is read from; the file reader sets it.</summary>
        internal DWGVersion Version
        {
            get { return objectVersion; }
            set { objectVersion = value; }
        }

        /// <summary>
        /// Reads the object's own data. DwgReader calls it after the common part it reads itself
        /// (size, type, handle, extended data and, for entities, the proxy graphics), with
        /// r_r.BitPosition just after that part and Handle, Version, DataSize, BitOffset,
        /// HeaderSize and HandleOffset set. The object readers override it; by default only the
        /// object header is read.
        /// </summary>
        public virtual void ReadData(DwgReader r_r)
        {
            ReadObjHeader(r_r);
        }

        /// <summary>
        /// Reads the extended data of application AHandle, which CanApplyED accepted;
        /// r_r.BitPosition is at the data, size bytes long. The file reader moves past the data
        /// afterwards, so an object that keeps none leaves it unread.
        /// </summary>
        public virtual void ReadED(DwgReader r_r, UInt64 AHandle, int size)
        {
        }


        internal UInt64 Handle;

        int size;
        UInt64 ownerHandle;
        UInt64 extDictionaryHandle;

        internal CADCollection<UInt64> ReactorHandles;

        DWGVersion objectVersion;

        long startOffset;
        long endOffset;

        internal long DataSize;

        internal long HeaderSize;
        internal long BitOffset;
        internal long HandleOffset;
    }


    [Serializable]
    internal class ProxyEntityInfo
    {

        string[] supportedClassNames = {"LWPOLYLINE", "HATCH", "LAYOUT", "IMAGE", "IMAGEDEF", "SORTENTSTABLE",
                          "OLE2FRAME", "ACAD_TABLE", "WIPEOUT", "WIPEOUTVARIABLES", "MPOLYGON",
                          "ACIDBLOCKREFERENCE" };

        int[] classTypeCodes = { 77, 78, 82, 54, 55, 58, 74, 84, 85, 86, 87, 7, 0 };



        int classNumber;
        string dxfName;
        string cppClassName;
        string applicationName;
        byte flags;
        int itemClassId;

        /// <summary>
        /// One record of the classes section. The proxy flags are kept to their low byte.
        /// </summary>
        internal ProxyEntityInfo(int number, int proxyFlags, string app, string cppName, string dxf, bool wasZombie, int itemClass)
        {
            classNumber = number;
            flags = (byte)proxyFlags;
            applicationName = app;
            cppClassName = cppName;
            dxfName = dxf;
            itemClassId = itemClass;
        }

        /// <summary>The object type number the objects of this class carry (500 and up).</summary>
        internal int ClassNumber { get { return classNumber; } }

        internal string DxfName { get { return dxfName; } }

        /// <summary>Item class id 0x1F2 marks entities, 0x1F3 other objects.</summary>
        internal bool IsEntity { get { return itemClassId == 0x1F2; } }

        /// <summary>
        /// The ObjectTypeRegistry index for the class: the code paired with its DXF name in the
        /// two lists above, 0 for a class the lists do not name.
        /// </summary>
        internal int TypeCode
        {
            get
            {
                for (int i = 0; i < supportedClassNames.Length; i++)
                    if (string.Equals(supportedClassNames[i], dxfName, StringComparison.OrdinalIgnoreCase))
                        return classTypeCodes[i];
                return 0;
            }
        }
    }

}
