using System;
using System.Collections.Generic;

namespace CADImport
{
	/// <summary>
	/// Makes IArrayPoints views over point lists, so the spline evaluator reads DPoint and
	/// CAD2DPoint lists alike.
	/// </summary>
	internal static class ArrayPointsFactory
	{
		/// <summary>
		/// The view reads the list live (no copy). T must be DPoint or CAD2DPoint; a 2D point is
		/// read with Z = 0.
		/// </summary>
		internal static IArrayPoints StdArrayPoints<T>(IList<T> list)
		{
			if (list == null)
				throw new ArgumentNullException("list");
			if (typeof(T) == typeof(DPoint))
				return new DPointList((IList<DPoint>)list);
			if (typeof(T) == typeof(CAD2DPoint))
				return new CAD2DPointList((IList<CAD2DPoint>)list);
			throw new NotSupportedException(string.Format("{0} is not a point type.", typeof(T).Name));
		}

		private sealed class DPointList : IArrayPoints
		{
			private readonly IList<DPoint> list;

			internal DPointList(IList<DPoint> list)
			{
				this.list = list;
			}

			public int PointsCount()
			{
				return list.Count;
			}

			public DPoint GetPoint(int index)
			{
				return list[index];
			}
		}

		private sealed class CAD2DPointList : IArrayPoints
		{
			private readonly IList<CAD2DPoint> list;

			internal CAD2DPointList(IList<CAD2DPoint> list)
			{
				this.list = list;
			}

			public int PointsCount()
			{
				return list.Count;
			}

			public DPoint GetPoint(int index)
			{
				return list[index];
			}
		}
	}
}
