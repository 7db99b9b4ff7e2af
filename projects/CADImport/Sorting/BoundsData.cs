/*
 * Plain data holder: minimum and maximum corners, width and height.
 */
using System;

namespace CADImport.Sorting
{
  [Serializable]
  internal class BoundsData
  {
    public CADImport.DPoint     MinCorner;
    public CADImport.DPoint     MaxCorner;
    public double    Width;
    public double    Height;
  }
}
