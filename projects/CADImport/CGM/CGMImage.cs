/*
 * Reads a CGM metafile, clear-text or binary, into the converter's entities, layers, styles and
 * line types. LoadFromStream copies the stream into data, DetectBinaryFormat picks the encoding
 * from the first two bytes, InitializeCommands fills commandTable to match, and ParseClearText or
 * ParseBinary hands each element to a reader. Readers share the cursor position and the attribute
 * fields: precisions and scales decide how coordinates decode, while line, edge, fill and text
 * attributes apply when entities are built. Geometry readers set currentEntityType and pass
 * entities to AddEntities, which styles them, fills them through AddFill when NeedsFill agrees,
 * and stores them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using CADImport.FaceModule;
using CgmSupport;

namespace CADImport.CGM
{
	public class CGMImage : CADImage
	{
		/// <summary>
		/// Precision used by ReadVdcValue, ReadInt and ReadReal for tile-array elements; the
		/// constructor sets it to real single precision with small-integer parts, and no method
		/// here changes it.
		/// </summary>
		private VDCPrecision vdcPrecision;
		private Color backgroundColor;
		/// <summary>
		/// The two real-precision sizes read by ReadRealPrecision, 16 and 0 until then;
		/// ReadRealPrecision tests them to choose long and float coordinates, and
		/// NormalizeCoordinate compares them.
		/// </summary>
		private Size realPrecision = default(Size);
		/// <summary>
		/// Stays -1 until an integer-precision element is read; a value of 32 switches to four-byte
		/// coordinates, and ReadRealPrecision compares it with 16.
		/// </summary>
		private int integerPrecision;
		/// <summary>
		/// The whole input, allocated one byte longer than dataLength; most reads go through
		/// GetByte, which checks offsets against dataLength.
		/// </summary>
		private byte[] data;
		/// <summary>
		/// Number of bytes taken from the stream; GetByte reads offsets at or past it as 0.
		/// </summary>
		private long dataLength;
		/// <summary>
		/// Holds the four character-orientation numbers in its left, top, right and bottom fields
		/// rather than a rectangle; OrientationAngle turns them into a text rotation.
		/// </summary>
		private DRect charOrientation;
		/// <summary>
		/// Colour index table; null until a colour-table element arrives, and while it is null
		/// ColorFromTable answers clByBlock for every index.
		/// </summary>
		private ArrayList colorTable;
		private int colorMode;
		/// <summary>
		/// Multiplier applied by TransformPoint to integer coordinates; 1 by default and set to
		/// CgmConstants.FixedPointScale by ReadMetafileDescription when its signatures or profile
		/// match.
		/// </summary>
		private double coordinateScale;
		private EntProperty edgeProperty;
		/// <summary>
		/// Set by GetByte when a read runs past dataLength, and recomputed after a binary parse
		/// from the bytes where parsing stopped.
		/// </summary>
		private bool isTruncated;
		private string metafileName;
		/// <summary>
		/// fillColor is the colour given to fills, fillEnabled lets NeedsFill ask for a fill, and
		/// fillColorSet records that a fill colour arrived since the last fill; while it is false,
		/// reading a line or edge colour turns fillEnabled off, and AddFill clears it again.
		/// </summary>
		private Color fillColor;
		private bool fillEnabled;
		private bool fillColorSet;
		private int hatchIndex;
		/// <summary>
		/// Shared read cursor into data, advanced by every reader. In binary mode ParseBinary moves
		/// it to nextCommandPosition after each element, so where a reader leaves it does not
		/// decide where the next element starts.
		/// </summary>
		private int position;
		/// <summary>
		/// Order number of the current element in commandTable, or -1 when it is unknown;
		/// ReadPolygonBinary tests it for 34.
		/// </summary>
		private int commandIndex;
		private int interiorStyle;
		private bool isBinary;
		/// <summary>
		/// longCoordinates means coordinates take four bytes instead of two; it is set by precision
		/// elements, metafile descriptions or Hershey fonts. floatCoordinates means those four
		/// bytes hold a single-precision float's bit pattern.
		/// </summary>
		private bool longCoordinates;
		private bool floatCoordinates;
		/// <summary>
		/// True when the binary colour table holds exactly two entries; indexed cell-array pixels
		/// then take one byte instead of two.
		/// </summary>
		private bool byteColorIndex;
		/// <summary>
		/// Set by ReadScaleModeBinary when its mode word is non-zero; it makes that reader use the
		/// factor from the file, makes ReadWidth scale two-byte widths by scaleFactor.X, and makes
		/// ReadVdcExtent skip its aspect computation.
		/// </summary>
		private bool metricScaling;
		/// <summary>
		/// Text of the last token read by ReadToken; clear-text readers parse it right after each
		/// call.
		/// </summary>
		private string token;
		/// <summary>
		/// In clear-text mode it maps keywords to their insertion order, which is the case number
		/// in ParseClearText; in binary mode it maps keys -1, 0, 1 and so on to CommandDecoder
		/// headers, so FindCommand's sorted index equals insertion order.
		/// </summary>
		private SortedList commandTable;
		/// <summary>
		/// Set by ReadBackgroundColorBinary; AddEntities and AddFill assign it to every entity, so
		/// it stays null for clear-text files.
		/// </summary>
		private CADLayer layer;
		/// <summary>
		/// Entity types AddFill can turn into boundaries, in the order of its switch cases; any
		/// other type gets an empty boundary.
		/// </summary>
		private readonly EntityType[] boundaryTypes = new EntityType[]{EntityType.Polyline, EntityType.Circle, EntityType.Ellipse, EntityType.Spline, EntityType.Arc};
		/// <summary>
		/// Byte counts per IntPrecision and RealPrecision value, indexed by the enum's numeric
		/// value in ReadIntValue and ReadRealValue.
		/// </summary>
		private readonly byte[] intPrecisionSizes = new byte[]{2, 1, 1, 2, 2, 3, 4, 4};
		private readonly byte[] realPrecisionSizes = new byte[]{4, 4, 8, 4, 8};
		private EntProperty lineProperty;
		/// <summary>
		/// Scale given to the CGMType line types and to entities that use them; 10000 by default,
		/// and AddLineTypes recomputes it as 2.5 / scaleFactor.X for binary files of version 3 or
		/// later, e.g. 10 when scaleFactor.X is 0.25.
		/// </summary>
		private float lineTypeScale;
		private int markerSizeMode;
		/// <summary>
		/// Set to 0 by the constructor; TransformPoint, ReadCharacterHeightBinary, NeedsFill,
		/// AddFill, AddLineTypes and ReadPolygonBinary branch on it.
		/// </summary>
		private int vdcTypeCode;
		/// <summary>
		/// Version number from the metafile-version element; version 3 changes coordinate decoding,
		/// fill rules and line-type scaling, and versions below 4 let invisible edges enable fill.
		/// </summary>
		private int metafileVersion;
		public CGMProgressEvent progress;
		/// <summary>
		/// Its Header holds the decoded header of the current binary element; ReadParameterLength,
		/// ReadCommandHeader and ReadArcCenterCloseBinary read the short-form length in
		/// Header.Param3.
		/// </summary>
		private CommandDecoder decoder;
		private string profileName;
		/// <summary>
		/// A text whose final flag said more text follows; append-text readers extend it and emit
		/// it when the final flag arrives, and both parse loops emit whatever is left at the end.
		/// </summary>
		private CADText currentText;
		private Point textAlignment;
		private Color textColor;
		private int textFontIndex;
		private double characterHeight;
		private double characterExpansion;
		/// <summary>
		/// Kind of the element being built; readers set it before calling AddEntities, which resets
		/// it to None, and UsesLineProperties, NeedsFill and AddFill decide styling and filling
		/// from it.
		/// </summary>
		private CGMTypeEntity currentEntityType;
		/// <summary>
		/// progressStep is the number of bytes between progress reports, a thirtieth of the input;
		/// lastProgressPosition is where the last report happened.
		/// </summary>
		private int progressStep;
		private int lastProgressPosition;
		/// <summary>
		/// Scale for integer coordinates, widths and heights; it starts at 1, ReadScaleModeBinary
		/// sets all three components, and ReadVdcExtent may set X to 1 and Y to the extent's
		/// height-to-width ratio.
		/// </summary>
		private DPoint scaleFactor;
		private DPoint metricScale;
		private int vdcTypeValue;
		/// <summary>
		/// Set once a clear-text SCALEMODE element has been read; line and edge widths are kept
		/// only after that.
		/// </summary>
		private bool scaleModeSet;
		/// <summary>
		/// True between begin-figure and end-figure elements, and around closed arcs in clear text;
		/// it makes AddEntities use edge properties and AddFill keep fillEnabled.
		/// </summary>
		private bool inFigure;
		private static readonly string directKeyword;
		private static readonly string scaledKeyword;
		private static readonly string notFinalKeyword;
		private static readonly string pieKeyword;
		private static readonly string closeVisibleKeyword;
		/// <summary>
		/// Fresh array filled by ReadBytes for ReadIntValue and ReadRealValue.
		/// </summary>
		private byte[] readBuffer;
		/// <summary>
		/// Absolute end offsets of each partition of the current binary element, rebuilt by
		/// ReadCommandHeader; ReadTile copies image data partition by partition up to these
		/// offsets.
		/// </summary>
		private List<int> partitionEnds = new List<int>();
		/// <summary>
		/// Offset where the next binary element starts; AddPartition computes it and ParseBinary
		/// moves position there.
		/// </summary>
		private int nextCommandPosition;
		/// <summary>
		/// Tile array under construction between the tile-array start and end elements; ReadTile
		/// draws each tile into its Image.
		/// </summary>
		private TiledImageData tiledImage;
		/// <summary>
		/// Binary cell-array state shared by ReadCellArrayBinary, ReadPartitionHeader, ReadRun,
		/// ReadRunLengthCells and ReadPackedCells: cellArrayStart limits the backward partition
		/// scan, partitionEnd is where the current partition's bytes stop, runLength is the current
		/// run, and cellRepresentation selects run-length or packed reading.
		/// </summary>
		private int cellArrayStart;
		private int partitionEnd;
		private int runLength;
		private int cellRepresentation;
		private byte[] pixelBytes = new byte[3];
		private Color pixelColor;
		/// <summary>
		/// directPixelColor chooses RGB over indexed pixels, cellArrayInvalid stops decoding, and
		/// runLengthRows means each row starts with a two-byte word that is skipped.
		/// </summary>
		private bool directPixelColor;
		private bool cellArrayInvalid;
		private bool runLengthRows;
		/// <summary>
		/// cellBitmap receives the pixels; cellCorners are the three transformed corner points;
		/// cellOrigin holds 0 or the last column and row index so mirrored arrays fill from the far
		/// side; cellCount is the column and row count, reduced by one once the bitmap exists.
		/// </summary>
		private System.Drawing.Bitmap cellBitmap;
		private DPoint[] cellCorners = new DPoint[3];
		private DPoint cellOrigin;
		private DPoint cellCount;
		/// <summary>
		/// Parameter byte length of the current polygon element, turned into a vertex count by
		/// ReadPolygonSetBinary; currentPolygon collects vertices through AddPolygonVertex.
		/// </summary>
		private int polygonSetLength;
		private CADPolyLine currentPolygon;
		/// <summary>
		/// Keywords compared with clear-text tokens for marker and colour modes, width modes, text
		/// final flags and arc close types.
		/// </summary>
		static CGMImage()
		{
			directKeyword = "DIRECT";
			scaledKeyword = "SCALED";
			notFinalKeyword = "NOTFINAL";
			pieKeyword = "PIE";
			closeVisibleKeyword = "CLOSEVIS";
		}
		/// <summary>
		/// Guards bitmap creation: both counts must be positive, each below 49152, and their
		/// product below 32 million; e.g. 5000 × 5000 (25 million) passes, 6000 × 6000 (36 million)
		/// is rejected, and any zero count is rejected.
		/// </summary>
		private bool IsCellCountValid(double columns, double rows)
		{
			return columns * rows < 3.2E+07 && columns > 0.0 && rows > 0.0 && columns < 49152.0 && rows < 49152.0;
		}
		/// <summary>
		/// Returns clByBlock when there is no table or the index lies outside 0..Count-1, so a bad
		/// index never throws.
		/// </summary>
		private Color ColorFromTable(int index)
		{
			if (colorTable != null && index < colorTable.Count && index > -1)
			{
				return (Color)colorTable[index];
			}
			return CADConst.clByBlock;
		}
		/// <summary>
		/// Reading past dataLength returns 0 and marks the file truncated instead of throwing, so
		/// readers that run off the end finish with zero values.
		/// </summary>
		private byte GetByte(int offset)
		{
			if (offset < dataLength)
			{
				return data[offset];
			}
			isTruncated = true;
			return 0;
		}
		/// <summary>
		/// Passes the two bytes in file order to decoder.ToInt16; bytes past the end come in as
		/// zeros through GetByte.
		/// </summary>
		private short GetInt16(int offset)
		{
			return decoder.ToInt16(GetByte(offset), GetByte(offset + 1));
		}
		/// <summary>
		/// Passes the four bytes in file order to decoder.grj; each goes through GetByte, so a
		/// value crossing the end has zeros for its missing bytes.
		/// </summary>
		private int GetInt32(int offset)
		{
			return decoder.grj(GetByte(offset), GetByte(offset + 1), GetByte(offset + 2), GetByte(offset + 3));
		}
		/// <summary>
		/// Reverses the four bytes at offset so that BitConverter.ToSingle, which uses the
		/// machine's byte order, decodes a most-significant-byte-first float on a little-endian
		/// machine.
		/// </summary>
		private byte[] GetFloatBytes(int offset)
		{
			byte[] bytes = new byte[4];
			bytes[0] = GetByte(offset + 3);
			bytes[1] = GetByte(offset + 2);
			bytes[2] = GetByte(offset + 1);
			bytes[3] = GetByte(offset);
			return bytes;
		}
		/// <summary>
		/// Expects position at the element's two-byte header and leaves it on the first parameter
		/// byte. The short-form length in decoder.Header.Param3 is returned as is, except 31, where
		/// the real length is the next two bytes: Param3 6 at offset 100 returns 6 with position
		/// 102, while Param3 31 returns the word at 102..103 with position 104.
		/// </summary>
		private int ReadParameterLength()
		{
			position += 2;
			int length = decoder.Header.Param3;
			if (length == 31)
			{
				length = decoder.ToInt16(GetByte(position), GetByte(position + 1));
				position += 2;
			}
			return length;
		}
		/// <summary>
		/// Converter settings and attribute defaults for a new import: edge and line colours start
		/// as clNone and visible, real precision 16/0, integer precision -1; the default style is
		/// prepared last, after InitializeSections has set up the sections it uses.
		/// </summary>
		public CGMImage()
		{
			Converter.InitializeSections();
			Converter.SHXSettings.UseSHXFonts = false;
			Converter.SHXSettings.UseMultyTTFFonts = true;
			Converter.SHXSettings.UseTTFFonts = true;
			progress = new CGMProgressEvent(ReportStage);
			token = string.Empty;
			dataLength = 0L;
			currentEntityType = CGMTypeEntity.None;
			fillEnabled = false;
			fillColorSet = false;
			commandTable = new SortedList();
			isBinary = false;
			vdcTypeCode = 0;
			lineTypeScale = 10000f;
			decoder = new CommandDecoder();
			longCoordinates = false;
			currentText = null;
			coordinateScale = 1d;
			byteColorIndex = false;
			profileName = "";
			edgeProperty = default(EntProperty);
			edgeProperty.Color = CADConst.clNone;
			edgeProperty.Visibility = 1;
			lineProperty = default(EntProperty);
			lineProperty.Color = CADConst.clNone;
			lineProperty.Visibility = 1;
			textColor = CADConst.clNone;
			integerPrecision = -1;
			realPrecision.Width = 16;
			realPrecision.Height = 0;
			textAlignment = new Point(0, 0);
			characterExpansion = 1d;
			interiorStyle = 1;
			hatchIndex = 0;
			vdcPrecision.Type = VDCType.Real;
			vdcPrecision.Real = RealPrecision.Single;
			vdcPrecision.Index = IntPrecision.SmallInt;
			vdcPrecision.Integer = IntPrecision.SmallInt;
			InitializeDefaultStyle();
		}
		/// <summary>
		/// Loads a blank text through the converter, then makes Styles[0] an Arial TrueType style,
		/// the one text readers pick when textFontIndex is 0.
		/// </summary>
		private void InitializeDefaultStyle()
		{
			CADText text = new CADText();
			Converter.Loads(text);
			CADStyle style = (CADStyle)Converter.Styles[0];
			style.FontName = "Arial";
			style.PrimaryFont = "arial.ttf";
		}
		/// <summary>
		/// Called from LoadFromStream's finally block and from Dispose; it empties and drops the
		/// colour and command tables and sets progress, decoder, token and currentText to null, so
		/// these hold state only during a single load.
		/// </summary>
		private void ReleaseResources()
		{
			if (colorTable != null)
			{
				colorTable.Clear();
			}
			colorTable = null;
			metafileName = null;
			token = null;
			if (commandTable != null)
			{
				commandTable.Clear();
			}
			commandTable = null;
			layer = null;
			progress = null;
			decoder = null;
			profileName = null;
			currentText = null;
		}
		public override void Dispose()
		{
			ReleaseResources();
			base.Dispose();
		}
		/// <summary>
		/// Puts coordinate decoding back to its defaults before a parse: two-byte integer
		/// coordinates, unit scales and no metric scaling, so TransformPoint leaves integer values
		/// unscaled until scale-mode or extent elements change scaleFactor.
		/// </summary>
		private void ResetState()
		{
			isTruncated = false;
			longCoordinates = false;
			coordinateScale = 1d;
			floatCoordinates = false;
			lastProgressPosition = 0;
			scaleFactor = new DPoint(1d, 1d, 1d);
			metricScaling = false;
			metricScale = new DPoint(1d, 1d, 1d);
		}
		/// <summary>
		/// Any exception from opening or parsing is swallowed, leaving whatever was loaded; the
		/// stream is disposed in every case.
		/// </summary>
		public override void LoadFromFile(string path)
		{
			Stream stream = null;
			try
			{
				stream = File.OpenRead(path);
				LoadFromStream(stream);
				GetExtents();
			}
			catch (Exception)
			{
			}
			finally
			{
				CADConst.DisposeObject(stream);
				stream = null;
			}
		}
		public override void LoadFromStream(Stream stream)
		{
			try
			{
				if (ehb())
				{
					eer = true;
				}
				dataLength = 0L;
				data = null;
				// data gets one spare byte; a single Stream.Read call fills at most dataLength
				// bytes, with dataLength cast to int for it.
				dataLength = stream.Length;
				data = new byte[dataLength + 1];
				stream.Read(data, 0, (int)dataLength);
				if (dataLength > 0)
				{
					position = 0;
					ResetState();
					// A thirtieth of the input between progress reports; e.g. 3000 bytes give a
					// report about every 100 bytes.
					progressStep = (int)Math.Round((double)dataLength / 30d);
					ReportStage(ProgressStage.Starting, 1, (int)dataLength);
					DetectBinaryFormat();
					InitializeCommands();
					if (isBinary)
					{
						ParseBinary();
						// A binary parse counts as complete only when it stopped before the last
						// byte and the two bytes at position are 0 and 64; otherwise the file is
						// marked truncated.
						isTruncated = position >= dataLength - 1 || GetByte(position) != 0 || GetByte(position + 1) != 64;
					}
					else
					{
						ParseClearText();
					}
					ReportStage(ProgressStage.Ending, position, (int)dataLength);
					LoadViewPortFrom(Converter);
					GetExtents();
				}
				else
				{
					// Empty input: nothing is parsed and the file is not marked truncated.
					isTruncated = false;
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				// Runs even after a swallowed exception, so the parse-time tables are dropped
				// whatever happened.
				ReleaseResources();
				egf();
			}
		}
		/// <summary>
		/// ReadToken returns 1 for a token ended by a space, comma, bracket or line break, 2 for
		/// one ended by ';' and 0 at the end of data; the loop runs until 0 or a stop request. Each
		/// keyword is upper-cased and looked up, and its reader takes the parameters through more
		/// ReadToken calls. An unknown keyword matches no case, so its parameters come back as
		/// tokens that are looked up in turn and usually match nothing.
		/// </summary>
		private void ParseClearText()
		{
			scaleModeSet = false;
			// The four dash patterns are registered before any element so ApplyProperties can find
			// them by name.
			AddLineTypes();
			currentText = null;
			for (byte separator = ReadToken(); separator > 0 && !Converter.IsStopped; separator = ReadToken())
			{
				// A truncated file: the element without its closing ';' is not read.
				if (separator == 1 && Array.IndexOf(data, (byte)59, position, (int)dataLength - position) < 0)
				{
					break;
				}
				// IndexOfKey gives the alphabetical position; GetByIndex turns it into the
				// insertion order stored as the value, which the case labels use: LINE was added
				// fourteenth, so it maps to 13 and ReadPolyline.
				commandIndex = commandTable.IndexOfKey(token.ToUpper());
				if (commandIndex > -1)
				{
					commandIndex = Convert.ToInt32(commandTable.GetByIndex(commandIndex));
				}
				switch (commandIndex)
				{
					case 0:
						ReadBackgroundColor();
						break;
					case 1:
						ReadMetafileName();
						break;
					case 5:
						ReadCharacterHeight();
						break;
					case 9:
						ReadCharacterOrientation();
						break;
					case 12:
						ReadColorMode();
						break;
					case 13:
						ReadPolyline();
						break;
					case 14:
						ReadLineWidthMode();
						break;
					case 15:
						ReadMarkerSizeMode();
						break;
					case 16:
						ReadEdgeColor();
						break;
					case 17:
						ReadEdgeType();
						break;
					case 18:
						ReadEdgeVisibility();
						break;
					case 19:
						ReadEdgeWidth();
						break;
					case 20:
						ReadEdgeWidthMode();
						break;
					case 22:
						ReadMetafileVersion();
						break;
					case 23:
						ReadEllipse();
						break;
					case 26:
						ReadFillColor();
						break;
					case 27:
						ReadFontList();
						break;
					case 30:
						ReadInteriorStyle();
						break;
					case 31:
						ReadPolygon();
						break;
					case 32:
						ReadRectangle();
						break;
					case 33:
						ReadScaleMode();
						break;
					case 34:
						ReadTextColor();
						break;
					case 35:
						ReadTextFontIndex();
						break;
					case 39:
						ReadRestrictedText();
						break;
					case 40:
						ReadLineType();
						break;
					case 41:
						ReadLineColor();
						break;
					case 42:
						ReadLineWidth();
						break;
					case 43:
						ReadCircle();
						break;
					case 44:
						ReadPolyBezier();
						break;
					case 45:
						// BEGFIGURE and ENDFIGURE only toggle inFigure, which routes later
						// entities to edge properties and keeps fillEnabled across fills.
						inFigure = true;
						break;
					case 46:
						inFigure = false;
						break;
					case 50:
						ReadColorTable();
						break;
					case 51:
						ReadEllipticalArc();
						break;
					case 52:
						ReadAppendText();
						break;
					case 53:
						ReadCellArray();
						break;
					case 54:
						ReadDisjointPolyline();
						break;
					case 55:
						ReadMarkerType();
						break;
					case 56:
						ReadMarkerSize();
						break;
					case 57:
						ReadMarkerColor();
						break;
					case 58:
						ReadMarker();
						break;
					case 59:
						ReadText();
						break;
					case 60:
						ReadPolygonSet();
						break;
					case 61:
						ReadArc3Point();
						break;
					case 62:
						// Closed arcs are styled with edge properties and keep the fill state as
						// inside a figure, and inFigure is off afterwards even if a figure was
						// open before.
						inFigure = true;
						ReadArc3PointClose();
						inFigure = false;
						break;
					case 63:
						ReadArcCenter();
						break;
					case 64:
						inFigure = true;
						ReadArcCenterClose();
						inFigure = false;
						break;
					case 65:
						inFigure = true;
						ReadEllipticalArcClose();
						inFigure = false;
						break;
					case 66:
						ReadHatchIndex();
						break;
				}
				// Progress is checked after every element, unknown ones included.
				UpdateProgress();
			}
			// A text still waiting for its final part when the data ends is emitted as it stands.
			if (currentText != null)
			{
				AddEntity(currentText);
			}
		}
		private void ReadTextFontIndex()
		{
			// The index into Converter.Styles; ReadText and ReadRestrictedText clamp it to the
			// last style.
			ReadToken();
			textFontIndex = CADConst.ccv(token, 0);
		}
		private void ReadTextColor()
		{
			textColor = ReadColor();
			NormalizeBlack(ref textColor);
		}
		/// <summary>
		/// Only marks that SCALEMODE was seen, which ReadLineWidth and ReadEdgeWidth require; its
		/// two parameter tokens are consumed so they are not taken for keywords.
		/// </summary>
		private void ReadScaleMode()
		{
			scaleModeSet = true;
			ReadToken();
			ReadToken();
			ParseDouble(token);
		}
		// TEXT: point, final flag, string.
		private void ReadText()
		{
			// A pending non-final text is reused, so this element overwrites its point and string.
			if (currentText == null)
			{
				currentText = new CADText();
			}
			ReadPoint(ref currentText.VertexPoint);
			ReadToken();
			string finalFlag = token.ToUpper();
			currentText.Text = ReadQuotedString();
			// E.g. with three styles an index of 5 becomes 2.
			if (textFontIndex >= Converter.GetCounts(ConvSection.Styles))
			{
				textFontIndex = Converter.GetCounts(ConvSection.Styles) - 1;
			}
			currentText.Style = (CADStyle)Converter.Styles[textFontIndex];
			currentText.Height = characterHeight;
			currentText.Color = textColor;
			// Clear-text rotation is the negated OrientationAngle; ReadTextBinary uses it without
			// negation.
			currentText.Rotation = (float)(-OrientationAngle(charOrientation));
			// Any flag other than NOTFINAL emits the text now; NOTFINAL keeps it for APNDTEXT.
			if (finalFlag != notFinalKeyword)
			{
				AddEntity(currentText);
				currentText = null;
			}
		}
		// RESTRTEXT: delta width, delta height, point, final flag, string.
		private void ReadRestrictedText()
		{
			DPoint firstPoint = default(DPoint);
			DPoint secondPoint = default(DPoint);
			currentEntityType = CGMTypeEntity.Text;
			currentText = new CADText();
			// firstPoint receives the two deltas, read only to move past them; the text is
			// anchored at the second pair.
			ReadPoint(ref firstPoint);
			ReadPoint(ref secondPoint);
			ReadToken();
			string finalFlag = token.ToUpper();
			currentText.Point = secondPoint;
			currentText.Point1 = secondPoint;
			currentText.Text = ReadQuotedString();
			if (textFontIndex >= Converter.GetCounts(ConvSection.Styles))
			{
				textFontIndex = Converter.GetCounts(ConvSection.Styles) - 1;
			}
			currentText.Style = (CADStyle)Converter.Styles[textFontIndex];
			currentText.Height = characterHeight;
			currentText.Color = textColor;
			currentText.Rotation = (float)(-OrientationAngle(charOrientation));
			if (finalFlag != notFinalKeyword)
			{
				AddEntity(currentText);
				currentText = null;
			}
		}
		/// <summary>
		/// Two opposite corners become a closed four-vertex polyline going (x1,y1), (x2,y1),
		/// (x2,y2), (x1,y2); e.g. corners (0,0) and (4,2) give (0,0), (4,0), (4,2), (0,2).
		/// </summary>
		private void ReadRectangle()
		{
			DPoint corner = default(DPoint);
			DPoint firstPoint = default(DPoint);
			DPoint secondPoint = default(DPoint);
			currentEntityType = CGMTypeEntity.Rectangle;
			CADVertex vertex;
			CADPolyLine polyline = new CADPolyLine();
			ReadPoint(ref firstPoint);
			ReadPoint(ref secondPoint);
			vertex = new CADVertex();
			vertex.Point = firstPoint;
			polyline.AddEntity(vertex);
			vertex = new CADVertex();
			corner.X = secondPoint.X;
			corner.Y = firstPoint.Y;
			vertex.Point = corner;
			polyline.AddEntity(vertex);
			vertex = new CADVertex();
			corner.X = secondPoint.X;
			corner.Y = secondPoint.Y;
			vertex.Point = corner;
			polyline.AddEntity(vertex);
			vertex = new CADVertex();
			corner.X = firstPoint.X;
			corner.Y = secondPoint.Y;
			vertex.Point = corner;
			polyline.AddEntity(vertex);
			polyline.Closed = true;
			AddEntity(polyline);
		}
		/// <summary>
		/// Points are taken in pairs, each pair becoming a separate line; the loop ends when a
		/// point's last token ends the element or the data. A start point that ends the element is
		/// dropped, so 5 points give 2 lines.
		/// </summary>
		private void ReadDisjointPolyline()
		{
			currentEntityType = CGMTypeEntity.DisjtPolyline;
			int separator = 1;
			CADEntityCollection entities = new CADEntityCollection();
			while (separator == 1)
			{
				CADLine line = new CADLine();
				separator = ReadPoint(ref line.StartPoint);
				if (separator == 1)
				{
					separator = ReadPoint(ref line.EndPoint);
					entities.Add(line);
				}
				else
				{
					line = null;
				}
			}
			AddEntities(entities);
			entities.Clear();
		}
		/// <summary>
		/// Each vertex is followed by an edge-flag token; a flag containing CLOSEVIS closes the
		/// current polygon and starts a new one for the next vertex. Polygons left without vertices
		/// are removed, and all parts go through one AddEntities call and so share one fill.
		/// </summary>
		private void ReadPolygonSet()
		{
			currentEntityType = CGMTypeEntity.Polygone;
			int separator = 1;
			CADPolyLine polyline = new CADPolyLine();
			CADEntityCollection entities = new CADEntityCollection();
			entities.Add(polyline);
			polyline.Closed = true;
			while (separator == 1)
			{
				CADVertex vertex = new CADVertex();
				separator = ReadPoint(ref vertex.point);
				polyline.AddEntity(vertex);
				if (separator == 1)
				{
					separator = ReadToken();
					// Only when the flag is not the element's last token; a CLOSEVIS that ends the
					// element starts no new polygon.
					if (separator == 1 && token.ToUpper().IndexOf(closeVisibleKeyword) > -1)
					{
						polyline = new CADPolyLine();
						entities.Add(polyline);
						polyline.Closed = true;
					}
				}
			}
			for (int i = entities.Count - 1; i >= 0; i--)
			{
				if (((CADPolyLine)entities[i]).Count < 1)
				{
					entities.RemoveAt(i);
				}
			}
			AddEntities(entities);
			entities.Clear();
		}
		/// <summary>
		/// Vertices are read until one ends the element, and that last vertex is still added; the
		/// polygon is closed, so AddFill treats it as a boundary.
		/// </summary>
		private void ReadPolygon()
		{
			currentEntityType = CGMTypeEntity.Polygone;
			int separator = 1;
			CADPolyLine polyline = new CADPolyLine();
			polyline.Closed = true;
			while (separator == 1)
			{
				CADVertex vertex = new CADVertex();
				separator = ReadPoint(ref vertex.point);
				polyline.AddEntity(vertex);
			}
			AddEntity(polyline);
		}
		/// <summary>
		/// Same as ReadPolygon but open; AddFill fills it only when its first and last vertices
		/// coincide.
		/// </summary>
		private void ReadPolyline()
		{
			currentEntityType = CGMTypeEntity.Polyline;
			int separator = 1;
			CADPolyLine polyline = new CADPolyLine();
			polyline.Closed = false;
			while (separator == 1)
			{
				CADVertex vertex = new CADVertex();
				separator = ReadPoint(ref vertex.point);
				polyline.AddEntity(vertex);
			}
			AddEntity(polyline);
		}
		/// <summary>
		/// The first token, the continuity indicator, is skipped, and line and edge types reset to
		/// solid. Every fourth vertex is repeated so consecutive groups of four share end points:
		/// P0..P6 become P0 P1 P2 P3 P3 P4 P5 P6 P6, nine vertices, which BuildBezierSpline reads
		/// as two segments, P0..P3 and P3..P6.
		/// </summary>
		private void ReadPolyBezier()
		{
			ReadToken();
			currentEntityType = CGMTypeEntity.PolyBezier;
			CADSpline spline = new CADSpline();
			lineProperty.TypeLine = 0;
			edgeProperty.TypeLine = 0;
			byte separator = 1;
			CADCollection<CADVertex> vertices = new CADCollection<CADVertex>();
			while (separator == 1)
			{
				CADVertex vertex = new CADVertex();
				vertices.Add(vertex);
				separator = ReadPoint(ref vertex.point);
				if (vertices.Count % 4 == 0)
				{
					CADVertex joint = new CADVertex();
					joint.Point = vertex.Point;
					vertices.Add(joint);
				}
			}
			BuildBezierSpline(spline, vertices);
			AddEntity(spline);
		}
		private void ReadMetafileVersion()
		{
			ReadToken();
			metafileVersion = CADConst.ccv(token, 0);
		}
		private void ReadMarkerSizeMode()
		{
			ReadToken();
			// markerSizeMode is 0 for DIRECT and 1 for anything else.
			markerSizeMode = Convert.ToInt32(token != directKeyword);
		}
		/// <summary>
		/// Markers are styled with line properties, so MARKERCOLR, MARKERSIZE and MARKERTYPE write
		/// into lineProperty and replace the line colour, width and type.
		/// </summary>
		private void ReadMarkerColor()
		{
			lineProperty.Color = ReadColor();
			NormalizeBlack(ref lineProperty.Color);
		}
		private void ReadMarkerSize()
		{
			ReadToken();
			lineProperty.Width = Math.Round(ParseDouble(token));
		}
		private void ReadMarkerType()
		{
			ReadToken();
			lineProperty.TypeLine = CADConst.ccv(token, 0);
		}
		/// <summary>
		/// Builds the marker for lineProperty.TypeLine with lineProperty.Width as its size: type 1
		/// an unfilled circle, type 4 a filled circle, type 2 one square, type 3 three squares 30°
		/// apart, type 5 two squares 45° apart; any other type emits nothing. Marker fills take the
		/// marker colour.
		/// </summary>
		private void ReadMarker()
		{
			currentEntityType = CGMTypeEntity.Marker;
			DPoint markerPoint = default(DPoint);
			ReadPoint(ref markerPoint);
			fillColorSet = true;
			fillColor = lineProperty.Color;
			CADEntityCollection entities = new CADEntityCollection();
			switch (lineProperty.TypeLine)
			{
				case 1:
					fillColorSet = false;
					AddCircleMarker(entities, markerPoint);
					break;
				case 2:
					AddSquareMarker(entities, markerPoint);
					break;
				case 3:
					AddRotatedSquares(3, 30, entities, markerPoint);
					break;
				case 4:
					AddCircleMarker(entities, markerPoint);
					break;
				case 5:
					AddRotatedSquares(2, 45, entities, markerPoint);
					break;
			}
			// fillEnabled follows fillColorSet, so only type 1 leaves the marker unfilled;
			// NeedsFill and AddEntities still decide whether a fill is made.
			fillEnabled = fillColorSet;
			AddEntities(entities);
			entities.Clear();
		}
		private DPoint PolarPoint(double angle, DPoint center, double radius)
		{
			// angle is in degrees.
			double radians = CADMath.Radian(angle);
			double sin = Math.Sin(radians);
			double cos = Math.Cos(radians);
			return new DPoint(center.X + cos * radius, center.Y + sin * radius, center.Z);
		}
		/// <summary>
		/// Squares are inscribed in a circle of radius width × √2, so each has half-side equal to
		/// width when unrotated; width 2 gives radius 2.83 and corners (±2, ±2) for the first
		/// square, later squares turning by step degrees. Point1 and Point2 are diagonal corners,
		/// the order AddSquareMarker also uses.
		/// </summary>
		private void AddRotatedSquares(int count, int step, CADEntityCollection entities, DPoint center)
		{
			double radius = lineProperty.Width * 1.4142135623730951;
			for (int i = 0; i < count; i++)
			{
				CADSolid solid = new CADSolid();
				entities.Add(solid);
				solid.Point = PolarPoint(i * step + 45, center, radius);
				solid.Point1 = PolarPoint(i * step + 135, center, radius);
				solid.Point3 = PolarPoint(i * step + 225, center, radius);
				solid.Point2 = PolarPoint(i * step + 315, center, radius);
			}
		}
		private void AddSquareMarker(CADEntityCollection entities, DPoint center)
		{
			// Axis-aligned square of half-side lineProperty.Width around the centre.
			CADSolid solid = new CADSolid();
			entities.Add(solid);
			solid.Point = new DPoint(center.X - lineProperty.Width, center.Y - lineProperty.Width, center.Z);
			solid.Point1 = new DPoint(center.X + lineProperty.Width, center.Y - lineProperty.Width, center.Z);
			solid.Point2 = new DPoint(center.X - lineProperty.Width, center.Y + lineProperty.Width, center.Z);
			solid.Point3 = new DPoint(center.X + lineProperty.Width, center.Y + lineProperty.Width, center.Z);
		}
		private void AddCircleMarker(CADEntityCollection entities, DPoint center)
		{
			CADCircle circle = new CADCircle();
			entities.Add(circle);
			circle.Point = center;
			circle.Radius = lineProperty.Width;
		}
		private void ReadLineWidth()
		{
			// A width is kept only when the width mode is SCALED and SCALEMODE has been read;
			// otherwise it becomes 0.
			ReadToken();
			if (lineProperty.WidthSpecificationMode == 1 && scaleModeSet)
			{
				lineProperty.Width = ParseDouble(token);
			}
			else
			{
				lineProperty.Width = 0d;
			}
		}
		private void ReadLineType()
		{
			ReadToken();
			lineProperty.TypeLine = CADConst.ccv(token, 0);
		}
		private void ReadLineColor()
		{
			// Reading a line colour turns fill off unless a fill colour arrived since the last
			// fill; black becomes clByBlock.
			lineProperty.Color = ReadColor();
			if (!fillColorSet)
			{
				fillEnabled = false;
			}
			NormalizeBlack(ref lineProperty.Color);
		}
		private void ReadLineWidthMode()
		{
			ReadToken();
			lineProperty.WidthSpecificationMode = Convert.ToInt32(token == scaledKeyword);
		}
		private void ReadHatchIndex()
		{
			// The hatch index counts only while the interior style is HATCH; otherwise it is reset
			// to 0 and AddFill makes a solid fill.
			ReadToken();
			if (interiorStyle == 3)
			{
				hatchIndex = CADConst.ccv(token, 0);
			}
			else
			{
				hatchIndex = 0;
			}
		}
		private void ReadInteriorStyle()
		{
			// EMPTY maps to 0, HATCH to 3 and every other style to 1; IsSolidInterior tests bit 0,
			// so only EMPTY prevents a fill.
			ReadToken();
			if (token == "EMPTY")
			{
				interiorStyle = 0;
				return;
			}
			if (token == "HATCH")
			{
				interiorStyle = 3;
				return;
			}
			interiorStyle = 1;
		}
		private void ReadFontList()
		{
			// ReadToken drops spaces and commas, so the list arrives as one string of quoted names
			// and spaces inside names are lost; MakeFontName later puts spaces back before
			// capitals. For "Arial","Times Roman" the string is "Arial""TimesRoman" and the loop
			// adds Arial and TimesRoman.
			string text = string.Empty;
			while (ReadToken() == 1)
			{
				text = $"{text}{token}";
			}
			text += token;
			try
			{
				// i is the index of the last closing quote; the first search starts at 0.
				int i = -1;
				int length = text.Length;
				while (i < length)
				{
					// Looks for the next opening quote after the previous closing one; none left
					// ends the loop.
					int open = IndexOfChar('"', text, i + 1);
					if (open < 0)
					{
						break;
					}
					i = IndexOfChar('"', text, open + 1);
					// No closing quote: the name runs to the end of the string and i = length ends
					// the loop.
					if (i < 1)
					{
						i = length;
					}
					int nameLength = i - open - 1;
					// An empty pair of quotes still adds a style, named ClearStyle followed by the
					// current style count.
					string fontName = ((nameLength > 0) ? text.Substring(open + 1, i - open - 1) : $"ClearStyle{Converter.GetCounts(ConvSection.Styles)}");
					AddFontStyle(fontName);
				}
			}
			catch (Exception)
			{
			}
		}
		private void ReadFillColor()
		{
			// A fill colour enables filling and marks the colour as set, so later line or edge
			// colours do not turn fill off until AddFill clears the flag.
			fillColor = ReadColor();
			fillEnabled = true;
			fillColorSet = true;
			NormalizeBlack(ref fillColor);
		}
		private void ReadEllipticalArcClose()
		{
			// Parameters are the centre, two axis end points, start and end vectors and a close
			// type. The longer axis becomes the major axis with ratio shorter over longer: axis
			// points 4 and 2 from the centre give ratio 0.5 with the first as major. The arc is
			// emitted with its MakeArcOutline outline, a chord unless the close type contains PIE.
			DPoint[] points = new DPoint[5];
			currentEntityType = CGMTypeEntity.EllipticalArc;
			ReadPoint(ref points[0]);
			ReadPoint(ref points[1]);
			ReadPoint(ref points[2]);
			ReadPoint(ref points[3]);
			ReadPoint(ref points[4]);
			ReadToken();
			string closeType = token.ToUpper();
			CADEntityCollection entities = new CADEntityCollection();
			currentEntityType = CGMTypeEntity.EllipticalArc;
			CADEllipse ellipse = new CADEllipse();
			entities.Add(ellipse);
			ellipse.Point = points[0];
			double firstRadius = DPoint.Distance(points[1], points[0]);
			double secondRadius = DPoint.Distance(points[2], points[0]);
			if (firstRadius > secondRadius)
			{
				ellipse.Ratio = secondRadius / firstRadius;
				ellipse.radiusPoint = new DPoint(points[1].X - points[0].X, points[1].Y - points[0].Y, 0.0);
			}
			else
			{
				ellipse.Ratio = firstRadius / secondRadius;
				ellipse.radiusPoint = new DPoint(points[2].X - points[0].X, points[2].Y - points[0].Y, 0.0);
			}
			double firstAngle = AngleBetween(DPoint.Empty, points[1]);
			double secondAngle = AngleBetween(DPoint.Empty, points[2]);
			// The vectors are used as given when the first axis point's polar angle, measured
			// about DPoint.Empty rather than the centre, is the larger one, and swapped otherwise.
			if (firstAngle > secondAngle)
			{
				ellipse.StartAngle = EllipseAngle(ellipse, points[3]);
				ellipse.EndAngle = EllipseAngle(ellipse, points[4]);
			}
			else
			{
				ellipse.StartAngle = EllipseAngle(ellipse, points[4]);
				ellipse.EndAngle = EllipseAngle(ellipse, points[3]);
			}
			entities.Add(MakeArcOutline(ellipse, closeType.IndexOf(pieKeyword) == -1));
			AddEntities(entities);
			entities.Clear();
		}
		private void ReadEllipticalArc()
		{
			// Same decoding as ReadEllipticalArcClose without a close type; fillEnabled is cleared
			// before the open arc is emitted.
			DPoint[] points = new DPoint[5];
			currentEntityType = CGMTypeEntity.EllipticalArc;
			ReadPoint(ref points[0]);
			ReadPoint(ref points[1]);
			ReadPoint(ref points[2]);
			ReadPoint(ref points[3]);
			ReadPoint(ref points[4]);
			currentEntityType = CGMTypeEntity.EllipticalArc;
			CADEllipse ellipse = new CADEllipse();
			ellipse.Point = points[0];
			double firstRadius = DPoint.Distance(points[1], points[0]);
			double secondRadius = DPoint.Distance(points[2], points[0]);
			if (firstRadius > secondRadius)
			{
				ellipse.Ratio = secondRadius / firstRadius;
				ellipse.radiusPoint = new DPoint(points[1].X - points[0].X, points[1].Y - points[0].Y, 0.0);
			}
			else
			{
				ellipse.Ratio = firstRadius / secondRadius;
				ellipse.radiusPoint = new DPoint(points[2].X - points[0].X, points[2].Y - points[0].Y, 0.0);
			}
			double firstAngle = AngleBetween(DPoint.Empty, points[1]);
			double secondAngle = AngleBetween(DPoint.Empty, points[2]);
			if (firstAngle > secondAngle)
			{
				ellipse.StartAngle = EllipseAngle(ellipse, points[3]);
				ellipse.EndAngle = EllipseAngle(ellipse, points[4]);
			}
			else
			{
				ellipse.StartAngle = EllipseAngle(ellipse, points[4]);
				ellipse.EndAngle = EllipseAngle(ellipse, points[3]);
			}
			fillEnabled = false;
			AddEntity(ellipse);
		}
		private void ReadEllipse()
		{
			double ratio;
			// Centre and two axis end points; the longer axis gives radiusPoint relative to the
			// centre and ratio is shorter over longer, so radii 3 and 6 choose the second point
			// with ratio 0.5, and equal radii also choose the second with ratio 1.
			DPoint[] points = new DPoint[3];
			currentEntityType = CGMTypeEntity.Ellipse;
			CADEllipse ellipse = new CADEllipse();
			int axis;
			for (axis = 0; axis < 3; axis++)
			{
				ReadPoint(ref points[axis]);
			}
			double firstRadius = DPoint.Distance(points[1], points[0]);
			double secondRadius = DPoint.Distance(points[2], points[0]);
			ellipse.Point = points[0];
			if (firstRadius > secondRadius)
			{
				axis = 1;
				ratio = secondRadius / firstRadius;
			}
			else
			{
				axis = 2;
				ratio = firstRadius / secondRadius;
			}
			ellipse.radiusPoint = new DPoint(points[axis].X - points[0].X, points[axis].Y - points[0].Y, 0.0);
			ellipse.Ratio = ratio;
			AddEntity(ellipse);
		}
		private void ReadEdgeWidthMode()
		{
			ReadToken();
			// 1 only for SCALED; ReadEdgeWidth keeps widths only in that mode.
			edgeProperty.WidthSpecificationMode = Convert.ToInt32(token == scaledKeyword);
		}
		private void ReadEdgeWidth()
		{
			ReadToken();
			if (edgeProperty.WidthSpecificationMode == 1 && scaleModeSet)
			{
				edgeProperty.Width = ParseDouble(token);
			}
			else
			{
				edgeProperty.Width = 0d;
			}
		}
		private void ReadEdgeVisibility()
		{
			ReadToken();
			// ON makes edges visible; any other value hides them.
			edgeProperty.Visibility = Convert.ToInt16(token.ToUpper() == "ON");
		}
		private void ReadEdgeType()
		{
			ReadToken();
			edgeProperty.TypeLine = CADConst.ccv(token, 0);
		}
		private void ReadColorTable()
		{
			// The first token becomes entry 0, its integer taken as a packed ARGB value, and each
			// following group of three tokens adds an RGB entry. ReadColor and ReadCellColor add 1
			// to an index before the lookup, so index 0 reaches the first RGB entry.
			byte[] rgb = new byte[3];
			byte separator = ReadToken();
			pixelColor = Color.FromArgb(CADConst.ccv(token, 0));
			if (colorTable == null)
			{
				colorTable = new ArrayList();
			}
			colorTable.Add(pixelColor);
			while (separator == 1)
			{
				// A ';' inside a group stops it early; that group is still added, its missing
				// components kept from the previous group.
				for (int i = 0; i < 3; i++)
				{
					separator = ReadToken();
					rgb[i] = (byte)CADConst.ccv(token, 0);
					if (separator == 2)
					{
						break;
					}
				}
				pixelColor = Color.FromArgb(rgb[0], rgb[1], rgb[2]);
				colorTable.Add(pixelColor);
			}
		}
		private void ReadCellColor(byte[] cell)
		{
			// With colorMode 0 (DIRECT) a cell takes three tokens; otherwise one index token,
			// looked up with +1 as in ReadColor.
			ReadToken();
			cell[0] = (byte)CADConst.ccv(token, 0);
			if (colorMode == 0)
			{
				ReadToken();
				cell[1] = (byte)CADConst.ccv(token, 0);
				ReadToken();
				cell[2] = (byte)CADConst.ccv(token, 0);
				pixelColor = Color.FromArgb(cell[0], cell[1], cell[2]);
			}
			else
			{
				pixelColor = ColorFromTable(cell[0] + 1);
			}
		}
		private void ReadCellArray()
		{
			// Reads three corners and the column and row counts, skips one more token, then one
			// colour per cell row by row. Columns run right to left when the first corner's X
			// exceeds the second's, e.g. 3 columns land at pixel X 2, 1, 0; when the first
			// corner's Y is below the second's, row 0 lands on the last pixel row. Invalid counts
			// skip the element, leaving its cell tokens to the main loop.
			DPoint[] corners = new DPoint[5];
			byte[] cell = new byte[3];
			System.Drawing.Bitmap bitmap;
			for (int i = 0; i < 4; i++)
			{
				ReadToken();
				corners[i].X = ParseDouble(token);
				ReadToken();
				corners[i].Y = ParseDouble(token);
			}
			cell[2] = 0;
			if (!IsCellCountValid(corners[3].X, corners[3].Y))
			{
				return;
			}
			try
			{
				bitmap = new System.Drawing.Bitmap((int)corners[3].X, (int)corners[3].Y);
				corners[3].X -= 1.0;
				corners[3].Y -= 1.0;
				corners[4].X = corners[3].X * Convert.ToInt32(corners[0].X > corners[1].X);
				corners[4].Y = corners[3].Y * Convert.ToInt32(corners[0].Y < corners[1].Y);
				ReadToken();
				for (int row = 0; row <= corners[3].Y; row++)
				{
					int y = (int)Math.Abs(corners[4].Y - (double)row);
					for (int column = 0; column <= corners[3].X; column++)
					{
						ReadCellColor(cell);
						bitmap.SetPixel((int)Math.Abs(corners[4].X - (double)column), y, pixelColor);
					}
				}
				// The image is placed at the first corner, with Point1 and Point2 as the X and Y
				// extents to the second corner.
				CADImageEnt image = new CADImageEnt();
				image.Point = new DPoint(corners[0].X, corners[0].Y, 0.0);
				image.Point1 = new DPoint(corners[1].X - corners[0].X, 0.0, 0.0);
				image.Point2 = new DPoint(0.0, corners[1].Y - corners[0].Y, 0.0);
				image.Point3 = DPoint.One;
				image.SetImage(bitmap);
				Converter.GetSection(ConvSection.Entities).AddEntity(image);
				Converter.OnCreate(image);
				Converter.Loads(image);
			}
			catch (Exception)
			{
				return;
			}
			bitmap.Dispose();
		}
		private void ReadEdgeColor()
		{
			edgeProperty.Color = ReadColor();
			if (!fillColorSet)
			{
				fillEnabled = false;
			}
			NormalizeBlack(ref edgeProperty.Color);
		}
		private void ReadColorMode()
		{
			ReadToken();
			// colorMode is 0 for DIRECT and 1 otherwise, which decides how ReadCellColor reads a
			// cell.
			colorMode = Convert.ToInt32(token != directKeyword);
		}
		private Color ReadColor()
		{
			// Reads up to three tokens, stopping at the one that ends the element. One or two
			// tokens mean a colour index from the first: "LINECOLR 5;" returns table entry 6,
			// clByBlock when missing. Three tokens give an RGB colour, e.g. "255 0 0;" is red.
			byte[] rgb = new byte[3];
			int i;
			for (i = 0; i < 3; i++)
			{
				byte separator = ReadToken();
				rgb[i] = (byte)CADConst.ccv(token, 0);
				if (separator == 2)
				{
					break;
				}
			}
			if (i >= 2)
			{
				return Color.FromArgb(rgb[0], rgb[1], rgb[2]);
			}
			return ColorFromTable(rgb[0] + 1);
		}
		private void ReadCircle()
		{
			// Centre point and radius token; clear text applies no scaling.
			DPoint center = default(DPoint);
			ReadPoint(ref center);
			ReadToken();
			double radius = ParseDouble(token);
			CADCircle circle = new CADCircle();
			circle.Point = center;
			circle.Radius = radius;
			AddEntity(circle);
		}
		private void ReadCharacterOrientation()
		{
			// Stores the up vector's X and Y in top and left and the base vector's X and Y in
			// right and bottom. CHARORI 0 1 1 0 gives rotation 0, and -1 0 0 1 gives
			// OrientationAngle -90, which ReadText negates to 90.
			ReadToken();
			charOrientation.top = ParseDouble(token);
			ReadToken();
			charOrientation.left = ParseDouble(token);
			ReadToken();
			charOrientation.right = ParseDouble(token);
			ReadToken();
			charOrientation.bottom = ParseDouble(token);
			charOrientation.ZMin = 0d;
			charOrientation.ZMax = 0d;
		}
		private void ReadCharacterHeight()
		{
			ReadToken();
			characterHeight = ParseDouble(token);
		}
		private void ReadMetafileName()
		{
			// Concatenates the tokens of the name up to the one ending the element; ReadToken has
			// already removed spaces and commas.
			metafileName = "";
			while (ReadToken() == 1)
			{
				metafileName += token;
			}
			metafileName += token;
			metafileName.Remove(0, 1);
			metafileName.Remove(metafileName.Length - 1, 1);
		}
		private void ReadArcCenterClose()
		{
			// Parameters are the centre, start and end vectors, radius and close type;
			// AngleBetween turns the vectors into angles about the origin. A close type containing
			// PIE adds a three-vertex polyline start–centre–end beside the arc; otherwise only the
			// arc is emitted.
			DPoint[] points = new DPoint[3];
			currentEntityType = CGMTypeEntity.CircularArcCenterClose;
			ReadPoint(ref points[0]);
			ReadPoint(ref points[1]);
			ReadPoint(ref points[2]);
			ReadToken();
			double radius = ParseDouble(token);
			ReadToken();
			string closeType = token.ToUpper();
			CADEntityCollection entities = new CADEntityCollection();
			CADArc arc = new CADArc();
			entities.Add(arc);
			arc.Radius = radius;
			arc.Point = points[0];
			arc.StartAngle = AngleBetween(DPoint.Empty, points[1]);
			arc.EndAngle = AngleBetween(DPoint.Empty, points[2]);
			if (closeType.IndexOf(pieKeyword) > -1)
			{
				CADPolyLine polyline = new CADPolyLine();
				entities.Add(polyline);
				CADVertex vertex = new CADVertex();
				polyline.AddEntity(vertex);
				vertex.Point = PointOnCircle(arc.Point, arc.Radius, arc.StartAngle);
				vertex = new CADVertex();
				polyline.AddEntity(vertex);
				vertex.Point = arc.Point;
				vertex = new CADVertex();
				polyline.AddEntity(vertex);
				vertex.Point = PointOnCircle(arc.Point, arc.Radius, arc.EndAngle);
			}
			AddEntities(entities);
			entities.Clear();
		}
		private DPoint PointOnCircle(DPoint center, double radius, double angle)
		{
			// angle is in degrees; centre (1,1), radius 2 and angle 90 give (1,3).
			double radians = angle * 0.017453292519943295;
			double sin = Math.Sin(radians);
			double cos = Math.Cos(radians);
			DPoint result = default(DPoint);
			result.X = center.X + cos * radius;
			result.Y = center.Y + sin * radius;
			result.Z = center.Z;
			return result;
		}
		private void ReadBackgroundColor()
		{
			// Always three tokens as RGB; the fill colour starts out as the background colour.
			byte[] rgb = new byte[3];
			for (int i = 0; i < 3; i++)
			{
				ReadToken();
				rgb[i] = (byte)CADConst.ccv(token, 0);
			}
			backgroundColor = Color.FromArgb(rgb[0], rgb[1], rgb[2]);
			fillColor = backgroundColor;
		}
		private void ReadArcCenter()
		{
			// Like ReadArcCenterClose without a close type; the arc alone is emitted.
			DPoint[] points = new DPoint[3];
			currentEntityType = CGMTypeEntity.CircularArcCenter;
			ReadPoint(ref points[0]);
			ReadPoint(ref points[1]);
			ReadPoint(ref points[2]);
			ReadToken();
			CADArc arc = new CADArc();
			arc.Radius = ParseDouble(token);
			arc.Point = points[0];
			arc.StartAngle = AngleBetween(DPoint.Empty, points[1]);
			arc.EndAngle = AngleBetween(DPoint.Empty, points[2]);
			AddEntity(arc);
		}
		private void ReadArc3PointClose()
		{
			// Parameters are the start, middle and end points and a close type; CircumRadius and
			// ArcCenter give radius and centre, and the arc is emitted together with its
			// MakeArcOutline outline.
			DPoint[] points = new DPoint[4];
			currentEntityType = CGMTypeEntity.Arc;
			ReadPoint(ref points[0]);
			ReadPoint(ref points[1]);
			ReadPoint(ref points[2]);
			ReadToken();
			string closeType = token.ToUpper();
			CADEntityCollection entities = new CADEntityCollection();
			CADArc arc = new CADArc();
			entities.Add(arc);
			arc.Radius = CircumRadius(points[0], points[1], points[2]);
			points[3] = ArcCenter(arc.Radius, points[0], points[1], points[2]);
			arc.Point = points[3];
			// A clockwise arc is drawn counterclockwise from its end to its start.
			int clockwise = Convert.ToInt32(Turn(points[0], points[1], points[2]) < 0.0) << 1;
			// clockwise is 0 or 2 and picks the start from points[0] or points[2]; for (1,0),
			// (0,1), (-1,0) Turn is 2, so the arc runs from 0° to 180° around (0,0).
			arc.StartAngle = AngleBetween(points[3], points[clockwise]);
			arc.EndAngle = AngleBetween(points[3], points[2 - clockwise]);
			entities.Add(MakeArcOutline(arc, closeType.IndexOf(pieKeyword) == -1));
			AddEntities(entities);
			entities.Clear();
		}
		private void ReadArc3Point()
		{
			// Open three-point arc; fillEnabled is cleared before the arc is emitted.
			DPoint[] points = new DPoint[4];
			currentEntityType = CGMTypeEntity.Arc;
			ReadPoint(ref points[0]);
			ReadPoint(ref points[1]);
			ReadPoint(ref points[2]);
			CADArc arc = new CADArc();
			arc.Radius = CircumRadius(points[0], points[1], points[2]);
			points[3] = ArcCenter(arc.Radius, points[0], points[1], points[2]);
			arc.Point = points[3];
			// A clockwise arc is drawn counterclockwise from its end to its start.
			int clockwise = Convert.ToInt32(Turn(points[0], points[1], points[2]) < 0.0) << 1;
			arc.StartAngle = AngleBetween(points[3], points[clockwise]);
			arc.EndAngle = AngleBetween(points[3], points[2 - clockwise]);
			fillEnabled = false;
			AddEntity(arc);
		}
		private double Turn(DPoint first, DPoint second, DPoint third)
		{
			// Cross product of first→second and first→third: positive when the points turn
			// counterclockwise, negative clockwise, zero when collinear; (1,0), (0,1), (-1,0) give
			// 2.
			return (second.X - first.X) * (third.Y - first.Y) - (second.Y - first.Y) * (third.X - first.X);
		}
		// The centre is right of the chord first-second when the third point is left of it and
		// sees the chord at an obtuse angle, or right of it at an acute angle.
		private bool IsLowerSide(DPoint first, DPoint second, DPoint third)
		{
			// dot > 0 means the angle at third is acute; for (1,0), (0,1), (-1,0) dot is 2 and
			// Turn is 2, so the result is false.
			double dot = (first.X - third.X) * (second.X - third.X) + (first.Y - third.Y) * (second.Y - third.Y);
			return (Turn(first, second, third) > 0.0) != (dot > 0.0);
		}
		private DPoint ArcCenter(double radius, DPoint first, DPoint second, DPoint third)
		{
			// Places the centre on the perpendicular bisector of first–second, sqrt(r² − chord²/4)
			// from the chord midpoint, on the side IsLowerSide picks. For (1,0), (0,1), (-1,0)
			// with radius 1: midpoint (0.5, 0.5), distance 0.707, offset (-0.5, -0.5), IsLowerSide
			// false, so the centre is midpoint plus offset, (0, 0).
			double midX = (first.X + second.X) * 0.5;
			double midY = (first.Y + second.Y) * 0.5;
			double chordSquared = CADMath.Sqr(first.X - second.X) + CADMath.Sqr(first.Y - second.Y);
			double distance = Math.Sqrt(radius * radius - chordSquared * 0.25);
			double deltaX = first.X - second.X;
			double deltaY = first.Y - second.Y;
			double chord = Math.Sqrt(chordSquared);
			double offsetX = distance * deltaY / chord;
			double offsetY = (0.0 - distance) * deltaX / chord;
			DPoint result;
			if (IsLowerSide(first, second, third))
			{
				result = new DPoint(midX - offsetX, midY - offsetY, 0.0);
			}
			else
			{
				result = new DPoint(midX + offsetX, midY + offsetY, 0.0);
			}
			return result;
		}
		private double CircumRadius(DPoint first, DPoint second, DPoint third)
		{
			// Circumradius by Heron's formula, abc / (4 × area); for (1,0), (0,1), (-1,0) the
			// sides are √2, 2, √2, the area 1 and the radius 1. Collinear points leave no positive
			// area, so no finite radius results.
			double sideA = Math.Sqrt(CADMath.Sqr(first.X - second.X) + CADMath.Sqr(first.Y - second.Y));
			double sideB = Math.Sqrt(CADMath.Sqr(first.X - third.X) + CADMath.Sqr(first.Y - third.Y));
			double sideC = Math.Sqrt(CADMath.Sqr(second.X - third.X) + CADMath.Sqr(second.Y - third.Y));
			double halfPerimeter = (sideA + sideB + sideC) * 0.5;
			double area = Math.Sqrt(halfPerimeter * (halfPerimeter - sideA) * (halfPerimeter - sideB) * (halfPerimeter - sideC));
			return sideA * sideB * sideC / (4.0 * area);
		}
		private string ReadQuotedString()
		{
			// Takes raw bytes from position up to, not including, the next ';', because ReadToken
			// would split the string at spaces and commas. The first and last characters, normally
			// quotes, are removed when there are at least two, then leading spaces: 'Hello world'
			// gives Hello world. The ';' is left for the next ReadToken.
			string text = string.Empty;
			char c;
			for (c = (char)GetByte(position); position < dataLength && c != ';'; c = (char)GetByte(position))
			{
				position++;
				text += c;
			}
			if (text.Length > 1)
			{
				text = text.Remove(text.Length - 1, 1);
				text = text.Remove(0, 1);
			}
			while (text.Length > 1 && text[0] == ' ')
			{
				text = text.Remove(0, 1);
			}
			return text;
		}
		private void ReadAppendText()
		{
			// The flag token comes first, then the string; without a text pending from a NOTFINAL
			// TEXT the string is discarded.
			ReadToken();
			string finalFlag = token.ToUpper();
			string value = ReadQuotedString();
			if (currentText != null)
			{
				currentText.Text += value;
				if (finalFlag != notFinalKeyword)
				{
					AddEntity(currentText);
					currentText = null;
				}
			}
		}
		private byte ReadPoint(ref DPoint point)
		{
			// Returns the separator of the Y token, so callers learn whether more parameters
			// follow (1), the element ended (2) or the data ended (0).
			ReadToken();
			point.X = ParseDouble(token);
			byte result = ReadToken();
			point.Y = ParseDouble(token);
			point.Z = 0.0;
			return result;
		}
		private double ParseDouble(string value)
		{
			try
			{
				// Parses with the invariant number format; a token that is not a number gives 0.
				return double.Parse(value, CADConst.InvariantNumberFormat);
			}
			catch (Exception)
			{
			}
			return 0.0;
		}
		private byte ReadToken()
		{
			// Collects characters until a delimiter ends a non-empty token; delimiters met before
			// any character are skipped, so runs of spaces or commas count as one. The result is 2
			// for ';' or a ')' directly followed by ';', 1 for other delimiters, and 0 when the
			// data ends, even if a token was collected. Text between '%' signs is skipped.
			byte result = 0;
			token = "";
			while (true)
			{
				if (position >= dataLength)
				{
					result = 0;
					break;
				}
				char c = (char)GetByte(position);
				position++;
				result = 1;
				switch (c)
				{
					case '\n':
					case '\r':
					case ' ':
					case '(':
					case ',':
					case ';':
						if (token.Length <= 0)
						{
							continue;
						}
						result = (byte)(1 + Convert.ToByte(c == ';'));
						return result;
					case ')':
						if (token.Length <= 0)
						{
							continue;
						}
						result = (byte)(1 + Convert.ToByte(position + 1 < dataLength && GetByte(position) == 59));
						return result;
					case '%':
						// The byte right after the opening '%' is skipped unchecked, then bytes up
						// to the closing '%', which is consumed too.
						do
						{
							position++;
							c = (char)GetByte(position);
						}
						while (position < dataLength && c != '%');
						position++;
						continue;
				}
				token = $"{token}{c}";
			}
			return result;
		}
		private void UpdateProgress()
		{
			// Reports once at least progressStep bytes have passed since the last report.
			if (position - lastProgressPosition >= progressStep)
			{
				lastProgressPosition = position;
				ReportStage(ProgressStage.Starting, position, (int)dataLength);
			}
		}
		private int FindCommand(ParametrsFld parameters)
		{
			// Linear search for the binary header whose first two fields match; the index returned
			// is the sorted position, equal to insertion order because InitializeBinaryCommands
			// adds increasing keys, or -1 when nothing matches.
			int index = 0;
			while (index < commandTable.Count && ((CommandDecoder)commandTable.GetByIndex(index)).Header.FirstTwoParams != parameters.FirstTwoParams)
			{
				index++;
			}
			if (index >= commandTable.Count)
			{
				index = -1;
			}
			return index;
		}
		private void AddLineTypes()
		{
			// Runs at the start of a clear-text parse and for binary element 1; in the binary case
			// lineTypeScale may first be recomputed from scaleFactor.X. The four patterns are
			// named CGMType2 to CGMType5, the names ApplyProperties builds from a line type
			// number.
			if (scaleFactor.X == 0.0)
			{
				scaleFactor = DPoint.Empty;
			}
			if (isBinary && vdcTypeCode == 0 && metafileVersion >= 3)
			{
				lineTypeScale = Convert.ToSingle(2.5 / scaleFactor.X);
			}
			CADLineType lineType = new CADLineType();
			lineType.Name = "CGMType2";
			lineType.Lines.Scale = lineTypeScale;
			lineType.Lines.Initialize(new double[2] { 0.04, -0.004 });
			Converter.Loads(lineType);
			Converter.GetSection(ConvSection.LTypes).AddEntity(lineType);
			lineType = new CADLineType();
			lineType.Name = "CGMType3";
			lineType.Lines.Scale = lineTypeScale;
			lineType.Lines.Initialize(new double[2] { 0.008, -0.002 });
			Converter.Loads(lineType);
			Converter.GetSection(ConvSection.LTypes).AddEntity(lineType);
			lineType = new CADLineType();
			lineType.Name = "CGMType4";
			lineType.Lines.Scale = lineTypeScale;
			lineType.Lines.Initialize(new double[4] { 0.04, -0.004, 0.004, -0.004 });
			Converter.Loads(lineType);
			Converter.GetSection(ConvSection.LTypes).AddEntity(lineType);
			lineType = new CADLineType();
			lineType.Name = "CGMType5";
			lineType.Lines.Scale = lineTypeScale;
			lineType.Lines.Initialize(new double[6] { 0.04, -0.004, 0.004, -0.004, 0.004, -0.004 });
			Converter.Loads(lineType);
			Converter.GetSection(ConvSection.LTypes).AddEntity(lineType);
		}
		private bool IsEven(int value)
		{
			// Clears bit 0 and compares: 6 stays 6 (true), 7 becomes 6 (false).
			return value >> 1 << 1 == value;
		}
		/// <summary>
		/// Empty: elements handled by it are still skipped, because ParseBinary moves position to
		/// nextCommandPosition after every element.
		/// </summary>
		private void SkipCommand()
		{
		}
		private void BeginPicture()
		{
			SkipCommand();
		}
		private void BeginPictureBody()
		{
			SkipCommand();
		}
		private int ReadInteger(ref int value)
		{
			// Reads a 1-, 2- or 4-byte integer after the header, 0 for any other length, and
			// returns the length. Position ends on the element's last byte, pad included: a 2-byte
			// value at 2..3 leaves position at 3, a 1-byte value at 2 moves it to the pad byte 3.
			int length = ReadParameterLength();
			switch (length)
			{
				case 1:
					value = GetByte(position);
					break;
				case 2:
					value = GetInt16(position);
					break;
				case 4:
					value = GetInt32(position);
					break;
				default:
					value = 0;
					break;
			}
			position += length - 1;
			position += Convert.ToInt32(IsEven(position));
			return length;
		}
		private void ReadMetafileDescription()
		{
			// Reads and upper-cases the description, and switches to four-byte float coordinates
			// scaled by CgmConstants.FixedPointScale when it holds both the Mil28003 and Ug180
			// signatures, or the IsoDraw one. The text between ProfileIdPrefix and the next '"'
			// becomes profileName, which ReadRealPrecision also consults.
			int length = ReadParameterLength();
			int start = position;
			position += length - 1;
			position += Convert.ToInt32(IsEven(position));
			string text = string.Empty;
			for (int i = 1; i <= length; i++)
			{
				text = string.Concat(text, Convert.ToChar(GetByte(start)));
				start++;
			}
			if (text.Length <= 0)
			{
				return;
			}
			for (int i = 1; i < text.Length; i++)
			{
				if (text[i] < ' ')
				{
					text.Insert(i, " ");
				}
			}
			text = text.ToUpper();
			if (text.IndexOf(CgmConstants.Mil28003Signature) > -1 && text.IndexOf(CgmConstants.Ug180Signature) > -1 || text.IndexOf(CgmConstants.IsoDrawSignature) > -1)
			{
				coordinateScale = CgmConstants.FixedPointScale;
				longCoordinates = true;
				floatCoordinates = true;
			}
			int profileStart = text.IndexOf(CgmConstants.ProfileIdPrefix);
			if (profileStart > -1)
			{
				profileStart += CgmConstants.ProfileIdPrefix.Length;
				length = IndexOfChar('"', text, profileStart);
				// The quote must lie after the prefix and the string must be longer than the quote
				// index plus the start; otherwise profileName keeps its value.
				if (length > -1 && length - profileStart > 0 && text.Length > length + profileStart)
				{
					profileName = text.Substring(profileStart, length - profileStart);
				}
			}
			if (profileName == CgmConstants.Mil28003BasicProfile)
			{
				coordinateScale = CgmConstants.FixedPointScale;
				longCoordinates = true;
				floatCoordinates = true;
			}
		}
		private int IndexOfChar(char value, string text, int startIndex)
		{
			// Returns the same index as string.IndexOf from startIndex, computed as the length
			// difference between text and the tail starting at the match; -1 when absent.
			int index = text.IndexOf(value, startIndex);
			if (index == -1)
			{
				return -1;
			}
			string tail = text.Substring(index, text.Length - index);
			return Math.Abs(tail.Length - text.Length);
		}
		private void ReadVdcType()
		{
			// A value of 1 switches coordinates to floats; it is kept in vdcTypeValue, not
			// vdcTypeCode.
			ReadInteger(ref vdcTypeValue);
			floatCoordinates = floatCoordinates || vdcTypeValue == 1;
		}
		private void AddFontStyle(string name)
		{
			// Adds a style to the Styles section; MakeFontName gives the font name, then " BT" is
			// moved before " (TrueType)" and " PS" dropped. "Futura BT Book" becomes "Futura BT
			// Book (TrueType)" and then "Futura Book BT (TrueType)". The style name is the raw
			// name with path characters and spaces replaced by '_'.
			CADStyle style = new CADStyle();
			Converter.GetSection(ConvSection.Styles).AddEntity(style);
			string fontName = MakeFontName(name);
			int index = fontName.IndexOf(" BT ");
			if (index > -1)
			{
				fontName = fontName.Remove(index, 3);
				index = fontName.IndexOf(" (");
				fontName = fontName.Insert(index, " BT");
			}
			index = fontName.IndexOf(" PS ");
			if (index > -1)
			{
				fontName = fontName.Remove(index, 3);
			}
			style.PrimaryFont = fontName;
			if (style.PrimaryFont.Length == 0)
			{
				style.PrimaryFont = "Arial.ttf";
			}
			style.FontName = fontName;
			style.Name = MakeStyleName(name);
			Converter.Loads(style);
		}
		private string MakeStyleName(string name)
		{
			char[] invalidChars = new char[6] { '/', '\\', '#', '?', ':', ' ' };
			string result = name;
			if (result.Length > 0)
			{
				for (int i = 0; i < invalidChars.Length; i++)
				{
					result = result.Replace(invalidChars[i], '_');
				}
			}
			return result;
		}
		private string MakeFontName(string name)
		{
			// Inserts a space before a capital that follows a lower-case letter or a dropped
			// character, and before each run of digits; other characters are dropped and "
			// (TrueType)" appended. "TimesNewRoman" gives "Times New Roman (TrueType)", capital
			// runs such as "BT" stay together, and a leading digit also gets a space.
			int length = name.Length;
			int charKind = 2;
			string text = string.Empty;
			int i;
			for (i = 0; i < length; i++)
			{
				char c = name[i];
				if (char.IsLetter(c))
				{
					if (char.IsLower(c))
					{
						charKind = 1;
						text = text + name[i];
						continue;
					}
					if (charKind != 2 && i != length)
					{
						text += " ";
					}
					charKind = 2;
					text = text + name[i];
				}
				else if (char.IsNumber(c))
				{
					if (charKind != 3)
					{
						text += " ";
					}
					charKind = 3;
					text = text + name[i];
				}
				else
				{
					charKind = 0;
				}
			}
			return text + " (TrueType)";
		}
		private void ReadFontListBinary()
		{
			// Parameters are length-prefixed names, one count byte then that many characters, each
			// added as a style. A name containing HERSHEY switches on four-byte float coordinates
			// for the rest of the file. Position then goes to the element's last byte.
			try
			{
				if ((long)position > dataLength - 1)
				{
					return;
				}
				bool hershey = false;
				ushort length = Convert.ToUInt16(ReadParameterLength());
				int end = position + length - 1;
				end += Convert.ToInt32(IsEven(end));
				int consumed = 0;
				// consumed counts the count bytes as well as the characters, so the loop stops
				// once the parameter length is used up.
				while (consumed < length)
				{
					byte nameLength = GetByte(position);
					position++;
					consumed++;
					string name = "";
					for (int i = 0; i < nameLength; i++)
					{
						name = string.Concat(name, Convert.ToChar(GetByte(position)));
						position++;
						consumed++;
					}
					if (name.Length == 0)
					{
						name = "ClearStyle" + Converter.GetCounts(ConvSection.Styles);
					}
					AddFontStyle(name);
					if (!hershey)
					{
						hershey = name.ToUpper().IndexOf("HERSHEY") > -1;
						longCoordinates = longCoordinates ? true : hershey;
						floatCoordinates = floatCoordinates ? true : hershey;
					}
				}
				position = end;
			}
			catch (Exception)
			{
			}
		}
		private void ReadScaleModeBinary()
		{
			// A two-byte mode word then a four-byte float; a non-zero mode sets all three scale
			// components to that float, otherwise a fixed factor of 4133 is used.
			int length = ReadParameterLength();
			int start = position;
			position += length - 1;
			position += Convert.ToInt32(IsEven(position));
			metricScaling = Convert.ToBoolean(GetInt16(start));
			start += 2;
			byte[] factor = GetFloatBytes(start);
			if (metricScaling)
			{
				scaleFactor.Z = BitConverter.ToSingle(factor, 0);
				scaleFactor.X = scaleFactor.Z;
				scaleFactor.Y = scaleFactor.Z;
			}
			else
			{
				scaleFactor = new DPoint(4133.0, 4133.0, 4133.0);
			}
		}
		private int ReadCoordinateValue()
		{
			// Four bytes with longCoordinates, otherwise two; 2 << 1 is 4.
			int result;
			if (longCoordinates)
			{
				result = GetInt32(position);
			}
			else
			{
				result = GetInt16(position);
			}
			position += 2 << Convert.ToInt32(longCoordinates);
			return result;
		}
		private void ReadVdcExtent()
		{
			// Reads the first corner; with a 16-byte parameter and no metric scaling it also reads
			// the second and sets scaleFactor.X to 1 and Y to height over width, e.g. extent 0,0
			// to 1000,500 gives Y 0.5. A zero width leaves the raw height in scaleFactor.Y.
			DPoint size = default(DPoint);
			int length = ReadParameterLength();
			int end = position + length - 1;
			end += Convert.ToInt32(IsEven(end));
			DRect extent = new DRect(0.0, 0.0, 0.0, 0.0);
			extent.left = ReadCoordinateValue();
			extent.top = ReadCoordinateValue();
			size.Z = 0.0;
			if (!metricScaling && length == 16)
			{
				extent.right = ReadCoordinateValue();
				extent.bottom = ReadCoordinateValue();
				size.X = extent.right - extent.left;
				scaleFactor.Y = extent.bottom - extent.top;
				if (size.X != 0.0)
				{
					scaleFactor.Y = scaleFactor.Y / size.X;
					scaleFactor.X = 1.0;
				}
			}
			position = end;
		}
		private void ReadBackgroundColorBinary()
		{
			// Creates "Layer1", which AddEntities and AddFill give to every later entity, and sets
			// the fill and background colours to clByBlock.
			int length = ReadParameterLength();
			int start = position;
			position += length - 1;
			position += Convert.ToInt32(IsEven(position));
			backgroundColor = Color.FromArgb(GetByte(start + 2), GetByte(start + 3), GetByte(start + 4));
			fillColor = CADConst.clByBlock;
			backgroundColor = CADConst.clByBlock;
			layer = new CADLayer();
			layer.Name = "Layer1";
			layer.Visible = true;
			layer.Flags = 8;
			layer.Color = backgroundColor;
			Converter.Loads(layer);
			Converter.GetSection(ConvSection.Layers).AddEntity(layer);
			Converter.Loads(layer);
		}
		private void ReadIntegerPrecision()
		{
			// A precision of 32 means four-byte coordinates; any other value resets the
			// real-precision sizes to 16 and 0.
			ReadInteger(ref integerPrecision);
			longCoordinates = integerPrecision == 32;
			if (!longCoordinates)
			{
				realPrecision.Width = 16;
				realPrecision.Height = 0;
			}
		}
		private void ReadRealPrecision()
		{
			// A 10-byte parameter holds a two-byte form and two four-byte sizes and implies
			// four-byte coordinates; otherwise all three are two bytes. Four-byte coordinates also
			// follow from profileName equal to CgmConstants.WebCgmSignature, from sizes 9 and 23
			// in version 1, or elsewhere from form × (width + height) = 32 with integer precision
			// not 16, e.g. form 1 with 16 and 16. With form 1, unequal sizes then mean float
			// coordinates.
			int length = ReadParameterLength();
			int start = position;
			position += length - 1;
			position += Convert.ToInt32(IsEven(position));
			int form;
			if (length == 10)
			{
				longCoordinates = true;
				form = GetInt16(start);
				start += 2;
				realPrecision.Width = GetInt32(start);
				start += 4;
				realPrecision.Height = GetInt32(start);
			}
			else
			{
				form = GetInt16(start);
				start += 2;
				realPrecision.Width = GetInt16(start);
				start += 2;
				realPrecision.Height = GetInt16(start);
			}
			longCoordinates = longCoordinates || profileName == CgmConstants.WebCgmSignature;
			if (metafileVersion == 1)
			{
				longCoordinates = longCoordinates || realPrecision.Width == 9 && realPrecision.Height == 23;
			}
			else
			{
				longCoordinates = longCoordinates || form * (realPrecision.Width + realPrecision.Height) == 32 && integerPrecision != 16;
			}
			if (longCoordinates && form == 1)
			{
				floatCoordinates = realPrecision.Width != realPrecision.Height;
			}
		}
		private void ReadMetafileNameBinary()
		{
			// Copies the parameter bytes as characters; the last step leaves position on the
			// element's last byte: after 4 bytes at 2..5 position 6 steps back to 5, after 3 bytes
			// position 5 stays.
			int length = ReadParameterLength();
			metafileName = "";
			for (int i = 0; i < length; i++)
			{
				metafileName = string.Concat(metafileName, Convert.ToChar(GetByte(position)));
				position++;
			}
			position += Convert.ToInt32(!IsEven(position)) - 1;
		}
		private void ReadPolylineBinary(CGMTypeEntity entityType)
		{
			// Fills the parameter bytes with points, four bytes each with two-byte coordinates and
			// eight with four-byte ones, so 40 bytes give 10 or 5 vertices. A length above 32704
			// is cut to 32704 and the next two bytes are read as the following chunk's length,
			// until a chunk fits. Polygons come out closed, polylines open.
			currentEntityType = entityType;
			bool continued;
			CADPolyLine polyline = new CADPolyLine();
			int length = ReadParameterLength();
			do
			{
				continued = length > 32704;
				if (continued)
				{
					length = 32704;
				}
				byte wide = Convert.ToByte(longCoordinates);
				length = (int)Math.Round((double)length / (double)((wide + 1) << 2));
				for (int i = 0; i < length; i++)
				{
					CADVertex vertex = new CADVertex();
					vertex.Point = TransformPoint(ReadRawPoint());
					polyline.AddEntity(vertex);
				}
				if (continued)
				{
					length = GetInt16(position);
					position += 2;
				}
			}
			while (continued);
			position--;
			polyline.Closed = entityType == CGMTypeEntity.Polygone;
			AddEntity(polyline);
		}
		private double NormalizeCoordinate(double value)
		{
			// With two-byte coordinates the magnitude is taken and TransformPoint restores the
			// sign. When the real-precision sizes differ, the value goes through a 64-bit shift
			// left and arithmetic shift right by one, which also drops any fraction.
			if (!longCoordinates)
			{
				value = Math.Abs(value);
			}
			int shift = Convert.ToInt32(realPrecision.Width != realPrecision.Height);
			return (long)value << shift >> shift;
		}
		private DPoint TransformPoint(DPoint point)
		{
			// Scaling applies only for version 3 with vdcTypeCode 0 or with four-byte coordinates;
			// otherwise values pass through raw. Integer values become coordinateScale ×
			// scaleFactor × magnitude × sign, so -200 with scales 1 and 0.5 gives -100; float
			// coordinates reinterpret the integer's bits as a single.
			DPoint result = new DPoint(0.0, 0.0, 0.0);
			if ((vdcTypeCode == 0 && metafileVersion == 3) || longCoordinates)
			{
				DPoint normalized = new DPoint(NormalizeCoordinate(point.X), NormalizeCoordinate(point.Y), 0.0);
				// sign is -1 where normalising changed the value and 1 otherwise.
				DPoint sign = new DPoint((double)(1 - (Convert.ToInt32(normalized.X != point.X) << 1)), (double)(1 - (Convert.ToInt32(normalized.Y != point.Y) << 1)), 0.0);
				if (!floatCoordinates)
				{
					result.X = coordinateScale * scaleFactor.X * normalized.X * sign.X;
					result.Y = coordinateScale * scaleFactor.Y * normalized.Y * sign.Y;
				}
				else
				{
					result.X = sign.X * IntBitsToFloat((int)normalized.X);
					result.Y = sign.Y * IntBitsToFloat((int)normalized.Y);
				}
			}
			else
			{
				result.X = point.X;
				result.Y = point.Y;
			}
			return result;
		}
		private double IntBitsToFloat(int value)
		{
			// Reinterprets the 32 bits as a single-precision float; both conversions use the
			// machine byte order, so 0x3F800000 gives 1.0 on any machine.
			byte[] bytes = BitConverter.GetBytes(value);
			return BitConverter.ToSingle(bytes, 0);
		}
		private void AddEntity(CADEntity entity)
		{
			// Wraps one entity so it goes through the same styling and fill path as a group.
			CADEntityCollection entities = new CADEntityCollection();
			try
			{
				entities.Add(entity);
				AddEntities(entities);
			}
			finally
			{
				entities.Clear();
				entities = null;
			}
		}
		private bool IsSolidInterior()
		{
			// True for odd interior styles.
			return Convert.ToBoolean(interiorStyle & 1);
		}
		private bool NeedsFill()
		{
			// With vdcTypeCode 0, version 3 needs fillEnabled or a polygon, plus an odd interior
			// style; other versions need only the odd style for polygons, and fillEnabled, an odd
			// style and a non-polyline for other kinds. Any other vdcTypeCode fills whenever
			// fillEnabled is set.
			bool result = false;
			if (vdcTypeCode == 0)
			{
				if (metafileVersion == 3)
				{
					result = (fillEnabled || currentEntityType == CGMTypeEntity.Polygone) && IsSolidInterior();
				}
				else if (currentEntityType == CGMTypeEntity.Polygone)
				{
					result = IsSolidInterior();
				}
				else
				{
					result = fillEnabled && currentEntityType != CGMTypeEntity.Polyline && IsSolidInterior();
				}
			}
			else if (fillEnabled)
			{
				result = true;
			}
			return result;
		}
		private void AddEntities(CADEntityCollection entities)
		{
			// Styles each non-text entity with line properties when UsesLineProperties holds
			// outside a figure, else with edge properties, then sets the layer and calls OnCreate
			// and Loads. A fill is added only when NeedsFill agrees and some entity took edge
			// properties, so line-styled elements fill only inside figures. The fill enters the
			// Entities section before the outlines. currentEntityType resets to None, and an
			// exception drops the rest of the group silently.
			try
			{
				bool edgeUsed = false;
				int count = entities.Count;
				for (int i = 0; i < count; i++)
				{
					CADEntity entity = entities[i];
					if (!(entity is CADText))
					{
						if (UsesLineProperties() && !inFigure)
						{
							ApplyProperties(entity, lineProperty);
						}
						else
						{
							edgeUsed = true;
							ApplyProperties(entity, edgeProperty);
						}
					}
					entity.Layer = layer;
					Converter.OnCreate(entity);
					Converter.Loads(entity);
				}
				if (NeedsFill() && edgeUsed)
				{
					AddFill(entities);
				}
				for (int j = 0; j < count; j++)
				{
					CADEntity entity = entities[j];
					if (entity != null)
					{
						Converter.Loads(entity);
						Converter.GetSection(ConvSection.Entities).AddEntity(entity);
					}
				}
				currentEntityType = CGMTypeEntity.None;
			}
			catch (Exception)
			{
			}
		}
		private void AddHatchLine(float angle, int direction, CADCollection<HatchPatternData> patterns, DPoint basePoint)
		{
			// One continuous line family at the given angle through basePoint, with an offset of
			// 200 along X and ±200 along Y between lines.
			HatchPatternData pattern = new HatchPatternData();
			patterns.Add(pattern);
			pattern.baseP = basePoint;
			pattern.offset = new DPoint(200.0, direction * 200, 0.0);
			pattern.lineAngle = angle;
			pattern.isDash = false;
			pattern.lines = null;
			pattern.dashNum = 0;
		}
		private void AddHatchPattern(CADCollection<HatchPatternData> patterns, DPoint basePoint)
		{
			// hatchIndex 1 gives lines at 0°, 2 at 90°, 3 at 45°, 4 at −45°, 5 both 0° and 90°, 6
			// both diagonals; other values add no lines.
			switch (hatchIndex)
			{
				case 1:
					AddHatchLine(0f, 1, patterns, basePoint);
					break;
				case 2:
					AddHatchLine(90f, 1, patterns, basePoint);
					break;
				case 3:
					AddHatchLine(45f, -1, patterns, basePoint);
					break;
				case 4:
					AddHatchLine(-45f, 1, patterns, basePoint);
					break;
				case 5:
					AddHatchLine(0f, 1, patterns, basePoint);
					AddHatchLine(90f, 1, patterns, basePoint);
					break;
				case 6:
					AddHatchLine(45f, -1, patterns, basePoint);
					AddHatchLine(-45f, 1, patterns, basePoint);
					break;
			}
		}
		private bool IsClosed(CADPolyLine polyline)
		{
			// A polyline counts as closed when flagged or when its first and last vertices are
			// equal.
			bool closed = polyline.Closed;
			if (!closed && polyline.Count > 1)
			{
				DPoint first = ((CADVertex)polyline.Entities[0]).Point;
				DPoint last = ((CADVertex)polyline.Entities[polyline.Count - 1]).Point;
				closed = first == last;
			}
			return closed;
		}
		private void AddFill(CADEntityCollection entities)
		{
			// CircularArcCenter elements and open polylines, judged by the first entity only, get
			// no fill. Each entity becomes its own boundary of one solid CADCurvePolygon, or of a
			// CADHatch for interior style HATCH with a non-zero hatchIndex, in fillColor.
			// fillColorSet is cleared; fillEnabled is cleared too for version 3 with vdcTypeCode 0
			// outside figures, so there each fill uses up the fill colour.
			if (currentEntityType == CGMTypeEntity.CircularArcCenter)
			{
				return;
			}
			if (currentEntityType == CGMTypeEntity.Polyline && !IsClosed((CADPolyLine)entities[0]))
			{
				return;
			}
			CADCurvePolygon polygon = new CADCurvePolygon();
			CADHatch hatch = null;
			if (interiorStyle == 3 && hatchIndex > 0)
			{
				hatch = new CADHatch();
				// The hatch patterns are anchored at the top-left of the first entity's box.
				AddHatchPattern(hatch.HatchPatternData, entities[0].Box.TopLeft);
			}
			// fill is the hatch when one was made and the polygon otherwise; both are handled
			// through CADCurvePolygon casts.
			object fill = hatch ?? ((object)polygon);
			((CADCurvePolygon)fill).Color = fillColor;
			((CADCurvePolygon)fill).Layer = layer;
			int count = entities.Count;
			for (int i = 0; i < count; i++)
			{
				CADEntity entity = entities[i];
				CAD2DBoundaryList boundary = new CAD2DBoundaryList();
				((CADCurvePolygon)fill).BoundaryData.Add(boundary);
				boundary.boundaryFlags = 1;
				EntityType entType = entity.EntType;
				// Matched against boundaryTypes; an unmatched type leaves its boundary empty.
				for (int j = 0; j < 5; j++)
				{
					if (entType == boundaryTypes[j])
					{
						switch (j)
						{
							case 0:
								AddBoundaryPolyline(boundary, (CADPolyLine)entity);
								break;
							case 1:
								AddBoundaryCircle(boundary, (CADCircle)entity);
								break;
							case 2:
								AddBoundaryEllipse(boundary, (CADEllipse)entity);
								break;
							case 3:
								AddBoundarySpline(boundary, (CADSpline)entity);
								break;
							case 4:
								AddBoundaryArc(boundary, (CADArc)entity);
								break;
						}
						break;
					}
				}
			}
			if (inFigure || vdcTypeCode != 0 || metafileVersion != 3)
			{
				fillColorSet = false;
			}
			else
			{
				fillColorSet = false;
				fillEnabled = false;
			}
			Converter.GetSection(ConvSection.Entities).AddEntity((CADCurvePolygon)fill);
			Converter.OnCreate((CADEntity)fill);
			Converter.Loads((CADEntity)fill);
		}
		private void AddBoundaryArc(CAD2DBoundaryList boundary, CADArc arc)
		{
			// The arc's angles go straight into StartParam and EndParam, counterclockwise.
			CAD2DArc curve = new CAD2DArc();
			boundary.Add(curve);
			curve.CenterPoint = new CAD2DPoint(arc.Point.X, arc.Point.Y);
			curve.Radius = arc.Radius;
			curve.StartParam = arc.StartAngle;
			curve.EndParam = arc.EndAngle;
			curve.CounterClockWise = true;
		}
		private void AddBoundarySpline(CAD2DBoundaryList boundary, CADSpline spline)
		{
			CAD2DSpline curve = new CAD2DSpline();
			boundary.Add(curve);
			int count = spline.Controls.Count;
			for (int i = 0; i < count; i++)
			{
				DPoint control = spline.Controls[i];
				curve.AddControl(new CAD2DPoint(control.X, control.Y));
			}
			count = spline.Knots.Count;
			for (int j = 0; j < count; j++)
			{
				curve.AddKnot(Convert.ToSingle(spline.Knots[j]));
			}
		}
		private void AddBoundaryCircle(CAD2DBoundaryList boundary, CADCircle circle)
		{
			CAD2DArc curve = new CAD2DArc();
			boundary.Add(curve);
			curve.CenterPoint = new CAD2DPoint(circle.Point.X, circle.Point.Y);
			curve.Radius = circle.Radius;
			curve.StartParam = 0.0;
			curve.EndParam = 360.0;
			curve.CounterClockWise = true;
		}
		private void AddBoundaryEllipse(CAD2DBoundaryList boundary, CADEllipse ellipse)
		{
			// curve.Radius receives the axis ratio, and the angles are marked as not being
			// parameter angles.
			CAD2DEllipse curve = new CAD2DEllipse();
			boundary.Add(curve);
			curve.CenterPoint = new CAD2DPoint(ellipse.Point.X, ellipse.Point.Y);
			curve.majorPoint = new CAD2DPoint(ellipse.RadPt.X, ellipse.RadPt.Y);
			curve.Radius = ellipse.Ratio;
			curve.StartParam = ellipse.StartAngle;
			curve.EndParam = ellipse.EndAngle;
			curve.IsAngleInParam = false;
			curve.CounterClockWise = true;
		}
		private void AddBoundaryPolyline(CAD2DBoundaryList boundary, CADPolyLine polyline)
		{
			// Polyline boundaries get flags 7 instead of 1; the vertices are copied in order.
			boundary.boundaryFlags = 7;
			CAD2DPolyline curve = new CAD2DPolyline();
			boundary.Add(curve);
			int count = polyline.Count;
			for (int i = 0; i < count; i++)
			{
				CADVertex vertex = (CADVertex)polyline.Entities[i];
				curve.AddVertex(new CAD2DPoint(vertex.Point.X, vertex.Point.Y));
			}
		}
		private int ScaleLineWeight(double width)
		{
			// Multiplies a width by (width − 16000) / 40000: 56000 stays 56000 and 20000 becomes
			// 2000. ApplyProperties uses it only above 512.
			double factor = (width - 16000.0) / 40000.0;
			return (int)Math.Round(width * factor);
		}
		private void ApplyProperties(CADEntity entity, EntProperty property)
		{
			// Sets colour, weight, visibility and, for line types above 1, the matching CGMType
			// line type with lineTypeScale; widths above 512 go through ScaleLineWeight, smaller
			// ones are used directly.
			entity.Color = property.Color;
			if (property.Width > 512.0)
			{
				(entity as CADPenLine).Weight = ScaleLineWeight(property.Width);
			}
			else
			{
				(entity as CADPenLine).Weight = (float)property.Width;
			}
			entity.Visibility = Convert.ToBoolean(property.Visibility);
			if (property.TypeLine > 1)
			{
				entity.SetLType(Converter.LTypeByName(string.Concat("CGMType", Convert.ToInt32(property.TypeLine))));
				if (entity is CADPlotEntity)
				{
					(entity as CADPlotEntity).LineTypeScale = lineTypeScale;
				}
			}
		}
		private bool UsesLineProperties()
		{
			// Polylines, three-point and centre arcs, elliptical arcs, disjoint polylines, markers
			// and Bézier curves take line properties; polygons, rectangles, circles, ellipses and
			// the rest take edge properties.
			if (currentEntityType != CGMTypeEntity.Polyline && currentEntityType != CGMTypeEntity.Arc && currentEntityType != CGMTypeEntity.CircularArcCenter && currentEntityType != CGMTypeEntity.EllipticalArc && currentEntityType != CGMTypeEntity.DisjtPolyline && currentEntityType != CGMTypeEntity.Marker)
			{
				return currentEntityType == CGMTypeEntity.PolyBezier;
			}
			return true;
		}
		private int ReadBytes(int count)
		{
			// Copies count bytes into a new readBuffer and advances; the range check is
			// Array.Copy's own, which throws past the end of data.
			readBuffer = new byte[count];
			Array.Copy(data, position, readBuffer, 0, count);
			position += count;
			return count;
		}
		private int ReadIntValue(IntPrecision precision)
		{
			// Values are stored most significant byte first, so readBuffer is reversed before
			// BitConverter reads it on a little-endian machine. Word and other default precisions
			// give unsigned 16-bit values, SmallInt signed ones, and UInt32 throws.
			ReadBytes(intPrecisionSizes[(byte)precision]);
			int result = 0;
			switch (precision)
			{
				case IntPrecision.ShortInt:
					result = Convert.ToSByte(readBuffer[0]);
					break;
				case IntPrecision.Byte:
					result = readBuffer[0];
					break;
				default:
					Array.Reverse(readBuffer);
					result = BitConverter.ToUInt16(readBuffer, 0);
					break;
				case IntPrecision.SmallInt:
					Array.Reverse(readBuffer);
					result = BitConverter.ToInt16(readBuffer, 0);
					break;
				case IntPrecision.Int24:
					result = (data[0] << 16) + (data[1] << 8) + data[2];
					break;
				case IntPrecision.Int32:
					Array.Reverse(readBuffer);
					result = BitConverter.ToInt32(readBuffer, 0);
					break;
				case IntPrecision.UInt32:
					throw new Exception("ReadIntVal(IntPrecision.UInt32)");
			}
			return result;
		}
		private float ReadRealValue(RealPrecision precision)
		{
			// Only single precision is decoded; other precisions still consume their bytes and
			// return 0.
			ReadBytes(realPrecisionSizes[(byte)precision]);
			float result = 0f;
			if (precision == RealPrecision.Single)
			{
				Array.Reverse(readBuffer);
				result = BitConverter.ToSingle(readBuffer, 0);
			}
			return result;
		}
		private double ReadVdcValue()
		{
			// Read with vdcPrecision; a type other than integer or real gives 0 without consuming
			// bytes.
			switch (vdcPrecision.Type)
			{
				case VDCType.Integer:
					return ReadIntValue(vdcPrecision.Integer);
				case VDCType.Real:
					return ReadRealValue(vdcPrecision.Real);
				default:
					return 0.0;
			}
		}
		private DPoint ReadVdcPoint()
		{
			return new DPoint(ReadVdcValue(), ReadVdcValue(), 0.0);
		}
		private Point ReadIntPoint()
		{
			return new Point(ReadIntValue(IntPrecision.Word), ReadIntValue(IntPrecision.Word));
		}
		private int ReadInt()
		{
			return ReadIntValue(vdcPrecision.Integer);
		}
		private double ReadReal()
		{
			return ReadRealValue(vdcPrecision.Real);
		}
		private DPoint ReadRawPoint()
		{
			// With two-byte coordinates each coordinate advances position by 2; with four-byte
			// ones ReadCoordinate adds 2 and this adds 2 more, so a point takes 4 or 8 bytes.
			DPoint result = default(DPoint);
			result.X = ReadCoordinate();
			position += 2;
			result.Y = ReadCoordinate();
			position += 2;
			return result;
		}
		private double ReadCoordinate()
		{
			double result;
			if (longCoordinates)
			{
				result = GetInt32(position);
				position += 2;
			}
			else
			{
				result = GetInt16(position);
			}
			return result;
		}
		private bool AddPartition(int value)
		{
			// Bit 15 of a partition length word says more partitions follow, and the low 15 bits
			// give the length from position. Only the final partition's end is rounded up to even:
			// length 7 at position 4 ends at 12, while 0x8010 at 4 ends at 20 and returns true.
			bool more = (value & 0x8000) != 0;
			nextCommandPosition = position + (value & 0x7FFF);
			if (!more && !IsEven(nextCommandPosition))
			{
				nextCommandPosition++;
			}
			partitionEnds.Add(nextCommandPosition);
			return more;
		}
		private short SwapBytes(short value)
		{
			// Swaps the two bytes, 0x1234 becoming 0x3412; BitConverter.ToInt16 reads the length
			// word in machine order, and the swap gives the file's most-significant-first value on
			// a little-endian machine.
			return (short)(((value >> 8) & 0xFF) | ((value << 8) & 0xFF00));
		}
		private int ReadCommandHeader()
		{
			// Decodes the header at position, computes nextCommandPosition, then returns position
			// to the header so readers start there. A short-form length goes straight to
			// AddPartition: a header at 100 with length 5 gives 107, rounded to 108. A length of
			// 31 starts a chain of length words, each read at the previous partition's end until
			// one lacks the continuation bit, and partitionEnds records every end.
			partitionEnds.Clear();
			int start = position;
			decoder.grj(GetByte(position), GetByte(position + 1));
			position += 2;
			short length = decoder.Header.Param3;
			if (length >= 31)
			{
				int afterLength = position + 2;
				try
				{
					nextCommandPosition = position;
					do
					{
						position = nextCommandPosition;
						byte[] bytes = new byte[2]
						{
							GetByte(position),
							GetByte(position + 1)
						};
						length = BitConverter.ToInt16(bytes, 0);
						position += 2;
					}
					while (AddPartition(SwapBytes(length)));
				}
				finally
				{
					position = afterLength;
				}
			}
			else
			{
				AddPartition(length);
			}
			position = start;
			return FindCommand(decoder.Header);
		}
		private void ParseBinary()
		{
			// Runs element by element until one byte before the end or a stop request; each
			// element's case number is its place in InitializeBinaryCommands, unknown ones are
			// skipped, and position then jumps to nextCommandPosition. Afterwards position moves
			// two bytes on and a pending text is emitted.
			for (; (long)position < dataLength - 1 && !Converter.IsStopped; position = nextCommandPosition)
			{
				UpdateProgress();
				commandIndex = ReadCommandHeader();
				// A truncated file: the element whose parameters run past the end (its padding aside) is not read.
				if (nextCommandPosition > (dataLength + 1 >> 1 << 1))
				{
					break;
				}
				switch (commandIndex)
				{
				case 1:
					AddLineTypes();
					SkipCommand();
					break;
				case 3:
					BeginPicture();
					break;
				case 4:
					BeginPictureBody();
					break;
				case 7:
					ReadInteger(ref metafileVersion);
					break;
				case 8:
					ReadMetafileDescription();
					break;
				case 9:
					ReadVdcType();
					break;
				case 13:
					ReadFontListBinary();
					break;
				case 16:
					ReadScaleModeBinary();
					break;
				case 17:
					ReadInteger(ref colorMode);
					break;
				case 18:
					ReadInteger(ref lineProperty.WidthSpecificationMode);
					break;
				case 19:
					ReadInteger(ref edgeProperty.WidthSpecificationMode);
					break;
				case 20:
					ReadVdcExtent();
					break;
				case 21:
					ReadBackgroundColorBinary();
					break;
				case 22:
					ReadIntegerPrecision();
					break;
				case 23:
					ReadRealPrecision();
					break;
				case 24:
					ReadInteger(ref markerSizeMode);
					break;
				case 25:
					ReadMetafileNameBinary();
					break;
				case 27:
					ReadVdcExtent();
					break;
				case 28:
					ReadScaleModeBinary();
					break;
				case 29:
					ReadPolylineBinary(CGMTypeEntity.Polyline);
					break;
				case 30:
				case 31:
					ReadTextBinary();
					break;
				case 32:
					ReadAppendTextBinary();
					break;
				case 33:
					ReadPolylineBinary(CGMTypeEntity.Polygone);
					break;
				case 34:
					ReadArcCenterCloseBinary();
					break;
				case 35:
					ReadPolyBezierBinary();
					break;
				case 36:
					ReadCellArrayBinary();
					break;
				case 37:
					ReadPolygonBinary();
					break;
				case 38:
					ReadCircleBinary();
					break;
				case 39:
					ReadArcCenterBinary();
					break;
				case 40:
					SkipByteParameters();
					break;
				case 41:
					ReadEllipseBinary();
					break;
				case 42:
					ReadEllipticalArcBinary();
					break;
				case 43:
					ReadEllipticalArcCloseBinary();
					break;
				case 44:
					SkipMarker();
					break;
				case 45:
					SkipByteParameters();
					break;
				case 46:
					ReadLineTypeBinary(ref lineProperty.TypeLine);
					break;
				case 47:
					ReadWidth(ref lineProperty.Width);
					break;
				case 48:
					ReadColorBinary(ref lineProperty.Color);
					break;
				case 49:
					// SkipToNextCommand replaces nextCommandPosition, so this element advances
					// only past its header and any long-form length.
					SkipToNextCommand();
					break;
				case 51:
					ReadInteger(ref textFontIndex);
					break;
				case 52:
					ReadColorTableBinary();
					break;
				case 53:
					ReadColorBinary(ref textColor);
					break;
				case 54:
					ReadCharacterHeightBinary();
					break;
				case 55:
					ReadCharacterOrientationBinary();
					break;
				case 56:
					SkipTextPath();
					break;
				case 57:
					ReadTextAlignment();
					break;
				case 58:
					SkipCharacterSpacing();
					break;
				case 59:
					SkipShortParameter();
					break;
				case 60:
					SkipParameterBytes();
					break;
				case 61:
					ReadInteger(ref interiorStyle);
					break;
				case 62:
					ReadFillColorBinary();
					break;
				case 63:
					ReadLineTypeBinary(ref edgeProperty.TypeLine);
					break;
				case 64:
					ReadWidth(ref edgeProperty.Width);
					break;
				case 65:
					ReadColorBinary(ref edgeProperty.Color);
					break;
				case 66:
					ReadEdgeVisibilityBinary();
					break;
				case 70:
					ReadTileArrayStart();
					break;
				case 71:
					ReadTileArrayEnd();
					break;
				case 73:
					ReadCharacterExpansion();
					break;
				case 74:
					ReadInteger(ref hatchIndex);
					break;
				case 75:
					ReadDisjointPolylineBinary();
					break;
				case 76:
					// Begin and end figure only toggle inFigure, which AddEntities and AddFill
					// consult.
					inFigure = true;
					SkipCommand();
					break;
				case 77:
					inFigure = false;
					SkipCommand();
					break;
				case 78:
					ReadTile();
					break;
				default:
					SkipCommand();
					break;
				case 0:
					break;
				}
			}
			position += 2;
			if (currentText != null)
			{
				AddEntity(currentText);
				currentText = null;
			}
		}
		private void ReadTileArrayStart()
		{
			// Skips four bytes, then reads position, direction, tile and cell counts, cell size,
			// image offset and image cell count in that order. The combined bitmap is made only
			// for a valid cell count, and a failed read leaves tiledImage partly filled.
			try
			{
				position += 4;
				tiledImage = new TiledImageData();
				tiledImage.Position = ReadVdcPoint();
				tiledImage.Direction = ReadIntPoint();
				tiledImage.NumberOfTiles = new Point(ReadInt(), ReadInt());
				tiledImage.NumberOfCells = new Point(ReadInt(), ReadInt());
				tiledImage.CellSize = new DPoint(ReadReal(), ReadReal(), 0.0);
				tiledImage.ImageOffset = new Point(ReadInt(), ReadInt());
				tiledImage.ImageNumberOfCells = new Point(ReadInt(), ReadInt());
				if (IsCellCountValid(tiledImage.ImageNumberOfCells.X, tiledImage.ImageNumberOfCells.Y))
				{
					tiledImage.Image = new System.Drawing.Bitmap(tiledImage.ImageNumberOfCells.X, tiledImage.ImageNumberOfCells.Y);
				}
			}
			catch
			{
			}
		}
		private void ReadTile()
		{
			// Tiles fill the bitmap row by row: with 3 tiles per row, tile 4 goes to row 1, column
			// 1, one tile's cell width and height from the origin. After the compression type, row
			// padding, an ignored integer and a byte-length-prefixed string, tiles with
			// compression 7 or 9 are decoded by GDI+ from the element's data; other tiles advance
			// the counter but draw nothing.
			position += 4;
			if (tiledImage != null)
			{
				try
				{
					int compression = ReadIntValue(vdcPrecision.Index);
					tiledImage.RowPadding = ReadInt();
					ReadInt();
					int tileRow = tiledImage.CurrentNumberTile / tiledImage.NumberOfTiles.X;
					int tileColumn = tiledImage.CurrentNumberTile % tiledImage.NumberOfTiles.X;
					tiledImage.CurrentNumberTile++;
					Point destPoint = new Point(tiledImage.NumberOfCells.X * tileColumn, tiledImage.NumberOfCells.Y * tileRow);
					position += ReadIntValue(IntPrecision.Byte) + 1;
					if (compression == 7 || compression == 9)
					{
						tiledImage.SupportedTiles++;
						MemoryStream memoryStream = new MemoryStream();
						try
						{
							// The compressed bytes are copied up to each partition end, skipping
							// the two-byte length word before the next partition.
							for (int i = 0; i < partitionEnds.Count; i++)
							{
								int chunkLength = partitionEnds[i] - position;
								if (chunkLength < 0 || position < 0 || (long)position + chunkLength > dataLength)
								{
									break;
								}
								memoryStream.Write(data, position, chunkLength);
								position += chunkLength + 2;
							}
							memoryStream.Position = 0L;
							System.Drawing.Bitmap image = new System.Drawing.Bitmap(memoryStream);
							try
							{
								Graphics graphics = Graphics.FromImage(tiledImage.Image);
								try
								{
									graphics.DrawImage(image, destPoint);
								}
								finally
								{
									if (graphics != null)
									{
										((IDisposable)graphics).Dispose();
									}
								}
							}
							finally
							{
								if (image != null)
								{
									((IDisposable)image).Dispose();
								}
							}
						}
						finally
						{
							if (memoryStream != null)
							{
								((IDisposable)memoryStream).Dispose();
							}
						}
					}
				}
				catch
				{
				}
			}
		}
		private void ReadTileArrayEnd()
		{
			// Emits the image only when it exists and IsSupported holds. Its size is the pixel
			// count divided by the cell size, so 400 pixels with cell size 0.5 give 800, and the
			// insertion point moves down by the height so the stored position is the top edge.
			if (tiledImage == null || tiledImage.Image == null || !tiledImage.IsSupported)
			{
				return;
			}
			try
			{
				CADImageEnt image = new CADImageEnt();
				image.SetImage(tiledImage.Image);
				image.Point = tiledImage.Position;
				DPoint scale = new DPoint(1.0, 1.0, 0.0);
				if (tiledImage.CellSize.X != 0.0)
				{
					scale.X = 1.0 / tiledImage.CellSize.X;
				}
				if (tiledImage.CellSize.Y != 0.0)
				{
					scale.Y = 1.0 / tiledImage.CellSize.Y;
				}
				image.Size = new DPoint((double)tiledImage.Image.Width * scale.X, (double)tiledImage.Image.Height * scale.Y, 0.0);
				image.Point = new DPoint(image.Point.X, image.Point.Y - image.Size.Y, image.Point.Z);
				AddEntity(image);
			}
			catch
			{
			}
		}
		private void ReadCharacterExpansion()
		{
			// A four-byte parameter holds a float's bits; shorter values are multiplied by
			// scaleFactor.X.
			int value = 0;
			if (ReadInteger(ref value) == 4)
			{
				characterExpansion = IntBitsToFloat(value);
			}
			else
			{
				characterExpansion = value * scaleFactor.X;
			}
		}
		private void ReadEdgeVisibilityBinary()
		{
			// One-, two- or four-byte visibility, 1 for any other length; before version 4 a
			// visibility of zero also enables fill.
			int length = ReadParameterLength();
			switch (length)
			{
				case 1:
					edgeProperty.Visibility = GetByte(position);
					break;
				case 2:
					edgeProperty.Visibility = GetInt16(position);
					break;
				case 4:
					edgeProperty.Visibility = (short)GetInt32(position);
					break;
				default:
					edgeProperty.Visibility = 1;
					break;
			}
			position += length - 1;
			position += Convert.ToInt32(IsEven(position));
			if (metafileVersion < 4)
			{
				fillEnabled = fillEnabled || edgeProperty.Visibility == 0;
			}
		}
		private void ReadFillColorDirect16()
		{
			// Takes the second byte of each two-byte component, at offsets 1, 3 and 5; fill
			// follows IsSolidInterior.
			fillColor = Color.FromArgb(GetByte(position + 1), GetByte(position + 3), GetByte(position + 5));
			position += 4;
			fillEnabled = IsSolidInterior();
		}
		private void ReadFillColorDirect()
		{
			// Any colour enables fill except white, since only white's ToArgb of -1 has absolute
			// value 1.
			fillColor = Color.FromArgb(GetByte(position), GetByte(position + 1), GetByte(position + 2));
			position += 3;
			fillEnabled = Math.Abs(fillColor.ToArgb()) != 1;
		}
		internal void ReadColorIndex(bool wide)
		{
			// A two-byte index moves position one extra byte. Without a colour table, index 3
			// takes the next three bytes as RGB; any other index goes through ColorFromTable,
			// which answers clByBlock without a table.
			int index;
			if (wide)
			{
				index = GetInt16(position);
				position++;
			}
			else
			{
				index = GetByte(position);
			}
			if (colorTable == null && index == 3)
			{
				fillColor = Color.FromArgb(GetByte(position + 1), GetByte(position + 2), GetByte(position + 3));
				position += 3;
			}
			else
			{
				fillColor = ColorFromTable(index);
			}
		}
		private void ReadFillColorBinary()
		{
			// Indexed fill colours always enable fill, direct ones decide for themselves, and
			// other lengths leave the colour unchanged; fillColorSet then mirrors fillEnabled and
			// black becomes clByBlock.
			switch (ReadParameterLength())
			{
				case 1:
					ReadColorIndex(wide: false);
					fillEnabled = true;
					break;
				case 2:
					ReadColorIndex(wide: true);
					fillEnabled = true;
					break;
				case 3:
					ReadFillColorDirect();
					break;
				case 6:
					ReadFillColorDirect16();
					break;
			}
			position += Convert.ToInt32(IsEven(position));
			fillColorSet = fillEnabled;
			NormalizeBlack(ref fillColor);
		}
		private void SkipParameterBytes()
		{
			// Only moves position and reads bytes through GetByte; ParseBinary advances by
			// nextCommandPosition anyway.
			position += 2;
			GetByte(position);
			position++;
			GetByte(position);
			position++;
			GetByte(position);
			position++;
			GetByte(position);
		}
		private void SkipShortParameter()
		{
			position += 3;
		}
		private void SkipCharacterSpacing()
		{
			SkipCommand();
		}
		private void ReadTextAlignment()
		{
			// Stores the horizontal and vertical alignment codes that ReadTextBinary maps to
			// HAlign and VAlign, then jumps to the element end.
			int length = ReadParameterLength();
			int end = position + length - 1;
			end += Convert.ToInt32(IsEven(end));
			textAlignment.X = (int)GetInt16(position);
			position += 2;
			textAlignment.Y = (int)GetInt16(position);
			position = end;
		}
		private void SkipTextPath()
		{
			position += 3;
		}
		private void ReadCharacterOrientationBinary()
		{
			// The up vector is read first and the base vector second, both transformed; the base
			// vector goes into TopLeft and the up vector, X and Y swapped, into BottomRight, and
			// OrientationAngle later reads the rectangle's fields.
			int length = ReadParameterLength();
			int end = position + length - 1;
			end += Convert.ToInt32(IsEven(end));
			DPoint upVector = TransformPoint(ReadRawPoint());
			DPoint baseVector = TransformPoint(ReadRawPoint());
			charOrientation.TopLeft = new DPoint(baseVector.X, baseVector.Y, 0.0);
			charOrientation.BottomRight = new DPoint(upVector.Y, upVector.X, 0.0);
			position = end;
		}
		private void ReadCharacterHeightBinary()
		{
			// Decoded like a coordinate: float bits with float coordinates, value × scaleFactor.X
			// otherwise, and the raw value when TransformPoint would not scale either.
			int value = 0;
			ReadInteger(ref value);
			if ((vdcTypeCode == 0 && metafileVersion == 3) || longCoordinates)
			{
				if (floatCoordinates)
				{
					characterHeight = IntBitsToFloat(value);
				}
				else
				{
					characterHeight = value * scaleFactor.X;
				}
			}
			else
			{
				characterHeight = value;
			}
		}
		private void AddColorEntries(int redOffset, int greenOffset, int blueOffset, int count, int offset, int stride)
		{
			// Adds count − 1 colours, the first at offset and each next one stride bytes on,
			// taking red, green and blue from the given offsets inside an entry.
			for (int i = 1; i < count; i++)
			{
				Color color = Color.FromArgb(GetByte(offset + redOffset), GetByte(offset + greenOffset), GetByte(offset + blueOffset));
				colorTable.Add(color);
				offset += stride;
			}
		}
		private void ReadColorTableBinary()
		{
			// The parameter is split into groups of three; one or two leftover bytes in front hold
			// the start index. A start index of 1 switches to six-byte entries read at bytes 1, 3
			// and 5, and indices below the start get clByBlock. E.g. 10 bytes with start index 0
			// give 3 groups, one index byte and two colours, so byteColorIndex becomes true.
			if (colorTable == null)
			{
				colorTable = new ArrayList();
			}
			else
			{
				colorTable.Clear();
			}
			int stride = 3;
			int length = ReadParameterLength();
			int start = position;
			position += length;
			position -= Convert.ToInt32(IsEven(position));
			int count = Convert.ToInt32(Math.Floor((double)length / (double)stride));
			int remainder = length - count * stride;
			int startIndex;
			switch (remainder)
			{
				case 1:
					startIndex = GetByte(start);
					break;
				case 2:
					startIndex = GetInt16(start);
					break;
				default:
					startIndex = 0;
					break;
			}
			start += remainder;
			stride += 3 * Convert.ToInt32(startIndex == 1);
			for (int i = 1; i < startIndex; i++)
			{
				colorTable.Add(CADConst.clByBlock);
			}
			if (stride == 3)
			{
				AddColorEntries(0, 1, 2, count, start, stride);
			}
			else
			{
				AddColorEntries(1, 3, 5, count, start, stride);
			}
			byteColorIndex = colorTable.Count == 2;
		}
		private void SkipToNextCommand()
		{
			// Places the next element two bytes after the header, or four when the short-form
			// length is 31, ignoring the parameter length.
			nextCommandPosition = position + (Convert.ToInt32(decoder.Header.Param3 == 31) << 1) + 2;
		}
		private void ReadDirectColor16(ref Color color)
		{
			color = Color.FromArgb(GetByte(position + 1), GetByte(position + 3), GetByte(position + 5));
			position += 4;
		}
		private void ReadDirectColor(ref Color color)
		{
			// Line, edge and text direct colours turn fill off unless a fill colour arrived since
			// the last fill.
			color = Color.FromArgb(GetByte(position), GetByte(position + 1), GetByte(position + 2));
			position += 3;
			if (!fillColorSet)
			{
				fillEnabled = false;
			}
		}
		private void ReadIndexedColor(bool wide, ref Color color)
		{
			// Same index rules as ReadColorIndex, writing into the given colour.
			int index;
			if (wide)
			{
				index = GetInt16(position);
				position++;
			}
			else
			{
				index = GetByte(position);
			}
			if (colorTable == null && index == 3)
			{
				color = Color.FromArgb(GetByte(position + 1), GetByte(position + 2), GetByte(position + 3));
				position += 3;
			}
			else
			{
				color = ColorFromTable(index);
			}
		}
		private void ReadColorBinary(ref Color color)
		{
			// Lengths 1 and 2 are indices, 3 a direct RGB colour, 6 two-byte components; other
			// lengths leave the colour unchanged, and black becomes clByBlock afterwards.
			switch (ReadParameterLength())
			{
				case 1:
					ReadIndexedColor(wide: false, ref color);
					break;
				case 2:
					ReadIndexedColor(wide: true, ref color);
					break;
				case 3:
					ReadDirectColor(ref color);
					break;
				case 6:
					ReadDirectColor16(ref color);
					break;
			}
			position += Convert.ToInt32(IsEven(position));
			NormalizeBlack(ref color);
		}
		private void NormalizeBlack(ref Color color)
		{
			// Any colour with zero red, green and blue, whatever its alpha, becomes clByBlock.
			if (color.R == 0 && color.G == 0 && color.B == 0)
			{
				color = CADConst.clByBlock;
			}
		}
		private void ReadWidth(ref double width)
		{
			// One byte is a raw width; two bytes are scaled by scaleFactor.X under metric scaling
			// or divided by 65535 otherwise, so 32767 gives about 0.5; four bytes are a float,
			// multiplied by 0.001224029541015625 above 16 and set to 0 below 1E-06.
			int length = ReadParameterLength();
			switch (length)
			{
				case 1:
					width = GetByte(position);
					break;
				case 2:
					width = GetInt16(position);
					if (metricScaling)
					{
						width *= scaleFactor.X;
					}
					else
					{
						width /= 65535.0;
					}
					break;
				case 4:
					width = BitConverter.ToSingle(GetFloatBytes(position), 0);
					if (width > 16.0)
					{
						width = 0.001224029541015625 * width;
					}
					if (width < 1E-06)
					{
						width = 0.0;
					}
					break;
				default:
					width = 0.0;
					break;
			}
			position += length - 1;
			position += Convert.ToInt32(IsEven(position));
		}
		private void ReadLineTypeBinary(ref int lineType)
		{
			// Values outside 0..5 become 0, e.g. 7 or -1 give 0 while 4 stays, so binary files
			// only reach CGMType2 to CGMType5 in ApplyProperties.
			int length = ReadParameterLength();
			int start = position;
			position += length - 1;
			position += Convert.ToInt32(IsEven(position));
			switch (length)
			{
				case 1:
					lineType = GetByte(start);
					break;
				case 2:
					lineType = GetInt16(start);
					break;
				case 4:
					lineType = GetInt32(start);
					break;
				default:
					lineType = 0;
					break;
			}
			lineType *= Convert.ToInt32(lineType >= 0 && lineType <= 5);
		}
		private void SkipMarker()
		{
			SkipCommand();
		}
		private void ReadEllipticalArcCloseBinary()
		{
			// Centre, two axis end points and start and end vectors, then a two-byte close type; a
			// positive close type adds a chord outline, zero or negative a start–centre–end
			// outline. Ellipse and outline share one AddEntities call.
			CADEntityCollection entities = new CADEntityCollection();
			ReadParameterLength();
			currentEntityType = CGMTypeEntity.EllipticalArcClose;
			CADEllipse ellipse = new CADEllipse();
			entities.Add(ellipse);
			DPoint center = TransformPoint(ReadRawPoint());
			DPoint firstAxis = TransformPoint(ReadRawPoint());
			DPoint secondAxis = TransformPoint(ReadRawPoint());
			DPoint startVector = TransformPoint(ReadRawPoint());
			DPoint endVector = TransformPoint(ReadRawPoint());
			short closeType = GetInt16(position);
			position++;
			double firstRadius = Math.Sqrt(Math.Pow(firstAxis.X - center.X, 2.0) + Math.Pow(firstAxis.Y - center.Y, 2.0));
			double secondRadius = Math.Sqrt(Math.Pow(secondAxis.X - center.X, 2.0) + Math.Pow(secondAxis.Y - center.Y, 2.0));
			ellipse.Point = center;
			double ratio;
			if (firstRadius > secondRadius)
			{
				ratio = secondRadius / firstRadius;
				ellipse.radiusPoint = new DPoint(firstAxis.X - center.X, firstAxis.Y - center.Y, firstAxis.Z - center.Z);
			}
			else
			{
				ratio = firstRadius / secondRadius;
				ellipse.radiusPoint = new DPoint(secondAxis.X - center.X, secondAxis.Y - center.Y, secondAxis.Z - center.Z);
			}
			ellipse.Ratio = ratio;
			ellipse.StartAngle = EllipseAngle(ellipse, startVector);
			ellipse.EndAngle = EllipseAngle(ellipse, endVector);
			entities.Add(MakeArcOutline(ellipse, closeType > 0));
			AddEntities(entities);
			entities.Clear();
		}
		private void ReadEllipticalArcBinary()
		{
			// Same decoding without a close type; if either axis has zero length the element is
			// dropped before any division.
			ReadParameterLength();
			currentEntityType = CGMTypeEntity.EllipticalArc;
			DPoint center = TransformPoint(ReadRawPoint());
			DPoint firstAxis = TransformPoint(ReadRawPoint());
			DPoint secondAxis = TransformPoint(ReadRawPoint());
			DPoint startVector = TransformPoint(ReadRawPoint());
			DPoint endVector = TransformPoint(ReadRawPoint());
			position--;
			double firstRadius = DPoint.Distance(firstAxis, center);
			double secondRadius = DPoint.Distance(secondAxis, center);
			if (firstRadius == 0.0 || secondRadius == 0.0)
			{
				return;
			}
			double ratio;
			CADEllipse ellipse = new CADEllipse();
			ellipse.Point = center;
			if (firstRadius > secondRadius)
			{
				ratio = secondRadius / firstRadius;
				ellipse.radiusPoint = new DPoint(firstAxis.X - center.X, firstAxis.Y - center.Y, firstAxis.Z - center.Z);
			}
			else
			{
				ratio = firstRadius / secondRadius;
				ellipse.radiusPoint = new DPoint(secondAxis.X - center.X, secondAxis.Y - center.Y, secondAxis.Z - center.Z);
			}
			ellipse.Ratio = ratio;
			ellipse.StartAngle = EllipseAngle(ellipse, startVector);
			ellipse.EndAngle = EllipseAngle(ellipse, endVector);
			AddEntity(ellipse);
		}
		private double EllipseAngle(CADEllipse ellipse, DPoint vector)
		{
			// Turns a direction vector into the ellipse's parametric angle: the vector is rotated
			// into the major-axis frame and each component divided by its axis length. With major
			// axis (2,0) and ratio 0.5, vector (0,1) gives 90° and (1,1) gives local (50,100),
			// about 63.4°. A major axis shorter than 1E-10 gives 90.
			double majorLength = Math.Sqrt(ellipse.RadPt.X * ellipse.RadPt.X + ellipse.RadPt.Y * ellipse.RadPt.Y);
			double sin;
			double cos;
			if (Math.Abs(majorLength) > 1E-10)
			{
				sin = ellipse.RadPt.Y / majorLength;
				cos = ellipse.RadPt.X / majorLength;
			}
			else
			{
				return 90.0;
			}
			DPoint local = DPoint.Empty;
			double minorLength = majorLength * ellipse.Ratio;
			double x = vector.X;
			double y = vector.Y;
			local.X = 100.0 * (x * cos + y * sin) / majorLength;
			local.Y = 100.0 * (y * cos - x * sin) / minorLength;
			return AngleBetween(DPoint.Empty, local);
		}
		private void ReadEllipseBinary()
		{
			// Full ellipse from centre and two axis end points; the longer axis becomes major.
			ReadParameterLength();
			currentEntityType = CGMTypeEntity.Ellipse;
			CADEllipse ellipse = new CADEllipse();
			ellipse.StartAngle = 0.0;
			ellipse.EndAngle = 360.0;
			DPoint center = TransformPoint(ReadRawPoint());
			DPoint firstAxis = TransformPoint(ReadRawPoint());
			DPoint secondAxis = TransformPoint(ReadRawPoint());
			position--;
			double firstRadius = DPoint.Distance(firstAxis, center);
			double secondRadius = DPoint.Distance(secondAxis, center);
			ellipse.Point = center;
			double ratio;
			if (firstRadius > secondRadius)
			{
				ratio = secondRadius / firstRadius;
				ellipse.radiusPoint = new DPoint(firstAxis.X - center.X, firstAxis.Y - center.Y, 0.0);
			}
			else
			{
				ratio = firstRadius / secondRadius;
				ellipse.radiusPoint = new DPoint(secondAxis.X - center.X, secondAxis.Y - center.Y, 0.0);
			}
			ellipse.Ratio = ratio;
			AddEntity(ellipse);
		}
		private void SkipByteParameters()
		{
			// Steps over the parameter bytes one by one; the collected values are discarded.
			int length = ReadParameterLength();
			ArrayList values = new ArrayList();
			for (int i = 1; i < length; i++)
			{
				values.Add(GetByte(position));
				position++;
			}
			position--;
			position += Convert.ToInt32(IsEven(position));
			values.Clear();
		}
		private void ReadArcCenterBinary()
		{
			// Centre, start and end vectors and a radius; the radius goes through TransformPoint
			// as an X coordinate, and a non-positive radius drops the arc. Position then jumps to
			// the element end.
			int length = ReadParameterLength();
			int end = position + length - 1;
			end += Convert.ToInt32(IsEven(end));
			currentEntityType = CGMTypeEntity.CircularArcCenter;
			DPoint center = TransformPoint(ReadRawPoint());
			DPoint startVector = TransformPoint(ReadRawPoint());
			DPoint endVector = TransformPoint(ReadRawPoint());
			double radius = TransformPoint(new DPoint(ReadCoordinate(), 0.0, 0.0)).X;
			if (radius > 0.0)
			{
				ParamEqArc arc = new ParamEqArc();
				arc.Point = center;
				arc.Radius = radius;
				arc.StartAngle = AngleBetween(DPoint.Empty, startVector);
				arc.EndAngle = AngleBetween(DPoint.Empty, endVector);
				AddEntity(arc);
			}
			position = end;
		}
		private void ReadCircleBinary()
		{
			// A full circle is emitted as a CADArc from 0 to 360 with the absolute value of the
			// transformed radius.
			currentEntityType = CGMTypeEntity.Circle;
			CADArc arc = new CADArc();
			ReadParameterLength();
			arc.Point = TransformPoint(ReadRawPoint());
			arc.Radius = Math.Abs(TransformPoint(new DPoint(ReadCoordinate(), 0.0, 0.0)).X);
			arc.StartAngle = 0.0;
			arc.EndAngle = 360.0;
			position++;
			AddEntity(arc);
		}
		private void ReadPartitionHeader()
		{
			// Sets partitionEnd for cell data. It scans back from position, at most 16 bytes and
			// not to cellArrayStart, for the byte pair 255, 192; when the scan stops inside that
			// window the end is 32704 + 2 bytes past the scan point, otherwise the two bytes at
			// position give the length, so 100 at offset 40 gives an end of 142. The length word
			// is then skipped.
			int scan = position;
			while ((GetByte(scan) != byte.MaxValue || GetByte(scan + 1) != 192) && scan > 0 && position - scan < 16 && scan > cellArrayStart)
			{
				scan--;
			}
			partitionEnd = 2;
			if (position - scan < 17 && scan > cellArrayStart)
			{
				partitionEnd += 32704 + scan;
			}
			else
			{
				partitionEnd += GetInt16(position) + position;
			}
			position += 2;
		}
		private void ReadRgbPixel()
		{
			pixelBytes[0] = GetByte(position);
			pixelBytes[1] = GetByte(position + 1);
			pixelBytes[2] = GetByte(position + 2);
			pixelColor = Color.FromArgb(pixelBytes[0], pixelBytes[1], pixelBytes[2]);
			position += 3;
		}
		private void ReadIndexedPixel()
		{
			// A two-byte index, or one byte when byteColorIndex, looked up in the colour table.
			byte high;
			byte low;
			if (!byteColorIndex)
			{
				high = GetByte(position);
				low = GetByte(position + 1);
			}
			else
			{
				high = 0;
				low = GetByte(position);
			}
			pixelColor = ColorFromTable(decoder.ToInt16(high, low));
			position += 1 + Convert.ToInt32(!byteColorIndex);
		}
		private void ReadRun()
		{
			// Reads a two-byte run count and one pixel colour, calling ReadPartitionHeader
			// whenever position reaches partitionEnd, so a run may straddle partitions. A zero or
			// negative count, or one wider than the bitmap, marks the array invalid.
			byte[] countBytes = new byte[2];
			for (int i = 0; i < 2; i++)
			{
				if (position >= partitionEnd)
				{
					ReadPartitionHeader();
				}
				countBytes[i] = GetByte(position);
				position++;
			}
			if (position >= partitionEnd)
			{
				ReadPartitionHeader();
			}
			runLength = decoder.ToInt16(countBytes[0], countBytes[1]);
			if (directPixelColor)
			{
				ReadRgbPixel();
			}
			else
			{
				ReadIndexedPixel();
			}
			cellArrayInvalid = runLength <= 0 || runLength > cellBitmap.Width;
		}
		private void ReadRunLengthCells()
		{
			// Rows are read as runs until their columns pass the last index, and each row ends on
			// an even offset. directPixelColor follows cellRepresentation and whether a colour
			// table exists. A negative first word means rows carry a leading two-byte word, which
			// is skipped.
			runLengthRows = GetInt16(position) < 0;
			if (runLengthRows && partitionEnd < 0)
			{
				partitionEnd = int.MaxValue;
			}
			directPixelColor = (cellRepresentation == 524288 && colorTable == null) || cellRepresentation == 65536 || cellRepresentation == 393216;
			for (int row = 0; (double)row < cellCount.Y; row++)
			{
				position += Convert.ToInt32(runLengthRows) << 1;
				int y = (int)Math.Abs(cellOrigin.Y - (double)row);
				int column = 0;
				while ((double)column <= cellCount.X)
				{
					ReadRun();
					if (cellArrayInvalid)
					{
						break;
					}
					for (int i = 0; i < runLength; i++)
					{
						cellBitmap.SetPixel((int)Math.Abs(cellOrigin.X - (double)(column + i)), y, pixelColor);
					}
					column += runLength;
				}
				if (cellArrayInvalid)
				{
					break;
				}
				position += Convert.ToInt32(!IsEven(position));
			}
		}
		private void ReadPackedCells()
		{
			// Packed cells are plain RGB triplets, one per pixel, read without partition checks.
			for (int row = 0; (double)row < cellCount.Y; row++)
			{
				int y = (int)Math.Abs(cellOrigin.Y - (double)row);
				for (int column = 0; (double)column <= cellCount.X; column++)
				{
					ReadRgbPixel();
					cellBitmap.SetPixel((int)Math.Abs(cellOrigin.X - (double)column), y, pixelColor);
				}
			}
		}
		private void ReadCellArrayBinary()
		{
			// Reads three transformed corners, the raw column and row counts and a four-byte
			// representation code, then decodes pixels packed or run-length by that code. The
			// image is anchored at the first corner's X and the second's Y, spanning width along U
			// and negative height along V: corners (0,0) and (100,50) give point (0,50), U
			// (100,0), V (0,−50). An invalid count returns before any bitmap is made.
			cellArrayStart = position;
			position += 2;
			ReadPartitionHeader();
			pixelBytes[2] = 0;
			for (int i = 0; i <= 2; i++)
			{
				cellCorners[i] = TransformPoint(ReadRawPoint());
			}
			cellCount = ReadRawPoint();
			cellRepresentation = GetInt32(position);
			position += 4;
			cellArrayInvalid = !IsCellCountValid(cellCount.X, cellCount.Y);
			if (cellArrayInvalid)
			{
				return;
			}
			try
			{
				cellBitmap = new System.Drawing.Bitmap(Convert.ToInt32(cellCount.X), Convert.ToInt32(cellCount.Y));
				cellCount.X -= 1.0;
				cellCount.Y -= 1.0;
				cellOrigin.X = cellCount.X * Convert.ToInt32(cellCorners[0].X > cellCorners[1].X);
				cellOrigin.Y = cellCount.Y * Convert.ToInt32(cellCorners[0].Y < cellCorners[1].Y);
				if (cellRepresentation != 524289)
				{
					ReadRunLengthCells();
				}
				else
				{
					ReadPackedCells();
				}
				if (!cellArrayInvalid)
				{
					double width = cellCorners[1].X - cellCorners[0].X;
					double height = cellCorners[1].Y - cellCorners[0].Y;
					CADImageEnt image = new CADImageEnt();
					image.SetImage(cellBitmap);
					image.Point = new DPoint(cellCorners[0].X, cellCorners[0].Y + height, 0.0);
					image.UVector = new DPoint(width, 0.0, 0.0);
					image.VVector = new DPoint(0.0, 0.0 - height, 0.0);
					image.Size = DPoint.One;
					Converter.Loads(image);
					Converter.OnCreate(image);
					Converter.GetSection(ConvSection.Entities).AddEntity(image);
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				cellBitmap.Dispose();
			}
			position -= Convert.ToInt32(IsEven(position));
		}
		private void ReadPolyBezierBinary()
		{
			// Skips leading bytes that do not fill a whole point, e.g. 2 of a 34-byte parameter
			// with four-byte points, leaving 8 points. Every fourth vertex is repeated as in
			// ReadPolyBezier before BuildBezierSpline builds the segments. Points count as eight
			// bytes only with four-byte coordinates and a long-form length.
			int length = ReadParameterLength();
			int end = position;
			end += Math.Abs(length) - 1;
			end += Convert.ToInt32(IsEven(end));
			int pointSize = (1 + Convert.ToInt32(longCoordinates && decoder.Header.Param3 == 31)) << 2;
			position += length % pointSize;
			length /= pointSize;
			CADCollection<CADVertex> vertices = new CADCollection<CADVertex>();
			currentEntityType = CGMTypeEntity.PolyBezier;
			CADSpline spline = new CADSpline();
			for (int i = length - 1; i >= 0; i--)
			{
				CADVertex vertex = new CADVertex();
				vertex.Point = TransformPoint(ReadRawPoint());
				vertices.Add(vertex);
				if (vertices.Count % 4 == 0)
				{
					vertex = new CADVertex();
					vertex.Point = vertices[vertices.Count - 1].point;
					vertices.Add(vertex);
				}
			}
			position = end;
			BuildBezierSpline(spline, vertices);
			AddEntity(spline);
		}
		private void AddKnot(float knot, CADSpline spline)
		{
			spline.Knots.Add(knot);
		}
		private void AddControl(int index, CADSpline spline, CADCollection<CADVertex> vertices)
		{
			DPoint point = vertices[index].Point;
			spline.Controls.Add(point);
		}
		private void BuildBezierSpline(CADSpline spline, CADCollection<CADVertex> vertices)
		{
			// Each group of four vertices becomes one Bézier segment: the first adds four 0 knots
			// and every segment four knots of its number plus one, so two segments give knots
			// 0,0,0,0,1,1,1,1,2,2,2,2 and eight control points. Vertices beyond a multiple of four
			// are ignored.
			int segmentCount = Convert.ToInt32(Math.Floor((double)vertices.Count / 4.0));
			for (int i = 0; i < segmentCount; i++)
			{
				for (int j = 0; j < 4 * Convert.ToInt32(i == 0); j++)
				{
					AddKnot(0f, spline);
				}
				for (int k = 0; k < 4; k++)
				{
					AddKnot(i + 1, spline);
				}
				AddControl(i * 4, spline, vertices);
				AddControl(i * 4 + 1, spline, vertices);
				AddControl(i * 4 + 2, spline, vertices);
				AddControl(i * 4 + 3, spline, vertices);
			}
		}
		private void ReadArcCenterCloseBinary()
		{
			// Decoded as a centre arc only when the short-form length is 16; otherwise
			// ReadPolygonBinary reads the element as a polygon set. Only the MakeArcOutline
			// polyline is emitted, a chord for a positive close type, and only for a positive
			// radius; the arc is loaded just to produce it.
			if (decoder.Header.Param3 == 16)
			{
				int end = position + ReadParameterLength() - 1;
				end += Convert.ToInt32(IsEven(end));
				currentEntityType = CGMTypeEntity.CircularArcCenter;
				DPoint center = TransformPoint(ReadRawPoint());
				DPoint startVector = TransformPoint(ReadRawPoint());
				DPoint endVector = TransformPoint(ReadRawPoint());
				double radius = TransformPoint(new DPoint(ReadCoordinate(), 0.0, 0.0)).X;
				position += 2;
				short closeType = GetInt16(position);
				if (radius > 0.0)
				{
					CADEntityCollection entities = new CADEntityCollection();
					CADArc arc = new CADArc();
					arc.Point = center;
					arc.Radius = radius;
					arc.StartAngle = AngleBetween(DPoint.Empty, startVector);
					arc.EndAngle = AngleBetween(DPoint.Empty, endVector);
					entities.Add(MakeArcOutline(arc, closeType > 0));
					AddEntities(entities);
					entities.Clear();
				}
				position = end;
			}
			else
			{
				ReadPolygonBinary();
			}
		}
		private void AddPolygonVertex(DPoint point)
		{
			CADVertex vertex = new CADVertex();
			vertex.Point = point;
			currentPolygon.AddEntity(vertex);
		}
		private void ReadPolygonSetBinary(CADEntityCollection entities)
		{
			// Each vertex is a point followed by a two-byte edge flag, six or twelve bytes, so a
			// 36-byte parameter with two-byte coordinates gives 6 vertices. A flag of 2 emits the
			// current polygon and starts a new closed one, and any remainder is emitted at the
			// end.
			entities = new CADEntityCollection();
			currentEntityType = CGMTypeEntity.Polygone;
			polygonSetLength = (int)Math.Ceiling((double)polygonSetLength / (double)(6 << Convert.ToInt32(longCoordinates)));
			for (int i = 1; i <= polygonSetLength; position += 2, i++)
			{
				AddPolygonVertex(TransformPoint(ReadRawPoint()));
				int edgeFlag = GetInt16(position);
				switch (edgeFlag)
				{
				case 2:
					break;
				default:
					continue;
				}
				AddEntity(currentPolygon);
				currentPolygon = new CADPolyLine();
				currentPolygon.Closed = true;
			}
			if (currentPolygon.Entities.Count != 0)
			{
				AddEntity(currentPolygon);
			}
		}
		private void ReadRectangleBinary()
		{
			// Two corners become four vertices of currentPolygon in the order first, (x2,y1),
			// second, (x1,y2).
			currentEntityType = CGMTypeEntity.Rectangle;
			DPoint firstCorner = TransformPoint(ReadRawPoint());
			DPoint secondCorner = TransformPoint(ReadRawPoint());
			AddPolygonVertex(firstCorner);
			AddPolygonVertex(new DPoint(secondCorner.X, firstCorner.Y, 0.0));
			AddPolygonVertex(secondCorner);
			AddPolygonVertex(new DPoint(firstCorner.X, secondCorner.Y, 0.0));
		}
		private void ReadPolygonBinary()
		{
			// Element 34 is read as a polygon set, or as a rectangle when vdcTypeCode is non-zero;
			// any other element reads a rectangle. The remaining polygon is emitted when it has
			// vertices, and position then jumps to the element end.
			CADEntityCollection entities = null;
			polygonSetLength = ReadParameterLength();
			int end = position + polygonSetLength - 1;
			end += Convert.ToInt32(IsEven(end));
			currentPolygon = new CADPolyLine();
			currentPolygon.Closed = true;
			if (commandIndex == 34)
			{
				if (vdcTypeCode != 0)
				{
					ReadRectangleBinary();
				}
				else
				{
					ReadPolygonSetBinary(entities);
				}
			}
			else
			{
				ReadRectangleBinary();
			}
			position = end;
			if (entities == null)
			{
				if (currentPolygon.Count > 0)
				{
					AddEntity(currentPolygon);
				}
				else
				{
					currentPolygon.Entities.Clear();
				}
			}
			else
			{
				AddEntities(entities);
				entities.Clear();
				entities = null;
			}
		}
		private CADPolyLine MakeArcOutline(CADCircle arc, bool chordOnly)
		{
			// Loads the arc so its DottedSingPoints are available, then builds an open polyline
			// from the first of them to the last: two vertices for a chord, or three through the
			// centre otherwise.
			Converter.Loads(arc);
			CADPolyLine polyline = new CADPolyLine();
			if (chordOnly)
			{
				CADVertex vertex = new CADVertex();
				vertex.Point = arc.DottedSingPoints[0];
				polyline.AddEntity(vertex);
				vertex = new CADVertex();
				vertex.Point = arc.DottedSingPoints[arc.DottedSingPoints.Count - 1];
				polyline.AddEntity(vertex);
			}
			else
			{
				CADVertex vertex = new CADVertex();
				vertex.Point = arc.DottedSingPoints[0];
				polyline.AddEntity(vertex);
				vertex = new CADVertex();
				vertex.Point = arc.Point;
				polyline.AddEntity(vertex);
				vertex = new CADVertex();
				vertex.Point = arc.DottedSingPoints[arc.DottedSingPoints.Count - 1];
				polyline.AddEntity(vertex);
			}
			return polyline;
		}
		private double AngleBetween(DPoint origin, DPoint target)
		{
			// Polar angle of target around origin in degrees, 0 to 360: (1,1) gives 45, (−1,1)
			// 135, (−1,−1) 225, (1,−1) 315, and a vertical direction gives 90 or 270.
			double deltaX;
			double deltaY;
			double angle = 0.0;
			deltaX = target.X - origin.X;
			deltaY = target.Y - origin.Y;
			Point quadrant = new Point(Convert.ToInt32(deltaX < 0.0), Convert.ToInt32(deltaY < 0.0));
			deltaX = Math.Abs(deltaX);
			deltaY = Math.Abs(deltaY);
			if (deltaX < 1E-06)
			{
				angle = 90 + 180 * quadrant.Y;
			}
			else
			{
				angle = 57.29577951308232 * Math.Atan(deltaY / deltaX);
				switch ((quadrant.X << 1) + quadrant.Y)
				{
					case 1:
						angle = 360.0 - angle;
						break;
					case 2:
						angle = 180.0 - angle;
						break;
					case 3:
						angle = 180.0 + angle;
						break;
				}
			}
			return angle;
		}
		private void ReadAppendTextBinary()
		{
			// A two-byte final flag, a length byte and the characters; appended only to a pending
			// text, which is emitted when the flag is positive.
			ReadParameterLength();
			short finalFlag = GetInt16(position);
			position += 2;
			byte length = GetByte(position);
			bool even = length == (length >> 1 << 1);
			string text = string.Empty;
			for (int i = 0; i < length; i++)
			{
				position++;
				if (position >= dataLength)
				{
					break;
				}
				text = string.Format("{0}{1}", text, Convert.ToChar(GetByte(position)));
			}
			position += Convert.ToInt32(even);
			if (currentText != null)
			{
				currentText.Text = string.Format("{0}{1}", currentText.Text, text);
				if (finalFlag > 0)
				{
					AddEntity(currentText);
					currentText = null;
				}
			}
		}
		private void ReadTextBinary()
		{
			// Reads the anchor; when the next word is above 2 it starts a second point, which
			// becomes the anchor while the first goes to Point1. Then the length-prefixed string,
			// the clamped style, height, expansion and alignment follow: horizontal 0 or 1 gives
			// HAlign 0, 2 gives 1, others 2; vertical 2, 3, 5 give VAlign 3, 2, 1, others 0. A
			// positive final flag emits the text, otherwise it waits for appended text.
			currentEntityType = CGMTypeEntity.Text;
			CADText text = new CADText();
			ReadParameterLength();
			text.Point = TransformPoint(ReadRawPoint());
			ushort finalFlag = (ushort)GetInt16(position);
			if (finalFlag > 2)
			{
				text.Point1 = text.Point;
				text.Point = TransformPoint(ReadRawPoint());
				finalFlag = (ushort)GetInt16(position);
			}
			position += 2;
			byte length = GetByte(position);
			bool even = length == (length >> 1 << 1);
			string value = string.Empty;
			for (int i = 0; i < length; i++)
			{
				position++;
				if (position >= dataLength)
				{
					break;
				}
				value = string.Format("{0}{1}", value, Convert.ToChar(GetByte(position)));
			}
			position += Convert.ToInt32(even);
			int styleCount = Converter.GetCounts(ConvSection.Styles);
			if (textFontIndex >= styleCount)
			{
				textFontIndex = styleCount - 1;
			}
			text.Style = (CADStyle)Converter.Styles[textFontIndex];
			text.Height = characterHeight;
			if (characterExpansion > 0.0)
			{
				text.WidthScale = (float)characterExpansion;
			}
			if (floatCoordinates && text.VerticalAlignCode == 2)
			{
				text.Point = new DPoint(text.Point.X, text.Point.Y - text.Height, 0.0);
			}
			text.Point1 = text.Point;
			text.Color = textColor;
			text.Rotation = (float)OrientationAngle(charOrientation);
			text.Text = value;
			switch (textAlignment.X)
			{
				case 0:
				case 1:
					text.HAlign = 0;
					break;
				case 2:
					text.HAlign = 1;
					break;
				default:
					text.HAlign = 2;
					break;
			}
			switch (textAlignment.Y)
			{
				case 2:
					text.VAlign = 3;
					break;
				case 3:
					text.VAlign = 2;
					break;
				case 5:
					text.VAlign = 1;
					break;
				default:
					text.VAlign = 0;
					break;
			}
			if (finalFlag > 0)
			{
				AddEntity(text);
				currentText = null;
				return;
			}
			currentText = text;
		}
		private double OrientationAngle(DRect orientation)
		{
			// Rotation in degrees from the vector in left and top, or from right and bottom when
			// that one is shorter than 1E-06; a negative left mirrors the angle to π minus it.
			// Left 1, top 0 gives 0; left 0, top −1 gives −90; left −1, top 0 gives 180.
			double angle = 0.0;
			double length = Math.Sqrt(CADMath.Sqr(orientation.left) + CADMath.Sqr(orientation.top));
			if (length > 1E-06)
			{
				angle = Math.Asin(orientation.top / length);
			}
			else
			{
				length = Math.Sqrt(CADMath.Sqr(orientation.right) + CADMath.Sqr(orientation.bottom));
				angle = ((!(length > 1E-06)) ? 0.0 : (0.0 - Math.Asin(orientation.bottom / length)));
			}
			if (orientation.left < 0.0)
			{
				angle = Math.PI - angle;
			}
			return 57.29577951308232 * angle;
		}
		private void ReadDisjointPolylineBinary()
		{
			// Reads points two at a time until the element end; all pairs go through one
			// AddEntities call, and position is set to the element end even after an exception.
			int length = ReadParameterLength();
			int end = position + length - 1;
			end += Convert.ToInt32(IsEven(end));
			CADEntityCollection entities = new CADEntityCollection();
			try
			{
				currentEntityType = CGMTypeEntity.DisjtPolyline;
				while (position < end)
				{
					// Each pair of points is a separate line segment.
					CADPolyLine polyline = new CADPolyLine();
					polyline.Color = CADConst.clByBlock;
					polyline.Layer = layer;
					polyline.Closed = false;
					entities.Add(polyline);
					CADVertex vertex = new CADVertex();
					vertex.point = TransformPoint(ReadRawPoint());
					polyline.AddEntity(vertex);
					vertex = new CADVertex();
					vertex.point = TransformPoint(ReadRawPoint());
					polyline.AddEntity(vertex);
				}
				AddEntities(entities);
			}
			finally
			{
				entities.Clear();
				position = end;
			}
		}
		private void InitializeClearTextCommands()
		{
			// SortedList orders keys alphabetically, but each value is the count at insertion
			// time, so ParseClearText's case numbers follow this listing order.
			commandTable.Capacity = 70;
			commandTable.Add("BACKCOLR", commandTable.Count);
			commandTable.Add("BEGMF", commandTable.Count);
			commandTable.Add("BEGPIC", commandTable.Count);
			commandTable.Add("BEGPICBODY", commandTable.Count);
			commandTable.Add("CHARCODING", commandTable.Count);
			commandTable.Add("CHARHEIGHT", commandTable.Count);
			commandTable.Add("CHARSETINDEX", commandTable.Count);
			commandTable.Add("CHARSETLIST", commandTable.Count);
			commandTable.Add("CHARSPACE", commandTable.Count);
			commandTable.Add("CHARORI", commandTable.Count);
			commandTable.Add("COLRINDEXPREC", commandTable.Count);
			commandTable.Add("COLRPREC", commandTable.Count);
			commandTable.Add("COLRMODE", commandTable.Count);
			commandTable.Add("LINE", commandTable.Count);
			commandTable.Add("LINEWIDTHMODE", commandTable.Count);
			commandTable.Add("MARKERSIZEMODE", commandTable.Count);
			commandTable.Add("EDGECOLR", commandTable.Count);
			commandTable.Add("EDGETYPE", commandTable.Count);
			commandTable.Add("EDGEVIS", commandTable.Count);
			commandTable.Add("EDGEWIDTH", commandTable.Count);
			commandTable.Add("EDGEWIDTHMODE", commandTable.Count);
			commandTable.Add("MFELEMLIST", commandTable.Count);
			commandTable.Add("MFVERSION", commandTable.Count);
			commandTable.Add("ELLIPSE", commandTable.Count);
			commandTable.Add("ENDMF", commandTable.Count);
			commandTable.Add("ENDPIC", commandTable.Count);
			commandTable.Add("FILLCOLR", commandTable.Count);
			commandTable.Add("FONTLIST", commandTable.Count);
			commandTable.Add("INDEXPREC", commandTable.Count);
			commandTable.Add("INTEGERPREC", commandTable.Count);
			commandTable.Add("INTSTYLE", commandTable.Count);
			commandTable.Add("POLYGON", commandTable.Count);
			commandTable.Add("RECT", commandTable.Count);
			commandTable.Add("SCALEMODE", commandTable.Count);
			commandTable.Add("TEXTCOLR", commandTable.Count);
			commandTable.Add("TEXTFONTINDEX", commandTable.Count);
			commandTable.Add("VDCEXT", commandTable.Count);
			commandTable.Add("VDCINTEGERPREC", commandTable.Count);
			commandTable.Add("VDCTYPE", commandTable.Count);
			commandTable.Add("RESTRTEXT", commandTable.Count);
			commandTable.Add("LINETYPE", commandTable.Count);
			commandTable.Add("LINECOLR", commandTable.Count);
			commandTable.Add("LINEWIDTH", commandTable.Count);
			commandTable.Add("CIRCLE", commandTable.Count);
			commandTable.Add("POLYBEZIER", commandTable.Count);
			commandTable.Add("BEGFIGURE", commandTable.Count);
			commandTable.Add("ENDFIGURE", commandTable.Count);
			commandTable.Add("NEWREGION", commandTable.Count);
			commandTable.Add("EDGECAP", commandTable.Count);
			commandTable.Add("EDGEJOIN", commandTable.Count);
			commandTable.Add("COLRTABLE", commandTable.Count);
			commandTable.Add("ELLIPARC", commandTable.Count);
			commandTable.Add("APNDTEXT", commandTable.Count);
			commandTable.Add("CELLARRAY", commandTable.Count);
			commandTable.Add("DISJTLINE", commandTable.Count);
			commandTable.Add("MARKERTYPE", commandTable.Count);
			commandTable.Add("MARKERSIZE", commandTable.Count);
			commandTable.Add("MARKERCOLR", commandTable.Count);
			commandTable.Add("MARKER", commandTable.Count);
			commandTable.Add("TEXT", commandTable.Count);
			commandTable.Add("POLYGONSET", commandTable.Count);
			commandTable.Add("ARC3PT", commandTable.Count);
			commandTable.Add("ARC3PTCLOSE", commandTable.Count);
			commandTable.Add("ARCCTR", commandTable.Count);
			commandTable.Add("ARCCTRCLOSE", commandTable.Count);
			commandTable.Add("ELLIPARCCLOSE", commandTable.Count);
			commandTable.Add("HATCHINDEX", commandTable.Count);
		}
		private void AddCommand(byte classCode, byte idCode, byte extra)
		{
			// Keys are commandTable.Count − 1, that is −1, 0, 1 and so on, so they grow in
			// insertion order and FindCommand's sorted index matches the ParseBinary case numbers.
			// The stored header is decoder.Header after decoder.grj receives the two bytes.
			decoder.grj(classCode, idCode);
			CommandDecoder command = new CommandDecoder();
			command.Header = decoder.Header;
			command.Header.Param4 = extra;
			commandTable.Add(commandTable.Count - 1, command);
		}
		private void InitializeBinaryCommands()
		{
			// The n-th call, counting from 0, defines case n of ParseBinary.
			commandTable.Capacity = 75;
			AddCommand(0, 160, 0);
			AddCommand(0, 128, 0);
			AddCommand(0, 106, 0);
			AddCommand(85, 66, 0);
			AddCommand(2, 177, 0);
			AddCommand(2, 194, 0);
			AddCommand(2, 224, 0);
			AddCommand(16, 34, 0);
			AddCommand(16, 95, 0);
			AddCommand(16, 98, 0);
			AddCommand(16, 226, 0);
			AddCommand(17, 2, 0);
			AddCommand(17, 70, 0);
			AddCommand(17, 191, 0);
			AddCommand(17, 200, 0);
			AddCommand(18, 48, 0);
			AddCommand(32, 38, 0);
			AddCommand(32, 66, 0);
			AddCommand(32, 98, 0);
			AddCommand(32, 162, 0);
			AddCommand(32, 208, 0);
			AddCommand(32, 227, 0);
			AddCommand(48, 34, 0);
			AddCommand(48, 70, 0);
			AddCommand(48, 130, 0);
			AddCommand(0, 63, 0);
			AddCommand(48, 194, 0);
			AddCommand(48, 200, 0);
			AddCommand(60, 128, 0);
			AddCommand(64, 63, 0);
			AddCommand(64, 159, 0);
			AddCommand(64, 191, 0);
			AddCommand(64, 223, 0);
			AddCommand(64, 255, 0);
			AddCommand(65, 16, 0);
			AddCommand(67, 95, 0);
			AddCommand(65, 63, 0);
			AddCommand(65, 104, 0);
			AddCommand(65, 134, 0);
			AddCommand(65, 236, 0);
			AddCommand(65, 252, 0);
			AddCommand(66, 44, 0);
			AddCommand(66, 84, 0);
			AddCommand(66, 118, 0);
			AddCommand(67, 159, 0);
			AddCommand(69, 95, 0);
			AddCommand(80, 66, 0);
			AddCommand(80, 100, 0);
			AddCommand(80, 131, 0);
			AddCommand(17, 159, 0);
			AddCommand(80, 226, 0);
			AddCommand(81, 66, 0);
			AddCommand(84, 68, 0);
			AddCommand(81, 195, 0);
			AddCommand(81, 226, 0);
			AddCommand(82, 8, 0);
			AddCommand(82, 34, 0);
			AddCommand(82, 76, 0);
			AddCommand(82, 98, 0);
			AddCommand(82, 130, 0);
			AddCommand(82, 164, 0);
			AddCommand(82, 194, 0);
			AddCommand(82, 227, 0);
			AddCommand(83, 98, 0);
			AddCommand(83, 130, 0);
			AddCommand(83, 163, 0);
			AddCommand(83, 194, 0);
			AddCommand(83, 228, 0);
			AddCommand(81, 98, 0);
			AddCommand(84, 40, 0);
			AddCommand(2, 127, 0);
			AddCommand(2, 128, 0);
			AddCommand(80, 194, 0);
			AddCommand(81, 159, 0);
			AddCommand(83, 31, 0);
			AddCommand(64, 95, 0);
			AddCommand(1, 0, 0);
			AddCommand(1, 32, 0);
			AddCommand(67, 191, 0);
		}
		private void InitializeCommands()
		{
			if (isBinary)
			{
				InitializeBinaryCommands();
			}
			else
			{
				InitializeClearTextCommands();
			}
		}
		internal void DetectBinaryFormat()
		{
			// Binary when the first byte is 0 and the second above 32, so a file starting with a
			// printable character is read as clear text.
			isBinary = GetByte(0) == 0 && GetByte(1) > 32;
		}
		/// <summary>
		/// Empty handler; the progress delegate and the parse loops call it.
		/// </summary>
		internal void ReportStage(ProgressStage stage, int current, int total)
		{
		}
	}
}
