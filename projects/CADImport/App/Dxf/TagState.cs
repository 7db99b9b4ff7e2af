using CADImport;



namespace App.Dxf
{
    internal class TagState : EntityState
    {

        internal ulong Tag;
        internal bool IsDefault;

        public TagState()
        {
            // Ints[7] starts at -1 instead of 0.
            Ints[7] = -1;
        }

        /// <summary>Tab order of the layout (group 71).</summary>
        internal int TabOrder;
        private string subclass = string.Empty;

        /// <summary>
        /// A LAYOUT object: name 1, tab order 71, UCS origin 13 and axes 16 and 17, and (after
        /// the AcDbLayout subclass marker) the handle of its block record 330 in Tag.
        /// </summary>
        internal override void ReadCode(DxfReader r)
        {
            if (r.Code == 100)
            {
                subclass = r.StrValue.Trim();
                return;
            }
            if (r.Code == 330 && subclass == "AcDbLayout")
            {
                Tag = DxfReader.ToHandle(r.StrValue);
                return;
            }
            base.ReadCode(r);
        }

        internal override bool IsTableRecord
        {
            get { return true; }
        }

        internal override CADEntity CreateEntity()
        {
            return new CADLayout();
        }

        internal override void Apply(DxfReader r)
        {
            CADLayout layout = Entity as CADLayout;
            if (layout == null)
                return;
            layout.Name = Str(1);
            TabOrder = Ints[11];
            IsDefault = TabOrder == 0;
            layout.UCSOrigin = Points[3];
            layout.UCSXDir = (Points[6].X == 0 && Points[6].Y == 0 && Points[6].Z == 0) ? new DPoint(1, 0, 0) : Points[6];
            layout.UCSYDir = (Points[7].X == 0 && Points[7].Y == 0 && Points[7].Z == 0) ? new DPoint(0, 1, 0) : Points[7];
        }
    }
}
