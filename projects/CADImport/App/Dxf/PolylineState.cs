using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Inherits ShapeState, so its defaults match EntityState.
    /// </summary>
    internal class PolylineState : ShapeState
    {
        public PolylineState()
        {
        }

        /// <summary>
        /// A POLYLINE: flags 70, default width 40, mesh sizes 71 and 72, elevation in the Z of 10;
        /// its VERTEXes follow up to a SEQEND.
        /// </summary>
        internal override CADEntity CreateEntity()
        {
            return new CADPolyLine();
        }

        internal override bool HasSequence
        {
            get { return true; }
        }

        internal override void Apply(DxfReader r)
        {
            CADPolyLine poly = Entity as CADPolyLine;
            if (poly == null)
                return;
            poly.Flags = (byte)(Ints[10] & 0xFF);
            if (Doubles[0] != 0)
                poly.GlobalWidth = (float)Doubles[0];
            poly.defaultWidth = (float)Doubles[0];
            poly.defaultEndWidth = (float)Doubles[1];
            poly.elevation = Points[0].Z;
            if ((Ints[10] & 16) != 0)
            {
                poly.MeshM = Ints[11];
                poly.MeshN = Ints[12];
            }
        }

        internal override void AddChild(EntityState child, DxfReader r)
        {
            CADVertex vertex = child.Entity as CADVertex;
            if (vertex == null)
                return;
            // The vertices of a 2D polyline lie at the polyline's elevation.
            if ((Ints[10] & (8 | 16 | 64)) == 0)
            {
                DPoint p = vertex.Point;
                p.Z = Points[0].Z;
                vertex.Point = p;
            }
            Entity.AddEntity(vertex);
        }
    }
}
