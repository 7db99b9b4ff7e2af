/*
 * Stores one SHX shape vertex: a 2D position, also exposed as x and y, a bulge value and a
 * pen-down flag.
 */
using System;

namespace CADImport
{
	[Serializable()]
	public struct SHXVertex
	{
		public CAD2DPoint pos;
		public double bulge;
		public bool penDown;

		public double x
		{
			get
			{
				return pos.X;
			}
			set
			{
				pos.X = value;
			}
		}
		public double y
		{
			get
			{
				return pos.Y;
			}
			set
			{
				pos.Y = value;
			}
		}
	}
}
