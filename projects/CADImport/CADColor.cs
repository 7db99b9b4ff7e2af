/*
 * Stores a color either as an ARGB integer or as an index, and turns either form into a
 * System.Drawing.Color. Index colors are masked to their low 12 bits on construction. The index
 * values 0 and 256 map to the ByBlock and ByLayer colors. Three cached static instances supply the
 * ByBlock, ByLayer and empty values.
 */
using System;
using System.Drawing;

namespace CADImport
{
    [Serializable]
    struct CADColor
    {
        public CADActiveColor Active
        {
            get
            {
                return _active;
            }
        }

        public int Color
        {
            get
            {
                return _color;
            }
        }

        public CADColor(CADColor color)
        {
            _active = color._active;
            _color = color._color;
        }

        public CADColor(CADActiveColor active, int color)
        {
            _active = active;
            // Only index colors are masked, so 0x1005 is kept as 0x005; RGB values are stored
            // unchanged.
            if (active == CADActiveColor.acIndexColor)
            {
                _color = color & 0xFFF;
            }
            else
            {
                _color = color;
            }
        }

        public CADColor(Color color)
        {
            _active = CADActiveColor.acRGBColor;
            _color = color.ToArgb();
        }

        /// <summary>
        /// Exchanges the lowest and third bytes and zeroes the top one, so 0xFF112233 becomes
        /// 0x00332211. Index colors are left untouched.
        /// </summary>
        public void SwapRgbChannels()
        {
            if (_active == CADActiveColor.acRGBColor)
            {
                Int32 col = ((int)(_color << 8));
                Byte byte0 = (byte)(((int)(col)) >> 8);
                Byte byte1 = (byte)(((int)(col)) >> 16);
                Byte byte2 = (byte)(((int)(col)) >> 24);
                _color = (((((byte0) << 8) | (byte1)) << 8) | (byte2));
            }
        }

        public Color ToColor()
        {
            if (_active == CADActiveColor.acRGBColor)
            {
                return System.Drawing.Color.FromArgb(_color);
            }
            else
            {
                // Index 0 and index 256 have fixed meanings; any other index goes through
                // CADConst.IntToArgb.
                switch (_color)
                {
                    case 0:
                        return CADConst.clByBlock;        
                    case 256:
                        return CADConst.clByLayer;
                    default:
                        return CADConst.IntToArgb(_color);
                }
            }
        }

        /// <summary>
        /// Compares by value, so any RGB color whose integer equals that of Color.Empty also counts
        /// as empty.
        /// </summary>
        public bool IsEmpty()
        {
            return _active == empty._active && _color == empty._color;
        }

        public static CADColor GetByBlock()
        {
            return byblock;
        }

        public static CADColor GetByLayer()
        {
            return bylayer;
        }

        public static CADColor GetEmpty()
        {
            return empty;
        }

        private CADActiveColor _active;
        private int _color;
        static readonly CADColor byblock = new CADColor(CADActiveColor.acIndexColor, 0);
        static readonly CADColor bylayer = new CADColor(CADActiveColor.acIndexColor, 256);
        static readonly CADColor empty = new CADColor(System.Drawing.Color.Empty);
    }
}
