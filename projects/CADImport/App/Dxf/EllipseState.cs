using CADImport;



namespace App.Dxf
{
    internal class EllipseState : CurveState
    {

        // Constructors
        public EllipseState()
        {
            // Ellipse-derived states start with Doubles[11] at 360.
            base.Doubles[11] = 360;
        }

        /// <summary>
        /// An ELLIPSE: centre 10, end of the major axis relative to the centre 11, ratio of the
        /// minor to the major axis 40, start and end parameters 41 and 42 (radians; the model keeps
        /// them in degrees).
        /// </summary>
        internal override CADEntity CreateEntity()
        {
            return new CADEllipse();
        }

        internal override void Apply(DxfReader r)
        {
            CADEllipse ellipse = Entity as CADEllipse;
            if (ellipse == null)
                return;
            ellipse.Point = Points[0];
            ellipse.RadPt = Points[1];
            ellipse.Ratio = Doubles[0] == 0 ? 1 : Doubles[0];
            double start = Doubles[1] * 180.0 / System.Math.PI;
            double end = Doubles[2] * 180.0 / System.Math.PI;
            ellipse.StartAngle = start;
            ellipse.EndAngle = end;
        }
    }
}
