using CADImport;



namespace App.Dxf
{
    internal class ObjectState : WipeoutState
    {

        /// <summary>
        /// Starts at zero in every instance.
        /// </summary>
        protected ulong Identifier;

        // Constructors
        public ObjectState()
        {
        }
    }
}
