using System.ComponentModel;
using System.Drawing;

namespace CADImport
{
	/// <summary>
	/// Represent base text class for texts.
	/// </summary>
	public class ObjText : CADImport.ObjEntity
	{
		/// <summary>
		/// Holds no mirrored point. Every property reads and writes the CADText directly, then
		/// reloads it.
		/// </summary>
		internal ObjText(CADImport.CADText text)
		{
			cadEntity = text;
		}

		/// <summary>
		/// Gets or sets text contents for this object.
		/// </summary>
		[Description("Gets or sets text contents for this object.")]
		[Category("Property")]
		public string Text 
		{
			get 
			{
				return (cadEntity as CADText).Text;
			}
			// The text is reloaded so that its layout and size are recalculated.
			set 
			{
				(cadEntity as CADText).Text = value;
				ObjEntity.cadImage.Converter.Loads(cadEntity);
			}
		}

		/// <summary>
		/// Gets or sets the X coordinate of the left-most point of a text.
		/// </summary>
		[Description("Gets or sets the X coordinate of the left-most point of a text.")]
		[Category("Property")]
		public override double Left
		{
			// Left and Top read and write the text's insertion Point. The other coordinates are
			// kept when one is changed.
			get 
			{
				return (cadEntity as CADText).Point.X;
			}

			set 
			{
				CADImport.DPoint p =(cadEntity as CADText).Point;
				(cadEntity as CADText).Point = new DPoint(value, p.Y, p.Z);
				ObjEntity.cadImage.Converter.Loads(cadEntity);
			}
		}

		/// <summary>
		/// Gets or sets the Y coordinate of the highest point of a text.
		/// </summary>
		[Description("Gets or sets the Y coordinate of the highest point of a text.")]
		[Category("Property")]
		public override double Top
		{
			get 
			{
				return (cadEntity as CADText).Point.Y;
			}

			set 
			{
				CADImport.DPoint p =(cadEntity as CADText).Point;
				(cadEntity as CADText).Point = new DPoint(p.X, value, p.Z);
				ObjEntity.cadImage.Converter.Loads(cadEntity);
			}
		}

		/// <summary>
		/// Gets the Y coordinate of the entity's lowest point.
		/// </summary>
		[Browsable(false)]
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

		/// <summary>
		/// Gets or sets a rotation angle of a text.
		/// </summary>
		[Description("Gets or sets a rotation angle of a text.")]
		[Category("Property")]
		public float Rotation
		{
			get 
			{
				return (cadEntity as CADText).Rotation;
			}
			// The value is stored as it is in Rotation, then reloaded to redraw the text.
			set 
			{
				(cadEntity as CADText).Rotation = value;
				ObjEntity.cadImage.Converter.Loads(cadEntity);
			}
		}

		/// <summary>
		/// Gets or sets a font name for this text.
		/// </summary>
		[Description("Gets or sets a font name for this text.")]
		[Category("Property")]
		public string FontName
		{
			get 
			{
				return (cadEntity as CADText).FontName;
			}
			// The font name is stored in FontName unchecked, then reloaded.
			set 
			{
				(cadEntity as CADText).FontName = value;
				ObjEntity.cadImage.Converter.Loads(cadEntity);
			}
		}
	}
}
