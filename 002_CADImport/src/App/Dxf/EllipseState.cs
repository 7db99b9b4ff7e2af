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
    }
}
