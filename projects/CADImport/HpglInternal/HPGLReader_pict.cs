using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Runtime.InteropServices;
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

		#region Raster pictures (PCL / HP RTL)
		/// <summary>
		/// Raster compression method (ESC*b#M): 0 none, 1 run-length, 2 TIFF PackBits, 3 delta row;
		/// other methods are read as uncompressed data.
		/// </summary>
		internal int Compression;
		/// <summary>Source raster width and height in pixels (ESC*r#S, ESC*r#T); 0 when not set.</summary>
		internal int SourceWidth;
		internal int SourceHeight;
		/// <summary>Largest picture taken, in pixels; rows past it are dropped.</summary>
		private const long MaxPixels = 64L * 1024 * 1024;
		private bool rasterActive;
		private int rasterDpi;
		private long pixelCount;
		private int rowWidth;
		private List<byte[]> planes = new List<byte[]>();
		private List<byte[]> seeds = new List<byte[]>();
		private double[] components = new double[3];

		/// <summary>
		/// Starts a raster picture whose top left corner is <paramref name="topLeft"/> (plotter
		/// units), at <paramref name="dpi"/> pixels an inch. A picture already started goes on.
		/// </summary>
		internal void StartRaster(CADImport.DPoint topLeft, int dpi)
		{
			if (this.rasterActive)
				return;
			this.rasterActive = true;
			this.m_StartPenPos = topLeft;
			this.rasterDpi = dpi > 0 ? dpi : 300;
			this.m_row = 0;
			this.pixelCount = 0;
			this.rowWidth = 0;
			this.planes.Clear();
			this.seeds.Clear();
			this.Clear();
		}

		/// <summary>
		/// ESC*b#V: one plane of the current row.
		/// </summary>
		internal void TransferPlane(byte[] data, CADImport.DPoint cursor, int dpi)
		{
			StartRaster(cursor, dpi);
			this.planes.Add(Decompress(data, this.planes.Count));
		}

		/// <summary>
		/// ESC*b#W: the last plane of the current row; the row is complete.
		/// </summary>
		internal void TransferRow(byte[] data, CADImport.DPoint cursor, int dpi)
		{
			TransferPlane(data, cursor, dpi);
			AddRow(ToPixels(this.planes));
			this.planes.Clear();
		}

		/// <summary>
		/// ESC*b#Y: rows left blank; the seed rows of delta row compression go back to zero.
		/// </summary>
		internal void SkipRows(int count, CADImport.DPoint cursor, int dpi)
		{
			StartRaster(cursor, dpi);
			for (int i = 0; i < count; i++)
				if (!AddRow(new int[0]))
					break;
			this.seeds.Clear();
		}

		/// <summary>
		/// Adds a row unless the picture is full (source height reached or MaxPixels).
		/// </summary>
		private bool AddRow(int[] row)
		{
			if (this.SourceHeight > 0 && this.m_row >= this.SourceHeight)
				return false;
			long width = Math.Max(1, Math.Max(Math.Max(row.Length, this.rowWidth), this.SourceWidth));
			if (this.pixelCount + width > MaxPixels)
				return false;
			this.Add(row);
			this.m_row++;
			this.pixelCount += width;
			if (row.Length > this.rowWidth)
				this.rowWidth = row.Length;
			return true;
		}

		/// <summary>
		/// Ends the picture and puts it in the drawing through the reader.
		/// </summary>
		internal void EndRaster()
		{
			if (!this.rasterActive)
				return;
			this.rasterActive = false;
			this.planes.Clear();
			this.seeds.Clear();
			int width = this.SourceWidth > 0 ? this.SourceWidth : this.rowWidth;
			int height = this.Count;
			if (width > 0 && height > 0 && (long)width * height <= MaxPixels)
			{
				int background = OpaqueArgb(this.m_PaletteEntry.Colors[0]);
				Bitmap picture = new Bitmap(width, height, PixelFormat.Format32bppArgb);
				BitmapData bits = picture.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
				try
				{
					int[] line = new int[width];
					for (int y = 0; y < height; y++)
					{
						int[] row = (int[])this[y];
						for (int x = 0; x < width; x++)
							line[x] = x < row.Length ? row[x] : background;
						Marshal.Copy(line, 0, new IntPtr(bits.Scan0.ToInt64() + (long)y * bits.Stride), width);
					}
				}
				finally
				{
					picture.UnlockBits(bits);
				}
				this.myHpReader.AddRasterImage(picture, this.m_StartPenPos, 1016.0 / this.rasterDpi);
			}
			this.Clear();
			this.m_row = 0;
		}

		private static int OpaqueArgb(Color color)
		{
			return color.ToArgb() | unchecked((int)0xFF000000);
		}

		/// <summary>
		/// Unpacks one plane of a row with the current compression method.
		/// </summary>
		private byte[] Decompress(byte[] data, int plane)
		{
			List<byte> row = new List<byte>();
			int i = 0;
			switch (this.Compression)
			{
				case 1:
					// Pairs of (repeat count - 1, byte).
					for (i = 0; i + 1 < data.Length; i += 2)
						for (int k = 0; k <= data[i]; k++)
							row.Add(data[i + 1]);
					break;
				case 2:
					// TIFF PackBits: n >= 0 copies n + 1 bytes, n < 0 repeats the next byte 1 - n
					// times, -128 does nothing.
					while (i < data.Length)
					{
						int n = (sbyte)data[i++];
						if (n >= 0)
						{
							for (int k = 0; k <= n && i < data.Length; k++)
								row.Add(data[i++]);
						}
						else if (n != -128 && i < data.Length)
						{
							byte value = data[i++];
							for (int k = 0; k < 1 - n; k++)
								row.Add(value);
						}
					}
					break;
				case 3:
					// Delta row: the previous row of the plane with replaced bytes. Each command
					// byte holds the count - 1 (3 high bits) and the offset (5 low bits; 31 goes on
					// in the bytes after it while they are 255).
					if (plane < this.seeds.Count && this.seeds[plane] != null)
						row.AddRange(this.seeds[plane]);
					int position = 0;
					while (i < data.Length)
					{
						int command = data[i++];
						int count = (command >> 5) + 1;
						int offset = command & 0x1F;
						if (offset == 31)
						{
							int more = 255;
							while (more == 255 && i < data.Length)
							{
								more = data[i++];
								offset += more;
							}
						}
						position += offset;
						for (int k = 0; k < count && i < data.Length; k++, position++)
						{
							while (row.Count <= position)
								row.Add(0);
							row[position] = data[i++];
						}
					}
					break;
				default:
					row.AddRange(data);
					break;
			}
			byte[] result = row.ToArray();
			while (this.seeds.Count <= plane)
				this.seeds.Add(null);
			this.seeds[plane] = result;
			return result;
		}

		/// <summary>
		/// The colours of a row from its planes, by the pixel encoding of the image data
		/// configuration: 0 indexed by plane, 1 indexed by pixel, 2 direct by plane, 3 direct by
		/// pixel (8 bits a component).
		/// </summary>
		private int[] ToPixels(List<byte[]> rowPlanes)
		{
			int bits = Math.Max(1, (int)this.m_bmpInfo.BitsNdx);
			byte[] first = rowPlanes.Count > 0 ? rowPlanes[0] : new byte[0];
			int[] pixels;
			switch (this.m_bmpInfo.Encode)
			{
				case 3:
				{
					pixels = new int[first.Length / 3];
					for (int x = 0; x < pixels.Length; x++)
						pixels[x] = DirectColor(first[3 * x], first[3 * x + 1], first[3 * x + 2]);
					break;
				}
				case 2:
				{
					int length = 0;
					foreach (byte[] p in rowPlanes)
						length = Math.Max(length, p.Length);
					pixels = new int[length * 8];
					for (int x = 0; x < pixels.Length; x++)
					{
						int r = PlaneBit(rowPlanes, 0, x) ? 255 : 0;
						int g = PlaneBit(rowPlanes, 1, x) ? 255 : 0;
						int b = PlaneBit(rowPlanes, 2, x) ? 255 : 0;
						pixels[x] = DirectColor(r, g, b);
					}
					break;
				}
				case 1:
				{
					if (bits != 1 && bits != 2 && bits != 4 && bits != 8)
						bits = 8;
					pixels = new int[first.Length * 8 / bits];
					int mask = (1 << bits) - 1;
					for (int x = 0; x < pixels.Length; x++)
					{
						int bit = x * bits;
						int index = (first[bit >> 3] >> (8 - bits - (bit & 7))) & mask;
						pixels[x] = PaletteColor(index);
					}
					break;
				}
				default:
				{
					int length = 0;
					foreach (byte[] p in rowPlanes)
						length = Math.Max(length, p.Length);
					pixels = new int[length * 8];
					for (int x = 0; x < pixels.Length; x++)
					{
						int index = 0;
						for (int plane = 0; plane < rowPlanes.Count && plane < 8; plane++)
							if (PlaneBit(rowPlanes, plane, x))
								index |= 1 << plane;
						pixels[x] = PaletteColor(index);
					}
					break;
				}
			}
			if (this.SourceWidth > 0 && pixels.Length > this.SourceWidth)
				Array.Resize(ref pixels, this.SourceWidth);
			return pixels;
		}

		private static bool PlaneBit(List<byte[]> rowPlanes, int plane, int x)
		{
			if (plane >= rowPlanes.Count)
				return false;
			byte[] data = rowPlanes[plane];
			int i = x >> 3;
			return i < data.Length && (data[i] & (0x80 >> (x & 7))) != 0;
		}

		private int PaletteColor(int index)
		{
			return OpaqueArgb(this.m_PaletteEntry.Colors[index & 0xFF]);
		}

		private int DirectColor(int r, int g, int b)
		{
			if (this.m_bmpInfo.ClrSpace == 1)
			{
				// CMY: the components are the inks.
				r = 255 - r;
				g = 255 - g;
				b = 255 - b;
			}
			return OpaqueArgb(Color.FromArgb(r, g, b));
		}

		/// <summary>
		/// ESC*r#U simple colour: 1 black and white, 3 the RGB palette, -3 the CMY palette, all
		/// indexed by plane.
		/// </summary>
		internal void SetSimpleColor(int mode)
		{
			this.m_bmpInfo.Reset();
			this.m_bmpInfo.Encode = 0;
			this.m_bmpInfo.BitsNdx = (byte)(mode == 3 || mode == -3 ? 3 : 1);
			this.m_bmpInfo.ClrSpace = (byte)(mode == -3 ? 1 : 0);
			FillDefaultPalette(mode == 1 || (mode != 3 && mode != -3));
		}

		/// <summary>
		/// ESC*v#W: configure image data (colour space, pixel encoding, bits per index and per
		/// component, and in the long form the white and black references).
		/// </summary>
		internal void ConfigureImageData(byte[] data)
		{
			if (data.Length < 6)
				return;
			this.m_bmpInfo.Reset();
			this.m_bmpInfo.ClrSpace = data[0];
			this.m_bmpInfo.Encode = data[1];
			this.m_bmpInfo.BitsNdx = data[2];
			this.m_bmpInfo.BitsRed = data[3];
			this.m_bmpInfo.BitsGrn = data[4];
			this.m_bmpInfo.BitsBlue = data[5];
			if (data.Length >= 18)
			{
				this.m_bmpInfo.WRed = (ushort)(data[6] << 8 | data[7]);
				this.m_bmpInfo.WhitePointGreen = (ushort)(data[8] << 8 | data[9]);
				this.m_bmpInfo.WhitePointBlue = (ushort)(data[10] << 8 | data[11]);
				this.m_bmpInfo.BRed = (ushort)(data[12] << 8 | data[13]);
				this.m_bmpInfo.BlackPointGreen = (ushort)(data[14] << 8 | data[15]);
				this.m_bmpInfo.BlackPointBlue = (ushort)(data[16] << 8 | data[17]);
			}
			FillDefaultPalette(this.m_bmpInfo.BitsNdx == 1 && this.m_bmpInfo.ClrSpace != 0);
		}

		/// <summary>
		/// The default palette of the colour space: black and white for one bit, else the eight
		/// colours of the RGB (black to white) or CMY (white to black) order.
		/// </summary>
		private void FillDefaultPalette(bool monochrome)
		{
			Color[] colors = this.m_PaletteEntry.Colors;
			for (int i = 0; i < colors.Length; i++)
				colors[i] = Color.Black;
			if (monochrome)
			{
				colors[0] = Export_DXF.BLACK_WHITE_COLORS[0];
				colors[1] = Export_DXF.BLACK_WHITE_COLORS[1];
				return;
			}
			if (this.m_bmpInfo.ClrSpace == 1)
			{
				for (int i = 0; i < Export_DXF.HATCH_COLORS.Length; i++)
					colors[i] = Export_DXF.HATCH_COLORS[i];
			}
			else if (this.m_bmpInfo.BitsNdx == 1)
			{
				colors[0] = Color.Black;
				colors[1] = Color.White;
			}
			else
			{
				for (int i = 0; i < Export_DXF.COLOR_COLORS.Length; i++)
					colors[i] = i == 0 ? Color.Black : Export_DXF.COLOR_COLORS[i];
			}
		}

		/// <summary>
		/// ESC*v#A, #B, #C: the first, second and third colour component for the next
		/// ESC*v#I.
		/// </summary>
		internal void SetComponent(int index, double value)
		{
			this.components[index] = value;
		}

		/// <summary>
		/// ESC*v#I: palette entry <paramref name="index"/> takes the colour of the components,
		/// scaled between the black and white references (0 to 255 when none are set).
		/// </summary>
		internal void AssignColor(int index)
		{
			if (index < 0 || index > 255)
				return;
			ushort[] white = { this.m_bmpInfo.WRed, this.m_bmpInfo.WhitePointGreen, this.m_bmpInfo.WhitePointBlue };
			ushort[] black = { this.m_bmpInfo.BRed, this.m_bmpInfo.BlackPointGreen, this.m_bmpInfo.BlackPointBlue };
			int[] rgb = new int[3];
			for (int i = 0; i < 3; i++)
			{
				double high = white[i] != black[i] ? white[i] : 255;
				double low = white[i] != black[i] ? black[i] : 0;
				double v = (this.components[i] - low) / (high - low) * 255.0;
				rgb[i] = (int)Math.Round(Math.Max(0, Math.Min(255, v)));
				if (this.m_bmpInfo.ClrSpace == 1)
					rgb[i] = 255 - rgb[i];
			}
			this.bitClr = Color.FromArgb(rgb[0], rgb[1], rgb[2]);
			this.m_PaletteEntry.Colors[index] = this.bitClr;
			this.components = new double[3];
		}

		/// <summary>
		/// ESC*p#P: 0 pushes the palette and image configuration, 1 pops them.
		/// </summary>
		internal void PushPalette(bool push)
		{
			if (push)
			{
				ColorTable copy = new ColorTable();
				Array.Copy(this.m_PaletteEntry.Colors, copy.Colors, copy.Colors.Length);
				BitmapNode node = new BitmapNode(this.m_bmpInfo, copy);
				node.Next = this.lays;
				this.lays = node;
			}
			else if (this.lays != null)
			{
				BitmapNode node = this.lays;
				this.lays = node.Next;
				node.Next = null;
				this.m_bmpInfo = node.Info;
				Array.Copy(node.Palette.Colors, this.m_PaletteEntry.Colors, this.m_PaletteEntry.Colors.Length);
				node.Dispose();
			}
		}
		#endregion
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
		/// <summary>
		/// A saved image configuration and palette (ESC*p0P).
		/// </summary>
		public BitmapNode(CADImport.HPGL2.HpBmpData info, ColorTable table)
		{
			this.bmpInfo = info;
			this.palette = table;
		}
		internal CADImport.HPGL2.HpBmpData Info
		{
			get { return this.bmpInfo; }
		}
		internal ColorTable Palette
		{
			get { return this.palette; }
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
