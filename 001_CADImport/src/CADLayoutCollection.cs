using System;
using System.Collections.Generic;
using CADImport.DXF;

namespace CADImport
{
  /// <summary>
  /// Represents a collection of strongly typed CADLayout objects that can be individually accessed by index.
  /// </summary>
  [Serializable]
  public class CADLayoutCollection : System.Collections.CollectionBase, IDisposable
  {
    /// <summary>
    /// Gets or sets the element at the specified index.
    /// </summary>
    public CADLayout this[int index]
    {
      get 
      {
        // Out-of-range indexes return null instead of throwing, unlike the setter, which throws
        // for the same index.
        if (index >= 0 && index < this.List.Count)
          return ((CADLayout)List[index]);
        return null;
      }
      set { List[index] = value; }
    }

    /// <summary>
    /// Adds an CADLayout with the specified value to the CADLayoutCollection.
    /// </summary>
    /// <param name="value">An CADLayout to add to the CADLayoutCollection.</param>
    /// <returns></returns>
    public int Add(CADLayout value)
    {
      return List.Add(value);
    }

    /// <summary>
    /// Searches for the specified CADLayout and returns the index of the first occurrence within the entire CADLayoutCollection.
    /// </summary>
    /// <param name="value">The CADLayout to locate in the CADLayoutCollection.</param>
    /// <returns>
    /// The zero-based index of the first occurrence of value within the entire CADLayoutCollection, if found; otherwise, -1.
    /// </returns>
    public int IndexOf(CADLayout value)
    {
      return List.IndexOf(value);
    }

    /// <summary>
    /// Inserts an element into the CADLayoutCollection at the specified index.
    /// </summary>
    /// <param name="index">The zero-based index at which value should be inserted.</param>
    /// <param name="value">The CADLayout to insert.</param>
    public void Insert(int index, CADLayout value)
    {
      List.Insert(index, value);
    }

    /// <summary>
    /// Removes the first occurrence of a specific CADLayout from the CADLayoutCollection.
    /// </summary>
    /// <param name="value">The CADLayout value to remove from the CADLayoutCollection.</param>
    public void Remove(CADLayout value)
    {
      List.Remove(value);
    }

    /// <summary>
    /// Determines whether the CADLayoutCollection contains a specific value.
    /// </summary>
    /// <param name="value">The CADLayout value to locate in the CADLayoutCollection.</param>
    /// <returns></returns>
    public bool Contains(CADLayout value)
    {
      return List.Contains(value);
    }

    /// <summary>
    /// Performs additional custom processes after validating a value.
    /// </summary>
    /// <param name="value">The object to validate.</param>
    /// <exception cref="System.ArgumentException">Value must be of type CADLayout.</exception>
    protected override void OnValidate(object value)
    {
      // Null items are allowed here, so the indexer and Dispose may meet null entries.
      if (value != null)
        if (!(value is CADLayout)) throw new ArgumentException("value must be of type CADLayout.", "value");
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
      for (int i = 0; i < Count; i++)
      {
        // Items that are not IDisposable are passed as null to DisposeObject.
        CADConst.DisposeObject(List[i] as IDisposable);
        List[i] = null;
      }

      this.Clear();
    }
  }
}
