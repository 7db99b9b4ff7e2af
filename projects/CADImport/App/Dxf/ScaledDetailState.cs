using CADImport;



namespace App.Dxf
{
    internal class ScaledDetailState : ScaledState
    {
        /// <summary>
        /// Inherits ScaledState, so Doubles[1] to Doubles[3] start at 1.
        /// </summary>
        public ScaledDetailState()
        {
        }

        /// <summary>
        /// A SHAPE: insertion point 10, size 40, shape name 2, rotation 50, width factor 41,
        /// oblique angle 51; the shape file comes from the style table.
        /// </summary>
        internal override CADEntity CreateEntity()
        {
            return new CADShape();
        }

        internal override void Apply(DxfReader r)
        {
            CADShape shape = Entity as CADShape;
            if (shape == null)
                return;
            shape.Point = Points[0];
            shape.Height = Doubles[0];
            shape.XScale = (float)(Doubles[1] == 0 ? 1 : Doubles[1]);
            shape.Rotation = (float)Doubles[10];
            shape.ObliqueAngle = (float)Doubles[11];
            shape.Extrusion = Position;
            shape.Text = Str(2);
        }
    }
}
