using System;

namespace CADImport
{
	/// <summary>
	/// A point in the plane: the 2D counterpart of DPoint, used by the 2D entities, hatch
	/// boundaries and glyph outlines.
	/// </summary>
	[Serializable]
	public struct CAD2DPoint
	{
		public double X, Y;

		/// <summary>
		/// Gets a CAD2DPoint at the origin.
		/// </summary>
		public static CAD2DPoint Empty
		{
			get
			{
				return new CAD2DPoint();
			}
		}

		public CAD2DPoint(double x, double y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Exact comparison of both coordinates, with no tolerance.
		/// </summary>
		public static bool operator ==(CAD2DPoint a, CAD2DPoint b)
		{
			return (a.X == b.X) && (a.Y == b.Y);
		}

		public static bool operator !=(CAD2DPoint a, CAD2DPoint b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return (obj is CAD2DPoint) && (this == (CAD2DPoint)obj);
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ (Y.GetHashCode() << 1);
		}

		/// <summary>
		/// A 2D point is a 3D point lying in the plane Z = 0, so this widening is lossless.
		/// </summary>
		public static implicit operator DPoint(CAD2DPoint p)
		{
			return new DPoint(p.X, p.Y, 0);
		}

		/// <summary>
		/// Projects onto the XY plane: Z is dropped, so the cast must be written out.
		/// </summary>
		public static explicit operator CAD2DPoint(DPoint p)
		{
			return new CAD2DPoint(p.X, p.Y);
		}

		public override string ToString()
		{
			return string.Format("{0}; {1}", X, Y);
		}
	}
}
