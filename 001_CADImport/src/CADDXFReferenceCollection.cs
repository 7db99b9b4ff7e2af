using System;
using System.Collections.Generic;
using CADImport.DXF;

namespace CADImport
{
  /// <summary>
  /// Represents a collection of strongly typed DXFReference objects that can be individually accessed by index.
  /// </summary>
  [Serializable]
  public class CADDXFReferenceCollection : System.Collections.CollectionBase
  {
    /// <summary>
    /// Gets or sets the element at the specified index.
    /// </summary>
    /// <exception cref="System.ArgumentOutOfRangeException">Index is not a valid index in the CADDXFReferenceCollection. </exception>
    public DXFReference this[int index]
    {
      // Unlike CADLayoutCollection, an out-of-range index throws here.
      get { return ((DXFReference)List[index]); }
      set { List[index] = value; }
    }
    
    /// <summary>
    /// Adds an DXFReference with the specified value to the CADDXFReferenceCollection.
    /// </summary>
    /// <param name="value">An DXFReference to add to the CADDXFReferenceCollection.</param>
    public int Add(DXFReference value)
    {
      return List.Add(value);
    }

    /// <summary>
    /// Searches for the specified DXFReference and returns the index of the first occurrence within the entire CADDXFReferenceCollection.
    /// </summary>
    /// <param name="value">The DXFReference to locate in the CADDXFReferenceCollection.</param>
    /// <returns></returns>
    public int IndexOf(DXFReference value)
    {
      return List.IndexOf(value);
    }

    /// <summary>
    /// Inserts an element into the CADDXFReferenceCollection at the specified index.
    /// </summary>
    /// <param name="index">The zero-based index at which value should be inserted.</param>
    /// <param name="value">The DXFReference to insert.</param>
    public void Insert(int index, DXFReference value)
    {
      List.Insert(index, value);
    }

    /// <summary>
    /// Removes the first occurrence of a specific DXFReference from the CADDXFReferenceCollection.
    /// </summary>
    /// <param name="value">The DXFReference value to remove from the CADDXFReferenceCollection.</param>
    public void Remove(DXFReference value)
    {
      List.Remove(value);
    }

    /// <summary>
    /// Determines whether the CADDXFReferenceCollection contains a specific value.
    /// </summary>
    /// <param name="value">The DXFReference value to locate in the CADDXFReferenceCollection.</param>
    /// <returns></returns>
    public bool Contains(DXFReference value)
    {
      return List.Contains(value);
    }

    /// <summary>
    /// Performs additional custom processes after validating a value.
    /// </summary>
    /// <param name="value">The object to validate.</param>
    /// <exception cref="System.ArgumentException">Value must be of type DXFReference.</exception>
    protected override void OnValidate(object value)
    {
      // A null value fails the type test, so adding or setting null throws ArgumentException.
      if (!(value is DXFReference)) throw new ArgumentException("value must be of type DXFReference.", "value");
    }
  }
}
