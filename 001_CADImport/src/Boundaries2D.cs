/*
 * Turns 2D hatch boundary edges into point sequences. Polylines become straight runs, with each
 * bulged segment replaced by an arc made of chords. Cubic B-splines are sampled from their control
 * points and knots. Each curve keeps its defining data plus a cache of interpolated points:
 * BuildPoints fills the cache and ClearCachedPoints empties it. Count, GetPointAt and the spline's
 * start and end points read that cache, so BuildPoints has to run before them. CADCollection<T> is
 * a List<T> that serializes itself as a count plus numbered items and deep-clones element by
 * element, and CAD2DBoundaryList is such a collection of curves that also carries flag bits for
 * the boundary.
 */
using System;

namespace CADImport
{
    #region CAD2DPolylineBoundary

    /// <summary>
    /// Polyline edge. VertexList holds the defining vertices, and BulgeValues holds an optional
    /// bulge per vertex for the segment that starts at that vertex. flags packs Closed in bit 0 and
    /// HasBulge in bit 1, and interpolatedPoints caches what BuildPoints produces.
    /// </summary>
    [Serializable()]
    public class CAD2DPolyline : CAD2DCurve
    {
        // bulges
        internal CADCollection<float> BulgeValues;
        // interpolated points
        private CADCollection<CAD2DPoint> interpolatedPoints;
        // polyline flags
        private byte flags;
        // vertexes
        internal CADCollection<CAD2DPoint> VertexList;

        public override void Dispose()
        {
            // The collections are disposed first and then nulled. Members such as BuildPoints and
            // AddVertex dereference VertexList, so Dispose ends the object's use.
            CADConst.DisposeObject(BulgeValues);
            CADConst.DisposeObject(interpolatedPoints);
            CADConst.DisposeObject(VertexList);
            BulgeValues = null;
            interpolatedPoints = null;
            VertexList = null;
            base.Dispose();
        }

        public CADCollection<CAD2DPoint> Vertexes {
            get { return VertexList; }
            set { VertexList = value; }
        }

        public CADCollection<float> Bulges {
            get { return BulgeValues; }
            set { BulgeValues = value; }
        }

        /// <summary>
        /// Exposes the point cache, which is null until BuildPoints first runs.
        /// </summary>
        public CADCollection<CAD2DPoint> Points {
            get { return interpolatedPoints; }
            set { interpolatedPoints = value; }
        }

        public CAD2DPolyline() : base()
        {
            // Only the vertex list exists up front. AddBulge allocates the bulge list when it is
            // first needed, and BuildPoints creates the point cache.
            VertexList = new CADCollection<CAD2DPoint>();
            BulgeValues = null;
            interpolatedPoints = null;
        }

        // get bulge
        internal float GetBulge(int a)
        {
            // A missing bulge list, or an index past its end, reads as 0 (a straight segment), so
            // vertices added without bulges need no padding entries.
            if (BulgeValues != null && a < BulgeValues.Count) {
                return (float)BulgeValues[a];
            }
            return 0.0f;
        }
        // set bulge
        internal void SetBulge(int a, float e)
        {
            // Only existing entries are overwritten. An index beyond the list does nothing, and
            // AddBulge is what grows the list.
            if (BulgeValues != null && a < BulgeValues.Count) {
                BulgeValues[a] = e;
            }
        }


        public bool Closed {
            // Bit 0 of flags. The setter masks with 0xFE so bit 1 (HasBulge) survives; for
            // example, flags 2 with Closed set to true becomes 3.
            get { return ((flags & 1) != 0); }
            set { flags = (byte)((flags & 0xFE) | Convert.ToByte(value)); }
        }

        // count of points in contour
        // virtual
        internal override int Count {
            // Counts the cache built by BuildPoints, not VertexList, so arc interior points are
            // included.
            get { return interpolatedPoints.Count; }
        }

        // get end point of curve
        public override CAD2DPoint EndPoint {
            get {
                // Last is 0 on an empty list, so the Count test is what guards the index, and an
                // empty polyline yields a default point.
                int a = VertexList.Last;
                if (VertexList.Count > 0) {
                    return VertexList[a];
                }
                return (new CAD2DPoint());
            }
            set {
                base.EndPoint = value;
            }
        }

        // virtual
        internal override byte EdgeType {
            get { return 0; }
        }

        internal bool HasBulge {
            get { return ((flags & 2) != 0); }
            // Bit 1 of flags. The value is shifted left once, and the mask 0xFD keeps Closed
            // intact.
            set { flags = (byte)((flags & 0xFD) | (Convert.ToByte(value) << 1)); }
        }

        // get point with index i
        // virtual
        internal override CAD2DPoint GetPointAt(int a)
        {
            // get point at curve by point index
            if (a < interpolatedPoints.Count) {
                // Indexes the interpolated cache. Indices at or past its end return a default
                // point.
                return (interpolatedPoints[a]);
            }
            return (new CAD2DPoint());
        }

        // get start point of curve
        public override CAD2DPoint StartPoint {
            get {
                // Start and end come from the vertex list, so they are available before
                // BuildPoints, unlike Count and GetPointAt.
                if (VertexList.Count > 0) {
                    return VertexList[0];
                }
                return (new CAD2DPoint());
            }
            set {
                base.StartPoint = value;
            }
        }
        // virtual
        internal override void CopyFrom(CAD2DCurve a)
        {
            // The cast requires a to be a CAD2DPolyline. Vertices and bulges are cloned rather
            // than shared, and the point cache is copied by Clone instead.
            CAD2DPolyline p = (CAD2DPolyline)a;
            flags = p.flags;
            // clone vertexes
            if (p.Vertexes != null) {
                VertexList = (CADCollection<CAD2DPoint>)p.Vertexes.Clone();
            }
            // clone bulges
            if (p.BulgeValues != null) {
                BulgeValues = (CADCollection<float>)p.Bulges.Clone();
            }
        }

        // restore data for rendering process
        // virtual
        internal override void ClearCachedPoints()
        {
            if (interpolatedPoints != null) {
                interpolatedPoints.Clear();
            }
        }

        private double GetAngle(double a, double e, double i, double j)
        {
            // Atan2 yields values in (-π, π]. Adding 2π to negatives maps the result into [0, 2π);
            // for example, a point straight below the center gives 3π/2.
            double l = Math.Atan2(j - e, i - a);
            if (l < 0.0f) {
                l += 6.283185307179586;
            }
            return l;
        }

        /* Replaces every bulged segment by an inscribed arc of 47 chords. */
        // virtual
        internal override void BuildPoints()
        {
            // pco is the number of interior points per arc. The sweep is divided by pco+1 steps,
            // which gives the 47 chords.
            int pco = 46;
            double x0, y0;
            double sa, ea;
            double l, m, n, p;
            double r;
            float bulgeVal;
            CAD2DPoint point, point1, point2;
            int l1, i;

            // The cache is cleared and replaced, so repeated calls rebuild from the current
            // vertices and bulges.
            ClearCachedPoints();
            interpolatedPoints = new CADCollection<CAD2DPoint>();

            l1 = VertexList.Count - 1;
            for (i = 0; i <= l1; i++)
            {
                point = VertexList[i];
                bulgeVal = GetBulge(i);
                if (bulgeVal != 0f)
                {
                    // The last vertex's bulge describes the segment back to vertex 0.
                    if (i < l1) {
                        point1 = (CAD2DPoint)VertexList[i + 1];
                    }
                    else {
                        point1 = (CAD2DPoint)VertexList[0];
                    }
                    // (x0,y0) starts as the chord midpoint, and (m,n) is the half-chord from that
                    // midpoint to the start. (l,r) is the arc midpoint, offset perpendicular by
                    // bulge times half-chord. The factor (1-b²)/(2b) then moves (x0,y0) to the
                    // circle center, and the radius is the distance from the center to (l,r).
                    x0 = (point.X + point1.X) * 0.5;
                    y0 = (point.Y + point1.Y) * 0.5;
                    p = bulgeVal;
                    m = point.X - x0;
                    n = point.Y - y0;
                    l = x0 - p * n;
                    r = y0 + p * m;
                    // Example: from (0,0) to (2,0) with bulge 1, the arc midpoint is (1,-1). This
                    // factor is 0, so the center stays at (1,0), and the radius computed next is
                    // 1.
                    p = (1f - p * p) * 0.5 / p;
                    x0 += p * n;
                    y0 -= p * m;
                    m = l - x0;
                    n = r - y0;
                    p = Math.Sqrt(m * m + n * n);
                    // Polar angles of both vertices about the center; in the example these are π
                    // and 0.
                    sa = GetAngle(x0, y0, point.X, point.Y);
                    ea = GetAngle(x0, y0, point1.X, point1.Y);
                    // A positive bulge sweeps counterclockwise, so the start angle must be below
                    // the end angle. A negative bulge sweeps clockwise and needs the end below the
                    // start. In the example sa becomes -π.
                    if (bulgeVal > 0.0f && sa > ea) {
                        sa -= 6.283185307179586;
                    }
                    if (bulgeVal < 0.0f && sa < ea) {
                        ea -= 6.283185307179586;
                    }
                    point2 = point;
                    interpolatedPoints.Add(point2);
                    // ea is reused as the negative per-step increment, and subtracting it moves sa
                    // toward the end angle. In the example the step is -π/47, so the interior
                    // points lie at -π+kπ/47 for k=1..46, all on the side of (1,-1).
                    ea = (sa - ea) / (double)(pco + 1);
                    for (int j = 0; j < pco; j++)
                    {
                        sa -= ea;
                        l = Math.Sin(sa);
                        m = Math.Cos(sa);
                        point2 = new CAD2DPoint();
                        point2.X = x0 + p * m;
                        point2.Y = y0 + p * l;
                        interpolatedPoints.Add(point2);
                    }
                    // The arc ends at the next vertex's exact coordinates rather than at a
                    // computed point, so rounding leaves no gap at the joint.
                    interpolatedPoints.Add(point1);
                }
                else {
                    interpolatedPoints.Add(point);
                }
            }

        }

        // virtual
        internal override void ResetPoints()
        {
            // Geometry and cache are cleared, but flags are kept, so Closed and HasBulge survive a
            // reset.
            if (BulgeValues != null) {
                BulgeValues.Clear();
            }
            if (VertexList != null) {
                VertexList.Clear();
            }
            ClearCachedPoints();
            base.ResetPoints();
        }

        // add bulge
        internal void AddBulge(float a)
        {
            // Pads with zeros so the new value lands at the index of the last vertex. Example:
            // with three vertices and no bulges yet, zeros go to indices 0 and 1 and the value to
            // index 2. AddBulge therefore belongs after the AddVertex of its vertex; if the list
            // already has Count-1 or more entries, the value is just appended.
            if (BulgeValues == null) {
                BulgeValues = new CADCollection<float>(VertexList.Count);
            }
            for (int i = BulgeValues.Count, e = VertexList.Count - 1; i < e; i++)
            {
                BulgeValues.Add((float) 0.0);
            }
            BulgeValues.Add(a);
        }

        // add vertex to contour
        public void AddVertex(CAD2DPoint point)
        {
            VertexList.Add(point);
        }

        internal CAD2DPoint LastVertex {
            get {
                // Same empty-list guard as EndPoint; the setter does nothing on an empty list.
                int a = VertexList.Last;
                if (VertexList.Count > 0) {
                    return VertexList[a];
                }
                return (new CAD2DPoint());
            }
            set {
                int a = VertexList.Last;
                if (VertexList.Count > 0) {
                    VertexList[a] = value;
                }
            }
        }

        // virtual
        public override object Clone()
        {
            // CopyFrom brings vertices, bulges and flags, and the cache is cloned here so a built
            // copy can be read without rebuilding.
            CAD2DPolyline a = new CAD2DPolyline();
            a.CopyFrom(this);
            if (interpolatedPoints != null) {
               a.interpolatedPoints = (CADCollection<CAD2DPoint>)interpolatedPoints.Clone();
            }
            return a;
        }

    }
    #endregion CAD2DPolylineBoundary

    #region CAD2DSplineBoundary

    /// <summary>
    /// Cubic B-spline edge. ControlPoints and Knots define it, and CurvePoints caches the samples
    /// from BuildPoints, which StartPoint, EndPoint, Count and GetPointAt all read.
    /// </summary>
    [Serializable()]
    public class CAD2DSpline : CAD2DCurve
    {
        // control points
        internal CADCollection<CAD2DPoint> ControlPoints;
        // knots
        internal CADCollection<double> Knots;
        // interpolated points
        internal CADCollection<CAD2DPoint> CurvePoints;

        public override void Dispose()
        {
            CADConst.DisposeObject(ControlPoints);
            CADConst.DisposeObject(Knots);
            CADConst.DisposeObject(CurvePoints);
            ControlPoints = null;
            Knots = null;
            CurvePoints = null;
            base.Dispose();
        }

        public CAD2DSpline() : base()
        {
            // CurvePoints stays null until BuildPoints runs.
            ControlPoints = new CADCollection<CAD2DPoint>();
            Knots = new CADCollection<double>();
            CurvePoints = null;
        }

        // count of points in contour
        // virtual
        internal override int Count {
            get { return CurvePoints.Count; }
        }

        // restore type to default type
        // virtual
        internal override void ResetPoints()
        {
            Knots.Clear();
            ControlPoints.Clear();
            ClearCachedPoints();
            base.ResetPoints();
        }

        // virtual
        internal override byte EdgeType {
            get { return 4; }
        }

        // get end point of curve
        public override CAD2DPoint EndPoint {
            // When knots exist, BuildPoints makes this the last control point.
            get { return CurvePoints[Count - 1]; }
            set {
                base.EndPoint = value;
            }
        }

        // get knot value by an index
        internal double GetKnot(int a)
        {
            // Indices at or past the end of the knot list read as 0.0.
            if (a < Knots.Count) {
                return Convert.ToDouble(Knots[a]);
            }
            return 0.0;
        }
        // get point with index i
        // virtual
        internal override CAD2DPoint GetPointAt(int a)
        {
            // Only emptiness is tested here, not the index range.
            if (CurvePoints.Count > 0) {
                return (CurvePoints[a]);
            }
            return (new CAD2DPoint());
        }

        // start point of the curve
        public override CAD2DPoint StartPoint {
            get {
                // When knots exist, BuildPoints puts the first control point here. The setter
                // ignores assignments.
                return (CurvePoints[0]);
            }
            set { }
        }

        // virtual
        internal override void CopyFrom(CAD2DCurve a)
        {
            // Control points and knots are cloned, and Clone copies the sampled points separately.
            CAD2DSpline src = (CAD2DSpline)a;
            if (src.ControlPoints != null) {
                ControlPoints = (CADCollection<CAD2DPoint>)src.ControlPoints.Clone();
            }
            if (src.Knots != null) {
                Knots = (CADCollection<double>)src.Knots.Clone();
            }
        }

        // virtual
        internal override void ClearCachedPoints()
        {
            if (CurvePoints == null) {
                return;
            }
            CurvePoints.Clear();
        }

        // get B coefficient
        private double BasisFunction(int a, int e, double i)
        {
            // Cox–de Boor recursion with degree a, basis index e and parameter i. Degree 0 is 1 on
            // the half-open span [Knots[e], Knots[e+1]) and 0 elsewhere, so a parameter equal to
            // the last knot gets no weight.
            if (a == 0)
            {
                return (Convert.ToInt32(Knots[e] <= i && i < Knots[e+1]));
            }
            double j;
            double l = Knots[e+a]-Knots[e];
            j = (i - Knots[e]) * BasisFunction((a - 1),e, i);
            // A zero-length span from repeated knots would divide by zero, so its term is taken as
            // 0. For example, with knots 0,0,0,0,1 the low-degree spans at e=0 have l=0.
            if (l == 0.0f)
            {
                j = 0.0;
            }
            else
            {
                j = j/l;
            }
            double m;
            // The right term mirrors the left with the falling ramp (Knots[e+a+1]-t). At degree 3
            // and index e it reads up to Knots[e+4].
            double n = Knots[e+a+1] - Knots[e+1];
            m = (Knots[e+a+1] - i) * BasisFunction((a - 1),e+1, i);
            if (n == 0.0f)
            {
                m = 0.0;
            }
            else
            {
                m = m/n;
            }
            return (j + m);
        }

        // point of the curve from 4 control points

        private CAD2DPoint EvaluatePoint(int a, double e)
        {
            double i;
            CAD2DPoint j, l;
            l = new CAD2DPoint();
            // For a cubic only the four basis functions a-3..a are nonzero on span a, so summing
            // those control points gives the point at parameter e. This needs a >= 3 and knots up
            // to index a+4.
            for (int m = a - 3; m <= a; m++)
            {
                i = BasisFunction(3, m, e);
                j = (CAD2DPoint)ControlPoints[m];
                l.X = l.X + j.X * i;
                l.Y = l.Y + j.Y * i;
            }
            return l;
        }

        // make interpolated points
        // virtual 
        internal override void BuildPoints()
        {
            ClearCachedPoints();
            CurvePoints = new CADCollection<CAD2DPoint>();

            int a = ControlPoints.Count;
            CAD2DPoint p;
            // Without knots, the control points themselves are taken as the curve.
            if (Knots.Count == 0)
            {
                for (int i = 0; i < ControlPoints.Count; i++)
                {
                    p = p = (CAD2DPoint)ControlPoints[i];
                    CurvePoints.Add(p);
                }
            }
            else
            {
                // Sampling step as a fraction of each knot span. 1/24 gives about 24 samples per
                // span, and 0.01 gives about 100 when control points 3 and 4 coincide.
                double e = 0.041666666666666664;
                if (a > 4 && ControlPoints[3].X == ControlPoints[4].X && ControlPoints[3].Y == ControlPoints[4].Y)
                {
                    e = 0.01;
                }

                // Pads with copies of the last knot until there are at least control count + 4
                // knots, which the last span's basis needs. Example: 5 control points and 7 knots
                // gain two copies to reach 9.
                while (Knots.Count - a < 4)
                {
                    AddKnot(Knots[Knots.Last]);
                }

                // The first and last control points are added explicitly because the sampling
                // loops stop short of each span's upper knot.
                p = (CAD2DPoint)ControlPoints[0];
                CurvePoints.Add(p);
                double e1,j;
                // Span i runs from Knots[i] to Knots[i+1] for i = 3..a-1. A zero-length span adds
                // nothing, since j starts at its end. Example: 4 control points with knots
                // 0,0,0,0,1,1,1,1 sample only i=3, over [0,1) in steps of 1/24.
                for (int i = 3; i < a; i++)
                {
                    j = Convert.ToDouble(Knots[i]);
                    e1 = e * (Math.Abs(Knots[i + 1] - Knots[i]));

                    while (j < Knots[i + 1])
                    {
                        p = EvaluatePoint(i, j);
                        CurvePoints.Add(p);
                        j = j + e1;


                    }
                }

                p = (CAD2DPoint)ControlPoints[a - 1];
                CurvePoints.Add(p);
 
            }
        }

        public void AddControl(CAD2DPoint point)
        {
            ControlPoints.Add(point);
        }

        public void AddKnot(double val)
        {
            Knots.Add(val);
        }

        internal CAD2DPoint LastVertex {
            get {
                // The spline's last vertex is its last control point, with the same empty-list
                // guard as the polyline.
                int a = ControlPoints.Last;
                if (ControlPoints.Count > 0) {
                    return ControlPoints[a];
                }
                return (new CAD2DPoint());
            }
            set {
                int a = ControlPoints.Last;
                if (ControlPoints.Count > 0) {
                    ControlPoints[a] = value;
                }
            }
        }

        // virtual
        public override object Clone()
        {
            CAD2DSpline a = new CAD2DSpline();
            a.CopyFrom(this);
            if (CurvePoints != null) {
                a.CurvePoints = (CADCollection<CAD2DPoint>)CurvePoints.Clone();
            }
            return a;
        }
    }
    #endregion CAD2DSplineBoundary


    /// <summary>
    /// generic typed collection with concret class CADCollection<CAD2DPoint>
    /// has been created to support serialization
    /// </summary>
    [Serializable()]
    public class CADCollection<T> : System.Collections.Generic.List<T>, ICloneable, System.Runtime.Serialization.ISerializable, IDisposable
    {
        /// <summary>
        /// Copies the first count elements into a new array; a count larger than the list makes
        /// CopyTo throw.
        /// </summary>
        public T[] ToArray(int count)
        {
            T[] result = new T[count];
            this.CopyTo(0, result, 0, count);
            return result;
        }
        public CADCollection() : base()
        {
        }
        /// <summary>
        /// Deserialization counterpart of GetObjectData. It reads "Count", then "Item0", "Item1"
        /// and so on in order, so names and count must match what was written.
        /// </summary>
        protected CADCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            int count = info.GetInt32("Count");
            for (int i = 0; i < count; i++)
            {
                this.Add((T)info.GetValue(String.Format("Item{0}", i), typeof(T)));
            }

        }

        public CADCollection(int count)
            : base(count)
        {
        }
        public CADCollection(System.Collections.Generic.IEnumerable<T> arr)
            : base(arr)
        {

        }

        /// <summary>
        /// Deep copy. Value-type elements are copied as values, and reference-type elements must
        /// implement ICloneable and are cloned one by one. The test is on T, so even an empty
        /// collection of a non-cloneable reference type throws. Nested CADCollections clone
        /// recursively, since the class is itself ICloneable.
        /// </summary>
        public virtual object Clone()
        {
            CADCollection<T> res = new CADCollection<T>(this.Count);
            Type tp = typeof(T);
            if (tp.IsValueType)
            {
                for (int i = 0; i < Count; i++)
                    res.Add(this[i]);

            }
            else if (tp.GetInterface("ICloneable") != null)
            {
                for (int i = 0; i < Count; i++)
                {
                    res.Add((T)((ICloneable)this[i]).Clone());
                }
            }
            else
            {
                throw new Exception("This type does not implements ICloneable interface");
            }
            return res;
        }
        public int Last {
            get {
                // Returns 0 both for an empty list and for a one-element list, so callers test
                // Count before indexing with it.
                if (this.Count == 0)
                    return 0;
                return this.Count - 1;
            }
        }
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // Stores the count and each element under "Item{i}" with declared type T, the layout
            // the protected constructor reads back.
            info.AddValue("Count", this.Count);
            for (int i = 0; i < Count; i++)
            {
                info.AddValue(String.Format("Item{0}", i), this[i], typeof(T));
            }

        }

        #region IDisposable Members

        public void Dispose()
        {
            if (typeof(T) is IDisposable)
            {
                for (int i = 0; i < Count; i++)
                {
                    CADConst.DisposeObject((IDisposable)this[i]);
                }
            }
            // Clear empties the list, so no elements remain after Dispose.
            Clear();
        }

        #endregion
    }


    /// <summary>
    /// List of boundary curves
    /// </summary>
    [Serializable()]
    public class CAD2DBoundaryList : CADCollection<CAD2DCurve>, IDisposable, System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Raw flag word. IsTextBox tests bit 3 (8) and IsNotUse tests bit 7 (128);
        /// MakeBorderPolylines skips lists marked IsNotUse.
        /// </summary>
        public int BoundaryType {
            get { return BoundaryFlags; }
            set { BoundaryFlags = value; }
        }

        public bool IsTextBox {
            get { return !((BoundaryFlags & 8) == 0); }
        }

        public bool IsNotUse {
            get { return !((BoundaryFlags & 128) == 0); }
        }

        /// <summary>
        /// The default 2 sets only bit 1, so a new list is neither a text box nor marked unused.
        /// </summary>
        internal int BoundaryFlags = 2;

        public CAD2DBoundaryList() : base()
        { }

        public CAD2DBoundaryList(int capacity)
            : base(capacity)
        { }

        protected CAD2DBoundaryList(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            // The base constructor has already read the items. This scans all entries for the
            // flags value, which stays 2 if absent.
            foreach (System.Runtime.Serialization.SerializationEntry entry in info)
            {
                if (entry.Name == "BoundaryFlags")
                    BoundaryFlags = Convert.ToInt32(entry.Value);
            }
        }

        void System.Runtime.Serialization.ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Added after the items, so one SerializationInfo carries both.
            info.AddValue("BoundaryFlags", BoundaryFlags);
        }

        public override object Clone()
        {
            // Each curve is cloned through its own Clone and the flags are copied, so the copy
            // shares no curve with the original.
            CAD2DBoundaryList result = new CAD2DBoundaryList(this.Count);

            for (int i = 0; i < this.Count; i++)
                result.Add((CAD2DCurve)this[i].Clone());
            result.BoundaryType = this.BoundaryType;
            return result;
        }
    }
}
