/*
 * Collects constants and lookup tables for DXF export in an abstract class with no instance
 * members: paper size, text and hatch size limits, the characters that open, continue and end
 * strings, a minimum handle, section and header names, dash patterns and color palettes.
 */
namespace HpglInternal
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using CADImport;
	using CADImport.Export.MetaExport;

	internal abstract class Export_DXF
	{
		public const double PaperSizeWidth = 8128;
		public const double PaperSizeHeight = 10160;
		public const int DXF_TEXT_MAX_SIZE = 256;
		public const int DXF_HATCH_MAX_SIZE = 1016;
		public const Char DXF_STRING_START = '\x001B';
		public const Char DXF_STRING_CONTINUE = '@';
		public const Char DXF_STRING_END = ';';

		public const int MIN_HANDLE = 3000;
		public static readonly String[] LAYER_TABLES =
			{
				"TABLES", "BLOCKS", "ENTITIES", "LTYPE", "LAYERS", "STYLE", "DIMSTYLE", "BLOCK_RECORD"
			};

		/// <summary>
		/// One dash pattern per row: positive entries are dash lengths, negative entries gaps and
		/// zero a dot, as in DXF linetypes; rows hold two to eight entries.
		/// </summary>
		public static readonly float[][] LINE_TYPES =
			{
				new float[] {0.25F,-0.1F,0F,-0.1F,0.1F,-0.1F,0F,-0.1f},
				new float[] {0.35F,-0.1F,0F,-0.1F,0F,-0.1F},
				new float[] {0.25F,-0.1F,0.1F,-0.1F,0.1F,-0.1F},
				new float[] {0.35F,-0.1F,0.1F,-0.1F},
				new float[] {0.4F,-0.1F,0F,-0.1F},
				new float[] {0.35F,-0.3F},
				new float[] {0.25F,-0.5F},
				new float[] {0F,-1F,},
				new float[] {0F,-1F,},
				new float[] {0F,-1F,},
				new float[] {0.5F,-0.5F},
				new float[] {0.7F,-0.3F},
				new float[] {0.8F,-0.1F,0F,-0.1F},
				new float[] {0.7F,-0.1F,0.1F,-0.1F},
				new float[] {0.5F,-0.1F,0.1F,-0.1F,0.1F,-0.1F},
				new float[] {0.7F,-0.1F,0F,-0.1F,0F,-0.1F},
				new float[] {0.5F,-0.1F,0F,-0.1F,0.1F,-0.1F,0F,-0.1f}};

		public static readonly Char[] MTEXT_REPLACES = { DXF_STRING_END, DXF_STRING_START, '\0' };
		/// <summary>
		/// Same start and end characters as MTEXT_REPLACES, with space and comma in place of the
		/// null character.
		/// </summary>
		public static readonly Char[] MTEXT_REPLACES_EXT = new Char[] { DXF_STRING_END, DXF_STRING_START, ' ', ',' };
		public static readonly String[] HEADER_VARIABLE_NAME =
			{
				"PAPERWIDTH", "PAPERLENGTH",
				"RESOLUTION", "LANGUAGE", "RENDERMODE",
				"EOJ"
			};
		public static readonly Type[] TEXT_TYPES = new Type[] { typeof(CADText), typeof(CADMText) };
		/// <summary>
		/// Eight colors, each listed twice, so index i gives HATCH_COLORS[i / 2]; for example index
		/// 5 gives Fuchsia.
		/// </summary>
		public static readonly Color[] LAYER_COLORS =
			{
				Color.White, Color.White,
				Color.Aqua, Color.Aqua,

				Color.Fuchsia, Color.Fuchsia,
				Color.Blue, Color.Blue,

				Color.Yellow, Color.Yellow,
				Color.Lime, Color.Lime,

				Color.Red, Color.Red,
				Color.Black, Color.Black,
			};
		public static readonly Color[] HATCH_COLORS =
			{
				Color.White, Color.Aqua, Color.Fuchsia, Color.Blue, Color.Yellow, Color.Lime, Color.Red, Color.Black
			};
		public static readonly Color[] BLACK_WHITE_COLORS =
			{
				Color.White, Color.Black
			};
		/// <summary>
		/// Index 0 holds CADConst.clNone instead of a color.
		/// </summary>
		public static readonly Color[] COLOR_COLORS =
			{
				CADConst.clNone, Color.Red, Color.Lime, Color.Yellow,
				Color.Blue, Color.Fuchsia, Color.Aqua, Color.White
			};
		public static readonly Color[] PEN_COLORS =
			{
				Color.Black, Color.Blue, Color.Lime, Color.Aqua,
				Color.Red, Color.Purple, Color.Yellow, Color.White
			};
		/// <summary>
		/// Nine widths, rising from 1 to 32 without decreasing.
		/// </summary>
		public static readonly byte[] COLOR_WIDTH = { 1, 1, 4, 8, 16, 16, 24, 32, 32 };
	}
}
