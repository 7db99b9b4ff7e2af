using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Adds nothing of its own and keeps every EntityState default.
    /// </summary>
    internal class CircleState : EntityState
    {

        public CircleState()
        {
        }

        /// <summary>A CIRCLE: centre 10, radius 40.</summary>
        internal override CADEntity CreateEntity()
        {
            return new CADCircle();
        }

        internal override void Apply(DxfReader r)
        {
            CADCircle circle = Entity as CADCircle;
            if (circle == null)
                return;
            circle.Point = Points[0];
            circle.Radius = Doubles[0];
        }
    }
}
