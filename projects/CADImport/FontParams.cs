/*
 * Serializable value type holding eleven doubles: above, below, width, height, four box edges,
 * after, dy and dx.
 */
using System;
namespace CADImport
{
	[Serializable()]
	internal struct FontParams 
	{
		public double above;

		public double below;

		public double width;

		public double height;

		public double left;

		public double bottom;

		public double right;

		public double top;

		public double after;

		public double dy;

		public double dx;
	}
}
