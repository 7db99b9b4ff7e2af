using CADImport;



namespace App.Dxf
{
    internal class AttributeState : BoundedState
    {

        private int flags;
        private ulong handle;

        // Constructors
        public AttributeState()
        {
            // Also inherits BoundedState, so IsHidden and IsLocked start as false.
            Ints[11] = 1;
        }
    }
}
