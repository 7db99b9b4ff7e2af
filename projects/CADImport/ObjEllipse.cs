using System.ComponentModel;
using System.Drawing;

namespace CADImport
{
	/// <summary>
	/// Represents a base class for entities derived from CADEllipse.
	/// </summary>
	public class ObjEllipse : CADImport.ObjEntity
	{
		private CADImport.Point3D centerPoint;

		/// <summary>
		/// centerPoint mirrors the ellipse's Point. Edits made through it move the ellipse and
		/// reload it.
		/// </summary>
		internal ObjEllipse(CADEllipse ellipse)
		{
			cadEntity = ellipse;
			centerPoint = new Point3D(((cadEntity as CADEllipse).Point));
			centerPoint.ChangeValue += new PointValueChange(this.OnCenterPointChange);
		}

		/// <summary>
		/// The ellipse is reloaded so its outline is recalculated around the new center.
		/// </summary>
		private void OnCenterPointChange(Point3D p)
		{
			(cadEntity as CADEllipse).Point = new CADImport.DPoint(p.X, p.Y, p.Z);
			ObjEntity.cadImage.Converter.Loads(cadEntity);
		}

		/// <summary>
		/// Gets or sets the central point of the ellipse.
		/// </summary>
		[Description("Gets or sets the central point of the ellipse.")]
		[Category("Property")]
		public Point3D CenterPoint 
		{
			get 
			{
				return centerPoint;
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
		/// Gets or sets an angle between axis X and the line connecting the central point and the start point of the ellipse.
		/// </summary>
		[Description("Gets or sets an angle between axis X and the line connecting the central point and the start point of the ellipse.")]
		[Category("Property")]
		public double StartAngle
		{
			get 
			{
				return (cadEntity as CADEllipse).StartAngle;
			}
			// The value is passed on as is, with no range check or unit conversion. The reload
			// recalculates the arc from its new start.
			set 
			{
				(cadEntity as CADEllipse).StartAngle = value;
				ObjEntity.cadImage.Converter.Loads(cadEntity);
			}
		}

		/// <summary>
		/// Gets or sets an angle between axis X and the line connecting the central point and the end point of the ellipse
		/// </summary>
		[Description("Gets or sets an angle between axis X and the line connecting the central point and the end point of the ellipse.")]
		[Category("Property")]
		public double EndAngle
		{
			get 
			{
				return (cadEntity as CADEllipse).EndAngle;
			}
			set 
			{
				(cadEntity as CADEllipse).EndAngle = value;
				ObjEntity.cadImage.Converter.Loads(cadEntity);
			}
		}

		/// <summary>
		/// Gets or sets a ratio between the minor axis and the major axis of the ellipse.
		/// </summary>
		[Description("Gets or sets a ratio between the minor axis and the major axis of the ellipse.")]
		[Category("Property")]
		public double Ratio 
		{
			get 
			{
				return (cadEntity as CADEllipse).Ratio;
			}
			// Ratio is passed on unchecked and then reloaded, so the value kept is whatever
			// CADEllipse does with it.
			set 
			{
				(cadEntity as CADEllipse).Ratio = value;
				ObjEntity.cadImage.Converter.Loads(cadEntity);
			}
		}

		/// <summary>
		/// Gets a radius of the ellipse.
		/// </summary>
		[Description("Gets a radius of the ellipse.")]
		[Category("ReadOnly property")]
		public double Radius 
		{
			// Read-only: the setter is empty and edits are dropped.
			get 
			{
				return (cadEntity as CADEllipse).Radius;
			}

			set 
			{
			}
		}

		/// <summary>
		/// Gets or sets the X coordinate of the entity's left-most point.
		/// </summary>
		[Browsable(false)]
		[Category("Property")]
		public override double Left
		{
			// Left, Top and Z1 are the center's coordinates, not the ellipse's true extremes.
			get 
			{
				return (cadEntity as CADEllipse).Point.X;
			}
			set 
			{
				CADImport.DPoint p =(cadEntity as CADEllipse).Point;
				(cadEntity as CADEllipse).Point = new CADImport.DPoint(value, p.Y, p.Z);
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
				return (cadEntity as CADEllipse).Point.Y;
			}
			set 
			{
				CADImport.DPoint p =(cadEntity as CADEllipse).Point;
				(cadEntity as CADEllipse).Point = new CADImport.DPoint(p.X, value, p.Z);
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
				return (cadEntity as CADEllipse).Point.Z;
			}
			set 
			{
				CADImport.DPoint p =(cadEntity as CADEllipse).Point;
				(cadEntity as CADEllipse).Point = new CADImport.DPoint(p.X, p.Y, value);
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
