using System;

namespace CADImport
{
    /// <summary>
    /// Base of the entities that are drawn as a list of points: polylines, splines, circles, arcs,
    /// ellipses and wipeouts. A subclass fills the poly points (in world coordinates) in
    /// ReloadPolyPoints; this class then builds the points to draw (DottedSingPoints) and the box.
    /// </summary>
    [Serializable]
    public class CADPolylineBase : CADPenLine
    {
        #region  Local Variables

        /// <summary>
        /// Flag bit 1: the polyline is closed (for a mesh: closed in the M direction).
        /// </summary>
        internal const byte ClosedFlag = 1;

        /// <summary>
        /// Flag bit 32: a polygon mesh is closed in the N direction.
        /// </summary>
        internal const byte MeshNClosedFlag = 32;

        /// <summary>
        /// Poly points in world coordinates.
        /// </summary>
        internal CADCollection<DPoint> polyPoints;

        /// <summary>
        /// Points to draw: a copy of the poly points for a solid line type, the dash segments (in
        /// pairs) otherwise, or two rows (base and raised) when the entity has a thickness.
        /// </summary>
        [NonSerialized]
        internal CADCollection<DPoint> dottedPoints;

        /// <summary>
        /// Flags (DXF group 70).
        /// </summary>
        internal byte arc;

        /// <summary>
        /// Bounding box of the points, built by ApplyBox.
        /// </summary>
        internal DRect pointsBox;

        /// <summary>
        /// Set by CADPolyLine when the line type pattern is laid along the whole polyline.
        /// </summary>
        internal bool are;

        #endregion

        #region  Constructors

        public CADPolylineBase()
        {
            this.polyPoints = new CADCollection<DPoint>();
            this.dottedPoints = new CADCollection<DPoint>();
            this.pointsBox = DRect.BadRect;
        }

        #endregion

        #region  Public Methods

        public override void Dispose()
        {
            if ( this.polyPoints != null )
            {
                this.polyPoints.Clear();
            }
            this.polyPoints = null;
            if ( this.dottedPoints != null )
            {
                this.dottedPoints.Clear();
            }
            this.dottedPoints = null;
            base.Dispose();
        }

        /// <summary>
        /// Copies the flags, the poly points, the points to draw and the box. The point lists are
        /// copied, not shared.
        /// </summary>
        public override void AssignEntity( CADEntity source )
        {
            base.AssignEntity( source );
            CADPolylineBase poly = source as CADPolylineBase;
            if ( poly != null )
            {
                this.arc = poly.arc;
                this.are = poly.are;
                this.pointsBox = poly.pointsBox;
                this.polyPoints = ( poly.polyPoints != null ? new CADCollection<DPoint>( poly.polyPoints ) : new CADCollection<DPoint>() );
                this.dottedPoints = ( poly.dottedPoints != null ? new CADCollection<DPoint>( poly.dottedPoints ) : null );
            }
        }

        /// <summary>
        /// Rebuilds the points: the subclass fills the poly points, then the points to draw and the
        /// box are built with the line type scaled by the drawing and entity scales. The point of
        /// the entity (CADPenLine.Point) is left in object coordinates.
        /// </summary>
        public override void Loaded( CADConverter AConverter )
        {
            this.ChangeHandle( AConverter );
            if ( this.Layer == null )
            {
                this.Layer = AConverter.LayerByName( "0" );
            }
            SGLines lines = this.Lines;
            // The pattern can be shared by other entities, so its scale is put back afterwards.
            double scale = lines.Scale;
            lines.Scale = AConverter.LScale * this.LineTypeScale;
            try
            {
                this.ReloadPolyPoints();
                this.RebuildGeometry( DPoint.Empty );
            }
            finally
            {
                lines.Scale = scale;
            }
        }

        /// <summary>
        /// Recomputes the box from the poly points, including the raised copies when the entity
        /// has a thickness. With no points the box stays bad (no extent).
        /// </summary>
        public virtual void ApplyBox()
        {
            DRect box = DRect.BadRect;
            CADCollection<DPoint> points = this.polyPoints;
            if ( points != null && points.Count > 0 )
            {
                box = new DRect( points[0].X, points[0].Y, points[0].Z, points[0].X, points[0].Y, points[0].Z );
                DPoint offset = this.ThicknessOffset();
                bool thick = this.ZThick != 0;
                for ( int i = 0; i < points.Count; i++ )
                {
                    box.Expand( points[i] );
                    if ( thick )
                    {
                        box.Expand( points[i] + offset );
                    }
                }
            }
            this.pointsBox = box;
        }

        #endregion

        #region  Protected and Internal Methods

        /// <summary>
        /// Clears the poly points; subclasses call this first and then add their points.
        /// </summary>
        protected virtual void ReloadPolyPoints()
        {
            if ( this.polyPoints == null )
            {
                this.polyPoints = new CADCollection<DPoint>();
            }
            this.polyPoints.Clear();
        }

        /// <summary>
        /// Moves the given points by the elevation of the entity; entities without an elevation
        /// leave them as they are.
        /// </summary>
        protected virtual void DoElevation( CADCollection<DPoint> points )
        {
        }

        /// <summary>
        /// Builds the points to draw from the poly points. With a thickness they are two rows, the
        /// points and the same points raised along the extrusion, which are drawn as a 2 x N mesh;
        /// with a dashed line type the rows are the dashes made by the subclass, in pairs.
        /// With a solid line type they are a copy of the poly points. Otherwise the dashes made by
        /// the subclass are kept.
        /// </summary>
        protected virtual void CreateDottedList()
        {
            if ( this.dottedPoints == null )
            {
                this.dottedPoints = new CADCollection<DPoint>();
            }
            if ( this.IsPolyZThickness )
            {
                DPoint offset = this.ThicknessOffset();
                if ( !this.Lines.IsSolid() )
                {
                    int dashes = ( this.dottedPoints.Count >> 1 ) << 1;
                    this.dottedPoints.RemoveRange( dashes, this.dottedPoints.Count - dashes );
                    for ( int i = 0; i < dashes; i++ )
                    {
                        this.dottedPoints.Add( this.dottedPoints[i] + offset );
                    }
                    return;
                }
                this.dottedPoints.Clear();
                int count = this.polyPoints.Count;
                // A closed entity repeats its first point so that the closing side is drawn too.
                bool close = this.Closed && count > 1;
                for ( int i = 0; i < count; i++ )
                {
                    this.dottedPoints.Add( this.polyPoints[i] );
                }
                if ( close )
                {
                    this.dottedPoints.Add( this.polyPoints[0] );
                }
                for ( int i = 0; i < count; i++ )
                {
                    this.dottedPoints.Add( this.polyPoints[i] + offset );
                }
                if ( close )
                {
                    this.dottedPoints.Add( this.polyPoints[0] + offset );
                }
                return;
            }
            if ( this.Lines.IsSolid() )
            {
                this.dottedPoints.Clear();
                this.dottedPoints.AddRange( this.polyPoints );
            }
        }

        /// <summary>
        /// Builds the points to draw and the box once the poly points are filled. The elevation is
        /// applied to the poly points and to dashes already made from them. The argument is the
        /// base point of the line type pattern; subclasses that lay dashes use it.
        /// </summary>
        internal virtual void RebuildGeometry( DPoint a )
        {
            // An entity without points has nothing to raise (CADPolyLine reads its first vertex).
            if ( this.polyPoints.Count > 0 )
            {
                this.DoElevation( this.polyPoints );
            }
            if ( this.polyPoints.Count > 0 && this.dottedPoints != null && this.dottedPoints.Count > 0 && !this.Lines.IsSolid() )
            {
                this.DoElevation( this.dottedPoints );
            }
            this.CreateDottedList();
            this.ApplyBox();
        }

        /// <summary>
        /// Rebuilds the points to draw and the box after a subclass has put its poly points in
        /// directly.
        /// </summary>
        protected void RebuildPolyline()
        {
            this.CreateDottedList();
            this.ApplyBox();
        }

        /// <summary>
        /// The vector from a point to its raised copy: ZThick along the unit extrusion.
        /// </summary>
        private DPoint ThicknessOffset()
        {
            DPoint normal = this.Extrusion;
            double length = Math.Sqrt( normal.X * normal.X + normal.Y * normal.Y + normal.Z * normal.Z );
            if ( length < 1E-12 )
            {
                return new DPoint( 0, 0, this.ZThick );
            }
            double k = this.ZThick / length;
            return new DPoint( normal.X * k, normal.Y * k, normal.Z * k );
        }

        #endregion

        #region  Public Properties

        public override DRect Box
        {
            get
            {
                return this.pointsBox;
            }
            set
            {
                this.pointsBox = value;
            }
        }

        /// <summary>
        /// Number of points that define the entity: its vertices when it has any, otherwise its
        /// poly points.
        /// </summary>
        public override int Count
        {
            get
            {
                CADEntityCollection entities = this.Entities;
                if ( entities != null )
                {
                    return entities.Count;
                }
                return ( this.polyPoints != null ? this.polyPoints.Count : 0 );
            }
        }

        public byte Flags
        {
            get
            {
                return this.arc;
            }
            set
            {
                this.arc = value;
            }
        }

        public bool Closed
        {
            get
            {
                return ( this.arc & ClosedFlag ) != 0;
            }
            set
            {
                if ( value )
                {
                    this.arc = ( byte )( this.arc | ClosedFlag );
                    return;
                }
                this.arc = ( byte )( this.arc & ~ClosedFlag );
            }
        }

        /// <summary>
        /// A polygon mesh is closed in the M direction (flag bit 1).
        /// </summary>
        public bool IsMeshMClosed
        {
            get
            {
                return ( this.arc & ClosedFlag ) != 0;
            }
        }

        /// <summary>
        /// A polygon mesh is closed in the N direction (flag bit 32).
        /// </summary>
        public bool IsMeshNClosed
        {
            get
            {
                return ( this.arc & MeshNClosedFlag ) != 0;
            }
        }

        /// <summary>
        /// Only polylines with M x N vertices are meshes; CADPolyLine decides that.
        /// </summary>
        public virtual bool IsPolygonMesh
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// True when the entity has a thickness; its points to draw are then the two rows made by
        /// CreateDottedList.
        /// </summary>
        public bool IsPolyZThickness
        {
            get
            {
                return this.ZThick != 0 && !this.IsPolygonMesh;
            }
        }

        public CADCollection<DPoint> PolyPoints
        {
            get
            {
                return this.polyPoints;
            }
        }

        public CADCollection<DPoint> DottedSingPoints
        {
            get
            {
                return this.dottedPoints;
            }
            set
            {
                this.dottedPoints = value;
            }
        }

        #endregion
    }
}
