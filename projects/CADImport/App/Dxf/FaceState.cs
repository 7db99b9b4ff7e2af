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

        /// <summary>A 3DFACE: corners 10 to 13, invisible edge flags 70.</summary>
        internal override CADEntity CreateEntity()
        {
            return new CAD3dFace();
        }
    }
}
