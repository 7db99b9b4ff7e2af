using System.ComponentModel;

namespace CADImport
{
	/// <summary>
	/// Represents an arc entity: the circle's properties plus the start and end angles.
	/// </summary>
	public class ObjArc : CADImport.ObjCircle
	{
		internal ObjArc(CADArc arc)
			: base(arc)
		{
		}

		/// <summary>
		/// Gets or sets the start angle of the arc, in degrees from axis X.
		/// </summary>
		[Description("Gets or sets the start angle of the arc, in degrees from axis X.")]
		[Category("Property")]
		public double StartAngle
		{
			get
			{
				return (cadEntity as CADArc).StartAngle;
			}
			set
			{
				(cadEntity as CADArc).StartAngle = value;
				ObjEntity.cadImage.Converter.Loads(cadEntity);
			}
		}

		/// <summary>
		/// Gets or sets the end angle of the arc, in degrees from axis X.
		/// </summary>
		[Description("Gets or sets the end angle of the arc, in degrees from axis X.")]
		[Category("Property")]
		public double EndAngle
		{
			get
			{
				return (cadEntity as CADArc).EndAngle;
			}
			set
			{
				(cadEntity as CADArc).EndAngle = value;
				ObjEntity.cadImage.Converter.Loads(cadEntity);
			}
		}
	}
}
