/*
 * Reads the boundary paths of a hatch one group pair at a time. Each path becomes a
 * CAD2DBoundaryList holding either one CAD2DPolyline or a run of line, arc, ellipse and spline
 * edges. ReadPath returns true when it has consumed the pair and false when the caller must handle
 * it. A caller keeps one instance for all paths, so Loops keeps counting across paths while Edges,
 * edge and path reset at each group 92. Group 92 must come first, because until then every other
 * pair is refused.
 */
using CADImport;



namespace App.Dxf
{
    internal class BoundaryState : EntityState
    {

        /// <summary>
        /// Mode of an edge path between its group 92 and its first edge type pair.
        /// </summary>
        private const int ModeUnset = -1;
        private const int ModeInitial = -2;

        /// <summary>
        /// Starts at ModeInitial (-2), which is distinct from ModeUnset (-1).
        /// </summary>
        internal int Mode = BoundaryState.ModeInitial;
        /// <summary>
        /// Edge type pairs (72) read in the current path; reset to 0 at each group 92.
        /// </summary>
        internal int Edges;
        /// <summary>
        /// Paths started so far; never reset, so a caller can compare it with an expected path
        /// count.
        /// </summary>
        internal int Loops;
        internal int Kind;
        internal bool IsClosedPath;
        /// <summary>
        /// List of the current path; each group 92 replaces it, so a caller must take it right
        /// after that 92.
        /// </summary>
        internal CADImport.CAD2DBoundaryList Boundary;

        // Constructors
        public BoundaryState() { }

        /// <summary>
        /// Edge that coordinate pairs are written into; null before the first 72 of a path and
        /// after an unknown edge type.
        /// </summary>
        private CAD2DCurve edge;
        private CAD2DPolyline path;
        private int splineKnots;

        /// <summary>
        /// Reads one pair of a hatch boundary path; false when the pair is not part of the path.
        /// Group 92 starts a path (Kind: its flags, bit 2 a polyline path), 72 and 73 are the
        /// bulge and closed flags of a polyline path or the type of each edge (1 line, 2 arc,
        /// 3 ellipse, 4 spline) and the counter-clockwise flag of arcs.
        /// </summary>
        internal bool ReadPath(DxfReader r)
        {
            int code = r.Code;
            if (code == 92)
            {
                Kind = r.IntValue;
                Boundary = new CAD2DBoundaryList();
                Boundary.BoundaryType = Kind;
                Loops++;
                Edges = 0;
                edge = null;
                path = null;
                // Example: flags 7 have bit value 2 set, so Mode becomes 0 and a polyline is made.
                // Flags 1 leave Mode at ModeUnset until an edge type arrives.
                Mode = ((Kind & 2) != 0) ? 0 : ModeUnset;
                if (Mode == 0)
                {
                    path = new CAD2DPolyline();
                    Boundary.Add(path);
                }
                return true;
            }
            // Before the first 92 nothing belongs to a path, so every pair goes back to the
            // caller.
            if (Boundary == null)
                return false;
            if (path != null)
            {
                switch (code)
                {
                    case 72: return true;
                    case 73: IsClosedPath = r.IntValue != 0; path.Closed = IsClosedPath; return true;
                    case 93: return true;
                    // Each 10 opens a vertex with Y 0 and bulge 0, and the following 20 and 42
                    // fill in that newest vertex, so the pairs must arrive in that order; a 20
                    // with no vertex yet is consumed and ignored.
                    case 10: path.Vertexes.Add(new CAD2DPoint(r.DoubleValue, 0)); path.Bulges.Add(0); return true;
                    case 20:
                        if (path.Vertexes.Count > 0) { CAD2DPoint p = path.Vertexes[path.Vertexes.Count - 1]; p.Y = r.DoubleValue; path.Vertexes[path.Vertexes.Count - 1] = p; }
                        return true;
                    case 42:
                        if (path.Bulges.Count > 0) path.Bulges[path.Bulges.Count - 1] = r.FloatValue;
                        return true;
                }
                // Any other code is refused, so the caller sees it.
                return false;
            }
            switch (code)
            {
                case 93:
                    return true;
                case 72:
                    // Mode ends up holding the type of the newest edge.
                    Mode = r.IntValue;
                    Edges++;
                    switch (Mode)
                    {
                        case 1: edge = new CAD2DLine(); break;
                        case 2: edge = new CAD2DArc(); break;
                        case 3: edge = new CAD2DEllipse(); break;
                        case 4: edge = new CAD2DSpline(); splineKnots = 0; break;
                        // An unknown type leaves edge null, so its coordinate pairs are refused
                        // below until the next 72.
                        default: edge = null; break;
                    }
                    if (edge != null)
                        Boundary.Add(edge);
                    return true;
            }
            if (edge == null)
                return false;
            // Every code is read as a double here, even those the branches below read as integers.
            double v = r.DoubleValue;
            if (edge is CAD2DLine)
            {
                CAD2DLine line = (CAD2DLine)edge;
                switch (code)
                {
                    case 10: line.StartPoint = new CAD2DPoint(v, line.StartPoint.Y); return true;
                    case 20: line.StartPoint = new CAD2DPoint(line.StartPoint.X, v); return true;
                    case 11: line.EndPoint = new CAD2DPoint(v, line.EndPoint.Y); return true;
                    case 21: line.EndPoint = new CAD2DPoint(line.EndPoint.X, v); return true;
                }
                return false;
            }
            // Tested before the arc branch, so a CAD2DEllipse edge always takes the ellipse codes,
            // including its 11/21 major axis point, even if it is also a CAD2DArc.
            if (edge is CAD2DEllipse)
            {
                CAD2DEllipse ell = (CAD2DEllipse)edge;
                switch (code)
                {
                    case 10: ell.CenterPoint = new CAD2DPoint(v, ell.CenterPoint.Y); return true;
                    case 20: ell.CenterPoint = new CAD2DPoint(ell.CenterPoint.X, v); return true;
                    case 11: ell.MajorPoint = new CAD2DPoint(v, ell.MajorPoint.Y); return true;
                    case 21: ell.MajorPoint = new CAD2DPoint(ell.MajorPoint.X, v); return true;
                    case 40: ell.Radius = v; return true;
                    case 50: ell.StartParam = v; return true;
                    case 51: ell.EndParam = v; return true;
                    case 73: ell.CounterClockWise = r.IntValue != 0; return true;
                }
                return false;
            }
            if (edge is CAD2DArc)
            {
                CAD2DArc arc = (CAD2DArc)edge;
                switch (code)
                {
                    case 10: arc.CenterPoint = new CAD2DPoint(v, arc.CenterPoint.Y); return true;
                    case 20: arc.CenterPoint = new CAD2DPoint(arc.CenterPoint.X, v); return true;
                    case 40: arc.Radius = v; return true;
                    case 50: arc.StartParam = v; return true;
                    case 51: arc.EndParam = v; return true;
                    case 73: arc.CounterClockWise = r.IntValue != 0; return true;
                }
                return false;
            }
            if (edge is CAD2DSpline)
            {
                CAD2DSpline spl = (CAD2DSpline)edge;
                switch (code)
                {
                    case 94: spl.Degree = r.IntValue; return true;
                    case 73: spl.Rational = r.IntValue != 0; return true;
                    case 74: case 95: case 96: case 97: return true;
                    // Knots are appended in file order, and splineKnots counts those of this edge.
                    case 40: spl.knots.Add(v); splineKnots++; return true;
                    case 10: spl.controlPoints.Add(new CAD2DPoint(v, 0)); return true;
                    case 20:
                        if (spl.controlPoints.Count > 0) { CAD2DPoint p = spl.controlPoints[spl.controlPoints.Count - 1]; p.Y = v; spl.controlPoints[spl.controlPoints.Count - 1] = p; }
                        return true;
                    // Weights, fit points and end tangents are consumed but not kept.
                    case 42: case 11: case 21: case 12: case 22: case 13: case 23:
                        return true;
                }
                return false;
            }
            // An edge of any other type claims no pairs.
            return false;
        }
    }
}
