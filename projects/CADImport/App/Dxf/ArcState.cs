using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Inherits CurveState; its defaults match EntityState.
    /// </summary>
    internal class ArcState : CurveState
    {
        public ArcState()
        {
        }

        /// <summary>An ARC: centre 10, radius 40, start and end angle 50 and 51 (degrees).</summary>
        internal override CADEntity CreateEntity()
        {
            return new CADArc();
        }

        internal override void Apply(DxfReader r)
        {
            CADArc arc = Entity as CADArc;
            if (arc == null || arc is CADEllipse)
                return;
            arc.Point = Points[0];
            arc.Radius = Doubles[0];
            arc.StartAngle = Doubles[10];
            arc.EndAngle = Doubles[11];
        }
    }
}
