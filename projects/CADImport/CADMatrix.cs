/*
 * Holds a 4×4 transform as a row-major array of 16 doubles, indexed row*4 + column, and treats
 * points as row vectors. PtXMat and MatXMat take the translation from entries 12 to 14 and treat
 * column 3 as (0,0,0,1). MatXMat(A, B) applies A first, then B. A new matrix starts as the
 * identity.
 */
using System;

namespace CADImport
{
	[Serializable]
	public class CADMatrix
	{
		public static readonly CADMatrix Identity;
		
		static CADMatrix()
		{
			Identity = CADMatrix.StdMat(DPoint.One, DPoint.Empty);
		}


		private DPoint resultPoint = DPoint.Empty;
		public double[] data = new double[16];

		public CADMatrix()
		{
			IdentityMat();
		}

		public double[] Data
		{
			get
			{
				return data;
			}

			set
			{
				data = value;
			}
		}
			
		/// <summary>
		/// Returns true when any diagonal entry is 0, such as a scale with S.Z = 0; the other
		/// entries are not read.
		/// </summary>
		public bool IsZero()
		{
			if(data[0] == 0 || data[5] == 0 || data[10] == 0 || data[15] == 0)
			{
				return true;
			}
			return false;
		}

		public object Clone()
		{
			CADMatrix c = new CADMatrix();
			c.data = (double[])this.data.Clone();
			return c;
		}
      
		public void IdentityMat()
		{
			data[0] = 1;
			data[5] = 1;
			data[10] = 1;
			data[15] = 1;
		}

		/// <summary>
		/// For example, if A translates by (1,0,0) and B scales by 2, dest[12] = 1*2 + 0 = 2, so
		/// the origin lands at (2,0,0).
		/// </summary>
		public static CADMatrix MatXMat(CADMatrix A, CADMatrix B)
		{
			CADMatrix Result = new CADMatrix();
			double[] dest = Result.data;
			double[] mA = A.data;
			double[] mB = B.data;

			dest[0] = mA[0]*mB[0] + mA[1]*mB[4] + mA[2]*mB[8];
			dest[1] = mA[0]*mB[1] + mA[1]*mB[5] + mA[2]*mB[9];
			dest[2] = mA[0]*mB[2] + mA[1]*mB[6] + mA[2]*mB[10];
			dest[3] = 0;
			dest[4] = mA[4]*mB[0] + mA[5]*mB[4] + mA[6]*mB[8];
			dest[5] = mA[4]*mB[1] + mA[5]*mB[5] + mA[6]*mB[9];
			dest[6] = mA[4]*mB[2] + mA[5]*mB[6] + mA[6]*mB[10];
			dest[7] = 0;
			
			dest[8] = mA[8]*mB[0] + mA[9]*mB[4] + mA[10]*mB[8];
			dest[9] = mA[8]*mB[1] + mA[9]*mB[5] + mA[10]*mB[9];
			dest[10] = mA[8]*mB[2] + mA[9]*mB[6] + mA[10]*mB[10];
			dest[11] = 0;


			dest[12] = mA[12]*mB[0] + mA[13]*mB[4] + mA[14]*mB[8] + mB[12];
			dest[13] = mA[12]*mB[1] + mA[13]*mB[5] + mA[14]*mB[9] + mB[13];
			dest[14] = mA[12]*mB[2] + mA[13]*mB[6] + mA[14]*mB[10] + mB[14];
			dest[15] = 1;

			return Result;
		}

		public DPoint PtXMat(DPoint P)
		{
			// This is a reference comparison, so only the static instance takes the shortcut, not
			// other matrices that hold identity values. DPoint is a struct, so the returned
			// resultPoint is a copy.
			if(this == Identity) return P;
			resultPoint.X = P.X*data[0] + P.Y*data[4] + P.Z*data[8] + data[12];
			resultPoint.Y = P.X*data[1] + P.Y*data[5] + P.Z*data[9] + data[13];
			resultPoint.Z = P.X*data[2] + P.Y*data[6] + P.Z*data[10] + data[14];
			return resultPoint;
		}

		public static CADMatrix StdMat(DPoint S, DPoint P)
		{
			CADMatrix Result = new CADMatrix();

			Result.data[0] = S.X;
			Result.data[5] = S.Y;
			Result.data[10] = S.Z;

			MatOffset(Result, P);
	
			return Result;
		}

		/// <summary>
		/// Multiplies columns 0 to 2, translation row included, by scale.X, Y and Z. That equals
		/// applying this matrix and then the scaling; column 3 comes from the new identity.
		/// </summary>
		public CADMatrix Scale(DPoint scale)
		{
			CADMatrix Result = new CADMatrix();

			Result.data[0] = this.data[0]*scale.X;
			Result.data[4] = this.data[4]*scale.X;
			Result.data[8] = this.data[8]*scale.X;
			Result.data[12] = this.data[12]*scale.X;
			Result.data[1] = this.data[1]*scale.Y;
			Result.data[5] = this.data[5]*scale.Y;
			Result.data[9] = this.data[9]*scale.Y;
			Result.data[13] = this.data[13]*scale.Y;
			Result.data[2] =this. data[2]*scale.Z;
			Result.data[6] = this.data[6]*scale.Z;
			Result.data[10] = this.data[10]*scale.Z;
			Result.data[14] = this.data[14]*scale.Z;

			return Result;
		}

		public static void MatOffset(CADMatrix M, DPoint P)
		{
			M.data[12] = P.X;
			M.data[13] = P.Y;
			M.data[14] = P.Z;
		}

		public static void Part(int I, DPoint A, CADMatrix Result)
		{
			Result.data[I] = A.X;
			Result.data[4+I] = A.Y;
			Result.data[8+I] = A.Z;
		}

		#region INDEXER
		/// <summary>
		/// The flat index is i*4 + j. Indexes past 15 read 0 and ignore writes, while a j above 3
		/// spills into the next row: [0,5] is data[5], the same entry as [1,1].
		/// </summary>
		public double this[int i,int j]
		{
			get
			{
				int index = (i << 2)+j;
				if(index >= 16) 
				{
					return 0;
				}
				return data[index];
			}
			set
			{
				int index = (i << 2)+j;
				if(index < 16)
				{
					data[index] = value;
				}
			}
		}

		public double[] GetArrValues()
		{
			return data;
		}		
		#endregion

		/// <summary>
		/// The inner loop starts at the diagonal, so each off-diagonal pair is swapped once.
		/// </summary>
		public void Transpose()
		{
			double temp = 0;
			for(int ig = 0; ig< 4; ig++)
			{
				for(int j = ig; j< 4; j++)
				{
					temp = this[ig,j];
					this[ig,j] = this[j,ig]; 
					this[j,ig] = temp;
				}
			}	
		}

		/// <summary>
		/// Applies this matrix first and the offset second, so the offset is added to the existing
		/// translation unchanged.
		/// </summary>
		public CADMatrix Translate(DPoint offset)
		{
			return MatXMat(this, StdMat(DPoint.One, offset));
		}
	}
}
