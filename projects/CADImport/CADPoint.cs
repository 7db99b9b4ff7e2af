/*
 * Builds the drawn shape of a point entity from the header's point display mode and size. Loaded
 * refills pointList as a flat sequence of groups, each an int count followed by that many points,
 * one group per polyline. Points are offset to the entity position and extruded when the normal is
 * not the default. Thickness appends a raised copy of every group, and the two bound corners are
 * then inserted at the front. Modes 0 and 1 leave the list empty. Traversal inside a dimension
 * reloads the point with mode 1, and assignment discards the built list.
 */
using System;
using System.Collections;
using System.Drawing;
using CADImport.FaceModule;
using CADImport.Professional;

namespace CADImport {
	
	[Serializable]
	public class CADPoint : CADCustomVertex {
		private DRect bounds = DRect.BadRect;
		private DPoint extrusion = new DPoint(0, 0, 1);
		/// <summary>
		/// The list mixes int counts and DPoint entries: after the two leading bound corners, a
		/// reader takes a count and then that many points.
		/// </summary>
		protected ArrayList pointList = new ArrayList();
		private Color color;
		private float zThick;
		private bool extruded = false;

		public CADPoint()
			: base() {
		}
		
		/// <summary>
		/// The shape offset is extruded first, when needed, and then moved to the entity position,
		/// so the shape is built around Point; each point also widens bounds.
		/// </summary>
		private void AddPoint(DPoint point) {
			DPoint pt = new DPoint(point);
			if (extruded)
				CADExtrusion.DoExtrusion(ref pt, Extrusion);
			pt += new DPoint(Point);
			bounds.Expand(pt);
			pointList.Add(pt);
		}
		/// <summary>
		/// Adds a one-point group at the entity position itself, with no offset and no extrusion.
		/// </summary>
		private void AddDot() {//DisplayMode=0
			pointList.Add(1);
			DPoint pt = new DPoint(Point);
			bounds.Expand(pt);
			pointList.Add(pt);
		}
		private void AddCircle(double size, CADConverter converter) {
			double radius, angle, step;
			int parts, p;
			radius = size * 0.5;
			parts = converter.NumberOfPartsInCircle;
			// Falls back to 47 segments when the converter sets none.
			if (parts == 0)
				parts = 47;
			angle = 0;
			// The step is 2π/parts, and parts + 1 points are emitted, so the last point lands back
			// on the start angle and closes the circle; with 47 parts that gives 48 points about
			// 0.1337 rad apart.
			step = 6.283185307179586 / parts;
			pointList.Add(parts + 1);
			for (p = 0; p < parts + 1; p++) {
				var s = Math.Sin(angle);
				var c = Math.Cos(angle);
				AddPoint(new DPoint(radius * c, radius * s, 0.0));
				angle += step;
			}
		}
		private void AddPlus(double size) {
			DPoint pt;
			pt = new DPoint(0.0, size, 0.0);
			// Adds two 2-point segments, along Y and then along X, each 2*size long and centred on
			// the point.
			pointList.Add(2);
			AddPoint(pt);
			pt = new DPoint(0.0, -size, 0.0);
			AddPoint(pt);
			pointList.Add(2);
			pt = new DPoint(size, 0.0, 0.0);
			AddPoint(pt);
			pt = new DPoint(-size, 0.0, 0.0);
			AddPoint(pt);
		}
		private void AddCross(double size) {
			DPoint pt;
			// Each diagonal arm uses size/√2 per axis, so each diagonal is 2*size long, as long as
			// the plus arms.
			double d = size * 0.7071067811865476;
			pt = new DPoint(d, d, 0.0);
			pointList.Add(2);
			AddPoint(pt);
			pt = new DPoint(-d, -d, 0.0);
			AddPoint(pt);
			pointList.Add(2);
			pt = new DPoint(d, -d, 0.0);
			AddPoint(pt);
			pt = new DPoint(-d, d, 0.0);
			AddPoint(pt);
		}
		/// <summary>
		/// Adds a 2-point segment from the unextruded entity position to an offset half a size up
		/// along Y.
		/// </summary>
		private void AddTick(double size) {
			pointList.Add(2);
			DPoint pt = new DPoint(Point);
			bounds.Expand(pt);
			pointList.Add(pt);
			AddPoint(new DPoint(0.0, (size * 0.5), 0.0));
		}
		private void AddSquare(double size) {
			DPoint pt;
			double half;
			half = size * 0.5;
			// Five points, the first repeated at the end, close a square of side size.
			pointList.Add(5);
			pt = new DPoint(-half, half, 0.0);
			AddPoint(pt);
			pt = new DPoint(half, half, 0.0);
			AddPoint(pt);
			pt = new DPoint(half, -half, 0.0);
			AddPoint(pt);
			pt = new DPoint(-half, -half, 0.0);
			AddPoint(pt);
			pt = new DPoint(-half, half, 0.0);
			AddPoint(pt);
		}
		/// <summary>
		/// Walks only the groups present on entry, since count is captured up front, and appends
		/// for each one a group of the same count whose points are raised by the thickness offset,
		/// extruded when needed. Example: [2, A, B] becomes [2, A, B, 2, A+o, B+o].
		/// </summary>
		private void AddThickness() {
			DPoint offset;
			int index, count, j, k, l;
			offset = new DPoint(0.0, 0.0, zThick);
			if (extruded)
				CADExtrusion.DoExtrusion(ref offset, Extrusion);
			var list = pointList;
			index = 0;
			count = list.Count;
			while (index < count) {
				l = Convert.ToInt32(list[index]);
				j = index + 1;
				k = j + l;
				list.Add(l);
				DPoint i2 = DPoint.Empty;
				while (j < k) {
					i2 = (DPoint)list[j];
					DPoint i3 = DPoint.Empty;
					i3 = i2 + offset;
					bounds.Expand(i3);
					list.Add(i3);
					j++;
				}
				index = k;
			}
		}
		
		public DPoint Extrusion {
			get { return extrusion; }
			set { extrusion = value; }
		}

		public float ZThick {
			get { return zThick; }
			set { zThick = value; }
		}

		public ArrayList Points {
			get { return pointList; }
		}
		public override Color Color {
			get { return color; }
			set { color = value; }
		}
		public override EntityType EntType {
			get { return CADImport.EntityType.Point; }
		}

		public override void Loaded(CADConverter AConverter) {
			base.Loaded(AConverter);
			if (Layer == null) {
				Layer = AConverter.LayerByName("0");
			}
			byte mode = 0;
			double size = 0;
			// bounds is reset on every load, so shapes from earlier loads do not enlarge it.
			this.bounds = DRect.BadRect;
			var head = AConverter.HeadStruct;
			mode = (byte)head.PointDisplayMode;
			size = head.PointDisplaySize;
			// A size within 0.000001 of zero falls back to 1.0.
			if (Math.Abs(size) < 0.000001)
				size = 1.0;
			// Modes 0 and 1 draw no shape: the list is emptied and nothing else is built.
			if (mode <= 1) {
				if (pointList != null)
					pointList.Clear();
				return;
			}
			extruded = DPoint.Extruded(Extrusion);
			if (pointList == null)
				pointList = new ArrayList();
			this.pointList.Clear();
			// The low three bits pick the central mark. Value 0 gives the dot, 2 a plus, 3 a cross
			// and 4 a tick, and other values add no mark; for example mode 34 gives a plus inside
			// a circle.
			switch (mode & 7) {
				case 0:
					AddDot();
					break;
				case 2:
					AddPlus(size);
					break;
				case 3:
					AddCross(size);
					break;
				case 4:
					AddTick(size);
					break;
			}
			// Bit 32 adds a circle of diameter size, and bit 64 a square of side size, on top of
			// the central mark.
			if ((mode & 32) != 0)
				AddCircle(size, AConverter);
			if ((mode & 64) != 0)
				AddSquare(size);
			if (Math.Abs(this.ZThick) > 0.000001)
				AddThickness();
			// The bound corners are inserted last, so index 0 holds BottomRight, index 1 holds
			// TopLeft, and the groups start at index 2.
			pointList.Insert(0, bounds.BottomRight);
			pointList.Insert(1, bounds.TopLeft);
		}

		public override bool GetBoxPoints(FPointProc Proc, bool Full) {
			// The box comes from the vertex point alone, not from the built shape.
			Proc.Invoke(VertexPoint);
			return true;
		}

		internal override bool LoadFromPoints(DPoint[] pts, CADConverter conv) {
			VertexPoint = pts[0];
			conv.Loads(this);
			return true;
		}

		public override void DrawEntityTrace(int dx, int dy, CADImage img, System.Windows.Forms.Control control) {
			Point p = img.GDIPainter.GetPoint(Point);
			p.X += dx;
			p.Y += dy;
			Point p2 = p;
			p2.X++;
			PenXorDrawing.DrawXORLine(p.X, p.Y, p2.X, p2.Y, control);
		}
		
		internal override void Traverse(CADConverter converter, CADEntityProc convProc, CADEntityProc proc) {
			int pointDisplayMode;
			if (converter.isLoading) {
				return;
			}
			// Inside a dimension insert, the point is reloaded with the header point display mode
			// forced to 1; finally puts the previous mode back even if loading throws.
			if (converter.Params.insert != null && converter.Params.insert.EntType == CADImport.EntityType.Dimension) {
				pointDisplayMode = converter.headVars.PointDisplayMode;
				try {
					converter.headVars.PointDisplayMode = 1;
					converter.Loads(this);
				} finally {
					converter.headVars.PointDisplayMode = pointDisplayMode;
				}
			}
			base.Traverse(converter, convProc, proc);
		}

		internal override void AddMarkers(CADCollection<Marker> collectMarker) {
			// No marker is added when CADImage.fsp() returns true.
			if (CADImage.fsp())
				return;

			if (DPoint.Extruded(Extrusion)) {
				// With a non-default normal, the marker sits at Point mapped through the
				// extrusion.
				DPoint Normal = Point;
				CADExtrusion.DoExtrusion(ref Normal, Extrusion);
				collectMarker.Add(new Marker(this, 10, 0, Normal));
			} else {
				collectMarker.Add(new Marker(this, 10, 0, Point));
			}
		}

		public override void AssignEntity(CADEntity source) {
			base.AssignEntity(source);
			if (source is CADPoint) {
				CADPoint ne= source as CADPoint;
				color = ne.Color;
				extrusion = ne.Extrusion;
				Point = ne.Point;
				zThick = ne.ZThick;
				// The built shape is discarded and pointList set to null; the next Loaded
				// recreates it, except in modes 0 and 1, where it stays null.
				if (pointList != null) {
					pointList.Clear();
					pointList = null;
				}
			}
		}
	}
}
