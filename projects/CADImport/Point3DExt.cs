using System;

namespace CADImport
{
	/// <summary>
	/// The point of a Vertex3D. Copies made by the grid keep this class, so a vertex always holds
	/// a Point3DExt (ObjPolyline casts to it). The grid converter is inherited from Point3D.
	/// </summary>
	public class Point3DExt : Point3D
	{
		public Point3DExt(DPoint point)
			: base(point)
		{
		}
	}
}
