/*
 * Turns control points and knot vectors into sampled points, passing each point with the list
 * given to the constructor to the PointCallback. SampleNurbsCurve walks every knot span and splits
 * each non-empty span into NumberSplinePart steps. It evaluates a weighted point at each step
 * through Nurb, which picks the span with fix and gets basis values from Nurb_d and B.
 * SampleBSpline emits the first control point, then cubic points from dP and NurbsCoeff at a step
 * of val times each span length, then the last control point.
 */
using System;
using System.Windows.Forms;
using CADImport;

namespace BSplines
{
	/// <summary>
	/// Samples B-spline and NURBS curves and passes each point to a callback.
	/// </summary>
	internal class SplineEvaluator<T>  where T: class
	{
		/// <summary>
		/// Receives the list passed to the constructor and one sampled point; it is called once for
		/// each emitted point.
		/// </summary>
		public delegate void PointCallback(T List, DPoint p);
		PointCallback prc;
		T lst;
		int spn;
		int cpn;
 
		/// <summary>
		/// New instance of class
		/// </summary>
		/// <param name="list"></param>
		/// <param name="proc"></param>
		public SplineEvaluator(T list, PointCallback proc)
		{
			// By default each knot span is split into 24 steps for NURBS sampling; cpn is only
			// read back through NumberCirclePart here.
			spn = 24;
			cpn = 47;
			lst = list;
			prc = proc;
		}
		
		public int NumberSplinePart
		{
			get
			{
				return spn;
			}
			set
			{
				spn = value;
			}
		}
		
		public int NumberCirclePart
		{
			get
			{
				return cpn;
			}
			set
			{
				cpn = value;
			}
		}
		
		public bool IsSupportedDegree(int ord)
		{
			// True for 1 through 8 except 3; the non-short-circuit & evaluates all three tests.
			return ord > 0 & ord < 9 & ord != 3;
		}
		
		public void SampleNurbsCurve(CADCollection<DPoint> pts, CADCollection<double> knt, CADCollection<float> wgh, int sum)
		{
			SampleNurbsCurve(pts.GetArrayPoints(), knt, wgh, sum);
		}
		
		public void SampleNurbsCurve(CADCollection<CAD2DPoint> pts, CADCollection<double> knt, CADCollection<float> wgh, int sum)
		{
			SampleNurbsCurve(pts.GetArrayPoints(), knt, wgh, sum);
		}
		
		public void SampleNurbsCurve(IArrayPoints pts, CADCollection<double> knt, CADCollection<float> wgh, int sum)
		{
			double s1;
			DPoint dp;
			// Index of the last span [knt[j1], knt[j1+1]]; with fewer than two knots the loop does
			// not run and nothing is emitted.
			var left = (knt.Count - 2);
			var j1 = 0;
			while (j1 <= left) {
				// Step width for this span; for example, knots 0 and 1 with 24 parts give 1/24.
				s1 = (knt[j1 + 1] - knt[j1]) / NumberSplinePart;
				// Repeated knots give zero-length spans, which are skipped so they produce no
				// points.
				if (s1 != 0) {
					var k1 = 0;
					// The bound is inclusive, so each span emits NumberSplinePart+1 points and a
					// shared span end is emitted twice.
					while (k1 <= NumberSplinePart) {
						dp = DPoint.Empty;
						Nurb(pts, knt, wgh, sum, knt[j1] + k1 * s1, ref dp);
						prc(lst, dp);
						k1++;
					}
				}
				j1++;
			}
	  
		}
		
		/// <summary>
		/// Searches down from the last span for the highest index of at least 1 whose non-empty
		/// span contains val; returns 0 when none matches.
		/// </summary>
		int fix(CADCollection<double> knt, double val)
		{
			int i1;
			i1 = knt.Count - 2;
			while (i1 >= 1) {
				if (knt[i1] < knt[i1 + 1] & knt[i1] <= val & val <= knt[i1 + 1])
					return i1;
				i1--;
			}
			return 0;
		}
		
		void Nurb(IArrayPoints pts, CADCollection<double> knt, CADCollection<float> wgh, int sum, double val, ref DPoint pt)
		{
			var j = fix(knt, val);
			// Raises the span index so that j - sum, the first control point used, is never
			// negative.
			if (j < sum)
				j = sum;
			var dp = new DPoint[sum + 1];
			int i1,
			 n1;
			for (i1 = 0; i1 <= sum; i1++) {
				n1 = j - sum + i1;
				// Stops filling when the control net runs out; the remaining dp entries keep their
				// default value.
				if (n1 >= pts.PointsCount())
					break;
				dp[i1] = pts.GetPoint(n1);
				if (wgh != null)
					if (wgh.Count > 0) {
						for (int i2 = 0; i2 <= 2; i2++) {
							// Multiplies x, y and z by the point's weight to get homogeneous form;
							// the division by tod below takes it back out.
							dp[i1][i2] *= wgh[n1];
						}
					}
			}
			var brt = new double[sum + 1];
			// brt receives the sum+1 basis values for span j at val.
			Nurb_d(knt, sum, j, val, ref brt);
			for (i1 = 0; i1 <= 2; i1 ++) {
				pt[i1] = brt[0] * dp[0][i1];
			}
			int m1,
			 n2;
			for (m1 = 1; m1 <= sum ; m1++) {
				for (n2 = 0; n2 <= 2; n2++) {
					pt[n2] += brt[m1] * dp[m1][n2];
				}
			}
			// tod is the basis-weighted sum of the weights; weights past the end of wgh count as
			// zero.
			if (wgh != null) {
				var m2 = j - sum;
				double tod = 0;
				for (n2 = 0; n2 <= sum ; n2++) {
					double g1;
					g1 = 0;
					if (m2 < wgh.Count) {
						g1 = wgh[m2];
					}
					tod += brt[n2] * g1;
					m2++;
				}
				// When the sum is near zero the division is skipped and the point stays
				// unnormalised.
				if (Math.Abs(tod) >= 0.000000001) {
					for (int s = 0; s <= 2; s++) {
						pt[s] = pt[s] / tod;
					}
				}
			}
		}
		
		/// <summary>
		/// One term of the triangular basis recurrence: the previous row's P[c_j-1, m] times (val
		/// minus a knot) over a knot difference, with v giving the sign; the term is 0 when those
		/// knots coincide.
		/// </summary>
		double B(int ord, double val, int i, int m, int c_j, int v, double[,] P, double[] t)
		{
			if (t[ord - c_j + m] - t[ord + m] != 0) {
				return P[c_j - 1, m] * v * (val - t[ord - i + m]) / (t[ord - c_j + m] - t[ord + m]);
			} else {
				return 0;
			}
		}
		
		/// <summary>
		/// Builds row ord of the triangle P from P[0,0]=1, one row per pass, then copies that row
		/// into lst. The local knots t are the 2*ord knots starting at index towhat-ord+1, padded
		/// with 0 past the collection. P and t are sized for ord up to 8.
		/// </summary>
		void Nurb_d(CADCollection<double> knt, int ord, int towhat, double val, ref double[] lst)
		{
			int num = towhat - ord + 1;
			double[,] P = new double[9, 9];
			double[] t = new double[18];
			for (var i = 0; i <= 2 * ord - 1 ; i++) {
				if (num < knt.Count) {
					t[i] = knt[num];
				} else {
					t[i] = 0;
				}
				num++;
			}
			P[0, 0] = 1;
			var i1 = 1;
			while (i1 <= ord ) {
				P[i1, 0] = B(ord, val, 0, 0, i1, 1, P, t);
				int j;
				num = 1;
				for (j = 1; j <= i1-1; j++) {
					P[i1, num] = B(ord, val, i1, j - 1, i1, -1, P, t) + B(ord, val, 0, num, i1, 1, P, t);
					num++;
				}
				P[i1, i1] = B(ord, val, i1, i1 - 1, i1, -1, P, t);
				i1++;
			}
			for (i1 = 0; i1 <= ord ; i1++) {
				lst[i1] = P[ord, i1];
			}
		}
		
		public void SampleBSpline(CADCollection<DPoint> pts, CADCollection<double> knt, double val)
		{
			SampleBSpline(pts.GetArrayPoints(), knt, val);
		}
		
		public void SampleBSpline(CADCollection<CAD2DPoint> pts, CADCollection<double> knt, double val)
		{
			SampleBSpline(pts.GetArrayPoints(), knt, val);
		}
		
		public void SampleBSpline(IArrayPoints pts, CADCollection<double> knt, double val)
		{
			int pcn;
			double et, t1;
			pcn = pts.PointsCount();
			// Repeats the last knot until there are at least four more knots than control points;
			// this changes the caller's collection.
			while (knt.Count - pcn < 4) {
				knt.Add(knt[knt.Last]);
			}
			prc(lst, pts.GetPoint(0));
			// Cubic evaluation starts at span 3, the first span with four control points i-3..i
			// behind it.
			var i = 3;
			while (i < pcn) {
				et = (float)knt[i];
				// val is a fraction of the span length; for example, span 2 to 3 with val 0.25
				// emits points at 2, 2.25, 2.5 and 2.75.
				t1 = val * Math.Abs(knt[i + 1] - knt[i]);
				while (et < knt[i + 1]) {
					prc(lst, dP(pts, knt, i, et));
					et += t1;
				}
				i++;
			}
			prc(lst, pts.GetPoint(pcn - 1));
		}
		/// <summary>
		/// Cox–de Boor recursion: degree 0 is 1 on [knt[i], knt[i+1]) and 0 elsewhere, and each
		/// higher degree blends two lower-degree values; a zero knot difference makes its term 0.
		/// Knots are rounded to float before use.
		/// </summary>
		double NurbsCoeff(CADCollection<double> knt, int ord, int i, double val)
		{
			double t1, t2;
			double t3, t4, v;
			if (ord == 0) {
				if ((float)knt[i] <= val & val < (float)knt[i + 1])
					v = 1;
				else v = 0;
			}
			else {
				t2 = (float)knt[i + ord] - (float)knt[i];
				t1 = (val - (float)knt[i]) * NurbsCoeff(knt, ord - 1, i, val);
				if (t2 == 0)
					t1 = 0;
		        else
					t1 = t1 / t2;
				t4 = (float)knt[i + ord + 1] - (float)knt[i + 1];
				t3 = ((float)knt[i + ord + 1] - val) * NurbsCoeff(knt, ord - 1, i + 1, val);
				if (t4 == 0)
					t3 = 0;
                else
					t3 = t3 / t4;
				v = t1 + t3;
			}
			return v;
		}
		/// <summary>
		/// Sums the four control points i-3..i, each weighted by its cubic basis value at u.
		/// </summary>
		DPoint dP(IArrayPoints cpt, CADCollection<double> knt, int i, double u)
		{
			DPoint p;
			p = DPoint.Empty;
			for (int j = i - 3; j <= i ; j++) {
				double z;
				z = NurbsCoeff(knt, 3, j, u);
				p.X += cpt.GetPoint(j).X * z;
				p.Y += cpt.GetPoint(j).Y * z;
				p.Z += cpt.GetPoint(j).Z * z;
			}
			return p;
		}
	}
}
