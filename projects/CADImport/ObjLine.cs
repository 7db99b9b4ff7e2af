using System.ComponentModel;
using System.Drawing;

namespace CADImport
{
	/// <summary>
	/// Represents a line entity.
	/// </summary>
	public class ObjLine : CADImport.ObjEntity
	{
		/// <summary>
		/// Mirrors the line's start point for the property grid. Edits to this object reach the
		/// line through OnBeginPointChange.
		/// </summary>
		internal Point3D	beginPoint;
		internal Point3D	endPoint;

		/// <summary>
		/// Each point is copied from the line and gets a change handler, so an edit in the grid is
		/// written back to the line and the line is reloaded into the drawing.
		/// </summary>
		internal ObjLine(CADLine line)
		{
			cadEntity = (line as CADLine);
			beginPoint = new Point3D(((cadEntity as CADLine).Point));
			beginPoint.ChangeValue += new  PointValueChange(this.OnBeginPointChange);
			endPoint = new Point3D(((cadEntity as CADLine).Point1));
			endPoint.ChangeValue += new  PointValueChange(this.OnEndPointChange);
		}

		/// <summary>
		/// Writes a new DPoint rather than changing the old one, then reloads the line so it is
		/// recalculated.
		/// </summary>
		private void OnBeginPointChange(Point3D p)
		{
			(cadEntity as CADLine).Point = new CADImport.DPoint(p.X, p.Y, p.Z);
			// Without this reload the line keeps its old computed geometry, even though Point has
			// changed.
			CADImport.ObjEntity.cadImage.Converter.Loads(cadEntity);
		}

		private void OnEndPointChange(Point3D p)
		{
			(cadEntity as CADLine).Point1 = new CADImport.DPoint(p.X, p.Y, p.Z);
			CADImport.ObjEntity.cadImage.Converter.Loads(cadEntity);
		}

		/// <summary>
		/// Gets a value indicating whether the line is solid.
		/// </summary>
		[Description("Gets a value indicating whether the line is solid.")]
		[Category("ReadOnly property")]
		public bool IsSolidLine 
		{
			get 
			{
				// Read-only: the setter is empty, so the grid shows this value but edits are
				// dropped.
				return (cadEntity as CADLine).Lines.IsSolid();
			}
			set 
			{
			}
		}

		/// <summary>
		/// Gets or sets the start point of the line.
		/// </summary>
		[Category("Property")]
		[Description("Gets or sets the start point of the line.")]
		public CADImport.Point3D BeginPoint
		{
			get
			{
				return beginPoint;
			}
			// Copies the coordinates into the existing beginPoint instead of replacing it, which
			// keeps its ChangeValue handler attached. The line is then updated once from value.
			set
			{
				beginPoint.X = value.X;
				beginPoint.Y = value.Y;
				beginPoint.Z = value.Z;
				OnBeginPointChange(value);
			}
		}
		
		/// <summary>
		/// Gets or sets the end point of the line.
		/// </summary>
		[Category("Property")]
		[Description("Gets or sets the end point of the line.")]
		public CADImport.Point3D EndPoint 
		{
			get
			{
				return endPoint;
			}
			set
			{
				endPoint.X = value.X;
				endPoint.Y = value.Y;
				endPoint.Z = value.Z;
				OnEndPointChange(value);
			}
		}


		/// <summary>
		/// Gets a quantity of ticks on the length of a line pattern.
		/// </summary>
		[Description("Gets a quantity of ticks on the length of a line pattern.")]
		[Browsable(false)]
		public CADImport.CADCollection<CADImport.LTypeElementStruct> Ticks 
		{
			get 
			{
				// Returns null for a solid line, so callers must check for null before reading the
				// pattern elements.
				if (!(cadEntity as CADLine).Lines.IsSolid())
					return (cadEntity as CADLine).Lines.Elements;
				else
					return null;
			}
		}

		/// <summary>
		/// Gets a line thickness measured along the axis Z for this entity.
		/// </summary>
		[Description("Gets a line thickness measured along the axis Z for this entity.")]
		[Category("ReadOnly property")]
		public float ZThick
		{
			get 
			{
				return (cadEntity as CADLine).ZThick;
			}

			set 
			{
			}
		}

		/// <summary>
		/// Gets or sets the X coordinate of the entity's left-most point.
		/// </summary>
		[Description("Gets or sets the X coordinate of the entity's left-most point.")]
		[Browsable(false)]
		[Category("Property")]
		public override double Left
		{
			// Left, Top and Z1 read and write the line's start point (Point), not a bounding box.
			// Each setter changes one coordinate and keeps the other two.
			get 
			{
				return (cadEntity as CADLine).Point.X;
			}

			set 
			{
				CADImport.DPoint p =(cadEntity as CADLine).Point;
				(cadEntity as CADLine).Point = new DPoint(value, p.Y, p.Z);
				beginPoint.X = value;
				ObjEntity.cadImage.Converter.Loads(cadEntity);
			}
		}

		/// <summary>
		/// Gets or sets the Y coordinate of the entity's highest point.
		/// </summary>
		[Description("Gets or sets the Y coordinate of the entity's highest point.")]
		[Browsable(false)]
		[Category("Property")]
		public override double Top
		{
			get 
			{
				return (cadEntity as CADLine).Point.Y;
			}

			set 
			{
				CADImport.DPoint p =(cadEntity as CADLine).Point;
				(cadEntity as CADLine).Point = new DPoint(p.X, value, p.Z);
				beginPoint.Y = value;
				ObjEntity.cadImage.Converter.Loads(cadEntity);
			}
		}


		/// <summary>
		/// Gets or sets the Z coordinate of the entity's start point.
		/// </summary>
		[Description("Gets or sets the Z coordinate of the entity's start point.")]
		[Browsable(false)]
		[Category("Property")]
		public override double Z1 
		{
			get 
			{
				return (cadEntity as CADLine).Point.Z;
			}
			set 
			{
				CADImport.DPoint p =(cadEntity as CADLine).Point;
				(cadEntity as CADLine).Point = new DPoint(p.X, p.Y, value);
				beginPoint.Z = value;
				ObjEntity.cadImage.Converter.Loads(cadEntity);
			}
		}

		/// <summary>
		/// Gets or sets the X coordinate of the entity's right-most point.
		/// </summary>
		[Description("Gets or sets the X coordinate of the entity's right-most point.")]
		[Browsable(false)]
		[Category("Property")]
		public override double Right
		{
			// Right, Bottom and Z2 read and write the line's end point (Point1). For a line
			// running right to left, Right is smaller than Left.
			get 
			{
				return (cadEntity as CADLine).Point1.X;
			}

			set 
			{
				CADImport.DPoint p =(cadEntity as CADLine).Point1;
				(cadEntity as CADLine).Point1 = new DPoint(value, p.Y, p.Z);
				endPoint.X = value;
				ObjEntity.cadImage.Converter.Loads(cadEntity);
			}
		}

		/// <summary>
		/// Gets or sets the Y coordinate of the entity's lowest point.
		/// </summary>
		[Description("Gets or sets the Y coordinate of the entity's lowest point.")]
		[Browsable(false)]
		[Category("Property")]
		public override double Bottom  
		{
			get 
			{
				return (cadEntity as CADLine).Point1.Y;
			}

			set 
			{
				CADImport.DPoint p =(cadEntity as CADLine).Point1;
				(cadEntity as CADLine).Point1 = new DPoint(p.X, value, p.Z);
				endPoint.Y = value;
				ObjEntity.cadImage.Converter.Loads(cadEntity);
			}
		}

		/// <summary>
		/// Gets or sets the Z coordinate of the entity's end point.
		/// </summary>
		[Description("Gets or sets the Z coordinate of the entity's end point.")]
		[Browsable(false)]
		[Category("Property")]
		public override double Z2 
		{
			get 
			{
				return (cadEntity as CADLine).Point1.Z;
			}

			set 
			{
				CADImport.DPoint p =(cadEntity as CADLine).Point1;
				(cadEntity as CADLine).Point1 = new DPoint(p.X, p.Y, value);
				endPoint.Z = value;
				ObjEntity.cadImage.Converter.Loads(cadEntity);
			}
		}

		/// <summary>
		/// Gets a name of the linetype containing this entity.
		/// </summary>
		[Category("ReadOnly property")]
		[Description("Gets a name of the linetype containing this entity.")]
		public virtual string LineType 
		{
			// Read-only: the setter is empty, so a new linetype name cannot be set here.
			get
			{
				return (cadEntity as CADLine).LineTypeName;
			}
			set 
			{
			}
		}
	}
}
