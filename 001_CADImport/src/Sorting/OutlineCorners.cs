using System;

namespace CADImport.Sorting
{
  /// <summary>
  /// One side line of a wide polyline segment: acv is its point at the segment start, acw its
  /// point at the segment end. A class, so a method can fill the instance it is given.
  /// </summary>
  [Serializable]
  internal class OutlineCorners
  {
    public CADImport.DPoint acv;
    public CADImport.DPoint acw;
  }
}
