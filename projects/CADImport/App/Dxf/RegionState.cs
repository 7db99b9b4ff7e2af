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

        /// <summary>
        /// A 3DSOLID, REGION or BODY: its ACIS data (groups 1 and 3) is read and dropped; the model
        /// reads ACIS data only in the form the DWG reader gives it.
        /// </summary>
        internal override CADEntity CreateEntity()
        {
            return null;
        }
    }
}
