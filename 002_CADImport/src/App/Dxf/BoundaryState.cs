using CADImport;



namespace App.Dxf
{
    internal class BoundaryState : EntityState
    {

        private const int ModeUnset = -1;
        private const int ModeInitial = -2;

        /// <summary>
        /// Starts at ModeInitial (-2), which is distinct from ModeUnset (-1).
        /// </summary>
        internal int Mode = BoundaryState.ModeInitial;
        internal int Edges;
        internal int Loops;
        internal int Kind;
        internal bool IsClosedPath;
        internal CADImport.CAD2DBoundaryList Boundary;

        // Constructors
        public BoundaryState() { }
    }
}
