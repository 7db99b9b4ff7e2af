using System;
using System.Drawing;
using CADImport;

namespace CADImport
{
	/// <summary>
	/// Summary description for CADHelix.
	/// </summary>
	[Serializable]
	public class CADHelix: CADSpline
	{
		private DPoint ptr;
		private double _RAD;
		private double _TUN;
		private double _THI;
		private bool _CLW;
  
		/// <summary>
		/// Loads the entity
		/// </summary>
		/// <param name="AConverter"></param>
		public override void Loaded(CADConverter AConverter)
		{
			Controls.Clear();
			Fit.Clear();
			Knots.Clear();
			var off = Start - Point;
			var rs = DPoint.Distance(DPoint.Empty, off);
			var alp = Math.Atan2(off.Y, off.X);
			off.Z = Start.Z;
			// Sixteen fit points per turn, rounded up, e.g. 2.5 turns gives 40 segments and 41
			// points.
			int count = (int)Math.Ceiling(16 * Turns);
			// The radius changes linearly from the start distance to Radius over all segments.
			var ch = (Radius - rs) / count;
			var hd = Turns * TurnHeight / count;
			var da = 2 * 3.141592653589793 * Turns / count;
			if (Clockweise)
				da *= -1;
			// Runs count+1 times so both ends of the helix are included; zero turns gives a single
			// point.
			while (count >= 0) {
				var sn = Math.Sin(alp);
				var cs = Math.Cos(alp);
				off.X = Point.X + cs * rs;
				off.Y = Point.Y + sn * rs;
				Fit.Add(new DPoint(off));
				alp += da;
				rs += ch;
				off.Z = off.Z + hd;
				count--;
			}
			base.Loaded(AConverter);
		}
  
		/// <summary>
		/// The start point for helix creation
		/// </summary>
		public DPoint Start
		{
			get
			{
				return ptr;
			}
			set
			{
				ptr = value;
			}
		}
  
		/// <summary>
		/// Gets the radius of helix
		/// </summary>
		public double Radius
		{
			get
			{
				return  _RAD;
			}
			set
			{
				 _RAD = value;
			}
		}

		/// <summary>
		/// Gets number of turns
		/// </summary>
		public double Turns
		{
			get
			{
				return  _TUN;
			}
			set
			{
				 _TUN = value;
			}
		}

		/// <summary>
		/// The height of turn
		/// </summary>
		public double TurnHeight
		{
			get
			{
				return  _THI;
			}
			set
			{
				 _THI = value;
			}
		}

		/// <summary>
		/// Clockweise or conter clockweise
		/// </summary>
		public bool Clockweise
		{
			get
			{
				return  _CLW;
			}
			set
			{
				 _CLW = value;
			}
		}
 
		/// <summary>
		/// Assignes the value from given entity
		/// </summary>
		/// <param name="source"></param>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			var tags = (source as CADHelix);
			if (tags != null) {
				Start = tags.Start;
				Radius = tags.Radius;
				Turns = tags.Turns;
				TurnHeight = tags.TurnHeight;
				Clockweise = tags.Clockweise;
			}
		}
  
		/// <summary>
		/// Returns the entity type
		/// </summary>
		public override EntityType EntType
		{
			get
			{
				return EntityType.Helix;
			}
		}
   }
}
