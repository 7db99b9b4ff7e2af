using System;

namespace CADImport
{
    /// <summary>
    /// Representation of the Polyline in the application.
    /// </summary>
    public class ObjPolyline : ObjEntity
    {
        /// <summary>
        /// A list of vertexes.
        /// </summary>
        private Vertex3D[] vertexes;

        /// <summary>
        /// Gets or sets the Y coordinate of the entity's position.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override double Bottom
        {
            get
            {
                return base.Bottom;
            }
            set
            {
                base.Bottom = value;
            }
        }

        /// <summary>
        /// Gets or sets the X coordinate of the entity's position.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override double Right
        {
            get
            {
                return base.Right;
            }
            set
            {
                base.Right = value;
            }
        }

        /// <summary>
        /// Gets or sets the X coordinate of the entity's position.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override double Left
        {
            get
            {
                return base.Left;
            }
            set
            {
                base.Left = value;
            }
        }

        /// <summary>
        /// Gets or sets the Y coordinate of the entity's position.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override double Top
        {
            get
            {
                return base.Top;
            }
            set
            {
                base.Top = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if a polyline is closed
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or sets a value indicating if a polyline is closed")]
        public Boolean Closed
        {
            get { return ((CADPolyLine)(this.cadEntity)).Closed; }
            set
            {
                ((CADPolyLine)(this.cadEntity)).Closed = value;
                cadImage.DsgraphBuilder.Loads(cadEntity);
            }
        }

        /// <summary>
        /// Builds one editable Vertex3D per CAD vertex, in the same order, so index i in both lists
        /// is the same vertex.
        /// </summary>
        internal ObjPolyline(CADPolyLine entitie)
        {
            cadEntity = entitie;
            CADPolyLine tmp = this.cadEntity as CADPolyLine;
            // Without a polyline the vertex array stays null.
            if (tmp == null) return;

            this.vertexes = new Vertex3D[tmp.Vertexes.Count];
            for (int i = 0; i < this.vertexes.Length; i++)
            {
                this.vertexes[i] = new Vertex3D((CADVertex)tmp.Vertexes[i]);
                // Each point and each vertex keeps its index so the change handlers can find the
                // matching CAD vertex.
                this.vertexes[i].Point.IndexInCADObject = i;
                // Point edits and whole-vertex edits are handled separately, by ChangePoint and
                // Change.
                this.vertexes[i].Point.ChangeValue += new PointValueChange(ChangePoint);
                this.vertexes[i].IndexInCADObject = i;
                this.vertexes[i].ChangeValue += new VertexValueChange(Change);
            }
        }

        /// <summary>
        ///  occurs when a vertex point was changed by user.
        /// </summary>
        /// <param name="Pt"></param>
        private void ChangePoint(Point3D Pt)
        {
            CADPolyLine tmp = this.cadEntity as CADPolyLine;
            // The index set in the constructor selects the CAD vertex; the vertex list must not
            // change order or shrink after construction.
            CADVertex vertex = (CADVertex)tmp.Vertexes[Pt.IndexInCADObject];
            vertex.Point = new DPoint(Pt.X, Pt.Y, Pt.Z);
            // The point passed in must be a Point3DExt, or this cast throws.
            this.vertexes[Pt.IndexInCADObject].Point = (Point3DExt)Pt;
            cadImage.DsgraphBuilder.Loads(cadEntity);
        }

        /// <summary>
        /// occurs when a vertex was changed by user
        /// </summary>
        /// <param name="Vtx"></param>
        private void Change(Vertex3D Vtx)
        {
            CADPolyLine tmp = this.cadEntity as CADPolyLine;
            CADVertex vertex = (CADVertex)tmp.Vertexes[Vtx.IndexInCADObject];
            // Point, bulge and both widths are all copied, so a vertex edit replaces every
            // editable field at once.
            vertex.point = new DPoint(Vtx.Point.X, Vtx.Point.Y, Vtx.Point.Z);
            vertex.bulge = Vtx.Bulge;
            vertex.startWidth = Vtx.StartWidth;
            vertex.endWidth = Vtx.EndWidth;
            cadImage.DsgraphBuilder.Loads(cadEntity);
        }

        /// <summary>
        /// Gets a list of vertexes
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets a list of vertexes")]
        public Vertex3D[] Vertexes
        {
            // The array itself is returned, so callers see and edit the same Vertex3D objects that
            // push changes back.
            get { return this.vertexes; }
        }

        /// <summary>
        /// Gets or sets a name of the linetype containing this entity. 
        /// </summary>
        [System.ComponentModel.Category("ReadOnly property")]
        [System.ComponentModel.Description("Gets or sets a name of the linetype containing this entity.")]
        public virtual String LineType
        {
            get { return ((CADPolyLine)(this.cadEntity)).LineTypeName; }
            // Setting is ignored; the line type can only be read here.
            set { }
        }
    }
}
