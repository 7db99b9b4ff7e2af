using System;
using System.Drawing;

namespace CADImport.CGM
{
	/// <summary>
	/// State of a binary CGM tile array (BEGIN TILE ARRAY, TILE ..., END TILE ARRAY, ISO 8632:1999
	/// version 3): where the picture goes, how it is cut into tiles and cells, and the bitmap the
	/// decoded tiles are drawn into.
	/// </summary>
	internal class TiledImageData
	{
		/// <summary>Position (VDC) of the first corner of the tile array.</summary>
		public DPoint Position;
		/// <summary>Cell path direction and line progression direction.</summary>
		public Point Direction;
		/// <summary>Tiles in the path direction (X) and in the line direction (Y).</summary>
		public Point NumberOfTiles;
		/// <summary>Cells per tile in the path direction (X) and in the line direction (Y).</summary>
		public Point NumberOfCells;
		/// <summary>Cell size in the path and line directions.</summary>
		public DPoint CellSize;
		/// <summary>Offset of the image, in cells, inside the first tile.</summary>
		public Point ImageOffset;
		/// <summary>Cells of the image in the path and line directions; the size of Image.</summary>
		public Point ImageNumberOfCells;
		/// <summary>Row padding indicator of the current tile.</summary>
		public int RowPadding;
		/// <summary>Index of the next tile to be read (row by row).</summary>
		public int CurrentNumberTile;
		/// <summary>Number of tiles whose compression could be decoded into Image.</summary>
		public int SupportedTiles;
		/// <summary>The bitmap the tiles are drawn into.</summary>
		public Bitmap Image;

		/// <summary>
		/// True when at least one tile was decoded, so the picture holds something to show.
		/// </summary>
		public bool IsSupported
		{
			get { return SupportedTiles > 0; }
		}
	}
}
