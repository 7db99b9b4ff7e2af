/*
 * Ellipse stored as an arc with a center, a major-axis vector (radiusPoint, relative to the
 * center) and a minor-to-major ratio. LoadFromPoints picks the longer of two axis vectors as the
 * major axis. Loaded applies the entity's extrusion to the center and axis once, then derives
 * Radius and the axis angle. RefreshGeometry turns these into the minor radius and axis
 * sine/cosine. AddMarkers places editing markers at the center, both axis ends and two further
 * axis-derived points.
 */
using System;

namespace CADImport
{
    [ Serializable]
    public class CADEllipse : CADArc
    {
        #region  Local Variables

        private double angle;

        internal DPoint radiusPoint;

        private double ratio;

        internal bool extrusionPending;

        #endregion

        #region  Public Methods

        public override void AssignEntity( CADEntity source )
        {
            // Precondition: source must be a CADEllipse. The ellipse fields are copied first, then
            // the base copies the shared arc data.
            CADEllipse ellipse = source as CADEllipse;
            this.angle = ellipse.angle;
            this.radiusPoint = ellipse.radiusPoint;
            this.ratio = ellipse.ratio;
            this.extrusionPending = ellipse.extrusionPending;
            base.AssignEntity( ( CADEntity )source );
        }

        /// <summary>
        /// p[0] is the center and p[1], p[2] are axis end points. Both distances are clamped to at
        /// least 1E-06 so the ratio below never divides by zero.
        /// </summary>
        internal override bool LoadFromPoints( DPoint[] p, CADConverter converter )
        {
            this.Point = p[0];
            double distance = DPoint.Distance( p[1], p[0] );
            double distance1 = DPoint.Distance( p[2], p[0] );
            if ( System.Math.Abs( distance ) < 1E-06 )
            {
                distance = 1E-06;
            }
            if ( System.Math.Abs( distance1 ) < 1E-06 )
            {
                distance1 = 1E-06;
            }
            double num;
            DPoint dPoint;
            if ( distance > distance1 )
            {
                // Example: |p1−p0| = 4 and |p2−p0| = 2 give ratio 0.5, with p[1] as the major
                // axis.
                num = distance1 / distance;
                dPoint = p[1];
            }
            else
            {
                num = distance / distance1;
                // When p[2] is the major axis, both angles are shifted by 270 degrees and then
                // wrapped by subtracting the nearest multiple of 360. For example, an end angle of
                // 200 becomes 470, and 470 − round(1.31)·360 = 110.
                this.StartAngle = this.StartAngle + 270;
                this.EndAngleRaw = this.EndAngleRaw + 270;
                this.StartAngle = this.StartAngleRaw - System.Math.Round( this.StartAngleRaw / 360 ) * 360;
                this.EndAngleRaw = this.EndAngleRaw - System.Math.Round( this.EndAngleRaw / 360 ) * 360;
                dPoint = p[2];
            }
            this.RadPt = dPoint - p[0];
            this.Ratio = num;
            this.Converter.Loads( this );
            return true;
        }

        public override bool ChangeEntity( double dx, double dy, double dz, CADConverter conv )
        {
            this.Point = new DPoint( this.Point.X + dx, this.Point.Y + dy, this.Point.Z + dz );
            this.RefreshGeometry();
            conv.Loads( this );
            return true;
        }

        /// <summary>
        /// Kept empty so the base arc's angle correction is not applied to ellipse angles.
        /// </summary>
        protected override void CorrectArcAngles()
        {
        }

        internal override void AddMarkers( CADCollection<CADImport.Professional.Marker> markers )
        {
            if ( CADImage.hft() )
            {
                return;
            }
            DPoint point = this.Point;
            DPoint dPoint = this.Point + this.RadPt;
            // The major-axis angle plus 90 degrees, converted to radians. num1 is the minor radius
            // (|RadPt|·Ratio), so dPoint1 is the minor-axis end. With center (0,0), RadPt (10,0)
            // and ratio 0.5, this gives (0,5).
            double num = ( DPoint.GetAngle( point, dPoint ) + 90 ) * 0.017453292519943295;
            double num1 = DPoint.Distance( DPoint.Empty, this.RadPt ) * this.Ratio;
            double num2 = System.Math.Sin( num );
            double num3 = System.Math.Cos( num );
            DPoint dPoint1 = new DPoint( point.X + num3 * num1, point.Y + num2 * num1, point.Z );
            DPoint dPoint2 = DPoint.Minor( dPoint, point, 3 );
            DPoint dPoint3 = DPoint.Minor( dPoint1, point, 3 );
            // All five marker points are transformed together so they stay consistent under a
            // non-default extrusion.
            if ( DPoint.Extruded( this.Extrusion ) )
            {
                CADConst.ccv( ref point, this.Extrusion );
                CADConst.ccv( ref dPoint, this.Extrusion );
                CADConst.ccv( ref dPoint1, this.Extrusion );
                CADConst.ccv( ref dPoint2, this.Extrusion );
                CADConst.ccv( ref dPoint3, this.Extrusion );
            }
            markers.Add( new CADImport.Professional.Marker( this, 1, 0, point ) );
            markers.Add( new CADImport.Professional.Marker( this, 41, 1, dPoint ) );
            markers.Add( new CADImport.Professional.Marker( this, 42, 2, dPoint1 ) );
            markers.Add( new CADImport.Professional.Marker( this, 43, 3, dPoint2 ) );
            markers.Add( new CADImport.Professional.Marker( this, 44, 4, dPoint3 ) );
        }

        #endregion

        #region  Public Properties

        public override EntityType EntType
        {
            get
            {
                return EntityType.Ellipse;
            }
        }

        protected override bool paramEq
        {
            get
            {
                return this.curveStartAngle == this.curveEndAngle;
            }
        }

        public double Angle
        {
            get
            {
                return this.angle;
            }
            set
            {
                this.angle = value;
            }
        }

        public double Ratio
        {
            get
            {
                return this.ratio;
            }
            set
            {
                this.ratio = value;
            }
        }

        public DPoint RadPt
        {
            get
            {
                return this.radiusPoint;
            }
            set
            {
                this.radiusPoint = value;
            }
        }

        #endregion

        #region  Constructors

        public CADEllipse()
        {
            // Starts true so the first Loaded call applies the pre-extrusion exactly once.
            this.extrusionPending = true;
        }

        #endregion

        #region  Public Methods

        public override void Loaded( CADConverter AConverter )
        {
            // The flag is cleared before transforming, so later Loaded calls do not transform the
            // center and axis again.
            if ( this.extrusionPending && DPoint.Extruded( this.Extrusion ) )
            {
                this.extrusionPending = false;
                CADExtrusion.DoPreExtrusion( ref ( ( CADPenLine )this ).StartPoint, this.Extrusion );
                CADExtrusion.DoPreExtrusion( ref this.radiusPoint, this.Extrusion );
            }
            // Radius and angle come only from X and Y. Angle is in radians: RadPt (3,4) gives
            // Radius 5 and angle ≈ 0.927.
            this.Radius = System.Math.Sqrt( this.radiusPoint.X * this.radiusPoint.X + this.radiusPoint.Y * this.radiusPoint.Y );
            this.angle = System.Math.Atan2( this.radiusPoint.Y, this.radiusPoint.X );
            base.Loaded( AConverter );
        }

        #endregion

        #region  Internal Methods

        internal override void RefreshGeometry()
        {
            base.RefreshGeometry();
            // For angles running past a full turn, the raw angles are used and the end is capped
            // at start + 360. Start 10 and end 400 give a curve end of 370.
            if ( this.EndAngleRaw > this.StartAngleRaw && this.EndAngleRaw >= 360 )
            {
                this.curveStartAngle = this.StartAngleRaw;
                this.curveEndAngle = this.EndAngleRaw;
                if ( this.curveEndAngle > this.curveStartAngle + 360 )
                {
                    this.curveEndAngle = this.curveStartAngle + 360;
                }
            }
            this.minorRadius = this.majorRadius * this.ratio;
            // A near-zero radius cannot be divided by, so the axis falls back to sine 1 and cosine
            // 0.
            if ( System.Math.Abs( this.Radius ) <= 1E-10 )
            {
                this.axisSin = 1;
                this.axisCos = 0;
                return;
            }
            this.axisSin = this.radiusPoint.Y / this.Radius;
            this.axisCos = this.radiusPoint.X / this.Radius;
        }
        #endregion
    }
}
