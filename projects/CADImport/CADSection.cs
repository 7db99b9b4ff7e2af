/*
 * A table of entities that drops layouts and sort-entity tables without storing them and leaves
 * handles unchanged.
 */
#region Using directives

using System;
using System.Windows.Forms;

#endregion

namespace CADImport
{
    [Serializable]
    public class CADSection : CADTable
    {

        public override bool AddEntity(CADEntity E)
        {
            bool Added = true;

            // These two types are not stored, yet the call still reports them as added.
            if (E is CADLayout || E is CADSortEntsTable) return Added;
            Added = base.AddEntity(E);
            return Added;
        }

        protected override void ChangeHandle(CADConverter conv)
        {
            // do nothing at this moment.
        }
    }
}
