/*
 * Orders shape definitions by shape number and holds one shape's data: its numbers, name, key, two
 * vertex lists and placement values. The comparer and the class stand apart. A shape is copied
 * field by field, or its lists are released and its fields cleared.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using CADImport;
using System.Collections.Generic;

namespace BSplines
{
  [Serializable]
    internal class ShapeNumberComparer : IComparer<ShapeDefinition>
    {
        /// <summary>
        /// Null sorts after any definition, and two nulls are equal; otherwise the smaller
        /// ShapeNumber comes first, so numbers 5 and 3 give 1 and numbers 3 and 3 give 0.
        /// </summary>
        public int Compare(ShapeDefinition x, ShapeDefinition y)
        {
            if (x == null && y == null) return 0;
            if (x == null && y != null) return 1;
            if (x != null && y == null) return -1;
            if (x.ShapeNumber > y.ShapeNumber)
                return 1;
            else
            if (x.ShapeNumber == y.ShapeNumber)
                return 0;
            return -1;
        }
    }
  [Serializable]
    internal class ShapeDefinition : ICloneable, IDisposable
  {
    public ushort ShapeNumber;
    public ushort ShapeMode;
    public string ShapeName;
    public uint ShapeKey;
    public string Description;
    public CADCollection<SHXVertex> Vertices;
    public CADCollection<SHXVertex> AltVertices;
    public double OffsetX;
    public double OffsetY;
    public double ScaleX;
    public double ScaleY;
    public double Advance;
    public double Top;
    public double Bottom;
    public int Index;

    public object Clone()
    {
      ShapeDefinition a = new ShapeDefinition();
      a.ShapeNumber = this.ShapeNumber;
      a.ShapeMode = this.ShapeMode;
      a.ShapeName = this.ShapeName;
      a.ShapeKey = this.ShapeKey;
      a.Description = this.Description;
      // Each present vertex list gets a new collection built from an array of its entries.
      // SHXVertex is a struct, so the array holds vertex values rather than links to this shape's
      // list. A null list stays null in the clone.
      if (this.Vertices != null)
        a.Vertices = new CADCollection<SHXVertex>(this.Vertices.ToArray());
      if (this.AltVertices != null)
        a.AltVertices = new CADCollection<SHXVertex>(this.AltVertices.ToArray());
      a.OffsetX = this.OffsetX;
      a.OffsetY = this.OffsetY;
      a.ScaleX = this.ScaleX;
      a.ScaleY = this.ScaleY;
      a.Advance = this.Advance;
      a.Top = this.Top;
      a.Bottom = this.Bottom;
      a.Index = this.Index;
      return (object) a;
    }

    public void Dispose()
    {
      this.ShapeName = (string) null;
      this.Description = (string) null;
      CADConst.DisposeObject((IDisposable) this.Vertices);
      CADConst.DisposeObject((IDisposable) this.AltVertices);
      this.Vertices = (CADCollection<SHXVertex>) null;
      this.AltVertices = (CADCollection<SHXVertex>) null;
    }
  }
}
