/*
 * Loads AutoCAD shape (SHX), big-font and unicode-font files and turns their byte-coded shape
 * definitions into vertex lists for drawing and measuring text. Load reads the header to pick a
 * kind, and the matching loader builds SHXRecord entries holding each shape's number, byte length
 * and file offset. When AppendShape first needs a shape, it reads the shape's bytes from the file
 * and has ParseShape or ParseExtendedBigFontShape interpret them into SHXVertex lists, which are
 * cached on the record with the shape's ink box and advance. DrawShape, DrawScaledShape and
 * LayoutText chain glyphs by carrying the pen position through ref parameters, while MeasureText
 * uses the cached metrics alone. The static Layout* and Measure* entry points find, create or
 * reload fonts in a shared SHXFontList before delegating, and EncodeShape with AddNewShape turns
 * vertices back into shape bytes.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Drawing;

namespace CADImport
	{
	#region SHXFont class

	/// <summary>
	/// Store in memory the representation of a AutoCAD Shape (SHX) file.
	/// </summary>
	[Serializable()]
	public class SHXFont: IDisposable
	{
		internal static readonly int MaxShapeCount = 2001;
		/// <summary>
		/// Number of bytes Load reads to recognise the header; LoadNormalShx also uses it as the
		/// upper limit on shape-name length in its second pass.
		/// </summary>
		internal static readonly int HeaderReadSize = 129;
		//AutoCAD file header text. Sample: "AutoCAD-86 shapes 1.0" 
		internal static readonly string ShapesHeaderV11 = "AutoCAD-86 shapes 1.1";
		/// <summary>
		/// Load compares both shape headers over the length of ShapesHeaderV11, and the big-font
		/// and unicode headers over their own lengths, so the bytes that follow the header text do
		/// not affect the match.
		/// </summary>
		internal static readonly string ShapesHeaderV10 = "AutoCAD-86 shapes 1.0";
		internal static readonly string BigFontHeader = "AutoCAD-86 bigfont 1.0";
		internal static readonly string UnicodeFontHeader = "AutoCAD-86 unifont 1.0";

		/// <summary>
		/// When nonzero, CalculateLineFeed returns this value instead of measuring; zero means no
		/// value is cached yet.
		/// </summary>
		internal double LineFeedCache = 0.0;
		/// <summary>
		/// Read from the font's header shape (shape number 0). It gives the Above/Below metrics and
		/// is the denominator of the ratio that scales main-font glyphs to big-font height.
		/// </summary>
		private int fontAbove = 0;//above
		private int fontBelow = 0;//below
		private string fontPath = "";//SHX filename & path
		/// <summary>
		/// For normal and unicode fonts this is the count read from the file. For big fonts
		/// LoadBigFont replaces it with the number of records it actually added.
		/// </summary>
		private ushort numChars = 0;//number of Shape (SHXrecords)
		/// <summary>
		/// Set by Load from the header. It chooses the loader and the per-shape reader, and it
		/// makes IndexOfShape use the direct 1..255 table for NormSHX and binary search for the
		/// other kinds.
		/// </summary>
		private SHXKinds kind = SHXKinds.NormSHX;//SHX kind
		/// <summary>
		/// Set only after Load completes. The static layout and measure helpers reload any font in
		/// the list whose flag is still false.
		/// </summary>
		internal bool isLoaded = false;//successful loaded flag
		private byte mode = 0;//mode
		private byte embeddedOffsetAbove = 0;//EmbeddedOffsetAbove
		private byte embeddedOffsetDown = 0;//EmbeddedOffsetDown
		/// <summary>
		/// For normal fonts the records stay in file order, so their indexes match shapeLookup. Big
		/// and unicode fonts are sorted by shape number after loading, because IndexOfShape's
		/// binary search relies on that order.
		/// </summary>
		private CADCollection<SHXRecord> shapes = null;//Store all Shape/Text/Special
		/// <summary>
		/// Number of lead-byte ranges stored in rows 1..rangeCount of codeRanges. It is zero unless
		/// a big font was loaded, and then IsInCodeRange and IsLeadByte always return false.
		/// </summary>
		private ushort rangeCount = 0;//range count
		/// <summary>
		/// Set when a big font's header shape carries exactly five bytes after its name. It routes
		/// parsing to ParseExtendedBigFontShape and turns off the two-byte code splitting in the
		/// text helpers.
		/// </summary>
		internal bool hasExtendedMetrics = false;

		/// <summary>
		/// Fraction of fontAbove used to place decorations: underline at -0.2*above and strikeout
		/// at 1.2*above. For example, with above = 10 the underline sits at y = -2 and the
		/// strikeout at y = 12 (plus the glyph's y).
		/// </summary>
		internal static readonly float UnderlineOffsetRatio = 0.2f;
		/// <summary>
		/// In DrawShape both ends of a decoration line move left by this fraction of the glyph's
		/// advance. With x = 0 and endX = 10 the line runs from -1.5 to 8.5.
		/// </summary>
		internal static readonly float UnderlineExtendRatio = 0.15f;

		/// <summary>
		/// Row 0 and column 0 are never used. Rows 1..rangeCount hold an inclusive low (column 1)
		/// and high (column 2) lead-byte value, and LoadBigFont replaces the array when a file
		/// declares 65 or more ranges.
		/// </summary>
		private ushort[,] codeRanges = new ushort[65, 3];
		/// <summary>
		/// Maps shape numbers 1..255 of a normal font to their record index. CreateRecords fills it
		/// with 255, which IndexOfShape reads as "absent".
		/// </summary>
		private byte[] shapeLookup = new byte[256];//Direct list of shape by Number

		/// <summary>
		/// These two values are read only from an extended big-font header and are passed on to
		/// ParseExtendedBigFontShape.
		/// </summary>
		private byte bigFontHeight = 0; //embedded offset (BigFont)
		private byte bigFontWidth = 0; //embedded offset (BigFont)
		/// <summary>
		/// Set by LoadNormalShx when no record has shape number 0. In that case every record's name
		/// is read and uppercased at load time.
		/// </summary>
		internal bool usesShapeNames = false;

		/// <summary>Spacing between lines of text.</summary>
		internal double LineFeed
		{
			// Computed again on each read unless LineFeedCache holds a nonzero value.
			get
			{
				return (this.CalculateLineFeed());
			}
		}
			/// <summary>
			/// Specifies the amount that the line of text extends above the insertion point.
			/// </summary>
		internal int Above
		{
			get
			{
				return this.fontAbove;
			}
		}

			/// <summary>
			/// Specifies the amount that the line of text extends below the insertion point.
			/// </summary>
		internal int Below
		{
			get
			{
				return this.fontBelow;
			}
		}

			/// <summary>
			/// Returns all shapes in the SHX file.
			/// </summary>
		public CADCollection<SHXRecord> Shapes
		{
			get
			{
				return this.shapes;
			}
			set
			{
				// Replacing the collection leaves numChars and shapeLookup unchanged, and
				// IndexOfShape still relies on both.
				this.shapes = value;
			}
		}

		/// <summary>Returns if the font is loaded and ready to add texts.</summary>
		public bool Loaded
			{
			get { return this.isLoaded; }
			}

		/// <summary>Returns the full path of the SHX font.</summary>
		public string Name
		{
			get
			{
				// This is the path given to the constructor, or a style's path written in by the
				// layout helpers before they reload the font.
				return this.fontPath;
			}
		}

			/// <summary>
			/// Returns the number of shapes in the font.
			/// </summary>
		public ushort NumChars
		{
			get
			{
				return this.numChars;
			}
		}

		/// <summary>Creates a new SHXFont object with data from an SHX file inside.</summary>
		public SHXFont(string aFontPath)
		{
			// The constructor only stores the path and resets state. Nothing is read from disk
			// until Load is called, so Loaded stays false until then.
			this.fontPath = aFontPath;
			this.shapes = new CADCollection<SHXRecord>();

			this.fontAbove = 0;//fontAbove
			this.fontBelow = 0;//FontBelow
			this.numChars = 0;//numchars
			this.kind = SHXKinds.NormSHX;
			this.mode = 0;//mode
			this.embeddedOffsetAbove = 0;//EmbeddedOffsetAbove
			this.embeddedOffsetDown = 0;//EmbeddedOffsetDown
			
			this.isLoaded = false;
			this.LineFeedCache = 0.0;
			this.usesShapeNames = false;
		}

		/// <summary>
		/// Looks a shape up in either direction, scanning the first NumChars records in order. With
		/// an empty name it matches by number and returns that record's name. Otherwise it
		/// uppercases the name, matches it against stored names and returns the record's number.
		/// Records that are null are skipped.
		/// </summary>
		private bool FindShapeInFont(ref ushort shapeNumber, ref string shapeName)
		{
			bool found = false;
	
			// Uppercasing only the query means a match needs stored names to be uppercase too,
			// which LoadNormalShx ensures only in its second pass.
			if (shapeName != string.Empty)
				{
				shapeName = shapeName.ToUpper();
				}
			for (int j = 0; j < this.NumChars; j++)
				{
				SHXRecord shape = this.Shapes[j];
				if (shape != null)
					{
					if (shapeName == string.Empty)
						{
						if (shape.shapeNumber == shapeNumber)
							{
							found = true;
							shapeName = shape.shapeName;
							return found;
							}
						}
					else
						{
						if (shape.shapeName == shapeName)
							{
							found = true;
							shapeNumber = shape.shapeNumber;
							return found;
							}
						}
					}
				}
			return found;
		}


		/// <summary>Returns a shape number or an empty string.</summary>
		public static bool FindShape(SHXFontList shxList, ref ushort shapeNumber, ref string shapeName, ref string fontName)
		{
			bool Result = false;
			if (shxList.ShapeFonts.Count > 0)
				{
				for (int i = 0; i < shxList.ShapeFonts.Count; i++)
					{
					object obj = shxList.ShapeFonts[i];
					if (obj != null)
						{
						// Entries that are not SHXFont instances become null and are skipped.
						obj = obj as SHXFont;
						if (obj != null)
							{
							SHXFont shxFont = (SHXFont) obj;
							if (fontName != string.Empty)
								{
								if (Path.GetFileNameWithoutExtension(shxFont.Name).ToUpper() == Path.GetFileNameWithoutExtension(fontName).ToUpper())
									{
									Result = shxFont.FindShapeInFont(ref shapeNumber, ref shapeName);
									}
								else
									{
									Result = false;
									}
								}
							else
								{
								Result = shxFont.FindShapeInFont(ref shapeNumber, ref shapeName);
								}
							if (Result)
								{
								fontName = shxFont.Name;
								break;
								}
							}
						}
					}
				}
			return Result;
		}

		/// <summary>
		/// Returns the Line feed, a guess amount between lines, when this font is used.
		/// </summary>
		private double CalculateLineFeed()
		{
			double Above, Height, Below, firstDown, lastDown, yMax, yMin, outWidth;
			double FOffset = 0.0;

			if (this.LineFeedCache != 0.0)
				{
				return this.LineFeedCache;
				}
			Above = 0;
			Height = 0;
			Below = 0;
			firstDown = 0;
			lastDown = 0;
			yMax = 0;
			yMin = 0;
			outWidth = 0;
			Height = 0;
			MeasureText(this, null, System.Convert.ToChar(10).ToString(), "", false, FontStyle.Regular, ref yMin, ref yMax, ref Above, ref Height, ref Below, ref firstDown, ref lastDown, ref FOffset, ref outWidth);
			return Height;
		}

		/// <summary>
		/// Computes text extents from cached shape metrics without returning vertices. A shape
		/// whose metrics are missing is drawn once into a scratch list to fill its cache. The text
		/// is first turned into (flag, code) pairs by EncodeTextSegments, where flag '1' selects
		/// the big font. Horizontal text adds up advances; vertical text takes the min/max of ink
		/// and adds up y advances.
		/// </summary>
		private static void MeasureText(SHXFont font, SHXFont bigFont, string text, string unicodeText, bool vertical,
			FontStyle fontStyle, ref double above, ref double below, ref double width, ref double height,
			ref double firstDown, ref double bottom, ref double lastDown, ref double top, ref double advance)
		{
			int index;
			int count, shapeIndex;
			ushort shapeNumber = 0;
			double advanceSum, widthSum, startX, endX, stepX, drawX, drawY, ratio, scale;
			SHXRecord record;
			CADCollection<SHXVertex> poly;
			string encoded;
			SHXFont source;
			bool hasBigChars;
			bool isUnderline = false;
			bool isStrikeout = false;
			// Bits 4 and 8 are FontStyle.Underline and FontStyle.Strikeout. They are passed to
			// DrawShape, and underline also lowers the measured bottom.
			if (((int) fontStyle & 4) > 0)
			{
				isUnderline = true;
			}
			if (((int) fontStyle & 8) > 0)
			{
				isStrikeout = true;
			}
			above = 0;
			below = 0;
			width = 0;
			height = 0;
			firstDown = 0;
			bottom = 0;
			lastDown = 0;
			top = 0;
			// With both strings empty every output is zero except advance, which keeps the value
			// the caller passed in.
			if ((text == "") && (unicodeText == ""))
			{
				return;
			}
			hasBigChars = false;
			// The encoded string holds two chars per glyph. For example, "AB" with no big font
			// becomes "0A0B", so count is 2.
			encoded = EncodeTextSegments(font, bigFont, text, unicodeText, ref hasBigChars);
			if (hasBigChars)
			{
				// Main-font glyphs are scaled to the big font's height when the text mixes both.
				// For example, big above 12 and main above 8 give a ratio of 1.5.
				ratio = (bigFont.Above / (double) font.Above);
			}
			else
			{
				ratio = 1;
			}
			count = encoded.Length / 2;
			advanceSum = 0;
			widthSum = 0;
			record = null;
			if (!vertical)
			{
				// Sentinel values, so the first glyph's bottom and top replace them through Min
				// and Max.
				bottom = 100000;
				top = -100000;
				for (index = 0; index < count; index++)
				{
					scale = 1;
					shapeNumber = encoded[(index * 2) + 1];
					// Flag '0', or having no big font at all, selects the main font, scaled by the
					// ratio when big chars are present. Flag '1' selects the big font at its own
					// size.
					if ((encoded[index * 2] == '0') || (bigFont == null))
					{
						source = font;
						if (hasBigChars)
						{
							scale = ratio;
						}
					}
					else
					{
						source = bigFont;
					}
					shapeIndex = source.IndexOfShape(shapeNumber, (source.kind == SHXKinds.NormSHX));
					// A code the font lacks falls back to shape 63, the code of '?', in the main
					// font. If that is also missing, the glyph adds nothing.
					if (shapeIndex < 0)
					{
						shapeIndex = font.IndexOfShape((ushort) 63, (font.kind == SHXKinds.NormSHX));
						source = font;
					}
					if (shapeIndex >= 0)
					{
						record = source.shapes[shapeIndex];
						poly = record.shapePoly;
						// A null cache means AppendShape has not yet computed this record's ink
						// box and advance. DrawShape into a throwaway list fills them and the
						// vertices are discarded; if drawing fails, the glyph is skipped.
						if (poly == null)
						{
							drawX = 0;
							drawY = 0;
							poly = new CADCollection<SHXVertex>();
							if (!source.DrawShape(record.shapeNumber, drawX, drawY, vertical, false, isUnderline, isStrikeout, poly, ref drawX, ref drawY))
							{
								ClearVertices(poly);
								continue;
							}
							ClearVertices(poly);
						}
						// A space at the start or end counts its full advance as width, with no
						// ink offsets. Other glyphs use their right ink edge (lastDown), an
						// advance of at least that edge, and their left ink edge (firstDown).
						if ((shapeNumber == 32) && ((index == 0) || (index == count - 1)))
						{
							stepX = record.xoff * scale;
							startX = 0;
							endX = stepX;
						}
						else
						{
							endX = record.lastDown * scale;
							stepX = Max(record.xoff * scale, endX);
							startX = record.firstDown * scale;
						}
						// The first glyph sets firstDown and starts both sums. For example, three
						// glyphs with advance 10 and ink 1..8 each give widthSum 10, 20, then 20+8
						// = 28, while advanceSum reaches 30. With a single glyph only this branch
						// runs, so width is its step.
						if (index == 0)
						{
							firstDown = startX;
							advanceSum = stepX;
							widthSum = stepX;
							advance = advanceSum;
							lastDown = endX;
						}
						else if (index == count - 1)
						{
							// The last glyph adds only its right ink edge to the width, so
							// trailing ink rather than trailing advance ends the measured width.
							// lastDown then holds that total.
							advanceSum = advanceSum + stepX;
							widthSum = widthSum + endX;
							lastDown = widthSum;
							advance = advanceSum;
						}
						else
						{
							advanceSum = advanceSum + stepX;
							widthSum = widthSum + stepX;
						}
						bottom = Min(bottom, record.bottom * scale);
						if (isUnderline)
						{
							// With underline the bottom reaches at least the underline depth, -0.2
							// × above × scale.
							bottom = Min(bottom, -UnderlineOffsetRatio * font.Above * scale);
						}
						top = Max(top, record.top * scale);
					}
				}
				width = widthSum;
				// Height is the vertical ink span over all glyphs, so it stays independent of the
				// font's Above/Below header values.
				height = top - bottom;
			}
			else
			{
				// In vertical text firstDown and lastDown track the leftmost and rightmost ink,
				// and bottom adds up each glyph's y advance. Top keeps the 0 set above, so height
				// is minus the sum of y advances.
				firstDown = 100000;
				lastDown = -100000;
				for (index = 0; index < count; index++)
				{
					scale = 1;
					shapeNumber = encoded[(index * 2) + 1];
					if (encoded[index * 2] == '0')
					{
						source = font;
						if (hasBigChars)
						{
							scale = ratio;
						}
					}
					else
					{
						source = bigFont;
					}
					shapeIndex = source.IndexOfShape(shapeNumber, (source.kind == SHXKinds.NormSHX));
					if (shapeIndex < 0)
					{
						shapeIndex = font.IndexOfShape((ushort) 63, (font.kind == SHXKinds.NormSHX));
						source = font;
					}
					if (shapeIndex >= 0)
					{
						record = source.shapes[shapeIndex];
						// Vertical metrics come from the separate vertical cache, because code 14
						// makes ParseShape draw different strokes for vertical text.
						poly = record.shapePolyVert;
						if (poly == null)
						{
							drawX = 0;
							drawY = 0;
							poly = new CADCollection<SHXVertex>();
							if (!source.DrawShape(record.shapeNumber, drawX, drawY, vertical, false, isUnderline, isStrikeout, poly, ref drawX, ref drawY))
							{
								ClearVertices(poly);
								continue;
							}
							ClearVertices(poly);
						}
						firstDown = Min(firstDown, record.firstDown * scale);
						lastDown = Max(lastDown, record.lastDown * scale);
						bottom = bottom + record.yoff;
					}
				}
				width = lastDown - firstDown;
				height = top - bottom;
			}
			// Above and below come from the big font only when big chars were actually found.
			// Otherwise they come from the main font's header values.
			if (!hasBigChars || bigFont == null)
			{
				above = font.fontAbove;
				below = font.fontBelow;
				return;
			}
			above = bigFont.fontAbove;
			below = bigFont.fontBelow;
		}


		/// <summary>
		/// Scans the installed encodings, so that ConvertToBigFontText can return the text
		/// unchanged instead of letting Encoding.GetEncoding throw for an unknown code page.
		/// </summary>
		private static bool IsCodePageAvailable(int codePage)
		{
			System.Text.EncodingInfo[] encodings = System.Text.Encoding.GetEncodings();
			for (int count = encodings.Length, index = 0; index < count; index++)
			{
				if (encodings[index].CodePage == codePage)
				{
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Re-encodes each char in the given code page. When the first resulting byte falls in a
		/// big-font range, two bytes are packed into one char as high×256+low, and a single byte
		/// becomes that byte's char. For example, bytes 0x81,0x40 with 0x81 in range give char
		/// 0x8140. The text is returned unchanged for an unknown code page, no big font, or an
		/// extended big font.
		/// </summary>
		private static string ConvertToBigFontText(SHXFont font, SHXFont bigFont, string text, int codePage)
		{
			Encoding encoding;
			if (SHXFont.IsCodePageAvailable(codePage))
			{
				encoding = Encoding.GetEncoding(codePage);
			}
			else
			{
				return text;
			}
			StringBuilder builder = new StringBuilder();
			byte[] bytes = null;
			if (bigFont != null && !bigFont.hasExtendedMetrics)
			{
				for (int index = 0; index < text.Length; index++)
				{
					bytes = encoding.GetBytes(new char[]{text[index]});
					if (bigFont.IsInCodeRange(bytes[0]))
					{
						if (bytes.Length > 1)
						{
							builder.Append(Convert.ToChar(256 * bytes[0] + bytes[1]));
						}
						else
						{
							builder.Append((char) bytes[0]);
						}
					}
					else
					{
						// Chars whose lead byte is outside every range keep their original value,
						// so the main font looks them up by their own code.
						builder.Append(text[index]);
					}
				}
				return builder.ToString();
			}
			return text;
		}

		/// <summary>
		/// Resolves the style's main font and optional big font by index in fontList. It creates
		/// and loads a font when the slot holds no SHXFont, and reloads an unloaded one with the
		/// style's path. Any index or load failure returns with the outputs untouched. It then
		/// converts unicodeText with charSet, lays the text out into vertices, and reports a box
		/// with left 0, bottom -below, top above, and width equal to the final pen x.
		/// </summary>
		internal static void LayoutStyleText(SHXFontList fontList, TextStyle style, string text, string unicodeText, bool vertical, bool backwards, CADCollection<SHXVertex> vertices, FontStyle fontStyle, ref double above, ref double below, ref double left, ref double bottom, ref double width, ref double top, int charSet)
		{
			SHXFont font, bigFont;
			double textWidth = 0;
			double textHeight = 0;
			bool hasBigChars = false;

			if (style.fontIndex >= fontList.Fonts.Count)
				{
				return;
				}
			font = fontList.Fonts[style.fontIndex] as SHXFont;
			if (font == null)
			{
				// A newly created font is appended to the end of Fonts, with its path added to
				// FontNames.
				font = new SHXFont(style.fontPath);
				fontList.Fonts.Add(font);
				fontList.FontNames.Add(style.fontPath);

				if (!font.Load())
				{
					return;
				}
			}
			else if (!font.Loaded)
			{
				font.fontPath = style.fontPath;
				if (!font.Load())
				{
					return;
				}
			}

			if (style.bigFontIndex < 0)
				{
				bigFont = null;
				}
			else
				{
				if (style.bigFontIndex >= fontList.Fonts.Count)
					{
					return;
					}
				bigFont = fontList.Fonts[style.bigFontIndex] as SHXFont;
				if (bigFont == null)
					{
					bigFont = new SHXFont(style.bigFontPath);
					fontList.Fonts.Add(bigFont);
					fontList.FontNames.Add(style.bigFontPath);
					if (!bigFont.Load())
						{
						return;
						}
					}
				else if (!bigFont.Loaded)
					{
					bigFont.fontPath = style.bigFontPath;
					if (!bigFont.Load())
						{
						return;
						}
					}
				}
			string result = ConvertToBigFontText(font, bigFont, unicodeText, charSet);
			// Backwards and upside-down styles both go in as the backwards flag. textHeight
			// receives the final pen y, which is not used.
			LayoutText(font, bigFont, text, result, style.vertical, style.backwards || style.upSideDown, fontStyle, ref textWidth, ref textHeight, vertices, ref hasBigChars);
			if (!hasBigChars || bigFont == null)
				{
				above = font.fontAbove;
				below = font.fontBelow;
				}
			else
				{
				above = bigFont.fontAbove;
				below = bigFont.fontBelow;
				}
			left = 0;
			bottom = -below;
			top = above;
			width = textWidth;
		}

		/// <summary>
		/// Loads a SHX (AutoCAD shape) file and reads all those shapes.
		/// </summary>
		/// <returns>success loading</returns>
		public bool Load()
		{
			// Returns false when the file is missing, when its header matches none of the four
			// known headers, or when reading the header throws. A file shorter than the header
			// text makes Substring throw, and the catch turns that into false.
			if (!File.Exists(this.fontPath))
			{
				return false;
			}
			bool result = false;
			string fontCode = "";

			System.IO.BinaryReader reader;
			System.IO.FileStream stream;
			stream = System.IO.File.OpenRead(this.fontPath);
			reader = new System.IO.BinaryReader(stream);

			try
			{
				reader.BaseStream.Position = 0;
				byte[] browMem;
				int i;

				// Each byte of the header is mapped one-to-one onto a char, so the header can be
				// compared as ASCII text.
				browMem = reader.ReadBytes(HeaderReadSize);
				//Get First 129 header bytes
				for (i = 0; i < browMem.Length; i++)
				{
					fontCode = fontCode + (char) browMem[i];
				}

				int ln;
				bool ishs, isSHS100;
				ln = ShapesHeaderV11.Length;
				ishs = (fontCode.Substring(0, ln) == ShapesHeaderV11.Substring(0, ln));
				isSHS100 = (fontCode.Substring(0, ln) == ShapesHeaderV10.Substring(0, ln));
				if (ishs || isSHS100)
					{
					this.kind = SHXKinds.NormSHX; //normal shx - NormSHX
					}
				else if (fontCode.Substring(0, BigFontHeader.Length) == BigFontHeader)
					{
					this.kind = SHXKinds.BigSHX; //Big shx - BigSHX
					}
				else if (fontCode.Substring(0, UnicodeFontHeader.Length) == UnicodeFontHeader)
					{
					this.kind = SHXKinds.UnicodeSHX; //Unicode shx - UnicodeSHX
					}
				else
					{
					return result;
					}
			}
			catch
				{
				return result;
				}

			// The loaders read the rest of the file from the same reader. Exceptions they throw
			// are not caught here and reach the caller before isLoaded is set.
			switch (this.kind)
			{
				case SHXKinds.NormSHX:
					this.LoadNormalShx(reader);
					break;
				case SHXKinds.BigSHX:
					this.LoadBigFont(reader);
					break;
				case SHXKinds.UnicodeSHX:
					this.LoadUnicodeFont(reader);
					break;
			}
			reader.Close();
			stream.Close();
			result = true;
			this.isLoaded = true;
			return result;
		}


		/// <summary>
		/// Reads a normal shape file: a 16-bit count at a fixed offset, then a (number, length)
		/// pair for each shape, then the definitions back to back. The first pass finds each
		/// definition's offset by adding up lengths and takes the font metrics from shape 0. Shape
		/// 0 holds a zero-terminated name, then above, below and mode; for example, "ABC\0"
		/// followed by 8, 2, 0 gives name ABC, above 8, below 2 and mode 0. Without shape 0 a
		/// second pass reads and uppercases every shape name.
		/// </summary>
		private void LoadNormalShx(System.IO.BinaryReader reader)
		{
			int index, j;
			long position = 0L;
			reader.BaseStream.Seek(28L, System.IO.SeekOrigin.Begin);
			this.numChars = reader.ReadUInt16();
			this.CreateRecords(this.shapes, true);
			for (index = 0; (index < (int) this.numChars); index++)
			{
				this.shapes[index].shapeNumber = reader.ReadUInt16();
				this.shapes[index].defBytes = reader.ReadUInt16();
				// Only numbers 1..255 go into the direct table, which is what IndexOfShape uses
				// for normal fonts. The index is stored as a byte.
				if ((this.shapes[index].shapeNumber > 0 && this.shapes[index].shapeNumber < 256))
				{
					this.shapeLookup[(int) this.shapes[index].shapeNumber] = (byte) index;
				}
			}
			position = reader.BaseStream.Position;
			index = 0;
			SHXRecord ent;
			bool isDef = true;

			while ((index < (int) this.numChars))
			{
				ent = this.shapes[index];
				// The offset of each definition is the offset of the first one plus the lengths of
				// all definitions before it.
				ent.bytesPos = (uint) position;
				if (ent.shapeNumber == 0)
				{
					isDef = false;
					byte[] mem = reader.ReadBytes(ent.defBytes);
					for (j = 0; (j < ent.defBytes); j++)
					{
						ent.shapeBytes = ent.shapeBytes + (char) mem[j];
					}
					ent.shapeName = "";
					for (j = 0; (j < ent.shapeBytes.Length); j++)
					{
						if (ent.shapeBytes[j] == 0)
						{
							break;
						}
						ent.shapeName = ent.shapeName + ent.shapeBytes[j];
					}
					// j is the index of the name's terminating zero, so the three metric bytes
					// follow it directly.
					this.fontAbove = (byte) ent.shapeBytes[j + 1];
					this.fontBelow = (byte) ent.shapeBytes[j + 2];
					this.mode = (byte) ent.shapeBytes[j + 3];
				}
				// Every record's length is added, including shape 0's, so the offsets of later
				// records stay correct.
				position = position + ent.defBytes;
				index++;
			}
			if (isDef)
		  {
			  this.usesShapeNames = isDef;
			  for (index = 0; (index < this.NumChars); index++)
			  {
				SHXRecord ent1 = this.shapes[index];
				j = 0;
				ent1.shapeName = String.Empty;
				reader.BaseStream.Seek((long)ent1.bytesPos, SeekOrigin.Begin);
				byte[] mem = reader.ReadBytes(ent1.defBytes);
				for (int n = 0; n < ent1.defBytes; n++)
				{
				  ent1.shapeBytes = ent1.shapeBytes + Convert.ToChar(mem[n]);
				}
				// The name ends at the first zero byte or after HeaderReadSize chars. Bytes are
				// dropped afterwards and read again from bytesPos when the shape is first drawn.
				while ((ent1.shapeBytes[j] != Convert.ToChar(0)) && (j < SHXFont.HeaderReadSize))
				{
				  ent1.shapeName = ent1.shapeName + Convert.ToChar(ent1.shapeBytes[j]);
				  j++;
				}
				ent1.shapeName = ent1.shapeName.ToUpper();
				ent1.shapeBytes = null;
			  }
		  }
		}
		/// <summary>
		/// Reads a big-font file: a shape count and a range count at a fixed offset, the inclusive
		/// lead-byte ranges into rows 1..rangeCount, then 8-byte index entries (number, length,
		/// file offset). Reading stops once the stream position passes the definition offset of the
		/// first entry, so the index never runs into definition data. Shape-0 entries after the
		/// first are skipped, and the records are sorted by number for binary search.
		/// </summary>
		private void LoadBigFont(System.IO.BinaryReader reader)
		{
			this.hasExtendedMetrics = false;
			int index;
			int j;
			SHXRecord record1;
			ushort shapeNumber, defBytes;
			uint bytesPos, nextEntry;
			uint count = 0;
			uint firstShapePos = uint.MaxValue;
			record1 = null;
			reader.BaseStream.Seek(27L, System.IO.SeekOrigin.Begin);
			this.numChars = reader.ReadUInt16();
			this.rangeCount = reader.ReadUInt16();
			if (this.rangeCount >= this.codeRanges.GetLength(0))
			{
				this.codeRanges = new ushort[this.rangeCount + 1, 3];
			}
			for (index = 1; (index <= this.rangeCount); index++)
			{
				this.codeRanges[index, 1] = reader.ReadUInt16();
				this.codeRanges[index, 2] = reader.ReadUInt16();
			}
			while (true)
			{
				shapeNumber = reader.ReadUInt16();
				defBytes = reader.ReadUInt16();
				bytesPos = reader.ReadUInt32();
				// The first entry's offset marks where definition data begins, and it is the stop
				// mark for the index loop.
				if (count == 0)
				{
					firstShapePos = bytesPos;
				}
				nextEntry = (uint) reader.BaseStream.Position;
				// For example, if the first entry points to offset 100, an entry that ends at byte
				// 104 ends the loop, and that entry is not added.
				if (nextEntry > firstShapePos)
				{
					break;
				}
				if (count > 0)
				{
					if (shapeNumber == 0)
					{
						continue;
					}
				}
				record1 = new SHXRecord();
				record1.shapeName = "";
				record1.shapeBytes = null;
				record1.shapePoly = null;
				record1.shapePolyVert = null;
				this.shapes.Add(record1);
				record1.defBytes = defBytes;
				record1.bytesPos = bytesPos;
				record1.shapeNumber = shapeNumber;
				// The header shape is read on the spot: its name, then either the five extended
				// bytes or the above/below/mode bytes.
				if (shapeNumber == 0)
				{
					reader.BaseStream.Seek((long) bytesPos, System.IO.SeekOrigin.Begin);
					byte[] buffer1 = reader.ReadBytes((int) record1.defBytes);
					for (j = 0; (j < record1.defBytes); j++)
					{
						record1.shapeBytes = record1.shapeBytes + ((char) buffer1[j]);
					}
					j = 0;
					record1.shapeName = "";
					while ((j < record1.shapeBytes.Length))
					{
						if (record1.shapeBytes[j] == 0)
						{
							break;
						}
						record1.shapeName = record1.shapeName + record1.shapeBytes[j];
						j++;
					}
					// Exactly five bytes after the name's zero mark an extended header. For
					// example, a length of 9 with the 3-char name "ABC" gives 9-3-1 = 5. The
					// height, mode and width are then taken from offsets +1, +3 and +4 after the
					// zero.
					if (((defBytes - j) - 1) == 5)
					{
						this.hasExtendedMetrics = true;
						this.bigFontHeight = (byte) record1.shapeBytes[j + 1];
						this.mode = (byte) record1.shapeBytes[j + 3];
						this.bigFontWidth = (byte) record1.shapeBytes[j + 4];
					}
					else
					{
						this.fontAbove = (byte) record1.shapeBytes[j + 1];
						this.fontBelow = (byte) record1.shapeBytes[j + 2];
						this.mode = (byte) record1.shapeBytes[j + 3];
					}
					// Moves the stream back to the next index entry after the jump to the header's
					// definition.
					reader.BaseStream.Position = nextEntry;
				}
				count++;
			}
			this.numChars = (ushort) count;
			this.shapes.Sort(new Sorting.ShapeNumberComparer());
		}



		/// <summary>
		/// Reads a unicode-font file. After a count at a fixed offset, the first entry is the
		/// header shape: a zero-terminated name followed by above, below, mode and the two embedded
		/// offsets. Each later entry is a (number, length) pair followed directly by its
		/// definition, so bytesPos is the position after the pair and the reader jumps over the
		/// definition. The records are then sorted by number.
		/// </summary>
		private void LoadUnicodeFont(System.IO.BinaryReader reader)
		{
			int index;
			reader.BaseStream.Seek(25L, System.IO.SeekOrigin.Begin);
			this.numChars = reader.ReadUInt16();
			this.CreateRecords(this.shapes, false);
			SHXRecord ent = this.shapes[0];
			ent.shapeNumber = reader.ReadUInt16();
			ent.defBytes = reader.ReadUInt16();
			int j;
			byte[] mem = reader.ReadBytes(ent.defBytes);
			for (j = 0; (j < ent.defBytes); j++)
				{
				ent.shapeBytes = ent.shapeBytes + Convert.ToChar(mem[j]);
				}
			ent.shapeName = "";
			for (index = 0; index < ent.shapeBytes.Length; index++)
			{
				if (ent.shapeBytes[index] == 0)
				{
					break;
				}
				ent.shapeName = ent.shapeName + Convert.ToChar(ent.shapeBytes[index]);
			}
			this.fontAbove = (byte) ent.shapeBytes[index + 1];
			this.fontBelow = (byte) ent.shapeBytes[index + 2];
			this.mode = (byte) ent.shapeBytes[index + 3];
			this.embeddedOffsetDown = (byte) ent.shapeBytes[index + 4];
			this.embeddedOffsetAbove = (byte) ent.shapeBytes[index + 5];
			for (index = 1; (index < this.numChars); index++)
			{
				ent = this.shapes[index];
				ent.shapeNumber = reader.ReadUInt16();
				ent.defBytes = reader.ReadUInt16();
				ent.bytesPos = (uint) reader.BaseStream.Position;
				reader.BaseStream.Position = (ent.bytesPos + ent.defBytes);
			}
			this.shapes.Sort(new Sorting.ShapeNumberComparer());
		}
		/// <summary>
		/// Appends numChars empty records to the collection without removing existing ones. When
		/// resetLookup is set, it first marks every direct-table slot as absent (255).
		/// </summary>
		private void CreateRecords(CADCollection<SHXRecord> records, bool resetLookup)
		{
			SHXRecord item;
			if (resetLookup)
			{
				for (int i = 0; (i < 256); i++)
				{
					this.shapeLookup[i] = 255;
				}
			}

			for (int j = 0; (j < this.numChars); j++)
			{
				item = new SHXRecord();
				item.shapeName = "";
				item.shapeBytes = null;
				item.shapePoly = null;
				item.shapePolyVert = null;
				records.Add(item);
			}
		}
		/// <summary>
		/// Draws one glyph at (x, y) through AppendShape at scale 1 and reports the pen position
		/// after it in endX/endY. Underline and strikeout are each added as a pen-up vertex
		/// followed by a pen-down vertex. When the shape cannot be found or parsed, it returns
		/// false without touching endX/endY, so callers can draw '?' at the same place.
		/// </summary>
		private bool DrawShape(ushort shapeNumber, double x, double y, bool vertical, bool backwards, bool underline, bool strikeout, 
				CADCollection<SHXVertex> vertices, ref double endX, ref double endY)
		{
			double scale = 0, curX = 0, curY = 0;
			SHXVertex vertex;

			vertex = new SHXVertex();

			scale = 1;
			curX = x;
			curY = y;
			bool isOK = this.AppendShape(shapeNumber, ref curX, ref curY, ref scale, vertical, backwards, vertices);
			if (!isOK)
				{
				return false;
				}
			endX = curX;
			endY = curY;
			if (underline)
				{
				vertex.penDown = false;
				// The decoration starts 15% of the advance to the left of x and ends the same
				// distance to the left of the pen end.
				vertex.x = x - (endX - x) * UnderlineExtendRatio;
				vertex.y = -this.fontAbove * UnderlineOffsetRatio;
				vertex.bulge = 0;
				vertices.Add(vertex);

				vertex.penDown = true;
				vertex.x = endX - (endX - x) * UnderlineExtendRatio;
				vertex.y = y - this.fontAbove * UnderlineOffsetRatio;
				vertex.bulge = 0;
				vertices.Add(vertex);
				}

			if (strikeout)
				{
				vertex.penDown = false;
				vertex.x = x - (endX - x) * UnderlineExtendRatio;
				vertex.y = y + this.fontAbove * (1 + UnderlineOffsetRatio);
				vertex.bulge = 0;
				vertices.Add(vertex);

				vertex.penDown = true;
				vertex.x = endX - (endX - x) * UnderlineExtendRatio;
				vertex.y = y + this.fontAbove * (1 + UnderlineOffsetRatio);
				vertex.bulge = 0;
				vertices.Add(vertex);
				}
			return isOK;
		}
		/// <summary>
		/// Looks up the record for a shape number. The first time a shape is used in each
		/// orientation, it reads the shape's bytes, parses them into a new vertex list, caches the
		/// list and computes the ink box. It then appends the cached vertices, scaled and moved to
		/// (posX, posY), and moves the pen by the stored advance. It returns false for an unknown
		/// shape or an empty vertex list.
		/// </summary>
		private bool AppendShape(ushort shapeNumber, ref double posX, ref double posY, ref double scale, bool vertical, bool backwards, CADCollection<SHXVertex> vertices)
		{
			int index;
			SHXRecord record;
			CADCollection<SHXVertex> poly;
			double top, bottom, right, left;
			bool unsetTop, noPenDown;
			SHXVertex vertex;
			SHXVertex outVertex;
			SHXVertex previous;

			outVertex = new SHXVertex();
			vertex = new SHXVertex();
			previous = new SHXVertex();
			index = this.IndexOfShape(shapeNumber, (this.kind == SHXKinds.NormSHX) );
			bool result = (index >= 0);
			if (result)
			{
				record = this.shapes[index];
				// From here on shapeNumber holds the record index, because the Read*Shape methods
				// and the parsers address records by index.
				shapeNumber = (ushort)index;
				poly = vertical ? record.shapePolyVert : record.shapePoly;
				if (poly == null)
					{
					poly = new CADCollection<SHXVertex>();
					switch (this.kind)
					{
						case SHXKinds.NormSHX:
							this.ReadNormalShape(shapeNumber);
							break;
						case SHXKinds.UnicodeSHX:
							this.ReadUnicodeShape(shapeNumber);
							break;
						case SHXKinds.BigSHX:
							this.ReadBigFontShape(shapeNumber);
							break;
					}
					// The parser starts at (xoff, yoff) = (0, 0) and writes the pen's end position
					// back into them, so they become the glyph's advance. Likewise scaleoff keeps
					// the net scale change from codes 3 and 4.
					record.xoff = 0;
					record.yoff = 0;
					record.scaleoff = 1.0;
					if (this.kind == SHXKinds.BigSHX && this.hasExtendedMetrics)
					{
						result = this.ParseExtendedBigFontShape(shapeNumber, ref record.xoff, ref record.yoff, ref record.scaleoff, this.bigFontWidth, this.bigFontHeight, vertical, false, poly);
					}
					else
					{
						result = this.ParseShape(shapeNumber, ref record.xoff, ref record.yoff, ref record.scaleoff, vertical, false, poly);
					}
					if (!result)
						{
						ClearVertices(poly);
						}
					else if (vertical)
						{
						record.shapePolyVert = poly;
						}
					else
						{
						record.shapePoly = poly;
						}
					// The ink box covers both ends of every pen-down segment. For example, pen-up
					// (0,0), then pen-down (2,0) and (2,5), gives left 0, right 2, bottom 0 and
					// top 5.
					if (result && poly.Count > 0)
					{
						top = -100000;
						bottom = 100000;
						right = -100000;
						left = 100000;
						previous = poly[0];
						noPenDown = true;
						for (index = 1; index < poly.Count; index++)
						{
							vertex = poly[index];
							if (vertex.penDown)
							{
								noPenDown = false;
								right = Max(right, previous.x);
								left = Min(left, previous.x);
								top = Max(top, previous.y);
								bottom = Min(bottom, previous.y);
								right = Max(right, vertex.x);
								left = Min(left, vertex.x);
								top = Max(top, vertex.y);
								bottom = Min(bottom, vertex.y);
							}
							previous = vertex;
						}
						// A shape made only of pen-up moves, such as a space, gets zero ink
						// metrics, so measuring relies on its advance alone.
						if (noPenDown)
						{
							record.firstDown = 0;
							record.lastDown = 0;
							record.top = 0;
							record.bottom = 0;
						}
						else
						{
							record.firstDown = left;
							record.lastDown = right;
							record.top = top;
							record.bottom = bottom;
						}
					}
					// Raw bytes are dropped once parsed. Later calls use the cached vertex list,
					// and the file is read again only if the cache for that orientation is empty.
					if (record.shapeBytes != null)
						{
						record.shapeBytes = null;
						}
				}
				if (poly.Count > 0)
				{
					// A top beyond ±90000 is the sentinel that ParseShape writes before parsing,
					// still present when no ink box was computed. It is set to zero so that
					// measurements never use it.
					unsetTop = (Math.Abs(record.top) > 90000);
					for (index = 0; index < poly.Count; index++)
					{
						outVertex.penDown = poly[index].penDown;
						outVertex.bulge = poly[index].bulge;
						outVertex.x = posX + poly[index].x * scale;
						outVertex.y = posY + poly[index].y * scale;
						vertices.Add(outVertex);
					}
					if (unsetTop && (Math.Abs(record.top) > 90000))
					{
						record.top = 0;
						record.bottom = 0;
					}
					// The pen moves by the stored advance times the stored scale factor, and the
					// running scale carries any net scale change into the next glyph.
					posX = posX + record.xoff * record.scaleoff;
					posY = posY + record.yoff * record.scaleoff;
					scale = scale * record.scaleoff;
				}
				else
				{
					result = false;
				}
			}
			return result;
		}
		/// <summary>
		/// Applies a relative move scaled by scale, updates the caller's pen position, and records
		/// the new point as a straight (bulge 0) vertex.
		/// </summary>
		private void MoveBy(double dx, double dy, double scale, CADCollection<SHXVertex> vertices, ref double x, ref double y, bool penDown)
		{
			x = x + dx * scale;
			y = y + dy * scale;

			SHXVertex vertex;
			vertex = new SHXVertex();
			vertex.penDown = penDown;
			vertex.x = x;
			vertex.y = y;
			vertex.bulge = 0;
			vertices.Add(vertex);
		}
		/// <summary>
		/// Shape bytes are stored one byte per char, so this reads one byte and moves the cursor
		/// forward. Reading past the end of shapeBytes throws.
		/// </summary>
		private byte NextByte(ref int position, SHXRecord record)
		{
			position = position + 1;
			return (byte) record.shapeBytes[position - 1];
		}
		/// <summary>
		/// Adds a pen-up vertex at an absolute point; code 6 uses it to jump back to a popped
		/// position without drawing.
		/// </summary>
		private void MoveTo(CADCollection<SHXVertex> vertices, double x, double y)
		{
			SHXVertex vertex;
			vertex = new SHXVertex();
			vertex.penDown = false;
			vertex.x = x;
			vertex.y = y;
			vertex.bulge = 0;
			vertices.Add(vertex);
		}
		private void AddVertex(double x, double y, double bulge, CADCollection<SHXVertex> vertices, bool penDown)
		{
			SHXVertex vertex;
			vertex = new SHXVertex();
			vertex.penDown = penDown;
			vertex.x = x;
			vertex.y = y;
			vertex.bulge = bulge;
			vertices.Add(vertex);
		}

		/// <summary>
		/// Interprets one shape definition, starting after its name at record.start. Bytes below 16
		/// are commands. Every other byte is a vector: the high nibble is the length and the low
		/// nibble is one of 16 directions, so 0x34 means length 3 in direction 4, a move of (0,
		/// 3)×scale. Parsing ends at code 0 or at the end of the bytes, and the pen's end position
		/// is returned through posX/posY.
		/// </summary>
		private bool ParseShape(ushort shapeNumber, ref double posX, ref double posY, ref double scale, bool vertical, bool backwards, CADCollection<SHXVertex> vertices)
		{
			double curX, curY;
			bool penDown = false;
			SHXRecord record;
			bool result = false;
			// shapeNumber here is a record index, as passed in by AppendShape and by the extended
			// parser.
			if (shapeNumber > (this.shapes.Count - 1))
			{
				return result;
			}
			// Position stack of rows 1..3, with row 0 unused. A fourth push, or a pop from an
			// empty stack, fails the whole shape.
			double[,] stack = new double[4, 3];
			SHXRecord source = this.shapes[(int) shapeNumber];

			// The clone keeps the bytes and start offset to read from, while the live record's ink
			// fields are reset to sentinels that AppendShape replaces later.
			record = (SHXRecord) source.Clone();
			source.top = -100000;
			source.bottom = 100000;
			source.lastDown = 0;
			curX = posX;
			curY = posY;
			// Every vertex list starts with a pen-up vertex at the starting point, and
			// AppendShape's ink box uses it as the first "previous" point.
			this.MoveBy(0, 0, scale, vertices, ref curX, ref curY, penDown);
			bool skipNext = false;
			bool lastPair;
			int stackIndex = 0;
			int position = record.start;
			penDown = true;
			while (position < record.defBytes)
			{
				byte code = this.NextByte(ref position, record);
				if (code < 16)
				{
					ushort subShape;
					sbyte dx, dy;
					bool clockwise;
					int arcInfo, startOctant, octantCount, endOctant, startOffset, endOffset, radiusHigh;
					double radius, bulge, centerX, centerY, saveX, saveY;
					double baseAngle, spanAngle, startDelta, endDelta, temp, startAngle, endAngle, sweep;
					switch (code)
					{
						case 0:
							result = true;
							posX = curX;
							posY = curY;
							return result;
						case 1:
							if (!skipNext)
							{
								penDown = true;
							}
							break;
						case 2:
							if (!skipNext)
							{
								penDown = false;
							}
							break;
						// Code 3 divides the scale and code 4 multiplies it by the next byte, and
						// a zero divisor is ignored. For example, "4,10" followed by "3,2" turns a
						// scale of 1 into 5.
						case 3:
							code = this.NextByte(ref position, record);
							if (!skipNext && code != 0)
							{
								scale = scale / code;
							}
							break;
						case 4:
							code = this.NextByte(ref position, record);
							if (!skipNext)
							{
								scale = scale * code;
							}
							break;
						case 5:
							if (!skipNext)
							{
								if (stackIndex >= stack.GetLength(0) - 1)
								{
									return false;
								}
								stackIndex++;
								stack[stackIndex, 1] = curX;
								stack[stackIndex, 2] = curY;
							}
							break;
						case 6:
							if (!skipNext)
							{
								if (stackIndex <= 0)
								{
									return false;
								}
								curX = stack[stackIndex, 1];
								curY = stack[stackIndex, 2];
								stackIndex--;
								this.MoveTo(vertices, curX, curY);
							}
							break;
						// Code 7 calls a subshape. Its number is two bytes (high×256+low) for big
						// and unicode fonts and one byte otherwise. AppendShape adds the
						// subshape's vertices at the current pen, moves the pen by the subshape's
						// advance, and a failure ends this shape as well.
						case 7:
							code = this.NextByte(ref position, record);
							if ((this.kind == SHXKinds.UnicodeSHX) || (this.kind == SHXKinds.BigSHX))
							{
								subShape = (ushort) (256 * code);
								code = this.NextByte(ref position, record);
								subShape += code;
							}
							else
							{
								subShape = code;
							}
							if (!skipNext)
							{
								result = this.AppendShape(subShape, ref curX, ref curY, ref scale, vertical, backwards, vertices);
								if (!result)
								{
									return result;
								}
							}
							break;
						case 8:
							dx = (sbyte) this.NextByte(ref position, record);
							code = this.NextByte(ref position, record);
							dy = (sbyte) code;
							if (!skipNext)
							{
								this.MoveBy(dx, dy, scale, vertices, ref curX, ref curY, penDown);
							}
							break;
						// Code 9 reads signed (dx, dy) byte pairs until a (0, 0) pair ends the
						// list.
						case 9:
							dx = (sbyte) this.NextByte(ref position, record);
							code = this.NextByte(ref position, record);
							dy = (sbyte) code;
							while ((dx != 0) || (dy != 0))
							{
								if (!skipNext)
								{
									this.MoveBy(dx, dy, scale, vertices, ref curX, ref curY, penDown);
								}
								dx = (sbyte) this.NextByte(ref position, record);
								code = this.NextByte(ref position, record);
								dy = (sbyte) code;
							}
							break;
						// Code 10 draws an arc by octants. A radius byte is followed by a flag
						// byte: the high bit means clockwise, the high nibble of the rest is the
						// start octant, and the low nibble is the number of 45° octants. The
						// center lies one radius back along the start angle. For example, 0x12
						// means counter-clockwise from octant 1 through 2 octants to octant 3,
						// with bulge tan(2π/16) ≈ 0.414.
						case 10:
							radius = this.NextByte(ref position, record) * scale;
							code = this.NextByte(ref position, record);
							if (!skipNext)
							{
								clockwise = Convert.ToBoolean(code & 0x80);
								if (clockwise)
								{
									arcInfo = code - 128;
								}
								else
								{
									arcInfo = code;
								}
								arcInfo = Math.Abs(arcInfo);
								startOctant = arcInfo / 16;
								octantCount = arcInfo % 16;
								if (clockwise)
								{
									endOctant = startOctant - octantCount;
								}
								else
								{
									endOctant = startOctant + octantCount;
								}
								centerX = curX - radius * Math.Cos((startOctant * 3.1415926535897931) / 4);
								centerY = curY - radius * Math.Sin((startOctant * 3.1415926535897931) / 4);
								if (octantCount != 0)
								{
									if (clockwise)
									{
										bulge = -Math.Tan((octantCount * 3.1415926535897931) / 16);
									}
									else
									{
										bulge = Math.Tan((octantCount * 3.1415926535897931) / 16);
									}
									curX = centerX + radius * Math.Cos((endOctant * 3.1415926535897931) / 4);
									curY = centerY + radius * Math.Sin((endOctant * 3.1415926535897931) / 4);
									this.AddVertex(curX, curY, bulge, vertices, penDown);
								}
								else
								{
									// An octant count of 0 means a full circle, added as two
									// half-circle vertices with bulge ±1: first to the opposite
									// point, then back to the start.
									if (clockwise)
									{
										bulge = 1;
										endOctant = startOctant - 4;
									}
									else
									{
										bulge = -1;
										endOctant = startOctant + 4;
									}
									saveX = curX;
									saveY = curY;
									curX = centerX + radius * Math.Cos((endOctant * 3.1415926535897931) / 4);
									curY = centerY + radius * Math.Sin((endOctant * 3.1415926535897931) / 4);
									this.AddVertex(curX, curY, bulge, vertices, penDown);
									curX = saveX;
									curY = saveY;
									this.AddVertex(curX, curY, bulge, vertices, penDown);
								}
							}
							break;
						// Code 11 draws a fractional arc: a start offset, an end offset, a 16-bit
						// radius (high byte first) and an octant byte. Offsets become degrees as
						// offset×45/256, rounded up, and an end offset of 0 means the whole last
						// octant. For example, offsets 0/0, radius 10 and 0x02 run from 0° to 90°:
						// the pen moves by (-10, +10) with bulge tan(π/8) ≈ 0.414.
						case 11:
							startOffset = this.NextByte(ref position, record);
							endOffset = this.NextByte(ref position, record);
							radiusHigh = this.NextByte(ref position, record);
							radius = (radiusHigh * 256 + this.NextByte(ref position, record)) * scale;
							code = this.NextByte(ref position, record);
							if (!skipNext)
							{
								clockwise = Convert.ToBoolean(code & 0x80);
								if (clockwise)
								{
									arcInfo = code - 128;
								}
								else
								{
									arcInfo = code;
								}
								startOctant = arcInfo / 16;
								octantCount = arcInfo % 16;
								baseAngle = 45 * startOctant;
								if (octantCount == 0)
								{
									// An octant count of 0 counts as all eight octants.
									octantCount = 8;
								}
								spanAngle = 45d * (octantCount - 1);
								temp = (startOffset * 45d) / 256d;
								startDelta = Math.Ceiling(temp);
								temp = (endOffset * 45d) / 256d;
								endDelta = Math.Ceiling(temp);
								if (endDelta < 0.9)
								{
									endDelta = 45;
								}
								if (clockwise)
								{
									startAngle = baseAngle - startDelta;
								}
								else
								{
									startAngle = baseAngle + startDelta;
								}
								startAngle = (startAngle * 3.1415926535897931) / 180;
								temp = spanAngle + endDelta;
								if (clockwise)
								{
									endAngle = baseAngle - temp;
								}
								else
								{
									endAngle = baseAngle + temp;
								}
								endAngle = (endAngle * 3.1415926535897931) / 180;
								sweep = endAngle - startAngle;
								// The pen moves along the chord, from the start angle's point on
								// the circle to the end angle's point.
								curX = curX + radius * (Math.Cos(endAngle) - Math.Cos(startAngle));
								curY = curY + radius * (Math.Sin(endAngle) - Math.Sin(startAngle));
								bulge = Math.Tan(0.25 * sweep);
								this.AddVertex(curX, curY, bulge, vertices, penDown);
							}
							break;
						// Code 12 draws one bulge arc by a displacement. The signed bulge byte is
						// divided by 127, so 127 gives 1, a half circle.
						case 12:
							dx = (sbyte) this.NextByte(ref position, record);
							dy = (sbyte) this.NextByte(ref position, record);
							code = this.NextByte(ref position, record);
							bulge = ((sbyte) code) / 127.0;
							if (!skipNext)
							{
								curX = curX + dx * scale;
								curY = curY + dy * scale;
								this.AddVertex(curX, curY, bulge, vertices, penDown);
							}
							break;
						// Code 13 draws bulge arcs until a (0, 0) displacement; that final pair
						// has no bulge byte.
						case 13:
							do
							{
								dx = (sbyte) this.NextByte(ref position, record);
								code = this.NextByte(ref position, record);
								dy = (sbyte) code;
								lastPair = ((dx == 0) && (dy == 0));
								if (lastPair)
								{
									break;
								}
								code = this.NextByte(ref position, record);
								bulge = ((sbyte) code) / 127.0;
								curX = curX + dx * scale;
								curY = curY + dy * scale;
								if (!skipNext)
								{
									this.AddVertex(curX, curY, bulge, vertices, penDown);
								}
							} while (true);
							break;
						// Code 14 makes the next command run only for vertical text. In horizontal
						// text the next command's operands are still read, but nothing is drawn.
						case 14:
							skipNext = !vertical;
							break;
					}
					// The skip flag covers only the one command after code 14.
					if (code != 14)
					{
						skipNext = false;
					}
				}
				else if (skipNext)
				{
					skipNext = false;
				}
				else
				{
					double length = code / 16;
					int direction = code % 16;

					switch (direction)
					{
						case 0:
							this.MoveBy(length, 0, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 1:
							this.MoveBy(length, length / 2, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 2:
							this.MoveBy(length, length, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 3:
							this.MoveBy(length / 2, length, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 4:
							this.MoveBy(0, length, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 5:
							this.MoveBy(-length / 2, length, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 6:
							this.MoveBy(-length, length, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 7:
							this.MoveBy(-length, length / 2, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 8:
							this.MoveBy(-length, 0, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 9:
							this.MoveBy(-length, -length / 2, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 10:
							this.MoveBy(-length, -length, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 11:
							this.MoveBy(-length / 2, -length, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 12:
							this.MoveBy(0, -length, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 13:
							this.MoveBy(length / 2, -length, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 14:
							this.MoveBy(length, -length, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 15:
							this.MoveBy(length, -length / 2, scale, vertices, ref curX, ref curY, penDown);
							break;
					}
				}
			}
			// A definition that ends without code 0 still succeeds, with the pen where the last
			// command left it.
			result = true;
			posX = curX;
			posY = curY;
			return result;
		}
		/// <summary>
		/// Same interpreter as ParseShape, used for big fonts with extended metrics. The difference
		/// is code 7: it takes a two-byte subshape number plus a placement (x, y, width, height),
		/// moves the pen to that absolute origin, and parses the subshape directly into the same
		/// vertex list instead of going through AppendShape's cache.
		/// </summary>
		private bool ParseExtendedBigFontShape(ushort shapeNumber, ref double posX, ref double posY, ref double scale, byte width, byte height, bool vertical, bool backwards, CADCollection<SHXVertex> vertices)
		{
			double curX, curY;
			bool penDown = false;
			SHXRecord record;
			bool result = false;
			if (shapeNumber > (this.shapes.Count - 1))
			{
				return result;
			}
			double[,] stack = new double[4, 3];
			SHXRecord source = this.shapes[(int) shapeNumber];

			record = (SHXRecord) source.Clone();
			source.top = -100000;
			source.bottom = 100000;
			source.lastDown = 0;
			curX = posX;
			curY = posY;
			this.MoveBy(0, 0, scale, vertices, ref curX, ref curY, penDown);
			bool skipNext = false;
			bool lastPair;
			int stackIndex = 0;
			int position = record.start;
			penDown = true;

			while (position < record.defBytes)
			{
				byte code = this.NextByte(ref position, record);
				if (code < 16)
				{
					ushort subShape;
					sbyte dx, dy;
					bool clockwise;
					int arcInfo, startOctant, octantCount, endOctant, startOffset, endOffset, radiusHigh;
					double radius, bulge, centerX, centerY, saveX, saveY;
					double baseAngle, spanAngle, startDelta, endDelta, temp, startAngle, endAngle, sweep;
					byte baseX, baseY, subWidth, subHeight;
					switch (code)
					{
						case 0:
							result = true;
							posX = curX;
							posY = curY;
							return result;
						case 1:
							if (!skipNext)
							{
								penDown = true;
							}
							break;
						case 2:
							if (!skipNext)
							{
								penDown = false;
							}
							break;
						case 3:
							code = this.NextByte(ref position, record);
							if (!skipNext && code != 0)
							{
								scale = scale / code;
							}
							break;
						case 4:
							code = this.NextByte(ref position, record);
							if (!skipNext)
							{
								scale = scale * code;
							}
							break;
						case 5:
							if (!skipNext)
							{
								if (stackIndex >= stack.GetLength(0) - 1)
								{
									return false;
								}
								stackIndex++;
								stack[stackIndex, 1] = curX;
								stack[stackIndex, 2] = curY;
							}
							break;
						case 6:
							if (!skipNext)
							{
								if (stackIndex <= 0)
								{
									return false;
								}
								curX = stack[stackIndex, 1];
								curY = stack[stackIndex, 2];
								stackIndex--;
								this.MoveTo(vertices, curX, curY);
							}
							break;
						case 7:
							code = this.NextByte(ref position, record);
							if ((this.kind == SHXKinds.BigSHX) && this.hasExtendedMetrics)
							{
								// In this branch the subshape number is read from the two bytes
								// after the first operand byte, and the placement bytes follow it.
								code = this.NextByte(ref position, record);
								subShape = (ushort) (256 * code);
								code = this.NextByte(ref position, record);
								subShape += code;
								baseX = this.NextByte(ref position, record);
								baseY = this.NextByte(ref position, record);
								subWidth = this.NextByte(ref position, record);
								subHeight = this.NextByte(ref position, record);
								// The pen jumps to the subshape's origin scaled from the glyph's
								// own origin, instead of moving from the current pen position.
								curX = baseX * scale;
								curY = baseY * scale;
								int subIndex = this.IndexOfShape(subShape, false);
								if (subIndex < 0)
								{
									return false;
								}
								// Raw bytes are read here if needed, because this recursion goes
								// straight to the parser and skips AppendShape, which would
								// otherwise read them.
								if (this.shapes[subIndex].shapeBytes == null)
								{
									this.ReadBigFontShape((ushort) subIndex);
								}
								result = this.ParseExtendedBigFontShape((ushort) subIndex, ref curX, ref curY, ref scale, subWidth, subHeight, vertical, backwards, vertices);
								if (!result)
								{
									return result;
								}
							}
							else
							{
								if ((this.kind == SHXKinds.UnicodeSHX) || (this.kind == SHXKinds.BigSHX))
								{
									subShape = (ushort)(256 * code);
									code = this.NextByte(ref position, record);
									subShape += code;
								}
								else
								{
									subShape = code;
								}
								if (!skipNext)
								{
									result = this.AppendShape(subShape, ref curX, ref curY, ref scale, vertical, backwards, vertices);
									if (!result)
									{
										return result;
									}
								}
							}
							break;
						case 8:
							dx = (sbyte) this.NextByte(ref position, record);
							code = this.NextByte(ref position, record);
							dy = (sbyte) code;
							if (!skipNext)
							{
								this.MoveBy(dx, dy, scale, vertices, ref curX, ref curY, penDown);
							}
							break;
						case 9:
							dx = (sbyte) this.NextByte(ref position, record);
							code = this.NextByte(ref position, record);
							dy = (sbyte) code;
							while ((dx != 0) || (dy != 0))
							{
								if (!skipNext)
								{
									this.MoveBy(dx, dy, scale, vertices, ref curX, ref curY, penDown);
								}
								dx = (sbyte) this.NextByte(ref position, record);
								code = this.NextByte(ref position, record);
								dy = (sbyte) code;
							}
							break;
						case 10:
							radius = this.NextByte(ref position, record) * scale;
							code = this.NextByte(ref position, record);
							if (!skipNext)
							{
								clockwise = Convert.ToBoolean(code & 0x80);
								if (clockwise)
								{
									arcInfo = code - 128;
								}
								else
								{
									arcInfo = code;
								}
								arcInfo = Math.Abs(arcInfo);
								startOctant = arcInfo / 16;
								octantCount = arcInfo % 16;
								if (clockwise)
								{
									endOctant = startOctant - octantCount;
								}
								else
								{
									endOctant = startOctant + octantCount;
								}
								centerX = curX - radius * Math.Cos((startOctant * 3.1415926535897931) / 4);
								centerY = curY - radius * Math.Sin((startOctant * 3.1415926535897931) / 4);
								if (octantCount != 0)
								{
									if (clockwise)
									{
										bulge = -Math.Tan((octantCount * 3.1415926535897931) / 16);
									}
									else
									{
										bulge = Math.Tan((octantCount * 3.1415926535897931) / 16);
									}
									curX = centerX + radius * Math.Cos((endOctant * 3.1415926535897931) / 4);
									curY = centerY + radius * Math.Sin((endOctant * 3.1415926535897931) / 4);
									this.AddVertex(curX, curY, bulge, vertices, penDown);
								}
								else
								{
									if (clockwise)
									{
										bulge = 1;
										endOctant = startOctant - 4;
									}
									else
									{
										bulge = -1;
										endOctant = startOctant + 4;
									}
									saveX = curX;
									saveY = curY;
									curX = centerX + radius * Math.Cos((endOctant * 3.1415926535897931) / 4);
									curY = centerY + radius * Math.Sin((endOctant * 3.1415926535897931) / 4);
									this.AddVertex(curX, curY, bulge, vertices, penDown);
									curX = saveX;
									curY = saveY;
									this.AddVertex(curX, curY, bulge, vertices, penDown);
								}
							}
							break;
						case 11:
							startOffset = this.NextByte(ref position, record);
							endOffset = this.NextByte(ref position, record);
							radiusHigh = this.NextByte(ref position, record);
							radius = (radiusHigh * 256 + this.NextByte(ref position, record)) * scale;
							code = this.NextByte(ref position, record);
							if (!skipNext)
							{
								clockwise = Convert.ToBoolean(code & 0x80);
								if (clockwise)
								{
									arcInfo = code - 128;
								}
								else
								{
									arcInfo = code;
								}
								startOctant = arcInfo / 16;
								octantCount = arcInfo % 16;
								baseAngle = 45 * startOctant;
								if (octantCount == 0)
								{
									octantCount = 8;
								}
								spanAngle = 45d * (octantCount - 1);
								temp = (startOffset * 45d) / 256d;
								startDelta = Math.Ceiling(temp);
								temp = (endOffset * 45d) / 256d;
								endDelta = Math.Ceiling(temp);
								if (endDelta < 0.9)
								{
									endDelta = 45;
								}
								if (clockwise)
								{
									startAngle = baseAngle - startDelta;
								}
								else
								{
									startAngle = baseAngle + startDelta;
								}
								startAngle = (startAngle * 3.1415926535897931) / 180;
								temp = spanAngle + endDelta;
								if (clockwise)
								{
									endAngle = baseAngle - temp;
								}
								else
								{
									endAngle = baseAngle + temp;
								}
								endAngle = (endAngle * 3.1415926535897931) / 180;
								sweep = endAngle - startAngle;
								curX = curX + radius * (Math.Cos(endAngle) - Math.Cos(startAngle));
								curY = curY + radius * (Math.Sin(endAngle) - Math.Sin(startAngle));
								bulge = Math.Tan(0.25 * sweep);
								this.AddVertex(curX, curY, bulge, vertices, penDown);
							}
							break;
						case 12:
							dx = (sbyte) this.NextByte(ref position, record);
							dy = (sbyte) this.NextByte(ref position, record);
							code = this.NextByte(ref position, record);
							bulge = ((sbyte) code) / 127.0;
							if (!skipNext)
							{
								curX = curX + dx * scale;
								curY = curY + dy * scale;
								this.AddVertex(curX, curY, bulge, vertices, penDown);
							}
							break;
						case 13:
							do
							{
								dx = (sbyte) this.NextByte(ref position, record);
								code = this.NextByte(ref position, record);
								dy = (sbyte) code;
								lastPair = ((dx == 0) && (dy == 0));
								if (lastPair)
								{
									break;
								}
								code = this.NextByte(ref position, record);
								bulge = ((sbyte) code) / 127.0;
								curX = curX + dx * scale;
								curY = curY + dy * scale;
								if (!skipNext)
								{
									this.AddVertex(curX, curY, bulge, vertices, penDown);
								}
							} while (true);
							break;
						case 14:
							skipNext = !vertical;
							break;
					}
					if (code != 14)
					{
						skipNext = false;
					}
				}
				else if (skipNext)
				{
					skipNext = false;
				}
				else
				{
					double length = code / 16;
					int direction = code % 16;
					switch (direction)
					{
						case 0:
							this.MoveBy(length, 0, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 1:
							this.MoveBy(length, length / 2.0, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 2:
							this.MoveBy(length, length, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 3:
							this.MoveBy(length / 2.0, length, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 4:
							this.MoveBy(0, length, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 5:
							this.MoveBy(-length / 2.0, length, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 6:
							this.MoveBy(-length, length, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 7:
							this.MoveBy(-length, length / 2.0, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 8:
							this.MoveBy(-length, 0, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 9:
							this.MoveBy(-length, -length / 2.0, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 10:
							this.MoveBy(-length, -length, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 11:
							this.MoveBy(-length / 2.0, -length, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 12:
							this.MoveBy(0, -length, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 13:
							this.MoveBy(length / 2.0, -length, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 14:
							this.MoveBy(length, -length, scale, vertices, ref curX, ref curY, penDown);
							break;
						case 15:
							this.MoveBy(length, -length / 2.0, scale, vertices, ref curX, ref curY, penDown);
							break;
					}
				}
			}
			result = true;
			posX = curX;
			posY = curY;
			return result;
		}
		/// <summary>
		/// True when the byte lies within any inclusive [low, high] range in rows 1..rangeCount.
		/// </summary>
		internal bool IsInCodeRange(byte value)
		{
			for (int index = 1; (index <= this.rangeCount); index++)
			{
				if ((value >= this.codeRanges[index, 1]) && (value <= this.codeRanges[index, 2]))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Tests only the high byte of a packed 16-bit code against the ranges. For example, 0x8140
		/// is tested as 0x81.
		/// </summary>
		internal bool IsLeadByte(ushort value)
		{
			int index;
			byte high = (byte) (value >> 8);
			for (index = 1; (index <= this.rangeCount); index++)
			{
				if ((high >= this.codeRanges[index, 1] && high <= this.codeRanges[index, 2]))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Draws the glyph at the origin into a scratch list, then scales every vertex and the end
		/// point and adds x/y to them. For example, x = 5, scale 1.5 and a raw end of 4 give endX =
		/// 11. The scratch list is cleared even when drawing throws.
		/// </summary>
		private bool DrawScaledShape(ushort shapeNumber, double x, double y, double scale, bool vertical, bool backwards, bool underline, bool strikeout,
			CADCollection<SHXVertex> vertices, ref double endX, ref double endY)
		{
			bool result1 = false;
			CADCollection<SHXVertex> shxVerts;
			SHXVertex vertex;

			vertex = new SHXVertex();
			shxVerts = new CADCollection<SHXVertex>();
			try
			{
				int shxCount;
				result1 = this.DrawShape(shapeNumber, 0, 0, vertical, backwards, underline, strikeout, shxVerts, ref endX, ref endY);
				if (shxVerts.Count > 0)
				{
					for (shxCount = 0; shxCount < shxVerts.Count; shxCount++)
					{
						vertex = shxVerts[shxCount];
						vertex.x = x + vertex.x * scale;
						vertex.y = y + vertex.y * scale;
						vertices.Add(vertex);
					}
					endX = x + endX*scale;
					endY = y + endY*scale;
				}
				return result1;
			}
			finally
			{
			shxVerts.Clear();
			}
		}

		/// <summary>
		/// Opens the font file, reads the record's definition from bytesPos, stores it one byte per
		/// char, and sets start to the byte after the name's zero. For example, "ABC\0..." gives
		/// start 4. It returns without reading when the file is gone or the index is out of range.
		/// </summary>
		private void ReadNormalShape(ushort shapeIndex)
		{
			if (!File.Exists(this.fontPath))
			{
				return;
			}
			if (shapeIndex > (this.shapes.Count - 1))
			{
				return;
			}
			int index;
			SHXRecord item;
			item = this.shapes[(int) shapeIndex];
			System.IO.FileStream stream;
			System.IO.BinaryReader reader;
			stream = File.OpenRead(this.fontPath);
			reader = new BinaryReader(stream);
			// The file is opened and closed again on every call, because the reader Load used is
			// already closed.
			reader.BaseStream.Position = item.bytesPos;
			byte[] bytes = reader.ReadBytes(item.defBytes);
			for (index = 0; (index < item.defBytes); index++)
			{
				item.shapeBytes = item.shapeBytes + (char) bytes[index];
			}
			index = 0;
			item.shapeName = "";
			while ((index < item.shapeBytes.Length))
			{
				if ((item.shapeBytes[index] == 0))
				{
					break;
				}
				item.shapeName = item.shapeName + item.shapeBytes[index];
				index++;
			}
			item.start = index + 1;
			reader.Close();
			stream.Close();
		}
		/// <summary>
		/// Same steps as ReadNormalShape, used for unicode fonts, whose bytesPos already points
		/// past the entry's number and length.
		/// </summary>
		private void ReadUnicodeShape(ushort shapeIndex)
		{
			if (!File.Exists(this.fontPath))
			{
				return;
			}
			if (shapeIndex > (this.shapes.Count - 1))
			{
				return;
			}
			int index;
			SHXRecord item;

			System.IO.FileStream stream;
			System.IO.BinaryReader reader;
			stream = File.OpenRead(this.fontPath);
			reader = new BinaryReader(stream);
			item = this.shapes[(int) shapeIndex];
			reader.BaseStream.Position = item.bytesPos;
			byte[] bytes = reader.ReadBytes(item.defBytes);
			for (int k = 0; (k < item.defBytes); k++)
			{
				item.shapeBytes = item.shapeBytes + (char) bytes[k];
			}
			index = 0;
			item.shapeName = "";
			while ((index < item.shapeBytes.Length))
			{
				if ((item.shapeBytes[index] == 0))
				{
					break;
				}
				item.shapeName = item.shapeName + item.shapeBytes[index];
				index++;
			}
			item.start = index + 1;
			reader.Close();
			stream.Close();
		}
		/// <summary>
		/// Same steps as ReadNormalShape, used for big fonts, whose bytesPos comes from the index
		/// entry's 32-bit offset.
		/// </summary>
		private void ReadBigFontShape(ushort shapeIndex)
		{
			if (!File.Exists(this.fontPath))
			{
				return;
			}
			if (shapeIndex > (this.shapes.Count - 1))
			{
				return;
			}
			int index;
			SHXRecord item;

			System.IO.FileStream stream;
			System.IO.BinaryReader reader;
			stream = File.OpenRead(this.fontPath);
			reader = new BinaryReader(stream);
			item = this.shapes[(int) shapeIndex];
			stream.Position = item.bytesPos;
			byte[] bytes = reader.ReadBytes(item.defBytes);
			
			for (int k = 0; (k < item.defBytes); k++)
			{
				item.shapeBytes = item.shapeBytes + (char) bytes[k];
			}
			index = 0;
			item.shapeName = "";
			while ((index < item.shapeBytes.Length))
			{
				if ((item.shapeBytes[index] == 0))
				{
					break;
				}
				item.shapeName = item.shapeName + item.shapeBytes[index];
				index++;
			}
			item.start = index + 1;
			reader.Close();
			stream.Close();
		}
		/// <summary>
		/// Accepts null so callers can clear a scratch list without checking it first.
		/// </summary>
		private static void ClearVertices(CADCollection<SHXVertex> vertices)
		{
			if (vertices == null)
			{
				return;
			}
			vertices.Clear();
		}
		/// <summary>
		/// Ties return the second argument; the same holds for Min.
		/// </summary>
		private static double Max(double first, double second)
		{
			if (first > second)
			{
				return first;
			}
			return second;
		}
		private static double Min(double first, double second)
		{
			if (first < second)
			{
				return first;
			}
			return second;
		}
		/// <summary>
		/// In direct mode only numbers 1..255 are looked up, through the byte table, and 255 means
		/// not found. Otherwise it binary-searches the first numChars records, which must be sorted
		/// by shape number. For example, searching 0x8140 in [0, 0x8140, 0x8141] checks middle
		/// index 1 and returns it.
		/// </summary>
		private int IndexOfShape(ushort shapeNumber, bool direct)
		{
			int low, high, middle, number;

			int result = -1;
			if (direct)
			{
				if (shapeNumber < 1 || shapeNumber > 255)
				{
					return result;
				}
				result = this.shapeLookup[(int) shapeNumber];
				if (result == 255)
				{
					result = -1;
				}
				return result;
			}
			low = 0;
			high = this.numChars - 1;
			while ((low <= high))
			{
				middle = (low + high) >> 1;
				number = this.shapes[middle].shapeNumber;
				if (number < shapeNumber)
				{
					low = middle + 1;
					continue;
				}
				else
				{
					high = middle - 1;
					if (number == shapeNumber)
					{
						result = middle;
						return result;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Finds a font by file name in FontNames. When the font is not there, it tries each search
		/// path plus the uppercased file name, falls back to DefaultFontPath, loads the font and
		/// registers it under the uppercased requested name. It then lays out the text with no big
		/// font and reports a box like LayoutStyleText's. If loading fails, the outputs are left
		/// untouched.
		/// </summary>
		internal static void LayoutFontText(SHXFontList fontList, string fontName, string text, string unicodeText, bool vertical,
				bool backwards, CADCollection<SHXVertex> vertices, FontStyle fontStyle, ref double above, ref double below,
				ref double left, ref double bottom, ref double width, ref double top)
		{
			SHXFont sf;
			int tri = 0;
			int b;
			string fullPath;
			double textWidth = 0;
			double textHeight = 0;
			bool hasBigChars = false;
			fullPath="";
			// The boolean result is not needed because tri is -1 when nothing matches.
			SHXFont.FindFontName(fontList.FontNames, fontName, ref tri);
			if (tri < 0)
				{
				for (b = 0; b < fontList.SearchPath.Count; b++)
					{
					// Search-path entries are joined to the name directly, so each entry needs its
					// trailing separator. Only the part after the last backslash is used, so
					// "C:\fonts\txt.shx" is tried as "TXT.SHX".
					String fp = fontList.SearchPath[b] + fontName.Substring(fontName.LastIndexOf('\\') + 1).ToUpper();
					if (File.Exists(fp))
						{
						fullPath = fp;
						break;
						}
					}
				if (fullPath == "")
					{
					fullPath = fontList.DefaultFontPath;
					}
				sf = new SHXFont(fullPath);
				if (!sf.Load())
					{
					sf = null;
					return;
					}
				fontList.Fonts.Add(sf);
				fontList.FontNames.Add(fontName.ToUpper());
				}
			else
				{
				sf = fontList.Fonts[tri] as SHXFont;
				}
			if (sf == null)
				{
				return;
				}

			LayoutText(sf, null, text, unicodeText, vertical, backwards, fontStyle, ref textWidth, ref textHeight, vertices, ref hasBigChars);
			above = sf.fontAbove;
			below = sf.fontBelow;
			left = 0;
			bottom = -below;
			top = above;
			width = textWidth;
		}

		/// <summary>
		/// Compares the file-name part of each entry, uppercased, with shxName and with shxName +
		/// ".shx". For example, "myfont" matches "C:\F\MYFONT.SHX". Null entries are skipped and
		/// the first match wins.
		/// </summary>
		private static bool FindFontName(CADCollection<string> fa, string shxName, ref int idx)
		{
			bool result = false;
			idx = -1;
			string aux = null;
			for (int i = 0; (i < fa.Count); i++)
			{
				if (fa[i] != null)
				{
					aux = Path.GetFileName(fa[i].ToUpper());
					if ( (aux == shxName.ToUpper()) ||
						 (aux == (shxName + ".shx").ToUpper())  )
						{
						result = true;
						idx = i;
						break;
						}
				}
			}
			return result;
		}

		/// <summary>
		/// Matches a style whose uppercased name, with ".SHX" removed, equals the uppercased query.
		/// For example, the style "Label.shx" matches "label".
		/// </summary>
		private static bool FindStyle(CADCollection<TextStyle> fa, string shxName, ref int idx)
		{
			bool result = false;
			idx = -1;
			for (int i = 0; i < fa.Count; i++)
				{
				if (((TextStyle) fa[i]).name.ToUpper().Replace(".SHX", "") == shxName.ToUpper())
					{
					result = true;
					idx = i;
					break;
					}
				}
			return result;
		}

		/// <summary>
		/// Adds vertices for a whole string, carrying the pen from (0, 0) glyph by glyph, and
		/// returns the final pen in posX/posY. text takes precedence, and unicodeText is used only
		/// when text is empty. With a non-extended big font, lead bytes select big-font glyphs, and
		/// main-font glyphs are scaled by bigAbove/fontAbove when any big char occurs. Glyphs that
		/// cannot be drawn fall back to '?' (63).
		/// </summary>
		internal static void LayoutText(SHXFont font, SHXFont bigFont, string text, string unicodeText, bool vertical,
			bool backwards, FontStyle fontStyle, ref double posX, ref double posY, CADCollection<SHXVertex> vertices, ref bool hasBigChars)
		{
			int index, count;
			ushort code;
			bool isBoldFont, isItalicFont;
			isBoldFont = false;
			isItalicFont = false;
			// These flags come from the Underline (4) and Strikeout (8) bits and are passed to
			// DrawShape's underline and strikeout parameters.
			if (((int) fontStyle & 4) > 0)
				{
				isBoldFont = true;
				}
			if (((int) fontStyle & 8) > 0)
				{
				isItalicFont = true;
				}
			posX = 0;
			posY = 0;
			hasBigChars = false;

			bool mustUpdate = false;
			if (bigFont != null)
				{
				mustUpdate = SHXFont.ContainsBigFontChars(font, bigFont, text, unicodeText);
				}
			if (text != string.Empty)
				{
				count = text.Length;
				#region Big Shx (chinese)

				// Extended big fonts skip this branch, so their text goes through the normal path
				// with the main font only.
				if (bigFont != null && !bigFont.hasExtendedMetrics)
					{
					index = 0;
					while (index < count)
						{
						// A lead byte in range joins with the next char into one code. For
						// example, 0x81 followed by 0x40 with 0x81 in range gives 0x8140, and
						// index moves by 2. A lead byte as the last char is drawn as an ordinary
						// char.
						if (bigFont.IsInCodeRange((byte) text[index]) && (index + 1 < count))
							{
							//then get the 2 bytes and treat as a single character
							code = (ushort) (256*text[index] + text[index + 1]);
							index += 2;
							hasBigChars = true;
							if (!bigFont.DrawShape(code, posX, posY, vertical, backwards, isBoldFont, isItalicFont, vertices, ref posX, ref posY))
								{
								// A big-font glyph that is missing is replaced by the main font's
								// '?', scaled to big-font height so the line height stays the
								// same.
								font.DrawScaledShape(63, posX, posY, bigFont.fontAbove/(double) font.fontAbove, vertical, backwards, isBoldFont, isItalicFont, vertices, ref posX, ref posY);
								}
							}
						else
							{
							ushort ab = text[index];
							if (mustUpdate)
									{
									if (!font.DrawScaledShape(ab, posX, posY, (double)bigFont.fontAbove/font.fontAbove, vertical, backwards, isBoldFont, isItalicFont, vertices, ref posX, ref posY))
										{
										font.DrawScaledShape(63, posX, posY, (double)bigFont.fontAbove/font.fontAbove, vertical, backwards, isBoldFont, isItalicFont, vertices, ref posX, ref posY);
										}
									}
							else
									{
									if (!font.DrawShape(ab, posX, posY, vertical, backwards, isBoldFont, isItalicFont, vertices, ref posX, ref posY))
										{
										font.DrawShape(63, posX, posY, vertical, backwards, isBoldFont, isItalicFont, vertices, ref posX, ref posY);
										}
									}
							index++;
							}
						} //while
					return;
					}
				#endregion //Big Shx (chinese)
				#region Normal Shx
				index = 0;
				while (index < text.Length)
					{
					code = text[index];
					if (!font.DrawShape(code, posX, posY, vertical, backwards, isBoldFont, isItalicFont, vertices, ref posX, ref posY))
						{
						font.DrawShape(63, posX, posY, vertical, backwards, isBoldFont, isItalicFont, vertices, ref posX, ref posY);
						}
					index++;
					}
				return;
				#endregion //Normal Shx
			} //if (text != String.Empty)

			#region Unicode Shx
			count = unicodeText.Length;
			if (bigFont != null && !bigFont.hasExtendedMetrics)
				{
				index = 0;
				while (index < count)
					{
					// Here each char is already packed by ConvertToBigFontText, so a char whose
					// high byte is a lead byte is one big-font code.
					if (bigFont.IsLeadByte((ushort)unicodeText[index]))
						{
						code = (ushort)unicodeText[index];
						index++;
						hasBigChars = true;
						if (!bigFont.DrawShape(code, posX, posY, vertical, backwards, isBoldFont, isItalicFont, vertices, ref posX, ref posY))
							{
							font.DrawScaledShape(63, posX, posY, (double)bigFont.fontAbove/font.fontAbove, vertical, backwards, isBoldFont, isItalicFont, vertices, ref posX, ref posY);
							}
						}
					else
						{
						code = (ushort)unicodeText[index];
						if (mustUpdate)
							{
							if (!font.DrawScaledShape(code, posX, posY, (double)bigFont.fontAbove / font.fontAbove, vertical, backwards, isBoldFont, isItalicFont, vertices, ref posX, ref posY))
								{
								font.DrawScaledShape(63, posX, posY, (double)bigFont.fontAbove / font.fontAbove, vertical, backwards, isBoldFont, isItalicFont, vertices, ref posX, ref posY);
								}
							}
						else
							{
							if (!font.DrawShape(code, posX, posY, vertical, backwards, isBoldFont, isItalicFont, vertices, ref posX, ref posY))
								{
								font.DrawShape(63, posX, posY, vertical, backwards, isBoldFont, isItalicFont, vertices, ref posX, ref posY);
								}
							}
						index++;
						}
					}
				return;
				}
			#endregion //Unicode Shx
			#region Normal Shx
			index = 0;
			while (index < unicodeText.Length)
				{
				code = System.Convert.ToUInt16(unicodeText[index]);
				if (!font.DrawShape(code, posX, posY, vertical, backwards, isBoldFont, isItalicFont, vertices, ref posX, ref posY))
					{
					font.DrawShape(System.Convert.ToUInt16('?'), posX, posY, vertical, backwards, isBoldFont, isItalicFont, vertices, ref posX, ref posY);
					}
				index++;
				}
			#endregion //Normal Shx
		}

		/// <summary>
		/// Finds a style by name and resolves its fonts the same way LayoutStyleText does, lays out
		/// the text into vertices, and reports the same box. Unlike LayoutStyleText, unicodeText is
		/// passed on without code-page conversion.
		/// </summary>
		internal static void MeasureStyledText(SHXFontList fontList, string styleName, string text, string unicodeText,
			CADCollection<SHXVertex> vertices, FontStyle fontStyle, ref double above, ref double below, ref double left,
			ref double bottom, ref double width, ref double top)
		{
			int index;
			SHXFont sf, bg;
			TextStyle st;
			double textWidth = 0;
			double textHeight = 0;

			index = -1;
			bool hasBigChars = false;
			if (!SHXFont.FindStyle(fontList.Styles, styleName, ref index))
				{
				return;
				}
			st = fontList.Styles[index];
			sf = fontList.Fonts[st.fontIndex] as SHXFont;
			if (sf == null)
				{
				sf = new SHXFont(st.fontPath);
				fontList.Fonts.Add(sf);
				fontList.FontNames.Add(st.fontPath);
				if (!sf.Load())
					{
					return;
					}
				}
			else if (!sf.isLoaded)
				{
				sf.fontPath = st.fontPath;
				if (!sf.Load())
					{
					return;
					}
				}

			if (st.bigFontIndex < 0)
				{
				bg = null;
				}
			else
				{
				bg = fontList.Fonts[st.bigFontIndex] as SHXFont;
				if (bg == null)
					{
					bg = new SHXFont(st.bigFontPath);
					fontList.Fonts.Add(bg);
					fontList.FontNames.Add(st.bigFontPath);
					if (!bg.Load())
						{
						return;
						}
					}
				else if (!bg.isLoaded)
					{
					bg.fontPath = st.bigFontPath;
					if (!bg.Load())
						{
						return;
						}
					}
				}

			LayoutText(sf, bg, text, unicodeText, st.vertical, (st.backwards || st.upSideDown), fontStyle, ref textWidth, ref textHeight,
																	vertices, ref hasBigChars);
			if (!hasBigChars || (bg == null) )
				{
				above = sf.fontAbove;
				below = sf.fontBelow;
				}
			else
				{
				above = bg.fontAbove;
				below = bg.fontBelow;
				}
			left = 0;
			bottom = -below;
			top = above;
			width = textWidth;
		}

		/// <summary>
		/// Resolves a font by name the same way LayoutFontText does, except that the search tries
		/// each path plus the whole uppercased fontName. It then measures with MeasureText and no
		/// big font. If loading fails, the outputs are left untouched.
		/// </summary>
		internal static void MeasureNamedFont(SHXFontList fontList, string fontName, string text, string unicodeText, bool vertical,
			FontStyle fontStyle, ref double above, ref double below, ref double width, ref double height,
			ref double firstDown, ref double bottom, ref double lastDown, ref double top, ref double advance)
		{
			int index = 0;
			int h;
			SHXFont sf;
			string fullPath = "";

			SHXFont.FindFontName(fontList.FontNames, fontName, ref index);
			if (index < 0)
			{
				for (h = 0; (h < fontList.SearchPath.Count); h++)
				{
					if (File.Exists(fontList.SearchPath[h] + fontName.ToUpper()))
					{
						fullPath = fontList.SearchPath[h] + fontName.ToUpper();
						break;
					}
				}
				if (fullPath == "")
				{
					fullPath = fontList.DefaultFontPath;
				}
				sf = new SHXFont(fullPath);
				if (!sf.Load())
				{
					sf = null;
					return;
				}
				fontList.Fonts.Add(sf);
				fontList.FontNames.Add(fontName.ToUpper());
			}
			else
			{
				sf = fontList.Fonts[index] as SHXFont;
			}
			if (sf == null)
			{
				return;
			}
			MeasureText(sf, null, text, unicodeText, vertical, fontStyle, ref above, ref below, ref width, ref height, ref firstDown, ref bottom, ref lastDown, ref top, ref advance);
		}

		/// <summary>
		/// Resolves the given style's main font and big font, creating or reloading them as needed.
		/// It converts unicodeText with code page chSet and then measures with the style's vertical
		/// setting.
		/// </summary>
		internal static void MeasureStyleFont(SHXFontList fontList, TextStyle st, string text, string unicodeText,
			bool vertical, FontStyle fontStyle, ref double above, ref double below, ref double width, ref double height,
			ref double firstDown, ref double bottom, ref double lastDown, ref double top, ref double advance, int chSet)
		{
			SHXFont sf, bg;
			sf = fontList.Fonts[st.fontIndex] as SHXFont;
			if (sf == null)
			{
				sf = new SHXFont(st.fontPath);
				fontList.Fonts.Add(sf);
				fontList.FontNames.Add(st.fontPath);
				if (!sf.Load())
				{
					return;
				}
			}
			else if (!sf.Loaded)
			{
				sf.fontPath = st.fontPath;
				if (!sf.Load())
				{
					return;
				}
			}

			if (st.bigFontIndex < 0)
			{
				bg = null;
			}
			else
				{
				bg = fontList.Fonts[st.bigFontIndex] as SHXFont;
				if (bg == null)
					{
					bg = new SHXFont(st.bigFontPath);
					fontList.Fonts.Add(bg);
					fontList.FontNames.Add(st.bigFontPath);
					if (!bg.Load())
						{
						return;
						}
					}
				else if (!bg.Loaded)
					{
					bg.fontPath = st.bigFontPath;
					if (!bg.Load())
						{
						return;
						}
					}
				}
			string str = ConvertToBigFontText(sf, bg, unicodeText, chSet);
			MeasureText(sf, bg, text, str, st.vertical, fontStyle, ref above, ref below, ref width, ref height, ref firstDown, ref bottom, ref lastDown, ref top, ref advance);
		}

		/// <summary>
		/// Finds a style by name, resolves its fonts, and measures with MeasureText using the
		/// style's vertical setting, without code-page conversion.
		/// </summary>
		internal static void MeasureStyleByName(SHXFontList fontList, string styleName, string text, string unicodeText, bool vertical, FontStyle fontStyle, ref double above, ref double below, ref double width,
			ref double height, ref double firstDown, ref double bottom, ref double lastDown, ref double top, ref double advance)
		{
			int index = -1;
			SHXFont sf, bg;
			TextStyle st;
			if (!SHXFont.FindStyle(fontList.Styles, styleName, ref index))
			{
				return;
			}
			st = fontList.Styles[index];
			sf = fontList.Fonts[st.fontIndex] as SHXFont;
			if (sf == null)
			{
				sf = new SHXFont(st.fontPath);
				fontList.Fonts.Add(sf);
				fontList.FontNames.Add(st.fontPath);
				if (!sf.Load())
				{
					return;
				}
			}
			else if (!sf.isLoaded)
			{
				sf.fontPath = st.fontPath;
				if (!sf.Load())
				{
					return;
				}
			}

			if (st.bigFontIndex < 0)
			{
				bg = null;
			}
			else
			{
				bg = fontList.Fonts[st.bigFontIndex] as SHXFont;
				if (bg == null)
				{
					bg = new SHXFont(st.bigFontPath);
					fontList.Fonts.Add(bg);
					fontList.FontNames.Add(st.bigFontPath);
					if (!bg.Load())
					{
						return;
					}
				}
				else if (!bg.isLoaded)
				{
					bg.fontPath = st.bigFontPath;
					if (!bg.Load())
					{
						return;
					}
				}
			}
			MeasureText(sf, bg, text, unicodeText, st.vertical, fontStyle, ref above, ref below, ref width, ref height, ref firstDown, ref bottom, ref lastDown, ref top, ref advance);
		}

		/// <summary>
		/// When the font is not registered, laying out "." through LayoutFontText loads and
		/// registers it. If no search path holds the file, the default font is registered under
		/// this name, and the answer then describes that font. Any exception gives false.
		/// </summary>
		public static bool IsUnicodeSHX(SHXFontList ASHXStyles, string AFontName)
		{
			int index = -1;
			CADCollection<SHXVertex> vertices;
			vertices = new CADCollection<SHXVertex>();
			double left = 0;
			double bottom = 0;
			double width = 0;
			double top = 0;
			double above = 0;
			double below = 0;
			SHXFont sf = null;
			bool found;
			bool result = false;
			try
				{
				found = SHXFont.FindFontName(ASHXStyles.FontNames, AFontName, ref index);
				if (!found)
					{
					SHXFont.LayoutFontText(ASHXStyles, AFontName, ".", "", false, false, vertices, FontStyle.Regular, ref above, ref below, ref left, ref bottom, ref width, ref top);
					found = SHXFont.FindFontName(ASHXStyles.FontNames, AFontName, ref index);
					}
				if (!found)
					{
					return result;
					}
				sf = (ASHXStyles.Fonts[index] as SHXFont);
				if (sf == null)
					{
					return result;
					}
				result = (sf.kind == SHXKinds.UnicodeSHX);
				}
			catch
				{
				return result;
				}
			finally
				{
				vertices.Clear();
				}

			return result;
		}

		/// <summary>
		/// Writes the low byte of each value and moves the position forward. Negative steps wrap:
		/// -3 becomes 0xFD, which the parsers read back as sbyte -3.
		/// </summary>
		private void WriteBytePair(short first, short second, ref byte[] buffer, ref ushort position)
		{
			buffer[position] = (byte) first;
			position = (ushort)(position + 1);
			buffer[position] = (byte) second;
			position = (ushort)(position + 1);
		}
		private void WriteByte(short value, ref byte[] buffer, ref ushort position)
		{
			buffer[position] = (byte) value;
			position = (ushort)(position + 1);
		}
		/// <summary>
		/// Turns a vertex list into shape commands, measured relative to the first vertex, whose
		/// own position is not written. The unit is the largest single step divided by 127, written
		/// as "4, round(unit×100)" followed by "3, 100". For example, a largest step of 50 gives a
		/// unit of 0.394 and code 39, and a step of 50 then encodes as 127. Pen changes emit 1 or
		/// 2, straight segments emit 8, dx, dy, and arcs emit 12, dx, dy, bulge×127. A final 0 ends
		/// the shape, and the return value is the number of bytes written.
		/// </summary>
		private ushort EncodeShape(ref byte[] buffer, ref ArrayList poly)
		{
			ushort result = 0;
			SHXVertex vertex;

			vertex = (SHXVertex) poly[0];
			double lastX = vertex.x;
			double lastY = vertex.y;
			double maxDelta = 0;
			int n;
			for (n = 1; (n < poly.Count); n++)
			{
				vertex = (SHXVertex) poly[n];
				maxDelta = Math.Max(maxDelta, Math.Abs(vertex.x - lastX));
				maxDelta = Math.Max(maxDelta, Math.Abs(vertex.y - lastY));
				lastX = vertex.x;
				lastY = vertex.y;
			}
			short scaleUp = 0;
			// Steps above 127 units first get a scale-up command 4, 127, and the largest step is
			// divided by 127 before the unit is derived.
			if (maxDelta > 127)
			{
				scaleUp = 127;
				maxDelta /= scaleUp;
				this.WriteBytePair(4, scaleUp, ref buffer, ref result);
			}
			double unit = maxDelta/127;
			short scaleCode = (short) Math.Round((unit*100));
			const short divisor = 100;
			if (scaleUp > 0)
			{
				unit *= 127;
			}
			this.WriteBytePair(4, scaleCode, ref buffer, ref result);
			this.WriteBytePair(3, divisor, ref buffer, ref result);
			vertex = (SHXVertex) poly[0];
			lastX = vertex.x;
			lastY = vertex.y;
			bool penDown = false;
			for (int index = 1; (index < poly.Count); index++)
			{
				vertex = (SHXVertex) poly[index];
				if (penDown != vertex.penDown)
				{
					penDown = vertex.penDown;
					if (penDown)
					{
						this.WriteByte(1, ref buffer, ref result);
					}
					else
					{
						this.WriteByte(2, ref buffer, ref result);
					}
				}
				double dx = vertex.x - lastX;
				double dy = vertex.y - lastY;
				lastX = vertex.x;
				lastY = vertex.y;
				short stepX = (short) Math.Round(dx/unit);
				short stepY = (short) Math.Round(dy/unit);
				// Bulges below 1e-6 count as straight, so they use the shorter 3-byte code 8 form.
				if (Math.Abs(vertex.bulge) < 1E-06)
				{
					this.WriteByte(8, ref buffer, ref result);
					this.WriteBytePair(stepX, stepY, ref buffer, ref result);
				}
				else
				{
					this.WriteByte(12, ref buffer, ref result);
					this.WriteBytePair(stepX, stepY, ref buffer, ref result);
					this.WriteByte((short) Math.Round(vertex.bulge*127), ref buffer, ref result);
				}
			}
			this.WriteByte(0, ref buffer, ref result);
			return result;
		}


		/// <summary>
		/// Builds the definition of a new shape from a list of vertices.
		/// </summary>
		/// <param name="shapeNumber">Shape number.</param>
		/// <param name="shapeName">Shape name.</param>
		/// <param name="shapePoly">List of vertex (SHXVertex) defining the shape.</param>
		public void AddNewShape(ushort shapeNumber, string shapeName, ArrayList shapePoly)
		{
			SHXRecord record1;
			record1 = new SHXRecord();
			record1.shapeName = shapeName;
			record1.shapeNumber = shapeNumber;
			byte[] buffer1 = new byte[2200];
			record1.defBytes = this.EncodeShape(ref buffer1, ref shapePoly);
			record1.shapeBytes = record1.shapeName;
			record1.shapeBytes = record1.shapeBytes + ((char) 0);
			for (int i = 0; (i < record1.defBytes); i++)
			{
				record1.shapeBytes = record1.shapeBytes + ((char) buffer1[i]);
			}
			record1.defBytes+=(ushort)(shapeName.Length + 1);
			this.shapes.Add(record1);
		}
		/// <summary>
		/// Produces two chars per glyph: '1' plus the code for a big-font glyph, '0' plus the code
		/// otherwise. For byte text, a char whose low 8 bits are a lead byte joins with the next
		/// char. For example, "A", 0x81, 0x40 with range 0x81..0x9F gives "0A" followed by '1' and
		/// 0x8140, and sets hasBigChars. With no big font, or an extended one, every char gets '0'.
		/// </summary>
		internal static string EncodeTextSegments(SHXFont font, SHXFont bigFont, string text, string unicodeText, ref bool hasBigChars)
		{
			hasBigChars = false;
			int index, count, code;
			string result = "";

			if (text != "")
				{
				count = text.Length;
				if (bigFont != null)
					{
					if (!bigFont.hasExtendedMetrics)
						{
						index = 0;
						while (index < count)
							{
							// The sbyte-then-byte cast keeps the char's low 8 bits, the same byte
							// IsInCodeRange compares.
							if (bigFont.IsInCodeRange((byte)((sbyte)text[index])))
								{
								if (index + 1 < count)
									{
									code = 256 * text[index] + text[index + 1];
									result = result + '1' + (char)code;
									index += 2;
									hasBigChars = true;
									}
								else
									{
									result = result + '0' + text[index];
									index += 1;
									}
								}
							else
								{
								result = result + '0' + text[index];
								index += 1;
								}
							}
						}
					else
						{
						index = 0;
						while (index < count)
							{
							result = result + '0' + text[index];
							index += 1;
							}
						}
					}
				else
					{
					index = 0;
					while (index < count)
						{
						result = result + '0' + text[index];
						index += 1;
						}
					}
				}
			else
				{
				count = unicodeText.Length;
				if (bigFont != null)
					{
					if (!bigFont.hasExtendedMetrics)
						{
						index = 0;
						while (index < count)
							{
							if (bigFont.IsLeadByte((ushort)unicodeText[index]))
								{
								result = result + '1' + (char)unicodeText[index];
								index += 1;
								hasBigChars = true;
								}
							else
								{
								result = result + '0' + (char)unicodeText[index];
								index += 1;
								}
							}
						}
					else
						{
						index = 0;
						while (index < count)
							{
							result = result + '0' + (char)unicodeText[index];
							index += 1;
							}
						}
					}
				else
					{
					index = 0;
					while (index < count)
						{
						result = result + '0' + (char)unicodeText[index];
						index += 1;
						}
					}
				}
			return result;
		}

		/// <summary>
		/// Returns true at the first lead byte: the low 8 bits of a text char, or the high byte of
		/// a unicodeText char. With no big font or an extended one the answer is always false.
		/// LayoutText uses the result to decide whether main-font glyphs are scaled to big-font
		/// height.
		/// </summary>
		internal static bool ContainsBigFontChars(SHXFont font, SHXFont bigFont, string text, string unicodeText)
		{
			if (bigFont == null)
				{
				return false;
				}

			int index, count;
			if (text != "")
				{
				count = text.Length;
				if (!bigFont.hasExtendedMetrics)
				{
					index = 0;
					while (index < count)
						{
						if (bigFont.IsInCodeRange((byte)((sbyte)text[index])))
							{
							return true;
							}
						index += 1;
						}
					}
				}
			else
				{
				count = unicodeText.Length;
				if (!bigFont.hasExtendedMetrics)
				{
					index = 0;
					while (index < count)
						{
						if (bigFont.IsLeadByte((ushort)unicodeText[index]))
							{
							return true;
							}
						index += 1;
						}
					}
				}
			return false;
		}

		/// <summary>
		/// Clears the shape collection through CADConst.DisposeObject and nulls the path and the
		/// lookup arrays, so the instance cannot load or draw afterwards.
		/// </summary>
		public void Dispose()
		{
			this.fontPath = null;
			CADConst.DisposeObject(this.shapes);
			this.shapes = null;
			this.codeRanges = null;
			this.shapeLookup = null;
		}
	}
	#endregion //SHXFont class
}
