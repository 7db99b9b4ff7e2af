using CADImport;



namespace App.Dxf
{
    internal class RegionState : EntityState
    {
        /// <summary>
        /// Adds nothing of its own and keeps every EntityState default.
        /// </summary>
        public RegionState()
        {
        }
    }
}
