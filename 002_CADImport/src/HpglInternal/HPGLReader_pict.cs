using System;
using System.Drawing;
using CADImport.HPGL2;
using System.Collections ;
using CADImport.HPGL2.Textes;

namespace HpglInternal
	{
	/// <summary>
	/// Summary description for HPGLReader_pict.
	/// </summary>
	internal class HpglPalette : System.Collections.ArrayList,System.IDisposable
	{
		private HpglReader myHpReader;
		private CADImport.DPoint m_StartPenPos;
		private int m_start;
		private int m_stop;
		private int m_start_row;
		private int m_row;
		internal int Step;
		private CADImport.HPGL2.HpBmpData m_bmpInfo;
		private ColorTable m_PaletteEntry;
		private BitmapNode lays;
		private System.Drawing.Color bitClr;
		internal int TileWidth;
		internal int TileHeight;
		internal bool IsTiled;
		public byte MaxColorIndex;

		public HpglPalette(HpglReader aOwner)
		{
			this.myHpReader = aOwner;
			// Highest colour index accepted by default, 252.
			this.MaxColorIndex = 0xfc;
			// Starting raster settings differ from HpBmpData.Reset, which sets Encode 0 and
			// BitsNdx 8.
			this.m_bmpInfo.Encode = 1;
			this.m_bmpInfo.BitsNdx = 1;
			this.m_PaletteEntry = new ColorTable();
			this.m_PaletteEntry.palVersion = 0x300;
			// Entry 0 starts white; the other 255 entries stay at the default Color value.
			this.m_PaletteEntry.Colors[0] = Color.FromArgb(0xff, 0xff, 0xff);

		}
		/// <summary>
		/// Disposing the chain head disposes every following node through BitmapNode.Dispose.
		/// </summary>
		public void Dispose()
		{
			CADImport.CADConst.DisposeObject(m_PaletteEntry);
			CADImport.CADConst.DisposeObject(lays);
			m_PaletteEntry=null;
			lays=null;
			this.Clear();
		}
	}

	/// <summary>
	/// Linked node holding a bitmap description and its palette.
	/// </summary>
	internal class BitmapNode : System.IDisposable
	{
		public BitmapNode Next;
		private CADImport.HPGL2.HpBmpData bmpInfo;
		private ColorTable palette;

		public void Dispose()
		{
			CADImport.CADConst.DisposeObject(palette);
			// Disposal recurses down the list, so a very long chain deepens the call stack by one
			// frame per node.
			CADImport.CADConst.DisposeObject(Next);
			palette=null;
			Next=null;
		}
		public BitmapNode()
		{
		}
	}

	/// <summary>
	/// Palette of 256 colors.
	/// </summary>
	internal class ColorTable : System.IDisposable
	{
		internal ushort palVersion;
		private ushort palNumEntries;
		public System.Drawing.Color[] Colors;

		public ColorTable()
		{
			Colors = new System.Drawing.Color[256];
		}
		public void Dispose()
		{
			Colors=null;
		}
	}
}
