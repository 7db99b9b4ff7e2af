/*
 * Stores one undo/redo step: an Operation value and the entities it affects. EntityCollection
 * creates the collection on its first read. Entity only reads or replaces the first item of an
 * existing collection and does nothing when it is empty.
 */
namespace CADImport.Professional
{
    using CADImport.FaceModule;
    using System.Windows.Forms;

    using MarkerSessions;
    using Snapping;

    /// <summary>
    /// undo/redo class
    /// </summary>
    public class RedoClass
    {
        public Operation operation;
        public CADEntityCollection entityCollection;

        public CADEntityCollection EntityCollection
        {
            get
            {
                if (entityCollection == null)
                    entityCollection = new CADEntityCollection();
                return entityCollection;
            }
            set
            {
                entityCollection = value;
            }
        }
        
        public CADEntity Entity
        {
            get
            {
                if (entityCollection != null && entityCollection.Count != 0)
                    return entityCollection[0];
                else return null;
            }
            set
            {
                if (entityCollection != null && entityCollection.Count != 0)
                    entityCollection[0] = value;
            }
        }

        public void AddEntityToCollect(CADEntity ent)
        {
            // Reading EntityCollection creates the collection when needed, so the field used by
            // Add is never null. An entity with the same handle is removed first, so entities
            // added through this method keep unique handles, and the newest goes to the end.
            if (EntityCollection[ent.Handle] != null)
                EntityCollection.Remove(ent.Handle);
            entityCollection.Add(ent);
        }
    }
}
