namespace CADImport.HPGL2
{
	/// <summary>
	/// Summary description for TF2DPoint.
	/// </summary>
	internal struct TF2DPoint
	{
		/// <summary>
		/// A plain pair of doubles with no validation; the default value is (0, 0).
		/// </summary>
		private double x, y;

		public double X
		{
			get {return this.x;}
			set {this.x = value;}
		}
		
		public double Y
		{
			get {return this.y;}
			set {this.y = value;}
		}
	}
}
