using System;

namespace CADImport
{
	/// <summary>
	/// Growable array for the painters' point and index buffers. Unlike List it hands out its
	/// storage as a plain array (GetBuffer), which the drawing calls take directly.
	/// </summary>
	public class DynamicArray<T>
	{
		private const int DefaultCapacity = 16;
		private T[] items;
		private int length;

		public DynamicArray()
			: this(DefaultCapacity)
		{
		}

		/// <summary>
		/// The capacity is only a size hint; the array grows past it as items are added.
		/// </summary>
		public DynamicArray(int capacity)
		{
			items = new T[Math.Max(capacity, 0)];
		}

		/// <summary>
		/// Gets or sets the number of items (not the capacity). Growing it adds default items
		/// that the caller then fills through the indexer; shrinking drops the items at the end.
		/// </summary>
		public int Length
		{
			get
			{
				return length;
			}
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException("value");
				if (value < length)
					Array.Clear(items, value, length - value);
				else
					EnsureCapacity(value);
				length = value;
			}
		}

		/// <summary>
		/// Same as Length.
		/// </summary>
		public int Count
		{
			get
			{
				return length;
			}
		}

		/// <summary>
		/// Gets the last item added; throws when the array is empty.
		/// </summary>
		public T Last
		{
			get
			{
				if (length == 0)
					throw new InvalidOperationException("The array is empty.");
				return items[length - 1];
			}
		}

		/// <summary>
		/// Only indexes below Length are valid.
		/// </summary>
		public T this[int index]
		{
			get
			{
				if ((uint)index >= (uint)length)
					throw new ArgumentOutOfRangeException("index");
				return items[index];
			}
			set
			{
				if ((uint)index >= (uint)length)
					throw new ArgumentOutOfRangeException("index");
				items[index] = value;
			}
		}

		private void EnsureCapacity(int min)
		{
			if (items.Length >= min)
				return;
			int newCapacity = items.Length == 0 ? DefaultCapacity : items.Length * 2;
			if (newCapacity < min)
				newCapacity = min;
			Array.Resize(ref items, newCapacity);
		}

		public void Add(T item)
		{
			EnsureCapacity(length + 1);
			items[length++] = item;
		}

		public void AddRange(T[] range)
		{
			if (range == null || range.Length == 0)
				return;
			EnsureCapacity(length + range.Length);
			Array.Copy(range, 0, items, length, range.Length);
			length += range.Length;
		}

		/// <summary>
		/// Empties the array but keeps the storage for reuse.
		/// </summary>
		public void Clear()
		{
			Array.Clear(items, 0, length);
			length = 0;
		}

		/// <summary>
		/// Returns the storage trimmed to exactly Length items, so callers can pass it on as a
		/// whole array. The array is shared with this object until the next Add reallocates it.
		/// </summary>
		public T[] GetBuffer()
		{
			if (items.Length != length)
				Array.Resize(ref items, length);
			return items;
		}
	}
}
