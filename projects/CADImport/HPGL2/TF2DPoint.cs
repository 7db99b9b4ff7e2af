/*
 * Wraps a CAD2DPoint so its X and Y read and write through properties.
 */
namespace CADImport.HPGL2
{
	internal struct TF2DPoint
	{
		private CAD2DPoint pt;

		public double X
		{
			get
			{
				return pt.X;
			}
			set
			{
				pt.X = value;
			}
		}
		public double Y
		{
			get
			{
				return pt.Y;
			}
			set
			{
				pt.Y = value;
			}
		}
	}
}
