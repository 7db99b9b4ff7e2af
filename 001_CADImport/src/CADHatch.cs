/*
 * Represents a hatch fill and turns its pattern definitions into flat line segments, stored as
 * points in ParsedLines. ParseLines drives the work for each HatchPatternData entry. GenerateHatch
 * aligns the pattern's base point to the bounding rectangle and sweeps parallel lines across it,
 * using ComputeXFillingL for axis-aligned angles or Compute_bPt and ComputeFLine for diagonals;
 * AddFillingLineToLines collects each line. The lines are then clipped against the boundary loops,
 * and HatchLine cuts dashed patterns into dash endpoints. The helpers share working values through
 * instance fields rather than parameters, so GenerateHatch depends on ParseLines having created
 * spCollection, which is discarded when ParseLines finishes.
 */
using System;

namespace CADImport
{
    using Professional;
    /// <summary>
    /// Summary description for CADHatch.
    /// </summary>
    [Serializable]
    public class CADHatch : CADCurvePolygon
    {
        string HatchName0;
        /// <summary>
        /// One entry per family of parallel lines; ParseLines generates and appends lines for each
        /// entry in list order.
        /// </summary>
        CADCollection<HatchPatternData> HatchPatternData0;
        CADHatchStyle aCADHatchStyle0;
        /// <summary>
        /// Output of ParseLines: solid segments are added as point pairs, dashed segments as the
        /// boundary points produced by HatchLine.
        /// </summary>
        CADCollection<DPoint> dPointCollection0;
        DPoint aDPoint4;
        float float0;
        int int5;
        DPoint aDPoint5;
        double double2;
        CADLineType aCADLineType0;

        /// <summary>
        /// Disposes the owned collections and drops their references before the base cleanup,
        /// unlike Destroy, which only empties them.
        /// </summary>
        public override void Dispose()
        {
            HatchName0 = null;
            CADConst.DisposeObject(HatchPatternData0); CADConst.DisposeObject(dPointCollection0);
            this.HatchPatternData0 = null; dPointCollection0 = null; aCADLineType0 = null;
            base.Dispose();
        }

        /// <summary>
        /// Kept in this class's own field; a null value makes Lines fall back to the default lines.
        /// </summary>
        public override CADLineType LineType
        {
            get { return aCADLineType0; }
            set { aCADLineType0 = value; }
        }

        /// <summary>
        /// Copies the base entity, then copies the pattern fields only when the source is also a
        /// hatch; the pattern list and parsed points are copied through Clone rather than by
        /// reference.
        /// </summary>
        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);

            if (source is CADHatch)
            {
                CADHatch plCADHatch = (CADHatch)source;
                this.HatchName0 = plCADHatch.HatchName0;
                this.HatchPatternData0 = (CADCollection<HatchPatternData>)plCADHatch.HatchPatternData0.Clone();
                this.aCADHatchStyle0 = plCADHatch.aCADHatchStyle0;
                this.aCADLineType0 = plCADHatch.aCADLineType0;
                // Parsed points are cloned only when this hatch already holds a collection; the
                // constructor always creates one and only Dispose sets it to null.
                if (this.dPointCollection0 != null)
                    this.dPointCollection0 = (CADCollection<DPoint>)plCADHatch.dPointCollection0.Clone();
                this.aDPoint4 = plCADHatch.aDPoint4;
                this.float0 = plCADHatch.float0;
                this.int5 = plCADHatch.int5;
                this.aDPoint5 = plCADHatch.aDPoint5;
                this.double2 = plCADHatch.double2;
            }
        }

        /// <summary>
        /// Adds one marker at the centre of Box, or none when CADImage.iCADControlSupport() returns
        /// true.
        /// </summary>
        public override void MakeMarkers(CADCollection<Marker> collectMarker)
        {
            if (CADImage.iCADControlSupport())
                return;
            collectMarker.Add(new Marker(this, 10, 0, DPoint.Middle(Box.TopLeft, Box.BottomRight)));
        }

        public override EntityType EntType { get { return EntityType.Hatch; } }

        /// <summary>
        /// Both collections are created here, so ParseLines and AssignEntity can rely on them until
        /// Dispose.
        /// </summary>
        public CADHatch()
        {
            this.dPointCollection0 = new CADCollection<DPoint>();
            HatchPatternData0 = new CADCollection<HatchPatternData>();
        }

        public override double LineWeight
        {
            get { return double2; }
            set
            {
                double2 = value;
            }
        }

        public CADCollection<HatchPatternData> HatchPatternData { get { return HatchPatternData0; } }

        public string HatchName { get { return HatchName0; } set { HatchName0 = value; } }

        public CADHatchStyle HatchStyle { get { return aCADHatchStyle0; } set { aCADHatchStyle0 = value; } }

        /// <summary>
        /// Falls back to CADConst.DefaultLines when no line type is set.
        /// </summary>
        public SGLines Lines { get { if (aCADLineType0 == null) return CADConst.DefaultLines; return aCADLineType0.Lines; } }

        public CADCollection<DPoint> ParsedLines { get { return dPointCollection0; } }
        /// <summary>
        /// ParseLines does not read these four values; it takes its geometry from HatchPatternData
        /// instead.
        /// </summary>
        public DPoint PttBaseP { get { return aDPoint4; } set { aDPoint4 = value; } }
        public int PttNumLines { get { return int5; } set { int5 = value; } }
        public float PttLineAngle { get { return float0; } set { float0 = value; } }
        public DPoint PttOffset { get { return aDPoint5; } set { aDPoint5 = value; } }

        /// <summary>
        /// Empties the pattern list and parsed points but keeps the collection objects, so the
        /// hatch can be refilled and parsed again.
        /// </summary>
        public override void Destroy()
        {
            if (HatchPatternData0 != null)
                this.HatchPatternData0.Clear();
            if (dPointCollection0 != null)
                this.dPointCollection0.Clear();
            base.Destroy();
        }

        LineWithBaseP fillingLine;
        /// <summary>
        /// Records the current unclipped line, with startLine and endLine as its ends and currPoint
        /// as its base point, which later anchors the dash phase in HatchLine. A new LineWithBaseP
        /// is made per call so stored entries do not share coordinates; spCollection must exist,
        /// which holds only while ParseLines runs.
        /// </summary>
        void AddFillingLineToLines()
        {
            fillingLine = new LineWithBaseP();
            fillingLine.P1.X = startLine.X;
            fillingLine.P1.Y = startLine.Y;
            fillingLine.P2.X = endLine.X;
            fillingLine.P2.Y = endLine.Y;
            fillingLine.BP.X = currPoint.X;
            fillingLine.BP.Y = currPoint.Y;

            spCollection.Add(fillingLine);
            
        }

        /// <summary>
        /// Scratch ends of the line being generated, written by GetPointOnLine_Y, ComputeXFillingL
        /// and the single-line ComputeFLine.
        /// </summary>
        DPoint startLine = new DPoint();
        DPoint endLine = new DPoint();
        /// <summary>
        /// Point on the current hatch line, stepped by delta from one parallel line to the next.
        /// </summary>
        DPoint currPoint = new DPoint();

        CADCollection<LineWithBaseP> spCollection;

        /// <summary>
        /// Offset vector between neighbouring hatch lines, taken from the pattern's offset in
        /// GenerateHatch.
        /// </summary>
        DPoint delta = new DPoint();
        DPoint absDelta = new DPoint();

        /// <summary>
        /// Where the line through the base point along delta meets the hatch line passing the
        /// rectangle's top-left corner; used to move the base point near the rectangle.
        /// </summary>
        DPoint proloj = new DPoint();
        /// <summary>
        /// The two candidate start points on either side of the adjusted base point along the hatch
        /// direction.
        /// </summary>
        DPoint screenP1 = new DPoint();
        DPoint screenP2 = new DPoint();
        /// <summary>
        /// kb is the y-intercept of the hatch line through the top-left corner, stepCount a whole
        /// number of steps, and ltlen the dash period or a fallback distance.
        /// </summary>
        double kb, stepCount, ltlen;

        /// <summary>
        /// X limits for the diagonal sweeps; Compute_bPt may swap them and toggle reverse, which
        /// then selects which end of each line is tested.
        /// </summary>
        double pMaxX, pMinX;
        bool reverse;
        double sin,tan, cos;

        const double EPS = 0.000001;
        const float EPS_SHORT = 0.0001f;

        double point_to_point_length(DPoint p1, DPoint p2)
        {
            return Math.Sqrt(CADMath.Sqr(p1.X - p2.X) + CADMath.Sqr(p1.Y - p2.Y));
        }

        /// <summary>
        /// Moves one coordinate of pt by stepCount times that axis of delta, choosing the sign that
        /// heads toward proloj. With delta.X = 2, pt.X = 3, proloj.X = 10 and stepCount = 3, (10 -
        /// 3) * 2 is positive, so the step stays 2 and pt.X becomes 9. Each axis picks its sign on
        /// its own.
        /// </summary>
        void AdjustPoint(int direction, ref DPoint pt)
        {
            double step = delta[direction];
            if ((proloj[direction] - pt[direction]) * step <= 0)
                step = -step;
            pt[direction] = pt[direction] + step * stepCount;
        }

        /// <summary>
        /// Sets screenP1 and screenP2 at distance count * ltlen ahead of and behind pt along the
        /// hatch angle, using the cached cos and sin.
        /// </summary>
        void Compute_pt1_pt2(double count, ref DPoint pt)
        {
            count *= ltlen;
            screenP1.X = pt.X + cos * count;
            screenP1.Y = pt.Y + sin * count;
            screenP2.X = pt.X - cos * count;
            screenP2.Y = pt.Y - sin * count;
        }

        /// <summary>
        /// Advances a cyclic index, wrapping to 0 after sSize - 1; with sSize = 4 the sequence is
        /// 0, 1, 2, 3, 0.
        /// </summary>
        void IncrementCycle(ref int s, int sSize)
        {
            s = s + 1;
            if (s > sSize - 1)
                s = 0;
        }

        /// <summary>
        /// Builds the unclipped parallel lines for one pattern entry into spCollection. pt1 is the
        /// base point and is written back through ref after being moved near the top-left corner;
        /// pt2 is the offset between lines, phi the angle in radians and the collection the dash
        /// lengths.
        /// </summary>
        internal void GenerateHatch(ref DPoint pt1, ref DPoint pt2, double phi, CADCollection<double> aCADCollection0)
        {
            // reverse is reset on each call so Compute_bPt toggles it at most once per pattern.
            reverse = false;
            // A rectangle with zero width or height produces no lines.
            if ((BoundingRect.top == BoundingRect.bottom) || (BoundingRect.left == BoundingRect.right))
                return;

            delta = pt2;
            tan = Math.Tan(phi);
            if (delta.X != 0)
            {   
                // A non-vertical angle with a non-zero offset X: an offset whose slope equals tan
                // runs along the hatch lines and never reaches a new line, so nothing is
                // generated.
                if (Math.Abs(Math.PI / 2 - phi) >= EPS) {
                    if (Math.Abs(delta.Y / delta.X - tan) < 0.00001) { 
                        return; 
                    }
                } 
            }
            else
            {
                // A zero offset, or a vertical offset with a vertical angle, gives no spacing
                // between lines.
                if (Math.Abs(Math.PI / 2 - phi) < EPS || (delta.Y == 0))
                    return;
            }

            sin = Math.Sin(phi);
            cos = Math.Cos(phi);
            if (Math.Abs(Math.PI / 2 - phi) >= EPS)
            {
                // The line of slope tan through (left, top) is y = tan * x + kb; proloj is its
                // intersection with the line through pt1 of slope delta.Y / delta.X, found by
                // equating both y values and solving for x.
                kb = BoundingRect.top - tan * BoundingRect.left;
                if (delta.X == 0)
                    proloj.X = BoundingRect.left;
                else
                    proloj.X = (pt1.Y - pt1.X * delta.Y / delta.X - kb) / (tan - delta.Y / delta.X);
                proloj.Y = tan * proloj.X + kb;
            }
            else
            {
                // Vertical angle: the hatch line through the corner is x = left, so proloj is the
                // offset line through pt1 evaluated at that x. delta.X is non-zero here because
                // the vertical case with delta.X = 0 returned above.
                proloj.X = BoundingRect.left;
                proloj.Y = delta.Y * proloj.X / delta.X + pt1.Y - pt1.X * delta.Y / delta.X;
            }

            // Whole number of offsets between pt1 and proloj; a distance of 10.5 with an offset
            // length of 2 gives 5, so pt1 moves five lines toward the corner.
            stepCount = Math.Floor(this.point_to_point_length(proloj, pt1) / this.point_to_point_length(delta, DPoint.Empty));
            AdjustPoint(0, ref pt1);
            AdjustPoint(1, ref pt1);

            // ltlen becomes the summed absolute dash lengths, one full pattern period.
            ltlen = 0.0;
            if (aCADCollection0 != null)
            {
                for (int i = 0; i < aCADCollection0.Count; i++)
                {
                    ltlen += Math.Abs(aCADCollection0[i]);
                }
            }

            if (ltlen != 0)
            {
                // Moving pt1 along its own line by whole periods keeps the dash phase while
                // bringing it near the corner; a distance of 23 with a period of 5 gives stepCount
                // 4 and a shift of 20.
                stepCount = Math.Floor(this.point_to_point_length(BoundingRect.TopLeft, proloj) / ltlen);
                Compute_pt1_pt2(stepCount, ref pt1);
            }
            else
            {
                // With no dash lengths there is no period to keep, so the shift is simply the
                // distance from pt1 to proloj.
                ltlen = this.point_to_point_length(proloj, pt1);
                Compute_pt1_pt2(1, ref pt1);
            }

            // Of the two candidates, the one nearer the top-left corner becomes the starting
            // point.
            if (this.point_to_point_length(BoundingRect.TopLeft, screenP1) < this.point_to_point_length(BoundingRect.TopLeft, screenP2))
                pt1 = screenP1;
            else
                pt1 = screenP2;

            // The style is chosen from the angle and overwrites HatchStyle. Within 0.001 of a
            // vertical or horizontal direction the axis-aligned sweep is used; otherwise a
            // diagonal sweep is used, slanting by whether sin and cos share a sign.
            if (Math.Abs(cos) < 0.001)
            {
                this.HatchStyle = CADHatchStyle.Vertical;
                ComputeXFillingL(0, BoundingRect.TopLeft, BoundingRect.BottomRight, pt1);
            }
            else if (Math.Abs(sin) < 0.001)
            {
                this.HatchStyle = CADHatchStyle.Horizontal;
                ComputeXFillingL(1, BoundingRect.BottomRight, BoundingRect.TopLeft, pt1);
            }
            else if ((cos > 0 && sin > 0) || (cos < 0 && sin < 0))
            {
                this.HatchStyle = CADHatchStyle.FDiagonal;
                // Compute_bPt runs first as an argument, setting currPoint, pMinX, pMaxX and
                // reverse. Its int result converts to double, which selects the sweeping
                // ComputeFLine overload, not the single-line one. Comparing delta.Y with delta.X *
                // tan tells which side of the hatch lines the offset points to.
                ComputeFLine(Compute_bPt(((delta.Y < delta.X * tan)), pt1), BoundingRect.bottom, BoundingRect.top, pt1);
            }
            else
            {
                this.HatchStyle = CADHatchStyle.BDiagonal;
                ComputeFLine(Compute_bPt(((delta.Y > delta.X * tan)), pt1), BoundingRect.top, BoundingRect.bottom, pt1);
            }
        }

        /// <summary>
        /// Adds the point at distance ltlen from pt1 along (xdel, ydel) divided by abs_val, then
        /// advances the cycle index s. HatchLine passes the segment vector and its length, so pt1 =
        /// (0, 0), vector (3, 4), length 5 and distance 2.5 give (1.5, 2).
        /// </summary>
        void AddPt(DPoint pt1, double ltlen, double abs_val, double xdel, double ydel, CADCollection<DPoint> DottedSingPts, ref int s, int sSize)
        {
            DPoint p = new DPoint();
            p.X = pt1.X + xdel * ltlen / abs_val;
            p.Y = pt1.Y + ydel * ltlen / abs_val;
            p.Z = 0;
            DottedSingPts.Add(p);
            IncrementCycle(ref s, sSize);
        }

        /// <summary>
        /// Creates fill line for dashed line style
        /// </summary>
        public void HatchLine(CADCollection<double> aList, DPoint Pt1, DPoint Pt2, DPoint BasePt, CADCollection<DPoint> DottedSingPts) //throws Exception
        {
            // DottedSingPts must arrive empty. Points are appended at dash boundaries from Pt1 to
            // Pt2; non-negative entries of aList are drawn and negative entries are gaps.
            if (DottedSingPts.Count > 0)
                throw new Exception("sgLines.Line: DottedSingPts.Count > 0");

            double[] arr = aList.ToArray();

            int i = 0, j = 0;
            // Only an even number of entries is used: 5 entries give size 4 and the last is
            // ignored. abs_val is the period over those entries.
            int size = (arr.Length >> 1) << 1;
            float dlina_vect, d, fi;
            double dx, dy, wlen, abs_val;
            DPoint help;
            float ltlen1;
            int Sgn;
            DPoint temppoint1 = Pt1;
            abs_val = 0.0;
            for (i = 0; i < size; i++)
                abs_val += Math.Abs(arr[i]);

            dx = Pt2.X - temppoint1.X;
            dy = Pt2.Y - temppoint1.Y;
            wlen = Math.Sqrt(CADMath.Sqr(dx) + CADMath.Sqr(dy));

            // A segment shorter than EPS_SHORT, or longer than 1000 periods, is emitted whole as
            // one pair. An all-zero pattern gives an infinite ratio and also lands here, so the
            // walks below never see a zero period.
            if ((Math.Abs(wlen) < EPS_SHORT) || (wlen / abs_val > 1000.0f))
            {
                if (wlen == 0) Pt2 = temppoint1;
                DottedSingPts.Add(temppoint1);
                DottedSingPts.Add(Pt2);
                return;
            }

            // fi is the segment angle from atan, or pi/2 for a vertical segment.
            if (temppoint1.X != Pt2.X) fi = (float)Math.Atan((Pt2.Y - temppoint1.Y) / (Pt2.X - temppoint1.X));
            else fi = (float)Math.PI / 2.0f;

            // Shifts BasePt along the line by a whole number Sgn of periods so it sits next to the
            // segment, measured from the endpoint with the lower Y. Whether it moves back or
            // forward, and by one extra period, depends on whether BasePt lies above an endpoint
            // and on the slope's sign. Whole periods keep the dash phase at BasePt.
            if ((Math.Abs(BasePt.Y - temppoint1.Y) >= 0.000001) || (Math.Abs(BasePt.Y - Pt2.Y) >= 0.000001))
            {
                if (temppoint1.Y < Pt2.Y) dlina_vect = (float)Math.Sqrt(CADMath.Sqr(temppoint1.X - BasePt.X) + CADMath.Sqr(temppoint1.Y - BasePt.Y));
                else dlina_vect = (float)Math.Sqrt(CADMath.Sqr(Pt2.X - BasePt.X) + CADMath.Sqr(Pt2.Y - BasePt.Y));
                if ((BasePt.Y > temppoint1.Y) || (BasePt.Y > Pt2.Y))
                {
                    Sgn = SGLines.InlIntegerPart(dlina_vect / abs_val) + 1;
                    if (Math.Abs(fi - Math.PI / 2.0) > 0.000001)
                    {
                        if (Math.Tan(fi) >= 0) { BasePt.X = (float)(BasePt.X - abs_val * Sgn * Math.Cos(fi)); BasePt.Y = (float)(BasePt.Y - abs_val * Sgn * Math.Sin(fi)); }
                        else { BasePt.X = (float)(BasePt.X + abs_val * Sgn * Math.Cos(fi)); BasePt.Y = (float)(BasePt.Y + abs_val * Sgn * Math.Sin(fi)); }
                    }
                    else
                        BasePt.Y -= abs_val * Sgn;
                }
                else
                {
                    Sgn = SGLines.InlIntegerPart(dlina_vect / abs_val);
                    if (Math.Abs(fi - Math.PI / 2.0) > 0.000001)
                    {
                        if (Math.Tan(fi) >= 0) { BasePt.X = (float)(BasePt.X + abs_val * Sgn * Math.Cos(fi)); BasePt.Y = (float)(BasePt.Y + abs_val * Sgn * Math.Sin(fi)); }
                        else { BasePt.X = (float)(BasePt.X - abs_val * Sgn * Math.Cos(fi)); BasePt.Y = (float)(BasePt.Y - abs_val * Sgn * Math.Sin(fi)); }
                    }
                    else
                        BasePt.Y += abs_val * Sgn;
                }
            }
            else
            {
                // All three points share one Y within 0.000001, so the same shift is made along X
                // from the endpoint with the lower X.
                if (temppoint1.X < Pt2.X)	dlina_vect = (float)Math.Sqrt (CADMath.Sqr (temppoint1.X-BasePt.X)+CADMath.Sqr (temppoint1.Y-BasePt.Y));
                else	dlina_vect=(float)Math.Sqrt (CADMath.Sqr (Pt2.X-BasePt.X)+CADMath.Sqr (Pt2.Y-BasePt.Y));
                if ((BasePt.X > temppoint1.X) || (BasePt.Y > Pt2.Y)){
                    Sgn=SGLines.InlIntegerPart(dlina_vect/abs_val)+1;
                    BasePt.X -= abs_val*Sgn;
                }
                else {
                    Sgn=SGLines.InlIntegerPart(dlina_vect/abs_val);
                    BasePt.X+= abs_val*Sgn;
                }
            }
            // Distances from the shifted base to each end; when Pt2 is nearer, the ends are
            // swapped and dx, dy recomputed, so the walk starts at the end nearest the base.
            dlina_vect = (float)Math.Sqrt (CADMath.Sqr(temppoint1.X - BasePt.X) + CADMath.Sqr(temppoint1.Y - BasePt.Y));
            d = (float)Math.Sqrt(CADMath.Sqr(Pt2.X -  BasePt.X) + CADMath.Sqr(Pt2.Y - BasePt.Y));
            if (dlina_vect > d) 
            {
                dlina_vect = d; 
                help = temppoint1;
                temppoint1 = Pt2;
                Pt2 = help;
                dx = (float)(Pt2.X - temppoint1.X);
                dy = (float)(Pt2.Y - temppoint1.Y);
            }
            // dl is the distance walked from temppoint1 along the segment.
            double dl = 0.0;
            if (abs_val != dlina_vect)
            {
                // Finds the entry i whose cumulative end reaches dlina_vect, the entry the segment
                // starts in; if the period runs out first, the method returns without adding
                // points.
                i = -1;
                ltlen1 = 0;
                do
                {
                    i++;
                    if (i > size - 1)
                        return;
                    ltlen1 += (float)Math.Abs(arr[i]);
                } while (!(ltlen1 >= dlina_vect));

                // The start point is emitted only when the segment begins inside a drawn entry.
                if (arr[i] >= 0)
                    AddPt(temppoint1, dl, wlen, dx, dy, DottedSingPts, ref j, size);

                // dl is the part of entry i lying on the segment; if that covers the whole
                // segment, the end point closes a drawn entry and the walk stops.
                dl = ltlen1 - dlina_vect;

                if (dl >= wlen)
                {
                    dl = wlen;
                    if (arr[i] >= 0)
                        AddPt(temppoint1, dl, wlen, dx, dy, DottedSingPts, ref j, size);
                    return;
                }

                // A boundary point is added only where the sign changes from entry i to the next,
                // wrapping to entry 0 after the last. Consecutive same-sign entries therefore
                // merge into one run, and each run contributes its start and end.
                if ((i == size - 1) || !(arr[i] * arr[i + 1] > 0.0))
                    if ((i != size - 1) || !(arr[i] * arr[0] > 0.0))
                        AddPt(temppoint1, dl, wlen, dx, dy, DottedSingPts, ref j, size);

                // Walks the rest of the first period entry by entry, stopping at the segment end.
                i++;
                while (i <= size - 1)
                {
                    dl += Math.Abs(arr[i]);
                    if (dl >= wlen)
                    {
                        dl = wlen;
                        if (arr[i] >= 0)
                            AddPt(temppoint1, dl, wlen, dx, dy, DottedSingPts, ref j, size);
                        return;
                    }

                    if ((i == size - 1) || !(arr[i] * arr[i + 1] > 0.0))
                        if ((i != size - 1) || !(arr[i] * arr[0] > 0.0))
                            AddPt(temppoint1, dl, wlen, dx, dy, DottedSingPts, ref j, size);
                    i++;
                }
            }
            else
            {
                // The segment start lies exactly one period from the base, a period boundary, so
                // it is drawn only if entry 0 is a dash.
                if (arr[0] >= 0)
                    AddPt(temppoint1, dl, wlen, dx, dy, DottedSingPts, ref j, size);
            }

            // Whole periods follow from entry 0; j restarts here because the AddPt calls above
            // advanced it as a side effect.
            j = 0;
            while (true)
            {
                dl += Math.Abs(arr[j]);
                // The segment end counts as reached within EPS; a drawn entry is then closed with
                // the end point.
                if ((Math.Abs(dl - wlen) < EPS) || (dl > wlen))
                {
                    dl = wlen;
                    if (arr[j] >= 0)
                        AddPt(temppoint1, dl, wlen, dx, dy, DottedSingPts, ref j, size);
                    break;
                }

                if ((j == size - 1) || !(arr[j] * arr[j + 1] > 0.0))
                {
                    if (!((j == size - 1) && (arr[j] * arr[0] > 0.0)))
                    {
                        // AddPt already advanced j through IncrementCycle, so continue skips the
                        // increment below; either way j moves once per entry and wraps at size.
                        AddPt(temppoint1, dl, wlen, dx, dy, DottedSingPts, ref j, size);
                        continue;
                    }
                }
                IncrementCycle(ref j, size);
            }
        }

        /// <summary>
        /// Ends of the hatch line through currPoint with slope tan at heights ey and ldy, solving y
        /// - currPoint.Y = tan * (x - currPoint.X) for x. Called only for diagonal styles, where
        /// tan is neither zero nor infinite.
        /// </summary>
        internal void GetPointOnLine_Y(double ldy, double ey)
        {
            startLine.Y = ey;
            startLine.X = currPoint.X + (ey - currPoint.Y) / tan;
            endLine.Y = ldy;
            endLine.X = currPoint.X + (ldy - currPoint.Y) / tan;
        }

        /// <summary>
        /// Adds vertical lines (direction 0) or horizontal lines (direction 1) spanning the
        /// rectangle on the other axis, stepping by the offset's component on the sweep axis; a
        /// component within 0.000001 of zero yields no lines.
        /// </summary>
        internal void ComputeXFillingL(int direction, DPoint aPt1, DPoint aPt2, DPoint aPt3)
        {
            int num;
            int direction1 = direction ^ 1;
            if (Math.Abs(delta[direction]) > 0.000001)
            {
                absDelta = new DPoint(Math.Abs(delta.X), Math.Abs(delta.Y), 0);
                double num2 = Math.Min(aPt1[direction], aPt2[direction]);
                double num3 = Math.Max(aPt1[direction], aPt2[direction]);
                // num is an even step count reaching past the far edge. With max 10, start 1 and
                // step 2, ceil(9 / 4) = 3, so num = 6 and a vertical sweep starts at 1 + 6 * 2 =
                // 13, then continues at 11, 9 and so on while at or above the near edge. Whole
                // steps keep every line on the pattern's grid.
                num = ((int)Math.Ceiling((num3 - aPt3[direction]) / (absDelta[direction] * 2))) * 2;
                // num4 is -1 when the offset's X and Y have opposite signs and 1 otherwise, so
                // currPoint's other coordinate, used as the base point, follows the offset's own
                // slope.
                double num4 = 1 - (Convert.ToInt32((delta.X * delta.Y) < 0) * 2);

                currPoint[direction] = aPt3[direction] + (num - direction) * absDelta[direction];
                currPoint[direction1] = aPt3[direction1] + (num - direction) * absDelta[direction1] * num4;
                while (currPoint[direction] >= num2)
                {
                    startLine[direction] = currPoint[direction];
                    startLine[direction1] = aPt2[direction1];
                    endLine[direction] = currPoint[direction];
                    endLine[direction1] = aPt1[direction1];
                    AddFillingLineToLines();
                    currPoint[direction] = currPoint[direction] - absDelta[direction];
                    currPoint[direction1] = currPoint[direction1] - (absDelta[direction1] * num4);
                }
            }
        }

        /// <summary>
        /// Sweeps diagonal lines between heights aEy and aLdy. It steps forward from aPt3 by delta
        /// until a line end passes pMinX, then backward from one offset behind aPt3 until a line
        /// end passes pMaxX. direction, +1 or -1 from Compute_bPt, sets which side counts as
        /// passed, and reverse chooses which end is tested.
        /// </summary>
        internal void ComputeFLine(double direction, double aEy, double aLdy, DPoint aPt3)
        {
            while (true)
            {
                GetPointOnLine_Y(aLdy, aEy);
                if (!this.reverse)
                {
                    if (direction * (this.pMinX - this.endLine.X) <= 0) { break; }
                }
                else
                {
                    if (direction * (this.pMinX - this.startLine.X) <= 0)
                        break;
                }

                AddFillingLineToLines();
                currPoint.X = currPoint.X + delta.X;
                currPoint.Y = currPoint.Y + delta.Y;
            }

            // Restarting one offset behind aPt3 keeps the two loops from both adding the line
            // through aPt3.
            currPoint = aPt3;
            currPoint.X = currPoint.X - delta.X;
            currPoint.Y = currPoint.Y - delta.Y;

            while (true)
            {
                GetPointOnLine_Y(aLdy, aEy);
                if (!this.reverse)
                {
                    if (direction * (this.startLine.X - this.pMaxX) <= 0) { return; }
                }
                else
                {
                    if (direction * (this.endLine.X - this.pMaxX) <= 0) { return; }
                }

                AddFillingLineToLines();
                currPoint.X = currPoint.X - delta.X;
                currPoint.Y = currPoint.Y - delta.Y;
            }
        }

        /// <summary>
        /// Prepares a diagonal sweep. It returns +1 when increase is true and -1 otherwise, and
        /// sets the X limits to the rectangle's left and right, swapped with reverse toggled when
        /// increase is true. It also sets currPoint to the start point.
        /// </summary>
        internal int Compute_bPt(bool increase, DPoint aPt)
        {
            int num;
            num = Convert.ToInt32(increase) - Convert.ToInt32(!increase);

            pMaxX = BoundingRect.right;
            pMinX = BoundingRect.left;
            if (increase)
            {
                CADMath.SwapDouble(ref pMaxX, ref pMinX);

                reverse = !reverse; 
            }

            currPoint = aPt;
            return num;
        }

        /// <summary>
        /// Adds a single line at currPoint's coordinate on axis direction, spanning from aPt1 to
        /// aPt2 on axis direction1.
        /// </summary>
        internal void ComputeFLine(int direction, int direction1, DPoint aPt1, DPoint aPt2)
        {
            startLine[direction] = currPoint[direction];
            startLine[direction1] = aPt1[direction1];
            endLine[direction] = currPoint[direction];
            endLine[direction1] = aPt2[direction1];
            AddFillingLineToLines();
        }

        /// <summary>
        /// Creates fill lines for the current hatch style
        /// </summary>
        protected override void ParseLines()
        {
            int k;
            int i;
            int j;
            DPoint dpoint1 = new DPoint();
            DPoint dpoint2 = new DPoint(), dpoint3 = new DPoint(), dpoint4, pt;

            // Previous results are discarded, so each call rebuilds ParsedLines from the current
            // pattern list.
            if (dPointCollection0.Count != 0)
                this.dPointCollection0.Clear();

            // spCollection exists only for this call; AddFillingLineToLines fills it during
            // GenerateHatch and the finally block drops it.
            spCollection = new CADCollection<LineWithBaseP>();

            CADCollection<DPoint> tempPts = new CADCollection<DPoint>();

            CADCollection<LineWithBaseP> FillingLines = new CADCollection<LineWithBaseP>();
            CADCollection<CAD2DPoint> arrPoints = new CADCollection<CAD2DPoint>();
            try
            {
                for (i = 0; i < HatchPatternData0.Count; i++)
                {
                    spCollection.Clear();
                    FillingLines.Clear();

                    // baseP is passed by reference, so the base point GenerateHatch moves near the
                    // rectangle is written back to the pattern entry.
                    GenerateHatch(ref HatchPatternData0[i].baseP, ref HatchPatternData0[i].offset, 
                        CADMath.Radian(HatchPatternData0[i].lineAngle), HatchPatternData0[i].lines);

                    for (int m = 0; m < spCollection.Count; m++)
                    {
                        arrPoints.Clear();
                        // Clipping fills arrPoints with boundary crossings; pairs 0-1, 2-3 and so
                        // on become segments, and an odd last point is ignored. Each piece keeps
                        // its unclipped line's base point so dashes stay in phase across pieces.
                        Sorting.HatchClipper.ClipLine(BoundaryLoops, spCollection[m], arrPoints);
                        for (j = 0; j <= arrPoints.Count - 2; j += 2)
                        {
                            fillingLine = new LineWithBaseP();
                            fillingLine.P1.X = arrPoints[j].X; fillingLine.P1.Y = arrPoints[j].Y;
                            fillingLine.P2.X = arrPoints[j + 1].X; fillingLine.P2.Y = arrPoints[j + 1].Y;
                            fillingLine.BP.X = spCollection[m].BP.X; fillingLine.BP.Y = spCollection[m].BP.Y;
                            FillingLines.Add(fillingLine);
                        }
                    }

                    if (HatchPatternData0[i].isDash)
                    {                        
                        if (FillingLines.Count != 0)
                        {   
                            // Angles between 180 and 360, after reducing by 360, reverse a copy
                            // of the dash list, so the stored pattern keeps its order.
                            int ifl = (int)Math.Floor(HatchPatternData0[i].lineAngle / 360.0F);                            
                            CADCollection<double> dashes = HatchPatternData0[i].lines;
                            // For example, 585 gives ifl = 1 and a remainder of 225, and -90 gives
                            // ifl = -1 and a remainder of 270; both reverse.
                            if (HatchPatternData0[i].lineAngle - (ifl * 360.0F) >= 180.0F)
                            {
                                dashes = (CADCollection<double>)dashes.Clone();
                                dashes.Reverse();
                            }

                            for (j = 0; j < FillingLines.Count; j++)
                            {
                                tempPts.Clear();
                              
                                dpoint1.X = FillingLines[j].P1.X;
                                dpoint1.Y = FillingLines[j].P1.Y;
                                dpoint1.Z = 0;
                                dpoint2.X = FillingLines[j].P2.X;
                                dpoint2.Y = FillingLines[j].P2.Y;
                                dpoint2.Z = 0;
                                dpoint3.X = FillingLines[j].BP.X;
                                dpoint3.Y = FillingLines[j].BP.Y;
                                dpoint3.Z = 0;

                                // With one entry, HatchLine's even size would be 0 and leave no
                                // pattern to walk, so the segment is stored as a solid pair.
                                if (dashes.Count > 1)
                                {
                                    HatchLine(dashes, dpoint1, dpoint2, dpoint3, tempPts);
                                    for (k = 0; k < tempPts.Count; k++)
                                    {
                                        this.dPointCollection0.Add(tempPts[k]);
                                    }
                                }
                                else
                                {
                                    pt = dpoint1;
                                    dPointCollection0.Add(pt);
                                    pt = dpoint2;
                                    dPointCollection0.Add(pt);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Solid patterns store each clipped segment as two new points with Z = 0.
                        for (j = 0; j < FillingLines.Count; j++)
                        {
                            dpoint4 = new DPoint();
                            dpoint4.X = FillingLines[j].P1.X;
                            dpoint4.Y = FillingLines[j].P1.Y;
                            dpoint4.Z = 0;
                            dPointCollection0.Add(dpoint4);
                            dpoint4 = new DPoint();
                            dpoint4.X = FillingLines[j].P2.X;
                            dpoint4.Y = FillingLines[j].P2.Y;
                            dpoint4.Z = 0;
                            dPointCollection0.Add(dpoint4);
                        }
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                // Any exception ends processing of the remaining patterns without being reported,
                // and points already added stay in ParsedLines. The scratch collections are always
                // emptied and released here.
                FillingLines.Clear(); spCollection.Clear(); tempPts.Clear(); arrPoints.Clear();
                FillingLines = null; spCollection = null; tempPts = null; arrPoints = null;
            }

        }
    }
}
