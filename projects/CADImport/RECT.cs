using System.Drawing.Design;
using System.Drawing.Imaging;

namespace CADImport {
	/// <summary>
	/// Field order left, top, right, bottom matches the layout passed by ref to native drawing
	/// calls; do not reorder.
	/// </summary>
	public struct RECT
	{
		public int left;        // x position of upper-left corner
		public int top;         // y position of upper-left corner
		public int right;       // x position of lower-right corner
		public int bottom;      // y position of lower-right corner

		public RECT(int left1, int top1, int right1, int bottom1)
		{
			left = left1;
			top  = top1;
			right  = right1;
			bottom = bottom1;
		}

		public static RECT FromXYWH(int x, int y, int width, int height)
		{
			// Right and bottom are exclusive-style corners computed from the origin plus size, so
			// FromXYWH(10, 20, 30, 40) gives right 40 and bottom 60.
			return new RECT(x, y, x + width, y + height);
		}
	}             

}
