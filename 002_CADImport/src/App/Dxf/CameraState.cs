using CADImport;



namespace App.Dxf
{
    internal class CameraState : EntityState
    {
        /// <summary>
        /// Adds nothing of its own and keeps every EntityState default.
        /// </summary>
        public CameraState()
        {
        }
    }
}
