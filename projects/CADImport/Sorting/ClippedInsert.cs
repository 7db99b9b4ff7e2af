/*
 * Limits an insert's reported bounds to a clip rectangle that moves with the insertion point.
 */
using CADImport;

namespace CADImport.Sorting {
	internal class ClippedInsert : CADInsert {
		internal DRect clipRect;
		// The name the painter (DrawInsertOrDimension) reads the clip rectangle by.
		internal DRect ClipBox { get { return this.clipRect; } }

		public ClippedInsert() {
			// Starts as BadRect until a clip rectangle is assigned.
			this.clipRect = DRect.BadRect;
		}

		public override void AssignEntity(CADImport.CADEntity source) {
			base.AssignEntity(source);
			if (source is ClippedInsert) {
				this.clipRect = ((ClippedInsert)source).clipRect;
			}
		}
		public override DRect Box {
			get {
				DRect result = base.Box;
				// Each side is pulled inward to the clip rectangle, with top above bottom. E.g. a
				// box with left 0, right 10, top 8, bottom 2, clipped by left 3, right 20, top 5,
				// bottom -1, gives 3, 10, 5, 2.
				if (result.left < this.clipRect.left) {
					result.left = this.clipRect.left;
				}
				if (result.right > this.clipRect.right) {
					result.right = this.clipRect.right;
				}
				if (result.top > this.clipRect.top) {
					result.top = this.clipRect.top;
				}
				if (result.bottom < this.clipRect.bottom) {
					result.bottom = this.clipRect.bottom;
				}
				return result;
			}
			set {
				// The setter writes bounds, while the getter clips base.Box.
				this.bounds = value;
			}
		}
		public override DPoint Point {
			get {
				return base.Point;
			}
			set {
				// The offset is taken from the new value and the old point before base.Point is
				// overwritten; both clip corners are then shifted by it.
				DPoint point = value.Offset(base.Point, false);
				base.Point = value;
				this.clipRect.TopLeft = this.clipRect.TopLeft.Offset(point, true);
				this.clipRect.BottomRight = this.clipRect.BottomRight.Offset(point, true);
			}
		}
	}
}
