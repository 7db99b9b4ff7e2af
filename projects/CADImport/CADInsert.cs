/*
 * Places a block definition at an insertion point with scale, rotation and extrusion, and owns the
 * attribute entities attached to that placement. Loaded loads the block when needed, builds
 * Transform through UpdateTransform, maps the block's bounding box into ExtentRect and widens it
 * by the visible attribute text. Traverse hands the converter an iteration state whose matrix
 * combines Transform with the current one. It walks the block's entities, then the attributes and
 * the block's attribute definitions, and finally hands back the state it saved. Reading Box
 * reloads the block first while PendingConverter is set. LoadFromPoints matches the grips made by
 * AddMarkers by index to move or rescale the insert.
 */
using System;
using CADImport.Professional;
using System.Drawing;

namespace CADImport
{
    [Serializable]
	public class CADInsert : CADCustomVertex
	{
        /// <summary>
        /// Block-to-world matrix. It is the identity from the constructor until UpdateTransform or
        /// CADMText.Loaded rebuilds it, and Traverse combines it with the converter's current
        /// matrix.
        /// </summary>
        internal CADMatrix Transform;

        /// <summary>
        /// The insert recorded in the converter's params when Traverse reached this one;
        /// GetEffectiveLayer climbs through it.
        /// </summary>
        private CADInsert owner;

        internal CADBlock BlockDefinition;

        internal DPoint ScaleFactor2;

        internal float RotationAngle;

        /// <summary>
        /// Only SetAngle recomputes this and cosAngle from an angle; the Angle setter changes
        /// RotationAngle alone.
        /// </summary>
        private double sinAngle;

        private double cosAngle;

        /// <summary>
        /// AddEntity adds only CADAttrib objects here, and the loops below cast each element to
        /// CADAttrib on that basis.
        /// </summary>
        private CADEntityCollection attribs;

        internal DRect ExtentRect;

        internal DRect TextBounds;

        /// <summary>
        /// During Traverse this holds the outer matrix from the converter's params. Afterwards it
        /// is restored to what it held before, and Attrib maps offset points through it.
        /// </summary>
        private CADMatrix iterationMatrix;

        internal string BlockName;

        internal DPoint ExtrusionVector;

        /// <summary>
        /// While this is set, every read of Box reloads the block through it; LoadBlockIfNeeded and
        /// CADMText.Loaded clear it.
        /// </summary>
        [NonSerialized]
        internal CADConverter PendingConverter;

        private bool enters;

        /// <summary>
        /// Passed down to the block's entities and attributes through ApplyIterateParams.
        /// </summary>
        private Color insertColor = HeadVarStruct.DefaultValue.color;

        internal double LineWeightValue;

        // Names the 001 callers (CADLeader) and the Obj* editors use for the members here.
        internal CADBlock blockRef { get { return this.BlockDefinition; } set { this.BlockDefinition = value; } }
        internal ref DPoint scaleFactor { get { return ref this.ScaleFactor2; } }
        internal float rotationAngle { get { return this.RotationAngle; } set { this.RotationAngle = value; } }
        internal void SetInsertAngle(float angle) { this.SetAngle(angle); }
        internal DRect bounds { get { return this.ExtentRect; } set { this.ExtentRect = value; } }
        internal void ProcessEntity2(CADConverter conv, CADEntityProc convProc, CADEntityProc finishProc) { this.Traverse(conv, convProc, finishProc); }

        /// <summary>
        /// Index of the grip being dragged (see LoadFromPoints); -1 when none.
        /// </summary>
        internal int api = -1;

        internal override bool IsInsert
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Setting selection also sets it on every entity of the block definition. AssignEntity
        /// shares the block by reference, so every insert holding the same block object sees the
        /// change.
        /// </summary>
        public override bool Selected
        {
            get
            {
                return base.Selected;
            }
            set
            {
                base.Selected = value;
                bool flag = this.BlockDefinition == null;
                if (!flag)
                {
                    int count = this.BlockDefinition.EntityList.Count;
                    for (int i = 0; i < count; i++)
                    {
                        this.BlockDefinition.EntityList[i].Selected = value;
                    }
                }
            }
        }

        /// <summary>
        /// Requires a non-null BlockDefinition. Clearing isLoaded makes the next LoadBlockIfNeeded
        /// load the block again.
        /// </summary>
        internal void ClearBlockEntities()
        {
            this.BlockDefinition.EntityList.Clear();
            this.BlockDefinition.isLoaded = false;
        }

        /// <summary>
        /// Transform and iterationMatrix are cloned, but the block is shared by reference. Each
        /// attribute is rebuilt as a new CADAttrib and run through this insert's converter with
        /// OnCreate and Loads, so that converter must be set whenever the source has attributes.
        /// </summary>
        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            bool flag = source is CADInsert;
            if (flag)
            {
                CADInsert cADInsert = source as CADInsert;
                this.Transform = (CADMatrix)cADInsert.Transform.Clone();
                this.owner = cADInsert.owner;
                this.Block = cADInsert.BlockDefinition;
                // This writes to the source's block, which is now also this insert's block.
                bool flag2 = cADInsert.Block != null && cADInsert.BlockDefinition.Converter == null;
                if (flag2)
                {
                    cADInsert.BlockDefinition.Converter = cADInsert.Converter;
                }
                this.ScaleFactor2 = cADInsert.ScaleFactor2;
                this.RotationAngle = cADInsert.RotationAngle;
                this.sinAngle = cADInsert.sinAngle;
                this.cosAngle = cADInsert.cosAngle;
                bool flag3 = cADInsert.attribs != null;
                if (flag3)
                {
                    this.attribs = new CADEntityCollection();
                    for (int i = 0; i < cADInsert.attribs.Count; i++)
                    {
                        CADAttrib cADAttrib = new CADAttrib();
                        cADAttrib.AssignEntity(cADInsert.attribs[i]);
                        this.converter.OnCreate(cADAttrib);
                        this.converter.Loads(cADAttrib);
                        this.attribs.Add(cADAttrib);
                    }
                }
                this.ExtentRect = cADInsert.ExtentRect;
                // When the source has no iteration matrix, this insert keeps its own current one.
                bool flag4 = cADInsert.iterationMatrix != null;
                if (flag4)
                {
                    this.iterationMatrix = (CADMatrix)cADInsert.iterationMatrix.Clone();
                }
                this.BlockName = cADInsert.BlockName;
                this.ExtrusionVector = cADInsert.ExtrusionVector;
                this.PendingConverter = cADInsert.PendingConverter;
                this.enters = cADInsert.enters;
                this.insertColor = cADInsert.insertColor;
                this.LineWeightValue = cADInsert.LineWeightValue;
            }
        }

        public override EntityType EntType => EntityType.Insert;

        public override double LineWeight
        {
            get
            {
                return this.LineWeightValue;
            }
            set
            {
                this.LineWeightValue = value;
            }
        }

        public float Angle
        {
            get
            {
                return this.RotationAngle;
            }
            set
            {
                this.RotationAngle = value;
            }
        }

        public CADEntityCollection Attribs => this.attribs;

        public CADBlock Block
        {
            get
            {
                return this.BlockDefinition;
            }
            set
            {
                this.BlockDefinition = value;
            }
        }

        /// <summary>
        /// The getter can resolve the block by name, load it and reload this insert before it
        /// returns ExtentRect.
        /// </summary>
        public override DRect Box
        {
            get
            {
                bool flag = this.PendingConverter != null;
                if (flag)
                {
                    this.ReloadBlock(this.PendingConverter);
                }
                return this.ExtentRect;
            }
        }

        internal bool Enters
        {
            get
            {
                return this.enters;
            }
            set
            {
                this.enters = value;
            }
        }

        public DPoint Extrusion
        {
            get
            {
                return this.ExtrusionVector;
            }
            set
            {
                this.ExtrusionVector = value;
            }
        }

        public DPoint Scale
        {
            get
            {
                return this.ScaleFactor2;
            }
            set
            {
                this.ScaleFactor2 = value;
            }
        }

        internal CADInsert Owner => this.owner;

        /// <summary>
        /// Count and Entities expose the attributes, not the block's entities.
        /// </summary>
        public override int Count => this.attribs.Count;

        public override CADEntityCollection Entities => this.attribs;

        public override Color Color
        {
            get
            {
                return this.insertColor;
            }
            set
            {
                this.insertColor = value;
            }
        }

        public override string EntName
        {
            get
            {
                string result = string.Empty;
                bool flag = this.BlockDefinition != null;
                if (flag)
                {
                    result = this.BlockDefinition.Name;
                }
                return result;
            }
        }

        /// <summary>
        /// Scale defaults to (1,1,1), extrusion Z to 1, and Transform to the identity.
        /// </summary>
        public CADInsert()
        {
            this.ScaleFactor2 = new DPoint(1.0, 1.0, 1.0);
            this.ExtrusionVector.Z = 1.0;
            this.insertColor = HeadVarStruct.DefaultValue.color;
            this.attribs = new CADEntityCollection();
            this.Transform = new CADMatrix();
            this.Transform.IdentityMat();
        }

        /// <summary>
        /// Moves the insertion point and both points of each attribute by the same delta, reloading
        /// each attribute before the insert itself. For example, point (10,5,0) with dx 2, dy -1
        /// and dz 0 becomes (12,4,0).
        /// </summary>
        public override bool ChangeEntity(double dx, double dy, double dz, CADConverter conv)
        {
            DPoint point = this.Point;
            point = new DPoint(point.X + dx, point.Y + dy, point.Z + dz);
            this.Point = point;
            for (int i = 0; i < this.Attribs.Count; i++)
            {
                CADAttrib cADAttrib = (CADAttrib)this.Attribs[i];
                cADAttrib.Point = new DPoint(cADAttrib.Point.X + dx, cADAttrib.Point.Y + dy, cADAttrib.Point.Z + dz);
                cADAttrib.Point1 = new DPoint(cADAttrib.Point1.X + dx, cADAttrib.Point1.Y + dy, cADAttrib.Point1.Z + dz);
                conv.Loads(cADAttrib);
            }
            conv.Loads(this);
            return true;
        }

        /// <summary>
        /// api selects the grip from AddMarkers: 0 is the centre and 1 to 4 are the corners.
        /// Dragging the centre grip to points[0] shifts Point by its distance from ExtentRect's
        /// centre, so centre (5,5) dragged to (8,6) adds (3,1,0). After a change, api returns to -1
        /// and the insert is reloaded.
        /// </summary>
        internal override bool LoadFromPoints(DPoint[] points, CADConverter conv)
        {
            bool flag = this.EntType != EntityType.Insert;
            bool result;
            if (flag)
            {
                result = true;
            }
            else
            {
                bool flag2 = this.api == 0;
                if (flag2)
                {
                    double num = points[0].X - this.ExtentRect.Center.X;
                    double num2 = points[0].Y - this.ExtentRect.Center.Y;
                    DPoint point = new DPoint(num, num2, 0.0);
                    this.Point += point;
                }
                else
                {
                    double num = Math.Abs(points[2].X - points[1].X);
                    double num2 = Math.Abs(points[2].Y - points[3].Y);
                    // A size within 1E-09 of the current one in both directions returns without
                    // any change or reload.
                    bool flag3 = Math.Abs(num - this.ExtentRect.Width) < 1E-09 && Math.Abs(num2 - this.ExtentRect.Height) < 1E-09;
                    if (flag3)
                    {
                        result = true;
                        return result;
                    }
                    DPoint point2 = DPoint.Empty;
                    switch (this.api)
                    {
                    case 1:
                        point2 = points[3];
                        break;
                    case 2:
                        point2 = points[4];
                        break;
                    case 3:
                        point2 = points[1];
                        break;
                    case 4:
                        point2 = points[2];
                        break;
                    // Any other api value, including -1, returns without a change.
                    default:
                        result = true;
                        return result;
                    }
                    // Scaling keeps the chosen point fixed, and the insertion point's distance
                    // from it grows by the same ratio as the scale. If the width goes from 10 to
                    // 20 the ratio is 2, so an insertion point at X 0 with the chosen point at X
                    // 10 moves by (0-10)*(2-1) = -10, while Scale.X doubles.
                    double num4 = num / this.ExtentRect.Width;
                    double num5 = num2 / this.ExtentRect.Height;
                    num = (this.Point.X - point2.X) * (num4 - 1.0);
                    num2 = (this.Point.Y - point2.Y) * (num5 - 1.0);
                    DPoint scale = this.ScaleFactor2;
                    scale.X *= num4;
                    scale.Y *= num5;
                    this.Scale = scale;
                    this.VertexPoint += new DPoint(num, num2, 0.0);
                }
                this.api = -1;
                conv.Loads(this);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Layer "0", or no layer at all, defers to the owning insert, recursively. An insert with
        /// no owner returns its own layer, which may be null.
        /// </summary>
        internal CADLayer GetEffectiveLayer()
        {
            CADLayer cADLayer = this.Layer;
            bool flag = cADLayer == null || cADLayer.Name == "0";
            if (flag)
            {
                bool flag2 = this.owner != null;
                if (flag2)
                {
                    cADLayer = this.owner.GetEffectiveLayer();
                }
            }
            return cADLayer;
        }

        /// <summary>
        /// Runs whenever Box is read while PendingConverter is set; after resolving and loading the
        /// block it reloads this insert.
        /// </summary>
        private void ReloadBlock(CADConverter conv)
        {
            bool flag = this.BlockName != null && this.BlockName != string.Empty;
            if (flag)
            {
                // ResolveBlockByName returns null when the converter has no such block, so a
                // missing name clears BlockDefinition.
                this.BlockDefinition = this.ResolveBlockByName(conv, this.BlockName);
            }
            bool flag2 = this.BlockDefinition != null;
            if (flag2)
            {
                this.BlockDefinition.LoadSelf(conv);
            }
            conv.Loads(this);
        }

        /// <summary>
        /// The angle goes through CADMath.Radian before Sin and Cos; RotationAngle keeps the value
        /// as given, narrowed to float.
        /// </summary>
        internal void SetAngle(double angle)
        {
            this.RotationAngle = (float)angle;
            this.sinAngle = Math.Sin(CADMath.Radian(angle));
            this.cosAngle = Math.Cos(CADMath.Radian(angle));
        }

        /// <summary>
        /// For each attribute, the first CADAttdef in the block with the same Tag decides. On a
        /// match the attribute is always traversed, and the definition is marked HasChanging when
        /// its Flags bit 2 is clear. With no match, or no block, the attribute is traversed only
        /// when its own Flags bit 1 is clear.
        /// </summary>
        private void TraverseAttribs(CADConverter conv, CADEntityProc convProc, CADEntityProc finishProc)
        {
            bool flag = false;
            int count = this.attribs.Count;
            int i = 0;
            while (i < count)
            {
                flag = false;
                bool flag2 = this.BlockDefinition != null;
                if (flag2)
                {
                    int count2 = this.BlockDefinition.Count;
                    for (int j = 0; j < count2; j++)
                    {
                        CADEntity cADEntity = this.BlockDefinition.Entities[j];
                        bool flag3 = cADEntity is CADAttdef && (this.attribs[i] as CADAttrib).Tag == (cADEntity as CADAttdef).Tag;
                        if (flag3)
                        {
                            flag = true;
                            bool flag4 = ((cADEntity as CADAttdef).Flags & 2) == 0;
                            if (flag4)
                            {
                                (cADEntity as CADAttdef).HasChanging = true;
                            }
                            (this.attribs[i] as CADAttrib).Traverse(conv, convProc, finishProc);
                            break;
                        }
                    }
                }
                bool flag5 = !flag && ((this.attribs[i] as CADAttrib).Flags & 1) == 0;
                if (flag5)
                {
                    (this.attribs[i] as CADAttrib).Traverse(conv, convProc, finishProc);
                }
                i++;
            }
        }

        /// <summary>
        /// Points child entities back at this insert and hands them insertColor; both scale fields
        /// are reset to 0.
        /// </summary>
        private void ApplyIterateParams(CADIterate iterate)
        {
            iterate.insert = this;
            iterate.xScale = 0f;
            iterate.yScale = 0f;
            iterate.color = this.insertColor;
        }

        /// <summary>
        /// Nothing happens while the converter is busy, and finishProc is not called then. With
        /// AutoInsert on and a block present the block is always entered; otherwise convProc
        /// decides, and a false result skips the block, the attributes and finishProc. cADIterate
        /// is a clone of the converter's params taken before any change.
        /// </summary>
        internal override void Traverse(CADConverter conv, CADEntityProc convProc, CADEntityProc finishProc)
        {
            bool isBusy = conv.isBusy;
            if (!isBusy)
            {
                this.enters = (conv.AutoInsert && this.BlockDefinition != null);
                bool flag = !this.enters;
                if (flag)
                {
                    this.enters = convProc(this);
                }
                bool flag2 = !this.enters;
                if (!flag2)
                {
                    CADIterate cADIterate = (CADIterate)conv.Params.Clone();
                    CADMatrix cADMatrix = this.iterationMatrix;
                    this.iterationMatrix = cADIterate.matrix;
                    this.owner = conv.Params.insert;
                    CADCollection<CADAttdef> cADCollection = null;
                    CADIterate p = new CADIterate();
                    bool flag3 = this.enters;
                    if (flag3)
                    {
                        // Block entities are iterated with this insert's Transform combined with
                        // the outer matrix.
                        p.matrix = CADMatrix.MatXMat(this.Transform, conv.Params.matrix);
                        p.additional = Convert.ToInt32(CADConst.ccv(cADIterate.matrix));
                        this.ApplyIterateParams(p);
                        CADConst.ccv(conv, p);
                        bool flag4 = this.BlockDefinition != null;
                        if (flag4)
                        {
                            cADCollection = this.BlockDefinition.Traverse(conv, convProc, finishProc);
                        }
                    }
                    // The block's attribute definitions are traversed only inside this branch, so
                    // an insert without attributes collects them and then discards them.
                    bool flag5 = this.attribs.Count > 0;
                    if (flag5)
                    {
                        CADConst.ccv(conv, cADIterate);
                        this.ApplyIterateParams(conv.Params);
                        this.TraverseAttribs(conv, convProc, finishProc);
                        bool flag6 = cADCollection != null;
                        if (flag6)
                        {
                            CADConst.ccv(conv, p);
                            for (int i = 0; i < cADCollection.Count; i++)
                            {
                                cADCollection[i].Traverse(conv, convProc, finishProc);
                            }
                        }
                    }
                    bool flag7 = cADCollection != null;
                    if (flag7)
                    {
                        cADCollection.Clear();
                    }
                    // iterationMatrix returns to the value it held before this call.
                    this.iterationMatrix = cADMatrix;
                    CADConst.ccv(conv, cADIterate);
                    this.owner = conv.Params.insert;
                    bool flag8 = finishProc != null;
                    if (flag8)
                    {
                        finishProc(this);
                    }
                }
            }
        }

        /// <summary>
        /// Every branch returns what conv.BlockByName found, null included. An unresolved name is
        /// recorded in BlockName when none was set, so ReloadBlock can try it again.
        /// </summary>
        internal CADBlock ResolveBlockByName(CADConverter conv, string name)
        {
            CADBlock cADBlock = conv.BlockByName(name);
            bool flag = cADBlock != null;
            CADBlock result;
            if (flag)
            {
                result = cADBlock;
            }
            else
            {
                bool flag2 = this.BlockName != null && this.BlockName != string.Empty;
                if (flag2)
                {
                    result = cADBlock;
                }
                else
                {
                    this.BlockName = name;
                    result = cADBlock;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the matrix in this order: shift by the reversed block offset, scale by
        /// ScaleFactor2, rotate through MatFromExtr with the extrusion and RotationAngle, then
        /// translate to the insertion point. An insert without a block skips the offset step.
        /// </summary>
        protected void UpdateTransform()
        {
            DPoint dPoint = this.VertexPoint;
            // The insertion point is passed through CADConst.ccv with the extrusion only when
            // DPoint.Extruded reports true.
            bool flag = DPoint.Extruded(this.ExtrusionVector);
            if (flag)
            {
                CADConst.ccv(ref dPoint, this.ExtrusionVector);
            }
            bool flag2 = this.BlockDefinition != null;
            if (flag2)
            {
                this.Transform = CADMatrix.MatXMat(CADMatrix.StdMat(DPoint.One, CADExtrusion.Reverse(this.GetBlockOffset())), CADMatrix.StdMat(this.ScaleFactor2, DPoint.Empty));
            }
            else
            {
                this.Transform = CADMatrix.MatXMat(CADMatrix.StdMat(DPoint.One, DPoint.Empty), CADMatrix.StdMat(this.ScaleFactor2, DPoint.Empty));
            }
            this.Transform = CADMatrix.MatXMat(this.Transform, CADExtrusion.MatFromExtr(this.ExtrusionVector, this.RotationAngle));
            this.Transform = CADMatrix.MatXMat(this.Transform, CADMatrix.StdMat(DPoint.One, dPoint));
        }

        /// <summary>
        /// Uses the same Flags bit 1 test as the unmatched case in TraverseAttribs, so attributes
        /// with that bit set do not widen the box.
        /// </summary>
        private void UnionAttribBoxes()
        {
            int count = this.attribs.Count;
            for (int i = 0; i < count; i++)
            {
                bool flag = ((this.attribs[i] as CADAttrib).Flags & 1) == 0;
                if (flag)
                {
                    this.ExtentRect.Union((this.attribs[i] as CADAttrib).TextBox);
                }
            }
        }

        /// <summary>
        /// Returns true only when a block is present, the block has entities or this insert has
        /// attributes, and the block's blockInsertIndex is negative. For example, an empty block
        /// with two attributes and index -1 gives true.
        /// </summary>
        protected bool LoadBlockIfNeeded(CADConverter conv)
        {
            bool flag = this.BlockDefinition != null;
            if (flag)
            {
                bool flag2 = !this.BlockDefinition.isLoaded;
                if (flag2)
                {
                    conv.Loads(this.BlockDefinition);
                }
                bool flag3 = this.BlockDefinition.blockInsertIndex < 0;
                if (flag3)
                {
                    this.PendingConverter = null;
                }
            }
            return this.BlockDefinition != null && (this.BlockDefinition.EntityList.Count != 0 || this.attribs.Count != 0) && this.BlockDefinition.blockInsertIndex < 0;
        }

        /// <summary>
        /// ExtentRect is reset to BadRect first, so a false result from LoadBlockIfNeeded leaves
        /// Box reporting BadRect.
        /// </summary>
        public override void Loaded(CADConverter AConverter)
        {
            base.Loaded(AConverter);
            this.converter = AConverter;
            this.ExtentRect = DRect.BadRect;
            bool flag = !this.LoadBlockIfNeeded(AConverter);
            if (!flag)
            {
                // An xref is added to the converter's list only when no entry with its handle
                // exists yet.
                bool flag2 = this.BlockDefinition.xref != null && AConverter.XRefs[this.BlockDefinition.xref.Handle] == null;
                if (flag2)
                {
                    AConverter.XRefs.Add(this.BlockDefinition.xref);
                }
                this.ExtentRect = this.BlockDefinition.BoundingBox;
                this.UpdateTransform();
                // The block box is transformed only when the block has entities and a valid box;
                // attribute text is added either way.
                bool flag3 = this.BlockDefinition.EntityList.Count != 0 && !DRect.IsBadRect(this.ExtentRect);
                if (flag3)
                {
                    this.ExtentRect.TransRectCorners(this.Transform);
                }
                this.UnionAttribBoxes();
                bool flag4 = this.Layer == null;
                if (flag4)
                {
                    this.Layer = AConverter.LayerByName("0");
                }
            }
        }

        /// <summary>
        /// Adds five grips whose third argument matches api in LoadFromPoints: 0 is the centre,
        /// then TopLeft, (right, top), BottomRight and (left, bottom), with the corners at ZMin.
        /// Nothing is added when CADImage.hft() is true, when markers is null, or for subclasses
        /// with another EntType.
        /// </summary>
        internal override void AddMarkers(CADCollection<Marker> markers)
        {
            bool flag = this.EntType != EntityType.Insert;
            if (!flag)
            {
                bool flag2 = CADImage.hft();
                if (!flag2)
                {
                    bool flag3 = markers != null;
                    if (flag3)
                    {
                        DPoint center = this.ExtentRect.Center;
                        DPoint topLeft = this.ExtentRect.TopLeft;
                        DPoint item = new DPoint(this.ExtentRect.right, this.ExtentRect.top, this.ExtentRect.ZMin);
                        DPoint bottomRight = this.ExtentRect.BottomRight;
                        DPoint item2 = new DPoint(this.ExtentRect.left, this.ExtentRect.bottom, this.ExtentRect.ZMin);
                        markers.Add(new Marker(this, 10, 0, center));
                        markers.Add(new Marker(this, 51, 1, topLeft));
                        markers.Add(new Marker(this, 52, 2, item));
                        markers.Add(new Marker(this, 53, 3, bottomRight));
                        markers.Add(new Marker(this, 54, 4, item2));
                    }
                }
            }
        }

        /// <summary>
        /// Returns false and stores nothing for anything but a CADAttrib.
        /// </summary>
        public override bool AddEntity(CADEntity E)
        {
            bool flag = E is CADAttrib;
            if (flag)
            {
                this.attribs.Add(E);
            }
            return flag;
        }

        /// <summary>
        /// Finds the first attribute whose Tag equals S exactly, case-sensitive. P is written only
        /// on a match while iterationMatrix is set, and null is returned when no tag matches.
        /// </summary>
        public CADAttrib Attrib(string S, ref DPoint P)
        {
            int count = this.attribs.Count;
            for (int i = 0; i < count; i++)
            {
                CADAttrib cADAttrib = (CADAttrib)this.attribs[i];
                bool flag = !(cADAttrib.Tag != S);
                if (flag)
                {
                    bool flag2 = this.iterationMatrix != null;
                    if (flag2)
                    {
                        P = this.iterationMatrix.PtXMat(cADAttrib.StartOffsetPoint);
                    }
                    return cADAttrib;
                }
            }
            return null;
        }

        /// <summary>
        /// Requires a non-null BlockDefinition; UpdateTransform calls it only in that case.
        /// </summary>
        protected virtual DPoint GetBlockOffset()
        {
            return this.BlockDefinition.offset;
        }

        /// <summary>
        /// The attributes are disposed, but the block is only dereferenced because other inserts
        /// may share it.
        /// </summary>
        public override void Dispose()
        {
            this.Transform = null;
            this.iterationMatrix = null;
            this.BlockName = null;
            this.BlockDefinition = null;
            this.PendingConverter = null;
            this.owner = null;
            CADConst.DisposeObject(this.attribs);
            this.attribs = null;
            base.Dispose();
        }
	}
}
