/*
 * Abstract base for the 2D edge shapes; every member has a neutral default (Count 0, EdgeType 255,
 * empty end points whose setters do nothing, no-op lifecycle methods), and each edge type
 * overrides only what it uses.
 */
using System;

namespace CADImport
{
	[Serializable]
	public abstract class CAD2DCurve : ICloneable, IDisposable
	{
        public abstract Object Clone();
        internal virtual int Count
		{
			get
			{
				return 0;
			}
		}

		public virtual CAD2DPoint EndPoint
		{
			get
			{
				return CAD2DPoint.Empty;
			}
			set
			{
			}
		}

		internal virtual byte EdgeType
		{
			get
			{
				return byte.MaxValue;
			}
		}

		internal virtual CAD2DPoint GetPoint(int index)
		{
			return default(CAD2DPoint);
		}

		public virtual CAD2DPoint StartPoint
		{
			get
			{
				return CAD2DPoint.Empty;
			}
			set
			{
			}
		}

		internal virtual void CopyFrom(CAD2DCurve source)
		{
		}

		internal virtual void ClearPoints()
		{
		}

		internal virtual void Tessellate()
		{
		}

		internal virtual void Reset()
		{
		}

        public virtual void Dispose()
        {
        }
    }
}
