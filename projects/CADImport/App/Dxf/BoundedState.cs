using CADImport;



namespace App.Dxf
{
    internal class BoundedState : CurveState
    {
        /// <summary>
        /// Both flags start as false in every derived state.
        /// </summary>
        protected bool IsHidden;
        protected bool IsLocked;


        // Constructors
        public BoundedState()
        {
        }
    }
}
