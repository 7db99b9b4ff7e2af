using System;

using CADImport;
using CADImport.FaceModule;

namespace CadImport.Core
{
    [Serializable]
    internal class DwgPolylineEntity : CADPolyLine
    {
        public override bool AddEntity(CADEntity entity)
        {
            bool ok = base.AddEntity(entity);

            if (!ok) return ok;

            // Every child added here is cast to a vertex, so a child of another type throws.
            CADVertex v = (CADVertex)entity;
            // A vertex with Z of zero takes the polyline's Z, so flat vertices sit at the
            // polyline's elevation.
            if (v.Point.Z == 0.0)
            {
                v.point.Z = this.Point.Z;
            }
            return ok;
        }

        public override EntityType EntType
        {
            get { return EntityType.DWGPolyline; }
        }

        internal DwgPolylineEntity()
        {
        }
    }
}
