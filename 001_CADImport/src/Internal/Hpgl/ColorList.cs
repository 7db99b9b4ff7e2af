using System;
using System.Collections;
using System.Drawing;
using CADImport;
using CADImport.HPGL2;
using Internal.Cgm;

namespace Internal.Hpgl
{
  
  /// <summary>
  /// A list that also carries palette and bitmap state for its owning reader.
  /// </summary>
  internal class ColorList: ArrayList, IDisposable
  {
    public byte PaletteFlag;
    private HpglReader owner;
    private DPoint position;
    private int left;
    private int top;
    private int right;
    private int bottom;
    internal int PenCount;
    private HpBmpData bitmapData;
    private ColorTable palette;
    private PaletteNode paletteNodes;
    private Color currentColor;
    internal int SelectedPen;
    internal int PenLimit;
    internal bool IsModified;

    /// <summary>
    /// Initializes a new instance of the <see cref="ColorList"/> class.
    /// </summary>
    /// <param name="aOwner">A owner.</param>
    public ColorList(HpglReader aOwner)
    {
      this.owner = aOwner;
      this.PaletteFlag = 252;
      // bitmapData is a struct field, so these writes change this instance's own copy.
      this.bitmapData.Encode = 1;
      this.bitmapData.BitsNdx = 1;
      this.palette = new ColorTable();
      // Entry 0 is set to white; the other 255 entries stay at the Color default.
      this.palette.PalVersion = 768;
      this.palette.Entries[0] = Color.FromArgb(255, 255, 255);
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    /// <filterpriority>2</filterpriority>
    public void Dispose()
    {
      CADConst. DisposeObject(this.palette);
      CADConst. DisposeObject(this.paletteNodes);
      this.palette = null;
      this.paletteNodes = null;
      // The owned palette objects are disposed first, then the list items are cleared.
      this.Clear();
    }
  }
}
