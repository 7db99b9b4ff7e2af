/*
 * Polyline type for DWG data: a vertex added with a Z of 0 takes the polyline's own Z, and EntType
 * reports DWGPolyline.
 */
using System;
using CADImport;

namespace CADImport.DwgInternal
{
	/// <summary>
	/// класс графического объекта полилиния
	/// </summary>
	[Serializable()]
	internal class DwgPolyLineEntity : CADPolyLine
	{
		#region Overrides

		public override bool AddEntity(CADEntity entity)
		{
			if (!base.AddEntity(entity))
			{
				return false;
			}
			CADVertex velem = (CADVertex)entity;
			// A vertex at (1,2,0) added to a polyline whose point has Z 5 becomes (1,2,5); a
			// nonzero Z is kept.
			if(velem.Point.Z == 0)
			{
				velem.vertexPoint.Z = this.Point.Z;
			}
			return true;
		}
		public override EntityType EntType
		{
			get
			{
				return EntityType.DWGPolyline;
			}
		}
		#endregion
	}
}
