using System;
using System.ComponentModel;
using System.Drawing;

namespace CADImport
{
	/// <summary>
	/// Represents any dimension object.
	/// </summary>
	public class ObjDimension : CADImport.ObjEntity
	{
		private CADImport.Point3D controlPoint;

		/// <summary>
		/// Gets or sets a text of a dimension.
		/// </summary>
		[Description("Gets or sets a text of a dimension.")]
		[Category("Property")]
		public virtual string Text 
		{
			// Only the first CADMText among the block entities counts. With no block, or no such
			// text, the result is an empty string.
			get 
			{
				CADImport.CADDimension dim = cadEntity as CADImport.CADDimension;
				if (dim.Block == null)
					return string.Empty;
				CADImport.CADEntity entity;
				for (int k = 0; k < dim.Block.Entities.Count; k++)
				{
					entity = dim.Block.Entities[k];
					if (entity is CADImport.CADMText)
						return (entity as CADImport.CADMText).Text;
				}
				return string.Empty;
			}
			// Only the first CADMText gets the new text. Extents are recomputed because the text
			// width can change. If there is no block or no text, nothing happens.
			set 
			{
				CADImport.CADDimension dim = cadEntity as CADImport.CADDimension;
				if (dim.Block == null)
					return;
				CADImport.CADEntity entity;
				CADImport.CADMText mtext;
				for (int k = 0; k < dim.Block.Entities.Count; k++)
				{
					entity = dim.Block.Entities[k];
					if (entity is CADImport.CADMText)
					{
						mtext = (entity as CADImport.CADMText);
						mtext.Text = value;
						ObjEntity.cadImage.Converter.Loads(mtext);
						ObjEntity.cadImage.GetExtents();
						return;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets a color of an entity.
		/// </summary>
		[Description("Gets or sets a color of an entity.")]
		[Category("Property")]
		public override Color Color 
		{
			get 
			{
				return base.Color;
			}
			// The dimension takes the color first. Each entity in its block is then recolored and
			// reloaded one by one, so it matches.
			set 
			{
				CADImport.CADDimension dim = cadEntity as CADImport.CADDimension;
				dim.Color = value;
				if (dim.Block == null)
					return;
				CADImport.CADEntity entity;
				for (int k = 0; k < dim.Block.Count; k++)
				{
					entity = dim.Block.Entities[k];
					entity.Color = value;
					ObjEntity.cadImage.Converter.Loads(entity);
				}
			}
		}


		/// <summary>
		/// controlPoint mirrors Point. Its change handler moves the dimension and reloads it through
		/// Converter.
		/// </summary>
		internal ObjDimension(CADImport.CADDimension dim)
		{
			cadEntity = dim;
			controlPoint = new Point3D(dim.Point);
			controlPoint.ChangeValue += new PointValueChange(this.OnControlPointChange);
		}

		private void OnControlPointChange(Point3D p)
		{
			CADImport.CADDimension dim = cadEntity as CADImport.CADDimension;
			dim.Point = new DPoint(p.X, p.Y, p.Z);
			ObjEntity.cadImage.Converter.Loads(dim);
		}

		/// <summary>
		/// Gets or sets a control point of the dimension.
		/// </summary>
		[Description("Gets or sets a control point of the dimension.")]
		[Category("Property")]
		public CADImport.Point3D ControlPoint 
		{
			get 
			{
				return controlPoint;
			}
			// Copies into the existing controlPoint so its handler stays attached, then applies
			// value directly.
			set
			{
				controlPoint.X = value.X;
				controlPoint.Y = value.Y;
				controlPoint.Z = value.Z;
				OnControlPointChange(value);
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
			// These bounds cast cadEntity to CADLine and read Point for Left, Top and Z1, and Point1 for
			// Right, Bottom and Z2.
			get 
			{
				return (cadEntity as CADLine).Point.X;
			}

			set 
			{
				CADImport.DPoint p =(cadEntity as CADLine).Point;
				(cadEntity as CADLine).Point = new DPoint(value, p.Y, p.Z);
				ObjEntity.cadImage.Converter.Loads(cadEntity);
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
				return (cadEntity as CADLine).Point.Y;
			}

			set 
			{
				CADImport.DPoint p =(cadEntity as CADLine).Point;
				(cadEntity as CADLine).Point = new DPoint(p.X, value, p.Z);
				ObjEntity.cadImage.Converter.Loads(cadEntity);
			}
		}

		/// <summary>
		/// Gets the Z coordinate of the entity's start point.
		/// </summary>
		[Description("Gets the Z coordinate of the entity's start point.")]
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
			get 
			{
				return (cadEntity as CADLine).Point1.X;
			}

			set 
			{
				CADImport.DPoint p =(cadEntity as CADLine).Point1;
				(cadEntity as CADLine).Point1 = new DPoint(value, p.Y, p.Z);
				ObjEntity.cadImage.Converter.Loads(cadEntity);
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
				return (cadEntity as CADLine).Point1.Y;
			}

			set 
			{
				CADImport.DPoint p =(cadEntity as CADLine).Point1;
				(cadEntity as CADLine).Point1 = new DPoint(p.X, value, p.Z);
				ObjEntity.cadImage.Converter.Loads(cadEntity);
			}
		}

		/// <summary>
		/// Gets the Z coordinate of the entity's end point.
		/// </summary>
		[Description("Gets the Z coordinate of the entity's end point.")]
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
				ObjEntity.cadImage.Converter.Loads(cadEntity);
			}
		}
	}
}
