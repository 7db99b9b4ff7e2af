/*
 * Wraps a block insert for property editing and keeps its attributes in step with the insert.
 * Moving or rotating the insert moves or rotates every attribute about the insertion point, and
 * each change is reloaded through the shared cadImage converter. Point and Scale are Point3D
 * wrappers whose ChangeValue events write back to the insert. The Attribs property maps the
 * attribute texts to a string array in collection order.
 */
using System;
using System.ComponentModel;
using CADImport;

namespace CADImport
{
	/// <summary>
	/// Summary description for ObjInsert.
	/// </summary>
	public class ObjInsert : ObjEntity
	{
		#region variables
		internal Point3D	point;
		internal Point3D	scale;
		#endregion
		[Category("Property")]
		[Description("Gets or sets attribs for the insert.")]
		public virtual string[] Attribs
		{
			// Returns null when cadObject is not a CADInsert or has no attribute collection.
			// Otherwise entry i is the text of attribute i.
			get	
			{
				CADInsert ai=cadObject as CADInsert;
				if(ai==null)
					return null;
				if(ai.Attribs==null)
					return null;
				string[] s=new string[ai.Attribs.Count];
				for(int i=0;i<ai.Attribs.Count;i++)
					s[i]=(ai.Attribs[i] as CADAttrib).Text;
				return s;
			}
			// Overwrites existing attributes in order and appends a new visible attribute for each
			// extra string. The while loop then re-reads Attribs on each pass and drops trailing
			// attributes until the counts match. For example, three attributes set to a
			// one-element array keep the first and remove two. Finally the insert is reloaded and
			// the extents are recomputed.
			set	
			{
				CADInsert ai=cadObject as CADInsert;
				if(ai==null)
					return;
				if(ai.Attribs==null)
					return;
				CADAttrib a;
				for(int i=0;i<value.Length;i++)
				{
					if(i<ai.Attribs.Count)
					{
						a=ai.Attribs[i] as CADAttrib;
						a.Text=value[i];
						ObjEntity.cadImage.Converter.Loads(a);
					}
					else
					{
						a=new CADAttrib();
						a.Visible=true;
						a.Text=value[i];
						ObjEntity.cadImage.Converter.Loads(a);
						ai.Attribs.Add(a);
					}
				}
				while(value.Length<Attribs.Length)
					ai.Attribs.RemoveAt(ai.Attribs.Count-1);
				ObjEntity.cadImage.Converter.Loads(cadObject);
				ObjEntity.cadImage.GetExtents();
			}
		}
		internal ObjInsert(CADInsert ai)
		{
			this.cadObject=ai;
			this.point=new Point3D(ai.point);
			point.ChangeValue+=new PointValueChange(this.point_ChangeValue);
			scale=new Point3D(ai.scale);
			scale.ChangeValue+=new PointValueChange(this.scale_ChangeValue);
		}
		/// <summary>
		/// The offset is old minus new, so each attribute is moved by subtracting it, and the
		/// attributes follow the insert. For example, a move from (10,0,0) to (15,2,0) gives dx=-5
		/// and dy=-2, so an attribute at (1,1,0) goes to (6,3,0). Both of the attribute's points
		/// shift.
		/// </summary>
		private void point_ChangeValue(Point3D pnt)
		{
			CADInsert ai=cadObject as CADInsert;
			double dx=ai.point.X-pnt.X;
			double dy=ai.point.Y-pnt.Y;
			double dz=ai.point.Z-pnt.Z;
			ai.point=new DPoint(pnt.X,pnt.Y,pnt.Z);
			CADAttrib a;
			for(int i=0;i<ai.Attribs.Count;i++)
			{
				a=ai.Attribs[i] as CADAttrib;
				a.Point=new DPoint(a.Point.X-dx,a.Point.Y-dy,a.Point.Z-dz);
				a.Point1=new DPoint(a.Point1.X-dx,a.Point1.Y-dy,a.Point1.Z-dz);
				ObjEntity.cadImage.Converter.Loads(a);
			}
			ObjEntity.cadImage.Converter.Loads(ai);
		}
		/// <summary>
		/// Only the insert's scale is replaced. Attribute positions are not adjusted here.
		/// </summary>
		private void scale_ChangeValue(Point3D pnt)
		{
			CADInsert ai=cadObject as CADInsert;
			ai.scale=new DPoint(pnt.X,pnt.Y,pnt.Z);
			ObjEntity.cadImage.Converter.Loads(ai);
		}
		[Description("Gets or sets the start point of the insert.")]
		[Category("Property")]
		public Point3D Point
		{
			get	{ return point; }
			set	
			{
				point.X=value.X;
				point.Y=value.Y;
				point.Z=value.Z;
				point_ChangeValue(value);
			}
		}
		[Description("Gets or sets the scale point of the insert.")]
		[Category("Property")]
		public Point3D Scale
		{
			get	{ return scale; }
			set	
			{
				scale.X=value.X;
				scale.Y=value.Y;
				scale.Z=value.Z;
				scale_ChangeValue(value);
			}
		}
		[Category("Property")]
		[Description("Gets or sets an angle of the insert.")]
		public virtual float Angle
		{
			get	{ CADInsert ai=cadObject as CADInsert; return ai.angle; }
			// Rotates the attributes by the change in angle, not by the new angle. Each
			// attribute's point is translated so the insertion point becomes the origin, rotated,
			// and translated back. The second point is treated the same way only when HasSecond is
			// set. The attribute's own rotation is increased by the same change.
			set	
			{
				CADInsert ai=cadObject as CADInsert;
				CADAttrib a;
				float angle=value-ai.angle;
				ai.SetAngle(value);
				ObjEntity.cadImage.Converter.Loads(ai);
				for(int i=0;i<ai.Attribs.Count;i++)
				{
					a=ai.Attribs[i] as CADAttrib;
					a.rotation+=angle;
					a.point=RotatePoint(a.point,ai.point,false);
					a.point=RotatePoint(a.point,angle);
					a.point=RotatePoint(a.point,ai.point,true);
					if(a.HasSecond)
					{
						a.point1=RotatePoint(a.point1,ai.point,false);
						a.point1=RotatePoint(a.point1,angle);
						a.point1=RotatePoint(a.point1,ai.point,true);
					}
					ObjEntity.cadImage.Converter.Loads(a);
				}
			}
		}
		/// <summary>
		/// Translates pnt by the base point: plus adds the base, otherwise it subtracts the base.
		/// </summary>
		private DPoint RotatePoint(DPoint pnt,DPoint basePnt, bool plus)
		{
			if(plus)
				return new DPoint(pnt.X+basePnt.X,pnt.Y+basePnt.Y,pnt.Z+basePnt.Z);
			return new DPoint(pnt.X-basePnt.X,pnt.Y-basePnt.Y,pnt.Z-basePnt.Z);
		}
		/// <summary>
		/// Rotates counterclockwise about the origin in the XY plane, after CADMath.Radian converts
		/// the angle, and Z is kept unchanged. For example, (1,0) rotated by 90 gives (0,1).
		/// </summary>
		private DPoint RotatePoint(DPoint pnt,double angle)
		{
			angle=CADMath.Radian(angle);
			double sin=Math.Sin(angle);
			double cos=Math.Cos(angle);
			return new DPoint(0d,0d,0d){X=cos*pnt.X-sin*pnt.Y,Y=sin*pnt.X+cos*pnt.Y,Z=pnt.Z};
		}
		[Description("Gets a block name of the insert.")]
		[Category("ReadOnly property")]
		public string BlockName
		{
			// Returns an empty string when the insert has no block. The empty setter leaves the
			// value unchanged when it is assigned.
			get	
			{
				CADInsert ai=cadObject as CADInsert;
				if(ai.block!=null)
					return ai.block.Name;
				return string.Empty;
			}
			set	{}
		}
		#region ObjLine property
		[Description("Gets the X coordinate of the entity's left-most point.")]
		[Category("Property")]
		[Browsable(false)]
		public override double Left
		{ 
			get	{ return (cadObject as CADLine).Point.X; }
			set	{ DPoint pnt=(cadObject as CADLine).Point; (cadObject as CADLine).Point=new DPoint(value,pnt.Y,pnt.Z); ObjEntity.cadImage.Converter.Loads(cadObject); }
		}
		[Description("Gets the Y coordinate of the entity's highest point.")]
		[Category("Property")]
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
		[Description("Gets the Y coordinate of the entity's lowest point.")]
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
		#endregion
	}
}
