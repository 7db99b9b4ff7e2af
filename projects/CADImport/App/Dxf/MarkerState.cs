using CADImport;
using System.Windows.Forms;



namespace App.Dxf
{
    internal class MarkerState : EntityState
    {

        /// <summary>
        /// Adds nothing of its own and keeps every EntityState default.
        /// </summary>
        public MarkerState()
        {
        }

        /// <summary>A POINT: position 10.</summary>
        internal override CADEntity CreateEntity()
        {
            return new CADPoint();
        }

        internal override void Apply(DxfReader r)
        {
            CADPoint point = Entity as CADPoint;
            if (point == null)
                return;
            point.Point = Points[0];
            point.Extrusion = Position;
            point.ZThick = (float)Thickness;
        }
    }
}
