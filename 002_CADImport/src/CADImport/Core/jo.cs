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

            LayerIndex = r_r.hhm(ref r_r.BitPosition);

            // A value of 1 marks the object invisible. Any other value leaves it visible.
            if ((int)Version >= 7)
                IsVisible = r_r.hhe(ref r_r.BitPosition) == 1 ? false : true; 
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
    }

}
