/*
 * Turns spline data into the polyline points that the base class draws. Loaded clears PolyPoints
 * and picks one of two builders. When there are more fit points than control points, BuildFitCurve
 * fits a cubic Hermite curve through the fit points, using chord-length parameters and solved
 * tangents. Otherwise BuildControlCurve samples a B-spline from controls, knots and, for rational
 * curves, weights; with no knots it joins the controls with straight lines. The same
 * fit-or-control choice, IsByAngles, decides which points are drawn while dragging, shown as
 * markers, moved and replaced in editing, and each edit reloads the entity through the converter.
 */
#region Using directives

using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace CADImport
{
    [Serializable]
    public class CADSpline : CADPolylineBase
    {
        private DPoint FBeginTangent;
        private CADCollection<DPoint> FControls;
        private DPoint FEndTangent;
        private CADCollection<DPoint> FFit;
        private CADCollection<float> FKnots;
        private CADCollection<float> FWeights;
        /// <summary>
        /// Total chord length of the fit points, summed by BuildFitCurve; it scales the fit-curve
        /// parameter to the range 0 to 1.
        /// </summary>
        private double FLength;

        /// <summary>
        /// Degree 3 takes the cubic path in BuildControlCurve.
        /// </summary>
        private byte FDegree = 3;

        /// <summary>
        /// in Autodesk Autocad "spline"
        /// </summary>
        public CADSpline()
        {
            FFit = new CADCollection<DPoint>();
            FControls = new CADCollection<DPoint>();
            FKnots = new CADCollection<float>();
            FWeights = new CADCollection<float>();
        }

        #region Overrides

        public override void Dispose()
        {
            CADConst.DisposeObject(FControls);
            CADConst.DisposeObject(FFit);
            CADConst.DisposeObject(FKnots);
            CADConst.DisposeObject(FWeights);
            FControls = null;
            FFit = null;
            FKnots = null;
            FWeights = null;
            base.Dispose();
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            if (source is CADSpline)
            {
                CADSpline CADSpline = source as CADSpline;
                FDegree = CADSpline.FDegree;
                FBeginTangent = CADSpline.FBeginTangent;
                FEndTangent = CADSpline.FEndTangent;
                FLength = CADSpline.FLength;
                if (CADSpline.FControls != null)
                {
                    // Each non-null collection of the source is replaced here by its Clone(); a
                    // null one leaves this spline's own collection in place.
                    FControls = CADSpline.Controls.Clone() as CADCollection<DPoint>;
                }
                if (CADSpline.FFit != null)
                {
                    FFit = CADSpline.Fit.Clone() as CADCollection<DPoint>;
                }
                if (CADSpline.FKnots != null)
                {
                    FKnots = CADSpline.Knots.Clone() as CADCollection<float>;
                }                   
                if (CADSpline.FWeights != null)
                {
                    FWeights = CADSpline.Weights.Clone() as CADCollection<float>;
                }
                                 
            }
        }       

        public override void DrawEntityTrace(int dx, int dy, CADImage img, Control control)
        {
            Point TmpPoint = new Point();
            Point[] P;
            int NumofPoints;
            if (IsByAngles)
            {
                NumofPoints = FitCount;
                P = new Point[NumofPoints];
                for (int p = 0; p < NumofPoints; p++)
                {
                    // Only the defining points, not the sampled curve, are projected to screen and
                    // shifted by dx, dy for the XOR drag outline.
                    TmpPoint = img.GDIPainter.GetPoint(Fit[p]);
                    TmpPoint.X += dx;
                    TmpPoint.Y += dy;
                    P[p] = TmpPoint;
                }
            }
            else
            {
                NumofPoints = ControlCount;
                P = new Point[NumofPoints];
                for (int p = 0; p < NumofPoints; p++)
                {
                    TmpPoint = img.GDIPainter.GetPoint(Controls[p]);
                    TmpPoint.X += dx;
                    TmpPoint.Y += dy;
                    P[p] = TmpPoint;
                }
            }
            FaceModule.PenXorDrawing.DrawXORLines(P, control);
        }

        public override bool ChangeEntity(double dx, double dy, double dz, CADConverter conv)
        {
            int NumberOfPoint;
            DPoint TemplV2;

            // Moves the defining points, then Loads rebuilds PolyPoints from them; the method
            // returns true in every case.
            if (IsByAngles)
            {
                NumberOfPoint = Fit.Count;
                for (int i = 0; i < NumberOfPoint; i++)
                {
                    TemplV2 = Fit[i];
                    Fit[i] = new DPoint(TemplV2.X + dx, TemplV2.Y + dy, TemplV2.Z + dz);
                }
            }
            else
            {
                NumberOfPoint = Controls.Count;
                for (int i = 0; i < NumberOfPoint; i++)
                {
                    TemplV2 = Controls[i];
                    Controls[i] = new DPoint(TemplV2.X + dx, TemplV2.Y + dy, TemplV2.Z + dz);
                }
            }
            conv.Loads(this);
            return true;
        }

        internal override bool LoadFromPoints(DPoint[] pts, CADConverter conv)
        {
            int NumberOfPoint;
            if (IsByAngles)
            {
                NumberOfPoint = FitCount - 1;
                // pts is read by index up to the current number of fit or control points, so it
                // must hold at least that many.
                for (int i = NumberOfPoint; i >= 0; i--)
                {
                    Fit[i] = pts[i];
                }
            }
            else
            {
                NumberOfPoint = Controls.Count - 1;
                for (int i = NumberOfPoint; i >= 0; i--)
                {
                    Controls[i] = pts[i];
                }
            }

            conv.Loads(this);
            return true;
        }


        internal override void AddMarkers(CADCollection<Professional.Marker> collectMarker)
        {
            if (CADImage.fsp()) return;

            int NumberOfPoint;
            if (IsByAngles)
            {
                NumberOfPoint = FitCount;
                for (int i = 0; i < NumberOfPoint; i++)
                {
                    collectMarker.Add(new Professional.Marker(this, 10, i, Fit[i]));
                }
            }
            else
            {
                NumberOfPoint = Controls.Count;
                for (int i = 0; i < NumberOfPoint; i++)
                {
                    collectMarker.Add(new Professional.Marker(this, 10, i, Controls[i]));
                }
            }
        }

        #endregion

        #region classCADSpline
        // public

        public override EntityType EntType
        {
            get { return EntityType.Spline; }
        }

        /// <summary>
        /// Return beginning tangent
        /// </summary>
        internal DPoint BeginningTangent
        {
            get { return FBeginTangent; }
            set { FBeginTangent = value; }
        }
        /// <summary>
        /// Return ending tangent
        /// </summary>
        internal DPoint EndingTangent
        {
            get { return FEndTangent; }
            set { FEndTangent = value; }
        }
        /// <summary>
        /// Return collection Controls of X,Y,Z points
        /// </summary>
        public CADCollection<DPoint> Controls
        {
            get { return FControls; }
            set { FControls = value; }
        }
        /// <summary>
        /// Return collection Fit of X,Y,Z points
        /// </summary>
        public CADCollection<DPoint> Fit
        {
            get { return FFit; }
            set { FFit = value; }
        }

        internal bool IsByAngles
        {
            // Switch between fit-point interpolation and control-point evaluation, used throughout
            // this class.
            get { return FFit.Count > FControls.Count; }
        }

        /// <summary>
        /// Return collection Knots
        /// </summary>
        public CADCollection<float> Knots
        {
            get { return FKnots; }
        }

        /// <summary>
        ///  Return collection Weights
        /// </summary>
        public CADCollection<float> Weights
        {
            get { return FWeights; }
        }

        /// <summary>
        ///  Return Length
        /// </summary>
        internal double Length
        {
            get { return FLength; }
        }

        /// <summary>
        ///  Return Number of fit points
        /// </summary>
        public int FitCount
        {
            get { return FFit.Count; }
        }

        /// <summary>
        ///  Return Number of Controls
        /// </summary>
        public int ControlCount
        {
            get { return FControls.Count; }
        }

        /// <summary>
        /// Return Degree
        /// </summary>
        public byte Degree
        {
            get { return FDegree; }
            set
            {
                if (value >= 0)
                {
                    FDegree = value;
                }
            }
        }

        protected override void ReloadPolyPoints()
        {
            // Fills PolyPoints only when the curve is fit-driven and empty: each fit point is
            // added with Z set to 0, then RebuildPolyline runs.
            if (FFit != null && FFit.Count > FControls.Count && PolyPoints.Count == 0)
            {
                CADConst.DeletePolyPoints(PolyPoints);
                DPoint V;
                int NumberOfPoint = FFit.Count;

                for (int i = 0; i < NumberOfPoint; i++)
                {
                    V = FFit[i];
                    V.Z = 0;
                    PolyPoints.Add(V);
                }
                RebuildPolyline();
            }
        }

        #endregion
        #region CADSpline method

        /// <summary>
        /// Load
        /// </summary>
        /// <param name="AConverter"></param>
        public override void Loaded(CADConverter AConverter)
        {
            // PolyPoints must start empty, because BuildFitCurve writes samples at fixed indices
            // and BuildControlCurve appends.
            CADConst.DeletePolyPoints(PolyPoints);
            // The extrusion is reset to the plain Z normal before building.
            Extrusion = new DPoint(0, 0, 1);
            if (IsByAngles)
            {
                BuildFitCurve(AConverter.NumberOfPartsInSpline);
            }
            else
            {
                BuildControlCurve(AConverter.NumberOfPartsInSpline);
            }
            base.Loaded(AConverter);
        }

        private double BSplineBasis(int i, double t, int j, int k, int l,
        int m, double[,] N, double[] T)
        {
            // One Cox–de Boor term: N[l - 1, k] times m times (t - T[i - j + k]), divided by T[i -
            // l + k] - T[i + k], where m = ±1 picks the side. A zero knot gap yields 0 instead of
            // a division by zero.
            if (T[i - l + k] - T[i + k] != 0)
            {
                return N[l - 1, k] * m * (t - T[i - j + k]) / (T[i - l + k]
                - T[i + k]);
            }
            else
            {
                return 0;
            }
        }

        private int GetKnot(double t)
        {
            // Scans spans from the end, so a t on a knot shared by two spans lands in the later
            // one. E.g. knots 0,0,0,0,1,2,2,2,2 with t = 1 give 4. Index 0 is never tested, and 0
            // is returned when no span contains t.
            for (int i = Knots.Count - 2; i >= 1; i--)
            {
                if (Knots[i] < Knots[i + 1] && Knots[i] <= t && t <= Knots[i + 1])
                {
                    return i;
                }
            }
            return 0;
        }

        private bool IsRational
        {
            // Bit 0x04 of Flags turns on weighted evaluation in EvaluateAt.
            get { return (Flags & 0x04) != 0; }
        }

        /// <summary>
        /// GetPoint
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        private DPoint GetPoint(int a)
        {
            DPoint V = new DPoint();
            // An index below the fit count, plus one when closed, returns a fit point, with the
            // extra index wrapping to the first. A larger index returns an empty point. An index
            // exactly at the limit falls through to a control point, averaged with its neighbour
            // except at the ends of an open curve.
            int NumberOfPoint = FFit.Count + Convert.ToByte(Closed);
            if (a > NumberOfPoint) return V;
            if (a < NumberOfPoint)
            {
                if (a == FFit.Count)
                {
                    a = 0;
                }
                return FFit[a];
            }
            if (!Closed && a > 0)
            {
                a++;
            }
            if (a >= Count)
            {
                a--;
            }
            V = Controls[a];
            if (!Closed)
            {
                if (a == 0 || a == Count - 1)
                {
                    return V;
                }
            }
            if (Closed && a == Count - 1)
            {
                a = 0;
            }
            else
            {
                a--;
            }
            V.X = (V.X + Controls[a].X) / 2;
            V.Y = (V.Y + Controls[a].Y) / 2;
            V.Z = (V.Z + Controls[a].Z) / 2;
            return V;
        }
        private void AddControl(double aValue)
        {
            // Only X is set; Y and Z start at 0.
            DPoint V = new DPoint(aValue, 0, 0);
            FControls.Add(V);
        }

        private void AddFit(double aValue)
        {
            // Only X is set here, with Y at 0 and Z taken from ZThick.
            DPoint V = new DPoint(aValue, 0, ZThick);
            FFit.Add(V);
        }

        internal void AddKnot(float aValue)
        {
            FKnots.Add(aValue);
        }

        internal void AddWeight(float aValue)
        {
            Weights.Add(aValue);
        }

        internal void ComputeBasisFunctions(int aCountControls, int aKnotCount, double aParam, ref double[] Res)
        {

            int i;
            // Fixed 10x10 and 18-entry buffers limit this to degree 9 at most.
            double[,] PointRes = new double[10, 10];
            double[] T = new double[18];

            // aCountControls is the degree p and aKnotCount the span index s, as EvaluateAt passes
            // them. T receives the 2p knots from s - p + 1 to s + p, with 0 past the end of Knots,
            // and row p of the triangle PointRes becomes the p + 1 basis values in Res.
            aKnotCount = aKnotCount - aCountControls + 1;
            for (int j = 0; j <= 2 * aCountControls - 1; j++)
            {
                if (aKnotCount < Knots.Count)
                {
                    T[j] = Knots[aKnotCount];
                }
                else
                {
                    T[j] = 0;
                }
                aKnotCount++;
            }
            // E.g. degree 1, knots 0,0,1,1, span 1, t = 0.5: T = {0, 1}, PointRes[1,0] = (0.5 -
            // 1)/(0 - 1) = 0.5 and PointRes[1,1] = -(0.5 - 0)/(0 - 1) = 0.5, so Res = {0.5, 0.5}.
            PointRes[0, 0] = 1;
            for (int r = 1; r <= aCountControls; r++)
            {
                PointRes[r, 0] = BSplineBasis(aCountControls, aParam, 0, 0, r, 1, PointRes, T);
                for (i = 1; i <= r - 1; i++)
                {
                    PointRes[r, i] = BSplineBasis(aCountControls, aParam, r, i - 1,
                    r, -1,
                    PointRes, T) + BSplineBasis(aCountControls, aParam, 0, i, r, 1, PointRes, T);
                }
                PointRes[r, r] = BSplineBasis(aCountControls, aParam, r, r - 1, r, -1, PointRes, T);
            }

            for (int c = 0; c <= aCountControls; c++)
            {
                // Res must hold at least p + 1 entries.
                Res[c] = PointRes[aCountControls, c];
            }
        }

        internal void EvaluateAt(double aParam, ref DPoint aResult)
        {
            int aKnot = GetKnot(aParam);
            // Span indices below Degree are raised to Degree so the control window never starts
            // below 0.
            if (aKnot < Degree) aKnot = Degree;
            DPoint[] C = new DPoint[Degree + 1];
            int aControl;
            for (int i = 0; i <= Degree; i++)
            {
                // Takes the Degree + 1 controls starting at span - Degree; past the last control
                // the loop stops, and the remaining entries keep their default value.
                aControl = aKnot - Degree + i;
                if (aControl >= ControlCount) break;
                C[i] = Controls[aControl];
                // Rational curves are evaluated in weighted form: each control is scaled by its
                // weight here, and the sum is divided by the weighted basis sum below.
                if (IsRational)
                {
                    for (int j = 0; j <= 2; j++)
                    {
                        C[i][j] *= Weights[aControl];
                    }
                }
            }
            double[] Dec = new double[Degree + 1];
            ComputeBasisFunctions(Degree, aKnot, aParam, ref Dec);
            for (int c = 0; c <= 2; c++)
            {
                // Continuing the degree 1 example with controls (0,0,0) and (2,4,0): 0.5 * (0,0,0)
                // + 0.5 * (2,4,0) = (1,2,0).
                aResult[c] = Dec[0] * C[0][c];
            }
            for (int i = 1; i <= Degree; i++)
            {
                for (int c = 0; c <= 2; c++)
                {
                    aResult[c] += Dec[i] * C[i][c];
                }
            }
            if (IsRational)
            {
                float TmptWeights;
                int aWeight = aKnot - Degree;
                double W = 0;
                for (int i = 0; i <= Degree; i++)
                {
                    TmptWeights = 0;
                    if (aWeight < Weights.Count) TmptWeights = Weights[aWeight];
                    W += Dec[i] * TmptWeights; aWeight++;
                }
                // A weight sum near zero leaves the result undivided.
                if (Math.Abs(W) >= 1E-9)
                {
                    for (int c = 0; c <= 2; c++)
                    {
                        aResult[c] /= W;
                    }
                }
            }
        }
        private double DistanceP2P(DPoint v1, DPoint v2)
        {
            return Math.Sqrt((v2.X - v1.X) * (v2.X - v1.X) + (v2.Y - v1.Y) * (v2.Y - v1.Y) + (v2.Z - v1.Z) * (v2.Z - v1.Z));
        }

        private double DeltaTimeByFit(int aPos, double[] DeltaTime)
        {
            // Parameter width of fit segment aPos in the h array.
            return DeltaTime[aPos + 1] - DeltaTime[aPos];
        }

        private double DeltaParameter(int ByX, int aPos)
        {
            // Coordinate aPos of fit point ByX, read through the DPoint indexer.
            return (FFit[ByX])[aPos];
        }

        private double Derivative(int ByX, int u, int div)
        {
            // Fraction u / div of segment ByX's share of FLength; divided by that segment's width
            // in h, it gives the local Hermite parameter.
            return (DistanceP2P(FFit[ByX + 1], (FFit[(ByX)])) / FLength * u) / div;
        }

        private void PrepareValues(int NumData, ref bool aBS, ref bool aEs, ref double[] h,
        ref double[] alpha, ref double[] bet, ref double[] g)
        {
            // A zero begin or end tangent means none was given, and FillMassives then derives that
            // end condition from the fit points.
            aBS = FBeginTangent.X == 0 && FBeginTangent.Y == 0 && FBeginTangent.Z == 0;
            aEs = FEndTangent.X == 0 && FEndTangent.Y == 0 && FEndTangent.Z == 0;
            h = new double[NumData]; alpha = new double[NumData + 1]; bet = new double[NumData + 1]; g = new double[NumData + 1];

            // h holds the chord-length parameter of each fit point, scaled to 0 to 1. E.g. fit
            // points (0,0), (3,0), (3,4) with FLength 7 give h = 0, 3/7, 1; the last entry is
            // forced to 1.
            h[0] = 0;
            for (int i = 1; i < NumData - 1; i++)
            {
                h[i] = h[i - 1] + DPoint.Distance(FFit[i], FFit[i - 1]) / FLength;
            }
            h[NumData - 1] = 1;
        }

        private void FillMassives(int i, int n, bool aBS, bool aEs, int outi, ref double[] h, ref double[] alpha, ref double[] bet, ref double[] g, int ByZ)
        {
            // For coordinate i, solves the tridiagonal system for the tangent alpha[j] at each fit
            // point: a forward sweep fills bet and g, then back substitution fills alpha. It then
            // writes n - 1 cubic Hermite segments of ByZ samples each into PolyPoints at index j *
            // ByZ + l.
            bet[0] = 0;
            g[0] = 0;
            // With no begin tangent, the first equation is a free end built from the first
            // segment; otherwise the given tangent, times FLength to match the 0 to 1 parameter,
            // is used directly.
            bet[1] = -0.5 * Convert.ToInt32(aBS);
            if (aBS)
            {
                g[1] = 1.5 * (DeltaParameter(1, i) - DeltaParameter(0, i)) / DeltaTimeByFit(0, h);
            }
            else
            {
                g[1] = FBeginTangent[i] * FLength;
            }

            for (int j = 1; j < n; j++)
            {
                double sum, k1, k2;
                // Interior rows weight the slopes of the two adjacent segments, each by the other
                // segment's share of their combined width.
                if (j != n - 1)
                {
                    k1 = (DeltaTimeByFit(j, h)) / (h[j + 1] - h[j - 1]);
                    k2 = DeltaTimeByFit(j - 1, h) / (h[j + 1] - h[j - 1]);
                    sum = 3 * (k2 * (DeltaParameter(j + 1, i) - DeltaParameter(j, i)) / DeltaTimeByFit(j, h) +
                                        k1 * (DeltaParameter(j, i) - DeltaParameter(j - 1, i)) / DeltaTimeByFit(j - 1, h));
                }
                else
                {
                    // The last row is the end condition: a free end from the last segment when no
                    // end tangent was given, otherwise twice the given tangent times FLength.
                    k2 = 0;
                    k1 = Convert.ToInt32(aEs);
                    if (aEs)
                        sum = 3 * (DeltaParameter(n - 1, i) - DeltaParameter(n - 2, i)) / DeltaTimeByFit(n - 2, h);
                    else
                        sum = 2 * FEndTangent[i] * FLength;
                }
                bet[j + 1] = k2 / (-2 - k1 * bet[j]);
                g[j + 1] = (k1 * g[j] - sum) / (-2 - k1 * bet[j]);
            }
            // Back substitution starting from alpha[n] = 0 yields the tangents.
            bet[n] = 0; alpha[n] = 0;
            for (int j = n - 1; j >= 0; j--)
            {
                alpha[j] = bet[j + 1] * alpha[j + 1] + g[j + 1];
            }

            for (int j = 0; j < n - 1; j++)
            {
                for (int l = 0; l < ByZ; l++)
                {
                    int u = l;
                    // S works out to l / ByZ, e.g. 0, 0.25, 0.5, 0.75 for ByZ = 4. Each sample
                    // blends the two end points and their tangents, the tangents multiplied by the
                    // segment width.
                    double S = Derivative(j, u, ByZ) / DeltaTimeByFit(j, h);
                    DPoint m = PolyPoints[(j * ByZ + l)];
                    m[i] = DeltaParameter(j, i) * Math.Pow(1 - S, 2) * (1 + 2 * S) +
                     DeltaParameter(j + 1, i) * Math.Pow(S, 2) * (3 - 2 * S) +
                     alpha[j] * DeltaTimeByFit(j, h) * S * Math.Pow(1 - S, 2) -
                     alpha[j + 1] * DeltaTimeByFit(j, h) * Math.Pow(S, 2) * (1 - S);
                    PolyPoints[(j * ByZ + l)] = m;
                }
            }
            // The final slot, outi - 1, gets the last fit point's coordinate so the polyline ends
            // exactly on it.
            DPoint mm = PolyPoints[outi - 1];
            mm[i] = DeltaParameter(n - 1, i);
            PolyPoints[outi - 1] = mm;
            // Fresh zeroed arrays are passed back through ref for the next coordinate.
            alpha = new double[n + 1];
            bet = new double[n + 1];
            g = new double[n + 1];
        }

        /// <summary>
        /// Builds the polyline points through the fit points.
        /// </summary>
        /// <param name="NumberOfPartInSpline"></param>
        internal void BuildFitCurve(int NumberOfPartInSpline)
        {
            int CoordCount = FFit.Count;
            int n;
            int ByZ = 1;

            DPoint V;
            double vt;
            bool aBS = false, aEs = false;
            double[] h = null, alpha = null, bet = null, g = null;
            FLength = 0;

            int CoordNumber = 1;
            // Consecutive duplicate fit points are removed while FLength sums the chords. E.g.
            // (0,0), (0,0), (3,4) keeps two points with FLength 5, and every segment width in h
            // then stays above zero.
            while (CoordNumber < CoordCount)
            {
                vt = DPoint.Distance(FFit[CoordNumber], FFit[CoordNumber - 1]);
                if (vt > 0)
                {
                    FLength += vt;
                    ++CoordNumber;
                }
                else
                {
                    FFit.RemoveAt(CoordNumber);
                    CoordCount--;
                }
            }

            PrepareValues(CoordCount, ref aBS, ref aEs, ref h, ref alpha, ref bet, ref g);

            // n = (fit count - 1) * parts empty points are appended first because FillMassives
            // assigns them by index; e.g. 3 fit points and 4 parts give 8 points.
            n = (CoordCount - 1) * NumberOfPartInSpline;
            ByZ = 1;
            while (ByZ <= n)
            {
                V = DPoint.Empty;
                PolyPoints.Add(V); ByZ++;
            }

            // One pass per coordinate, 0 to 2, all sharing h and the prefilled points.
            for (CoordNumber = 0; CoordNumber < 3; CoordNumber++)
            {
                FillMassives(CoordNumber, CoordCount, aBS, aEs, n, ref h, ref alpha, ref bet, ref g, NumberOfPartInSpline);
            }
        }

        /// <summary>
        /// Samples the curve along the knot vector.
        /// </summary>
        /// <param name="NumberOfPointInSpline"></param>
        internal void SampleKnotCurve(int NumberOfPointInSpline)
        {

            double u;
            DPoint p = DPoint.Empty;

            // Each nonzero knot span is split into NumberOfPointInSpline steps and evaluated at
            // both ends, so a span end shared with the next span is added twice. E.g. knots
            // 0,0,0,0,1,1,1,1 with 4 steps give points at 0, 0.25, 0.5, 0.75 and 1.
            for (int i = Knots.Count - 2, j = 0; j <= i; j++)
            {
                u = (Knots[j + 1] - Knots[j]) / NumberOfPointInSpline;
                if (u != 0)
                {
                    for (int k = 0; k <= NumberOfPointInSpline; k++)
                    {
                        EvaluateAt(Knots[j] + k * u, ref p);
                        PolyPoints.Add(p);
                    }
                }
            }
        }

        protected override void CreateDottedList()
        {
            base.CreateDottedList();
            // Non-solid line types get DottedSingPoints, created on the first call and cleared on
            // later ones, then filled by Lines.Curve from PolyPoints with the closed flag.
            if (!Lines.IsSolid())
            {
                if (DottedSingPoints == null)
                {
                    DottedSingPoints = new CADCollection<DPoint>();
                }
                else
                {
                    CADConst.DeletePolyPoints(DottedSingPoints);
                }
                Lines.Curve(PolyPoints, DottedSingPoints, Closed);
            }
        }
        private DPoint GetControls(int Pos)
        {
            return Controls[Pos];
        }

        internal double BasisValue(int Order, int CurrStep, double Param)
        {
            double Res, Rel1, Rel2, C1, C2, C3, C4;

            // Cox–de Boor recursion for the basis of order Order starting at knot CurrStep. Order
            // 0 uses a half-open span, so at the last knot every basis is 0, and zero knot gaps
            // drop their term. An order 3 call makes 15 calls in all.
            if (Order == 0)
            {
                if ((float)FKnots[CurrStep] <= Param && Param < (float)Knots[CurrStep + 1])
                {
                    Res = 1;
                }
                else
                {
                    Res = 0;
                }
            }
            else
            {
                Rel1 = (float)Knots[CurrStep + Order] - (float)FKnots[CurrStep];
                C1 = (Param - (float)FKnots[CurrStep]) * BasisValue(Order - 1, CurrStep, Param);
                if (Rel1 == 0)
                {
                    C2 = 0;
                }
                else
                {
                    C2 = C1 / Rel1;
                }
                Rel2 = (float)Knots[CurrStep + Order + 1] - (float)Knots[CurrStep + 1];
                C3 = ((float)Knots[CurrStep + Order + 1] - Param) * BasisValue(Order - 1, CurrStep + 1, Param);
                if (Rel2 == 0)
                {
                    C4 = 0;
                }
                else
                {
                    C4 = C3 / Rel2;
                }
                Res = C2 + C4;
            }
            return Res;
        }

        internal DPoint EvaluateCurvePoint(int CurrStep, double Param)
        {
            double Tmp;
            DPoint TmpPos = new DPoint(0, 0, 0);
            // Sums controls CurrStep - 3 through CurrStep, weighted by cubic basis values, so
            // CurrStep must be at least 3 and below the control count; weights are not used here.
            for (int i = CurrStep - 3; i <= CurrStep; i++)
            {
                Tmp = BasisValue(3, i, Param);
                TmpPos.X += GetControls(i).X * Tmp;
                TmpPos.Y += GetControls(i).Y * Tmp;
                TmpPos.Z += GetControls(i).Z * Tmp;
            }
            return TmpPos;
        }

        /// <summary>
        /// Make NUBRS for polyline by knot, control, weight data.
        /// </summary>
        /// <param name="NumberOfPartInSpline"></param>
        internal void BuildControlCurve(int NumberOfPartInSpline)
        {

            int NumberOfControls = ControlCount;
            int NumberOfFits = FitCount;

            // Fit-driven curves are built by BuildFitCurve and are left untouched here.
            if (NumberOfFits > NumberOfControls) return;

            if (FKnots.Count != 0)
            {
                double i, k, t;

                // Degree 3 and degree 10 or more take the cubic recursion; other degrees use
                // SampleKnotCurve, which evaluates through EvaluateAt at the spline's own degree.
                if (Degree == 3 || Degree >= 10)
                {
                    i = 1 / (float)NumberOfPartInSpline;
                    if (NumberOfFits < 2 && NumberOfControls > 4 && Controls[3].X == Controls[4].X && Controls[3].Y == Controls[4].Y)
                    {
                        i = 0.01f;
                    }
                    // Knots are padded with the last knot until there are at least controls + 4.
                    // The loop reads up to Knots[j + 4] through BasisValue, and j ends at controls
                    // - 1.
                    while (Knots.Count - NumberOfControls < 4)
                    {
                        Knots.Add(Knots[Knots.Last]);
                    }


                    // The first and last controls are added as exact ends. Each span from Knots[j]
                    // to Knots[j + 1] is sampled from its start in steps of its width divided by
                    // the part count, excluding the span end. E.g. width 2 and 4 parts give
                    // offsets 0, 0.5, 1 and 1.5.
                    PolyPoints.Add(Controls[0]);
                    for (int j = 3; j < NumberOfControls; j++)
                    {
                        k = (float)Knots[j];
                        t = i * Math.Abs(Knots[j + 1] - Knots[j]);
                        while (k < Knots[j + 1])
                        {
                            PolyPoints.Add(EvaluateCurvePoint(j, k));
                            k = k + t;
                        }
                    }
                    PolyPoints.Add(Controls[NumberOfControls - 1]);
                    return;
                }
                SampleKnotCurve(NumberOfPartInSpline);
            }
            else
            {
                // Without knots, the controls are joined by straight lines.
                for (int j = 0; j < FControls.Count; j++)
                {
                    PolyPoints.Add(FControls[j]);
                }
                RebuildPolyline();
            }
        }

        internal override void Traverse(CADConverter AConverter, CADEntityProc e, CADEntityProc d)
        {
            base.Traverse(AConverter, e, d);
        }
        #endregion
    }
}
