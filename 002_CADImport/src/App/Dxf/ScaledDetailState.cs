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
    }
}
