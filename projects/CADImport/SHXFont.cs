using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Text;
using BSplines;
#region CADImport
namespace CADImport
{
	[Serializable]
	public class SHXFont : IDisposable
	{
		#region Consts
		internal static readonly int defaultCodePage = 2001;
		internal static readonly int headerLength = 129; // количество считываемых байт заголовка файла шрифта
		internal static readonly string signatureNormal = "AutoCAD-86 shapes 1.1"; // содержимое первой строки файла формата Shape версии 1.1
		internal static readonly string signatureNormalAlt = "AutoCAD-86 shapes 1.0"; // содержимое первой строки файла формата Shape версии 1.0
		internal static readonly string signatureBig = "AutoCAD-86 bigfont 1.0"; // содержимое первой строки файла формата BigFont 1.0
		internal static readonly string signatureUnicode = "AutoCAD-86 unifont 1.0"; // содержимое первой строки файла формата UniFont 1.0
		/// <summary>
		/// Underline depth below the baseline, as a fraction of Above.
		/// </summary>
		internal static readonly float descentRatio = 0.2f;
		/// <summary>
		/// Underline and overline start this fraction of the advance to the left of the glyph.
		/// </summary>
		internal static readonly float horizontalOffsetRatio = 0.15f;
		/// <summary>
		/// Code pages available to the runtime, taken once when the type is initialised.
		/// </summary>
		private static EncodingInfo[] FEncodings = Encoding.GetEncodings();
		#endregion
		#region Поля базового класса
		internal double lineFeedCache;
		private int FShxAbove;									// расстояние от базовой точки до верхней границы вертикального размещения фигур
		private int FShxBelow;									// расстояние от базовой точки до нижней границы вертикального размещения фигур
		private string FShxFileName;							// имя файла шрифта
		private ushort FNumChars;								// количество хранимых в файле фигур
		private SHXKinds FShxKind;								// вид шрифта
		internal bool loaded;									// признак наличия шрифта в памяти
		private byte FEmbedding;
		private byte FMode;
		private byte FBindex;
		private CADCollection<ShapeDefinition> FShxShapes;		// ссылка на коллекцию описанных фигур в файле
		private ushort FShxThirdFontNumCount;					// количество диапазонов кодов BigFont
		internal bool hasExtendedHeader;
		private byte FBigCharHeight;
		private byte FBigCharWidth;
		internal bool hasNoNameEntry;							// признак формата файла: файл фигур без определения шрифта
		/// <summary>
		/// Rows 1 to 64 hold BigFont code ranges, with column 1 the start and column 2 the end; row
		/// 0 and column 0 are not used.
		/// </summary>
		private ushort[,] FShxThirdFontNum = new ushort[65, 3];
		/// <summary>
		/// Maps shape numbers 1 to 255 to record positions for NormSHX fonts; 255 means no such
		/// shape.
		/// </summary>
		private byte[] FThirdFontNumIndex = new byte[256];
		#endregion
		#region Свойства базового класса
		internal double LineFeed { get { return GetLineFeed(); } }
		internal int Above { get { return FShxAbove; } }
		internal int Below { get { return FShxBelow; } }
		internal CADCollection<ShapeDefinition> Shapes { get { return FShxShapes; } set { FShxShapes = value; } }
		public bool Loaded { get { return loaded; } }
		public string Name { get { return FShxFileName; } }
		public ushort NumChars { get { return FNumChars; } }
		#endregion
		// Основной конструктор класса
		public SHXFont(string aFontPath)
		{
			// Only records the path; nothing is read until Load.
			FShxFileName = aFontPath;
			FShxShapes = new CADCollection<ShapeDefinition>();
			FShxAbove = 0;
			FShxBelow = 0;
			FNumChars = 0;
			FShxKind = SHXKinds.NormSHX;
			FEmbedding = 0;
			FMode = 0;
			FBindex = 0;
			loaded = false;
			lineFeedCache = 0;
			hasNoNameEntry = false;
		}

		// Поиск фигуры по номеру либо по имени
		private bool SetInfo(ref ushort shapeNumber, ref string shapeName)
		{
			// Scans the first NumChars records. An empty shapeName means look up by number and
			// return the name; otherwise the name must match exactly, case included, and the
			// number is returned. The first match wins.
			bool result = false;
			for (int i = 0; i < NumChars; i++)
			{
				ShapeDefinition shape = Shapes[i];
				if (shape != null)
				{
					if (shapeName == String.Empty)
					{
						if (shape.ShapeNumber == shapeNumber)
						{
							result = true;
							shapeName = shape.ShapeName;
							return result;
						}
					}
					else if (shape.ShapeName == shapeName)
					{
						result = true;
						shapeNumber = shape.ShapeNumber;
						return result;
					}
				}
			}
			return result;
		}

		/* Загрузка определений фигур и их анализ для выделения сопоставляемого
			* номера фигуры и имени шрифта */
		public static bool FindShape(SHXFontList shxList, ref ushort shapeNumber, ref string shapeName, ref string fontName)
		{
			bool result = false;

			if (shxList.ShapeFonts.Count <= 0) return false;

			for (int i = 0; i < shxList.ShapeFonts.Count; i++)
			{
				object obj = shxList.ShapeFonts[i];
				if (obj != null)
				{
					SHXFont ShxShape = obj as SHXFont;
					if (ShxShape != null)
					{
						// When a font name is given, only the font whose file name without
						// extension matches it, ignoring case, is searched.
						if (fontName != String.Empty)
						{
							if (String.Compare(Path.GetFileNameWithoutExtension(ShxShape.Name), Path.GetFileNameWithoutExtension(fontName), true) == 0)
							{
								result = ShxShape.SetInfo(ref shapeNumber, ref shapeName);
							}
							else
								result = false;
						}
						else
							result = ShxShape.SetInfo(ref shapeNumber, ref shapeName);

						if (result)
						{
							// On success fontName becomes that font's full Name.
							fontName = ShxShape.Name;
							break;
						}
					}
				}
			}
			return result;
		}
		#region Определение размера строки
		// Расчёт расстояния между соседними строками текста
		private double GetLineFeed()
		{
			// A nonzero cached value is returned as is.
			if (lineFeedCache != 0) return lineFeedCache;
			double AWidth = 0, AHeight = 0, ALeft = 0, ABottom = 0;
			double ARight = 0, ATop = 0, AFullWidth = 0;
			double AAbove = 0, ABelow = 0;

			// Otherwise the height of the line-feed character's shape serves as the line spacing.
			MeasureText(this, null, "" + '\n', "", false, FontStyle.Regular,
					ref AAbove, ref ABelow, ref AWidth, ref AHeight, ref ALeft, ref ABottom, ref ARight, ref ATop, ref AFullWidth);
			return AHeight;
		}

		// Определение размеров строки текста
		private static void MeasureText(SHXFont AFont, SHXFont ABigFont, string AStr, string ANumStr, bool AVertical,
								FontStyle AFontStyle, ref double AAbove, ref double ABelow, ref double AWidth, ref double AHeight,
								ref double ALeft, ref double ABottom, ref double ARight, ref double ATop, ref double AFullWidth)
		{
			int i, StrLen, shapeIndex;
			ushort iChar = 0;
			double fullWidth, advanceSum, charLeft, charRight, charWidth, endX, endY, bigScale, scale;
			ShapeDefinition SHXShape;
			CADCollection<SHXVertex> Vertexes;
			string StrNum;
			SHXFont AShapeFile;
			bool ABigFontFlag;
			bool AUnderline = false;
			bool AOverline = false;

			// Strikeout is drawn as an overline.
			if ((AFontStyle & FontStyle.Underline) != 0) AUnderline = true;
			if ((AFontStyle & FontStyle.Strikeout) != 0) AOverline = true;

			AAbove = 0;
			ABelow = 0;
			AWidth = 0;
			AHeight = 0;
			ALeft = 0;
			ABottom = 0;
			ARight = 0;
			ATop = 0;

			if (AStr == "" && ANumStr == "") return;

			ABigFontFlag = false;
			// StrNum holds pairs: a marker ('0' for the main font, '1' for the big font) and then
			// the code. So "AB" becomes "0A0B" and StrLen is 2.
			StrNum = EncodeWithMarkers(AFont, ABigFont, AStr, ANumStr, ref ABigFontFlag);

			// When any big-font character occurs, main-font glyphs are scaled to the big font's
			// height: Above 10 and 30 give 3.
			if (ABigFontFlag)
				bigScale = (double)ABigFont.Above / AFont.Above;
			else
				bigScale = 1;

			StrLen = StrNum.Length / 2;
			fullWidth = 0;
			advanceSum = 0;
			SHXShape = null;
			if (!AVertical)
			{
				// The sentinels let the first MinOf/MaxOf take the shape's own value. If no
				// character resolves to a shape, they remain and AHeight comes out as -200000.
				ABottom = 100000;
				ATop = -100000;
				for (i = 0; i < StrLen; i++)
				{
					scale = 1;
					iChar = StrNum[i * 2 + 1];
					// Marker '1' falls back to the main font when no big font is given.
					if (StrNum[i * 2] == '0' || ABigFont == null)
					{
						AShapeFile = AFont;
						if (ABigFontFlag) scale = bigScale;
					}
					else
						AShapeFile = ABigFont;

					shapeIndex = AShapeFile.GetShapeNumber(iChar, AShapeFile.FShxKind == SHXKinds.NormSHX);
					// An unknown code is measured as '?' (63) from the main font.
					if (shapeIndex < 0)
					{
						shapeIndex = AFont.GetShapeNumber((ushort)63, AFont.FShxKind == SHXKinds.NormSHX);
						AShapeFile = AFont;
					}
					if (shapeIndex >= 0)
					{
						SHXShape = AShapeFile.FShxShapes[shapeIndex];
						Vertexes = SHXShape.Vertices;
						// A shape that is not yet built is built here only to fill its cached
						// extents; the copy appended to Vertexes is discarded.
						if (Vertexes == null)
						{
							endX = 0;
							endY = 0;
							Vertexes = new CADCollection<SHXVertex>();
							if (!AShapeFile.FillVertexList(SHXShape.ShapeNumber, endX, endY, AVertical, false, AUnderline, AOverline, Vertexes, ref endX, ref endY))
							{
								ClearVertices(Vertexes);
								continue;
							}
							ClearVertices(Vertexes);
						}

						// A leading or trailing space counts only by its pen advance, since it has
						// no drawn extents.
						if (iChar == 32 && (i == 0 || i == StrLen - 1))
						{
							charWidth = SHXShape.OffsetX * scale;
							charLeft = 0;
							charRight = charWidth;
						}
						else
						{
							charRight = SHXShape.Advance * scale;
							charWidth = MaxOf(SHXShape.OffsetX * scale, charRight);
							charLeft = SHXShape.ScaleY * scale;
						}

						// Each character adds the larger of its pen advance and ink extent, but
						// the last one adds only its ink right edge to advanceSum. Example: a
						// first character of width 10 and a last whose ink ends at 7 give AWidth
						// 17.
						if (i == 0)
						{
							ALeft = charLeft;
							fullWidth = charWidth;
							advanceSum = charWidth;
							AFullWidth = fullWidth;
							ARight = charRight;
						}
						else if (i == StrLen - 1)
						{
							fullWidth += charWidth;
							advanceSum += charRight;
							ARight = advanceSum;
							AFullWidth = fullWidth;
						}
						else
						{
							fullWidth += charWidth;
							advanceSum += charWidth;
						}

						ABottom = MinOf(ABottom, SHXShape.Bottom * scale);
						// Underline lowers the bottom to 20% of Above below the baseline.
						if (AUnderline)
							ABottom = MinOf(ABottom, -descentRatio * AFont.Above * scale);
						ATop = MaxOf(ATop, SHXShape.Top * scale);
					}
				}
				AWidth = advanceSum;
				AHeight = ATop - ABottom;
			}
			else
			{
				ALeft = 100000;
				ARight = -100000;
				for (i = 0; i < StrLen; i++)
				{
					scale = 1;
					iChar = StrNum[i * 2 + 1];
					if (StrNum[i * 2] == '0')
					{
						AShapeFile = AFont;
						if (ABigFontFlag) scale = bigScale;
					}
					else
						AShapeFile = ABigFont;

					shapeIndex = AShapeFile.GetShapeNumber(iChar, AShapeFile.FShxKind == SHXKinds.NormSHX);
					if (shapeIndex < 0)
					{
						shapeIndex = AFont.GetShapeNumber((ushort)63, AFont.FShxKind == SHXKinds.NormSHX);
						AShapeFile = AFont;
					}

					if (shapeIndex >= 0)
					{
						SHXShape = AShapeFile.FShxShapes[shapeIndex];
						Vertexes = SHXShape.AltVertices;
						if (Vertexes == null)
						{
							endX = 0;
							endY = 0;
							Vertexes = new CADCollection<SHXVertex>();
							if (!AShapeFile.FillVertexList(SHXShape.ShapeNumber, endX, endY, AVertical, false, AUnderline, AOverline, Vertexes, ref endX, ref endY))
							{
								ClearVertices(Vertexes);
								continue;
							}
							ClearVertices(Vertexes);
						}

						ALeft = MinOf(ALeft, SHXShape.ScaleY * scale);
						ARight = MaxOf(ARight, SHXShape.Advance * scale);
						ABottom = ABottom + SHXShape.OffsetY;
					}
				}
				AWidth = ARight - ALeft;
				AHeight = ATop - ABottom;
			}

			// Above and Below come from the big font only when a big-font character was found.
			if (!ABigFontFlag || ABigFont == null)
			{
				AAbove = AFont.FShxAbove;
				ABelow = AFont.FShxBelow;
				return;
			}
			AAbove = ABigFont.FShxAbove;
			ABelow = ABigFont.FShxBelow;
		}

		// Поддерживается ли кодовая страница
		private static bool IsKnownCodePage(int ACodePage)
		{
			for (int i = 0, j = FEncodings.Length; i < j; i++)
			{
				if (FEncodings[i].CodePage == ACodePage)
				{
					return true;
				}
			}
			return false;
		}

		// Перекодировка строки текста в соответствии с кодовой страницей
		private static string ConvertToCodePage(SHXFont AShapeFile, SHXFont ABigShapeFile, string ANormalIn,
									int ACodePage)
		{
			Encoding AEncoding;
			// An unknown code page leaves the text unchanged.
			if (IsKnownCodePage(ACodePage))
			{
				AEncoding = Encoding.GetEncoding(ACodePage);
			}
			else
				return ANormalIn;

			StringBuilder SB = new StringBuilder();
			byte[] CharArray = null;

			// Only a big font without an extended header uses lead-byte ranges. Each character is
			// re-encoded, and when its first byte is a lead byte the bytes are packed into one
			// char, lead byte high: 0x81 then 0x40 give U+8140.
			if ((ABigShapeFile != null) && !ABigShapeFile.hasExtendedHeader)
			{
				for (int i = 0; i < ANormalIn.Length; i++)
				{
					CharArray = AEncoding.GetBytes(new char[] { ANormalIn[i] });
					if (ABigShapeFile.IsInByteRange(CharArray[0]))
					{
						if (CharArray.Length > 1)
						{
							SB.Append(Convert.ToChar(256 * CharArray[0] + CharArray[1]));
						}
						else
							SB.Append((char)CharArray[0]);
					}
					else
						SB.Append(ANormalIn[i]);
				}
				return SB.ToString();
			}
			return ANormalIn;
		}
		#endregion
		#region Построение символов текста
		// Построение списка вершин для формирования изображения символа для символа с определённым номера кодовой страницы
		// на основе задания отдельных стилей для символов из диапазона азиатских иероглифов
		internal static void BuildTextVertices(SHXFontList shxList, TextStyle textStyle, string AStr, string ANumStr, bool AVertical, bool AUpSideDown,
									CADCollection<SHXVertex> AVertices, FontStyle aFontStyle, ref double AAbove, ref double ABelow,
									ref double OffsetX, ref double OffsetY, ref double ATextLength, ref double ATextHeight, int ACodePage)
		{
			SHXFont AShapeFile, ABigShapeFile;
			double TempH = 0, TempW = 0;
			bool AIsBigFont = false;

			// A style pointing past the font list yields no output.
			if (textStyle.fontIndex >= shxList.Fonts.Count) return;
			AShapeFile = shxList.Fonts[textStyle.fontIndex] as SHXFont;
			// A slot without an SHXFont gets a new font appended to the list; the slot at
			// fontIndex itself is not replaced.
			if (AShapeFile == null)
			{
				AShapeFile = new SHXFont(textStyle.fontPath);
				shxList.Fonts.Add(AShapeFile);
				shxList.FontNames.Add(textStyle.fontPath);
				if (!AShapeFile.Load()) return;
			}
			else
				if (!AShapeFile.Loaded) // если шрифт не был занесён ранее в список по причине неподдерживаемого формата - читаем его ещё раз !
				{
					AShapeFile.FShxFileName = textStyle.fontPath;
					if (!AShapeFile.Load()) return;
				}

			if ((textStyle.bigFontIndex < 0))
				ABigShapeFile = null;
			else
				if (textStyle.bigFontIndex >= shxList.Fonts.Count) return;
				else
				{
					ABigShapeFile = shxList.Fonts[textStyle.bigFontIndex] as SHXFont;
					if (ABigShapeFile == null)
					{
						ABigShapeFile = new SHXFont(textStyle.bigFontPath);
						shxList.Fonts.Add(ABigShapeFile);
						shxList.FontNames.Add(textStyle.bigFontPath);
						if (!ABigShapeFile.Load()) return;
					}
					else
						if (!ABigShapeFile.Loaded) // если шрифт не был занесён ранее в список по причине неподдерживаемого формата - читаем его ещё раз !
						{
							ABigShapeFile.FShxFileName = textStyle.bigFontPath;
							if (!ABigShapeFile.Load()) return;
						}
				}

			string StrNum = ConvertToCodePage(AShapeFile, ABigShapeFile, ANumStr, ACodePage);

			DrawStringWithFont(AShapeFile, ABigShapeFile, AStr, StrNum, textStyle.vertical,
				textStyle.backwards || textStyle.upSideDown,
					aFontStyle, ref TempW, ref TempH, AVertices, ref AIsBigFont);

			if (!AIsBigFont || ABigShapeFile == null)
			{
				AAbove = AShapeFile.FShxAbove;
				ABelow = AShapeFile.FShxBelow;
			}
			else
			{
				AAbove = ABigShapeFile.FShxAbove;
				ABelow = ABigShapeFile.FShxBelow;
			}

			OffsetX = 0;
			OffsetY = -ABelow;
			ATextHeight = AAbove;
			ATextLength = TempW;
		}
		#endregion
		#region Шрифты
		// загрузка шрифта в стиле AutoCAD
		public bool Load()
		{
			if (!File.Exists(FShxFileName)) return false;
			bool result = false;

			string BufStr = "";
			int FontLen;
			bool ShapeFile, ShapeFileAlt;
			FileStream AStream = File.OpenRead(FShxFileName);
			BinaryReader nBinaryReader = new BinaryReader(AStream);

			try
			{
				nBinaryReader.BaseStream.Position = 0;
				// считываем первую строку из массива данных о шрифте
				byte[] chars = nBinaryReader.ReadBytes(headerLength);
				for (int i = 0; i < chars.Length; i++)
				{
					BufStr = BufStr + (char)chars[i];
				}

				// Both shape signatures have the same length, so one prefix length serves versions
				// 1.1 and 1.0.
				FontLen = signatureNormal.Length;
				ShapeFile = BufStr.Substring(0, FontLen) == signatureNormal.Substring(0, FontLen);
				ShapeFileAlt = BufStr.Substring(0, FontLen) == signatureNormalAlt.Substring(0, FontLen);
				if (ShapeFile || ShapeFileAlt)
				{
					FShxKind = SHXKinds.NormSHX;
				}
				else
					if (BufStr.Substring(0, signatureBig.Length) == signatureBig)
				{
					FShxKind = SHXKinds.BigSHX;
				}
				else
						if (BufStr.Substring(0, signatureUnicode.Length) == signatureUnicode)
				{
					FShxKind = SHXKinds.UnicodeSHX;
				}
				else
				{
					// формат файла загружаемого шрифта не поддерживается !
					nBinaryReader.Close();
					AStream.Close();
					return result;
				}
			}
			catch
			{
				// A file shorter than a signature makes Substring throw. It is treated as
				// unsupported: Load returns false with loaded still false, so callers may try it
				// again later.
				nBinaryReader.Close();
				AStream.Close();
				return result;
			}

			switch (FShxKind)
			{
				case SHXKinds.NormSHX:
					LoadStandardShapeOrUniFont(nBinaryReader);
					break;
				case SHXKinds.BigSHX:
					LoadBigFont(nBinaryReader);
					break;
				case SHXKinds.UnicodeSHX:
					LoadUniFont(nBinaryReader);
					break;
			}
			nBinaryReader.Close();
			AStream.Close();

			result = true;
			loaded = true;
			return result;
		}

		// Загрузка шрифта .SHX
		private void LoadStandardShapeOrUniFont(BinaryReader aReader)
		{
			int i, k;
			long DataPosition = 0;

			// The shape count is read at a fixed offset, and the index table of (number, length)
			// pairs follows it directly.
			aReader.BaseStream.Seek(28, SeekOrigin.Begin);
			FNumChars = aReader.ReadUInt16();

			InitShapes(FShxShapes, true);

			for (i = 0; i < FNumChars; i++)
			{
				FShxShapes[i].ShapeNumber = aReader.ReadUInt16();
				FShxShapes[i].ShapeMode = aReader.ReadUInt16();
				// Shape numbers 1 to 255 get their record position stored for direct lookup; a
				// value of 255 left by InitShapes means absent.
				if ((FShxShapes[i].ShapeNumber > 0) && (FShxShapes[i].ShapeNumber < 256))
					FThirdFontNumIndex[(int)FShxShapes[i].ShapeNumber] = (byte)i;
			}
			// считываем имена фигур и их описания
			DataPosition = aReader.BaseStream.Position;
			ShapeDefinition currShapeRec;

			bool IsShapeFile = true;
			for (i = 0; i < FNumChars; i++)
			{
				currShapeRec = FShxShapes[i];
				// Shape data follows the index table in table order, so each record's absolute
				// offset is the running sum of the lengths before it.
				currShapeRec.ShapeKey = (uint)DataPosition;
				if (currShapeRec.ShapeNumber == 0) // если это определение шрифта - мы получаем имя файла шрифта и другие данные !
				{
					IsShapeFile = false;
					byte[] TempBytes = aReader.ReadBytes(currShapeRec.ShapeMode);
					for (int j = 0; j < currShapeRec.ShapeMode; j++)
						currShapeRec.Description = currShapeRec.Description + (char)TempBytes[j];

					currShapeRec.ShapeName = "";
					for (k = 0; k < currShapeRec.Description.Length; k++)
					{
						if (currShapeRec.Description[k] == 0) break;
						currShapeRec.ShapeName = currShapeRec.ShapeName + currShapeRec.Description[k];
					}
					// After the name's NUL come the above, below and embedding bytes.
					FShxAbove = (byte)currShapeRec.Description[k + 1];
					FShxBelow = (byte)currShapeRec.Description[k + 2];
					FEmbedding = (byte)currShapeRec.Description[k + 3];
				}
				DataPosition = DataPosition + currShapeRec.ShapeMode;
			}
			// With no number 0 record, this is a plain shape file. Names are read now and
			// uppercased so shapes can be found by name, and Description is dropped so it can be
			// reloaded on demand.
			if (IsShapeFile)
			{
				hasNoNameEntry = IsShapeFile;
				for (i = 0; i < NumChars; i++)
				{
					ShapeDefinition record = FShxShapes[i];
					int index = 0;
					record.ShapeName = String.Empty;
					// заполняем поле Name !!!
					aReader.BaseStream.Seek(record.ShapeKey, SeekOrigin.Begin);
					byte[] array = aReader.ReadBytes(record.ShapeMode);
					for (int j = 0; j < record.ShapeMode; j++)
						record.Description = record.Description + (char)array[j];

					// The name is the text before the first NUL, capped at headerLength
					// characters.
					for (; record.Description[index] != Convert.ToChar(0) && index < headerLength; index++)
						record.ShapeName = record.ShapeName + Convert.ToChar(record.Description[index]);
					record.ShapeName = record.ShapeName.ToUpper();
					record.Description = null;
				}
			}
		}

		// Загрузка Big Shx-шрифта
		private void LoadBigFont(BinaryReader aReader)
		{
			hasExtendedHeader = false;
			int i, index;
			ShapeDefinition record;
			ushort shapeNumber, shapeLength;
			uint shapeOffset, position;
			uint count = 0;
			uint firstOffset = uint.MaxValue;

			// A BigFont header holds the shape count, then the number of code ranges, then each
			// range as its start and end values.
			aReader.BaseStream.Seek(27, SeekOrigin.Begin);
			FNumChars = aReader.ReadUInt16();
			FShxThirdFontNumCount = aReader.ReadUInt16();
			// Ranges are stored from row 1; the table grows when the file lists more ranges than
			// the 64 rows provided.
			if (FShxThirdFontNumCount >= FShxThirdFontNum.GetLength(0))
				FShxThirdFontNum = new ushort[FShxThirdFontNumCount + 1, 3];
			for (i = 1; i <= FShxThirdFontNumCount; i++)
			{
				FShxThirdFontNum[i, 1] = aReader.ReadUInt16();
				FShxThirdFontNum[i, 2] = aReader.ReadUInt16();
			}
			// Index entries take 8 bytes each: shape number, data length and absolute data offset.
			// The table ends where the first shape's data begins, so reading stops once the stream
			// passes the first entry's offset. The entry that crosses it is not kept.
			while (true)
			{
				shapeNumber = aReader.ReadUInt16();
				shapeLength = aReader.ReadUInt16();
				shapeOffset = aReader.ReadUInt32();
				if (count == 0)
					firstOffset = shapeOffset;
				position = (uint)aReader.BaseStream.Position;
				if (position > firstOffset) break;
				// After the first entry, number 0 marks an unused slot and is skipped.
				if (count > 0 && shapeNumber == 0) continue;

				record = new ShapeDefinition();
				record.ShapeName = "";
				record.Description = null;
				record.Vertices = null;
				record.AltVertices = null;
				FShxShapes.Add(record);
				record.ShapeMode = shapeLength;
				record.ShapeKey = shapeOffset;
				record.ShapeNumber = shapeNumber;
				if (shapeNumber == 0)
				{
					aReader.BaseStream.Seek(shapeOffset, SeekOrigin.Begin);
					byte[] TempBytes = aReader.ReadBytes(record.ShapeMode);
					for (int j = 0; j < record.ShapeMode; j++)
						record.Description = record.Description + (char)TempBytes[j];

					record.ShapeName = "";
					for (index = 0; index < record.Description.Length; index++)
					{
						if (record.Description[index] == 0) break;
						record.ShapeName = record.ShapeName + record.Description[index];
					}
					// Five bytes after the name's NUL mark an extended header: character height, a
					// byte not read here, embedding and character width. Example: a 3-character
					// name in a 9-byte record gives 9 - 3 - 1 = 5.
					if (shapeLength - index - 1 == 5)
					{
						hasExtendedHeader = true;
						FBigCharHeight = (byte)record.Description[index + 1];
						FEmbedding = (byte)record.Description[index + 3];
						FBigCharWidth = (byte)record.Description[index + 4];
					}
					else
					{
						// Otherwise the bytes after the name are above, below and embedding.
						FShxAbove = (byte)record.Description[index + 1];
						FShxBelow = (byte)record.Description[index + 2];
						FEmbedding = (byte)record.Description[index + 3];
					}
					// Return to the index table after reading the descriptor out of order.
					aReader.BaseStream.Position = position;
				}
				count++;
			}
			// The count now covers only the kept entries, and GetShapeNumber's binary search
			// relies on this sort by shape number.
			FNumChars = (ushort)count;
			FShxShapes.Sort(new ShapeNumberComparer());
		}

		// Загрузка UniFont-a
		private void LoadUniFont(BinaryReader aReader)
		{
			// In a UniFont the count is followed by the descriptor record, whose (number, length)
			// header is directly followed by its data.
			aReader.BaseStream.Seek(25, SeekOrigin.Begin);
			FNumChars = aReader.ReadUInt16();
			InitShapes(FShxShapes, false);

			ShapeDefinition record = FShxShapes[0];
			record.ShapeNumber = aReader.ReadUInt16();
			record.ShapeMode = aReader.ReadUInt16();
			int i, index;
			byte[] TempBytes = aReader.ReadBytes(record.ShapeMode);
			for (i = 0; i < record.ShapeMode; i++)
				record.Description = record.Description + (char)TempBytes[i];

			record.ShapeName = "";
			for (index = 0; index < record.Description.Length; index++)
			{
				if (record.Description[index] == 0) break;
				record.ShapeName = record.ShapeName + record.Description[index];
			}

			// Descriptor bytes after the name are above, below, embedding, then FBindex and FMode.
			FShxAbove = (byte)record.Description[index + 1];
			FShxBelow = (byte)record.Description[index + 2];
			FEmbedding = (byte)record.Description[index + 3];
			FBindex = (byte)record.Description[index + 4];
			FMode = (byte)record.Description[index + 5];

			// считываем номера фигур и смещения их описаний
			for (i = 1; i < FNumChars; i++)
			{
				// Each later record's data sits right after its 4-byte header, so ShapeKey is the
				// current position and the stream then skips the data. FNumChars includes the
				// descriptor, which is why the loop starts at 1.
				record = FShxShapes[i];
				record.ShapeNumber = aReader.ReadUInt16();
				record.ShapeMode = aReader.ReadUInt16();
				record.ShapeKey = (uint)aReader.BaseStream.Position;
				aReader.BaseStream.Position = record.ShapeKey + record.ShapeMode;
			}
			// Sorted by shape number for the binary search in GetShapeNumber.
			FShxShapes.Sort(new ShapeNumberComparer());
		}

		// Определение набора полей записи о фигуре
		private void InitShapes(CADCollection<ShapeDefinition> shxShapes, bool testFlag)
		{
			ShapeDefinition shape;
			// testFlag marks every entry of the direct-lookup table as absent (255) before it is
			// refilled.
			if (testFlag)
			{
				for (int i = 0; i < 256; i++)
				{
					FThirdFontNumIndex[i] = 255;
				}
			}
			// Creates FNumChars blank records, appended after whatever the collection already
			// holds.
			for (int i = 0; i < FNumChars; i++)
			{
				shape = new ShapeDefinition();
				shape.ShapeName = "";
				shape.Description = null;
				shape.Vertices = null;
				shape.AltVertices = null;
				shxShapes.Add(shape);
			}
		}
		#endregion
		// вывод вершин линейного изображения символа по его номеру с подчёркиванием и надчёркиванием
		private bool FillVertexList(ushort shapeNumber, double posX, double posY, bool vertical, bool backwards,
										bool underLine, bool overLine, CADCollection<SHXVertex> currentVertices,
										ref double tmpPosX, ref double tmpPosY)
		{
			double tmpScaleH = 1;
			// Draws one shape starting at (posX, posY) and returns its end point in
			// tmpPosX/tmpPosY. On failure those stay unchanged and no underline or overline is
			// added.
			double tmpScaleWidth = posX;
			double tmpLongerPartX = posY;
			SHXVertex Vertex = new SHXVertex();
			bool result = FillVertexListRaw(shapeNumber, ref tmpScaleWidth, ref tmpLongerPartX, ref tmpScaleH, vertical, backwards, currentVertices);
			if (!result)
			{
				return false;
			}
			tmpPosX = tmpScaleWidth;
			tmpPosY = tmpLongerPartX;

			// Подчёркивание шрифта :
			if (underLine)
			{
				Vertex.penDown = false;
				// Underline and overline span the glyph's advance, shifted left by 15% of it.
				// Example: start 0 and end 10 give -1.5 to 8.5; with Above 10 the underline sits
				// at -2 and the overline at 12.
				Vertex.X = posX - (tmpPosX - posX) * horizontalOffsetRatio;
				Vertex.Y = -FShxAbove * descentRatio;
				Vertex.bulge = 0;
				currentVertices.Add(Vertex);

				Vertex.penDown = true;
				Vertex.X = tmpPosX - (tmpPosX - posX) * horizontalOffsetRatio;
				Vertex.Y = posY - FShxAbove * descentRatio;
				Vertex.bulge = 0;
				currentVertices.Add(Vertex);
			}

			// Надчёркивание шрифта :
			if (overLine)
			{
				Vertex.penDown = false;
				Vertex.X = posX - (tmpPosX - posX) * horizontalOffsetRatio;
				Vertex.Y = posY + FShxAbove * (1 + descentRatio);
				Vertex.bulge = 0;
				currentVertices.Add(Vertex);

				Vertex.penDown = true;
				Vertex.X = tmpPosX - (tmpPosX - posX) * horizontalOffsetRatio;
				Vertex.Y = posY + FShxAbove * (1 + descentRatio);
				Vertex.bulge = 0;
				currentVertices.Add(Vertex);
			}
			return result;
		}

		// Рекурсивная подсистема обработки описаний фигур файла формата SHX
		private bool FillVertexListRaw(ushort shapeNumber, ref double posX, ref double posY,
										ref double shapeHeight, bool vertical, bool backwards,
										CADCollection<SHXVertex> currentVertices)
		{
			// Looks up the shape and, on first use, builds and caches its unit-scale template:
			// Vertices for horizontal text, AltVertices for vertical. The template is then
			// appended moved to (posX, posY) and scaled by shapeHeight. Returns false when the
			// shape is absent or draws nothing.
			int i;
			ShapeDefinition shape;
			CADCollection<SHXVertex> vertices;
			double TopY, BottomY, TopX, BottomX;
			bool outOfRange, isPointGenerator;
			SHXVertex newVertex = new SHXVertex();
			SHXVertex Vertex = new SHXVertex();

			i = GetShapeNumber(shapeNumber, FShxKind == SHXKinds.NormSHX);
			bool found = i >= 0;

			if (found)
			{
				shape = FShxShapes[i];
				// From here shapeNumber holds the record position, which is what the loaders and
				// SetPoly expect.
				shapeNumber = (ushort)i;
				if (vertical)
					vertices = shape.AltVertices;
				else
					vertices = shape.Vertices;
				if (vertices == null)
				{
					vertices = new CADCollection<SHXVertex>();
					// загрузка фигуры из файла:
					switch (FShxKind)
					{
						case SHXKinds.NormSHX:
							LoadStandardFigure(shapeNumber);
							break;
						case SHXKinds.UnicodeSHX:
							LoadUnicodeFigure(shapeNumber);
							break;
						case SHXKinds.BigSHX:
							LoadBigFigure(shapeNumber);
							break;
					}
					// Templates are built from origin (0, 0) at scale 1. SetPoly leaves the end
					// point in OffsetX/OffsetY and the final scale in ScaleX.
					shape.OffsetX = 0;
					shape.OffsetY = 0;
					shape.ScaleX = 1;
					if ((FShxKind == SHXKinds.BigSHX) && hasExtendedHeader)
					{
						found = SetPolyForBigFont(shapeNumber, ref shape.OffsetX, ref shape.OffsetY, ref shape.ScaleX, FBigCharWidth, FBigCharHeight, vertical, false, vertices);
					}
					else
						found = SetPoly(shapeNumber, ref shape.OffsetX, ref shape.OffsetY, ref shape.ScaleX, vertical, false, vertices);
					if (!found)
						ClearVertices(vertices);
					else if (vertical)
						shape.AltVertices = vertices;
					else
						shape.Vertices = vertices;
					if (found && (vertices.Count > 0))
					{
						TopY = -100000;
						BottomY = 100000;
						TopX = -100000;
						BottomX = 100000;

						Vertex = vertices[0];
						isPointGenerator = true;
						// Extents count only vertices joined by a pen-down segment, so moves alone
						// do not widen them. A shape with no pen-down segment, such as a space,
						// gets zero extents.
						for (i = 1; i < vertices.Count; i++)
						{
							SHXVertex tempVertex = vertices[i];
							if (tempVertex.penDown)
							{
								isPointGenerator = false;
								TopX = MaxOf(TopX, Vertex.X);
								BottomX = MinOf(BottomX, Vertex.X);

								TopY = MaxOf(TopY, Vertex.Y);
								BottomY = MinOf(BottomY, Vertex.Y);

								TopX = MaxOf(TopX, tempVertex.X);
								BottomX = MinOf(BottomX, tempVertex.X);

								TopY = MaxOf(TopY, tempVertex.Y);
								BottomY = MinOf(BottomY, tempVertex.Y);
							}
							Vertex = tempVertex;
						}

						if (isPointGenerator)
						{
							shape.ScaleY = 0;
							shape.Advance = 0;
							shape.Top = 0;
							shape.Bottom = 0;
						}
						else
						{
							// ScaleY holds the leftmost drawn X and Advance the rightmost;
							// MeasureText reads them that way.
							shape.ScaleY = BottomX;
							shape.Advance = TopX;
							shape.Top = TopY;
							shape.Bottom = BottomY;
						}
					}

					// The raw bytes are dropped once parsed, and the loaders read them from the
					// file again when needed.
					if (shape.Description != null) shape.Description = null;
				}

				// создание точек на основе шаблона вершин для обработки
				if (vertices.Count > 0)
				{
					outOfRange = Math.Abs(shape.Top) > 90000;
					for (i = 0; i < vertices.Count; i++)
					{
						newVertex.penDown = vertices[i].penDown;
						newVertex.bulge = vertices[i].bulge;
						newVertex.X = posX + vertices[i].X * shapeHeight;
						newVertex.Y = posY + vertices[i].Y * shapeHeight;
						currentVertices.Add(newVertex);
					}
					if (outOfRange && Math.Abs(shape.Top) > 90000)
					{
						shape.Top = 0;
						shape.Bottom = 0;
					}
					// The pen moves to the shape's end point. Any scale the shape multiplied in
					// carries over to the caller through shapeHeight.
					posX = posX + shape.OffsetX * shape.ScaleX;
					posY = posY + shape.OffsetY * shape.ScaleX;
					shapeHeight = shapeHeight * shape.ScaleX;
				}
				else
				{
					// An empty template counts as a failure.
					found = false;
				}
			}
			return found;
		}

		// процедура добавления точки со смещением от текущей позиции
		private void AddOffsetVertex(double aX, double aY, double aCoff, CADCollection<SHXVertex> gvertexList,
										ref double dECX, ref double dECY, bool penDown)
		{
			// The scaled offset is added to the running position held by reference, and the new
			// point is appended with the given pen state.
			dECX = dECX + aX * aCoff;
			dECY = dECY + aY * aCoff;
			SHXVertex vertex;
			vertex = new SHXVertex();
			vertex.penDown = penDown;
			vertex.X = dECX;
			vertex.Y = dECY;
			vertex.bulge = 0;
			gvertexList.Add(vertex);
		}

		// выдача очередного байта из описания шрифта (фигуры)
		private byte TakeByte(ref int N, ShapeDefinition shape)
		{
			N = N + 1;
			return (byte)shape.Description[N - 1];
		}

		// установка указателей на вершину фигуры
		private void SetDefinedPoint(CADCollection<SHXVertex> vertexList, double X, double Y)
		{
			SHXVertex newVertex;
			newVertex = new SHXVertex();
			newVertex.penDown = false;
			newVertex.X = X;
			newVertex.Y = Y;
			newVertex.bulge = 0;
			vertexList.Add(newVertex);
		}

		private void setDefinedPoint(double x, double y, double bulge, CADCollection<SHXVertex> vertexList, bool penDown)
		{
			SHXVertex newVertex;
			newVertex = new SHXVertex();
			newVertex.penDown = penDown;
			newVertex.X = x;
			newVertex.Y = y;
			newVertex.bulge = bulge;
			vertexList.Add(newVertex);
		}

		// процедура заполнения списка вершин фигуры и соответствующего bulge-векторного массива
		private bool SetPoly(ushort ForNumber, ref double PStartXPosition, ref double PStartYPosition,
								ref double SpaceBetweenStringsCoff, bool AVertical, bool ABackwards,
								CADCollection<SHXVertex> vertexList)
		{
			double PosX, PosY;
			bool FillFlag = false;
			ShapeDefinition shape;
			bool done = false;

			if (ForNumber > FShxShapes.Count - 1) return done;
			// Slots 1 to 3 hold pushed positions, with column 1 for X and column 2 for Y; slot 0
			// and column 0 stay unused, so at most three pushes may be outstanding at once.
			double[,] stackArray = new double[4, 3];
			ShapeDefinition source = FShxShapes[(int)ForNumber];
			// The bytes are read from a clone, while the stored record gets its extents reset to
			// sentinels. FillVertexListRaw overwrites them from the finished list when that list
			// is not empty.
			shape = (ShapeDefinition)source.Clone();
			source.Top = -100000;
			source.Bottom = 100000;
			source.Advance = 0;
			PosX = PStartXPosition;
			PosY = PStartYPosition;
			// Every shape's list opens with a pen-up move to the start point.
			AddOffsetVertex(0, 0, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);

			bool VoidFlag = false;
			bool MinusFlag, StopFlag;
			int StackPTR = 0;
			int N = shape.Index;
			// Drawing then starts with the pen down unless a 2 command lifts it.
			FillFlag = true;
			// N indexes Description, starting at Index, just past the name's NUL. ShapeMode is the
			// record's full byte length, so the loop also ends at the end of the data when no 0
			// command appears.
			while (N < shape.ShapeMode)
			{
				int bt, Fragment1, Fragment2_7, Fragment3, OffsetStartArc, OffsetEndArc, HRParam;
				byte b = TakeByte(ref N, shape);
				ushort RParam;
				sbyte XC, YC;
				double Radius, TempX1, TempY1, Bulge, VTempX1, VTempY1, SizeShape;
				// Bytes below 16 are commands, some followed by operand bytes; a byte of 16 or
				// more is a single vector.
				if (b < 16)
				{
					double Temp, ArcAngle1, ArcAngle2, ArcAngleBegin, ArcAngleEnd, StartAngle, EndAngle, diffAngle;
					switch (b)
					{
						case 0:
							done = true; // конец описания фигуры
							PStartXPosition = PosX;
							PStartYPosition = PosY;
							return done;
						case 1:
							if (!VoidFlag) FillFlag = true; // опустить перо
							break;
						case 2:
							if (!VoidFlag) FillFlag = false; // поднять перо
							break;
						case 3:
							b = TakeByte(ref N, shape); // divide next byte by scale SpaceBetweenStringsCoff
							// A zero operand is skipped, leaving the scale unchanged.
							if (!VoidFlag && (b != 0))
								SpaceBetweenStringsCoff = SpaceBetweenStringsCoff / b;
							break;
						case 4:
							b = TakeByte(ref N, shape); // multiply by scale
							if (!VoidFlag)
								SpaceBetweenStringsCoff = SpaceBetweenStringsCoff * b;
							break;
						case 5:
							// Это push :
							if (!VoidFlag)
							{
								StackPTR++;
								stackArray[StackPTR, 1] = PosX; // кладём в стек
								stackArray[StackPTR, 2] = PosY;
							}
							break;
						case 6:
							// Это pop :
							if (!VoidFlag)
							{
								PosX = stackArray[StackPTR, 1]; // достаём из стека
								PosY = stackArray[StackPTR, 2];
								StackPTR--;
								SetDefinedPoint(vertexList, PosX, PosY);
							}
							break;
						case 7:
							// рисует вложенную фигуру
							b = TakeByte(ref N, shape);
							// UniFont subshape numbers take two bytes, high byte first, so 0x12
							// then 0x34 gives 0x1234; other kinds use one byte.
							if (FShxKind == SHXKinds.UnicodeSHX)
							{
								RParam = (ushort)(256 * b);
								b = TakeByte(ref N, shape);
								RParam += b;
							}
							else
								RParam = b;

							if (!VoidFlag)
							{
								// The scale is passed by reference, so a scale change made inside
								// the subshape stays in force after it returns.
								done = FillVertexListRaw(RParam, ref PosX, ref PosY, ref SpaceBetweenStringsCoff, AVertical, ABackwards, vertexList);
								if (!done) return done;
							}
							break;
						case 8:
							XC = (sbyte)TakeByte(ref N, shape);
							b = TakeByte(ref N, shape);
							YC = (sbyte)b;
							if (!VoidFlag)
							{
								AddOffsetVertex(XC, YC, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							}
							break;
						case 9:
							// Этот оператор рисует точки с координатами, указанными сразу за ним
							XC = (sbyte)TakeByte(ref N, shape);
							b = TakeByte(ref N, shape);
							YC = (sbyte)b;
							// Displacement pairs repeat until a (0, 0) pair, which ends the list
							// and draws nothing.
							while (XC != 0 || YC != 0)
							{
								if (!VoidFlag)
								{
									AddOffsetVertex(XC, YC, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
								}
								XC = (sbyte)TakeByte(ref N, shape);
								b = TakeByte(ref N, shape);
								YC = (sbyte)b;
							}
							break;
						case 10:
							// получить вершину вектора кривой и величину выпуклости (или впадины)
							Radius = TakeByte(ref N, shape) * SpaceBetweenStringsCoff;
							b = TakeByte(ref N, shape);
							if (!VoidFlag)
							{
								// Bit 7 of the flags byte marks a clockwise arc. Of the rest, the
								// high nibble is the start octant and the low nibble the octant
								// count, each octant being 45 degrees.
								MinusFlag = Convert.ToBoolean(b & 128);
								if (MinusFlag) bt = b - 128; // отнимаем 128, если с флагом.
								else bt = b;
								bt = Math.Abs(bt);
								Fragment1 = bt / 16;	// начальный октант дуги
								Fragment2_7 = bt % 16;	// количество октантов дуги
								if (MinusFlag)
									Fragment3 = Fragment1 - Fragment2_7;
								else
									Fragment3 = Fragment1 + Fragment2_7;
								// The arc centre is the current point moved back by the radius
								// along the start-octant direction.
								TempX1 = PosX - Radius * Math.Cos(Fragment1 * Math.PI / 4);
								TempY1 = PosY - Radius * Math.Sin(Fragment1 * Math.PI / 4);
								// The bulge is tan of a quarter of the swept angle: two octants
								// sweep 90 degrees, giving tan(22.5°) ≈ 0.414.
								if (Fragment2_7 != 0)
								{
									if (MinusFlag)
										Bulge = -Math.Tan(Fragment2_7 * Math.PI / 16);
									else
										Bulge = Math.Tan(Fragment2_7 * Math.PI / 16);
									PosX = TempX1 + Radius * Math.Cos(Fragment3 * Math.PI / 4);
									PosY = TempY1 + Radius * Math.Sin(Fragment3 * Math.PI / 4);
									setDefinedPoint(PosX, PosY, Bulge, vertexList, FillFlag);
								}
								else
								{
									// A count of zero means a full circle. It is emitted as two
									// half-circle segments with bulge magnitude 1, one to the
									// opposite point and one back to the start.
									if (MinusFlag)
									{
										Bulge = 1; Fragment3 = Fragment1 - 4;
									}
									else
									{
										Bulge = -1; Fragment3 = Fragment1 + 4;
									}
									VTempX1 = PosX;
									VTempY1 = PosY;
									PosX = TempX1 + Radius * Math.Cos(Fragment3 * Math.PI / 4);
									PosY = TempY1 + Radius * Math.Sin(Fragment3 * Math.PI / 4);
									setDefinedPoint(PosX, PosY, Bulge, vertexList, FillFlag);
									PosX = VTempX1;
									PosY = VTempY1;
									setDefinedPoint(PosX, PosY, Bulge, vertexList, FillFlag);
								}
							}
							break;
						case 11:
							// Дуга, заданная долями октанта
							OffsetStartArc = TakeByte(ref N, shape);
							OffsetEndArc = TakeByte(ref N, shape);
							HRParam = TakeByte(ref N, shape);
							// The radius is 16 bits stored high byte first, so 0x01 then 0x02
							// gives 258 before scaling.
							Radius = (HRParam * 256 + TakeByte(ref N, shape)) * SpaceBetweenStringsCoff;
							b = TakeByte(ref N, shape);
							if (!VoidFlag)
							{
								MinusFlag = Convert.ToBoolean(b & 128);
								if (MinusFlag) bt = b - 128;
								else bt = b;
								Fragment1 = bt / 16;
								Fragment2_7 = bt % 16;
								ArcAngle1 = 45 * Fragment1;
								// The sweep is count-1 whole octants plus the end offset; a count
								// of 0 is taken as 8.
								if (Fragment2_7 == 0) Fragment2_7 = 8;
								ArcAngle2 = 45d * (Fragment2_7 - 1);
								// Offsets are in 256ths of an octant, converted to whole degrees
								// rounded up: an offset of 128 is 22.5 degrees, rounded to 23.
								Temp = OffsetStartArc * 45d / 256d;
								ArcAngleBegin = Math.Ceiling(Temp);
								Temp = OffsetEndArc * 45d / 256d;
								ArcAngleEnd = Math.Ceiling(Temp);
								// An end offset of 0 counts as a whole octant of 45 degrees.
								if (ArcAngleEnd < 0.9)
									ArcAngleEnd = 45;

								if (MinusFlag)
									StartAngle = ArcAngle1 - ArcAngleBegin;
								else
									StartAngle = ArcAngle1 + ArcAngleBegin;
								StartAngle = StartAngle * Math.PI / 180;

								Temp = ArcAngle2 + ArcAngleEnd;
								if (MinusFlag)
									EndAngle = ArcAngle1 - Temp;
								else
									EndAngle = ArcAngle1 + Temp;
								EndAngle = EndAngle * Math.PI / 180;

								diffAngle = EndAngle - StartAngle;
								PosX += Radius * (Math.Cos(EndAngle) - Math.Cos(StartAngle));
								PosY += Radius * (Math.Sin(EndAngle) - Math.Sin(StartAngle));
								// Only the end point is emitted. Its bulge, tan of a quarter of
								// the sweep, carries the curve from the previous point.
								Bulge = Math.Tan(0.25 * diffAngle);
								setDefinedPoint(PosX, PosY, Bulge, vertexList, FillFlag);
							}
							break;
						case 12:
							// дуга, заданная смещением и выпуклостью
							XC = (sbyte)TakeByte(ref N, shape);
							YC = (sbyte)TakeByte(ref N, shape);
							b = TakeByte(ref N, shape);
							// The bulge byte is signed and divided by 127: 127 gives 1, a half
							// circle, and -64 gives about -0.504.
							Bulge = (sbyte)b / 127d;
							if (!VoidFlag)
							{
								PosX += XC * SpaceBetweenStringsCoff;
								PosY += YC * SpaceBetweenStringsCoff;
								setDefinedPoint(PosX, PosY, Bulge, vertexList, FillFlag);
							}
							break;
						case 13:
							// последовательность дуг, заданных смещением и выпуклостью
							do
							{
								XC = (sbyte)TakeByte(ref N, shape);
								b = TakeByte(ref N, shape);
								YC = (sbyte)b;
								StopFlag = XC == 0 && YC == 0;
								if (StopFlag) break;
								b = TakeByte(ref N, shape);
								Bulge = (sbyte)b / 127d;
								PosX += XC * SpaceBetweenStringsCoff;
								PosY += YC * SpaceBetweenStringsCoff;
								if (!VoidFlag)
								{
									setDefinedPoint(PosX, PosY, Bulge, vertexList, FillFlag);
								}
							} while (true);
							break;
						case 14:
							VoidFlag = !AVertical; // код 0x0E - следующая команда выполняется только для вертикального текста
							break;
					}
					// Any command other than 14 clears the flag, so code 14 suppresses exactly one
					// following command. That command's operand bytes are still consumed, which
					// keeps N in step with the data.
					if (b != 14)
						VoidFlag = false;
				}
				else
					if (VoidFlag)
					VoidFlag = false;
				else
				{
					// старшие 4 бита - длина вектора, младшие 4 бита - направление
					SizeShape = b / 16;
					// A byte of 16 or more is one vector: the high nibble is its length and the
					// low nibble one of 16 directions counted anticlockwise from +X, where odd
					// directions take half a unit on the minor axis. For example 0x34 moves (0, 3)
					// and 0x21 moves (2, 1), both before scaling.
					switch (b % 16)
					{
						case 0:
							AddOffsetVertex(SizeShape, 0, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 1:
							AddOffsetVertex(SizeShape, SizeShape / 2d, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 2:
							AddOffsetVertex(SizeShape, SizeShape, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 3:
							AddOffsetVertex(SizeShape / 2d, SizeShape, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 4:
							AddOffsetVertex(0, SizeShape, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 5:
							AddOffsetVertex(-SizeShape / 2d, SizeShape, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 6:
							AddOffsetVertex(-SizeShape, SizeShape, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 7:
							AddOffsetVertex(-SizeShape, SizeShape / 2d, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 8:
							AddOffsetVertex(-SizeShape, 0, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 9:
							AddOffsetVertex(-SizeShape, -SizeShape / 2d, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 10:
							AddOffsetVertex(-SizeShape, -SizeShape, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 11:
							AddOffsetVertex(-SizeShape / 2d, -SizeShape, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 12:
							AddOffsetVertex(0, -SizeShape, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 13:
							AddOffsetVertex(SizeShape / 2d, -SizeShape, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 14:
							AddOffsetVertex(SizeShape, -SizeShape, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 15:
							AddOffsetVertex(SizeShape, -SizeShape / 2d, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
					}
				}
			}

			done = true;
			PStartXPosition = PosX;
			PStartYPosition = PosY;
			return done;
		}

		// процедура заполнения списка вершин фигуры для Big Font-ов с расширенным заголовком
		private bool SetPolyForBigFont(ushort ForNumber, ref double PStartXPosition, ref double PStartYPosition,
							ref double SpaceBetweenStringsCoff, byte AFontK, byte AFontP, bool AVertical,
							bool ABackwards, CADCollection<SHXVertex> vertexList)
		{
			double PosX, PosY;
			bool FillFlag = false;
			ShapeDefinition shape;
			bool done = false;

			if (ForNumber > FShxShapes.Count - 1) return done;
			double[,] stackArray = new double[4, 3];
			// Устанавливаем указатель на первый байт описания фигуры
			ShapeDefinition source = FShxShapes[(int)ForNumber];
			shape = (ShapeDefinition)source.Clone();
			source.Top = -100000;
			source.Bottom = 100000;
			source.Advance = 0;
			PosX = PStartXPosition;
			PosY = PStartYPosition;
			AddOffsetVertex(0, 0, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);

			bool VoidFlag = false;
			bool MinusFlag, StopFlag;
			int StackPTR = 0;
			int N = shape.Index;
			FillFlag = true;
			while (N < shape.ShapeMode)
			{
				int bt, Fragment1, Fragment2_7, Fragment3, OffsetStartArc, OffsetEndArc, HRParam;
				double SizeShape;
				byte b = TakeByte(ref N, shape);
				if (b < 16)
				{
					ushort RParam;
					sbyte XC, YC;
					double Radius, TempX1, TempY1, Bulge, VTempX1, VTempY1;
					double Temp, ArcAngle1, ArcAngle2, ArcAngleBegin, ArcAngleEnd, StartAngle, EndAngle, diffAngle;
					byte OriginX, OriginY, SubWidth, SubHeight;
					switch (b)
					{
						case 0:
							done = true; // конец описания фигуры
							PStartXPosition = PosX;
							PStartYPosition = PosY;
							return done;
						case 1:
							if (!VoidFlag) FillFlag = true; // опустить перо
							break;
						case 2:
							if (!VoidFlag) FillFlag = false; // поднять перо
							break;
						case 3:
							b = TakeByte(ref N, shape); // divide next byte by scale SpaceBetweenStringsCoff
							if (!VoidFlag && (b != 0))
								SpaceBetweenStringsCoff = SpaceBetweenStringsCoff / b;
							break;
						case 4:
							b = TakeByte(ref N, shape); // next byte scales SpaceBetweenStringsCoff
							if (!VoidFlag)
								SpaceBetweenStringsCoff = SpaceBetweenStringsCoff * b;
							break;
						case 5:
							// Это push :
							if (!VoidFlag)
							{
								StackPTR++;
								stackArray[StackPTR, 1] = PosX; // кладём в стек
								stackArray[StackPTR, 2] = PosY;
							}
							break;
						case 6:
							// Это pop :
							if (!VoidFlag)
							{
								PosX = stackArray[StackPTR, 1]; // достаём из стека
								PosY = stackArray[StackPTR, 2];
								StackPTR--;
								SetDefinedPoint(vertexList, PosX, PosY);
							}
							break;
						case 7:
							// рисует вложенную фигуру
							b = TakeByte(ref N, shape);
							// With an extended header, the subshape number is read from the two
							// bytes after the one already taken, high byte first. Origin X, origin
							// Y, width and height bytes follow.
							if (FShxKind == SHXKinds.BigSHX && hasExtendedHeader)
							{
								b = TakeByte(ref N, shape);
								RParam = (ushort)(256 * b);
								b = TakeByte(ref N, shape);
								RParam += b;
								OriginX = TakeByte(ref N, shape);
								OriginY = TakeByte(ref N, shape);
								SubWidth = TakeByte(ref N, shape);
								SubHeight = TakeByte(ref N, shape);
								// The pen jumps to the origin scaled by the current factor; this
								// replaces the position rather than adding to it.
								PosX = OriginX * SpaceBetweenStringsCoff; // подвинуть точку пера на новую начальную позицию
								PosY = OriginY * SpaceBetweenStringsCoff;
								int SubIndex = GetShapeNumber(RParam, false);
								if (SubIndex < 0) return false;
								// The subshape's bytes are loaded only if absent and cleared again
								// afterwards, so a Description already present is left in place.
								bool SubLoad = FShxShapes[SubIndex].Description == null;
								if (SubLoad) LoadBigFigure((ushort)SubIndex);
								done = SetPolyForBigFont((ushort)SubIndex, ref PosX, ref PosY, ref SpaceBetweenStringsCoff, SubWidth, SubHeight,
												AVertical, ABackwards, vertexList);
								if (SubLoad) FShxShapes[SubIndex].Description = null;
								if (!done) return done;
							}
							else
							{
								// Without an extended header, BigFont and UniFont subshape numbers
								// take two bytes, high byte first.
								if (FShxKind == SHXKinds.UnicodeSHX || FShxKind == SHXKinds.BigSHX)
								{
									RParam = (ushort)(256 * b);
									b = TakeByte(ref N, shape);
									RParam += b;
								}
								else
									RParam = b;

								if (!VoidFlag)
								{
									done = FillVertexListRaw(RParam, ref PosX, ref PosY, ref SpaceBetweenStringsCoff, AVertical, ABackwards, vertexList);
									if (!done) return done;
								}
							}
							break;
						case 8:
							XC = (sbyte)TakeByte(ref N, shape);
							b = TakeByte(ref N, shape);
							YC = (sbyte)b;
							if (!VoidFlag)
							{
								AddOffsetVertex(XC, YC, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							}
							break;
						case 9:
							// Этот оператор рисует точки с координатами, указанными сразу за ним
							XC = (sbyte)TakeByte(ref N, shape);
							b = TakeByte(ref N, shape);
							YC = (sbyte)b;
							while (XC != 0 || YC != 0)
							{
								if (!VoidFlag)
								{
									AddOffsetVertex(XC, YC, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
								}
								XC = (sbyte)TakeByte(ref N, shape);
								b = TakeByte(ref N, shape);
								YC = (sbyte)b;
							}
							break;
						case 10:
							// получить вершину вектора кривой и величину выпуклости (или впадины)
							Radius = TakeByte(ref N, shape) * SpaceBetweenStringsCoff;
							b = TakeByte(ref N, shape);
							if (!VoidFlag)
							{
								MinusFlag = Convert.ToBoolean(b & 128);
								if (MinusFlag) bt = b - 128; // отнимаем 128, если с флагом.
								else bt = b;
								bt = Math.Abs(bt);
								Fragment1 = bt / 16;	// начальный октант дуги
								Fragment2_7 = bt % 16;	// количество октантов дуги
								if (MinusFlag)
									Fragment3 = Fragment1 - Fragment2_7;
								else
									Fragment3 = Fragment1 + Fragment2_7;
								TempX1 = PosX - Radius * Math.Cos(Fragment1 * Math.PI / 4);
								TempY1 = PosY - Radius * Math.Sin(Fragment1 * Math.PI / 4);
								if (Fragment2_7 != 0)
								{
									if (MinusFlag)
										Bulge = -Math.Tan(Fragment2_7 * Math.PI / 16);
									else
										Bulge = Math.Tan(Fragment2_7 * Math.PI / 16);
									PosX = TempX1 + Radius * Math.Cos(Fragment3 * Math.PI / 4);
									PosY = TempY1 + Radius * Math.Sin(Fragment3 * Math.PI / 4);
									setDefinedPoint(PosX, PosY, Bulge, vertexList, FillFlag);
								}
								else
								{
									if (MinusFlag)
									{
										Bulge = 1; Fragment3 = Fragment1 - 4;
									}
									else
									{
										Bulge = -1; Fragment3 = Fragment1 + 4;
									}
									VTempX1 = PosX;
									VTempY1 = PosY;
									PosX = TempX1 + Radius * Math.Cos(Fragment3 * Math.PI / 4);
									PosY = TempY1 + Radius * Math.Sin(Fragment3 * Math.PI / 4);
									setDefinedPoint(PosX, PosY, Bulge, vertexList, FillFlag);
									PosX = VTempX1;
									PosY = VTempY1;
									setDefinedPoint(PosX, PosY, Bulge, vertexList, FillFlag);
								}
							}
							break;
						case 11:
							// Дуга, заданная долями октанта
							OffsetStartArc = TakeByte(ref N, shape);
							OffsetEndArc = TakeByte(ref N, shape);
							HRParam = TakeByte(ref N, shape);
							Radius = (HRParam * 256 + TakeByte(ref N, shape)) * SpaceBetweenStringsCoff;
							b = TakeByte(ref N, shape);
							if (!VoidFlag)
							{
								MinusFlag = Convert.ToBoolean(b & 128);
								if (MinusFlag) bt = b - 128;
								else bt = b;
								Fragment1 = bt / 16;
								Fragment2_7 = bt % 16;
								ArcAngle1 = 45 * Fragment1;
								if (Fragment2_7 == 0) Fragment2_7 = 8;
								ArcAngle2 = 45d * (Fragment2_7 - 1);
								Temp = OffsetStartArc * 45d / 256d;
								ArcAngleBegin = Math.Ceiling(Temp);
								Temp = OffsetEndArc * 45d / 256d;
								ArcAngleEnd = Math.Ceiling(Temp);
								if (ArcAngleEnd < 0.9) ArcAngleEnd = 45;

								if (MinusFlag)
									StartAngle = ArcAngle1 - ArcAngleBegin;
								else
									StartAngle = ArcAngle1 + ArcAngleBegin;
								StartAngle = StartAngle * Math.PI / 180;

								Temp = ArcAngle2 + ArcAngleEnd;
								if (MinusFlag)
									EndAngle = ArcAngle1 - Temp;
								else
									EndAngle = ArcAngle1 + Temp;
								EndAngle = EndAngle * Math.PI / 180;

								diffAngle = EndAngle - StartAngle;
								PosX += Radius * (Math.Cos(EndAngle) - Math.Cos(StartAngle));
								PosY += Radius * (Math.Sin(EndAngle) - Math.Sin(StartAngle));
								Bulge = Math.Tan(0.25 * diffAngle);
								setDefinedPoint(PosX, PosY, Bulge, vertexList, FillFlag);
							}
							break;
						case 12:
							// дуга, заданная смещением и выпуклостью
							XC = (sbyte)TakeByte(ref N, shape);
							YC = (sbyte)TakeByte(ref N, shape);
							b = TakeByte(ref N, shape);
							Bulge = (sbyte)b / 127d;
							if (!VoidFlag)
							{
								PosX += XC * SpaceBetweenStringsCoff;
								PosY += YC * SpaceBetweenStringsCoff;
								setDefinedPoint(PosX, PosY, Bulge, vertexList, FillFlag);
							}
							break;
						case 13:
							// последовательность дуг, заданных смещением и выпуклостью
							do
							{
								XC = (sbyte)TakeByte(ref N, shape);
								b = TakeByte(ref N, shape);
								YC = (sbyte)b;
								StopFlag = XC == 0 && YC == 0;
								if (StopFlag) break;
								b = TakeByte(ref N, shape);
								Bulge = (sbyte)b / 127d;
								PosX += XC * SpaceBetweenStringsCoff;
								PosY += YC * SpaceBetweenStringsCoff;
								if (!VoidFlag)
								{
									setDefinedPoint(PosX, PosY, Bulge, vertexList, FillFlag);
								}
							} while (true);
							break;
						case 14:
							VoidFlag = !AVertical; // код 0x0E - следующая команда выполняется только для вертикального текста
							break;
					}
					if (b != 14)
						VoidFlag = false;
				}
				else
					if (VoidFlag)
					VoidFlag = false;
				else
				{
					// старшие 4 бита - длина вектора, младшие 4 бита - направление
					SizeShape = b / 16;
					// Same vector directions as in SetPoly.
					switch (b % 16)
					{
						case 0:
							AddOffsetVertex(SizeShape, 0, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 1:
							AddOffsetVertex(SizeShape, SizeShape / 2, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 2:
							AddOffsetVertex(SizeShape, SizeShape, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 3:
							AddOffsetVertex(SizeShape / 2, SizeShape, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 4:
							AddOffsetVertex(0, SizeShape, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 5:
							AddOffsetVertex(-SizeShape / 2, SizeShape, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 6:
							AddOffsetVertex(-SizeShape, SizeShape, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 7:
							AddOffsetVertex(-SizeShape, SizeShape / 2, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 8:
							AddOffsetVertex(-SizeShape, 0, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 9:
							AddOffsetVertex(-SizeShape, -SizeShape / 2, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 10:
							AddOffsetVertex(-SizeShape, -SizeShape, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 11:
							AddOffsetVertex(-SizeShape / 2, -SizeShape, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 12:
							AddOffsetVertex(0, -SizeShape, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 13:
							AddOffsetVertex(SizeShape / 2, -SizeShape, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 14:
							AddOffsetVertex(SizeShape, -SizeShape, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
						case 15:
							AddOffsetVertex(SizeShape, -SizeShape / 2, SpaceBetweenStringsCoff, vertexList, ref PosX, ref PosY, FillFlag);
							break;
					}
				}
			}

			done = true;
			PStartXPosition = PosX;
			PStartYPosition = PosY;
			return done;
		}

		//========================= вспомогательные процедуры класса ========================================
		// попадает ли байт в один из диапазонов кодов BigFont?
		internal bool IsInByteRange(byte AThirdFontNum)
		{
			// Ranges are rows 1 to FShxThirdFontNumCount, bounds inclusive.
			for (int i = 1; i <= FShxThirdFontNumCount; i++)
			{
				if (AThirdFontNum >= FShxThirdFontNum[i, 1] && AThirdFontNum <= FShxThirdFontNum[i, 2])
				{
					return true;
				}
			}
			return false;
		}

		// попадает ли старший байт кода в один из диапазонов кодов BigFont?
		internal bool IsInWideRange(ushort aCode)
		{
			// Only the high byte is tested, so 0x8140 is checked as 0x81.
			int i; byte FontNum = (byte)(aCode >> 8);
			for (i = 1; i <= FShxThirdFontNumCount; i++)
			{
				if (FontNum >= FShxThirdFontNum[i, 1] && FontNum <= FShxThirdFontNum[i, 2])
				{
					return true;
				}
			}
			return false;
		}

		// Построение вершин фигуры с масштабированием и переносом в заданную точку
		private bool FillScaledVertexList(ushort shapeNumber, double SPX, double SPY, double VScale,
							bool VertFlags, bool Backwards, bool AUnderLine, bool AOverLine,
							CADCollection<SHXVertex> vertexList, ref double TempX, ref double TempY)
		{
			// Builds the shape at the origin, then scales it by VScale and moves it to (SPX, SPY).
			// This brings main-font glyphs to the big font's height: Above 10 against a big-font
			// Above of 30 gives VScale 3.
			CADCollection<SHXVertex> gvertexList = new CADCollection<SHXVertex>();
			try
			{
				SHXVertex newVertex;
				bool result = FillVertexList(shapeNumber, 0, 0, VertFlags, Backwards, AUnderLine, AOverLine, gvertexList, ref TempX, ref TempY);
				if (gvertexList.Count > 0)
				{
					for (int i = 0; i < gvertexList.Count; i++)
					{
						newVertex = gvertexList[i];
						newVertex.X = SPX + newVertex.X * VScale;
						newVertex.Y = SPY + newVertex.Y * VScale;
						vertexList.Add(newVertex);
					}
					TempX = SPX + TempX * VScale;
					TempY = SPY + TempY * VScale;
				}
				return result;
			}
			finally
			{
				gvertexList.Clear();
			}
		}

		// Загрузка описания фигуры шрифта .SHX
		private void LoadStandardFigure(ushort shapeIndex)
		{
			// shapeIndex is a position in FShxShapes; each call opens the file anew.
			if (!File.Exists(FShxFileName)) return;
			if (shapeIndex > FShxShapes.Count - 1) return;
			int i;
			ShapeDefinition shape = FShxShapes[(int)shapeIndex];
			FileStream AStream = File.OpenRead(FShxFileName);
			BinaryReader aReader = new BinaryReader(AStream);
			aReader.BaseStream.Position = shape.ShapeKey;
			byte[] TempBytes = aReader.ReadBytes(shape.ShapeMode);
			// Bytes are appended to Description, so it must be null on entry; FillVertexListRaw
			// clears it after parsing. Index is then set just past the name's NUL, where the
			// commands start.
			for (i = 0; i < shape.ShapeMode; i++)
				shape.Description = shape.Description + (char)TempBytes[i];
			shape.ShapeName = "";
			for (i = 0; i < shape.Description.Length; i++)
			{
				if (shape.Description[i] == 0) break;
				shape.ShapeName = shape.ShapeName + shape.Description[i];
			}
			shape.Index = i + 1;
			aReader.Close();
			AStream.Close();
		}

		// Загрузка описания фигуры шрифта UniFont
		private void LoadUnicodeFigure(ushort shapeIndex)
		{
			if (!File.Exists(FShxFileName)) return;
			if (shapeIndex > FShxShapes.Count - 1) return;
			int i;
			ShapeDefinition shape;
			FileStream AStream = File.OpenRead(FShxFileName);
			BinaryReader aReader = new BinaryReader(AStream);
			// Same record layout and preconditions as LoadStandardFigure.
			shape = FShxShapes[(int)shapeIndex];
			aReader.BaseStream.Position = shape.ShapeKey;
			byte[] TempBytes = aReader.ReadBytes(shape.ShapeMode);
			for (int j = 0; j < shape.ShapeMode; j++)
				shape.Description = shape.Description + (char)TempBytes[j];
			shape.ShapeName = "";
			for (i = 0; i < shape.Description.Length; i++)
			{
				if (shape.Description[i] == 0) break;
				shape.ShapeName = shape.ShapeName + shape.Description[i];
			}
			shape.Index = i + 1;
			aReader.Close();
			AStream.Close();
		}

		// Загрузка описания фигуры шрифта BigFont
		private void LoadBigFigure(ushort shapeIndex)
		{
			if (!File.Exists(FShxFileName)) return;
			if (shapeIndex > FShxShapes.Count - 1) return;
			int i;
			ShapeDefinition shape;
			FileStream AStream = File.OpenRead(FShxFileName);
			BinaryReader aReader = new BinaryReader(AStream);
			// Same record layout and preconditions as LoadStandardFigure.
			shape = FShxShapes[(int)shapeIndex];
			AStream.Position = shape.ShapeKey;
			byte[] TempBytes = aReader.ReadBytes(shape.ShapeMode);
			for (int j = 0; j < shape.ShapeMode; j++)
				shape.Description = shape.Description + (char)TempBytes[j];
			shape.ShapeName = "";
			for (i = 0; i < shape.Description.Length; i++)
			{
				if (shape.Description[i] == 0) break;
				shape.ShapeName = shape.ShapeName + shape.Description[i];
			}
			shape.Index = i + 1;
			aReader.Close();
			AStream.Close();
		}

		private static void ClearVertices(CADCollection<SHXVertex> vertices)
		{
			if (vertices == null) return;
			vertices.Clear();
		}

		private static double MaxOf(double a, double b)
		{
			if (a > b) return a;
			return b;
		}

		private static double MinOf(double a, double b)
		{
			if (a < b) return a;
			return b;
		}

		//============================================================================
		// Процедура локализации номера фигуры в массиве фигур
		private int GetShapeNumber(ushort L_Char, bool TestFlag)
		{
			int a, b, m, d;

			int result = -1;

			// For NormSHX the lookup goes directly through FThirdFontNumIndex, so only codes 1 to
			// 255 can be found. Other kinds use binary search, which needs the first FNumChars
			// records sorted by ShapeNumber. The result is a position in FShxShapes, not a shape
			// number, or -1 when absent.
			if (TestFlag)
			{
				if (L_Char < 1 || L_Char > 255)
					return result;
				result = FThirdFontNumIndex[(int)L_Char];
				if (result == 255) result = -1;
				return result;
			}

			a = 0;
			b = FNumChars - 1;

			while (a <= b)
			{
				m = (a + b) >> 1;
				d = FShxShapes[m].ShapeNumber;
				if (d < L_Char)
					a = m + 1;
				else
				{
					b = m - 1;
					if (d == L_Char)
					{
						result = m;
						return result;
					}
				}
			}
			return result;
		}

		// Построение списка вершин для формирования изображения текста шрифтом, заданным по имени
		internal static void MeasureFontText(SHXFontList shxList, String ANormStr, String AStr, String ANumStr, bool AVertical, bool AUpsideDown,
								CADCollection<SHXVertex> AVertices, FontStyle aFontStyle, ref double AAbove, ref double ABelow,
								ref double OffsetX, ref double OffsetY, ref double ATextLength, ref double ATextHeight)
		{
			int ifiIndex = 0, j;
			double TempH = 0, TempW = 0;
			SHXFont AShapeFile;
			string SHXFontFileName = "";
			bool AIsBigFont = false;

			FindFontIndex(shxList.FontNames, ANormStr, ref ifiIndex);
			if (ifiIndex < 0)
			{
				for (j = 0; j < shxList.SearchPath.Count; j++)
				{
					// Only the file name after the last backslash is searched for, uppercased.
					string TempStr = SHXFontList.FindFile(shxList.SearchPath[j], ANormStr.Substring(ANormStr.LastIndexOf('\\') + 1).ToUpper());
					if (TempStr != null)
					{
						SHXFontFileName = TempStr;
						break;
					}
				}
				if (SHXFontFileName == "")
				{
					SHXFontFileName = shxList.DefaultFontPath; // подставить SHX-шрифт по умолчанию
				}
				AShapeFile = new SHXFont(SHXFontFileName);
				if (!AShapeFile.Load())
				{
					AShapeFile = null;
					return;
				}
				// а также расширить список сведений о загруженных шрифтах
				shxList.SearchedFonts[ANormStr.ToUpper()] = shxList.Fonts.Add(AShapeFile);
				shxList.FontNames.Add(ANormStr.ToUpper());
			}
			else
			{
				// ссылка на класс описаний шрифта
				AShapeFile = shxList.Fonts[ifiIndex] as SHXFont;
				shxList.SearchedFonts[ANormStr.ToUpper()] = ifiIndex;
			}
			if (AShapeFile == null) return;

			// Построение текста на основе описаний фигур в выбранном шрифте
			DrawStringWithFont(AShapeFile, null, AStr, ANumStr, AVertical, AUpsideDown, aFontStyle, ref TempW, ref TempH, AVertices, ref AIsBigFont);

			AAbove = AShapeFile.FShxAbove;
			ABelow = AShapeFile.FShxBelow;

			OffsetX = 0;
			OffsetY = -ABelow;
			ATextHeight = AAbove;
			ATextLength = TempW;
		}

		// Определение номера шрифта по его имени
		private static bool FindFontIndex(CADCollection<String> ANames, String AName, ref int ARes)
		{
			bool result = false;
			ARes = -1;
			String TmpS = null;
			String SHXExtention = ".SHX";

			for (int i = 0; i < ANames.Count; i++)
			{
				if (ANames[i] != null)
				{
					// Matches the file-name part ignoring case, with or without the .SHX
					// extension: TXT matches FONTS\TXT.SHX.
					TmpS = Path.GetFileName(ANames[i].ToUpper());
					if (TmpS == AName.ToUpper() || TmpS == (AName + SHXExtention).ToUpper())
					{
						result = true;
						ARes = i;
						break;
					}
				}
			}
			return result;
		}

		// Определение номера стиля шрифта по его имени
		private static bool FindStyleIndex(CADCollection<TextStyle> textStyles, String fontName, ref int indexReference)
		{
			bool result = false;
			indexReference = -1;

			for (int i = 0; i < textStyles.Count; i++)
			{
				// Style names are compared without .SHX and ignoring case, so ROMANS.SHX matches
				// romans.
				if (textStyles[i].name.ToUpper().Replace(".SHX", "") == fontName.ToUpper())
				{
					result = true;
					indexReference = i;
					break;
				}
			}
			return result;
		}

		// построение вершин текста основным шрифтом и шрифтом BigFont
		internal static void DrawStringWithFont(SHXFont AFont, SHXFont ABigFont, String AStr, String ANumStr, bool AVertical,
									bool AUpsideDown, FontStyle AFontStyle, ref double ADist, ref double ALineFeed,
									CADCollection<SHXVertex> AVertices, ref bool CResFromBigFont)
		{
			int i, StrLen;
			ushort iChar;
			bool AUnderline = false;
			bool AOverline = false;

			if ((AFontStyle & FontStyle.Underline) != 0) AUnderline = true;
			if ((AFontStyle & FontStyle.Strikeout) != 0) AOverline = true;

			// ADist and ALineFeed act as the running pen position, starting at 0.
			ADist = 0;
			ALineFeed = 0;
			CResFromBigFont = false;

			// When the text holds any big-font character, main-font glyphs are scaled to the big
			// font's height.
			bool AHasBigGlyph = false;
			if (ABigFont != null)
				AHasBigGlyph = HasMatchingGlyph(AFont, ABigFont, AStr, ANumStr);

			if (AStr != String.Empty)
			{
				StrLen = AStr.Length;
				// A big font with an extended header takes no part here; only the main font draws.
				if (ABigFont != null && !ABigFont.hasExtendedHeader)
				{
					i = 0;
					while (i < StrLen)
					{
						// A lead-byte char followed by another char forms one big-font code, lead
						// byte high: 0x81 then 0x40 give 0x8140. A lead byte at the end of the
						// string goes to the main font.
						if (ABigFont.IsInByteRange((byte)AStr[i]) && i + 1 < StrLen)
						{
							iChar = (ushort)(256 * AStr[i] + AStr[i + 1]);
							i = i + 2;
							CResFromBigFont = true;
							// A missing big-font glyph is replaced by '?' from the main font at
							// big-font height.
							if (!ABigFont.FillVertexList(iChar, ADist, ALineFeed, AVertical, AUpsideDown, AUnderline, AOverline, AVertices, ref ADist, ref ALineFeed))
								AFont.FillScaledVertexList(63, ADist, ALineFeed, (double)ABigFont.FShxAbove / AFont.FShxAbove, AVertical, AUpsideDown, AUnderline, AOverline, AVertices, ref ADist, ref ALineFeed);
						}
						else
						{
							if (AHasBigGlyph)
							{
								iChar = AStr[i];
								if (!AFont.FillScaledVertexList(iChar, ADist, ALineFeed, (double)ABigFont.FShxAbove / AFont.FShxAbove, AVertical, AUpsideDown, AUnderline, AOverline, AVertices, ref ADist, ref ALineFeed))
									AFont.FillScaledVertexList(63, ADist, ALineFeed, (double)ABigFont.FShxAbove / AFont.FShxAbove, AVertical, AUpsideDown, AUnderline, AOverline, AVertices, ref ADist, ref ALineFeed);
							}
							else
							{
								iChar = AStr[i];
								if (!AFont.FillVertexList(iChar, ADist, ALineFeed, AVertical, AUpsideDown, AUnderline, AOverline, AVertices, ref ADist, ref ALineFeed))
									AFont.FillVertexList(63, ADist, ALineFeed, AVertical, AUpsideDown, AUnderline, AOverline, AVertices, ref ADist, ref ALineFeed);
							}
							i++;
						}
					}
					return;
				}
				for (i = 0; i < AStr.Length; i++)
				{
					iChar = AStr[i];
					if (!AFont.FillVertexList(iChar, ADist, ALineFeed, AVertical, AUpsideDown, AUnderline, AOverline, AVertices, ref ADist, ref ALineFeed))
						AFont.FillVertexList(63, ADist, ALineFeed, AVertical, AUpsideDown, AUnderline, AOverline, AVertices, ref ADist, ref ALineFeed);
				}
				return;
			}
			// Если в ANumStr определены цифровые коды
			StrLen = ANumStr.Length;
			if (ABigFont != null && !ABigFont.hasExtendedHeader)
			{
				i = 0;
				while (i < StrLen)
				{
					// ANumStr already holds packed codes, so the high byte alone decides the font.
					if (ABigFont.IsInWideRange((ushort)ANumStr[i]))
					{
						iChar = ANumStr[i];
						i++;
						CResFromBigFont = true;
						if (!ABigFont.FillVertexList(iChar, ADist, ALineFeed, AVertical, AUpsideDown, AUnderline, AOverline, AVertices, ref ADist, ref ALineFeed))
							AFont.FillScaledVertexList(63, ADist, ALineFeed, (double)ABigFont.FShxAbove / AFont.FShxAbove, AVertical, AUpsideDown, AUnderline, AOverline, AVertices, ref ADist, ref ALineFeed);
					}
					else
					{
						iChar = ANumStr[i];
						if (AHasBigGlyph)
						{
							if (!AFont.FillScaledVertexList(iChar, ADist, ALineFeed, (double)ABigFont.FShxAbove / AFont.FShxAbove, AVertical, AUpsideDown, AUnderline, AOverline, AVertices, ref ADist, ref ALineFeed))
								AFont.FillScaledVertexList(63, ADist, ALineFeed, (double)ABigFont.FShxAbove / AFont.FShxAbove, AVertical, AUpsideDown, AUnderline, AOverline, AVertices, ref ADist, ref ALineFeed);
						}
						else if (!AFont.FillVertexList(iChar, ADist, ALineFeed, AVertical, AUpsideDown, AUnderline, AOverline, AVertices, ref ADist, ref ALineFeed))
							AFont.FillVertexList(63, ADist, ALineFeed, AVertical, AUpsideDown, AUnderline, AOverline, AVertices, ref ADist, ref ALineFeed);
						i++;
					}
				}
				return;
			}
			for (i = 0; i < ANumStr.Length; i++)
			{
				iChar = Convert.ToUInt16(ANumStr[i]);
				if (!AFont.FillVertexList(iChar, ADist, ALineFeed,
								AVertical, AUpsideDown, AUnderline, AOverline, AVertices, ref ADist, ref ALineFeed))
					AFont.FillVertexList(Convert.ToUInt16('?'), ADist, ALineFeed,
								AVertical, AUpsideDown, AUnderline, AOverline, AVertices, ref ADist, ref ALineFeed);
			}
		}

		#region Обеспечение прорисовки чертежа

		// Построение вершин текста по имени текстового стиля
		internal static void LayoutStyledText(SHXFontList shxList, String AStyleName, String AStr, String ANumStr,
										CADCollection<SHXVertex> AVertices, FontStyle AFontStyle, ref double AAbove, ref double ABelow,
										ref double OffsetX, ref double OffsetY, ref double ATextLength, ref double ATextHeight)
		{
			int ifiIndex;
			SHXFont AShapeFile, ABigShapeFile;
			TextStyle textStyle;
			double TempW = 0, TempH = 0;
			ifiIndex = -1;
			bool AIsBigFont = false;

			if (!FindStyleIndex(shxList.Styles, AStyleName, ref ifiIndex))
			{
				return;
			}

			textStyle = shxList.Styles[ifiIndex];
			AShapeFile = shxList.Fonts[textStyle.fontIndex] as SHXFont; // если не был загружен...
			if (AShapeFile == null)
			{
				AShapeFile = new SHXFont(textStyle.fontPath); // ...попробовать загрузить
				shxList.Fonts.Add(AShapeFile);
				shxList.FontNames.Add(textStyle.fontPath);
				if (!AShapeFile.Load()) return;
			}
			else
				if (!AShapeFile.loaded)
				{
					// если шрифт не был занесён ранее в список по причине неподдерживаемого формата - читаем его ещё раз
					AShapeFile.FShxFileName = textStyle.fontPath;
					if (!AShapeFile.Load()) return;
				}
			if ((textStyle.bigFontIndex < 0))
				ABigShapeFile = null;
			else
			{
				// если не был загружен BigFont...
				ABigShapeFile = shxList.Fonts[textStyle.bigFontIndex] as SHXFont;
				if (ABigShapeFile == null)
				{
					ABigShapeFile = new SHXFont(textStyle.bigFontPath);
					shxList.Fonts.Add(ABigShapeFile);
					shxList.FontNames.Add(textStyle.bigFontPath);
					if (!ABigShapeFile.Load()) return;
				}
				else
					if (!ABigShapeFile.Loaded)
					{
						// если шрифт не был занесён ранее в список по причине неподдерживаемого формата - читаем его ещё раз !
						ABigShapeFile.FShxFileName = textStyle.bigFontPath;
						if (!ABigShapeFile.Load()) return;
					}
			}

			// Построение текста на основе описаний фигур в выбранном шрифте :
			DrawStringWithFont(AShapeFile, ABigShapeFile, AStr, ANumStr, textStyle.vertical, textStyle.backwards || textStyle.upSideDown,
					AFontStyle, ref TempW, ref TempH, AVertices, ref AIsBigFont);

			if (!AIsBigFont || ABigShapeFile == null)
			{
				AAbove = AShapeFile.FShxAbove;
				ABelow = AShapeFile.FShxBelow;
			}
			else
			{
				AAbove = ABigShapeFile.FShxAbove;
				ABelow = ABigShapeFile.FShxBelow;
			}

			OffsetX = 0;
			OffsetY = -ABelow;
			ATextHeight = AAbove;
			ATextLength = TempW;
		}

		// Определение размеров текста шрифтом, заданным по имени
		internal static void MeasureNamedFont(SHXFontList AShxList, string ANormStr, string AStr, string ANumStr,
										bool AVertical, FontStyle AFontStyle, ref double AAbove, ref double ABelow,
										ref double AWidth, ref double AHeight, ref double ALeft, ref double ABottom,
										ref double ARight, ref double ATop, ref double AFullWidth)
		{
			int ifiIndex = 0;
			int j;
			SHXFont AShapeFile;
			string SHXFontFileName = "";

			// Проверка списка шрифтов на предмет необходимой загрузки :
			FindFontIndex(AShxList.FontNames, ANormStr, ref ifiIndex);
			if (ifiIndex < 0)
			{
				for (j = 0; j < AShxList.SearchPath.Count; j++)
				{
					// Here the whole name is searched for, uppercased, and no entry is made in
					// SearchedFonts.
					SHXFontFileName = SHXFontList.FindFile(AShxList.SearchPath[j], ANormStr.ToUpper()) ?? "";
					if (SHXFontFileName != "")
						break;
				}
				if (SHXFontFileName == "")
				{
					SHXFontFileName = AShxList.DefaultFontPath; // подставить SHX-шрифт по умолчанию
				}
				AShapeFile = new SHXFont(SHXFontFileName);
				if (!AShapeFile.Load())
				{
					AShapeFile = null;
					return;
				}

				// а также расширить список сведений о загруженных шрифтах :
				AShxList.Fonts.Add(AShapeFile);
				AShxList.FontNames.Add(ANormStr.ToUpper());
			}
			else
				AShapeFile = AShxList.Fonts[ifiIndex] as SHXFont;
			if (AShapeFile == null) return;

			MeasureText(AShapeFile, null, AStr, ANumStr, AVertical, AFontStyle, ref AAbove, ref ABelow,
				ref AWidth, ref AHeight, ref ALeft, ref ABottom, ref ARight, ref ATop, ref AFullWidth);
		}

		// Определение размеров текста для заданного текстового стиля с учётом кодовой страницы
		internal static void MeasureStyleText(SHXFontList shxList, TextStyle textStyle, String AStr, String ANumStr,
										bool AVertical, FontStyle AFontStyle, ref double AAbove, ref double ABelow,
										ref double AWidth, ref double AHeight, ref double ALeft, ref double ABottom,
										ref double ARight, ref double ATop, ref double AFullWidth, int ACodePage)
		{
			SHXFont AShapeFile = shxList.Fonts[textStyle.fontIndex] as SHXFont;
			if (AShapeFile == null)
			{
				AShapeFile = new SHXFont(textStyle.fontPath);
				shxList.Fonts.Add(AShapeFile);
				shxList.FontNames.Add(textStyle.fontPath);
				if (!AShapeFile.Load()) return;
			}
			else
				if (!AShapeFile.Loaded) // если шрифт не был занесён ранее в список по причине неподдерживаемого формата - читаем его ещё раз !
				{
					AShapeFile.FShxFileName = textStyle.fontPath;
					if (!AShapeFile.Load()) return;
				}

			SHXFont ABigShapeFile;
			if ((textStyle.bigFontIndex < 0))
				ABigShapeFile = null;
			else
			{
				ABigShapeFile = shxList.Fonts[textStyle.bigFontIndex] as SHXFont;
				if (ABigShapeFile == null)
				{
					ABigShapeFile = new SHXFont(textStyle.bigFontPath);
					shxList.Fonts.Add(ABigShapeFile);
					shxList.FontNames.Add(textStyle.bigFontPath);
					if (!ABigShapeFile.Load()) return;
				}
				else
					if (!ABigShapeFile.Loaded) // если шрифт не был занесён ранее в список по причине неподдерживаемого формата - читаем его ещё раз !
					{
						ABigShapeFile.FShxFileName = textStyle.bigFontPath;
						if (!ABigShapeFile.Load()) return;
					}
			}

			// Код перекодировки строки ANumStr, если задано применение азиатских шрифтов Big-Font
			String StrNum = ConvertToCodePage(AShapeFile, ABigShapeFile, ANumStr, ACodePage);

			MeasureText(AShapeFile, ABigShapeFile, AStr, StrNum, textStyle.vertical, AFontStyle, ref AAbove, ref ABelow,
				ref AWidth, ref AHeight, ref ALeft, ref ABottom, ref ARight, ref ATop, ref AFullWidth);
		}

		// Определение размеров текста по имени текстового стиля
		internal static void MeasureStyle(SHXFontList shxList, String AStyleName, String AStr, String ANumStr,
										bool AVertical, FontStyle AFontStyle, ref double AAbove, ref double ABelow,
										ref double AWidth, ref double AHeight, ref double ALeft, ref double ABottom,
										ref double ARight, ref double ATop, ref double AFullWidth)
		{
			int ifiIndex = -1;
			if (!FindStyleIndex(shxList.Styles, AStyleName, ref ifiIndex))
			{
				return;
			}
			SHXFont AShapeFile, ABigShapeFile;
			TextStyle textStyle = shxList.Styles[ifiIndex];
			AShapeFile = shxList.Fonts[textStyle.fontIndex] as SHXFont;
			if (AShapeFile == null)
			{
				AShapeFile = new SHXFont(textStyle.fontPath);
				shxList.Fonts.Add(AShapeFile);
				shxList.FontNames.Add(textStyle.fontPath);
				if (!AShapeFile.Load()) return;
			}
			else
				if (!AShapeFile.loaded)
				{
					AShapeFile.FShxFileName = textStyle.fontPath;
					if (!AShapeFile.Load()) return;
				}

			if ((textStyle.bigFontIndex < 0))
				ABigShapeFile = null;
			else
			{
				ABigShapeFile = shxList.Fonts[textStyle.bigFontIndex] as SHXFont;
				if (ABigShapeFile == null)
				{
					ABigShapeFile = new SHXFont(textStyle.bigFontPath);
					shxList.Fonts.Add(ABigShapeFile);
					shxList.FontNames.Add(textStyle.bigFontPath);
					if (!ABigShapeFile.Load()) return;
				}
				else
					if (!ABigShapeFile.loaded)
					{
						ABigShapeFile.FShxFileName = textStyle.bigFontPath;
						if (!ABigShapeFile.Load()) return;
					}
			}

			MeasureText(AShapeFile, ABigShapeFile, AStr, ANumStr, textStyle.vertical, AFontStyle, ref AAbove, ref ABelow,
				ref AWidth, ref AHeight, ref ALeft, ref ABottom, ref ARight, ref ATop, ref AFullWidth);
		}

		#endregion

		#region Диагностика шрифтов

		/// <summary>
		/// Проверка шрифта на предмет кодирования текста Unicode
		/// </summary>
		/// <param name="ASHXStyles"> Список загруженных шрифтов.</param>
		/// <param name="AFontName">Имя шрифта</param>
		public static bool IsUnicodeSHX(SHXFontList ASHXStyles, string AFontName)
		{
			CADCollection<SHXVertex> AVertexes = new CADCollection<SHXVertex>();
			double Width = 0, Height = 0, OffsetX = 0, OffsetY = 0, TextLength = 0, TextHeight = 0;
			SHXFont AShapeFile;
			bool AIsFontFound;
			bool ASpecUnicode = false;
			string searchName = AFontName.ToUpper();
			int Index = -1;

			try
			{
				if (ASHXStyles.SearchedFonts.ContainsKey(searchName))
				{
					Index = ASHXStyles.SearchedFonts[searchName];
					AIsFontFound = Index > -1;
				}
				else
				{
					// The name is recorded as -1 before the search, so a font that cannot be found
					// or loaded is not searched for again. MeasureFontText replaces the entry with
					// the real index when it loads the font.
					ASHXStyles.SearchedFonts.Add(searchName, -1);
					AIsFontFound = FindFontIndex(ASHXStyles.FontNames, AFontName, ref Index);
					if (!AIsFontFound)
					{
						// Measuring a dummy string serves only to locate and load the font.
						MeasureFontText(ASHXStyles, AFontName, ".", "", false, false, AVertexes, FontStyle.Regular,
							ref Width, ref Height, ref OffsetX, ref OffsetY, ref TextLength, ref TextHeight);
						AIsFontFound = FindFontIndex(ASHXStyles.FontNames, AFontName, ref Index);
					}
					else
						ASHXStyles.SearchedFonts[searchName] = Index;
				}

				// Если соответствующий Index не найден - выход
				if (!AIsFontFound) return ASpecUnicode;
				AShapeFile = ASHXStyles.Fonts[Index] as SHXFont;
				// Если шрифт не был загружен - выход
				if (AShapeFile == null) return ASpecUnicode;

				ASpecUnicode = AShapeFile.FShxKind == SHXKinds.UnicodeSHX;
			}
			catch
			{
				// Any exception is reported as not Unicode.
				return ASpecUnicode;
			}
			finally
			{
				AVertexes.Clear();
			}
			return ASpecUnicode;
		}

		#endregion

		#region Сохранение фигур в формате *.SHX

		// Запись в массив BytePairsArray пары байтов
		private void SaveShortAsBytePair(short a, short b, ref byte[] BytePairsArray, ref ushort Counter)
		{
			// Only the low byte of each value is stored: -3 becomes 253, which the (sbyte) casts
			// in SetPoly read back as -3.
			BytePairsArray[Counter] = (byte)a;
			Counter++;
			BytePairsArray[Counter] = (byte)b;
			Counter++;
		}

		// Запись в массив BytePairsArray одного байта
		private void SaveShortAsByte(short a, ref byte[] BytePairsArray, ref ushort Counter)
		{
			BytePairsArray[Counter] = (byte)a;
			Counter++;
		}

		// Кодирование списка вершин в последовательность байтов описания фигуры
		private ushort EncodeVertices(ref byte[] VertexSequenceArray, ref ArrayList gvertexList)
		{
			// Encodes a vertex list as shape bytes: scale commands, then a code 8 (straight) or
			// code 12 (arc) holding the delta from the previous vertex for every vertex after the
			// first, then a closing 0. The list must hold at least one vertex, since index 0 is
			// read unconditionally. Returns the number of bytes written.
			SHXVertex Vertex = (SHXVertex)gvertexList[0];
			double XBegin = Vertex.X;
			double YBegin = Vertex.Y;
			ushort VertexSequenceCounter = 0;
			double MaxDiff = 0;
			for (int i = 1; i < gvertexList.Count; i++)
			{
				Vertex = (SHXVertex)gvertexList[i];
				MaxDiff = Math.Max(MaxDiff, Math.Abs(Vertex.X - XBegin));
				MaxDiff = Math.Max(MaxDiff, Math.Abs(Vertex.Y - YBegin));

				XBegin = Vertex.X;
				YBegin = Vertex.Y;
			}

			short Scale_part1 = 0;
			// Deltas must fit a signed byte. When the largest step exceeds 127, a multiply-by-127
			// command is written first, and the rest of the factor is taken from what remains.
			if (MaxDiff > 127)
			{
				Scale_part1 = 127;
				MaxDiff = MaxDiff / Scale_part1;
				// код 4 - умножение масштаба
				SaveShortAsBytePair((short)4, Scale_part1, ref VertexSequenceArray, ref VertexSequenceCounter);
			}
			double Coff = MaxDiff / 127;
			// The remaining scale is written as multiply by round(Coff*100), then divide by 100,
			// so it is kept to hundredths. Example: a largest step of 50 gives Coff ≈ 0.394,
			// written as 4,39 then 3,100, and that step encodes as 127.
			short Scale_part2 = (short)Math.Round(Coff * 100);
			const short Size_part3 = 100;
			if (Scale_part1 > 0)
				Coff = Coff * 127;
			SaveShortAsBytePair((short)4, Scale_part2, ref VertexSequenceArray, ref VertexSequenceCounter);
			SaveShortAsBytePair((short)3, Size_part3, ref VertexSequenceArray, ref VertexSequenceCounter);
			Vertex = (SHXVertex)gvertexList[0];
			XBegin = Vertex.X;
			YBegin = Vertex.Y;
			// The pen counts as up at the start, so a 1 command precedes the first pen-down
			// vertex. Pen commands are emitted only when the state changes.
			bool DLFlag = false;
			for (int i = 1; i < gvertexList.Count; i++)
			{
				Vertex = (SHXVertex)gvertexList[i];
				if (DLFlag != Vertex.penDown)
				{
					DLFlag = Vertex.penDown;
					if (DLFlag)
						SaveShortAsByte(1, ref VertexSequenceArray, ref VertexSequenceCounter);
					else
						SaveShortAsByte(2, ref VertexSequenceArray, ref VertexSequenceCounter);
				}
				double X1 = Vertex.X - XBegin;
				double Y1 = Vertex.Y - YBegin;
				XBegin = Vertex.X;
				YBegin = Vertex.Y;
				short I = (short)Math.Round(X1 / Coff);
				short J = (short)Math.Round(Y1 / Coff);

				// A bulge under 1e-6 counts as a straight line and takes 3 bytes. Any other vertex
				// becomes code 12 with bulge*127 as a signed byte, 4 bytes in all.
				if (Math.Abs(Vertex.bulge) < 0.000001)
				{
					SaveShortAsByte(8, ref VertexSequenceArray, ref VertexSequenceCounter);
					SaveShortAsBytePair(I, J, ref VertexSequenceArray, ref VertexSequenceCounter);
				}
				else
				{
					SaveShortAsByte(12, ref VertexSequenceArray, ref VertexSequenceCounter);
					SaveShortAsBytePair(I, J, ref VertexSequenceArray, ref VertexSequenceCounter);
					SaveShortAsByte((short)Math.Round(Vertex.bulge * 127), ref VertexSequenceArray, ref VertexSequenceCounter);
				}
			}
			SaveShortAsByte(0, ref VertexSequenceArray, ref VertexSequenceCounter);
			return VertexSequenceCounter;
		}

		public void AddNewShape(ushort shapeNumber, string shapeName, ArrayList shapePoly)
		{
			ShapeDefinition stWork = new ShapeDefinition();

			stWork.ShapeName = shapeName;
			stWork.ShapeNumber = shapeNumber;

			// Each vertex after the first takes at most 5 bytes (a pen toggle plus code 12), and
			// the scale header at most 6 plus the closing 0, so this buffer fits up to 439
			// vertices.
			byte[] VertexesSequence = new byte[11 * 200];
			stWork.ShapeMode = EncodeVertices(ref VertexesSequence, ref shapePoly);
			// Description follows the file record layout: name, NUL, then the encoded bytes.
			// ShapeMode counts all of them, so the name ARROW with 40 encoded bytes gives 46.
			stWork.Description = stWork.ShapeName;
			stWork.Description = stWork.Description + '\0';
			for (int i = 0; i < stWork.ShapeMode; i++)
				stWork.Description = stWork.Description + (char)VertexesSequence[i];
			stWork.ShapeMode = (ushort)(stWork.ShapeMode + (shapeName.Length + 1));
			FShxShapes.Add(stWork);
		}
		#endregion

		// Кодирование строки парами символов: признак шрифта ('0' - основной, '1' - BigFont) и код символа
		internal static string EncodeWithMarkers(SHXFont AFont, SHXFont ABigFont, string AStr, string ANumStr, ref bool ABigFontFlag)
		{
			// Each code is paired with a marker: lead 0x81 then 0x40 gives '1' followed by U+8140,
			// while A gives "0A". ABigFontFlag reports whether any '1' pair was produced.
			ABigFontFlag = false;
			int i, StrLen, Code;
			string Result = "";
			if (AStr != "")
			{
				StrLen = AStr.Length;
				if (ABigFont != null && !ABigFont.hasExtendedHeader)
				{
					i = 0;
					while (i < StrLen)
					{
						if (ABigFont.IsInByteRange((byte)AStr[i]))
						{
							if (i + 1 < StrLen)
							{
								Code = 256 * AStr[i] + AStr[i + 1];
								Result = Result + '1' + (char)Code;
								i += 2;
								ABigFontFlag = true;
							}
							else
							{
								// A lead byte with nothing after it is left to the main font.
								Result = Result + '0' + AStr[i];
								i++;
							}
						}
						else
						{
							Result = Result + '0' + AStr[i];
							i++;
						}
					}
				}
				else
				{
					for (i = 0; i < StrLen; i++)
						Result = Result + '0' + AStr[i];
				}
			}
			else
			{
				StrLen = ANumStr.Length;
				if (ABigFont != null && !ABigFont.hasExtendedHeader)
				{
					i = 0;
					while (i < StrLen)
					{
						if (ABigFont.IsInWideRange((ushort)ANumStr[i]))
						{
							Result = Result + '1' + ANumStr[i];
							i++;
							ABigFontFlag = true;
						}
						else
						{
							Result = Result + '0' + ANumStr[i];
							i++;
						}
					}
				}
				else
				{
					for (i = 0; i < StrLen; i++)
						Result = Result + '0' + ANumStr[i];
				}
			}
			return Result;
		}

		// Есть ли в строке символы из диапазонов BigFont
		internal static bool HasMatchingGlyph(SHXFont AFont, SHXFont ABigFont, string AStr, string ANumStr)
		{
			if (ABigFont == null) return false;
			int i, StrLen;
			if (AStr != "")
			{
				StrLen = AStr.Length;
				if (!ABigFont.hasExtendedHeader)
				{
					for (i = 0; i < StrLen; i++)
					{
						if (ABigFont.IsInByteRange((byte)AStr[i]))
							return true;
					}
				}
			}
			else
			{
				StrLen = ANumStr.Length;
				if (!ABigFont.hasExtendedHeader)
				{
					for (i = 0; i < StrLen; i++)
					{
						if (ABigFont.IsInWideRange((ushort)ANumStr[i]))
							return true;
					}
				}
			}
			return false;
		}

		public void Dispose()
		{
			FShxFileName = null;
			// After Dispose the font holds no shapes or range tables and must not be used again.
			CADConst.DisposeObject((IDisposable)FShxShapes);
			FShxShapes = null;
			FShxThirdFontNum = null;
			FThirdFontNumIndex = null;
		}
	}
}
#endregion
