using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using CADImport.FaceModule;
using CADImport.Professional;

namespace CADImport
{

    /// <summary>
    /// Elliptical curve. CADEllipse extends class CADArc. 
    /// <remarks>In CADEllipse ellipse is drawing by "PolyPoints" property (see <see cref="CADEntity.PolyPoints"/>).</remarks>
    /// </summary>
    [Serializable]
    public class CADEllipse : CADArc
    {
        #region Fields

        private double angle;
        internal DPoint RadiusPoint;
        private double ratio;
        internal bool NeedsPreExtrusion;
        #endregion Fields

        #region CADEntity

        /// <summary>
        /// Set all properties of source entity to specified entity.
        /// </summary>
        /// <param name="source"></param>
        public override void AssignEntity(CADEntity source)
        {
            CADEllipse ellipse = source as CADEllipse;
            // The ellipse fields are copied before the base copy, which copies the arc angles and
            // circle data.
            this.angle = ellipse.angle;
            this.RadiusPoint = ellipse.RadiusPoint;
            this.ratio = ellipse.ratio;
            this.NeedsPreExtrusion = ellipse.NeedsPreExtrusion;
            base.AssignEntity(source);
        }

        /// <summary>
        /// Change entity that located in image by user.
        /// </summary>
        /// <param name="pts"></param>
        /// <param name="conv"></param>
        /// <remarks>
        /// Use ChangeEntity to change entity that located in image by user.
        /// </remarks>
        public override bool ChangeEntity(DPoint[] pts, CADConverter conv)
        {
            this.Point = pts[0];
            double dist1 = DPoint.Distance(pts[1], pts[0]);
            double dist2 = DPoint.Distance(pts[2], pts[0]);
            // Distances below 1e-6 are raised to 1e-6, so the ratio never divides by zero and
            // never becomes zero.
            if (Math.Abs(dist1) < 0.000001)
            {
                dist1 = 0.000001;
            }
            if (Math.Abs(dist2) < 0.000001)
            {
                dist2 = 0.000001;
            }
            double newRatio;
            DPoint newpoint;
            // The longer of the two marker distances becomes the major axis, so Ratio always stays
            // within 1.
            if (dist1 > dist2)
            {
                newRatio = dist2 / dist1;
                newpoint = pts[1];
            }
            else
            {
                newRatio = dist1 / dist2;
                // The axes swap here, so the parameter angles turn by 270 degrees to keep the same
                // arc ends. They are then brought back into the range -180 to 180.
                this.StartAngle += 90.0 * 3.0;
                this.EndAngleRaw += 90.0 * 3.0;
                this.StartAngle = this.StartAngleRaw - Math.Round(this.StartAngleRaw / 360.0) * 360.0;
                this.EndAngleRaw -= Math.Round(this.EndAngleRaw / 360.0) * 360.0;
                newpoint = pts[2];
            }
            // RadPt is stored relative to the center, the same way MakeMarkers reads it back.
            this.RadPt = newpoint - pts[0];
            this.Ratio = newRatio;
            this.Converter.Loads(this);
            return true;
        }

        /// <summary>
        /// Change entity coordinates dx, dy, dz.
        /// </summary>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <param name="dz"></param>
        /// <param name="conv"></param>
        /// <returns></returns>
        /// <remarks>
        /// Use ChangeEntity to change entity that located in image by user.
        /// </remarks>
        public override bool ChangeEntity(double dx, double dy, double dz, CADConverter conv)
        {
            // Only the center moves. RadPt is relative, so the axes stay as they are.
            this.Point = new DPoint(this.Point.X + dx, this.Point.Y + dy, this.Point.Z + dz);
            this.RecalculateBounds();
            conv.Loads(this);
            return true;
        }

        /// <summary>
        /// Make entity markers as points to change it by user.
        /// </summary>
        /// <param name="collectMarker"></param>
        public override void MakeMarkers(CADCollection<Marker> collectMarker)
        {
            if (CADImage.fsp())
            {
                return;
            }
            DPoint[] markerPoints = new DPoint[5];
            markerPoints[0] = this.Point;
            // Marker 1 is the end of the major axis, and marker 2 is the end of the minor axis,
            // turned 90 degrees from it.
            markerPoints[1] = this.Point + this.RadPt;
            // Find angle to end point from X axis.
            double toEnd = (DPoint.GetAngle(markerPoints[0], markerPoints[1]) + 90.0) * (Math.PI / 180.0);
            // Find the length of the minor semi-axis.
            double distMin = DPoint.Distance(DPoint.Empty, this.RadPt) * this.Ratio;
            Double sin = Math.Sin(toEnd);
            Double cos = Math.Cos(toEnd);
            markerPoints[2] = new DPoint(markerPoints[0].X + (cos * distMin), markerPoints[0].Y + (sin * distMin), markerPoints[0].Z);
            // Markers 3 and 4 come from DPoint.Minor with the argument 3, applied to the axis ends
            // and the center.
            markerPoints[3] = DPoint.Minor(markerPoints[1], markerPoints[0], 3);
            markerPoints[4] = DPoint.Minor(markerPoints[2], markerPoints[0], 3);

            // Marker points are built in the ellipse plane and turned into world space only at the
            // end, all five together.
            if (DPoint.Extruded(this.Extrusion))
            {
                CADConst.abk(ref markerPoints[0], this.Extrusion);
                CADConst.abk(ref markerPoints[1], this.Extrusion);
                CADConst.abk(ref markerPoints[2], this.Extrusion);
                CADConst.abk(ref markerPoints[3], this.Extrusion);
                CADConst.abk(ref markerPoints[4], this.Extrusion);
            }
            collectMarker.Add(new Marker(this, 1, 0, markerPoints[0]));
            collectMarker.Add(new Marker(this, 41, 1, markerPoints[1]));
            collectMarker.Add(new Marker(this, 42, 2, markerPoints[2]));
            collectMarker.Add(new Marker(this, 43, 3, markerPoints[3]));
            collectMarker.Add(new Marker(this, 44, 4, markerPoints[4]));
        }

        /// <summary>
        /// Entity type.
        /// </summary>
        public override EntityType EntType
        {
            get
            {
                return EntityType.Ellipse;
            }
        }
        #endregion CADEntity

        #region Properties

        /// <summary>
        /// Specifies the angle of the major axis of the ellipse in radians.
        /// </summary>
        public double Angle
        {
            get
            {
                return angle;
            }
            set
            {
                angle = value;
            }
        }

        /// <summary>
        /// CADEllipse ratio: MinorAxis = ratio * MajorAxis.
        /// </summary>
        /// <remarks>
        /// The values of ellipse ratio are ranged from 1.0e-006 to 1.
        /// </remarks>
        public double Ratio
        {
            get
            {
                return ratio;
            }
            set
            {
                ratio = value;
            }
        }

        /// <summary>
        /// The point that defines 2D-vector equal to major axis of ellipse,
        /// relative to <see cref="CADImport.CADCircle.Point"/>.
        /// </summary>
        public DPoint RadPt
        {
            get
            {
                return RadiusPoint;
            }
            set
            {
                RadiusPoint = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor of ellipse.
        /// </summary>
        public CADEllipse()
            : base()
        {
            this.NeedsPreExtrusion = true;
        }
        #endregion Constructors

        public override void Loaded(CADConverter AConverter)
        {
            // Pre-extrusion runs once. The flag is cleared after it runs, so a second Loaded does
            // not transform the center and axis again.
            if (this.NeedsPreExtrusion)
            {
                if (DPoint.Extruded(Extrusion))
                {
                    this.NeedsPreExtrusion = false;
                    CADExtrusion.DoPreExtrusion(ref this.atp, Extrusion);
                    CADExtrusion.DoPreExtrusion(ref this.RadiusPoint, Extrusion);
                }
            }
            // The radius is the 2D length of the major axis, and the angle is its direction in
            // radians. Both come from RadiusPoint on every load.
            this.Radius = Math.Sqrt(this.RadiusPoint.X * this.RadiusPoint.X + this.RadiusPoint.Y * this.RadiusPoint.Y);
            this.angle = Math.Atan2(this.RadiusPoint.Y, this.RadiusPoint.X);
            base.Loaded(AConverter);
        }

        internal override void RecalculateBounds()
        {
            base.RecalculateBounds();
            // An end angle of 360 or more above the start keeps its raw values instead of the
            // base's normalized ones, but the sweep is capped at a full turn.
            if (this.EndAngleRaw > this.StartAngleRaw && this.EndAngleRaw >= 360.0)
            {
                this.aun = this.StartAngleRaw;
                this.auo = this.EndAngleRaw;
                if (this.auo > this.aun + 360.0)
                {
                    this.auo = this.aun + 360.0;
                }
            }
            // This value is scaled by the axis ratio.
            this.aum = this.aul * this.ratio;
            // For a zero-length axis, 1.0 and 0.0 are stored directly, so the division is avoided.
            if (Math.Abs(this.Radius) > 1E-10)
            {
                this.aup = this.RadiusPoint.Y / this.Radius;
                this.auq = this.RadiusPoint.X / this.Radius;
                return;
            }
            this.aup = 1.0;
            this.auq = 0.0;
        }
    }
}
