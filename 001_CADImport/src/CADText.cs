/*
 * Represents one line of drawing text. It holds the text's position, alignment, style flags and
 * font choice, and on load turns them into a placement transform and extents. Loaded drives the
 * work: it applies the style, then swaps in a CADMText substitute when the text holds
 * underline/overline codes or certain escapes. Otherwise it tries SHX stroke fonts and falls back
 * to a cached TrueType font. Both font paths share CalculateSHXFontMatrix for mirroring and
 * oblique shear, and Theta for turning alignment into a start point; both leave their result in
 * Transform, Bounds and TextMetrics. BuildShxLines later reuses Transform to turn SHX strokes into
 * polylines, and ProcessEntity hands the entity or its substitute to the drawing callback.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;

using CADImport;
using CADImport.Sorting;
using TextRendering;


namespace CADImport {
	[Serializable()]
	public class CADText : CADCustomVertex {

		//Vars:
		internal string BaseFontName = "Arial";			// Font
		/// <summary>
		/// Extents after Loaded. BadRect means none were computed, which is also what Loaded leaves
		/// for empty text.
		/// </summary>
		internal DRect Bounds = DRect.BadRect;
		/// <summary>
		/// Horizontal alignment code. Theta and ComputeOffsets shift by half the width for 1 and 4
		/// and by the full width for 2, stretch the text between Point and Point1 for 3 and 5, and
		/// treat any other value as no shift.
		/// </summary>
		private byte halign = 0;					// Alignment
		internal double TextHeight = 0;					// Height
		/// <summary>
		/// Substitute multiline entity created by Loaded for underline, overline or escape-coded
		/// text; while it is set, ProcessEntity emits it instead of this entity.
		/// </summary>
		private CADMText mtext = null;

		internal float ObliqueAngleDeg = 0;			// Italic tilt
		internal float RotationAngle = 0;					// Rotation
		internal float WidthScale = 1;					// X expansion
		internal DPoint StartLocation = new DPoint();	// Insertion Point (for H=V=0)
		internal CADStyle AppliedStyle = null;				// Style
		protected string TextContent = string.Empty;		// Content
		/// <summary>
		/// Vertical alignment code; Theta gives 1, 2, 3 and 4 their own offsets from the baseline
		/// and ignores higher values.
		/// </summary>
		internal byte VerticalAlign = 0;					// Alignment
		internal bool UsesWinFont = false;
		internal bool IsItalic = false;
		internal bool IsBold = false;
		internal bool IsUnderline = false;
		internal bool HasExtraFlag = false;
		internal bool IsStrikeout = false;
		/// <summary>
		/// Starts at a sentinel coordinate that HasSecond tests against, so a text without a second
		/// alignment point has its alignment codes reset to 0 by Loaded.
		/// </summary>
		internal DPoint FirstPoint = new DPoint(-9.382356058112e+13, -9.382356058112e+13, 0); 	// Alignment Point (for H!=V!=0)
		/// <summary>
		/// Extrusion direction, defaulting to the +Z axis; it feeds the rotation matrix and, in
		/// Theta, the final mapping of the start point.
		/// </summary>
		private DPoint HPt = new DPoint(0, 0, 1);

		internal bool IsInsideMText = false;
		/// <summary>
		/// Text generation bits: 0x02 is read as Backward and 0x04 as UpsideDown.
		/// </summary>
		private byte genFlags = 0;
		internal GlyphMetricsHolder TextMetrics = null;
		private Color mColor = HeadVarStruct.DefaultValue.color;

		internal string UnicodeTextValue = string.Empty;
		internal bool IsUnicode = false;

		internal bool IsShxFont = false;
		internal string ShxFontName = string.Empty;
		/// <summary>
		/// Loaded stores the text for SHX layout in one of these two strings, clearing
		/// ShxTextSource when a non-Unicode variant is used; CollectShxVertices receives both.
		/// </summary>
		internal string ShxTextSource = string.Empty;
		internal string ShxFallbackText = string.Empty;
		/// <summary>
		/// Placement matrix that Loaded builds from CalculateSHXFontMatrix plus scale, rotation and
		/// mirroring; SHXMatrix exposes the same field.
		/// </summary>
		internal CADMatrix Transform = new CADMatrix();
		internal float BoxHeight = 0;
		internal double LineWeightValue;
		internal int SequenceIndex;
		/// <summary>
		/// Set by CalculateSHXFontMatrix from Bounds, and passed to Theta as the height used for
		/// halign 4 on the SHX path.
		/// </summary>
		private double baselineOffset;
		/// <summary>
		/// After CalculateSHXFontMatrix each component is +1 or -1: X and Z encode the backward
		/// flags, and Y encodes upside-down.
		/// </summary>
		private DPoint mirror = new DPoint();

		/// <summary>
		/// Disposes the substitute MText and the metrics holder, and drops every other reference
		/// before the base cleanup.
		/// </summary>
		public override void Dispose() {
			TextContent = null;
			CADConst.DisposeObject(mtext);
			mtext = null;
			AppliedStyle = null;
			BaseFontName = null;
			CADConst.DisposeObject(TextMetrics);
			TextMetrics = null;
			UnicodeTextValue = null;
			ShxFontName = null;
			ShxTextSource = null;
			ShxFallbackText = null;
			Transform = null;
			base.Dispose();
		}

		/// <summary>
		/// Alias for Transform; setting it replaces the same matrix that Loaded builds.
		/// </summary>
		internal CADMatrix SHXMatrix {
			set {
				Transform = value;

			}
			get {
				return Transform;
			}

		}

		/// <summary>
		/// assigns all members of an entity
		/// </summary>
		public override void AssignEntity(CADEntity source) {
			// Copies field by field. mtext, TextMetrics and AppliedStyle end up referring to the
			// same objects as the source, while the matrix goes through Clone.
			base.AssignEntity(source);
			if (source is CADText) {
				CADText e = source as CADText;
				BaseFontName = e.BaseFontName;
				Bounds = e.Bounds;
				halign = e.halign;
				TextHeight = e.TextHeight;
				mtext = e.mtext;
				ObliqueAngleDeg = e.ObliqueAngleDeg;
				RotationAngle = e.RotationAngle;
				WidthScale = e.WidthScale;
				StartLocation = e.StartLocation;
				AppliedStyle = e.AppliedStyle;
				TextContent = e.TextContent;
				VerticalAlign = e.VerticalAlign;
				UsesWinFont = e.UsesWinFont;
				IsItalic = e.IsItalic;
				IsBold = e.IsBold;
				IsUnderline = e.IsUnderline;
				HasExtraFlag = e.HasExtraFlag;
				FirstPoint = e.FirstPoint;
				HPt = e.HPt;
				IsInsideMText = e.IsInsideMText;
				genFlags = e.genFlags;
				TextMetrics = e.TextMetrics;
				mColor = e.mColor;
				UnicodeTextValue = e.UnicodeTextValue;
				IsUnicode = e.IsUnicode;
				IsShxFont = e.IsShxFont;
				ShxFontName = e.ShxFontName;
				ShxTextSource = e.ShxTextSource;
				ShxFallbackText = e.ShxFallbackText;
				if (e.SHXMatrix != null) {
					SHXMatrix = (CADMatrix)e.SHXMatrix.Clone();
				}
				// Writes Transform again from the source, since SHXMatrix and Transform are the
				// same field.
				Transform = (CADMatrix)e.Transform.Clone();
				BoxHeight = e.BoxHeight;
				LineWeightValue = e.LineWeightValue;
			}
		}

		public override bool ChangeEntity(double dx, double dy, double dz, CADConverter conv) {
			// Moves both alignment points by the same offset, then has the converter load the
			// entity again so Bounds and Transform follow the new position.
			DPoint shifted = Point1;
			shifted = new DPoint(shifted.X + dx, shifted.Y + dy, shifted.Z + dz);
			Point1 = shifted;
			shifted = Point;
			shifted = new DPoint(shifted.X + dx, shifted.Y + dy, shifted.Z + dz);
			Point = shifted;
			conv.Loads(this);
			return true;
		}

		/// <summary>
		/// line weight of the entity 
		/// </summary>
		public override double LineWeight {
			get {
				return LineWeightValue;
			}
			set {
				LineWeightValue = value;
			}
		}

		internal bool HasSecond {
			get {
				// Compares against FirstPoint's initial sentinel; both X and Y must differ from it
				// for a second point to count.
				return (Point1.X != -9.382356058112e+13 & Point1.Y != -9.382356058112e+13);
			}
		}

		public override EntityType EntType {
			get {
				return EntityType.Text;
			}
		}

		public FontStyle TextStyle {
			get {
				FontStyle result = FontStyle.Regular;
				if (IsBold) {
					result |= FontStyle.Bold;
				}
				if (IsItalic) {
					result |= FontStyle.Italic;
				}
				if (IsUnderline) {
					result |= FontStyle.Underline;
				}
				if (IsStrikeout) {
					result |= FontStyle.Strikeout;
				}
				return result;
			}
			// The setter only turns flags on, never off, so ChangeByStyle clears the four flags
			// itself when it needs a fresh style.
			set {
				if ((value & FontStyle.Bold) != 0) {
					IsBold = true;
				}
				if ((value & FontStyle.Italic) != 0) {
					IsItalic = true;
				}
				if ((value & FontStyle.Underline) != 0) {
					IsUnderline = true;
				}
				if ((value & FontStyle.Strikeout) != 0) {
					IsStrikeout = true;
				}
			}
		}

		public string FontName {
			get {
				// The style's primary font wins unless the text is inside an MText or has no
				// style. The setter only changes BaseFontName, so it has no visible effect while a
				// style applies.
				if (AppliedStyle == null || IsInsideMText) {
					return BaseFontName;
				} else {
					return AppliedStyle.PrimaryFont; ;
				}
			}
			set {
				BaseFontName = value;
			}
		}

		// by default the text is written left to right. 
		// if the attribute is set then the text is written right to left. 
		// Can be combined with Upside_Down flag
		public bool Backward {
			get {
				return ((genFlags & 0x02) != 0);
			}
		}
		public byte HAlign {
			get {
				return halign;
			}
			set {
				halign = value;
			}
		}

		public double Height {
			//height of the characters in units
			get {
				return TextHeight;
			}
			set {
				TextHeight = value;
			}
		}

		public CADMText MText {
			get {
				return mtext;
			}
		}

		public float ObliqueAngle {
			//oblique angle in degrees 
			get {
				return ObliqueAngleDeg;
			}
			set {
				// A value of exactly 90 set through this property is stored as 0, which keeps the
				// tangent shear in CalculateSHXFontMatrix finite. ChangeByStyle writes the field
				// directly and bypasses this check.
				if (value == 90) {
					ObliqueAngleDeg = 0;
				} else {
					ObliqueAngleDeg = value;
				}
			}
		}

		public void ApplyStyle(CADStyle style) {
			if (style != null) {
				// A null style leaves everything unchanged. WidthScale is written directly here,
				// so the positive-value check in XScale does not apply.
				this.ObliqueAngle = style.ObliqueAngle;
				this.Style = style;
				WidthScale = style.WidthFactor;
			}
		}

		public float Rotation {
			//font rotation in degrees 
			get {
				return RotationAngle;
			}
			set {
				RotationAngle = value;
			}
		}

		public float XScale {
			//width expansion factor 
			get {
				return WidthScale;
			}
			set {
				// Zero or negative factors fall back to 1; for example, -2 becomes 1.
				if (value > 0) {
					WidthScale = value;
				} else {
					WidthScale = 1.0f;
				}
			}
		}

		public DPoint StartPoint {
			//Insertion Point (for H=V=0) 
			get {
				return StartLocation;
			}
		}

		public CADStyle Style {
			//Text style 
			get {
				return AppliedStyle;
			}
			set {
				if (value == null) {
					return;
				}
				AppliedStyle = value;
			}
		}

		public string Text {
			//Text source 
			get {
				return TextContent;
			}
			set {
				// Input is passed through CADConst.GetCorrectStr before it is stored.
				TextContent = CADConst.GetCorrectStr(value);
			}
		}

		public bool UpsideDown {
			get {
				if (AppliedStyle != null) {
					// The upside-down bit counts if it is set on either the entity or its style.
					return ((genFlags | AppliedStyle.TextGenFlags) & 0x04) != 0;
				} else {
					return (genFlags & 0x04) != 0;
				}
			}
		}

		public byte VAlign {
			get {
				return VerticalAlign;
			}
			set {
				VerticalAlign = value;
			}
		}

		internal bool WinFont {
			get {
				return UsesWinFont;
			}
		}

		public DPoint Point1 {
			//other alignment point, for Halign != 0 or Valign != 0 
			get {
				return FirstPoint;
			}
			set {
				FirstPoint = value;
			}
		}

		public DPoint Extrusion {
			get {
				return HPt;
			}
			set {
				HPt = value;
			}
		}

		public bool InsideMText {
			get {
				return IsInsideMText;
			}
		}

		public string UnicodeText {
			get {
				return UnicodeTextValue;
			}
		}

		public bool IsUnicodeText {
			get {
				return IsUnicode;
			}
		}

		internal byte Generation {
			get {
				return GetGeneration();
			}
			set {
				SetGeneration(value);
			}
		}

		public bool IsSHXFont {
			get {
				return IsShxFont;
			}
		}

		internal bool IsEmpty {
			get {
				// The text is empty only when both the raw and the Unicode text are blank after
				// trimming.
				return this.TextContent.Trim().Length == 0 && UnicodeTextValue.Trim().Length == 0;
			}
		}

		internal override double Thickness {
			get {
				return LineWeightValue;
			}
		}

		public override DRect Box {
			get {
				return Bounds;
			}
		}

		public override Color Color {
			get {
				return mColor;
			}
			set {
				mColor = value;
			}
		}

		public override string EntName {
			get {
				return base.EntName + " " + TextContent;
			}
		}

		internal override void ProcessEntity(CADConverter Converter, CADEntityProc proc, CADEntityProc exProc) {
			// Nothing is emitted while the converter is still loading or while the entity is
			// hidden. When a substitute MText exists, it emits its own vertices instead.
			if (Converter.isLoading) {
				return;
			}
			if (this.Visible(Converter) == false) {
				return;
			}
			if (mtext == null) {
				proc(this);
			} else {
				this.mtext.Vertices(Converter, proc, exProc);
			}
		}

		void CorrectByMirroring() {
			// Text that is both backward and upside down is the same as a half turn, so for
			// non-SHX fonts the rotation moves by 180 degrees instead: 200 becomes 20, and 30
			// becomes 210.
			if (IsShxFont == false) {
				if (Backward == true) {
					if (UpsideDown == true) {
						if (this.RotationAngle > 180) {
							this.RotationAngle -= 180;
						} else {
							this.RotationAngle += 180;
						}
					}
				}
			}
		}

		internal static string ConvertCodePage(string str, int codepage) {
			// When the target matches the system default code page, the string is returned
			// unchanged.
			if (Encoding.Default.CodePage == codepage) {
				return str;
			}
			Encoding E = Encoding.GetEncoding(codepage);

			byte[] E_bytes = E.GetBytes(str);

			string result = string.Empty;
			// Each encoded byte becomes one char in the range 0 to 255, so a character encoded as
			// two bytes yields two chars.
			for (int i = 0; i < E_bytes.Length; i++) {
				result += Convert.ToChar(E_bytes[i]);
			}

			return result;
		}

		string Correct(string txt) {
			return txt;
		}

		internal void CollectShxVertices(string SHXTxt, string SHXTxt_notUni, CADCollection<SHXVertex> PerpenBalloon, ref FontParams SHXInfo) {

			// Correct returns its argument unchanged.
			SHXTxt = Correct(SHXTxt);
			if (this.Converter != null) {
				// There are three layout routes: style metrics when no SHX font name is set, the
				// explicit SHX font name when one is, and otherwise the style's name. Each fills
				// PerpenBalloon with stroke vertices and SHXInfo with extents; nothing happens
				// without a converter.
				if (ShxFontName == string.Empty && AppliedStyle != null && AppliedStyle.Metric != null) {
					SHXFont.LayoutStyleText(Converter.SHXFonts, AppliedStyle.Metric, SHXTxt, SHXTxt_notUni, false, this.Backward, PerpenBalloon, this.TextStyle,
						ref SHXInfo.above, ref SHXInfo.below, ref SHXInfo.left, ref SHXInfo.bottom, ref SHXInfo.right, ref SHXInfo.top, Converter.HeadStruct.CodePage);
				} else if (ShxFontName != string.Empty) {
					SHXFont.GetSHXinParamsByFontName(Converter.SHXFonts, ShxFontName, SHXTxt, SHXTxt_notUni, false, this.Backward, PerpenBalloon, this.TextStyle,
						ref SHXInfo.above, ref SHXInfo.below, ref SHXInfo.left, ref SHXInfo.bottom, ref SHXInfo.right, ref SHXInfo.top);
				} else {
					SHXFont.MeasureStyledText(Converter.SHXFonts, AppliedStyle.Name, SHXTxt, SHXTxt_notUni, PerpenBalloon, this.TextStyle,
						ref SHXInfo.above, ref SHXInfo.below, ref SHXInfo.left, ref SHXInfo.bottom, ref SHXInfo.right, ref SHXInfo.top);
				}
			}
		}

		/// <summary>
		/// Applies the matrix as a row vector times the matrix: x uses row 0, y uses row 1, and row
		/// 3 is the translation.
		/// </summary>
		private void CopyVertex(CADCollection<DPoint> a, CADMatrix matrix, CAD2DPoint v) {
			DPoint av = new DPoint();
			av.X = v.X * matrix[0, 0] + v.Y * matrix[1, 0] + matrix[3, 0];
			av.Y = v.X * matrix[0, 1] + v.Y * matrix[1, 1] + matrix[3, 1];
			av.Z = v.X * matrix[0, 2] + v.Y * matrix[1, 2] + matrix[3, 2];
			a.Add(av);
		}

		/// <summary>
		/// Same transform for raw SHX vertices, but X and Y are rounded to whole units and Z is
		/// forced to 0. With a scale of 2 and translation (10, 0), vertex (1.4, 0.3) gives (13, 1).
		/// </summary>
		private void CopyVertex(CADCollection<DPoint> a, CADMatrix matrix, SHXVertex v) {
			a.Add(new DPoint(Math.Round(v.x * matrix[0, 0] + v.y * matrix[1, 0] + matrix[3, 0]), Math.Round(v.x * matrix[0, 1] + v.y * matrix[1, 1] + matrix[3, 1]), 0));
		}

		private void RoundSegment(CADCollection<DPoint> a, CADMatrix matrix, SHXVertex v, SHXVertex prevV, bool usePos) {
			// Bulge is the tangent of a quarter of the arc's included angle, so 4*atan(bulge) is
			// that angle and f is one of 47 equal steps. A bulge of 1 gives a half circle in steps
			// of pi/47.
			double f = 4 * Math.Atan(v.bulge) / 47;
			double d1 = Math.Cos(f);
			double d2 = Math.Sin(f);
			// b2 places the centre on the chord's perpendicular bisector; for bulge 1 it is 0, so
			// the centre is the chord midpoint. BuildShxLines only calls this for non-zero bulges,
			// which keeps 1/bulge finite.
			double b2 = 0.5 * (1 / v.bulge - v.bulge);
			double cx = (v.x + prevV.x - b2 * (v.y - prevV.y)) * 0.5;
			double cy = (v.y + prevV.y + b2 * (v.x - prevV.x)) * 0.5;
			double px = prevV.x;
			double py = prevV.y;
			SHXVertex p = new SHXVertex();
			// Each pass rotates the previous point about the centre by f, emitting 47 points that
			// end at v; a negative bulge turns the other way.
			for (int k = 0; k < 47; k++) {
				p.x = cx + (px - cx) * d1 - (py - cy) * d2;
				p.y = cy + (px - cx) * d2 + (py - cy) * d1;
				// usePos selects the unrounded 3D overload, matching the mode chosen in
				// BuildShxLines.
				if (usePos == true) {
					this.CopyVertex(a, matrix, p.pos);
				} else {
					this.CopyVertex(a, matrix, p);
				}
				px = p.x;
				py = p.y;
			}
		}

		/// <summary>
		/// Turns SHX strokes into polylines. When VertsN is null, each pen-down run becomes its own
		/// collection in VertsExt; otherwise all points go into one collection and VertsN records
		/// the run sizes.
		/// </summary>
		internal void BuildShxLines(SHXFontList shxFonts, CADCollection<CADCollection<DPoint>> VertsExt, CADMatrix matrix, ArrayList VertsN) {
			if (VertsExt == null) {
				return;
			}
			CADCollection<SHXVertex> PerpenBalloon = new CADCollection<SHXVertex>();
			FontParams SHXInfo = new FontParams();
			try {
				CollectShxVertices(ShxTextSource, ShxFallbackText, PerpenBalloon, ref SHXInfo);
				if (PerpenBalloon.Count > 0) {
					int il = 0;
					int count = 0;
					double k = 0;
					CADCollection<DPoint> currVerts = null;
					CADMatrix mt = new CADMatrix();
					if (SHXInfo.above != 0) {
						// Scales font units so the glyph height above the baseline equals Height;
						// Height 2.5 with above 10 gives k = 0.25. A zero above keeps font units.
						k = Height / SHXInfo.above;
						mt = CADMatrix.StdMat(new DPoint(k, k, 1), DPoint.Empty);
					} else {
						mt = CADMatrix.StdMat(new DPoint(1, 1, 1), DPoint.Empty);
					}
					bool b = VertsN == null;

					// Combines the font scale with Transform from Loaded and then with the
					// caller's optional matrix.
					mt = CADMatrix.MatXMat(mt, SHXMatrix);

					if (matrix != null) {
						mt = CADMatrix.MatXMat(mt, matrix);
					}

					currVerts = new CADCollection<DPoint>();
					VertsExt.Add(currVerts);
					if (b) {
						// The first vertex starts the first run whatever its pen state.
						this.CopyVertex(currVerts, mt, PerpenBalloon[0].pos);
					} else {
						this.CopyVertex(currVerts, mt, PerpenBalloon[0]);
					}

					int i = 1;
					SHXVertex pp1;
					SHXVertex pp2;
					while (i < PerpenBalloon.Count) {
						pp1 = PerpenBalloon[i];
						pp2 = PerpenBalloon[i - 1];
						if (pp1.penDown == true)
							if (pp1.bulge == 0) {
								if (b) {
									this.CopyVertex(currVerts, mt, pp1.pos);
								} else {
									this.CopyVertex(currVerts, mt, pp1);
								}
							} else {
								this.RoundSegment(currVerts, mt, pp1, pp2, b);
							}
						else {
							if (b == true) {
								// A pen-up closes the current run. An empty run stays as it is, a
								// one-point run is cleared for reuse, and a longer run is kept
								// while a new collection starts.
								switch (currVerts.Count) {
									case 0:
										break;

									case 1:
										currVerts.Clear();
										break;

									default:
										currVerts = new CADCollection<DPoint>();
										VertsExt.Add(currVerts);
										break;
								}
							} else {
								// Counts half the points added since the last recorded run. If
								// that is 1 or less, meaning fewer than four points, the run is
								// cut back off; six new points give 3 and are recorded.
								il = (currVerts.Count - count) >> 1;
								if (il > 1) {
									VertsN.Add(il);
									count = currVerts.Count;
								} else currVerts.RemoveRange(count, currVerts.Count - count);
							}

							// The pen-up vertex itself becomes the first point of the next run.
							if (b) {
								this.CopyVertex(currVerts, mt, pp1.pos);
							} else {
								this.CopyVertex(currVerts, mt, pp1);
							}

						}
						i += 1;
					}

					if (b == true) {
						// A trailing run with at most one point is dropped from VertsExt.
						if (currVerts.Count >= 0 && currVerts.Count <= 1) {
							currVerts.Clear();
							VertsExt.RemoveAt(VertsExt.Count - 1);
						}
					} else {
						// The final run goes through the same half-count test as the pen-up case.
						il = (currVerts.Count - count) >> 1;
						if (il > 1) {
							VertsN.Add(il);
						} else currVerts.RemoveRange(count, currVerts.Count - count);
					}
				}

			} catch (Exception) // Just to avoid very crash
			{
				// Any failure shows a message box and is swallowed; runs already added to VertsExt
				// stay in place.
				MessageBox.Show("Exception in GetSHXLinesExt");

			}

		}

		internal void MeasureShxFont(string SHXTxt, string SHXTxt_notUni, CADCollection<SHXVertex> PerpenBalloon, ref FontParams SHXInfo) {
			SHXTxt = Correct(SHXTxt);
			if (this.Converter != null) {
				// Uses the same three routes as CollectShxVertices, but these measuring calls also
				// return width, height and advance.
				if (ShxFontName == string.Empty && AppliedStyle != null && AppliedStyle.Metric != null) {
					SHXFont.MeasureStyleFont(Converter.SHXFonts, AppliedStyle.Metric, SHXTxt, SHXTxt_notUni, false, this.TextStyle, ref SHXInfo.above, ref SHXInfo.below, ref SHXInfo.width,
						ref SHXInfo.height, ref SHXInfo.left, ref SHXInfo.bottom, ref SHXInfo.right, ref SHXInfo.top, ref SHXInfo.after, Converter.HeadStruct.CodePage);
				} else if (ShxFontName != string.Empty) {
					SHXFont.MeasureNamedFont(Converter.SHXFonts, ShxFontName, SHXTxt, SHXTxt_notUni, false, this.TextStyle, ref SHXInfo.above, ref SHXInfo.below, ref SHXInfo.width,
						ref SHXInfo.height, ref SHXInfo.left, ref SHXInfo.bottom, ref SHXInfo.right, ref SHXInfo.top, ref SHXInfo.after);
				} else {
					SHXFont.MeasureStyleByName(Converter.SHXFonts, AppliedStyle.Name, SHXTxt, SHXTxt_notUni, false, this.TextStyle, ref SHXInfo.above, ref SHXInfo.below, ref SHXInfo.width,
						ref SHXInfo.height, ref SHXInfo.left, ref SHXInfo.bottom, ref SHXInfo.right, ref SHXInfo.top, ref SHXInfo.after);
				}
			}
			if (this.TextMetrics != null) {
				// Rescales every measure so above equals TextHeight: TextHeight 2.5 with above 10
				// gives k = 0.25, so a width of 40 becomes 10.
				double k = TextHeight / SHXInfo.above;
				TextMetrics.minMax.above = SHXInfo.above * k;
				TextMetrics.minMax.below = SHXInfo.below * k;
				TextMetrics.minMax.width = SHXInfo.width * k;
				TextMetrics.minMax.height = SHXInfo.height * k;
				TextMetrics.minMax.top = SHXInfo.top * k;
				TextMetrics.minMax.left = SHXInfo.left * k;
				TextMetrics.minMax.bottom = SHXInfo.bottom * k;
				TextMetrics.minMax.right = SHXInfo.right * k;
				// dx is the gap between the ink's right edge and the advance. dy is how far the
				// top exceeds above; anything under 1e-6, negative values included, is set to 0.
				TextMetrics.minMax.dx = SHXInfo.after * k - TextMetrics.minMax.right;
				TextMetrics.minMax.dy = TextMetrics.minMax.top - TextMetrics.minMax.above;
				if (TextMetrics.minMax.dy < 1e-6) {
					TextMetrics.minMax.dy = 0;
				}
			}
		}

		public override bool Visibility {
			get {
				return base.Visibility;
			}
			set {
				// Keeps a substitute MText in step with this entity's visibility.
				base.Visibility = value;
				if (this.MText != null) {
					this.MText.Visibility = value;
				}
			}
		}

		public override void Loaded(CADConverter AConverter) {
			// Resets state from any earlier load, so the entity can be loaded again, for example
			// by ChangeEntity.
			base.Loaded(AConverter);
			if (mtext != null) {
				mtext = null;
			}
			IsShxFont = false;
			if (AppliedStyle == null) {
				// Falls back to the converter's default style when none is set.
				Style = AConverter.StyleByName(CADConst.sDefaultStyleName);
			}
			if (!IsInsideMText) {
				UnicodeTextValue = string.Empty;
				// Standalone text reapplies its style, which resets the font name and the
				// bold/italic flags; text inside an MText keeps what the MText set.
				this.ChangeByStyle(AppliedStyle);
			}
			bool flag = false;
			if (AConverter.ImportMode == ImportMode.Import) {
				// In import mode these percent codes become literal characters; the two Unicode
				// escapes checked next force the MText route.
				TextContent = TextContent.Replace("%%127", "Δ");
				TextContent = TextContent.Replace("%%128", "€");
				TextContent = TextContent.Replace("%%176", "°");
				TextContent = TextContent.Replace("%%179", "³");
				TextContent = TextContent.Replace("%%220", "U");
				flag = TextContent.Contains("\\U+2205") || TextContent.Contains("\\U+00D8");
			}

			// Underline and overline codes, matched case-insensitively on standalone text, or the
			// escapes above, send the text through a CADMText that renders them.
			if (flag || (!this.IsInsideMText && (TextContent.ToUpper().Contains("%%U") || TextContent.ToUpper().Contains("%%O")))) {
				this.CorrectByMirroring();
				mtext = new CADMText();
				AConverter.OnCreate(mtext);
				mtext.Style = AppliedStyle;
				mtext.scaleFactor = new DPoint((double)this.WidthScale, 1, 1);
				// Maps point through the extrusion in place, so this entity's own point changes
				// too.
				CADExtrusion.DoExtrusion(ref this.point, this.HPt);
				mtext.point = point;
				mtext.extrusionVector = HPt;
				mtext.SetAngle(RotationAngle);
				mtext.Color = mColor;
				mtext.Height = TextHeight;
				mtext.Align = 10;
				mtext.Text = TextContent;
				mtext.Layer = Layer;
				// Each %%u and %%o is replaced using an opening and a closing MText code, passed
				// as separate arguments to FastReplace.
				mtext.Text = CADConst.FastReplace(mtext.Text, "%%u", string.Format("{0}", "\\L"), string.Format("{0}", "\\l"));
				mtext.Text = CADConst.FastReplace(mtext.Text, "%%o", string.Format("{0}", "\\O"), string.Format("{0}", "\\o"));
				mtext.lineWeight = LineWeightValue;
				AConverter.Loads(mtext);
				// Bounds come from the loaded substitute, and the font paths below are skipped.
				Bounds = mtext.bounds;
			} else {
				if (!this.IsInsideMText){
					// Fills UnicodeTextValue from the raw text; if that yields nothing, the plain
					// text is used.
					AConverter.state.GetUnicodeString(this.TextContent, UsesWinFont, ref UnicodeTextValue, this, AConverter.SHXSettings.UseSHXFonts);
				}
				if (UnicodeTextValue.Length == 0) {
					UnicodeTextValue = this.Text;
				}
				// Without a second point the alignment codes have nothing to refer to, so they
				// reset to 0.
				if (!this.HasSecond) {
					this.halign = 0;
					this.VerticalAlign = 0;
				}
				this.Converter = AConverter;
				if (Layer == null) {
					Layer = AConverter.LayerByName("0");
				}

				this.Bounds = DRect.BadRect;
				// Empty standalone text returns with Bounds left bad, so no transform is built.
				if (!IsInsideMText && this.IsEmpty == true) {
					return;
				}
				string currentName = string.Empty;
				string string_only = string.Empty;
				string string_notUnicode = string.Empty;
				double scale = 0;

				// The SHX path runs only for non-TrueType styles, with SHX fonts enabled and a
				// non-empty search path.
				if (AppliedStyle != null && !UsesWinFont && AConverter.SHXSettings.UseSHXFonts && AConverter.SHXFonts.SearchPath.Count != 0) {
					string_only = this.Text;
					currentName = ShxFontName;
					if (currentName == string.Empty) {
						currentName = AppliedStyle.PrimaryFont;
					}
					ShxTextSource = string_only;
					string_notUnicode = string.Empty;
					// Unicode-capable SHX fonts and big fonts get a non-Unicode string. The
					// special copy-letters pair maps to its Latin form, otherwise UnicodeTextValue
					// is used. If both are empty and there is no big font, the raw text is used,
					// converted to the drawing's code page when one is set.
					if (SHXFont.IsUnicodeSHX(AConverter.SHXFonts, currentName) || AppliedStyle.BigFontName.Length > 0) {
						if (string_only == CADConst.sCopyLettersR && this.BaseFontName == CADConst.sCopyLettersL) {
							string_notUnicode = CADConst.sCopyLettersLatinAlphabet;
						} else {
							string_notUnicode = UnicodeTextValue;
						}
						if ((AppliedStyle.BigFontName.Length == 0) && (string_notUnicode.Length == 0)) {
							if (AConverter.CodePage != 0) {
								string_notUnicode = ConvertCodePage(string_only, Converter.CodePage);
								if (string_notUnicode.Length == 0) {
									string_notUnicode = string_only;
								}
							} else {
								string_notUnicode = this.TextContent;
							}
						}
					} else {
						if (UnicodeTextValue.Length > 0) {
							ShxTextSource = UnicodeTextValue;
						}
						ShxFallbackText = string.Empty;
					}
					// A non-empty non-Unicode string takes precedence: the source is cleared and
					// the string goes into ShxFallbackText.
					if (string_notUnicode.Length > 0) {
						ShxTextSource = string.Empty;
						ShxFallbackText = string_notUnicode;
					}

					// The local names are swapped relative to BuildShxLines: here SHXInfo holds
					// the vertices and PerpenBalloon the extents.
					CADCollection<SHXVertex> SHXInfo = new CADCollection<SHXVertex>();
					FontParams PerpenBalloon = new FontParams();

					try {

						this.CollectShxVertices(ShxTextSource, ShxFallbackText, SHXInfo, ref PerpenBalloon);
						if (SHXInfo.Count > 0) {
							this.MeasureShxFont(ShxTextSource, ShxFallbackText, SHXInfo, ref PerpenBalloon);
							// Font-unit extents are scaled so above matches TextHeight, which puts
							// Bounds in text units before placement.
							scale = TextHeight / PerpenBalloon.above;
							this.Bounds = new DRect(PerpenBalloon.left * scale, PerpenBalloon.top * scale, 0, PerpenBalloon.right * scale, PerpenBalloon.bottom * scale, 0);
							this.IsShxFont = true;
							this.CalculateSHXFontMatrix();
							// Width is signed by mirror.X and height by mirror.Y, and
							// baselineOffset is the height Theta uses for halign 4.
							this.Theta(PerpenBalloon.width * scale * mirror.X, TextHeight * mirror.Y, baselineOffset, mirror);
							Transform = CADMatrix.MatXMat(Transform, CADMatrix.StdMat(new DPoint((double)this.WidthScale, 1, 1), DPoint.Empty));
							// The rotation sign flips when exactly one axis is mirrored: mirror
							// (-1, 1) with rotation 30 rotates by -30.
							Transform = CADMatrix.MatXMat(Transform, CADExtrusion.MatFromExtr(this.HPt, (float)(mirror.X * mirror.Y * this.RotationAngle)));
							// Mirroring and the move to Theta's start point are composed after the
							// oblique/flip, width scale and rotation.
							Transform = CADMatrix.MatXMat(Transform, CADMatrix.StdMat(new DPoint(mirror.X, mirror.Y, 1), this.StartLocation));
							this.Bounds.TransRectCorners(Transform);
						}
					} catch (Exception) {
						// Just to avoid very crash
					} finally {
						// The vertex list is only needed for measuring and is cleared whether or
						// not layout succeeded.
						SHXInfo.Clear();
					}
				}
				// TrueType path, used when SHX is not in play or produced no usable bounds.
				if (this.IsShxFont == false || DRect.IsBadRect(this.Bounds)) {
					// ∅ in the Unicode text is shown as Ø with TrueType fonts.
					UnicodeTextValue = UnicodeTextValue.Replace(char.Parse("∅"), 'Ø');
					if (TextContent.IndexOf(CADConst.sCopyLettersR) == -1 || FontName != CADConst.sCopyLettersL) {
						if (UnicodeTextValue.Length == 0 && Converter.CodePage != 0) {
							UnicodeTextValue = TextContent;
						}
					}
					AConverter.SHXSettings.GetFontName(this);
					FontHandle uni;
					string tff = this.BaseFontName;
					FontStyle fs = this.TextStyle;
					IsUnicode = false;
					if (UnicodeTextValue.Length > 0) {
						IsUnicode = true;
					}
					// Metrics come from the cache, keyed by BaseFontName and the combined style
					// flags.
					uni = FontCache.Metrics[tff, fs];
					uni.SetString(this.UnicodeText);
					
					// Text height is turned into a scale using the cached font's base height and a
					// fixed divisor.
					scale = TextHeight * uni.BaseFontHeight / 5472;
					// CalculateSHXFontMatrix also sets IsShxFont, so it is reset right after.
					this.CalculateSHXFontMatrix();
					IsShxFont = false;
					Transform = CADMatrix.MatXMat(Transform, CADMatrix.StdMat(new DPoint((double)(WidthScale * scale), scale, 1), DPoint.Empty));
					FontParams PerpenBalloon = new FontParams();

					// A first measurement, before rotation and placement, supplies the width Theta
					// needs for alignment.
					this.Bounds = uni.Rectangle(this.UnicodeTextValue, Transform, ref PerpenBalloon);
					if (this.TextMetrics != null) {
						this.TextMetrics.minMax = PerpenBalloon;
					}
					double b = this.Bounds.right - this.Bounds.left;
					// Width is divided back by WidthScale because Theta multiplies it in again; a
					// near-zero factor skips the division.
					if (Math.Abs(this.WidthScale) > 1e-6) {
						b = b / this.WidthScale;
					}
					this.Theta(mirror.X * b, TextHeight * mirror.Y, TextHeight, mirror);
					Transform = CADMatrix.MatXMat(Transform, CADExtrusion.MatFromExtr(this.HPt, (float)(mirror.X * mirror.Y * this.RotationAngle)));
					Transform = CADMatrix.MatXMat(Transform, CADMatrix.StdMat(new DPoint(mirror.X, mirror.Y, 1), this.StartLocation));
					// A second measurement, after rotation and placement, gives the final Bounds
					// and fills TextMetrics, creating a holder when none exists.
					if (TextMetrics != null) {
						Bounds = uni.Rectangle(this.UnicodeTextValue, Transform, ref TextMetrics.minMax);
					} else {
						TextMetrics = new GlyphMetricsHolder();
						TextMetrics.minMax = new FontParams();
						Bounds = uni.Rectangle(this.UnicodeTextValue, Transform, ref this.TextMetrics.minMax);
					}
				}
			}
		}

		/// <summary>
		/// Computes StartLocation, where the text's origin goes, from the alignment codes. HPt here
		/// is the mirror vector passed in, not the extrusion field, and H is the signed height.
		/// </summary>
		void Theta(double width, double H, double height, DPoint HPt) {

			this.StartLocation = DPoint.Empty;
			DPoint p = new DPoint();
			// Text with both alignment codes 0 anchors at Point; any other alignment anchors at
			// Point1.
			if ((this.halign | this.VerticalAlign) == 0) {
				p = this.Point;
			} else {
				p = this.Point1;
			}

			switch (this.halign) {
				// mirror.Z is -1 when neither backward flag is set, so centring a width of 10 at
				// WidthScale 1 gives X = -5, and right alignment gives -10.
				case 1:
				case 4:
					this.StartLocation.X = HPt.Z * width * WidthScale / 2;
					break;

				case 2:
					if (width >= 0 || HPt.X <= 0) this.StartLocation.X = HPt.Z * width * WidthScale;
					break;

				default:
					break;
			}
			if (width > 0) {
				// Fit modes 3 and 5 anchor at Point and stretch by oC, the XY distance to Point1
				// divided by the width. Point (0,0), Point1 (20,0) and width 10 give oC = 2, so
				// mode 3 doubles both height and width scale while mode 5 doubles only the width
				// scale.
				if (halign == 3 || halign == 5) {
					p = this.Point;

					DPoint d = new DPoint(this.Point1.X - this.Point.X, this.Point1.Y - this.Point.Y, this.Point1.Z - this.Point.Z);
					float oC = (float)(Math.Sqrt(CADMath.Sqr(d.X) + CADMath.Sqr(d.Y)) / width);
					if ((float)this.halign == 3) {
						this.TextHeight *= (float)oC;
						H *= (float)oC;
					}
					this.WidthScale = (float)(this.WidthScale * oC);
					// With vertical code 0, mode 5 also takes its rotation from the
					// Point-to-Point1 direction. A purely vertical direction gives 90 or 270, and
					// a purely horizontal one leaves 0.
					if ((float)this.halign == 5 && (float)this.VerticalAlign == 0) {
						this.RotationAngle = 0;
						if (d.X != 0 && d.Y != 0) {
							this.RotationAngle = (float)CADConst.angle360(Math.Atan2(d.Y, d.X));
						} else if (d.X == 0 && d.Y != 0) {
							this.RotationAngle = 90 + 180 * Convert.ToSingle(Sign(d.Y) == -1);
						}
						this.WidthScale = (float)oC;
					}
					CorrectByMirroring();
				}
			}
			// Offsets from the baseline: code 1 adds a third of H, code 2 subtracts half of H, and
			// codes 3 and 4 subtract all of H.
			switch (this.VerticalAlign) {
				case 0:
					this.StartLocation.Y = 0;
					break;

				case 1:
					this.StartLocation.Y = H / 3;
					break;

				case 2:
					this.StartLocation.Y = -H / 2;
					break;

				case 3:
				case 4:
					this.StartLocation.Y = -H;
					break;

				default:
					break;
			}
			// halign 4 overrides the vertical offset with half of height, which is baselineOffset
			// on the SHX path and TextHeight on the TrueType path.
			if ((float)this.halign == 4) {
				this.StartLocation.Y = -height / 2;
			}
			// The offset is rotated with the text before the anchor point is added; Z comes from
			// the anchor alone.
			this.StartLocation = this.StartLocation.Rotate(this.RotationAngle);
			this.StartLocation = new DPoint(this.StartLocation.X + p.X, this.StartLocation.Y + p.Y, p.Z);
			// Extruded text then maps the start point through the extrusion.
			if (DPoint.Extruded(this.Extrusion)) {
				CADConst.extPoint(ref this.StartLocation, this.Extrusion);
			}
		}
		/// <summary>
		/// Transforms (x, y, 0) by the matrix and grows r to include the result.
		/// </summary>
		public void ExpR(double x, double y, CADMatrix matrix, ref DRect r) {
			DPoint p = new DPoint(x, y, 0);
			p = matrix.PtXMat(p);
			r.Expand(p);
		}
		private int Sign(double a) {
			if (a < 0) {
				return -1;
			} else {
				if (a > 0) {
					return 1;
				} else {
					return 0;
				}
			}
		}
		private void CalculateSHXFontMatrix() {
			// Sets the mirror factors, the baseline offset and the base Transform; Loaded adds
			// scale, rotation and placement on top.
			if (this.UpsideDown) {
				this.mirror.Y = -1;
			} else {
				this.mirror.Y = 1;
			}

			// The key is style backward times 2 plus entity backward. 0 keeps X; 2 (style only)
			// flips X with Z = 1; 1 or 3 flip X with Z = -1.
			switch (((Convert.ToInt32(AppliedStyle.Backward) << 1) + Convert.ToInt32(Backward))) {
				case 0:
					this.mirror.X = 1;
					this.mirror.Z = -1;
					break;

				case 2:
					this.mirror.X = -1;
					this.mirror.Z = 1;
					break;

				case 1:
				default:
					this.mirror.X = -1;
					this.mirror.Z = -1;
					break;
			}
			if (this.UpsideDown) {
				// Uses the Bounds current at call time, so the SHX path computes them first.
				this.baselineOffset = 2 * this.Bounds.bottom - this.Bounds.top;
			} else {
				this.baselineOffset = this.Bounds.bottom + this.Bounds.top;
			}
			IsShxFont = true;
			Transform = new CADMatrix();
			Transform.IdentityMat();
			if (!Converter.IsCrossoverMatrix) {
				// Unless the converter uses crossover matrices, the base matrix flips Y.
				Transform = CADMatrix.StdMat(new DPoint(1, -1, 1), DPoint.Empty);
			}
			if (this.ObliqueAngleDeg != 0) {
				try {
					// The oblique shear is divided by WidthScale so the slant stays tan(angle)
					// once the width scale is applied. On any exception the matrix falls back to
					// identity.
					Transform[1, 0] = Math.Tan(CADMath.Radian(this.ObliqueAngleDeg)) / this.WidthScale;
				} catch { Transform.IdentityMat(); }
			}
		}
		/// <summary>
		/// Works out the anchor PP and offset p like Theta, but without rotation: centring gives
		/// p.X = -width/2 and right alignment -width, so -10 for width 10. Fit modes need a width
		/// above 1e-6 and change TextHeight, WidthScale and rotation like Theta, though mode 5
		/// keeps the multiplied width scale. Codes not listed leave p as the caller passed it.
		/// </summary>
		internal void ComputeOffsets(ref float width, ref float H, ref DPoint PP, ref DPoint p) {
			float oC = 0;
			if ((this.halign | VerticalAlign) == 0) {
				PP = this.point;
			} else {
				PP = this.FirstPoint;
			}
			switch (this.halign) {
				case 1:
				case 4:
					p.X = -width / 2;
					break;

				case 2:
					p.X = -width;
					break;

				default:
					break;
			}
			if (width > 1e-6) {
				if (halign == 3 || halign == 5) {
					PP = this.point;
					DPoint fp = new DPoint(this.FirstPoint.X - this.point.X, this.FirstPoint.Y - this.point.Y, this.FirstPoint.Z - this.point.Z);

					oC = (float)Math.Sqrt(CADMath.Sqr(fp.X) + CADMath.Sqr(fp.Y)) / width;
					if (this.halign == 3) {
						this.TextHeight *= oC;
						H = (float)(H * oC);
					}
					this.WidthScale = (float)(this.WidthScale * oC);
					if ((float)this.halign == 5 && (float)this.VerticalAlign == 0) {
						this.RotationAngle = 0;
						if (fp.X != 0 && fp.Y != 0) {
							this.RotationAngle = (float)CADConst.angle360(Math.Atan2(fp.Y, fp.X));
						} else if (fp.X == 0 && fp.Y != 0) {
							this.RotationAngle = 90 + 180 * Convert.ToInt32(Sign(fp.Y) == -1);
						}
					}
					CorrectByMirroring();
				}
			}

			// Vertical code 0 uses 0.8 of H, code 1 all of H and code 2 half of H; halign 4 forces
			// half.
			switch (this.VerticalAlign) {
				case 0:
					p.Y = H * 0.8;
					break;

				case 1:
					p.Y = H;
					break;

				case 2:
					p.Y = H / 2;
					break;

				default:
					break;
			}
			if ((float)this.halign == 4) {
				p.Y = H / 2;
			}

		}

		/// <summary>
		/// Adopts the style's font and flags from scratch; AStyle is dereferenced, so it must not
		/// be null.
		/// </summary>
		public void ChangeByStyle(CADStyle AStyle) {

			AppliedStyle = AStyle;
			BaseFontName = AppliedStyle.FontName;
			this.TextStyle = System.Drawing.FontStyle.Regular;
			IsBold = false;
			IsItalic = false;
			IsUnderline = false;
			IsStrikeout = false;
			// A named style font means a system font: its style flags apply and the name is cut at
			// the first dot, so arial.ttf becomes arial.
			if (AppliedStyle.FontName.Length > 0) {
				this.TextStyle = AppliedStyle.FontStyle;
				int pos = AppliedStyle.FontName.IndexOf(".");
				if (pos != -1) {
					BaseFontName = AppliedStyle.FontName.Substring(0, pos);
				}
				UsesWinFont = true;
			} else {
				// Otherwise the internal font name is used, and it counts as a system font only if
				// it contains .TTF in any letter case.
				UsesWinFont = (AppliedStyle.InternalFontName.ToUpper().IndexOf(".TTF") > -1);
				int pos = AppliedStyle.FontName.IndexOf(".");
				if (pos > -1 & !UsesWinFont) {
					BaseFontName = AppliedStyle.InternalFontName.Substring(0, AppliedStyle.FontName.Length - pos + 1);
				} else {
					BaseFontName = AppliedStyle.InternalFontName;
				}
			}
			if (this.IsInsideMText) {
				// Inside an MText, the style's oblique angle and width apply only where the values
				// are still at their defaults of 0 and 1.
				if ((float)ObliqueAngleDeg == 0) {
					ObliqueAngleDeg = AppliedStyle.ObliqueAngle;
				}
				if ((float)WidthScale == 1) {
					WidthScale = (float)AppliedStyle.Scale;
				}
			}
		}

		private void SetGeneration(byte value) {
			genFlags = value;
		}

		private byte GetGeneration() {
			// The byte is rebuilt from Backward and UpsideDown rather than returned raw, so a
			// style's upside-down bit shows: entity bit 0x02 with style bit 0x04 reads back as 6.
			// SetGeneration, by contrast, stores the byte as given.
			return (byte)(2 * Convert.ToByte(Backward) + 4 * Convert.ToByte(UpsideDown));
		}
	}
}
