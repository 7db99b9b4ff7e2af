/*
 * Reads an LWPOLYLINE, whose vertices arrive inline. Each 10 starts a vertex array and the
 * following 20, 40, 41 and 42 fill it, while other pairs fill the EntityState slots. Apply then
 * makes one CADVertex per array, placing each at the group 38 elevation and on the polyline's
 * layer.
 */
using CADImport;



namespace App.Dxf
{
    internal class SequenceState : EntityState
    {

        private int count;

        /// <summary>
        /// count starts at zero.
        /// </summary>
        public SequenceState()
        {
        }

        /// <summary>The vertices read so far: X, Y, start width, end width, bulge.</summary>
        private System.Collections.Generic.List<double[]> vertices = new System.Collections.Generic.List<double[]>();

        /// <summary>
        /// An LWPOLYLINE: count 90, flags 70, constant width 43, elevation 38, then per vertex 10,
        /// 20 and its optional 40, 41, 42.
        /// </summary>
        internal override void ReadCode(DxfReader r)
        {
            switch (r.Code)
            {
                case 10:
                    // Both widths start at the constant width 43 read so far (Doubles[3]); Y and
                    // bulge start at 0.
                    vertices.Add(new double[] { r.DoubleValue, 0, Doubles[3], Doubles[3], 0 });
                    return;
                case 20:
                    if (vertices.Count > 0)
                    {
                        vertices[vertices.Count - 1][1] = r.DoubleValue;
                        return;
                    }
                    break;
                case 40:
                case 41:
                case 42:
                    if (vertices.Count > 0)
                    {
                        // Subtracting 38 maps codes 40, 41 and 42 to slots 2, 3 and 4, so a bulge
                        // 42 goes to index 4.
                        vertices[vertices.Count - 1][r.Code - 38] = r.DoubleValue;
                        return;
                    }
                    break;
                case 90:
                    count = r.IntValue;
                    return;
            }
            base.ReadCode(r);
        }

        internal override CADEntity CreateEntity()
        {
            return new CADLWPolyLine();
        }

        internal override void Apply(DxfReader r)
        {
            CADLWPolyLine poly = Entity as CADLWPolyLine;
            if (poly == null)
                return;
            // Only the closed bit of group 70 is kept, so 129 gives 1.
            poly.Flags = (byte)(Ints[10] & 1);
            if (Doubles[3] != 0)
                poly.GlobalWidth = (float)Doubles[3];
            poly.elevation = Elevation;
            for (int i = 0; i < vertices.Count; i++)
            {
                double[] d = vertices[i];
                CADVertex v = new CADVertex();
                v.Point = new DPoint(d[0], d[1], Elevation);
                v.StartWidth = (float)d[2];
                v.EndWidth = (float)d[3];
                v.Bulge = d[4];
                // poly.Layer is already set here, because Commit runs ApplyCommon before Apply.
                v.Layer = poly.Layer;
                poly.AddEntity(v);
            }
        }
    }
}
