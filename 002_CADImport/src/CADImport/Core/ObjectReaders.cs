using System;
using CADImport;

namespace CadImport.Core
{
    [Serializable]
    internal class SortEntsTableReader : ObjectReaderBase
    {
    }

    [Serializable]
    internal class PenTableItemReader : ObjectReaderBase
    {
    }

    [Serializable]
    internal class AcadTableReader : ComplexObjectReader
    {
        private ulong tableStyleHandle;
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
    }

    [Serializable]
    internal class SeqendHandleReader : ObjectReaderBase
    {
        private CADCollection<ulong> handles = new CADCollection<ulong>();
    }

    [Serializable]
    internal class MLineStyleReader : ObjectReaderBase
    {
        private CADCollection<int> elementValues = new CADCollection<int>();
    }

    [Serializable]
    internal class MLineReader : EntityObjectReader
    {
        private ulong styleHandle;
    }

    [Serializable]
    internal class ShapeReader : TextObjectReader
    {
    }

    [Serializable]
    internal class DimensionStyleReader : TextObjectReader
    {
        private ulong textStyleHandle;
    }

    [Serializable]
    internal class SeqendFlagReader : ObjectReaderBase
    {
        private bool flag;
    }
}
