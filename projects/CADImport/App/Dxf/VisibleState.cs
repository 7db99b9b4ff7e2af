using CADImport;



namespace App.Dxf
{
    internal class VisibleState : EntityState
    {
        public VisibleState()
        {
            // Overrides the EntityState default, where IsVisible starts as false.
            IsVisible = true;
        }

        /// <summary>
        /// A BLOCK: name 2 (3 when 2 is empty), flags 70 (4 external reference), base point 10,
        /// path of an external reference 1; its entities follow up to ENDBLK.
        /// </summary>
        internal override CADEntity CreateEntity()
        {
            return new CADBlock();
        }

        internal override void Apply(DxfReader r)
        {
            CADBlock block = Entity as CADBlock;
            if (block == null)
                return;
            string name = Str(2).Trim();
            if (name == string.Empty)
                name = Str(3).Trim();
            block.Name = name;
            block.Flags = (byte)(Ints[10] & 0xFF);
            block.Offset = Points[0];
            block.XrefPath = Str(1);
        }
    }
}
