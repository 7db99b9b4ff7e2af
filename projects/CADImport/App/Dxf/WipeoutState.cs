using CADImport;



namespace App.Dxf
{
    internal class WipeoutState : EntityState
    {
        /// <summary>
        /// Adds nothing of its own; it is the base for ObjectState.
        /// </summary>
        public WipeoutState()
        {
        }
    }
}
