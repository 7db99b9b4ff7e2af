/*
 * Builds the drawing geometry of a linear dimension entity. When the converter has finished
 * reading, Loaded calls PredoDimension, which first places the dimension line (AngleCalculation)
 * and makes sure the arrow and extension-end blocks exist. It then fills this insert's block
 * definition with extension lines, dimension-line halves, the measurement text, def-point markers
 * and arrow inserts. Style values are read through Properties_Rd: it returns the shared style
 * unless the flags bitmask marks that value as overridden, in which case a private per-entity copy
 * is used, and setters write into that copy. The helpers share the arrowPoints array (padded
 * text-box corners), which SetTextRotation fills and CalcTextRect and CalcTextPlace read, so it
 * must be filled before those run.
 */
using System;
using System.Drawing;
using System.Drawing.Design;

using CADImport;
using CADImport.FaceModule;

namespace CADImport
{
	// DIMENSION Entity ************************************
	[Serializable]
	public class CADDimension : CADInsert
	{
		/// <summary>
		/// Values match the low bits of the type byte; AngleCalculation treats (type &amp; 31) == 0
		/// as Rotated and anything else as Aligned.
		/// </summary>
		public enum DimensionType{
			Rotated = 0,
			Aligned = 1
		}
		/// <summary>
		/// Plain pair of points; OffsetTextFromLines uses it as the reference line when it decides
		/// which side the text moves to.
		/// </summary>
		protected struct Line 
		{
			public DPoint Point1;
			public DPoint Point2;
		}

		/// <summary>
		/// Point on the dimension line; AngleCalculation recomputes it from lnDef2, lnHeight and
		/// angle.
		/// </summary>
		private DPoint defPoint;
		private DPoint ArcDef;
		private CADEntity assocEntity;
		/// <summary>
		/// Shared style looked up by name in Loaded; values are read from it only while their flag
		/// bit is clear.
		/// </summary>
		private CADDimensionStyle dimstyle;
		/// <summary>
		/// Private per-entity style that holds overridden values; this entity creates it, copies it
		/// in AssignEntity and disposes it.
		/// </summary>
		private CADDimensionStyle DimensionStyle;
		/// <summary>
		/// Measurement direction in degrees for rotated dimensions: 0 measures along X and 90 along
		/// Y.
		/// </summary>
		internal double angle;
		/// <summary>
		/// Unscaled length shown as text; AngularText multiplies it by DIMLFAC before formatting.
		/// </summary>
		internal double measuredLength;
		/// <summary>
		/// Signed distance from lnDef2 to the dimension line; -1.0 means it is still to be derived
		/// from defPoint.
		/// </summary>
		private double lnHeight;
		/// <summary>
		/// Bits 0-4 choose rotated (0) or aligned, bit 32 is set once geometry is built, and bit
		/// 128 keeps middlPoint as a fixed text position.
		/// </summary>
		private byte type;
		private DPoint lnDef1;
		private DPoint lnDef2;
		private double leaderLength;
		private DPoint middlPoint;
		private DPoint RadDef;
		/// <summary>
		/// Text rotation in degrees, exposed as TextRotation and passed to CADMath.Radian where it
		/// is compared with radian angles.
		/// </summary>
		private double rotationPoint;
		private string text;
		/// <summary>
		/// Four text-box corners in the order top-left, top-right, bottom-right, bottom-left,
		/// padded by TextOffset for SHX text.
		/// </summary>
		private DPoint[] arrowPoints;
		/// <summary>
		/// Bitmask of DimName values overridden on this entity; a set bit routes reads of that
		/// value to DimensionStyle.
		/// </summary>
		private DimName flags;

		/// <summary>
		/// Only the private style is disposed; the shared dimstyle comes from the converter's
		/// lookup and is just released.
		/// </summary>
		public override void Dispose()
		{
			assocEntity = null;
			dimstyle = null;
			CADConst.DisposeObject(DimensionStyle);
			DimensionStyle = null;
			arrowPoints = null;
			base.Dispose();
		}
		/// <summary>
		/// Getter reads through Properties_Rd; the setter sets the flag first, so later reads go to
		/// the private copy it writes. Properties may create a blank copy here, which is enough
		/// because only flagged values are ever read from it.
		/// </summary>
		public double ExtLineExt
		{
			get{return (Properties_Rd(DimName.DIMEXE)).ExtLineExt;}
			set
			{
				Properties_Wr(DimName.DIMEXE, true);
				Properties.ExtLineExt = value;
			}
		}

		public double ExtLineOffset
		{
			get{return (Properties_Rd(DimName.DIMEXO)).ExtLineOffset;}
			set
			{
				Properties_Wr(DimName.DIMEXO, true);
				Properties.ExtLineOffset = value;
			}
		}

		public System.Drawing.Color DIMCLRD{
			get{return (Properties_Rd(DimName.DIMCLRD)).DIMCLRD;}
			set
			{
				Properties_Wr(DimName.DIMCLRD, true);
				Properties.DIMCLRD = value;
			}
		}
		public System.Drawing.Color DIMCLRE{
			get{return (Properties_Rd(DimName.DIMCLRE)).DIMCLRE;}
			set
			{
				Properties_Wr(DimName.DIMCLRE, true);
				Properties.DIMCLRE = value;
			}
		}

		/// <summary>
		/// Color applied to the measurement text in AngularText.
		/// </summary>
		public System.Drawing.Color DIMCLRT{
			get{return (Properties_Rd(DimName.DIMCLRT)).DIMCLRT;}
			set
			{
				Properties_Wr(DimName.DIMCLRT, true);
				Properties.DIMCLRT = value;
			}
		}
		/// <summary>
		/// Number of decimals used by AngularText when it builds the numeric format string.
		/// </summary>
		public int DIMDEC{
			get{return (Properties_Rd(DimName.DIMDEC)).DIMDEC;}
			set
			{
				Properties_Wr(DimName.DIMDEC, true);
				Properties.DIMDEC = value;
			}
		}
		/// <summary>
		/// Scale factor multiplied into measuredLength before formatting; MeasurementsScale reads
		/// and writes the same flag.
		/// </summary>
		public double DIMLFAC{
			get{return (Properties_Rd(DimName.DIMLFAC)).DIMLFAC;}
			set
			{
				Properties_Wr(DimName.DIMLFAC, true);
				Properties.DIMLFAC = value;
			}
		}
		public double DIMLWD{
			get{return (Properties_Rd(DimName.DIMLWD)).DIMLWD;}
			set
			{
				Properties_Wr(DimName.DIMLWD, true);
				Properties.DIMLWD = value;
			}
		}
		public double DIMLWE{
			get{return (Properties_Rd(DimName.DIMLWE)).DIMLWE;}
			set
			{
				Properties_Wr(DimName.DIMLWE, true);
				Properties.DIMLWE = value;
			}
		}
		/// <summary>
		/// Shares the DIMTIX flag and value with ForceText.
		/// </summary>
		public int DIMTIX{
			get{return (Properties_Rd(DimName.DIMTIX)).DIMTIX;}
			set
			{
				Properties_Wr(DimName.DIMTIX, true);
				Properties.DIMTIX = value;
			}
		}
		/// <summary>
		/// When false, AngularDim sets rotationPoint to angle so the text follows the dimension
		/// direction.
		/// </summary>
		public bool DIMTIH{
			get{return (Properties_Rd(DimName.DIMTIH)).DIMTIH;}
			set
			{
				Properties_Wr(DimName.DIMTIH, true);
				Properties.DIMTIH = value;
			}
		}
		public bool DIMTOH{
			get{return (Properties_Rd(DimName.DIMTOH)).DIMTOH;}
			set
			{
				Properties_Wr(DimName.DIMTOH, true);
				Properties.DIMTOH = value;
			}
		}
		/// <summary>
		/// Suppresses dimension-line half 2; DIMSD2 does the same for half 3 via
		/// SetDimLinesProperties.
		/// </summary>
		public bool DIMSD1{
			get{return (Properties_Rd(DimName.DIMSD1)).DIMSD1;}
			set
			{
				Properties_Wr(DimName.DIMSD1, true);
				Properties.DIMSD1 = value;
			}
		}
		public bool DIMSD2{
			get{return (Properties_Rd(DimName.DIMSD2)).DIMSD2;}
			set
			{
				Properties_Wr(DimName.DIMSD2, true);
				Properties.DIMSD2 = value;
			}
		}
		public bool DIMSE1{
			get{return (Properties_Rd(DimName.DIMSE1)).DIMSE1;}
			set
			{
				Properties_Wr(DimName.DIMSE1, true);
				Properties.DIMSE1 = value;
			}
		}
		public bool DIMSE2{
			get{return (Properties_Rd(DimName.DIMSE2)).DIMSE2;}
			set
			{
				Properties_Wr(DimName.DIMSE2, true);
				Properties.DIMSE2 = value;
			}
		}
		public DPoint ArcDefPoint{
			get{return ArcDef;}
			set
			{
				ArcDef = value;
			}
		}

		public DPoint RadDefPoint{
			get{return RadDef;}
			set
			{
				RadDef = value;
			}
		}

		public byte ArrowType1{
			get{return (Properties_Rd(DimName.DIMBLK1)).ArrowType1;}
			set
			{
				Properties_Wr(DimName.DIMBLK1, true);
				Properties.ArrowType1 = value;
			}
		}

		public byte ArrowType2{
			get{return (Properties_Rd(DimName.DIMBLK2)).ArrowType2;}
			set
			{
				Properties_Wr(DimName.DIMBLK2, true);
				Properties.ArrowType2 = value;
			}
		}
		/// <summary>
		/// Height given to the measurement text in AngularText.
		/// </summary>
		public double TextHeight
		{
			get{return (Properties_Rd(DimName.DIMTXT)).TextHeight;}
			set
			{
				Properties_Wr(DimName.DIMTXT, true);
				Properties.TextHeight = value;
			}
		}

		/// <summary>
		/// Gap used to pad the SHX text box and to space text away from arrows and leader lines.
		/// </summary>
		public double TextOffset
		{
			get{return (Properties_Rd(DimName.DIMGAP)).TextOffset;}
			set
			{
				Properties_Wr(DimName.DIMGAP, true);
				Properties.TextOffset = value;
			}
		}

		public double TextRotation
		{
			get{return rotationPoint;}
			set
			{
				rotationPoint = value;
			}
		}

		/// <summary>
		/// Maps the DIMTIH/DIMTOH pair to 0, 1 or 2; DIMTIH wins when both are set.
		/// </summary>
		public int TextAlign
		{
			get
			{
				if ((Properties_Rd(DimName.DIMTIH)).DIMTIH)
					return 0;
				else if ((Properties_Rd(DimName.DIMTOH)).DIMTOH)
					return 2;
				return 1;
			}
			// Value 0 sets both flags, 2 sets only DIMTOH, and any other value clears both, so 0,
			// 1 and 2 each read back unchanged.
			set
			{
				bool LeftOrRight = false;
				bool BetweenOrRight = false;
				if (value != 2)
				{
					LeftOrRight = value == 0;
					BetweenOrRight = value == 0;
				}
				else BetweenOrRight = true;
				Properties_Wr(DimName.DIMTIH, true);
				Properties.DIMTIH = LeftOrRight;
				Properties_Wr(DimName.DIMTOH, true);
				Properties.DIMTOH = BetweenOrRight;
			}
		}

		/// <summary>
		/// An empty value or "&lt;&gt;" makes InsertDefTextOverride show the formatted measurement
		/// instead of this text.
		/// </summary>
		public string TextOverride
		{
			get{return text;}
			set
			{
				text = value;
			}
		}
		/// <summary>
		/// Center and JIS make OffsetTextFromLines return at once; Above and OutSide choose the
		/// corner AngularDim uses to shift the text by half its height.
		/// </summary>
		public DimTextPosVert TextPosVert
		{
			get{return (Properties_Rd(DimName.DIMTAD)).TextPosVert;}
			set
			{
				Properties_Wr(DimName.DIMTAD, true);
				Properties.TextPosVert = value;
			}
		}

		/// <summary>
		/// Alias of DIMDEC that uses the same flag and value.
		/// </summary>
		public int Precision
		{
			get{return (Properties_Rd(DimName.DIMDEC)).DIMDEC;}
			set
			{
				Properties_Wr(DimName.DIMDEC, true);
				Properties.DIMDEC = value;
			}
		}
		public double MeasurementsScale
		{
			get{return (Properties_Rd(DimName.DIMLFAC)).DIMLFAC;}
			set
			{
				Properties_Wr(DimName.DIMLFAC, true);
				Properties.DIMLFAC = value;
			}
		}
		/// <summary>
		/// Applied to the text by ApplyStyle in AngularText.
		/// </summary>
		public CADStyle TextStyle
		{
			get{return (Properties_Rd(DimName.DIMTXSTY)).TextStyle;}
			set
			{
				Properties_Wr(DimName.DIMTXSTY, true);
				Properties.TextStyle = value;
			}
		}

		internal CADEntity AssociatedEntity
		{
			get{return assocEntity;}
			set
			{
				assocEntity = value;
			}
		}
		/// <summary>
		/// Returns the origin because the block's entities are built directly in drawing
		/// coordinates, and PredoDimension also resets Point to the origin.
		/// </summary>
		protected override DPoint GetBlockOffset()
		{
			return DPoint.Empty;
		}

		/// <summary>
		/// The private copy is used when there is no shared style or the value's flag is set; if
		/// created here, it starts as a copy of dimstyle. Example: after ExtLineExt is set (DIMEXE
		/// flagged), ExtLineExt reads the copy while ExtLineOffset still reads dimstyle.
		/// </summary>
		private CADDimensionStyle Properties_Rd(DimName name)
		{
			if((dimstyle == null) || ((flags & name) != 0))
			{
				if(DimensionStyle == null)
				{
					DimensionStyle = new CADDimensionStyle();
					DimensionStyle.AssignEntity(dimstyle);
				}
				return DimensionStyle;
			}
			else
				return dimstyle;
		}

		/// <summary>
		/// With state true the name's bits are ORed into flags, otherwise they are masked out.
		/// </summary>
		private void Properties_Wr(DimName name, bool state)
		{
			if(state == true)
				flags |= name;
			else
				flags &= ~name;
		}

		/// <summary>
		/// lnHeight -1.0 tells AngleCalculation to derive the height from defPoint; type 1 is
		/// aligned.
		/// </summary>
		public CADDimension()
		{
			dimstyle = null;
			text = String.Empty;
			type = 1;
			angle = 0.0;
			lnHeight = (-1.0);
		}

		/// <summary>
		/// rotatedToAxisX gives angle 90, so a rotated dimension measures the Y difference and puts
		/// the line beside lnDef2 in X.
		/// </summary>
		public CADDimension(CADDimension.DimensionType dType, 
			DPoint LnDefPoint1, DPoint LnDefPoint2, double ExtLine2height, bool rotatedToAxisX)
		{
			dimstyle = null;
			text = String.Empty;
			type = (byte)dType;
			angle = rotatedToAxisX ? 90 : 0;
			lnHeight = ExtLine2height;
			lnDef1 = LnDefPoint1;
			lnDef2 = LnDefPoint2;
		}

		// recalculates the position of the dimension line
		private void AngleCalculation()
		{
			// When lnHeight is still -1.0, it becomes the distance from defPoint to lnDef2, signed
			// by their Y order. If the Y values are equal, the X order gives the sign and angle
			// becomes 90. Example: defPoint (5,3), lnDef2 (5,0) gives 3 with sign +1, so lnHeight
			// is 3.
			int sign;
			if (lnHeight == -1.0)
			{
				lnHeight = LengthBetween2Points(defPoint, lnDef2);
				sign =	Math.Sign(defPoint.Y - lnDef2.Y);
				if (sign == 0)
				{
					sign =	Math.Sign(lnDef2.X - defPoint.X);
					angle = 90;
				}
				lnHeight *= sign;
			}
			double a;
			// Rotated: at angle 0 the line sits lnHeight above lnDef2 and measures the X
			// difference; at 90 it sits lnHeight left of lnDef2 and measures the Y difference. Any
			// other angle returns with measuredLength unchanged. Example: lnDef1 (0,0), lnDef2
			// (4,0), lnHeight 3 gives defPoint (4,3) and length 4.
			if ((type & 31) == 0) //rotated (0)
			{
				a = 0;
				if (angle == 0)
				{
					defPoint = new DPoint(lnDef2);
					a =  lnDef2.X - lnDef1.X;
					defPoint.Y += lnHeight;
				}
				else if (angle == 90) 
				{
					defPoint = new DPoint(lnDef2);
					a = lnDef2.Y - lnDef1.Y;
					defPoint.X -= lnHeight;
				}
				else
					return;
			}
			else{ //aligned (1)
				// Aligned: defPoint is lnDef2 moved by lnHeight at right angles to lnDef1→lnDef2.
				// Example: (0,0) to (3,4), lnHeight 5: Y grows by 3, kof is 0.75, angle is
				// atan(4/3) ≈ 53.13, a2 is -4, so defPoint is (-1,7) and measuredLength is 5.
				defPoint =new DPoint(lnDef2); 
				double xdif = lnDef2.X - lnDef1.X;
				double ydif = lnDef2.Y - lnDef1.Y;
				double distance = Math.Sqrt(xdif*xdif + ydif*ydif);
				// Coincident def points return with defPoint equal to lnDef2 and measuredLength
				// unchanged.
				if (distance == 0) return;
				defPoint.Y += lnHeight*Math.Abs(xdif) / distance;
				double kof = 0.0;
				// A horizontal pair (ydif 0) keeps kof 0 and the earlier angle, so a2 is zero and
				// only Y moves.
				if (xdif == 0) 
					angle = 90.0;
				else if (ydif != 0)
				{
					kof = xdif / ydif;
					angle = Math.Atan(1/kof)*(180 / Math.PI);
				}
				if(angle < 0) angle +=  360;

				double a2 = (lnHeight * Math.Abs(ydif)) / distance;
				if (kof >= 0)  
					a2 *=  -1;
				defPoint.X += a2;
				measuredLength = distance;
				return;
			}
			// Only the rotated branches reach here; the aligned branch has already set the length
			// and returned.
			measuredLength = Math.Abs(a);
		}

		/// <summary>
		/// Lazily creates a blank private style for setters; Properties_Rd is what copies the
		/// shared style when it creates one.
		/// </summary>
		protected CADDimensionStyle Properties
		{
			get{
				if(DimensionStyle == null)
					DimensionStyle = new CADDimensionStyle();
				return DimensionStyle;
			}
		}

		/// <summary>
		/// Copies the override flags and a fresh copy of the other entity's private style. The
		/// shared style is shared by reference, and the points and type byte are copied over.
		/// </summary>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			
			if (source is CADDimension) 
			{
				CADDimension obj = source as CADDimension;
				this.flags = obj.flags;
				if (obj.DimensionStyle != null)
				{
					this.DimensionStyle = new CADDimensionStyle();
					this.DimensionStyle.AssignEntity(obj.DimensionStyle);
				}
				this.defPoint = obj.defPoint;
				this.dimstyle = obj.dimstyle;
				this.type = obj.type;
				this.lnDef1 = obj.lnDef1;
				this.lnDef2 = obj.lnDef2;
				this.middlPoint = obj.middlPoint;
			}
		}
		public int ForceText
		{
			get{return (Properties_Rd(DimName.DIMTIX)).DIMTIX;}
			set
			{
				Properties_Wr(DimName.DIMTIX, true);
				Properties.DIMTIX = value;
			}
		}
		/// <summary>
		/// Scale of the arrow inserts, and the unit for the spacing thresholds in CalcTextPlace and
		/// RotatedDim.
		/// </summary>
		public double ArrowSize
		{
			get{return (Properties_Rd(DimName.DIMASZ)).ArrowSize;}
			set
			{
				Properties_Wr(DimName.DIMASZ, true);
				Properties.ArrowSize = value;
			}
		}

		public override EntityType EntType
		{
			get { return EntityType.Dimension; }
		}

		public DPoint DefPoint
		{
			get{return defPoint;}
			set{defPoint = value;}
		}

		/// <summary>
		/// Exposes the raw type byte, including bits 32 and 128, not just the DimensionType value.
		/// </summary>
		public byte Flags
		{
			get{return type;}
			set{type = value;}
		}

		internal double LeaderLength
		{
			get{return leaderLength;}
			set{leaderLength = value;}
		}

		public DPoint LinDefPoint1
		{
			get{return lnDef1;}
			set{lnDef1 = value;}
		}

		public DPoint LinDefPoint2
		{
			get{return lnDef2;}
			set{lnDef2 = value;}
		}

		/// <summary>
		/// Text centre; with type bit 128 it is used as given, otherwise AngularDim overwrites it
		/// with the text position.
		/// </summary>
		public DPoint MiddlePoint
		{
			get{return middlPoint;}
			set{middlPoint = value;}
		}

		/// <summary>
		/// Without a shared style each read returns a new blank style, so changes made to that
		/// result are not kept.
		/// </summary>
		public CADDimensionStyle Style
		{
			get
			{
				if(dimstyle == null)
					return new CADDimensionStyle();
				return dimstyle;
			}
			set
			{
				dimstyle = value;
			}
		}

		/// <summary>
		/// True for a dimension with no block yet, or whose block name contains the prefix
		/// PredoDimension uses for the blocks it names; other blocks keep their existing geometry.
		/// </summary>
		private bool IsInternalDimension
		{
			get
			{
				if (BlockDefinition == null) return true;
				return BlockDefinition.Name.IndexOf(CADConst.clDimensionBlockNamePrefix) != -1; 
			}
		}

		/// <summary>
		/// The default named style is looked up only if none is assigned, and geometry is built
		/// only once reading is complete; PredoDimension runs before base.Loaded is called.
		/// </summary>
		public override void Loaded(CADConverter AConverter)
		{
			Converter = AConverter;
			if (dimstyle == null)
				dimstyle = Converter.DimensionStyleByName(CADConst.clDimensionDefStyleName); 
			if (AConverter.readCompleted && IsInternalDimension)
				PredoDimension(AConverter);
			base.Loaded(AConverter);
		}

		// angle of the dimension line in radians
		private double GetAngle(DPoint d1, DPoint d2)
		{
			// Direction from d1 to d2 in radians within [0, 2π): a first-quadrant angle in degrees
			// is mirrored by a quadrant code built from the signs of dx and dy. Example: d2 - d1 =
			// (-1,-1) gives code 3, so 180 + 45 = 225 degrees; a vertical pair gives 90 or 270.
			double d, l, i;
			System.Drawing.Point pi; 
			pi = new System.Drawing.Point(); 

			d = d2.X - d1.X;
			l = d2.Y - d1.Y;
			pi.X = Convert.ToInt32(d < 0);
			pi.Y = Convert.ToInt32(l < 0);

			d = Math.Abs(d);
			l = Math.Abs(l);

			if (d < 0.000001) i = 90 + 180 * pi.Y;
				else
			{
				i = 57.29577951308232 * Math.Atan(l / d);
				switch ((pi.X << 1) + pi.Y)
				{
					case 1: 
						i = 360 - i;
						break;
					case 2: 
						i = 180 - i;
						break;
					case 3: 
						i = 180 + i;
						break;
				}
			}
			i = i * 0.017453292519943295;
			return i;
		}
		// half of the text's height
		private double GetTextHeight(CADText t)
		{
			return (t.TextBox.top - t.TextBox.bottom) * 0.5;
		}
		// half of the text's width
		private double   GetTextWidth(CADText t)
		{
			return (t.TextBox.right - t.TextBox.left) * 0.5;
		}
		// distance between two points
		private double LengthBetween2Points(DPoint p1, DPoint p2)
		{
			return Math.Sqrt(CADMath.Sqr(p2.X - p1.X) + CADMath.Sqr(p2.Y - p1.Y));
		}
		// check that the lines are not parallel
		private bool CheckAngle(DPoint Pt1, DPoint Pt2, DPoint Pt3, DPoint Pt4)
		{
			// Cross product of the two direction vectors; a magnitude under 1e-6 counts as
			// parallel.
			double b = (Pt1.X - Pt2.X) * (Pt3.Y - Pt4.Y) - (Pt1.Y - Pt2.Y) * (Pt3.X - Pt4.X);
			return Math.Abs(b) >= 0.000001;
		}
		// projection of Pt1 onto the line y = d1 * x + d2
		private DPoint CalcPnt(double d1, double d2, DPoint Pt1)
		{
			DPoint p;
			p = new DPoint();
			// Foot of the perpendicular from Pt onto y = d1·x + d2, from x = (Pt.X + d1·(Pt.Y -
			// d2)) / (1 + d1²). Example: d1 1, d2 0, Pt (2,0) gives (1,1).
			p.X = (-d2 * d1 + Pt1.Y * d1 + Pt1.X) / (1 + d1 * d1);
			p.Y = d1 * p.X + d2;
			p.Z = 0.0;
			return p;
		}
		// cross calk
		private bool CalcSimpleCrossPt(DPoint p1, DPoint p2, DPoint Pt, ref DPoint res)
		{
			double d1, d2;
			double d = p2.X - p1.X;
			// A vertical p1-p2 has no slope, so it returns false and leaves res as it was.
			bool b = Math.Abs(d) > 0.000001;
			if (b)
			{
				d1 = (p2.Y - p1.Y) / d;
				d2 = p1.Y - d1 * p1.X;
				// calk point
				res = CalcPnt(d1, d2, Pt);
			}
			return b;
		}
		// projection of Pt onto the line p1-p2
		private DPoint CalcSimpleRoundPt(DPoint p1, DPoint p2, DPoint Pt)
		{
			DPoint p;
			double d1, d2;
			double d = p2.X - p1.X;
			if (Math.Abs(d) > 0.000001)
			{
				d1 = (p2.Y - p1.Y) / d;
				d2 = p1.Y - d1 * p1.X;
				// calk point
				p = CalcPnt(d1, d2, Pt);
			} else
			{
				// Vertical line: the projection keeps Pt's Y and takes the line's X.
				p = new DPoint();
				p.X = p1.X;
				p.Y = Pt.Y;
				p.Z = 0.0;
			}
			return p;
		}
		// calk the angle from -p2
		private double CalcAngle(DPoint p1, DPoint p2)
		{
			double d;

			// Returns the direction from p1 to p2 in [0, 2π), built from asin of |dy| over the
			// distance and then corrected by quadrant; coincident points give 0. Example: p1
			// (0,0), p2 (0,-1) gives 2π - π/2, that is 270 degrees.
			double  d1 = p1.Y - p2.Y;
			d = p1.X - p2.X;
			double d2 = LengthBetween2Points(p1, p2);
			if (d2 > 0.000001)
			{
				double d3 = Math.Asin(Math.Abs(d1) / d2);
				if (d <= 0.0 && d1 > 0.0) 
					d3 = 2 * Math.PI - d3;
				else if (d > 0.0 && d1 < 0.0) 
					d3 = Math.PI - d3;
				else if (d > 0.0) 
					d3 = Math.PI + d3;
				return d3;
			} else return 0.0;
		}
	    //chek crossline
		private bool CalcIntersectionPoint(DPoint p1, DPoint p2, DPoint p3, DPoint p4, ref DPoint pt)
		{
			// Segment intersection: both parameters must lie in [0,1], widened by 1e-6, and pt is
			// written only when the segments cross; parallel segments return false.
			bool res = false;
			double d3 = p2.X - p1.X;
			double d4 = p2.Y - p1.Y;
			double d5 = p4.X - p3.X;
			double d6 = p4.Y - p3.Y;
			double d7 = (-0.000001); // left bound
			double d8 = 1.000001;	// right bound
			// calk
			double d9 = d3 * d6 - d5 * d4;
			// check intersection existance
			if (Math.Abs(d9) > 0.000001)
			{
				// d is the parameter along p1-p2 and b3 the parameter along p3-p4, both solved by
				// Cramer's rule with d9 as the determinant.
				double d11 = p1.X - p3.X;
				double d12 = p1.Y - p3.Y;
				// calk roots
				// first
				double d = (d12 * d5 - d11 * d6) / d9;
				// simple
				double b3 = (d12 * d3 - d11 * d4) / d9;
				// check roots
				if (d >= d7 && d <= d8 && b3 >= d7 && b3 <= d8)
				{
					// intersection exist
					pt = new DPoint(p1.X + d * d3, p1.Y + d * d4, 0.0);
					res = true;
				}
			}
			return res;
		}
		// buildind text box
		private void CalcTextRect(CADText Text, DPoint Pt1, DPoint Pt2, ref int ACounter, ref int intersections, ref DPoint[] Points)
		{
			// The first pass tests the segment Pt1-Pt2 against the TextBox edges 0-1, 1-2 and 2-3
			// and stops after two hits. No hit returns with ACounter 0 and intersections
			// untouched.
			ACounter = 0;
			DPoint[] p;
			p = new DPoint[4];
			p[0] = Text.TextBox.TopLeft;
			p[2] = Text.TextBox.BottomRight;
			p[1] = p[0];
			p[1].X = p[2].X;
			p[3] = p[2];
			p[3].X = p[0].X;
			for (int i = 0; i < 3; i++)
			{
				if (CalcIntersectionPoint(Pt1, Pt2, p[i], p[i + 1], ref Points[ACounter]))
				{
					ACounter++;
				}
				if (ACounter > 1) break;
			}
			// check intersection
			if (ACounter == 0) return;
			ACounter = 0;
			intersections = 0;
			// The second pass repeats the test against the padded arrowPoints box, overwriting
			// Points. Each crossed edge adds a decimal digit: top 1, right 10, bottom 100, and the
			// closing left edge 1000. A line crossing the right and left sides therefore gives
			// 1010, the value CalcTextPlace checks.
			for (int i = 0; i < 3; i++)
			{
				if (CalcIntersectionPoint(Pt1, Pt2, arrowPoints[i], arrowPoints[i + 1], ref Points[ACounter]))
				{
					int i1 = i;
					switch(i1)
					{
						case 0:
							intersections = intersections + 1;
							break;
						case 1:
							intersections = intersections + 10;
							break;
						case 2:
							intersections = intersections + 100;
							break;
					}
					ACounter++;
				}
				if (ACounter > 1) break;
			}
			// area cross
			if (ACounter < 2) 
				if (CalcIntersectionPoint(Pt1, Pt2, arrowPoints[0], arrowPoints[3], ref Points[ACounter]))
				{
					ACounter++;
					intersections += 1000;
				}
		}
		// exist for dimension's text
		private void InsertDefTextOverride(CADText text, string defText)
		{
			// An override other than empty and "<>" replaces the measurement; "<>" falls back to
			// the default text.
			if ((this.text != string.Empty) && (this.text != "<>")) 
				text.Text = this.text;
			else
				text.Text = defText;
		}
		// bounding rectangle of the lines
		private void GetMaxCross(CADLine[] ALines, 
			ref double left, ref double top, ref double bottom, ref double right)
		{
			// Bounds of the start points of all four lines, written into left, top, bottom and
			// right; the arrays must hold four lines.
			left = ALines[0].Point.X;
			right = left;
			bottom = ALines[0].Point.Y;
			top = bottom;
			for (int i = 0; i < 4; i++)
			{
				if (right < ALines[i].Point.X) right = ALines[i].Point.X;
				else
					if (left > ALines[i].Point.X) left = ALines[i].Point.X;
				if (top < ALines[i].Point.Y) top = ALines[i].Point.Y;
				else
					if (bottom > ALines[i].Point.Y) bottom = ALines[i].Point.Y;
			}
		}
		// is point in rectangle
		private bool PtInBox(DPoint Pt, double left, double top, double bottom, double right)
		{
			// Edges count as inside; the non-short-circuit & evaluates all four tests.
			return Pt.X >= left & Pt.Y >= bottom & Pt.X <= right & Pt.Y <= top;
		}
		// draw vertical or oblique dimension
		private void RotatedDim(bool TextOutside, CADLine[] dimLines, CADConverter AConverter, ref double angle, CADText text, CADDimensionStyle Style)
		{
			double px,py, pz, pw, l;
			CADLine Line, Line2;
			int i;
			DPoint p1, p2, dp;
			// Without bit 128 the reference point is defPoint; with it, the fixed text point
			// middlPoint.
			if ((type & 128) != 128)
			{
				dp = defPoint;
			}
			else
			{
				dp = middlPoint;
			}
			pz = LengthBetween2Points(dp	, dimLines[2].Point);
			pw = LengthBetween2Points(dp, dimLines[3].Point);

			// p1 becomes the dimension-line end farther from the reference point and p2 the nearer
			// one; the leader Line starts at p2.
			if (pz > pw)
			{
				p1 = dimLines[2].Point;
				p2 = dimLines[3].Point;
			}
			else
			{
				p1 = dimLines[3].Point;
				p2 = dimLines[2].Point;
			}

			Line = new CADLine();
			AConverter.OnCreate(Line);
			Line.Color = DIMCLRD;
			Line.Point = p2;
			Line.Point1 = DPoint.Empty;

			// angle is the acute angle of p1-p2 in radians (0 to π/2); a near-vertical pair uses
			// asin so dx never divides.
			px = p1.X - p2.X ;
			py = p1.Y - p2.Y;

			if(Math.Abs(px) < 0.000001)
			{
				l = LengthBetween2Points(p1, p2);
				if (l > 0.000001)
					angle = Math.Asin(Math.Abs(py / l));
				else
					angle  =  0.0;
			}
			else angle = Math.Atan(Math.Abs(py / px ));

			pz = Math.Sin(angle);
			pw = Math.Cos(angle);
			// i is +1 when p2 lies right of p1, so the leader grows away from p1.
			if(p2.X > p1.X) i =  1;
			else  i= -1; 
			
			// For types other than 129 the leader is ArrowSize long when the text is outside the
			// arrows and twice that otherwise.
			if (type != 129)
			{
				if (TextOutside)
				{
					Line.EndPoint.X = Line.StartPoint.X + i*pw*ArrowSize;
					if(p2.Y > p1.Y) Line.EndPoint.Y = Line.StartPoint.Y + pz*ArrowSize;
					else Line.EndPoint.Y = Line.StartPoint.Y - pz*ArrowSize;
				}
				else
				{
					Line.EndPoint.X = Line.StartPoint.X + i*pw*(ArrowSize * 2);
					if(p2.Y > p1.Y) Line.EndPoint.Y = Line.StartPoint.Y + pz*(ArrowSize * 2);
					else Line.EndPoint.Y = Line.StartPoint.Y - pz*(ArrowSize*2);
				}
				// If the leader's angle differs from the text rotation by more than
				// 0.2617993877991494 radians (15 degrees) and DIMTIH or DIMTOH is set, a
				// horizontal landing of length ArrowSize is added and the text starts at its end.
				if (Math.Abs(angle - CADMath.Radian(rotationPoint)) > 0.2617993877991494 && (DIMTIH || DIMTOH))
				{
					Line2 = new CADLine();
					AConverter.OnCreate(Line2);
					Line2.Color = DIMCLRD;
					Line2.Point = Line.Point1;
					Line2.EndPoint.Z = 0.0;
					Line2.EndPoint.Y = Line2.StartPoint.Y;
					Line2.EndPoint.X = Line.EndPoint.X + i*ArrowSize;
					text.firstPoint.Y = Line2.EndPoint.Y ;
					text.firstPoint.X = Line2.EndPoint.X ;
					AConverter.Loads(Line2);
					BlockDefinition.AddEntity(Line2);
				}
				else
				{
					// Otherwise the text starts at the leader end, TextOffset further out.
					text.firstPoint = Line.Point1;
					text.firstPoint.X = Line.EndPoint.X + i*TextOffset;
				}
				// Shifts the text outward by half the padded box width so its centre anchor clears
				// the leader.
				text.firstPoint.X = text.firstPoint.X + i * (arrowPoints[2].X - arrowPoints[0].X) / 2;
			}
			else
			{
				// Type 129 keeps the text at middlPoint: Line2 is a horizontal landing through
				// middlPoint that starts half a text width plus TextOffset to one side, toward p2.
				Line2 = new CADLine();
				AConverter.OnCreate(Line2);
				Line2.Color = CADConst.clByBlock;
				Line2.Point = middlPoint;
				if (middlPoint.X < p2.X) i=1;
				else i = -1;
				Line2.StartPoint.X =Line2.StartPoint.X +i*(TextOffset + text.Box.Width * 0.5);
				Line2.EndPoint.Y = Line2.StartPoint.Y;
				// For a nearly horizontal leader (under 15 degrees), Line runs to middlPoint and
				// stops half a text width short when the gap exceeds ArrowSize + TextOffset; Line2
				// then collapses onto Line's start.
				if(angle < 0.2617993877991494) 
				{
					DRect rect;
					rect = text.Box;
					px = rect.Width * 0.5;
					Line.EndPoint = middlPoint;
					if (LengthBetween2Points(Line.StartPoint, Line.EndPoint) > (ArrowSize + TextOffset) )
					{
						if (p2.X > p1.X) Line.EndPoint.X =Line.EndPoint.X - px;
						else Line.EndPoint.X = Line.EndPoint.X + px;
					}
					if( p2.Y > p1.Y) Line.EndPoint.Y = Line.EndPoint.Y - pz * (ArrowSize + Convert.ToInt32(TextOutside) * ArrowSize);
						else Line.EndPoint.Y=Line.EndPoint.Y+pz*(ArrowSize+Convert.ToInt32(TextOutside)*ArrowSize);
					Line2.Point = Line.Point;
					Line2.Point1 = Line.Point;
					text.Point1 = Line.Point1;
					if (Line.EndPoint.X > Line.StartPoint.X) text.firstPoint.X = Line.EndPoint.X - i * ArrowSize;
						else text.firstPoint.X = Line.EndPoint.X - i*(TextOffset) - (px);
				} else
				{
					// Otherwise the landing ends where the horizontal through middlPoint meets the
					// line p1-p2; dy is not zero because the angle is at least 15 degrees.
					Line2.EndPoint.X = (Line2.EndPoint.Y - p1.Y) * (p2.X - p1.X) / (p2.Y - p1.Y) + p1.X;
					Line.Point1 = Line2.Point1;
					Line2.StartPoint.X = Line2.EndPoint.X - i*ArrowSize;
					text.Point1 = Line2.StartPoint;
					if(Line2.StartPoint.X > Line2.EndPoint.X) 
						text.firstPoint.X = text.firstPoint.X + TextOffset;
					else 
						text.firstPoint.X = text.firstPoint.X - (TextOffset + text.Box.Width);
				}
				// The half-width shift goes the other way here because the text sits at middlPoint
				// instead of past the leader.
				text.firstPoint.X = text.firstPoint.X - i*(arrowPoints[2].X - arrowPoints[0].X) / 2;
				AConverter.Loads(Line2);
				BlockDefinition.AddEntity(Line2);
			}
			AConverter.Loads(Line);
			BlockDefinition.AddEntity(Line);
			AConverter.Loads(text);
		}
		// visibility, colors and line weights of the dimension lines
		private void SetDimLinesProperties(CADLine[] dimLines)
		{
			// Index 0 and 1 are the extension lines, 2 and 3 the two dimension-line halves.
			dimLines[2].Visibility = !DIMSD1;
			dimLines[3].Visibility = !DIMSD2;
			dimLines[0].Visibility = !DIMSE1;
			dimLines[1].Visibility = !DIMSE2;
			dimLines[2].Color = DIMCLRD;
			dimLines[3].Color = DIMCLRD;
			dimLines[0].Color = DIMCLRE;
			dimLines[1].Color = DIMCLRE;
			dimLines[2].LineWeight = DIMLWD;
			dimLines[3].LineWeight = DIMLWD;
			dimLines[0].LineWeight = DIMLWE;
			dimLines[1].LineWeight = DIMLWE;
		}
		// place dimension lines according to the chosen text position
		private void RotatedAngular(int place, CADLine[] dimLines, DPoint[] points, CADConverter AConverter, CADText text, CADDimensionStyle Style, ref double fin_angle, ref bool TextCentered, ref DPoint TextOverrideIndent, ref string TextOverride2, ref double dimLength, ref double textWidth)
		{
			// place 0 breaks the dimension line around the text: each half ends at the text
			// crossing point nearer its start.
			SetDimLinesProperties(dimLines);
			bool first;
			switch(place)
			{
				case 0:
					first = LengthBetween2Points(dimLines[2].StartPoint, points[0]) < LengthBetween2Points(dimLines[2].StartPoint, points[1]);
					dimLines[2].Point1 = points[Convert.ToInt32(!first)];
					dimLines[3].Point1 = points[Convert.ToInt32(first)];
					break;
				// place 1 draws a leader to text outside, and both halves cover the full span in
				// opposite directions.
				case 1:
					RotatedDim(true, dimLines, AConverter, ref fin_angle, text, Style);
					dimLines[2].Point1 = dimLines[3].Point;
					dimLines[3].Point1 = dimLines[2].Point;
					break;
				// place 2 swaps the half start points and makes both halves zero-length, so only
				// arrows remain. It sets TextCentered, which AddArrows2 receives as TextOutside,
				// and switches the arrow block to the one BuildDim creates.
				case 2:
					//swap (2,3)
					//text after arrows
					TextCentered = true;
					TextOverrideIndent = dimLines[2].Point;
					dimLines[2].Point = dimLines[3].Point;
					dimLines[3].Point = TextOverrideIndent;
					dimLines[2].Point1 = dimLines[2].Point;
					dimLines[3].Point1 = dimLines[3].Point;
					TextOverride2 = CADConst.clArrowBlockNameUnderzero;
					break;
				// Same as 2, plus a leader via RotatedDim with TextOutside false, except for type
				// 129.
				case 3:
					//swap (2,3)
					//draw between
					TextCentered = true;
					TextOverrideIndent = dimLines[2].Point;
					dimLines[2].Point = dimLines[3].Point;
					dimLines[3].Point = TextOverrideIndent;
					dimLines[2].Point1 = dimLines[2].Point;
					dimLines[3].Point1 = dimLines[3].Point;
					TextOverride2 = CADConst.clArrowBlockNameUnderzero;
					if (type != 129)
						RotatedDim(false, dimLines, AConverter, ref fin_angle, text, Style);
					break;
			}
		}
		// angles near which the text is placed outside
		private bool IsSpecialAngle(double a)
		{
			// Takes degrees; CalcTextPlace passes the dimension direction through FixRadAngle
			// before calling.
			return (a >= 60 && a <= 80) || (a >= 100 && a <= 120) || (a >= 240 && a <= 260) || (a >= 180 && a <= 200);
		}
		// choose where the text and the arrows go
		private void CalcTextPlace(ref bool TextCentered, CADLine[] dimLines, DPoint[] points, CADConverter AConverter, CADText text, CADDimensionStyle Style, ref double lineAngle, ref DPoint tmpPoint, ref string arrowBlock, ref double dimLength, ref double yShift, ref double textWidth, ref int counter, ref int intersections, ref int place, ref double left, ref double top, ref double bottom, ref double right)
		{
			TextCentered = false;
			// Must run after SetTextRotation, because CalcTextRect reads arrowPoints.
			CalcTextRect(text, dimLines[2].StartPoint, dimLines[3].StartPoint, ref counter, ref intersections, ref points);
			double dist1, dist2, tmp;
			// If the text does not cross the dimension line twice, both break points sit at the
			// line's middle and the text width is the box width.
			if (counter < 2)
			{
				points[0] = DPoint.Middle(dimLines[2].Point, dimLines[3].Point);
				points[1] = points[0];
				textWidth = text.Box.Width;
			}
			else
			{
				textWidth = LengthBetween2Points(points[0], points[1]);
				// The crossing points are swapped when yShift is positive, unless the line crosses
				// the box's left and right sides (1010).
				if (yShift > 0 && intersections != 1010)
				{
					tmpPoint = points[0];
					points[0] = points[1];
					points[1] = tmpPoint;
				}
				else if (type == 0 && dimLines[2].Point.X < dimLines[3].Point.X && points[0].X > points[1].X)
				{
					tmp = points[0].X;
					points[0].X = points[1].X;
					points[1].X = tmp;
					tmp = points[0].Y;
					points[0].Y = points[1].Y;
					points[1].Y = tmp;
					tmp = points[0].Z;
					points[0].Z = points[1].Z;
					points[1].Z = tmp;
				}
			}
			dimLength = LengthBetween2Points(dimLines[2].Point, dimLines[3].Point);
			double rad, cos, sin, textSize;
			if (type < 129)
			{
				// textSize is the padded text box projected onto the dimension direction: |w·cos|
				// + |h·sin| with the text rotation measured against angle.
				rad = CADMath.Radian(rotationPoint - angle);
				cos = Math.Cos(rad);
				sin = Math.Sin(rad);
				textSize = Math.Abs((arrowPoints[2].X - arrowPoints[0].X) * cos) + Math.Abs((arrowPoints[2].Y - arrowPoints[0].Y) * sin);
				// Example with ArrowSize 0.18, TextOffset 0.09 and textSize 1: the threshold is
				// 1.54, so a length of 2 gives place 0. A length of 1 is at least 0.72 and above
				// 0.9, so place 2; 0.6 gives place 1 and 0.5 gives place 3.
				if (dimLength > 2 * ArrowSize + textSize + 2 * TextOffset)
					place = 0;
				else if (dimLength >= 4 * ArrowSize)
				{
					if (dimLength > 0.9)
						place = 2;
					else if (IsSpecialAngle(CADConst.FixRadAngle(CalcAngle(dimLines[2].Point, dimLines[3].Point))))
						place = 2;
					else if (dimLength > 3 * ArrowSize)
						place = 1;
					else
						place = 3;
				}
				else if (dimLength > 3 * ArrowSize)
					place = 1;
				else
					place = 3;
			}
			else
			{
				// Type 129 places by where the fixed text crosses the line: inside the lines'
				// bounds with both crossings more than ArrowSize from the ends gives 0, otherwise
				// 2. A crossing or a middlPoint between the ends gives 3, and else length decides
				// between 1 and 3.
				dist1 = LengthBetween2Points(dimLines[2].Point, points[0]);
				dist2 = LengthBetween2Points(dimLines[3].Point, points[1]);
				GetMaxCross(dimLines, ref left, ref top, ref bottom, ref right);
				if (PtInBox(points[0], left, top, bottom, right) && PtInBox(points[1], left, top, bottom, right) && counter > 1)
				{
					if (dist1 > ArrowSize && dist2 > ArrowSize)
						place = 0;
					else
						place = 2;
				}
				else if (counter > 1 || (middlPoint.X > dimLines[2].Point.X && middlPoint.X < dimLines[3].Point.X || middlPoint.X < dimLines[2].Point.X && middlPoint.X > dimLines[3].Point.X))
					place = 3;
				else if (dimLength > 3 * ArrowSize)
					place = 1;
				else
					place = 3;
			}
			// Type 128 keeps an inline break only when the text X lies between the two ends;
			// otherwise it switches to a leader.
			if (type == 128 && place == 0)
			{
				if (text.Point1.X > dimLines[2].Point.X && text.Point1.X < dimLines[3].Point.X || text.Point1.X < dimLines[2].Point.X && text.Point1.X > dimLines[3].Point.X)
					place = 0;
				else
					place = 1;
			}
			RotatedAngular(place, dimLines, points, AConverter, text, Style, ref lineAngle, ref TextCentered, ref tmpPoint, ref arrowBlock, ref dimLength, ref textWidth);
		}
		// correct line of dimension
		private void CalcLineLeftNormal(int M, int N, CADLine line, CADLine[] lines, ref double A, CADDimensionStyle Style, ref double length)
		{
			// A is asin of the line's vertical direction component, and a zero-length line gives
			// π/2. Lines M..N then have their starts moved by ExtLineOffset and their ends by
			// ExtLineExt, with sin A along Y and cos A along X. Example: a vertical line gives sin
			// 1 and cos 0, so only Y changes.
			length = LengthBetween2Points(line.EndPoint, line.StartPoint);
			if (length > 0.000001)
				A = (line.EndPoint.Y - line.StartPoint.Y) / length;
			else A = 1.0;
			A = Math.Asin(A);
			double b = Math.Sin(A);
			double b2 = Math.Cos(A);
			for (int i = M; i <= N; i++)
			{
				if (lines[i].StartPoint.Y > lines[i].EndPoint.Y)
				{
					lines[i].StartPoint.Y = lines[i].StartPoint.Y + b*ExtLineOffset;
					lines[i].EndPoint.Y =  lines[i].EndPoint.Y + b*ExtLineExt;
				}
				else
				{
					lines[i].StartPoint.Y = lines[i].StartPoint.Y + b*ExtLineOffset;
					lines[i].EndPoint.Y =  lines[i].EndPoint.Y + b*ExtLineExt;
				}
				if (lines[i].StartPoint.X > lines[i].EndPoint.X)
				{
					lines[i].StartPoint.X = lines[i].StartPoint.X - b2*ExtLineOffset;
					lines[i].EndPoint.X =  lines[i].EndPoint.X - b2*ExtLineExt;
				}
				else
				{
					lines[i].StartPoint.X = lines[i].StartPoint.X + b2*ExtLineOffset;
					lines[i].EndPoint.X =  lines[i].EndPoint.X + b2*ExtLineExt;
				}
			}
		}
		// calk crosspoint
		private void CalcCrossPoints(CADLine[] arrows)
		{
			double d1, d2;
			// Projects both arrow ends onto the line through middlPoint parallel to their chord; a
			// vertical chord just takes middlPoint's X.
			double num3 = arrows[1].EndPoint.X - arrows[0].EndPoint.X;
			if (Math.Abs(num3) > 0.000001)
			{
				d1 = (arrows[1].EndPoint.Y - arrows[0].EndPoint.Y) / num3;
				d2 = middlPoint.Y - d1 * middlPoint.X;
				arrows[0].EndPoint = CalcPnt(d1, d2, arrows[0].EndPoint);
				arrows[1].EndPoint = CalcPnt(d1, d2, arrows[1].EndPoint);
			}else
			{
				arrows[0].EndPoint.X = middlPoint.X;
				arrows[1].EndPoint.X = middlPoint.X;
			}
		}
		// calk vertices
		private void Clc4VertsDiff(DPoint p1, DPoint p2, DPoint[] verts, ref DPoint[] res)
		{
			// Foot of the perpendicular from each of the four verts onto the line p1-p2; a
			// vertical line keeps each vertex's Y and takes p2's X. verts and res must hold at
			// least four points.
			double d1, num2, d3, d4, d5;
			for (int i = 0; i < 4; i++)
			{
				d1 = p2.X - p1.X;
				// calk equal for line and normal line
				if (Math.Abs(d1) > 0.000001)
				{
					num2 = (p2.Y - p1.Y) / d1;
					d3 = p1.Y - num2 * p1.X;
					d4 = (-d3 * num2 + verts[i].Y * num2 + verts[i].X) / (1 + num2 * num2);
					d5 = num2 * d4 + d3;
				}
				else
				{
					d4 = p2.X;
					d5 = verts[i].Y;
				}
				DPoint p = new DPoint(d4, d5, 0.0);
				res[i] = p;
			}
		}
		// points offset
		private double GetOffset(DPoint p1, DPoint p2, DPoint[] verts, ref DPoint[] res)
		{
			// Largest perpendicular distance of the four verts from line p1-p2. Example: corner
			// distances 0.1, 0.3, 0.3 and 0.1 give 0.3.
			double max = double.MinValue;
			Clc4VertsDiff(p1, p2, verts, ref res);
			for (int i = 0; i < 4; i++)
			{
				double num = Math.Sqrt(CADMath.Sqr(verts[i].X - res[i].X) + CADMath.Sqr(verts[i].Y - res[i].Y));
				if (num > max)
				{
					max = num;
				}
			}
			return max;
		}
		// side of the line the point lies on
		private int GetSide(DPoint p1, DPoint p2, DPoint pt)
		{
			// Returns 1 or -1 for the side of the line; values within 1e-6 of zero count as 1.
			double d;
			double d1 = p2.X - p1.X;
			if (Math.Abs(d1) > 0.000001)
			{
				double d2 = p2.Y - p1.Y;
				d = pt.Y - (pt.X - p1.X) * d2 / d1 + p1.Y;
			}
			else 
				d = p1.X - pt.X;
			int M;
			if (d > 0.000001)
				M = 1;
			else if (d < (-0.000001))
				M = -1;
			else M = 1;
			return M;
		}
		// set rotated text
		private void SetTextRotation(CADText text, double angle)
		{
			// Loading at rotation 0 first gives the unrotated text box; the real rotation is
			// applied only when rotationPoint is above 1e-6.
			text.Rotation = 0;
			Converter.Loads(text);
			if (rotationPoint > 0.000001) text.Rotation = (float)rotationPoint;
			// Reuses a four-element array and allocates one only when it is missing or the wrong
			// size.
			if (arrowPoints == null ||  arrowPoints.Length != 4) arrowPoints = new DPoint[4];
			arrowPoints[0] = text.TextBox.TopLeft;
			arrowPoints[2] = text.TextBox.BottomRight;
			// SHX text gets a box widened by TextOffset on every side.
			if (text.shxLoaded)
			{
				arrowPoints[0].X = arrowPoints[0].X - TextOffset;
				arrowPoints[0].Y = arrowPoints[0].Y + TextOffset;
				arrowPoints[2].X = arrowPoints[2].X + TextOffset;
				arrowPoints[2].Y = arrowPoints[2].Y - TextOffset;
			}
				
			// The other two corners are built from the top-left and bottom-right ones.
			arrowPoints[1] = arrowPoints[0];
			arrowPoints[1].X = arrowPoints[2].X;
			arrowPoints[3] = arrowPoints[2];
			arrowPoints[3].X = arrowPoints[0].X;
			// Corners are turned about the box centre by text.Rotation only when both
			// rotationPoint and angle are non-zero and angle is not 360. Among the calls here,
			// only AngularDim's second call passes a non-zero angle.
			if (Math.Abs(rotationPoint) > 0.000001 && angle != 0.0 && angle != 360) 
			{
				DPoint p = DPoint.Middle(arrowPoints[0], arrowPoints[2]);
				Converter.Loads(text);
				arrowPoints[0] = DPoint.Rotate(arrowPoints[0], p, false, text.Rotation);
				arrowPoints[1] = DPoint.Rotate(arrowPoints[1], p, false, text.Rotation);
				arrowPoints[2] = DPoint.Rotate(arrowPoints[2], p, false, text.Rotation);
				arrowPoints[3] = DPoint.Rotate(arrowPoints[3], p, false, text.Rotation);
			}
		}
		// angle betwenn 3 pointes
		private int GetAngle(DPoint p1, DPoint p2, DPoint pt)
		{
			int M;
			double d;
			double d1 = p2.X - p1.X;
			d = 0.0;
			// For p2 to the right of p1, d is pt's height above the line through p1 and p2;
			// otherwise the X difference from p1 decides the sign.
			if (d1 > 0.000001)
				d = pt.Y - ((pt.X - p1.X) * (p2.Y - p1.Y) / d1 + p1.Y);
			else 
				d = p1.X - pt.X;
			// Returns 1 on one side and -1 on the other; a point on the line (within 1e-6) also
			// gives -1.
			if (d > 0.000001)
				M = 1;
			else if (d < (-0.000001))
				M = -1;
			else
				M = -1;
			return M;
		}
		// move the text away from the dimension lines
		private void OffsetTextFromLines(CADLine[] lines, CADText text, CADConverter AConverter, int place, ref double lineAngle, ref double offset, CADLine line1, CADLine line2, CADDimensionStyle Style)
		{
			int side = 0;
			double sin, cos;
			Line baseLine;
			DPoint[] corners = new DPoint[4];
			DPoint corner = new DPoint();
			// Center and JIS leave the text where it is.
			if (TextPosVert == DimTextPosVert.Center || TextPosVert == DimTextPosVert.JIS)
				return;
			double midX, midY, maxDist;
			DPoint probe;
			switch (place)
			{
				case 0:
				case 2:
					if (lines[0].StartPoint.Equals(lines[0].EndPoint))
					{
						if (lines[1].StartPoint.Equals(lines[1].EndPoint))
							lineAngle = GetAngle(lines[2].StartPoint, lines[2].EndPoint) - Math.PI / 2;
						else
							lineAngle = GetAngle(lines[1].StartPoint, lines[1].EndPoint);
					}
					else
						lineAngle = GetAngle(lines[0].StartPoint, lines[0].EndPoint);
					sin = Math.Sin(lineAngle);
					cos = Math.Cos(lineAngle);
					if (lines[2].StartPoint.Equals(lines[2].EndPoint))
					{
						if (lines[3].StartPoint.Equals(lines[3].EndPoint))
						{
							baseLine.Point1 = lines[0].Point1;
							baseLine.Point2 = lines[1].Point1;
						}
						else
						{
							baseLine.Point1 = lines[3].Point;
							baseLine.Point2 = lines[3].Point1;
						}
					}
					else
					{
						baseLine.Point1 = lines[2].Point;
						baseLine.Point2 = lines[2].Point1;
					}
					// For Above, a probe moved from the text along lineAngle by the baseLine
					// length (1024 if that is zero) tells which side of the base line the text
					// goes to.
					if (TextPosVert == DimTextPosVert.Above)
					{
						offset = DPoint.Distance(baseLine.Point1, baseLine.Point2);
						if (offset < 0.000001)
							offset = 1024;
						probe = text.Point1 + new DPoint(offset * cos, offset * sin, 0);
						side = GetAngle(baseLine.Point1, baseLine.Point2, probe);
					}
					else
						side = 1;
					SetTextRotation(text, 0);
					// The text moves along lineAngle by the largest distance of its corners from
					// the line through the extension-line ends.
					offset = GetOffset(lines[0].EndPoint, lines[1].EndPoint, arrowPoints, ref corners);
					if (offset > -1)
					{
						text.firstPoint.X = text.firstPoint.X + side * offset * cos;
						text.firstPoint.Y = text.firstPoint.Y + side * offset * sin;
						// For place 0 half 2 is stretched to half 3's start and half 3 becomes
						// zero-length, so the broken line becomes one unbroken line beside the
						// text.
						if (place == 0)
						{
							lines[2].EndPoint = lines[3].StartPoint;
							lines[3].EndPoint = lines[3].StartPoint;
							return;
						}
					}
					break;
				// Leader placements: the text moves vertically by the corner distance plus
				// TextOffset, on the side given by the leader line(s) relative to the text point.
				case 1:
				case 3:
					if (line1 != null)
					{
						if (TextPosVert == DimTextPosVert.Above)
						{
							if (line2 != null)
								side = -GetAngle(line2.Point, line2.Point1, text.Point1);
							else
								side = -GetAngle(line1.Point, line1.Point1, text.Point1);
						}
						else
							side = GetAngle(line1.Point, line1.Point1, text.Point1);
					}
					SetTextRotation(text, 0);
					if (line2 != null)
					{
						offset = GetOffset(line2.StartPoint, line2.EndPoint, arrowPoints, ref corners);
						if (line1 != null && offset > -1)
						{
							text.firstPoint.Y = text.firstPoint.Y + side * (offset + TextOffset);
							if (line1.StartPoint.Equals(line2.Point) || line1.EndPoint.Equals(line2.Point))
								corner = line2.EndPoint;
							else
								corner = line2.StartPoint;
							if (Math.Abs(corner.X - text.TextBox.left) > Math.Abs(corner.X - text.TextBox.right))
							{
								corner.X = text.TextBox.left;
								return;
							}
							corner.X = text.TextBox.right;
							return;
						}
					}
					else if (line1 != null)
					{
						// With only line1, the nearer end of line1 is stretched to the projected
						// text corner farthest from line1's midpoint.
						offset = GetOffset(line1.StartPoint, line1.EndPoint, arrowPoints, ref corners);
						if (offset > -1)
						{
							text.firstPoint.Y = text.firstPoint.Y + side * (offset + TextOffset);
							SetTextRotation(text, 0);
							Clc4VertsDiff(line1.StartPoint, line1.EndPoint, arrowPoints, ref corners);
							midX = (line1.StartPoint.X + line1.EndPoint.X) * 0.5;
							midY = (line1.StartPoint.Y + line1.EndPoint.Y) * 0.5;
							maxDist = double.MinValue;
							for (int k = 0; k < 4; k++)
							{
								offset = Math.Sqrt(CADMath.Sqr(corners[k].X - midX) + CADMath.Sqr(corners[k].Y - midY));
								if (maxDist < offset)
								{
									corner = corners[k];
									maxDist = offset;
								}
							}
							if (LengthBetween2Points(line1.StartPoint, corner) < LengthBetween2Points(line1.EndPoint, corner))
							{
								line1.StartPoint = corner;
								return;
							}
							line1.EndPoint = corner;
						}
					}
					break;
			}
		}
		// construct the dimension lines and the text
		private void AngularDim(CADConverter AConverter, ref CADLine[] dimLines, ref DPoint pw, CADDimensionStyle Style, DPoint[] points, ref PointClassify klass, ref string arrowBlock, ref int counter, ref bool TextCentered, ref double textWidth, ref int intersections, ref DPoint tmpPoint)
		{
			double px, pz;
			double len = 0.0;
			double dx = 0.0;
			double yShift = 0.0;
			double slope, intercept;
			double minX = 0.0;
			double minY = 0.0;
			double maxX = 0.0;
			double maxY = 0.0;
			double lineAngle = 0.0;
			double lineLength = 0.0;
			int place = 0;
			// dimLines 0 and 1 are the extension lines from lnDef2 and lnDef1, and 2 and 3 the
			// dimension-line halves; all start empty with block color.
			for (int i = 0; i < 4; i++)
			{
				dimLines[i] = new CADLine();
				dimLines[i].Color = CADConst.clByBlock;
				dimLines[i].Point = DPoint.Empty;
				dimLines[i].Point1 = DPoint.Empty;
				AConverter.OnCreate(dimLines[i]);
			}
			// Z is dropped so all geometry is built in the XY plane.
			DPoint Point1 = new DPoint(lnDef1.X, lnDef1.Y, 0);
			DPoint Point2 = new DPoint(lnDef2.X, lnDef2.Y, 0);
			DPoint pt0 = new DPoint(defPoint.X, defPoint.Y, 0);

			dimLines[0].Point = Point2;
			dimLines[0].Point1 = pt0;
			dimLines[1].Point = Point1;
			pz = LengthBetween2Points(pt0, Point2);
			if (pz > 0.000001)
			{
				lineLength = LengthBetween2Points(dimLines[0].Point, dimLines[0].Point1);
				lineAngle = GetAngle(dimLines[0].Point, dimLines[0].Point1);
				px = Math.Sin(lineAngle);
				pz = Math.Cos(lineAngle);
				pw.X = dimLines[1].Point.X + pz * lineLength;
				pw.Y = dimLines[1].Point.Y + px * lineLength;
				pw.Z = 0.0;
				dimLines[1].EndPoint = CalcSimpleRoundPt(Point1, pw, pt0);
				// Starts are pulled off the object by ExtLineOffset. The halves take the extension
				// ends before those ends are pushed past the dimension line by ExtLineExt.
				dimLines[0].StartPoint.X = dimLines[0].StartPoint.X + pz * ExtLineOffset;
				dimLines[0].StartPoint.Y = dimLines[0].StartPoint.Y + px * ExtLineOffset;
				dimLines[1].StartPoint.X = dimLines[1].StartPoint.X + pz * ExtLineOffset;
				dimLines[1].StartPoint.Y = dimLines[1].StartPoint.Y + px * ExtLineOffset;
				dimLines[2].StartPoint = dimLines[0].EndPoint;
				dimLines[3].StartPoint = dimLines[1].EndPoint;
				dimLines[0].EndPoint.X =  dimLines[0].EndPoint.X + pz * ExtLineExt;
				dimLines[0].EndPoint.Y =  dimLines[0].EndPoint.Y + px * ExtLineExt;
				dimLines[1].EndPoint.X =  dimLines[1].EndPoint.X + pz * ExtLineExt;
				dimLines[1].EndPoint.Y =  dimLines[1].EndPoint.Y + px * ExtLineExt;
			}
			else if (type == 129)
			{
				// Type 129 with defPoint on lnDef2: the extension ends are the def points
				// projected onto the line through middlPoint parallel to lnDef1→lnDef2, or
				// middlPoint's X if that line is vertical.
				dx = Point2.X - Point1.X;
				if (Math.Abs(dx) > 0.000001)
				{
					slope = (Point2.Y - Point1.Y) / dx;
					intercept = middlPoint.Y - middlPoint.X * slope;
					dimLines[0].EndPoint = CalcPnt(slope, intercept, Point2);
					dimLines[1].EndPoint = CalcPnt(slope, intercept, Point1);
				}else
				{
					dimLines[0].EndPoint.Y = Point2.Y;
					dimLines[0].EndPoint.X = middlPoint.X;
					dimLines[1].EndPoint.Y = Point1.Y;
					dimLines[1].EndPoint.X = middlPoint.X;
				}
				if(dimLines[0].EndPoint.X > dimLines[1].EndPoint.X)
				{
					minX = dimLines[1].EndPoint.X;
					maxX = dimLines[0].EndPoint.X;
				}
				else 
				{
					minX = dimLines[0].EndPoint.X;
					maxX = dimLines[1].EndPoint.X;
				}
				if(dimLines[0].EndPoint.Y > dimLines[1].EndPoint.Y)
				{
					minY = dimLines[1].EndPoint.Y;
					maxY = dimLines[0].EndPoint.Y;
				}
				else
				{
					minY = dimLines[0].EndPoint.Y;
					maxY = dimLines[1].EndPoint.Y;
				}
				// When middlPoint lies outside the box of those ends, both ends are shifted by dx
				// and yShift toward middlPoint's side.
				if (!PtInBox(middlPoint, minX, maxY, minY, maxX) && CheckAngle(points[0], points[1], dimLines[0].StartPoint, dimLines[1].StartPoint))
				{
					len = LengthBetween2Points(dimLines[1].EndPoint, dimLines[1].StartPoint);
					if (middlPoint.X < pt0.X && middlPoint.Y < pt0.Y)
					{
						len = 1e-006;
					}
					if (len > 0.000001)
					{
						lineAngle = (dimLines[1].StartPoint.Y - dimLines[1].EndPoint.Y) / len;
						lineAngle = Math.Asin(lineAngle);
						if(Math.Abs(dimLines[1].EndPoint.X - dimLines[1].StartPoint.X) > 0.2)
						{
							yShift = Math.Abs(dx * Math.Tan(lineAngle));
						}
						else
						{
							dx = 0.0;
							yShift = 0.0;
						}
					}else
					{
						dx = 0;
						yShift = 0;
					}
					if (dimLines[0].EndPoint.X < dimLines[1].EndPoint.X) 
						lineAngle = CalcAngle(dimLines[0].EndPoint, dimLines[1].EndPoint);
					else 
						lineAngle = CalcAngle(dimLines[1].EndPoint, dimLines[0].EndPoint);
					if (lineAngle > 2 * Math.PI)
						lineAngle = lineAngle - 2 * Math.PI;
					for (int ABS = 0; ABS < 2; ABS++)
					{
						if (lineAngle >= Math.PI / 2 && lineAngle <= Math.PI || lineAngle >= 4.71238898038469 && lineAngle <= 2 * Math.PI)
						{
							if (middlPoint.X > pt0.X && middlPoint.Y < pt0.Y)
								dimLines[ABS].EndPoint.X = dimLines[ABS].EndPoint.X - dx;
							else
								dimLines[ABS].EndPoint.X = dimLines[ABS].EndPoint.X + dx;
						}
						else
							dimLines[ABS].EndPoint.X = dimLines[ABS].EndPoint.X - dx;
						if(middlPoint.Y < pt0.Y)
							dimLines[ABS].EndPoint.Y=dimLines[ABS].EndPoint.Y - yShift;
						else
							dimLines[ABS].EndPoint.Y=dimLines[ABS].EndPoint.Y + yShift;
					}
				}
				// The halves start at the extension ends, and CalcLineLeftNormal then applies
				// offset and extension to both extension lines.
				dimLines[3].Point = dimLines[1].EndPoint;
				dimLines[2].Point = dimLines[0].EndPoint;

				CalcLineLeftNormal(0, 1, dimLines[1], dimLines, ref lineAngle, Style, ref len);

			}
			else
			{
				// Otherwise middlPoint's side of lnDef1→lnDef2 is classified.
				klass = GetPlace(middlPoint, lnDef1 , lnDef2);
				// A rotated dimension with middlPoint off that line gets Point2, the projection of
				// lnDef1 onto line defPoint-middlPoint, or lnDef1 itself if that line is vertical.
				// The halves then run between Point2 and defPoint.
				if (type == 0 && (klass == PointClassify.LEFT || klass == PointClassify.RIGHT))
				{
					if(!CalcSimpleCrossPt(pt0, middlPoint, Point1, ref Point2))
					{
						Point2 = Point1;
					}

					dimLines[0].Point1 = dimLines[0].Point;
					dimLines[1].Point = Point1;
					dimLines[1].Point1 = Point2;

					CalcLineLeftNormal(1, 1, dimLines[1], dimLines, ref lineAngle, Style, ref len);
						
					dimLines[2].Point = Point2;
					dimLines[2].Point1 = pt0;
					dimLines[3].Point = pt0;
					dimLines[3].Point1 = Point2;
				}
				else
				{
					// In every other case all four lines collapse to their start points.
					dimLines[1].EndPoint = dimLines[1].StartPoint;
					dimLines[0].EndPoint = dimLines[0].StartPoint;
					dimLines[3].Point = dimLines[1].EndPoint;
					dimLines[2].Point = dimLines[0].EndPoint;
				}
			}
			// A zero length is replaced by the distance between the half start points, and angle
			// takes lineAngle.
			if (measuredLength == 0) 
			{
				measuredLength = LengthBetween2Points(dimLines[2].StartPoint, dimLines[3].StartPoint);
				angle = lineAngle;
			}
			if (!DIMTIH)
				rotationPoint = angle;
			CADText text = AngularText(AConverter, Style);
			// Without bit 128 the text centre is the middle of the dimension line.
			if ((type & 128) != 128)
			{
				middlPoint = DPoint.Middle(dimLines[2].Point, dimLines[3].Point);
			}
			// AngularText left Point1 as the negative of the box centre, so adding middlPoint
			// centres the box on it.
			text.Point1 = text.Point1 + middlPoint;
			SetTextRotation(text, 0);
			bool tmpTextInsist = false;
			// For rotated dimensions, text is treated as inside when defPoint is right of a def
			// point (angle 90) or below one (other angles).
			if ( (type & 1) == 0  )
			{
				if (angle == 90) 
					tmpTextInsist = (defPoint.X > lnDef1.X) || (defPoint.X > lnDef2.X);
				else
					tmpTextInsist =  (defPoint.Y < lnDef1.Y) || (defPoint.Y < lnDef2.Y);
			} 

			// perpendicular selects the box corner used to measure the half-height shift: 2
			// (bottom-right) for Above, 0 or 2 for OutSide, none otherwise.
			int perpendicular = -1;
			switch (TextPosVert)
			{
				case DimTextPosVert.Above:
					perpendicular = 2;
					break;
				case DimTextPosVert.OutSide:
					if (tmpTextInsist  || lnHeight < 0.0 && ( (type & 1) != 0 ))
						perpendicular = 0;
					else
						perpendicular = 2;
					break;
				default:
					break;
			}
			
			if (perpendicular >= 0)
			{
				// The text moves by half its box height toward the side its anchor lies on: along
				// X for a vertical rotated dimension, else at right angles to rotationPoint.
				double offset = text.Point1.Y - arrowPoints[perpendicular].Y;
				offset = (Math.Sign(offset) *((arrowPoints[0].Y - arrowPoints[2].Y)/2));
				if ( (type & 1) == 0 && angle == 90)
				text.Point1 = text.Point1 -  new DPoint(offset,0,0);
				else { 
					double dX = Math.Sin(this.rotationPoint * 0.017453292519943295) * offset;
					double dY = Math.Cos(this.rotationPoint * 0.017453292519943295) * offset;
					text.Point1 = text.Point1 +  new DPoint(-dX,dY,0);
				}
			}
			// Without bit 128, middlPoint follows the shifted text so later placement uses it.
			if ((type & 128) != 128)
			{
				middlPoint = text.Point1;
			}
			// Corners are rotated by the dimension direction in degrees before the placement test
			// reads them.
			SetTextRotation(text, GetAngle(dimLines[3].Point, dimLines[2].Point) * 57.29577951308232);
			// minX, maxY, minY and maxX are reused as the left, top, bottom and right outputs of
			// GetMaxCross.
			CalcTextPlace(ref TextCentered, dimLines, points, AConverter, text, Style, ref lineAngle, ref tmpPoint, ref arrowBlock, ref dx, ref yShift, ref textWidth, ref counter, ref intersections, ref place, ref minX, ref maxY, ref minY, ref maxX);
			// Lines are added to the block only after CalcTextPlace has finished changing them.
			for (int pv= 0; pv < 4; pv++) {
				AConverter.Loads(dimLines[pv]);
				BlockDefinition.AddEntity(dimLines[pv]);
			}
			BlockDefinition.AddEntity(text);
		}
		// length segment
		private double CalcLength(DPoint pt)
		{
			// Magnitude of pt taken as a vector from the origin.
			try
			{
				double d5 = pt.X;
				double d6 = pt.Y;
				double d3, d4;
				d3 = Math.Abs(d5);
				d4 = Math.Abs(d6);
				return Math.Sqrt(CADMath.Sqr(d3) + CADMath.Sqr(d4));
			}
			catch
			{
				return 0;
			}
		}
		 //line vs point
		private PointClassify GetPlace(DPoint pt, DPoint p1, DPoint p2)
		{
			// Classifies pt against the directed line p1→p2 by the cross product of p2-p1 and
			// pt-p1. Example: p1 (0,0), p2 (2,0), pt (1,1) gives 2, so LEFT.
			DPoint aD1 = new DPoint(p2.X - p1.X, p2.Y - p1.Y, 0.0);
			DPoint aD2 = new DPoint(pt.X - p1.X, pt.Y - p1.Y, 0.0);
			double d;
			PointClassify re;
			d = aD1.X * aD2.Y - aD2.X * aD1.Y;  //pseudo cross product
			// Collinear points are BEHIND if they lie opposite on either axis, BEYOND if farther
			// than p2, ORIGIN or DESTINATION on exact equality, and else BETWEEN.
			re = PointClassify.BETWEEN;
			if (d > 0.000001) re = PointClassify.LEFT; else
				if (d < (-0.000001)) re = PointClassify.RIGHT; else
				if (aD1.X * aD2.X < 0.0 | aD1.Y * aD2.Y < 0.0) re = PointClassify.BEHIND;
					else if (CalcLength(aD1) < CalcLength(aD2)) re = PointClassify.BEYOND;
						else
							if (p1.X == pt.X & p1.Y == pt.Y) re = PointClassify.ORIGIN; else
								if (p2.X == pt.X & p2.Y == pt.Y) re = PointClassify.DESTINATION;
			return re;
		}
		// add defpoint's anchor
		private void DefPointsLayer(CADConverter AConverter)
		{
			// PointDisplayMode is set to 0 while the two marker points at lnDef2 and lnDef1 are
			// created and loaded on the DEFPOINTS layer, then restored.
			int i = AConverter.headerVars.PointDisplayMode;
			CADPoint p = new CADPoint();
			AConverter.headerVars.PointDisplayMode = 0;
			AConverter.OnCreate(p);
			p.VertexPoint.X = lnDef2.X;
			p.VertexPoint.Y = lnDef2.Y;
			p.VertexPoint.Z = lnDef2.Z;
			p.Color = CADConst.clByBlock;
			p.Layer = AConverter.LayerByName("DEFPOINTS");
			AConverter.Loads(p);
			BlockDefinition.AddEntity(p);
			p = new CADPoint();
			AConverter.OnCreate(p);
			p.VertexPoint.X = lnDef1.X;
			p.VertexPoint.Y = lnDef1.Y;
			p.VertexPoint.Z = lnDef1.Z;
			p.Color = CADConst.clByBlock;
			p.Layer = AConverter.LayerByName("DEFPOINTS");
			AConverter.Loads(p);
			BlockDefinition.AddEntity(p);
			AConverter.headerVars.PointDisplayMode = i;
		}

		// draw arrows for dimline
		private void AddArrows2(CADLine[] dimLines, ref double angle, CADConverter AConverter, bool TextOutside, CADDimensionStyle Style, string ablock)
		{
			// p[0] is whichever half start lies nearer LinDefPoint1, and p[1] the other one.
			CADInsert insert;
			DPoint[] p = new DPoint[2];
			double dX, dY, dXtmp;
			
			// determine start end points 
			bool left = DPoint.Distance(dimLines[2].Point, LinDefPoint1) < 
				DPoint.Distance(dimLines[3].Point, LinDefPoint1);
			p[Convert.ToInt32(!left)] = dimLines[2].Point;
			p[Convert.ToInt32(left)] = dimLines[3].Point;

			// The angle of p[0]-p[1] is in radians, turned by π when dx is negative and the text
			// is not outside; FixRadAngle then normalises it.
			dXtmp = p[0].X - p[1].X;
			dY = p[0].Y - p[1].Y;
			if( Math.Abs(dXtmp) < 1e-6 )
			{
				dX = LengthBetween2Points(p[0], p[1]);
				if (dX > 1e-6)
					angle = Math.Asin(dY / dX);
				else
					angle =  0.0;
			}
			else angle =  Math.Atan(dY / dXtmp);

			if (dXtmp < 0.0 && !TextOutside) angle = angle + Math.PI;
			angle = CADConst.FixRadAngle(angle);
			//left
			insert = new CADInsert();
			AConverter.OnCreate(insert);
			insert.BlockDefinition = AConverter.BlockByName(ablock);
			insert.Color = CADConst.clByBlock;
			insert.Point = p[0];
			insert.Angle = (float)angle;
			insert.Scale = new DPoint(ArrowSize, ArrowSize, ArrowSize);
			AConverter.Loads(insert);
			BlockDefinition.AddEntity(insert);
			//right
			insert = new CADInsert();
			AConverter.OnCreate(insert);
			insert.BlockDefinition = AConverter.BlockByName(ablock);
			insert.Color = CADConst.clByBlock;
			insert.Point = p[1];
			// FixRadAngle above turned angle into degrees, so the second arrow is turned by 180.
			insert.Angle = (float)(angle + 180);
			insert.Scale = new DPoint(ArrowSize, ArrowSize, ArrowSize);
			AConverter.Loads(insert);
			BlockDefinition.AddEntity(insert);
			// Types below 128 also get extension-line end marks at both ends, scaled by ExtLineExt
			// and turned a further 180.
			if (type < 128)
			{
				angle += 180;
				//add extension line ends
				insert = new CADInsert();
				AConverter.OnCreate(insert);
				insert.BlockDefinition = AConverter.BlockByName(CADConst.clDimExtensionLineBlockName);
				insert.Color = CADConst.clByBlock;
				insert.Point = p[0];
				insert.Angle = (float)angle;
				insert.Scale = new DPoint(ExtLineExt, ExtLineExt, ExtLineExt);
				AConverter.Loads(insert);
				BlockDefinition.AddEntity(insert);
				insert = new CADInsert();
				AConverter.OnCreate(insert);
				insert.BlockDefinition = AConverter.BlockByName(CADConst.clDimExtensionLineBlockName);
				insert.Color = CADConst.clByBlock;
				insert.Point = p[1];
				insert.Angle = (float)angle;
				insert.Scale = new DPoint(ExtLineExt, ExtLineExt, ExtLineExt);
				AConverter.Loads(insert);
				BlockDefinition.AddEntity(insert);
			}
		}
		// buldind text
		private CADText AngularText(CADConverter AConverter, CADDimensionStyle Style)
		{
			CADText Text = new CADText();
			AConverter.OnCreate(Text);

			// The format is chosen from the value's default string. With no comma it is G with as
			// many digits as that string has characters. Otherwise, a run of DIMDEC+1 zeros within
			// the first DIMDEC decimals gives G(separator position + DIMDEC), else F(DIMDEC).
			double trueLenght = measuredLength * MeasurementsScale;
			string textS = trueLenght.ToString();
			string format;
			int decimalSepPlace = textS.IndexOf(",");
			if (decimalSepPlace == -1)
				textS = "G" + textS.Length.ToString();
			else
			{
				format = "";
				for (int i = 0; i< DIMDEC + 1; i++)
					format += "0";
				int pos = textS.IndexOf(format);
				// Example "1,0004" with DIMDEC 2: "000" is found at 2, which is at most 1+2, so G3
				// gives "1". "12,5" has no "000", so F2 gives "12,50".
				if (pos > 0 && (pos <= decimalSepPlace + DIMDEC))
					textS = "G" + (decimalSepPlace + DIMDEC).ToString();
				else
					textS = "F" + DIMDEC.ToString();
			}

			InsertDefTextOverride(Text, trueLenght.ToString(textS));
			Text.Color = DIMCLRT;
			Text.Height = TextHeight;
			Text.HAlign = 1;
			Text.VAlign = 2;
			Text.Point  = DPoint.Empty;
			Text.Point1 = Text.Point;
			Text.Rotation = 0;
			Text.ApplyStyle(this.TextStyle);
			
			SetTextRotation(Text, 0);

			// Point1 ends as minus the box centre, so AngularDim can add middlPoint to centre the
			// text.
			Text.Point1 = Text.Point1 - DPoint.Middle(arrowPoints[0], arrowPoints[2]);

			return Text;
		}
		// default parametry's dimension
		private void DefaultDims()
		{
			// Resets every point to empty and sets every type bit.
			defPoint = DPoint.Empty;
			lnDef1 = defPoint;
			lnDef2 = defPoint;
			middlPoint = defPoint;
			type = 255;
		}
		
		// block for the closed arrow
		private void BuildDim(CADConverter c)
		{
			// Built only once per converter. The Blocks section is added to the main table and
			// named if it has no name yet.
			if (c.BlockByName(CADConst.clArrowBlockNameUnderzero) == null)
			{
				if (((CADTable)c.GetSection(CADImport.FaceModule.ConvSection.Blocks)).Name == string.Empty) 
				{
					c.Main.AddEntity(c.GetSection(CADImport.FaceModule.ConvSection.Blocks));
					((CADTable)c.GetSection(CADImport.FaceModule.ConvSection.Blocks)).Name = "BLOCKS";
				}

				CADBlock b;
				// dimension filling

				CADSolid sol = new CADSolid();
				c.OnCreate(sol);
				// Unit-size triangle with its tip at the origin, one unit long and a third of a
				// unit wide; inserts scale it by ArrowSize.
				sol.Point = new DPoint(-1.0, 1.0/6.0, 0.0);
				sol.Point1 = DPoint.Empty;
				sol.Point2 = sol.Point;
				sol.Point3 = new DPoint(-1.0, -1.0/6.0, 0.0);
				sol.Color = DIMCLRD;
				c.Loads(sol);
				// point of ending dimension
				CADLine p = new CADLine();
				c.OnCreate(p);
				p.Color = DIMCLRD;
				// Tail line from x -1 to -2 behind the triangle.
				p.Point = new DPoint(-1.00000, 0.00000, 0.00000);
				p.Point1 = new DPoint(-2.00000, 0.00000, 0.00000);
				c.Loads(p);

				// add first block for dimension ending 
				b = new CADBlock();
				b.Name = CADConst.clArrowBlockNameUnderzero;
				b.AddEntity(sol);
				b.AddEntity(p);
				c.Loads(b);
				c.GetSection(CADImport.FaceModule.ConvSection.Blocks).AddEntity(b);
			}
		}
		// block for the filled arrow without a tail
		private void DimLNotch(CADConverter AConverter)
		{
			// Same unit triangle as BuildDim but without the tail; it is the default arrow block
			// in PredoDimension.
			if (AConverter.BlockByName(CADConst.clArrowBlockNameObliqueStrokes) == null)
			{
				if (((CADTable)AConverter.GetSection(CADImport.FaceModule.ConvSection.Blocks)).Name == string.Empty) 
				{
					AConverter.Main.AddEntity(AConverter.GetSection(CADImport.FaceModule.ConvSection.Blocks));
					((CADTable)AConverter.GetSection(CADImport.FaceModule.ConvSection.Blocks)).Name = "BLOCKS";
				}

				CADBlock b;
				CADSolid sol = new CADSolid();
				AConverter.OnCreate(sol);
				sol.Point = new DPoint(-1.0, 1.0/6.0, 0.0);
				sol.Point1 = DPoint.Empty;
				sol.Point2 = sol.Point;
				sol.Point3 = new DPoint(-1.0, -1.0/6.0, 0.0);
				sol.Color = DIMCLRD;
				b = new CADBlock();
				b.Name = CADConst.clArrowBlockNameObliqueStrokes;
				AConverter.Loads(sol);
				b.AddEntity(sol);
				AConverter.Loads(b);
				AConverter.GetSection(CADImport.FaceModule.ConvSection.Blocks).AddEntity(b);
			}
		}

		// block for the extension line end
		private void BuildArrowBlock(CADConverter a)
		{
			// Unit line from y -1/3 to -1, scaled by ExtLineExt in AddArrows2.
			if (a.BlockByName(CADConst.clDimExtensionLineBlockName) == null)
			{
				CADBlock b = new CADBlock();
				b.Name = CADConst.clDimExtensionLineBlockName;
				CADLine p = new CADLine();
				p.Color = DIMCLRD;
				p.Point = new DPoint(0.0, -1.0/3.0, 0.0);
				p.Point1 = new DPoint(0.0, -1.0, 0.0);
				b.AddEntity(p);
				a.OnCreate(b.Entities[0]);
				a.Loads(b.Entities[0]);

				a.GetSection(CADImport.FaceModule.ConvSection.Blocks).AddEntity(b);
				a.Loads(b);
			}
		}

		// execute dim
		private void PredoDimension(CADConverter AConverter)
		{
			// Must run first, because AngularDim reads the defPoint, angle and measuredLength it
			// sets.
			AngleCalculation();
			// Fresh corner array for this build; SetTextRotation fills it before any reader runs.
			arrowPoints = new DPoint[4];
			int i = 0;
			int intersections = 0;
			CADLine[] dimLines = new CADLine[4];
			DPoint Point1 = new DPoint();
			DPoint Point2 = new DPoint();
			DPoint[] b = new DPoint[2];
			double a = 0.0;
			double textWidth = 0.0;
			string tmpName, block2;
			bool TextCentered = false;
			CADDimensionStyle Style = this.Style;
			PointClassify Pressed = PointClassify.LEFT;
			// name
			if (BlockName == string.Empty || BlockName == null) 
			{
				// A new name is the dimension prefix plus the converter's revision counter, which
				// is then incremented so each new block is unique.
				tmpName = CADConst.clDimensionBlockNamePrefix + AConverter.revision.ToString();
				AConverter.revision++;
			} 
			else 
				tmpName = this.BlockName;
			// Geometry is built only when middlPoint differs from defPoint and the type is 0, 1,
			// 128 or 129.
			if (tmpName != string.Empty && !IsSpecDims()) 
			{
				// test standart 
				if (type == 0 || type == 1 || type == 128 || type == 129)
				{
					// create block
					if (BlockDefinition != null)
						ClearBlockEntities();
					else
					{
						// A reused block is emptied; a new one gets the name and is added to the
						// Blocks section.
						BlockDefinition = new CADBlock();
						BlockDefinition.Name = tmpName;
						AConverter.GetSection(CADImport.FaceModule.ConvSection.Blocks).AddEntity(BlockDefinition);
					}
					// setup diemension
					block2 = CADConst.clArrowBlockNameObliqueStrokes;
					// Arrow and extension-end blocks are created before AngularDim and AddArrows2
					// look them up by name.
					DimLNotch(AConverter);
					BuildDim(AConverter);
					BuildArrowBlock(AConverter);
					BlockDefinition.offset = DPoint.Empty;
					BlockDefinition.Color = CADConst.clByLayer;
					// define def points
					DefPointsLayer(AConverter);
					// define parametry
					AngularDim(AConverter, ref dimLines, ref Point1, Style, b, ref Pressed, ref block2, ref i, ref TextCentered, ref textWidth, ref intersections, ref Point2);
					// TextCentered and block2, set by CalcTextPlace, decide the arrow direction
					// and the arrow block.
					AddArrows2(dimLines, ref a, AConverter, TextCentered, Style, block2);
					AConverter.Loads(BlockDefinition);
					// The block already holds drawing coordinates, so the insert sits at the
					// origin.
					Point = DPoint.Empty;
				}
			}
			arrowPoints = null;
			// Setting bit 32 moves type out of {0, 1, 128, 129}, so a later call skips rebuilding;
			// the low bits AngleCalculation reads stay as they were.
			if ((type & 32) == 0)  type += 32;
		}
	
		// check dimensions
		private bool IsSpecDims()
		{
			// Compares only X and Y; after DefaultDims both are empty, so this returns true.
			return middlPoint.X == defPoint.X && middlPoint.Y == defPoint.Y;
		}
	}
}
