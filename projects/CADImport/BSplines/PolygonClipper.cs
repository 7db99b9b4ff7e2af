using System;
using System.Collections.Generic;
using CADImport;

namespace BSplines
{
    /// <summary>
    /// Clips hatch lines against hatch boundaries with the even-odd rule.
    /// </summary>
    internal static class PolygonClipper
    {
        /// <summary>
        /// Adds to result the points where the segment line.P1-line.P2 enters and leaves the area
        /// bounded by the loops, ordered from P1 to P2, so that each consecutive pair (0-1, 2-3, ...)
        /// is a part of the segment inside the area. Nested loops make holes (even-odd rule).
        /// An end of the segment that lies inside the area is taken as an entry or exit point.
        /// </summary>
        public static void GetIntersectionPoints(CADCollection<CADCollection<CAD2DPoint>> boundaries, LineWithBaseP line,
            CADCollection<CAD2DPoint> result)
        {
            if (boundaries == null || result == null)
                return;
            double x1 = line.P1.X, y1 = line.P1.Y;
            double dx = line.P2.X - x1, dy = line.P2.Y - y1;
            double len2 = dx * dx + dy * dy;
            if (len2 == 0)
                return;
            List<double> ts = new List<double>();
            int windings = 0;
            foreach (CADCollection<CAD2DPoint> loop in boundaries)
            {
                if (loop == null || loop.Count < 2)
                    continue;
                int n = loop.Count;
                for (int i = 0; i < n; i++)
                {
                    CAD2DPoint a = loop[i];
                    CAD2DPoint b = loop[(i + 1) % n];
                    if (a.X == b.X && a.Y == b.Y)
                        continue;
                    // Signed distances (scaled) of the edge ends from the infinite line. The
                    // half-open test (> 0 against <= 0) counts a vertex on the line once.
                    double da = dx * (a.Y - y1) - dy * (a.X - x1);
                    double db = dx * (b.Y - y1) - dy * (b.X - x1);
                    if ((da > 0) == (db > 0))
                        continue;
                    double k = da / (da - db);
                    double px = a.X + (b.X - a.X) * k;
                    double py = a.Y + (b.Y - a.Y) * k;
                    double t = ((px - x1) * dx + (py - y1) * dy) / len2;
                    if (t < 0)
                    {
                        // A crossing before P1 tells whether P1 lies inside.
                        windings++;
                        continue;
                    }
                    if (t > 1)
                        continue;
                    ts.Add(t);
                }
            }
            ts.Sort();
            bool startInside = (windings & 1) == 1;
            if (startInside)
                ts.Insert(0, 0.0);
            if ((ts.Count & 1) == 1)
                ts.Add(1.0);
            for (int i = 0; i < ts.Count; i++)
                result.Add(new CAD2DPoint(x1 + dx * ts[i], y1 + dy * ts[i]));
        }
    }
}
