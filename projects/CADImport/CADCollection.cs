using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using BSplines;

namespace CADImport
{
	/// <summary>
	/// CADCollection is an extension for List
	/// </summary>
	[Serializable()]
	public class CADCollection<T> : List<T>, ICloneable,
	ISerializable, IDisposable
	{
		/// <summary>
		/// Gets an IArrayPoints interface for this collection
		/// </summary>
		/// <returns>IArrayPoints interface</returns>
		internal IArrayPoints GetArrayPoints()
		{
			// Lets point collections be passed to the spline evaluator as an IArrayPoints.
			return ArrayPointsFactory.StdArrayPoints<T>(this);
		}
		/// <summary>Copies the collections enties in to array of T </summary>
		/// <param name="count">count of entities to copy</param>
		/// <returns>An array of T type</returns>
		public T[] ToArray(int count)
		{
			// Throws if count exceeds the number of items; a count of 0 returns an empty array.
			T[] arr = new T[count];
			CopyTo(0, arr, 0, count);
			return arr;
		}
		/// <summary>Constructor</summary>
		public CADCollection()
		{
		}
		/// <summary> This constructor is ti use for serialization</summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected CADCollection(SerializationInfo info, StreamingContext context)
		{
			// Reads the layout written by GetObjectData: a "Count" entry followed by "Item0" to
			// "Item{Count-1}".
			int Count = info.GetInt32("Count"); //The count of items
			for (int i = 0; i < Count; i++) {
				this.Add((T)info.GetValue(string.Format("Item{0}", i), typeof(T)));
			}
		}
		/// <summary>Constructor</summary>
		public CADCollection(int count)
			: base(count)
		{
		}
		/// <summary>Constructor </summary>
		/// <param name="arr"></param>
		public CADCollection(IEnumerable<T> arr)
			: base(arr)
		{
		}
		/// <summary>Creates a copy of this collection, reference items are cloned</summary>
		/// <returns>New collection as object</returns>
		public virtual object Clone()
		{
			// Creates new instance
			CADCollection<T> collection = new CADCollection<T>(this.Count);

			Type t = typeof(T);
			// Value types are copied by assignment, so struct items come out independent of the
			// source.
			if (t.IsValueType) {
				for (int index = 0; index < this.Count; index++)
					collection.Add(this[index]);
			}
			else {
				// Reference types must implement ICloneable or the whole clone fails; a null item
				// throws NullReferenceException.
				if (t.GetInterface("ICloneable") == null)
					throw new Exception("This type does not implements ICloneable interface");

				for (int index = 0; index < this.Count; index++)
					collection.Add((T)((ICloneable)this[index]).Clone());
			}
			return collection;
		}
		/// <summary>Gets the index of last item in this collection.</summary>
		public int Last
		{
			get {
				// Returns 0 for both an empty list and a list of one, so callers must check Count
				// before indexing.
				if (Count == 0) return 0;
				return Count - 1;
			}
		}
		/// <summary>
		/// Implements the ISerializable interface
		/// </summary>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Streaming context</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The key names must match the serialization constructor, or reading the data back
			// fails.
			info.AddValue("Count", this.Count); //The count of items
			for (int i = 0; i < this.Count; i++)
				info.AddValue(string.Format("Item{0}", i), this[i], typeof(T));
		}
		#region IDisposable Members
		/// <summary>
		/// Removes entities from the list, entities must implements
		/// IDisposable interface
		/// </summary>
		public void Dispose()
		{
			// Items are disposed only when T implements IDisposable; the list is always cleared
			// afterwards.
			if (typeof(IDisposable).IsAssignableFrom(typeof(T))) {
				for (int i = 0; i < this.Count; i++)
					CADConst.DisposeObject((IDisposable)this[i]);
			}
			Clear();
		}

		#endregion
	}
}
