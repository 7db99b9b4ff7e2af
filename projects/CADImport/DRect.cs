using System;
using System.Xml.Serialization;

namespace CADImport
{
	/// <summary>
	/// Y is stored with top above bottom (top &gt;= bottom) for a valid rect; IsBadRect and the
	/// Expand overloads follow that order.
	/// </summary>
	[Serializable]
	public struct DRect
	{
		public double left, top, ZMin, right, bottom, ZMax;

		/// <summary>
		/// ZMin and ZMax under the names z1 and z2 that some callers use.
		/// </summary>
		[XmlIgnore]
		public double z1 { get { return ZMin; } set { ZMin = value; } }
		[XmlIgnore]
		public double z2 { get { return ZMax; } set { ZMax = value; } }


		static readonly DRect emptyRect;
		static readonly DRect badRect;
		static DRect()
		{
			emptyRect = new DRect(0, 0, 0, 0);
			// Every bound is inverted (right < left, top < bottom, ZMax < ZMin), so the first
			// Expand sets each bound to that point. This makes it the starting value for
			// accumulation.
			badRect = new DRect(1e20, -1e20, -1e20, 1e20);
			badRect.ZMin = 1e20;
			badRect.ZMax = -1e20;
		}

		/// <summary>
		/// Initializes a new DRect structure with 0 left, top, right, and bottom.
		/// </summary>
		public static DRect Empty
		{
			get
			{
				return emptyRect;
			}
		}

        public static DRect BadRect
        {
            get
            {
                return badRect;
            }
        }

		/// <summary>
		/// Gets or sets the width of the DRect.
		/// </summary>
		public double Width
		{
			get
			{
				return right - left;
			}
			set
			{
				right = value + left;
			}
		}
		/// <summary>
		/// Gets or sets the height of the DRect.
		/// </summary>
		public double Height
		{
			get
			{
				// Abs is applied because rects here may hold top above or below bottom.
				return Math.Abs(bottom - top);
			}
			set
			{
				// A negative value is ignored and leaves bottom unchanged.
				if (value >= 0) bottom = top - value;
			}
		}

		/// <summary>
		/// Gets the center of the DRect.
		/// </summary>
		public DPoint Center
		{
			get
			{
				return new DPoint() { X = 0.5 * (right + left), Y = 0.5 * (top + bottom), Z = 0.5 * (ZMin + ZMax) };
			}
		}
		/// <summary>
		/// Gets or sets the coordinates of the top-left corner of the DRect.
		/// </summary>
		public DPoint TopLeft
		{
			get
			{
				return new DPoint(left, top, ZMin);
			}

			set
			{
				left = value.X; top = value.Y; ZMin = value.Z;
			}

		}
		/// <summary>
		/// Gets or sets the coordinates of the bottom-right corner of the DRect.
		/// </summary>
		public DPoint BottomRight
		{
			get
			{
				return new DPoint(right, bottom, ZMax);
			}

			set
			{
				right = value.X; bottom = value.Y; ZMax = value.Z;
			}

		}

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the DRect class with the specified location and size.
		/// </summary>
		public DRect(double x1, double x2, double x3, double x4)
		{
			left = x1;
			top = x2;
			right = x3;
			bottom = x4;
			ZMin = 0;
			ZMax = 0;
		}
		/// <summary>
		/// Initializes a new instance of the DRect class with the specified location and size.
		/// </summary>
		public DRect(double aLeft, double aTop, double aZ1, double aRight, double aBottom, double aZ2)
		{

			left = aLeft;
			top = aTop;
			ZMin = aZ1;
			right = aRight;
			bottom = aBottom;
			ZMax = aZ2;
		}
		#endregion

		#region positioning
		/// <summary>
		/// Expands DRect if it is required.
		/// </summary>
		public void Expand(System.Drawing.Point P)
		{
			if (left > P.X) left = P.X;
			if (top < P.Y) top = P.Y;
			if (right < P.X) right = P.X;
			if (bottom > P.Y) bottom = P.Y;
		}

		/// <summary>
		/// Adjusts the location of this rectangle by the specified amount.
		/// </summary>
		public void Offset(double dx, double dy, double dz) 
		{
			left += dx;
			top += dy;
			right += dx;
			bottom += dy;
			ZMin += dz;
			ZMax += dz;
		
		}

		/// <summary>
		/// Enlarges this DRect by the specified amount.
		/// </summary>		
		public void Inflate(double sizeX, double sizeY)
		{
			left -= sizeX;
			right += sizeX;
			top += sizeY;
			bottom -= sizeY;
		}

		/// <summary>
		/// Angle is in degrees about the origin. The four corners are rotated and the rect is
		/// rebuilt as their bounding box, seeded from the rotated top-left corner.
		/// </summary>
		public void Rotate(double angle)
		{
			if (angle == 0) return;
			DPoint TL,TR,BR,BL;
			TL = TopLeft.Rotate(angle);
			TR = BottomRight.Rotate(angle);
			BL = new DPoint(right,top,ZMin);
			BL = BL.Rotate(angle);
			BR = new DPoint(left,bottom,ZMax);
			BR = BR.Rotate(angle);
			TopLeft = TL;
			BottomRight = TL;
			Expand(TR);
			Expand(BL);
			Expand(BR);
		}
		/// <summary>
		/// Only X and Y are shifted to the centre; Z of the rect is left unmoved.
		/// </summary>
		public void RotateAroundPoint(DPoint center, double angle)
		{
			if (angle == 0) return;
			center.Z = 0;
			TopLeft = TopLeft - center;
			BottomRight = BottomRight - center;
			Rotate(angle);
			TopLeft = TopLeft + center;
			BottomRight = BottomRight + center;
		}

		public void Expand(DPoint p)
		{
			if (left > p.X) left = p.X;
			if (top < p.Y) top = p.Y;
			if (ZMin > p.Z) ZMin = p.Z;
			if (right < p.X) right = p.X;
			if (bottom > p.Y) bottom = p.Y;
			if (ZMax < p.Z) ZMax = p.Z;
		}
		public void Expand(System.Drawing.PointF p)
		{
			if (left > p.X) left = p.X;
			if (top < p.Y) top = p.Y;
			if (right < p.X) right = p.X;
			if (bottom > p.Y) bottom = p.Y;
		}

		/// <summary>
		/// Returns -1 when there is no overlap or either rect is inverted, 0 when they overlap, and
		/// 1 when rect fully contains the transformed bounds. Only two corners are transformed, and
		/// the result is then normalized by swapping.
		/// </summary>
		public int Intersect(DRect rect, CADMatrix matrix)
		{
			DRect bounds;
			int ret = -1;
			if (IsBadRect(this) || IsBadRect(rect))
			{
				return ret;
			}
			bounds = this;

			if(matrix != null)
			{
				bounds.TopLeft = matrix.PtXMat(bounds.TopLeft);
				bounds.BottomRight = matrix.PtXMat(bounds.BottomRight);
			}

			if(bounds.left > bounds.right) CADMath.SwapDouble(ref bounds.left, ref bounds.right);
			if(bounds.bottom > bounds.top) CADMath.SwapDouble(ref bounds.top, ref bounds.bottom);

			if(rect.left <= bounds.right && rect.right >= bounds.left && rect.bottom <= bounds.top && rect.top >= bounds.bottom)
			{
				ret = 0;
				if(rect.left <= bounds.left && rect.right >= bounds.right && rect.bottom <= bounds.bottom && rect.top >= bounds.top)
				{
					ret = 1;
				}

			}
			return ret;
		}
		public int Intersect(DRect rect)
		{
			return Intersect(rect, null);
		}

		/// <summary>
		/// Restores left &lt;= right and top &gt;= bottom.
		/// </summary>
		public void Norm()
		{
			if(left > right) CADMath.SwapDouble(ref left, ref right);
			if(bottom > top) CADMath.SwapDouble(ref bottom, ref top);
		}

		public void Union(DRect src)
		{
			if(IsBadRect(src)) return;
			Expand(new DPoint(src.left, src.top, src.ZMin));
			Expand(new DPoint(src.right, src.bottom, src.ZMax));
		}

		public bool IsBadRect()
		{
			return IsBadRect(this);
		}
		
		/// <summary>
		/// Checks whether rect has inverted bounds. True = it is not a correct rect.
		/// </summary>	
		public static bool IsBadRect(DRect rect)
		{
			if(rect.right < rect.left || rect.top < rect.bottom || rect.ZMax < rect.ZMin)
			{
				return true;
			}

			return false;
		}

		public static DRect UnitRect()
		{
			DRect ret = new DRect(0,1,1,0);
			ret.ZMin = 0;
			ret.ZMax = 0;
			return ret;
		}

		private void ExpandByTransformed(ref DRect rect, double x, double y, double z, CADMatrix matrix)
		{
			rect.Expand(matrix.PtXMat(new DPoint(x,y,z)));
		}
		/// <summary>
		/// Transforms all eight corners and takes their bounding box, so rotated rects stay fully
		/// enclosed. Starting from BadRect means the first corner sets every bound.
		/// </summary>
		public void TransRectCorners(CADMatrix matrix)
		{
			DRect outrect = BadRect;
			
			ExpandByTransformed(ref outrect, left, top, ZMin, matrix);
			ExpandByTransformed(ref outrect, left, top, ZMax, matrix);
			ExpandByTransformed(ref outrect, left, bottom, ZMin, matrix);
			ExpandByTransformed(ref outrect, left, bottom, ZMax, matrix);
			ExpandByTransformed(ref outrect, right, top, ZMin, matrix);
			ExpandByTransformed(ref outrect, right, top, ZMax, matrix);
			ExpandByTransformed(ref outrect, right, bottom, ZMin, matrix);
			ExpandByTransformed(ref outrect, right, bottom, ZMax, matrix);
			this = outrect;
		}

		public override bool Equals(object obj)
		{
			if (((DRect)obj).left == left &&
				((DRect)obj).top == top &&
				((DRect)obj).right == right &&
				((DRect)obj).bottom == bottom &&
				((DRect)obj).ZMin == ZMin &&
				((DRect)obj).ZMax == ZMax)
				return true;
			else
				return false;

		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		public static bool operator == (DRect p1, DRect p2)
		{
			return p1.Equals(p2);
		}
		public static bool operator == (System.Drawing.Rectangle p1, DRect p2)
		{
			return ((DRect)p1).Equals(p2);
		}
		public static bool operator == (DRect p1, System.Drawing.Rectangle p2)
		{
			return p1.Equals((DRect)p2);
		}

		/// <summary>
		/// Z bounds are not summed and stay 0 in the result.
		/// </summary>
		public static DRect operator + (DRect p1, DRect p2)
		{
			DRect ret = new DRect();
			ret.left = p1.left + p2.left;
			ret.right = p1.right + p2.right;
			ret.top = p1.top + p2.top;
			ret.bottom = p1.bottom + p2.bottom;
			return ret;
		}


		public static bool operator != (DRect p1, DRect p2)
		{
			return !p1.Equals(p2);
		}
		public static bool operator != (System.Drawing.Rectangle p1, DRect p2)
		{
			return !((DRect)p1).Equals(p2);
		}
		public static bool operator != (DRect p1, System.Drawing.Rectangle p2)
		{
			return !p1.Equals((DRect)p2);
		}


		/// <summary>
		/// RectangleF keeps Y growing downward, so top here receives the smaller Y. Such a rect
		/// reads as bad under IsBadRect unless its height is zero.
		/// </summary>
		public static implicit operator DRect(System.Drawing.RectangleF r)
		{
			return new DRect((double)r.X, (double)r.Y, 0, (double)r.Right, (double)r.Bottom, 0);
		}

		public static implicit operator System.Drawing.Rectangle(DRect r)
		{
			// Values are truncated toward zero by the int casts.
			return new System.Drawing.Rectangle((int)r.left, (int)r.top, (int)r.Width, (int)r.Height);
		}
		public static implicit operator System.Drawing.RectangleF(DRect r)
		{
			return new System.Drawing.RectangleF((float)r.left, (float)r.top, (float)r.Width, (float)r.Height);
		}
		public static implicit operator DRect(System.Drawing.Rectangle r)
		{
			return new DRect((double)r.X, (double)r.Y, 0, (double)r.Right, (double)r.Bottom, 0);
		}

		/// <summary>
		/// Ignores Z, unlike the DPoint overload.
		/// </summary>
		public bool Contains(DRect rect)
		{
			return (left <= rect.left && right >= rect.right)
				&& top >= rect.top && bottom <= rect.bottom;	
		}
		
		public bool Contains(DPoint pt)
		{
			return pt.X >= left && right >= pt.X && top >= pt.Y && pt.Y >= bottom && pt.Z >= ZMin && ZMax >= pt.Z;
		}
		#endregion
	}
}
