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
            // Like a TEXT: no second alignment point until group 11 is read, width factor 1.
            Points[1] = new DPoint(-9.382356058112E+13, -9.382356058112E+13, -9.382356058112E+13);
            Ints[11] = 0;
            Doubles[1] = 1;
        }

        /// <summary>
        /// An ATTRIB of an INSERT: the TEXT values (vertical alignment 74), value 1, tag 2, flags 70
        /// (1 invisible), lock 280.
        /// </summary>
        internal override CADEntity CreateEntity()
        {
            return new CADAttrib();
        }

        internal override void Apply(DxfReader r)
        {
            CADAttrib attrib = Entity as CADAttrib;
            if (attrib == null)
                return;
            flags = Ints[10];
            handle = Handle;
            IsHidden = (flags & 1) != 0;
            IsLocked = ExtraInt(280, 0) != 0;
            ExtentState.ApplyText(this, attrib, r, 14);
            attrib.Tag = Str(2);
            attrib.Value = Str(1);
            attrib.Flags = (byte)(flags & 0xFF);
        }
    }
}
