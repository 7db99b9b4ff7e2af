using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Adds nothing of its own; it is the base for the table and face states.
    /// </summary>
    internal class SolidState : EntityState
    {
        // Constructors
        public SolidState()
        {
        }

        /// <summary>
        /// A SOLID or TRACE: corners 10 to 13 (a missing fourth corner repeats the third).
        /// </summary>
        internal override CADEntity CreateEntity()
        {
            if (TypeName == "TRACE")
                return new CADTrace();
            return new CADSolid();
        }

        internal override void ReadCode(DxfReader r)
        {
            if (r.Code == 13)
                hasFourth = true;
            base.ReadCode(r);
        }

        private bool hasFourth;

        internal override void Apply(DxfReader r)
        {
            CADSolid solid = Entity as CADSolid;
            if (solid == null)
                return;
            solid.Point = Points[0];
            solid.Point1 = Points[1];
            solid.Point2 = Points[2];
            solid.Point3 = hasFourth ? Points[3] : Points[2];
            CAD3dFace face = solid as CAD3dFace;
            if (face != null)
                face.Flags = Ints[10];
        }
    }
}
