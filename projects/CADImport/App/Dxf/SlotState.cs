using CADImport;



namespace App.Dxf
{
    internal class SlotState : EntityState
    {

        private int slotIndex;

        public SlotState()
        {
            // Only Points[1] changes; Doubles[1] stays 0, unlike ExtentState.
            Points[1] = new DPoint(-9.382356058112E+13, -9.382356058112E+13, -9.382356058112E+13);
        }

        private CADImport.CADCollection<ulong> olds = new CADImport.CADCollection<ulong>();
        private CADImport.CADCollection<ulong> news = new CADImport.CADCollection<ulong>();
        private string subclass = string.Empty;
        private ulong blockRecord;

        internal override bool IsTableRecord
        {
            get { return true; }
        }

        /// <summary>
        /// A SORTENTSTABLE object: pairs of an entity handle 331 and its sort handle 5; the
        /// block record it sorts is the 330 after the AcDbSortentsTable marker.
        /// </summary>
        internal override void ReadCode(DxfReader r)
        {
            if (r.Code == 100)
            {
                subclass = r.StrValue.Trim();
                return;
            }
            if (r.Code == 330 && subclass == "AcDbSortentsTable")
            {
                blockRecord = DxfReader.ToHandle(r.StrValue);
                return;
            }
            if (r.Code == 331)
            {
                olds.Add(DxfReader.ToHandle(r.StrValue));
                slotIndex = olds.Count;
                return;
            }
            if (r.Code == 5 && slotIndex > 0)
            {
                news.Add(DxfReader.ToHandle(r.StrValue));
                return;
            }
            base.ReadCode(r);
        }

        internal override CADEntity CreateEntity()
        {
            return new CADSortEntsTable();
        }

        internal override void Apply(DxfReader r)
        {
            CADSortEntsTable t = Entity as CADSortEntsTable;
            if (t == null)
                return;
            // The converter finds the sorted block by this block record handle.
            t.handleSeed = blockRecord;
            int n = System.Math.Min(olds.Count, news.Count);
            for (int i = 0; i < n; i++)
            {
                t.HandlesOld.Add(olds[i]);
                t.HandlesNew.Add(news[i]);
            }
        }
    }
}
