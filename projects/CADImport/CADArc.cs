using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using CADImport.FaceModule;
using CADImport.Professional;

namespace CADImport
{
    /// <summary>
    /// Arc entity: Circular arc around a center. Arc extends <see cref="CADCircle"/> class.
    /// </summary>
    [Serializable]
    public class CADArc : CADCircle
    {
        #region Fields

        internal double EndAngleRaw;
        internal double StartAngleRaw;
        #endregion Fields

        #region Properties

        /// <summary>
        /// End point of the arc.
        /// </summary>
        public DPoint EndPoint
        {
            get
            {
                DPoint point = this.PointOnArc(this.EndAngleRaw);
                CADConst.abk(ref point, this.Extrusion);
                return point;
            }
        }

        /// <summary>
        /// Start point of the arc.
        /// </summary>
        public DPoint StartPoint
        {
            get
            {
                DPoint point = this.PointOnArc(this.StartAngleRaw);
                CADConst.abk(ref point, this.Extrusion);
                return point;
            }
        }

        /// <summary>
        /// End angle of the arc in degrees.
        /// </summary>
        public double EndAngle
        {
            get
            {
                return this.EndAngleRaw;
            }
            set
            {
                this.EndAngleRaw = value;
            }
        }

        /// <summary>
        /// Start angle of the arc in degrees.
        /// </summary>
        public double StartAngle
        {
            get
            {
                return this.StartAngleRaw;
            }
            set
            {
                this.StartAngleRaw = value;
            }
        }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Constructor of arc.
        /// </summary>
        public CADArc()
        {
        }
        #endregion Constructors

        #region CADEntity

        /// <summary>
        /// Set all properties of source entity to specified entity.
        /// </summary>
        /// <param name="source"></param>
        public override void AssignEntity(CADEntity source)
        {
            CADArc arc = source as CADArc;
            // The raw angle fields are copied before the base copy, so the base sees them already
            // set if it rebuilds points.
            this.EndAngleRaw = arc.EndAngleRaw;
            this.StartAngleRaw = arc.StartAngleRaw;
            base.AssignEntity(source);
        }

        /// <summary>
        /// Change entity that located in image by user.
        /// </summary>
        /// <param name="pts"></param>
        /// <param name="conv"></param>
        internal override bool LoadFromPoints(DPoint[] pts, CADConverter conv)
        {
            // pts[0] is the center, pts[1] a radius point, pts[2] and pts[3] fix the start and end
            // directions.
            double startAngle = DPoint.GetAngle(pts[0], pts[2]);
            double endAngle = DPoint.GetAngle(pts[0], pts[3]);
            // Equal start and end angles would give an empty arc, so the arc is widened to just
            // under a full circle.
            if (startAngle == endAngle)
            {
                endAngle = startAngle + 359.9999;
            }
            this.Point = pts[0];
            this.Radius = DPoint.Distance(pts[0], pts[1]);
            this.StartAngle = startAngle;
            this.EndAngle = endAngle;
            // The polyline points are rebuilt through the entity's own converter; the conv
            // argument is not used here.
            this.Converter.Loads(this);
            return true;
        }

        /// <summary>
        /// Make entity markers as points to change it by user.
        /// </summary>
        /// <param name="collectMarker"></param>
        internal override void AddMarkers(CADCollection<Marker> collectMarker)
        {
            // No markers are made when CADImage.fsp() returns true.
            if (CADImage.fsp())
            {
                return;
            }
            DPoint center = this.Point;
            // The center is stored before extrusion; StartPoint and EndPoint apply extrusion
            // themselves, so only the center needs it here.
            if (DPoint.Extruded(this.Extrusion))
            {
                CADConst.abk(ref center, this.Extrusion);
            }
            collectMarker.Add(new Marker(this, 11, 0, center));
            // The middle element of PolyPoints serves as the radius marker, so PolyPoints must
            // hold at least one point before this call.
            collectMarker.Add(new Marker(this, 30, 1, this.PolyPoints[this.PolyPoints.Count >> 1]));
            collectMarker.Add(new Marker(this, 31, 2, this.StartPoint));
            collectMarker.Add(new Marker(this, 32, 3, this.EndPoint));
        }

        /// <summary>
        /// Entity type.
        /// </summary>
        public override EntityType EntType
        {
            get
            {
                return EntityType.Arc;
            }
        }

        public override void Loaded(CADConverter AConverter)
        {
            // An arc is never closed, whatever flag was loaded, so it is reset before the base
            // loads the points.
            this.Closed = false;
            base.Loaded(AConverter);
        }
        #endregion CADEntity

        /// <summary>
        /// The angle is in degrees and the point lies in the arc's own plane, before extrusion, at
        /// the center's Z.
        /// </summary>
        private DPoint PointOnArc(double angle)
        {
            DPoint point = new DPoint();
            angle = CADMath.Radian(angle);
            point.X = this.Point.X + this.Radius * Math.Cos(angle);
            point.Y = this.Point.Y + this.Radius * Math.Sin(angle);
            point.Z = this.Point.Z;
            return point;
        }

        internal override void RefreshGeometry()
        {
            base.RefreshGeometry();
            // Both angles are brought into the range -180 to 180 degrees. The end is then raised
            // by 360 whenever it is not past the start, so the sweep is always positive. For
            // example, start 350 and end 10 become -10 and 10.
            this.curveStartAngle = this.StartAngleRaw - Math.Round(this.StartAngleRaw / 360.0) * 360.0;
            this.curveEndAngle = this.EndAngleRaw - Math.Round(this.EndAngleRaw / 360.0) * 360.0;
            // Equal angles also take the +360, so they count as a full circle rather than an empty
            // sweep.
            if (this.curveEndAngle <= this.curveStartAngle)
            {
                this.curveEndAngle += 360.0;
            }
        }
    }
}
