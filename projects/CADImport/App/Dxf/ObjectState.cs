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

        internal override bool IsTableRecord
        {
            get { return true; }
        }

        /// <summary>
        /// An IMAGEDEF object: file name 1, size in pixels 10/20. The file is looked for beside
        /// the drawing too when the image definition loads.
        /// </summary>
        internal override CADEntity CreateEntity()
        {
            Identifier = Handle;
            return new CADImageDef();
        }

        internal override void Apply(DxfReader r)
        {
            CADImageDef def = Entity as CADImageDef;
            if (def == null)
                return;
            def.FileName = Str(1);
        }
    }
}
