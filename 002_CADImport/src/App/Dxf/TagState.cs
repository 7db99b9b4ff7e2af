using CADImport;



namespace App.Dxf
{
    internal class TagState : EntityState
    {

        internal ulong Tag;
        internal bool IsDefault;

        public TagState()
        {
            // Ints[7] starts at -1 instead of 0.
            Ints[7] = -1;
        }
    }
}
