using CADImport;



namespace App.Dxf
{
    internal class EntityState
    {

        /// <summary>
        /// The array sizes fix the valid slots: Strings and Points 0–9, Doubles and Ints 0–19.
        /// Writing a higher index throws.
        /// </summary>
        internal string[] Strings = new string[] { "",
			"", "", "", "", 
			"", "", "", 
			"", ""};

        // Fields
        internal CADEntity Entity;

        internal DPoint[] Points = new DPoint[10];
        internal double[] Doubles = new double[20];
        internal int[] Ints = new int[20];
        internal DPoint Position;
        internal double Elevation;
        internal float LineWeight;
        internal double Transparency;
        internal bool IsVisible;
        internal bool IsInBlock;
        internal System.Drawing.Color EntityColor;

        // Constructors
        public EntityState()
        {
            Doubles[8] = 1;
            Position.Z = 1;
            Ints[2] = 256;
            Transparency = -1;
            this.EntityColor = System.Drawing.Color.Empty;
        }

        // Methods
        public virtual bool AddEntity(EntityState E)
        {
            // Returns false without calling anything when Entity is null.
            return ((this.Entity != null) && this.Entity.AddEntity(E.Entity));
        }
    }
}
