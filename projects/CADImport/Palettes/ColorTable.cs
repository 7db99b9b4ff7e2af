namespace Palettes
{
  using System.Collections;
  using System.Drawing;
  using System.Drawing.Imaging;

  internal class ColorTable
  {
    public ColorTable()
    {
    }

    /// <summary>
    /// Both colours are fully opaque, with alpha 255.
    /// </summary>
    readonly static Color COLOR_WHITE = Color.FromArgb(255, 255, 255, 255);
    readonly static Color COLOR_BLACK = Color.FromArgb(255, 0, 0, 0);
    static Hashtable monoToColorMap = null;
    static ColorPalette grayScalePalette = null;
  }
}
