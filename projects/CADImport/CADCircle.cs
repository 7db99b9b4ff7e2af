using System;

namespace CADImport
{
    /// <summary>
    /// Circle entity: Point is the center (in object coordinates, mapped through Extrusion when
    /// the points are built) and Radius the radius. CADArc and CADEllipse extend it; they draw the
    /// same curve between two angles and, for the ellipse, with two semi-axes.
    /// </summary>
    [Serializable]
    public class CADCircle : CADPolylineBase
    {
        #region  Local Variables

        private double radius;

        /// <summary>
        /// Major semi-axis the points are built with (the radius for circles and arcs).
        /// </summary>
        internal double majorRadius;

        /// <summary>
        /// Minor semi-axis the points are built with (the radius for circles and arcs).
        /// </summary>
        internal double minorRadius;

        /// <summary>
        /// Start angle, in degrees, the points are built from.
        /// </summary>
        internal double curveStartAngle;

        /// <summary>
        /// End angle, in degrees, the points are built to; above curveStartAngle.
        /// </summary>
        internal double curveEndAngle;

        /// <summary>
        /// Sine of the direction of the major axis.
        /// </summary>
        internal double axisSin;

        /// <summary>
        /// Cosine of the direction of the major axis.
        /// </summary>
        internal double axisCos;

        #endregion

        #region  Constructors

        public CADCircle()
        {
            // A circle is a closed curve; CADArc clears the flag when it loads.
            this.Closed = true;
            this.curveStartAngle = 0;
            this.curveEndAngle = 360;
            this.axisCos = 1;
        }

        #endregion

        #region  Public Methods

        public override void AssignEntity( CADEntity source )
        {
            base.AssignEntity( source );
            CADCircle circle = source as CADCircle;
            if ( circle != null )
            {
                this.radius = circle.radius;
                this.majorRadius = circle.majorRadius;
                this.minorRadius = circle.minorRadius;
                this.curveStartAngle = circle.curveStartAngle;
                this.curveEndAngle = circle.curveEndAngle;
                this.axisSin = circle.axisSin;
                this.axisCos = circle.axisCos;
            }
        }

        /// <summary>
        /// Moves the center; the points are then rebuilt by the converter.
        /// </summary>
        public override bool ChangeEntity( double dx, double dy, double dz, CADConverter conv )
        {
            this.Point = new DPoint( this.Point.X + dx, this.Point.Y + dy, this.Point.Z + dz );
            conv.Loads( this );
            return true;
        }

        #endregion

        #region  Internal Methods

        /// <summary>
        /// Sets the values the points are built from: for a circle both semi-axes are the radius,
        /// the sweep is a full turn from 0 degrees and the major axis runs along X. Subclasses
        /// change them for their angles and axes.
        /// </summary>
        internal virtual void RefreshGeometry()
        {
            this.majorRadius = this.radius;
            this.minorRadius = this.radius;
            this.curveStartAngle = 0;
            this.curveEndAngle = 360;
            this.axisSin = 0;
            this.axisCos = 1;
        }

        /// <summary>
        /// Keeps the sweep positive: the end angle is raised by whole turns until it is not below
        /// the start angle.
        /// </summary>
        protected virtual void CorrectArcAngles()
        {
            while ( this.curveEndAngle < this.curveStartAngle )
            {
                this.curveEndAngle += 360;
            }
        }

        /// <summary>
        /// Fills the poly points along the curve, from curveStartAngle to curveEndAngle, with as many segments as the
        /// converter gives for a full circle (fewer for a part of it, at least four). A closed full
        /// curve does not repeat its first point. The points are mapped through the extrusion.
        /// </summary>
        protected override void ReloadPolyPoints()
        {
            base.ReloadPolyPoints();
            this.RefreshGeometry();
            this.CorrectArcAngles();
            double sweep = ( this.paramEq ? 360 : this.curveEndAngle - this.curveStartAngle );
            int parts = ( this.converter != null ? this.converter.NumberOfPartsInCircle : 47 );
            if ( parts < 4 )
            {
                parts = 4;
            }
            int segments = ( int )Math.Ceiling( parts * Math.Abs( sweep ) / 360.0 );
            if ( segments < 4 )
            {
                segments = 4;
            }
            bool fullClosed = this.Closed && Math.Abs( sweep ) >= 360;
            int last = ( fullClosed ? segments - 1 : segments );
            DPoint center = this.Point;
            bool extruded = DPoint.Extruded( this.Extrusion );
            for ( int i = 0; i <= last; i++ )
            {
                double angle = CADMath.Radian( this.curveStartAngle + sweep * i / segments );
                double x = this.majorRadius * Math.Cos( angle );
                double y = this.minorRadius * Math.Sin( angle );
                DPoint point = new DPoint( center.X + x * this.axisCos - y * this.axisSin, center.Y + x * this.axisSin + y * this.axisCos, center.Z );
                if ( extruded )
                {
                    CADExtrusion.DoExtrusion( ref point, this.Extrusion );
                }
                this.polyPoints.Add( point );
            }
        }

        /// <summary>
        /// A dashed line type is laid along the whole curve; solid lines and thickness are handled
        /// by the base class.
        /// </summary>
        protected override void CreateDottedList()
        {
            if ( !this.Lines.IsSolid() && this.polyPoints.Count > 1 )
            {
                this.dottedPoints = new CADCollection<DPoint>();
                // Curve appends the first point to a closed list, so it gets a copy.
                this.Lines.Curve( new CADCollection<DPoint>( this.polyPoints ), this.dottedPoints, this.Closed );
            }
            base.CreateDottedList();
        }

        #endregion

        #region  Public Properties

        public override EntityType EntType
        {
            get
            {
                return EntityType.Circle;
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

        /// <summary>
        /// True when the start and end angles are the same, which is drawn as a full turn.
        /// </summary>
        protected virtual bool paramEq
        {
            get
            {
                return this.curveStartAngle == this.curveEndAngle;
            }
        }

        #endregion
    }
}
