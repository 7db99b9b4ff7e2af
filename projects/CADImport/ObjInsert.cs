using System;
using System.ComponentModel;
using System.Drawing;

namespace CADImport
{
	/// <summary>
	/// Represents any insert object.
	/// </summary>
	public class ObjInsert : CADImport.ObjEntity
	{
		internal CADImport.Point3D insertPoint;
		internal CADImport.Point3D scalePoint;

		/// <summary>
		/// Gets or sets attribs for the insert.
		/// </summary>
		[Description("Gets or sets attribs for the insert.")]
		[Category("Property")]
		public virtual string[] Attribs 
		{
			// Returns null when the entity is not a CADInsert or has no attribute list. Otherwise
			// it returns one string per attribute, in list order.
			get
			{
				CADImport.CADInsert insert = cadEntity as CADImport.CADInsert;
				if (insert == null)
					return null;
				if (insert.Attribs == null)
					return null;
				int len = insert.Attribs.Count;
				string[] res = new string[len];
				for (int i = 0; i < len; i++) 
				{
					res[i] = ((CADAttrib)insert.Attribs[i]).Text;
				}
				return res;
			}
			// Matches the array to the attributes by index. Existing attributes get new text,
			// extra entries become new visible attributes, and surplus attributes are removed from
			// the end.
			set
			{
				CADImport.CADInsert insert = cadEntity as CADImport.CADInsert;
				// With no attribute list nothing is changed, so new attributes cannot be added to
				// an insert that lacks one.
				if (insert == null)
					return;
				if (insert.Attribs == null)
					return;
				for (int i = 0; i < value.Length; i++)
				{
					if (i < insert.Attribs.Count) 
					{
						CADImport.CADAttrib value1 = (CADImport.CADAttrib)insert.Attribs[i];
						value1.Text = value[i];
						ObjEntity.cadImage.Converter.Loads(value1);
					} 
					else 
					{
						// A new attribute is loaded before it is added to the list. Only its
						// Visible flag and Text are set here.
						CADAttrib attrib = new CADAttrib();
						attrib.Visible = true;
						attrib.Text = value[i];
						ObjEntity.cadImage.Converter.Loads(attrib);
						insert.Attribs.Add(attrib);
					}
				}
				// this.Attribs builds a new array from the current list each time round, so the
				// loop stops once the counts match. For example, writing 2 strings over 4
				// attributes removes the last two.
				while (value.Length < this.Attribs.Length)
					insert.Attribs.RemoveAt(insert.Attribs.Count - 1);
				ObjEntity.cadImage.Converter.Loads(cadEntity);
				// Recomputes the drawing extents, because new or changed attribute text can change
				// the drawing bounds.
				ObjEntity.cadImage.GetExtents();
			}
		}

		/// <summary>
		/// Copies Point and Scale into editable points whose change handlers write back to the insert.
		/// </summary>
		internal ObjInsert(CADImport.CADInsert insert)
		{
			cadEntity = insert;
			insertPoint = new CADImport.Point3D(insert.Point);
			insertPoint.ChangeValue += new PointValueChange(this.OnInsertPointChange);
			scalePoint = new CADImport.Point3D(insert.Scale);
			scalePoint.ChangeValue += new PointValueChange(this.OnScaleChange);
		}

		/// <summary>
		/// Works out the offset from the old insert point before overwriting it. Each attribute is
		/// then shifted by the same amount so it keeps its place relative to the insert. For
		/// example, moving from (10,0) to (12,3) moves each attribute by (+2,+3).
		/// </summary>
		private void OnInsertPointChange(Point3D p)
		{
			CADImport.CADInsert insert = cadEntity as CADImport.CADInsert;
			double dx = insert.Point.X - p.X;
			double dy = insert.Point.Y - p.Y;
			double dz = insert.Point.Z - p.Z;
			insert.Point = new CADImport.DPoint(p.X, p.Y, p.Z);
			// Both Point and Point1 of every attribute are moved, whether or not it has a second
			// point.
			for (int i = 0; insert.Attribs != null && i < insert.Attribs.Count; i++)
			{
				CADImport.CADAttrib attrib = (CADImport.CADAttrib)insert.Attribs[i];
				attrib.Point = new CADImport.DPoint(attrib.Point.X - dx, attrib.Point.Y - dy, attrib.Point.Z - dz);
				attrib.Point1 = new CADImport.DPoint(attrib.Point1.X - dx, attrib.Point1.Y - dy, attrib.Point1.Z - dz);
				ObjEntity.cadImage.Converter.Loads(attrib);
			}
			ObjEntity.cadImage.Converter.Loads(insert);
		}

		private void OnScaleChange(Point3D p)
		{
			CADImport.CADInsert insert = cadEntity as CADImport.CADInsert;
			insert.Scale = new DPoint(p.X, p.Y, p.Z);
			ObjEntity.cadImage.Converter.Loads(insert);
		}

		/// <summary>
		/// Gets or sets the start point of the insert.
		/// </summary>
		[Description("Gets or sets the start point of the insert.")]
		[Category("Property")]
		public CADImport.Point3D Point
		{
			get
			{
				return this.insertPoint;
			}
			set
			{
				insertPoint.X = value.X;
				insertPoint.Y = value.Y;
				insertPoint.Z = value.Z;
				OnInsertPointChange(value);
			}
		}

		/// <summary>
		/// Gets or sets the scale point of the insert.
		/// </summary>
		[Description("Gets or sets the scale point of the insert.")]
		[Category("Property")]
		public CADImport.Point3D Scale 
		{
			get
			{
				return scalePoint;
			}
			// Copies the fields into the existing scalePoint so its handler stays attached, then
			// applies value to the insert.
			set
			{
				scalePoint.X = value.X;
				scalePoint.Y = value.Y;
				scalePoint.Z = value.Z;
				OnScaleChange(value);
			}
		}

		/// <summary>
		/// Gets or sets an angle of the insert.
		/// </summary>
		[Category("Property")]
		[Description("Gets or sets an angle of the insert.")]
		public virtual float Angle 
		{
			get 
			{
				CADImport.CADInsert insert = cadEntity as CADImport.CADInsert;
				return insert.Angle;
			}
			// df is taken before SetInsertAngle changes Angle, so it is the change in angle, not the new angle.
			// Each attribute's rotation grows by df, and its points turn by df about the insert
			// point.
			set
			{
				CADImport.CADInsert insert = cadEntity as CADImport.CADInsert;
				float df = value - insert.Angle;
				insert.SetInsertAngle(value);
				ObjEntity.cadImage.Converter.Loads(insert);
				for (int i = 0; insert.Attribs != null && i < insert.Attribs.Count; i++)
				{
					CADImport.CADAttrib attrib = (CADImport.CADAttrib)insert.Attribs[i];
					attrib.Rotation += df;
					// Shift to the insert point as origin, rotate, then shift back. Leaving out
					// either shift would rotate about the drawing origin.
					attrib.Point = this.ShiftPoint(attrib.Point, insert.Point, false);
					attrib.Point = this.RotatePoint(attrib.Point, df);
					attrib.Point = this.ShiftPoint(attrib.Point, insert.Point, true);
					// Point1 is turned only when HasSecond is set.
					if (attrib.HasSecond) 
					{
						attrib.Point1 = this.ShiftPoint(attrib.Point1, insert.Point, false);
						attrib.Point1 = this.RotatePoint(attrib.Point1, df);
						attrib.Point1 = this.ShiftPoint(attrib.Point1, insert.Point, true);
					}
					ObjEntity.cadImage.Converter.Loads(attrib);
				}
			}
		}

		private CADImport.DPoint ShiftPoint(CADImport.DPoint p1, CADImport.DPoint p2, bool plus) 
		{
			if (plus)
				return new DPoint(p1.X + p2.X, p1.Y + p2.Y, p1.Z + p2.Z);
			else 
				return new DPoint(p1.X - p2.X, p1.Y - p2.Y, p1.Z - p2.Z);
		}

		/// <summary>
		/// The angle is in degrees and is converted before Sin and Cos. The turn is
		/// counter-clockwise in XY and Z is left as it is. For example, (1,0) at 90 degrees becomes
		/// about (0,1).
		/// </summary>
		private CADImport.DPoint RotatePoint(CADImport.DPoint p, double ang)
		{
			ang = CADMath.Radian(ang);
			double sinAng = System.Math.Sin(ang);
			double cosAng = System.Math.Cos(ang);
			return new DPoint(0, 0, 0) { X = cosAng * p.X - sinAng * p.Y, Y = sinAng * p.X + cosAng * p.Y, Z = p.Z };
		}

		/// <summary>
		/// Gets a block name of the insert.
		/// </summary>
		[Description("Gets a block name of the insert.")]
		[Category("ReadOnly property")]
		public string BlockName
		{
			get 
			{
				CADImport.CADInsert insert = cadEntity as CADImport.CADInsert;
				// Returns an empty string when the insert has no block.
				if (insert.Block != null)
					return insert.Block.Name;
				else
					return string.Empty;
			}
			set 
			{
			}
		}

		/// <summary>
		/// Gets the X coordinate of the entity's left-most point.
		/// </summary>
		[Description("Gets the X coordinate of the entity's left-most point.")]
		[Browsable(false)]
		[Category("Property")]
		public override double Left
		{
			// Left, Top and Z1 read the insertion point and set it through Point, which moves the
			// attributes with it; the other bounds are the base ones.
			get 
			{
				return (cadEntity as CADInsert).Point.X;
			}

			set 
			{
				CADImport.DPoint p = (cadEntity as CADInsert).Point;
				Point = new Point3D(value, p.Y, p.Z);
			}
		}

		/// <summary>
		/// Gets the Y coordinate of the entity's highest point.
		/// </summary>
		[Description("Gets the Y coordinate of the entity's highest point.")]
		[Browsable(false)]
		[Category("Property")]
		public override double Top
		{
			get 
			{
				return (cadEntity as CADInsert).Point.Y;
			}

			set 
			{
				CADImport.DPoint p = (cadEntity as CADInsert).Point;
				Point = new Point3D(p.X, value, p.Z);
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
				return (cadEntity as CADInsert).Point.Z;
			}
			set 
			{
				CADImport.DPoint p = (cadEntity as CADInsert).Point;
				Point = new Point3D(p.X, p.Y, value);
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
			get 
			{
				return base.Right;
			}

			set 
			{
				base.Right = value;
			}
		}

		/// <summary>
		/// Gets the Y coordinate of the entity's lowest point.
		/// </summary>
		[Description("Gets the Y coordinate of the entity's lowest point.")]
		[Browsable(false)]
		[Category("Property")]
		public override double Bottom  
		{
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
		/// Gets or sets the Z coordinate of the entity's end point.
		/// </summary>
		[Description("Gets or sets the Z coordinate of the entity's end point.")]
		[Browsable(false)]
		[Category("Property")]
		public override double Z2 
		{
			get 
			{
				return base.Z2;
			}

			set 
			{
				base.Z2 = value;
			}
		}
	}
}
