using System;
using CADImport;

namespace CADImport
{
	[Serializable]
	/// <summary>
	/// Summary description for MVertex.
	/// </summary>
	public class MVertex: CADEntity
	{
		DPoint ptp;
		DPoint ptd;
		DPoint ptm;
		CADCollection<CADCollection<double>> lis;

		/// <summary>
		/// Disposing the entity
		/// </summary>
		public override void Dispose()
		{
			CADConst.DisposeObject (lis);
			lis = null;
			base.Dispose();
		}
  
		/// <summary>
		/// Collection of vertex params
		/// </summary>
		public CADCollection<CADCollection<double>> Params
		{
			get
			{
				return lis;
			}
			set
			{
				lis = value;
			}
		}
  
		/// <summary>
		/// Collection of vertex params
		/// </summary>
		public override int Count
		{
			get
			{
				// Throws if Params was never set; Complete creates it.
				return lis.Count;
			}
		}
  
		/// <summary>
		/// Count the parameters in collection style
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public int CountP(int index)
		{
			return lis[index].Count;
		}
  
		/// <summary>
		/// The start point of the vertex
		/// </summary>
		public DPoint Point
		{
			get
			{
				return ptp;
			}
			set
			{
				ptp = value;
			}
		}

		/// <summary>
		/// The direction of the vertex
		/// </summary>
		public DPoint Direction
		{
			get
			{
				return ptd;
			}
			set
			{
				ptd = value;
			}
		}
  
		/// <summary> 
		/// The miter of the vertex
		/// </summary>
		public DPoint Miter
		{
			get
			{
				return ptm;
			}
			set
			{
				ptm = value;
			}
		}

		/// <summary>
		/// Creates the parameter collection if it does not exist
		/// </summary>
		public void Complete()
		{
			var count = 0;
			if (lis == null)
				lis = new CADCollection<CADCollection<double>>();
			else if (lis.Count == 0)
				return;
			else
				count = lis[lis.Count - 1].Count;
		}
  
		/// <summary>
		/// AssignEntity given entity
		/// </summary>
		/// <param name="source"></param>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity (source);
			var tags = (source as MVertex);
			if (tags != null) {
				ptp = tags.Point;
				ptd = tags.Direction;
				ptm = tags.Miter;
				if (lis != null)
					lis.Clear();
				// Each source row is copied value by value, so the two vertices never share a
				// collection.
				for (var i = 0; tags.Params != null && i <= tags.Count - 1; i++) {
					Complete();
					lis.Add(new CADCollection<double>());
					for (var j = 0; j <= tags.CountP(i) - 1; j++) {
						lis[lis.Count - 1].Add(tags.Params[i][j]);
					}
				}
			}
		}
	}
}
