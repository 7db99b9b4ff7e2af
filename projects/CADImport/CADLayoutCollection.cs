using System;

namespace CADImport
{
    /// <summary>
    /// Provides a serialized array of entities.
    /// </summary>
    [Serializable]
    public class CADLayoutCollection : CADTable
    {
        /// <summary>
        /// Gets or sets the layout at the given index.
        /// </summary>
        /// <returns>The layout at the index, or null if the index is out of range.</returns>
        public CADLayout this[Int32 index]
        {
            get
            {
                // Out-of-range reads return null rather than throwing, and so does an entry that
                // is not a CADLayout.
                if (index >= 0 && index < Entities.Count)
                {
                    return Entities[index] as CADLayout;
                }
                else
                {
                    return null;
                }
            }
            // The setter does no range check, so a bad index throws.
            set
            {
                Entities[index] = value;
            }
        }

        /// <summary>
        /// Override method of the class CADTable, registers new object in the table.
        /// </summary>
        /// <param name="E">A reference to the added object.</param>
        public override bool AddEntity(CADEntity E)
        {
            // Only layouts are accepted; any other entity is ignored and false is returned.
            bool rezult = E is CADLayout;
            if (rezult)
            {
                // When an index exists it is updated before the entity is added to the list.
                if (this.EntityIndex != null)
                {
                    EntityIndex.IndexEntity(E);
                }
                EntityList.Add(E);
            }
            return rezult;
        }
    }
}
