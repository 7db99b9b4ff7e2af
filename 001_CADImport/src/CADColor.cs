using System;
using System.Drawing;

namespace CADImport
{
  /// <summary>
  /// Represents an ARGB color.
  /// </summary>
  [Serializable]
  public struct CADColor
  {
    /// <summary>
    /// Index 0 means ByBlock and index 256 means ByLayer; ToArgb maps these two values back to the
    /// CADConst colors.
    /// </summary>
    private static readonly CADColor byblock = new CADColor(CADActiveColor.acIndexColor, 0);
    private static readonly CADColor bylayer = new CADColor(CADActiveColor.acIndexColor, 256);
    private static readonly CADColor empty = new CADColor(System.Drawing.Color.Empty);

    private CADActiveColor _active;
    private int _color;

    /// <summary>
    /// Gets ACAD color type.
    /// </summary>
    public CADActiveColor Active { get { return _active; } }

    /// <summary>
    /// Gets the integer value of the color.
    /// </summary>
    public int Color { get { return _color; } }

    /// <summary>
    /// Initializes CADColor.
    /// </summary>
    /// <param name="color"></param>
    public CADColor(CADColor color)
    {
      _active = color._active;
      _color  = color._color;
    }

    /// <summary>
    /// Initializes CADColor with the specified ACAD color type and integer value.
    /// </summary>
    /// <param name="active"></param>
    /// <param name="color"></param>
    public CADColor(CADActiveColor active, int color)
    {
      _active = active;
      // Index colors keep only the low 12 bits, so 0x1100 is stored as 0x100 (256) and becomes
      // ByLayer.
      if (active == CADActiveColor.acIndexColor)
        _color = color & 0x0FFF;
      else
        _color = color;
    }

    /// <summary>
    /// Initializes CADColor with the specified .NET color value.
    /// </summary>
    /// <param name="color"></param>
    public CADColor(Color color)
    {
      _active = CADActiveColor.acRGBColor;
      _color  = color.ToArgb();
    }

    /// <summary>
    /// Reorganizes the bytes byte of the internal representation of color.
    /// </summary>
    public void SwapRgb()
    {
      if (_active == CADActiveColor.acRGBColor)
      {
        // The shift drops the top byte, so after the later shifts r holds bits 0-7, d holds bits
        // 8-15 and b holds bits 16-23 of the original value.
        int i = this._color << 8;
        byte r = (byte)((i >> 8) & 0xff);
        byte d = (byte)((i >> 16) & 0xff);
        byte b = (byte)((i >> 24) & 0xff);

        // Only RGB colors change. The original low byte moves to the third byte, the middle byte
        // stays and the third byte moves to the low byte. For example, 0x00112233 becomes
        // 0x00332211.
        this._color = r << 16 | d << 8 | b;
      }
    }

    /// <summary>
    /// Gets the 32-bit ARGB value of this CADColor structure.
    /// </summary>
    /// <returns>The 32-bit ARGB value of this CADColor.</returns>
    public Color ToArgb()
    {
      if (_active == CADActiveColor.acRGBColor)
        return System.Drawing.Color.FromArgb(_color);
      else
        switch (_color)
        {
          case 0:    return CADConst.clByBlock;
          case 256:  return CADConst.clByLayer;
          default:   return CADConst.IntToArgb(_color);
        }
    }

    /// <summary>
    /// Specifies whether this CADColor structure is uninitialized.
    /// </summary>
    /// <returns>This method returns true if this structure is uninitialized; otherwise, false.</returns>
    public bool IsEmpty()
    {
      // Empty is an RGB color whose value is Color.Empty.ToArgb(), so an RGB color with that same
      // value also reports empty.
      return (_active == empty._active && _color == empty._color);
    }

    /// <summary>
    /// Gets a structure whose value is ByBlock.
    /// </summary>
    /// <returns>This method returns a structure that is ByBlock.</returns>
    public static CADColor ByBlock()
    {
      return byblock;
    }

    /// <summary>
    /// Gets a structure whose value is ByLayer.
    /// </summary>
    /// <returns>This method returns a structure that is ByLayer.</returns>
    public static CADColor ByLayer()
    {
      return bylayer;
    }

    /// <summary>
    /// Gets the system-defined color that has no value.
    /// </summary>
    /// <returns>This method returns the system-defined color that has no value.</returns>
    public static CADColor Empty()
    {
      return empty;
    }
  }
}
