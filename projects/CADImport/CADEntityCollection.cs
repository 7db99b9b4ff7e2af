using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Provides a serialized array of objects.
    /// </summary>
    [Serializable]
    public class CADEntityCollection : List<CADEntity>, IDisposable
    {
        #region Serialization constructor.
        /// <summary>
        /// Serialization constructor. It restores no items, so a collection built through it starts
        /// empty.
        /// </summary>
        protected CADEntityCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
        }
        #endregion

        #region Constructors.
        /// <summary>
        /// Constructor of the class.
        /// </summary>
        public CADEntityCollection() : base()
        {
        }
        /// <summary>
        /// Constructor of the class.
        /// </summary>
        public CADEntityCollection(IEnumerable<CADEntity> entities) : base(entities)
        {
        }
        /// <summary>
        /// Constructor of the class.
        /// </summary>
        public CADEntityCollection(Int32 capacity) : base(capacity)
        {
        }
        #endregion

        #region Access to elements by handles
        /// <summary>
        /// Private method used to find an index of the entity by handle.
        /// </summary>
        /// <param name="handle">A handle of the entity.</param>
        /// <returns>An index of the entity or -1 if no entity found.</returns>
        private int FindIndexByHandle(UInt64 handle)
        {
            // Linear search, so each handle lookup costs O(n). It returns the first match if
            // handles repeat.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Handle == handle)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns an entity with a given handle.
        /// </summary>
        /// <param name="handle">A handle.</param>
        /// <returns>The requested entity if was founded or else null.</returns>
        public CADEntity this[UInt64 handle]
        {
            get
            {
                int index = FindIndexByHandle(handle);
                // Returns null for an unknown handle instead of throwing.
                if (index > -1)
                {
                    return this[index];
                }
                else
                {
                    return null;
                }
            }
            // An unknown handle is silently ignored. The setter never adds a new entity.
            internal set
            {
                int index = FindIndexByHandle(handle);
                if (index > -1)
                {
                    this[index] = value;
                }
            }
        }
        /// <summary>
        /// Find the index of a given entity in the collection.
        /// </summary>
        /// <param name="ent">An entity.</param>
        /// <returns>-1 if no entity was found or an index of the entity.</returns>
        public int IndexOf(CADEntity ent)
        {
            // Matches by handle, not by reference, so any entity that shares the handle counts as
            // found. A null argument throws.
            return FindIndexByHandle(ent.Handle);
        }
        #endregion

        #region List[...] indexated accessor used instead of List[...] to prevent visibility conflicts
        /// <summary>
        /// Returns an element with the given index in the collection.
        /// </summary>
        /// <returns>A referened entity.</returns>
        public CADEntity this[Int32 index] 
        {
            get
            {
                return (CADEntity) base[index];
            }
            internal set
            {
                base[index] = value;
            }
        }
        #endregion

        #region Removal extension
        /// <summary>
        /// Removes element with a given handle from the collection.
        /// </summary>
        /// <param name="item">A handle of the element which must be removed.</param>
        /// <returns>True if removing finised successfully and false else.</returns>
        public Boolean Remove(UInt64 item)
        {
            // Removes only the first entity that has this handle.
            int index = FindIndexByHandle(item);
            if (index > -1)
            {
                RemoveAt(index);
                return true;
            }
            else
                return false;
        }
        #endregion

        #region Clone method
        /// <summary>
        /// Clone method.
        /// </summary>
        /// <returns>A new instance of the class with the same inner data.</returns>
        public object Clone()
        {
            // Deep copy. Each entity type needs a public parameterless constructor, and copying is
            // then delegated to the entity's Clone.
            CADEntityCollection result = new CADEntityCollection(this.Count);
            for (int i = 0; i < Count; i++)
            {
                CADEntity ent = Activator.CreateInstance(this[i].GetType()) as CADEntity;
                ent.Clone(this[i]);
                result.Add(ent);
            }
            return result;
        }
        #endregion

        #region Sorting by handles
        /// <summary>
        /// Orders the list by ascending handle. List.Sort is not stable, so entities with equal
        /// handles may swap places.
        /// </summary>
        public void SortByHandle()
        {
            Sort(new HandleComparer());
        }

        internal class HandleComparer : IComparer<CADEntity>
        {
            #region IComparer Members

            public int Compare(CADEntity x, CADEntity y)
            {
                // Handles are unsigned, so the comparison is done explicitly rather than by
                // subtraction, which could overflow.
                if (x.Handle < y.Handle)
                {
                    return -1;
                }
                else if (x.Handle == y.Handle)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }

            #endregion
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Disposes every entity, then empties the list. The entities are owned by this collection.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < Count; i++)
            {
                CADConst.DisposeObject(this[i]);
                this[i] = null;
            }
            Clear();
        }
        #endregion
    }
}
