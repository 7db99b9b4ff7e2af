using CADImport;



namespace App.Dxf
{
    internal class EllipseArcState : EllipseState
    {

        /// <summary>
        /// Inherits Doubles[11] = 360 from EllipseState unchanged.
        /// </summary>
        public EllipseArcState()
        {
        }
    }
}
