/*
 * Turns boundary curve lists into point loops and a bounding box for filled polygon entities.
 * CADPolyPolygon.Loaded drives a fixed sequence of virtual hooks: matrix setup, loop building,
 * loop closing, box expansion over every loop point, line parsing and box transformation.
 * CADGradientPolygon adds gradient data only. CADCurvePolygon fills the hooks: it samples every
 * boundary curve, reorders each boundary list so consecutive curves meet within 0.0005, and splits
 * curves that do not join into a new list. It then concatenates the points into one loop per list.
 * It also builds an elevation and extrusion matrix and swaps it into the converter's parameters
 * around processing and box queries.
 */
using System;
using System.Drawing;

namespace CADImport
{
    /// <summary>
    /// base class defines entity that contain information about polygon where
    /// start and end points coincide
    /// </summary>
    /// 
    #region CADPolyPolygon

    [Serializable()]
    public class CADPolyPolygon : CADPlotEntity
    {
        // stored boundary box
        internal DRect BoundingRect;
        /// <summary>
        /// One point loop per boundary; MakeBorderPolylines and CloseBoundary fill it during
        /// Loaded, and the box is computed from it.
        /// </summary>
        internal CADCollection<CADCollection<CAD2DPoint>> BoundaryLoops;
        // polygon color
        private Color polygonColor;

        public override void Dispose()
        {
            CADConst.DisposeObject(BoundaryLoops);
            BoundaryLoops = null;
            base.Dispose();
        }
        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            if (source is CADPolyPolygon)
            {
                CADPolyPolygon src = source as CADPolyPolygon;
                // Box and color are copied, and the loops are deep-cloned so the two entities
                // share no point lists.
                BoundingRect = src.BoundingRect;
                polygonColor = src.polygonColor;
                if (src.BoundaryLoops != null)
                {
                    BoundaryLoops = (CADCollection<CADCollection<CAD2DPoint>>)src.BoundaryLoops.Clone();
                }
            }
        }
        /// <summary>
        /// polyline type
        /// </summary>
        public override EntityType EntType {
            get { return EntityType.PolyPolygon; }
        }
        public CADPolyPolygon() : base()
        {
            // BadRect marks an empty box until Loaded expands it.
            BoundaryLoops = new CADCollection<CADCollection<CAD2DPoint>>();
            BoundingRect = DRect.BadRect;
        }

        public virtual void Destroy()
        {
            BoundaryLoops.Clear();
        }

        public CADCollection<CADCollection<CAD2DPoint>> Boundaries {
            get { return BoundaryLoops; }
        }

        /// <summary>
        /// stored BoundBox of an entity
        /// </summary>
        #region BoundingBox
        public override DRect Box {
            get { return BoundingRect; }
        }
        #endregion

        public override Color Color {
            get { return polygonColor; }
            set { polygonColor = value; }
        }

        /// <summary>
        /// Empty hooks that Loaded calls in a fixed order; subclasses supply the actual work.
        /// </summary>
        protected virtual void CalcFMatrix()
        { }

        protected virtual void ClearBoundaryData()
        { }

        protected virtual void BoxTransformation(CADConverter converter)
        {
        }

        protected virtual void MakeBorderPolylines(CADConverter converter)
        { }
        protected virtual void ParseLines()
        {
        }
        protected virtual void CloseBoundary()
        {
            int i;
            CAD2DPoint f;
            CAD2DPoint vs, ve;
            for (i = 0; i < BoundaryLoops.Count; i++)
            {
                vs = new CAD2DPoint();
                ve = new CAD2DPoint();
                CADCollection<CAD2DPoint> p = BoundaryLoops[i];
                if (p != null && (p.Count > 0))
                {
                    // A loop with exactly two points whose ends differ by more than 1e-6 in both X
                    // and Y gets a copy of its first point appended. Example: (0,0),(1,1) becomes
                    // (0,0),(1,1),(0,0), while (0,0),(1,0) is left alone because the Y values are
                    // equal.
                    vs = p[0];
                    ve = p[p.Count - 1];
                    if ((Math.Abs(vs.X - ve.X) > 1e-06
                        && Math.Abs(vs.Y - ve.Y) > 1e-06 && (p.Count == 2)))
                    {
                        f = new CAD2DPoint();
                        f.X = p[0].X;
                        f.Y = p[0].Y;
                        p.Add(f);
                    }
                }
            }
        }

        /// <summary>
        /// Get points for BoundBox calculation.
        /// </summary>
        public override bool GetBoxPoints(FPointProc Proc, bool Full)
        {
            bool result;
            result = base.GetBoxPoints(Proc, Full);
            return result;
        }

        /// <summary>
        /// all calculations and loading of additional data here.
        /// </summary>
        /// <param name="AConverter">
        /// AConverter may be changed inside.
        /// </param>
        public override void Loaded(CADConverter AConverter)
        {
            // The converter is stored in asy before any hook runs, because
            // CADCurvePolygon.GetBoxPoints later reads asy.Params.matrix.
            asy = AConverter;
            CalcFMatrix();
            if (asz == null)
            {
                // An entity without a layer falls back to the converter's layer "0".
                asz = AConverter.LayerByName("0");
            }
            base.Loaded(AConverter);
            // Order matters: loops must exist before CloseBoundary, and the box is computed from
            // the closed loops.
            MakeBorderPolylines(AConverter);
            CloseBoundary();
            // Reset so that a repeated Loaded does not keep the previous extent.
            BoundingRect = DRect.BadRect;
            if ((BoundaryLoops == null) || (BoundaryLoops.Count == 0))
            {
                return;
            }
            {
                CADCollection<CAD2DPoint> l;
                for (int i = 0; i < BoundaryLoops.Count; i++)
                {
                    if (BoundaryLoops[i] != null)
                    {
                        l = BoundaryLoops[i];
                        for (int j = 0; j < l.Count; j++)
                        {
                            BoundingRect.Expand((DPoint)l[j]);
                        }
                    }
                }
            }
            // If no point expanded the box, its bottom still equals BadRect's, and normalisation,
            // ParseLines and BoxTransformation are skipped.
            if (BoundingRect.bottom == DRect.BadRect.bottom)
            {
                return;
            }
            BoundingRect.Norm();
            ParseLines();
            BoxTransformation(AConverter);
        }
    }
    #endregion CADPolyPolygon

    /// <summary>
    /// class defines entity that contain gradient information about area which is
    /// defined as hatch
    /// </summary>

    #region CADGradientPolygon

    [Serializable()]
    public class CADGradientPolygon : CADPolyPolygon
    {
        /// <summary>
        /// Gradient name, value, flag and color are plain data that AssignEntity copies; this class
        /// adds no geometry handling.
        /// </summary>
        private string gradientName;
        internal double GradientValue;
        internal bool GradientFlag;
        internal Color GradientColorValue = System.Drawing.Color.Empty;

        public override void Dispose()
        {
            gradientName = null;
            base.Dispose();
        }
        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            if (!(source is CADGradientPolygon))
                return ;
            CADGradientPolygon src = source as CADGradientPolygon;
            // Gradient data is copied only when the source is itself a gradient polygon; the base
            // call has already copied the loops and box.
            GradientColorValue = src.GradientColorValue;
            gradientName = src.gradientName;
            GradientValue = src.GradientValue;
            GradientFlag = src.GradientFlag;
        }
        /// <summary>
        /// polyline type
        /// </summary>
        public override EntityType EntType {
            get { return EntityType.GradientPolygon; }
        }
        public CADGradientPolygon()
            : base()
        { }

        public System.Drawing.Color GradientColor {
            get { return GradientColorValue; }
            set { GradientColorValue = value; }
        }

        public string GradientName {
            get { return gradientName; }
            set { gradientName = value; }
        }
    }

    #endregion CADGradientPolygon


    #region CADCurvePolygon

    /// <summary>
    /// Hatch whose boundaries are lists of curves kept in boundaryLists. Loaded turns them into
    /// BoundaryLoops, and an elevation and extrusion matrix places the 2D boundary in 3D.
    /// </summary>
    [Serializable()]
    public class CADCurvePolygon : CADGradientPolygon
    {
        /// <summary>
        /// Same tolerance value that FindNextSegment starts its search from.
        /// </summary>
        private const double SearchDistance = 0.0005;
        private DPoint elevation;
        private DPoint extrusion;
        /// <summary>
        /// extrusionMatrix combines elevation and extrusion. savedMatrix is the matrix put into the
        /// converter during Process and GetBoxPoints, and when it is null no swap happens.
        /// </summary>
        private CADMatrix extrusionMatrix;
        private CADMatrix savedMatrix;
        internal bool FlagValue;

        public override void Dispose()
        {
            CADConst.DisposeObject(this.boundaryLists);
            boundaryLists = null;
            extrusionMatrix = null;
            savedMatrix = null;
            base.Dispose();
        }
        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            if (source is CADCurvePolygon)
            {
                CADCurvePolygon src = source as CADCurvePolygon;
                // Boundary lists are deep-cloned through CAD2DBoundaryList.Clone, and both
                // matrices are cloned when present.
                boundaryLists = (CADCollection<CAD2DBoundaryList>)src.BoundaryData.Clone();
                elevation = src.elevation;
                extrusion = src.extrusion;
                if (src.extrusionMatrix != null)
                    extrusionMatrix = (CADMatrix)src.extrusionMatrix.Clone();
                if (src.savedMatrix != null)
                    savedMatrix = (CADMatrix)src.savedMatrix.Clone();
                FlagValue = src.FlagValue;
            }
        }
        /// <summary>
        /// polyline type
        /// </summary>
        public override EntityType EntType {
            get { return EntityType.CurvePolygon; }
        }
        /// <summary>
        /// BoundaryData prperty
        /// </summary>
        #region BoundaryData
        private CADCollection<CAD2DBoundaryList > boundaryLists = new CADCollection<CAD2DBoundaryList >();
        public CADCollection<CAD2DBoundaryList > BoundaryData
        {
            get { return boundaryLists; }
        }
        #endregion
        /// <summary>
        /// Elevation prperty
        /// </summary>
        #region Elevation
        public DPoint Elevation
        {
            get { return elevation; }
            set { elevation = value; }
        }
        #endregion
        /// <summary>
        /// Extrusion prperty
        /// </summary>
        #region Extrusion
        public DPoint Extrusion
        {
            get { return extrusion; }
            set { extrusion = value; }
        }
        #endregion

        public CADCurvePolygon()
        {
            boundaryLists = new CADCollection<CAD2DBoundaryList>();
            // Extrusion (0,0,1) with an identity matrix means no transform until CalcFMatrix sees
            // another extrusion or an elevation.
            extrusion = new DPoint(0.0, 0.0, 1.0);
            extrusionMatrix = new CADMatrix();
            extrusionMatrix.IdentityMat();
            GradientColorValue = System.Drawing.Color.Empty;
            FlagValue = false;
        }

        #region ChangeEntity
        /// <summary>
        /// CADCurvePolygon ChangeEntity
        /// </summary>
        /// <param name="dx">double, x-shift</param>
        /// <param name="dy">double, y-shifty</param>
        /// <param name="dz">double, not used</param>
        public override bool ChangeEntity(double dx, double dy, double dz, CADConverter conv)
        {
            // Moves every boundary curve by (dx,dy): lines by both ends, polylines by every vertex
            // and arcs by their center. Each point is read, changed and written back, so the
            // update takes effect even if the getter returns a copy.
            for (int i = 0; i < BoundaryData.Count; i++)
            {
                CAD2DBoundaryList p = BoundaryData[i];
				int l2 = p.Count;
				for (int j = 0; j < l2; j++)
				{
					if (p[j] is CAD2DLine)
					{
						CAD2DLine l = (CAD2DLine)p[j];
						CAD2DPoint r = l.StartPoint;
						r.X += dx;
						r.Y += dy;
						l.StartPoint = r;
						r = l.EndPoint;
						r.X += dx;
						r.Y += dy;
						l.EndPoint = r;
					}
					else if (p[j] is CAD2DPolyline)
					{
						CAD2DPolyline l = (CAD2DPolyline)p[j];
						for (int k = 0; k < l.VertexList.Count; k++)
						{
							CAD2DPoint r = l.VertexList[k];
							r.X += dx;
							r.Y += dy;
							l.VertexList[k] = r;
						}
					}
					else if (p[j] is CAD2DArc)
					{
						CAD2DArc l = (CAD2DArc)p[j];
						CAD2DPoint r = l.CenterPoint;
						r.X += dx;
						r.Y += dy;
						l.CenterPoint = r;
					}
				}
            }
            // Reloading through the converter rebuilds the loops and box from the shifted curves.
            conv.Loads(this);
            return true;
        }
        #endregion ChangeEntity

        /// <summary>
        /// restore inserted entity ot ready for render state.
        /// </summary>
        public override void Destroy()
        {
            // Clears the curve lists, whereas the base Destroy clears BoundaryLoops.
            ClearBoundaryData();
        }

        protected override void CalcFMatrix()
        {
            // Runs only when extruded or elevated. The matrix is StdMat(One, elevation) times the
            // one from MatFromExtr(extrusion). Creating an identity savedMatrix when none exists
            // turns on the swap in Process and GetBoxPoints.
            if (DPoint.Extruded(extrusion) || CADConst.abk(elevation))
            {
                extrusionMatrix = CADMatrix.MatXMat(CADMatrix.StdMat(DPoint.One, elevation), CADExtrusion .MatFromExtr(extrusion, 0f));
                if (savedMatrix == null)
                {
                    savedMatrix = new CADMatrix();
                    savedMatrix.IdentityMat();
                }
            }
        }

        protected override void ClearBoundaryData()
        {
            if ((boundaryLists == null) || (boundaryLists.Count == 0) )
            {
                return;
            }
            boundaryLists.Clear();
        }
        protected override void BoxTransformation(CADConverter converter)
        {
            // In Import mode the box stays in the boundary's own plane; otherwise its corners go
            // through extrusionMatrix.
            if (converter.ImportMode != ImportMode.Import )
            {
                if (DPoint.Extruded(extrusion) || CADConst.abk(elevation))
                    BoundingRect.TransRectCorners(extrusionMatrix);
            }
        }

        internal override void ProcessWithProcs(CADConverter a, CADEntityProc e, CADEntityProc i)
        {
            // Nothing is processed while the converter is still loading.
            if (a.isLoading)
            {
                return;
            }
            if (DPoint.Extruded(extrusion) || CADConst.abk(elevation))
            {
                // The current matrix is kept in savedMatrix and the params are copied before they
                // change. extrusionMatrix is composed in front of the current matrix, insert and
                // scales are cleared for the base call, and the copy is then passed to
                // CADConst.abk.
                savedMatrix = a.Params.matrix;
                CADIterate iterate = (CADIterate) a.Params.Clone();
                a.Params.matrix = CADMatrix.MatXMat(extrusionMatrix, a.Params.matrix);
                a.Params.insert = null;
                a.Params.xScale = 0.0f;
                a.Params.yScale = 0.0f;
                base.ProcessWithProcs(a, e, i);
                CADConst.abk(a, iterate);
                return ;
            }
            else
                base.ProcessWithProcs(a, e, i);
        }

        internal override bool Process(CADConverter a)
        {
            bool result = false;
            // Without savedMatrix, or in Import mode, the converter's matrix is used unchanged.
            if ((this.savedMatrix == null) || (a.ImportMode == ImportMode.Import ))
            {
                result = base.Process(a);
                return result;
            }
            // savedMatrix is swapped in for the base processing, and a clone of the prior matrix
            // is put back afterwards.
            CADMatrix asv = (CADMatrix)a.Params.matrix.Clone();
            a.Params.matrix = this.savedMatrix;
            result = base.Process(a);
            a.Params.matrix = asv.Clone() as CADMatrix;
            return result;
        }

        /// <summary>
        /// Get points for BoundBox calculation.
        /// </summary>
        public override bool GetBoxPoints(FPointProc Proc, bool Full)
        {
            bool result;
            if (this.savedMatrix != null)
            {
                // Same swap on asy, the converter stored by Loaded, which therefore must have run
                // first.
                CADMatrix asv = (CADMatrix)this.asy.Params.matrix.Clone();
                this.asy.Params.matrix = this.savedMatrix;
                result = base.GetBoxPoints(Proc, Full);
                this.asy.Params.matrix = asv.Clone() as CADMatrix;
                return result;
            }
            result = base.GetBoxPoints(Proc, Full);
            return result;
        }

        #region Boundary chaining

        private void BuildAllPoints(int a)
        {
            // The argument is overwritten with 0. Every curve of every list up to the first null
            // list gets its cache built, which chaining needs for Count, GetPointAt and the spline
            // end points.
            a = 0;
            for (; a < boundaryLists.Count && boundaryLists[a] != null; a++)
            {
                currentBoundary = boundaryLists[a];
                for (int e = currentBoundary.Count - 1; e >= 0; e--)
                {
                    currentBoundary[e].BuildPoints();
                }
            }
        }

        //		  Description: Goes thru the nodes list and adds the points found in
        //					   the lines to the list in regular order
        private void AddPointsForward()
        {
            // Appends points 0..lastPointIndex of currentCurve; ChainSegments sets both fields
            // before calling.
            for (int a = 0; a <= lastPointIndex; a++)
            {
                currentLoop.Add(currentCurve.GetPointAt(a));
            }
        }
        //		  Description: Goes thru the nodes list and adds the points found in
        //					   the lines to the list in reverse order
        private void AddPointsReverse()
        {
            for (int a = lastPointIndex; a >= 0; a--)
            {
                currentLoop.Add(currentCurve.GetPointAt(a));
            }
        }

        private double Distance(CAD2DPoint a, CAD2DPoint e)
        {
            // Euclidean distance in the XY plane.
            return (Math.Sqrt(
                CADMath.Sqr(a.X - e.X) +
                CADMath.Sqr(a.Y - e.Y)));
        }
        private CAD2DPoint GetCurveEnd(CAD2DCurve a, bool e)
        {
            // true selects the end point, false the start point.
            if (e)
                return a.EndPoint;
            else
                return a.StartPoint;
            }
//		  Description: Checks the segments for orientation and calls the functions
//					   required to convert the data
		private void ChainSegments()
        {
            // Concatenates the points of the reordered curves into currentLoop. Each curve after
            // the first is reversed when its end lies at least as near to the last chained point
            // as its start. Example: last point (1,0) and a line (2,0)→(1,0) give distances 1 and
            // 0, so it is added reversed.
            lastCurveIndex = currentBoundary.Count-1;
			for (int e= 0 ; e <= lastCurveIndex; e++)
			{
				currentCurve = currentBoundary[e];
				lastPointIndex = currentCurve.Count-1;
				if (e > 0)
				{
					int a = currentLoop.Last;
					distances[0] = Distance(currentCurve.StartPoint, currentLoop[a]);
					distances[1] = Distance(currentCurve.EndPoint, currentLoop[a]);
					if ((distances[0]) < (distances[1]))
					{
						AddPointsForward();
					}
					else
					{
						AddPointsReverse();
					}
				}
				else
				{
					AddPointsForward();
				}
				// The cache is freed once its points are copied into the loop.
				currentCurve.ClearCachedPoints();
			}
		}
        /// <summary>
        /// Chaining state shared by MakeBorderPolylines, FindNextSegment and ChainSegments during
        /// one MakeBorderPolylines call.
        /// </summary>
        private bool useEndPoint;
        private int lastCurveIndex;
        private int lastPointIndex;
        private int nearestEndIndex;
        private int foundIndex;
        private CAD2DCurve currentCurve;
        private CADCollection<CAD2DPoint> currentLoop;
        private double minDistance;
        private CAD2DBoundaryList currentBoundary;
        private CAD2DPoint chainPoint;
        private double[] distances = new double[2];
        //		  Description: Finds the next segment that fits into the chain and
		//					   Returns its index as an integer
        private int FindNextSegment(int a)
		{
			// Only curves after index a with an end nearer than 0.0005 to chainPoint qualify, and
			// the nearest one wins. Strict comparisons mean a tie keeps the earlier index and a
			// distance of exactly 0.0005 is rejected.
			minDistance= 0.0005; // some value to search distance to insert in chain
			int e = -1;
			for (int i = a + 1; i <= lastCurveIndex; i++)
			{
				currentCurve = currentBoundary[i];
				try
				{
					distances[0] = Distance(chainPoint, currentCurve.StartPoint);
					distances[1] = Distance(chainPoint, currentCurve.EndPoint);
				}
                catch (Exception) { }
				// 0 when the start is nearer or equally near, 1 when the end is nearer.
				nearestEndIndex = System.Convert.ToInt32((distances[0] > distances[1]));
				if (minDistance > distances[nearestEndIndex])
				{
					minDistance = distances[nearestEndIndex];
					e = i;
					// If the match was at the start, the chain continues from that curve's end
					// (useEndPoint true), and vice versa.
					useEndPoint = !System.Convert.ToBoolean(nearestEndIndex);
				}
			}
			return e ;
		}
		protected override void MakeBorderPolylines(CADConverter converter)
        {
            if (boundaryLists == null)
            {
                return;
            }
			if (BoundaryLoops != null)
            {
				// Loops from an earlier load are discarded before rebuilding.
				BoundaryLoops.Clear();
            }
			int i = 0;
            BuildAllPoints(i);
			i = 0;
            CAD2DBoundaryList l;
			// Stops at the first null or empty list. A list inserted at i+1 by a split is visited
			// next.
			while ((i < boundaryLists.Count ) && (boundaryLists[i] != null && boundaryLists[i].Count >0 ))
			{
				currentBoundary = boundaryLists[i];
                if (currentBoundary.IsNotUse || currentBoundary.Count == 0)
                    {
                    i++;
                }
                else
                {
                    currentLoop = new CADCollection<CAD2DPoint>();
					BoundaryLoops.Add(currentLoop);
					bool e = true;
					// The chain starts from the end of curve 0.
					useEndPoint = e;
					lastCurveIndex = currentBoundary.Count-1;
                    for (int j = 0; j < lastCurveIndex; j++)
                    {
                        // Forward pass: the curve that meets the chain end is swapped into
                        // position j+1.
                        chainPoint = GetCurveEnd(currentBoundary[j], useEndPoint);
                        foundIndex = FindNextSegment(j);
                        if (foundIndex > -1)
                        {
                            currentCurve = currentBoundary[j + 1];
                            currentBoundary[j + 1] = currentBoundary[foundIndex];
                            currentBoundary[foundIndex] = currentCurve;
                            continue;
                        }
                        // The forward end found nothing, so the chain is extended backward from
                        // curve 0. useEndPoint is false for the first try and is then set by
                        // FindNextSegment; each match moves to the front, and j counts it.
                        useEndPoint = !e;
                        do
                        {
                            chainPoint = GetCurveEnd(currentBoundary[0], useEndPoint);
                            foundIndex = FindNextSegment(j);
                            if (foundIndex > -1)
                            {
                                currentCurve = currentBoundary[foundIndex];
                                currentBoundary.RemoveAt(foundIndex);
                                currentBoundary.Insert(0, currentCurve);
                                ++j;
                            }
                        } while ((foundIndex > 0));
                        // Every curve has been placed, so the list forms one chain.
                        if (j >= lastCurveIndex)
                        {
                            break;
                        }
						// The unconnected curves move into a new list with the same flags, placed
						// right after this one. They keep their built points because ChainSegments
						// below clears only the current list's curves.
						l = new CAD2DBoundaryList();
						l.BoundaryFlags = currentBoundary.BoundaryFlags ;
                        boundaryLists.Insert(i + 1, l);
						for (int n = j + 1; n < currentBoundary.Count; n++)
                        {
							l.Add(currentBoundary[n]);
                        }
						currentBoundary.RemoveRange(j+1,currentBoundary.Count - j -1);
                        break;
                           }
					// Builds this list's loop from the now ordered curves.
					ChainSegments();
					i++;
                }
			}
        }
        #endregion
    }
    #endregion CADCurvePolygon
}
