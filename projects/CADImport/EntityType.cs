/*
 * Serializable enum of entity kinds with explicit values, where -1 is the generic Entity. Some
 * names share a value: Pattern and EmptyObject are both 32, and Gradient and ACADTable are both
 * 33. A switch or comparison on the value alone cannot tell those pairs apart.
 */
using System;

namespace CADImport
{
	[Serializable()]
	public enum EntityType 
	{
		Entity = -1, 
		
		Line = 0, 
		
		Solid = 1, 
		
		Circle = 2, 
		
		Arc = 3, 
		
		Ellipse = 4, 
		
		Polyline = 5, 
		
		LWPolyline = 6, 
		
		Spline = 7, 
		
		Insert = 8, 
		
		Dimension = 9, 
		
		MText = 10, 
		
		Text = 11, 
		
		Attdef = 12, 
		
		Attrib = 13, 
		
		_3DFace = 14, 

		Point = 15, 

		Hatch = 16, 

		Viewport = 17, 

		Leader = 18, 

		PolyPolygon = 19, 

		CurvePolygon = 20, 

		ImageEnt = 21, 

		GradientPolygon = 22, 

		MPolygon = 23, 

		Region = 24, 

		_3DSolid = 25, 

		Body = 26, 

		FlatPoly = 27, 

		FlatHatch = 28, 

		Ole2Frame = 29, 

		DWGPolyline = 30, 

		Trace = 31, 

		Pattern = 32, 

		Gradient = 33, 

		ACADTable = 33, 

		XRef = 43, 

		Proxy = 44, 

		Layer = 45, 

		FlatEntity = 46, 

		ImageDef = 47, 

		EmptyObject = 32, 

		Wipeout = 40, 

		Tolerance = 41, 

		MLine = 42, 

		Shape = 34, 

		Helix = 35
	}
}
