using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using CADImport;
using CADImport.FaceModule;
using CADImport.DWG;

namespace CadImport.Core
{
    internal partial class DwgReader : IDisposable
    {
        #region delegates
        delegate MemoryStream StreamTransform(MemoryStream ms);
        #endregion

        #region fields

        internal FileStream InputStream;

        MemoryStream dataStream;
        MemoryStream handleStream;
        internal MemoryStream ProxyStream;

        byte[] sentinelBuffer;
        internal CADConverter Converter;
        CADCollection<UInt64> handleList;
        internal Dictionary<UInt64, int> HandleToIndex;
        CADCollection<int> offsetList;

        internal CADCollection<CADEntity> Entities;
        CADCollection<ProxyEntityInfo> proxyInfos;        

        CADTable table;

        WordRec wordRec = new WordRec();
        DPoint currentPoint = DPoint.Empty;

        ObjectTable[] objectTables;
        ObjectTable[] sectionTables;

        CADCollection<UInt64> pendingHandles = new CADCollection<UInt64>();

        CADEntityCollection entityCollection;

        /// <summary>
        /// Each sentinel holds 16 values, the same length as sentinelBuffer.
        /// </summary>
        int[] fileHeaderSentinel = new int[] { 0x1F, 0x25, 0x6D, 0x07, 0xD4, 0x36, 0x28, 0x28, 0x9D, 0x57, 0xCA, 0x3F, 0x9D, 0x44, 0x10, 0x2B };
        int[] classesSentinel = new int[] { 0x8D, 0xA1, 0xC4, 0xB8, 0xC4, 0xA9, 0xF8, 0xC5, 0xC0, 0xDC, 0xF4, 0x5F, 0xE7, 0xCF, 0xB6, 0x8A };
        int[] headerVarsSentinel = new int[] {0xCF, 0x7B, 0x1F, 0x23, 0xFD, 0xDE, 0x38, 0xA9, 0x5F, 0x7c, 0x68, 0xB8, 0x4E, 0x6D, 0x33, 0x5F};

        /// <summary>
        /// Counted in bits, not bytes. Readers take it by ref, so every read moves it forward.
        /// </summary>
        internal long BitPosition;
        internal UInt64 CurrentHandle;
        internal int ObjectCount;

        byte[] buffer;

        CADImport.DWGVersion dwgVersion;

        internal DWGHeaderHandles HeaderHandles;
        internal double DefaultScale;

        int versionCode;

        byte sectionFlags;

        byte codeSize = 6;
        Type entityType = typeof(CADEntity);

        StringBuilder textBuilder;

        object state;
        bool isLoaded = false;
        internal CADCollection<UInt64> RelatedHandles;
        internal CompressionTable CompressionTable = new CompressionTable();
        #endregion

        #region Constructor

        internal DwgReader(CADConverter conv)
        {
            Converter = conv;
            sentinelBuffer = new byte[16];
            handleList = new CADCollection<UInt64>();
            // Capacity 200 only presizes the map. It grows as more handles are added.
            HandleToIndex = new System.Collections.Generic.Dictionary<ulong,int>(200);
            offsetList = new CADCollection<int>();
            Entities = new CADCollection<CADEntity>();
            proxyInfos = new CADCollection<ProxyEntityInfo>();
            textBuilder = new StringBuilder();
            // Four section tables are allocated here. objectTables is not allocated in the
            // constructor.
            sectionTables = new ObjectTable[4];
            entityCollection = new CADEntityCollection();
            RelatedHandles = new CADCollection<ulong>();
        }
        #endregion
        
        #region IDisposable Members

        /// <summary>
        /// Streams are disposed and collections cleared, then the fields are set to null, so the
        /// reader cannot be used again after this call.
        /// </summary>
        public void Dispose()
        {
            CADConst.DisposeObject(InputStream);
            CADConst.DisposeObject(dataStream);
            CADConst.DisposeObject(handleStream);
            CADConst.DisposeObject(ProxyStream);

            InputStream = null;
            dataStream = null;
            handleStream = null;
            ProxyStream = null;

            fileHeaderSentinel = null;
            classesSentinel = null;
            headerVarsSentinel = null;
            sentinelBuffer = null;

            if (handleList != null) handleList.Clear();
            handleList = null;

            if (offsetList != null) offsetList.Clear();
            offsetList = null;

            if (HandleToIndex != null) HandleToIndex.Clear();
            HandleToIndex = null;

            if (Entities != null) Entities.Clear();
            Entities = null;

            if (proxyInfos != null) proxyInfos.Clear();
            proxyInfos = null;

            if (pendingHandles != null) pendingHandles.Clear();
            pendingHandles = null;

            if (entityCollection != null) entityCollection.Clear();
            entityCollection = null;

            if (RelatedHandles != null) RelatedHandles.Clear();
            RelatedHandles = null;

            if (table != null) CADConst.DisposeObject(table);

            CompressionTable = null;

            textBuilder = null;

            entityType = null;

            objectTables = null;
            sectionTables = null;
        }

        #endregion

    }
}
