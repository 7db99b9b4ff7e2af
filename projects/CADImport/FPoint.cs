/*
 * A float counterpart of DPoint for points with single-precision coordinates. Its distance and
 * angle helpers take System.Drawing.PointF and reuse DPoint logic, and it converts implicitly to
 * DPoint.
 */
using System;
using System.Xml.Serialization;
namespace CADImport
{
	[Serializable]
    public struct FPoint
	{
		public float X, Y, Z;

		static readonly FPoint emptyPoint;
		static FPoint()
		{
			emptyPoint = new FPoint(0,0,0);
		}

		/// <summary>
		/// Initializes a new FPoint structure with 0 left, top.
		/// </summary>
		public static FPoint Empty
		{
			get
			{
				return emptyPoint;
			}
		}

		/// <summary>
		/// Measures planar distance only, since PointF has no Z.
		/// </summary>
		public static float Distance(System.Drawing.PointF point1, System.Drawing.PointF point2) 
		{		
			return (float)(Math.Sqrt(CADMath.Sqr((point2.X - point1.X)) + CADMath.Sqr((point2.Y - point1.Y))));
		}

		/// <summary>
		/// Delegates with Z = 0, so the same degrees, quadrant rules and 270 fallback apply.
		/// </summary>
		public static float GetAngle(System.Drawing.PointF p, System.Drawing.PointF a)
		{			
			return DPoint.GetAngle(new DPoint(p.X,p.Y,0),new DPoint(a.X,a.Y,0));
		}
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the FPoint structure with the specified coordinates.
        /// </summary>
        public FPoint(float X, float Y, float Z) 
		{		
			this.X = X;
			this.Y = Y;
            this.Z = Z;
		}
        #endregion


		/// <summary>
		/// Indexes other than 0, 1 and 2 read 0 and ignore writes.
		/// </summary>
		public float this[int id] 
		{
			get 
			{
				switch(id)
				{
					case 0:	return X;
					case 1: return Y;
					case 2: return Z;
					default: return 0;
				}
			}
			set
			{
				switch(id)
				{
					case 0: X = value; break;
					case 1: Y = value; break;
					case 2: Z = value; break;
				}
			}
		}

		public override bool Equals(object obj)
		{
			if (((FPoint)obj).X == X && ((FPoint)obj).Y == Y && ((FPoint)obj).Z == Z) return true;
			else return false;
		}
		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}
 
		public static bool operator == (FPoint p1, FPoint p2)
		{
			return p1.Equals(p2);
		}

		public static bool operator != (FPoint p1, FPoint p2)
		{
			return !p1.Equals(p2);
		}

		public void Swap(ref FPoint B)
		{
			FPoint tmp = B;
			B = this;
			this = tmp;
		}

		/// <summary>
		/// Widening each float to double is exact, so no precision is lost.
		/// </summary>
		public static implicit operator DPoint(FPoint value)
		{
			return new DPoint(value.X, value.Y, value.Z);
		}



	}
}
