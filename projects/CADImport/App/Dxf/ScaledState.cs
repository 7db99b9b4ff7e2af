using CADImport;



namespace App.Dxf
{
    internal class ScaledState : EntityState
    {
        // Constructors
        public ScaledState()
        {
            // Three scale-like slots start at 1 instead of 0.
            Doubles[1] = 1;
            Doubles[2] = 1;
            Doubles[3] = 1;
        }

        /// <summary>
        /// An INSERT: block name 2, insertion point 10, scales 41 to 43, rotation 50, columns and
        /// rows 70 and 71 with their spacing 44 and 45; with group 66 = 1 its ATTRIBs follow up to
        /// a SEQEND. The block is found once the file is read.
        /// </summary>
        internal override CADEntity CreateEntity()
        {
            // Column and row counts 70 and 71 make an MINSERT.
            if (Ints[10] > 1 || Ints[11] > 1)
                return new CADMInsert();
            return new CADInsert();
        }

        internal override bool HasSequence
        {
            get { return Ints[6] == 1 && Entity is CADInsert; }
        }

        internal override void Apply(DxfReader r)
        {
            CADInsert insert = Entity as CADInsert;
            if (insert == null)
                return;
            insert.Point = Points[0];
            insert.Scale = new DPoint(Doubles[1] == 0 ? 1 : Doubles[1], Doubles[2] == 0 ? 1 : Doubles[2], Doubles[3] == 0 ? 1 : Doubles[3]);
            insert.RotationAngle = (float)Doubles[10];
            insert.Extrusion = Position;
            insert.BlockName = Str(2).Trim();
            insert.Block = r.FindBlock(insert.BlockName);
            CADMInsert minsert = insert as CADMInsert;
            if (minsert != null)
            {
                minsert.NumCols = (ushort)System.Math.Max(1, Ints[10]);
                minsert.NumRows = (ushort)System.Math.Max(1, Ints[11]);
                minsert.ColSpacing = Doubles[4];
                minsert.RowSpacing = Doubles[5];
            }
        }

        internal override void Resolve(DxfReader r)
        {
            CADInsert insert = Entity as CADInsert;
            if (insert != null && insert.Block == null)
                insert.Block = r.FindBlock(Str(2));
        }
    }
}
