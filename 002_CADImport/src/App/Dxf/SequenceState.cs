using CADImport;



namespace App.Dxf
{
    internal class SequenceState : EntityState
    {

        private int count;

        /// <summary>
        /// count starts at zero.
        /// </summary>
        public SequenceState()
        {
        }
    }
}
