using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;

namespace CADImport
{
	/// <summary>
	/// Shared constants and helpers of the library: the colour markers, the table, block and style
	/// names, the licence type texts, file-extension lists and small geometry, colour, web and
	/// resource helpers. The members that the 002 and 001 files call by names of their own are in
	/// CADConst.Helpers.cs; where a member here is another name for one of those, it forwards to it.
	/// </summary>
	public static partial class CADConst
	{
		#region Colour markers

		// The three markers have an alpha of 1: no colour read from a drawing (always opaque) or
		// built from an ARGB value of a file can be equal to them, and drawn as they are they stay
		// invisible. Their RGB part is the DXF colour number they stand for (0 by block, 256 by
		// layer, 257 none).

		/// <summary>The colour "by block" (DXF colour number 0): the entity takes the colour of the insert that shows it.</summary>
		public static readonly Color clByBlock = Color.FromArgb(0x01000000);
		/// <summary>The colour "by layer" (DXF colour number 256): the entity takes the colour of its layer.</summary>
		public static readonly Color clByLayer = Color.FromArgb(0x01000100);
		/// <summary>No colour: the painter draws it in its default colour (Settings.DefaultColor).</summary>
		public static readonly Color clNone = Color.FromArgb(0x01000101);

		/// <summary>
		/// The default presenter settings (black default colour on white) that a presenter copies
		/// when it makes its settings; the 001 files call it DefaultPresenterSettings.
		/// </summary>
		public static CADPresenterSettings clBlack
		{
			get { return DefaultPresenterSettings; }
		}

		private static Color[] aciColors;

		/// <summary>
		/// The colour of a DXF colour number (AutoCAD colour index). 0 gives clByBlock and 256
		/// clByLayer; a negative number (a layer that is off) gives the colour of its absolute
		/// value. 7, the foreground colour that is black on a light and white on a dark background,
		/// gives clNone, which the painters draw in their default colour. 1 to 6 are the pure
		/// colours, 8 and 9 the greys, 10 to 249 are 24 hues 15 degrees apart, each in five
		/// brightnesses, full (even numbers) and half saturated (odd numbers), and 250 to 255 are
		/// greys from dark to white. Any other number gives clNone.
		/// </summary>
		public static Color IntToArgb(int index)
		{
			if (index < 0 && index > int.MinValue)
				index = -index;
			if (index == 0)
				return clByBlock;
			if (index == 256)
				return clByLayer;
			if (index == 7 || index > 256 || index < 0)
				return clNone;
			if (aciColors == null)
				aciColors = BuildAciColors();
			return aciColors[index];
		}

		private static Color[] BuildAciColors()
		{
			Color[] table = new Color[256];
			table[0] = clByBlock;
			table[1] = Color.FromArgb(255, 255, 0, 0);
			table[2] = Color.FromArgb(255, 255, 255, 0);
			table[3] = Color.FromArgb(255, 0, 255, 0);
			table[4] = Color.FromArgb(255, 0, 255, 255);
			table[5] = Color.FromArgb(255, 0, 0, 255);
			table[6] = Color.FromArgb(255, 255, 0, 255);
			table[7] = Color.FromArgb(255, 255, 255, 255);
			table[8] = Color.FromArgb(255, 128, 128, 128);
			table[9] = Color.FromArgb(255, 192, 192, 192);
			double[] brightness = new double[] { 1.0, 0.65, 0.5, 0.3, 0.15 };
			for (int i = 10; i < 250; i++)
			{
				double hue = ((i / 10) - 1) * 15.0;
				int sub = i % 10;
				double v = brightness[sub / 2];
				// Odd numbers are the pastel of the even one before: the weakest channel is half
				// of the strongest instead of zero.
				double s = (sub % 2 == 0) ? 1.0 : 0.5;
				table[i] = HsvToColor(hue, s, v);
			}
			for (int i = 250; i < 256; i++)
			{
				int g = (int)Math.Round(51 + (i - 250) * (255 - 51) / 5.0);
				table[i] = Color.FromArgb(255, g, g, g);
			}
			return table;
		}

		private static Color HsvToColor(double hue, double s, double v)
		{
			double c = v * s;
			double h = hue / 60.0;
			double x = c * (1 - Math.Abs(h % 2 - 1));
			double r = 0, g = 0, b = 0;
			if (h < 1) { r = c; g = x; }
			else if (h < 2) { r = x; g = c; }
			else if (h < 3) { g = c; b = x; }
			else if (h < 4) { g = x; b = c; }
			else if (h < 5) { r = x; b = c; }
			else { r = c; b = x; }
			double m = v - c;
			return Color.FromArgb(255, ToByte((r + m) * 255), ToByte((g + m) * 255), ToByte((b + m) * 255));
		}

		private static int ToByte(double value)
		{
			int i = (int)Math.Round(value);
			return i < 0 ? 0 : (i > 255 ? 255 : i);
		}

		#endregion

		#region Names of tables, blocks, layouts, styles and line types

		/// <summary>Name of the standard text and dimension style.</summary>
		public static string Style_Standart { get { return StandardStyleName; } }
		public static string DefaultStyleName { get { return StandardStyleName; } }
		public static string sDefaultStyleName { get { return StandardStyleName; } }
		/// <summary>Dimension style a dimension falls back to when it names none.</summary>
		public static string clDimensionDefStyleName { get { return StandardStyleName; } }
		/// <summary>Name prefix of the anonymous blocks the dimensions are drawn into.</summary>
		public static string clDimensionBlockNamePrefix { get { return DimensionBlockPrefix; } }
		/// <summary>Block of the closed filled arrow with its tail (001: sDimArrowTailBlockName).</summary>
		public static string clArrowBlockNameUnderzero { get { return sDimArrowTailBlockName; } }
		/// <summary>Block of the closed filled arrow without tail (001: sDimArrowFilledBlockName).</summary>
		public static string clArrowBlockNameObliqueStrokes { get { return sDimArrowFilledBlockName; } }
		/// <summary>Block of the tick at the end of an extension line (001: sDimExtTickBlockName).</summary>
		public static string clDimExtensionLineBlockName { get { return sDimExtTickBlockName; } }

		/// <summary>Name of the model space block, upper case.</summary>
		public static string PSpaceBlockName { get { return ModelSpaceBlockName; } }
		public static string ModelSpace { get { return ModelSpaceBlockName; } }
		/// <summary>Name of the (first) paper space block, upper case; further ones add an index.</summary>
		public static string PaperSpaceBlockName0 { get { return PaperSpaceBlockName; } }
		public static string PaperSpace { get { return PaperSpaceBlockName; } }
		/// <summary>Name of the model layout; "[" + EndMarker + "]" ends the block list in the tree.</summary>
		public static string EndMarker { get { return ModelLayoutName; } }
		/// <summary>Name of the paper space layout made at start-up.</summary>
		public static string PaperSpaceName { get { return sDefaultPaperLayoutName; } }

		/// <summary>Line type names.</summary>
		public static string LineType_ByLayer { get { return ByLayerLineTypeName; } }
		public static string LineType_ByBlock { get { return sByBlockLineTypeName; } }
		public static string LineType_Continuous { get { return ContinuousLineTypeName; } }

		/// <summary>
		/// Lookup name (upper-cased by the callers) of the closed filled arrow block a leader falls
		/// back to, and the name of the block it builds when the drawing has none.
		/// </summary>
		public const string sClosedFilledArrowBAK = "_ClosedFilled";
		public const string asArrow = sClosedFilledArrowBAK;

		/// <summary>Arrow block names indexed by the arrow type byte.</summary>
		public static string[] ArrowNames { get { return ArrowBlockNames; } }
		public static string[] ArrowTypes { get { return ArrowBlockNames; } }

		/// <summary>The DXF line weights in hundredths of a millimetre, ascending.</summary>
		public static int[] DXFLineWeights { get { return StandardLineWeights; } }

		/// <summary>
		/// Display names of the entity classes, sorted by name. The tree views show the name whose
		/// value is the entity's type, and "Entity" for a type that is not listed.
		/// </summary>
		public static readonly SortedList EntityTypes = BuildEntityTypes();

		private static SortedList BuildEntityTypes()
		{
			SortedList list = new SortedList();
			list.Add("3DFace", typeof(CAD3dFace));
			list.Add("3DSolid", typeof(CAD3DSolid));
			list.Add("ACADTable", typeof(CADAcadTable));
			list.Add("Arc", typeof(CADArc));
			list.Add("Attdef", typeof(CADAttdef));
			list.Add("Attrib", typeof(CADAttrib));
			list.Add("Block", typeof(CADBlock));
			list.Add("Body", typeof(CADBody));
			list.Add("Circle", typeof(CADCircle));
			list.Add("CurvePolygon", typeof(CADCurvePolygon));
			list.Add("Dimension", typeof(CADDimension));
			list.Add("Ellipse", typeof(CADEllipse));
			list.Add("FlatHatch", typeof(FlatHatch));
			list.Add("FlatPoly", typeof(FlatPoly));
			list.Add("GradientPolygon", typeof(CADGradientPolygon));
			list.Add("Hatch", typeof(CADHatch));
			list.Add("Helix", typeof(CADHelix));
			list.Add("ImageEnt", typeof(CADImageEnt));
			list.Add("Insert", typeof(CADInsert));
			list.Add("Leader", typeof(CADLeader));
			list.Add("Line", typeof(CADLine));
			list.Add("LWPolyline", typeof(CADLWPolyLine));
			list.Add("MInsert", typeof(CADMInsert));
			list.Add("MLine", typeof(CADMLine));
			list.Add("MPolygon", typeof(CADMPolygon));
			list.Add("MText", typeof(CADMText));
			list.Add("Ole2Frame", typeof(CADOLE2Frame));
			list.Add("Point", typeof(CADPoint));
			list.Add("Polyline", typeof(CADPolyLine));
			list.Add("PolyPolygon", typeof(CADPolyPolygon));
			list.Add("Proxy", typeof(CADProxy));
			list.Add("Region", typeof(CADRegion));
			list.Add("Seqend", typeof(CADSeqend));
			list.Add("Shape", typeof(CADShape));
			list.Add("Solid", typeof(CADSolid));
			list.Add("Spline", typeof(CADSpline));
			list.Add("Text", typeof(CADText));
			list.Add("Tolerance", typeof(CADTolerance));
			list.Add("Trace", typeof(CADTrace));
			list.Add("Vertex", typeof(CADVertex));
			list.Add("Viewport", typeof(CADViewPort));
			list.Add("Wipeout", typeof(CADWipeout));
			list.Add("XRef", typeof(CADXRef));
			return list;
		}

		#endregion

		#region Licence type texts and messages

		/// <summary>
		/// Licence type text of the "p" key option (002: cbt). ENTType is the type IsEnterpriseLicense
		/// looks for, demoLib the 001 name of the same type.
		/// </summary>
		public static string ENTType { get { return cbt; } }
		public static string demoLib { get { return cbt; } }

		/// <summary>
		/// Licence type under which the editing operations are open. No key option of this code sets
		/// it, so a registered library keeps them blocked (see CADImage.IsOperationBlocked).
		/// </summary>
		public const string PRTType = "Professional";
		public const string ProfessionalLicenseCode = PRTType;

		/// <summary>Message of the exception an operation the licence blocks throws.</summary>
		public const string sBadTrial = "The operation is not available with the current license.";
		public const string ProtectionMessage = sBadTrial;

		#endregion

		#region Number format, counters and settings

		/// <summary>The number format with '.' as the decimal separator (CADConst.Helpers.cs: InvariantNumberFormat).</summary>
		public static NumberFormatInfo numFormInfo { get { return InvariantNumberFormat; } }
		public static NumberFormatInfo NumberFormat { get { return InvariantNumberFormat; } }
		public static NumberFormatInfo NumberFormatInfo { get { return InvariantNumberFormat; } }

		/// <summary>Number of CADEntity objects that are alive (counted up and down by CADEntity).</summary>
		public static int entityCount;

		/// <summary>Keeps the picture's width to height ratio while an image entity is resized by a corner.</summary>
		public static bool respectImageentRatio = true;

		/// <summary>Folder the forms load their language (.lng) files from.</summary>
		public static string lngPathDefault = AppDomain.CurrentDomain.BaseDirectory;

		/// <summary>The installed font families by their upper-case names (CADConst.Helpers.cs: ccs).</summary>
		public static Hashtable MultyFonts { get { return ccs; } }

		private static FontsParameters defaultSHXParameters;

		/// <summary>The font settings every new converter copies.</summary>
		public static FontsParameters DefaultSHXParameters
		{
			get
			{
				if (defaultSHXParameters == null)
					defaultSHXParameters = new FontsParameters();
				return defaultSHXParameters;
			}
		}

		/// <summary>
		/// The SHX search path list (';' separated) of the default font settings. Appending a folder
		/// with += adds it to the list, as the setter ends the list with ';'.
		/// </summary>
		public static string SHXSearchPaths
		{
			get { return DefaultSHXParameters.SHXSearchPaths; }
			set { DefaultSHXParameters.SHXSearchPaths = value == null ? string.Empty : value; }
		}

		/// <summary>
		/// Upper-case extensions (with the dot) of the HPGL files; CADImage.CreateImageByExtension
		/// opens them with HPGLImage.
		/// </summary>
		public static readonly List<string> hpglExt = new List<string>(new string[] {
			".PLT", ".HGL", ".HG", ".HPG", ".PLO", ".HP", ".HP1", ".HP2", ".HP3", ".HPGL", ".HPGL2",
			".HPP", ".GL", ".GL2", ".PRN", ".SPL", ".RTL", ".PCL" });
		public static List<string> HPGLExtensions { get { return hpglExt; } }

		/// <summary>The largest rectangle a drawing is fitted into (see CADImage.MaxSize).</summary>
		public static DRect MaxImageRect { get { return new DRect(0, 0, 1000, 1000); } }
		public static DRect MaxViewRect { get { return MaxImageRect; } }

		/// <summary>The continuous line pattern: the lines of an entity without a line type.</summary>
		public static readonly SGLines SGDefLine = new SGLines();
		public static SGLines DefaultLines { get { return SGDefLine; } }
		public static SGLines EmptyLines { get { return SGDefLine; } }

		/// <summary>Axes and unit size of a new image or wipeout.</summary>
		public static DPoint XOrtAxis { get { return new DPoint(1, 0, 0); } }
		public static DPoint YOrtAxis { get { return new DPoint(0, 1, 0); } }
		public static DPoint DPointSingle { get { return new DPoint(1, 1, 1); } }

		private static Bitmap graphBitmap;

		/// <summary>
		/// A new Graphics of a 1x1 bitmap that serves as the reference device of metafiles; the
		/// caller disposes it. The screen is not used: under Mono on X11 taking its device context
		/// crashes the process.
		/// </summary>
		public static Graphics Graph
		{
			get
			{
				if (graphBitmap == null)
					graphBitmap = new Bitmap(1, 1);
				return Graphics.FromImage(graphBitmap);
			}
		}

		/// <summary>Comparison of two entities for sorting; negative, zero or positive.</summary>
		public delegate long EntityComparison(object first, object second);

		#endregion

		#region Objects and strings

		/// <summary>Disposes the object when there is one.</summary>
		public static void DisposeObject(IDisposable obj)
		{
			if (obj != null)
				obj.Dispose();
		}

		/// <summary>Disposes the object held by the variable, when it is disposable, and sets the variable to null.</summary>
		public static void DisposeObject<T>(ref T obj) where T : class
		{
			IDisposable disposable = obj as IDisposable;
			if (disposable != null)
				disposable.Dispose();
			obj = null;
		}

		/// <summary>Decimal integer in the string, or defValue (CADConst.Helpers.cs: ccv(string, int)).</summary>
		public static int HexToInt(string value, int defValue)
		{
			return ccv(value, defValue);
		}

		/// <summary>Text as stored by CADText (CADConst.Helpers.cs: TruncateAtNull).</summary>
		public static string GetCorrectStr(string value)
		{
			return TruncateAtNull(value);
		}

		/// <summary>Font family name as stored in CADText.FontName (CADConst.Helpers.cs: ccx).</summary>
		public static string validString(string value)
		{
			return ccx(value);
		}

		/// <summary>Replaces a toggling text code by the MText on and off codes (CADConst.Helpers.cs: ccv).</summary>
		public static string FastReplace(string text, string code, string onCode, string offCode)
		{
			return ccv(text, code, onCode, offCode);
		}

		/// <summary>
		/// The file format of an extension (with or without the dot, any case), or
		/// FileFormat.Undefined.
		/// </summary>
		public static FileFormat GetFileFotmat(string extension)
		{
			if (extension == null)
				return FileFormat.Undefined;
			string ext = extension.Trim().TrimStart('.');
			foreach (FileFormat format in Enum.GetValues(typeof(FileFormat)))
			{
				if (string.Compare(format.ToString(), ext, StringComparison.OrdinalIgnoreCase) == 0)
					return format;
			}
			return FileFormat.Undefined;
		}

		#endregion

		#region Web

		/// <summary>True when the path is an http, https or ftp address.</summary>
		public static bool IsWebPath(string path)
		{
			if (string.IsNullOrEmpty(path))
				return false;
			string p = path.TrimStart();
			return p.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
				|| p.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
				|| p.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Downloads the address with the default credentials into a memory stream at position 0;
		/// null when the address is not a web path or cannot be read.
		/// </summary>
		public static Stream LoadDataFromWeb(string path)
		{
			if (!IsWebPath(path))
				return null;
			try
			{
				using (WebClient client = new WebClient())
				{
					client.Credentials = CredentialCache.DefaultCredentials;
					byte[] data = client.DownloadData(path.Trim());
					if (data == null)
						return null;
					return new MemoryStream(data);
				}
			}
			catch (WebException)
			{
				return null;
			}
			catch (NotSupportedException)
			{
				return null;
			}
			catch (UriFormatException)
			{
				return null;
			}
		}

		/// <summary>
		/// The folder part of a path or address, without the last separator:
		/// "http://host/dir/plan.dxf" gives "http://host/dir".
		/// </summary>
		public static string GetNamePath(string path)
		{
			if (string.IsNullOrEmpty(path))
				return string.Empty;
			int i = path.LastIndexOfAny(new char[] { '/', '\\' });
			if (i < 0)
				return string.Empty;
			if (IsWebPath(path) && i < path.IndexOf("//", StringComparison.Ordinal) + 2)
				return path;
			return path.Substring(0, i);
		}

		#endregion

		#region Numbers and angles

		/// <summary>The nearest integer (halves away from zero), limited to the Int32 range; NaN gives 0.</summary>
		public static int ToInt(double value)
		{
			if (double.IsNaN(value))
				return 0;
			double r = Math.Round(value, MidpointRounding.AwayFromZero);
			if (r >= int.MaxValue)
				return int.MaxValue;
			if (r <= int.MinValue)
				return int.MinValue;
			return (int)r;
		}

		/// <summary>
		/// Ortho's choice of axis: true when the move (dx, dy) runs mostly along Y, so X is held.
		/// </summary>
		public static bool EqualDoubles(double dx, double dy)
		{
			return Math.Abs(dx) < Math.Abs(dy);
		}

		/// <summary>
		/// True when the matrix turns, skews or mirrors the XY plane, so the drawing is not shown
		/// upright (the 001 name is IsMirrored).
		/// </summary>
		public static bool EqualDoubles(CADMatrix matrix)
		{
			if (matrix == null)
				return false;
			double[] m = matrix.data;
			return ccv(matrix) || (m[0] * m[5] - m[1] * m[4]) < 0;
		}

		public static bool IsMirrored(CADMatrix matrix)
		{
			return EqualDoubles(matrix);
		}

		/// <summary>True when the vector (an elevation or extrusion) is not zero.</summary>
		public static bool NotZero(DPoint p)
		{
			return ccv(p);
		}

		/// <summary>Radians to degrees.</summary>
		public static double RadToDeg(double angle)
		{
			return ccv(angle);
		}

		public static double FixRadAngle(double angle)
		{
			return ccv(angle);
		}

		/// <summary>Radians to degrees in the range [0, 360).</summary>
		public static double angle360(double angle)
		{
			double a = ccv(angle) % 360.0;
			if (a < 0)
				a += 360.0;
			if (a >= 360.0)
				a = 0;
			return a;
		}

		/// <summary>Direction of the vector (dx, dy) in degrees, [0, 360); 0 for a zero vector.</summary>
		public static double FindAngle(double dx, double dy)
		{
			if (dx == 0 && dy == 0)
				return 0;
			return angle360(Math.Atan2(dy, dx));
		}

		/// <summary>Swaps two integers.</summary>
		public static void SwapInteger(ref int a, ref int b)
		{
			ccv(ref a, ref b);
		}

		/// <summary>
		/// Number of parts a circle is drawn with for a picture of the rectangle's size: one part
		/// for every 20 pixels of the longer side, at least 47 (the default) and at most 1000.
		/// </summary>
		public static int SetNumberOfPartsInCurve(DRect rect)
		{
			double size = Math.Max(Math.Abs(rect.Width), Math.Abs(rect.Height));
			if (double.IsNaN(size) || double.IsInfinity(size))
				return 47;
			int parts = ToInt(size / 20.0);
			if (parts < 47)
				return 47;
			return parts > 1000 ? 1000 : parts;
		}

		#endregion

		#region Points and rectangles

		/// <summary>The rectangle with the two points as opposite corners, whatever the drag direction.</summary>
		public static Rectangle SetNewRect(Point p1, Point p2)
		{
			return new Rectangle(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), Math.Abs(p2.X - p1.X), Math.Abs(p2.Y - p1.Y));
		}

		/// <summary>
		/// Ortho mode: moves the point onto the horizontal or the vertical through basePoint,
		/// whichever is nearer.
		/// </summary>
		public static void ortoCorrect(ref Point point, Point basePoint)
		{
			if (Math.Abs(point.X - basePoint.X) >= Math.Abs(point.Y - basePoint.Y))
				point.Y = basePoint.Y;
			else
				point.X = basePoint.X;
		}

		/// <summary>
		/// The drawing point under the client point (x, y) of a picture drawn in rect: x is taken
		/// from the left and y from the bottom of rect, as fractions of its size.
		/// </summary>
		public static DPoint GetRealPoint(float x, float y, CADImage image, RectangleF rect)
		{
			if (image == null || rect.Width == 0 || rect.Height == 0)
				return DPoint.Empty;
			float xScaled = (x - rect.Left) / rect.Width;
			float yScaled = 1.0f - (y - rect.Top) / rect.Height;
			return image.GetCADCoords(xScaled, yScaled);
		}

		/// <summary>Turns a point of the extrusion (object) system into world coordinates.</summary>
		public static void extPoint(ref DPoint point, DPoint extrusion)
		{
			ccv(ref point, extrusion);
		}

		/// <summary>The 001 names of the point and state helpers of CADConst.Helpers.cs (ccv).</summary>
		public static bool Valid(DPoint p1, DPoint p2)
		{
			return ccv(p1, p2);
		}

		public static bool Valid(DPoint p)
		{
			return ccv(p);
		}

		public static void Valid(ref DRect box, DPoint point)
		{
			ccv(ref box, point);
		}

		public static bool Valid(CADMatrix matrix)
		{
			return ccv(matrix);
		}

		public static void Valid(CADConverter conv, CADIterate state)
		{
			ccv(conv, state);
		}

		/// <summary>Puts the saved iteration state back into the converter.</summary>
		public static void Assign(CADConverter conv, CADIterate state)
		{
			ccv(conv, state);
		}

		/// <summary>Works out the 2D drawing scales (xScale, yScale) of the state's matrix.</summary>
		public static void DoScale2D(ref CADIterate state)
		{
			abk(ref state);
		}

		/// <summary>Empties a point list.</summary>
		public static void DeletePolyPoints(CADCollection<DPoint> list)
		{
			ccv(list);
		}

		/// <summary>Replaces the contents of dest by the points.</summary>
		public static void CopyPoints(DPoint[] points, CADCollection<DPoint> dest)
		{
			if (dest == null)
				return;
			dest.Clear();
			if (points == null)
				return;
			for (int i = 0; i < points.Length; i++)
				dest.Add(points[i]);
		}

		/// <summary>Adds the point, projected onto XY, to the 2D point list (the spline evaluator's callback).</summary>
		public static void AddPoint(CADCollection<CAD2DPoint> list, DPoint p)
		{
			list.Add(new CAD2DPoint(p.X, p.Y));
		}

		/// <summary>
		/// True when some part of the segment p1-p2, taken through the matrix (when there is one),
		/// lies in the box (in XY).
		/// </summary>
		public static bool ClipLine(DPoint p1, DPoint p2, DRect box, CADMatrix matrix)
		{
			if (DRect.IsBadRect(box))
				return false;
			if (matrix != null)
			{
				p1 = matrix.PtXMat(p1);
				p2 = matrix.PtXMat(p2);
			}
			double xMin = Math.Min(box.left, box.right), xMax = Math.Max(box.left, box.right);
			double yMin = Math.Min(box.top, box.bottom), yMax = Math.Max(box.top, box.bottom);
			// Liang-Barsky: the part of the segment inside the box is t0..t1.
			double dx = p2.X - p1.X, dy = p2.Y - p1.Y;
			double t0 = 0, t1 = 1;
			double[] p = new double[] { -dx, dx, -dy, dy };
			double[] q = new double[] { p1.X - xMin, xMax - p1.X, p1.Y - yMin, yMax - p1.Y };
			for (int i = 0; i < 4; i++)
			{
				if (p[i] == 0)
				{
					if (q[i] < 0)
						return false;
					continue;
				}
				double t = q[i] / p[i];
				if (p[i] < 0)
				{
					if (t > t1)
						return false;
					if (t > t0)
						t0 = t;
				}
				else
				{
					if (t < t0)
						return false;
					if (t < t1)
						t1 = t;
				}
			}
			return t0 <= t1;
		}

		#endregion

		#region Effective layer, colour and line weight of an entity

		/// <summary>
		/// The layer that governs the entity: its own, or, for an entity on layer "0" or on none
		/// inside an insert, the effective layer of the insert.
		/// </summary>
		public static CADLayer EntLayer(CADEntity ent, CADInsert insert)
		{
			if (ent == null)
				return null;
			CADLayer layer = ent.Layer;
			if ((layer == null || layer.Name == "0") && insert != null)
			{
				CADLayer insLayer = insert.GetEffectiveLayer();
				if (insLayer != null)
					layer = insLayer;
			}
			return layer;
		}

		/// <summary>
		/// The colour the entity is drawn in: by layer gives the colour of the effective layer, by
		/// block the colour of the insert that shows it (resolved the same way, up the chain of
		/// inserts). By block outside any insert, and a layer without a colour, give clNone.
		/// </summary>
		public static Color EntColor(CADEntity ent, CADInsert insert)
		{
			if (ent == null)
				return clNone;
			Color color = ent.Color;
			CADEntity current = ent;
			CADInsert owner = insert;
			for (int depth = 0; depth < 256; depth++)
			{
				if (color == clByLayer)
				{
					CADLayer layer = EntLayer(current, owner);
					if (layer == null)
						return clNone;
					color = layer.Color;
					if (color == clByLayer || color == clByBlock)
						return clNone;
					return color;
				}
				if (color == clByBlock)
				{
					if (owner == null)
						return clNone;
					color = owner.Color;
					current = owner;
					owner = owner.Owner;
					continue;
				}
				return color;
			}
			return clNone;
		}

		/// <summary>
		/// The line weight (mm) the entity is drawn with: -1 (by layer) gives the weight of the
		/// effective layer, -2 (by block) that of the insert that shows it; the default weight
		/// (-3) and any other negative value give 0, the thinnest line.
		/// </summary>
		public static double EntLineWeight(CADEntity ent, CADInsert insert)
		{
			if (ent == null)
				return 0;
			double weight = ent.LineWeight;
			CADEntity current = ent;
			CADInsert owner = insert;
			for (int depth = 0; depth < 256; depth++)
			{
				if (weight == -1)
				{
					CADLayer layer = EntLayer(current, owner);
					if (layer == null)
						return 0;
					weight = layer.LineWeight;
					return weight < 0 ? 0 : weight;
				}
				if (weight == -2)
				{
					if (owner == null)
						return 0;
					weight = owner.LineWeight;
					current = owner;
					owner = owner.Owner;
					continue;
				}
				return weight < 0 ? 0 : weight;
			}
			return 0;
		}

		#endregion
	}
}
