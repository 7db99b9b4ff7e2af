using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Adds nothing of its own and keeps every EntityState default.
    /// </summary>
    internal class DimensionState : EntityState
    {

        // Constructors
        public DimensionState()
        {
        }

        /// <summary>
        /// A DIMENSION: block of its picture 2, style 3, definition point 10, text middle point 11,
        /// insertion point 12, definition points 13 to 16, flags 70, text override 1, rotation 50,
        /// text rotation 53, measurement 42.
        /// </summary>
        internal override CADEntity CreateEntity()
        {
            return new CADDimension();
        }

        internal override void Apply(DxfReader r)
        {
            CADDimension dim = Entity as CADDimension;
            if (dim == null)
                return;
            string styleName = Str(3).Trim();
            dim.Style = r.Converter.DimensionStyleByName(styleName == string.Empty ? CADConst.clDimensionDefStyleName : styleName);
            dim.Point = Points[2];
            dim.DefPoint = Points[0];
            dim.MiddlePoint = Points[1];
            dim.LinDefPoint1 = Points[3];
            dim.LinDefPoint2 = Points[4];
            dim.RadDefPoint = Points[5];
            dim.ArcDefPoint = Points[6];
            dim.Flags = (byte)(Ints[10] & 0xFF);
            dim.TextOverride = Str(1);
            dim.angle = Doubles[10];
            dim.TextRotation = Doubles[13];
            dim.measuredLength = Doubles[2];
            dim.Extrusion = Position;
            dim.BlockName = Str(2).Trim();
            dim.Block = r.FindBlock(dim.BlockName);
        }

        internal override void Resolve(DxfReader r)
        {
            CADDimension dim = Entity as CADDimension;
            if (dim != null && dim.Block == null)
                dim.Block = r.FindBlock(Str(2));
        }
    }
}
