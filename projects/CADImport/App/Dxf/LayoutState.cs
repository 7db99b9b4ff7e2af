using CADImport;
using System;
using System.Collections;



namespace App.Dxf
{
    internal class LayoutState : EntityState
    {

        internal CADImport.CADConverter Converter;


        /// <summary>
        /// TableNameList holds the same names in the same order.
        /// </summary>
        internal static readonly string[] TableNames = new string[] {"TABLES",
			"BLOCKS",
			"ENTITIES",
			"LTYPE",
			"LAYER",
			"STYLE",
			"DIMSTYLE",
			"BLOCK_RECORD",
			"VPORT"};
        internal static readonly ArrayList TableNameList = new ArrayList(TableNames);

        private string sectionName = string.Empty;

        // Constructors
        public LayoutState()
        {
            // Overrides the EntityState default, so layouts start out visible.
            IsVisible = true;
        }

        // Methods
        public override bool AddEntity(EntityState E)
        {
            // Without a converter, the entity goes to this state's own Entity.
            if (Converter == null)
            {
                return base.AddEntity(E);
            }
            // IsInBlock converts to 0 or 1, so block members go to Layouts[1]; Layouts then needs
            // at least two entries.
            return Converter.Layouts[System.Convert.ToInt32(E.IsInBlock)].AddEntity(E.Entity);
        }
    }
}
