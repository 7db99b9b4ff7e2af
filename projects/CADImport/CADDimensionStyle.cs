using System;
using System.Drawing;

namespace CADImport
{
	/// <summary>
	/// Dimension style table entry: the DIMxxx variables a dimension reads unless it overrides
	/// them. A new style holds the drawing-header defaults.
	/// </summary>
	[Serializable]
	public class CADDimensionStyle : CADPenTableItem
	{
		internal double arrowSize;
		internal byte arrowType1;
		internal byte arrowType2;
		internal double sizeCenterMark;
		internal Color dimLineColor;
		internal Color extLineColor;
		internal Color textColor;
		internal bool suppressDimLine1;
		internal bool suppressDimLine2;
		internal bool suppressExtLine1;
		internal bool suppressExtLine2;
		internal int decimalPlaces;
		internal double extLineExt;
		internal double extLineOffset;
		internal double textOffset;
		internal double linearFactor;
		internal double dimLineWeight;
		internal double extLineWeight;
		internal DimTextPosVert textPosVert;
		internal bool textInsideHorizontal;
		internal int textInsideExtensions;
		internal bool textOutsideHorizontal;
		internal double textHeight;
		internal CADStyle textStyle;

		public CADDimensionStyle()
		{
			this.arrowSize = 0.18;
			this.dimLineColor = CADConst.clByBlock;
			this.extLineColor = CADConst.clByBlock;
			this.textColor = CADConst.clByBlock;
			this.decimalPlaces = 4;
			this.extLineExt = 0.18;
			this.extLineOffset = 0.0625;
			this.textOffset = 0.0625;
			this.linearFactor = 1;
			this.dimLineWeight = -1;
			this.extLineWeight = -1;
			this.textPosVert = DimTextPosVert.Center;
			this.textInsideHorizontal = true;
			this.textHeight = 0.18;
		}

		/// <summary>
		/// DIMASZ: arrow size.
		/// </summary>
		public double ArrowSize
		{
			get { return this.arrowSize; }
			set { this.arrowSize = value; }
		}

		/// <summary>
		/// DIMBLK1: kind of the first arrow (index into the arrow block names).
		/// </summary>
		public byte ArrowType1
		{
			get { return this.arrowType1; }
			set { this.arrowType1 = value; }
		}

		/// <summary>
		/// DIMBLK2: kind of the second arrow.
		/// </summary>
		public byte ArrowType2
		{
			get { return this.arrowType2; }
			set { this.arrowType2 = value; }
		}

		/// <summary>
		/// DIMCEN: size of the centre mark.
		/// </summary>
		public double SizeCenterMark
		{
			get { return this.sizeCenterMark; }
			set { this.sizeCenterMark = value; }
		}

		/// <summary>
		/// Colour of the dimension lines.
		/// </summary>
		public Color DIMCLRD
		{
			get { return this.dimLineColor; }
			set { this.dimLineColor = value; }
		}

		/// <summary>
		/// Colour of the extension lines.
		/// </summary>
		public Color DIMCLRE
		{
			get { return this.extLineColor; }
			set { this.extLineColor = value; }
		}

		/// <summary>
		/// Colour of the dimension text.
		/// </summary>
		public Color DIMCLRT
		{
			get { return this.textColor; }
			set { this.textColor = value; }
		}

		/// <summary>
		/// Suppression of the first dimension line.
		/// </summary>
		public bool DIMSD1
		{
			get { return this.suppressDimLine1; }
			set { this.suppressDimLine1 = value; }
		}

		/// <summary>
		/// Suppression of the second dimension line.
		/// </summary>
		public bool DIMSD2
		{
			get { return this.suppressDimLine2; }
			set { this.suppressDimLine2 = value; }
		}

		/// <summary>
		/// Suppression of the first extension line.
		/// </summary>
		public bool DIMSE1
		{
			get { return this.suppressExtLine1; }
			set { this.suppressExtLine1 = value; }
		}

		/// <summary>
		/// Suppression of the second extension line.
		/// </summary>
		public bool DIMSE2
		{
			get { return this.suppressExtLine2; }
			set { this.suppressExtLine2 = value; }
		}

		/// <summary>
		/// Number of decimal places of the measurement text.
		/// </summary>
		public int DIMDEC
		{
			get { return this.decimalPlaces; }
			set { this.decimalPlaces = value; }
		}

		/// <summary>
		/// DIMEXE: how far the extension lines run past the dimension line.
		/// </summary>
		public double ExtLineExt
		{
			get { return this.extLineExt; }
			set { this.extLineExt = value; }
		}

		/// <summary>
		/// DIMEXO: gap between the defining points and the extension lines.
		/// </summary>
		public double ExtLineOffset
		{
			get { return this.extLineOffset; }
			set { this.extLineOffset = value; }
		}

		/// <summary>
		/// DIMGAP: gap between the text and the dimension line.
		/// </summary>
		public double TextOffset
		{
			get { return this.textOffset; }
			set { this.textOffset = value; }
		}

		/// <summary>
		/// Scale factor applied to measured lengths.
		/// </summary>
		public double DIMLFAC
		{
			get { return this.linearFactor; }
			set { this.linearFactor = value; }
		}

		/// <summary>
		/// Line weight of the dimension lines.
		/// </summary>
		public double DIMLWD
		{
			get { return this.dimLineWeight; }
			set { this.dimLineWeight = value; }
		}

		/// <summary>
		/// Line weight of the extension lines.
		/// </summary>
		public double DIMLWE
		{
			get { return this.extLineWeight; }
			set { this.extLineWeight = value; }
		}

		/// <summary>
		/// DIMTAD: vertical position of the text.
		/// </summary>
		public DimTextPosVert TextPosVert
		{
			get { return this.textPosVert; }
			set { this.textPosVert = value; }
		}

		/// <summary>
		/// Text inside the extension lines is horizontal.
		/// </summary>
		public bool DIMTIH
		{
			get { return this.textInsideHorizontal; }
			set { this.textInsideHorizontal = value; }
		}

		/// <summary>
		/// Non-zero forces the text between the extension lines.
		/// </summary>
		public int DIMTIX
		{
			get { return this.textInsideExtensions; }
			set { this.textInsideExtensions = value; }
		}

		/// <summary>
		/// Text outside the extension lines is horizontal.
		/// </summary>
		public bool DIMTOH
		{
			get { return this.textOutsideHorizontal; }
			set { this.textOutsideHorizontal = value; }
		}

		/// <summary>
		/// DIMTXT: text height.
		/// </summary>
		public double TextHeight
		{
			get { return this.textHeight; }
			set { this.textHeight = value; }
		}

		/// <summary>
		/// DIMTXSTY: text style of the dimension text, null for the default style.
		/// </summary>
		public CADStyle TextStyle
		{
			get { return this.textStyle; }
			set { this.textStyle = value; }
		}

		/// <summary>
		/// A null source is allowed and copies nothing: a dimension copies its shared style into
		/// its override copy, and the shared style may not be set.
		/// </summary>
		public override void AssignEntity(CADEntity source)
		{
			if (source == null)
			{
				return;
			}
			base.AssignEntity(source);
			if (source is CADDimensionStyle)
			{
				CADDimensionStyle aStyle = source as CADDimensionStyle;
				this.arrowSize = aStyle.arrowSize;
				this.arrowType1 = aStyle.arrowType1;
				this.arrowType2 = aStyle.arrowType2;
				this.sizeCenterMark = aStyle.sizeCenterMark;
				this.dimLineColor = aStyle.dimLineColor;
				this.extLineColor = aStyle.extLineColor;
				this.textColor = aStyle.textColor;
				this.suppressDimLine1 = aStyle.suppressDimLine1;
				this.suppressDimLine2 = aStyle.suppressDimLine2;
				this.suppressExtLine1 = aStyle.suppressExtLine1;
				this.suppressExtLine2 = aStyle.suppressExtLine2;
				this.decimalPlaces = aStyle.decimalPlaces;
				this.extLineExt = aStyle.extLineExt;
				this.extLineOffset = aStyle.extLineOffset;
				this.textOffset = aStyle.textOffset;
				this.linearFactor = aStyle.linearFactor;
				this.dimLineWeight = aStyle.dimLineWeight;
				this.extLineWeight = aStyle.extLineWeight;
				this.textPosVert = aStyle.textPosVert;
				this.textInsideHorizontal = aStyle.textInsideHorizontal;
				this.textInsideExtensions = aStyle.textInsideExtensions;
				this.textOutsideHorizontal = aStyle.textOutsideHorizontal;
				this.textHeight = aStyle.textHeight;
				this.textStyle = aStyle.textStyle;
			}
		}

		public override void Dispose()
		{
			this.textStyle = null;
			base.Dispose();
		}
	}
}
