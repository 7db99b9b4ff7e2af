using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

namespace CADImport
{
	/// <summary>
	/// Defines an SHX font object in CADImage
	/// </summary>	
	[Serializable()]
	public class SHXFont: IDisposable
	{
		#region private fields
		/// <summary>
		/// Cached line feed value; zero when not yet known.
		/// </summary>
		internal double lineFeed;
		/// <summary>		
		/// area above the baseline.
		/// </summary>
		private int above;
		/// <summary>		
		/// area below the baseline.
		/// </summary>
		private int below;
		/// <summary>
		/// Full path of the SHX file.
		/// </summary>
		private string fontPath;
		/// <summary>
		/// Number of chars in the font.
		/// </summary>
		private ushort numChars;
		/// <summary>
		/// <see href="T:SHXKinds">SHXKinds</see> type; which specifes the format
		/// of the font definition.
		/// </summary>
		private SHXKinds kind;
		/// <summary>
		/// is font loaded.
		/// </summary>
		internal bool loaded;
		/// <summary>
		/// Modes byte of the font header.
		/// </summary>
		private byte modes;
		/// <summary>
		/// Byte that follows the encoding byte in a unicode font header.
		/// </summary>
		private byte typeByte;
		/// <summary>
		/// Encoding byte of a unicode font header.
		/// </summary>
		private byte encodingByte;
		/// <summary>
		/// Collection that contain the characters in the font in the form of SHapes.
		/// </summary>
		private CADCollection<SHXShape> shapes;
		/// <summary>
		/// Number of code ranges for shapes in a big font.
		/// </summary>
		private ushort rangeCount;
		/// <summary>
		/// True when the big font header describes an extended big font with subshape references.
		/// </summary>
		internal bool hasSubShapes;
		/// <summary>
		/// Height byte of an extended big font header.
		/// </summary>
		private byte extendedHeight;
		/// <summary>
		/// Width byte of an extended big font header.
		/// </summary>
		private byte extendedWidth;
		/// <summary>
		/// True when the font holds no header shape (number 0); every shape then carries a name.
		/// </summary>
		internal bool namedShapes;
		/// <summary>
		/// Range of codes for each code range.
		/// </summary>
		private ushort[,] bigShapeRanges = new ushort[65, 3];
		/// <summary>
		/// Char to shape conversion table.
		/// </summary>
		private byte[] shapeIndexByCode = new byte[256];
		#endregion

		#region internal properties
		/// <summary>
		/// Gets the LineFeed value for this font
		/// </summary>
		internal double LineFeed
		{
			get
			{
				return GetLineFeed();
			}
		}
		/// <summary>
		/// Gets the above baseline value
		/// </summary>
		internal int Above
		{
			get
			{
				return above;
			}
		}
		/// <summary>
		/// Gets the below baseline value
		/// </summary>
		internal int Below
		{
			get
			{
				return below;
			}
		}
		/// <summary>
		/// Gets and sets the collection of shapes in this SHXFont
		/// </summary>
		internal CADCollection<SHXShape> Shapes
		{
			get
			{
				return shapes;
			}
			set
			{
				shapes = value;
			}
		}
		#endregion

		#region public properties
		/// <summary>
		/// Gets the bool loaded.
		/// </summary>
		public bool Loaded
		{
			get
			{
				return loaded;
			}
		}
		/// <summary>
		/// Gets the string name.
		/// <remarks>Full path of the .SHX file.</remarks>
		/// </summary>
		public string Name
		{
			get
			{
				return fontPath;
			}
		}
		/// <summary>
		/// Gets the char numChars.
		/// <remarks>Number of chars in the font.</remarks>
		/// </summary>
		public ushort NumChars
		{
			get
			{
				return numChars;
			}
		}
		#endregion

		#region constructor
		/// <summary>
		/// Create a SHX type font with specified name
		/// </summary>
		/// <param name="aFontPath">The name or full path to the SHX file.</param>
		public SHXFont(string aFontPath)
		{
			fontPath = aFontPath;
			shapes = new CADCollection<SHXShape>();
			above = 0;
			below = 0;
			numChars = 0;
			kind = SHXKinds.NormSHX;
			modes = 0;
			typeByte = 0;
			encodingByte = 0;
			loaded = false;

			lineFeed = 0;
			namedShapes = false;
		}
		#endregion

		#region SHXFont FindShape
		/// <summary>
		/// Searches this font for a shape. When the shape name is empty the shape is searched by number
		/// and its name is returned; otherwise it is searched by name and its number is returned.
		/// </summary>
		/// <param name="shapeNumber">The ushort specified shape number</param>
		/// <param name="shapeName">The string specified shape name</param>
		/// <returns>bool found the shape in this font</returns>
		private bool FindShapeInFont(ref ushort shapeNumber, ref string shapeName)
		{
			bool found = false;
			for (int i = 0; i < NumChars; i++)
			{
				SHXShape shape = this.Shapes[i];
				if (shape != null)
				{
					//Searching for shape by shape number
					if (shapeName == string.Empty)
					{
						if (shape.Number == shapeNumber)
						{
							found = true;
							shapeName = shape.Name;
							break;
						}
					}
					//Searching for shape by shape name
					else
					{
						if (shape.Name == shapeName)
						{
							found = true;
							shapeNumber = shape.Number;
							break;
						}
					}
				}
			}
			return found;
		}
		/// <summary>
		/// Searches the shape fonts of the list for a shape. When the shape name is empty the shape is
		/// searched by number, otherwise by name. Returns true if the shape specified is found.
		/// </summary>
		/// <param name="shxList">SHXFontList which contains all the SHX fonts used in the program</param>
		/// <param name="shapeNumber">The ushort specified shape number</param>
		/// <param name="shapeName">The string specified shape name</param>
		/// <param name="fontName">The string specified font name. In this fontName we
		/// have only the name without. (without .Shx extension) ex: txt</param>
		/// <returns>bool found the shape in any font</returns>
		public static bool FindShape(SHXFontList shxList,ref ushort shapeNumber,ref string shapeName,ref string fontName)
		{
			bool found=false;
			if (shxList.ShapeFonts.Count <= 0) return false;
			for(int i = 0; i < shxList.ShapeFonts.Count;i++)
			{
				object obj = shxList.ShapeFonts[i];
				if(obj != null)
				{
					SHXFont f = obj as SHXFont;
					if (f != null)
					{
						if (fontName != string.Empty)
						{
							if (Path.GetFileNameWithoutExtension(f.Name) == fontName)
								found = f.FindShapeInFont(ref shapeNumber, ref shapeName);
							else
								found = false;
						}
						else
							found = f.FindShapeInFont(ref shapeNumber, ref shapeName);

						if (found)
						{
							fontName = f.Name;
							break;
						}
					}
				}
			}
			return found;
		}
		#endregion
		#region internal methods
		/// <summary>
		/// Gets the line feed value for this SHXFont
		/// </summary>
		/// <returns>double line feed</returns>
		private double GetLineFeed()
		{
			if (lineFeed != 0.0)
			{
				return lineFeed;
			}
			double width = 0.0;
			double height = 0.0;
			double left = 0.0;
			double bottom = 0.0;
			double right = 0.0;
			double top = 0.0;
			double advance = 0.0;
			double fontAbove = 0.0;
			double fontBelow = 0.0;
			MeasureText(this, null, "\n", "", false, FontStyle.Regular, ref fontAbove, ref fontBelow, ref width, ref height, ref left, ref bottom, ref right, ref top, ref advance);
			return height;
		}
		#endregion

		#region SHXFont measuring
		/// <summary>
		/// Measures the given text with the font and the optional big font.
		/// </summary>
		/// <param name="font">The <see href="T:SHXFont">SHXFont</see> shape font.</param>
		/// <param name="bigFont">The <see href="T:SHXFont">SHXFont</see> big font, may be null.</param>
		/// <param name="text">The string of chars to measure.</param>
		/// <param name="codes">The string of unicode characters to measure, used when text is empty.</param>
		/// <param name="vertical">Is the text measured vertically.</param>
		/// <param name="style">The <see href="T:FontStyle">FontStyle</see> value.</param>
		/// <param name="fontAbove">The above baseline value of the font used.</param>
		/// <param name="fontBelow">The below baseline value of the font used.</param>
		/// <param name="width">The width of the text.</param>
		/// <param name="height">The height of the text.</param>
		/// <param name="left">The left most x value.</param>
		/// <param name="bottom">The bottom most y value.</param>
		/// <param name="right">The right most x value.</param>
		/// <param name="top">The top most y value.</param>
		/// <param name="advance">The total advance along the baseline.</param>
		private static void MeasureText(SHXFont font, SHXFont bigFont, string text, string codes, bool vertical, FontStyle style, ref double fontAbove, ref double fontBelow, ref double width, ref double height, ref double left, ref double bottom, ref double right, ref double top, ref double advance)
		{
			bool underline = false;
			bool strikeout = false;
			if ((style & FontStyle.Underline) != 0)
			{
				underline = true;
			}
			if ((style & FontStyle.Strikeout) != 0)
			{
				strikeout = true;
			}
			fontAbove = 0.0;
			fontBelow = 0.0;
			width = 0.0;
			height = 0.0;
			left = 0.0;
			bottom = 0.0;
			right = 0.0;
			top = 0.0;
			if (text == "" && codes == "")
			{
				return;
			}
			bool usedBigFont = false;
			string encoded = EncodeText(font, bigFont, text, codes, ref usedBigFont);
			double bigScale;
			if (usedBigFont)
			{
				bigScale = (double)bigFont.Above / font.Above;
			}
			else
			{
				bigScale = 1.0;
			}
			int count = encoded.Length / 2;
			double advanceSum = 0.0;
			double extentSum = 0.0;
			if (!vertical)
			{
				bottom = 100000.0;
				top = -100000.0;
				for (int k = 0; k < count; k++)
				{
					double scale = 1.0;
					ushort code = encoded[k * 2 + 1];
					SHXFont source;
					if (encoded[k * 2] == '0' || bigFont == null)
					{
						source = font;
						if (usedBigFont)
						{
							scale = bigScale;
						}
					}
					else
					{
						source = bigFont;
					}
					int index = source.FindShapeIndex(code, source.kind == SHXKinds.NormSHX);
					if (index < 0)
					{
						index = font.FindShapeIndex(63, font.kind == SHXKinds.NormSHX);
						source = font;
					}
					if (index >= 0)
					{
						SHXShape shape = source.shapes[index];
						CADCollection<SHXVertex> shapeVertices = shape.Vertices;
						if (shapeVertices == null)
						{
							double endX = 0.0;
							double endY = 0.0;
							shapeVertices = new CADCollection<SHXVertex>();
							if (!source.GetShapeGeometry(shape.Number, endX, endY, vertical, false, underline, strikeout, shapeVertices, ref endX, ref endY))
							{
								ClearVertices(shapeVertices);
								continue;
							}
							ClearVertices(shapeVertices);
						}
						double charAdvance;
						double charLeft;
						double charRight;
						if (code == 32 && (k == 0 || k == count - 1))
						{
							charAdvance = shape.AdvanceX * scale;
							charLeft = 0.0;
							charRight = charAdvance;
						}
						else
						{
							charRight = shape.Right * scale;
							charAdvance = Max(shape.AdvanceX * scale, charRight);
							charLeft = shape.Left * scale;
						}
						if (k == 0)
						{
							left = charLeft;
							advanceSum = charAdvance;
							extentSum = charAdvance;
							advance = advanceSum;
							right = charRight;
						}
						else if (k == count - 1)
						{
							advanceSum += charAdvance;
							extentSum += charRight;
							right = extentSum;
							advance = advanceSum;
						}
						else
						{
							advanceSum += charAdvance;
							extentSum += charAdvance;
						}
						bottom = Min(bottom, shape.Bottom * scale);
						if (underline)
						{
							bottom = Min(bottom, -UnderlineOffset * font.Above * scale);
						}
						top = Max(top, shape.Top * scale);
					}
				}
				width = extentSum;
				height = top - bottom;
			}
			else
			{
				left = 100000.0;
				right = -100000.0;
				for (int k = 0; k < count; k++)
				{
					double scale = 1.0;
					ushort code = encoded[k * 2 + 1];
					SHXFont source;
					if (encoded[k * 2] == '0')
					{
						source = font;
						if (usedBigFont)
						{
							scale = bigScale;
						}
					}
					else
					{
						source = bigFont;
					}
					int index = source.FindShapeIndex(code, source.kind == SHXKinds.NormSHX);
					if (index < 0)
					{
						index = font.FindShapeIndex(63, font.kind == SHXKinds.NormSHX);
						source = font;
					}
					if (index >= 0)
					{
						SHXShape shape = source.shapes[index];
						CADCollection<SHXVertex> shapeVertices = shape.VerticalVertices;
						if (shapeVertices == null)
						{
							double endX = 0.0;
							double endY = 0.0;
							shapeVertices = new CADCollection<SHXVertex>();
							if (!source.GetShapeGeometry(shape.Number, endX, endY, vertical, false, underline, strikeout, shapeVertices, ref endX, ref endY))
							{
								ClearVertices(shapeVertices);
								continue;
							}
							ClearVertices(shapeVertices);
						}
						left = Min(left, shape.Left * scale);
						right = Max(right, shape.Right * scale);
						bottom = bottom + shape.AdvanceY;
					}
				}
				width = right - left;
				height = top - bottom;
			}
			if (!usedBigFont || bigFont == null)
			{
				fontAbove = font.above;
				fontBelow = font.below;
			}
			else
			{
				fontAbove = bigFont.above;
				fontBelow = bigFont.below;
			}
		}
		/// <summary>
		/// Returns true if the given code page is available on this system.
		/// </summary>
		/// <param name="codePage">The code page to test.</param>
		/// <returns>bool code page is available.</returns>
		private static bool IsCodePageAvailable(int codePage)
		{
			for (int i = 0; i < encodings.Length; i++)
			{
				if (encodings[i].CodePage == codePage)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Remaps the characters of the given string that belong to the big font into
		/// double byte codes of the given code page.
		/// </summary>
		/// <param name="font">The <see href="T:SHXFont">SHXFont</see> shape font.</param>
		/// <param name="bigFont">The <see href="T:SHXFont">SHXFont</see> big font.</param>
		/// <param name="text">The string to remap.</param>
		/// <param name="codePage">The code page of the text.</param>
		/// <returns>The remapped string.</returns>
		private static string RemapToCodePage(SHXFont font, SHXFont bigFont, string text, int codePage)
		{
			Encoding encoding;
			if (IsCodePageAvailable(codePage))
			{
				encoding = Encoding.GetEncoding(codePage);
			}
			else
			{
				return text;
			}
			StringBuilder result = new StringBuilder();
			if (bigFont != null && !bigFont.hasSubShapes)
			{
				for (int i = 0; i < text.Length; i++)
				{
					byte[] bytes = encoding.GetBytes(new char[] { text[i] });
					if (bigFont.IsBigShapeLeadByte(bytes[0]))
					{
						if (bytes.Length > 1)
						{
							result.Append(Convert.ToChar(256 * bytes[0] + bytes[1]));
						}
						else
						{
							result.Append((char)bytes[0]);
						}
					}
					else
					{
						result.Append(text[i]);
					}
				}
				return result.ToString();
			}
			return text;
		}
		#endregion

		#region SHXFont GeometryForString
		/// <summary>
		/// Creates the geometric vertex information for the given text using the fonts of the given text style.
		/// </summary>
		/// <remarks>A vertex contains the graphic information about each char.</remarks>
		/// <param name="shxList">The <see href="T:SHXFontList">SHXFontList</see>.</param>
		/// <param name="ts">The text style that holds the font and big font.</param>
		/// <param name="sCharList">The string of chars to create vertex list for.</param>
		/// <param name="sCodeList">The string of unicode characters to create vertex list for.</param>
		/// <param name="vertical">Vertical flag.</param>
		/// <param name="backwards">Backwards flag.</param>
		/// <param name="vertices">The destination to store the Vertex in.</param>
		/// <param name="nFontStyleValue">The <see href="T:FontStyle">FontStyle</see> enum type, the FontStyle enumerator.</param>
		/// <param name="dAbove">The above baseline value of the font used.</param>
		/// <param name="dBelow">The below baseline value of the font used.</param>
		/// <param name="dLeft">The left value, always zero.</param>
		/// <param name="dBottom">The bottom value, the negated below value.</param>
		/// <param name="dAdvance">The x movement along the baseline after the last char.</param>
		/// <param name="dTop">The top value, the above value.</param>
		/// <param name="codePage">The code page of the unicode characters.</param>
		internal static void GetStyleGeometry(SHXFontList shxList, TextStyle ts, string sCharList, string sCodeList, bool vertical, bool backwards, CADCollection<SHXVertex> vertices, FontStyle nFontStyleValue, ref double dAbove, ref double dBelow, ref double dLeft, ref double dBottom, ref double dAdvance, ref double dTop, int codePage)
		{
			SHXFont Shx, BigShx;
			double dDist = 0.0;
			double dCodeDist = 0.0;
			bool blBigFont = false;
			if(ts.fontIndex >= shxList.Fonts.Count)
				return;
			Shx = shxList.Fonts[ts.fontIndex] as SHXFont;
			if(Shx == null)
			{
				Shx = new SHXFont(ts.fontPath);
				shxList.Fonts.Add(Shx);
				shxList.FontNames.Add(ts.fontPath);
				if(!Shx.Load())
					return;
			}
			else
			{
				if(!Shx.Loaded)
				{
					Shx.fontPath = ts.fontPath;
					if(!Shx.Load())
						return;
				}
			}
			if(ts.bigFontIndex < 0)
				BigShx = null;
			else
			{
				if(ts.bigFontIndex >= shxList.Fonts.Count)
					return;
				BigShx = shxList.Fonts[ts.bigFontIndex] as SHXFont;
				if(BigShx == null)
				{
					BigShx = new SHXFont(ts.bigFontPath);
					shxList.Fonts.Add(BigShx);
					shxList.FontNames.Add(ts.bigFontPath);
					if(!BigShx.Load())
						return;
				}
				else
				{
					if(!BigShx.Loaded)
					{
						BigShx.fontPath = ts.bigFontPath;
						if(!BigShx.Load())
							return;
					}
				}
			}
			string sValue = RemapToCodePage(Shx, BigShx, sCodeList, codePage);
			BuildGeometry(Shx, BigShx, sCharList, sValue, ts.vertical, ts.backwards || ts.upSideDown, nFontStyleValue, ref dDist, ref dCodeDist, vertices, ref blBigFont);
			if (!blBigFont || BigShx == null)
			{
				dAbove = Shx.above;
				dBelow = Shx.below;
			}
			else
			{
				dAbove = BigShx.above;
				dBelow = BigShx.below;
			}
			dLeft = 0;
			dBottom = -dBelow;
			dTop = dAbove;
			dAdvance = dDist; //maximum x movement along the baseline. Not necessarily the rigth-most point
		}
		/// <summary>
		/// Check for existence of shx file
		/// Reads File for various file descriptors
		/// Reads file for shapes
		/// </summary>
		public bool Load()
		{
			if (!File.Exists(fontPath))
			{
				return false;
			}
			bool result = false;
			string text = "";
			FileStream input = File.OpenRead(fontPath);
			BinaryReader binaryReader = new BinaryReader(input);
			try
			{
				binaryReader.BaseStream.Position = 0L;
				byte[] array = binaryReader.ReadBytes(HeaderSize);
				for (int i = 0; i < array.Length; i++)
				{
					text += (char)array[i];
				}
				int length = NormalSignature11.Length;
				bool flag = text.Substring(0, length) == NormalSignature11.Substring(0, length);
				bool flag2 = text.Substring(0, length) == NormalSignature10.Substring(0, length);
				if (flag || flag2)
				{
					kind = SHXKinds.NormSHX;
				}
				else if (text.Substring(0, BigFontSignature.Length) == BigFontSignature)
				{
					kind = SHXKinds.BigSHX;
				}
				else if (text.Substring(0, UnicodeSignature.Length) == UnicodeSignature)
				{
					kind = SHXKinds.UnicodeSHX;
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
			switch (kind)
			{
				case SHXKinds.NormSHX:
					ReadNormalFont(binaryReader);
					break;
				case SHXKinds.BigSHX:
					ReadBigFont(binaryReader);
					break;
				case SHXKinds.UnicodeSHX:
					ReadUnicodeFont(binaryReader);
					break;
			}
			binaryReader.Close();
			input.Close();
			result = true;
			loaded = true;
			return result;
		}
		#endregion

		#region private methods
		#region file reading
		/// <summary>
		/// Decodes the shxFile with the normShapesShx shape format.
		/// </summary>
		/// <param name="reader">The BinaryReader of the .shx file.</param>
		private void ReadNormalFont(BinaryReader reader)
		{
			int num;
			long offset = 0L;
			reader.BaseStream.Seek(28L, SeekOrigin.Begin);
			numChars = reader.ReadUInt16();
			CreateShapes(shapes, true);
			for (num = 0; num < numChars; num++)
			{
				shapes[num].Number = reader.ReadUInt16();
				shapes[num].Length = reader.ReadUInt16();
				if (shapes[num].Number > 0 && shapes[num].Number < 256)
				{
					shapeIndexByCode[(int)shapes[num].Number] = (byte)num;
				}
			}
			offset = reader.BaseStream.Position;
			bool noHeader = true;
			for (num = 0; num < numChars; num++)
			{
				SHXShape shape = shapes[num];
				shape.Offset = (uint)offset;
				if (shape.Number == 0)
				{
					noHeader = false;
					byte[] array = reader.ReadBytes((int)shape.Length);
					for (int i = 0; i < shape.Length; i++)
					{
						shape.Data += (char)array[i];
					}
					shape.Name = "";
					int pos = 0;
					for (; pos < shape.Data.Length; pos++)
					{
						if (shape.Data[pos] == '\0')
						{
							break;
						}
						shape.Name += shape.Data[pos];
					}
					above = (byte)shape.Data[pos + 1];
					below = (byte)shape.Data[pos + 2];
					modes = (byte)shape.Data[pos + 3];
				}
				offset += shape.Length;
			}
			if (noHeader)
			{
				namedShapes = noHeader;
				for (num = 0; num < NumChars; num++)
				{
					SHXShape shape = shapes[num];
					int pos = 0;
					shape.Name = string.Empty;
					reader.BaseStream.Seek(shape.Offset, SeekOrigin.Begin);
					byte[] array = reader.ReadBytes((int)shape.Length);
					for (int j = 0; j < shape.Length; j++)
					{
						shape.Data += (char)array[j];
					}
					while (shape.Data[pos] != Convert.ToChar(0) && pos < HeaderSize)
					{
						shape.Name += Convert.ToChar(shape.Data[pos]);
						pos++;
					}
					shape.Name = shape.Name.ToUpper();
					shape.Data = null;
				}
			}
		}
		/// <summary>
		/// Decodes the shxFile with the BigShx shape format.
		/// </summary>
		/// <param name="reader">The BinaryReader of the .shx file.</param>
		private void ReadBigFont(BinaryReader reader)
		{
			hasSubShapes = false;
			uint position;
			uint count = 0u;
			uint firstOffset = uint.MaxValue;
			reader.BaseStream.Seek(27L, SeekOrigin.Begin);
			numChars = reader.ReadUInt16();
			rangeCount = reader.ReadUInt16();
			bigShapeRanges = new ushort[rangeCount + 1, 3];
			for (int i = 1; i <= rangeCount; i++)
			{
				bigShapeRanges[i, 1] = reader.ReadUInt16();
				bigShapeRanges[i, 2] = reader.ReadUInt16();
			}
			while (true)
			{
				ushort number = reader.ReadUInt16();
				ushort length = reader.ReadUInt16();
				uint offset = reader.ReadUInt32();
				if (count == 0u)
				{
					firstOffset = offset;
				}
				position = (uint)reader.BaseStream.Position;
				if (position > firstOffset)
				{
					break;
				}
				if (count > 0u && number == 0)
				{
					continue;
				}
				SHXShape shape = new SHXShape();
				shape.Name = "";
				shape.Data = null;
				shape.Vertices = null;
				shape.VerticalVertices = null;
				shapes.Add(shape);
				shape.Length = length;
				shape.Offset = offset;
				shape.Number = number;
				if (number == 0)
				{
					reader.BaseStream.Seek((long)offset, SeekOrigin.Begin);
					byte[] array = reader.ReadBytes((int)shape.Length);
					for (int i = 0; i < (int)shape.Length; i++)
					{
						shape.Data += (char)array[i];
					}
					int j = 0;
					shape.Name = "";
					while (j < shape.Data.Length)
					{
						if (shape.Data[j] == '\0')
						{
							break;
						}
						shape.Name += shape.Data[j];
						j++;
					}
					if ((int)length - j - 1 == 5)
					{
						hasSubShapes = true;
						extendedHeight = (byte)shape.Data[j + 1];
						modes = (byte)shape.Data[j + 3];
						extendedWidth = (byte)shape.Data[j + 4];
					}
					else
					{
						above = (byte)shape.Data[j + 1];
						below = (byte)shape.Data[j + 2];
						modes = (byte)shape.Data[j + 3];
					}
					reader.BaseStream.Position = (long)position;
				}
				count++;
			}
			numChars = (ushort)count;
			shapes.Sort(new SHXShapeComparer());
		}
		/// <summary>
		/// Decodes the shxFile with the UnicodeShx shape format.
		/// </summary>
		/// <param name="reader">The BinaryReader of the .shx file.</param>
		private void ReadUnicodeFont(BinaryReader reader)
		{
			reader.BaseStream.Seek(25L, SeekOrigin.Begin);
			numChars = reader.ReadUInt16();
			this.CreateShapes(shapes, false);
			SHXShape shape = shapes[0];
			shape.Number = reader.ReadUInt16();
			shape.Length = reader.ReadUInt16();
			byte[] array = reader.ReadBytes((int)shape.Length);
			for (int i = 0; i < (int)shape.Length; i++)
			{
				shape.Data += (char)array[i];
			}
			shape.Name = "";
			int pos = 0;
			for (; pos < shape.Data.Length; pos++)
			{
				if (shape.Data[pos] == '\0')
				{
					break;
				}
				shape.Name += shape.Data[pos];
			}
			above = (byte)shape.Data[pos + 1];
			below = (byte)shape.Data[pos + 2];
			modes = (byte)shape.Data[pos + 3];
			encodingByte = (byte)shape.Data[pos + 4];
			typeByte = (byte)shape.Data[pos + 5];
			for (int i = 1; i < (int)numChars; i++)
			{
				shape = shapes[i];
				shape.Number = reader.ReadUInt16();
				shape.Length = reader.ReadUInt16();
				shape.Offset = (uint)reader.BaseStream.Position;
				reader.BaseStream.Position = (long)(shape.Offset + shape.Length);
			}

			shapes.Sort(new SHXShapeComparer());
		}
		/// <summary>
		/// Adds one empty shape to the collection for each char in the font.
		/// </summary>
		/// <param name="target">The collection of shapes.</param>
		/// <param name="isNormal">true - reset the char to shape conversion table.</param>
		private void CreateShapes(CADCollection<SHXShape> target, bool isNormal)
		{
			if (isNormal)
			{
				for (int i = 0; i < 256; i++)
					shapeIndexByCode[i] = 255;
			}
			for (int j = 0; j < numChars; j++)
			{
				SHXShape shape = new SHXShape();
				shape.Name = "";
				shape.Data = null;
				shape.Vertices = null;
				shape.VerticalVertices = null;
				target.Add(shape);
			}
		}
		#endregion
		//Creates geometric point list for one shape. Data is converted
		//from file format into local format first and then after Graphic information is retrieved,
		//back from it.
		//Returned data points pen state and vertex list.
		#region Methods to Calculate Geometric points from Shape files
		/// <summary>
		/// Adds the vertices of the given shape at the given position with unit height and
		/// adds the underline and strikeout lines when asked for.
		/// </summary>
		/// <param name="shapeNumber">Ushort Number of the shape.</param>
		/// <param name="x">Double x position of the shape.</param>
		/// <param name="y">Double y position of the shape.</param>
		/// <param name="isVertical">Is the font vertical.</param>
		/// <param name="isBackwards">Is the font backwards(mirrored).</param>
		/// <param name="isUnderline">Draw an underline.</param>
		/// <param name="isStrikeout">Draw a line above the shape.</param>
		/// <param name="vertices">The collection of SHXVertex to store the geometric shape information.</param>
		/// <param name="endX">Double refereced x position after the shape.</param>
		/// <param name="endY">Double refereced y position after the shape.</param>
		/// <returns>true if shape was  found.</returns>
		private bool GetShapeGeometry(ushort shapeNumber, double x, double y, bool isVertical, bool isBackwards, bool isUnderline, bool isStrikeout, CADCollection<SHXVertex> vertices, ref double endX, ref double endY)
		{
			double height = 1.0;
			double curX = x;
			double curY = y;
			bool found = this.AppendShape(shapeNumber, ref curX, ref curY, ref height, isVertical, isBackwards, vertices);
			if (!found)
			{
				return false;
			}
			endX = curX;
			endY = curY;
			SHXVertex line = new SHXVertex();
			if (isUnderline)
			{
				line.penDown = false;
				line.x = x - (endX - x) * DecorationShift;
				line.y = y - above * UnderlineOffset;
				line.bulge = 0.0;
				vertices.Add(line);
				line.penDown = true;
				line.x = endX - (endX - x) * DecorationShift;
				line.y = y - above * UnderlineOffset;
				line.bulge = 0.0;
				vertices.Add(line);
			}
			if (isStrikeout)
			{
				line.penDown = false;
				line.x = x - (endX - x) * DecorationShift;
				line.y = y + above * (1f + UnderlineOffset);
				line.bulge = 0.0;
				vertices.Add(line);
				line.penDown = true;
				line.x = endX - (endX - x) * DecorationShift;
				line.y = y + above * (1f + UnderlineOffset);
				line.bulge = 0.0;
				vertices.Add(line);
			}
			return found;
		}
		/// <summary>
		/// Adds the vertices of the given shape, scaled by height and moved to x and y, and moves
		/// x and y to the end of the shape. The shape geometry is parsed once and cached.
		/// </summary>
		/// <param name="shapeNumber">Ushort Number of the shape.</param>
		/// <param name="x">Double refereced value of the shape x.</param>
		/// <param name="y">Double refereced value of the shape y.</param>
		/// <param name="height">Double refereced value of the shape height.</param>
		/// <param name="isVertical">Is the font vertical.</param>
		/// <param name="isBackwards">Is the font backwards(mirrored).</param>
		/// <param name="vertices">The collection of SHXVertex to store the geometric shape information.</param>
		/// <returns>true if shape was  found.</returns>
		private bool AppendShape(ushort shapeNumber, ref double x, ref double y, ref double height, bool isVertical, bool isBackwards, CADCollection<SHXVertex> vertices)
		{
			int index = FindShapeIndex(shapeNumber, kind == SHXKinds.NormSHX);
			bool result = index >= 0;
			if (result)
			{
				SHXShape shape = shapes[index];
				shapeNumber = (ushort)index;
				CADCollection<SHXVertex> c;
				if (isVertical)
				{
					c = shape.VerticalVertices;
				}
				else
				{
					c = shape.Vertices;
				}
				if (c == null)
				{
					c = new CADCollection<SHXVertex>();
					switch (kind)
					{
						case SHXKinds.NormSHX:
							LoadNormalShapeData(shapeNumber);
							break;
						case SHXKinds.UnicodeSHX:
							LoadUnicodeShapeData(shapeNumber);
							break;
						case SHXKinds.BigSHX:
							LoadBigShapeData(shapeNumber);
							break;
					}
					shape.AdvanceX = 0.0;
					shape.AdvanceY = 0.0;
					shape.Scale = 1.0;
					if (kind == SHXKinds.BigSHX && hasSubShapes)
					{
						result = ParseExtendedShape(shapeNumber, ref shape.AdvanceX, ref shape.AdvanceY, ref shape.Scale, extendedWidth, extendedHeight, isVertical, false, c);
					}
					else
					{
						result = ParseShape(shapeNumber, ref shape.AdvanceX, ref shape.AdvanceY, ref shape.Scale, isVertical, false, c);
					}
					if (!result)
					{
						ClearVertices(c);
					}
					else if (isVertical)
					{
						shape.VerticalVertices = c;
					}
					else
					{
						shape.Vertices = c;
					}
					if (result && c.Count > 0)
					{
						double top = -100000.0;
						double bottom = 100000.0;
						double right = -100000.0;
						double left = 100000.0;
						SHXVertex previous = c[0];
						bool noStroke = true;
						for (int k = 1; k < c.Count; k++)
						{
							SHXVertex current = c[k];
							if (current.penDown)
							{
								noStroke = false;
								right = Max(right, previous.x);
								left = Min(left, previous.x);
								top = Max(top, previous.y);
								bottom = Min(bottom, previous.y);
								right = Max(right, current.x);
								left = Min(left, current.x);
								top = Max(top, current.y);
								bottom = Min(bottom, current.y);
							}
							previous = current;
						}
						if (noStroke)
						{
							shape.Left = 0.0;
							shape.Right = 0.0;
							shape.Top = 0.0;
							shape.Bottom = 0.0;
						}
						else
						{
							shape.Left = left;
							shape.Right = right;
							shape.Top = top;
							shape.Bottom = bottom;
						}
					}
					if (shape.Data != null)
					{
						shape.Data = null;
					}
				}
				if (c.Count > 0)
				{
					bool noTop = Math.Abs(shape.Top) > 90000.0;
					for (int k = 0; k < c.Count; k++)
					{
						SHXVertex vertex = new SHXVertex();
						vertex.penDown = c[k].penDown;
						vertex.bulge = c[k].bulge;
						vertex.x = x + c[k].x * height;
						vertex.y = y + c[k].y * height;
						vertices.Add(vertex);
					}
					if (noTop && Math.Abs(shape.Top) > 90000.0)
					{
						shape.Top = 0.0;
						shape.Bottom = 0.0;
					}
					x += shape.AdvanceX * shape.Scale;
					y += shape.AdvanceY * shape.Scale;
					height *= shape.Scale;
				}
				else
				{
					result = false;
				}
			}
			return result;
		}
		/// <summary>
		/// Moves the current position by the given offsets times the scale factor and adds
		/// a vertex at the new position.
		/// </summary>
		/// <param name="dX">The double value to offset x.</param>
		/// <param name="dY">The double value to offset y.</param>
		/// <param name="dZoomFactor">Double scale factor.</param>
		/// <param name="pshxVertices">The SHXVertex collection to add index to.</param>
		/// <param name="refdLastX">The current x position.</param>
		/// <param name="refdLastY">The current y position.</param>
		/// <param name="bPenDown">The bool value to set the pen up or down, sets pen down to false or true.</param>
		private void AddScaledVertex(double dX, double dY, double dZoomFactor, CADCollection<SHXVertex> pshxVertices, ref double refdLastX, ref double refdLastY, bool bPenDown)
		{
			refdLastX += dX * dZoomFactor;
			refdLastY += dY * dZoomFactor;
			SHXVertex v = new SHXVertex();
			v.penDown = bPenDown;
			v.x = refdLastX;
			v.y = refdLastY;
			v.bulge = 0.0;
			pshxVertices.Add(v);
		}
		/// <summary>
		/// Byte returns the byte in a content increments the index.
		/// </summary>
		/// <param name="aIndex">Reference int value passed by referece of the index.</param>
		/// <param name="shape">The shape whose content is read.</param>
		/// <returns>byte value of the content at the given index position.</returns>
		private byte ReadShapeByte(ref int aIndex, SHXShape shape)
		{
			aIndex++;
			return (byte)shape.Data[aIndex - 1];
		}
		/// <summary>
		/// Moves the pen up (pendDown = false), using the given x, y and adds to the given shxVertices.
		/// </summary>
		/// <param name="shxVertices">SHXVertex collection of the vertex info for shape geometry.</param>
		/// <param name="xOffset">The x offset.</param>
		/// <param name="yOffset">The y Offset.</param>
		private void AddPenUp(CADCollection<SHXVertex> shxVertices, double xOffset, double yOffset)
		{
            SHXVertex shx = new SHXVertex();
            shx.penDown = false;
            shx.x = xOffset;
            shx.y = yOffset;
            shx.bulge = 0;
            shxVertices.Add(shx);
		}
		/// <summary>
		/// AddsVertex given x, y, bulge and penDown to the given shxVertices
		/// </summary>
		/// <param name="x">The double x position.</param>
		/// <param name="y">The double y position.</param>
		/// <param name="bulge">The double bulge factor.</param>
		/// <param name="shxVertices">The SHXVertex collection to add the vertex to.</param>
		/// <param name="bPenDown">The bool penDown value.</param>
		private void AddVertex(double x, double y, double bulge, CADCollection<SHXVertex> shxVertices, bool bPenDown)
		{
			SHXVertex sv = new SHXVertex();
			sv.penDown = bPenDown;
			sv.x = x;
			sv.y = y;
			sv.bulge = bulge;
			shxVertices.Add(sv);
		}
		/// <summary>
		/// Parses the definition bytes of the shape at the given index into the vertex collection.
		/// Returns boolean for shape sucess.
		/// </summary>
		/// <param name="shapeIndex">The index of the shape to draw.</param>
		/// <param name="x">The double ref x offset for drawing the vertex; the end x on return.</param>
		/// <param name="y">The double ref y offset for drawing the vertex; the end y on return.</param>
		/// <param name="height">The drawing height.</param>
		/// <param name="isVertical">TRUE to draw shapes vertically.</param>
		/// <param name="isBackwards">TRUE to draw shapes backwards.</param>
		/// <param name="vertices">The SHXVertex collection to hold the vertex for drawing.</param>
		/// <returns>bool returns sucess of locating the shape.</returns>
		private bool ParseShape(ushort shapeIndex, ref double x, ref double y, ref double height, bool isVertical, bool isBackwards, CADCollection<SHXVertex> vertices)
		{
			bool penDown = false;
			bool result = false;
			if (shapeIndex > shapes.Count - 1)
			{
				return result;
			}
			double[,] stack = new double[4, 3];
			SHXShape shape = shapes[shapeIndex];
			SHXShape source = (SHXShape)shape.Clone();
			shape.Top = -100000.0;
			shape.Bottom = 100000.0;
			shape.Right = 0.0;
			double curX = x;
			double curY = y;
			AddScaledVertex(0.0, 0.0, height, vertices, ref curX, ref curY, penDown);
			bool skip = false;
			int stackDepth = 0;
			int pos = source.DataStart;
			penDown = true;
			while (pos < source.Length)
			{
				byte code = ReadShapeByte(ref pos, source);
				if (code < 16)
				{
					switch (code)
					{
						case 0:
							result = true;
							x = curX;
							y = curY;
							return result;
						case 1:
							if (!skip)
							{
								penDown = true;
							}
							break;
						case 2:
							if (!skip)
							{
								penDown = false;
							}
							break;
						case 3:
							code = ReadShapeByte(ref pos, source);
							if (!skip && code != 0)
							{
								height /= code;
							}
							break;
						case 4:
							code = ReadShapeByte(ref pos, source);
							if (!skip)
							{
								height *= code;
							}
							break;
						case 5:
							if (!skip && stackDepth < stack.GetLength(0) - 1)
							{
								stackDepth++;
								stack[stackDepth, 1] = curX;
								stack[stackDepth, 2] = curY;
							}
							break;
						case 6:
							if (!skip && stackDepth > 0)
							{
								curX = stack[stackDepth, 1];
								curY = stack[stackDepth, 2];
								stackDepth--;
								AddPenUp(vertices, curX, curY);
							}
							break;
						case 7:
							{
								code = ReadShapeByte(ref pos, source);
								ushort subShape;
								if (kind == SHXKinds.UnicodeSHX || kind == SHXKinds.BigSHX)
								{
									subShape = (ushort)(256 * code);
									code = ReadShapeByte(ref pos, source);
									subShape += code;
								}
								else
								{
									subShape = code;
								}
								if (!skip)
								{
									result = AppendShape(subShape, ref curX, ref curY, ref height, isVertical, isBackwards, vertices);
									if (!result)
									{
										return result;
									}
								}
								break;
							}
						case 8:
							{
								sbyte nXDisp = (sbyte)ReadShapeByte(ref pos, source);
								code = ReadShapeByte(ref pos, source);
								sbyte nYDisp = (sbyte)code;
								if (!skip)
								{
									AddScaledVertex((double)nXDisp, (double)nYDisp, height, vertices, ref curX, ref curY, penDown);
								}
								break;
							}
						case 9:
							{
								sbyte nXDisp = (sbyte)ReadShapeByte(ref pos, source);
								code = ReadShapeByte(ref pos, source);
								sbyte nYDisp = (sbyte)code;
								while (nXDisp != 0 || nYDisp != 0)
								{
									if (!skip)
									{
										AddScaledVertex((double)nXDisp, (double)nYDisp, height, vertices, ref curX, ref curY, penDown);
									}
									nXDisp = (sbyte)ReadShapeByte(ref pos, source);
									code = ReadShapeByte(ref pos, source);
									nYDisp = (sbyte)code;
								}
								break;
							}
						case 10:
							{
								double radius = ReadShapeByte(ref pos, source) * height;
								code = ReadShapeByte(ref pos, source);
								if (!skip)
								{
									bool clockwise = Convert.ToBoolean(code & 128);
									int octants;
									if (clockwise)
									{
										octants = code - 128;
									}
									else
									{
										octants = code;
									}
									octants = Math.Abs(octants);
									int startOctant = octants / 16;
									int octantCount = octants % 16;
									int endOctant;
									if (clockwise)
									{
										endOctant = startOctant - octantCount;
									}
									else
									{
										endOctant = startOctant + octantCount;
									}
									double centerX = curX - radius * Math.Cos(startOctant * Math.PI / 4.0);
									double centerY = curY - radius * Math.Sin(startOctant * Math.PI / 4.0);
									double bulge;
									if (octantCount != 0)
									{
										if (clockwise)
										{
											bulge = -Math.Tan(octantCount * Math.PI / 16.0);
										}
										else
										{
											bulge = Math.Tan(octantCount * Math.PI / 16.0);
										}
										curX = centerX + radius * Math.Cos(endOctant * Math.PI / 4.0);
										curY = centerY + radius * Math.Sin(endOctant * Math.PI / 4.0);
										AddVertex(curX, curY, bulge, vertices, penDown);
									}
									else
									{
										if (clockwise)
										{
											bulge = 1.0;
											endOctant = startOctant - 4;
										}
										else
										{
											bulge = -1.0;
											endOctant = startOctant + 4;
										}
										double startX = curX;
										double startY = curY;
										curX = centerX + radius * Math.Cos(endOctant * Math.PI / 4.0);
										curY = centerY + radius * Math.Sin(endOctant * Math.PI / 4.0);
										AddVertex(curX, curY, bulge, vertices, penDown);
										curX = startX;
										curY = startY;
										AddVertex(curX, curY, bulge, vertices, penDown);
									}
								}
								break;
							}
						case 11:
							{
								int startOffset = ReadShapeByte(ref pos, source);
								int endOffset = ReadShapeByte(ref pos, source);
								int radiusHigh = ReadShapeByte(ref pos, source);
								double radius = (radiusHigh * 256 + ReadShapeByte(ref pos, source)) * height;
								code = ReadShapeByte(ref pos, source);
								if (!skip)
								{
									bool clockwise = Convert.ToBoolean(code & 128);
									int octants;
									if (clockwise)
									{
										octants = code - 128;
									}
									else
									{
										octants = code;
									}
									int startOctant = octants / 16;
									int octantCount = octants % 16;
									double startAngle = 45 * startOctant;
									if (octantCount == 0)
									{
										octantCount = 8;
									}
									double spanAngle = 45.0 * (octantCount - 1);
									double offset = startOffset * 45.0 / 256.0;
									double startCorrection = Math.Ceiling(offset);
									offset = endOffset * 45.0 / 256.0;
									double endCorrection = Math.Ceiling(offset);
									if (endCorrection < 0.9)
									{
										endCorrection = 45.0;
									}
									double fromAngle;
									if (clockwise)
									{
										fromAngle = startAngle - startCorrection;
									}
									else
									{
										fromAngle = startAngle + startCorrection;
									}
									fromAngle = fromAngle * Math.PI / 180.0;
									offset = spanAngle + endCorrection;
									double toAngle;
									if (clockwise)
									{
										toAngle = startAngle - offset;
									}
									else
									{
										toAngle = startAngle + offset;
									}
									toAngle = toAngle * Math.PI / 180.0;
									double sweep = toAngle - fromAngle;
									curX += radius * (Math.Cos(toAngle) - Math.Cos(fromAngle));
									curY += radius * (Math.Sin(toAngle) - Math.Sin(fromAngle));
									double bulge = Math.Tan(0.25 * sweep);
									AddVertex(curX, curY, bulge, vertices, penDown);
								}
								break;
							}
						case 12:
							{
								sbyte nXDisp = (sbyte)ReadShapeByte(ref pos, source);
								sbyte nYDisp = (sbyte)ReadShapeByte(ref pos, source);
								code = ReadShapeByte(ref pos, source);
								double bulge = (sbyte)code / 127.0;
								if (!skip)
								{
									curX += nXDisp * height;
									curY += nYDisp * height;
									AddVertex(curX, curY, bulge, vertices, penDown);
								}
								break;
							}
						case 13:
							{
								while (true)
								{
									sbyte nXDisp = (sbyte)ReadShapeByte(ref pos, source);
									code = ReadShapeByte(ref pos, source);
									sbyte nYDisp = (sbyte)code;
									if (nXDisp == 0 && nYDisp == 0)
									{
										break;
									}
									code = ReadShapeByte(ref pos, source);
									double bulge = (sbyte)code / 127.0;
									curX += nXDisp * height;
									curY += nYDisp * height;
									if (!skip)
									{
										AddVertex(curX, curY, bulge, vertices, penDown);
									}
								}
								break;
							}
						case 14:
							skip = !isVertical;
							break;
					}
					if (code != 14)
					{
						skip = false;
					}
				}
				else if (skip)
				{
					skip = false;
				}
				else
				{
					double length = code / 16;
					int direction = code % 16;
					switch (direction)
					{
						case 0:
							AddScaledVertex(length, 0.0, height, vertices, ref curX, ref curY, penDown);
							break;
						case 1:
							AddScaledVertex(length, length / 2.0, height, vertices, ref curX, ref curY, penDown);
							break;
						case 2:
							AddScaledVertex(length, length, height, vertices, ref curX, ref curY, penDown);
							break;
						case 3:
							AddScaledVertex(length / 2.0, length, height, vertices, ref curX, ref curY, penDown);
							break;
						case 4:
							AddScaledVertex(0.0, length, height, vertices, ref curX, ref curY, penDown);
							break;
						case 5:
							AddScaledVertex(-length / 2.0, length, height, vertices, ref curX, ref curY, penDown);
							break;
						case 6:
							AddScaledVertex(-length, length, height, vertices, ref curX, ref curY, penDown);
							break;
						case 7:
							AddScaledVertex(-length, length / 2.0, height, vertices, ref curX, ref curY, penDown);
							break;
						case 8:
							AddScaledVertex(-length, 0.0, height, vertices, ref curX, ref curY, penDown);
							break;
						case 9:
							AddScaledVertex(-length, -length / 2.0, height, vertices, ref curX, ref curY, penDown);
							break;
						case 10:
							AddScaledVertex(-length, -length, height, vertices, ref curX, ref curY, penDown);
							break;
						case 11:
							AddScaledVertex(-length / 2.0, -length, height, vertices, ref curX, ref curY, penDown);
							break;
						case 12:
							AddScaledVertex(0.0, -length, height, vertices, ref curX, ref curY, penDown);
							break;
						case 13:
							AddScaledVertex(length / 2.0, -length, height, vertices, ref curX, ref curY, penDown);
							break;
						case 14:
							AddScaledVertex(length, -length, height, vertices, ref curX, ref curY, penDown);
							break;
						case 15:
							AddScaledVertex(length, -length / 2.0, height, vertices, ref curX, ref curY, penDown);
							break;
					}
				}
			}
			result = true;
			x = curX;
			y = curY;
			return result;
		}
		/// <summary>
		/// Parses the definition bytes of the shape at the given index of an extended big font,
		/// whose subshape references carry an origin and a cell size, into the vertex collection.
		/// Returns boolean value for success.
		/// </summary>
		/// <param name="shapeIndex">The index of the shape to draw.</param>
		/// <param name="x">The double ref x offset for drawing the vertex; the end x on return.</param>
		/// <param name="y">The double ref y offset for drawing the vertex; the end y on return.</param>
		/// <param name="height">The drawing height.</param>
		/// <param name="cellWidth">Width byte of the shape cell.</param>
		/// <param name="cellHeight">Height byte of the shape cell.</param>
		/// <param name="isVertical">TRUE to draw shapes vertically.</param>
		/// <param name="isBackwards">TRUE to draw shapes backwards.</param>
		/// <param name="vertices">The SHXVertex collection to hold the vertex for drawing.</param>
		/// <returns>bool returns sucess of locating the shape.</returns>
		private bool ParseExtendedShape(ushort shapeIndex, ref double x, ref double y, ref double height, byte cellWidth, byte cellHeight, bool isVertical, bool isBackwards, CADCollection<SHXVertex> vertices)
		{
			bool penDown = false;
			bool result = false;
			if (shapeIndex > shapes.Count - 1)
			{
				return result;
			}
			double[,] stack = new double[4, 3];
			SHXShape shape = shapes[shapeIndex];
			SHXShape source = (SHXShape)shape.Clone();
			shape.Top = -100000.0;
			shape.Bottom = 100000.0;
			shape.Right = 0.0;
			double curX = x;
			double curY = y;
			AddScaledVertex(0.0, 0.0, height, vertices, ref curX, ref curY, penDown);
			bool skip = false;
			int stackDepth = 0;
			int pos = source.DataStart;
			penDown = true;
			while (pos < source.Length)
			{
				byte code = ReadShapeByte(ref pos, source);
				if (code < 16)
				{
					switch (code)
					{
						case 0:
							result = true;
							x = curX;
							y = curY;
							return result;
						case 1:
							if (!skip)
							{
								penDown = true;
							}
							break;
						case 2:
							if (!skip)
							{
								penDown = false;
							}
							break;
						case 3:
							code = ReadShapeByte(ref pos, source);
							if (!skip && code != 0)
							{
								height /= code;
							}
							break;
						case 4:
							code = ReadShapeByte(ref pos, source);
							if (!skip)
							{
								height *= code;
							}
							break;
						case 5:
							if (!skip && stackDepth < stack.GetLength(0) - 1)
							{
								stackDepth++;
								stack[stackDepth, 1] = curX;
								stack[stackDepth, 2] = curY;
							}
							break;
						case 6:
							if (!skip && stackDepth > 0)
							{
								curX = stack[stackDepth, 1];
								curY = stack[stackDepth, 2];
								stackDepth--;
								AddPenUp(vertices, curX, curY);
							}
							break;
						case 7:
							{
								code = ReadShapeByte(ref pos, source);
								ushort subShape;
								if (kind == SHXKinds.BigSHX && hasSubShapes)
								{
									code = ReadShapeByte(ref pos, source);
									subShape = (ushort)(256 * code);
									code = ReadShapeByte(ref pos, source);
									subShape += code;
									byte originX = ReadShapeByte(ref pos, source);
									byte originY = ReadShapeByte(ref pos, source);
									byte subWidth = ReadShapeByte(ref pos, source);
									byte subHeight = ReadShapeByte(ref pos, source);
									curX = originX * height;
									curY = originY * height;
									int subIndex = FindShapeIndex(subShape, false);
									if (subIndex >= 0 && shapes[subIndex].Data == null)
									{
										LoadBigShapeData((ushort)subIndex);
									}
									result = subIndex >= 0 && ParseExtendedShape((ushort)subIndex, ref curX, ref curY, ref height, subWidth, subHeight, isVertical, isBackwards, vertices);
									if (!result)
									{
										return result;
									}
								}
								else
								{
									if (kind == SHXKinds.UnicodeSHX || kind == SHXKinds.BigSHX)
									{
										subShape = (ushort)(256 * code);
										code = ReadShapeByte(ref pos, source);
										subShape += code;
									}
									else
									{
										subShape = code;
									}
									if (!skip)
									{
										result = AppendShape(subShape, ref curX, ref curY, ref height, isVertical, isBackwards, vertices);
										if (!result)
										{
											return result;
										}
									}
								}
								break;
							}
						case 8:
							{
								sbyte nXDisp = (sbyte)ReadShapeByte(ref pos, source);
								code = ReadShapeByte(ref pos, source);
								sbyte nYDisp = (sbyte)code;
								if (!skip)
								{
									AddScaledVertex((double)nXDisp, (double)nYDisp, height, vertices, ref curX, ref curY, penDown);
								}
								break;
							}
						case 9:
							{
								sbyte nXDisp = (sbyte)ReadShapeByte(ref pos, source);
								code = ReadShapeByte(ref pos, source);
								sbyte nYDisp = (sbyte)code;
								while (nXDisp != 0 || nYDisp != 0)
								{
									if (!skip)
									{
										AddScaledVertex((double)nXDisp, (double)nYDisp, height, vertices, ref curX, ref curY, penDown);
									}
									nXDisp = (sbyte)ReadShapeByte(ref pos, source);
									code = ReadShapeByte(ref pos, source);
									nYDisp = (sbyte)code;
								}
								break;
							}
						case 10:
							{
								double radius = ReadShapeByte(ref pos, source) * height;
								code = ReadShapeByte(ref pos, source);
								if (!skip)
								{
									bool clockwise = Convert.ToBoolean(code & 128);
									int octants;
									if (clockwise)
									{
										octants = code - 128;
									}
									else
									{
										octants = code;
									}
									octants = Math.Abs(octants);
									int startOctant = octants / 16;
									int octantCount = octants % 16;
									int endOctant;
									if (clockwise)
									{
										endOctant = startOctant - octantCount;
									}
									else
									{
										endOctant = startOctant + octantCount;
									}
									double centerX = curX - radius * Math.Cos(startOctant * Math.PI / 4.0);
									double centerY = curY - radius * Math.Sin(startOctant * Math.PI / 4.0);
									double bulge;
									if (octantCount != 0)
									{
										if (clockwise)
										{
											bulge = -Math.Tan(octantCount * Math.PI / 16.0);
										}
										else
										{
											bulge = Math.Tan(octantCount * Math.PI / 16.0);
										}
										curX = centerX + radius * Math.Cos(endOctant * Math.PI / 4.0);
										curY = centerY + radius * Math.Sin(endOctant * Math.PI / 4.0);
										AddVertex(curX, curY, bulge, vertices, penDown);
									}
									else
									{
										if (clockwise)
										{
											bulge = 1.0;
											endOctant = startOctant - 4;
										}
										else
										{
											bulge = -1.0;
											endOctant = startOctant + 4;
										}
										double startX = curX;
										double startY = curY;
										curX = centerX + radius * Math.Cos(endOctant * Math.PI / 4.0);
										curY = centerY + radius * Math.Sin(endOctant * Math.PI / 4.0);
										AddVertex(curX, curY, bulge, vertices, penDown);
										curX = startX;
										curY = startY;
										AddVertex(curX, curY, bulge, vertices, penDown);
									}
								}
								break;
							}
						case 11:
							{
								int startOffset = ReadShapeByte(ref pos, source);
								int endOffset = ReadShapeByte(ref pos, source);
								int radiusHigh = ReadShapeByte(ref pos, source);
								double radius = (radiusHigh * 256 + ReadShapeByte(ref pos, source)) * height;
								code = ReadShapeByte(ref pos, source);
								if (!skip)
								{
									bool clockwise = Convert.ToBoolean(code & 128);
									int octants;
									if (clockwise)
									{
										octants = code - 128;
									}
									else
									{
										octants = code;
									}
									int startOctant = octants / 16;
									int octantCount = octants % 16;
									double startAngle = 45 * startOctant;
									if (octantCount == 0)
									{
										octantCount = 8;
									}
									double spanAngle = 45.0 * (octantCount - 1);
									double offset = startOffset * 45.0 / 256.0;
									double startCorrection = Math.Ceiling(offset);
									offset = endOffset * 45.0 / 256.0;
									double endCorrection = Math.Ceiling(offset);
									if (endCorrection < 0.9)
									{
										endCorrection = 45.0;
									}
									double fromAngle;
									if (clockwise)
									{
										fromAngle = startAngle - startCorrection;
									}
									else
									{
										fromAngle = startAngle + startCorrection;
									}
									fromAngle = fromAngle * Math.PI / 180.0;
									offset = spanAngle + endCorrection;
									double toAngle;
									if (clockwise)
									{
										toAngle = startAngle - offset;
									}
									else
									{
										toAngle = startAngle + offset;
									}
									toAngle = toAngle * Math.PI / 180.0;
									double sweep = toAngle - fromAngle;
									curX += radius * (Math.Cos(toAngle) - Math.Cos(fromAngle));
									curY += radius * (Math.Sin(toAngle) - Math.Sin(fromAngle));
									double bulge = Math.Tan(0.25 * sweep);
									AddVertex(curX, curY, bulge, vertices, penDown);
								}
								break;
							}
						case 12:
							{
								sbyte nXDisp = (sbyte)ReadShapeByte(ref pos, source);
								sbyte nYDisp = (sbyte)ReadShapeByte(ref pos, source);
								code = ReadShapeByte(ref pos, source);
								double bulge = (sbyte)code / 127.0;
								if (!skip)
								{
									curX += nXDisp * height;
									curY += nYDisp * height;
									AddVertex(curX, curY, bulge, vertices, penDown);
								}
								break;
							}
						case 13:
							{
								while (true)
								{
									sbyte nXDisp = (sbyte)ReadShapeByte(ref pos, source);
									code = ReadShapeByte(ref pos, source);
									sbyte nYDisp = (sbyte)code;
									if (nXDisp == 0 && nYDisp == 0)
									{
										break;
									}
									code = ReadShapeByte(ref pos, source);
									double bulge = (sbyte)code / 127.0;
									curX += nXDisp * height;
									curY += nYDisp * height;
									if (!skip)
									{
										AddVertex(curX, curY, bulge, vertices, penDown);
									}
								}
								break;
							}
						case 14:
							skip = !isVertical;
							break;
					}
					if (code != 14)
					{
						skip = false;
					}
				}
				else if (skip)
				{
					skip = false;
				}
				else
				{
					int length = code / 16;
					int direction = code % 16;
					switch (direction)
					{
						case 0:
							AddScaledVertex((double)length, 0.0, height, vertices, ref curX, ref curY, penDown);
							break;
						case 1:
							AddScaledVertex((double)length, (double)length / 2.0, height, vertices, ref curX, ref curY, penDown);
							break;
						case 2:
							AddScaledVertex((double)length, (double)length, height, vertices, ref curX, ref curY, penDown);
							break;
						case 3:
							AddScaledVertex((double)length / 2.0, (double)length, height, vertices, ref curX, ref curY, penDown);
							break;
						case 4:
							AddScaledVertex(0.0, (double)length, height, vertices, ref curX, ref curY, penDown);
							break;
						case 5:
							AddScaledVertex((double)(-length) / 2.0, (double)length, height, vertices, ref curX, ref curY, penDown);
							break;
						case 6:
							AddScaledVertex((double)(-length), (double)length, height, vertices, ref curX, ref curY, penDown);
							break;
						case 7:
							AddScaledVertex((double)(-length), (double)length / 2.0, height, vertices, ref curX, ref curY, penDown);
							break;
						case 8:
							AddScaledVertex((double)(-length), 0.0, height, vertices, ref curX, ref curY, penDown);
							break;
						case 9:
							AddScaledVertex((double)(-length), (double)(-length) / 2.0, height, vertices, ref curX, ref curY, penDown);
							break;
						case 10:
							AddScaledVertex((double)(-length), (double)(-length), height, vertices, ref curX, ref curY, penDown);
							break;
						case 11:
							AddScaledVertex((double)(-length) / 2.0, (double)(-length), height, vertices, ref curX, ref curY, penDown);
							break;
						case 12:
							AddScaledVertex(0.0, (double)(-length), height, vertices, ref curX, ref curY, penDown);
							break;
						case 13:
							AddScaledVertex((double)length / 2.0, (double)(-length), height, vertices, ref curX, ref curY, penDown);
							break;
						case 14:
							AddScaledVertex((double)length, (double)(-length), height, vertices, ref curX, ref curY, penDown);
							break;
						case 15:
							AddScaledVertex((double)length, (double)(-length) / 2.0, height, vertices, ref curX, ref curY, penDown);
							break;
					}
				}
			}
			result = true;
			x = curX;
			y = curY;
			return result;
		}
		#endregion
		#endregion
		#region internal bool big shape ranges
		/// <summary>
		/// Loops each range in the BigShapeRange, returns true if the given byte falls
		/// within bounds of a bigshape range.
		/// </summary>
		/// <param name="aCodeToTest">The byte value to test in range</param>
		/// <returns>bool whether or not aCodeToTest is a bigShape lead byte.</returns>
		internal bool IsBigShapeLeadByte(byte aCodeToTest)
		{
			for (int i = 1; i <= rangeCount; i++)
			{
				if (aCodeToTest >= bigShapeRanges[i, 1] && aCodeToTest <= bigShapeRanges[i, 2])
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Loops each range in the BigShapeRange, returns true if the high byte of the given
		/// code falls within bounds of a bigshape range.
		/// </summary>
		/// <param name="aCodeToTest">The ushort value to test in range</param>
		/// <returns>bool whether or not aCodeToTest is a bigShape number.</returns>
		internal bool IsBigShapeCode(ushort aCodeToTest)
		{
		    byte leadByte = (byte)(aCodeToTest >> 8);
			for (int j = 1; j <= rangeCount; j++)
			{
				if (leadByte >= bigShapeRanges[j, 1] && leadByte <= bigShapeRanges[j, 2])
				{ 
					return true;
				}
			}
			return false;
		}
		#endregion
		#region GetScaledShapeGeometry
		/// <summary>
		/// Adds the vertices of the given shape scaled by the given height and moved to the given position.
		/// </summary>
		/// <param name="shapeNumber">The ushort shapeNumber.</param>
		/// <param name="xValue">The double xValue.</param>
		/// <param name="yValue">The double yValue.</param>
		/// <param name="heightValue">Thie double height value.</param>
		/// <param name="isVertical">The bool isVertical value.</param>
		/// <param name="isBackwards">The bool isBackwards value.</param>
		/// <param name="isUnderline">Draw an underline.</param>
		/// <param name="isStrikeout">Draw a line above the shape.</param>
		/// <param name="vertices">The SHXVertex destination.</param>
		/// <param name="refdX">The double reference x value after the shape.</param>
		/// <param name="refdY">The double reference y value after the shape.</param>
		/// <returns>true or false success of operation.</returns>
		private bool GetScaledShapeGeometry(ushort shapeNumber, double xValue, double yValue, double heightValue, bool isVertical, bool isBackwards, bool isUnderline, bool isStrikeout, CADCollection<SHXVertex> vertices, ref double refdX, ref double refdY)
		{
			CADCollection<SHXVertex> local = new CADCollection<SHXVertex>();
			try
			{
				bool found = GetShapeGeometry(shapeNumber, 0.0, 0.0, isVertical, isBackwards, isUnderline, isStrikeout, local, ref refdX, ref refdY);
				if (local.Count > 0)
				{
					for (int k = 0; k < local.Count; k++)
					{
						SHXVertex vertex = local[k];
						vertex.x = xValue + vertex.x * heightValue;
						vertex.y = yValue + vertex.y * heightValue;
						vertices.Add(vertex);
					}
					refdX = xValue + refdX * heightValue;
					refdY = yValue + refdY * heightValue;
				}
				return found;
			}
			finally
			{
				local.Clear();
			}
		}
		#endregion
		#region Shape data loading
		/// <summary>
		/// Reads the definition bytes of the given shape of a normal font from the file.
		/// </summary>
		/// <param name="shapeIndex">The index of the shape.</param>
		private void LoadNormalShapeData(ushort shapeIndex)
		{
			if (!File.Exists(fontPath))
			{
				return;
			}
			if (shapeIndex > shapes.Count - 1)
			{
				return;
			}
			SHXShape shape = shapes[shapeIndex];
			FileStream input = File.OpenRead(fontPath);
			BinaryReader binaryReader = new BinaryReader(input);
			binaryReader.BaseStream.Position = (long)shape.Offset;
			byte[] array = binaryReader.ReadBytes((int)shape.Length);
			for (int i = 0; i < (int)shape.Length; i++)
			{
				shape.Data += (char)array[i];
			}
			int j = 0;
			shape.Name = "";
			while (j < shape.Data.Length)
			{
				if (shape.Data[j] == '\0')
				{
					break;
				}
				shape.Name += shape.Data[j];
				j++;
			}
			shape.DataStart = j + 1;
			binaryReader.Close();
			input.Close();
		}
		/// <summary>
		/// Reads the definition bytes of the given shape of a unicode font from the file.
		/// </summary>
		/// <param name="shapeIndex">The index of the shape.</param>
		private void LoadUnicodeShapeData(ushort shapeIndex)
		{
			if (!File.Exists(fontPath))
			{
				return;
			}
			if (shapeIndex > shapes.Count - 1)
			{
				return;
			}
			FileStream fileStream = File.OpenRead(fontPath);
			BinaryReader binaryReader = new BinaryReader(fileStream);
			SHXShape shape = shapes[shapeIndex];
			binaryReader.BaseStream.Position = (long)shape.Offset;
			byte[] array = binaryReader.ReadBytes((int)shape.Length);
			for (int i = 0; i < (int)shape.Length; i++)
			{
				shape.Data += (char)array[i];
			}
			int j = 0;
			shape.Name = "";
			while (j < shape.Data.Length)
			{
				if (shape.Data[j] == '\0')
				{
					break;
				}
				shape.Name += shape.Data[j];
				j++;
			}
			shape.DataStart = j + 1;
			
			binaryReader.Close();
			fileStream.Close();
		}
		/// <summary>
		/// Reads the definition bytes of the given shape of a big font from the file.
		/// </summary>
		/// <param name="shapeIndex">The index of the shape.</param>
		private void LoadBigShapeData(ushort shapeIndex)
		{
			if (!File.Exists(fontPath))
			{
				return;
			}
			if (shapeIndex > shapes.Count - 1)
			{
				return;
			}
			FileStream fileStream = File.OpenRead(fontPath);
			BinaryReader binaryReader = new BinaryReader(fileStream);
			SHXShape shape = shapes[shapeIndex];
			fileStream.Position = (long)shape.Offset;
			byte[] array = binaryReader.ReadBytes((int)shape.Length);
			for (int i = 0; i < (int)shape.Length; i++)
			{
				shape.Data += (char)array[i];
			}
			int j = 0;
			shape.Name = "";
			while (j < shape.Data.Length)
			{
				if (shape.Data[j] == '\0')
				{
					break;
				}
				shape.Name += shape.Data[j];
				j++;
			}
			shape.DataStart = j + 1;
			
			binaryReader.Close();
			fileStream.Close();
		}
		#endregion
		#region helpers
		/// <summary>
		/// Clears the given vertex collection.
		/// </summary>
		/// <param name="vertices">The collection to clear, may be null.</param>
		private static void ClearVertices(CADCollection<SHXVertex> vertices)
		{
			if (vertices == null)
			{
				return;
			}
			vertices.Clear();
		}
		/// <summary>
		/// Returns the larger of two values.
		/// </summary>
		private static double Max(double a, double b)
		{
			if (a > b)
			{
				return a;
			}
			return b;
		}
		/// <summary>
		/// Returns the smaller of two values.
		/// </summary>
		private static double Min(double a, double b)
		{
			if (a < b)
			{
				return a;
			}
			return b;
		}
		/// <summary>
		/// Returns the index of the shape with the given number, or -1 when not found.
		/// </summary>
		/// <param name="shapeNumber">The shape number.</param>
		/// <param name="isNormal">true - use the char to shape conversion table of a normal font.</param>
		/// <returns>int index of the shape.</returns>
		private int FindShapeIndex(ushort shapeNumber, bool isNormal)
		{
			int result = -1;
			if (isNormal)
			{
				if (shapeNumber < 1 || shapeNumber > 255)
				{
					return result;
				}
				result = shapeIndexByCode[(int)shapeNumber];
				if (result == 255)
				{
					result = -1;
				}
				return result;
			}
			int low = 0;
			int high = numChars - 1;
			while (low <= high)
			{
				int middle = (low + high) >> 1;
				int number = shapes[middle].Number;
				if (number < shapeNumber)
				{
					low = middle + 1;
				}
				else
				{
					high = middle - 1;
					if (number == shapeNumber)
					{
						return middle;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Returns the index of the font name in the list whose file name matches the given name.
		/// </summary>
		private static bool FindFontName(CADCollection<string> fontNames, string fontName, ref int index)
		{
			bool found = false;
			index = -1;
			string fileName = null;
			for (int i = 0; i < fontNames.Count; i++)
			{
				if (fontNames[i] != null)
				{
					fileName = Path.GetFileName(fontNames[i].ToUpper());
					if (fileName == fontName.ToUpper() || fileName == (fontName + ".shx").ToUpper())
					{
						found = true;
						index = i;
						break;
					}
				}
			}
			return found;
		}
		/// <summary>
		/// Returns the index of the text style with the given name.
		/// </summary>
		private static bool FindStyle(CADCollection<TextStyle> styles, string styleName, ref int index)
		{
			bool found = false;
			index = -1;
			for (int i = 0; i < styles.Count; i++)
			{
				if (styles[i].name.ToUpper().Replace(".SHX", "") == styleName.ToUpper())
				{
					found = true;
					index = i;
					break;
				}
			}
			return found;
		}
		#endregion
		#region geometry for fonts and styles
		/// <summary>
		/// Creates the geometric vertex information for the given text using the font with the given name,
		/// loading it from the search path or the default font when it is not loaded yet.
		/// </summary>
		internal static void GetFontGeometry(SHXFontList shxList, string fontName, string text, string codes, bool vertical, bool backwards, CADCollection<SHXVertex> vertices, FontStyle style, ref double above, ref double below, ref double left, ref double bottom, ref double advance, ref double top)
		{
			int index = 0;
			SHXFont font;
			double advanceX = 0.0;
			double advanceY = 0.0;
			string path = "";
			bool usedBigFont = false;
			FindFontName(shxList.FontNames, fontName, ref index);
			if (index < 0)
			{
				for (int i = 0; i < shxList.SearchPath.Count; i++)
				{
					string candidate = shxList.SearchPath[i] + fontName.Substring(fontName.LastIndexOf('\\') + 1).ToUpper();
					if (File.Exists(candidate))
					{
						path = candidate;
						break;
					}
				}
				if (path == "")
				{
					path = shxList.DefaultFontPath;
				}
				font = new SHXFont(path);
				if (!font.Load())
				{
					return;
				}
				shxList.SearchedFonts[fontName.ToUpper()] = shxList.Fonts.Add(font);
				shxList.FontNames.Add(fontName.ToUpper());
			}
			else
			{
				font = shxList.Fonts[index] as SHXFont;
				shxList.SearchedFonts[fontName.ToUpper()] = index;
			}
			if (font == null)
			{
				return;
			}
			BuildGeometry(font, null, text, codes, vertical, backwards, style, ref advanceX, ref advanceY, vertices, ref usedBigFont);
			above = font.above;
			below = font.below;
			left = 0.0;
			bottom = -below;
			top = above;
			advance = advanceX;
		}
		/// <summary>
		/// Creates the geometric vertex information for the given text with the font and the optional big font.
		/// </summary>
		/// <param name="font">The <see href="T:SHXFont">SHXFont</see> shape font.</param>
		/// <param name="bigFont">The <see href="T:SHXFont">SHXFont</see> big font, may be null.</param>
		/// <param name="text">The string of chars to create vertex list for.</param>
		/// <param name="codes">The string of unicode characters to create vertex list for, used when text is empty.</param>
		/// <param name="vertical">Is the shape printed vertically.</param>
		/// <param name="backwards">Is the font mirrored horizontaly.</param>
		/// <param name="style">The <see href="T:FontStyle">FontStyle</see> value.</param>
		/// <param name="x">The x position after the last char.</param>
		/// <param name="y">The y position after the last char.</param>
		/// <param name="vertices">Vertex target to store the  Vertex. geometry information.</param>
		/// <param name="usedBigFont">Was the big font used in the calculation (true).</param>
		internal static void BuildGeometry(SHXFont font, SHXFont bigFont, string text, string codes, bool vertical, bool backwards, FontStyle style, ref double x, ref double y, CADCollection<SHXVertex> vertices, ref bool usedBigFont)
		{
			bool underline = false;
			bool strikeout = false;
			if ((style & FontStyle.Underline) != 0)
			{
				underline = true;
			}
			if ((style & FontStyle.Strikeout) != 0)
			{
				strikeout = true;
			}
			x = 0.0;
			y = 0.0;
			usedBigFont = false;
			bool mixed = false;
			if (bigFont != null)
			{
				mixed = UsesBigFont(font, bigFont, text, codes);
			}
			if (text != string.Empty)
			{
				int length = text.Length;
				if (bigFont != null && !bigFont.hasSubShapes)
				{
					int k = 0;
					while (k < length)
					{
						if (bigFont.IsBigShapeLeadByte((byte)text[k]) && k + 1 < length)
						{
							ushort shapeNumber = (ushort)(256 * text[k] + text[k + 1]);
							k += 2;
							usedBigFont = true;
							if (!bigFont.GetShapeGeometry(shapeNumber, x, y, vertical, backwards, underline, strikeout, vertices, ref x, ref y))
							{
								font.GetScaledShapeGeometry(63, x, y, (double)bigFont.above / font.above, vertical, backwards, underline, strikeout, vertices, ref x, ref y);
							}
						}
						else
						{
							ushort shapeNumber = text[k];
							if (mixed)
							{
								if (!font.GetScaledShapeGeometry(shapeNumber, x, y, (double)bigFont.above / font.above, vertical, backwards, underline, strikeout, vertices, ref x, ref y))
								{
									font.GetScaledShapeGeometry(63, x, y, (double)bigFont.above / font.above, vertical, backwards, underline, strikeout, vertices, ref x, ref y);
								}
							}
							else
							{
								if (!font.GetShapeGeometry(shapeNumber, x, y, vertical, backwards, underline, strikeout, vertices, ref x, ref y))
								{
									font.GetShapeGeometry(63, x, y, vertical, backwards, underline, strikeout, vertices, ref x, ref y);
								}
							}
							k++;
						}
					}
					return;
				}
				for (int k = 0; k < text.Length; k++)
				{
					ushort shapeNumber = text[k];
					if (!font.GetShapeGeometry(shapeNumber, x, y, vertical, backwards, underline, strikeout, vertices, ref x, ref y))
					{
						font.GetShapeGeometry(63, x, y, vertical, backwards, underline, strikeout, vertices, ref x, ref y);
					}
				}
				return;
			}
			int count = codes.Length;
			if (bigFont != null && !bigFont.hasSubShapes)
			{
				int k = 0;
				while (k < count)
				{
					if (bigFont.IsBigShapeCode((ushort)codes[k]))
					{
						ushort shapeNumber = codes[k];
						k++;
						usedBigFont = true;
						if (!bigFont.GetShapeGeometry(shapeNumber, x, y, vertical, backwards, underline, strikeout, vertices, ref x, ref y))
						{
							font.GetScaledShapeGeometry(63, x, y, (double)bigFont.above / font.above, vertical, backwards, underline, strikeout, vertices, ref x, ref y);
						}
					}
					else
					{
						ushort shapeNumber = codes[k];
						if (mixed)
						{
							if (!font.GetScaledShapeGeometry(shapeNumber, x, y, (double)bigFont.above / font.above, vertical, backwards, underline, strikeout, vertices, ref x, ref y))
							{
								font.GetScaledShapeGeometry(63, x, y, (double)bigFont.above / font.above, vertical, backwards, underline, strikeout, vertices, ref x, ref y);
							}
						}
						else if (!font.GetShapeGeometry(shapeNumber, x, y, vertical, backwards, underline, strikeout, vertices, ref x, ref y))
						{
							font.GetShapeGeometry(63, x, y, vertical, backwards, underline, strikeout, vertices, ref x, ref y);
						}
						k++;
					}
				}
				return;
			}
			for (int k = 0; k < codes.Length; k++)
			{
				ushort shapeNumber = Convert.ToUInt16(codes[k]);
				if (!font.GetShapeGeometry(shapeNumber, x, y, vertical, backwards, underline, strikeout, vertices, ref x, ref y))
				{
					font.GetShapeGeometry(Convert.ToUInt16('?'), x, y, vertical, backwards, underline, strikeout, vertices, ref x, ref y);
				}
			}
		}
		/// <summary>
		/// Creates the geometric vertex information for the given text using the text style with the given name.
		/// </summary>
		internal static void GetStyleGeometryByName(SHXFontList shxList, string styleName, string text, string codes, CADCollection<SHXVertex> vertices, FontStyle style, ref double above, ref double below, ref double left, ref double bottom, ref double advance, ref double top)
		{
			int index = -1;
			double advanceX = 0.0;
			double advanceY = 0.0;
			bool usedBigFont = false;
			if (!FindStyle(shxList.Styles, styleName, ref index))
			{
				return;
			}
			TextStyle ts = shxList.Styles[index];
			SHXFont font = shxList.Fonts[ts.fontIndex] as SHXFont;
			if (font == null)
			{
				font = new SHXFont(ts.fontPath);
				shxList.Fonts.Add(font);
				shxList.FontNames.Add(ts.fontPath);
				if (!font.Load())
				{
					return;
				}
			}
			else if (!font.loaded)
			{
				font.fontPath = ts.fontPath;
				if (!font.Load())
				{
					return;
				}
			}
			SHXFont bigFont;
			if (ts.bigFontIndex < 0)
			{
				bigFont = null;
			}
			else
			{
				bigFont = shxList.Fonts[ts.bigFontIndex] as SHXFont;
				if (bigFont == null)
				{
					bigFont = new SHXFont(ts.bigFontPath);
					shxList.Fonts.Add(bigFont);
					shxList.FontNames.Add(ts.bigFontPath);
					if (!bigFont.Load())
					{
						return;
					}
				}
				else if (!bigFont.Loaded)
				{
					bigFont.fontPath = ts.bigFontPath;
					if (!bigFont.Load())
					{
						return;
					}
				}
			}
			BuildGeometry(font, bigFont, text, codes, ts.vertical, ts.backwards || ts.upSideDown, style, ref advanceX, ref advanceY, vertices, ref usedBigFont);
			if (!usedBigFont || bigFont == null)
			{
				above = font.above;
				below = font.below;
			}
			else
			{
				above = bigFont.above;
				below = bigFont.below;
			}
			left = 0.0;
			bottom = -below;
			top = above;
			advance = advanceX;
		}
		#endregion
		#region measuring for fonts and styles
		/// <summary>
		/// Measures the given text with the font of the given name, loading it from the search path
		/// or the default font when it is not loaded yet.
		/// </summary>
		internal static void MeasureWithFont(SHXFontList shxList, string fontName, string text, string codes, bool vertical, FontStyle style, ref double fontAbove, ref double fontBelow, ref double width, ref double height, ref double left, ref double bottom, ref double right, ref double top, ref double advance)
		{
			int index = 0;
			SHXFont font;
			string path = "";
			FindFontName(shxList.FontNames, fontName, ref index);
			if (index < 0)
			{
				for (int i = 0; i < shxList.SearchPath.Count; i++)
				{
					if (File.Exists(shxList.SearchPath[i] + fontName.ToUpper()))
					{
						path = shxList.SearchPath[i] + fontName.ToUpper();
						break;
					}
				}
				if (path == "")
				{
					path = shxList.DefaultFontPath;
				}
				font = new SHXFont(path);
				if (!font.Load())
				{
					return;
				}
				shxList.Fonts.Add(font);
				shxList.FontNames.Add(fontName.ToUpper());
			}
			else
			{
				font = shxList.Fonts[index] as SHXFont;
			}
			if (font == null)
			{
				return;
			}
			MeasureText(font, null, text, codes, vertical, style, ref fontAbove, ref fontBelow, ref width, ref height, ref left, ref bottom, ref right, ref top, ref advance);
		}
		/// <summary>
		/// Measures the given text with the fonts of the given text style.
		/// </summary>
		internal static void MeasureWithStyle(SHXFontList shxList, TextStyle ts, string text, string codes, bool vertical, FontStyle style, ref double fontAbove, ref double fontBelow, ref double width, ref double height, ref double left, ref double bottom, ref double right, ref double top, ref double advance, int codePage)
		{
			SHXFont font = shxList.Fonts[ts.fontIndex] as SHXFont;
			if (font == null)
			{
				font = new SHXFont(ts.fontPath);
				shxList.Fonts.Add(font);
				shxList.FontNames.Add(ts.fontPath);
				if (!font.Load())
				{
					return;
				}
			}
			else if (!font.Loaded)
			{
				font.fontPath = ts.fontPath;
				if (!font.Load())
				{
					return;
				}
			}
			SHXFont bigFont;
			if (ts.bigFontIndex < 0)
			{
				bigFont = null;
			}
			else
			{
				bigFont = shxList.Fonts[ts.bigFontIndex] as SHXFont;
				if (bigFont == null)
				{
					bigFont = new SHXFont(ts.bigFontPath);
					shxList.Fonts.Add(bigFont);
					shxList.FontNames.Add(ts.bigFontPath);
					if (!bigFont.Load())
					{
						return;
					}
				}
				else if (!bigFont.Loaded)
				{
					bigFont.fontPath = ts.bigFontPath;
					if (!bigFont.Load())
					{
						return;
					}
				}
			}
			string remapped = RemapToCodePage(font, bigFont, codes, codePage);
			MeasureText(font, bigFont, text, remapped, ts.vertical, style, ref fontAbove, ref fontBelow, ref width, ref height, ref left, ref bottom, ref right, ref top, ref advance);
		}
		/// <summary>
		/// Measures the given text with the fonts of the text style with the given name.
		/// </summary>
		internal static void MeasureWithStyleName(SHXFontList shxList, string styleName, string text, string codes, bool vertical, FontStyle style, ref double fontAbove, ref double fontBelow, ref double width, ref double height, ref double left, ref double bottom, ref double right, ref double top, ref double advance)
		{
			int index = -1;
			if (!FindStyle(shxList.Styles, styleName, ref index))
			{
				return;
			}
			SHXFont font, bigFont;
			TextStyle ts = shxList.Styles[index];
			font = shxList.Fonts[ts.fontIndex] as SHXFont;
			if (font == null)
			{
				font = new SHXFont(ts.fontPath);
				shxList.Fonts.Add(font);
				shxList.FontNames.Add(ts.fontPath);
				if (!font.Load())
				{
					return;
				}
			}
			else if (!font.loaded)
			{
				font.fontPath = ts.fontPath;
				if (!font.Load())
				{
					return;
				}
			}
			if (ts.bigFontIndex < 0)
			{
				bigFont = null;
			}
			else
			{
				bigFont = shxList.Fonts[ts.bigFontIndex] as SHXFont;
				if (bigFont == null)
				{
					bigFont = new SHXFont(ts.bigFontPath);
					shxList.Fonts.Add(bigFont);
					shxList.FontNames.Add(ts.bigFontPath);
					if (!bigFont.Load())
					{
						return;
					}
				}
				else if (!bigFont.loaded)
				{
					bigFont.fontPath = ts.bigFontPath;
					if (!bigFont.Load())
					{
						return;
					}
				}
			}
			MeasureText(font, bigFont, text, codes, ts.vertical, style, ref fontAbove, ref fontBelow, ref width, ref height, ref left, ref bottom, ref right, ref top, ref advance);
		}
		/// <summary>
		/// Returns true if the font with the given name is a unicode SHX font. The font is
		/// loaded when it is not in the list yet.
		/// </summary>
		/// <param name="ASHXStyles">The <see href="T:SHXFontList">SHXFontList</see>.</param>
		/// <param name="AFontName">The font name.</param>
		/// <returns>bool the font is a unicode SHX font.</returns>
		public static bool IsUnicodeSHX(SHXFontList ASHXStyles, string AFontName)
		{
			CADCollection<SHXVertex> vertices;
			double left = 0.0;
			double bottom = 0.0;
			double advance = 0.0;
			double top = 0.0;
			double above = 0.0;
			double below = 0.0;
			SHXFont font;
			string key = AFontName.ToUpper();
			bool found = false;
			bool result = false;
			int index = -1;
			vertices = new CADCollection<SHXVertex>();
			try
			{
				try
				{
					if (ASHXStyles.SearchedFonts.ContainsKey(key))
					{
						index = ASHXStyles.SearchedFonts[key];
						found = index > -1;
					}
					else
					{
						ASHXStyles.SearchedFonts.Add(key, -1);
						found = FindFontName(ASHXStyles.FontNames, AFontName, ref index);
						if (!found)
						{
							GetFontGeometry(ASHXStyles, AFontName, ".", "", false, false, vertices, FontStyle.Regular, ref above, ref below, ref left, ref bottom, ref advance, ref top);
							found = FindFontName(ASHXStyles.FontNames, AFontName, ref index);
						}
						else
						{
							ASHXStyles.SearchedFonts[key] = index;
						}
					}
					if (!found)
					{
						return result;
					}
					font = ASHXStyles.Fonts[index] as SHXFont;
					if (font == null)
					{
						return result;
					}
					result = font.kind == SHXKinds.UnicodeSHX;
				}
				catch
				{
					return result;
				}
			}
			finally
			{
				vertices.Clear();
			}
			return result;
		}
		#endregion
		#region Dispose
		/// <summary>
		/// Implementation of Idisposable.Dispose().
		/// Can be called explicitly by user code.
		/// </summary>
		public void Dispose()
		{
			fontPath = null;//FontPath string.
			//Object to call the dispose.
			CADConst.DisposeObject(shapes);
			shapes = null;//shapes collection.
			bigShapeRanges = null;//ASCBigShapeRange[][] short[65][3].
			shapeIndexByCode = null;//char to shape table byte[256].
		}
		#endregion
		#region static fields
		internal static readonly int ShapeLimit = 2001;
		internal static readonly int HeaderSize = 129;
		internal static readonly string NormalSignature11 = "AutoCAD-86 shapes 1.1";
		internal static readonly string NormalSignature10 = "AutoCAD-86 shapes 1.0";
		internal static readonly string BigFontSignature = "AutoCAD-86 bigfont 1.0";
		internal static readonly string UnicodeSignature = "AutoCAD-86 unifont 1.0";
		internal static readonly float UnderlineOffset = 0.2f;
		internal static readonly float DecorationShift = 0.15f;
		private static EncodingInfo[] encodings = Encoding.GetEncodings();
		#endregion
		#region public void AddNewShape(ushort shapeNumber, string shapeName, ArrayList shapePoly)
		/// <summary>
		/// Specify information and create a new shape number and name
		/// using the shape definintion byte information.
		/// </summary>
		/// <param name="shapeNumber">The ushort shape number.</param>
		/// <param name="shapeName">The string shapeName.</param>
		/// <param name="shapePoly">The arraylist shapePoly.</param>
		public void AddNewShape(ushort shapeNumber, string shapeName, ArrayList shapePoly)
		{
			SHXShape shape = new SHXShape();
			shape.Name = shapeName;
			shape.Number = shapeNumber;
			byte[] array = new byte[2200];
			shape.Length = this.PackPolyline(ref array, ref shapePoly);
			shape.Data = shape.Name;
			shape.Data += '\0';
			for (int i = 0; i < (int)shape.Length; i++)
			{
				shape.Data += (char)array[i];
			}
			shape.Length += (ushort)(shapeName.Length + 1);
			shapes.Add(shape);
		}
		#endregion
		#region byte PackSimpleLine( byte[] pShapeBytes,ArrayList pPolyLine )

		private void WriteBytes(short first, short second, ref byte[] shapeBytes, ref ushort usedBytes)
		{
			shapeBytes[(int)usedBytes] = (byte)first;
			usedBytes = (ushort)(usedBytes + 1);
			shapeBytes[(int)usedBytes] = (byte)second;
			usedBytes = (ushort)(usedBytes + 1);
		}
		private void WriteByte(short value, ref byte[] shapeBytes, ref ushort usedBytes)
		{
			shapeBytes[(int)usedBytes] = (byte)value;
			usedBytes = (ushort)(usedBytes + 1);
		}
		/// <summary>
		/// Returns ushort bytes within the given byte[] and ArrayList shape polyline.
		/// </summary>
		/// <param name="shapeBytes">byte[] shapeBytes.</param>
		/// <param name="polyLine">ArrayList shapeBytes</param>
		/// <returns>returns ushort bytes</returns>
		private ushort PackPolyline(ref byte[] shapeBytes, ref ArrayList polyLine)
		{
			SHXVertex sV = (SHXVertex)polyLine[0];
			double xVertex = sV.x;
			double yVertex = sV.y;

			ushort usedBytes = 0;
							
			//Retrieving the range between bounds.
			double range = 0.0;
			for (int i = 1; i < polyLine.Count; i++)
			{
				sV = (SHXVertex)polyLine[i];
				range = Math.Max(range, Math.Abs(sV.x - xVertex));
				range = Math.Max(range, Math.Abs(sV.y - yVertex));
				xVertex = sV.x;
				yVertex = sV.y;
			}

			short factor = 0;
							
			if (range > 127.0)
			{
				factor = 127;
				range /= (double)factor;
				this.WriteBytes(4, factor, ref shapeBytes, ref usedBytes);
			}
							
			double unit = range / 127.0;
			short scaleUp = (short)Math.Round(unit * 100.0);
			short scaleDown = 100;
			if (factor > 0)
			{
				unit *= 127.0;
			}
			this.WriteBytes(4, scaleUp, ref shapeBytes, ref usedBytes);
			this.WriteBytes(3, scaleDown, ref shapeBytes, ref usedBytes);
			sV = (SHXVertex)polyLine[0];
			xVertex = sV.x;
			yVertex = sV.y;
			bool isPenDown = false;
			for (int i = 1; i < polyLine.Count; i++)
			{
				sV = (SHXVertex)polyLine[i];
				if (isPenDown != sV.penDown)
				{
					isPenDown = sV.penDown;
					if (isPenDown)
					{
						this.WriteByte(1, ref shapeBytes, ref usedBytes);
					}
					else
					{
						this.WriteByte(2, ref shapeBytes, ref usedBytes);
					}
				}
									
				double x = sV.x - xVertex;
				double y = sV.y - yVertex;
				xVertex = sV.x;
				yVertex = sV.y;
				short dx = (short)Math.Round(x / unit);
				short dy = (short)Math.Round(y / unit);
				if (Math.Abs(sV.bulge) < 1e-06)
				{
					this.WriteByte(8, ref shapeBytes, ref usedBytes);
					this.WriteBytes(dx, dy, ref shapeBytes, ref usedBytes);
				}
				else
				{
					this.WriteByte(12, ref shapeBytes, ref usedBytes);
					this.WriteBytes(dx, dy, ref shapeBytes, ref usedBytes);
					this.WriteByte((short)Math.Round(sV.bulge * 127.0), ref shapeBytes, ref usedBytes);
				}
			}
			this.WriteByte(0, ref shapeBytes, ref usedBytes);
			return usedBytes;
		}
		#endregion
		/// <summary>
		/// Encodes the text as pairs of a font flag ('0' shape font, '1' big font) and a shape code.
		/// </summary>
		internal static string EncodeText(SHXFont font, SHXFont bigFont, string text, string codes, ref bool usedBigFont)
		{
			usedBigFont = false;
			
			string result = "";
			if (text != "")
			{
				int num = text.Length;
				if (bigFont != null && !bigFont.hasSubShapes)
				{
					int k = 0;
					while (k < num)
					{
						if (bigFont.IsBigShapeLeadByte((byte)text[k]))
						{
							if (k + 1 < num)
							{
								int code = 256 * (int)text[k] + (int)text[k + 1];
								result = result + '1' + (char)code;
								k += 2;
								usedBigFont = true;
							}
							else
							{
								result = result + '0' + text[k];
								k++;
							}
						}
						else
						{
							result = result + '0' + text[k];
							k++;
						}
					}
				}
				else
				{
					for (int k = 0; k < num; k++)
					{
						result = result + '0' + text[k];
					}
				}
			}
			else
			{
				int num = codes.Length;
				if (bigFont != null && !bigFont.hasSubShapes)
				{
					int k = 0;
					while (k < num)
					{
						if (bigFont.IsBigShapeCode((ushort)codes[k]))
						{
							result = result + '1' + codes[k];
							k++;
							usedBigFont = true;
						}
						else
						{
							result = result + '0' + codes[k];
							k++;
						}
					}
					
				}
				else
				{
					for (int k = 0; k < num; k++)
					{
						result = result + '0' + codes[k];
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns true if any character of the text belongs to the big font.
		/// </summary>
		internal static bool UsesBigFont(SHXFont font, SHXFont bigFont, string text, string codes)
		{
			if (bigFont == null)
			{
				return false;
			}
			if (text != "")
			{
				int num = text.Length;
				if (!bigFont.hasSubShapes)
				{
					for (int k = 0; k < num; k++)
					{
						if (bigFont.IsBigShapeLeadByte((byte)text[k]))
						{
							return true;
						}
					}
				}
			}
			else
			{
				int num = codes.Length;
				if (!bigFont.hasSubShapes)
				{
					for (int k = 0; k < num; k++)
					{
						if (bigFont.IsBigShapeCode((ushort)codes[k]))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

	}
}
