using System;
using System.Collections.Generic;
using System.Collections;

namespace CADImport
{
  /// <summary>
  /// Represents a collection of entites.
  /// </summary>
  [Serializable]
  public class CADEntityCollection : List<CADEntity>, IDisposable
  {
    
    /// <summary>
    /// Serialization constructor that restores no items, so a deserialized collection starts empty.
    /// </summary>
    protected CADEntityCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {

    }

    /// <summary>
    /// Initializes a new instance of EntityCollection.
    /// </summary>
    public CADEntityCollection() : base()
    {

    }

    /// <summary>
    /// Initializes a new instance of EntityCollection.
    /// </summary>
    /// <param name="entities">An System.Collections.Generic.IEnumerable<Entity> object.</param>
    public CADEntityCollection(IEnumerable<CADEntity> entities) : base(entities)
    {

    }

    /// <summary>
    /// Initializes a new instance of EntityCollection.
    /// </summary>
    /// <param name="capacity">An System.Int32, whose values represent the lists at least required capacity.</param>
    public CADEntityCollection(int capacity) : base(capacity)
    {

    }

    /// <summary>
    /// Linear search that returns the first match; with duplicate handles the later entities can
    /// never be found by handle.
    /// </summary>
    private int IndexOfHandle(ulong handle)
    {
      for (int i = 0; i < this.Count; i++)
        if (this[i].Handle == handle) return i;

      return -1;
    }

    
    /// <summary>
    /// Gets or sets the element at the specified handle.
    /// </summary>
    /// <param name="handle">Entity handle.</param>
    /// <returns>The entity with the specified handle, or null if there is none.</returns>
    public CADEntity this[ulong handle]
    {
      get
      {
        int i = IndexOfHandle(handle);
        if (i > -1) return this[i];
        return null;
      }
      // Setting a handle that is not in the list does nothing; it never adds the entity.
      internal set
      {
        int i = IndexOfHandle(handle);
        if (i > -1) this[i] = value;
      }
    }

    /// <summary>
    /// Determines the index of a specific entity in the list.
    /// </summary>
    /// <param name="ent"></param>
    /// <returns></returns>
    public int IndexOf(CADEntity ent)
    {
      // Matches by handle rather than by reference, so a different entity object with the same
      // handle is reported at that index. A null entity throws.
      return IndexOfHandle(ent.Handle);
    }

    /// <summary>
    /// Gets or sets the element at the specified index.
    /// </summary>
    /// <param name="index">Item number.</param>
    /// <returns>The entity at the specified index.</returns>
    public new CADEntity this[int index]
    {
      get { return (CADEntity)base[index]; }
      internal set { base[index] = (CADEntity)value; }
    }
    
    /// <summary>
    /// Removes the first occurrence of a specific item of collection.
    /// </summary>
    /// <param name="item">The handle of the entity to be removed from the collection.</param>
    public bool Remove(ulong item)
    {
      int i = IndexOfHandle(item);
      if (i > -1)
      {
        base.RemoveAt(i);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Creates a new collection that is a copy of the existing collection.
    /// </summary>
    /// <returns>New collection that is a copy of the existing collection.</returns>
    public object Clone()
    {
      CADEntityCollection cRes = new CADEntityCollection(this.Count);
      CADEntity new_ent;

      for (int i = 0; i < this.Count; i++)
      {
        // Each entity type must have a public parameterless constructor; Clone(source) then copies
        // the source's state into the new instance.
        new_ent = System.Activator.CreateInstance(this[i].GetType()) as CADEntity;
        new_ent.Clone(this[i]);
        cRes.Add(new_ent);
      }

      return cRes;
    }

    internal class HandleComparer : IComparer<CADEntity>
    {
      public int Compare(CADEntity x, CADEntity y)
      {
        // Compares handles as unsigned values, so the sort order is by numeric handle value. Null
        // entities throw.
        if (x.Handle < y.Handle) return -1;
        if (x.Handle == y.Handle) return 0;
        return 1;
      }
    }

    /// <summary>
    /// Sorts by handles.
    /// </summary>
    public void SortByHandle()
    {
      // List.Sort is not stable, so entities with equal handles may change order.
      this.Sort(new HandleComparer());
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
      for (int i = 0; i < this.Count; i++)
      {
        // Each entity is disposed and its slot cleared before Clear; the entities become unusable
        // for anyone still holding them.
        CADConst.DisposeObject(this[i]);
        this[i] = null;
      }

      this.Clear();
    }
  }
}
