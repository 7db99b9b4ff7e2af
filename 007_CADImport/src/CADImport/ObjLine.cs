/*
 * Exposes a line entity's two end points as editable Point3D wrappers whose ChangeValue events
 * write back to the CADLine and reload it through the shared cadImage converter. It also exposes
 * read-only pattern data: whether the line is solid, the pattern elements, the Z thickness and the
 * linetype name. The Left/Top/Z1 overrides act on the start point, and Right/Bottom/Z2 act on the
 * end point.
 */
using System;
using System.ComponentModel;
using CADImport;

namespace CADImport
{
	/// <summary>
	/// Summary description for ObjLine.
	/// </summary>
	public class ObjLine : ObjEntity
	{
		internal Point3D	point;
		internal Point3D	point1;
		/// <summary>
		/// Both wrappers start as copies of the line's current points, and each subscribes to its
		/// own handler, so editing one end never touches the other.
		/// </summary>
		internal ObjLine(CADLine line)
		{
			this.cadObject=line;
			this.point=new Point3D((cadObject as CADLine).Point );
			point.ChangeValue+=new PointValueChange(point_ChangeValue);
			this.point1=new Point3D((cadObject as CADLine).Point1);
			point1.ChangeValue+=new PointValueChange(point1_ChangeValue);
		}
		/// <summary>
		/// Replaces the start point with a fresh DPoint built from the edited coordinates and
		/// reloads the line so it is redrawn.
		/// </summary>
		private void point_ChangeValue(Point3D pnt)
		{
			(cadObject as CADLine).Point=new DPoint(pnt.X,pnt.Y,pnt.Z);
			ObjEntity.cadImage.Converter.Loads(cadObject);
			return;
		}
		private void point1_ChangeValue(Point3D pnt)
		{
			(cadObject as CADLine).Point1=new DPoint(pnt.X,pnt.Y,pnt.Z);
			ObjEntity.cadImage.Converter.Loads(cadObject);
			return;
		}
		[Description("Gets a value indicating whether the line is solid.")]
		[Category("ReadOnly property")]
		public bool IsSolidLine
		{
			get { return (cadObject as CADLine).Lines.IsSolid(); }
			// The empty setter makes assignments have no effect while the getter stays live.
			set {  }
		}
		[Description("Gets or sets the start point of the line.")]
		[Category("Property")]
		public Point3D BeginPoint
		{
			get	{ return point; }
			// Copies the coordinates into the existing wrapper so the constructor's subscription
			// survives, then pushes the value to the line directly.
			set	
			{
				point.X=value.X;
				point.Y=value.Y;
				point.Z=value.Z;
				point_ChangeValue(value);
			}
		}
		[Description("Gets or sets the end point of the line.")]
		[Category("Property")]
		public Point3D EndPoint
		{
			get	{ return point1; }
			set	
			{
				point1.X=value.X;
				point1.Y=value.Y;
				point1.Z=value.Z;
				point1_ChangeValue(value);
			}
		}
		[Browsable(false)]
		[Description("Gets a quantity of ticks on the length of a line pattern.")]
		public CADCollection<LTypeElementStruct> Ticks
		{
			// Returns the linetype's pattern elements only for a patterned line. A solid line
			// yields null, so callers must check IsSolidLine or test for null.
			get	
			{
				if(!(cadObject as CADLine).Lines.IsSolid())
					return (cadObject as CADLine).Lines.Elements; 
				else
					return null;
			}
		}
		[Category("ReadOnly property")]
		[Description("Gets a line thickness measured along the axis Z for this entity.")]		
		public float ZThick
		{
			get	{ return (cadObject as CADLine).ZThick; }
			set	{ }
		}
		#region Property
		/// <summary>
		/// Left and Top come from the start point, and Right and Bottom from the end point,
		/// whichever is actually further left or higher. Each setter changes one coordinate of one
		/// point and reloads the line.
		/// </summary>
		[Description("Gets or sets the X coordinate of the entity's left-most point.")]
		[Category("Property")]
		[Browsable(false)]
		public override double Left
		{ 
			get	{ return (cadObject as CADLine).Point.X; }
			set	{ DPoint pnt=(cadObject as CADLine).Point; (cadObject as CADLine).Point=new DPoint(value,pnt.Y,pnt.Z); ObjEntity.cadImage.Converter.Loads(cadObject); }
		}
		[Category("Property")]
		[Description("Gets or sets the Y coordinate of the entity's highest point.")]
		[Browsable(false)]
		public override double Top
		{ 
			get	{ return (cadObject as CADLine).Point.Y; }
			set	{ DPoint pnt=(cadObject as CADLine).Point; (cadObject as CADLine).Point=new DPoint(pnt.X,value,pnt.Z); ObjEntity.cadImage.Converter.Loads(cadObject); }
		}
		[Description("Gets or sets the Z coordinate of the entity's start point.")]
		[Category("Property")]
		[Browsable(false)]
		public override double Z1
		{ 
			get	{ return (cadObject as CADLine).Point.Z; }
			set	{ DPoint pnt=(cadObject as CADLine).Point; (cadObject as CADLine).Point=new DPoint(pnt.X,pnt.Y,value); ObjEntity.cadImage.Converter.Loads(cadObject); }
		}
		[Description("Gets or sets the X coordinate of the entity's right-most point.")]
		[Category("Property")]
		[Browsable(false)]
		public override double Right
		{ 
			get	{ return (cadObject as CADLine).Point1.X; }
			set	{ DPoint pnt=(cadObject as CADLine).Point1; (cadObject as CADLine).Point1=new DPoint(value,pnt.Y,pnt.Z); ObjEntity.cadImage.Converter.Loads(cadObject); }
		}
		[Description("Gets or sets the Y coordinate of the entity's lowest point.")]
		[Category("Property")]
		[Browsable(false)]
		public override double Bottom
		{ 
			get	{ return (cadObject as CADLine).Point1.Y; }
			set	{ DPoint pnt=(cadObject as CADLine).Point1; (cadObject as CADLine).Point1=new DPoint(pnt.X,value,pnt.Z); ObjEntity.cadImage.Converter.Loads(cadObject); }
		}
		[Description("Gets or sets the Z coordinate of the entity's end point.")]
		[Category("Property")]
		[Browsable(false)]
		public override double Z2
		{ 
			get	{ return (cadObject as CADLine).Point1.Z; }
			set	{ DPoint pnt=(cadObject as CADLine).Point1; (cadObject as CADLine).Point1=new DPoint(pnt.X,pnt.Y,value); ObjEntity.cadImage.Converter.Loads(cadObject); }
		}
		[Description("Gets a name of the linetype containing this entity.")]
		[Category("ReadOnly property")]
		public virtual string LineType
		{ 
			get	{ return (cadObject as CADLine).LineTypeName; }
			set { }
		}
		#endregion

	}
}
