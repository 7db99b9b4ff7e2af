/*
 * Mirrors the native RECT and POINT layouts as plain int structs and converts them implicitly to
 * and from System.Drawing.Rectangle and Point, so edge-based values pass straight into GDI+ code.
 */
using System;

namespace CADImport.Extensions.TTFGDI32Module
{
    [Serializable]
    internal struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public RECT(int _left, int _top, int _right, int _bottom)
        {
            Left = _left;
            Top = _top;
            Right = _right;
            Bottom = _bottom;
        }

        /// <summary>
        /// Height comes from the edges with no clamping, so Bottom above Top gives a negative
        /// height; e.g. Top 10 and Bottom 4 give -6.
        /// </summary>
        public int Height
        {
            get
            {
                return Bottom - Top;
            }
           
        }

        public int Width
        {
            get
            {
                return Right - Left;
            }
            
        }

        public System.Drawing.Size Size
        {
            get
            {
                return new System.Drawing.Size(Width, Height);
            }
            
        }

        public System.Drawing.Point Location
        {
            get
            {
                return new System.Drawing.Point(Left, Top);
            }
            
        }

        // Handy method for converting to a System.Drawing.Rectangle
        public System.Drawing.Rectangle ToRectangle()
        {
            // FromLTRB stores Right - Left and Bottom - Top as the size, so a round trip through
            // FromRectangle gives back the same four edges.
            return System.Drawing.Rectangle.FromLTRB(Left, Top, Right, Bottom);
        }

        public static RECT FromRectangle(System.Drawing.Rectangle rect)
        {
            return  new RECT(rect.Left, rect.Top, rect.Right, rect.Bottom);
        }

        /// <summary>
        /// Mixes Left with shifted Top, Width and Height by XOR; Right and Bottom enter only
        /// through Width and Height.
        /// </summary>
        public override int GetHashCode()
        {
            return Left ^ ((Top << 13) | (Top >> 19)) 
                   ^ ((Width << 26) | (Width >> 6)) ^ 
                   ((Height << 7) | (Height >> 25));
        }

	    public static implicit operator System.Drawing.Rectangle(RECT rect)
	    {
		    return rect.ToRectangle();
	    }

	    public static implicit operator RECT(System.Drawing.Rectangle rect)
        {
		    return FromRectangle(rect);
	    }
    }


    /// <summary>
    /// A native-shaped point; the two implicit operators copy X and Y each way.
    /// </summary>
    internal struct POINT 
    {
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            X = x;
            Y = y;
        }

        public static implicit operator System.Drawing.Point(POINT p)
        {
            return new System.Drawing.Point(p.X, p.Y);
        }

        public static implicit operator POINT(System.Drawing.Point p)
        {
            return new POINT(p.X, p.Y);
        }
    }
}
