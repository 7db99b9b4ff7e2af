using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Inherits SolidState; the row and cell states build on this.
    /// </summary>
    internal class TableState : SolidState
    {
        public TableState()
        {
        }

        /// <summary>
        /// An ACAD_TABLE: shown through its anonymous block (2) at the insertion point 10, with
        /// the direction 11.
        /// </summary>
        internal override CADEntity CreateEntity()
        {
            return new CADAcadTable();
        }

        internal override void Apply(DxfReader r)
        {
            CADAcadTable table = Entity as CADAcadTable;
            if (table == null)
                return;
            table.Point = Points[0];
            if (Points[1].X != 0 || Points[1].Y != 0)
                table.RotationAngle = (float)(System.Math.Atan2(Points[1].Y, Points[1].X) * 180.0 / System.Math.PI);
            table.Extrusion = Position;
            table.BlockName = Str(2).Trim();
            table.Block = r.FindBlock(table.BlockName);
        }

        internal override void Resolve(DxfReader r)
        {
            CADAcadTable table = Entity as CADAcadTable;
            if (table != null && table.Block == null)
                table.Block = r.FindBlock(Str(2));
        }
    }
}
