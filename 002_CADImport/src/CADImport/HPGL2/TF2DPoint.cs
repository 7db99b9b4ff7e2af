namespace CADImport.HPGL2
{
	/// <summary>
	/// Plain mutable pair of doubles; being a struct, it is copied on assignment.
	/// </summary>
	internal struct TF2DPoint
	{
		private double x;
		private double y;

		public double X
		{
			get
			{
				return x;
			}
			set
			{
				x = value;
			}
		}
		public double Y
		{
			get
			{
				return y;
			}
			set
			{
				y = value;
			}
		}
	}
}
