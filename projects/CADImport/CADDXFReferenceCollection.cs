using System;
using System.Collections;
using CADImport.DXF;

namespace CADImport
{
    /// <summary>
    /// Typed list of DXF references built on CollectionBase; every insert or set goes through
    /// OnValidate.
    /// </summary>
    [Serializable ()]
    public class CADDXFReferenceCollection : CollectionBase
    {
        /// <summary>
        /// The getter casts, so it throws on an index that is out of range.
        /// </summary>
        public DXFReference this[int index] 
        {
            get { return ((DXFReference) List[index]); }
            set { List[index] = value; }
        }

        /// <summary>
        /// Adds an item to the <see cref="CADDXFReferenceCollection"/>.
        /// </summary>
        /// <param name="value">The <see cref="DXFReference"/> to add.</param>
        /// <returns>The index at which the new item was added.</returns>
        public int Add(DXFReference value) 
        {
            // Add, Insert and the setter all pass through OnValidate, so null or an object of
            // another type throws an ArgumentException.
            return List.Add(value);
        }

        /// <summary>
        /// Returns the index of a <see cref="DXFReference"/> in 
        /// the <see cref="CADDXFReferenceCollection"/>.
        /// </summary>
        /// <param name="value">The <see cref="DXFReference"/> to locate.</param>
        /// <returns>
        /// The index of the <see cref="DXFReference"/> of <paramref name="value"/> in the 
        /// <see cref="CADDXFReferenceCollection"/>, if found; otherwise, -1.
        /// </returns>
        public int IndexOf(DXFReference value) 
        {
            // IndexOf, Remove and Contains rely on the list's equality check. Remove does nothing
            // when the item is absent.
            return List.IndexOf(value);
        }

        /// <summary>
        /// Inserts an item to the <see cref="CADDXFReferenceCollection"/> at the specified index.
        /// </summary>
        /// <param name="index">The index at which <paramref name="value"/> is to be inserted.</param>
        /// <param name="value">The <see cref="DXFReference"/> to insert.</param>
        public void Insert(int index, DXFReference value) 
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// Removes an item from the <see cref="CADDXFReferenceCollection"/>.
        /// </summary>
        /// <param name="value">The <see cref="DXFReference"/> to remove from the <see cref="CADDXFReferenceCollection"/>.</param>
        public void Remove(DXFReference value) 
        {
            List.Remove(value);
        }

        /// <summary>
        /// Determines whether a <see cref="DXFReference"/> is in the <see cref="CADDXFReferenceCollection"/>.
        /// </summary>
        /// <param name="value">The <see cref="DXFReference"/> to locate in the <see cref="CADDXFReferenceCollection"/>.</param>
        /// <returns>
        /// <b>true</b> if the <see cref="DXFReference"/> is found in the <see cref="CADDXFReferenceCollection"/>; otherwise, <b>false</b>.
        /// </returns>
        public bool Contains(DXFReference value) 
        {
            return List.Contains(value);
        }

        /// <summary>
        /// Performs additional custom processes when validating a value.
        /// </summary>
        /// <param name="value">The object to validate.</param>
        /// <exception cref="ArgumentException">value is not a <see cref="DXFReference"/>. </exception>
        protected override void OnValidate(Object value) 
        {
            // This is the single type check for the collection. Null fails it, so null references
            // cannot be stored.
            if (!(value is DXFReference))
                throw new ArgumentException("value must be of type DXFReference.", "value");
        }
    }
}
