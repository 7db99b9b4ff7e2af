/*
 * Holds a block reference: an insertion point, scale, rotation and extrusion that place a
 * referenced block's entities, plus its own list of attribute entities. Loaded makes sure the
 * block is loaded, builds Transform from the block offset, scale, extrusion and rotation, and maps
 * the block's bounds through it before adding the attribute bounds. Iterate walks the block and
 * attributes with combined iteration parameters, then restores the saved iterateMatrix and
 * parameters. ownerInsert links nested inserts, so layer and color lookups can climb to the
 * enclosing insert.
 */
using System;
using System.Drawing;

namespace CADImport
{
	[Serializable]
	public class CADInsert : CADCustomVertex
	{
		/// <summary>
		/// Block-to-world matrix. It is identity until UpdateTransform or a subclass's Loaded
		/// rebuilds it, and ExpandByPoint maps points through it.
		/// </summary>
		internal CADMatrix Transform;
		/// <summary>
		/// Enclosing insert, taken from the converter's current parameters in Iterate.
		/// GetEffectiveLayer and ResolveColor climb through it.
		/// </summary>
		private CADInsert ownerInsert;
		internal CADBlock blockRef;
		internal DPoint scaleFactor;
		internal float rotationAngle;
		private double angleSin;
		private double angleCos;
		private CADEntityCollection attribs;
		internal DRect bounds;
		/// <summary>
		/// Matrix in effect while this insert is being iterated. Attrib maps attribute positions
		/// through it, and Iterate puts back the previous value when it finishes.
		/// </summary>
		private CADMatrix iterateMatrix;
		internal string blockName;
		internal DPoint extrusionVector;
		[NonSerialized]
		internal CADConverter converter;
		private bool enters;
		internal double lineWeight;
		
		internal override bool IsInsert
		{
			get
			{
				return true;
			}
		}

		public override bool Selected
		{
			get
			{
				return base.Selected;
			}
			set
			{
				base.Selected = value;
				// Selection is pushed to every entity in the referenced block.
				CADBlock a = this.blockRef;
				if (a != null)
				{
					int e = a.atg.Count, i = 0;
					for (; i < e; i++)
						a.atg[i].Selected = value;
				}
			}
		}
		private Color color = HeadVarStruct.DefaultValue.color;
		internal void ClearBlockEntities()
		{
			// Requires blockRef to be non-null.
			this.blockRef.atg.Clear();
			this.blockRef.isLoaded = false;
		}
		/// <summary>
		/// Starts with unit scale, extrusion along +Z, an empty attribute list and an identity
		/// Transform.
		/// </summary>
		public CADInsert()
		{
			this.scaleFactor = new DPoint(1, 1, 1);
			this.extrusionVector.Z = 1;
			this.color = HeadVarStruct.DefaultValue.color;
			this.attribs = new CADEntityCollection();
			this.Transform = new CADMatrix();
			this.Transform.IdentityMat();
		}
		/// <summary>
		/// Matrices are cloned and each attribute is recreated as a new CADAttrib that is passed
		/// through asy's OnCreate and Loads. The block itself is shared with the source, not
		/// copied.
		/// </summary>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			if (source is CADInsert)
			{
				CADInsert a = source as CADInsert;
				this.Transform = (CADMatrix)a.Transform.Clone();
				this.ownerInsert = a.ownerInsert;
				this.Block = a.blockRef;
				// A source block with no converter gets the source's converter before it is
				// shared.
				if (a.Block != null && a.blockRef.Converter == null)
					a.blockRef.Converter = a.Converter;
				this.scaleFactor = a.scaleFactor;
				this.rotationAngle = a.rotationAngle;
				this.angleSin = a.angleSin;
				this.angleCos = a.angleCos;
				if (a.attribs != null)
				{
					this.attribs = new CADEntityCollection();
					int i = 0;
					for (; i < a.attribs.Count; i++)
					{
						CADAttrib e = new CADAttrib();
						e.AssignEntity(a.attribs[i]);
						this.asy.OnCreate(e);
						this.asy.Loads(e);
						this.attribs.Add(e);
					}
				}
				this.bounds = a.bounds;
				// When the source has no iterateMatrix, this instance keeps its own.
				if (a.iterateMatrix != null)
					this.iterateMatrix = (CADMatrix)a.iterateMatrix.Clone();
				this.blockName = a.blockName;
				this.extrusionVector = a.extrusionVector;
				this.converter = a.converter;
				this.enters = a.enters;
				this.color = a.color;
				this.lineWeight = a.lineWeight;
			}
		}
		/// <summary>
		/// Shifts the insertion point and both points of every attribute by (dx, dy, dz), passes
		/// each attribute to conv.Loads, then passes the insert. For example, a move of (5, 0, 0)
		/// turns point (10, 2, 0) into (15, 2, 0). Every attribute must be a CADAttrib, or the cast
		/// throws.
		/// </summary>
		public override bool ChangeEntity(double dx, double dy, double dz, CADConverter conv)
		{
			DPoint pointInsert = this.Point;
			pointInsert = new DPoint(pointInsert.X + dx, pointInsert.Y + dy, pointInsert.Z + dz);
			this.Point = pointInsert;
			for (int i = 0; i < this.Attribs.Count; i++)
			{
				CADAttrib ca = (CADAttrib)this.Attribs[i];
				ca.Point = new DPoint(ca.Point.X + dx, ca.Point.Y + dy, ca.Point.Z + dz);
				ca.Point1 = new DPoint(ca.Point1.X + dx, ca.Point1.Y + dy, ca.Point1.Z + dz);
				conv.Loads(ca);
			}
			conv.Loads(this);
			return true;
		}
		public override double LineWeight
		{
			get
			{
				return this.lineWeight;
			}
			set
			{
				this.lineWeight=value;
			}
		}
		/// <summary>
		/// A missing layer or layer "0" defers to the enclosing insert, recursively. For example,
		/// an insert on "0" inside one on "Walls" yields "Walls". The outermost insert returns its
		/// own value, even if that is null.
		/// </summary>
		internal CADLayer GetEffectiveLayer()
		{
			CADLayer layer = this.Layer;
			if (layer == null || layer.Name == "0")
			{
				if (ownerInsert != null)
					layer = ownerInsert.GetEffectiveLayer();
			}
			return layer;
		}
		/// <summary>
		/// Resolves the block by name when a name is set and lets it load itself, then reloads this
		/// insert through the converter.
		/// </summary>
		private void ReloadBlock(CADConverter a)
		{
			if (blockName != null && blockName != string.Empty)
				blockRef = FindOrAddBlock(a, blockName);
			if (blockRef != null)
				blockRef.LoadSelf(a);
			a.Loads(this);
		}
		/// <summary>
		/// Colors other than clByLayer pass through unchanged. clByLayer becomes this insert's
		/// color, and if that is also clByLayer, the enclosing insert is asked, climbing until a
		/// concrete color is found or no owner is left.
		/// </summary>
		private Color ResolveColor(Color a)
		{
			Color retColor =a;
			if (retColor != CADConst.clByLayer || this == null)
				return retColor;
			retColor = color;
			if (retColor == CADConst.clByLayer && ownerInsert != null)
				retColor = ownerInsert.ResolveColor(retColor);
			return retColor;
		}
		public float Angle
		{
			get
			{
				return rotationAngle;
			}
			set
			{
				this.rotationAngle = value;
			}
		}
		public CADEntityCollection Attribs
		{
			get
			{
				return attribs;
			}
		}
		public override Color Color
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
		/// <summary>
		/// Unlike the Angle setter, this also caches the sine and cosine, converting a with
		/// CADMath.Radian.
		/// </summary>
		internal void SetAngle(double a)
		{
			rotationAngle = (float)a;
			angleSin = Math.Sin(CADMath.Radian(a));
			angleCos = Math.Cos(CADMath.Radian(a));
		}
		/// <summary>
		/// An attribute whose tag matches an attribute definition in the block is always processed,
		/// and that definition is marked HasChanging unless its flag bit 2 is set. Only the first
		/// match counts. An attribute with no matching definition is processed only when its flag
		/// bit 1 is clear.
		/// </summary>
		private void IterateAttribs(CADConverter a, CADEntityProc e, CADEntityProc i)
		{
			bool del = false;
			int r;
			int k = attribs.Count;
			for (r = 0;r < k; r++)
			{
				del = false;
				if (blockRef != null)
				{
					int z = blockRef.Count;
					for (int cc = 0; cc < z; cc++)
					{
						CADEntity ct = blockRef.Entities[cc];
						if (ct is CADAttdef && ((CADAttrib)attribs[r]).Tag == ((CADAttdef)ct).Tag)
						{
							del = true;
							if ((((CADAttdef)ct).Flags & 2) == 0)
								((CADAttdef)ct).HasChanging = true;
							((CADAttrib)attribs[r]).ProcessEntity2(a, e, i);
							break;
						}
					}
				}
				if (!del)
				{
					if ((((CADAttrib)attribs[r]).Flags & 1) == 0)
						((CADAttrib)attribs[r]).ProcessEntity2(a, e, i);
				}
			}
		}
		public override int Count
		{
			get
			{
				return attribs.Count;
			}
		}

		public override CADEntityCollection Entities
		{
			get
			{
				return attribs;
			}
		}
		/// <summary>
		/// Returns the first attribute with tag S, or null if there is none. P is overwritten only
		/// when iterateMatrix is set; otherwise the caller's value stays.
		/// </summary>
		public CADAttrib Attrib(string S, ref DPoint P)
		{
			int r = 0;
			int k = this.attribs.Count;
			while (r < k)
			{
				CADAttrib match = (CADAttrib)this.attribs[r];
				if (match.Tag == S)
				{
					if (iterateMatrix != null)
						P = iterateMatrix.PtXMat(match.StartLocation);
					return match;
				}
				r++;
			}
			return null;
		}
		public DPoint Extrusion
		{
			get
			{
				return extrusionVector;
			}
			set
			{
				this.extrusionVector = value;
			}
		}
		/// <summary>
		/// Puts this insert in the parameters, so nested inserts take it as their owner. It also
		/// passes this insert's color and zeroes both scales.
		/// </summary>
		private void ApplyIterateParams(CADIterate a)
		{
			a.insert = this;
			a.xScale = 0f;
			a.yScale = 0f;
			a.color = this.color;
		}
		internal override void Iterate(CADConverter a, CADEntityProc e, CADEntityProc i)
		{
			// Nothing is walked while the converter is loading.
			if (a.isLoading)
				return;
			// With AutoInsert and a block present, the insert is always entered. Otherwise
			// callback e decides, and a false result returns before i is called.
			this.enters = a.AutoInsert && blockRef != null;
			if(!this.enters)
				this.enters = e(this);
			if (!this.enters)
				return;
			// k copies the parameters on entry, and its matrix serves as iterateMatrix until the
			// end. t keeps the previous iterateMatrix, so nested recursion leaves it unchanged.
			CADIterate k = (CADIterate)a.Params.Clone();
			CADMatrix t = iterateMatrix;
			iterateMatrix = k.matrix;
			ownerInsert = a.Params.insert;
			CADCollection<CADAttdef> p = null;
			CADIterate iter = new CADIterate();
			if (this.enters)
			{
				// Block entities use Transform combined with the enclosing parameters' matrix.
				iter.matrix = CADMatrix.MatXMat(Transform, a.Params.matrix);
				iter.additional = Convert.ToInt32(CADConst.abk(k.matrix));
				this.ApplyIterateParams(iter);
				CADConst.abk(a, iter);
				if (blockRef != null)
					p = blockRef.asw(a, e, i);
			}
			// Attributes are processed under the entry parameters k, with this insert marked as
			// current. The attribute definitions returned by blockRef.asw are then processed under
			// iter.
			if (attribs.Count > 0)
			{
				CADConst.abk(a, k);
				this.ApplyIterateParams(a.Params);
				IterateAttribs(a, e, i);
				if (p != null)
				{
					CADConst.abk(a, iter);
					for (int r = 0; r < p.Count; r++)
					{
						p[r].ProcessEntity2(a, e, i);
					}
				}
			}
			if (p != null)
				p.Clear();
			iterateMatrix = (CADMatrix)t;
			CADConst.abk(a, k);
			ownerInsert = a.Params.insert;
			// When given, i is called once, after the block and attributes.
			if (i != null)
				i(this);
		}
		/// <summary>
		/// Returns the converter's block named e. Otherwise it returns null, and records e as
		/// blockName only when no name is set yet.
		/// </summary>
		internal CADBlock FindOrAddBlock(CADConverter a, string e)
		{
			CADBlock block = a.BlockByName(e);
			if(block != null)
				return block;
			if (this.blockName != null && this.blockName != string.Empty)
				return block;
			blockName = e;
			return block;
		}
		public override EntityType EntType
		{
			get
			{
				return EntityType.Insert;
			}
		}
		public override string EntName
		{
			get
			{
				string output = string.Empty;
				if (this.blockRef != null)
					output = this.blockRef.Name;
				return output;
			}
		}
		/// <summary>
		/// Chains a unit-scale StdMat with the reversed block offset, the scale, the
		/// extrusion-and-rotation matrix, and finally a unit-scale StdMat with a. Without a block,
		/// the first step uses an empty offset.
		/// </summary>
		protected void UpdateTransform()
		{
			DPoint a = this.aus;
			// A non-default extrusion first adjusts a through CADConst.abk.
			if (DPoint.Extruded(this.extrusionVector))
				CADConst.abk(ref a, this.extrusionVector);
			if (this.blockRef != null)
				this.Transform = (CADMatrix)CADMatrix.MatXMat(
					CADMatrix.StdMat(DPoint.One,CADExtrusion.Reverse(this.blockRef.Offset)),
					CADMatrix.StdMat(this.scaleFactor,DPoint.Empty));
			else
				this.Transform = (CADMatrix)CADMatrix.MatXMat(
					CADMatrix.StdMat(DPoint.One,DPoint.Empty),
					CADMatrix.StdMat(this.scaleFactor,DPoint.Empty));
			this.Transform = (CADMatrix)CADMatrix.MatXMat(this.Transform,CADExtrusion.MatFromExtr(this.extrusionVector,this.rotationAngle));
			this.Transform = (CADMatrix)CADMatrix.MatXMat(this.Transform,CADMatrix.StdMat(DPoint.One,a));
		}
		public DPoint Scale
		{
			get
			{
				return scaleFactor;
			}
			set
			{
				this.scaleFactor = value;
			}
		}
		public CADBlock Block
		{
			get
			{
				return this.blockRef;
			}
			set
			{
				this.blockRef = value;
			}
		}
		/// <summary>
		/// Only attributes with flag bit 1 clear widen bounds.
		/// </summary>
		private void UnionAttribBounds()
		{
			int r = 0;
			int k = this.attribs.Count;
			while (r < k)
			{
				if ((((CADAttrib)this.attribs[r]).Flags & 1) == 0)
					bounds.Union(((CADAttrib)this.attribs[r]).Bounds);
				r++;
			}
		}
		/// <summary>
		/// While converter is set, each read reloads the block and this insert before returning
		/// bounds.
		/// </summary>
		public override DRect Box
		{
			get
			{
				if(this.converter != null)
					this.ReloadBlock(this.converter);
				return bounds;
			}
		}
		/// <summary>
		/// Loads the block if needed. Returns true only when a block exists, the block or this
		/// insert has entities, and firstUnloadedIndex is negative.
		/// </summary>
		protected bool IsBlockPending(CADConverter a)
		{
			if (this.blockRef != null)
			{
				if (!this.blockRef.isLoaded)
					a.Loads(this.blockRef);
				if(this.blockRef.firstUnloadedIndex < 0)
					this.converter = null;
			}
			if ((this.blockRef != null) && (this.blockRef.atg.Count != 0 || this.attribs.Count != 0))
				return (this.blockRef.firstUnloadedIndex < 0);
			return false;
		}
		public override void Loaded(CADConverter AConverter)
		{
			base.Loaded(AConverter);
			this.asy = AConverter;
			// Starting from BadRect means that when IsBlockPending returns false, the insert has
			// no extent.
			bounds = DRect.BadRect;
			if (!IsBlockPending(AConverter))
				return;
			// Registers the block's xRef unless one with the same handle is already present.
			if(this.blockRef.xRef != null)
				if(AConverter.XRefs[this.blockRef.xRef.Handle] == null)
					AConverter.XRefs.Add(this.blockRef.xRef);
			this.bounds = this.blockRef.ath;
			this.UpdateTransform();
			// Corners are transformed only when the block has entities and its bounds are valid.
			if (this.blockRef.atg.Count != 0 && !DRect.IsBadRect(this.bounds))
				this.bounds.TransRectCorners(this.Transform);
			UnionAttribBounds();
			// An insert without a layer falls back to layer "0".
			if (this.Layer == null)
				this.Layer = AConverter.LayerByName("0");
		}
		internal bool Enters
		{
			get
			{
				return enters;
			}
			set
			{
				this.enters = value;
			}
		}
		private void ExpandByPoint(double a, double e, double i, ref DRect j)
		{
			DPoint point = new DPoint();
			point.X = a;
			point.Y = e;
			point.Z = i;
			point = this.Transform.PtXMat(point);
			j.Expand(point);
		}
		
		/// <summary>
		/// Maps all eight corners and takes their extent. For example, a 1×1 square rotated 45°
		/// yields a box about 1.414 wide.
		/// </summary>
		private void TransformBounds()
		{
			DRect result = new DRect();
			result = DRect.BadRect;
			ExpandByPoint(this.bounds.left, this.bounds.top, this.bounds.z1, ref result);
			ExpandByPoint(this.bounds.left, this.bounds.top, this.bounds.z2, ref result);
			ExpandByPoint(this.bounds.left, this.bounds.bottom, this.bounds.z1, ref result);
			ExpandByPoint(this.bounds.left, this.bounds.bottom, this.bounds.z2, ref result);
			ExpandByPoint(this.bounds.right, this.bounds.top, this.bounds.z1, ref result);
			ExpandByPoint(this.bounds.right, this.bounds.top, this.bounds.z2, ref result);
			ExpandByPoint(this.bounds.right, this.bounds.bottom, this.bounds.z1, ref result);
			ExpandByPoint(this.bounds.right, this.bounds.bottom, this.bounds.z2, ref result);
			this.bounds = result;
		}
		internal CADInsert Owner
		{
			get
			{
				return this.ownerInsert;
			}
		}
		/// <summary>
		/// Accepts only CADAttrib, returning false for anything else.
		/// </summary>
		public override bool AddEntity(CADEntity E)
		{
			bool type = E is CADAttrib;
			if (type)
				this.attribs.Add(E);
			return type;
		}
		private CADEntity AttribAt(int a)
		{
			return this.attribs[a];
		}
		/// <summary>
		/// The attribute collection is released through CADConst.DisposeObject before the base
		/// disposal runs.
		/// </summary>
		public override void Dispose()
		{
			this.Transform = null;
			this.iterateMatrix = null;
			this.blockName = null;
			this.blockRef = null;
			this.converter = null;
			this.ownerInsert = null;
			CADConst.DisposeObject(this.attribs);
			this.attribs = null;
			base.Dispose();
		}
	}
}
