using CADImport;



namespace App.Dxf
{
    internal class FaceState : SolidState
    {

        /// <summary>
        /// Inherits SolidState and keeps every EntityState default.
        /// </summary>
        public FaceState()
        {
        }
    }
}
