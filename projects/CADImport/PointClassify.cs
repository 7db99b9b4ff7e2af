/*
 * Serializable enum of seven point positions, LEFT through DESTINATION, valued 0 to 6.
 */
using System;

namespace CADImport
{
	[Serializable()]
	internal enum PointClassify 
	{
		LEFT = 0, 
			
			RIGHT = 1, 
			
			BEYOND = 2, 
			
			BEHIND = 3, 
			
			BETWEEN = 4, 
			
			ORIGIN = 5, 
			
			DESTINATION = 6	}
}
