/*
 * Reads a SPLINE or a LEADER into lists of control points, fit points, knots and weights. Apply
 * then moves these into a CADSpline or, for a leader, into the CADLeader's path. TypeName must be
 * set before the first pair, because ReadCode and CreateEntity both test it. For a LEADER, groups
 * 40 and 41 are not knots and weights and go to the base slots. Groups 10/20/30 and 11/21/31 are
 * kept here, so they never fill Points[0] or Points[1].
 */
using CADImport;



namespace App.Dxf
{
    internal class SplineState : ScaledState
    {
        // Fields
        private int knotIndex;
        private float knotTolerance;
        private int controlIndex;
        private double controlTolerance;
        private int fitIndex;
        private float fitTolerance;
        private double weight;
        private int weightIndex;
        /// <summary>
        /// Set from group 340, which therefore never reaches Extra.
        /// </summary>
        private ulong firstHandle;
        private ulong secondHandle;
        private ulong thirdHandle;

        // Constructors
        public SplineState()
        {
            // knotIndex and weightIndex start at -1, while controlIndex and fitIndex stay at 0.
            weight = 0;
            this.weightIndex = -1;
            this.knotIndex = -1;
        }

        private System.Collections.Generic.List<DPoint> controls = new System.Collections.Generic.List<DPoint>();
        private System.Collections.Generic.List<DPoint> fits = new System.Collections.Generic.List<DPoint>();
        private System.Collections.Generic.List<double> knots = new System.Collections.Generic.List<double>();
        private System.Collections.Generic.List<double> weights = new System.Collections.Generic.List<double>();

        /// <summary>
        /// A SPLINE (also the spline part of a HELIX): flags 70, degree 71, knots 40, weights 41,
        /// control points 10/20/30, fit points 11/21/31, tolerances 42 to 44. A LEADER: its
        /// vertices 10/20/30, arrowhead flag 71, path type 72 (1 = spline), dimension style 3,
        /// annotation handle 340.
        /// </summary>
        internal override void ReadCode(DxfReader r)
        {
            switch (r.Code)
            {
                // Each 10 opens a point with Y and Z at 0, and controlIndex marks it so the
                // following 20 and 30 fill that same point.
                case 10:
                    controls.Add(new DPoint(r.DoubleValue, 0, 0));
                    controlIndex = controls.Count - 1;
                    return;
                // A 20 or 30 before any 10 breaks out to base and sets Points[0].Y or Points[0].Z.
                case 20:
                    if (controls.Count > 0) { DPoint p = controls[controlIndex]; p.Y = r.DoubleValue; controls[controlIndex] = p; return; }
                    break;
                case 30:
                    if (controls.Count > 0) { DPoint p = controls[controlIndex]; p.Z = r.DoubleValue; controls[controlIndex] = p; return; }
                    break;
                case 11:
                    fits.Add(new DPoint(r.DoubleValue, 0, 0));
                    fitIndex = fits.Count - 1;
                    return;
                case 21:
                    if (fits.Count > 0) { DPoint p = fits[fitIndex]; p.Y = r.DoubleValue; fits[fitIndex] = p; return; }
                    break;
                case 31:
                    if (fits.Count > 0) { DPoint p = fits[fitIndex]; p.Z = r.DoubleValue; fits[fitIndex] = p; return; }
                    break;
                // For a LEADER, a 40 breaks out to base and lands in Doubles[0].
                case 40:
                    if (TypeName != "LEADER")
                    {
                        knots.Add(r.DoubleValue);
                        knotIndex = knots.Count - 1;
                        return;
                    }
                    break;
                // Likewise a leader's 41 goes to Doubles[1], which ScaledState starts at 1.
                case 41:
                    if (TypeName != "LEADER")
                    {
                        weight = r.DoubleValue;
                        weights.Add(weight);
                        weightIndex = weights.Count - 1;
                        return;
                    }
                    break;
                // The tolerances break rather than return, so 42, 43 and 44 also land in
                // Doubles[2] to Doubles[4].
                case 42:
                    knotTolerance = r.FloatValue;
                    break;
                case 43:
                    controlTolerance = r.DoubleValue;
                    break;
                case 44:
                    fitTolerance = r.FloatValue;
                    break;
                case 340:
                    firstHandle = DxfReader.ToHandle(r.StrValue);
                    return;
            }
            base.ReadCode(r);
        }

        internal override CADEntity CreateEntity()
        {
            if (TypeName == "LEADER")
                return new CADLeader();
            return new CADSpline();
        }

        internal override void Apply(DxfReader r)
        {
            CADSpline spline = Entity as CADSpline;
            if (spline == null)
                return;
            CADLeader leader = spline as CADLeader;
            // The leader branch returns before the spline fields, so a leader gets no knots,
            // weights or flags.
            if (leader != null)
            {
                // A leader's vertices are its path; a spline path is drawn through them.
                leader.Arrowhead = Ints[11] != 0;
                // Path type 72 equal to 1 sets IsSpline, which also copies each vertex into Fit
                // below.
                leader.IsSpline = Ints[12] == 1;
                for (int i = 0; i < controls.Count; i++)
                {
                    leader.Controls.Add(controls[i]);
                    if (leader.IsSpline)
                        leader.Fit.Add(controls[i]);
                }
                // Degree is 3 for a spline path and 1 for a straight one.
                leader.Degree = (byte)(leader.IsSpline ? 3 : 1);
                // A blank group 3 uses the default dimension style, and the arrow size is set only
                // when a style is found.
                CADDimensionStyle style = r.Converter.DimensionStyleByName(Strings[3] == null || Strings[3] == string.Empty ? CADConst.clDimensionDefStyleName : Strings[3]);
                if (style != null)
                    leader.ArrowSize = (float)style.ArrowSize;
                return;
            }
            spline.Flags = (byte)(Ints[10] & 0xFF);
            // No group 71 leaves Ints[11] at 0, which gives degree 3.
            spline.Degree = (byte)(Ints[11] == 0 ? 3 : Ints[11]);
            for (int i = 0; i < knots.Count; i++)
                spline.Knots.Add((float)knots[i]);
            for (int i = 0; i < weights.Count; i++)
                spline.Weights.Add((float)weights[i]);
            for (int i = 0; i < controls.Count; i++)
                spline.Controls.Add(controls[i]);
            for (int i = 0; i < fits.Count; i++)
                spline.Fit.Add(fits[i]);
        }
    }
}
