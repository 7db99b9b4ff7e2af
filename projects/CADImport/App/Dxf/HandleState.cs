using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Inherits ShapeState; the handle field starts at zero.
    /// </summary>
    internal class HandleState : ShapeState
    {

        private ulong handle;

        // Constructors
        public HandleState()
        {
        }

        internal override bool IsTableRecord
        {
            get { return true; }
        }

        /// <summary>A BLOCK_RECORD: name 2; its handle ties blocks and layouts together.</summary>
        internal override CADEntity CreateEntity()
        {
            handle = Handle;
            return new CADBlockRecord();
        }

        internal override void Apply(DxfReader r)
        {
            CADBlockRecord rec = Entity as CADBlockRecord;
            if (rec == null)
                return;
            rec.Name = Str(2);
        }
    }
}
