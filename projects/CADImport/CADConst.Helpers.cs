using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace CADImport
{
	/// <summary>
	/// The constants and helpers of CADConst that the 002 and the 001 files share. The short
	/// names left (ccv, abk, ...) each cover overloads with different jobs.
	/// </summary>
	public static partial class CADConst
	{
		#region Names of tables, blocks, layouts, styles and line types

		/// <summary>Name of the standard text and dimension style.</summary>
		public const string StandardStyleName = "STANDARD";
		/// <summary>Name prefix of the anonymous dimension blocks.</summary>
		public const string DimensionBlockPrefix = "*D";
		/// <summary>Name of the model space block, upper case.</summary>
		public const string ModelSpaceBlockName = "*MODEL_SPACE";
		/// <summary>Default layout name, kept by the model layout.</summary>
		public const string ModelLayoutName = "Model";
		/// <summary>Name of the paper space block, upper case; further paper blocks add an index.</summary>
		public const string PaperSpaceBlockName = "*PAPER_SPACE";
		/// <summary>DXF table names.</summary>
		public const string LayerTableName = "LAYER";
		public const string LineTypeTableName = "LTYPE";
		public const string StyleTableName = "STYLE";
		public const string VPortTableName = "VPORT";
		public const string ViewTableName = "VIEW";
		public const string UcsTableName = "UCS";
		/// <summary>Line type names (the 001 files also use sByBlockLineTypeName).</summary>
		public const string ContinuousLineTypeName = "Continuous";
		public const string ByLayerLineTypeName = "ByLayer";

		public const string sByBlockLineTypeName = "ByBlock";
		/// <summary>Name given to the paper space layout created at start-up.</summary>
		public const string sDefaultPaperLayoutName = "Layout1";

		/// <summary>Names of the arrow blocks the dimensions build for themselves (001).</summary>
		public const string sDimArrowFilledBlockName = "_DIMARROWFILLED";
		public const string sDimArrowTailBlockName = "_DIMARROWTAIL";
		public const string sDimExtTickBlockName = "_DIMEXTTICK";

		/// <summary>
		/// Arrow block names indexed by the arrow type byte (ArrowType1/2, DIMBLK). Index 0 is the
		/// closed filled arrow, written to DXF as an empty name. The others carry the leading '_'
		/// and are upper case, as GetArrowTypeByName expects.
		/// </summary>
		public static readonly string[] ArrowBlockNames = new string[] {
			"", "_CLOSEDBLANK", "_CLOSED", "_DOT", "_ARCHTICK", "_OBLIQUE", "_OPEN", "_ORIGIN",
			"_ORIGIN2", "_OPEN90", "_OPEN30", "_DOTSMALL", "_DOTBLANK", "_SMALL", "_BOXBLANK",
			"_BOXFILLED", "_DATUMBLANK", "_DATUMFILLED", "_INTEGRAL", "_NONE" };

		/// <summary>
		/// The DXF line weights in hundredths of a millimetre below the 211 cap, ascending.
		/// </summary>
		public static readonly int[] StandardLineWeights = new int[] {
			0, 5, 9, 13, 15, 18, 20, 25, 30, 35, 40, 50, 53, 60, 70, 80, 90, 100, 106, 120, 140,
			158, 200 };

		/// <summary>Text of an ACIS row that keeps its point reference three fields from the end.</summary>
		public const string AcisTVertexName = "tvertex";

		#endregion

		#region Licence type texts

		/// <summary>Licence type text of the "l" key option (export licence).</summary>
		public const string cbs = "Export";
		/// <summary>Licence type text of the "p" key option (enterprise licence).</summary>
		public const string cbt = "Enterprise";
		public const string bvf = cbs;
		public const string bvg = cbt;

		#endregion

		#region Number format, fonts and presenter settings

		/// <summary>
		/// Number format of the DXF, CGM and ACIS text: '.' as the decimal separator whatever the
		/// machine's culture. It is a writable copy, as CADConverter sets the separator again.
		/// </summary>
		public static readonly System.Globalization.NumberFormatInfo InvariantNumberFormat = (System.Globalization.NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();

		private static Hashtable ccsTable;

		/// <summary>
		/// The installed font families by their upper-case names. Built on first use; where no font
		/// can be listed the table stays empty.
		/// </summary>
		public static Hashtable ccs
		{
			get
			{
				if (ccsTable == null)
				{
					Hashtable table = new Hashtable();
					try
					{
						FontFamily[] families = FontFamily.Families;
						for (int i = 0; i < families.Length; i++)
						{
							string key = families[i].Name.ToUpper();
							if (!table.ContainsKey(key))
								table.Add(key, families[i]);
						}
					}
					catch (Exception)
					{
					}
					ccsTable = table;
				}
				return ccsTable;
			}
		}

		/// <summary>The default presenter settings that new painters and presenters copy.</summary>
		public static readonly CADPresenterSettings DefaultPresenterSettings = new CADPresenterSettings();

		#endregion

		#region Text strings

		/// <summary>
		/// A text that is all the (Cyrillic) capital letters, in the default font, is given the
		/// Latin capital letters as its SHX text (the 001 names are sCopyLettersR, sCopyLettersL
		/// and sCopyLettersLatinAlphabet).
		/// </summary>
		public const string CyrillicCapitalLetters = "\u0410\u0411\u0412\u0413\u0414\u0415\u0416\u0417\u0418\u0419\u041A\u041B\u041C\u041D\u041E\u041F\u0420\u0421\u0422\u0423\u0424\u0425\u0426\u0427\u0428\u0429\u042A\u042B\u042C\u042D\u042E\u042F";
		public const string ArialFamilyName = "Arial";
		public const string LatinCapitalLetters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

		/// <summary>Text as stored by CADText.Text: null becomes empty, a '\0' ends the text.</summary>
		public static string TruncateAtNull(string value)
		{
			if (value == null)
				return string.Empty;
			int i = value.IndexOf('\0');
			if (i >= 0)
				value = value.Substring(0, i);
			return value;
		}

		/// <summary>Font family name as stored in CADText.FontName: null becomes empty, spaces at the ends go.</summary>
		public static string ccx(string value)
		{
			if (value == null)
				return string.Empty;
			return value.Trim();
		}

		/// <summary>
		/// Replaces the toggling text code (e.g. "%%u", any case) by the MText codes: the first,
		/// third, ... occurrence by onCode, the second, fourth, ... by offCode.
		/// </summary>
		public static string ccv(string text, string code, string onCode, string offCode)
		{
			if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(code))
				return text;
			System.Text.StringBuilder sb = new System.Text.StringBuilder(text.Length);
			bool on = true;
			int start = 0;
			int i = text.IndexOf(code, StringComparison.OrdinalIgnoreCase);
			while (i >= 0)
			{
				sb.Append(text, start, i - start);
				sb.Append(on ? onCode : offCode);
				on = !on;
				start = i + code.Length;
				i = text.IndexOf(code, start, StringComparison.OrdinalIgnoreCase);
			}
			sb.Append(text, start, text.Length - start);
			return sb.ToString();
		}

		/// <summary>
		/// Integer in the string (decimal, invariant culture, spaces at the ends allowed), or
		/// defValue when it is not one.
		/// </summary>
		public static int ccv(string value, int defValue)
		{
			int result;
			if (value != null && int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
				return result;
			return defValue;
		}

		public static int abk(string value, int defValue)
		{
			return ccv(value, defValue);
		}

		/// <summary>
		/// File name looked for in folder: a leading ".\" or "./" is dropped, both slash kinds are
		/// taken as separators, and a rooted name stays as it is.
		/// </summary>
		public static string ccv(string folder, string fileName)
		{
			if (fileName == null)
				fileName = string.Empty;
			string name = fileName.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
			string dot = "." + Path.DirectorySeparatorChar;
			while (name.StartsWith(dot))
				name = name.Substring(dot.Length);
			if (string.IsNullOrEmpty(folder))
				return name;
			folder = folder.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
			return Path.Combine(folder, name);
		}

		#endregion

		#region Angles and points

		/// <summary>Radians to degrees, without normalizing the range.</summary>
		public static double ccv(double angle)
		{
			return angle * 180.0 / Math.PI;
		}

		public static double abk(double angle)
		{
			return ccv(angle);
		}

		/// <summary>True when the two points are the same.</summary>
		public static bool ccv(DPoint p1, DPoint p2)
		{
			return p1.X == p2.X && p1.Y == p2.Y && p1.Z == p2.Z;
		}

		/// <summary>True when the two points differ.</summary>
		public static bool ccx(DPoint p1, DPoint p2)
		{
			return !ccv(p1, p2);
		}

		public static bool abl(DPoint p1, DPoint p2)
		{
			return ccx(p1, p2);
		}

		/// <summary>True when the vector (an extrusion, view direction or elevation) is not zero.</summary>
		public static bool ccv(DPoint p)
		{
			return p.X != 0 || p.Y != 0 || p.Z != 0;
		}

		public static bool abk(DPoint p)
		{
			return ccv(p);
		}

		/// <summary>Turns a point from the entity's extrusion (object) system into world coordinates.</summary>
		public static void ccv(ref DPoint point, DPoint extrusion)
		{
			CADExtrusion.DoExtrusion(ref point, extrusion);
		}

		public static void abk(ref DPoint point, DPoint extrusion)
		{
			CADExtrusion.DoExtrusion(ref point, extrusion);
		}

		/// <summary>Grows the box to take in the point.</summary>
		public static void ccv(ref DRect box, DPoint point)
		{
			box.Expand(point);
		}

		/// <summary>Swaps two integers.</summary>
		public static void ccv(ref int a, ref int b)
		{
			int t = a;
			a = b;
			b = t;
		}

		/// <summary>
		/// Intersection of the two lines through the start and end points of line1 and line2 (in
		/// XY; Z is taken along line1). mode is Point when they meet in one point, Line when they
		/// lie on one line and None when they are parallel; the result is then line1's end point.
		/// </summary>
		internal static DPoint ccv(BSplines.LinePoints line1, BSplines.LinePoints line2, ref IntersectionMode mode)
		{
			DPoint a = line1.StartPoint, b = line1.EndPoint;
			DPoint c = line2.StartPoint, d = line2.EndPoint;
			double dx1 = b.X - a.X, dy1 = b.Y - a.Y;
			double dx2 = d.X - c.X, dy2 = d.Y - c.Y;
			double den = dx1 * dy2 - dy1 * dx2;
			double scale = Math.Sqrt((dx1 * dx1 + dy1 * dy1) * (dx2 * dx2 + dy2 * dy2));
			if (scale == 0 || Math.Abs(den) <= 1e-12 * scale)
			{
				double cross = (c.X - a.X) * dy1 - (c.Y - a.Y) * dx1;
				double len = Math.Sqrt(dx1 * dx1 + dy1 * dy1);
				if (len != 0 && Math.Abs(cross) <= 1e-10 * len * Math.Max(1.0, len))
					mode = IntersectionMode.Line;
				else
					mode = IntersectionMode.None;
				return b;
			}
			double t = ((c.X - a.X) * dy2 - (c.Y - a.Y) * dx2) / den;
			mode = IntersectionMode.Point;
			return new DPoint(a.X + t * dx1, a.Y + t * dy1, a.Z + t * (b.Z - a.Z));
		}

		#endregion

		#region Point lists

		/// <summary>
		/// Sorts list[left..right] in place with the comparison (quicksort); used to order the
		/// entities by depth.
		/// </summary>
		public static void abk(IList list, EntityComparison compare, int left, int right)
		{
			if (list == null || compare == null)
				return;
			while (left < right)
			{
				int i = left, j = right;
				object pivot = list[left + ((right - left) >> 1)];
				while (i <= j)
				{
					while (compare(list[i], pivot) < 0) i++;
					while (compare(list[j], pivot) > 0) j--;
					if (i <= j)
					{
						object t = list[i];
						list[i] = list[j];
						list[j] = t;
						i++;
						j--;
					}
				}
				// The smaller part is sorted by recursion, the larger one by the loop.
				if (j - left < right - i)
				{
					abk(list, compare, left, j);
					left = i;
				}
				else
				{
					abk(list, compare, i, right);
					right = j;
				}
			}
		}

		/// <summary>Empties the point list; a null list is left alone.</summary>
		public static void ccv(CADCollection<DPoint> list)
		{
			if (list != null)
				list.Clear();
		}

		public static void ccx(CADCollection<DPoint> list)
		{
			ccv(list);
		}

		public static void abk(CADCollection<DPoint> list)
		{
			ccv(list);
		}

		public static void abl(CADCollection<DPoint> list)
		{
			ccv(list);
		}

		#endregion

		#region Iteration state

		/// <summary>
		/// True when the matrix turns or skews (any term off the diagonal of its 3x3 part), so that
		/// two corners of a box no longer give its transformed extent. It goes to
		/// CADIterate.additional, which asks the entities for the full box.
		/// </summary>
		public static bool ccv(CADMatrix matrix)
		{
			if (matrix == null)
				return false;
			double[] m = matrix.data;
			return m[1] != 0 || m[2] != 0 || m[4] != 0 || m[6] != 0 || m[8] != 0 || m[9] != 0;
		}

		public static bool abk(CADMatrix matrix)
		{
			return ccv(matrix);
		}

		/// <summary>
		/// Puts the saved iteration state back into the converter. The values are copied into the
		/// converter's own CADIterate, so references to it held elsewhere (painters) stay valid.
		/// </summary>
		public static void ccv(CADConverter conv, CADIterate state)
		{
			if (conv == null || state == null)
				return;
			CADIterate dest = conv.Params;
			if (dest == null)
			{
				conv.Params = (CADIterate)state.Clone();
				return;
			}
			if (dest == state)
				return;
			dest.xScale = state.xScale;
			dest.yScale = state.yScale;
			dest.matrix = state.matrix == null ? null : (CADMatrix)state.matrix.Clone();
			dest.insert = state.insert;
			dest.convertor = state.convertor;
			dest.color = state.color;
			dest.angle = state.angle;
			dest.additional = state.additional;
		}

		public static void abk(CADConverter conv, CADIterate state)
		{
			ccv(conv, state);
		}

		/// <summary>
		/// Works out the 2D drawing scales of the state's matrix: xScale and yScale are the lengths
		/// of the images of the X and Y unit vectors in the XY plane.
		/// </summary>
		public static void abk(ref CADIterate state)
		{
			if (state == null)
				state = new CADIterate();
			if (state.matrix == null)
				state.matrix = new CADMatrix();
			double[] m = state.matrix.data;
			state.xScale = (float)Math.Sqrt(m[0] * m[0] + m[1] * m[1]);
			state.yScale = (float)Math.Sqrt(m[4] * m[4] + m[5] * m[5]);
		}

		#endregion
	}
}
