/*
 * Models a polyline whose segments may be circular arcs. vertices holds the corners and
 * bulgeValues an optional per-vertex bulge; Tessellate expands them into points, and Count and
 * GetPoint read that result. Bulges go in through AddBulge, which pads with zeros so each bulge
 * lines up with its vertex, and GetBulge treats a missing entry as 0, a straight segment. Closed
 * and HasBulge share one flags byte. Tessellate must run before Count is read, since points is
 * null until then.
 */
using System;

namespace CADImport
{
	[Serializable]
	public class CAD2DPolyline : CAD2DCurve
	{
        /// <summary>
        /// Entry i is the bulge of the segment leaving vertex i; the list may be shorter than
        /// vertices, or null.
        /// </summary>
        internal CADCollection<float> bulgeValues;
        private CADCollection<CAD2DPoint> points;
        private byte flags;
        internal CADCollection<CAD2DPoint> vertices;
        /// <summary>
        /// Drops all three collections; AddVertex and the end-point getters need vertices, so the
        /// object should not be reused afterwards.
        /// </summary>
        public override void Dispose()
        {
            CADConst.DisposeObject(this.bulgeValues);
            CADConst.DisposeObject(this.points);
            CADConst.DisposeObject(this.vertices);
            this.bulgeValues = null;
            this.points = null;
            this.vertices = null;
            base.Dispose();
        }

		public CADCollection<CAD2DPoint> Vertexes
		{
			get
			{
				return this.vertices;
			}
			set
			{
				this.vertices = value;
			}
		}

		public CADCollection<float> Bulges
		{
			get
			{
				return this.bulgeValues;
			}
			set
			{
				this.bulgeValues = value;
			}
		}

        public CADCollection<CAD2DPoint> Points
        {
            get
            {
                return this.points;
            }
            set
            {
                this.points = value;
            }
        }

        public CAD2DPolyline()
            : base()
        {
            this.vertices = new CADCollection<CAD2DPoint>();
            this.bulgeValues = null;
            this.points = null;
        }

        internal float GetBulge(int index)
        {
            if ((this.bulgeValues != null) && (index < this.bulgeValues.Count))
            {
                return this.bulgeValues[index];
            }
            return 0f;
        }

        /// <summary>
        /// Ignores indexes beyond the stored bulges rather than growing the list.
        /// </summary>
        internal void SetBulge(int index, float bulge)
        {
            if ((this.bulgeValues != null) && (index < this.bulgeValues.Count))
            {
                this.bulgeValues[index] = bulge;
            }
        }

		public bool Closed
		{
			get
			{
				return ((this.flags & 1) != 0);
			}
			set
			{
                this.flags = (byte) ((this.flags & 0xfe) | Convert.ToByte(value));
			}
		}
		/// <summary>
		/// Reads the tessellated point count, not the vertex count.
		/// </summary>
		internal override int Count
		{
			get
			{
				return this.points.Count;
			}
		}
		public override CAD2DPoint EndPoint
		{
			get
			{
				int last = this.vertices.Last;
				if (this.vertices.Count > 0)
				{
					return this.vertices[last];
				}
				return default(CAD2DPoint);
			}
			set
			{
				base.EndPoint = value;
			}
		}
		internal override byte EdgeType
		{
			get
			{
				return 0;
			}
		}
		internal bool HasBulge
		{
			get
			{
				return ((this.flags & 2) != 0);
			}
			set
			{
                this.flags = (byte) ((this.flags & 0xfd) | (Convert.ToByte(value) << 1));
			}
		}

        /// <summary>
        /// Returns a default point past the end instead of throwing.
        /// </summary>
        internal override CAD2DPoint GetPoint(int index)
		{
			if (index < this.points.Count)
			{
				return this.points[index];
			}
			return default(CAD2DPoint);
		}
		public override CAD2DPoint StartPoint
		{
			get
			{
				if (this.vertices.Count > 0)
				{
					return this.vertices[0];
				}
				return default(CAD2DPoint);
			}
			set
			{
				base.StartPoint = value;
			}
		}

		/// <summary>
		/// Clones the vertex and bulge lists so the copy can be edited on its own; points is not
		/// copied here, Clone does that.
		/// </summary>
		internal override void CopyFrom(CAD2DCurve source)
		{
			CAD2DPolyline polyline = (CAD2DPolyline) source;
			this.flags = polyline.flags;
            if (polyline.Vertexes != null)
            {
                this.vertices = (CADCollection<CAD2DPoint>)polyline.Vertexes.Clone();
            }
            if (polyline.bulgeValues != null)
            {
                this.bulgeValues = (CADCollection<float>)polyline.Bulges.Clone();
            }
		}

        internal override void ClearPoints()
        {
            if (this.points != null)
            {
                this.points.Clear();
            }
        }

        /// <summary>
        /// Maps Atan2's range (-π, π] onto [0, 2π) so the two end angles can be compared.
        /// </summary>
        private double GetAngle(double centerX, double centerY, double x, double y)
        {
            double angle = Math.Atan2(y - centerY, x - centerX);
            if (angle < 0.0)
            {
                angle += 6.2831853071795862;
            }
            return angle;
        }

        internal override void Tessellate()
        {
            // A new collection on every call keeps repeated tessellations from piling up.
            this.ClearPoints();
            this.points = new CADCollection<CAD2DPoint>();
            // Interior points per bulged segment; with the start and end added, each arc gets 48
            // points and 47 equal steps.
            int segments = 46;
            int lastIndex = this.vertices.Count - 1;
            for (int i = 0; i <= lastIndex; i++)
            {
                CAD2DPoint start = this.vertices[i];
                CAD2DPoint end;
                float bulge = this.GetBulge(i);
                // A zero bulge is a straight segment and adds only its start vertex; the next
                // iteration supplies the end.
                if (bulge != 0f)
                {
                    // The bulged segment after the last vertex closes back to vertex 0.
                    if (i < lastIndex)
                    {
                        end = this.vertices[i + 1];
                    }
                    else
                    {
                        end = this.vertices[0];
                    }
                    // With bulge b, arcX/arcY is the arc's midpoint, b times the half chord off
                    // the chord's middle, and factor (1 - b²)/(2b) moves from the chord's middle
                    // to the circle's center. Example: start (0,0), end (2,0), b 1 gives midpoint
                    // (1,-1), factor 0, center (1,0), radius 1.
                    double centerX = (start.X + end.X) * 0.5;
                    double centerY = (start.Y + end.Y) * 0.5;
                    double factor = bulge;
                    double dx = start.X - centerX;
                    double dy = start.Y - centerY;
                    double arcX = centerX - (factor * dy);
                    double arcY = centerY + (factor * dx);
                    factor = (1.0 - (factor * factor)) * 0.5 / factor;
                    centerX += factor * dy;
                    centerY -= factor * dx;
                    dx = arcX - centerX;
                    dy = arcY - centerY;
                    double radius = Math.Sqrt((dx * dx) + (dy * dy));
                    double startAngle = this.GetAngle(centerX, centerY, start.X, start.Y);
                    double endAngle = this.GetAngle(centerX, centerY, end.X, end.Y);
                    // The sweep direction follows the bulge sign: a positive bulge runs from start
                    // up to end and a negative one down, so one angle drops by a full turn. In the
                    // example start is π and end 0, so start becomes -π.
                    if ((bulge > 0f) && (startAngle > endAngle))
                    {
                        startAngle -= 6.2831853071795862;
                    }
                    if ((bulge < 0f) && (startAngle < endAngle))
                    {
                        endAngle -= 6.2831853071795862;
                    }
                    CAD2DPoint point = start;
                    this.points.Add(point);
                    // step is negative for a positive bulge, so subtracting it raises the angle:
                    // from -π by π/47 each time, with the last interior point at -π/47, just
                    // before end.
                    double step = (startAngle - endAngle) / 47.0;
                    for (int j = 0; j < segments; j++)
                    {
                        startAngle -= step;
                        double sin = Math.Sin(startAngle);
                        double cos = Math.Cos(startAngle);
                        point = default(CAD2DPoint);
                        point.X = centerX + (radius * cos);
                        point.Y = centerY + (radius * sin);
                        this.points.Add(point);
                    }
                    // The exact end vertex closes the segment rather than one more computed point.
                    this.points.Add(end);
                }
                else
                {
                    this.points.Add(start);
                }
            }
        }

        /// <summary>
        /// Empties vertices, bulges and points but keeps the collections and the flags.
        /// </summary>
        internal override void Reset()
        {
            if (this.bulgeValues != null)
            {
                this.bulgeValues.Clear();
            }
            if (this.vertices != null)
            {
                this.vertices.Clear();
            }
            this.ClearPoints();
            base.Reset();
        }

        /// <summary>
        /// Pads with zeros up to index vertices.Count - 1 and puts the bulge there, tying it to the
        /// latest vertex. With 3 vertices and no bulges, entries 0 and 1 get 0 and entry 2 gets the
        /// bulge; if the bulges already reach that index, the value is simply appended.
        /// </summary>
        internal void AddBulge(float bulge)
        {
            if (this.bulgeValues == null)
            {
                this.bulgeValues = new CADCollection<float>(this.vertices.Count);
            }
            for (int i = this.bulgeValues.Count; i < (this.vertices.Count - 1); i++)
            {
                this.bulgeValues.Add(0f);
            }
            this.bulgeValues.Add(bulge);
        }
        public void AddVertex(CAD2DPoint point)
        {
            this.vertices.Add(point);
        }
        internal CAD2DPoint LastVertex
        {
            get
            {
                int last = this.vertices.Last;
                if (this.vertices.Count > 0)
                {
                    return this.vertices[last];
                }
                return default(CAD2DPoint);
            }
            // Setting does nothing when there are no vertices.
            set
            {
                int last = this.vertices.Last;
                if (this.vertices.Count > 0)
                {
                    this.vertices[last] = value;
                    return;
                }
            }
        }
        /// <summary>
        /// Adds the tessellated points to what CopyFrom copies.
        /// </summary>
        public override object Clone()
        {
            CAD2DPolyline polyline = new CAD2DPolyline();
            polyline.CopyFrom(this);
            if (this.points != null)
            {
                polyline.points = (CADCollection<CAD2DPoint>)this.points.Clone();
            }
            return polyline;
        }
    }
}
