/*
 * Models a single-line CAD text entity. It stores the string, style, alignment codes, two
 * alignment points and font flags, and turns them into a placement matrix and bounding boxes when
 * Loaded runs. Loaded first resolves the style. Text carrying underline, overline or diameter
 * codes is handed to a child CADMText and the method returns. Otherwise control codes are decoded
 * and SHX layout is tried through LayoutShxText, MeasureShxText and ApplyFontMetrics, with the
 * TrueType glyph cache as the fallback. Each branch calls PrepareMatrix, then CalculateTextStart,
 * then multiplies scale, rotation and translation into transform. Because these steps rewrite
 * shared fields such as TextHeight, WidthScale, RotationAngle, TextBox and StartOffsetPoint, their
 * order matters.
 */
using System;
using System.Drawing;

namespace CADImport
{
	/// <summary>
	/// CADText - this class defines the "Text" entity.
	/// </summary>
	[Serializable ()]
	public class CADText : CADCustomVertex
	{
		// coordinate value of a point that is not defined
		private const double UndefinedCoord = -9.382356058112e+13;
		// horizontal alignment codes
		private const byte HAlignLeft = 0;
		private const byte HAlignCenter = 1;
		private const byte HAlignRight = 2;
		/// <summary>
		/// Aligned and Fit both stretch the text between Point and Point1; only Aligned also
		/// rescales the height.
		/// </summary>
		private const byte HAlignAligned = 3;
		private const byte HAlignMiddle = 4;
		private const byte HAlignFit = 5;
		// vertical alignment codes
		private const byte VAlignBaseline = 0;
		/// <summary>
		/// Every vertical switch below also treats code 4 like Top.
		/// </summary>
		private const byte VAlignBottom = 1;
		private const byte VAlignMiddle = 2;
		private const byte VAlignTop = 3;

		/// <summary>
		/// Defaults to "Arial" in the constructor; ChangeByStyle overwrites it from the style, and
		/// FontName returns it only when there is no style or the text sits inside an MText.
		/// </summary>
		internal string				BaseFontName;
		// copy of the bounding rectangle of the Text entity
		internal DRect				TextBox;
		// modified box, expanded by overline and underline
		internal DRect				ExtentBox;
		/// <summary>
		/// Set by AdjustUnderline; it stays zero unless the box tops differ by at least a twentieth
		/// of the text height.
		/// </summary>
		internal double				UnderlineShift;
		/// <summary>
		/// When true, the SHX branch measures ExtentBox from a fixed sample string and the TrueType
		/// branch keeps its separate ExtentBox; when false, AdjustUnderline may raise ExtentBox.top
		/// and the TrueType branch copies TextBox into ExtentBox.
		/// </summary>
		internal bool				UseSecondMetrics;
		/// <summary>
		/// Holds the HAlign* codes 0 to 5; Loaded resets it to 0 when Point1 is undefined.
		/// </summary>
		private byte				horizontalAlign = 0;
		// copy of the height of the Text entity
		internal double				TextHeight = 0;
		/// <summary>
		/// Child MText built by Loaded for underline, overline or diameter text; while set,
		/// ProcessEntity traverses it instead of this entity and Selected is forwarded to it.
		/// </summary>
		internal CADMText			mTextEntity;
		// Text's oblique angle
		internal float				ObliqueDegrees = 0;
		// angle of rotation of the Text entity
		internal float				RotationAngle = 0;
		// copy of the stretching factor
		internal float				WidthScale = 1;
		// the aligned start point of the Text entity
		internal DPoint				StartOffsetPoint;
		// Text style
		internal CADStyle			StyleRef;
		// Text string of the Text entity
		protected string			TextContent;
		internal byte				VerticalAlignCode = 0;
		// winFont is true when the style refers to a font in a file's style list
		// and within that entry a main font is defined as a TTF
		internal bool				WinFontFlag;
		internal bool				IsItalic;
		internal bool				IsBold;
		internal bool				IsUnderlined;
		internal bool				FlagOne;
		internal bool				IsStrikeoutSet;
		// secondary coordinates
		internal DPoint				firstPoint;
		// vector of extrusion (normal) Z
		private DPoint				extrusion;
		/// <summary>
		/// When true, Loaded neither resets the style nor decodes control codes, FontName ignores
		/// the style, and ChangeByStyle takes oblique angle and width factor from the style.
		/// </summary>
		internal bool				insideMTextFlag;
		/// <summary>
		/// Bit 0x02 marks backward text and bit 0x04 upside-down text; UpsideDown also ORs in the
		/// style's flags, Backward does not.
		/// </summary>
		private byte				generationFlags;
		/// <summary>
		/// Holds font metrics already scaled to TextHeight; the TrueType branch of Loaded creates
		/// it when it is null.
		/// </summary>
		internal BSplines.TextState	CacheData;
		private	Color				color = HeadVarStruct.DefaultValue.color;
		/// <summary>
		/// When set, CalculateTextStart multiplies WidthScale by the ratio of point distance to
		/// text width for Aligned and Fit text.
		/// </summary>
		internal bool				scaleByLength;
		// Unicode text
		internal string				unicodeContent;
		/// <summary>
		/// Set by the TrueType branch of Loaded, true only when unicodeContent ends up non-empty.
		/// </summary>
		internal bool				unicodeFlag;
		// in case of a SHX font - true; TTF - false
		internal bool				shxLoaded;
		// primary SHX font
		internal string				shxFontName;
		/// <summary>
		/// Passed as Town1 to the SHX layout calls; Loaded empties it whenever a Unicode string is
		/// routed to shxSecondaryText instead.
		/// </summary>
		internal string				shxPrimaryText;
		internal string				shxSecondaryText;
		/// <summary>
		/// Rebuilt from identity by PrepareMatrix and then multiplied up in Loaded; it maps font
		/// units to drawing coordinates and is what SHXMatrix returns.
		/// </summary>
		internal CADMatrix			transform;
		/// <summary>
		/// Read only by the double-valued CalculateStartPoint overload, which uses half of it as
		/// the Middle Y offset.
		/// </summary>
		internal float				charSpacing;
		// LineWeight
		internal double				lineWeight;
		internal int				spareInt = 0;

		// signs of the horizontal (X) and vertical (Y) direction and of the horizontal shift (Z)
		private DPoint directionSigns = new DPoint();
		/// <summary>
		/// Set by PrepareMatrix from the untransformed TextBox and passed to CalculateTextStart as
		/// the span for Middle alignment in the SHX branch.
		/// </summary>
		private double				verticalSpan;
		/// <summary>
		/// Advance minus right extent in drawing units, scaled by WidthScale; the Aligned case of
		/// CalculateTextStart adds it to the text length.
		/// </summary>
		internal double				rightGap;
		// "Left" in FontParams is usually positive
		internal	double			leftOffset = 0;
		/// <summary>
		/// Text height plus any glyph overshoot above the font's nominal top, measured from the
		/// base point.
		/// </summary>
		internal double				topOffset = 0;
		internal int				sequence = 0;
		internal bool				flagI = false;
		internal int				counter = 0;
		internal bool				flagK = false;

		// Names the 001 painter (CADPainter), the font settings (SHXFontsParameters) and the Obj*
		// editors (ObjText, ObjInsert) use for the members here.
		internal bool Bold { get { return IsBold; } set { IsBold = value; } }
		internal bool Oblique_Italic { get { return IsItalic; } set { IsItalic = value; } }
		/// <summary>
		/// Read-only aliases over the fields and properties below, so callers using these names see
		/// the same state.
		/// </summary>
		internal bool UsesWinFont { get { return WinFont; } }
		internal string UnicodeTextValue { get { return UnicodeText; } }
		internal CADMatrix Transform { get { return transform; } }
		internal string ShxTextSource { get { return shxPrimaryText; } }
		internal string ShxFallbackText { get { return shxSecondaryText; } }
		internal bool isInsertText { get { return insideMTextFlag; } set { insideMTextFlag = value; } }
		internal string textCharsets { get { return unicodeContent; } }
		internal string txtStyleName { get { return BaseFontName; } }
		/// <summary>
		/// Forwards unchanged to LayoutShxText, including the by-reference metrics.
		/// </summary>
		internal void CollectShxVertices(string text, string fallback, CADCollection<SHXVertex> list, ref FontParams fp) { LayoutShxText(text, fallback, list, ref fp); }
		
		/// <summary>
		/// Releases the child MText and the cached font state through CADConst.DisposeObject and
		/// drops the other references before the base class runs. AssignEntity copies the
		/// mTextEntity and CacheData references, so these objects may also be held by another
		/// CADText.
		/// </summary>
		public override void Dispose()
		{
			BaseFontName = null;
			CADConst.DisposeObject(mTextEntity);
			mTextEntity = null;
			this.StyleRef = null;
			this.TextContent = null;
			CADConst.DisposeObject(this.CacheData);
			this.CacheData = null;
			this.unicodeContent = null;
			this.shxFontName = null;
			this.shxPrimaryText = null;
			this.shxSecondaryText = null;
			this.transform = null;
			base.Dispose();
		}

		/// <summary>
		/// Setting the flag also selects or deselects the child MText, so both highlight together.
		/// </summary>
		public override Boolean Selected
		{
			get
			{
				return base.selected;
			}
			set
			{
				base.selected = value;
				if (this.mTextEntity != null)
					this.mTextEntity.Selected = value;
			}
		}
		
		/// <summary>
		/// Same field as Transform; BuildOutline reads it as the base of its vertex matrix.
		/// </summary>
		internal CADMatrix SHXMatrix
		{
			get
			{
				return this.transform;
			}
			set
			{
				this.transform = value;
			}
		}

		/// <summary>
		/// Copies state from another CADText after the base fields. mTextEntity, CacheData and
		/// StyleRef are shared by reference, while the matrix is cloned. Fields not listed here,
		/// such as ExtentBox, StartOffsetPoint, IsStrikeoutSet and directionSigns, keep this
		/// instance's values.
		/// </summary>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			if (source is CADText)
			{
				CADText ent = source as CADText;
				this.BaseFontName = ent.BaseFontName;
				this.TextBox = ent.TextBox;
				this.horizontalAlign = ent.horizontalAlign;
				this.TextHeight = ent.TextHeight;
				this.mTextEntity = ent.mTextEntity;
				this.ObliqueDegrees = ent.ObliqueDegrees;
				this.RotationAngle = ent.RotationAngle;
				this.WidthScale = ent.WidthScale;
				this.StartOffsetPoint = ent.StartOffsetPoint;
				this.StyleRef = ent.StyleRef;
				this.TextContent = ent.TextContent;
				this.VerticalAlignCode = ent.VerticalAlignCode;
				this.WinFontFlag = ent.WinFontFlag;
				this.IsItalic = ent.IsItalic;
				this.IsBold = ent.IsBold;
				this.IsUnderlined = ent.IsUnderlined;
				this.FlagOne = ent.FlagOne;
				this.firstPoint = ent.firstPoint;
				this.extrusion = ent.extrusion;
				this.insideMTextFlag = ent.insideMTextFlag;
				this.generationFlags = ent.generationFlags;
				this.CacheData = ent.CacheData;
				this.color = ent.color;
				this.unicodeContent = ent.unicodeContent;
				this.unicodeFlag = ent.unicodeFlag;
				this.shxLoaded = ent.shxLoaded;
				this.shxFontName = ent.shxFontName;
				this.shxPrimaryText = ent.shxPrimaryText;
				this.shxSecondaryText = ent.shxSecondaryText;
				if (ent.SHXMatrix != null)
				{
					this.SHXMatrix = (CADMatrix)ent.SHXMatrix.Clone();
				}
				// SHXMatrix and transform are one field, so this second unconditional clone
				// overwrites the first and needs the source's transform to be non-null.
				this.transform = (CADMatrix)ent.transform.Clone();
				this.charSpacing = ent.charSpacing;
				this.lineWeight = ent.lineWeight;
			}
		}
		// creates a marker with the code 10 at the second point
		internal override void AddMarkers(CADCollection<Professional.Marker> AList)
		{
			// No marker is added when CADImage.hft() returns true or when no list is supplied.
			if (CADImage.hft())
			{
				return;
			}
			if (AList == null)
			{
				return;
			}
			// The single marker sits at Point1, the second alignment point, with code 10.
			DPoint MarkerPoint = Point1;
			AList.Add(new Professional.Marker(this, 10, 0, MarkerPoint));
		}
		// this method is applied when the user changes entity's position in the drawing area
		public override bool ChangeEntity(double dx, double dy, double dz, CADConverter conv)
		{
			// Both alignment points move by the same delta, then conv.Loads rebuilds the boxes and
			// matrix from the new positions.
			DPoint p = Point1;
			p = new DPoint(p.X + dx, p.Y + dy, p.Z + dz);
			Point1 = p;
			p = Point;
			p = new DPoint(p.X + dx, p.Y + dy, p.Z + dz);
			Point = p;
			conv.Loads(this);

			return true;
		}

		public override double LineWeight
		{
			get
			{
				return lineWeight;
			}
			set
			{
				lineWeight = value;
			}
		}

		internal bool HasSecond
		{
			get
			{
				// The constructor sets Point1 to the UndefinedCoord sentinel on X and Y, so a new
				// text reports no second point until Point1 is assigned.
				return ((this.Point1.X != UndefinedCoord) && (this.Point1.Y != UndefinedCoord));
			}
		}
		// returned entity type: "Text"
		public override CADImport.EntityType EntType
		{
			get
			{
				return CADImport.EntityType.Text;
			}
		}
		// returns or sets text-string style
		public System.Drawing.FontStyle TextStyle
		{
			get
			{
				// Builds the System.Drawing style by OR-ing one flag per set boolean; for example,
				// bold plus underline gives Bold | Underline.
				System.Drawing.FontStyle iStyle = System.Drawing.FontStyle.Regular;
				if (IsBold)
				{
					iStyle |= System.Drawing.FontStyle.Bold;
				}
				if (IsItalic)
				{
					iStyle |= System.Drawing.FontStyle.Italic;
				}
				if (IsUnderlined)
				{
					iStyle |= System.Drawing.FontStyle.Underline;
				}
				if (IsStrikeoutSet)
				{
					iStyle |= System.Drawing.FontStyle.Strikeout;
				}
				return iStyle;
			}
			// The setter only turns flags on and never clears them; ChangeByStyle clears all four
			// explicitly for that reason.
			set
			{
				if ((value & System.Drawing.FontStyle.Bold) != 0)
				{
					this.IsBold = true;
				}
				if ((value & System.Drawing.FontStyle.Italic) != 0)
				{
					this.IsItalic = true;
				}
				if ((value & System.Drawing.FontStyle.Underline) != 0)
				{
					this.IsUnderlined = true;
				}
				if ((value & System.Drawing.FontStyle.Strikeout) != 0)
				{
					this.IsStrikeoutSet = true;
				}
			}
		}
		// name of the font being used
		public String FontName
		{
			get
			{
				// Outside an MText with a style present, the style's PrimaryFont wins, so a value
				// written through the setter is not what the getter returns.
				if (this.StyleRef == null || insideMTextFlag)
				{
					return BaseFontName;
				}
				return this.StyleRef.PrimaryFont;
			}
			set
			{
				BaseFontName = value;
			}

		}
		// is true when the text direction is from the right to the left
		public bool Backward
		{
			get
			{
				// Only the entity's own bit is tested here; the style's backward flag is combined
				// later in PrepareMatrix.
				return (((this.generationFlags & 0x02) != 0));
			}
		}
		// horizontal justification
		public Byte HAlign
		{
			get
			{
				return horizontalAlign;
			}
			set
			{
				horizontalAlign = value;
			}
		}
		// height of the text
		public double Height
		{
			get
			{
				return TextHeight;
			}
			set
			{
				TextHeight = value;
			}
		}

		// the oblique angle
		public float ObliqueAngle
		{
			get
			{
				return ObliqueDegrees;
			}
			set
			{
				// A value of 90 is stored as 0; any other value, including negative ones, is kept
				// as given.
				if (value == 90)
				{
					ObliqueDegrees = 0;
				}
				else
				{
					ObliqueDegrees = value;
				}
			}
		}
		// when the user changes text style the text geometry is recalculated
		public void ApplyStyle(CADStyle style)
		{
			// A null style is ignored. The oblique angle goes through ObliqueAngle, so 90 becomes
			// 0. Only fields are set here; boxes and matrix change when Loaded runs again.
			if (style != null)
			{
				this.ObliqueAngle = style.ObliqueAngle;
				this.Style = style;
				WidthScale = style.WidthFactor;
			}
		}
		// the rotation angle
		public float Rotation
		{
			get
			{
				return RotationAngle;
			}
			set
			{
				RotationAngle = value;
			}
		}
		// the stretching factor
		public float XScale
		{
			get
			{
				return WidthScale;
			}
			set
			{
				// A zero or negative factor is replaced by 1; for example, -2 stores 1 and 0.5
				// stores 0.5.
				if ((double)value > 0)
				{
					WidthScale = value;
				}
				else
				{
					WidthScale = 1;
				}
			}
		}
		// the aligned start point of the text
		public DPoint StartPoint
		{
			get
			{
				return StartOffsetPoint;
			}
		}
		// the text style
		public CADStyle Style
		{
			get
			{
				return StyleRef;
			}
			set
			{
				// A null style is ignored, so the previous style stays in place.
				if (value == null)
				{
					return;
				}
				StyleRef = value;
			}
		}
		// text string of the entity
		public String Text
		{
			get
			{
				return TextContent;
			}
			set
			{
				TextContent = CADConst.TruncateAtNull(value);
			}
		}

		// is true if the text is placed upside down
		public bool UpsideDown
		{
			get
			{
				if (this.StyleRef != null)
				{
					// Either the entity's or the style's 0x04 bit makes the text upside down.
					return (((this.generationFlags | this.StyleRef.TextGenFlags) & 0x04) != 0);
				}
				else
				{
					return (((this.generationFlags & 0x04) != 0));
				}
				
			}
		}
		// vertical justification
		public Byte VAlign
		{
			get
			{
				return VerticalAlignCode;
			}
			set
			{
				VerticalAlignCode = value;
			}
		}
		// is true when the style refers to a font in a file's style list
		// and within that entry a main font is defined as a TTF
		internal bool WinFont
		{
			get
			{
				return this.WinFontFlag;
			}
		}
		// the second alignment point
		public DPoint Point1
		{
			get
			{
				return this.firstPoint;
			}
			set
			{
				firstPoint = value;
			}
		}
		// vector of extrusion (normal) Z
		public DPoint Extrusion
		{
			get
			{
				return this.extrusion;
			}
			set
			{
				extrusion = value;
			}
		}
		// used for a Text entity that stays inside MText entity
		// in this case the entity plays a subordinate role
		public bool InsideMText
		{
			get
			{
				return this.insideMTextFlag;
			}
		}
		// Unicode version of the text
		public String UnicodeText
		{
			get
			{
				return this.unicodeContent;
			}
		}
		// returns true if the text stored in UnicodeText
		public bool IsUnicodeText
		{
			get
			{
				return this.unicodeFlag;
			}
		}
		// text generation flags: backward and upside down
		internal byte Generation
		{
			get
			{
				// The getter rebuilds the byte from the properties rather than the raw field:
				// backward only gives 2, both give 6. An upside-down flag on the style can
				// therefore appear here even when the setter wrote 0.
				return GetGeneration();
			}
			set
			{
				SetGeneration(value);
			}
		}
		// returns true if the text drawn by shx fonts
		public bool IsSHXFont
		{
			get
			{
				return this.shxLoaded;
			}
		}
		// is true when both UnicodeText and Text are empty
		internal bool IsEmpty
		{
			get
			{
				// A null string counts as empty; for example, TextContent "" with unicodeContent
				// "A" gives false.
				bool result = true;
				if (this.TextContent != null)
				{
					result = (this.TextContent.Length == 0);
				}
				if (unicodeContent != null)
				{
					result &= (unicodeContent.Length == 0);
				}
				return result;
			}
		}

		internal bool IsVoid
		{
			get
			{
				// Like IsEmpty but ignores whitespace, so "  " is void; Loaded returns early for
				// void text outside an MText, leaving TextBox as BadRect.
				bool res = true;
				if (TextContent != null)
				{
					res = (TextContent.Trim().Length == 0);
				}
				if (unicodeContent != null)
				{
					res &= (unicodeContent.Trim().Length == 0);
				}
				return res;
			}
		}

		internal override double Thickness
		{
			get
			{
				// Thickness reports the line weight value.
				return this.lineWeight;
			}
		}
		// box of the entity (extents)
		public override DRect Box
		{
			get
			{
				// DRect.BadRect until Loaded computes a box.
				return TextBox;
			}
		}
		// entity's color
		public override Color Color
		{
			get
			{
				return color;
			}
			set
			{
				color = value;
			}
		}

		public override string EntName
		{
			get
			{
				// The text string is appended to the base name, separated by a space.
				return base.EntName + " " + this.TextContent;
			}
		}
		// default constructor
		public CADText()
		{
			// Strings start empty rather than null, so the length checks in Loaded and IsEmpty
			// work before any text is assigned.
			TextContent = "";
			TextBox = DRect.BadRect;
			shxFontName = "";
			shxPrimaryText = "";
			shxSecondaryText = "";
			unicodeContent = "";
			insideMTextFlag = false;
			BaseFontName = "Arial";
			color = HeadVarStruct.DefaultValue.color;
			WidthScale = 1;
			// The sentinel X and Y make HasSecond false until a real second point is assigned.
			firstPoint = new DPoint(UndefinedCoord, UndefinedCoord, 0);
			// Default normal along +Z.
			extrusion = new DPoint(0, 0, 1);
			unicodeFlag = false;
			transform = new CADMatrix();
			sequence = 0;
			counter = 0;
			UnderlineShift = 0;
			flagK = false;
			flagI = false;
			UseSecondMetrics = false;
			scaleByLength = false;
		}

		/// <summary>
		/// Computes StartOffsetPoint from a text width al, a height ah and a span ae. The base
		/// point is VertexPoint for Left/Baseline and firstPoint otherwise. Center and Middle shift
		/// X by -al*WidthScale/2; for example, al 10 and WidthScale 1 give -5. Aligned and Fit
		/// replace the base with VertexPoint and scale by the ratio of point distance to al: a
		/// distance of 20 with al 10 doubles WidthScale, and for Aligned also the height. The
		/// offset is then rotated, moved to the base and extruded.
		/// </summary>
		private void CalculateStartPoint(double al, double ah, double ae)
		{
			StartOffsetPoint = DPoint.Empty;
			DPoint AStartPoint;
			if ((horizontalAlign | VerticalAlignCode) == 0)
			{
				AStartPoint = this.VertexPoint;
			}
			else
			{
				AStartPoint = this.firstPoint;
			}
			DPoint vct;
			float befa;
			switch (horizontalAlign)
			{
				case HAlignCenter:
				case HAlignMiddle:
					{
						StartOffsetPoint.X = (double)((-al) * WidthScale / 2);
						break;
					}
				case HAlignRight:
					{
						if (al > 0)
						{
							StartOffsetPoint.X = (double)((-al) * WidthScale);
						}
						break;
					}
			}
			if (al > 0)
			{
				if (horizontalAlign == HAlignAligned || horizontalAlign == HAlignFit)
				{
					AStartPoint = this.VertexPoint;
					vct = new DPoint(this.firstPoint.X - this.VertexPoint.X, this.firstPoint.Y - this.VertexPoint.Y, this.firstPoint.Z - this.VertexPoint.Z);
					befa = (float)(Math.Sqrt(CADMath.Sqr(vct.X) + CADMath.Sqr(vct.Y)) / (double)al);
					if (horizontalAlign == HAlignAligned)
					{
						TextHeight = TextHeight * befa;
						ah = (double)ah * befa;
					}
					WidthScale = WidthScale * befa;
					if (horizontalAlign == HAlignFit && VerticalAlignCode == VAlignBaseline)
					{
						this.RotationAngle = 0;
						// The rotation comes from Atan2 only when both components are nonzero; a
						// vertical vector gives 90 or, pointing down, 270, and a horizontal vector
						// leaves 0 whatever its sign.
						if (vct.X != 0 && vct.Y != 0)
						{
							this.RotationAngle = (float)(CADConst.ccv(Math.Atan2(vct.Y, vct.X)));
						}
						else if (vct.X == 0 && vct.Y != 0)
						{
							this.RotationAngle = (float)(90 + 180 * Convert.ToInt32(Math.Sign(vct.Y) == -1));
						}
						// For Fit on the baseline the width factor becomes the ratio itself,
						// discarding the style's factor.
						WidthScale = befa;
					}
					FlipUpsideDownText();

				}
			}
			switch (VerticalAlignCode)
			{
				case VAlignBaseline:
					{
						StartOffsetPoint.Y = 0;
						break;
					}
				case VAlignBottom:
					{
						StartOffsetPoint.Y = (double)(ah / 3.0f);
						break;
					}
				case VAlignMiddle:
					{
						StartOffsetPoint.Y = (double)(-ah / 2.0f);
						break;
					}
				case VAlignTop:
				case 4:
					{
						StartOffsetPoint.Y = (double)(-ah);
						break;
					}
			}
			// Middle overrides whatever the vertical switch chose with half of ae below the base.
			if (horizontalAlign == HAlignMiddle)
			{
				StartOffsetPoint.Y = -ae / 2;
			}
			// the point has rotated
			this.StartOffsetPoint = this.StartOffsetPoint.Rotate((double)RotationAngle);
			// the point has moved
			this.StartOffsetPoint = new DPoint((double)(this.StartOffsetPoint.X + AStartPoint.X), (double)(this.StartOffsetPoint.Y + AStartPoint.Y), AStartPoint.Z);
			if (DPoint.Extruded(extrusion))
			{
				CADConst.ccv(ref this.StartOffsetPoint, extrusion);
			}
		}

		// CADAttdef's Traverse calls this body directly (base.ProcessEntity).
		internal override void Traverse(CADConverter conv, CADEntityProc h, CADEntityProc st) { ProcessEntity(conv, h, st); }

		/// <summary>
		/// Nothing is emitted while the converter is busy or the entity is not visible in it. With
		/// a child MText, the callbacks see the MText's parts instead of this entity.
		/// </summary>
		internal void ProcessEntity(CADConverter conv, CADEntityProc h, CADEntityProc st)
		{
			if (conv.isBusy)
				return;
			if (!this.IsVisibleIn(conv))
			{
				return;
			}
			if (this.mTextEntity == null)
			{
				h(this);
			}
			else
			{
				mTextEntity.Traverse(conv, h, st);
			}
		}

		/// <summary>
		/// Applies only to TrueType text, and only when the text is both backward and upside down;
		/// it turns the rotation by 180 degrees, for example 200 to 20 or 30 to 210, while exactly
		/// 180 becomes 360.
		/// </summary>
		private void FlipUpsideDownText()
		{
			if (!this.shxLoaded)
			{
				if (this.Backward && this.UpsideDown)
				{
					if ((System.Convert.ToSingle(this.RotationAngle)) > 180.0f)
					{
						this.RotationAngle = this.RotationAngle - 180;
					}
					else
					{
						this.RotationAngle = this.RotationAngle + 180;
					}
				}
			}
		}

		/// <summary>
		/// Returns the text unchanged when the system default code page already matches. Otherwise
		/// it encodes with the given code page and turns each byte into the char of the same value,
		/// so a character encoded as two bytes becomes two chars.
		/// </summary>
		internal static string ConvertCodePage(string text, int codePage)
		{
			if (System.Text.Encoding.Default.CodePage == codePage)
				return text;
			
			System.Text.Encoding e = System.Text.Encoding.GetEncoding(codePage);
			byte[] str = e.GetBytes(text);
			string res = "";
			for (int i = 0; i < str.Length; i++)
			{
				res += System.Convert.ToChar(str[i]).ToString();
			}

			return res;
		}

		/// <summary>
		/// Returns its input unchanged; both SHX helpers pass Town1 through it.
		/// </summary>
		private string PrepareText(string str)
		{
			return str;
		}
				
		/// <summary>
		/// Fills aList with SHX vertices and the ref metrics in pa. With no explicit SHX font name
		/// and a style carrying shxTextStyle, the style's SHX definition and the drawing code page
		/// are used. An explicit shxFontName selects that font. Otherwise the style name is used,
		/// which needs StyleRef to be non-null. Without a converter nothing is added.
		/// </summary>
		internal void LayoutShxText(string Town1, string Town2, CADCollection<SHXVertex> aList, ref FontParams pa)
		{
			
			Town1 = PrepareText(Town1);
			if (this.converter != null)
			{
				if (shxFontName == "" && StyleRef != null && StyleRef.shxTextStyle != null)
				{
					SHXFont.BuildTextVertices(this.converter.SHXFonts, StyleRef.shxTextStyle, Town1, Town2, false, this.Backward, aList, this.TextStyle, ref pa.above, ref pa.below, ref pa.left, ref pa.bottom, ref pa.right, ref pa.top, this.converter.HeadStruct.CodePage);
				}
				else if (shxFontName != "")
				{
					SHXFont.MeasureFontText(this.converter.SHXFonts, shxFontName, Town1, Town2, false, this.Backward, aList, this.TextStyle, ref pa.above, ref pa.below, ref pa.left, ref pa.bottom, ref pa.right, ref pa.top);
				}
				else
				{
					SHXFont.LayoutStyledText(this.converter.SHXFonts, StyleRef.Name, Town1, Town2, aList, this.TextStyle, ref pa.above, ref pa.below, ref pa.left, ref pa.bottom, ref pa.right, ref pa.top);
				}
			}
		}

		/// <summary>
		/// Applies the matrix in row-vector form, x' = x*m00 + y*m10 + m30 and likewise for Y and
		/// Z; for example, an identity matrix translated by (3, 4) maps (1, 2) to (4, 6).
		/// </summary>
		private void AddPoint(CADCollection<DPoint> Points, CADMatrix _Matrix, CAD2DPoint vertex)
		{
			DPoint v = new DPoint(); 
			v.X = (vertex.X * (_Matrix)[0, 0]) + (vertex.Y * (_Matrix)[1, 0]) + (_Matrix)[3, 0];
			v.Y = (vertex.X * (_Matrix)[0, 1]) + (vertex.Y * (_Matrix)[1, 1]) + (_Matrix)[3, 1];
			v.Z = (vertex.X * (_Matrix)[0, 2]) + (vertex.Y * (_Matrix)[1, 2]) + (_Matrix)[3, 2];
			Points.Add(v);
		}

		/// <summary>
		/// This overload rounds X and Y to whole numbers with Math.Round, so 2.5 becomes 2 under
		/// banker's rounding, and sets Z to 0.
		/// </summary>
		private void AddPoint(CADCollection<DPoint> Points, CADMatrix _Matrix, SHXVertex vertex)
		{
			Points.Add(new DPoint(Math.Round(vertex.X * _Matrix[0, 0] + vertex.Y * _Matrix[1, 0] + _Matrix[3, 0]), Math.Round(vertex.X * _Matrix[0, 1] + vertex.Y * _Matrix[1, 1] + _Matrix[3, 1]), 0.0));
		}

		/// <summary>
		/// Replaces a bulged segment with 47 points. The included angle is 4*atan(bulge), split
		/// into 47 equal steps. rad2 moves the centre from the chord midpoint along the
		/// perpendicular. Each step rotates the previous point about that centre, starting from
		/// AEnd. For bulge 1 the angle is pi, rad2 is 0 and the centre is the chord midpoint.
		/// BuildOutline passes the current vertex as AStart and the previous one as AEnd, and only
		/// calls this with a nonzero bulge.
		/// </summary>
		private void AddArc(CADCollection<DPoint> Points, CADMatrix _Matrix, SHXVertex AStart, SHXVertex AEnd, bool dir)
		{
			double bang = 4.0 * Math.Atan(AStart.bulge) / (double)47;
			double cosb = Math.Cos(bang);
			double sinb = Math.Sin(bang);
			double rad2 = (1.0 / AStart.bulge - AStart.bulge) * 0.5;
			double cx = (AStart.X + AEnd.X - rad2 * (AStart.Y - AEnd.Y)) * 0.5;
			double cy = (AStart.Y + AEnd.Y + rad2 * (AStart.X - AEnd.X)) * 0.5;
			double X = AEnd.X;
			double Y = AEnd.Y;
			SHXVertex tsp = new SHXVertex();
			for (int i = 0; i < 47; i++)
			{
				tsp.X = cx + (X - cx) * cosb - (Y - cy) * sinb;
				tsp.Y = cy + (X - cx) * sinb + (Y - cy) * cosb;
				if (dir)
				{
					this.AddPoint(Points, _Matrix, tsp.pos);
				}
				else
				{
					this.AddPoint(Points, _Matrix, tsp);
				}
				X = tsp.X;
				Y = tsp.Y;
			}
		}
		/// <summary>
		/// Replays the SHX layout of the stored texts as point lists. Vertices are scaled so the
		/// font's above metric matches Height, then mapped through SHXMatrix and the optional
		/// caller matrix. With pCount null, each pen-down run becomes one collection in pList,
		/// using unrounded points. Any exception is swallowed, so pList keeps whatever strokes were
		/// built before it.
		/// </summary>
		internal void BuildOutline(SHXFontList SHXFonts, CADCollection<CADCollection<DPoint>> pList, CADMatrix _Matrix, System.Collections.ArrayList pCount)
		{
			if (pList == null)
			{
				return;
			}
			CADCollection<SHXVertex> lf = new CADCollection<SHXVertex>();
			FontParams gFP = new FontParams();

			try
			{
				this.LayoutShxText(this.shxPrimaryText, this.shxSecondaryText, lf, ref gFP);
				if (lf.Count > 0)
				{
					int fpLength = 0;
					int nct = 0;
					double gh = 0;
					CADCollection<DPoint> Points = null;
					CADMatrix IdMatrix = new CADMatrix();
					if (gFP.above != 0)
					{
						// For example, Height 2.5 and above 10 give a uniform scale of 0.25; a
						// zero above falls back to unit scale.
						gh = this.Height / gFP.above;
						IdMatrix = CADMatrix.StdMat(new DPoint(gh, gh, 1), DPoint.Empty);
					}
					else
					{
						IdMatrix = CADMatrix.StdMat(new DPoint(1, 1, 1), DPoint.Empty);
					}
					// Scale first, then the entity's transform, then the caller's matrix, composed
					// in that order.
					IdMatrix = CADMatrix.MatXMat(IdMatrix, this.SHXMatrix);
					if (_Matrix != null)
					{
						IdMatrix = CADMatrix.MatXMat(IdMatrix, _Matrix);
					}

					bool bla = pCount == null;
					if (bla)
					{
						Points = new CADCollection<DPoint>();
						pList.Add(Points);
						this.AddPoint(Points, IdMatrix, lf[0].pos);
					}

					SHXVertex lfi;
					SHXVertex lfim1;
					for (int i = 1; i < lf.Count; i++)
					{
						lfi = lf[i];
						lfim1 = lf[i - 1];
						// A pen-down vertex continues the current stroke, straight when its bulge
						// is zero and as an arc from the previous vertex otherwise.
						if (lfi.penDown)
						{
							if (lfi.bulge == 0)
							{
								if (bla)
								{
									this.AddPoint(Points, IdMatrix, lfi.pos);
								}
								else
								{
									this.AddPoint(Points, IdMatrix, lfi);
								}
							}
							else
							{
								this.AddArc(Points, IdMatrix, lfi, lfim1, bla);
							}
						}
						else
						{
							if (bla)
							{
								// On a pen-up move an empty stroke is reused, a single-point
								// stroke is discarded, and a longer one is closed by starting a
								// new collection.
								switch (Points.Count)
								{
									case 0:
										break;
									case 1:
										Points.Clear();
										break;
									default:
										Points = new CADCollection<DPoint>();
										pList.Add(Points);
										break;
								}
							}
							else
							{
								// Subtraction binds tighter than the shift, so this is (Count -
								// fpLength) >> 1; for example, 10 points after a mark of 4 give 3.
								nct = Points.Count - fpLength >> 1;
								if (nct > 1)
								{
									pCount.Add(nct);
									fpLength = Points.Count;
								}
								else
									Points.RemoveRange(fpLength, Points.Count - fpLength);
							}
							// The pen-up vertex becomes the first point of the next stroke.
							if (bla)
							{
								this.AddPoint(Points, IdMatrix, lfi.pos);
							}
							else
							{
								this.AddPoint(Points, IdMatrix, lfi);
							}
						}
					}
					// A trailing stroke with at most one point is emptied and removed from pList.
					if (bla)
					{
						if (Points.Count >= 0 && Points.Count <= 1)
						{
							Points.Clear();
							pList.RemoveAt(pList.Count - 1);
						}
					}
					else
					{
						nct = Points.Count - fpLength >> 1;
						if (nct > 1)
						{
							pCount.Add(nct);
						}
						else
							Points.RemoveRange(fpLength, Points.Count - fpLength);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		// measures a vector version of the text entity
		internal void MeasureShxText(string Town1, string Town2, CADCollection<SHXVertex> aList, ref FontParams pa)
		{
			// Uses the same three-way font choice as LayoutShxText but also fills width, height
			// and the advance after the text, and does not pass the backward flag.
			Town1 = PrepareText(Town1);
			if (this.converter != null)
			{
				if (shxFontName == "" && StyleRef != null && StyleRef.shxTextStyle != null)
				{
					SHXFont.MeasureStyleText(this.converter.SHXFonts, StyleRef.shxTextStyle, Town1, Town2, false, this.TextStyle, ref pa.above, ref pa.below, ref pa.width, ref pa.height, ref pa.left, ref pa.bottom, ref pa.right, ref pa.top, ref pa.after, this.converter.HeadStruct.CodePage);
				}
				else if (shxFontName != "")
				{
					SHXFont.MeasureNamedFont(this.converter.SHXFonts, shxFontName, Town1, Town2, false, this.TextStyle, ref pa.above, ref pa.below, ref pa.width, ref pa.height, ref pa.left, ref pa.bottom, ref pa.right, ref pa.top, ref pa.after);
				}
				else
				{
					SHXFont.MeasureStyle(this.converter.SHXFonts, StyleRef.Name, Town1, Town2, false, this.TextStyle, ref pa.above, ref pa.below, ref pa.width, ref pa.height, ref pa.left, ref pa.bottom, ref pa.right, ref pa.top, ref pa.after);
				}
			}
		}

		/// <summary>
		/// Scales the measured metrics by gk = TextHeight / above into CacheData.Font. For example,
		/// height 2.5 and above 10 give 0.25, so right 40 becomes 10. dx is the scaled advance
		/// minus right. dy is top minus above, and any value under 1e-6, negatives included,
		/// becomes 0.
		/// </summary>
		internal void ApplyFontMetrics(FontParams ps)
		{
			if (this.CacheData != null)
			{
				double gk = this.TextHeight / ps.above;
				this.CacheData.Font.above = ps.above * gk;
				this.CacheData.Font.below = ps.below * gk;
				this.CacheData.Font.width = ps.width * gk;
				this.CacheData.Font.height = ps.height * gk;
				this.CacheData.Font.top = ps.top * gk;
				this.CacheData.Font.left = ps.left * gk;
				this.CacheData.Font.bottom = ps.bottom * gk;
				this.CacheData.Font.right = ps.right * gk;
				this.CacheData.Font.dx = ps.after * gk - this.CacheData.Font.right;
				this.CacheData.Font.dy = this.CacheData.Font.top - this.CacheData.Font.above;
				if (this.CacheData.Font.dy < 0.000001)
				{
					this.CacheData.Font.dy = 0;
				}
			}
		}

		public override void Loaded(CADConverter AConverter)
		{
			// The base runs first so layer and converter state are in place before the text is
			// rebuilt.
			base.Loaded(AConverter);
			if (this.mTextEntity != null)
			{
				// The child MText is dropped on every load, so a reload rebuilds it from the
				// current text.
				this.mTextEntity = null;
			}
			this.shxLoaded = false;
			if (this.StyleRef == null)
			{
				// Text without a style falls back to the converter's standard style before
				// ChangeByStyle dereferences it.
				this.Style = AConverter.StyleByName(CADConst.StandardStyleName);
			}
			if (!this.insideMTextFlag)
			{
				// Outside an MText the Unicode text is regenerated and the style reapplied; MText
				// children keep what their parent set.
				this.unicodeContent = "";
				ChangeByStyle(this.StyleRef);
			}
			bool hasDiameterSign = false;
			// Percent-code replacements and the diameter check run only in Import mode.
			if (AConverter.ImportMode == ImportMode.Import)
			{
				this.TextContent = TextContent.Replace("%%127", "?");
				this.TextContent = TextContent.Replace("%%128", "€");
				this.TextContent = TextContent.Replace("%%176", "°");

				this.TextContent = TextContent.Replace("%%179", "?");
				this.TextContent = TextContent.Replace("%%220", "U");

				hasDiameterSign = TextContent.Contains("\\U+2205") || TextContent.Contains("\\U+00D8");
			}
			// underline, overline and the diameter sign in single text are created by special MText
			if (hasDiameterSign || !InsideMText && (TextContent.ToUpper().Contains("%%U") || TextContent.ToUpper().Contains("%%O")))
			{
				FlipUpsideDownText();
				mTextEntity = new CADMText();
				AConverter.OnCreate(mTextEntity);
				mTextEntity.Style = StyleRef;
				mTextEntity.ScaleFactor2 = new DPoint(WidthScale, 1, 1);
				// The MText is anchored at VertexPoint for baseline Left, Aligned or Fit, and at
				// firstPoint otherwise, matching the base point CalculateTextStart would choose.
				if (VerticalAlignCode == 0 && (horizontalAlign == 0 || horizontalAlign == 3 || horizontalAlign == 5))
				{
					mTextEntity.VertexPoint = this.VertexPoint;
				}
				else
				{
					mTextEntity.VertexPoint = this.firstPoint;
				}
				// add the extrusion vector
				CADExtrusion.DoExtrusion(ref mTextEntity.VertexPoint, extrusion);
				mTextEntity.ExtrusionVector = extrusion;
				mTextEntity.SetAngle(RotationAngle);
				mTextEntity.Color = color;
				mTextEntity.Height = TextHeight;
				mTextEntity.TextEntity = this;
				mTextEntity.Align = 10;

				// these symbols are written differently
				mTextEntity.Text = this.TextContent;
				mTextEntity.Layer = this.Layer;
				mTextEntity.Text = CADConst.ccv(mTextEntity.Text, "%%u", "\\L", "\\l");
				mTextEntity.Text = CADConst.ccv(mTextEntity.Text, "%%o", "\\O", "\\o");
				mTextEntity.LineWeightValue = this.lineWeight;
				// The first Loads builds the MText block, so its first entity, which must exist
				// and be a CADText, supplies leftOffset and the box used for the offsets below.
				AConverter.Loads(mTextEntity);
				this.leftOffset = ((this.mTextEntity.Block.Entities[0]) as CADText).leftOffset * this.WidthScale;

				// Every block entity is cast to CADText and given this entity's alignment codes.
				foreach (CADText entity in this.mTextEntity.Block.Entities)
				{
					entity.horizontalAlign = this.horizontalAlign;
					entity.VerticalAlignCode = this.VerticalAlignCode;
				}
				double angl = mTextEntity.Angle * Math.PI / 180;
				switch (horizontalAlign)
				{
					case HAlignRight:
						{
							// The full width is divided by WidthScale, the X factor given in
							// ScaleFactor2; for example, width 12 with factor 2 shifts by 6.
							mTextEntity.Block.Offset = mTextEntity.Block.Offset + new DPoint((double)(mTextEntity.Box.Width / WidthScale), 0, 0);
							break;
						}
					case HAlignCenter:
						{
							mTextEntity.Block.Offset = mTextEntity.Block.Offset + new DPoint((double)(mTextEntity.Box.Width / WidthScale / 2), 0, 0);
							break;
						}
				}
				switch (VerticalAlignCode)
				{
					case VAlignBaseline:
						{
							// corrections are needed to get the locating point in accordance with AutoCAD
							mTextEntity.Block.Offset = mTextEntity.Block.Offset - new DPoint(0, mTextEntity.SpareValue, 0);
							if (horizontalAlign == HAlignMiddle)
							{
								mTextEntity.Block.Offset = mTextEntity.Block.Offset + new DPoint((Point1.X - Point.X - leftOffset) / WidthScale, (Point1.Y - Point.Y), 0);
							}
							break;
						}
					case VAlignBottom:
						{
							// Drops the block by the box height minus the rise of the width along
							// the angle; for example, height 7, width 10 at 30 degrees drop it by
							// 2.
							mTextEntity.Block.Offset = mTextEntity.Block.Offset - new DPoint(0, (mTextEntity.Box.Height - Math.Abs(mTextEntity.Box.Width * Math.Sin(angl))), 0);
							break;
						}
					case VAlignMiddle:
						{
							mTextEntity.Block.Offset = mTextEntity.Block.Offset - new DPoint(0, mTextEntity.Height / 2, 0);
							break;
						}
				}
				// The second Loads applies the offsets; the box comes from the MText and the
				// method returns before any glyph layout.
				AConverter.Loads(mTextEntity);
				TextBox = mTextEntity.ExtentRect;
				return;
			}
			if (!this.insideMTextFlag)
			{
				// Control codes in TextContent are decoded into unicodeContent, only for text that
				// is not inside an MText.
				AConverter.importState.DecodeControlCodes(this.TextContent, this.WinFontFlag, ref this.unicodeContent, this, AConverter.SHXSettings.UseSHXFonts);
			}
			// With nothing decoded, the raw string is used as the Unicode text.
			if (this.unicodeContent.Length == 0)
			{
				this.unicodeContent = this.Text;
			}
			// Without a second point every alignment collapses to Left/Baseline, since the other
			// modes need Point1.
			if (!(this.HasSecond))
			{
				horizontalAlign = 0;
				VerticalAlignCode = 0;
			}
			this.Converter = AConverter;
			if (this.Layer == null)
			{
				this.Layer = AConverter.LayerByName("0");
			}
			TextBox = DRect.BadRect;
			// Void text outside an MText keeps TextBox as BadRect and gets no layout.
			if (this.IsVoid && (!this.InsideMText))
			{
				return;
			}

			// Unicode-text
			string aSHXFont1 = "";
			string AText2 = "";
			string uniText = "";
			string aFontName;
			FontStyle aFontStyle;
			FontParams fFontParams;
			// SHX layout is tried only with a style, a non-TrueType font, SHX enabled and at least
			// one font search path.
			if (StyleRef != null && !WinFontFlag && AConverter.SHXSettings.UseSHXFonts && (AConverter.SHXFonts.SearchPath.Count != 0))
			{
				AText2 = Text; // extended ascii-string
				aSHXFont1 = shxFontName;
				fFontParams = new FontParams();
				if (aSHXFont1 == "")
				{
					aSHXFont1 = StyleRef.PrimaryFont;
				}
				shxPrimaryText = AText2;
				uniText = "";
				// For a Unicode SHX font or a style with a big font, the decoded Unicode text is
				// chosen, with one fixed substitution between two CADConst letter sets when the
				// font is Arial.
				if (SHXFont.IsUnicodeSHX(AConverter.SHXFonts, aSHXFont1) || StyleRef.bigFontFile.Length > 0)
				{
					if (AText2 == CADConst.CyrillicCapitalLetters && BaseFontName == CADConst.ArialFamilyName)
					{
						uniText = CADConst.LatinCapitalLetters;
					}
					else
					{
						uniText = unicodeContent;
					}
					// Without a big font and without Unicode text, the bytes are re-read through
					// the drawing code page when one is set, or the raw text is used.
					if (StyleRef.bigFontFile.Length == 0 && uniText.Length == 0)
					{
						if (AConverter.CodePage != 0)
						{
							uniText = ConvertCodePage(AText2, this.Converter.CodePage);
							if (uniText.Length == 0)
							{
								uniText = AText2;
							}
						}
						else
						{
							uniText = TextContent;
						}
					}
				}
				else
				{
					if (unicodeContent.Length > 0)
					{
						shxPrimaryText = unicodeContent;
					}
					shxSecondaryText = "";
				}
				// Any Unicode text moves into the secondary slot and empties the primary slot, so
				// the layout sees only one source.
				if (uniText.Length > 0)
				{
					shxPrimaryText = "";
					shxSecondaryText = uniText;
				}
				var bswj = new CADCollection<SHXVertex>();
				try
				{
					// Measuring runs only when layout produced vertices; errors are swallowed, and
					// the finally block clears the scratch list either way.
					this.LayoutShxText(shxPrimaryText, shxSecondaryText, bswj, ref fFontParams);
					if (bswj.Count != 0)
					{
						MeasureShxText(shxPrimaryText, shxSecondaryText, bswj, ref fFontParams);
						this.ApplyFontMetrics(fFontParams);
						// calculate the size
						double sfpy = (this.TextHeight / fFontParams.above);
						TextBox = new DRect(
							  fFontParams.left * sfpy,
							  fFontParams.top * sfpy,
							  0,
							  (fFontParams.right * sfpy),
							  (fFontParams.bottom * sfpy),
							  0
							  );
						shxLoaded = true;
						rightGap = (fFontParams.after - fFontParams.right) * sfpy * this.WidthScale;
						leftOffset = (fFontParams.left * sfpy) * this.WidthScale;
						// the distance to the uppermost border of a text's point - base
						topOffset = this.TextHeight + (sfpy * (fFontParams.top - fFontParams.above) * Convert.ToInt32(fFontParams.above < fFontParams.top));

						// Must run before CalculateTextStart, because it sets directionSigns and
						// verticalSpan from the still-untransformed TextBox.
						this.PrepareMatrix();
						// the extent box is expanded if text is underlined, overlined, striked
						if (this.UseSecondMetrics)
						{
							bswj.Clear();
							// Lays out and measures a fixed sample string to take top and bottom
							// for the extent box, reusing fFontParams.
							this.LayoutShxText("Qhy", "Qhy", bswj, ref fFontParams);
							this.MeasureShxText("Qhy", "Qhy", bswj, ref fFontParams);
							ExtentBox = new DRect(
						TextBox.left,
						(fFontParams.top * sfpy),
						0,
						TextBox.right,
						(fFontParams.bottom * sfpy),
						0
					  );
						}
						else
						{
							// del1 adds the gap when above exceeds top, del adds 2 when bottom is
							// positive, and del2 adds two thirds of bottom for underlined text;
							// all are in font units before scaling.
							double del1 = (fFontParams.above - fFontParams.top) * Convert.ToInt32(fFontParams.above > fFontParams.top);
							double del = Convert.ToInt32(fFontParams.bottom > 0) * 2;
							double del2 = Math.Abs(fFontParams.bottom * 2 / 3 * Convert.ToInt32(IsUnderlined));
							ExtentBox = new DRect(
								TextBox.left,
								((fFontParams.bottom + fFontParams.height + del1) * sfpy),
								0,
								TextBox.right,
								((fFontParams.bottom - del - del2) * sfpy),
								0);
						}
						this.AdjustUnderline();
						// Left offset, width and height are signed by directionSigns, so backward
						// or upside-down text measures in the flipped direction.
						this.CalculateTextStart((TextBox.left) * directionSigns.X, (TextBox.Width) * directionSigns.X, TextHeight * directionSigns.Y, verticalSpan, directionSigns, 0);
						transform = CADMatrix.MatXMat(transform, CADMatrix.StdMat(new DPoint(WidthScale, 1, 1), DPoint.Empty));
						// The rotation sign flips when exactly one of the X and Y signs is
						// negative.
						transform = CADMatrix.MatXMat(transform, CADExtrusion.MatFromExtr(extrusion, (float)(directionSigns.X * directionSigns.Y * RotationAngle)));
						// Last step: flip by the direction signs and move the origin to
						// StartOffsetPoint.
						transform = CADMatrix.MatXMat(transform, CADMatrix.StdMat(new DPoint(directionSigns.X, directionSigns.Y, 1), StartOffsetPoint));

						this.TextBox.TransRectCorners(transform);
						this.ExtentBox.TransRectCorners(transform);
					}
				}
				catch (Exception)
				{

				}
				finally
				{
					bswj.Clear();
				}
			}
			// TrueType fonts
			if ((!shxLoaded) | (DRect.IsBadRect(TextBox)))
			{
				// The TrueType path runs when SHX was not used or did not yield a box. Its Unicode
				// text swaps the empty-set sign for Ø.
				unicodeContent = unicodeContent.Replace(char.Parse("∅"), 'Ø');
				if (TextContent.IndexOf(CADConst.CyrillicCapitalLetters) == -1 || FontName != CADConst.ArialFamilyName)
				{
					if (unicodeContent.Length == 0 && converter.CodePage != 0)
					{
						unicodeContent = this.TextContent;
					}
				}
				// BaseFontName is read only after this call, so the font the settings choose is
				// the one looked up.
				AConverter.SHXSettings.GetFontName(this);
				aFontName = this.BaseFontName;
				aFontStyle = this.TextStyle;
				this.unicodeFlag = false;
				if (unicodeContent.Length > 0)
				{
					this.unicodeFlag = true;
				}
				// The cache is keyed by font name and style; ReloadFont evicts the same key.
				var ttfFont = GlyphRendering.TextDefaults.SharedCache[aFontName, aFontStyle];
				ttfFont.PrepareGlyphs(this.UnicodeText);
				// ah scales glyph units by TextHeight times the font's Spacing over a fixed
				// divisor.
				double ah = TextHeight * ttfFont.Spacing / 5472;
				PrepareMatrix();
				this.shxLoaded = false;
				this.transform = CADMatrix.MatXMat(transform, CADMatrix.StdMat(new DPoint(WidthScale * ah, ah, 1), DPoint.Empty));
				FontParams sSegmentationFP = new FontParams();
				// This first measurement applies only flip, shear and scale, so the width taken
				// from it is free of rotation and placement.
				TextBox = ttfFont.amb(unicodeContent, transform, ref sSegmentationFP);
				TransformBox(ref TextBox, transform);
				if (this.CacheData != null)
				{
					this.CacheData.Font = sSegmentationFP;
				}

				double wid;
				// calculates the length of a text string
				wid = TextBox.right - TextBox.left;
				// Width is divided by WidthScale unless it is near zero; for example, width 12
				// with factor 2 gives 6.
				if (Math.Abs(WidthScale) > 0.000001)
				{
					wid = wid / WidthScale;
				}
				// al is 0 and koef is 1 here, so Middle alignment also subtracts TextBox.bottom.
				this.CalculateTextStart(0, directionSigns.X * wid, directionSigns.Y * TextHeight, TextBox.Height, directionSigns, 1);				

				this.transform = CADMatrix.MatXMat(this.transform, CADExtrusion.MatFromExtr(this.extrusion, (float)(directionSigns.X * directionSigns.Y * RotationAngle)));
				this.transform = CADMatrix.MatXMat(this.transform, CADMatrix.StdMat(new DPoint(directionSigns.X, directionSigns.Y, 1), StartOffsetPoint));
				// The final measurement with the full matrix produces the box and stores its
				// metrics in CacheData, which is created if absent.
				if (CacheData != null)
				{
					TextBox = ttfFont.amb(this.unicodeContent, this.transform, ref CacheData.Font);
				}
				else
				{
					this.CacheData = new BSplines.TextState();
					this.CacheData.Font = new FontParams();
					TextBox = ttfFont.amb(this.unicodeContent, this.transform, ref this.CacheData.Font);
				}
				this.ExtentBox = ttfFont.amb(TextBox);
				TransformBox(ref TextBox, this.transform);
				TransformBox(ref ExtentBox, this.transform);
				AdjustUnderline();
				// Without second metrics, the extent box is simply the text box.
				if (!this.UseSecondMetrics)
				{
					ExtentBox = TextBox;
				}
			}
		}

		/// <summary>
		/// If the text box reaches higher than the extent box, half the difference becomes the
		/// underline shift and the extent top is raised; for example, tops 5 and 4 with height 2.5
		/// give 0.5, which is kept because it is at least 0.125. Underlined text then takes the
		/// larger of that shift and the bottom gap, and the text bottom drops to the extent bottom.
		/// </summary>
		private void AdjustUnderline()
		{
			if (TextBox.top > ExtentBox.top && !this.UseSecondMetrics)
			{
				UnderlineShift = (TextBox.top - ExtentBox.top) / 2;
				ExtentBox.top = TextBox.top;
				if (UnderlineShift < (TextHeight / 20))
				{
					UnderlineShift = 0;
				}
			}
			if (IsUnderlined)
			{
				if (UnderlineShift > 0)
				{
					double olower = TextBox.bottom - ExtentBox.bottom;
					UnderlineShift = olower > UnderlineShift ? olower : UnderlineShift;
				};
				TextBox.bottom = ExtentBox.bottom;
			}
		}

		/// <summary>
		/// Besides moving the corners, this flattens Z to the matrix's translation Z.
		/// </summary>
		private void TransformBox(ref DRect bbBox, CADMatrix xf)
		{
			bbBox.TransRectCorners(xf);
			bbBox.ZMin = xf[3, 2];
			bbBox.ZMax = xf[3, 2];
		}

		/// <summary>
		/// Computes StartOffsetPoint with al as left offset, ah as signed width, ae as signed
		/// height, aheight as Middle span and vdir as direction signs. koef is 0 for SHX and 1 for
		/// TrueType. Baseline Left, Aligned and Fit start from Point; all other combinations start
		/// from Point1.
		/// </summary>
		private void CalculateTextStart(double al, double ah, double ae, double aheight, DPoint vdir, int koef)
		{
			StartOffsetPoint = DPoint.Empty;
			DPoint AStartPoint;
			DPoint cPoint;
			double bb;
			double ba;
			bool cond = horizontalAlign == HAlignLeft || horizontalAlign == HAlignAligned || horizontalAlign == HAlignFit;
			if (cond && VerticalAlignCode == VAlignBaseline)
			{
				AStartPoint = this.Point;
				if (ah > 0 && (horizontalAlign == HAlignAligned || horizontalAlign == HAlignFit))
				{
					cPoint = new DPoint(this.Point1.X - this.Point.X,
						this.Point1.Y - this.Point.Y,
						this.Point1.Z - this.Point.Z);
					bb = Math.Sqrt(CADMath.Sqr(cPoint.X) + CADMath.Sqr(cPoint.Y));
					if (horizontalAlign == HAlignAligned)
					{
						// Length is width times factor plus the side gaps, without the right gap
						// when that overshoots or leftOffset is 0. For example, ah 10, factor 1,
						// leftOffset 0, distance 20 give a ratio of 2, doubling height and box
						// width.
						ba = (ah * WidthScale + leftOffset + rightGap);
						if (ba > bb || leftOffset == 0)
						{
							ba -= rightGap;
						}
						ba = bb / ba;
						this.TextHeight = this.TextHeight * ba;
						ae = ae * ba;
						this.TextBox.Width = this.TextBox.Width * ba;
					}
					if (this.scaleByLength)
					{
						this.WidthScale *= (float)(bb / ah);
					}
					if (horizontalAlign == HAlignFit)
					{
						this.RotationAngle = 0;
						if (cPoint.X != 0 && cPoint.Y != 0)
						{
							this.RotationAngle = (float)(CADConst.ccv(Math.Atan2(cPoint.Y, cPoint.X)));
						}
						else if (cPoint.X == 0 && cPoint.Y != 0)
						{
							this.RotationAngle = (float)(90 + 180 * System.Convert.ToSingle(Sign(cPoint.Y) == -1));
						}
						// For Fit the factor becomes distance / (ah + al), but only when smaller
						// than the current one, or always for attribute definitions; for example,
						// distance 20 and ah 10 cap a factor of 3 at 2.
						bb = bb / (ah + al);
						if (this.EntType == EntityType.Attdef || (double)this.WidthScale > bb)
						{
							this.WidthScale = (float)bb;
						}
					}
					this.FlipUpsideDownText();
				}
			}
			else
			{
				AStartPoint = this.Point1;
				switch (horizontalAlign)
				{
					case HAlignCenter:
					case HAlignMiddle:
						{
							// With vdir.Z -1, as PrepareMatrix sets for forward text, ah 10 and
							// factor 1 give -5.
							StartOffsetPoint.X = (double)(vdir.Z * ah * WidthScale / 2);
							break;
						}
					case HAlignRight:
						{
							// No shift is applied when the width is negative while the horizontal
							// sign is positive.
							if (ah < 0 && vdir.X > 0)
							{
							}
							else
							{
								StartOffsetPoint.X = (double)(vdir.Z * ah * WidthScale);
							}
							break;
						}
				}
			}
			switch (VerticalAlignCode)
			{
				case VAlignBaseline:
					{
						StartOffsetPoint.Y = 0;
						break;
					}
				case VAlignBottom:
					{
						StartOffsetPoint.Y = (double)(ae / 3.0f);
						break;
					}
				case VAlignMiddle:
					{
						StartOffsetPoint.Y = (double)(-ae / 2.0f);
						break;
					}
				case VAlignTop:
				case 4:
					{
						StartOffsetPoint.Y = (double)(-ae);
						break;
					}
			}
			if (horizontalAlign == HAlignMiddle)
			{
				// Middle ignores the vertical code, using half the span plus the text bottom when
				// koef is 1.
				StartOffsetPoint.Y = -aheight / 2 - TextBox.bottom * koef;
			}
			if (insideMTextFlag)
			{
				// Inside an MText the left offset is applied in the opposite direction.
				al = -al;
			}
			// The left offset shifts X only for the Point1-based modes; for example, al 0.5 and
			// factor 2 subtract 1.
			StartOffsetPoint.X = StartOffsetPoint.X - al * WidthScale * Convert.ToInt32(!cond);
			// the point has rotated
			StartOffsetPoint = StartOffsetPoint.Rotate((double)RotationAngle);
			// the point has moved
			StartOffsetPoint = new DPoint((double)(StartOffsetPoint.X + AStartPoint.X), (double)(StartOffsetPoint.Y + AStartPoint.Y), AStartPoint.Z);
			if (DPoint.Extruded(this.Extrusion))
			{
				CADConst.ccv(ref StartOffsetPoint, this.Extrusion);
			}
		}
		// expands the rectangle by the transformed point
		public void ExpR(double x, double y, CADMatrix matrix, ref DRect r)
		{
			// Maps the point through the matrix and grows r to include it.
			DPoint p = new DPoint(x, y, 0);
			p = matrix.PtXMat(p);
			r.Expand(p);
		}

		/// <summary>
		/// atr is replaced by the rectangle grown from DRect.BadRect over its four transformed
		/// corners.
		/// </summary>
		private void TransformBoxCorners(ref DRect atr, CADMatrix _Matrix)
		{
			DRect r = DRect.BadRect;
			this.ExpR(atr.left, atr.top, _Matrix, ref r);
			this.ExpR(atr.left, atr.top, _Matrix, ref r);
			this.ExpR(atr.left, atr.bottom, _Matrix, ref r);
			this.ExpR(atr.left, atr.bottom, _Matrix, ref r);
			this.ExpR(atr.right, atr.top, _Matrix, ref r);
			this.ExpR(atr.right, atr.top, _Matrix, ref r);
			this.ExpR(atr.right, atr.bottom, _Matrix, ref r);
			this.ExpR(atr.right, atr.bottom, _Matrix, ref r);
			atr = r;
		}

		/// <summary>
		/// Same steps as the first overload, except that X offsets take their sign from vdir.Z,
		/// Aligned and Fit start from Point, and Middle uses charSpacing.
		/// </summary>
		private void CalculateStartPoint(double al, double ah, double ae, DPoint vdir)
		{
			StartOffsetPoint = DPoint.Empty;
			DPoint AStartPoint;
			if ((horizontalAlign | VerticalAlignCode) == 0)
			{
				AStartPoint = this.VertexPoint;
			}
			else
			{
				AStartPoint = this.firstPoint;
			}
			DPoint vct;
			double bli;
			switch (horizontalAlign)
			{
				case HAlignCenter:
				case HAlignMiddle:
					{
						StartOffsetPoint.X = (double)(vdir.Z * al * WidthScale / 2);
						break;
					}
				case HAlignRight:
					{
						if (al < 0 && vdir.X > 0)
						{
						}
						else
						{
							StartOffsetPoint.X = (double)(vdir.Z * al * WidthScale);
						}
						break;
					}
			}
			if (al > 0)
			{
				if (horizontalAlign == HAlignAligned || horizontalAlign == HAlignFit)
				{
					AStartPoint = this.Point;
					vct = new DPoint(this.firstPoint.X - this.VertexPoint.X, this.firstPoint.Y - this.VertexPoint.Y, this.firstPoint.Z - this.VertexPoint.Z);
					bli = Math.Sqrt(CADMath.Sqr(vct.X) + CADMath.Sqr(vct.Y)) / al;
					if (horizontalAlign == HAlignAligned)
					{
						TextHeight = TextHeight * bli;
						ah = ah * bli;
					}
					WidthScale = (float)(WidthScale * bli);
					if (horizontalAlign == HAlignFit && VerticalAlignCode == VAlignBaseline)
					{
						this.RotationAngle = 0;
						if (vct.X != 0 && vct.Y != 0)
						{
							this.RotationAngle = (float)(CADConst.ccv(Math.Atan2(vct.Y, vct.X)));
						}
						else if (vct.X == 0 && vct.Y != 0)
						{
							this.RotationAngle = (float)(90 + 180 * System.Convert.ToSingle(Sign(vct.Y) == -1));
						}
						WidthScale = (float)bli;
					}
					this.FlipUpsideDownText();
				}
			}
			switch (VerticalAlignCode)
			{
				case VAlignBaseline:
					{
						StartOffsetPoint.Y = 0;
						break;
					}
				case VAlignBottom:
					{
						StartOffsetPoint.Y = (double)(ah / 3.0f);
						break;
					}
				case VAlignMiddle:
					{
						StartOffsetPoint.Y = (double)(-ah / 2.0f);
						break;
					}
				case VAlignTop:
				case 4:
					{
						StartOffsetPoint.Y = (double)(-ah);
						break;
					}
			}
			if (horizontalAlign == HAlignMiddle)
			{
				StartOffsetPoint.Y = -charSpacing / 2;
			}
			// The point has rotated
			StartOffsetPoint = StartOffsetPoint.Rotate((double)RotationAngle);
			// The point has moved
			StartOffsetPoint = new DPoint(StartOffsetPoint.X + AStartPoint.X, StartOffsetPoint.Y + AStartPoint.Y, AStartPoint.Z);
			if (DPoint.Extruded(extrusion))
			{
				CADConst.ccv(ref StartOffsetPoint, extrusion);
			}
		}

		/// <summary>
		/// Returns -1, 0 or 1, giving 0 for zero.
		/// </summary>
		private int Sign(double var)
		{
			if (var < 0)
			{
				return -1;
			}
			if (var > 0)
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Sets directionSigns and resets transform before any layout. Y is -1 for upside-down
		/// text. The switch key is style backward times 2 plus own backward: 0 gives X 1 and Z -1,
		/// 2 gives X -1 and Z 1, and 1 or 3 give X -1 and Z -1. StyleRef and Converter must be
		/// non-null.
		/// </summary>
		private void PrepareMatrix()
		{
			if (this.UpsideDown)
			{
				this.directionSigns.Y = -1;
			}
			else
			{
				this.directionSigns.Y = 1;
			}
			switch ((Convert.ToInt32(this.StyleRef.Backward) << 1) + Convert.ToInt32(this.Backward))
			{
				case 0:
					{
						this.directionSigns.X = 1;
						this.directionSigns.Z = -1;
						break;
					}
				case 2:
					{
						this.directionSigns.X = -1;
						this.directionSigns.Z = 1;
						break;
					}
				default:
					{
						this.directionSigns.X = -1;
						this.directionSigns.Z = -1;
						break;
					}
			}
			if (this.UpsideDown)
			{
				this.verticalSpan = 2 * this.TextBox.bottom - this.TextBox.top;
			}
			else
			{
				this.verticalSpan = this.TextBox.bottom + this.TextBox.top;
			}
			this.shxLoaded = true;
			this.transform = new CADMatrix();
			this.transform.IdentityMat();
			// Unless the converter reports a crossover matrix, the Y axis is mirrored.
			if (!this.Converter.IsCrossoverMatrix)
			{
				this.transform = CADMatrix.StdMat(new DPoint(1, -1, 1), DPoint.Empty);
			}
			if (ObliqueDegrees != 0)
			{
				try
				{
					// Shear puts Y into X by tan(angle) / WidthScale; for example, 15 degrees with
					// factor 1 gives about 0.268. A failure resets to identity, dropping the
					// mirror too.
					transform[1, 0] = Math.Tan(CADMath.Radian(ObliqueDegrees)) / WidthScale;
				}
				catch
				{
					transform.IdentityMat();
				}
			}
		}

		/// <summary>
		/// Single-precision variant. The Aligned/Fit test is written as a range above Right and
		/// below 6, which also admits Middle; extrusion goes through CADExtrusion.DoExtrusion.
		/// </summary>
		private void CalculateStartPoint(float al, float ah, float ae, DPoint vdir)
		{
			StartOffsetPoint = DPoint.Empty;
			DPoint AStartPoint;
			if ((horizontalAlign | VerticalAlignCode) == 0)
			{
				AStartPoint = this.VertexPoint;
			}
			else
			{
				AStartPoint = this.firstPoint;
			}
			DPoint vct;
			float bli;
			switch (horizontalAlign)
			{
				case HAlignCenter:
				case HAlignMiddle:
					{
						StartOffsetPoint.X = vdir.Z * al * WidthScale / 2d;
						break;
					}
				case HAlignRight:
					{
						if (al < 0 && vdir.X > 0)
						{
						}
						else
						{
							StartOffsetPoint.X = vdir.Z * al * WidthScale;
						}
						break;
					}
			}
			if (al > 0)
			{
				if (horizontalAlign > HAlignRight && horizontalAlign < 6)
				{
					AStartPoint = this.VertexPoint;
					vct = new DPoint(this.firstPoint.X - this.VertexPoint.X,
						this.firstPoint.Y - this.VertexPoint.Y,
						this.firstPoint.Z - this.VertexPoint.Z);
					bli = (float)Math.Sqrt(CADMath.Sqr(vct.X) + CADMath.Sqr(vct.Y)) / al;
					if (horizontalAlign == HAlignAligned)
					{
						ah = Convert.ToSingle(ah * bli);
						ah = Convert.ToSingle(ah * bli);
					}
					WidthScale *= bli;
					if (horizontalAlign == HAlignFit && VerticalAlignCode == VAlignBaseline)
					{
						this.RotationAngle = 0;
						if (vct.X != 0 && vct.Y != 0)
						{
							this.RotationAngle = (float)(CADConst.ccv(Math.Atan2(vct.Y, vct.X)));
						}
						else if (vct.X == 0 && vct.Y != 0)
						{
							this.RotationAngle = (float)(90 + 180 * System.Convert.ToSingle(Sign(vct.Y) == -1));
						}
						WidthScale = bli;
					}
					this.FlipUpsideDownText();
				}
			}
			switch (VerticalAlignCode)
			{
				case VAlignBaseline:
					{
						StartOffsetPoint.Y = 0;
						break;
					}
				case VAlignBottom:
					{
						StartOffsetPoint.Y = ah / 3d;
						break;
					}
				case VAlignMiddle:
					{
						StartOffsetPoint.Y = -ah / 2d;
						break;
					}
				case VAlignTop:
				case 4:
					{
						StartOffsetPoint.Y = -ah;
						break;
					}
			}
			if (horizontalAlign == HAlignMiddle)
			{
				StartOffsetPoint.Y = -ae / 2d;
			}
			// The point has rotated
			StartOffsetPoint = StartOffsetPoint.Rotate((double)RotationAngle);
			// And this has moved
			StartOffsetPoint = new DPoint((double)(StartOffsetPoint.X + AStartPoint.X), (double)(StartOffsetPoint.Y + AStartPoint.Y), AStartPoint.Z);
			if (DPoint.Extruded(extrusion))
			{
				CADExtrusion.DoExtrusion(ref StartOffsetPoint, this.extrusion);
			}
		}
		// computes the base point and the offset of the aligned text
		internal void ComputeAlignment(ref float bli/*width*/, ref float ah/*height*/, ref DPoint vdir, ref DPoint sl)
		{
			float li = 0;
			if ((horizontalAlign | VerticalAlignCode) == 0)
			{
				vdir = this.VertexPoint;
			}
			else
			{
				vdir = this.firstPoint;
			}
			DPoint vct;
			switch (horizontalAlign)
			{
				case HAlignCenter:
				case HAlignMiddle:
					{
						sl.X = -bli / 2d;
						break;
					}
				case HAlignRight:
					{
						sl.X = -bli;
						break;
					}
			}
			if (bli > 0.000001)
			{
				if (horizontalAlign == HAlignAligned || horizontalAlign == HAlignFit)
				{
					vdir = this.VertexPoint;
					vct = new DPoint(this.firstPoint.X - this.VertexPoint.X,
						this.firstPoint.Y - this.VertexPoint.Y,
						this.firstPoint.Z - this.VertexPoint.Z);
					li = (float)Math.Sqrt(CADMath.Sqr(vct.X) + CADMath.Sqr(vct.Y)) / bli;
					if (horizontalAlign == HAlignAligned)
					{
						this.TextHeight = this.TextHeight * li;
						ah = ah * li;
					}
					WidthScale = WidthScale * li;
					if (horizontalAlign == HAlignFit && VerticalAlignCode == VAlignBaseline)
					{
						this.RotationAngle = 0;
						if (vct.X != 0 && vct.Y != 0)
						{
							this.RotationAngle = (float)(CADConst.ccv(Math.Atan2(vct.Y, vct.X)));
						}
						else if (vct.X == 0 && vct.Y != 0)
						{
							this.RotationAngle = (float)(90 + 180 * System.Convert.ToInt32(Sign(vct.Y) == -1));
						}
					}
					FlipUpsideDownText();
				}
			}
			switch (VerticalAlignCode)
			{
				case VAlignBaseline:
					{
						sl.Y = ah * 0.8;
						break;
					}
				case VAlignBottom:
					{
						sl.Y = ah;
						break;
					}
				case VAlignMiddle:
					{
						sl.Y = ah / 2d;
						break;
					}
			}
			if (horizontalAlign == HAlignMiddle)
			{
				sl.Y = ah / 2d;
			}
		}
		// applies the font settings of the given style
		public void ChangeByStyle(CADStyle AStyle)
		{
			// AStyle must be non-null; the font flags are cleared explicitly because the TextStyle
			// setter can only set them.
			StyleRef = AStyle;
			this.BaseFontName = StyleRef.FontName;
			this.TextStyle = System.Drawing.FontStyle.Regular;
			this.IsBold = false;
			this.IsItalic = false;
			this.IsUnderlined = false;
			this.IsStrikeoutSet = false;
			int i;
			if (StyleRef.FontName.Length > 0)
			{
				this.TextStyle = StyleRef.FontStyle;
				// The name is cut at its first dot; for example, "arial.ttf" gives "arial".
				i = StyleRef.FontName.IndexOf(".");
				if (-1 != i)
				{
					this.BaseFontName = StyleRef.FontName.Substring(0, i);
				}
				this.WinFontFlag = true;
			}
			else
			{
				// Without a style font name, the font counts as TrueType when the primary file
				// contains ".TTF" in any case. FontName is empty here, so IndexOf returns -1 and
				// the file name is used as is.
				this.WinFontFlag = (StyleRef.primaryFontFile.ToUpper().IndexOf(".TTF") > -1);
				i = StyleRef.FontName.IndexOf(".");
				if ((-1 < i) && !(this.WinFontFlag))
				{
					this.BaseFontName = StyleRef.primaryFontFile.Substring(0, StyleRef.FontName.Length - i + 1);
				}
				else
				{
					this.BaseFontName = StyleRef.primaryFontFile;
				}
			}
			// inside MText the oblique angle and the width factor are taken from the style when not set
			if (this.insideMTextFlag)
			{
				// Inside an MText, oblique angle and width factor still at their defaults of 0 and
				// 1 are taken from the style.
				if (this.ObliqueDegrees == 0)
				{
					this.ObliqueDegrees = this.StyleRef.ObliqueAngle;
				}
				if (this.WidthScale == 1)
				{
					this.WidthScale = this.StyleRef.widthFactor;
				}
			}
		}

		/// <summary>
		/// Evicts the cached glyph font for the current name and style so that Loaded builds it
		/// again.
		/// </summary>
		internal void ReloadFont(CADConverter AConverter)
		{
			GlyphRendering.TextDefaults.SharedCache.Remove(this.BaseFontName, this.TextStyle);
			this.Loaded(AConverter);
		}

		private void SetGeneration(byte Generation)
		{
			this.generationFlags = Generation;
		}

		private byte GetGeneration()
		{
			// Backward contributes 2 and UpsideDown 4; for example, both true give 6.
			return (byte)((2 * System.Convert.ToByte(Backward)) +(4 * System.Convert.ToByte(UpsideDown)));
		}
	}
}
