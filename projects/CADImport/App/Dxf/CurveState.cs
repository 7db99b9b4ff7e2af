using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Adds nothing of its own; it is the base for the arc, ellipse and bounded states.
    /// </summary>
    internal class CurveState : EntityState
    {
        // Constructors
        public CurveState()
        {
        }

        /// <summary>A LINE: start point 10, end point 11.</summary>
        internal override CADEntity CreateEntity()
        {
            return new CADLine();
        }

        internal override void Apply(DxfReader r)
        {
            CADLine line = Entity as CADLine;
            if (line == null || line is CADSolid)
                return;
            line.Point = Points[0];
            line.Point1 = Points[1];
        }
    }
}
