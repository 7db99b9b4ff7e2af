/*
 * ColorTable holds 256 colors. PaletteNode links nodes through NextNode, and disposing a node
 * disposes its table and then the next node. Disposing the head therefore releases the whole
 * chain, recursing once per node.
 */
using System;
using System.Drawing;
using CADImport;
using CADImport.HPGL2;

namespace Internal.Hpgl
{
  internal class ColorTable: System.IDisposable
  {
    public ushort PalVersion;
    private ushort count;
    public System.Drawing.Color[] Entries;
    public ColorTable()
    {
      this.Entries = new System.Drawing.Color[256];
    }

    public void Dispose()
    {
      Entries = null;
    }
  }
  
  internal class PaletteNode: System.IDisposable
  {
		public PaletteNode NextNode;
		private HpBmpData bitmapData = new HpBmpData();
		private ColorTable colorTable;
    
    public void Dispose()
    {
      CADConst.DisposeObject(this.colorTable);
      CADConst.DisposeObject(this.NextNode);
      this.colorTable = null;
      this.NextNode = null;
    }
  }
}
