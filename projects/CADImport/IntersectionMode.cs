/*
 * Serializable enum of intersection results: None, Point, Line or Plane.
 */
using System;

namespace CADImport
{
	[Serializable()]
	internal enum IntersectionMode 
	{
		None, 
			
		Point, 
			
		Line, 
			
		Plane	}
}
