/*
 * Loads AutoCAD SHX shape fonts and turns text into polylines of SHXVertex points that carry pen
 * and bulge data, along with the text's extents. Load picks the normal, bigfont or unicode kind
 * from the header stamp and reads only the shape index. Each shape's definition bytes are read
 * from disk on first use, decoded by a small command interpreter and cached in the shape's Poly or
 * Vert_Poly. Static entry points resolve the font and big font through an SHXFontList, loading and
 * registering them on demand, then either emit points (SHXBuildTextPoints) or measure extents
 * (SHXGetAttributes). Characters whose lead byte lies in a big font range come from the big font
 * and the rest from the normal font; a missing shape falls back to shape 63, the code of '?'.
 * FShapesInProgress is shared by the recursive subshape calls and stops decoding cycles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

namespace CADImport
{
	/// <summary>
	///  Font definitions. Implements AutoCAD .shx fonts
	/// </summary>
	[Serializable]
	public class SHXFont : IDisposable
	{
		#region Private const
			
		internal static readonly int MAX_SHAPE_PTNUM = 2001;
			
			// Maximum length of the single shape definition string (in bytes)
		internal static readonly int SHAPE_DEFSTRLEN = 129;
			
			// Keyword that identifies a valid font
		internal static readonly string SHX_STAMP = "AutoCAD-86 shapes 1.1"; 
			
			// version used by TrueType fonts
		internal static readonly string SHX_STAMP1 = "AutoCAD-86 shapes 1.0"; 
			
			// BigFont file identifiers
		internal static readonly string BIGFONT_STAMP1 = "AutoCAD-86 bigfont 1.0";
		internal static readonly string BIGFONT_STAMP2 = "AutoCAD-86 unifont 1.0";

        /// <summary>
        /// An underline sits at -FAbove times this factor and a strikeout at FAbove times one plus
        /// this factor, so with FAbove 20 they lie at y -4 and y 24 relative to the baseline.
        /// </summary>
        internal static readonly float LFFACTOR = 0.2f;
        /// <summary>
        /// Underline and strikeout strokes are shifted left by this fraction of the character's
        /// advance: for a shape drawn from x 0 to x 10, the stroke runs from -1.5 to 8.5.
        /// </summary>
        internal static readonly float VERTLFFACTOR = 0.15f;

		// Encodings installed in the system
		private static EncodingInfo[] FEncodings = Encoding.GetEncodings();
		#endregion

		#region Internal vars
			
        /// <summary>
        /// Cached line feed. GetLineFeed returns it whenever it is nonzero and otherwise measures
        /// the font.
        /// </summary>
        internal double ldLineFeed = 0;
		#endregion

		#region Variables

			// This is the default size from the font's top to the baseline. It is also
			// the character cell height.
		private int FAbove;

		// This is the default size from the font's bottom to the baseline. It is also
		// used as vertical increment for _LINEFEED.
		private int FBelow;

		// Path of the font file
		private string FFontPath;

		// How many shapes does the font contain
		private ushort FNumChars;

		// Font signature: can be "normal", "bigfont" or "unicode"
		private SHXKinds FSHXKind;

			// Font has been loaded or not
		internal bool LoadDone;

		// Modes byte of the font header
		private byte FUnused;

		// Embedding type byte of the unicode font header
		private byte FTextSkew;

		// Encoding byte of the unicode font header
		private byte FUnused2;

		// Array of shapes contained in the font
		private CADCollection<SHXShape> FShapes;

		// used for bigfonts only. Specifies how many ranges there are in this file
		private System.UInt16 FShapeSubsets;

			// Set when the bigfont uses the extended header
		internal bool FUnicodesearched;

		// Character height of the extended bigfont
		private byte FBigHeight;

		// Character width of the extended bigfont
		private byte FBigWidth;

		// Shape names of all shapes have been read
		internal bool FShapeNamesRead;

		// Ranges of the bigfont escape codes
		private ushort[,] FRangetable = new ushort[65, 3];

		// Indexes of the shapes with numbers 1..255
		private byte[] FShapeIndexes = new byte[256];

		// Indexes of the shapes whose definitions are being decoded
		[NonSerialized]
		private HashSet<ushort> FShapesInProgress;

		#endregion

		/// <summary>
		/// Height of the font's line feed shape in font units, as computed by GetLineFeed.
		/// </summary>
		internal double LineFeed
		{
			get { return GetLineFeed(); }
		}

		/// <summary>
		/// Above and Below are the header values read by Load. They stay 0 until a font whose
		/// header shape carries them has been loaded.
		/// </summary>
		internal int Above
		{
			get { return FAbove; }
		}
		internal int Below
		{
			get { return FBelow; }
		}
		/// <summary>
		/// CADCalcShapeNum depends on the order of this collection: for normal fonts FShapeIndexes
		/// maps numbers to positions in it, and for the other kinds it must stay sorted by Number
		/// for the binary search.
		/// </summary>
		internal CADCollection<SHXShape> Shapes
		{
			get { return FShapes; }
			// Assigning a new collection does not touch FShapeIndexes or FNumChars, so the new
			// collection has to agree with them.
			set { FShapes = value; }
		}

		/// <summary>
		///  If the font is loaded or not
		/// </summary>
		public bool Loaded
		{
			// True only after Load has succeeded. The static helpers check it to decide whether
			// Load must be called again.
			get { return LoadDone; }
		}

		/// <summary>
		///  Font name
		/// </summary>
		public string Name
		{
			// Returns the full path given to the constructor or set before Load, not a bare font
			// name.
			get { return FFontPath; }
		}

		/// <summary>
		///  NUmber of shapes contained in the font
		/// </summary>
		public ushort NumChars
		{
			// For bigfonts this is the number of index entries actually kept, set at the end of
			// loading, not the count stored in the header.
			get { return FNumChars; }
		}
		#region SHXFont

		/// <summary>
		///  SHXFont object constructor
		/// </summary>
		public SHXFont(string aFontPath)
		{
			// Only records the path. Nothing is read until Load is called, and any lookup made
			// before that sees zero shapes.
			FFontPath = aFontPath;
			FShapes = new CADCollection<SHXShape>();
			FAbove = 0;
			FBelow = 0;
			FNumChars = 0;
			// The kind defaults to normal; Load overwrites it from the stamp in the file.
			FSHXKind = SHXKinds.NormSHX;
			FUnused = 0;
			FTextSkew = 0;
			FUnused2 = 0;
			LoadDone = false;
			ldLineFeed = 0;
			FShapeNamesRead = false;
		}
		#endregion

		#region Find shX char number via char name
		// shape number
		// defining shape name
		private bool ShXGettextshape(ref ushort ShapeNumber, ref string ShapeName)
		{
			// Works in two modes. With an empty ShapeName it looks up the shape by number and
			// returns its name; otherwise it looks up the name and returns the number. Each ref
			// value changes only when a match is found.
			bool Result = false;
			ushort i;
			SHXShape CShape;
			string UShapeName = string.Empty;		// uppercase shape name
			if (ShapeName != string.Empty)
			{
				// The name is compared in uppercase. ShXGetshapesinfo stores names in uppercase
				// when it reads them for a font without a header shape.
				UShapeName = ShapeName.ToUpper();
			}
			// Scans the first NumChars entries of Shapes in collection order and returns on the
			// first hit, so when numbers or names repeat, the earliest entry wins.
			for (i = 0; i < NumChars; i++)
			{
				CShape = Shapes[i];
				if (CShape != null)
				{
					if (ShapeName == string.Empty)
					{
						if (CShape.Number == ShapeNumber)
						{
							Result = true;
							ShapeName = CShape.ShapeName;
							return Result;
						}
					}
					else 
					{
						if (CShape.ShapeName == UShapeName)
						{
							Result = true;
							ShapeNumber = CShape.Number;
							return Result;
						}
					}
				}
			}
			return Result;
		}
		#endregion

		#region Find Shape
		// Searches for fontname\shapenumber\shapename in the ShapeFonts list. On success the fontname\shapenumber\shapename is changed respectively
		/// <summary>
		///  Find character by its number or name in the fonts from the specified collection
		/// </summary>
		/// <param name="shxList">
		///  The list of read-only fonts
		/// </param>
		public static bool FindShape(SHXFontList shxList, ref ushort shapeNumber, ref string shapeName, ref string fontName)
		{
			// Walks ShapeFonts in order and stops at the first font that yields a match. Entries
			// that are null or are not an SHXFont are skipped.
			bool res = false;
			object tmpShape;
			int found = 0;

			while (!res && found < shxList.ShapeFonts.Count)
			{
				tmpShape = shxList.ShapeFonts[found];
					
				if (tmpShape == null)
				{
					found++;
					continue;
				}

				SHXFont shape = tmpShape as SHXFont;
				if (shape == null)
				{
					found++;
					continue;
				}
					
				// A nonempty fontName limits the search to fonts whose file name without extension
				// equals it exactly, case included: a font loaded from a path ending in TXT.SHX
				// matches only "TXT".
				if (fontName != string.Empty)
				{
					string tmpFontName = Path.GetFileNameWithoutExtension(shape.Name);

					if (tmpFontName == fontName)
						res = shape.ShXGettextshape(ref shapeNumber, ref shapeName);
					else
						res = false;
				}
				else
					res = shape.ShXGettextshape(ref shapeNumber, ref shapeName);
							
				if (res)
				{
					// On success, fontName is replaced by the full path of the matching font, and
					// shapeNumber or shapeName receives the value ShXGettextshape found.
					fontName = shape.Name;
					break;
				}

				found++;
			}
			return res;
		}
		#endregion

		#region Get LineFeed

		// Calculates the line feed of the font in terms of character cell height.
		private double GetLineFeed()
		{
			// A nonzero cached value wins. This method never writes ldLineFeed itself.
			if (ldLineFeed != 0) return ldLineFeed;

			double lAbove = 0;
			double lBelow = 0;
			double lWidth = 0;
			double lHeight = 0;
			double lMinX = 0;
			double lMinY = 0;
			double lMaxX = 0;
			double lMaxY = 0;
			double lAdvance = 0;

			// Measures a one-character string whose code is 10, with no big font, so the result is
			// the plotted height (maxY minus minY) of shape 10 in this font.
			string Line = "\n";
			SHXGetAttributes(this, null, Line, "", false, FontStyle.Regular,
				ref lAbove, ref lBelow, ref lWidth, ref lHeight, ref lMinX, ref lMinY,
				ref lMaxX, ref lMaxY, ref lAdvance);

			// If neither shape 10 nor shape 63 exists, minY and maxY keep their starting values of
			// 100000 and -100000, and the returned height is -200000.
			return lHeight;
		}
		#endregion

		#region Get Attributes

		/// <summary>
		///  Get the attributes of the single or bigfont
		/// </summary>
		/// <param name="font">
		///  [in] single font
		/// </param>
		/// <param name="bigFont">
		///  [in] bigfont
		/// </param>
		/// <param name="singleBytes">
		///  [in] single byte string
		/// </param>
		/// <param name="doubleBytes">
		///  [in] double byte string
		/// </param>
		/// <param name="vertical">
		///  [in] arrange text vertically or not
		/// </param>
		/// <param name="above">
		///  [out] height of the font above the baseline
		/// </param>
		/// <param name="below">
		///  [out] depth of the font below the baseline
		/// </param>
		/// <param name="width">
		///  [out] plotted text width
		/// </param>
		/// <param name="height">
		///  [out] plotted text height
		/// </param>
		/// <param name="minX">
		///  [out] min X of the plotted text
		/// </param>
		/// <param name="minY">
		///  [out] min Y of the plotted text
		/// </param>
		/// <param name="maxX">
		///  [out] max X of the plotted text
		/// </param>
		/// <param name="maxY">
		///  [out] max Y of the plotted text
		/// </param>
		/// <param name="advanceWidth">
		///  [out] sum of the character advances
		/// </param>
        private static void SHXGetAttributes(SHXFont font, SHXFont bigFont, string singleBytes, string doubleBytes, bool vertical, FontStyle style,
			ref double above, ref double below, ref double width, ref double height, ref double minX, 
			ref double minY, ref double maxX, ref double maxY, ref double advanceWidth)
		{
			int Size;
			int foundPos;
			ushort ShapeNumber = 0;
			double X, Y, Advance;
			double StrWidth;
			double PlottedWidth;
			double curHeightScale;
			double tmpStyleHeight;
			double lOriginX, lOriginY;
			SHXFont CurrentFont;
			SHXShape CurrentShape;
			CADCollection<SHXVertex> lPoly;

			// Measures text without keeping points. Shape polygons are decoded only to fill each
			// shape's cached extents and advance, and the temporary point list is then discarded.
			bool underline = false;
			bool strikeout = false;

			if ((style & FontStyle.Underline) > 0)
				underline = true;

			if ((style & FontStyle.Strikeout) > 0)
				strikeout = true;

			// Every output except advanceWidth is reset here. advanceWidth is written only when a
			// character is measured, so empty input leaves it as the caller passed it.
			above = 0;
			below = 0;
			width = 0;
			height = 0;
			minX = 0;
			minY = 0;
			maxX = 0;
			maxY = 0;
			if (singleBytes == "" && doubleBytes == "")
				return;

			bool scaleHeight = false;
			// FinalString holds pairs, a '0' or '1' marker followed by the character, so Size
			// below is half its length.
			string FinalString = SHXInstrprocessing(font, bigFont, singleBytes, doubleBytes, ref scaleHeight);

			// When any character comes from the big font, normal-font characters are scaled to the
			// big font's height: with bigFont.Above 30 and font.Above 10, the factor is 3.
			if (scaleHeight)
			{
				tmpStyleHeight = (double)bigFont.Above / font.Above;
			}
			else
			{
				tmpStyleHeight = 1;
			}

			Size = FinalString.Length / 2;
			StrWidth = 0;
			PlottedWidth = 0;

			if (!vertical)
			{
				// Starting sentinels; the first measured shape replaces them through Min and Max.
				minY = 100000;
				maxY = -100000;
				for (int i = 0; i < Size; i++)
				{
					curHeightScale = 1;
					ShapeNumber = FinalString[i * 2 + 1];
					// Marker '1' selects the big font. When no big font is given, this branch uses
					// the normal font for every character.
					if (FinalString[i * 2] == '0' || bigFont == null)
					{
						CurrentFont = font;
						if (scaleHeight)
							curHeightScale = tmpStyleHeight;
					}
					else
						CurrentFont = bigFont;

					// Normal fonts look up numbers 1..255 through FShapeIndexes; the other kinds
					// binary-search the sorted shapes.
					foundPos = CurrentFont.CADCalcShapeNum(ShapeNumber, CurrentFont.FSHXKind == SHXKinds.NormSHX);

					// obtains the default shape if the requested one has not been found
					if (foundPos < 0)
					{
						// A missing character is measured as shape 63, the code of '?', taken from
						// the normal font.
						foundPos = font.CADCalcShapeNum((ushort)63, font.FSHXKind == SHXKinds.NormSHX);
						CurrentFont = font;
					}
					
					if (foundPos >= 0)
					{
						CurrentShape = CurrentFont.FShapes[foundPos];

						lPoly = CurrentShape.Poly;
						// Poly stays null until ShXDrawShape has decoded the shape once. Decoding
						// here fills the shape's MinX, MaxX, MinY, MaxY and AdvanceX and caches
						// its polygon, while the translated copy in lPoly is thrown away. A shape
						// that fails to decode is skipped and leaves the totals unchanged.
						if (lPoly == null)
						{
							lOriginX = 0;
							lOriginY = 0;
							lPoly = new CADCollection<SHXVertex>();
							if (!CurrentFont.ShXGetshapepoints(CurrentShape.Number, lOriginX, lOriginY, vertical, false, underline, strikeout, lPoly, ref lOriginX, ref lOriginY))
							{
								ClearSHXPoints(lPoly);
								continue;
							}
							ClearSHXPoints(lPoly);
						}

						// A space at either end of the text counts only its advance, so leading or
						// trailing blanks add width but no ink extents.
						if (ShapeNumber == 32 && (i == 0 || i == Size - 1))
						{
							Advance = CurrentShape.AdvanceX * curHeightScale;
							X = 0;
							Y = Advance;
						}
						else
						{
							// For other characters, Y holds the shape's right ink edge and Advance
							// the larger of the advance and that edge, so a glyph whose ink passes
							// its advance still reserves its full ink width.
							Y = CurrentShape.MaxX * curHeightScale;
							Advance = Max(CurrentShape.AdvanceX * curHeightScale, Y);
							X = CurrentShape.MinX * curHeightScale;
						}

						// Worked example: three shapes with AdvanceX 10 and MaxX 8 each give
						// Advance 10. PlottedWidth runs 10, then 20, then adds 8 for the last
						// shape, so width is 28 while advanceWidth is 30. A single character takes
						// only this first branch, so maxX is its right edge.
						if (i == 0)
						{
							minX = X;
							StrWidth = Advance;
							PlottedWidth = Advance;
							advanceWidth = StrWidth;
							maxX = Y;
						}
						else
						if (i == Size - 1)
						{
							StrWidth += Advance;
							PlottedWidth += Y;
							maxX = PlottedWidth;
							advanceWidth = StrWidth;
						}
						else
						{
							StrWidth += Advance;
							PlottedWidth += Advance;
						}

						// The vertical extents are the union over all characters. An underline
						// pushes the bottom down to -LFFACTOR times the font's Above.
						minY = Min(minY, CurrentShape.MinY * curHeightScale);
						
						if (underline)
						{
							minY = Min(minY, -LFFACTOR * font.Above * curHeightScale);
						}

						maxY = Max(maxY, CurrentShape.MaxY * curHeightScale);
					}
				}
				// width covers the ink from the start to the last glyph's right edge; height spans
				// the lowest to the highest ink.
				width = PlottedWidth;
				height = maxY - minY;
			}
			else
			{
				// Vertical text: the X extents are the union of the glyph widths. minY starts at 0
				// and accumulates each shape's AdvanceY while maxY stays 0, so height equals minus
				// the sum of the vertical advances.
				minX = 100000;
				maxX = -100000;
				for (int i = 0; i < Size; i++)
				{
					curHeightScale = 1;
					ShapeNumber = FinalString[i * 2 + 1];
					if (FinalString[i * 2] == '0')
					{
						CurrentFont = font;
						if (scaleHeight)
							curHeightScale = tmpStyleHeight;
					}
					else
						CurrentFont = bigFont;

					foundPos = CurrentFont.CADCalcShapeNum(ShapeNumber, CurrentFont.FSHXKind == SHXKinds.NormSHX);
					if (foundPos  < 0)
					{
						foundPos = font.CADCalcShapeNum((ushort)63, font.FSHXKind == SHXKinds.NormSHX);
						CurrentFont = font;
					}

					if (foundPos >= 0)
					{
						CurrentShape = CurrentFont.FShapes[foundPos];
						
						lPoly = CurrentShape.Vert_Poly;
						if (lPoly == null)
						{
							lOriginX = 0;
							lOriginY = 0;
							lPoly = new CADCollection<SHXVertex>();
							if (!CurrentFont.ShXGetshapepoints(CurrentShape.Number, lOriginX, lOriginY, vertical, false, underline, strikeout, lPoly, ref lOriginX, ref lOriginY))
							{
								ClearSHXPoints(lPoly);
								continue;
							}
							ClearSHXPoints(lPoly);
						}
                    
						minX = Min(minX, CurrentShape.MinX * curHeightScale);
						maxX = Max(maxX, CurrentShape.MaxX * curHeightScale);
						minY = minY + CurrentShape.AdvanceY;
					}
				}
				width = maxX - minX;
				height = maxY - minY;
			}

			// Above and below come from the big font only when the text contained big font
			// characters.
			if (!scaleHeight || bigFont == null)
			{
				above = font.FAbove;
				below = font.FBelow;
			}
			else
			{
				above = bigFont.FAbove;
				below = bigFont.FBelow;
			}
		}
		#endregion

		#region Get BiString
		// checks if the code page is installed in the system
		private static bool SHXIsEncoding(int codePage)
		{
			// FEncodings is filled once when the type is initialised, so this is a linear scan
			// over the code pages the runtime reported at that time.
			for (int i = 0; i < FEncodings.Length; i++)
			{
				if (FEncodings[i].CodePage == codePage)
					return true;
			}
			return false;
		}

		// converts the characters of the bigfont ranges to double byte codes of the code page
		private static string SHXGetBiString(SHXFont font, SHXFont bigFont, string singleBytes, int codePage)
		{
			Encoding encoding;

			// An unknown code page leaves the text untouched, and so does a missing or extended
			// big font below.
			if (SHXIsEncoding(codePage))
				encoding = Encoding.GetEncoding(codePage);
			else
				return singleBytes;

			StringBuilder sb = new StringBuilder();
			byte[] chBytes = null;
			
			// Each character is encoded on its own. If its first encoded byte lies in one of the
			// big font's ranges, a two-byte result becomes a single char worth 256 times the first
			// byte plus the second: bytes 0x82 and 0xA0 give char 0x82A0, the form that
			// ShXIndexrange(ushort) and the big font's shape numbers use.
			if (bigFont != null && !bigFont.FUnicodesearched)
			{
				for (int i = 0; i < singleBytes.Length; i++)
				{
					Encoding tempEnc = encoding;
					char[] chTest = new char[1];	// convert char const to array (see next string...)
					chTest[0] = singleBytes[i];
					chBytes = tempEnc.GetBytes(chTest);

					if (bigFont.ShXIndexrange(chBytes[0]))
					{
						// A character that encodes to a single byte inside a range is kept as that
						// byte's value.
						if (chBytes.Length > 1)
							sb.Append(Convert.ToChar(256 * chBytes[0] + chBytes[1]));
						else
							sb.Append((char)chBytes[0]);
					}
					else
						sb.Append(singleBytes[i]);
				}
				return sb.ToString();
			}
			return singleBytes;
		}
		#endregion

		#region Get Text Attributes
		// builds the points of the text and gets its attributes by the text style
		internal static void SHXGetTextAttributes(SHXFontList shxStyles, TextStyle textStyle, string singleBytes, 
			string doubleBytes, bool vertical, bool backwards, CADCollection<SHXVertex> allPoints, FontStyle style, ref double above, ref double below, 
			ref double minX, ref double minY, ref double maxX, ref double maxY, int codePage)
		{
            SHXFont font, bigFont;
			double lEndX = 0;
			double lEndY = 0;
			bool is_bigFont = false;

            // Returns with every ref output untouched when the style's font index is out of range
            // or a font fails to load.
            if (textStyle.fontIndex >= shxStyles.Fonts.Count)
                return;

            // If the slot is null or is not an SHXFont, a new font is created from the style's
            // path and appended to the end of Fonts, with its path added to FontNames, rather than
            // being stored in that slot.
            font = shxStyles.Fonts[textStyle.fontIndex] as SHXFont;

			if (font == null)
			{
                font = new SHXFont(textStyle.fontPath);
			    shxStyles.Fonts.Add(font);
                shxStyles.FontNames.Add(textStyle.fontPath);

				if (!font.Load())
					return;
			}
            else if (!font.Loaded)
            {
                // An existing but unloaded font is pointed at the style's path before it is
                // loaded.
                font.FFontPath = textStyle.fontPath;
                if (!font.Load())
                    return;
            }

			if (textStyle.bigFontIndex < 0)
				bigFont = null;
			else
			{
                if (textStyle.bigFontIndex >= shxStyles.Fonts.Count)
                    return;

                bigFont = shxStyles.Fonts[textStyle.bigFontIndex] as SHXFont;

				if (bigFont == null)
				{
					bigFont = new SHXFont(textStyle.bigFontPath);
                    shxStyles.Fonts.Add(bigFont);
                    shxStyles.FontNames.Add(textStyle.bigFontPath);

					if (!bigFont.Load())
						return;
				}
                else if (!bigFont.Loaded)
                {
                    bigFont.FFontPath = textStyle.bigFontPath;

                    if (!bigFont.Load())
                        return;
                }
			}

			// Only doubleBytes are converted through the code page; singleBytes reach
			// SHXBuildTextPoints unchanged.
			string FinalString = SHXGetBiString(font, bigFont, doubleBytes, codePage);

			// Backwards and upside-down styles are merged into a single flag for point building.
			SHXBuildTextPoints(font, bigFont, singleBytes, FinalString, textStyle.vertical, 
				textStyle.backwards || textStyle.upSideDown, style, ref lEndX, ref lEndY, 
				allPoints, ref is_bigFont);

			// is_bigFont reports whether any character was drawn from the big font. Only then do
			// the big font's Above and Below set the box.
			if (!is_bigFont || bigFont == null)
			{
				above = font.FAbove;
				below = font.FBelow;
			}
			else
			{
				above = bigFont.FAbove;
				below = bigFont.FBelow;
			}

			// The box is baseline-relative, not the ink extents: it runs from x 0 to the pen
			// position after the last character, and from -below to above.
			minX = 0;
			minY = -below;
			maxY = above;
			maxX = lEndX;
		}
		#endregion

		#region LoadSHX

		/// <summary>
		///  Load the font and create temporary data structures if any. The class data are
		///  then updated with the read-in data and only the temporary structures remain
		///  as  array of bytes whose naming semantic is defined in each update method
		/// </summary>
		public bool Load()
		{
			//Specified path
			if (!File.Exists(FFontPath))
				return false;

			// Reads the first SHAPE_DEFSTRLEN bytes, maps each byte to the char of equal value and
			// tests the stamps in turn. A file shorter than a stamp makes Substring throw, and the
			// catch turns that into a false return.
			bool res = false;	// operation result
			string signature = ""; // signature of the file

            FileStream stream = File.OpenRead(FFontPath);
			BinaryReader reader = new BinaryReader(stream);

			#region Field - check
			try
			{
				// read the file header
				reader.BaseStream.Position = 0;
				byte[] readBytes = reader.ReadBytes(SHAPE_DEFSTRLEN);

				for (int i = 0; i < readBytes.Length; i++)
				{
					signature += (char)readBytes[i];
				}

				int len = SHX_STAMP.Length;

				// Both normal stamps have the same length, so comparing the first len characters
				// checks either stamp in full.
				bool sh1 = signature.Substring(0, len) == SHX_STAMP.Substring(0, len);
				bool sh2 = signature.Substring(0, len) == SHX_STAMP1.Substring(0, len);
				//file is standard SHX - update internal struct
				if (sh1 || sh2)
				{
					FSHXKind = SHXKinds.NormSHX;
				}
					//check other bigfonts
				else if (signature.Substring(0, BIGFONT_STAMP1.Length) == BIGFONT_STAMP1)
				{
					FSHXKind = SHXKinds.BigSHX;
				}
				else if (signature.Substring(0, BIGFONT_STAMP2.Length) == BIGFONT_STAMP2)
				{
					FSHXKind = SHXKinds.UnicodeSHX;
				}
				else
				{
					return res;
				}

			}
			catch
			{
				return res;
			}
			#endregion

			// Each kind-specific reader positions the stream itself and fills FNumChars, FShapes
			// and the header metrics. Definitions other than the header are not left in memory.
			switch (FSHXKind)
			{
				case SHXKinds.NormSHX:
					ShXGetshapesinfo(reader);
					break;
				case SHXKinds.BigSHX:
					ShXGetshapesinfo_big(reader);
					break;
				case SHXKinds.UnicodeSHX:
					ShXGetshapesinfo_u(reader);
					break;
			}

			reader.Close();
			stream.Close();
			
			// LoadDone is set only on this path, after the stream has been closed.
			res = true;
			LoadDone = true;

			return res;

		}
		
		// Gets from file all shapes indexes, lengths
		private void ShXGetshapesinfo(BinaryReader reader)
		{
			// Layout read here: a 16-bit shape count at offset 28, then one (number, length) pair
			// of 16-bit values per shape, then the definitions back to back in the same order.
			// Each offset is therefore the running sum of the earlier lengths.
			int i;
			int j;
			long Position = 0; //this routine's internal position counter
			reader.BaseStream.Seek(28, SeekOrigin.Begin);
			FNumChars = reader.ReadUInt16(); //28
		
			ShXAllocateShapes(FShapes, true);
			for (i = 0; i < FNumChars; i++)
			{
				// BinaryReader reads each 16-bit value in little-endian order.
				Shapes[i].Number = reader.ReadUInt16(); //30
				Shapes[i].Bytes = reader.ReadUInt16(); //32, reads shape definition length
				// Numbers 1..255 are mapped to their position for CADCalcShapeNum. The position is
				// stored as a byte, and the value 255 written by ShXAllocateShapes means the
				// number is unused.
				if (Shapes[i].Number > 0 && Shapes[i].Number < 256)
					FShapeIndexes[Shapes[i].Number] = (byte)i;
			}
			Position = reader.BaseStream.Position;
			
			SHXShape Shape;
			bool bFind = true;
			for (i = 0; i < FNumChars; i++)
			{
				Shape = FShapes[i];
				Shape.Offset = (uint)Position;
				// Shape 0 holds the font header: a NUL-terminated name followed by the above,
				// below and modes bytes. Its bytes are read from the stream's current position.
				if (Shape.Number == 0)
				{
					bFind = false;

					byte[] def = reader.ReadBytes((int)Shape.Bytes);

					for (int k = 0; k < Shape.Bytes; k++)
					{
						Shape.Definition = Shape.Definition + (char)def[k];
					}

                    Shape.ShapeName = "";
                    for (j = 0; j < Shape.Definition.Length; j++)
                    {
                        if (Shape.Definition[j] == '\0') break;
                        Shape.ShapeName = Shape.ShapeName + Shape.Definition[j];
                    }
                    // j is the position of the NUL, so the three header bytes follow it: a
                    // 4-character name puts the NUL at 4 and the above byte at 5.
                    FAbove = (byte)Shape.Definition[j + 1];
                    FBelow = (byte)Shape.Definition[j + 2];
                    FUnused = (byte)Shape.Definition[j + 3];
				}
				Position += Shape.Bytes;
			}

			// Reads the shape names if the font has no header shape
			if (bFind)
			{
				FShapeNamesRead = bFind;
				// Each definition is read once only to take its name, cut at the first NUL or at
				// SHAPE_DEFSTRLEN characters and uppercased. Definition is then set back to null,
				// which the ShXReadpolydef readers need because they append to it.
				for (i = 0; i < NumChars; i++)
				{
					Shape = FShapes[i];
					
					j = 0;
					Shape.ShapeName = string.Empty;
				
					reader.BaseStream.Seek(Shape.Offset, SeekOrigin.Begin);
						
					byte[] defBytes = reader.ReadBytes((int)Shape.Bytes);

					for (int def = 0; def < Shape.Bytes; def++)
					{
						Shape.Definition = Shape.Definition + (char)defBytes[def];
					}
					
					for (; Shape.Definition[j] != Convert.ToChar(0x000) && j < SHAPE_DEFSTRLEN; j++)
						Shape.ShapeName = Shape.ShapeName + Convert.ToChar(Shape.Definition[j]);
					
					Shape.ShapeName = Shape.ShapeName.ToUpper();
					Shape.Definition = null;
				}

			}
		}
		
		//gets from file all BigFont shapes indexes, lengths
		private void ShXGetshapesinfo_big(BinaryReader reader)
		{
			// Layout read here: at offset 27, the entry count and the range count; then a
			// start/end pair for each range; then 8-byte index entries holding the number, the
			// length and the absolute definition offset.
			FUnicodesearched = false;
			int j;
			SHXShape CShape;
			ushort Number, byteCount;
			uint Offset, pos;
			uint ShapeCount = 0;
			uint LFinish = UInt32.MaxValue;
			reader.BaseStream.Seek(27, SeekOrigin.Begin);
			FNumChars = reader.ReadUInt16(); //27
			FShapeSubsets = reader.ReadUInt16(); //29
			// Ranges go into rows 1..64 of FRangetable, and row 0 stays unused. Ranges beyond 64
			// are still read, to keep the stream in step, but are dropped, and FShapeSubsets is
			// then capped at 64.
			for (int i = 1; i <= FShapeSubsets; i++)
			{
				ushort rangeStart = reader.ReadUInt16();
				ushort rangeEnd = reader.ReadUInt16();
				if (i < FRangetable.GetLength(0))
				{
					FRangetable[i, 1] = rangeStart;
					FRangetable[i, 2] = rangeEnd;
				}
			}
			if (FShapeSubsets >= FRangetable.GetLength(0))
				FShapeSubsets = (ushort)(FRangetable.GetLength(0) - 1);
			//Read shape number, definition size and offset of each shape up to the first definition
			while (true)
			{
				// The loop ends once the stream position passes the definition offset of the first
				// entry, which is treated as the end of the index.
				Number = reader.ReadUInt16(); //2
				byteCount = reader.ReadUInt16(); //2
				Offset = reader.ReadUInt32(); //4
				
				if (ShapeCount == 0) 
					LFinish = Offset;
				
				pos = (uint)reader.BaseStream.Position;
				
				if (pos > LFinish) break;
				
				// After the first entry, entries numbered 0 are skipped and not counted.
				if (ShapeCount > 0)
				{
					if (Number == 0) continue;
				}
				
				CShape = new SHXShape();
				CShape.ShapeName = "";
				CShape.Definition = null;
				CShape.Poly = null;
				CShape.Vert_Poly = null;
				FShapes.Add(CShape);
				CShape.Bytes = byteCount;
				CShape.Offset = Offset;
				CShape.Number = Number;
				
				// The header shape's definition is read at its offset, then the stream is moved
				// back to pos so the index can be read on.
				if (Number == 0)
				{
					reader.BaseStream.Seek(Offset, SeekOrigin.Begin);
					
					byte[] defBytes = reader.ReadBytes((int)CShape.Bytes);

					for (int def = 0; def < CShape.Bytes; def++)
					{
						CShape.Definition = CShape.Definition + (char)defBytes[def];
					}

					j = 0;
					CShape.ShapeName = "";
					for (; j < CShape.Definition.Length; j++)
					{
						if (CShape.Definition[j] == 0) break;
						CShape.ShapeName = CShape.ShapeName + CShape.Definition[j];
					}

				    // Exactly five bytes after the name's NUL mark the extended bigfont header,
				    // holding height, modes and width; otherwise the bytes are above, below and
				    // modes. For example, a 10-byte header with a 4-character name has j 4, and
				    // 10-4-1 = 5, so it is extended.
				    if (byteCount - j - 1 == 5)
				    {
					    FUnicodesearched = true;
					    FBigHeight = (byte)CShape.Definition[j + 1];
					    FUnused = (byte)CShape.Definition[j + 3];
					    FBigWidth = (byte)CShape.Definition[j + 4];
				    }
				    else
				    {
					    FAbove = (byte)CShape.Definition[j + 1];
					    FBelow = (byte)CShape.Definition[j + 2];
					    FUnused = (byte)CShape.Definition[j + 3];
				    }
				
					reader.BaseStream.Position = pos;
				}
				ShapeCount++;
			}
			// FNumChars becomes the number of entries actually kept, and sorting lets
			// CADCalcShapeNum binary-search the collection.
			FNumChars = (ushort)ShapeCount;
			//Sort the ordered array of shape indexes
			FShapes.Sort(new SHXShapeComparer());
		}

		//gets from file all Unicode shapes indexes, lengths
		private void ShXGetshapesinfo_u(BinaryReader reader)
		{
			// Layout read here: the count at offset 25, then the header entry (number, length,
			// definition), whose definition holds the name followed by five bytes: above, below,
			// modes, encoding and embedding type.
			reader.BaseStream.Seek(25, SeekOrigin.Begin);
			FNumChars = reader.ReadUInt16(); //25
			ShXAllocateShapes(FShapes, false);
			SHXShape shape = FShapes[0];
			shape.Number = reader.ReadUInt16();
			shape.Bytes = reader.ReadUInt16();
			
			byte[] defBytes = reader.ReadBytes((int)shape.Bytes);

			for (int def = 0; def < shape.Bytes; def++)
			{
				shape.Definition = shape.Definition + (char)defBytes[def];
			}

			shape.ShapeName = "";
			int j = 0;
			for (; j < shape.Definition.Length; j++)
			{
				if (shape.Definition[j] == 0) break;
				shape.ShapeName = shape.ShapeName + shape.Definition[j];
			}
			FAbove = (byte)shape.Definition[j + 1];
			FBelow = (byte)shape.Definition[j + 2];
			FUnused = (byte)shape.Definition[j + 3];
			FUnused2 = (byte)shape.Definition[j + 4];
			FTextSkew = (byte)shape.Definition[j + 5];
			// Every later entry is a number and a length followed at once by its definition. The
			// offset is therefore the current position, and the stream skips the length to reach
			// the next entry.
			for (int i = 1; i < FNumChars; i++)
			{
				shape = FShapes[i];
				shape.Number = reader.ReadUInt16();
				shape.Bytes = reader.ReadUInt16();
				shape.Offset = (uint)reader.BaseStream.Position; //always sequentially follows the next
				reader.BaseStream.Position = shape.Offset + shape.Bytes;
			}
			// Sorted only after all entries are read, so positions in FShapes no longer follow
			// file order.
			FShapes.Sort(new SHXShapeComparer());
		}
		
		//adds empty shapes to the collection
		private void ShXAllocateShapes(CADCollection<SHXShape> aShapes, bool AClearShapeIndexes)
		{
			// Only the normal loader asks for the number-to-position table to be reset to 255 (not
			// found). Every new shape starts with no name, definition or cached polygon.
			if (AClearShapeIndexes)
				for (int i = 0; i < 256; i++)
					FShapeIndexes[i] = 255;
			for (int i = 0; i < FNumChars; i++)
			{
				SHXShape Shape = new SHXShape();
				Shape.ShapeName = "";
				Shape.Definition = null;
				Shape.Poly = null;
				Shape.Vert_Poly = null;
				aShapes.Add(Shape);
			}
		}
		#endregion

		#region Shape points

		// retrieve shape points and add the underline and overline if requested
		private bool ShXGetshapepoints(ushort ShapeNumber, double InAbsX, double InAbsY, 
			bool aVertical, bool backwards, bool underline, bool strikeout, CADCollection<SHXVertex> APoints, ref double OutAbsX, ref double OutAbsY)
		{
			// Draws the shape at InAbsX, InAbsY with scale 1 through ShXDrawShape, which moves the
			// pen. On failure nothing is added and OutAbsX and OutAbsY keep their values.
			double fscale = 1;
			double AbsX = InAbsX;
			double AbsY = InAbsY;
			SHXVertex lVertex = new SHXVertex();
			bool res = ShXDrawShape(ShapeNumber, ref AbsX, ref AbsY, ref fscale, aVertical, backwards, APoints);

			if (!res)
				return false;

			OutAbsX = AbsX; // update parameters
			OutAbsY = AbsY;

			// Underline and strikeout are added per character, each as a pen-up move followed by a
			// pen-down stroke across the character's advance, shifted by VERTLFFACTOR.
			if (underline)
			{
				lVertex.penDown = false;
				lVertex.x = InAbsX - (OutAbsX - InAbsX) * VERTLFFACTOR;
				lVertex.y = -FAbove * LFFACTOR;
				lVertex.bulge = 0;
				APoints.Add(lVertex);
				lVertex.penDown = true;
				lVertex.x = OutAbsX - (OutAbsX - InAbsX) * VERTLFFACTOR;
				lVertex.y = InAbsY - FAbove * LFFACTOR;
				lVertex.bulge = 0;
				APoints.Add(lVertex);
			}

			if (strikeout)
			{
				lVertex.penDown = false;
				lVertex.x = InAbsX - (OutAbsX - InAbsX) * VERTLFFACTOR;
				lVertex.y = InAbsY + FAbove * (1f + LFFACTOR);
				lVertex.bulge = 0;
				APoints.Add(lVertex);
				lVertex.penDown = true;
				lVertex.x = OutAbsX - (OutAbsX - InAbsX) * VERTLFFACTOR;
				lVertex.y = InAbsY + FAbove * (1f + LFFACTOR);
				lVertex.bulge = 0;
				APoints.Add(lVertex);
			}
			return res;
		}

		// adds the points of the shape (cached per shape) at the current position and moves the position
		private bool ShXDrawShape(ushort ShapeNumber, ref double AbsX, ref double AbsY, ref double Scale,
			bool aVertical, bool backwards, CADCollection<SHXVertex> APoints)
		{
			SHXShape lShape;
			CADCollection<SHXVertex> lPoly;
			double lMaxY, lMinY, lMaxX, lMinX;
			bool lNoPenDown, lOverflow;
			SHXVertex lVertex = new SHXVertex();
			SHXVertex lPrev;

			// The number is turned into a position in FShapes, and ShapeNumber is reused to hold
			// that position, which the readers, the decoders and FShapesInProgress all take.
			int i = CADCalcShapeNum(ShapeNumber, FSHXKind == SHXKinds.NormSHX);
			bool Result = i >= 0;
			if (Result)
			{
				lShape = FShapes[i];
				ShapeNumber = (ushort)i;
				// The horizontal and vertical layouts are cached separately because code 14 makes
				// the decoded points depend on the orientation.
				if (aVertical)
					lPoly = lShape.Vert_Poly;
				else
					lPoly = lShape.Poly;

				if (lPoly == null)
				{
					// A shape already being decoded further up the call chain makes this call
					// fail, which stops subshape cycles such as a shape that calls itself.
					if (FShapesInProgress == null)
						FShapesInProgress = new HashSet<ushort>();
					if (!FShapesInProgress.Add(ShapeNumber))
						return false;
					lPoly = new CADCollection<SHXVertex>();
					try
					{
						switch (FSHXKind)
						{
							case SHXKinds.NormSHX:
								ShXReadpolydef(ShapeNumber);
								break;
							case SHXKinds.UnicodeSHX:
								ShXReadpolydef_u(ShapeNumber);
								break;
							case SHXKinds.BigSHX:
								ShXReadpolydef_big(ShapeNumber);
								break;
						}
						// These fields are passed to the decoder as the starting pen and scale.
						// Starting from 0, 0 and 1 makes the returned end position equal the
						// shape's advance and the returned scale the shape's own scale.
						lShape.AdvanceX = 0;
						lShape.AdvanceY = 0;
						lShape.Scale = 1;
						// Extended bigfonts use the decoder that understands their subshape
						// layout.
						if (FSHXKind == SHXKinds.BigSHX && FUnicodesearched)
							Result = ShXDecodeExtendedShape(ShapeNumber, ref lShape.AdvanceX, ref lShape.AdvanceY, ref lShape.Scale, FBigWidth, FBigHeight, aVertical, false, lPoly);
						else
							Result = ShXDecodeShape(ShapeNumber, ref lShape.AdvanceX, ref lShape.AdvanceY, ref lShape.Scale, aVertical, false, lPoly);
					}
					finally
					{
						// The in-progress mark is removed even when decoding throws.
						FShapesInProgress.Remove(ShapeNumber);
					}

					// Only a successful decode is cached; a failed one is tried again on the next
					// call.
					if (!Result)
						ClearSHXPoints(lPoly);
					else if (aVertical)
						lShape.Vert_Poly = lPoly;
					else
						lShape.Poly = lPoly;

					// extents of the drawn segments
					if (Result && lPoly.Count > 0)
					{
						// The ink extents count only segments drawn with the pen down, including
						// each segment's start point. A shape with no drawn segment gets all-zero
						// extents.
						lMaxY = -100000;
						lMinY = 100000;
						lMaxX = -100000;
						lMinX = 100000;
						lPrev = lPoly[0];
						lNoPenDown = true;
						for (i = 1; i < lPoly.Count; i++)
						{
							lVertex = lPoly[i];
							if (lVertex.penDown)
							{
								lNoPenDown = false;
								lMaxX = Max(lMaxX, lPrev.x);
								lMinX = Min(lMinX, lPrev.x);
								lMaxY = Max(lMaxY, lPrev.y);
								lMinY = Min(lMinY, lPrev.y);
								lMaxX = Max(lMaxX, lVertex.x);
								lMinX = Min(lMinX, lVertex.x);
								lMaxY = Max(lMaxY, lVertex.y);
								lMinY = Min(lMinY, lVertex.y);
							}
							lPrev = lVertex;
						}
						if (lNoPenDown)
						{
							lShape.MinX = 0;
							lShape.MaxX = 0;
							lShape.MaxY = 0;
							lShape.MinY = 0;
						}
						else
						{
							lShape.MinX = lMinX;
							lShape.MaxX = lMaxX;
							lShape.MaxY = lMaxY;
							lShape.MinY = lMinY;
						}
					}
					// The definition text is dropped once decoded; from now on the cached polygon
					// serves this orientation.
					if (lShape.Definition != null)
						lShape.Definition = null;
				}

				// A shape that decodes to no points counts as not drawn, so callers fall back to
				// shape 63.
				if (lPoly.Count > 0)
				{
					// A magnitude above 90000 can only be the -100000 starting value the decoders
					// write, so after the points are placed, MaxY and MinY are reset to 0.
					lOverflow = Math.Abs(lShape.MaxY) > 90000;
					for (i = 0; i < lPoly.Count; i++)
					{
						lVertex.penDown = lPoly[i].penDown;
						lVertex.bulge = lPoly[i].bulge;
						// Cached points are in shape units measured from the origin. They are
						// scaled by the caller's Scale and moved to the pen: a cached point (4, 6)
						// with Scale 2 at pen (10, 0) lands at (18, 12).
						lVertex.x = AbsX + lPoly[i].x * Scale;
						lVertex.y = AbsY + lPoly[i].y * Scale;
						APoints.Add(lVertex);
					}
					if (lOverflow && Math.Abs(lShape.MaxY) > 90000)
					{
						lShape.MaxY = 0;
						lShape.MinY = 0;
					}
					// The pen moves by the shape's advance times its own scale, and the caller's
					// scale is multiplied by the shape's scale, so scale changes made inside a
					// subshape carry over to the parent shape.
					AbsX = AbsX + lShape.AdvanceX * lShape.Scale;
					AbsY = AbsY + lShape.AdvanceY * lShape.Scale;
					Scale = Scale * lShape.Scale;
				}
				else
					Result = false;
			}
			return Result;
		}

		// decodes the definition bytes of a shape into points
		private bool ShXDecodeShape(ushort ShapeNumber, ref double InAbsX, ref double InAbsY, ref double HeightScale, 
			bool aVertical, bool backwards, CADCollection<SHXVertex> APoints)
		{
			// Interprets the definition bytes from StartPosition on. Bytes below 0x10 are
			// commands, with operand bytes after them; any other byte is a vector whose high
			// nibble is a length and whose low nibble is one of 16 directions. Points are appended
			// relative to InAbsX, InAbsY, and on return these hold the end pen position while
			// HeightScale holds the final scale.
			double AbsX, AbsY;
			bool PenDown = false;
			bool Result = false;
			SHXShape CShape;

			// ShapeNumber is a position in FShapes here, not a character code.
			if (ShapeNumber > FShapes.Count-1) return Result;

			double[,] origins = new double[4, 3];
			SHXShape lShape = FShapes[ShapeNumber];
			// The bytes are read from a clone of the shape, while the original's extents are reset
			// to sentinels for ShXDrawShape to overwrite.
			CShape = (SHXShape)lShape.Clone();
			lShape.MaxY = -100000;
			lShape.MinY = 100000;
			lShape.MaxX = 0;

			AbsX = InAbsX;
			AbsY = InAbsY;
			// A pen-up point at the start position anchors the polyline, so every decoded shape
			// has at least one point.
			ShXPosition(0, 0, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);

			bool bDisabledrawing = false;
			int OrigIndex = 0;
			// JmpCount starts just after the name's NUL, as set by the ShXReadpolydef readers.
			int JmpCount = CShape.StartPosition;
			PenDown = true;

			// Reading past the end of Definition returns 0 from ShXReadFileChar, which ends the
			// shape just like an explicit code 0.
			while (JmpCount < CShape.Bytes)
			{
				byte shxCode = ShXReadFileChar(ref JmpCount, CShape);
				if (shxCode < 0x10)
				{
					bool bClockwise;
					ushort DoubleByte;
					sbyte X_, Y_;
					int Flags, Octant, OctantVal, EndOctant, StartOffset, EndOffset, RadiusHigh;
					double Radius, Bulge, CenterX, CenterY, SavedX, SavedY, StartAngle, EndAngle, WR, ResAng, SpanAngle, StartAngleInRadians, EndAngleInRadians;

					switch (shxCode)
					{
						case 0: //end of shape
							Result = true;
							InAbsX = AbsX;
							InAbsY = AbsY;
							return Result;
						case 1: //start drawing
							if (!bDisabledrawing)
							{
								PenDown = true;
							}
							break;
						case 2: //stop drawing
							if (!bDisabledrawing)
							{
								PenDown = false;
							}
							break;
						// A zero divisor is ignored. For example, codes 4,2 and then 3,10 turn a
						// scale of 1 into 0.2.
						case 3: //divide scale by next byte
							shxCode = ShXReadFileChar(ref JmpCount, CShape);
							if (!bDisabledrawing && shxCode != 0)
							{
								HeightScale = HeightScale / shxCode;
							}
							break;
						case 4: //multiply scale by the next byte
							shxCode = ShXReadFileChar(ref JmpCount, CShape);
							if (!bDisabledrawing)
							{
								HeightScale = HeightScale * shxCode;
							}
							break;
						// The stack holds at most three positions because row 0 of origins is
						// never used. Extra pushes, and pops on an empty stack, are ignored.
						case 5: //push current X,Y in memory
							if (!bDisabledrawing && OrigIndex < origins.GetLength(0) - 1)
							{
								OrigIndex++;
								origins[OrigIndex, 1] = AbsX;
								origins[OrigIndex, 2] = AbsY;
							}
							break;
						case 6: // pop X,Y out of memory
							if (!bDisabledrawing && OrigIndex > 0)
							{
								AbsX = origins[OrigIndex, 1];
								AbsY = origins[OrigIndex, 2];
								OrigIndex--;
								// Restoring a position adds a pen-up point there, so the next
								// stroke starts from it.
								ShXPosition(APoints, AbsX, AbsY);
							}
							break;
						case 7: //subshape
							// Normal fonts name the subshape in one byte; bigfonts and unicode
							// fonts use two, high byte first, so 0x81 followed by 0x40 gives
							// 0x8140.
							shxCode = ShXReadFileChar(ref JmpCount, CShape);
							if (FSHXKind == SHXKinds.UnicodeSHX || FSHXKind == SHXKinds.BigSHX)
							{
								DoubleByte = (ushort)(256 * shxCode);
								shxCode = ShXReadFileChar(ref JmpCount, CShape);
								DoubleByte += shxCode;
							}
							else
								DoubleByte = shxCode;
							if (!bDisabledrawing)
							{
								// The subshape is drawn into the same point list at the current
								// pen and moves the pen. If it fails, this shape fails too.
								Result = ShXDrawShape(DoubleByte, ref AbsX, ref AbsY, ref HeightScale, aVertical, backwards, APoints);
								if (!Result) return Result;
							}
							break;
						// Operands are signed bytes, so 0xFF means -1, and both are multiplied by
						// the current scale.
						case 8: //X-Y delta
							X_ = (sbyte)ShXReadFileChar(ref JmpCount, CShape);
							shxCode = ShXReadFileChar(ref JmpCount, CShape);
							Y_ = (sbyte)shxCode;
							if (!bDisabledrawing)
							{
								ShXPosition(X_, Y_, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							}
							break;
						case 9: // multiple X-Y
							X_ = (sbyte)ShXReadFileChar(ref JmpCount, CShape);
							shxCode = ShXReadFileChar(ref JmpCount, CShape);
							Y_ = (sbyte)shxCode;
							// Pairs repeat until a 0,0 pair, which is consumed without drawing.
							while (X_ != 0 || Y_ != 0)
							{
								if (!bDisabledrawing)
								{
									ShXPosition(X_, Y_, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
								}
								X_ = (sbyte)ShXReadFileChar(ref JmpCount, CShape);
								shxCode = ShXReadFileChar(ref JmpCount, CShape);
								Y_ = (sbyte)shxCode;
							}
							break;
						// Octant arc: a radius byte, then a flag byte in which bit 0x80 means
						// clockwise, the high nibble gives the start octant and the low nibble the
						// number of octants swept. For example, 0x12 starts at octant 1 (45
						// degrees) and sweeps 2 octants counterclockwise to octant 3; the bulge is
						// tan(2 * pi / 16), about 0.414, the tangent of a quarter of the 90 degree
						// sweep.
						case 10: //Octant arc definitions
							Radius = ShXReadFileChar(ref JmpCount, CShape) * HeightScale;
							shxCode = ShXReadFileChar(ref JmpCount, CShape);
							if (!bDisabledrawing)
							{
								bClockwise = Convert.ToBoolean(shxCode & 0x80);
								if (bClockwise)
									Flags = shxCode - 0x80;
								else
									Flags = shxCode;
								Flags = Math.Abs(Flags);
								Octant = Flags / 0x10;
								OctantVal = Flags % 0x10;
								if (bClockwise)
									EndOctant = Octant - OctantVal;
								else
									EndOctant = Octant + OctantVal;
								// The pen lies on the circle at the start octant's angle, so the
								// centre is found by stepping back from the pen by the radius in
								// that direction.
								CenterX = AbsX - Radius * Math.Cos(Octant * Math.PI / 4);
								CenterY = AbsY - Radius * Math.Sin(Octant * Math.PI / 4);
								if (OctantVal != 0)
								{
									if (bClockwise)
										Bulge = -Math.Tan(OctantVal * Math.PI / 16);
									else
										Bulge = Math.Tan(OctantVal * Math.PI / 16);
									// The end point lies on the same circle at the end octant's
									// angle; octant 3, for example, is 135 degrees.
									AbsX = CenterX + Radius * Math.Cos(EndOctant * Math.PI / 4);
									AbsY = CenterY + Radius * Math.Sin(EndOctant * Math.PI / 4);
									ShXPosition(AbsX, AbsY, Bulge, APoints, PenDown);
								}
								else
								{
									// A sweep of 0 means a full circle. It is emitted as two half
									// circles with a bulge of magnitude 1, ending back at the
									// starting point.
									if (bClockwise)
									{
										Bulge = 1;
										EndOctant = Octant - 4;
									}
									else
									{
										Bulge = -1;
										EndOctant = Octant + 4;
									}
									SavedX = AbsX;
									SavedY = AbsY;
									AbsX = CenterX + Radius * Math.Cos(EndOctant * Math.PI / 4);
									AbsY = CenterY + Radius * Math.Sin(EndOctant * Math.PI / 4);
									ShXPosition(AbsX, AbsY, Bulge, APoints, PenDown);
									AbsX = SavedX;
									AbsY = SavedY;
									ShXPosition(AbsX, AbsY, Bulge, APoints, PenDown);
								}
							}
							break;
						// Fractional arc: a start offset, an end offset, the radius high and low
						// bytes, then the same flag byte as code 10. Offsets are in 1/256 of an
						// octant and are rounded up to whole degrees: a start offset of 128 gives
						// 22.5, rounded to 23 degrees. An end offset of 0 counts as a full 45
						// degrees, and a sweep nibble of 0 counts as 8 octants.
						case 11: // fractional arcs
							StartOffset = ShXReadFileChar(ref JmpCount, CShape);
							EndOffset = ShXReadFileChar(ref JmpCount, CShape);
							RadiusHigh = ShXReadFileChar(ref JmpCount, CShape);
							Radius = (RadiusHigh * 256 + ShXReadFileChar(ref JmpCount, CShape)) * HeightScale;
							shxCode = ShXReadFileChar(ref JmpCount, CShape);
							if (!bDisabledrawing)
							{
								bClockwise = Convert.ToBoolean(shxCode & 0x80);
								if (bClockwise)
									Flags = shxCode - 0x80;
								else
									Flags = shxCode;
								Octant = Flags / 0x10;
								OctantVal = Flags % 0x10;
								StartAngle = 45 * Octant;
								if (OctantVal == 0)
									OctantVal = 8;
								EndAngle = 45.0 * (OctantVal - 1);
								WR = StartOffset * 45.0 / 256.0;
								ResAng = Math.Ceiling(WR);
								WR = EndOffset * 45.0 / 256.0;
								SpanAngle = Math.Ceiling(WR);
								if (SpanAngle < 0.9) SpanAngle = 45;
								if (bClockwise)
									StartAngleInRadians = StartAngle - ResAng;
								else
									StartAngleInRadians = StartAngle + ResAng;
								StartAngleInRadians = StartAngleInRadians * Math.PI / 180;
								WR = EndAngle + SpanAngle;
								if (bClockwise)
									EndAngleInRadians = StartAngle - WR;
								else
									EndAngleInRadians = StartAngle + WR;
								EndAngleInRadians = EndAngleInRadians * Math.PI / 180;
								// The chord end is found from the two angles, and the bulge is the
								// tangent of a quarter of the signed sweep, the same convention
								// the other arc codes use.
								WR = EndAngleInRadians - StartAngleInRadians;
								AbsX = AbsX + Radius * (Math.Cos(EndAngleInRadians) - Math.Cos(StartAngleInRadians));
								AbsY = AbsY + Radius * (Math.Sin(EndAngleInRadians) - Math.Sin(StartAngleInRadians));
								Bulge = Math.Tan(0.25 * WR);
								ShXPosition(AbsX, AbsY, Bulge, APoints, PenDown);
							}
							break;
						// Bulged arc: signed dx and dy, then a signed bulge byte divided by 127,
						// so 127 gives a half circle and 0 a straight line.
						case 12: //bulged arc
							X_ = (sbyte)ShXReadFileChar(ref JmpCount, CShape);
							Y_ = (sbyte)ShXReadFileChar(ref JmpCount, CShape);
							shxCode = ShXReadFileChar(ref JmpCount, CShape);
							Bulge = ((sbyte)shxCode) / 127.0;
							if (!bDisabledrawing)
							{
								AbsX = AbsX + X_ * HeightScale;
								AbsY = AbsY + Y_ * HeightScale;
								ShXPosition(AbsX, AbsY, Bulge, APoints, PenDown);
							}
							break;
						// dx, dy, bulge triples repeat until a 0,0 pair; no bulge byte is read for
						// that terminating pair.
						case 13: //multiple bulged arc vectors
							do 
							{
								X_ = (sbyte)ShXReadFileChar(ref JmpCount, CShape);
								shxCode = ShXReadFileChar(ref JmpCount, CShape);
								Y_ = (sbyte)shxCode;
								if (X_ == 0 && Y_ == 0) break;
								shxCode = ShXReadFileChar(ref JmpCount, CShape);
								Bulge = ((sbyte)shxCode) / 127.0;
								AbsX = AbsX + X_ * HeightScale;
								AbsY = AbsY + Y_ * HeightScale;
								if (!bDisabledrawing)
								{
									ShXPosition(AbsX, AbsY, Bulge, APoints, PenDown);
								}
							} 
							while (!Result);
							break;
						// Code 14 makes the command that follows it run only for vertical text.
						case 14: //process the next command only for vertical text
							bDisabledrawing = !aVertical;
							break;
					}
					// Clears the skip flag after every command except code 14 itself. The test
					// looks at the last byte held in shxCode, which may be an operand rather than
					// the command.
					if (shxCode != 14)
					{
						bDisabledrawing = false;
					}
				}
				else if (bDisabledrawing)
				{
					// A vector byte that follows code 14 in horizontal text is consumed without
					// moving the pen.
					bDisabledrawing = false;
				}
				else
				{
					// Vector byte example: 0x34 gives length 3 in direction 4, a move of (0, 3),
					// and odd directions use half steps, so 0x21 moves (2, 1). Length comes from
					// an integer division, done before the conversion to double.
					double Length = shxCode / 16;
					switch (shxCode % 16)
					{
						case 0:
							ShXPosition(Length, 0, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 1:
							ShXPosition(Length, Length / 2, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 2:
							ShXPosition(Length, Length, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 3:
							ShXPosition(Length / 2, Length, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 4:
							ShXPosition(0, Length, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 5:
							ShXPosition(-Length / 2, Length, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 6:
							ShXPosition(-Length, Length, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 7:
							ShXPosition(-Length, Length / 2, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 8:
							ShXPosition(-Length, 0, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 9:
							ShXPosition(-Length, -Length / 2, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 10:
							ShXPosition(-Length, -Length, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 11:
							ShXPosition(-Length / 2, -Length, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 12:
							ShXPosition(0, -Length, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 13:
							ShXPosition(Length / 2, -Length, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 14:
							ShXPosition(Length, -Length, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 15:
							ShXPosition(Length, -Length / 2, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
					}
				}
			}
			Result = true;
			InAbsX = AbsX;
			InAbsY = AbsY;
			return Result;
		}

		// decodes the definition bytes of a shape of an extended bigfont into points
		private bool ShXDecodeExtendedShape(ushort ShapeNumber, ref double InAbsX, ref double InAbsY, ref double HeightScale,
			byte aWidth, byte aHeight, bool aVertical, bool backwards, CADCollection<SHXVertex> APoints)
		{
			// Decodes with the same commands as ShXDecodeShape. Only code 7 differs, using its own
			// layout for fonts with the extended bigfont header.
			double AbsX, AbsY;
			bool PenDown = false;
			bool Result = false;
			SHXShape CShape;

			if (ShapeNumber > FShapes.Count - 1) return Result;

			double[,] origins = new double[4, 3];
			SHXShape lShape = FShapes[ShapeNumber];
			CShape = (SHXShape)lShape.Clone();
			lShape.MaxY = -100000;
			lShape.MinY = 100000;
			lShape.MaxX = 0;

			AbsX = InAbsX;
			AbsY = InAbsY;
			ShXPosition(0, 0, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);

			bool bDisabledrawing = false;
			int OrigIndex = 0;
			int JmpCount = CShape.StartPosition;
			PenDown = true;

			while (JmpCount < CShape.Bytes)
			{
				byte shxCode = ShXReadFileChar(ref JmpCount, CShape);
				if (shxCode < 0x10)
				{
					bool bClockwise;
					ushort DoubleByte;
					sbyte X_, Y_;
					byte OriginX, OriginY, SubWidth, SubHeight;
					int Flags, Octant, OctantVal, EndOctant, StartOffset, EndOffset, RadiusHigh;
					double Radius, Bulge, CenterX, CenterY, SavedX, SavedY, StartAngle, EndAngle, WR, ResAng, SpanAngle, StartAngleInRadians, EndAngleInRadians;

					switch (shxCode)
					{
						case 0: //end of shape
							Result = true;
							InAbsX = AbsX;
							InAbsY = AbsY;
							return Result;
						case 1: //start drawing
							if (!bDisabledrawing)
							{
								PenDown = true;
							}
							break;
						case 2: //stop drawing
							if (!bDisabledrawing)
							{
								PenDown = false;
							}
							break;
						case 3: //divide scale by next byte
							shxCode = ShXReadFileChar(ref JmpCount, CShape);
							if (!bDisabledrawing && shxCode != 0)
							{
								HeightScale = HeightScale / shxCode;
							}
							break;
						case 4: //multiply scale by the next byte
							shxCode = ShXReadFileChar(ref JmpCount, CShape);
							if (!bDisabledrawing)
							{
								HeightScale = HeightScale * shxCode;
							}
							break;
						case 5: //push current X,Y in memory
							if (!bDisabledrawing && OrigIndex < origins.GetLength(0) - 1)
							{
								OrigIndex++;
								origins[OrigIndex, 1] = AbsX;
								origins[OrigIndex, 2] = AbsY;
							}
							break;
						case 6: // pop X,Y out of memory
							if (!bDisabledrawing && OrigIndex > 0)
							{
								AbsX = origins[OrigIndex, 1];
								AbsY = origins[OrigIndex, 2];
								OrigIndex--;
								ShXPosition(APoints, AbsX, AbsY);
							}
							break;
						case 7: //subshape
							// In the extended layout, the byte just read is skipped. Then come the
							// subshape number (high byte, then low), its origin X and Y, and its
							// width and height bytes.
							shxCode = ShXReadFileChar(ref JmpCount, CShape);
							if (FSHXKind == SHXKinds.BigSHX && FUnicodesearched)
							{
								shxCode = ShXReadFileChar(ref JmpCount, CShape);
								DoubleByte = (ushort)(256 * shxCode);
								shxCode = ShXReadFileChar(ref JmpCount, CShape);
								DoubleByte += shxCode;
								OriginX = ShXReadFileChar(ref JmpCount, CShape);
								OriginY = ShXReadFileChar(ref JmpCount, CShape);
								SubWidth = ShXReadFileChar(ref JmpCount, CShape);
								SubHeight = ShXReadFileChar(ref JmpCount, CShape);
								// The origin is taken as an absolute position scaled by the
								// current scale, so the subshape starts there rather than at the
								// current pen.
								AbsX = OriginX * HeightScale;
								AbsY = OriginY * HeightScale;
								int SubIndex = CADCalcShapeNum(DoubleByte, FSHXKind == SHXKinds.NormSHX);
								if (SubIndex < 0)
									return false;
								ushort SubPos = (ushort)SubIndex;
								if (FShapesInProgress == null)
									FShapesInProgress = new HashSet<ushort>();
								if (!FShapesInProgress.Add(SubPos))
									return false;
								// SubLoaded is true when the subshape's definition is not yet in
								// memory. In that case it is read for this decode and dropped
								// again afterwards, while FShapesInProgress blocks a subshape that
								// leads back to itself.
								bool SubLoaded = FShapes[SubPos].Definition == null;
								try
								{
									if (SubLoaded)
										ShXReadpolydef_big(SubPos);
									// The subshape is decoded straight into this shape's point
									// list, bypassing the ShXDrawShape cache.
									Result = ShXDecodeExtendedShape(SubPos, ref AbsX, ref AbsY, ref HeightScale, SubWidth, SubHeight, aVertical, backwards, APoints);
								}
								finally
								{
									if (SubLoaded)
										FShapes[SubPos].Definition = null;
									FShapesInProgress.Remove(SubPos);
								}
								if (!Result) return Result;
							}
							else
							{
								if (FSHXKind == SHXKinds.UnicodeSHX || FSHXKind == SHXKinds.BigSHX)
								{
									DoubleByte = (ushort)(256 * shxCode);
									shxCode = ShXReadFileChar(ref JmpCount, CShape);
									DoubleByte += shxCode;
								}
								else
									DoubleByte = shxCode;
								if (!bDisabledrawing)
								{
									Result = ShXDrawShape(DoubleByte, ref AbsX, ref AbsY, ref HeightScale, aVertical, backwards, APoints);
									if (!Result) return Result;
								}
							}
							break;
						case 8: //X-Y delta
							X_ = (sbyte)ShXReadFileChar(ref JmpCount, CShape);
							shxCode = ShXReadFileChar(ref JmpCount, CShape);
							Y_ = (sbyte)shxCode;
							if (!bDisabledrawing)
							{
								ShXPosition(X_, Y_, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							}
							break;
						case 9: // multiple X-Y
							X_ = (sbyte)ShXReadFileChar(ref JmpCount, CShape);
							shxCode = ShXReadFileChar(ref JmpCount, CShape);
							Y_ = (sbyte)shxCode;
							while (X_ != 0 || Y_ != 0)
							{
								if (!bDisabledrawing)
								{
									ShXPosition(X_, Y_, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
								}
								X_ = (sbyte)ShXReadFileChar(ref JmpCount, CShape);
								shxCode = ShXReadFileChar(ref JmpCount, CShape);
								Y_ = (sbyte)shxCode;
							}
							break;
						case 10: //Octant arc definitions
							Radius = ShXReadFileChar(ref JmpCount, CShape) * HeightScale;
							shxCode = ShXReadFileChar(ref JmpCount, CShape);
							if (!bDisabledrawing)
							{
								bClockwise = Convert.ToBoolean(shxCode & 0x80);
								if (bClockwise)
									Flags = shxCode - 0x80;
								else
									Flags = shxCode;
								Flags = Math.Abs(Flags);
								Octant = Flags / 0x10;
								OctantVal = Flags % 0x10;
								if (bClockwise)
									EndOctant = Octant - OctantVal;
								else
									EndOctant = Octant + OctantVal;
								CenterX = AbsX - Radius * Math.Cos(Octant * Math.PI / 4);
								CenterY = AbsY - Radius * Math.Sin(Octant * Math.PI / 4);
								if (OctantVal != 0)
								{
									if (bClockwise)
										Bulge = -Math.Tan(OctantVal * Math.PI / 16);
									else
										Bulge = Math.Tan(OctantVal * Math.PI / 16);
									AbsX = CenterX + Radius * Math.Cos(EndOctant * Math.PI / 4);
									AbsY = CenterY + Radius * Math.Sin(EndOctant * Math.PI / 4);
									ShXPosition(AbsX, AbsY, Bulge, APoints, PenDown);
								}
								else
								{
									if (bClockwise)
									{
										Bulge = 1;
										EndOctant = Octant - 4;
									}
									else
									{
										Bulge = -1;
										EndOctant = Octant + 4;
									}
									SavedX = AbsX;
									SavedY = AbsY;
									AbsX = CenterX + Radius * Math.Cos(EndOctant * Math.PI / 4);
									AbsY = CenterY + Radius * Math.Sin(EndOctant * Math.PI / 4);
									ShXPosition(AbsX, AbsY, Bulge, APoints, PenDown);
									AbsX = SavedX;
									AbsY = SavedY;
									ShXPosition(AbsX, AbsY, Bulge, APoints, PenDown);
								}
							}
							break;
						case 11: // fractional arcs
							StartOffset = ShXReadFileChar(ref JmpCount, CShape);
							EndOffset = ShXReadFileChar(ref JmpCount, CShape);
							RadiusHigh = ShXReadFileChar(ref JmpCount, CShape);
							Radius = (RadiusHigh * 256 + ShXReadFileChar(ref JmpCount, CShape)) * HeightScale;
							shxCode = ShXReadFileChar(ref JmpCount, CShape);
							if (!bDisabledrawing)
							{
								bClockwise = Convert.ToBoolean(shxCode & 0x80);
								if (bClockwise)
									Flags = shxCode - 0x80;
								else
									Flags = shxCode;
								Octant = Flags / 0x10;
								OctantVal = Flags % 0x10;
								StartAngle = 45 * Octant;
								if (OctantVal == 0)
									OctantVal = 8;
								EndAngle = 45.0 * (OctantVal - 1);
								WR = StartOffset * 45.0 / 256.0;
								ResAng = Math.Ceiling(WR);
								WR = EndOffset * 45.0 / 256.0;
								SpanAngle = Math.Ceiling(WR);
								if (SpanAngle < 0.9) SpanAngle = 45;
								if (bClockwise)
									StartAngleInRadians = StartAngle - ResAng;
								else
									StartAngleInRadians = StartAngle + ResAng;
								StartAngleInRadians = StartAngleInRadians * Math.PI / 180;
								WR = EndAngle + SpanAngle;
								if (bClockwise)
									EndAngleInRadians = StartAngle - WR;
								else
									EndAngleInRadians = StartAngle + WR;
								EndAngleInRadians = EndAngleInRadians * Math.PI / 180;
								WR = EndAngleInRadians - StartAngleInRadians;
								AbsX = AbsX + Radius * (Math.Cos(EndAngleInRadians) - Math.Cos(StartAngleInRadians));
								AbsY = AbsY + Radius * (Math.Sin(EndAngleInRadians) - Math.Sin(StartAngleInRadians));
								Bulge = Math.Tan(0.25 * WR);
								ShXPosition(AbsX, AbsY, Bulge, APoints, PenDown);
							}
							break;
						case 12: //bulged arc
							X_ = (sbyte)ShXReadFileChar(ref JmpCount, CShape);
							Y_ = (sbyte)ShXReadFileChar(ref JmpCount, CShape);
							shxCode = ShXReadFileChar(ref JmpCount, CShape);
							Bulge = ((sbyte)shxCode) / 127.0;
							if (!bDisabledrawing)
							{
								AbsX = AbsX + X_ * HeightScale;
								AbsY = AbsY + Y_ * HeightScale;
								ShXPosition(AbsX, AbsY, Bulge, APoints, PenDown);
							}
							break;
						case 13: //multiple bulged arc vectors
							do
							{
								X_ = (sbyte)ShXReadFileChar(ref JmpCount, CShape);
								shxCode = ShXReadFileChar(ref JmpCount, CShape);
								Y_ = (sbyte)shxCode;
								if (X_ == 0 && Y_ == 0) break;
								shxCode = ShXReadFileChar(ref JmpCount, CShape);
								Bulge = ((sbyte)shxCode) / 127.0;
								AbsX = AbsX + X_ * HeightScale;
								AbsY = AbsY + Y_ * HeightScale;
								if (!bDisabledrawing)
								{
									ShXPosition(AbsX, AbsY, Bulge, APoints, PenDown);
								}
							}
							while (true);
							break;
						case 14: //process the next command only for vertical text
							bDisabledrawing = !aVertical;
							break;
					}
					if (shxCode != 14)
					{
						bDisabledrawing = false;
					}
				}
				else if (bDisabledrawing)
				{
					bDisabledrawing = false;
				}
				else
				{
					double Length = shxCode / 16;
					switch (shxCode % 16)
					{
						case 0:
							ShXPosition(Length, 0, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 1:
							ShXPosition(Length, Length / 2, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 2:
							ShXPosition(Length, Length, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 3:
							ShXPosition(Length / 2, Length, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 4:
							ShXPosition(0, Length, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 5:
							ShXPosition(-Length / 2, Length, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 6:
							ShXPosition(-Length, Length, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 7:
							ShXPosition(-Length, Length / 2, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 8:
							ShXPosition(-Length, 0, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 9:
							ShXPosition(-Length, -Length / 2, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 10:
							ShXPosition(-Length, -Length, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 11:
							ShXPosition(-Length / 2, -Length, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 12:
							ShXPosition(0, -Length, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 13:
							ShXPosition(Length / 2, -Length, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 14:
							ShXPosition(Length, -Length, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
						case 15:
							ShXPosition(Length, -Length / 2, HeightScale, APoints, ref AbsX, ref AbsY, PenDown);
							break;
					}
				}
			}
			Result = true;
			InAbsX = AbsX;
			InAbsY = AbsY;
			return Result;
		}
		
		// check if the range of the #shape number is in any of the shape defined ranges
		internal bool ShXIndexrange(byte number)
		{
			// True when the byte lies inside any stored start..end range, both ends included. A
			// font with no ranges, such as a normal font, always gives false.
			for (int i = 1; i <= FShapeSubsets; i++)
			{
				if (number >= FRangetable[i, 1] && number <= FRangetable[i, 2])
				{
					return true;
				}
			}
			return false;
		}
		
		// check if the range of the #shape number is in any of the shape defined ranges
		internal bool ShXIndexrange(ushort number)
		{
			// Only the high byte is tested, so 0x82A0 is checked as 0x82.
			int DoubleBuff = number >> 8;
			for (int i = 1; i <= FShapeSubsets; i++)
			{
				if (DoubleBuff >= FRangetable[i, 1] && DoubleBuff <= FRangetable[i, 2])
				{
					return true;
				}
			}
			return false;
		}

		// retrieve shape points scaled by HeightScale and placed at InAbsX, InAbsY
		private bool ShXGetshapepoints(ushort ShapeNumber, double InAbsX, double InAbsY, double HeightScale, bool aVertical, bool backwards, bool underline, bool strikeout,
			CADCollection<SHXVertex> APoints, ref double OutAbsX, ref double OutAbsY)
		{
			// Draws the shape at the origin into a temporary list, then scales every point by
			// HeightScale and moves it to InAbsX, InAbsY. This sizes normal-font characters to a
			// big font: with ratio 3, a local end of (10, 0) drawn from (100, 0) becomes (130, 0).
			CADCollection<SHXVertex> aPoly = new CADCollection<SHXVertex>();

			try
			{
				// OutAbsX and OutAbsY are passed as the end variables, so a failed draw leaves
				// them as the caller gave them. They are rescaled below only when points were
				// produced.
				bool success = ShXGetshapepoints(ShapeNumber, 0, 0, aVertical, backwards, underline, strikeout, aPoly, ref OutAbsX, ref OutAbsY);
				if (aPoly.Count > 0)
				{
					for (int i = 0; i < aPoly.Count; i++)
					{
						SHXVertex point = aPoly[i];
						point.x = InAbsX + point.x * HeightScale;
						point.y = InAbsY + point.y * HeightScale;
						APoints.Add(point);
					}
					OutAbsX = InAbsX + OutAbsX * HeightScale;
					OutAbsY = InAbsY + OutAbsY * HeightScale;
				}

				return success;
			}
			finally
			{
				aPoly.Clear();

			}

		}

		#endregion

		#region Read Shape
		
		// Read a single FULL shape from the file
		// Shape's cache index
		private void ShXReadpolydef_u(ushort ShapeNumber)
		{
			// Reads one shape's definition from the font file at its stored offset into
			// Definition, one char per byte, and sets StartPosition to the first byte after the
			// name's NUL, where the decoders begin.
			if (!File.Exists(FFontPath))
				return;

			// ShapeNumber is a position in FShapes. An out-of-range position or a missing file
			// leaves the shape unchanged.
			if (ShapeNumber > FShapes.Count-1) return;

			int i = 0;
			SHXShape shape;

            FileStream stream = File.OpenRead(FFontPath);
            BinaryReader reader = new BinaryReader(stream);

			shape = FShapes[ShapeNumber];
            reader.BaseStream.Position = shape.Offset;

			byte[] defBytes = reader.ReadBytes((int)shape.Bytes);

			// Definition is appended to, so it is expected to be null before this call.
			for (int def = 0; def < shape.Bytes; def++)
			{
				shape.Definition = shape.Definition +  (char)defBytes[def];
			}

			shape.ShapeName = "";
			for (; i < shape.Definition.Length; i++)
			{
				if (shape.Definition[i] == 0)
					break;
				shape.ShapeName = shape.ShapeName + shape.Definition[i];
			}
			shape.StartPosition = i + 1;
			reader.Close();
			stream.Close();

		}
		
		/// <summary>
		/// Reads the same way as ShXReadpolydef_u, for bigfont shapes whose offset comes from their
		/// index entry.
		/// </summary>
		private void ShXReadpolydef_big(ushort ShapeNumber)
		{
			if (!File.Exists(FFontPath))
				return;

			if (ShapeNumber > FShapes.Count-1) return;

			int i = 0;
			SHXShape shape;

            FileStream stream = File.OpenRead(FFontPath);
            BinaryReader reader = new BinaryReader(stream);

			shape = FShapes[ShapeNumber];
			stream.Position = shape.Offset;

			byte[] defBytes = reader.ReadBytes((int)shape.Bytes);

			for (int def = 0; def < shape.Bytes; def++)
			{
				shape.Definition = shape.Definition + (char)defBytes[def];
			}

			shape.ShapeName = "";
			for (; i < shape.Definition.Length; i++)
			{
				if (shape.Definition[i] == 0)
					break;
				shape.ShapeName = shape.ShapeName + shape.Definition[i];
			}
			shape.StartPosition = i + 1;
			reader.Close();
			stream.Close();
		}
		
		// Read a single FULL shape from the file and updates all the shape struct accordingly
		// Shape's cache index
		private void ShXReadpolydef(ushort ShapeNumber)
		{
			// Same steps for normal fonts, whose offsets were summed from the definition lengths
			// when the font was loaded.
			if (!File.Exists(FFontPath))
				return;

			if (ShapeNumber > FShapes.Count-1) return;

			int i;
			SHXShape shape = FShapes[ShapeNumber];

            FileStream stream = File.OpenRead(FFontPath);
            BinaryReader reader = new BinaryReader(stream);


			reader.BaseStream.Position = shape.Offset;

			byte[] defBytes = reader.ReadBytes((int)shape.Bytes);
			
			for (int def = 0; def < shape.Bytes; def++)
			{
				shape.Definition = shape.Definition + (char)defBytes[def];
			}

			i = 0;
			shape.ShapeName = "";
			for (; i < shape.Definition.Length; i++)
			{
				if (shape.Definition[i] == 0)
					break;
				shape.ShapeName = shape.ShapeName + shape.Definition[i];
			}
			shape.StartPosition = i + 1;
			reader.Close();
			stream.Close();
		}
		#endregion
		
		#region check index by char number
		// calculate the index of a char based on it's number - if < 256 calc index by ShapeIndexes, otherwise by binary search in the sorted shapes
		// shape number
		// is normal shx version - simple analize
		private int CADCalcShapeNum(ushort ShapeNumber, bool isNormalSHX)
		{
			int Low, High, Mid;
			int foundPos = -1;
			
			if (isNormalSHX)
			{
				// Normal fonts: a number outside 1..255, or one marked 255 in FShapeIndexes, is
				// not found and gives -1.
				if (ShapeNumber < 1 || ShapeNumber > 255)
					return foundPos;

				foundPos = FShapeIndexes[ShapeNumber];
				if (foundPos == 255)
					foundPos = -1;
				
				return foundPos;
			}

			// Other kinds: a binary search over the first FNumChars shapes, which must be sorted
			// by Number. For example, searching numbers 0, 0x8140, 0x8141, 0x8150 for 0x8141: Mid
			// 1 is smaller, so Low becomes 2; Mid 2 then matches and 2 is returned.
			Low = 0;
			High = FNumChars - 1;
			while (Low <= High)
			{
				Mid = (Low + High) >> 1;
				int midVal = FShapes[Mid].Number;
				if (midVal < ShapeNumber)
					Low = Mid + 1;
				else
				{
					High = Mid - 1;
					if (midVal == ShapeNumber)
					{
						foundPos = Mid;
						return foundPos;
					}
				}
			}
			return foundPos;
		}
		#endregion

		#region Shape polydefinitions

		// Writes a 16 bit short value into FileContents
		private void Put2Bytes(short val, short val1, ref byte[] FileContents, ref ushort Offset)
		{
			// Each value is cut to its low byte, so signed deltas from -128 to 127 are stored in
			// two's complement; -1, for example, becomes 0xFF.
			FileContents[Offset] = (byte)val; Offset++;
			FileContents[Offset] = (byte)val1; Offset++;
		}
		
		// Writes a 8 bit short value into FileContents
		private void Put1Byte(short val, ref byte[] fileContents, ref ushort offset)
		{
			fileContents[offset] = (byte)val; offset++;
		}
		
		private ushort CalculateResultLength(ref byte[] FileContents, ref ArrayList aPolyLine)
		{
			// Encodes a polyline as shape commands: scale codes, pen codes 1 and 2 whenever the
			// pen state changes, code 8 for straight steps, code 12 for bulged ones, and a closing
			// 0. Returns the number of bytes written. The list must hold at least one point.
			SHXVertex CurPoint = (SHXVertex)aPolyLine[0], NextPoint;
			double CurAbsX = CurPoint.x, CurAbsY = CurPoint.y;
			ushort Offs = 0;
			double WDistance = 0;
			// WDistance ends as the largest single-axis step between consecutive points. The scale
			// is chosen so that this step encodes as 127, the largest signed byte.
			for (int i = 1; i < aPolyLine.Count; i++)
			{
				NextPoint = (SHXVertex)aPolyLine[i];
				WDistance = Math.Max(WDistance, Math.Abs(NextPoint.x - CurAbsX));
				WDistance = Math.Max(WDistance, Math.Abs(NextPoint.y - CurAbsY));

				CurAbsX = NextPoint.x;
				CurAbsY = NextPoint.y;
			}
			short stretchCoeff = 0;
			// Steps over 127 first get a multiply-by-127 code, and the rest of the scale is worked
			// out from the reduced distance.
			if (WDistance > 127)
			{
				stretchCoeff = 127;
				WDistance = WDistance / stretchCoeff;
				Put2Bytes( 4, stretchCoeff, ref FileContents, ref Offs);
			}
			
			// For example, a largest step of 50 gives aScale 50/127, about 0.394, written as
			// multiply by 39 and then divide by 100; a step of 50 then encodes as round(50 /
			// 0.394) = 127.
			double aScale = WDistance / 127;
			short horzScale = (short)Math.Round(aScale * 100);
			short vertScale = 100;
			if (stretchCoeff > 0)
				aScale *= 127;
			
			Put2Bytes( 4, horzScale, ref FileContents, ref Offs);
			Put2Bytes( 3, vertScale, ref FileContents, ref Offs);
			
			CurPoint = (SHXVertex)aPolyLine[0];
			CurAbsX = CurPoint.x;
			CurAbsY = CurPoint.y;
			bool PenDown = false;

			// The first point is only the reference. The pen starts up, so a leading pen-down
			// point emits code 1 before its step.
			for (int i = 1; i < aPolyLine.Count; i++)
			{
				NextPoint = (SHXVertex)aPolyLine[i];
				if (PenDown != NextPoint.penDown)
				{
					PenDown = NextPoint.penDown;
					if (PenDown)
					{
						Put1Byte( 1, ref FileContents, ref Offs);
					}
					else
					{
						Put1Byte( 2, ref FileContents, ref Offs);
					}
				}
				double X_ = (NextPoint.x - CurAbsX);
				double Y_ = (NextPoint.y - CurAbsY);
				CurAbsX = NextPoint.x;
				CurAbsY = NextPoint.y;
				
				short destX = (short)Math.Round(X_ / aScale);
				short destY = (short)Math.Round(Y_ / aScale);
				
				if (Math.Abs(NextPoint.bulge) < 0.000001)
				{
					Put1Byte( 8, ref FileContents, ref Offs);
					Put2Bytes( destX, destY, ref FileContents, ref Offs);
					
				}
				else
				{
					Put1Byte( 12, ref FileContents, ref Offs);
					Put2Bytes( destX, destY, ref FileContents, ref Offs);
					// The bulge is stored as a signed byte scaled by 127, matching how code 12 is
					// decoded.
					Put1Byte( (short) Math.Round(NextPoint.bulge * 127), ref FileContents, ref Offs);
				}
			
			}

			Put1Byte( 0, ref FileContents, ref Offs);
			return Offs;
		}
		
		// Builds a new shape definition
		// Shape's unique number
		// Shape's unique name (must be < SHAPE_DEFSTRLEN+1)
		// Array of points describing the shape
		public void AddNewShape(ushort shapeNumber, string shapeName, ArrayList shapePoly)
		{
			// Builds the shape in memory only. Its definition is the name, a NUL and the encoded
			// bytes, and Bytes counts all of them. The encoding has to fit in the 2200-byte
			// buffer.
			SHXShape Shape = new SHXShape();
			Shape.ShapeName = shapeName;
			Shape.Number = shapeNumber;

			byte[] Definition = new byte[2200];
			Shape.Bytes = CalculateResultLength(ref Definition, ref shapePoly);
			Shape.Definition = Shape.ShapeName;
			Shape.Definition += '\x0';
			for (int i = 0; i < Shape.Bytes; i++)
			{
				Shape.Definition += (char)Definition[i];
			}
			
			// Adds the name and its NUL to the encoded length: 20 encoded bytes with the name
			// "ARROW" give Bytes 26.
			Shape.Bytes += (ushort)(shapeName.Length + 1);
			FShapes.Add(Shape);
		}
		#endregion

		#region Bigfont calc 

		// Builds a string of pairs: '0' + character for the normal font, '1' + character for the bigfont
		// shaped text string in single bytes
		// shaped text string in double bytes
		// True if the string contains bigfont characters
		internal static string SHXInstrprocessing(SHXFont font, SHXFont bigFont, string singleBytes,
			string doubleBytes, ref bool isBig)
		{
			// The output pairs a marker with a character: '1' for a big font character, '0' for
			// the rest. With a single range 0x81..0x9F and the single bytes 'A', 0x82, 0xA0, the
			// result is '0','A','1',(char)0x82A0 and isBig is true.
			isBig = false;
			int Size;
			ushort DB;
			string FinalString = "";
			if (singleBytes != "")
			{
				Size = singleBytes.Length;
				if (bigFont != null && !bigFont.FUnicodesearched)
				{
					int i = 0;
					while (i < Size)
					{
						if (bigFont.ShXIndexrange((byte)singleBytes[i]))
						{
							// A lead byte with no byte after it is kept as a normal character.
							if (i + 1 < Size)
							{
								DB = (ushort)(256 * singleBytes[i] + singleBytes[i + 1]);
								FinalString = FinalString + '1' + (char)DB;
								i += 2;
								isBig = true;
							}
							else
							{
								FinalString = FinalString + '0' + singleBytes[i];
								i++;
							}
						}
						else
						{
							FinalString = FinalString + '0' + singleBytes[i];
							i++;
						}
					}
				}
				else
					for (int i = 0; i < Size; i++)
					{
						FinalString = FinalString + '0' + singleBytes[i];
					}
			}
			else
			{
				// Double-byte text is already combined per char, so each char is tested by its
				// high byte and passed through unchanged. Without a usable big font, every char
				// gets the '0' marker.
				Size = doubleBytes.Length;
				if (bigFont != null && !bigFont.FUnicodesearched)
				{
					int i = 0;
					while (i < Size)
					{
						if (bigFont.ShXIndexrange((ushort)doubleBytes[i]))
						{
							FinalString = FinalString + '1' + doubleBytes[i];
							i++;
							isBig = true;
						}
						else
						{
							FinalString = FinalString + '0' + doubleBytes[i];
							i++;
						}
					}
				}
				else
					for (int i = 0; i < Size; i++)
					{
						FinalString = FinalString + '0' + doubleBytes[i];
					}
			}
			return FinalString;
		}
		#endregion
			
		/// <summary>
		///  IDisposable implementation
		/// </summary>
		public void Dispose()
		{
			// Releases the shapes and drops the lookup tables, after which the object can no
			// longer look up, draw or measure shapes.
			FFontPath = null;
			CADConst.DisposeObject(FShapes);
			FShapes = null;
			FRangetable = null;
			FShapeIndexes = null;
		}

		#region Get TextAttributes
		// builds the points of the text by the font name and gets its attributes
		internal static void SHXGetFontTextAttributes(SHXFontList shxStyles, string body, 
			string singleBytes, string doubleBytes, bool vertical, bool backwards, CADCollection<SHXVertex> aPoly, FontStyle style, 
			ref double above, ref double below, ref double minX, ref double minY, 
			ref double maxX, ref double maxY)
		{
			int fontIndex = 0;
			SHXFont font;
			double lEndX = 0;
			double lEndY = 0;
			bool Bigfont = false;
			string fontName = "";

			// The font is looked up by file name among FontNames. If it is absent, each search
			// path is tried with the part of body after the last backslash, in uppercase, and the
			// default font path is used if no such file exists.
			SHXContainsString(shxStyles.FontNames, body, ref fontIndex);
			if (fontIndex < 0)
			{
				for (int i = 0; i < shxStyles.SearchPath.Count; i++)
				{
					string fileN = shxStyles.SearchPath[i] + body.Substring(body.LastIndexOf('\\') + 1).ToUpper();
					if (File.Exists(fileN))
					{
						fontName = fileN;
						break;
					}
				}

				if (fontName == "")
					fontName = shxStyles.DefaultFontPath;

				font = new SHXFont(fontName);
				if (!font.Load())
					return;

				// The new font is registered under the uppercase body both in SearchedFonts, with
				// the value Fonts.Add returns, and in FontNames, so later lookups by the same name
				// find it.
				shxStyles.SearchedFonts[body.ToUpper()] = shxStyles.Fonts.Add(font);
				shxStyles.FontNames.Add(body.ToUpper());
			}
			else
			{
				font = shxStyles.Fonts[fontIndex] as SHXFont;
				shxStyles.SearchedFonts[body.ToUpper()] = fontIndex;
			}

			if (font == null)
				return;

			// Text drawn by font name is built without a big font, and its box uses this font's
			// Above and Below.
			SHXBuildTextPoints(font, null, singleBytes, doubleBytes, vertical, backwards, style, ref lEndX, ref lEndY, aPoly, ref Bigfont);

			above = font.FAbove;
			below = font.FBelow;

			minX = 0;
			minY = -below;
			maxY = above;
			maxX = lEndX;
		}

		// finds the font file name in the collection
		private static bool SHXContainsString(CADCollection<string> names, string name, ref int index)
		{
			// Matches by uppercase file name, with or without the .shx extension: a stored path
			// ending in TXT.SHX matches both "txt" and "TXT.shx". Null entries are skipped, and
			// index is -1 when nothing matches.
			bool res = false;
			index = -1;
			string fileName = null;
			for (int i = 0; i < names.Count; i++)
			{
				if (names[i] != null)
				{
					fileName = Path.GetFileName(names[i].ToUpper());
					if (fileName == name.ToUpper() || fileName == (name + ".shx").ToUpper())
					{
						res = true;
						index = i;
						break;
					}
				}
			}
			return res;
		}

		// check provided collection contains style name
		private static bool SHXContainsStyle(CADCollection<TextStyle> styles, string styleName, ref int index)
		{
			// Style names are compared in uppercase, with any ".SHX" removed from the stored name,
			// so a style stored as "TXT.SHX" matches "txt".
			bool res = false;
			index = -1;
			for (int i = 0; i < styles.Count; i++)
			{
				if (styles[i].name.ToUpper().Replace(".SHX", "") == styleName.ToUpper())
				{
					res = true;
					index = i;
					break;
				}
			}
			return res;
		}

		// adds the points of all characters of the text; the bigfont is used for the characters of its ranges
		internal static void SHXBuildTextPoints(SHXFont font, SHXFont bigFont, string singleBytes, string doubleBytes,
			bool vertical, bool backwards, FontStyle style, ref double endX, ref double endY, CADCollection<SHXVertex> allPoints, ref bool isBig)
		{
			int i, Size;
			ushort ShapeNumber;
			bool underline = false;
			bool strikeout = false;

			if ((style & FontStyle.Underline) > 0)
				underline = true;

			if ((style & FontStyle.Strikeout) > 0)
				strikeout = true;

			// endX and endY carry the pen from one character to the next; each ShXGetshapepoints
			// call appends points and moves them forward.
			endX = 0;
			endY = 0;
			isBig = false;
			bool bBigFontText = false;
			// bBigFontText makes normal characters scale to the big font's height whenever the
			// text holds any big font character.
			if (bigFont != null)
				bBigFontText = SHXIsBigFont(font, bigFont, singleBytes, doubleBytes);

			if (singleBytes != string.Empty)
			{
				Size = singleBytes.Length;
				if (bigFont != null && !bigFont.FUnicodesearched)
				{
					i = 0;
					while (i < Size)
					{
						// A lead byte inside a range takes the next byte with it, so 0x82 followed
						// by 0xA0 becomes shape 0x82A0 from the big font. If the big font lacks
						// that shape, shape 63 ('?') of the normal font is drawn at the big-font
						// height ratio.
						if (bigFont.ShXIndexrange((byte)singleBytes[i]) && i + 1 < Size)
						{
							ShapeNumber = (ushort)(256 * singleBytes[i] + singleBytes[i + 1]);
							i += 2;
							isBig = true;
							if (!bigFont.ShXGetshapepoints(ShapeNumber, endX, endY, vertical, backwards, underline, strikeout, allPoints, ref endX, ref endY))
								font.ShXGetshapepoints((ushort)63, endX, endY, (double)bigFont.FAbove / font.FAbove, vertical, backwards, underline, strikeout, allPoints, ref endX, ref endY);
						}
						else
						{
							ShapeNumber = singleBytes[i];
							// With bigFont.FAbove 30 and font.FAbove 10, these characters are
							// drawn three times larger so they match the big font.
							if (bBigFontText)
							{
								if (!font.ShXGetshapepoints(ShapeNumber, endX, endY, (double)bigFont.FAbove / font.FAbove, vertical, backwards, underline, strikeout, allPoints, ref endX, ref endY))
									font.ShXGetshapepoints((ushort)63, endX, endY, (double)bigFont.FAbove / font.FAbove, vertical, backwards, underline, strikeout, allPoints, ref endX, ref endY);
							}
							else if (!font.ShXGetshapepoints(ShapeNumber, endX, endY, vertical, backwards, underline, strikeout, allPoints, ref endX, ref endY))
								font.ShXGetshapepoints((ushort)63, endX, endY, vertical, backwards, underline, strikeout, allPoints, ref endX, ref endY);
							i++;
						}
					}
					// Each branch returns after its own loop, so only one of the four loops runs
					// per call.
					return;
				}
				// Without a usable big font, every byte is a normal-font shape number, with '?' as
				// the fallback.
				for (i = 0; i < singleBytes.Length; i++)
				{
					ShapeNumber = singleBytes[i];
					if (!font.ShXGetshapepoints(ShapeNumber, endX, endY, vertical, backwards, underline, strikeout, allPoints, ref endX, ref endY))
						font.ShXGetshapepoints((ushort)63, endX, endY, vertical, backwards, underline, strikeout, allPoints, ref endX, ref endY);
				}
				return;
			}

			Size = doubleBytes.Length;
			if (bigFont != null && !bigFont.FUnicodesearched)
			{
				i = 0;
				while (i < Size)
				{
					// Double-byte chars are already combined, so each is tested by its high byte
					// and drawn whole from the big font.
					if (bigFont.ShXIndexrange((ushort)doubleBytes[i]))
					{
						ShapeNumber = doubleBytes[i];
						i++;
						isBig = true;
						if (!bigFont.ShXGetshapepoints(ShapeNumber, endX, endY, vertical, backwards, underline, strikeout, allPoints, ref endX, ref endY))
							font.ShXGetshapepoints((ushort)63, endX, endY, (double)bigFont.FAbove / font.FAbove, vertical, backwards, underline, strikeout, allPoints, ref endX, ref endY);
					}
					else
					{
						ShapeNumber = doubleBytes[i];
						if (bBigFontText)
						{
							if (!font.ShXGetshapepoints(ShapeNumber, endX, endY, (double)bigFont.FAbove / font.FAbove, vertical, backwards, underline, strikeout, allPoints, ref endX, ref endY))
								font.ShXGetshapepoints((ushort)63, endX, endY, (double)bigFont.FAbove / font.FAbove, vertical, backwards, underline, strikeout, allPoints, ref endX, ref endY);
						}
						else if (!font.ShXGetshapepoints(ShapeNumber, endX, endY, vertical, backwards, underline, strikeout, allPoints, ref endX, ref endY))
							font.ShXGetshapepoints((ushort)63, endX, endY, vertical, backwards, underline, strikeout, allPoints, ref endX, ref endY);
						i++;
					}
				}
				return;
			}
			// Unicode text: each char code is used as the shape number.
			for (i = 0; i < doubleBytes.Length; i++)
			{
				ShapeNumber = Convert.ToUInt16(doubleBytes[i]);
				if (!font.ShXGetshapepoints(ShapeNumber, endX, endY, vertical, backwards, underline, strikeout, allPoints, ref endX, ref endY))
					font.ShXGetshapepoints(Convert.ToUInt16('?'), endX, endY, vertical, backwards, underline, strikeout, allPoints, ref endX, ref endY);
			}
		}

		// builds the points of the text by the style name and gets its attributes
		internal static void SHXGetTextAttributes(SHXFontList shxStyles, string styleName, string singleBytes, 
			string doubleBytes, CADCollection<SHXVertex> aAllPoint, FontStyle style, ref double above, ref double below,
			ref double minX, ref double minY, ref double maxX, ref double maxY)
		{
			int styleIndex = -1;
			SHXFont font, bigFont;
			double lEndX = 0;
			double lEndY = 0;
			bool bBigfont = false;

			// An unknown style name returns with every output untouched.
			if (!SHXContainsStyle(shxStyles.Styles, styleName, ref styleIndex))
				return;

			TextStyle lStyle = shxStyles.Styles[styleIndex]; //of the requested style name

			// The font and big font are resolved and loaded on demand as in the TextStyle
			// overload, and double bytes are passed on without code page conversion.
			font = shxStyles.Fonts[lStyle.fontIndex] as SHXFont;

			if (font == null)
			{
				font = new SHXFont(lStyle.fontPath);
				shxStyles.Fonts.Add(font);
				shxStyles.FontNames.Add(lStyle.fontPath); //Filename
				if (!font.Load())
					return;
			}
			else if (!font.LoadDone)
			{
				font.FFontPath = lStyle.fontPath;
				if (!font.Load())
					return;
			}

			if (lStyle.bigFontIndex < 0)
				bigFont = null;
			else
			{
				bigFont = shxStyles.Fonts[lStyle.bigFontIndex] as SHXFont;

				if (bigFont == null)
				{
					bigFont = new SHXFont(lStyle.bigFontPath);
					shxStyles.Fonts.Add(bigFont);
					shxStyles.FontNames.Add(lStyle.bigFontPath);
					if (!bigFont.Load())
						return;
				}
				else if (!bigFont.Loaded)
				{
					bigFont.FFontPath = lStyle.bigFontPath;
					if (!bigFont.Load())
						return;
				}
			}

			SHXBuildTextPoints(font, bigFont, singleBytes, doubleBytes, lStyle.vertical, 
				lStyle.backwards || lStyle.upSideDown, style, ref lEndX, ref lEndY, aAllPoint, ref bBigfont);

			// The big font's metrics set the box only when at least one character was drawn from
			// it.
			if (!bBigfont || bigFont == null)
			{
				above = font.FAbove;
				below = font.FBelow;
			}
			else
			{
				above = bigFont.FAbove;
				below = bigFont.FBelow;
			}

			minX = 0;
			minY = -below;
			maxY = above;
			maxX = lEndX;
		}

		// gets the attributes of the text by the font name
		internal static void SHXGetFontAttributes(SHXFontList shxStyles, string fontName, string singleBytes, 
			string doubleBytes, bool vertical, FontStyle style, ref double above, ref double below, 
			ref double width, ref double height, ref double minX, ref double minY, ref double maxX, 
			ref double maxY, ref double advanceWidth)
		{
			int IndexInStore = 0;
			SHXFont font;
			string fileName = "";

			// Resolves the font by name much as SHXGetFontTextAttributes does, but tries each
			// search path with the whole name in uppercase and records the font only in Fonts and
			// FontNames, not in SearchedFonts.
			SHXContainsString(shxStyles.FontNames, fontName, ref IndexInStore);
			if (IndexInStore < 0)
			{
				for (int i = 0; i < shxStyles.SearchPath.Count; i++)
				{
					if (File.Exists(shxStyles.SearchPath[i] + fontName.ToUpper()))
					{
						fileName = shxStyles.SearchPath[i] + fontName.ToUpper();
						break;
					}
				}

				if (fileName == "")
					fileName = shxStyles.DefaultFontPath;

				font = new SHXFont(fileName);
				if (!font.Load())
					return;

				shxStyles.Fonts.Add(font);
				shxStyles.FontNames.Add(fontName.ToUpper());
			}
			else
				font = shxStyles.Fonts[IndexInStore] as SHXFont;

			if (font == null)
				return;

			// Measures without a big font.
			SHXGetAttributes(font, null, singleBytes, doubleBytes, vertical, style, ref above, ref below, 
				ref width, ref height, ref minX, ref minY, ref maxX, ref maxY, ref advanceWidth);
		}
		
		// gets the attributes of the text by the text style; double bytes are converted by the code page
		internal static void SHXGetStyleAttributes(SHXFontList shxStyles, TextStyle textStyle, string singleBytes, 
			string doubleBytes, bool vertical, FontStyle style, ref double above, ref double below, 
			ref double width, ref double height, ref double minX, ref double minY, ref double maxX, 
			ref double maxY, ref double advanceWidth, int codePage)
		{
			// Resolves and loads the style's font and big font on demand, appending a new font
			// when the slot holds none, then converts the double bytes through the code page
			// before measuring.
			SHXFont font = shxStyles.Fonts[textStyle.fontIndex] as SHXFont;

			if (font == null)
			{
				font = new SHXFont(textStyle.fontPath);
				shxStyles.Fonts.Add(font);
				shxStyles.FontNames.Add(textStyle.fontPath);
				if (!font.Load())
					return;
			}
			else if (!font.Loaded)
			{
				font.FFontPath = textStyle.fontPath;
				if (!font.Load())
					return;
			}

			SHXFont bigFont;
			if (textStyle.bigFontIndex < 0)
				bigFont = null;
			else
			{
				bigFont = shxStyles.Fonts[textStyle.bigFontIndex] as SHXFont;

				if (bigFont == null)
				{
					bigFont = new SHXFont(textStyle.bigFontPath);
					shxStyles.Fonts.Add(bigFont);
					shxStyles.FontNames.Add(textStyle.bigFontPath);
					if (!bigFont.Load())
						return;
				}
				else if (!bigFont.Loaded)
				{
					bigFont.FFontPath = textStyle.bigFontPath;
					if (!bigFont.Load())
						return;
				}
			}

			// The converted string puts each big font character into one char, as
			// SHXInstrprocessing expects.
			string FinalString = SHXGetBiString(font, bigFont, doubleBytes, codePage);

			SHXGetAttributes(font, bigFont, singleBytes, FinalString, textStyle.vertical, style, ref above, ref below, 
				ref width, ref height, ref minX, ref minY, ref maxX, ref maxY, ref advanceWidth);
		}

		// gets the attributes of the text by the style name
		internal static void SHXGetStyleAttributes(SHXFontList shxStyles, string styleName, string singleBytes, 
			string doubleBytes, bool vertical, FontStyle style, ref double above, ref double below, 
			ref double width, ref double height, ref double minX, ref double minY, ref double maxX, 
			ref double maxY, ref double advanceWidth)
		{
			// The same resolution by style name, measuring the text as given.
			int styleIndex = -1;
			if (!SHXContainsStyle(shxStyles.Styles, styleName, ref styleIndex))
				return;

			SHXFont font, bigFont;
			TextStyle lStyle = shxStyles.Styles[styleIndex];

			font = shxStyles.Fonts[lStyle.fontIndex] as SHXFont;

			if (font == null)
			{
				font = new SHXFont(lStyle.fontPath);
				shxStyles.Fonts.Add(font);
				shxStyles.FontNames.Add(lStyle.fontPath);
				if (!font.Load())
					return;
			}
			else if (!font.LoadDone)
			{
				font.FFontPath = lStyle.fontPath;
				if (!font.Load())
					return;
			}

			if (lStyle.bigFontIndex < 0)
				bigFont = null;
			else
			{
				bigFont = shxStyles.Fonts[lStyle.bigFontIndex] as SHXFont;

				if (bigFont == null)
				{
					bigFont = new SHXFont(lStyle.bigFontPath);
					shxStyles.Fonts.Add(bigFont);
					shxStyles.FontNames.Add(lStyle.bigFontPath);
					if (!bigFont.Load())
						return;
				}
				else if (!bigFont.LoadDone)
				{
					bigFont.FFontPath = lStyle.bigFontPath;
					if (!bigFont.Load())
						return;
				}
			}

			SHXGetAttributes(font, bigFont, singleBytes, doubleBytes, lStyle.vertical, style, ref above, ref below, 
				ref width, ref height, ref minX, ref minY, ref maxX, ref maxY, ref advanceWidth);
		}

		/// <summary>
		/// Check if the font is unicode
		/// </summary>
		/// <param name="ASHXStyles"></param>
		/// <param name="AFontName"></param>
		/// <returns></returns>
		public static bool IsUnicodeSHX(SHXFontList ASHXStyles, string AFontName)
		{
			CADCollection<SHXVertex> lPoly = new CADCollection<SHXVertex>();
			double above = 0, below = 0, minX = 0, 
				minY = 0, maxX = 0, maxY = 0;

			SHXFont font;
			string lName = AFontName.ToUpper();

			bool found = false;
			bool flag = false;
			int indx = - 1;

			try
			{
				// SearchedFonts caches a font index per uppercase name. -1 is stored first, so a
				// name that cannot be found is not searched for again.
				if (ASHXStyles.SearchedFonts.ContainsKey(lName))
				{
					indx = ASHXStyles.SearchedFonts[lName];
					found = indx > -1;
				}
				else
				{
					ASHXStyles.SearchedFonts.Add(lName, -1);

					found = SHXContainsString(ASHXStyles.FontNames, AFontName, ref indx);

					if (!found)
					{
						// Building the points of "." forces the font to be located, loaded and
						// registered; the name is then searched for again.
						SHXGetFontTextAttributes(ASHXStyles, AFontName, ".", "", false, false, lPoly, FontStyle.Regular, ref above, ref below, ref minX, ref minY, ref maxX, ref maxY);
		
						found = SHXContainsString(ASHXStyles.FontNames, AFontName, ref indx);
					}
					else
					{
						ASHXStyles.SearchedFonts[lName] = indx;
					}

				}

				if (!found) 
					return flag;

				font = ASHXStyles.Fonts[indx] as SHXFont;

				if (font == null) return flag;

				// Only a font carrying the unicode stamp answers true. Any exception is swallowed
				// and the answer is false.
				flag = font.FSHXKind == SHXKinds.UnicodeSHX;
			}
			catch
			{
				return flag;
			}
			finally
			{
				lPoly.Clear();
			}

			return flag;
		}

		// check if the text contains characters of the bigfont ranges
		internal static bool SHXIsBigFont(SHXFont font, SHXFont bigFont, string singleBytes, 
			string doubleBytes)
		{
			// True when any character falls in a big font range. A null big font or an extended
			// bigfont always gives false.
			if (bigFont == null) return false;

			if (singleBytes != "")
			{
				int Size = singleBytes.Length;
				if (!bigFont.FUnicodesearched)
				{
					for (int i = 0; i < Size; i++)
					{
						if (bigFont.ShXIndexrange((byte)singleBytes[i]))
						{
							return true;
						}
					}
				}
			}
			else
			{
				int Size = doubleBytes.Length;
				if (!bigFont.FUnicodesearched)
				{
					for (int i = 0; i < Size; i++)
					{
						if (bigFont.ShXIndexrange((ushort)doubleBytes[i]))
						{
							return true;
						}
					}
				}
			}

			return false;
		}
		#endregion

        private static void ClearSHXPoints(CADCollection<SHXVertex> aPoly)
        {
            // Empties the list the caller passed in; a null list is ignored.
            if (aPoly == null) return;

            aPoly.Clear();
            aPoly = null;
        }

        private static double Max(double a, double b)
        {
            // Plain comparisons: when either argument is NaN, Max and Min both return the second
            // value.
            if (a > b) return a;
            return b;
        }
        private static double Min(double a, double b)
        {
            if (a < b) return a;
            return b;
        }

        #region Positioning

        private byte ShXReadFileChar(ref int Position, SHXShape aShape)
        {
            // Advances Position first, then returns the byte at the old position. Past the end of
            // Definition it returns 0, which the decoders read as end of shape.
            Position = Position + 1;
            if (Position - 1 >= aShape.Definition.Length)
                return 0;
            return (byte)aShape.Definition[Position - 1];
        }

        private void ShXPosition(double _X, double _Y, double ratio, CADCollection<SHXVertex> aPoly, ref double AbsX, ref double AbsY, bool aVertical)
        {
            // Relative move: the offset is multiplied by ratio and added to the pen, and the flag
            // passed as aVertical becomes the point's pen state. A move of (2, -1) at ratio 0.5
            // from (1, 1) lands at (2, 0.5).
            AbsX = AbsX + _X * ratio;
            AbsY = AbsY + _Y * ratio;
            SHXVertex p = new SHXVertex();
            p.penDown = aVertical;
            p.x = AbsX;
            p.y = AbsY;
            p.bulge = 0;
            aPoly.Add(p);
        }

		// adds a point with the pen up
		private void ShXPosition(CADCollection<SHXVertex> aPoly, double X, double Y)
		{
			// Absolute pen-up point, used when a saved position is restored.
			SHXVertex p = new SHXVertex();
			p.penDown = false;
			p.x = X;
			p.y = Y;
			p.bulge = 0;
			aPoly.Add(p);
		}

        private void ShXPosition(double _X, double _Y, double _Radius, CADCollection<SHXVertex> aPoly, bool aVertical)
        {
            // Absolute point; the value passed as _Radius is stored as the bulge of the segment
            // that ends here.
            SHXVertex p = new SHXVertex();
            p.penDown = aVertical;
            p.x = _X;
            p.y = _Y;
            p.bulge = _Radius;
            aPoly.Add(p);
        }

        #endregion
	}
}
