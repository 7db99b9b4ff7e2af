using System;
using System.ComponentModel;
using System.Drawing;

namespace CADImport
{
	/// <summary>
	/// Represents any circle object.
	/// </summary>
	public class ObjCircle : CADImport.ObjEntity
	{
		private CADImport.Point3D centerPoint;

		/// <summary>
		/// centerPoint mirrors the circle's Point and writes edits back through
		/// OnCenterPointChange.
		/// </summary>
		internal ObjCircle(CADCircle circle)
		{
			cadEntity = circle;
			centerPoint = new Point3D(((cadEntity as CADCircle).Point));
			centerPoint.ChangeValue += new PointValueChange(this.OnCenterPointChange);
		}

		private void OnCenterPointChange(Point3D p)
		{
			(cadEntity as CADCircle).Point = new CADImport.DPoint(p.X, p.Y, p.Z);
			ObjEntity.cadImage.Converter.Loads(cadEntity);
		}

		/// <summary>
		/// Gets or sets a central point of the circle.
		/// </summary>
		[Description("Gets or sets a central point of the circle.")]
		[Category("Property")]
		public CADImport.Point3D CenterPoint
		{
			get
			{
				return this.centerPoint;
			}
			// Copies into the existing centerPoint so its handler stays attached.
			set
			{
				centerPoint.X = value.X;
				centerPoint.Y = value.Y;
				centerPoint.Z = value.Z;
				OnCenterPointChange(value);
			}
		}

		/// <summary>
		/// Gets or sets a radius of the Circle.
		/// </summary>
		[Description("Gets or sets a radius of the Circle.")]
		[Category("Property")]
		public double Radius 
		{
			get 
			{
				return (cadEntity as CADCircle).Radius;
			}
			
			set 
			{
				(cadEntity as CADCircle).Radius = value;
				ObjEntity.cadImage.Converter.Loads(cadEntity);
			}
		}

		/// <summary>
		/// Gets or set a square of the Circle.
		/// </summary>
		[Description("Gets or set a square of the Circle.")]
		[Category("Property")]
		public double Area
		{
			// The area is worked out from the radius: pi*r*r. For example, r = 2 gives about
			// 12.566.
			get 
			{
				CADCircle circle = cadEntity as CADCircle;
				return System.Math.PI * circle.Radius * circle.Radius;
			}
			set 
			{
				CADCircle circle = cadEntity as CADCircle;
				// Negative values are ignored, leaving the radius unchanged. The radius is
				// sqrt(A/pi), so an area of 12.566 gives r of about 2.
				if (value >= 0)
				{
					circle.Radius = System.Math.Sqrt(value / System.Math.PI); 
					ObjEntity.cadImage.Converter.Loads(cadEntity);
				}
			}
		}

		/// <summary>
		/// Gets or set a circumference of the Circle.
		/// </summary>
		[Description("Gets or set a circumference of the Circle.")]
		[Category("Property")]
		public double Circumference
		{
			get 
			{
				CADCircle circle = cadEntity as CADCircle;
				return 2* System.Math.PI * circle.Radius; 
			}
			set 
			{
				CADCircle circle = cadEntity as CADCircle;
				// Negative values are ignored. The radius is C/(2*pi), so a circumference of
				// 12.566 gives r of about 2.
				if (value >= 0)
				{
					circle.Radius = value / (2 * System.Math.PI);
					ObjEntity.cadImage.Converter.Loads(cadEntity);
				}
			}
		}

		/// <summary>
		/// Gets or sets the X coordinate of the entity's left-most point.
		/// </summary>
		[Browsable(false)]
		[Category("Property")]
		public override double Left
		{
			// Left, Top and Z1 are the center's coordinates, not the circle's edge.
			get 
			{
				return (cadEntity as CADCircle).Point.X;
			}
			set 
			{
				CADImport.DPoint p =(cadEntity as CADCircle).Point;
				(cadEntity as CADCircle).Point = new CADImport.DPoint(value, p.Y, p.Z);
				ObjEntity.cadImage.Converter.Loads(cadEntity);
			}
		}

		/// <summary>
		/// Gets or sets the Y coordinate of the entity's highest point.
		/// </summary>
		[Browsable(false)]
		[Category("Property")]
		public override double Top
		{
			get 
			{
				return (cadEntity as CADCircle).Point.Y;
			}
			set 
			{
				CADImport.DPoint p =(cadEntity as CADCircle).Point;
				(cadEntity as CADCircle).Point = new CADImport.DPoint(p.X, value, p.Z);
				ObjEntity.cadImage.Converter.Loads(cadEntity);
			}
		}

		/// <summary>
		/// Gets or sets the Z coordinate of the entity's start point.
		/// </summary>
		[Browsable(false)]
		[Category("Property")]
		public override double Z1 
		{
			get 
			{
				return (cadEntity as CADCircle).Point.Z;
			}
			set 
			{
				CADImport.DPoint p =(cadEntity as CADCircle).Point;
				(cadEntity as CADCircle).Point = new CADImport.DPoint(p.X, p.Y, value);
				ObjEntity.cadImage.Converter.Loads(cadEntity);
			}
		}

		/// <summary>
		/// Gets the Y coordinate of the entity's lowest point.
		/// </summary>
		[Browsable(false)]
		public override double Bottom
		{
			// Uses the base bounds; here it is hidden from the grid.
			get 
			{
				return base.Bottom;
			}

			set 
			{
				base.Bottom = value;
			}
		}

		/// <summary>
		/// Gets the X coordinate of the entity's right-most point.
		/// </summary>
		[Browsable(false)]
		public override double Right
		{
			get 
			{
				return base.Right;
			}

			set 
			{
				base.Right = value;
			}
		}
	}
}
