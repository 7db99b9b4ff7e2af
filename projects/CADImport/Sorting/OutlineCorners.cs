using System;

namespace CADImport.Sorting
{
  /// <summary>
  /// One side line of a wide polyline segment: StartPoint is its point at the segment start, EndPoint its
  /// point at the segment end. A class, so a method can fill the instance it is given.
  /// </summary>
  [Serializable]
  internal class OutlineCorners
  {
    public CADImport.DPoint StartPoint;
    public CADImport.DPoint EndPoint;
  }
}
