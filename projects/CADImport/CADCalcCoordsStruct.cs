/*
 * Serializable value type holding scaled and unscaled x and y, a CADMatrix, a layout centre point
 * and an integer named nullCoord.
 */
using System;
namespace CADImport
{
	[Serializable()]
	internal struct CADCalcCoordsStruct 
	{
		public double xScaled;
		
		public double yScaled;
		
		public double x;
		
		public double y;
		
		public CADMatrix rot;
		
		public DPoint realLayoutCenter;
		
		public int nullCoord;
	}

}
