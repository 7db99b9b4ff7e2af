/*
 * Groups collections of point contours under a numeric value and a flag byte; Dispose releases the
 * contours and clears the reference.
 */
using System;
using CADImport;

namespace ContourStorage
{
	internal class ContourHolder : IDisposable
	{
		public byte Flags;

		public double Value;

		public CADCollection<CADCollection<DPoint>> Contours;

		public ContourHolder(double value)
		{
			Contours = new CADCollection<CADCollection<DPoint>>();
			Value = value;
			Flags = 0;
		}

		public void Dispose()
		{
			CADConst.DisposeObject(Contours);
			Contours = null;
		}
	}
}
