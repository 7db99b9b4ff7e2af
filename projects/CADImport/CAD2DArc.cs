/*
 * Approximates a circular arc as a fixed run of points. Angles, radius and center live in fields;
 * Tessellate turns them into a point collection, and StartPoint, EndPoint and GetPoint read from
 * that collection, so Tessellate must run before any of them. The angle work is split into hooks a
 * subclass can replace: NormalizeParam adjusts each end angle, and GetTransform supplies two radii
 * and a rotation, which Tessellate applies to every point around CenterPoint. Bit 0 of flags holds
 * the winding direction. CopyFrom copies the defining values but not the points, while Clone also
 * copies the points.
 */
using System;

namespace CADImport
{
    [Serializable]
    public class CAD2DArc : CAD2DCurve
    {
        private CAD2DPoint centerPoint;
        private double endParam;
        /// <summary>
        /// Bit 0 is CounterClockWise and CAD2DEllipse uses bit 1 of the same byte, so each setter
        /// masks out only its own bit.
        /// </summary>
        internal byte flags;
        /// <summary>
        /// Filled only by Tessellate; null until then and emptied by Reset.
        /// </summary>
        private CADCollection<CAD2DPoint> points;
        /// <summary>
        /// In CAD2DEllipse this holds the minor-to-major ratio rather than a length, as its
        /// GetTransform and NormalizeParam show.
        /// </summary>
        internal double radius;
        private double startParam;
        /// <summary>
        /// Releases only the tessellated points; the defining values stay, and Tessellate can build
        /// the points again.
        /// </summary>
        public override void Dispose()
        {
            CADConst.DisposeObject(this.points);
            this.points = null;
        }

        public CAD2DArc()
            : base()
        {
            this.points = null;
        }
        
        internal override void Reset()
        {
            this.ClearPoints();
        }

        public CAD2DPoint CenterPoint
        {
            get
            {
                return this.centerPoint;
            }
            set
            {
                this.centerPoint = value;
            }
        }

        public double EndParam
        {
            get
            {
                return this.endParam;
            }
            set
            {
                this.endParam = value;
            }
        }

        public double Radius
        {
            get
            {
                return this.radius;
            }
            set
            {
                this.radius = value;
            }
        }

        public double StartParam
        {
            get
            {
                return this.startParam;
            }
            set
            {
                this.startParam = value;
            }
        }

        /// <summary>
        /// Number of points a tessellation is sized for; EndPoint reads index Count - 1.
        /// </summary>
        internal override int Count
        {
            get
            {
                return 47;
            }
        }

        public bool CounterClockWise
        {
            get
            {
                return ((this.flags & 1) != 0);
            }
            set
            {
                // Mask 254 clears bit 0, then 0 or 1 is ORed in, leaving the other flag bits
                // intact.
                this.flags = (byte)((this.flags & 254) | Convert.ToByte(value));
            }
        }

        public override CAD2DPoint EndPoint
        {
            get
            {
                return this.points[this.Count - 1];
            }
        }

        internal override byte EdgeType
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Identity here; CAD2DEllipse overrides it to map an angle onto its own parameter.
        /// </summary>
        internal virtual double NormalizeParam(double angle)
        {
            return angle;
        }

        internal override CAD2DPoint GetPoint(int index)
        {
            return this.points[index];
        }

        public override CAD2DPoint StartPoint
        {
            get
            {
                return this.points[0];
            }
        }

        /// <summary>
        /// Copies only the defining values and leaves this object's points as they were, so call
        /// Tessellate (or use Clone) to get matching points.
        /// </summary>
        internal override void CopyFrom(CAD2DCurve source)
        {
            CAD2DArc arc = (CAD2DArc)source;
            this.centerPoint = arc.CenterPoint;
            this.flags = arc.flags;
            this.endParam = arc.endParam;
            this.radius = arc.radius;
            this.startParam = arc.startParam;
        }

        internal override void ClearPoints()
        {
            if (this.points != null)
            {
                this.points.Clear();
            }
        }

        /// <summary>
        /// A circle has equal radii and no rotation (sin 0, cos 1), so the rotation step in
        /// Tessellate leaves points unchanged.
        /// </summary>
        internal virtual void GetTransform(out double radiusX, out double radiusY, out double sinRotation, out double cosRotation)
        {
            radiusX = this.radius;
            radiusY = this.radius;
            sinRotation = 0.0;
            cosRotation = 1.0;
        }

        internal override void Tessellate()
        {
            // Builds a fresh collection sized to Count on each call, so repeated calls don't pile
            // up points.
            this.ClearPoints();
            this.points = new CADCollection<CAD2DPoint>(this.Count);
            double endAngle = this.endParam;
            double startAngle = this.startParam;
            double direction = 1.0;
            double angle = 0.0;
            // Clockwise arcs are mirrored: the angles are negated and swapped, so start 30, end 90
            // becomes start -90, end -30, and the span is later walked downward from its end.
            if (!this.CounterClockWise)
            {
                double temp = endAngle;
                endAngle = -startAngle;
                startAngle = -temp;
            }
            // Brings each angle below one full turn while keeping its sign: 400 becomes 40, -400
            // becomes -40.
            startAngle -= Math.Truncate(startAngle / 360.0) * 360.0;
            endAngle -= Math.Truncate(endAngle / 360.0) * 360.0;
            double radiusX;
            double radiusY;
            double sinRotation;
            double cosRotation;
            this.GetTransform(out radiusX, out radiusY, out sinRotation, out cosRotation);
            startAngle = this.NormalizeParam(startAngle);
            endAngle = this.NormalizeParam(endAngle);
            // A sweep that would be zero or negative wraps forward one turn: start 350, end 10
            // gives end 370, a 20-degree sweep; equal angles give a full circle.
            if (endAngle <= startAngle)
            {
                endAngle += 360.0;
            }
            int count = this.Count;
            // Degrees to radians.
            startAngle *= 0.017453292519943295;
            endAngle *= 0.017453292519943295;
            // Count - 1 equal steps span the sweep, so with 47 points each step is a 46th of it.
            double step = (endAngle - startAngle) / (count - 1);
            // Counterclockwise walks up from startAngle; clockwise walks down from endAngle,
            // covering the same span from its other end.
            if (!this.CounterClockWise)
            {
                direction = -1.0;
                angle = endAngle;
            }
            else
            {
                angle = startAngle;
            }
            for (int i = 0; i <= count; i++)
            {
                double sin = Math.Sin(angle);
                double cos = Math.Cos(angle);
                angle += direction * step;
                // The unit-circle point is scaled by the two radii, rotated by the transform's
                // angle and moved to CenterPoint.
                double px = radiusX * cos;
                double py = radiusY * sin;
                this.points.Add(new CAD2DPoint(this.centerPoint.X + ((px * cosRotation) - (py * sinRotation)), this.centerPoint.Y + ((px * sinRotation) + (py * cosRotation))));
            }
        }

        /// <summary>
        /// Unlike CopyFrom, this also clones an existing tessellation, so the copy's point
        /// accessors work at once.
        /// </summary>
        public override object Clone()
        {
            CAD2DArc arc = new CAD2DArc();
            arc.CopyFrom(this);
            if (this.points != null)
            {
                arc.points = (CADCollection<CAD2DPoint>)this.points.Clone();
            }
            return arc;
        }
    }
}
