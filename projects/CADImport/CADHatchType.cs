/*
 * Serializable enum of hatch types, from None through Spline to Stop.
 */
using System;

namespace CADImport
{
	[Serializable()]
	public enum CADHatchType 
	{
		None, 
		Polyline, 
		Circle, 
		Ellipse, 
		Spline, 
		Stop
	}
}
