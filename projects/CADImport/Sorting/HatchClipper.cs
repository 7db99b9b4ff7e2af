using System;

namespace CADImport.Sorting
{
  /// <summary>
  /// Clips a hatch pattern line against the hatch boundary loops. The points come in entry/exit
  /// pairs ordered along the line; the work is done by BSplines.PolygonClipper.
  /// </summary>
  internal static class HatchClipper
  {
    public static void ClipLine(CADCollection<CADCollection<CAD2DPoint>> loops, LineWithBaseP line,
      CADCollection<CAD2DPoint> points)
    {
      BSplines.PolygonClipper.GetIntersectionPoints(loops, line, points);
    }
  }
}
