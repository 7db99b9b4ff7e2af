/*
 * Converts a bitmap to a 1, 4 or 8 bits-per-pixel indexed bitmap by hand. Convert builds the
 * palette with MakePalette, reads each source row as 32-bit ARGB, composites it over white with
 * OverWhite, and maps each colour to an index with Threshold (1 bpp) or Nearest (4 and 8 bpp). The
 * indexes are packed into the row bytes of the destination. Both bitmaps stay locked only inside
 * the try, and are unlocked in the finally even when a copy fails.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace CADImport.BitmapConversion
{
	/// <summary>
	/// Converts a bitmap to an indexed pixel format (1, 4 or 8 bits per pixel). Drawing into an
	/// indexed bitmap through Graphics is not possible, so the pixels are mapped one by one to
	/// the nearest palette entry.
	/// </summary>
	internal static class BitmapConverter
	{
		/// <summary>
		/// Returns a new bitmap of the same size and resolution; the source is left untouched.
		/// Transparent pixels are laid over white first. 1 bpp uses black and white, 4 bpp the 16
		/// standard VGA colours, 8 bpp those 16, a 6x6x6 colour cube and 24 greys.
		/// </summary>
		internal static Bitmap Convert(Bitmap source, PixelFormat format)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			int bits;
			switch (format)
			{
				case PixelFormat.Format1bppIndexed: bits = 1; break;
				case PixelFormat.Format4bppIndexed: bits = 4; break;
				case PixelFormat.Format8bppIndexed: bits = 8; break;
				default:
					throw new ArgumentException("Only indexed pixel formats are supported.", "format");
			}
			int width = source.Width;
			int height = source.Height;
			Color[] colors = MakePalette(bits);
			Bitmap result = new Bitmap(width, height, format);
			if (source.HorizontalResolution > 0 && source.VerticalResolution > 0)
				result.SetResolution(source.HorizontalResolution, source.VerticalResolution);
			// The Palette getter returns a copy, so the filled entries take effect only once it is
			// assigned back to result.Palette.
			ColorPalette palette = result.Palette;
			for (int i = 0; i < palette.Entries.Length && i < colors.Length; i++)
				palette.Entries[i] = colors[i];
			result.Palette = palette;

			Rectangle rect = new Rectangle(0, 0, width, height);
			// Locking as Format32bppArgb lets every source pixel be read as one int in ARGB order,
			// whatever the source's own pixel format.
			BitmapData srcData = source.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			BitmapData dstData = result.LockBits(rect, ImageLockMode.WriteOnly, format);
			try
			{
				int[] srcRow = new int[width];
				// The row buffer is a whole stride long and is cleared for each row, because the 1
				// and 4 bpp cases OR bits into it.
				byte[] dstRow = new byte[Math.Abs(dstData.Stride)];
				// The cache is keyed on the colour after compositing, so each distinct colour is
				// matched only once.
				Dictionary<int, byte> cache = new Dictionary<int, byte>();
				for (int y = 0; y < height; y++)
				{
					// Multiplying y by the signed stride finds the row's start for both top-down
					// and bottom-up layouts.
					Marshal.Copy(new IntPtr(srcData.Scan0.ToInt64() + (long)y * srcData.Stride), srcRow, 0, width);
					Array.Clear(dstRow, 0, dstRow.Length);
					for (int x = 0; x < width; x++)
					{
						int argb = OverWhite(srcRow[x]);
						byte index;
						if (!cache.TryGetValue(argb, out index))
						{
							index = bits == 1 ? Threshold(argb) : Nearest(colors, argb);
							cache[argb] = index;
						}
						switch (bits)
						{
							case 1:
								// Pixels are packed most significant bit first: x = 10 sets bit
								// 0x20 of byte 1.
								if (index != 0)
									dstRow[x >> 3] |= (byte)(0x80 >> (x & 7));
								break;
							case 4:
								// Even pixels take the high nibble: x = 5 puts the index in the
								// low nibble of byte 2.
								dstRow[x >> 1] |= (x & 1) == 0 ? (byte)(index << 4) : index;
								break;
							default:
								dstRow[x] = index;
								break;
						}
					}
					Marshal.Copy(dstRow, 0, new IntPtr(dstData.Scan0.ToInt64() + (long)y * dstData.Stride), dstRow.Length);
				}
			}
			finally
			{
				source.UnlockBits(srcData);
				result.UnlockBits(dstData);
			}
			return result;
		}

		private static int OverWhite(int argb)
		{
			int a = (argb >> 24) & 0xFF;
			if (a == 0xFF)
				return argb;
			// For alpha 128 and red 200, red becomes (200 * 128 + 255 * 127) / 255 = 227.
			int r = (((argb >> 16) & 0xFF) * a + 255 * (255 - a)) / 255;
			int g = (((argb >> 8) & 0xFF) * a + 255 * (255 - a)) / 255;
			int b = ((argb & 0xFF) * a + 255 * (255 - a)) / 255;
			return unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b;
		}

		/// <summary>
		/// Index 1 (white) for pixels at least half-bright by luminance, 0 (black) otherwise.
		/// </summary>
		private static byte Threshold(int argb)
		{
			int r = (argb >> 16) & 0xFF, g = (argb >> 8) & 0xFF, b = argb & 0xFF;
			// Luminance is compared after scaling by 1000, so grey 128 gives exactly 128000 and
			// maps to white.
			return (byte)((r * 299 + g * 587 + b * 114) >= 128 * 1000 ? 1 : 0);
		}

		private static byte Nearest(Color[] colors, int argb)
		{
			int r = (argb >> 16) & 0xFF, g = (argb >> 8) & 0xFF, b = argb & 0xFF;
			int best = 0;
			int bestDistance = int.MaxValue;
			for (int i = 0; i < colors.Length; i++)
			{
				int dr = colors[i].R - r, dg = colors[i].G - g, db = colors[i].B - b;
				int d = dr * dr + dg * dg + db * db;
				// Ties keep the lowest index, and an exact match ends the search early.
				if (d < bestDistance)
				{
					bestDistance = d;
					best = i;
					if (d == 0)
						break;
				}
			}
			return (byte)best;
		}

		private static readonly int[] Vga = new int[]
		{
			0x000000, 0x800000, 0x008000, 0x808000, 0x000080, 0x800080, 0x008080, 0x808080,
			0xC0C0C0, 0xFF0000, 0x00FF00, 0xFFFF00, 0x0000FF, 0xFF00FF, 0x00FFFF, 0xFFFFFF
		};

		private static Color[] MakePalette(int bits)
		{
			List<Color> list = new List<Color>();
			if (bits == 1)
			{
				list.Add(Color.FromArgb(0, 0, 0));
				list.Add(Color.FromArgb(255, 255, 255));
				return list.ToArray();
			}
			foreach (int rgb in Vga)
				list.Add(Color.FromArgb(unchecked((int)0xFF000000) | rgb));
			if (bits == 8)
			{
				for (int r = 0; r < 6; r++)
					for (int g = 0; g < 6; g++)
						for (int b = 0; b < 6; b++)
							list.Add(Color.FromArgb(r * 51, g * 51, b * 51));
				// The 24 greys run from 10 to 244. Together with the 16 VGA colours and the
				// 216-colour cube, they fill all 256 entries.
				for (int i = 1; i <= 24; i++)
				{
					int v = i * 255 / 25;
					list.Add(Color.FromArgb(v, v, v));
				}
			}
			return list.ToArray();
		}
	}
}
