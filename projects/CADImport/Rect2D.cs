using System;

namespace CADImport
{
	/// <summary>
	/// A rectangle in the plane, the 2D counterpart of DRect (same field names and the same
	/// left, top, right, bottom order in the constructor).
	/// </summary>
	[Serializable]
	public struct Rect2D
	{
		public double left, top, right, bottom;

		public Rect2D(double aLeft, double aTop, double aRight, double aBottom)
		{
			left = aLeft;
			top = aTop;
			right = aRight;
			bottom = aBottom;
		}

		/// <summary>
		/// Gets or sets the width; setting moves the right edge.
		/// </summary>
		public double Width
		{
			get
			{
				return right - left;
			}
			set
			{
				right = left + value;
			}
		}

		/// <summary>
		/// Gets the height whichever of top and bottom is the greater, as DRect does.
		/// </summary>
		public double Height
		{
			get
			{
				return Math.Abs(bottom - top);
			}
		}
	}
}
