/*
 * Wraps a dimension entity for property editing. Its Text and Color setters reach into the
 * dimension's block and reload each entity they change through the shared cadImage converter. The
 * constructor copies the dimension's point into a Point3D and subscribes to its ChangeValue event,
 * so edits to that point are written back to the dimension and the dimension is reloaded. The
 * Left, Top, Z1, Right, Bottom and Z2 overrides read and write cadObject as a CADLine.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using CADImport;

namespace CADImport
{
	/// <summary>
	/// Summary description for ObjDimension.
	/// </summary>
	public class ObjDimension : ObjEntity
	{
		private Point3D point;
		[Description("Gets or sets a text of a dimension.")]
		[Category("Property")]
		public virtual string Text
		{ 
			// Returns the text of the first CADMText found in the dimension's block. It returns an
			// empty string when there is no block or the block holds no CADMText.
			get	
			{
				CADDimension a = (cadObject as CADDimension);
				if(a.block == null)
					return string.Empty;
				CADEntity e;
				for(int i = 0;i<a.block.entities.Count;i++)
				{
					e = a.block.entities[i];
					if(e is CADMText)
						return (e as CADMText).Text;
				}
				return string.Empty;
			}
			// Changes only the first CADMText in the block and then stops. It reloads that entity
			// and recomputes the image extents, because new text can change the drawing's size.
			// Nothing happens when there is no block or no CADMText.
			set	
			{
				CADDimension a = (cadObject as CADDimension);
				if(a.block == null)
					return;
				CADEntity e;
				CADMText t;
				for(int i = 0;i<a.block.entities.Count;i++)
				{
					e = a.block.entities[i];
					if(e is CADMText)
					{
						t = (e as CADMText);
						t.Text=value;
						ObjEntity.cadImage.Converter.Loads(t);
						ObjEntity.cadImage.GetExtents();
						return;
					}
				}
			}
		}
		[Category("Property")]
		[Description("Gets or sets a color of an entity.")]
		public override Color Color
		{
			get	{ return base.Color; }
			// Sets the color on the dimension itself even when it has no block, then recolors and
			// reloads every block entity. The extents are not recomputed, since a color change
			// does not move geometry.
			set	
			{
				CADDimension a = (cadObject as CADDimension);
				a.Color=value;
				if(a.block == null)
					return;
				CADEntity e;
				for(int i = 0;i<a.block.Count;i++)
				{
					e = a.block.entities[i];
					e.Color=value;
					ObjEntity.cadImage.Converter.Loads(e);
				}
			}
		}
		/// <summary>
		/// The ChangeValue subscription ties the ControlPoint wrapper to this dimension for the
		/// lifetime of the object.
		/// </summary>
		internal ObjDimension(CADDimension d)
		{
			this.cadObject=d;
			this.point=new Point3D(d.point);
			point.ChangeValue+=new PointValueChange(this.point_ChangeValue);
		}

		/// <summary>
		/// Builds a new DPoint from the edited coordinates rather than keeping the Point3D, then
		/// reloads the dimension so the change is drawn.
		/// </summary>
		private void point_ChangeValue(Point3D pnt)
		{
			CADDimension d=cadObject as CADDimension;
			d.point=new DPoint(pnt.X,pnt.Y,pnt.Z);
			ObjEntity.cadImage.Converter.Loads(d);
		}
		[Description("Gets or sets a control point of the dimension.")]
		[Category("Property")]
		public Point3D ControlPoint
		{
			get	{ return point; }
			// Copies the coordinates into the existing Point3D instead of replacing it, which
			// keeps the constructor's subscription attached. It then writes the value to the
			// dimension directly.
			set	
			{
				point.X=value.X;
				point.Y=value.Y;
				point.Z=value.Z;
				point_ChangeValue(value);
			}
		}
		#region ObjLine property
		[Description("Gets or sets the X coordinate of the entity's left-most point.")]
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
		[Description("Gets the Z coordinate of the entity's start point.")]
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
		[Description("Gets the Z coordinate of the entity's end point.")]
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
