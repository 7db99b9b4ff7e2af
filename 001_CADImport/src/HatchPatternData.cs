using System;

namespace CADImport
{
  /// <summary>
  /// Represents a HatchPatternData instance.
  /// </summary>
  [Serializable]
  public class HatchPatternData : ICloneable, IDisposable
  {
    /// <summary>
    /// Line angle.
    /// </summary>
    public float        lineAngle;

    /// <summary>
    /// Pattern basepoint.
    /// </summary>
    public DPoint       baseP;

    /// <summary>
    /// Pattern offset point.
    /// </summary>
    public DPoint       offset;

    /// <summary>
    /// Dash count.
    /// </summary>
    public int          dashNum;

    /// <summary>
    /// A list of points/dashes in the pattern.
    /// </summary>
    public CADCollection<double> lines;

    /// <summary>
    /// Determines whether the pattern is composed of dashes.
    /// </summary>
    public bool         isDash;

    /// <summary>
    /// Initializes an instance.
    /// </summary>
    public HatchPatternData()
    {
      this.lineAngle = 0;
      this.dashNum = 0;
      // lines starts null; Clone and Dispose allow for that case.
      this.lines = null;
      this.isDash = false;
    }
    
    /// <summary>
    /// Creates a copy of the current instance.
    /// </summary>
    /// <returns></returns>
    public object Clone()
    {
      HatchPatternData a = new HatchPatternData();

      // baseP and offset are copied as values, and lines is cloned, so the copy does not share the
      // dash list.
      a.baseP     = this.baseP;
      a.dashNum   = this.dashNum;
      a.isDash    = this.isDash;
      a.lineAngle = this.lineAngle;
      if (this.lines != null)
        a.lines   = (CADCollection<double>)this.lines.Clone();
      a.offset    = this.offset;

      return a;
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
      // After Dispose, lines is null, and a later Clone gives a copy with no dash list.
      CADConst.DisposeObject(this.lines);
      this.lines = null;
    }
  }
}
