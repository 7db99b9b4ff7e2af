using CADImport;



namespace App.Dxf
{
    internal class VertexState : EntityState
    {

        private MVertex vertex;

        /// <summary>
        /// Adds no defaults; the vertex field keeps its default value.
        /// </summary>
        public VertexState()
        {
        }

        /// <summary>
        /// A VERTEX: point 10, start and end width 40 and 41, bulge 42, flags 70, face vertex
        /// indexes 71 to 74 of a polyface mesh.
        /// </summary>
        internal override CADEntity CreateEntity()
        {
            return new CADVertex();
        }

        internal override void Apply(DxfReader r)
        {
            CADVertex v = Entity as CADVertex;
            if (v == null)
                return;
            v.Point = Points[0];
            v.StartWidth = (float)Doubles[0];
            v.EndWidth = (float)Doubles[1];
            v.Bulge = Doubles[2];
            v.Flags = (byte)(Ints[10] & 0xFF);
            if ((Ints[10] & 128) != 0 && (Ints[10] & 64) == 0)
            {
                v.PolyFaceVertexIndex1 = Ints[11];
                v.PolyFaceVertexIndex2 = Ints[12];
                v.PolyFaceVertexIndex3 = Ints[13];
                v.PolyFaceVertexIndex4 = Ints[14];
            }
        }
    }
}
