/*
 * Turns a polyline's vertex list into drawable geometry and lets the user edit it.
 * ReloadPolyPoints first clears what was generated before, then runs CreatePolyPoints.
 * CreatePolyPoints fills atu with vertex points and with sampled points for bulged segments, fills
 * att with line-pattern points, and during import stores a CADLine or CADArc for each segment in
 * PolyLineEntityStore. Mesh polylines only copy their vertex points and gather face indexes.
 * CreateWidthOutline then reads those points and fills arrows with four-point quads for segments
 * that have a width, and ApplyBox widens the box to cover them. The editing overrides move
 * vertices and pass the polyline to the converter's Loads, and CADLWPolyLine reuses all of this
 * with another entity type.
 */
using System;
using System.Collections.Generic;
using CADImport.FaceModule;
using CADImport.Professional;

namespace CADImport
{
    /// <summary>
    /// Complex line type entity: ‘Polyline’, ‘LWPolyline’. Do not use constructor to create instance of entity.
    /// Polyline has a lot od vertex defined by <see cref="CADVertex"/>, so it is best
    /// to use methods that implemented in CADPolyLine to create Polyline entity.
    /// </summary>
    [Serializable]
    public class CADPolyLine : CADPolylineBase
    {
        #region Fields

        /// <summary>
        /// The outline points of the polyline width.
        /// </summary>
        private CADCollection<DPoint> arrows;
        /// <summary>
        /// The collection of 'Vertex' entities or 'Polyface Meshs' entities.
        /// </summary>
        internal CADEntityCollection VertexCollection;
        /// <summary>
        /// The index that defines the count of vertexes in a width.
        /// </summary>
        private int meshM;
        /// <summary>
        /// The index that defines the count of vertexes in a height.
        /// </summary>
        private int meshN;

        /// <summary>
        /// Filled by AddFaceIndexes, which adds four entries per face-record vertex.
        /// ReloadPolyPoints clears it before points are rebuilt, and Dispose drops it.
        /// </summary>
        internal List<int> PolyFaceIndexes;

        /// <summary>
        /// Created on first use by AddLineEntity or AddArcPoints, and only while asy is in
        /// ImportMode.Import. It holds the CADLine and CADArc entities built from straight and
        /// bulged segments. ReloadPolyPoints clears it, so these entities are regenerated on each
        /// reload and do not pile up.
        /// </summary>
        internal CADEntityCollection PolyLineEntityStore;
        #region Polyline width
        /// <summary>
        /// The width of first point of polyline.
        /// </summary>
        internal float DefaultStartWidth;
        /// <summary>
        /// The width of last point of polyline.
        /// </summary>
        internal float DefaultEndWidth;

        #endregion
        /// <summary>
        /// The general line width.
        /// </summary>
        private float globalWidth;
        
        #endregion Fields

        #region CADEntity

        /// <summary>
        /// Dispose of the unhandled resources which are associated with this instance.
        /// </summary>
        public override void Dispose()
        {
            // The vertex list, the outline points, the face indexes and the generated entities are
            // each released and set to null; base.Dispose runs only after that.
            CADConst.DisposeObject(this.arrows);
            CADConst.DisposeObject(this.VertexCollection);
            this.arrows = null;
            this.VertexCollection = null;
            if (this.PolyFaceIndexes != null)
            {
                this.PolyFaceIndexes.Clear();
            }
            this.PolyFaceIndexes = null;
            CADConst.DisposeObject(this.PolyLineEntityStore);
            this.PolyLineEntityStore = null;
            base.Dispose();
        }

        /// <summary>
        /// Global width.
        /// </summary>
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

        /// <summary>
        /// Is this entity PolygonMesh.
        /// </summary>
        public override bool IsPolygonMesh
        {
            get
            {
                // A polygon mesh needs more than one vertex in both directions. Once points exist,
                // their number must also equal MeshM × MeshN, so a 3 × 4 mesh needs exactly 12
                // points.
                bool result = MeshM > 1 && MeshN > 1;
                if (this.PolyPoints != null)
                {
                    result = result && (MeshN * MeshM == this.PolyPoints.Count);
                }
                return result;
            }
        }

        /// <summary>
        /// Set all properties of source entity to specified entity.
        /// </summary>
        /// <param name="source"></param>
        public override void AssignEntity(CADEntity source)
        {
            // The base copy runs first. The vertices are then rebuilt as new CADVertex objects
            // filled from the source's vertices, so the two polylines do not share vertex
            // instances.
            base.AssignEntity(source);
            if (source is CADPolyLine)
            {
                this.VertexCollection.Clear();
                CADPolyLine polyLine = source as CADPolyLine;
                this.DefaultStartWidth = polyLine.DefaultStartWidth;
                this.DefaultEndWidth = polyLine.DefaultEndWidth;
                this.globalWidth = polyLine.globalWidth;
                this.Box = source.Box;
                for (int i = 0; i < polyLine.VertexCollection.Count; i++)
                {
                    CADVertex vertex = new CADVertex();
                    this.VertexCollection.Add(vertex);
                    vertex.AssignEntity(polyLine.VertexCollection[i]);
                }
                this.MeshM = polyLine.MeshM;
                this.MeshN = polyLine.MeshN;
            }
        }

        /// <summary>
        /// Change polyline entity that located in image by user.
        /// </summary>
        /// <param name="pts"></param>
        /// <param name="conv"></param>
        /// <remarks>
        /// Use ChangeEntity to change entity that located in image by user.
        /// </remarks>
        public override bool ChangeEntity(DPoint[] pts, CADConverter conv)
        {
            // Point i of pts is written to vertex i, so pts must not be longer than the vertex
            // list; vertices past pts.Length keep their points. The edited entity is then passed
            // to conv.Loads.
            for (int i = pts.Length - 1; i >= 0; i--)
            {
                ((CADVertex)this.Entities[i]).Point = pts[i];
            }
            conv.Loads(this);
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
            // Every vertex is shifted by the same offset, which moves the whole polyline; bulges
            // and widths are left as they are.
            for (int i = 0; i < this.Entities.Count; i++)
            {
                CADVertex vertex = (CADVertex)this.Entities[i];
                DPoint pt1 = vertex.Point;
                vertex.Point = new DPoint(pt1.X + dx, pt1.Y + dy, pt1.Z + dz);
            }
            conv.Loads(this);
            return true;
        }

        /// <summary>
        /// Draw polyline entity as XOR graphic line (as bitwise exclusive Or-operator).
        /// </summary>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <param name="img"></param>
        /// <param name="control">Control to draw on.</param>
        public override void DrawEntityTrace(int dx, int dy, CADImage img, System.Windows.Forms.Control control)
        {
            CADVertex vertex;
            System.Drawing.Point pt = new System.Drawing.Point();
            int lenClose = 0;
            // A closed polyline gets one extra screen point, a copy of the first, so the XOR trace
            // closes: three closed vertices give four points, with aps[3] equal to aps[0].
            if (this.Closed)
            {
                ++lenClose;
            }
            System.Drawing.Point[] aps = new System.Drawing.Point[this.Entities.Count + lenClose];
            for (int i = 0; i < this.Entities.Count; i++)
            {
                vertex = (CADVertex)this.Entities[i];
                // Each vertex is mapped to screen coordinates by the painter and then shifted by
                // dx and dy.
                pt = img.GDIPainter.GetPoint(vertex.Point);
                pt.X += dx;
                pt.Y += dy;
                aps[i] = pt;
            }
            if (this.Closed)
            {
                aps[this.Entities.Count] = aps[0];
            }

            PenXorDrawing.DrawXORLines(aps, control);
        }

        /// <summary>
        /// Make entity markers as points to change it by user.
        /// </summary>
        /// <param name="collectMarker"></param>
        public override void MakeMarkers(CADCollection<Marker> collectMarker)
        {
            // No markers are made while CADImage.fsp() returns true. Each vertex gets a marker
            // with code 10 and its own index. When the polyline is extruded, the marker point is
            // first passed through DoExtrusion.
            if (CADImage.fsp()) return;
            int vertexCount = this.Count;
            if (DPoint.Extruded(this.Extrusion))
            {
                for (int i = 0; i < vertexCount; i++)
                {
                    DPoint pt = ((CADVertex)this.Entities[i]).Point;
                    CADExtrusion.DoExtrusion(ref pt, this.Extrusion);
                    collectMarker.Add(new Marker(this, 10, i, pt));

                }
            }
            else
            {
                for (int i = 0; i < vertexCount; i++)
                {
                    collectMarker.Add(new Marker(this, 10, i, ((CADVertex)this.Entities[i]).Point));
                }
            }
        }

        /// <summary>
        /// Entity type.
        /// </summary>
        public override EntityType EntType
        {
            get
            {
                return EntityType.Polyline;
            }
        }

        /// <summary>
        /// Line weight.
        /// </summary>
        public override double LineWeight
        {
            get
            {
                // LineWeight reads and writes the base field atr directly.
                return base.atr;
            }
            set
            {
                base.atr = value;
            }
        }
        #endregion CADEntity

        #region Properties

        /// <summary>
        /// Outline points of the polyline width.
        /// </summary>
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

        /// <summary>
        /// True if this <see cref="CADImport.CADPolyLine">CADPolyLine</see> 
        /// represents polyface mesh and if its properties Vertexes: 
        /// <see cref="CADImport.CADVertex.PolyFaceVertexIndex1">PolyFaceVertexIndex1</see>,
        /// <see cref="CADImport.CADVertex.PolyFaceVertexIndex2">PolyFaceVertexIndex2</see>,
        /// <see cref="CADImport.CADVertex.PolyFaceVertexIndex3">PolyFaceVertexIndex3</see>, 
        /// <see cref="CADImport.CADVertex.PolyFaceVertexIndex4">PolyFaceVertexIndex4</see>
        /// are defined and gathered in PolyFaceVertexIndexes.
        /// </summary>
        public bool IsPolyFaceMesh
        {
            get
            {
                return IsPolyFaceMeshCore();
            }
        }

        /// <summary>
        /// Vertex count in M direction of <see cref="CADImport.CADPolyLine">CADPolyLine</see>.
        /// </summary>
        /// <value>
        /// Positive value.
        /// </value>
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
        /// <summary>
        /// Vertex count in N direction of CADPolyLine.
        /// </summary>
        /// <value>
        /// Positive value.
        /// </value>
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
        /// <summary>
        /// PolyfaceMesh defined collection for each of the four <see cref="CADImport.CADVertex">CADVertex</see>.
        /// </summary>
        /// <value>
        /// Not negative values.
        /// </value>

        public List<int> PolyFaceVertexIndexes
        {
            get
            {
                // Stays null until AddFaceIndexes meets the first face record.
                return this.PolyFaceIndexes;
            }
        }

        /// <summary>
        /// Collection of entities 'Line' and 'Arc'.
        /// </summary>
        public CADEntityCollection PolyLineEntities
        {
            get
            {
                // Stays null until import creates the first line or arc from a segment.
                return this.PolyLineEntityStore;
            }
        }

        /// <summary>
        /// Collection of 'Vertex' entities or 'Polyface Meshs' entities those defines
        /// a polyline points.
        /// </summary>
        public CADEntityCollection Vertexes
        {
            get
            {
                // Vertexes and Entities both return VertexCollection.
                return this.Entities;
            }
        }



        #region Hidden

        /// <summary>
        /// Hided property.
        /// </summary>
        public override System.Drawing.Color Color
        {
            get
            {
                return base.atd;
            }
            set
            {
                base.atd = value;
            }
        }

        /// <summary>
        /// Hided property.
        /// </summary>
        public override int Count
        {
            get
            {
                // Count is taken from the base implementation through BaseCount.
                return this.BaseCount();
            }
        }

        /// <summary>
        /// Hided property.
        /// </summary>
        public override CADEntityCollection Entities
        {
            get
            {
                return this.VertexCollection;
            }
        }

        /// <summary>
        /// Hided property. Layer name.
        /// </summary>
        public override CADLayer Layer
        {
            get
            {
                return base.asz;
            }
            set
            {
                base.asz = value;
            }
        }


        #endregion
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Constructor of polyline.
        /// </summary>
        public CADPolyLine()
            : base()
        {
            // Only the vertex list exists from the start; arrows, PolyFaceIndexes and
            // PolyLineEntityStore are created later, when first needed.
            this.VertexCollection = new CADEntityCollection();
        }
        #endregion Constructors

        #region Methods

        #region CADPolyLine

        private int BaseCount()
        {
            int num;
            num = base.Count;
            return num;
        }

        private bool IsPolyFaceMeshCore()
        {
            if (this.PolyFaceIndexes == null)
            {
                return false;
            }
            // Returns true only when PolyFaceIndexes exists and atv equals 64. Beyond that, either
            // the mesh counts (meshM > 1 and meshN ≥ 1) or at least two gathered indexes are
            // enough.
            return this.atv == 64 && ((this.meshM > 1 && this.meshN >= 1) || !(this.PolyFaceIndexes.Count < 2));
        }

        private bool IsFrameControlVertex(CADVertex vertex)
        {
            // Tests bit 16 of the vertex flags. CreatePolyPoints skips such vertices entirely,
            // both for points and for face indexes.
            return ((vertex.Flags & 16) != 0);
        }


        private bool IsFaceRecord(CADVertex vertex)
        {
            // Matches only when the flags equal 128 exactly, not when 128 is one of several set
            // bits. Matching vertices give face indexes instead of points.
            return vertex.Flags == 128;
        }


        void AddPolyPoint(DPoint pt)
        {
            // Appends to atu, the point list that CreatePolyPoints fills and IndexOfPolyPoint
            // searches.
            this.atu.Add(pt);
        }


        private void AddFaceIndexes(int i)
        {
            // Each face record adds its four vertex indexes, in order 1 to 4.
            if (this.PolyFaceIndexes == null)
            {
                this.PolyFaceIndexes = new List<int>();
            }
            this.PolyFaceIndexes.Add(((CADVertex)Vertexes[i]).PolyFaceVertexIndex1);
            this.PolyFaceIndexes.Add(((CADVertex)Vertexes[i]).PolyFaceVertexIndex2);
            this.PolyFaceIndexes.Add(((CADVertex)Vertexes[i]).PolyFaceVertexIndex3);
            this.PolyFaceIndexes.Add(((CADVertex)Vertexes[i]).PolyFaceVertexIndex4);
        }
        private void ApplyExtrusion(ref DPoint pt)
        {
            if (DPoint.Extruded(this.Extrusion))
            {
                CADExtrusion.DoExtrusion(ref pt, this.Extrusion);
            }
        }

        private void AddLineEntity(DPoint beg, DPoint end)
        {
            // The line is passed to asy.OnCreate before its style and ends are set, and to
            // asy.Loads afterwards. Its colour, line type, layer, atb as line type scale and ata
            // as visibility come from this polyline.
            CADLine line = new CADLine();
            this.asy.OnCreate(line);
            line.Color = this.Color;
            line.LineType = this.LineType;
            line.LineTypeScale = this.atb;
            line.Layer = this.asz;
            line.Visibility = this.ata;
            line.atp = beg;
            line.aui = end;
            this.asy.Loads(line);
            if (this.PolyLineEntityStore == null)
            {
                this.PolyLineEntityStore = new CADEntityCollection();
            }
            this.PolyLineEntityStore.Add(line);
        }

        private void AppendPoints(CADCollection<DPoint> source, CADCollection<DPoint> target)
        {
            target.AddRange(source);
        }

        private double GetAngle(double ax, double ay, double cx, double cy)
        {
            // Returns the direction from (ax, ay) to (cx, cy) in radians in [0, 2π). For example,
            // atan2 gives −π/4 for a step of (1, −1), which becomes 7π/4.
            double alfa = Math.Atan2(cy - ay, cx - ax);
            if (alfa < 0) alfa += 6.2831853071795862;
            return alfa;
        }

        private void AddArcPoints(DPoint beg, DPoint end, double g, CADCollection<DPoint> arcPts, int begInd, int parts)
        {
            int i;
            CADArc arc;
            double cx, cy;
            double x, y, z, dx, dy, angle, angb, angc;
            double dhi;
            DPoint pt;

            // The bulge g fixes the arc, so g must be non-zero. (cx, cy) starts at the chord
            // midpoint. (x, y) is that midpoint moved across the chord by g times the half chord,
            // which puts it on the arc. The centre is then moved along the same perpendicular by
            // (1 − g²)/(2g), and the radius (kept in angle) is the distance from the centre to (x,
            // y). For beg (0,0), end (2,0) and g = 1: (x, y) = (1,−1), the factor is 0, the centre
            // is (1,0) and the radius is 1.
            cx = (beg.X + end.X) / 2.0;
            cy = (beg.Y + end.Y) / 2.0;
            z = beg.Z;
            dhi = (end.Z - z) / 15.0;

            angle = g;
            dx = beg.X - cx;
            dy = beg.Y - cy;
            x = cx - angle * dy;
            y = cy + angle * dx;

            angle = (1.0 - angle * angle) / 2.0 / angle;
            cx = cx + angle * dy;
            cy = cy - angle * dx;
            dx = x - cx;
            dy = y - cy;
            angle = Math.Sqrt(dx * dx + dy * dy);
            angb = GetAngle(cx, cy, beg.X, beg.Y);
            angc = GetAngle(cx, cy, end.X, end.Y);
            // The angles are aligned with the sign of the bulge. For g > 0 the start angle is
            // moved below the end angle, and for g < 0 the end angle is moved below the start
            // angle. In the example, angb = π and angc = 0 with g = 1, so angb becomes −π.
            if ((g > 0) && (angb > angc)) angb -= 2 * Math.PI;
            if ((g < 0) && (angb < angc)) angc -= 2 * Math.PI;

            // A separate CADArc entity is built only during import. Its start and end angles come
            // from CADConst.abk of angc and angb, and the raw angles are swapped when the start
            // exceeds the end.
            if (asy != null && asy.ImportMode == ImportMode.Import)
            {
                arc = new CADArc();
                this.asy.OnCreate(arc);
                arc.Color = this.Color;
                arc.LineType = this.LineType;
                arc.atb = this.atb;
                arc.Layer = this.asz;
                arc.Visibility = this.ata;
                arc.Point = new DPoint(cx, cy, 0);
                arc.Radius = angle;
                arc.StartAngle = CADConst.abk(angc);
                arc.EndAngle = CADConst.abk(angb);
                if (arc.StartAngle > arc.EndAngle)
                {
                    CADMath.SwapDouble(ref arc.StartAngleRaw, ref arc.EndAngleRaw);
                }
                this.asy.Loads(arc);
                if (this.PolyLineEntityStore == null)
                {
                    this.PolyLineEntityStore = new CADEntityCollection();
                }
                this.PolyLineEntityStore.Add(arc);
            }
            // The list always starts with beg and ends with end, with parts − 1 points between
            // them at equal angle steps. In the example with parts = 4, the inner points lie at
            // −3π/4, −π/2 and −π/4; the middle one is (1, −1).
            arcPts.Add(beg);
            angc = (angb - angc) / parts;
            for (i = 0; i < parts - 1; i++)
            {
                angb -= angc;
                dy = Math.Sin(angb);
                dx = Math.Cos(angb);
                pt = new DPoint(cx + angle * dx, cy + angle * dy, z);
                arcPts.Add(pt);
                z += dhi;
            }
            arcPts.Add(end);
        }


        void CreatePolyPoints()
        {
            int i, j;
            CADCollection<DPoint> aux;
            CADCollection<DPoint> vecs;
            DPoint beg, end;
            double bulge;

            // A polyline whose vertex count equals meshM × meshN is treated as a mesh. Its usable
            // vertices are copied as points with no bulges, extrusion or line pattern, and the
            // method returns early.
            bool isMesh = meshM * meshN == this.Entities.Count;
            bool lineTry;
            // Line-pattern points for att are built only when Lines is not solid.
            lineTry = !Lines.IsSolid();

            int length, last;


            if (isMesh)
            {
                last = this.Entities.Count;
                for (i = 0; i < last; i++)
                {
                    if (!IsFrameControlVertex((CADVertex)Vertexes[i]))
                    {
                        if (!IsFaceRecord((CADVertex)Vertexes[i]))
                        {
                            AddPolyPoint(((CADVertex)Vertexes[i]).vertexPoint);
                        }
                        else
                        {
                            AddFaceIndexes(i);
                        }
                    }
                }
                return;
            }

            if (this.asy != null)
            {
                // Each arc is split into asy.NumberOfPartsInCircle parts, or into 47 parts when
                // there is no asy.
                length = asy.NumberOfPartsInCircle;
            }
            else
            {
                length = 47;
            }

            // att is created on first use. An existing att is first passed to CADConst.abl, and
            // new pattern points are then appended to it.
            if (att == null) att = new CADCollection<DPoint>();
            else CADConst.abl(att);

            aux = new CADCollection<DPoint>();
            vecs = new CADCollection<DPoint>();
            last = this.Entities.Count;
            for (i = 0; i < last; i++)
            {
                if (!IsFrameControlVertex((CADVertex)Vertexes[i]))
                {
                    if (!IsFaceRecord((CADVertex)Vertexes[i]))
                    {
                        beg = ((CADVertex)Vertexes[i]).vertexPoint;

                        bulge = ((CADVertex)Vertexes[i]).Bulge;

                        // The last vertex closes back to vertex 0 when IsMeshNClosed or Closed is
                        // set. Otherwise it adds only its own point and makes no segment.
                        if (i == Entities.Count - 1)
                        {
                            if (IsMeshNClosed || this.Closed)
                            {
                                end = ((CADVertex)Vertexes[0]).vertexPoint;
                            }
                            else
                            {
                                ApplyExtrusion(ref beg);
                                AddPolyPoint(beg);
                                continue;
                            }
                        }
                        else
                        {
                            end = ((CADVertex)Vertexes[i + 1]).vertexPoint;
                        }

                        // A segment is built only when CADConst.abl(beg, end) holds. Otherwise
                        // only beg is added: no line entity, no arc points and no pattern points.
                        if (CADConst.abl(beg, end))
                        {
                            if (bulge == 0)
                            {
                                // A straight segment adds only its start point; its end is added
                                // when the next vertex is processed.
                                if (asy != null && asy.ImportMode == ImportMode.Import)
                                {
                                    AddLineEntity(beg, end);
                                }
                                ApplyExtrusion(ref beg);
                                AddPolyPoint(beg);
                                if (lineTry)
                                {
                                    ApplyExtrusion(ref end);
                                    Lines.Line(beg, end, aux);
                                    AppendPoints(aux, att);
                                    aux.Clear();
                                }
                            }
                            else
                            {
                                //arc calculation
                                AddArcPoints(beg, end, bulge, vecs, 0, length);
                                // AddArcPoints returns the points without extrusion, so each one,
                                // including the segment's start and end, is extruded here before
                                // use.
                                for (j = 0; j < vecs.Count; j++)
                                {
                                    DPoint pt = vecs[j];
                                    ApplyExtrusion(ref pt);
                                    vecs[j] = pt;
                                }
                                if (lineTry)
                                {
                                    Lines.Curve(vecs, aux, false);
                                    AppendPoints(aux, att);
                                    aux.Clear();
                                }
                                // All arc points, beg and end included, are appended to atu.
                                AppendPoints(vecs, this.atu);
                                vecs.Clear();
                            }
                        }
                        else
                        {
                            ApplyExtrusion(ref beg);
                            AddPolyPoint(beg);
                        }
                    }
                    else
                    {
                        // Face-record vertices add their indexes here and give no point.
                        AddFaceIndexes(i);
                    }
                }
            }
            CADConst.abk(vecs);
            CADConst.abk(aux);
        }

        #endregion CADPolyLine


        #region Bounding Box creation

        /// <summary>
        /// Apply bounding box.
        /// <remarks>
        /// If there are no vertex(es), then the Box property 
        /// of entity is empty.
        /// </remarks>
        /// </summary>
        public override void ApplyBox()
        {
            // The base box is widened by every outline point in arrows, so it also covers the
            // width outline.
            base.ApplyBox();
            if (arrows != null)
            {
                for (int i = arrows.Count - 1; i >= 0; i--)
                {
                    atw.Expand(arrows[i]);
                }

            }
        }

        #endregion
        #region Pen creation

        private void AddWidthPoint(CADVertex vertex, double width, double height, double g)
        {
            width /= 2.0;
            DPoint pt = new DPoint(vertex.vertexPoint.X - g * width, vertex.vertexPoint.Y + height * width, vertex.vertexPoint.Z);
            arrows.Add(pt);
        }


        /// <summary>
        /// Uses the same centre construction as AddArcPoints. For (0,0), (2,0) and bulge 0.5, the
        /// factor is 0.75 and the centre is (1, 0.75), which is 1.25 from both ends. A zero bulge
        /// would divide by zero; callers use it only for vertices with a non-zero bulge.
        /// </summary>
        private DPoint GetArcCenter(DPoint beg, DPoint end, double bulge)
        {
            DPoint delta = new DPoint();
            double factor;
            DPoint center = new DPoint();

            center.X = (beg.X + end.X) / 2.0;
            center.Y = (beg.Y + end.Y) / 2.0;
            center.Z = beg.Z;

            factor = bulge;
            delta.X = beg.X - center.X;
            delta.Y = beg.Y - center.Y;

            factor = (1.0 - factor * factor) / 2.0 / factor;

            center.X = center.X + factor * delta.Y;
            center.Y = center.Y - factor * delta.X;

            return center;
        }

        private double GetAngle(DPoint point, DPoint center)
        {
            // Returns the direction from center to point in radians, moved into [0, 2π).
            double angle = Math.Atan2(point.Y - center.Y, point.X - center.X);
            if (angle < 0.0)
            {
                angle += 6.2831853071795862;
            }
            return angle;
        }

        private int IndexOfPolyPoint(DPoint point, int start)
        {
            // Searches atu from start onward using the != comparison, and returns −1 when no point
            // matches.
            int i = start;
            int count = this.atu.Count;
            while (i < count && point != this.atu[i])
            {
                i++;
            }
            if (i == this.atu.Count)
            {
                i = -1;
            }
            return i;
        }

        private void AddOffsetPoint(DPoint point, DPoint offset, int sign)
        {
            DPoint pt = new DPoint();
            pt.X = point.X + sign * offset.X;
            pt.Y = point.Y + sign * offset.Y;
            pt.Z = point.Z;
            arrows.Add(pt);
        }

        private void GetWidths(CADVertex vertex, ref double startWidth, ref double endWidth)
        {
            // A non-zero globalWidth overrides every vertex's own widths. Only when it is zero are
            // StartWidth and EndWidth used.
            if (this.globalWidth == 0f)
            {
                startWidth = vertex.StartWidth;
                endWidth = vertex.EndWidth;
                return;
            }
            startWidth = this.globalWidth;
            endWidth = this.globalWidth;
        }

        private void GetDirection(CADVertex vertex, CADVertex next, ref double sin, ref double cos, ref double length)
        {
            // sin receives the x component and cos the y component of the unit direction. For a
            // zero-length segment both stay 0 and length is 0.
            sin = next.Point.X - vertex.Point.X;
            cos = next.Point.Y - vertex.Point.Y;
            length = Math.Sqrt(sin * sin + cos * cos);
            if (length != 0.0)
            {
                sin = sin / length;
                cos = cos / length;
            }
        }

        private DPoint GetPointAt(CADCollection<DPoint> list, int index)
        {
            // Any index at or past the end returns the first point, so callers can read k + 1 at
            // the end of the list.
            if (index < list.Count)
            {
                return list[index];
            }
            else
            {
                return list[0];
            }
        }

        private DPoint GetSidePoint(DPoint vertex, double width, double height, double g)
        {
            // Returns the point half of width to one side of vertex, perpendicular to the given
            // direction. With height as the unit x and g as the unit y, the offset is (−y, x) ×
            // width/2. A segment along +X with width 2 gives the point 1 above the vertex, and a
            // negative width gives the opposite side. The point is extruded when ato is extruded.
            width /= 2.0;
            DPoint pt = new DPoint(vertex.X - g * width, vertex.Y + height * width, vertex.Z);
            if (DPoint.Extruded(ato))
            {
                CADExtrusion.DoExtrusion(ref pt, ato);
            }
            return pt;
        }

        private bool HasNoWidth(CADVertex vertex)
        {
            // True only when globalWidth and both of the vertex's widths are zero.
            return ((this.globalWidth == 0.0) && (vertex.StartWidth == 0) && (vertex.EndWidth == 0));
        }

        private CADVertex GetPreviousSegmentVertex(CADVertex vertex, int index)
        {
            // The neighbour is the previous vertex; for index 0 on a closed polyline it is the
            // last vertex. It is used only when it starts a straight segment that has a width, and
            // it is dropped unless CADConst.abl holds for the two points.
            CADVertex result = null;
            CADVertex vertn;
            if (index > 0)
            {
                vertn = (CADVertex)Vertexes[index - 1];
                if ((vertn.Bulge == 0) && (!HasNoWidth(vertn)))
                {
                    result = (CADVertex)Vertexes[index - 1];
                }
            }
            else
            {
                vertn = (CADVertex)Vertexes[Count - 1];
                if (this.Closed && (vertn.Bulge == 0) && (!HasNoWidth(vertn)))
                {
                    result = (CADVertex)Vertexes[this.Entities.Count - 1];
                }
            }

            if (result != null && !CADConst.abl(vertex.Point, result.Point))
            {
                result = null;
            }
            return result;
        }

        private double GetTurnAngle(CADVertex v1, CADVertex v2, CADVertex v3)
        {
            // The difference between the directions from v1 to v3 and from v1 to v2 is passed
            // through CADConst.abk. Magnitudes of 180 or more are folded to 360 minus the
            // magnitude, and UseSimpleJoint compares the result with its thresholds.
            double result = CADConst.abk(GetAngle(v3.Point, v1.Point) - GetAngle(v2.Point, v1.Point));
            if (Math.Abs(result) >= 180)
            {
                return 360 - Math.Abs(result);
            }
            else
            {
                return result;
            }
        }

        private void GetSegmentSides(CADVertex vertex, CADVertex next, ref double sin, ref double cos, ref double length,
            ref double width, ref double height, Sorting.OutlineCorners curve, Sorting.OutlineCorners tang)
        {
            // Gets both side lines of the segment from vertex to next: curve holds the +width side
            // and tang the −width side, with start widths at vertex and end widths at next. width,
            // height, sin, cos and length are overwritten for the caller.
            GetWidths(vertex, ref width, ref height);
            GetDirection(vertex, next, ref sin, ref cos, ref length);
            curve.StartPoint = GetSidePoint(vertex.Point, width, sin, cos);
            curve.EndPoint = GetSidePoint(next.Point, height, sin, cos);

            tang.StartPoint = GetSidePoint(vertex.Point, -width, sin, cos);
            tang.EndPoint = GetSidePoint(next.Point, -height, sin, cos);
        }

        private CADVertex GetNextSegmentVertex(CADVertex vertex, int index)
        {
            // Called with the segment's end vertex and the segment's start index, so index + 2 is
            // the vertex after the end. A closed polyline wraps: with four vertices, segment 3→0
            // looks at vertex 1 and segment 2→3 at vertex 0. The end vertex must start a straight
            // segment that has a width, and the result is dropped unless CADConst.abl holds.
            CADVertex result = null;

            if ((vertex.Bulge == 0) && (!HasNoWidth(vertex)))
            {
                if (index < Count - 2)
                {
                    result = (CADVertex)Vertexes[index + 2];
                }
                else if (Closed)
                {
                    if (index == Count - 1)
                    {
                        result = (CADVertex)Vertexes[1];
                    }
                    if (index == Count - 2)
                    {
                        result = (CADVertex)Vertexes[0];
                    }
                }
                if (result != null && !CADConst.abl(vertex.Point, result.Point))
                {
                    result = null;
                }

            }
            return result;
        }

        private bool UseSimpleJoint(CADVertex v1, CADVertex v2, CADVertex v3)
        {
            // A square end is used when there is no neighbour, or when the absolute turn angle is
            // below 29 or above 170. Only turns between these two values get a joined corner.
            bool result = (v3 == null);
            if (!result)
            {
                double f = Math.Abs(GetTurnAngle(v1, v2, v3));
                result = (f < 29) || (f > 170);
            }
            return result;
        }

        private void AddSegmentOutline(CADVertex vertex, CADVertex next, ref double sin, ref double cos, ref double length,
            ref double width, ref double height, int index)
        {
            // Adds one quad to arrows for a straight segment. Corners 0 and 1 lie at the start
            // (−width side, then +width side) and corners 2 and 3 at the end (+width side, then
            // −width side), so the four points run around the quad.
            IntersectionMode mode = IntersectionMode.None;
            CADVertex neighbour;
            Sorting.OutlineCorners prevLeft = new Sorting.OutlineCorners();
            Sorting.OutlineCorners prevRight = new Sorting.OutlineCorners();
            Sorting.OutlineCorners left = new Sorting.OutlineCorners();
            Sorting.OutlineCorners right = new Sorting.OutlineCorners();
            Sorting.OutlineCorners nextLeft = new Sorting.OutlineCorners();
            Sorting.OutlineCorners nextRight = new Sorting.OutlineCorners();
            GetSegmentSides(vertex, next, ref sin, ref cos, ref length, ref width, ref height, left, right);
            DPoint[] corners = new DPoint[4];
            if (!DPoint.Extruded(ato))
            {
                // The widths are saved here because GetSegmentSides for a neighbour overwrites
                // width, height, sin and cos.
                double beginWidth = width;
                double endWidth = height;
                neighbour = GetPreviousSegmentVertex(vertex, index);
                if (UseSimpleJoint(vertex, next, neighbour))
                {
                    corners[0] = GetSidePoint(vertex.Point, -beginWidth, sin, cos);
                    corners[1] = GetSidePoint(vertex.Point, beginWidth, sin, cos);
                }
                else
                {
                    GetSegmentSides(neighbour, vertex, ref sin, ref cos, ref length, ref width, ref height, prevLeft, prevRight);
                    // A joined corner comes from CADConst.abk on the two side lines and is kept
                    // only when mode comes back as IntersectionMode.Point; otherwise the square
                    // side point is used.
                    corners[0] = CADConst.abk(prevRight, right, ref mode);
                    if (mode != IntersectionMode.Point)
                    {
                        corners[0] = GetSidePoint(vertex.Point, -beginWidth, sin, cos);
                    }
                    corners[1] = CADConst.abk(prevLeft, left, ref mode);
                    if (mode != IntersectionMode.Point)
                    {
                        corners[1] = GetSidePoint(vertex.Point, beginWidth, sin, cos);
                    }
                }
                neighbour = GetNextSegmentVertex(next, index);
                if (UseSimpleJoint(next, vertex, neighbour))
                {
                    // The direction is computed again because the start-joint branch may have left
                    // sin and cos set to the previous segment.
                    GetDirection(vertex, next, ref sin, ref cos, ref length);
                    corners[2] = GetSidePoint(next.Point, endWidth, sin, cos);
                    corners[3] = GetSidePoint(next.Point, -endWidth, sin, cos);
                }
                else
                {
                    GetSegmentSides(next, neighbour, ref sin, ref cos, ref length, ref width, ref height, nextLeft, nextRight);
                    corners[2] = CADConst.abk(left, nextLeft, ref mode);
                    if (mode != IntersectionMode.Point)
                    {
                        corners[2] = GetSidePoint(next.Point, endWidth, sin, cos);
                    }
                    corners[3] = CADConst.abk(right, nextRight, ref mode);
                    if (mode != IntersectionMode.Point)
                    {
                        corners[3] = GetSidePoint(next.Point, -endWidth, sin, cos);
                    }
                }
            }
            else
            {
                // With an extrusion no joints are computed: all four corners are square side
                // points, which GetSidePoint extrudes.
                corners[0] = GetSidePoint(vertex.Point, -width, sin, cos);
                corners[1] = GetSidePoint(vertex.Point, width, sin, cos);
                corners[2] = GetSidePoint(next.Point, height, sin, cos);
                corners[3] = GetSidePoint(next.Point, -height, sin, cos);
            }
            arrows.Add(corners[0]);
            arrows.Add(corners[1]);
            arrows.Add(corners[2]);
            arrows.Add(corners[3]);
        }

        private void CreateWidthOutline()
        {
            int i = 0;
            int k = 0;
            CADVertex vertex, next;
            double sin = 0.0;
            double cos = 0.0;
            double length = 0.0;
            double startWidth = 0.0;
            double endWidth = 0.0;
            // arrows is passed to CADConst.abk before the outline is rebuilt.
            CADConst.abk(this.arrows);
            double halfChord;
            bool sameWidth;
            int begIndex, endIndex, parts;
            DPoint center, offset, pt;
            double angle, widthStep, firstWidth, angleSin, angleCos;
            // Arc outlines walk atu one point at a time, or att two points at a time when
            // line-pattern points exist.
            CADCollection<DPoint> points = this.atu;
            int step = 1;
            if (this.att != null && this.att.Count > 0)
            {
                points = this.att;
                step = 2;
            }
            begIndex = 0;
            if (this.asy != null)
            {
                // parts is one more than the number of parts used for the arc points, or 48 when
                // there is no asy; arc widths change over parts − 2 steps.
                parts = asy.NumberOfPartsInCircle + 1;
            }
            else
            {
                parts = 48;
            }
            CADVertex first = Vertexes[0] as CADVertex;
            if (first != null)
            {
                // When the first vertex has a start width, a width shared by all vertices except
                // the last becomes globalWidth. Shared means StartWidth equals EndWidth and also
                // the previous start width, so widths 2/2 and 2/2 followed by any last vertex give
                // globalWidth 2. A single vertex or differing widths leave globalWidth unchanged.
                // Otherwise, a zero globalWidth takes DefaultStartWidth.
                if (this.Count > 0 && first.StartWidth > 0f)
                {
                    sameWidth = true;
                    double prevWidth = first.StartWidth;
                    vertex = null;
                    for (i = 0; i < this.Count - 1; i++)
                    {
                        vertex = Vertexes[i] as CADVertex;
                        sameWidth = (vertex.StartWidth != vertex.EndWidth || vertex.StartWidth != prevWidth) ? false : sameWidth;
                        prevWidth = vertex.StartWidth;
                        if (!sameWidth)
                        {
                            break;
                        }
                    }
                    if (sameWidth && vertex != null)
                    {
                        this.globalWidth = vertex.StartWidth;
                    }
                }
                else if (this.globalWidth == 0f)
                {
                    this.globalWidth = this.DefaultStartWidth;
                }
            }
            // An open polyline outlines Count − 1 segments; a closed one adds the segment from the
            // last vertex back to vertex 0. Segments with no width at all are skipped.
            for (i = 0; i < this.Count - 1 + Convert.ToInt32(this.Closed); i++)
            {
                vertex = (CADVertex)Vertexes[i];
                if (this.globalWidth != 0f || vertex.StartWidth != 0f || vertex.EndWidth != 0f)
                {
                    GetWidths(vertex, ref startWidth, ref endWidth);
                    if (this.arrows == null)
                    {
                        this.arrows = new CADCollection<DPoint>();
                    }
                    if (i != this.Count - 1)
                    {
                        next = (CADVertex)Vertexes[i + 1];
                    }
                    else
                    {
                        next = (CADVertex)Vertexes[0];
                    }
                    GetDirection(vertex, next, ref sin, ref cos, ref length);
                    if (vertex.Bulge == 0.0)
                    {
                        if (CADConst.abl(vertex.Point, next.Point))
                        {
                            AddSegmentOutline(vertex, next, ref sin, ref cos, ref length, ref startWidth, ref endWidth, i);
                        }
                    }
                    else
                    {
                        // An arc segment looks up its start and end in atu, searching from no
                        // earlier than the segment index and no earlier than where the previous
                        // arc ended. If either point is missing, the arc gets no outline.
                        if (begIndex < i)
                        {
                            begIndex = i;
                        }
                        endIndex = IndexOfPolyPoint(next.Point, begIndex);
                        begIndex = IndexOfPolyPoint(vertex.Point, begIndex);
                        if (endIndex >= 0 && begIndex >= 0)
                        {
                            center = GetArcCenter(vertex.Point, next.Point, vertex.Bulge);
                            halfChord = DPoint.Distance(points[begIndex], points[endIndex]) * 0.5;
                            // Half widths are capped at half the distance between the arc's end
                            // points: a width of 10 on a chord of 6 becomes 3 on each side.
                            endWidth /= 2.0;
                            if (endWidth > halfChord)
                            {
                                endWidth = halfChord;
                            }
                            startWidth /= 2.0;
                            if (startWidth > halfChord)
                            {
                                startWidth = halfChord;
                            }
                            firstWidth = startWidth;
                            // Widths change linearly along the arc. A start width of 4 and an end
                            // width of 2 with parts 48 give half widths of 2 and 1 and a step of
                            // −1/46 per point.
                            widthStep = (endWidth - startWidth) / (parts - 2);
                            // k starts one point later when CADConst.abl does not hold for the
                            // first two points.
                            k = begIndex + Convert.ToInt32(!CADConst.abl(GetPointAt(points, begIndex), GetPointAt(points, begIndex + 1)));
                            while (k <= endIndex - 1)
                            {
                                startWidth = firstWidth + (k - begIndex) * widthStep;
                                endWidth = firstWidth + (k + 1 - begIndex) * widthStep;
                                pt = GetPointAt(points, k);
                                angle = GetAngle(pt, center);
                                angleSin = Math.Sin(angle);
                                angleCos = Math.Cos(angle);
                                offset = new DPoint();
                                // Each step adds a quad: the current point pushed outward and
                                // inward along its radius, then the next point pushed inward and
                                // outward, so the four points run around the strip.
                                offset.X = startWidth * angleCos;
                                offset.Y = startWidth * angleSin;
                                AddOffsetPoint(pt, offset, 1);
                                AddOffsetPoint(pt, offset, -1);
                                pt = GetPointAt(points, k + 1);
                                angle = GetAngle(pt, center);
                                angleSin = Math.Sin(angle);
                                angleCos = Math.Cos(angle);
                                offset.X = endWidth * angleCos;
                                offset.Y = endWidth * angleSin;
                                AddOffsetPoint(pt, offset, -1);
                                AddOffsetPoint(pt, offset, 1);
                                k += step;
                            }
                            begIndex = endIndex;
                        }
                    }
                }
            }
        }

        #endregion
        #endregion Methods

        public override bool AddEntity(CADEntity E)
        {
            // Only CADVertex children are accepted; any other entity is refused with false and not
            // stored.
            if (!(E is CADVertex))
                return false;
            this.VertexCollection.Add(E);
            return true;
        }

        protected CADVertex LastVertex()
        {
            // Expects at least one vertex.
            int L = this.Entities.Count - 1;
            return (CADVertex)(this.Entities[L]);
        }

        public override DRect Box
        {
            get
            {
                // Box reads and writes atw, the same box that ApplyBox widens.
                return this.atw;
            }
            set
            {
                this.atw = value;
            }
        }

        protected override void ReloadPolyPoints()
        {
            // The base reload runs first. Face indexes and generated line and arc entities are
            // then cleared, and with no vertices nothing more is built. CreatePolyPoints must run
            // before CreateWidthOutline, which searches the points it produced.
            base.ReloadPolyPoints();
            if (this.PolyFaceVertexIndexes != null)
            {
                this.PolyFaceVertexIndexes.Clear();
            }
            if (this.PolyLineEntities != null)
            {
                this.PolyLineEntities.Clear();
            }

            if (this.Entities == null || this.Entities.Count == 0) return;

            CreatePolyPoints();
            CreateWidthOutline();
        }
    }

    /// <summary>
    /// Lightweight polyline.
    /// </summary>
    [Serializable]
    public class CADLWPolyLine : CADPolyLine
    {
        /// <summary>
        /// Entity type.
        /// </summary>
        public override EntityType EntType
        {
            get
            {
                // Only the reported type changes; all geometry handling comes from CADPolyLine.
                return EntityType.LWPolyline;
            }
        }

        public CADLWPolyLine()
        {
        }
    }
}
