/*
 * Lays out multi-line text as an insert whose block holds the entities produced by parsing the
 * text. Loaded empties the block, fills it through TextParser, loads it and measures the visible
 * CADText extents. LayoutText then sets the block offset and the second point from the alignment.
 * Transform is built in the same order as CADInsert.UpdateTransform, with the rotation taken from
 * Point1 when one is set, and a failed parse leaves ExtentRect as BadRect.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Text;
using BSplines;
using CADImport.Professional;

namespace CADImport
{
	[Serializable]
	public class CADMText : CADInsert
	{
		/// <summary>
		/// LayoutText gives alignments 1, 4, 7 an X offset of 0, alignments 2, 5, 8 half the width
		/// and alignments 3, 6, 9 the full width. Alignments 1 to 3 get a Y offset of 0, 4 to 6
		/// minus half the height, and 7 to 9 minus the height.
		/// </summary>
		private byte align;

		internal DPoint SecondPoint;

		protected double TextHeight;

		private float lineSpacingFactor;

		private byte lineSpacingStyle;

		private DPoint point1;

		private float rectHeight;

		private float rectWidth;

		protected CADStyle TextStyle;

		private string text;

		internal CADText TextEntity;

		internal double SpareValue;

		internal bool PointsSwapped;

		public override void Dispose()
		{
			this.text = null;
			this.TextStyle = null;
			this.TextEntity = null;
			base.Dispose();
		}

		public byte Align
		{
			get
			{
				return this.align;
			}
			// Values 2 to 9 are kept, and 10 only while TextEntity is set. Anything else, 0 and 11
			// included, becomes 1, and LayoutText changes no offset for 10.
			set
			{
				bool flag = (int)value > 1 && (int)value < 10;
				if (flag)
				{
					this.align = value;
				}
				else
				{
					bool flag2 = (int)value == 10 && this.TextEntity != null;
					if (flag2)
					{
						this.align = 10;
					}
					else
					{
						this.align = 1;
					}
				}
			}
		}

		public double Height
		{
			get
			{
				return this.TextHeight;
			}
			set
			{
				this.TextHeight = value;
			}
		}

		public float LineSpacingFactor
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

		public byte LineSpacingStyle
		{
			get
			{
				return this.lineSpacingStyle;
			}
			set
			{
				this.lineSpacingStyle = value;
			}
		}

		/// <summary>
		/// Setting Point clears PointsSwapped, so the next LayoutText runs both of its passes
		/// again.
		/// </summary>
		public override DPoint Point
		{
			get
			{
				return this.VertexPoint;
			}
			set
			{
				this.VertexPoint = value;
				this.PointsSwapped = false;
			}
		}

		public DPoint Point1
		{
			get
			{
				return this.point1;
			}
			set
			{
				this.point1 = value;
			}
		}

		public float RectHeight
		{
			get
			{
				return this.rectHeight;
			}
			set
			{
				this.rectHeight = value;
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
				return this.TextStyle;
			}
			set
			{
				this.TextStyle = value;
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

		public override string EntName => string.Format("{0} {1}", base.EntName, this.text);

		public override EntityType EntType => EntityType.MText;

		public CADMText()
		{
			// HasSecond treats this value in X or Y as no second point being set.
			this.point1 = new DPoint(-9.382356058112E+13, -9.382356058112E+13, -9.382356058112E+13);
			this.BlockDefinition = new CADBlock();
			this.lineSpacingFactor = 1f;
			this.lineSpacingStyle = 1;
			this.PointsSwapped = false;
		}

		/// <summary>
		/// The current block is emptied before the base copy, which then makes this text share the
		/// source's block. SecondPoint, PointsSwapped, TextEntity and SpareValue are not copied.
		/// </summary>
		public override void AssignEntity(CADEntity source)
		{
			bool flag = this.BlockDefinition != null;
			if (flag)
			{
				this.BlockDefinition.EntityList.Clear();
			}
			base.AssignEntity(source);
			bool flag2 = source is CADMText;
			if (flag2)
			{
				CADMText cADMText = source as CADMText;
				this.align = cADMText.align;
				this.TextHeight = cADMText.TextHeight;
				this.point1 = cADMText.point1;
				this.lineSpacingFactor = cADMText.lineSpacingFactor;
				this.rectWidth = cADMText.rectWidth;
				this.rectHeight = cADMText.rectHeight;
				this.TextStyle = cADMText.Style;
				this.lineSpacingStyle = cADMText.lineSpacingStyle;
				this.text = cADMText.text;
				this.LineWeightValue = cADMText.LineWeightValue;
			}
		}

		internal bool HasSecond => this.Point1.X != -9.382356058112E+13 && this.Point1.Y != -9.382356058112E+13;

		/// <summary>
		/// Every grip moves the insertion point to points[0], matching the single grip from
		/// AddMarkers.
		/// </summary>
		internal override bool LoadFromPoints(DPoint[] points, CADConverter conv)
		{
			this.Point = points[0];
			conv.Loads(this);
			return true;
		}

		internal override void AddMarkers(CADCollection<Marker> markers)
		{
			bool flag = CADImage.hft();
			if (!flag)
			{
				bool flag2 = markers != null;
				if (flag2)
				{
					DPoint point = this.VertexPoint;
					markers.Add(new Marker(this, 10, 0, point));
				}
			}
		}

		/// <summary>
		/// Calls ChangeHandle instead of base.Loaded, so CADInsert.Loaded and its LoadBlockIfNeeded
		/// logic do not run for text.
		/// </summary>
		public override void Loaded(CADConverter AConverter)
		{
			base.ChangeHandle(AConverter);
			bool flag = this.TextStyle == null;
			if (flag)
			{
				this.TextStyle = AConverter.StyleByName(CADConst.StandardStyleName);
			}
			this.BlockDefinition.EntityList.Clear();
			this.BlockDefinition.isLoaded = false;
			ArrayList arrayList = null;
			bool flag2 = this.Parsing(AConverter, ref arrayList, CADConst.clByLayer);
			if (flag2)
			{
				this.BlockDefinition.isLoaded = false;
				AConverter.Loads(this.BlockDefinition);
				// CADInsert.LoadBlockIfNeeded requires a negative blockInsertIndex before it
				// reports a usable block.
				this.BlockDefinition.blockInsertIndex = -1;
				this.TextBounds = DRect.BadRect;
				// Only visible CADText entities count toward TextBounds, which starts as BadRect.
				for (int i = 0; i < this.BlockDefinition.Count; i++)
				{
					bool flag3 = this.BlockDefinition.Entities[i].Visibility && this.BlockDefinition.Entities[i].EntType == EntityType.Text;
					if (flag3)
					{
						this.TextBounds.Union((this.BlockDefinition.Entities[i] as CADText).ExtentBox);
					}
				}
				double width = this.TextBounds.Width;
				double height = this.TextBounds.Height;
				this.BlockDefinition.offset.Z = 0.0;
				this.LayoutText(width, height);
				// Clearing PendingConverter stops Box from reloading this text.
				this.PendingConverter = null;
				bool flag4 = this.layer == null;
				if (flag4)
				{
					this.layer = AConverter.LayerByName("0");
				}
				DPoint dPoint;
				DPoint dPoint2;
				bool hasSecond = this.HasSecond;
				if (hasSecond)
				{
					// When a second point exists and differs from the extrusion, the rotation
					// comes from Atan2 of that point after DoPreExtrusion, and the axis from the
					// CADExtrusion vectors. Otherwise RotationAngle and Extrusion are used as they
					// stand.
					bool flag5 = !object.Equals(this.point1, this.ExtrusionVector);
					if (flag5)
					{
						dPoint = CADExtrusion.Vector(this.ExtrusionVector, this.point1);
						dPoint2 = CADExtrusion.Vector(this.point1, dPoint);
						dPoint = this.point1;
						CADExtrusion.DoPreExtrusion(ref dPoint, dPoint2);
						this.RotationAngle = (float)CADConst.ccv(Math.Atan2(dPoint.Y, dPoint.X));
					}
					else
					{
						this.RotationAngle = this.Angle;
						dPoint2 = this.Extrusion;
					}
				}
				else
				{
					this.RotationAngle = this.Angle;
					dPoint2 = this.Extrusion;
				}
				this.ExtentRect = this.BlockDefinition.BoundingBox;
				// Unlike CADInsert.UpdateTransform, the translation uses Point directly along with
				// the axis chosen above.
				this.Transform = CADMatrix.MatXMat(CADMatrix.StdMat(DPoint.One, CADExtrusion.Reverse(this.BlockDefinition.Offset)), CADMatrix.StdMat(this.Scale, DPoint.Empty));
				this.Transform = CADMatrix.MatXMat(this.Transform, CADExtrusion.MatFromExtr(dPoint2, this.RotationAngle));
				this.Transform = CADMatrix.MatXMat(this.Transform, CADMatrix.StdMat(DPoint.One, this.Point));
				bool flag6 = !DRect.IsBadRect(this.ExtentRect);
				if (flag6)
				{
					this.ExtentRect.TransRectCorners(this.Transform);
				}
			}
			else
			{
				this.ExtentRect = DRect.BadRect;
			}
		}

		/// <summary>
		/// Only an object whose exact type is CADTolerance gets toleranceMode 1, plus a fresh
		/// output list when aList is null. The parser's list is handed back through aList either
		/// way.
		/// </summary>
		protected virtual bool Parsing(CADConverter aConverter, ref ArrayList aList, Color aColor)
		{
			TextParser parser = new TextParser(aConverter);
			bool flag = base.GetType() == typeof(CADTolerance);
			if (flag)
			{
				parser.toleranceMode = 1;
				parser.outputList = new ArrayList();
				bool flag2 = aList != null;
				if (flag2)
				{
					parser.outputList = aList;
				}
			}
			else
			{
				parser.outputList = aList;
			}
			parser.defaultColor = aColor;
			bool result = parser.ParseMText(this, this.BlockDefinition);
			aList = parser.outputList;
			return result;
		}

		/// <summary>
		/// Runs in two passes. With PointsSwapped false it places SecondPoint from VertexPoint,
		/// restores the offset, sets PointsSwapped and calls itself once; the second pass places
		/// VertexPoint from SecondPoint with the sign flipped. For align 3 with width 10,
		/// SecondPoint.X becomes VertexPoint.X - 10, then VertexPoint.X returns to SecondPoint.X +
		/// 10 and offset.X is 10. PointsSwapped stays true, so a later call runs only the second
		/// pass.
		/// </summary>
		internal void LayoutText(double width, double height)
		{
			DPoint savedOffset = this.BlockDefinition.offset;
			DPoint target;
			DPoint anchor;
			if (this.PointsSwapped)
			{
				target = this.VertexPoint;
				anchor = this.SecondPoint;
			}
			else
			{
				target = this.SecondPoint;
				anchor = this.VertexPoint;
			}
			// Point placement uses the larger of rectWidth and the measured width, while the block
			// offset uses the measured width alone.
			double num = (this.rectWidth > width) ? this.rectWidth : width;
			bool flag = this.PointsSwapped;
			if (flag)
			{
				num = -num;
			}
			switch (this.align)
			{
			case 1:
			case 4:
			case 7:
				this.BlockDefinition.offset.X = 0.0;
				target.X = anchor.X;
				break;
			case 2:
			case 5:
			case 8:
				this.BlockDefinition.offset.X = width / 2.0;
				target.X = anchor.X - num / 2.0;
				break;
			case 3:
			case 6:
			case 9:
				this.BlockDefinition.offset.X = width;
				target.X = anchor.X - num;
				break;
			}
			num = ((this.rectHeight > height) ? this.rectHeight : height);
			bool flag2 = this.PointsSwapped;
			if (flag2)
			{
				num = -num;
			}
			switch (this.align)
			{
			case 1:
			case 2:
			case 3:
				this.BlockDefinition.offset.Y = 0.0;
				target.Y = anchor.Y;
				break;
			case 4:
			case 5:
			case 6:
				this.BlockDefinition.offset.Y = -height / 2.0;
				target.Y = anchor.Y + num / 2.0;
				break;
			case 7:
			case 8:
			case 9:
				this.BlockDefinition.offset.Y = -height;
				target.Y = anchor.Y + num;
				break;
			}
			bool flag3 = this.PointsSwapped;
			if (flag3)
			{
				this.VertexPoint = target;
			}
			else
			{
				this.BlockDefinition.offset = savedOffset;
				this.SecondPoint = target;
				this.PointsSwapped = true;
				this.LayoutText(width, height);
			}
		}

		/// <summary>
		/// Thickness reads and writes the line weight field, narrowed to float on set.
		/// </summary>
		internal override double Thickness
		{
			get
			{
				return this.LineWeightValue;
			}
			set
			{
				this.LineWeightValue = (float)value;
			}
		}
	}
}
