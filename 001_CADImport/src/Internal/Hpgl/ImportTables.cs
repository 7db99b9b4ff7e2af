/*
 * Constant tables for HPGL import: default paper size, buffer and record limits, control
 * characters, section names, dash patterns, delimiter sets, header keywords, palettes and line
 * weights. The class is abstract and has only a protected constructor, so its members are used
 * statically.
 */
using System;
using System.Drawing;
using CADImport;

namespace Internal.Hpgl
{
	internal abstract class ImportTables
	{
		/// <summary>
		/// HPGLImage treats a paper side equal to these defaults as unset and derives it from the
		/// drawing extents instead.
		/// </summary>
		public const double DefaultWidth = 8128.0;
		public const double DefaultHeight = 10160.0;
		public const int MaxBufferSize = 256;
		/// <summary>
		/// HpglReader copies this value into MaxPlotUnits.
		/// </summary>
		public const int MaxCoordinate = 1016;
		public const char EscapeChar = '\u001B';
		public const char AtSign = '@';
		public const char Semicolon = ';';
		public const int MaxRecordLength = 3000;
		public static readonly string[] SectionNames;
		public static readonly float[][] DashPatterns;
		public static readonly char[] HeaderDelimiters;
		public static readonly char[] TextDelimiters;
		public static readonly string[] HeaderKeywords;
		public static readonly Type[] TextEntityTypes;
		public static readonly Color[] ExtendedPalette;
		public static readonly Color[] BasicPalette;
		public static readonly Color[] MonoPalette;
		public static readonly Color[] PlotPalette;
		public static readonly Color[] AltPalette;
		public static readonly byte[] LineWeights;

		static ImportTables()
		{
			SectionNames = new string[] { "TABLES", "BLOCKS", "ENTITIES", "LTYPE", "LAYERS", "STYLE", "DIMSTYLE", "BLOCK_RECORD" };

			// 17 patterns, indices 0 to 16. Each non-negative value is followed by a negative one,
			// and patterns 7, 8 and 9 are identical.
			DashPatterns = new float[17][];
			DashPatterns[0] = new float[] { 0.25f, -0.1f, 0f, -0.1f, 0.1f, -0.1f, 0f, -0.1f };
			DashPatterns[1] = new float[] { 0.35f, -0.1f, 0f, -0.1f, 0f, -0.1f };
			DashPatterns[2] = new float[] { 0.25f, -0.1f, 0.1f, -0.1f, 0.1f, -0.1f };
			DashPatterns[3] = new float[] { 0.35f, -0.1f, 0.1f, -0.1f };
			DashPatterns[4] = new float[] { 0.4f, -0.1f, 0f, -0.1f };
			DashPatterns[5] = new float[] { 0.35f, -0.3f };
			DashPatterns[6] = new float[] { 0.25f, -0.5f };
			DashPatterns[7] = new float[] { 0f, -1f };
			DashPatterns[8] = new float[] { 0f, -1f };
			DashPatterns[9] = new float[] { 0f, -1f };
			DashPatterns[10] = new float[] { 0.5f, -0.5f };
			DashPatterns[11] = new float[] { 0.7f, -0.3f };
			DashPatterns[12] = new float[] { 0.8f, -0.1f, 0f, -0.1f };
			DashPatterns[13] = new float[] { 0.7f, -0.1f, 0.1f, -0.1f };
			DashPatterns[14] = new float[] { 0.5f, -0.1f, 0.1f, -0.1f, 0.1f, -0.1f };
			DashPatterns[15] = new float[] { 0.7f, -0.1f, 0f, -0.1f, 0f, -0.1f };
			DashPatterns[16] = new float[] { 0.5f, -0.1f, 0f, -0.1f, 0.1f, -0.1f, 0f, -0.1f };

			// Header parsing also stops on NUL; text parsing stops on space and comma instead.
			HeaderDelimiters = new char[] { Semicolon, EscapeChar, '\0' };
			TextDelimiters = new char[] { Semicolon, EscapeChar, ' ', ',' };

			// Six keywords, with EOJ last.
			HeaderKeywords = new string[] { "PAPERWIDTH", "PAPERLENGTH", "RESOLUTION", "LANGUAGE", "RENDERMODE", "EOJ" };

			TextEntityTypes = new Type[] { typeof(CADText), typeof(CADMText) };

			// Each BasicPalette color appears twice, in the same order, so entry i equals
			// BasicPalette[i / 2]; for example 13 gives 6, which is Red.
			ExtendedPalette = new Color[]
			{
				Color.White, Color.White,
				Color.Aqua, Color.Aqua,
				Color.Fuchsia, Color.Fuchsia,
				Color.Blue, Color.Blue,
				Color.Yellow, Color.Yellow,
				Color.Lime, Color.Lime,
				Color.Red, Color.Red,
				Color.Black, Color.Black
			};

			BasicPalette = new Color[]
			{
				Color.White, Color.Aqua, Color.Fuchsia, Color.Blue,
				Color.Yellow, Color.Lime, Color.Red, Color.Black
			};

			MonoPalette = new Color[] { Color.White, Color.Black };

			// Entry 0 is CADConst.clNone rather than a visible color.
			PlotPalette = new Color[]
			{
				CADConst.clNone, Color.Red, Color.Lime, Color.Yellow,
				Color.Blue, Color.Fuchsia, Color.Aqua, Color.White
			};

			AltPalette = new Color[]
			{
				Color.Black, Color.Blue, Color.Lime, Color.Aqua,
				Color.Red, Color.Purple, Color.Yellow, Color.White
			};

			// Nine weights, indices 0 to 8.
			LineWeights = new byte[] { 1, 1, 4, 8, 16, 16, 24, 32, 32 };
		}

		protected ImportTables()
		{
		}
	}
}
