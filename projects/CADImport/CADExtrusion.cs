/*
 * Maps points between world coordinates and the frame that an extrusion normal defines.
 * DoNewAutoCADAxes builds three orthonormal axes from the normal, and DoPreExtrusion projects a
 * point onto them. DoExtrusion pushes the unit vectors through DoPreExtrusion to get the
 * transposed axes, so it maps a point back to world coordinates. MatFromExtr and
 * GetViewTwistMatrix pack the same axes into matrices, each with a rotation about the normal.
 */
using System;
namespace CADImport
{
	public class CADExtrusion
	{
		
		public CADExtrusion()
		{
		}
		
		/// <summary>
		/// A zero vector makes r infinite, so every component becomes NaN.
		/// </summary>
		public static DPoint Unitize(DPoint P)
		{
			double r;

			r = 1/Math.Sqrt(P.X*P.X + P.Y*P.Y + P.Z*P.Z);
			return new DPoint(P.X*r, P.Y*r, P.Z*r);
		}

		/// <summary>
		/// Each output coordinate is P's dot product with one axis. For N = (0,0,-1) the axes are
		/// (-1,0,0), (0,1,0) and (0,0,-1), so (1,2,3) becomes (-1,2,-3).
		/// </summary>
		public static void DoPreExtrusion(ref DPoint P, DPoint N)
		{
			DPoint ROut = new DPoint(0,0,0);
			DPoint UX, UY, UZ;

			UX = DPoint.Empty; UY = DPoint.Empty; UZ = DPoint.Empty;
			DoNewAutoCADAxes(N, ref UX, ref UY, ref UZ);
			ROut.X = P.X*UX.X + P.Y*UX.Y + P.Z*UX.Z;
			ROut.Y = P.X*UY.X + P.Y*UY.Y + P.Z*UY.Z;
			ROut.Z = P.X*UZ.X + P.Y*UZ.Y + P.Z*UZ.Z;
			P = ROut;
		}
		
		public static void DoNewAutoCADAxes(DPoint V, ref DPoint UX, ref DPoint UY, ref DPoint UZ)
		{
			/* If extrusion is less than 1/64 in both the X and Y direction, UX is formed by

					UX = (0,1,0) x N	(x is the cross product)

					otherwise UX is formed by

					UX = (0,0,1) x N

					UY = N x UX

					UZ = N.*/

			if ((Math.Abs(V.X) < 1.0/64.0) && (Math.Abs(V.Y) < 1.0/64.0))
			{
				// When V lies close to Z, a cross product with the (0,0,1) helper would be almost
				// zero, so (0,1,0) is used instead.
				UX = Unitize(Vector(new DPoint(0,1,0), V));
			}
			else
			{
				UX = Unitize(Vector(new DPoint(0,0,1), V));
			}
			UY = Unitize(Vector(V, UX));
			UZ = Unitize(V);
		}

		/// <summary>
		/// For orthonormal axes the transpose is the inverse. With N = (0,0,-1), the point
		/// (-1,2,-3) returns to (1,2,3).
		/// </summary>
		public static void DoExtrusion(ref DPoint P, DPoint N)
		{
			DPoint ROut = new DPoint(0,0,0);
			DPoint UX, UY, UZ;

			UX = new DPoint(1,0,0);
			DoPreExtrusion(ref UX, N);
			UY = new DPoint(0,1,0);
			DoPreExtrusion(ref UY, N);
			UZ = new DPoint(0,0,1);
			DoPreExtrusion(ref UZ, N);

			UX = Unitize(UX);
			UY = Unitize(UY);
			UZ = Unitize(UZ);

			ROut.X = P.X*UX.X + P.Y*UX.Y + P.Z*UX.Z;
			ROut.Y = P.X*UY.X + P.Y*UY.Y + P.Z*UY.Z;
			ROut.Z = P.X*UZ.X + P.Y*UZ.Y + P.Z*UZ.Z;
			P = ROut;
		}

		public static DPoint Vector(DPoint P1, DPoint P2)
		{
			return new DPoint(
				P1.Y*P2.Z - P1.Z*P2.Y,
				P1.Z*P2.X - P1.X*P2.Z,
				P1.X * P2.Y - P1.Y*P2.X);
		}

		private static void SetColumn(int column, DPoint value, ref CADMatrix matrix)
		{
			matrix.data[column] = value.X;
			matrix.data[4+column] = value.Y;
			matrix.data[8+column] = value.Z;
			matrix.data[12+column] = 0;
		}

		/// <summary>
		/// Temp2 holds the axes as rows, so a row vector times it maps object coordinates to world.
		/// MatXMat applies the Z rotation Temp1 first, so Angle = 90 turns (1,0,0) into (0,1,0)
		/// before the axes act.
		/// </summary>
		public static CADMatrix MatFromExtr(DPoint P, float Angle)	// Rotation angle in degrees
		{
			CADMatrix Temp1, Temp2;
			DPoint AZ;
			DPoint VX, VY, VZ;
			double a, Cos, Sin;

			Temp2 = new CADMatrix();
			AZ = CADExtrusion.Unitize(P);
			VX = new DPoint(1,0,0);
			VY = new DPoint(0,1,0);
			VZ = new DPoint(0,0,1);
			
			CADExtrusion.DoPreExtrusion(ref VX, AZ);
			CADExtrusion.DoPreExtrusion(ref VY, AZ);
			CADExtrusion.DoPreExtrusion(ref VZ, AZ);

			CADExtrusion.SetColumn(0,VX,ref Temp2);
			CADExtrusion.SetColumn(1,VY,ref Temp2);
			CADExtrusion.SetColumn(2,VZ,ref Temp2);

			Temp1 = new CADMatrix();
			// The rotation entries below are cut to float, so they carry single precision only.
			a = Angle * Math.PI / 180;
			Cos = Math.Cos(a);
			Sin = Math.Sin(a);
			Temp1[0,0] = (float)Cos;
			Temp1[0,1] = (float)Sin;
			Temp1[1,0] = -(float)Sin;
			Temp1[1,1] = (float)Cos;
			Temp1[2,2] = 1;
			Temp1[3,3] = 1;
			Temp2 = CADMatrix.MatXMat(Temp1,Temp2);
			return Temp2;
		}

		/// <summary>
		/// Rotates APoint about AVect through the origin by AAngle radians, counterclockwise as
		/// seen from the axis tip. With axis (0,0,1) and angle π/2, (1,0,0) goes to about (0,1,0).
		/// Angles below 1e-6 in size and a zero axis return APoint unchanged.
		/// </summary>
		public static DPoint TurnAroundOfVector(DPoint APoint, DPoint AVect, double AAngle)
		{
			double VectX, VectY, VectZ, PointX, PointY, PointZ, SinAngle, CosAngle,
						 OneMinusCos, vLength;
			DPoint Result = APoint;
			if (Math.Abs(AAngle) < 0.000001)
			{
				return Result;
			}
			else
			{
				VectX = AVect.X;
				VectY = AVect.Y;
				VectZ = AVect.Z;
				PointX = APoint.X;
				PointY = APoint.Y;
				PointZ = APoint.Z;
				CosAngle = (float)Math.Cos(AAngle);
				SinAngle = (float)Math.Sin(AAngle);
				// This is the squared length; the branch below takes its root and normalizes any
				// axis that is not exactly unit length.
				vLength = VectX*VectX + VectZ*VectZ + VectY*VectY;
				if (vLength == 0) return Result;
				if (vLength != 1)
				{
					vLength = (float)Math.Sqrt(vLength);
					VectX = VectX/vLength;
					VectY = VectY/vLength;
					VectZ = VectZ/vLength;
				}
				OneMinusCos = 1 - CosAngle;
				Result.X = PointX * (VectX*VectX*OneMinusCos + CosAngle) + PointY * (VectX*VectY*OneMinusCos - VectZ*SinAngle) + PointZ * (VectX*VectZ*OneMinusCos + VectY*SinAngle);
				Result.Y = PointX * (VectX*VectY*OneMinusCos + VectZ*SinAngle) + PointY * (VectY*VectY*OneMinusCos + CosAngle) + PointZ * (VectY*VectZ*OneMinusCos - VectX*SinAngle);
				Result.Z = PointX * (VectX*VectZ*OneMinusCos - VectY*SinAngle) + PointY * (VectY*VectZ*OneMinusCos + VectX*SinAngle) + PointZ * (VectZ*VectZ*OneMinusCos + CosAngle);
				return Result;
			}
		}

		/// <summary>
		/// Unlike MatFromExtr, the axes go into columns here, so a row vector times the matrix
		/// gives its dot products with the view axes. X and Y are first turned about the direction
		/// by minus the twist.
		/// </summary>
		public static CADMatrix GetViewTwistMatrix(DPoint ADirect, float AAngle)
		{
			CADMatrix Temp;
			DPoint NewX, NewY, NewZ;
			NewX = DPoint.Empty; NewY = DPoint.Empty; NewZ = DPoint.Empty;
			Temp = new CADMatrix();
			Temp.IdentityMat();
			DoNewAutoCADAxes(ADirect, ref NewX, ref NewY, ref NewZ);
			NewX = TurnAroundOfVector(NewX, NewZ, -CADMath.Radian(AAngle));
			NewY = TurnAroundOfVector(NewY, NewZ, -CADMath.Radian(AAngle));
			Temp[0,0] = NewX.X;
			Temp[1,0] = NewX.Y;
			Temp[2,0] = NewX.Z;
			Temp[0,1] = NewY.X;
			Temp[1,1] = NewY.Y;
			Temp[2,1] = NewY.Z;
			Temp[0,2] = NewZ.X;
			Temp[1,2] = NewZ.Y;
			Temp[2,2] = NewZ.Z;
			return Temp;
		}

		public static DPoint Reverse(DPoint P)
		{
			return new DPoint(-P.X,-P.Y,-P.Z);
		}
	}

}
