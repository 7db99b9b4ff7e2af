using CADImport;



namespace App.Dxf
{
    internal class VertexState : EntityState
    {

        private MVertex vertex;

        /// <summary>
        /// Adds no defaults; the vertex field keeps its default value.
        /// </summary>
        public VertexState()
        {
        }
    }
}
