/*
 * A value type for 3D points and vectors in doubles. It offers static helpers for distance,
 * midpoint, reflection, planar rotation and polar angle, along with arithmetic operators and
 * transformation by a CADMatrix. The rotation and angle helpers work in the XY plane and keep Z.
 * Rotate takes angles in the degree unit that GetAngle returns. Equality compares coordinates
 * exactly, with no tolerance.
 */
using System;
using System.Xml.Serialization;


namespace CADImport
{
	[Serializable]
    public struct DPoint
	{
		public double X, Y, Z;

		[NonSerialized]
		static readonly DPoint emptyPoint;
		[NonSerialized]
		static readonly DPoint singlePoint;
		static DPoint()
		{
			emptyPoint = new DPoint(0,0,0);
			singlePoint = new DPoint(1,1,1);
		}

		/// <summary>
		/// Initializes a new DPoint structure with 0 left, top.
		/// </summary>
		public static DPoint Empty
		{
			get
			{
				return emptyPoint;
			}
		}

		/// <summary>
		/// Gets a DPoint structure with all coordinates equal to 1.
		/// </summary>
		public static DPoint One
		{
			get
			{
				return singlePoint;
			}
		}
		public static double Distance(DPoint point1, DPoint point2) 
		{		
			return Math.Sqrt(CADMath.Sqr((point2.X - point1.X)) + CADMath.Sqr((point2.Y - point1.Y)) + CADMath.Sqr((point2.Z - point1.Z)));
		}

		/// <summary>
		/// Returns false only for exactly (0,0,1); any other normal, even (0,0,0.9999999), counts
		/// as extruded.
		/// </summary>
		public static bool Extruded(DPoint P)
		{
			return (P.X != 0) || (P.Y != 0) || (P.Z != 1);
		}

		public static DPoint Middle(DPoint p1, DPoint p2)
		{
			DPoint ret = new DPoint();
			ret.X = (p1.X + p2.X)/2;
			ret.Y = (p1.Y + p2.Y)/2;
			ret.Z = (p1.Z + p2.Z)/2;
			return ret;
		}

		/// <summary>
		/// Reflects p through pb on one axis (mode 0, 1 or 2) or on all three (mode 3 or more). For
		/// p = (1,2,3) and pb = (4,0,0), mode 0 gives (7,2,3) and mode 3 gives (7,-2,-3).
		/// </summary>
		public static DPoint Minor(DPoint p, DPoint pb, byte mode)
		{
			DPoint pe = DPoint.Empty;

			if(mode < 3)
			{
				pe = p;
				pe[mode] = pb[mode]*2-pe[mode];
			}
			else
			{
				pe.X = pb.X*2-p.X;
				pe.Y = pb.Y*2-p.Y;
				pe.Z = pb.Z*2-p.Z;
			}

			return pe;
		}

		public DPoint Rotate(double angle)
		{
			return Rotate(this, angle);
		}
		/// <summary>
		/// Turns p about the Z axis through the origin, counterclockwise for positive angles, and
		/// keeps Z.
		/// </summary>
		public static DPoint Rotate(DPoint p, double angle)
		{
			angle = CADMath.Radian(angle);
			double sin,cos;
			DPoint ret = Empty;
			sin = Math.Sin(angle);
			cos = Math.Cos(angle);
			ret.X = (cos*p.X)-(sin*p.Y);
			ret.Y = (sin*p.X)+(cos*p.Y);
			ret.Z = p.Z;
			return ret;
		}
		
		/// <summary>
		/// The radius is the 3D distance to center, so a Z gap between the points lengthens it.
		/// With abs false, the angle is added to p's current direction from center.
		/// </summary>
		public static DPoint Rotate(DPoint p, DPoint center, bool abs, double angle)
		{
			double sin,cos;
			double new_rad = Distance(p,center);
			DPoint ret = DPoint.Empty;
			if(abs)
				angle = CADMath.Radian(angle);
			else
				angle = CADMath.Radian(angle + GetAngle(center, p));
			sin = Math.Sin(angle);
			cos = Math.Cos(angle);
			ret.X = center.X + new_rad*cos;
			ret.Y = center.Y + new_rad*sin;
			ret.Z = p.Z;
			return ret;
		}

		public DPoint Offset(DPoint offset, bool add)
		{
			return Offset(this, offset, add);
		}
		public static DPoint Offset(DPoint pt, DPoint offset, bool add)
		{
			if(add)	return new DPoint(pt.X+offset.X, pt.Y+offset.Y, pt.Z+offset.Z);
			else return new DPoint(pt.X-offset.X, pt.Y-offset.Y, pt.Z-offset.Z);
		}

		/// <summary>
		/// Returns the direction from p to a in degrees, from 0 up to under 360, counterclockwise
		/// from +X, using only X and Y. Each quadrant is built from acos of |dx|/r: p = (0,0) and a
		/// = (-1,-1) give 180 + 45 = 225. A point straight down and two identical points both fall
		/// through to 270.
		/// </summary>
		public static float GetAngle(DPoint p, DPoint a)
		{
			double r = Math.Sqrt(Math.Pow((a.X-p.X),2)+Math.Pow((a.Y-p.Y),2));
			double i;
			
			if(a.X > p.X && a.Y > p.Y)
			{
				i = a.X-p.X;
				return (float)(Math.Acos(i/r)*180/Math.PI);
			}
			else if(a.X < p.X && a.Y > p.Y)
			{
				i = p.X-a.X;
				return (float)(180-Math.Acos(i/r)*180/Math.PI);
			}
			else if(a.X < p.X && a.Y < p.Y)
			{
				i = p.X-a.X;
				return (float)(180+Math.Acos(i/r)*180/Math.PI);
			}
			else if(a.X > p.X && a.Y < p.Y)
			{
				i = a.X-p.X;
				return (float)(360-Math.Acos(i/r)*180/Math.PI);
			}
			else if(a.Y == p.Y && a.X > p.X)
			{
				return 0;
			}
			else if(a.Y > p.Y && a.X == p.X)
			{
				return 90;
			}
			else if(a.Y == p.Y && a.X < p.X)
			{
				return 180;
			}
			else return 270;
		}

		public DPoint(DPoint p)
		{
			X = p.X;
			Y = p.Y;
			Z = p.Z;
		}

        public DPoint(CAD2DPoint p)
        {
            X = p.X;
            Y = p.Y;
            Z = 0;
        }

        /// <summary>
		/// Construct DPoint structure from specified parametres
		/// </summary>
        public DPoint(double x, double y, double z) 
		{		
			X = x;
			Y = y;
			Z = z;
		}

		/// <summary>
		/// Indexes 0, 1 and 2 map to X, Y and Z; any other index reads 0, and writes to it are
		/// ignored.
		/// </summary>
		public double this[int id] 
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

		/// <summary>
		/// Compares all three coordinates exactly. obj must be a boxed DPoint, because the cast
		/// throws for anything else, null included.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (((DPoint)obj).X == X && ((DPoint)obj).Y == Y && ((DPoint)obj).Z == Z) return true;
			else return false;
		}
		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		public static DPoint operator * (DPoint p1, double val)
		{
			return new DPoint(p1.X*val, p1.Y*val, p1.Z*val);
		}

		public static DPoint operator * (double val, DPoint p1)
		{
			return new DPoint(p1.X*val, p1.Y*val, p1.Z*val);
		}
		

		public static bool operator == (DPoint p1, DPoint p2)
		{
			return p1.Equals(p2);
		}

		public static DPoint operator + (DPoint p1, DPoint p2)
		{
			DPoint ret = new DPoint();
			ret.X = p1.X + p2.X;
			ret.Y = p1.Y + p2.Y;
			ret.Z = p1.Z + p2.Z;
			return ret;
		}
		public static DPoint operator - (DPoint p1, DPoint p2)
		{
			DPoint ret = new DPoint();
			ret.X = p1.X - p2.X;
			ret.Y = p1.Y - p2.Y;
			ret.Z = p1.Z - p2.Z;
			return ret;
		}

		public static bool operator != (DPoint p1, DPoint p2)
		{
			return !p1.Equals(p2);
		}

		public void Swap(ref DPoint B)
		{
			DPoint tmp = B;
			B = this;
			this = tmp;
		}

		/// <summary>
		/// Reads the keys x, y and z that GetObjectData writes, so the two must use the same names.
		/// </summary>
		public DPoint(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			X = info.GetDouble("x");
			Y = info.GetDouble("y");
			Z = info.GetDouble("z");			
		}

		/// <summary>
		/// Gets point normalise to 1.
		/// </summary>
		public void Normalize()
		{
			// A zero-length point gives an infinite scale and NaN coordinates.
			double scale = 1.0d / this.Length;
			X *= scale;
			Y *= scale;
			Z *= scale;
		}

		/// <summary>
		/// Gets point scaled by x, y, z.
		/// </summary>
		public void Scale(double sx, double sy, double sz)
		{
			X *= sx;
			Y *= sy;
			Z *= sz;
		}
		/// <summary>
		/// Gets point scaled by scale.
		/// </summary>
		public void Scale(DPoint scale)
		{
			X *= scale.X;
			Y *= scale.Y;
			Z *= scale.Z;
		}

		public double Length
		{
			get 
			{
				return(Math.Sqrt(X * X + Y * Y + Z * Z));
			}
		}

		/// <summary>
		/// Uses the same formula as CADExtrusion.Vector; the ref overload fills result through an
		/// out parameter.
		/// </summary>
		public static DPoint Cross(DPoint left, DPoint right)
		{
			return new DPoint(left.Y * right.Z - left.Z * right.Y, left.Z * right.X - left.X * right.Z, left.X * right.Y - left.Y * right.X);
		}
		
		public static void Cross(ref DPoint left, ref DPoint right, out DPoint result)
		{	    		
			result.X = left.Y * right.Z - left.Z * right.Y;
			result.Y = left.Z * right.X - left.X * right.Z;
			result.Z = left.X * right.Y - left.Y * right.X;
		}
		
		public DPoint Reverse()
		{
			return new DPoint(-X, -Y, -Z);
		}

		/// <summary>
		/// Multiplies the point as a row vector and adds the translation row, as CADMatrix.PtXMat
		/// does, but without its identity shortcut or shared result field. Column 3 is ignored.
		/// </summary>
		public DPoint XMat(CADMatrix m)
		{
			double t = X*m.data[0] + Y*m.data[4+0] + Z*m.data[8+0] + m.data[12+0];
			double f = X*m.data[1] + Y*m.data[4+1] + Z*m.data[8+1] + m.data[12+1];
			double v = X*m.data[2] + Y*m.data[4+2] + Z*m.data[8+2] + m.data[12+2];
			return new DPoint(t, f, v);
		}


		public static DPoint XMat(DPoint p, CADMatrix m)
		{
			double t,f,v;
			t = p.X*m.data[0] + p.Y*m.data[4+0] + p.Z*m.data[8+0] + m.data[12+0];
			f = p.X*m.data[1] + p.Y*m.data[4+1] + p.Z*m.data[8+1] + m.data[12+1];
			v = p.X*m.data[2] + p.Y*m.data[4+2] + p.Z*m.data[8+2] + m.data[12+2];
			 return new DPoint(t, f, v);
		}


		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			info.AddValue("x", X);
			info.AddValue("y", Y);
			info.AddValue("z", Z);
		}
	}
}
