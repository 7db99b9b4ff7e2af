using System;
using System.Drawing;

namespace CADImport
{
	/// <summary> CADPolyPolygon represents the common part of the gradient hatch,
	/// gradient filler and the solid hatch.
	/// </summary>
	[Serializable()]
	public class CADPolyPolygon : CADPlotEntity
	{
		/// <summary>
		/// Destroy unmanaged resources
		/// </summary>
		public override void Dispose()
		{
			CADConst.DisposeObject(boundaries);
			boundaries = null;
			base.Dispose();
		}
		/// <summary>Copies another entity.</summary>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			if (source is CADPolyPolygon) {
				CADPolyPolygon pp = source as CADPolyPolygon;
				// DRect is copied by value here, so the copy's box does not change when the
				// source's box does.
				box = pp.box;
				mColor = pp.mColor;
				if (pp.boundaries != null)
					boundaries = (CADCollection<CADCollection<CAD2DPoint>>)pp.boundaries.Clone();
			}
		}
		/// <summary>Gets the entity type of this object </summary>
		public override EntityType EntType { get { return EntityType.PolyPolygon; } }

		internal DRect box;
		internal CADCollection<CADCollection<CAD2DPoint>> boundaries;
		private Color mColor;

		/// <summary> Constructor </summary>
		public CADPolyPolygon()
		{
			// Creates new data 
			boundaries = new CADCollection<CADCollection<CAD2DPoint>>();
			// BadRect marks a box that has not been calculated yet; Loaded tests its bottom value
			// to detect an empty result.
			box = DRect.BadRect;
		}

		/// <summary> Removes all boundaries </summary>
		public virtual void Destroy()
		{
			boundaries.Clear();
		}

		/// <summary>Gets the boundary collection </summary>
		public CADCollection<CADCollection<CAD2DPoint>> Boundaries { get { return boundaries; } }
		/// <summary>Gets the box of this polypolygon</summary>
		public override DRect Box { get { return box; } }
		/// <summary> Gets or sets the Color of the hatch. </summary>
		public override Color Color { get { return mColor; } set { mColor = value; } }

		/// <summary> Calculates the tranformation matrix for this entity </summary>
		protected virtual void CalcFMatrix()
		{
		}
		/// <summary>
		/// This function should be implemented in derived classes
		/// </summary>
		protected virtual void ClearBoundaryData()
		{
		}
		/// <summary>
		/// This function should be implemented in derived classes
		/// </summary>
		/// <param name="converter"></param>
		protected virtual void BoxTransformation(CADConverter converter)
		{
		}
		/// <summary>
		/// This function should be implemented in derived classes
		/// </summary>
		/// <param name="converter"></param>
		protected virtual void MakeBorderPolylines(CADConverter converter)
		{
		}
		/// <summary>This function should be implemented in derived classes
		/// </summary>
		protected virtual void ParseLines()
		{
		}
		/// <summary>
		/// This function should be implemented in derived classes
		/// </summary>
		protected virtual void CopyForward()
		{
		}
		/// <summary>
		/// This function should be implemented in derived classes
		/// </summary>
		protected virtual void CopyBackward()
		{
		}
		/// <summary>
		/// Close the boundaries
		/// </summary>
		protected virtual void CloseBoundary()
		{
			CAD2DPoint p;
			int j;
			for (j = 0; j < boundaries.Count; j++) {
				CADCollection<CAD2DPoint> collection = boundaries[j];
				if ((collection == null) || (collection.Count == 0)) continue;
				CAD2DPoint p0 = default(CAD2DPoint);
				CAD2DPoint p1 = default(CAD2DPoint);
				p0 = collection[0];
				p1 = collection[collection.Count - 1];
				// A point is appended only when the boundary has exactly two points that differ in
				// both X and Y by more than 1e-6, turning it into a closed triangle. Longer
				// boundaries are left unchanged.
				if ((Math.Abs(p0.X - p1.X) > 1e-6) &&
				(Math.Abs(p0.Y - p1.Y) > 1e-6) &&
				(collection.Count == 2)) {
					p = default(CAD2DPoint);
					p.X = collection[0].X;
					p.Y = collection[0].Y;
					collection.Add(p);
				}
			}
		}
		/// <summary>
		/// Gets all boundary points is a number of processes
		/// </summary>
		/// <param name="Proc">Process to get point</param>
		/// <param name="Full">Is it need to get all points</param>
		/// <returns>Returns True if at least one point was gotten</returns>
		public override bool GetBoxPoints(FPointProc Proc, bool Full)
		{
			return base.GetBoxPoints(Proc, Full);
		}
		/// <summary>Defines the best way to present the hatche data</summary>
		/// <param name="AConverter">Data for import</param>
		public override void Loaded(CADConverter AConverter)
		{
			
			// The converter is stored first because GetBoxPoints in derived classes reads its
			// matrix.
			converter = AConverter;
			// Calculate transformation matrix
			CalcFMatrix();
			// Entities without a layer are assigned to layer "0".
			if (layer == null) layer = AConverter.LayerByName("0");

			base.Loaded(AConverter);

			// Makes polylines from polylines border and arcs
			MakeBorderPolylines(AConverter);
			// Closing must come after the outlines are built so that the box includes the added
			// points.
			CloseBoundary();
			// Calculate a box
			box = DRect.BadRect;
			if ((boundaries == null) || (boundaries.Count == 0)) return;

			CADCollection<CAD2DPoint> collection;
			for (int j = 0; j < boundaries.Count; j++) {
				if (boundaries[j] != null) {
					collection = boundaries[j];
					for (int i = 0; i < collection.Count; i++) box.Expand((DPoint)collection[i]);
				}
			}
			// If no point expanded the box, it stays BadRect and the later steps are skipped.
			if (box.bottom == DRect.BadRect.bottom) return;
			// Norm orders the box corners before ParseLines and BoxTransformation use the box.
			box.Norm();
			ParseLines();
			// Move boundaries to start position
			BoxTransformation(AConverter);
		}
	}
}
