using System;
using System.Drawing;

namespace CADImport
{
	/// <summary> CADCurvePolygon represents the gradient hatch.
	/// </summary>
	[Serializable()]
	public class CADCurvePolygon : CADGradientPolygon
	{
		/// <summary>
		/// Endpoints farther apart than this are not treated as joined when edges are chained.
		/// </summary>
		private const double TOLERANCE_NEIGHBOR_POINT = 0.0005;

		private DPoint mElev;
		private DPoint mExtrusion;
		private CADMatrix mFMatrix;
		private CADMatrix mSpecFMatrix;
		internal bool isClosed;

		private int mNumEdges;
		private int mCrossIndex;
		private int mIndex;
		protected int lastSegmentIndex;
		protected CAD2DCurve currentCurve;

		protected CADCollection<CAD2DPoint> resultPoints;

		/// <summary>
		/// Shared working state for nearest, which returns the smallest gap found below the
		/// tolerance.
		/// </summary>
		double min_dist;

		private CAD2DBoundaryList mPath;

		private CAD2DPoint cp;
		private bool mIsClockwise;

		/// <summary>
		/// Destroys the object
		/// </summary>
		public override void Dispose()
		{
			CADConst.DisposeObject(mBoundaryData);

			mBoundaryData = null;
			mFMatrix = null;
			mSpecFMatrix = null;

			base.Dispose();
		}
		/// <summary>Copies another entity.</summary>
		public override void AssignEntity(CADEntity source)
		{
			// Copies the common data
			base.AssignEntity(source);

			//Copies the data of this entity
			if (source is CADCurvePolygon) {
				CADCurvePolygon poly = source as CADCurvePolygon;
				// Copies the boundary data
				mBoundaryData = (CADCollection<CAD2DBoundaryList>)poly.BoundaryData.Clone();

				// Copies the elvation and the extrusion
				this.mElev = poly.mElev;
				// DPoint values are copied by assignment, while the matrices below are cloned so
				// the copies stay independent.
				this.mExtrusion = poly.mExtrusion;

				//Copies the transformation matrices
				if (poly.mFMatrix != null) this.mFMatrix = (CADMatrix)poly.mFMatrix.Clone();
				if (poly.mSpecFMatrix != null) this.mSpecFMatrix = (CADMatrix)poly.mSpecFMatrix.Clone();

				isClosed = poly.isClosed;
			}
		}
		/// <summary>Gets the entity type of this object </summary>
		public override EntityType EntType { get { return EntityType.CurvePolygon; } }
		/// <summary> Gets the boundary data collection. </summary>
		public CADCollection<CAD2DBoundaryList> BoundaryData { get { return mBoundaryData; } }
		/// <summary>Gets or sets the elevation vector. </summary>
		public DPoint Elevation { get { return mElev; } set { mElev = value; } }
		/// <summary>Gets or sets the extrusion vector </summary>
		public DPoint Extrusion { get { return mExtrusion; } set { mExtrusion = value; } }

		//Data that is need for any kind of the hatch
		private CADCollection<CAD2DBoundaryList> mBoundaryData = new CADCollection<CAD2DBoundaryList>();

		private double[] min_vec = new double[2];

		/// <summary>Constructor </summary>
		public CADCurvePolygon()
		{
			// Sets the default data for a new object
			mBoundaryData = new CADCollection<CAD2DBoundaryList>();
			// The default extrusion points along +Z and the elevation is zero, so CalcFMatrix
			// keeps the identity matrix.
			mExtrusion = new DPoint(0, 0, 1);

			mFMatrix = new CADMatrix();
			mFMatrix.IdentityMat();

			gradientColor = Color.Empty;
			isClosed = false;
		}
		/// <summary>
		/// Changes the entity geometry
		/// </summary>
		/// <param name="dx">new X coordinate delta</param>
		/// <param name="dy">new Y coordinate delta</param>
		/// <param name="dz">new Z coordinate delta</param>
		/// <param name="conv">drawing params</param>
		/// <returns>was the entity change</returns>
		public override bool ChangeEntity(double dx, double dy, double dz, CADConverter conv)
		{
			foreach (CAD2DBoundaryList boundary in BoundaryData) {
				int edgecount = boundary.Count;
				for (int j = 0; j < edgecount; ++j) {
					if (boundary[j] is CAD2DLine) {
						CAD2DLine line = (CAD2DLine)boundary[j];
						CAD2DPoint pt = line.StartPoint;
						pt.X += dx;
						pt.Y += dy;
						line.StartPoint = pt;
						pt = line.EndPoint;
						pt.X += dx;
						pt.Y += dy;
						line.EndPoint = pt;
					}
					else if (boundary[j] is CAD2DPolyline) {
						CAD2DPolyline line = (CAD2DPolyline)boundary[j];
						for (int p = 0; p < line.vertices.Count; p++) {
							CAD2DPoint pt = line.vertices[p];
							pt.X += dx;
							pt.Y += dy;
							line.vertices[p] = pt;
						}
					}
					else if (boundary[j] is CAD2DArc) {
						CAD2DArc arc = (CAD2DArc)boundary[j];
						CAD2DPoint pt = arc.CenterPoint;
						pt.X += dx;
						pt.Y += dy;
						arc.CenterPoint = pt;
					}
				}
			}
			// process changes the entity parameters
			conv.Loads(this);
			return true;
		}
		/// <summary>
		/// Removes the boundary data
		/// </summary>
		public override void Destroy()
		{
			ClearBoundaryData();
		}

		/// <summary>
		/// sets the transformation matrix
		/// </summary>
		protected override void CalcFMatrix()
		{
			//elevation or extrusion must be defined
			if (DPoint.Extruded(mExtrusion) || CADConst.NotZero(mElev)) {
				// Applies the elevation offset first, then the extrusion rotation into the hatch
				// plane.
				mFMatrix = CADMatrix.MatXMat(CADMatrix.StdMat(
					DPoint.One, mElev), CADExtrusion.MatFromExtr(mExtrusion, 0));// 0 - z elevation
				if (mSpecFMatrix == null) {
					mSpecFMatrix = new CADMatrix();
					mSpecFMatrix.IdentityMat();
				}
			}
			//else just use identity matrix to setup the transformation matrix
		}
		/// <summary>Removes all boundaries data </summary>
		protected override void ClearBoundaryData()
		{
			//It is enough to just clear the collection Boundaries
			if (mBoundaryData == null || mBoundaryData.Count == 0) return;
			mBoundaryData.Clear();
		}
		/// <summary>Transformates the bounding box of the hatching object
		/// and its contents</summary>
		/// <param name="converter">The data for the importing</param>
		protected override void BoxTransformation(CADConverter converter)
		{
			//If we are only getting necessary information about
			//the entity, no transformations are required.
			if (converter.ImportMode != ImportMode.Import) {
				//we must do something if this hatch in another plane
				if (DPoint.Extruded(mExtrusion) || CADConst.NotZero(mElev)) {
					//ATTENTION!!! DO NOT USE BOX BEFORE IT WILL BE TRANSFORMED
					box.TransRectCorners(mFMatrix);
				}
			}
		}
		/// <summary>Transformates the contents of the hatching object</summary>
		/// <param name="conv">data for the importing</param>
		/// <param name="beforeProc">a CADProcEntity to be called before the entity is imported</param>
		/// <param name="afterProc">a CADProcEntity to be called after the entity is imported</param>
		internal override void Traverse(CADConverter conv, CADEntityProc beforeProc, CADEntityProc afterProc)
		{
			//Skip while the converter is busy.
			if (conv.isBusy) return;
			//we must do something if this hatch in another plane
			if (DPoint.Extruded(mExtrusion) || CADConst.NotZero(mElev)) {
				// The current matrix is saved as the special matrix so later visibility and box
				// checks use the untransformed view.
				mSpecFMatrix = conv.Params.matrix;
				// creates the copy of the Drawing parameters
				CADIterate tmpDrawPar = (CADIterate)conv.Params.Clone();
				conv.Params.matrix = CADMatrix.MatXMat(mFMatrix, conv.Params.matrix);
				// Setting both scales to zero makes the traversal work them out again for the
				// combined matrix.
				conv.Params.xScale = 0;
				conv.Params.yScale = 0;
				base.Traverse(conv, beforeProc, afterProc);
				// update old drawing parameters
				CADConst.Assign(conv, tmpDrawPar);
			}
			else {
				base.Traverse(conv, beforeProc, afterProc);
			}
		}
		/// <summary>
		/// Checks the entity against the converter, using the special
		/// transformation matrix when it is set
		/// </summary>
		/// <param name="conv">drawing data</param>
		/// <returns>result</returns>
		internal override bool IsVisibleIn(CADConverter conv)
		{
			bool res = false;
			//If there are spec transformations and we're not importing,
			//use the new matrix
			if ((mSpecFMatrix == null) || (conv.ImportMode == ImportMode.Import))
				res = base.IsVisibleIn(conv);
			else {
				// Restores a clone of the old matrix so the converter never keeps a reference to
				// this entity's matrix.
				CADMatrix oldMatrix = (CADMatrix)conv.Params.matrix.Clone();
				conv.Params.matrix = mSpecFMatrix;
				res = base.IsVisibleIn(conv);
				conv.Params.matrix = (CADMatrix)oldMatrix.Clone();
			}
			return res;
		}
		/// <summary> Gets all boundary points is a number of processes
		/// </summary>
		/// <param name="Proc">Process to get point</param>
		/// <param name="Full">Is it need to get all points </param>
		/// <returns>Returns True if at least one point was gotten </returns>
		/// <remarks>ATTENTION BEFORE CALLING THIS METHOD YOU MUST CLEAR
		/// Points in the current ArrayPoint</remarks>
		public override bool GetBoxPoints(FPointProc Proc, bool Full)
		{
			//If there are spec transformations, use the new matrix for calculation
			bool Result;

			if (mSpecFMatrix != null) {
				CADMatrix oldMatrix = (CADMatrix)converter.Params.matrix.Clone();
				converter.Params.matrix = mSpecFMatrix;
				Result = base.GetBoxPoints(Proc, Full);
				converter.Params.matrix = (CADMatrix)oldMatrix.Clone();
			}
			else Result = base.GetBoxPoints(Proc, Full);

			return Result;
		}

		private void MakeCounterClockWise(int i)
		{
			// The argument is overwritten, so every boundary is always tessellated from the first
			// one. The loop stops at the first null boundary.
			i = 0;
			while (i < mBoundaryData.Count && mBoundaryData[i] != null) {
				mPath = mBoundaryData[i];
				for (int j = mPath.Count - 1; j >= 0; j--) {
					mPath[j].Tessellate();
				}
				i++;
			}
		}
		/// <summary>
		/// Copy boundaries in forward direction
		/// </summary>
		protected override void CopyForward()
		{
			// Indexes 0 to lastSegmentIndex cover all calculated points of the current curve, so
			// the shared joint point is added twice.
			for (int i = 0; i <= lastSegmentIndex; i++) resultPoints.Add(currentCurve.GetPoint(i));
		}
		/// <summary>
		/// Copy boundaries in backward direction
		/// </summary>
		protected override void CopyBackward()
		{
			for (int i = lastSegmentIndex; i >= 0; i--) resultPoints.Add(currentCurve.GetPoint(i));
		}
		private double Dist(CAD2DPoint p1, CAD2DPoint p2)
		{
			return Math.Sqrt((CADMath.Sqr(p1.X - p2.X) + CADMath.Sqr(p1.Y - p2.Y)));
		}
		//get the last point in curve according to direction
		private CAD2DPoint GetCPoint(CAD2DCurve curve, bool Reversed)
		{
			if (Reversed) return curve.EndPoint;
			return curve.StartPoint;
		}
		private void PerfCopy()
		{
			// Each edge is appended in whichever direction starts nearer to the last point already
			// collected.
			mNumEdges = mPath.Count - 1;
			for (int i = 0; i <= mNumEdges; i++) {
				currentCurve = mPath[i];
				lastSegmentIndex = currentCurve.Count - 1;
				if (i > 0) {
					int last = resultPoints.Last;
					min_vec[0] = Dist(currentCurve.StartPoint, resultPoints[last]);
					min_vec[1] = Dist(currentCurve.EndPoint, resultPoints[last]);
					if (min_vec[0] < min_vec[1]) CopyForward();
					else CopyBackward();
				}
				else CopyForward();
				// Calculated points are dropped once copied, so a curve must be tessellated again
				// before its points are read.
				currentCurve.ClearPoints();
			}
		}
		private int nearest(int startEdge)
		{
			//edges are too close together if they're within TOLERANCE_NEIGHBOR_POINT units
			min_dist = TOLERANCE_NEIGHBOR_POINT;
			int newIndex = -1;
			for (int index = startEdge + 1; index <= mNumEdges; index++) {
				currentCurve = mPath[index];
				//store the distance from the end point of the previous edge
				//to the start point of the current edge.
				try {
					// If an endpoint read throws, the distances from the previous edge stay in
					// min_vec and are used instead.
					min_vec[0] = Dist(cp, currentCurve.StartPoint);
					//store the distance from the end point of the previous edge
					//to the end point of the current edge.
					min_vec[1] = Dist(cp, currentCurve.EndPoint);
				}
				catch (Exception) {
				}
				//mCrossIndex == 0 < start point, 1 < end point
				mCrossIndex = Convert.ToInt32((min_vec[0] > min_vec[1]));
				//we want to fine a closely joined edge
				if (min_dist > min_vec[mCrossIndex]) {
					min_dist = min_vec[mCrossIndex];
					newIndex = index;
					// mIsClockwise is true when the match is the start point, so the next lookup
					// starts from the end point.
					mIsClockwise = !Convert.ToBoolean(mCrossIndex);
				}
			}
			return newIndex;
		}

		/// <summary>Create closed polygons for each boundary of the
		/// hatching object
		/// </summary>
		protected override void MakeBorderPolylines(CADConverter converter)
		{
			if (mBoundaryData == null) return;
			if (boundaries != null) boundaries.Clear();

			CAD2DBoundaryList tmpCollection;
			bool clockWise;
			int j = 0;
			MakeCounterClockWise(j);

			for (j = 0; j < mBoundaryData.Count; j++) {

				// A null or empty boundary ends processing, so later boundaries are ignored.
				if (mBoundaryData[j] == null || mBoundaryData[j].Count <= 0) break;
				mPath = mBoundaryData[j];

				if (mPath.IsNotUse || mPath.Count == 0) continue;
				// creates boundary
				resultPoints = new CADCollection<CAD2DPoint>();
				boundaries.Add(resultPoints);

				clockWise = true;
				mIsClockwise = clockWise;
				mNumEdges = mPath.Count - 1;
				// Chains the edges in place: each step swaps the nearest following edge into
				// position i + 1.
				for (int i = 0; i < mNumEdges; i++) {

					cp = GetCPoint(mPath[i], mIsClockwise);

					mIndex = nearest(i);
					//If we found a closer edge
					if (mIndex > -1) {
						currentCurve = mPath[i + 1];
						mPath[i + 1] = mPath[mIndex];
						mPath[mIndex] = currentCurve;
					}
					//Otherwise, we travel the boundary edges backwards trying to
					//find a closer edge.
					else {
						// With no forward match, edges that join the front of the chain are moved
						// to index 0.
						mIsClockwise = !clockWise;
						do {
							// note first element will not be
							// closest to itself
							cp = GetCPoint(mPath[0], mIsClockwise);
							mIndex = nearest(i);
							// Continue jumps to the loop condition, so a result of -1 ends the
							// search.
							if (mIndex < 0) continue;
							currentCurve = mPath[mIndex];
							mPath.RemoveAt(mIndex);
							mPath.Insert(0, currentCurve);
							i++;
						} while (mIndex > 0);
						// Splits this path out from all other vertices
						if (i >= mNumEdges) break;
						// Edges that could not be joined become a new boundary with the same flags
						// right after this one, and the outer loop handles it next.
						tmpCollection = new CAD2DBoundaryList();
						tmpCollection.boundaryFlags = mPath.boundaryFlags;
						mBoundaryData.Insert(j + 1, tmpCollection);
						for (int index = i + 1; index < mPath.Count; index++) tmpCollection.Add(mPath[index]);
						mPath.RemoveRange(i + 1, mPath.Count - i - 1);
						break;
					}
				}
				PerfCopy();
			}
		}
	}
}
