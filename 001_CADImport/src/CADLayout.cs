/*
 * Represents a drawing layout whose entities live in a paper-space block, created on first access
 * and registered with the owning converter. Loaded stores the converter and recomputes the
 * bounding box from entities that are not hidden. When a box was set through Box, the result is
 * clipped to the accumulated clip rectangle. A layout backed by an image source takes that image's
 * extents instead. Iterate either walks the paper-space block or runs the image's converter with
 * the caller's bounds and flags, and restores both converters' settings afterwards.
 */
using System;

namespace CADImport {
	using CADImport.Sorting;
	
	[System.Serializable]
	public class CADLayout : CADPlotEntity {
		/// <summary>
		/// Starts as DRect.BadRect, and IsEmpty reports true while it is still a bad rectangle.
		/// </summary>
		internal DRect boundingBox;
		/// <summary>
		/// Union of every rectangle passed to the Box setter; ClipBox narrows the bounding box to
		/// it.
		/// </summary>
		private DRect clipBox;
		internal object imageSource;
		private CADSpace space;
		private string name;
		internal CADBlock paperSpaceBlock;
		private FormatData plotSettings;
		internal CADMatrix transform;
		private double rotZAngle;		
		internal bool boxChanged = false;
		private DPoint ucsOrigin = new DPoint();
		private DPoint ucsXDir = new DPoint();
		private DPoint ucsYDir = new DPoint();
		
		public CADLayout() {
			boundingBox = DRect.BadRect;
			clipBox = DRect.BadRect;
			name = CADConst.ModelLayoutName;
			plotSettings = new FormatData();
			plotSettings.Index = 688;
			// PlotPaperUnits reads and writes this Count, which starts at 0.
			plotSettings.Count = 0;
			plotSettings.Kind = 16;
			plotSettings.Scale = 1;
			plotSettings.Offset = 1;
			space = CADSpace.S3D;
			transform = new CADMatrix();
			transform.IdentityMat();
		}
		public override bool AddEntity(CADEntity E) {
			// Entities added to a layout go into its paper-space block, whose getter creates the
			// block on first access when a converter is set.
			return PaperSpaceBlock.AddEntity(E);
		}

		/// <summary>
		/// Returns true as soon as any entity sits on a layer that is visible, not frozen and not
		/// frozen by a viewport; entities with a null layer do not count.
		/// </summary>
		private bool HasVisibleEntities(CADBlock block) {
			CADLayer xc;
			bool result = false;
			for (int i = 0; i < block.Count; i++) {
				xc = block.Entities[i].Layer;
				if (xc != null && xc.Visible && !xc.IsFrozenByViewPort && !xc.Frozen) {
					result = true;
					break;
				}
			}
			return result;
		}
		/// <summary>
		/// An entity is hidden if it is a bare CADEntity, a point while the converter's point
		/// display mode is nonzero, or invisible. Viewports are judged by those tests only. For
		/// other entities, a null layer counts as shown and an invisible or frozen layer as hidden.
		/// An insert on an invisible but unfrozen layer stays shown when its block has a visible
		/// entity.
		/// </summary>
		private bool IsHidden(CADEntity entity) {
			bool result = (entity.GetType() == typeof(CADEntity))
				|| entity is CADPoint && asy != null && asy.PointDisplayMode != 0
				|| !entity.Visibility;
			if (result || entity is CADViewPort)
				return result;
			
			CADLayer xc = entity.Layer;
			result = xc != null && (!xc.Visible || xc.Frozen);
			if (result && xc != null && !xc.Frozen && entity is CADInsert && ((CADInsert)entity).Block != null)
				result = !HasVisibleEntities(((CADInsert)entity).Block);
			return result;
		}

		internal void RecalculateBox() {
			if (paperSpaceBlock != null) {
				// Marks the paper-space block as not loaded before the box is rebuilt.
				paperSpaceBlock.isLoaded = false;
			}
			// The box is rebuilt from BadRect on every call, so boxes from earlier calls do not
			// remain in it.
			boundingBox = DRect.BadRect;
			for (int i = 0; i < Count; i++) {
				if (!IsHidden(Entities[i]))
					boundingBox.Union(Entities[i].Box);
			}
			ClipBox();
		}
		private void ClipBox() {
			// Intersects the bounding box with clipBox side by side, with top as the larger Y and
			// bottom as the smaller. Example: box (0,10,20,0) with clip (5,8,30,-2) becomes
			// (5,8,20,0).
			if (this.boxChanged && (!DRect.IsBadRect(this.clipBox))) {
				double left = this.boundingBox.left;
				double top = this.boundingBox.top;
				double right = this.boundingBox.right;
				double bottom = this.boundingBox.bottom;
				if (this.boundingBox.left < this.clipBox.left) {
					left = this.clipBox.left;
				}
				if (this.boundingBox.top > this.clipBox.top) {
					top = this.clipBox.top;
				}
				if (this.boundingBox.right > this.clipBox.right) {
					right = this.clipBox.right;
				}
				if (this.boundingBox.bottom < this.clipBox.bottom) {
					bottom = this.clipBox.bottom;
				}
				this.boundingBox = new DRect(left, top, right, bottom);
			}
		}
		public override CADEntityCollection Entities {
			get {
				// Returns null when no paper-space block exists, which happens while no converter
				// is set.
				if (PaperSpaceBlock == null)
					return null;
				return PaperSpaceBlock.atg;
			}
		}
		
		internal void SetTransform(CADMatrix matrix) {
			transform = matrix;
		}
		
		public void Iterate(CADConverter AConverter, CADEntityProc convProc, CADEntityProc Proc) {
			// Resets the iteration parameters to the top level: no insert, colour by layer and
			// zero scales.
			if (AConverter.Params == null)
				AConverter.Params = new CADIterate();
			AConverter.Params.insert = null;
			AConverter.Params.color = CADConst.clByLayer;
			AConverter.Params.xScale = 0;
			AConverter.Params.yScale = 0;
			if (this.imageSource == null) {
				PaperSpaceBlock.Iterate(AConverter, convProc, Proc);
			} else {
				// The caller's parameters are cloned before the image converter runs with them.
				// The image converter's paper-space, bounds, viewport-cut and auto-insert settings
				// are saved here and written back after the call.
				CADIterate savedParams = (CADIterate)AConverter.Params.Clone();
				bool PaperSpace, ViewPortCut;
				DRect bounds;
				bool AutoInsert;
				PaperSpace = ((CADImage)this.imageSource).Converter.PaperSpace;
				bounds = ((CADImage)this.imageSource).Converter.boundsRect;
				ViewPortCut = ((CADImage)this.imageSource).Converter.ViewPortCut;
				AutoInsert = ((CADImage)this.imageSource).Converter.AutoInsert;
				((CADImage)this.imageSource).Converter.PaperSpace = false;
				((CADImage)this.imageSource).Converter.boundsRect = AConverter.boundsRect;
				((CADImage)this.imageSource).Converter.viewPortCut = AConverter.ViewPortCut;
				((CADImage)this.imageSource).Converter.AutoInsert = AConverter.AutoInsert;
				((CADImage)this.imageSource).Converter.Iterate(convProc, Proc, AConverter.Params);
				// Restores from a fresh clone, so the saved copy itself is never handed out.
				AConverter.Params = (CADIterate)savedParams.Clone();
				((CADImage)this.imageSource).Converter.PaperSpace = PaperSpace;
				((CADImage)this.imageSource).Converter.boundsRect = bounds;
				((CADImage)this.imageSource).Converter.viewPortCut = ViewPortCut;
				((CADImage)this.imageSource).Converter.AutoInsert = AutoInsert;
			}
		}

		public override int Count {
			get {
				if (PaperSpaceBlock == null)
					return 0;
				return PaperSpaceBlock.Count;
			}
		}

		internal CADSpace Space {
			get { return space; }
			set { space = value; }
		}

		public string Name {
			get { return name; }
			set { name = value; }
		}

		public CADBlock PaperSpaceBlock {
			get {
				// Created only when a converter is present. The block is named after the layout in
				// brackets (layout "Layout1" gives "[Layout1]"), added to the converter's Blocks
				// section and given a handle.
				if (paperSpaceBlock == null) {
					if (asy != null) {
						paperSpaceBlock = new CADBlock();
						paperSpaceBlock.SpecPaperSpace = true;
						paperSpaceBlock.Name = "[" + name + "]";
						asy.GetSection(CADImport.FaceModule.ConvSection.Blocks).AddEntity(paperSpaceBlock);
						asy.SetHandle(paperSpaceBlock);
					}
				}
				return paperSpaceBlock;
			}
			// Only the block currently attached carries the SpecPaperSpace mark; the block it
			// replaces loses the mark.
			set {
				if (paperSpaceBlock != null)
					paperSpaceBlock.SpecPaperSpace = false;
				paperSpaceBlock = value;
				if (paperSpaceBlock != null)
					paperSpaceBlock.SpecPaperSpace = true;
			}
		}
		internal FormatData PlotSettings {
			get { return plotSettings; }
			set { plotSettings = value; }
		}
		internal int PlotPaperUnits {
			get { return plotSettings.Count; }
			set { plotSettings.Count = value; }
		}
		internal double RotZAngle {
			get { return rotZAngle; }
			set { rotZAngle = value; }
		}

		public bool IsEmpty {
			get { return DRect.IsBadRect(boundingBox); }
		}

		internal DPoint UCSOrigin {
			get { return ucsOrigin; }
			set { ucsOrigin = value; }
		}

		internal DPoint UCSXDir {
			get { return ucsXDir; }
			set { ucsXDir = value; }
		}

		internal DPoint UCSYDir {
			get { return ucsYDir; }
			set { ucsYDir = value; }
		}
		
		
		internal bool IsModel {
			get { return IsModelLayout(); }
		}

		public override DRect Box {
			get {
				return boundingBox;
			}
			set {
				boxChanged = true;
				// Setting Box does not replace the bounding box: it widens the clip rectangle and
				// turns on clipping for the next RecalculateBox.
				clipBox.Union(value);
			}
		}

		public override void Loaded(CADConverter AConverter) {
			asy = AConverter;
			// The box is recomputed first; an image source then overrides it with the image's
			// extents and switches the space to 2D.
			RecalculateBox();
			if (imageSource != null) {
				space = CADSpace.S2D;
				boundingBox = ((CADImage)imageSource).Extents;
			}
			base.Loaded(AConverter);
		}

		public override void Dispose() {
			imageSource = null;
			paperSpaceBlock = null;
			plotSettings = null;
			transform = null;
			name = null;
			CADConst.DisposeObject(paperSpaceBlock); paperSpaceBlock = null; plotSettings = null;
		}
		protected bool IsModelLayout() {
			bool Result;
			// With no converter the layout counts as the model layout; otherwise only the
			// converter's ModelLayout instance does.
			Result = asy == null;
			if (Result)
				return Result;
			return this == asy.ModelLayout;
		}
	}
}
