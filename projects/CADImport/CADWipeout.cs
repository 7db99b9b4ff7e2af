/*
 * Represents a closed polyline whose vertices are clip points given in (u, v) units and placed in
 * the drawing by an origin point and the U and V vectors. ReloadPolyPoints converts each clip
 * point after shifting it by half a unit and flipping v against Size.Y. Width and Height come from
 * the vector lengths times Size, and setting either one scales both vectors.
 */
using System;
using CADImport.Professional;

namespace CADImport
{
	[Serializable]
	public class CADWipeout : CADPolylineBase
	{
		private CADCollection<DPoint> clipPoints;

		private byte clippingBoundaryType;

		private bool useClipping;

		protected double BaseOffset;

		private DPoint uVector;

		private DPoint vVector;

		private DPoint size;

		public override void Dispose()
		{
			if (this.clipPoints != null)
			{
				this.clipPoints.Clear();
			}
			this.clipPoints = null;
			base.Dispose();
		}

		/// <summary>
		/// Returns Point + u*UVector + v*VVector. With Point at the origin, U (2,0,0) and V
		/// (0,2,0), (1,3) maps to (2,6,0).
		/// </summary>
		protected DPoint ToWorldPoint(double u, double v)
		{
			return new DPoint
			{
				X = this.Point.X + u * this.UVector.X + v * this.VVector.X,
				Y = this.Point.Y + v * this.VVector.Y + u * this.UVector.Y,
				Z = this.Point.Z + u * this.UVector.Z + v * this.VVector.Z
			};
		}

		protected override void ReloadPolyPoints()
		{
			base.ReloadPolyPoints();
			this.Closed = true;
			for (int i = 0; i < this.ClipPoints.Count; i++)
			{
				// A clip point (0,0) with Size.Y 10 becomes (0.5, 9.5) before it goes through
				// ToWorldPoint.
				this.polyPoints.Add(this.ToWorldPoint(0.5 + this.ClipPoints[i].X, this.Size.Y - 0.5 - this.ClipPoints[i].Y));
			}
		}

		public DPoint UVector
		{
			get
			{
				return this.uVector;
			}
			set
			{
				this.uVector = value;
			}
		}

		public DPoint VVector
		{
			get
			{
				return this.vVector;
			}
			set
			{
				this.vVector = value;
			}
		}

		public DPoint Size
		{
			get
			{
				return this.size;
			}
			set
			{
				this.size = value;
			}
		}

		public CADCollection<DPoint> ClipPoints
		{
			get
			{
				return this.clipPoints;
			}
			set
			{
				this.clipPoints = value;
			}
		}

		public byte ClippingBoundaryType
		{
			get
			{
				return this.clippingBoundaryType;
			}
			set
			{
				this.clippingBoundaryType = value;
			}
		}

		public bool IsUseClipping
		{
			get
			{
				return this.useClipping;
			}
			set
			{
				this.useClipping = value;
			}
		}

		public CADWipeout()
		{
			this.clipPoints = new CADCollection<DPoint>();
			this.BaseOffset = 0.0;
			this.uVector = CADConst.XOrtAxis;
			this.vVector = CADConst.YOrtAxis;
			this.size = CADConst.DPointSingle;
			base.Flags = 7;
		}

		public void AddPoint(double x, double y)
		{
			this.clipPoints.Add(new CAD2DPoint(x, y));
		}

		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			if (source is CADWipeout)
			{
				CADWipeout cADWipeout = source as CADWipeout;
				this.UVector = cADWipeout.UVector;
				this.VVector = cADWipeout.VVector;
				this.Size = cADWipeout.Size;
				// After CADConst.ccx is applied to this wipeout's list, each source point is
				// copied in through AddPoint.
				CADConst.ccx(this.ClipPoints);
				for (int i = 0; i < cADWipeout.ClipPoints.Count; i++)
				{
					this.AddPoint(cADWipeout.ClipPoints[i].X, cADWipeout.ClipPoints[i].Y);
				}
			}
		}

		public double Height
		{
			get
			{
				// Uses only the X and Y components of VVector, so its Z part does not count.
				return Math.Sqrt(this.VVector.X * this.VVector.X + this.VVector.Y * this.VVector.Y) * this.Size.Y;
			}
			set
			{
				// Both vectors are scaled by |value / Height|, so Width changes by the same ratio;
				// setting 10 on a height of 5 doubles both.
				double a = Math.Abs(value / this.Height);
				this.UVector = new DPoint(a * this.UVector.X, a * this.UVector.Y, a * this.UVector.Z);
				this.VVector = new DPoint(a * this.VVector.X, a * this.VVector.Y, a * this.VVector.Z);
			}
		}

		public double Width
		{
			get
			{
				return Math.Sqrt(this.UVector.X * this.UVector.X + this.UVector.Y * this.UVector.Y) * this.Size.X;
			}
			set
			{
				double a = Math.Abs(value / this.Width);
				this.UVector = new DPoint(a * this.UVector.X, a * this.UVector.Y, a * this.UVector.Z);
				this.VVector = new DPoint(a * this.VVector.X, a * this.VVector.Y, a * this.VVector.Z);
			}
		}

		public override EntityType EntType => EntityType.Wipeout;
	}
}
