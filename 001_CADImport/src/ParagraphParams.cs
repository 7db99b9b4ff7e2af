using System;

namespace CADImport
{
  /// <summary>
  /// Represents paragraph parameters.
  /// </summary>
  [Serializable]
  internal struct ParagraphParams : IDisposable
  {
    public bool   isFirstLine;
    public bool   isFirstText;
    public double FirstLineIndent;
    public double LeftIndent;
    public int    Alignment;
    public float[] tabs;
    public int    tabsCount;

    /// <summary>
    /// Allocates a fixed 16 slots; tabsCount is not set or limited here.
    /// </summary>
    public void InitTabs()
    {
      this.tabs = new float[16];
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
      // This struct is a value type, so Dispose clears tabs only on the copy it is called on.
      this.tabs = null;
    }
  }
}
