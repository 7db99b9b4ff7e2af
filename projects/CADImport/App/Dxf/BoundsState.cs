using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Inherits ExtentState's Points[1] and Doubles[1] start values.
    /// </summary>
    internal class BoundsState : ExtentState
    {

        // Constructors
        public BoundsState()
        {
        }

        /// <summary>
        /// An ATTDEF: the TEXT values (vertical alignment 74), default value 1, tag 2, prompt 3,
        /// flags 70.
        /// </summary>
        internal override CADEntity CreateEntity()
        {
            return new CADAttdef();
        }

        internal override void Apply(DxfReader r)
        {
            CADAttdef attdef = Entity as CADAttdef;
            if (attdef == null)
                return;
            ApplyText(this, attdef, r, 14);
            attdef.Tag = Str(2);
            attdef.Value = Str(1);
            attdef.Flags = (byte)(Ints[10] & 0xFF);
        }
    }
}
