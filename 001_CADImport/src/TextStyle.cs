/*
 * Holds one text style's settings as filled by SHXFontList.AddStyle, including font paths and
 * indexes into its font list; Dispose only clears the three strings.
 */
using System;

namespace CADImport
{
	[Serializable()]
	public class TextStyle: IDisposable
	{
		public string fontPath;
		public string bigFontPath;
		public string name;

		public double obliqueAngle;
		public double width;
		public bool vertical;
		public bool upSideDown;
		public bool backwards;
		public int fontIndex;
		public int bigFontIndex;
		public bool fontExists;
		#region IDisposable Members
		public void Dispose()
		{
			fontPath = null;
			bigFontPath = null;
			name = null;
		}
		#endregion
	}
}
