using System;
using BSplines;

namespace CADImport
{
	/// <summary> A spline edge of a hatch boundary </summary>
	[Serializable()]
	public class CAD2DSpline : CAD2DCurve
	{
		/// <summary>
		/// Control points in the order they are added; without knots, Tessellate copies them
		/// unchanged as the outline.
		/// </summary>
		internal CADCollection<CAD2DPoint> controlPoints;
		internal CADCollection<double> knots;
		/// <summary>
		/// Stays null until Tessellate runs, so Count, StartPoint and EndPoint must not be read
		/// before tessellating.
		/// </summary>
		internal CADCollection<CAD2DPoint> curvePoints;
		private int degree;
		private bool rational;
		private CADCollection<float> weights;

		/// <summary>
		/// Destroy unmanaged resources
		/// </summary>
		public override void Dispose()
		{
			CADConst.DisposeObject(controlPoints);
			CADConst.DisposeObject(knots);
			CADConst.DisposeObject(weights);
			CADConst.DisposeObject(curvePoints);
			// Weights is disposed but not nulled, so a later AddWeight appends to the old list
			// instead of starting a new one.
			controlPoints = null;
			knots = null;
			curvePoints = null;
			base.Dispose();
		}
		/// <summary> Gets or sets the degree of the spline. </summary>
		public int Degree { get { return degree; } set { degree = value; } }
		/// <summary> Gets or sets whether the spline is rational. </summary>
		public bool Rational { get { return rational; } set { rational = value; } }

		/// <summary> Constructor </summary>
		public CAD2DSpline()
		{
			controlPoints = new CADCollection<CAD2DPoint>();
			knots = new CADCollection<double>();
			curvePoints = null;
			rational = false;
			// A new spline defaults to cubic and non-rational until the loader sets Degree and
			// Rational.
			degree = 3;
		}
		/// <summary> Gets the number of calculated curve points </summary>
		internal override int Count { get { return curvePoints.Count; } }
		/// <summary> Clears the control points, the knots and the calculated points </summary>
		internal override void Reset()
		{
			knots.Clear();
			controlPoints.Clear();
			if (weights != null) weights.Clear();
			ClearPoints();
			base.Reset();
		}
		/// <summary> Gets the edge type code of a spline </summary>
		internal override byte EdgeType { get { return 4; } }
		/// <summary> Gets the last calculated point of the spline </summary>
		public override CAD2DPoint EndPoint
		{
			// Count - 1 is -1 on an empty point list, so this getter throws unless tessellation
			// produced at least one point.
			get { return curvePoints[Count - 1]; }
			set { base.EndPoint = value; }
		}
		/// <summary> Gets the knot with the given index or 0 if there is none </summary>
		internal double GetKnot(int index)
		{
			// Only the upper bound is checked; a negative index still throws.
			if (index < knots.Count) return Convert.ToDouble(knots[index]);
			return 0.0;
		}
		/// <summary> Gets the calculated point with the given index </summary>
		internal override CAD2DPoint GetPoint(int index)
		{
			// Returns the default point only when no points exist; an index out of range on a
			// non-empty list still throws.
			if (curvePoints.Count > 0) return curvePoints[index];
			return default(CAD2DPoint);
		}
		/// <summary> Gets the first calculated point of the spline </summary>
		public override CAD2DPoint StartPoint
		{
			get { return curvePoints[0]; }
			// The setter ignores the value because the start point always comes from the
			// calculated points.
			set { }
		}
		/// <summary> Copies the spline data of another curve </summary>
		internal override void CopyFrom(CAD2DCurve source)
		{
			// The cast throws InvalidCastException if the source is not a spline, so callers must
			// pair same-type curves.
			CAD2DSpline spline = (CAD2DSpline)source;
			rational = spline.rational;
			degree = spline.degree;
			// When the source collection is null the current one is kept, so the copy can keep
			// data of its own.
			if (spline.controlPoints != null) controlPoints = (CADCollection<CAD2DPoint>)spline.controlPoints.Clone();
			if (spline.knots != null) knots = (CADCollection<double>)spline.knots.Clone();
			if (spline.weights != null) weights = (CADCollection<float>)spline.weights.Clone();
		}
		/// <summary> Clears the calculated points </summary>
		internal override void ClearPoints()
		{
			if (curvePoints == null) return;
			curvePoints.Clear();
		}
		/// <summary> Calculates the points of the spline </summary>
		internal override void Tessellate()
		{
			// Clears the old list before it is replaced, so any caller that kept a reference to it
			// sees it emptied.
			ClearPoints();
			curvePoints = new CADCollection<CAD2DPoint>();
			if (knots.Count != 0) {
				SplineEvaluator<CADCollection<CAD2DPoint>> evaluator = new SplineEvaluator<CADCollection<CAD2DPoint>>(curvePoints,
					new SplineEvaluator<CADCollection<CAD2DPoint>>.PointCallback(CADConst.AddPoint));
				// Degrees the evaluator supports go through the NURBS path; weights are passed
				// only for rational splines.
				if (evaluator.IsSupportedDegree(Degree)) {
					evaluator.SampleNurbsCurve(controlPoints, knots, rational ? weights : null, Degree);
					return;
				}
				// Other degrees are sampled as a B-spline with 24 steps per unit parameter.
				double step = 1.0 / 24.0;
				// A repeated fourth and fifth control point selects a finer step of 0.01, giving
				// 100 samples per unit.
				if (controlPoints.Count > 4 && controlPoints[3].X == controlPoints[4].X && controlPoints[3].Y == controlPoints[4].Y)
					step = 0.01;
				evaluator.SampleBSpline(controlPoints, knots, step);
				return;
			}
			// Without knots the control points are used as they are
			for (int i = 0; i < controlPoints.Count; i++) curvePoints.Add(controlPoints[i]);
		}
		/// <summary> Adds a control point </summary>
		public void AddControl(CAD2DPoint point)
		{
			controlPoints.Add(point);
		}
		/// <summary> Adds a knot value </summary>
		public void AddKnot(double val)
		{
			knots.Add(val);
		}
		/// <summary> Gets or sets the last control point </summary>
		internal CAD2DPoint LastVertex
		{
			get {
				// Last is 0 on an empty list, so the Count check below stops a read or write at
				// index 0.
				int last = controlPoints.Last;
				if (controlPoints.Count > 0) return controlPoints[last];
				return default(CAD2DPoint);
			}
			set {
				int last = controlPoints.Last;
				if (controlPoints.Count > 0) controlPoints[last] = value;
			}
		}
		/// <summary> Returns a deep copy of this object. </summary>
		public override object Clone()
		{
			CAD2DSpline spline = new CAD2DSpline();
			spline.CopyFrom(this);
			// CopyFrom skips calculated points, so they are cloned here to keep an already
			// tessellated copy usable without Tessellate.
			if (curvePoints != null) spline.curvePoints = (CADCollection<CAD2DPoint>)curvePoints.Clone();
			return spline;
		}
		/// <summary> Adds a weight of a control point </summary>
		internal void AddWeight(float weight)
		{
			// Weights are created on first use and are only read when Rational is true.
			if (weights == null) weights = new CADCollection<float>();
			weights.Add(weight);
		}
	}
}
