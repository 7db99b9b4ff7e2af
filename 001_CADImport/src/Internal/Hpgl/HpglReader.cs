/*
 * Holds the parse state for one HPGL load: pen and coordinate modes, scaling and window points,
 * polygon and hatch accumulators, 256 pen slots, a color list and two character maps. The
 * constructor registers the reader with its host converter and prepares this state. HPGLImage
 * creates one reader per load and disposes it afterwards, so state does not carry over between
 * loads. Dispose empties and drops each list, array and owned object.
 */
using System;
using System.Collections;
using CADImport;
using CADImport.Sorting;
using HPTypes = CADImport.HPGL2;

namespace Internal.Hpgl
{
	/// <summary>
	/// Summary description for HPGLReader.
	/// </summary>
	internal partial class HpglReader : System.IDisposable
	{
		protected CADConverter HostConverter;
		
    private byte[] buffer;
		internal int RecordIndex;
		internal long StreamPosition;
		private ushort command = 0;
		private bool penDown = false;
		private bool relativeMode = false;
		private bool polygonMode;
		private CADLayout layout;
		private string commandText;
		private string labelText;
		private int charSet;
		private bool scaleMode;
		private bool rotated;
		private float rotationAngle;
		private bool inPolygon = false;
		private DPoint currentPoint;
		private DPoint lastPoint;
		private DPoint origin;
		private DPoint scale;
		private DPoint scalingPoint1;
		private DPoint scalingPoint2;
		private DPoint inputPoint1;
		private DPoint inputPoint2;
		private double charWidth;
		private double charHeight;
		private double charSlant;
		private float penWidth;
		private DPoint labelOrigin;
		internal PenSlot[] PenSlots;
		private int currentPen;
		private ArrayList polyPoints;
		private int lineTypeIndex;
		private FlatPoly currentPoly;
		private int fillType;
		private CADLineType lineType;
		private ArrayList hatchBoundaries;
		private FlatHatch currentHatch;
		private int fillSpacing;
		private DPoint windowMin;
		private DPoint windowMax;
		private CADSection blocksSection;
		private ColorList colors;
		private bool penWidthRelative = false;
		private int resolution = 300;
		/// <summary>
		/// Static; HPGLImage copies it into aes in its constructor.
		/// </summary>
		public static int DefaultLayerIndex;
		private int layerIndex;
		internal bool IsBinary = false;
		internal ClippedInsert ImageBuffer;
		internal float ScaleX;
		internal byte ColorIndex;
		internal float ScaleY;
		private char[] signs;
		private CharMap headerSigns;
		private CharMap textSigns;
		internal double MaxPlotUnits;
		internal int DefaultResolution;
		internal CADImageEnt CurrentEntity;
		private bool isNewPlot = true;

		public HpglReader(CADConverter conv)
		{
			this.scale = new DPoint(1.0, 1.0, 1.0);
			this.HostConverter = conv;
			((HpglConverter)this.HostConverter).HPReader = this;
			// Every slot is filled here, so any pen index from 0 to 255 gives an object and not
			// null.
			this.PenSlots = new PenSlot[256];
			for ( int i = 0; i < this.PenSlots.Length; i++ )
				this.PenSlots[i] = new PenSlot();
			this.blocksSection = new CADSection();
			this.polyPoints = new ArrayList();
			this.hatchBoundaries = new ArrayList();
			this.colors = new ColorList(this);
			this.penWidthRelative = false;
			this.resolution = 300;
			this.cnu();
			// The 191 slots hold character codes 65 through 255: code 65 ('A') lands at index 0
			// and code 255 at index 190.
			this.signs = new char[191];
			for ( int i = 65; i < 256; i++ )
				this.signs[i - 65] = (char)i;
			// Both maps start from the same characters and differ only in the delimiter set passed
			// to cqj.
			this.headerSigns = new CharMap(this.signs);
			this.headerSigns.cqj(ImportTables.HeaderDelimiters);
			this.textSigns = new CharMap(this.signs);
			this.textSigns.cqj(ImportTables.TextDelimiters);
			this.DefaultResolution = 300;
			// Taken from ImportTables.MaxCoordinate, which is 1016.
			this.MaxPlotUnits = ImportTables.MaxCoordinate;
			}

		public void Dispose()
		{
			this.buffer = null;
			this.commandText = null;
			this.labelText = null;
			this.PenSlots = null;
			if ( this.polyPoints != null )
				this.polyPoints.Clear();
			this.polyPoints = null;
			this.currentPoly = null;
			this.lineType = null;
			if ( this.hatchBoundaries != null )
				this.hatchBoundaries.Clear();
			this.hatchBoundaries = null;
			this.currentHatch = null;
			// Owned objects go through CADConst.DisposeObject before their fields are nulled.
			CADConst.DisposeObject(this.blocksSection);
			CADConst.DisposeObject(this.colors);
			CADConst.DisposeObject(this.ImageBuffer);
			this.blocksSection = null;
			this.colors = null;
			this.ImageBuffer = null;
			this.signs = null;
			CADConst.DisposeObject(this.headerSigns);
			CADConst.DisposeObject(this.textSigns);
			this.headerSigns = null;
			this.textSigns = null;
			this.CurrentEntity = null;
		}
	}

	/// <summary>
	/// CADBlock subtype that adds no members.
	/// </summary>
	internal class HpglBlock: CADBlock
	{
		public HpglBlock() {}
	}
}
