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
				return (dvm as CADArc).StartAngle;
			}
			set
			{
				(dvm as CADArc).StartAngle = value;
				ObjEntity.cadImage.alm.Loads(dvm);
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
				return (dvm as CADArc).EndAngle;
			}
			set
			{
				(dvm as CADArc).EndAngle = value;
				ObjEntity.cadImage.alm.Loads(dvm);
			}
		}
	}
}
