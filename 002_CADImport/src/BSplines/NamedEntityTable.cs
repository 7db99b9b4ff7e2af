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
