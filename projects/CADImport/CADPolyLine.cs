/*
 * Polyline entity whose CADVertex children (vertexCollection, exposed as Entities and Vertexes)
 * are turned into drawable geometry. RebuildGeometry first checks whether the line pattern fits,
 * then RebuildEntities resets the derived lists. BuildOutline converts the vertices into
 * polyPoints, with bulge arcs expanded to point runs. It also adds dashed points to dottedPoints,
 * polyface indices to polyFaceIndexes and, in import mode, CADLine/CADArc segments to
 * lineSegments. BuildWidthOutline then searches those points to emit four-corner outlines for
 * segments with width into arrows, and ApplyBox widens the bounds to include them.
 * BuildWidthOutline must run after BuildOutline because it finds vertex positions inside the
 * generated points.
 */
using System;
using CADImport.Professional;
using CADImport.FaceModule;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace CADImport
{
    [Serializable]
    public class CADPolyLine : CADPolylineBase
    {
        #region  Local Variables

        /// <summary>
        /// Width-outline corners, four per straight segment and four per arc sub-step. Rebuilt by
        /// BuildWidthOutline and included in the bounds by ApplyBox.
        /// </summary>
        private CADCollection<DPoint> arrows;

        /// <summary>
        /// Backing list for Entities and Vertexes. AddEntity and AssignEntity only ever add
        /// CADVertex instances to it.
        /// </summary>
        internal CADEntityCollection vertexCollection;

        /// <summary>
        /// Mesh dimensions. When meshM·meshN equals the vertex count, BuildOutline collects the raw
        /// points without building segments.
        /// </summary>
        private int meshM;

        private int meshN;

        /// <summary>
        /// Four indices per polyface vertex (flags exactly 128), created on first use.
        /// </summary>
        internal List<int> polyFaceIndexes;

        /// <summary>
        /// Sub-entities created only in ImportMode.Import, one CADLine per straight segment and one
        /// CADArc per bulged segment.
        /// </summary>
        internal CADEntityCollection lineSegments;

        /// <summary>
        /// Becomes globalWidth in BuildWidthOutline when the first vertex has no start width and no
        /// global width is set.
        /// </summary>
        internal float defaultWidth;

        internal float defaultEndWidth;

        internal double elevation;

        /// <summary>
        /// When non-zero, replaces every vertex's start and end width (see GetWidths and
        /// HasZeroWidth).
        /// </summary>
        private float globalWidth;

        #endregion

        #region  Public Methods

        public override void Dispose()
        {
            // Each collection is disposed and then dropped. The base disposes last.
            CADConst.DisposeObject( this.arrows );
            CADConst.DisposeObject( this.vertexCollection );
            this.arrows = null;
            this.vertexCollection = null;
            if ( this.polyFaceIndexes != null )
            {
                this.polyFaceIndexes.Clear();
            }
            this.polyFaceIndexes = null;
            CADConst.DisposeObject( this.lineSegments );
            this.lineSegments = null;
            base.Dispose();
        }

        protected override void DoElevation( CADCollection<DPoint> points )
        {
            // Applies only when the first vertex sits at Z ≈ 0, so points that already carry a
            // height are not shifted. Requires at least one vertex. Example: elevation 5 with no
            // extrusion adds 5 to every point's Z.
            if ( this.elevation != 0 && System.Math.Abs( ( ( CADVertex )this.Vertexes[0] ).Point.Z ) < 1E-06 )
            {
                DPoint dPoint = new DPoint( 0, 0, this.elevation );
                if ( DPoint.Extruded( this.Extrusion ) )
                {
                    CADConst.ccv( ref dPoint, this.Extrusion );
                }
                int count = points.Count;
                for ( int i = 0; i < count; i++ )
                {
                    points[i] = points[i] + dPoint;
                }
            }
        }

        #endregion

        #region  Public Properties

        public float GlobalWidth
        {
            get
            {
                return this.globalWidth;
            }
            set
            {
                this.globalWidth = value;
            }
        }

        public bool IsPlinegen
        {
            get
            {
                // Bit 128 of the arc flags byte. The 65407 mask clears that bit, and the byte cast
                // keeps the low eight bits: flags 1 become 129 when set and return to 1 when
                // cleared.
                return ( this.arc & 128 ) != 0;
            }
            set
            {
                if ( value )
                {
                    this.arc = ( byte )( this.arc & 65407 | 128 );
                    return;
                }
                this.arc = ( byte )( this.arc & 65407 );
            }
        }

        public override bool IsPolygonMesh
        {
            get
            {
                // A mesh needs both M and N above 1. Once points exist their count must also
                // match: M=3 and N=4 need exactly 12 points.
                bool flag = ( this.MeshM <= 1 ? false : this.MeshN > 1 );
                if ( this.PolyPoints != null )
                {
                    flag = ( !flag ? false : this.MeshN * this.MeshM == this.PolyPoints.Count );
                }
                return flag;
            }
        }

        #endregion

        #region  Constructors

        public override void AssignEntity( CADEntity source )
        {
            // The base copy runs first, then vertices are deep-copied. Each new CADVertex is added
            // to the collection before its data is copied in.
            base.AssignEntity( source );
            if ( source is CADPolyLine )
            {
                this.vertexCollection.Clear();
                CADPolyLine cADPolyLine = source as CADPolyLine;
                this.defaultWidth = cADPolyLine.defaultWidth;
                this.defaultEndWidth = cADPolyLine.defaultEndWidth;
                this.globalWidth = cADPolyLine.globalWidth;
                this.Box = source.Box;
                for ( int i = 0; i < cADPolyLine.vertexCollection.Count; i++ )
                {
                    CADVertex cADVertex = new CADVertex();
                    this.vertexCollection.Add( cADVertex );
                    cADVertex.AssignEntity( cADPolyLine.vertexCollection[i] );
                }
                this.MeshM = cADPolyLine.MeshM;
                this.MeshN = cADPolyLine.MeshN;
            }
        }

        internal override bool LoadFromPoints( DPoint[] p, CADConverter converter )
        {
            // Overwrites vertices from the last index down to 0. p must not be longer than the
            // vertex list. Vertices beyond p.Length keep their positions.
            int length = p.Length - 1;
            while ( length >= 0 )
            {
                ( ( CADVertex )this.Entities[length] ).Point = p[length];
                length--;
            }
            converter.Loads( this );
            return true;
        }

        public override bool ChangeEntity( double dx, double dy, double dz, CADConverter conv )
        {
            // Moves every vertex by the same offset, then reloads through the converter so derived
            // geometry is rebuilt.
            for ( int i = 0; i < this.Entities.Count; i++ )
            {
                CADVertex item = ( CADVertex )this.Entities[i];

                DPoint point = item.Point;
                item.Point = new DPoint( point.X + dx, point.Y + dy, point.Z + dz );
            }
            conv.Loads( this );
            return true;
        }

        public override void DrawEntityTrace( int dx, int dy, CADImage img, System.Windows.Forms.Control control )
        {
            CADVertex item;
            System.Drawing.Point point = new System.Drawing.Point();
            int count = 0;
            // A closed polyline gets one extra screen point repeating the first, so the XOR trace
            // also draws the closing edge. Three vertices give four points.
            if ( this.Closed )
            {
                count++;
            }

            Point[] ps = new Point[this.Entities.Count + count];

            for ( int i = 0; i < this.Entities.Count; i++ )
            {
                item = ( CADVertex )this.Entities[i];
                // Vertex points are mapped to screen coordinates and shifted by the drag offset.
                point = img.GDIPainter.GetPoint( item.Point );
                point.X += dx;
                point.Y += dy;
                ps[i] = point;
            }
            if ( this.Closed )
            {
                ps[this.Entities.Count] = ps[0];
            }
            PenXorDrawing.DrawXORLines( ps, control );
        }

        internal override void AddMarkers( CADCollection<CADImport.Professional.Marker> markers )
        {
            // When CADImage.hft() is true, no markers are added.
            if ( CADImage.hft() )
            {
                return;
            }
            // One marker with code 10 per vertex index, for Count vertices. With a non-default
            // extrusion the marker positions are transformed first.
            int num = this.Count;
            if ( DPoint.Extruded( this.Extrusion ) )
            {
                for ( int i = 0; i < num; i++ )
                {
                    DPoint point = ( ( CADVertex )this.Entities[i] ).Point;
                    CADExtrusion.DoExtrusion( ref point, this.Extrusion );
                    markers.Add( new CADImport.Professional.Marker( this, 10, i, point ) );
                }
                return;
            }
            for ( int j = 0; j < num; j++ )
            {
                markers.Add( new CADImport.Professional.Marker( this, 10, j, ( ( CADVertex )this.Entities[j] ).Point ) );
            }
        }

        #endregion

        #region  Public Properties

        public override EntityType EntType
        {
            get
            {
                return EntityType.Polyline;
            }
        }

        public override double LineWeight
        {
            get
            {
                return this.Weight;
            }
            set
            {
                this.Weight = value;
            }
        }

        public CADCollection<DPoint> Arrows
        {
            get
            {
                return this.arrows;
            }
            set
            {
                this.arrows = value;
            }
        }

        public bool IsPolyFaceMesh
        {
            get
            {
                return this.CheckPolyFaceMesh();
            }
        }

        public int MeshM
        {
            get
            {
                return this.meshM;
            }
            set
            {
                this.meshM = value;
            }
        }

        public int MeshN
        {
            get
            {
                return this.meshN;
            }
            set
            {
                this.meshN = value;
            }
        }

        public List<int> PolyFaceVertexIndexes
        {
            get
            {
                return this.polyFaceIndexes;
            }
        }

        public CADEntityCollection PolyLineEntities
        {
            get
            {
                return this.lineSegments;
            }
        }

        public CADEntityCollection Vertexes
        {
            get
            {
                return this.Entities;
            }
        }

        public override System.Drawing.Color Color
        {
            get
            {
                return this.color;
            }
            set
            {
                this.color = value;
            }
        }

        public override int Count
        {
            get
            {
                // Returns the base class Count, not vertexCollection.Count. Loops that use Count
                // and loops that use Entities.Count rely on the two agreeing.
                return this.GetBaseCount();
            }
        }

        public override CADEntityCollection Entities
        {
            get
            {
                return this.vertexCollection;
            }
        }

        public override CADLayer Layer
        {
            get
            {
                return this.layer;
            }
            set
            {
                this.layer = value;
            }
        }

        #endregion

        #region  Constructors

        public CADPolyLine()
        {
            // Only the vertex list is created eagerly. arrows, lineSegments, polyFaceIndexes and
            // dottedPoints are created when first needed.
            this.vertexCollection = new CADEntityCollection();
        }

        private int GetBaseCount()
        {
            return base.Count;
        }
        #endregion

        #region  Private Methods

        private bool CheckPolyFaceMesh()
        {
            // No polyface vertex has been collected yet, so the polyline cannot be a polyface
            // mesh.
            if ( this.polyFaceIndexes == null )
            {
                return false;
            }
            // Requires the flags byte to be exactly 64. Because AddPolyFaceIndexes adds four
            // indices at a time, any collected polyface vertex satisfies the second condition.
            return this.arc == 64 && ( ( this.meshM > 1 && this.meshN >= 1 ) || this.polyFaceIndexes.Count >= 2 );
        }

        #endregion

        #region  Private Methods

        private bool IsSplineFrameVertex( CADVertex vert )
        {
            // Vertices with bit 16 set are skipped entirely by BuildOutline.
            return ( vert.Flags & 16 ) != 0;
        }

        private bool IsPolyFaceVertex( CADVertex vert )
        {
            // An exact comparison, so a vertex with 128 plus any other bit is treated as an
            // ordinary point.
            return vert.Flags == 128;
        }

        private void AddPolyPoint( DPoint p )
        {
            this.polyPoints.Add( p );
        }

        private void AddPolyFaceIndexes( int i )
        {
            if ( this.polyFaceIndexes == null )
            {
                this.polyFaceIndexes = new System.Collections.Generic.List<int>();
            }
            // Each polyface vertex contributes its four indices in order 1 to 4.
            this.polyFaceIndexes.Add( ( ( CADVertex )this.Vertexes[i] ).PolyFaceVertexIndex1 );
            this.polyFaceIndexes.Add( ( ( CADVertex )this.Vertexes[i] ).PolyFaceVertexIndex2 );
            this.polyFaceIndexes.Add( ( ( CADVertex )this.Vertexes[i] ).PolyFaceVertexIndex3 );
            this.polyFaceIndexes.Add( ( ( CADVertex )this.Vertexes[i] ).PolyFaceVertexIndex4 );
        }

        private void ExtrudePoint( ref DPoint a )
        {
            // Leaves the point untouched for a default extrusion.
            if ( DPoint.Extruded( this.Extrusion ) )
            {
                CADExtrusion.DoExtrusion( ref a, this.Extrusion );
            }
        }

        private void AddLineSegment( DPoint a, DPoint b )
        {
            CADLine cADLine = new CADLine();
            // OnCreate runs before the style is copied and Loads runs after the end points are
            // set. The polyline's converter must be non-null here.
            this.converter.OnCreate( cADLine );
            cADLine.Color = this.Color;
            cADLine.LineType = this.LineType;
            cADLine.LineTypeScale = this.LineTypeScaleFactor;
            cADLine.Layer = this.layer;
            cADLine.Visibility = this.visibility;
            cADLine.StartPoint = a;
            cADLine.EndPoint = b;
            this.converter.Loads( cADLine );
            if ( this.lineSegments == null )
            {
                this.lineSegments = new CADEntityCollection();
            }
            this.lineSegments.Add( cADLine );
        }

        private void AppendPoints( CADCollection<DPoint> list1, CADCollection<DPoint> list2 )
        {
            // Appends the first list onto the second. Note the argument order: source first,
            // target second.
            list2.AddRange( list1 );
        }

        private double GetAngle( double x1, double y1, double x2, double y2 )
        {
            // Angle from (x1,y1) toward (x2,y2), mapped into [0, 2π). For example, straight down
            // gives −π/2, which becomes 3π/2.
            double num = System.Math.Atan2( y2 - y1, x2 - x1 );
            if ( num < 0 )
            {
                num = num + 6.283185307179586;
            }
            return num;
        }

        private void AddArcPoints( DPoint p1, DPoint p2, double bulge, CADCollection<DPoint> points, int index, int new_seg )
        {
            int num;
            CADArc cADArc;
            double x;
            double y;
            double num1;
            double num2;
            double num3;
            double num4;
            double num5;
            double num10;
            double num6;
            double num7;
            double num8;
            double num9;
            double num11;
            DPoint dPoint;

            // Bulge geometry: x,y is the chord midpoint and num6,num7 the half-chord vector h.
            // num2,num3 is the arc's midpoint, found by offsetting the chord midpoint by bulge
            // times h turned left. The center lies (1 − b²)/(2b)·|h| from the chord midpoint on
            // the opposite side, so bulge must not be zero. Example: (1,0) to (−1,0) with bulge 1
            // gives arc midpoint (0,1), center (0,0) and radius 1.
            x = (p1.X + p2.X) / 2;
            y = (p1.Y + p2.Y) / 2;
            num1 = p1.Z;
            num5 = (p2.Z - num1) / 15.0;
            num4 = bulge;

            num6 = p1.X - x;
            num7 = p1.Y - y;
            num2 = x - num4 * num7;
            num3 = y + num4 * num6;
            num4 = (1 - num4 * num4) / 2 / num4;
            x = x + num4 * num7;
            y = y - num4 * num6;
            num6 = num2 - x;
            num7 = num3 - y;
            num4 = System.Math.Sqrt( num6 * num6 + num7 * num7 );
            num8 = this.GetAngle( x, y, p1.X, p1.Y );
            num9 = this.GetAngle( x, y, p2.X, p2.Y );
            // For positive bulge the start angle is kept below the end angle, and for negative
            // bulge above it. The per-step change below then turns counter-clockwise or clockwise
            // respectively. In the semicircle example, start 0 and end π step upward through
            // (0,1).
            if ( bulge > 0 && num8 > num9 )
            {
                num8 = num8 - 6.283185307179586;
            }
            if ( bulge < 0 && num8 < num9 )
            {
                num9 = num9 - 6.283185307179586;
            }
            if ( this.converter.ImportMode == ImportMode.Import )
            {
                cADArc = new CADArc();
                this.converter.OnCreate( cADArc );
                cADArc.Color = this.Color;
                cADArc.LineType = this.LineType;
                cADArc.LineTypeScaleFactor = this.LineTypeScaleFactor;
                cADArc.Layer = this.layer;
                cADArc.Visibility = this.visibility;
                // The arc entity is built from the point data as passed in, with center Z set to
                // 0. If the converted angles come out reversed, the raw fields are swapped.
                cADArc.Point = new DPoint( x, y, 0 );
                cADArc.Radius = num4;
                cADArc.StartAngle = CADConst.ccv( num9 );
                cADArc.EndAngle = CADConst.ccv( num8 );
                if ( cADArc.StartAngle > cADArc.EndAngle )
                {
                    CADMath.SwapDouble( ref cADArc.StartAngleRaw, ref cADArc.EndAngleRaw );
                }
                this.converter.Loads( cADArc );
                if ( this.lineSegments == null )
                {
                    this.lineSegments = new CADEntityCollection();
                }
                this.lineSegments.Add( cADArc );
            }
            // Emits p1, new_seg − 1 interior points and p2: 48 points when new_seg is 47. Z starts
            // at p1.Z and rises by one fifteenth of the Z difference per interior point.
            points.Add( p1 );
            num9 = (num8 - num9) / new_seg;
            for ( num = 0; num < new_seg - 1; num++ )
            {
                num8 = num8 - num9;
                num10 = System.Math.Sin( num8 );
                num11 = System.Math.Cos( num8 );
                dPoint = new DPoint( x + num4 * num11, y + num4 * num10, num1 );
                points.Add( dPoint );
                num1 = num1 + num5;
            }
            points.Add( p2 );
        }

        internal void BuildOutline( DPoint a )
        {
            int i;
            DPoint dPoint;
            DPoint dPoint1;
            double num;
            int num1;
            // Pattern generation over the whole polyline needs the plinegen flag, more than two
            // vertices and a pattern fit (are, set in RebuildGeometry).
            bool isPlinegen = this.IsPlinegen && this.Count > 2 && this.are;
            // Mesh case: points and polyface indices are collected as they are, with no segments,
            // arcs, extrusion or dashing.
            bool flag1 = this.meshM * this.meshN == this.Entities.Count;
            // Dashed output is produced only for a non-solid line pattern.
            bool flag2 = !this.Lines.IsSolid();
            int count;
            if ( flag1 )
            {
                count = this.Entities.Count;
                i = 0;
                while ( i < count )
                {
                    if ( !this.IsSplineFrameVertex( ( CADVertex )this.Vertexes[i] ) )
                    {
                        if ( !this.IsPolyFaceVertex( ( CADVertex )this.Vertexes[i] ) )
                        {
                            this.AddPolyPoint( ( ( CADVertex )this.Vertexes[i] ).point );
                        }
                        else
                        {
                            this.AddPolyFaceIndexes( i );
                        }
                    }
                    i++;
                }
                return;
            }
            if ( this.converter != null )
            {
                // Sub-steps per bulge arc. Falls back to 47 without a converter.
                num1 = this.converter.NumberOfPartsInCircle;
            }
            else
            {
                num1 = 47;
            }
            if ( this.dottedPoints == null )
            {
                this.dottedPoints = new CADCollection<DPoint>();
            }
            else
            {
                CADConst.ccx( this.dottedPoints );
            }
            CADCollection<DPoint> dPoints = new CADCollection<DPoint>();
            CADCollection<DPoint> dPoints1 = new CADCollection<DPoint>();
            int count1 = this.Entities.Count;
            this.Lines.ResetCarryIndex();
            i = 0;
            while ( i < count1 )
            {
                if ( !this.IsSplineFrameVertex( ( CADVertex )this.Vertexes[i] ) )
                {
                    if ( !this.IsPolyFaceVertex( ( CADVertex )this.Vertexes[i] ) )
                    {
                        dPoint = ( ( CADVertex )this.Vertexes[i] ).point;
                        num = ( ( CADVertex )this.Vertexes[i] ).Bulge;
                        // The last vertex only closes back to vertex 0 when the polyline or its N
                        // direction is closed. Otherwise it is added alone and the loop moves on.
                        if ( i != this.Entities.Count - 1 )
                        {
                            dPoint1 = ( ( CADVertex )this.Vertexes[i + 1] ).point;
                        }
                        else if ( !this.IsMeshNClosed && !this.Closed )
                        {
                            this.ExtrudePoint( ref dPoint );
                            this.AddPolyPoint( dPoint );
                            i++;
                            continue;
                        }
                        else
                        {
                            dPoint1 = ( ( CADVertex )this.Vertexes[0] ).point;
                        }
                        // A segment is built only when CADConst.ccx holds for the two points.
                        // Otherwise only the start point is added.
                        if ( CADConst.ccx( dPoint, dPoint1 ) )
                        {
                            if ( num == 0 )
                            {
                                if ( this.converter.ImportMode == ImportMode.Import )
                                {
                                    // The line segment uses the points before extrusion, while
                                    // polyPoints and dash input receive extruded points.
                                    this.AddLineSegment( dPoint, dPoint1 );
                                }
                                this.ExtrudePoint( ref dPoint );
                                // Only the start point is added here, because the end point is
                                // added when the next vertex is processed.
                                this.AddPolyPoint( dPoint );
                                if ( flag2 )
                                {
                                    this.ExtrudePoint( ref dPoint1 );
                                    // With plinegen, per-segment dashing is skipped and done once
                                    // over all points after the loop, so the pattern runs
                                    // continuously across vertices.
                                    if ( !isPlinegen )
                                    {
                                        this.Lines.DashLine( dPoint, dPoint1, dPoints, a );
                                        this.AppendPoints( dPoints, this.dottedPoints );
                                        dPoints.Clear();
                                    }
                                }
                            }
                            else
                            {
                                // The arc points are generated before extrusion, and so is the
                                // CADArc added to lineSegments. The points are then extruded in
                                // place. They include both end points, so the next vertex's start
                                // is also added again on the following iteration.
                                this.AddArcPoints( dPoint, dPoint1, num, dPoints1, 0, num1 );
                                int num2 = dPoints1.Count;
                                int j = 0;
                                while ( j < num2 )
                                {
                                    DPoint p = dPoints1[j];
                                    this.ExtrudePoint( ref p );
                                    dPoints1[j] = p;
                                    j++;
                                }
                                if ( flag2 && !isPlinegen )
                                {
                                    this.Lines.Curve( dPoints1, dPoints, false );
                                    this.AppendPoints( dPoints, this.dottedPoints );
                                    dPoints.Clear();
                                }
                                this.AppendPoints( dPoints1, this.polyPoints );
                                dPoints1.Clear();
                            }
                        }
                        else
                        {
                            this.ExtrudePoint( ref dPoint );
                            this.AddPolyPoint( dPoint );
                        }
                    }
                    else
                    {
                        this.AddPolyFaceIndexes( i );
                    }
                }
                i++;
            }
            if ( isPlinegen )
            {
                if ( flag2 )
                {
                    // Repeats the first point so the continuous pattern also covers the closing
                    // edge, which leaves polyPoints one point longer.
                    if ( this.Closed )
                    {
                        this.polyPoints.Add( this.polyPoints[0] );
                    }
                    this.Lines.DashPolyline( this.polyPoints, this.dottedPoints, a );
                    this.Lines.TrimPatternEnds( this.polyPoints, this.dottedPoints );
                }
            }
            CADConst.ccv( dPoints1 );
            CADConst.ccv( dPoints );
        }

        public override void ApplyBox()
        {
            // Wide outlines can extend past the centerline points, so every arrows point is added
            // to the bounds after the base box.
            base.ApplyBox();
            if ( this.arrows != null )
            {
                for ( int i = this.arrows.Count - 1; i >= 0; i-- )
                {
                    this.pointsBox.Expand( this.arrows[i] );
                }
            }
        }

        private void AddWidthPoint( CADVertex vert, double w1, double w2, double nx )
        {
            w1 = w1 / 2;
            DPoint dPoint = new DPoint( vert.point.X - nx * w1, vert.point.Y + w2 * w1, vert.point.Z );
            this.arrows.Add( dPoint );
        }

        /// <summary>
        /// Uses the same center construction as AddArcPoints. With (1,0), (−1,0) and bulge 0.5 the
        /// factor is 0.75, giving center (0,−0.75) and radius 1.25. The center keeps p1's Z.
        /// </summary>
        private DPoint GetBulgeCenter( DPoint p1, DPoint p2, double bulge )
        {
            DPoint dPoint = new DPoint();
            DPoint empty = DPoint.Empty;
            empty.X = (p1.X + p2.X) / 2;
            empty.Y = (p1.Y + p2.Y) / 2;
            empty.Z = p1.Z;
            dPoint.Z = (p2.Z - empty.Z) / 15.0;
            double num = bulge;
            dPoint.X = p1.X - empty.X;
            dPoint.Y = p1.Y - empty.Y;
            num = (1 - num * num) / 2 / num;
            empty.X = empty.X + num * dPoint.Y;
            empty.Y = empty.Y - num * dPoint.X;
            return empty;
        }

        private double GetPointAngle( DPoint p1, DPoint p2 )
        {
            // Angle of p1 as seen from p2, in [0, 2π). The argument order is the reverse of
            // GetAngle.
            double num = System.Math.Atan2( p1.Y - p2.Y, p1.X - p2.X );
            if ( num < 0 )
            {
                num = num + 6.283185307179586;
            }
            return num;
        }

        private int IndexOfPoint( DPoint p, int start, CADCollection<DPoint> pts )
        {
            int num = start;
            int count = pts.Count;
            // Linear search from start using exact point equality. Returns −1 when the scan
            // reaches the end of the list.
            while ( num < count && p != pts[num] )
            {
                num++;
            }
            if ( num == pts.Count )
            {
                num = -1;
            }
            return num;
        }

        private void AddOffsetPoint( DPoint p, DPoint normal, int sign )
        {
            DPoint dPoint = new DPoint();
            // Moves the point by sign times the normal in X and Y only, then appends it to arrows,
            // which must already exist.
            dPoint.X = p.X + sign * normal.X;
            dPoint.Y = p.Y + sign * normal.Y;
            dPoint.Z = p.Z;
            this.arrows.Add( dPoint );
        }

        private void GetWidths( CADVertex vert, ref double w1, ref double w2 )
        {
            if ( this.globalWidth == 0 )
            {
                w1 = vert.StartWidth;
                w2 = vert.EndWidth;
                return;
            }
            w1 = ( double )this.globalWidth;
            w2 = ( double )this.globalWidth;
        }

        private void GetDirection( CADVertex vert0, CADVertex vert1, ref double normX, ref double normY, ref double d )
        {
            // Unit direction in XY from vert0 to vert1, with d as the length. A zero-length
            // segment leaves the raw zero vector.
            normX = vert1.Point.X - vert0.Point.X;
            normY = vert1.Point.Y - vert0.Point.Y;
            d = System.Math.Sqrt( normX * normX + normY * normY );
            if ( d != 0 )
            {
                normX = normX / d;
                normY = normY / d;
            }
        }

        private DPoint GetPointAt( CADCollection<DPoint> arc, int arcPtsCount )
        {
            DPoint item;
            if ( arcPtsCount >= arc.Count )
            {
                // An index past the end wraps to the first point, which covers the closing arc of
                // a closed polyline.
                item = arc[0];
            }
            else
            {
                item = arc[arcPtsCount];
            }
            return item;
        }

        /// <summary>
        /// Callers pass width, normX and normY as w1, w2 and n. The point moves half the width
        /// along the left normal (−normY, normX), and a negative width gives the right side. For
        /// example, (0,0), width 2 and direction (1,0) give (0,1). The result is extruded when
        /// needed.
        /// </summary>
        private DPoint GetOffsetPoint( DPoint p, double w1, double w2, double n )
        {
            w1 = w1 / 2;
            DPoint dPoint = new DPoint( p.X - n * w1, p.Y + w2 * w1, p.Z );
            if ( DPoint.Extruded( this.ExtrusionVector ) )
            {
                CADExtrusion.DoExtrusion( ref dPoint, this.ExtrusionVector );
            }
            return dPoint;
        }

        private bool HasZeroWidth( CADVertex vert )
        {
            // True only when the global, start and end widths are all zero.
            if ( this.globalWidth != 0 || vert.StartWidth != 0 )
            {
                return false;
            }
            return vert.EndWidth == 0;
        }

        private CADVertex GetPreviousJoinVertex( CADVertex v, int index )
        {
            CADVertex vert = null;
            CADVertex item;
            // The first segment joins the last vertex only on a closed polyline. The neighbor must
            // be straight and have width, and CADConst.ccx must hold for the two points. Otherwise
            // null is returned and the start is cut square.
            if ( index <= 0 )
            {
                item = ( CADVertex )this.Vertexes[this.Count - 1];
                if ( this.Closed && item.Bulge == 0 && !this.HasZeroWidth( item ) )
                {
                    vert = ( CADVertex )this.Vertexes[this.Entities.Count - 1];
                }
            }
            else
            {
                item = ( CADVertex )this.Vertexes[index - 1];
                if ( item.Bulge == 0 && !this.HasZeroWidth( item ) )
                {
                    vert = ( CADVertex )this.Vertexes[index - 1];
                }
            }
            if ( vert != null && !CADConst.ccx( v.Point, vert.Point ) )
            {
                vert = null;
            }
            return vert;
        }

        private double GetJoinAngle( CADVertex v1, CADVertex v2, CADVertex prevVert )
        {
            // The angle between the directions from v1 to its two neighbors, folded by comparison
            // with 180. For example, 270 becomes 90 while −90 stays −90.
            double num = CADConst.ccv( this.GetPointAngle( prevVert.Point, v1.Point ) - this.GetPointAngle( v2.Point, v1.Point ) );
            if ( System.Math.Abs( num ) < 180 )
            {
                return num;
            }
            return 360 - System.Math.Abs( num );
        }

        private void GetSegmentEdges( CADVertex v1, CADVertex v2, ref double normX, ref double normY, ref double d, ref double w1, ref double w2, BSplines.LinePoints normalP1, BSplines.LinePoints normalP2 )
        {
            // Sets the ref width and direction values to this segment's, then builds its left edge
            // (normalP1) and right edge (normalP2). Each edge runs from the start width to the end
            // width, so tapered segments are handled.
            this.GetWidths( v1, ref w1, ref w2 );
            this.GetDirection( v1, v2, ref normX, ref normY, ref d );
            normalP1.StartPoint = this.GetOffsetPoint(v1.Point, w1, normX, normY);
            normalP1.EndPoint = this.GetOffsetPoint( v2.Point, w2, normX, normY );
            normalP2.StartPoint = this.GetOffsetPoint(v1.Point, -w1, normX, normY);
            normalP2.EndPoint = this.GetOffsetPoint( v2.Point, -w2, normX, normY );
        }

        private CADVertex GetNextJoinVertex( CADVertex v1, int index )
        {
            CADVertex item = null;
            // index is the segment's start vertex, so the vertex after v1 is index+2. On a closed
            // polyline with 4 vertices, index 2 gives vertex 0 and index 3 gives vertex 1.
            if ( v1.Bulge == 0 && !this.HasZeroWidth( v1 ) )
            {
                if ( index < this.Count - 2 )
                {
                    item = ( CADVertex )this.Vertexes[index + 2];
                }
                else if ( this.Closed )
                {
                    if ( index == this.Count - 1 )
                    {
                        item = ( CADVertex )this.Vertexes[1];
                    }
                    if ( index == this.Count - 2 )
                    {
                        item = ( CADVertex )this.Vertexes[0];
                    }
                }
                if ( item != null && !CADConst.ccx( v1.Point, item.Point ) )
                {
                    item = null;
                }
            }
            return item;
        }

        private bool IsSimpleJoin( CADVertex v1, CADVertex v2, CADVertex vertNext )
        {
            if ( vertNext == null )
            {
                return true;
            }
            double num = System.Math.Abs( this.GetJoinAngle( v1, v2, vertNext ) );
            // No neighbor, or an angle under 29 or over 170, gives a square end instead of a
            // miter. For example, 90 is mitered while 10 and 175 are not.
            return ( num < 29 ? true : num > 170 );
        }

        private void AddSegmentOutline( CADVertex v1, CADVertex v2, ref double normX, ref double normY, ref double d, ref double w1, ref double w2, int index )
        {
            IntersectionMode intersectionMode = IntersectionMode.None;
            CADVertex item;
            BSplines.LinePoints p1 = new BSplines.LinePoints();
            BSplines.LinePoints p2 = new BSplines.LinePoints();
            BSplines.LinePoints p3 = new BSplines.LinePoints();
            BSplines.LinePoints dn = new BSplines.LinePoints();
            BSplines.LinePoints p4 = new BSplines.LinePoints();
            BSplines.LinePoints dn1 = new BSplines.LinePoints();
            this.GetSegmentEdges( v1, v2, ref normX, ref normY, ref d, ref w1, ref w2, p3, dn );
            DPoint[] dPoint = new DPoint[4];
            if ( !DPoint.Extruded( this.ExtrusionVector ) )
            {
                // This segment's widths are saved here because GetSegmentEdges for a neighbor
                // overwrites w1, w2 and the direction through the ref parameters.
                double num = w1;
                double num1 = w2;
                item = this.GetPreviousJoinVertex( v1, index );
                if ( !this.IsSimpleJoin( v1, v2, item ) )
                {
                    this.GetSegmentEdges( item, v1, ref normX, ref normY, ref d, ref w1, ref w2, p1, p2 );
                    // For a miter, the right edges of the previous and current segments are
                    // intersected, then the left edges. If either pair does not meet in a single
                    // point, a plain offset is used instead.
                    dPoint[0] = CADConst.ccv( p2, dn, ref intersectionMode );
                    if ( intersectionMode != IntersectionMode.Point )
                    {
                        dPoint[0] = this.GetOffsetPoint( v1.Point, -num, normX, normY );
                    }
                    dPoint[1] = CADConst.ccv( p1, p3, ref intersectionMode );
                    if ( intersectionMode != IntersectionMode.Point )
                    {
                        dPoint[1] = this.GetOffsetPoint( v1.Point, num, normX, normY );
                    }
                }
                else
                {
                    dPoint[0] = this.GetOffsetPoint( v1.Point, -num, normX, normY );
                    dPoint[1] = this.GetOffsetPoint( v1.Point, num, normX, normY );
                }
                item = this.GetNextJoinVertex( v2, index );
                if ( this.IsSimpleJoin( v2, v1, item ) )
                {
                    // The direction is recomputed because the previous-join branch may have
                    // replaced it with the neighbor segment's direction.
                    this.GetDirection( v1, v2, ref normX, ref normY, ref d );
                    dPoint[2] = this.GetOffsetPoint( v2.Point, num1, normX, normY );
                    dPoint[3] = this.GetOffsetPoint( v2.Point, -num1, normX, normY );
                }
                else
                {
                    this.GetSegmentEdges( v2, item, ref normX, ref normY, ref d, ref w1, ref w2, p4, dn1 );
                    dPoint[2] = CADConst.ccv( p3, p4, ref intersectionMode );
                    if ( intersectionMode != IntersectionMode.Point )
                    {
                        dPoint[2] = this.GetOffsetPoint(v2.Point, num1, normX, normY);
                    }
                    dPoint[3] = CADConst.ccv( dn, dn1, ref intersectionMode );
                    if ( intersectionMode != IntersectionMode.Point )
                    {
                        dPoint[3] = this.GetOffsetPoint( v2.Point, -num1, normX, normY );
                    }
                }
            }
            else
            {
                // With an extrusion, no miters are computed. GetOffsetPoint already extrudes each
                // corner.
                dPoint[0] = this.GetOffsetPoint( v1.Point, -w1, normX, normY );
                dPoint[1] = this.GetOffsetPoint( v1.Point, w1, normX, normY );
                dPoint[2] = this.GetOffsetPoint( v2.Point, w2, normX, normY );
                dPoint[3] = this.GetOffsetPoint( v2.Point, -w2, normX, normY );
            }
            // Corners are emitted as start-right, start-left, end-left, end-right, so each group
            // of four forms one quadrilateral.
            this.arrows.Add( dPoint[0] );
            this.arrows.Add( dPoint[1] );
            this.arrows.Add( dPoint[2] );
            this.arrows.Add( dPoint[3] );
        }

        private void BuildWidthOutline()
        {
            int i = 0;
            int j = 0;
            CADVertex v1;
            CADVertex v2;
            double normX = 0;
            double normY = 0;
            double d = 0;
            double w1 = 0;
            double w2 = 0;
            CADConst.ccv( this.arrows );
            CADCollection<DPoint> dPoints;
            bool isConstWidth;
            int k;
            int num;
            int l;
            // Arc positions are looked up in dottedPoints when dashing produced any, stepping in
            // pairs. Otherwise polyPoints is searched one point at a time.
            dPoints = this.polyPoints;
            int pointStep = 1;
            if ( this.dottedPoints != null && this.dottedPoints.Count > 0 )
            {
                dPoints = this.dottedPoints;
                pointStep = 2;
            }
            k = 0;
            if ( this.converter != null )
            {
                // Must match the number of points AddArcPoints emits per arc, because the width
                // step below divides by num − 2.
                num = this.converter.NumberOfPartsInCircle + 1;
            }
            else
            {
                num = 48;
            }
            // Vertexes[0] is read before any count check. RebuildEntities only calls this with a
            // non-empty vertex list.
            CADVertex item = this.Vertexes[0] as CADVertex;
            if ( item != null )
            {
                // If all scanned vertices share one start width equal to their end width, that
                // width becomes globalWidth. For example, widths 2/2 on every vertex set
                // globalWidth to 2. Any difference stops the scan and leaves globalWidth
                // unchanged.
                if ( this.Count > 0 && item.StartWidth > 0 )
                {
                    isConstWidth = true;
                    d = item.StartWidth;
                    v1 = null;
                    for ( i = 0; i < this.Count - 1; i++ )
                    {
                        v1 = this.Vertexes[i] as CADVertex;
                        if ( !( v1.StartWidth != v1.EndWidth || v1.StartWidth != d ) )
                        {
                            isConstWidth = isConstWidth;
                        }
                        else
                        {
                            isConstWidth = false;
                        }
                        d = v1.StartWidth;
                        if ( !isConstWidth )
                        {
                            break;
                        }
                    }
                    if ( isConstWidth && v1 != null )
                    {
                        this.globalWidth = v1.StartWidth;
                    }
                }
                else if ( this.globalWidth == 0 )
                {
                    this.globalWidth = this.defaultWidth;
                }
            }
            i = 0;
            // One pass per segment: Count − 1 for an open polyline, plus the closing segment when
            // Closed is true.
            while ( i < this.Count - 1 + Convert.ToInt32( this.Closed ) )
            {
                v1 = ( CADVertex )this.Vertexes[i];
                // Segments with no width produce no outline.
                if ( this.globalWidth != 0 || v1.StartWidth != 0 || v1.EndWidth != 0 )
                {
                    this.GetWidths( v1, ref w1, ref w2 );
                    if ( this.arrows == null )
                    {
                        this.arrows = new CADCollection<DPoint>();
                    }
                    if ( i != this.Count - 1 )
                    {
                        v2 = ( CADVertex )this.Vertexes[i + 1];
                    }
                    else
                    {
                        v2 = ( CADVertex )this.Vertexes[0];
                    }
                    this.GetDirection( v1, v2, ref normX, ref normY, ref d );
                    if ( v1.Bulge == 0 )
                    {
                        if ( CADConst.ccx( v1.Point, v2.Point ) )
                        {
                            this.AddSegmentOutline( v1, v2, ref normX, ref normY, ref d, ref w1, ref w2, i );
                        }
                    }
                    else
                    {
                        // k is the search start and never falls below the segment index. l is
                        // found before k is moved, and both are searched from the same start.
                        if ( k < i )
                        {
                            k = i;
                        }
                        l = this.IndexOfPoint( v2.Point, k, dPoints );
                        k = this.IndexOfPoint( v1.Point, k, dPoints );
                        if ( l >= 0 && k >= 0 )
                        {
                            DPoint dPoint;
                            double num2;
                            double num3;
                            double num4;
                            double num5;
                            double num6;
                            double num7;
                            DPoint dPoint1 = this.GetBulgeCenter( v1.Point, v2.Point, v1.Bulge );
                            // Each half width is capped at half the distance between the arc's
                            // found end points. A chord of 4 caps a half width of 3 to 2.
                            double num8 = DPoint.Distance( dPoints[k], dPoints[l] ) * 0.5;
                            w2 = w2 / 2;
                            if ( w2 > num8 )
                            {
                                w2 = num8;
                            }
                            w1 = w1 / 2;
                            if ( w1 > num8 )
                            {
                                w1 = num8;
                            }
                            num4 = w1;
                            // Half width grows linearly from the start width to the end width
                            // across the arc's points. With num 48 and half widths 1 and 2, each
                            // step adds 1/46.
                            num2 = (w2 - w1) / (num - 2);
                            // Starts one point later when CADConst.ccx does not hold for the first
                            // two points.
                            j = k + Convert.ToInt32( !CADConst.ccx( this.GetPointAt( dPoints, k ), this.GetPointAt( dPoints, k + 1 ) ) );
                            while ( j <= l - 1 )
                            {
                                w1 = num4 + (j - k) * num2;
                                w2 = num4 + (j + 1 - k) * num2;
                                dPoint = this.GetPointAt( dPoints, j );
                                // Each point is offset radially, along its direction from the arc
                                // center, by ± the current half width. The four points in each
                                // group run start-outer, start-inner, end-inner, end-outer.
                                num3 = this.GetPointAngle( dPoint, dPoint1 );
                                num5 = System.Math.Sin( num3 );
                                num3 = System.Math.Cos( num3 );
                                DPoint normal = default( DPoint );
                                normal.X = w1 * num3;
                                normal.Y = w1 * num5;
                                this.AddOffsetPoint( dPoint, normal, 1 );
                                this.AddOffsetPoint( dPoint, normal, -1 );
                                dPoint = this.GetPointAt( dPoints, j + 1 );
                                num3 = this.GetPointAngle( dPoint, dPoint1 );
                                num6 = System.Math.Sin( num3 );
                                num7 = System.Math.Cos( num3 );
                                normal.X = w2 * num7;
                                normal.Y = w2 * num6;
                                this.AddOffsetPoint( dPoint, normal, -1 );
                                this.AddOffsetPoint( dPoint, normal, 1 );
                                j = j + pointStep;
                            }
                            // The next arc search starts at this arc's end, so vertices that share
                            // a position are matched in order.
                            k = l;
                        }
                    }
                }
                i++;
            }
        }

        public override bool AddEntity( CADEntity E )
        {

            // Only CADVertex entities are accepted. Any other type returns false and nothing is
            // added.
            bool flag = E is CADVertex;
            if ( !flag )
            {
                return flag;
            }
            this.vertexCollection.Add( E );
            return flag;
        }

        protected CADVertex GetLastVertex()
        {
            // Precondition: at least one vertex exists.
            int count = this.Entities.Count - 1;
            return ( CADVertex )this.Entities[count];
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

        internal override void RebuildGeometry( DPoint a )
        {
            // The pattern fit is checked against polyPoints as they stand before the rebuild. Its
            // result (are) decides plinegen dashing in BuildOutline.
            this.are = this.Lines.CheckPatternFits( this.polyPoints, a );
            this.RebuildEntities( a );
            base.RebuildGeometry( DPoint.Empty );
            // ApplyBox runs last so the bounds include the freshly built arrows.
            this.ApplyBox();
        }

        protected void RebuildEntities( DPoint a )
        {
            // Calls the base reload directly; calling the override here would recurse back into
            // RebuildEntities.
            base.ReloadPolyPoints();
            if ( this.PolyFaceVertexIndexes != null )
            {
                this.PolyFaceVertexIndexes.Clear();
            }
            if ( this.PolyLineEntities != null )
            {
                this.PolyLineEntities.Clear();
            }
            if ( this.Entities == null || this.Entities.Count == 0 )
            {
                return;
            }
            this.BuildOutline( a );
            // BuildWidthOutline runs second because it searches the points BuildOutline has just
            // produced.
            this.BuildWidthOutline();
        }

        protected override void ReloadPolyPoints()
        {
            // Reloading points means a full rebuild without a pattern argument.
            this.RebuildEntities( DPoint.Empty );
        }
        #endregion
    }
}
