/*
 * Lays out multi-line text using the insert machinery. EntityParser turns the text into entities
 * inside a block that each instance creates for itself. On load, an offset is derived from the
 * alignment code and a rotation from Point1 or Angle, then Transform is built and the block's
 * bounds are mapped through it. For a CADTolerance instance, Parsing makes sure the parser has an
 * output list.
 */
using System;
using System.Collections;
using System.Drawing;
using CADImport.Sorting;

namespace CADImport
{
	[Serializable]
	public class CADMText : CADInsert
	{
		private byte alignment;
		protected double textHeight;
		/// <summary>
		/// RectHeight reads and writes this same field.
		/// </summary>
		private float lineSpacingFactor;
		private byte lineSpacingStyle;
		private DPoint secondPoint;
		private float rectWidth;
		protected CADStyle textStyle;
		private string text;
		public override void Dispose()
		{
			text = null;
			textStyle = null;
			base.Dispose();
		}
		public byte Align
		{
			get
			{
				return alignment;
			}
			set
			{
				this.alignment = value;
			}
		}
		public double Height
		{
			get
			{
				return textHeight;
			}
			set
			{
				this.textHeight = value;
			}
		}
		public float LineSpacingFactor
		{
			get
			{
				return lineSpacingFactor;
			}
			set
			{
				this.lineSpacingFactor = value;
			}
		}
		public byte LineSpacingStyle
		{
			get
			{
				return lineSpacingStyle;
			}
			set
			{
				this.lineSpacingStyle = value;
			}
		}
		public DPoint Point1
		{
			get
			{
				return this.secondPoint;
			}
			set
			{
				this.secondPoint = value;
			}
		}
		public float RectHeight
		{
			get
			{
				return this.lineSpacingFactor;
			}
			set
			{
				this.lineSpacingFactor = value;
			}
		}
		public float RectWidth
		{
			get
			{
				return this.rectWidth;
			}
			set
			{
				this.rectWidth = value;
			}
		}

		public CADStyle Style
		{
			get
			{
				return textStyle;
			}
			set
			{
				this.textStyle = value;
			}
		}
		public string Text
		{
			get
			{
				return this.text;
			}
			set
			{
				this.text = value;
			}
		}
		public override string EntName
		{
			get
			{
				return string.Format("{0} {1}", base.EntName, text);
			}
		}
		public override EntityType EntType
		{
			get
			{
				return EntityType.MText;
			}
		}
		/// <summary>
		/// Point1 starts at the marker value that HasSecond tests against.
		/// </summary>
		public CADMText()
		{
			this.secondPoint = new DPoint(-9.382356058112e+13, -9.382356058112e+13, -9.382356058112e+13);
			this.blockRef = new CADBlock();
			this.lineSpacingFactor = 1;
			this.lineSpacingStyle = 1;
		}
		/// <summary>
		/// Clears this instance's block entities before the base copy replaces blockRef with the
		/// source's block.
		/// </summary>
		public override void AssignEntity(CADEntity source)
		{
			CADBlock a = this.blockRef;
			if (a != null)
				a.atg.Clear();
			base.AssignEntity(source);
			if (source is CADMText)
			{
				CADMText b = source as CADMText;
				this.alignment = b.alignment;
				this.textHeight = b.textHeight;
				this.secondPoint = b.secondPoint;
				this.lineSpacingFactor = b.lineSpacingFactor;
				this.rectWidth = b.rectWidth;
				this.textStyle = b.Style;
				this.lineSpacingStyle = b.lineSpacingStyle;
				this.text = b.text;
				this.lineWeight = b.lineWeight;
			}
		}
		internal bool HasSecond
		{
			get
			{
				// True only when both X and Y differ from the constructor's marker.
				return Point1.X != -9.382356058112e+13 && Point1.Y != -9.382356058112e+13;
			}
		}
		/// <summary>
		/// Rebuilds everything from the text on every load: it empties the block, parses, loads the
		/// block, then sets the offset and transform. If parsing fails, bounds become BadRect.
		/// </summary>
		public override void Loaded(CADConverter AConverter)
		{
			ChangeHandle(AConverter);
			if (this.textStyle == null)
				this.textStyle = AConverter.StyleByName(CADConst.StandardStyleName);
			this.blockRef.atg.Clear();
			this.blockRef.isLoaded = false;
			ArrayList CloneEntList = null;
			if (Parsing(AConverter, ref CloneEntList, CADConst.clByLayer))
			{
				this.blockRef.isLoaded = false;
				AConverter.Loads(this.blockRef);
				// Marks the block's firstUnloadedIndex as -1 after loading.
				this.blockRef.firstUnloadedIndex = -1;
				double width = this.blockRef.ath.right - this.blockRef.ath.left;
				double heig = this.blockRef.ath.top - this.blockRef.ath.bottom;
				// Width is at least RectWidth. For example, parsed text 30 wide with RectWidth 50
				// and alignment 3 gives offset X = 50.
				if (width < this.RectWidth)
					width = this.RectWidth;
				this.blockRef.offset = DPoint.Empty;
				switch (alignment)
				{
					case 2:
					case 5:
					case 8:
						this.blockRef.offset.X = width / 2;
						break;
					case 3:
					case 6:
					case 9:
						this.blockRef.offset.X = width;
						break;
					case 10:
						this.blockRef.offset.X = 0;
						break;
					default:
						break;
				}
				// Codes 4 to 6 shift down by half the height and codes 7 to 9 by the full height.
				// Code 10 uses half of both: block height 6 with Height 2 gives Y = -3 - 1 = -4.
				switch (this.alignment)
				{
					case 4:
					case 5:
					case 6:
						this.blockRef.offset.Y = -heig / 2;
						break;
					case 7:
					case 8:
					case 9:
						this.blockRef.offset.Y = -heig;
						break;
					case 10:
						this.blockRef.offset.Y = -heig / 2 - this.Height / 2;
						break;
					default:
						break;
				}
				// Clearing converter stops Box from reloading.
				this.converter = null;
				// A null asz is set to the converter's layer "0".
				if (this.asz == null)
					this.asz = AConverter.LayerByName("0");
				DPoint extr;
				// A set Point1 that differs from the extrusion gives the extrusion and rotation:
				// the pre-extruded direction goes through Atan2 and then CADConst.abk. Otherwise,
				// Angle and Extrusion are used as they are.
				if (this.HasSecond && !Point1.Equals(this.extrusionVector))
				{
					extr = CADExtrusion.Vector(this.extrusionVector, this.Point1);
					extr = CADExtrusion.Vector(this.Point1, extr);
					DPoint time = this.Point1;
					CADExtrusion.DoPreExtrusion(ref time, extr);
					this.rotationAngle = (float)CADConst.abk(Math.Atan2(time.Y, time.X));
				}
				else
				{
					this.rotationAngle = this.Angle;
					extr = this.Extrusion;
				}
				this.bounds = this.blockRef.ath;
				// Same chain as UpdateTransform, but with the extrusion chosen above and
				// this.Point as the final shift.
				this.Transform = (CADMatrix)CADMatrix.MatXMat(CADMatrix.StdMat(DPoint.One, CADExtrusion.Reverse(this.blockRef.Offset)), CADMatrix.StdMat(this.Scale, DPoint.Empty));
				this.Transform = (CADMatrix)CADMatrix.MatXMat(this.Transform, CADExtrusion.MatFromExtr(extr, this.rotationAngle));
				this.Transform = (CADMatrix)CADMatrix.MatXMat(this.Transform, CADMatrix.StdMat(DPoint.One, this.Point));
				if (!DRect.IsBadRect(bounds))
					bounds.TransRectCorners(this.Transform);
			}
			else
				this.bounds = DRect.BadRect;
		}
		/// <summary>
		/// A CADTolerance gets aList, or a new list when aList is null. Other types pass aList as
		/// given, even if it is null. After ParseText, aList receives the parser's list.
		/// </summary>
		protected virtual bool Parsing(CADConverter aConverter, ref ArrayList aList, Color aColor)
		{
			EntityParser a = new EntityParser(aConverter);
			if (this.GetType() == typeof(CADTolerance))
			{
				a.OutputList = new ArrayList();
				if (aList != null)
					a.OutputList = aList;
			}
			else
				a.OutputList = aList;
			a.DefaultColor = aColor;
			bool result = a.ParseText(this, this.blockRef);
			aList = a.OutputList;
			return result;
		}

		/// <summary>
		/// Shares the lineWeight field with LineWeight.
		/// </summary>
		internal override double Thickness
		{
			get
			{
				return this.lineWeight;
			}
			set
			{
				this.lineWeight=(float)value;
			}
		}
	}
}
