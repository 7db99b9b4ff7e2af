using System;
using System.Collections.Generic;
using CADImport;

namespace BSplines
{
    /// <summary>
    /// Maps names to entities in sorted key order. Disposing it also disposes the entities it
    /// holds.
    /// </summary>
    class NamedEntityTable : SortedDictionary<string, CADEntity>, IDisposable
    {
        public NamedEntityTable() : base()
        {

        }

        public NamedEntityTable(IDictionary<string, CADEntity> dictionary)
            : base(dictionary)
        {
        }

        /// <summary>
        /// Indexes the entity under its upper-cased name, the key the lookups by name use; an
        /// entry of the same name is replaced, and an entity without a name is not indexed.
        /// </summary>
        public void AddEntity(CADEntity entity)
        {
            if (entity.EntName != null)
            {
                this[entity.EntName.ToUpper()] = entity;
            }
        }

        /// <summary>
        /// The entity of that name, or null where the table has none.
        /// </summary>
        public new CADEntity this[string name]
        {
            get
            {
                CADEntity entity;
                this.TryGetValue(name, out entity);
                return entity;
            }
            set { base[name] = value; }
        }

        internal void IndexEntity(CADEntity entity)
        {
            this.AddEntity(entity);
        }

        #region IDisposable Members

        public void Dispose()
        {
            SortedDictionary<string, CADEntity>.Enumerator enumerator = this.GetEnumerator();
            while (enumerator.MoveNext())
            {
                KeyValuePair<string, CADEntity> pair = enumerator.Current;
                // Null values are skipped; every other entity is disposed before the dictionary is
                // cleared.
                if (pair.Value != null)
                {
                    CADConst.DisposeObject(enumerator.Current.Value);
                }
            }

            this.Clear();
        }

        #endregion
    }
}
