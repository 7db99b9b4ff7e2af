/*
 * Represents a dimension entity as a block insert and, once a drawing has been read, rebuilds that
 * block from the definition points: extension lines, dimension-line pieces, measured text,
 * arrowheads and tick marks. Every style-backed property reads through GetStyle, which returns the
 * per-dimension override style when the variable's bit is set in overrideMask (or when no shared
 * style exists) and the shared style otherwise. Setters set that bit and write into the override
 * style through Properties. Loaded assigns the standard style if none is set and then calls
 * ConvertInternal, which runs MakeSolid, MakeTriangle, MakeNo, TestPoints, CreateText, Dimensions
 * and SetupArrow in that order; Dimensions in turn drives MakeParams, ArrowSwitch and
 * TextAlignment. RotateEnt fills the textBoxCorners array, and TestLIO and TextAlignment read it
 * later in the same build.
 */
using System;
using System.Xml.Serialization;
using CADImport.FaceModule;

namespace CADImport
{
	/// <summary>
	/// Summary description for CADDimension. CAD Dimensions.
	/// </summary>
	[Serializable()]
	public class CADDimension: CADInsert
	{
		/// <summary>
		/// Definition point; Dimensions takes the extension direction from linDefPoint2 to this
		/// point, and LoadTestDimension skips the build when middlePoint equals it exactly.
		/// </summary>
		private DPoint defPoint;
		private DPoint arcDefPoint;
		private CADEntity assocEntity;
		/// <summary>
		/// Style shared with other entities, used for every variable whose bit is clear in
		/// overrideMask; Loaded fills it by name when still null, and Dimensions reads its DIMLFAC
		/// directly.
		/// </summary>
		private CADDimensionStyle sharedStyle;
		/// <summary>
		/// Per-dimension values, created on first need by GetStyle (as a copy of sharedStyle) or by
		/// Properties (empty); only the entries whose bits are set in overrideMask are ever read
		/// back.
		/// </summary>
		private CADDimensionStyle overrideStyle;
		/// <summary>
		/// Bit-coded flags; the build compares them with 0, 1, 128 and 129, and values of 128 or
		/// more take the text position from middlePoint instead of the midpoint of the dimension
		/// line.
		/// </summary>
		private byte flags;
		/// <summary>
		/// The two measured points; CreateText uses their distance for the default text, and
		/// Dimensions starts Arrow[1] at linDefPoint1 and Arrow[0] at linDefPoint2, and may
		/// overwrite linDefPoint2 in the fallback branch.
		/// </summary>
		private DPoint linDefPoint1;
		private DPoint linDefPoint2;
		/// <summary>
		/// Text position for Flags of 128 or more, and the point through which Arrows moves both
		/// extension-line ends.
		/// </summary>
		private DPoint middlePoint;
		private DPoint radDefPoint;
		/// <summary>
		/// Explicit text angle in degrees; RotateEnt uses it instead of the line angle whenever it
		/// is above 1E-6.
		/// </summary>
		private double textRotation;
		/// <summary>
		/// Replaces the measured string in LoadTextStr whenever it differs from string.Empty.
		/// </summary>
		private string textOverride;
		/// <summary>
		/// Corner indices: [0] top-left, [1] top-right, [2] bottom-right, [3] bottom-left of the
		/// text box before RotateEnt turns it.
		/// </summary>
		private DPoint[] textBoxCorners;
		/// <summary>
		/// DimName bits; a set bit sends GetStyle to overrideStyle for that variable. Every setter
		/// here passes true to SetValue, so setters only add bits, while AssignEntity replaces the
		/// whole mask.
		/// </summary>
		private DimName overrideMask;


		public override void Dispose()
		{
			// assocEntity and sharedStyle are only referenced here, so they are released without disposing; overrideStyle is
			// owned by this dimension and disposed.
			assocEntity = null;
			sharedStyle = null;
			CADConst.DisposeObject(overrideStyle);

			overrideStyle = null;
			// If ConvertInternal ended with an exception, textBoxCorners is still set, so it is
			// cleared here as well.
			textBoxCorners = null;

			base.Dispose();
		}
				
		/// <summary>
		/// Gets and sets the ExtLineExt extension line extension factor. The offsetof the dimension line extension, 
		/// distance from the ExtLineExt point.
		/// </summary>
		public double ExtLineExt
		{
			// Reads from the shared style until a setter marks DIMEXE as overridden.
			get
			{
				return GetStyle(DimName.DIMEXE).ExtLineExt;
			}
			set
			{
				// The bit is set before writing, so the next get reads overrideStyle; if
				// Properties creates that style here it starts empty, but other variables still
				// read sharedStyle because their bits stay clear.
				SetValue(DimName.DIMEXE, true);
				Properties.ExtLineExt = value;
			}
		}

		/// <summary>
		/// Gets and sets the ExtLineOffset extension line extension factor. The offset of the dimension line extension, 
		/// distance from the arrow point.
		/// </summary>
		public double ExtLineOffset
		{
			get
			{
				// Dimensions and ExtReference move the extension-line starts by this distance away
				// from the measured points.
				return GetStyle(DimName.DIMEXO).ExtLineOffset;
			}
			set
			{
				SetValue(DimName.DIMEXO, true);
				Properties.ExtLineOffset = value;
			}
		}

		/// <summary>
		/// Gets and sets the DIMCLRD dimension line color.
		/// </summary>
		public System.Drawing.Color DIMCLRD
		{
			get
			{
				// SetStatePropertyLines applies this color to the dimension-line pieces Arrow[2]
				// and Arrow[3].
				return GetStyle(DimName.DIMCLRD).DIMCLRD;
			}
			set
			{
				SetValue(DimName.DIMCLRD, true);
				Properties.DIMCLRD = value;
			}
		}

		/// <summary>
		/// Gets and sets the DIMCLRE extension line color.
		/// </summary>
		public System.Drawing.Color DIMCLRE
		{
			get
			{
				// SetStatePropertyLines applies this color to the extension lines Arrow[0] and
				// Arrow[1].
				return GetStyle(DimName.DIMCLRE).DIMCLRE;
			}
			set
			{
				SetValue(DimName.DIMCLRE, true);
				Properties.DIMCLRE = value;
			}
		}

		/// <summary>
		/// Gets and sets the DIMCLRT dimension text color.
		/// </summary>
		public System.Drawing.Color DIMCLRT
		{
			get
			{
				// CreateText copies this color to the dimension text.
				return GetStyle(DimName.DIMCLRT).DIMCLRT;
			}
			set
			{
				SetValue(DimName.DIMCLRT, true);
				Properties.DIMCLRT = value;
			}
		}

		/// <summary>
		/// Gets and sets the DIMDEC decimal precision.
		/// </summary>
		public int DIMDEC
		{
			get
			{
				// Same DIMDEC slot as Precision, so both properties read and write one value.
				return GetStyle(DimName.DIMDEC).DIMDEC;
			}
			set
			{
				SetValue(DimName.DIMDEC, true);
				Properties.DIMDEC = value;
			}
		}

		/// <summary>
		/// Gets and sets the DIMLFAC measurement scale factor when the dimension is created.
		/// </summary>
		public double DIMLFAC
		{
			get
			{
				// Same slot as MeasurementsScale; CreateText uses it, but the text rebuilt in
				// Dimensions multiplies by sharedStyle.DIMLFAC and so ignores an override set
				// here.
				return GetStyle(DimName.DIMLFAC).DIMLFAC;
			}
			set
			{
				SetValue(DimName.DIMLFAC, true);
				Properties.DIMLFAC = value;
			}
		}

		/// <summary>
		/// Gets and sets the DIMLWD dimension line lineweight.
		/// </summary>
		public double DIMLWD
		{
			get
			{
				// Line weight given to Arrow[2] and Arrow[3] in SetStatePropertyLines.
				return GetStyle(DimName.DIMLWD).DIMLWD;
			}
			set
			{
				SetValue(DimName.DIMLWD, true);
				Properties.DIMLWD = value;
			}
		}

		/// <summary>
		/// Gets and sets the DIMLWE extension line lineweight.
		/// </summary>
		public double DIMLWE
		{
			get
			{
				// Line weight given to Arrow[0] and Arrow[1] in SetStatePropertyLines.
				return GetStyle(DimName.DIMLWE).DIMLWE;
			}
			set
			{
				SetValue(DimName.DIMLWE, true);
				Properties.DIMLWE = value;
			}
		}

		/// <summary>
		/// Gets and sets the DIMTIX measurements text placement.
		/// </summary>
		public int DIMTIX
		{
			get
			{
				// Same DIMTIX slot as ForceText.
				return GetStyle(DimName.DIMTIX).DIMTIX;
			}
			set
			{
				SetValue(DimName.DIMTIX, true);
				Properties.DIMTIX = value;
			}
		}

		/// <summary>
		/// Gets and sets the DIMTIH text inside horizontal.
		/// </summary>
		public bool DIMTIH
		{
			get
			{
				// TextAlign derives its value from this flag together with DIMTOH.
				return GetStyle(DimName.DIMTIH).DIMTIH;
			}
			set
			{
				SetValue(DimName.DIMTIH, true);
				Properties.DIMTIH = value;
			}
		}

		/// <summary>
		/// Gets and sets the DIMTOH text outside horizontal.
		/// </summary>
		public bool DIMTOH
		{
			get
			{
				return GetStyle(DimName.DIMTOH).DIMTOH;
			}
			set
			{
				SetValue(DimName.DIMTOH, true);
				Properties.DIMTOH = value;
			}
		}

		/// <summary>
		/// Gets and sets the DIMSD1 suppress first dimension line.
		/// </summary>
		public bool DIMSD1
		{
			get
			{
				// When true, SetStatePropertyLines hides Arrow[2].
				return GetStyle(DimName.DIMSD1).DIMSD1;
			}
			set
			{
				SetValue(DimName.DIMSD1, true);
				Properties.DIMSD1 = value;
			}
		}

		/// <summary>
		/// Gets and sets the DIMSD2 suppress second dimension line.
		/// </summary>
		public bool DIMSD2
		{
			get
			{
				// When true, SetStatePropertyLines hides Arrow[3].
				return GetStyle(DimName.DIMSD2).DIMSD2;
			}
			set
			{
				SetValue(DimName.DIMSD2, true);
				Properties.DIMSD2 = value;
			}
		}

		/// <summary>
		/// Gets and sets the DIMSE1 suppress first extension line.
		/// </summary>
		public bool DIMSE1
		{
			get
			{
				// When true, SetStatePropertyLines hides the extension line Arrow[0].
				return GetStyle(DimName.DIMSE1).DIMSE1;
			}
			set
			{
				SetValue(DimName.DIMSE1, true);
				Properties.DIMSE1 = value;
			}
		}

		/// <summary>
		/// Gets and sets the DIMSE2 suppress second extension line.
		/// </summary>
		public bool DIMSE2
		{
			get
			{
				// When true, SetStatePropertyLines hides the extension line Arrow[1].
				return GetStyle(DimName.DIMSE2).DIMSE2;
			}
			set
			{
				SetValue(DimName.DIMSE2, true);
				Properties.DIMSE2 = value;
			}
		}

		/// <summary>
		/// Gets and sets the ArcDefPoint arc length def point.
		/// </summary>
		public DPoint ArcDefPoint
		{
			get
			{
				return arcDefPoint;
			}
			set
			{
				arcDefPoint = value;
			}
		}

		/// <summary>
		/// Gets and sets the RadDefPoint.
		/// </summary>
		public DPoint RadDefPoint
		{
			get
			{
				return radDefPoint;
			}
			set
			{
				radDefPoint = value;
			}
		}

		/// <summary>
		/// Gets and sets the arrow block names to use at the end of each dimension line. 
		/// As of AutoCAD R2005, the option group code is 342, and you can now use this code to 
		/// configure custom user blocks. Note that this dimvar does not have any effect on Arcs arrows.
		/// </summary>
		public byte ArrowType1
		{
			get
			{
				return GetStyle(DimName.DIMBLK1).ArrowType1;
			}
			set
			{
				SetValue(DimName.DIMBLK1, true);
				Properties.ArrowType1 = value;
			}
		}

		/// <summary>
		/// Gets and sets the DIMBLK2 arrow block name for testing a user arrow type in an example.
		/// As of AutoCAD R2005, the option group code is 342, 
		/// and you can now use this code to configure custom user blocks.
		/// </summary>
		public byte ArrowType2
		{
			get
			{
				return GetStyle(DimName.DIMBLK2).ArrowType2;
			}
			set
			{
				SetValue(DimName.DIMBLK2, true);
				Properties.ArrowType2 = value;
			}
		}

		/// <summary>		
		/// Gets and sets the TextHeight of the dimension text.
		/// </summary>		
		public double TextHeight
		{
			get
			{
				// CreateText copies this value to the text entity's Height.
				return GetStyle(DimName.DIMTXT).TextHeight;
			}
			set
			{
				SetValue(DimName.DIMTXT, true);
				Properties.TextHeight = value;
			}
		}
	
		/// <summary>		
		/// Gets and sets the DIMGAP style TextOffset.
		/// </summary>		
		public double TextOffset
		{
			get
			{
				// Gap around the text: RotateEnt pads SHX text boxes by its absolute value,
				// ArrowOutLine spaces leader text with it, and MakeParams uses it in its fit
				// tests.
				return GetStyle(DimName.DIMGAP).TextOffset;
			}
			set
			{
				SetValue(DimName.DIMGAP, true);
				Properties.TextOffset = value;
			}
		}

		/// <summary>		
		/// Gets and sets the TextRotation property. Controls the angle of measurement dimension.
		/// </summary>		
		public double TextRotation
		{
			get
			{
				return textRotation;
			}
			set
			{
				textRotation = value;
			}
		}

		/// <summary>		
		/// Gets and sets the TextAlign option. Controls the dimension text alignment.
		/// </summary>		
		public int TextAlign
		{
			get
			{
				// DIMTIH wins even when DIMTOH is also set, giving 0; only DIMTOH gives 2; neither
				// gives 1. RotateEnt aligns the text with the line only for values above 0.
				if(GetStyle(DimName.DIMTIH).DIMTIH)
					return 0;				
				else if(GetStyle(DimName.DIMTOH).DIMTOH)
					return 2;
				else
					return 1;
			}
			set
			{
				// Value 1 clears both flags and 2 sets only DIMTOH; any other value sets both
				// flags, so the getter then returns 0.
				bool dh = false;
				bool doh = false;
				if(value == 2)
					doh = true;				
				else if(value != 1)
				{
					dh = true;
					doh = true;
				}
				// Both bits are marked as overridden even when the flag becomes false, so the
				// shared style no longer affects the alignment afterwards.
				SetValue(DimName.DIMTIH, true);
				Properties.DIMTIH = dh;
				SetValue(DimName.DIMTOH, true);
				Properties.DIMTOH = doh;
			}
		}

		/// <summary>		
		/// Gets and sets the TextOverride option. Controls the user override dimension text.
		/// </summary>		
		public string TextOverride
		{
			get
			{
				return textOverride;
			}
			set
			{
				textOverride = value;
			}
		}

		/// <summary>		
		/// Gets and sets the TextPosVert property. Controls vertical positioning pf dimension text above the dimension line.
		/// </summary>
		public DimTextPosVert TextPosVert
		{
			get
			{
				// TextAlignment returns at once for Center and JIS, and Dimensions checks this
				// value on the shared style before it calls TextAlignment.
				return GetStyle(DimName.DIMTAD).TextPosVert;
			}
			set
			{
				SetValue(DimName.DIMTAD, true);
				Properties.TextPosVert = value;
			}
		}

		/// <summary>		
		/// Gets and sets the Precision property. Controls the number of places to the right of the decimal point in a dimensional measurement.
		/// </summary>
		public int Precision
		{
			get
			{
				// Alias of the DIMDEC property.
				return GetStyle(DimName.DIMDEC).DIMDEC;
			}
			set
			{
				SetValue(DimName.DIMDEC, true);
				Properties.DIMDEC = value;
			}
		}

		/// <summary>		
		/// Gets and sets the MeasurementsScale property. Controls the dimension measurement global scale factor
		/// </summary>		
		public double MeasurementsScale
		{
			get
			{
				// CreateText multiplies the linDefPoint1–linDefPoint2 distance by this factor.
				return GetStyle(DimName.DIMLFAC).DIMLFAC;
			}
			set
			{
				SetValue(DimName.DIMLFAC, true);
				Properties.DIMLFAC = value;
			}
		}
		
		/// <summary>		
		/// Gets or sets the TextStyle associated to the dimension.
		/// </summary>		
		public CADStyle TextStyle
		{
			get
			{
				// CreateText applies this style to the text through ApplyStyle.
				return GetStyle(DimName.DIMTXSTY).TextStyle;
			}
			set
			{
				SetValue(DimName.DIMTXSTY, true);
				Properties.TextStyle = value;
			}
		}

		/// <summary>		
		/// Gets or sets the Associated dimension entity.
		/// </summary>
		public CADEntity AssociatedEntity
		{
			get
			{
				return assocEntity;
			}
			set
			{
				assocEntity = value;
			}
		}

		/// <summary>
		/// Picks which style object holds the current value of one dimension variable.
		/// </summary>
		private CADDimensionStyle GetStyle(DimName Name)
		{
			// A per-dimension override is kept in overrideStyle; the shared style sharedStyle is used only when it
			// exists and the bit for this variable is not set in overrideMask.
			if (sharedStyle == null || (overrideMask & Name) != 0)				
			{
				if(overrideStyle == null) 
				{
					this.overrideStyle = new CADDimensionStyle();
					// sharedStyle may be null here; what AssignEntity does with a null source is up to
					// CADDimensionStyle.
					overrideStyle.AssignEntity(this.sharedStyle);
				}
				// Example: with a shared style and only DIMEXE in the mask,
				// GetStyle(DimName.DIMEXE) returns overrideStyle and GetStyle(DimName.DIMEXO)
				// returns sharedStyle.
				return overrideStyle;
			}
			else
				return sharedStyle;
		}

		/// <summary>
		/// Adds (true) or removes (false) Name's bits in overrideMask, which decides the style
		/// GetStyle uses for that variable.
		/// </summary>
		private void SetValue(DimName Name, bool Value)
		{
			if(Value)
				overrideMask |= Name;			
			else
				overrideMask &= ~Name;
		}

		/// <summary>
		/// With no shared style, every getter goes to a lazily created overrideStyle until Style is
		/// set or Loaded runs.
		/// </summary>
		public CADDimension()
		{
			sharedStyle = null;
			textOverride = string.Empty;
		}

		/// <summary>
		/// Gets the temporary DimensionStyle used for the style of dimension.
		/// </summary>
		protected CADDimensionStyle Properties
		{
			get
			{
				// Unlike GetStyle, this creates an empty style without copying sharedStyle, so if a setter
				// runs before any getter the override starts from defaults rather than the shared
				// style.
				if(overrideStyle == null) 
					overrideStyle = new CADDimensionStyle();				
				return overrideStyle;
			}
		}

		/// <summary>
		/// Assign the entity.
		/// </summary>
		/// <param name="source">Source entity to be assigned.</param>
		public override void AssignEntity(CADEntity source)
		{
			// Base insert fields are copied first; the dimension fields follow only for a
			// CADDimension source.
			base.AssignEntity (source);
			if (source is CADDimension)
			{
				CADDimension  s = source as CADDimension;
				// The override mask is copied together with a copy of the override values in overrideStyle.
				this.overrideMask = s.overrideMask;
				if(s.overrideStyle != null)
				{
					// A new style object is filled from the source, so the two dimensions hold
					// separate override objects.
					this.overrideStyle = new CADDimensionStyle();
					this.overrideStyle.AssignEntity(s.overrideStyle);
				}
				// Only these points and flags are copied; textRotation, textOverride, arcDefPoint,
				// radDefPoint and assocEntity keep this dimension's values.
				this.defPoint = s.defPoint;
				// The shared style is copied by reference, unlike the override style.
				this.sharedStyle = s.sharedStyle;
				this.flags = s.flags;
				this.linDefPoint1 = s.linDefPoint1;
				this.linDefPoint2 = s.linDefPoint2;
				this.middlePoint = s.middlePoint;
			}
		}

		/// <summary>
		/// Gets and sets the ForceText flag.
		/// </summary>
		public int ForceText
		{
			get
			{
				// Same DIMTIX slot as the DIMTIX property.
				return GetStyle(DimName.DIMTIX).DIMTIX;
			}
			set
			{
				SetValue(DimName.DIMTIX, true);
				Properties.DIMTIX = value;
			}	
		}

		/// <summary>
		/// Gets and sets the arrow size.
		/// </summary>
		public double ArrowSize
		{
			get
			{
				// Scale of the arrow inserts in SetupArrow and the unit used in the fit thresholds
				// of MakeParams and ArrowOutLine.
				return GetStyle(DimName.DIMASZ).ArrowSize;
			}
			set
			{
				SetValue(DimName.DIMASZ, true);
				Properties.ArrowSize = value;
			}
		}

		/// <summary>
		/// Gets the EntityType of the Dimension.
		/// </summary>
		public override EntityType EntType
		{
			get
			{
				return EntityType.Dimension;
			}
		}

		/// <summary>
		/// Gets and sets the middle point (where the text is placed).
		/// </summary>
		public DPoint DefPoint
		{
			get
			{
				return defPoint;
			}
			set
			{
				defPoint = value;
			}
		}

		/// <summary>
		/// Gets and sets the flags. Bit coded(0-32).
		/// (+32) Ordinate type.
		/// (+128) This is modified by the dimension entity.
		/// </summary>
		public byte Flags
		{
			get
			{
				return flags;
			}
			set
			{
				flags = value;
			}
		}

		/// <summary>
		/// Gets and sets the LinDefPoint1 definition point (when the dimension was created).
		/// </summary>
		public DPoint LinDefPoint1
		{
			get
			{
				return linDefPoint1;
			}
			set
			{
				linDefPoint1 = value;
			}
		}

		/// <summary>
		/// Gets and sets the LinDefPoint2 definition point (when the dimension was created).
		/// </summary>
		public DPoint LinDefPoint2
		{
			get
			{
				return linDefPoint2;
			}
			set
			{
				linDefPoint2 = value;
			}
		}

		/// <summary>
		/// Gets and sets the MiddlePoint (where the text is placed).
		/// </summary>
		public DPoint MiddlePoint
		{
			get
			{
				return middlePoint;
			}
			set
			{
				middlePoint = value;
			}
		}

		/// <summary>
		/// Gets and sets the Style saved to be used by the dimension.
		/// </summary>
		public CADDimensionStyle Style
		{
			get
			{
				
				// A fresh default style is returned when none is set, so the getter never yields
				// null, and values written into that temporary object are not kept.
				if(sharedStyle == null)
					return new CADDimensionStyle();
				else
					return sharedStyle;
			}
			set
			{
				sharedStyle = value;
			}
		}

		private bool IsInternalDimension
		{
			get
			{
				// Without a block the dimension counts as internal; otherwise the block name must
				// contain CADConst.DimensionBlockPrefix, as the names generated in ConvertInternal
				// do.
				if(blockRef == null)
					return true;
				else
					return blockRef.Name.IndexOf(CADConst.DimensionBlockPrefix) != -1;
			}
		}

		/// <summary>
		/// Completes loading of the dimension: assigns the default dimension style if none is set
		/// and builds the dimension geometry when required.
		/// </summary>
		public override void Loaded (CADConverter AConverter)
		{
			Converter = AConverter;
			// The default style is looked up by name only when none was assigned, and must be set
			// before ConvertInternal reads sharedStyle.DIMLFAC.
			if(sharedStyle == null)
				this.sharedStyle = Converter.DimensionStyleByName(CADConst.StandardStyleName);
			// The block is rebuilt only when the converter's afterReadDone is set and the
			// dimension is internal; other dimensions keep the block they were loaded with.
			if(AConverter.afterReadDone && IsInternalDimension)
				ConvertInternal(AConverter);
			// The base class finishes loading after the block has been rebuilt.
			base.Loaded (AConverter);
		}

		/// <summary>
		/// Returns the direction from APoint1 to APoint2 in radians, from atan(|dY|/|dX|) and a
		/// quadrant code built from the signs. Example: (0,0) to (-1,1) gives X &lt; 0 so P.X = 1,
		/// P.Y = 0, code 2, angle 180 − 45 = 135°, about 2.356 rad.
		/// </summary>
		private double ConvertAnglePoint(DPoint APoint1, DPoint APoint2)
		{
			double X,Y,Angle;
			System.Drawing.Point P;
			
			P = new System.Drawing.Point();
			X = APoint2.X - APoint1.X;
			Y = APoint2.Y - APoint1.Y;
	
			P.X = Convert.ToInt32(X < 0);
			P.Y = Convert.ToInt32(Y < 0);	

			X = Math.Abs(X);
			Y = Math.Abs(Y);
	
			// A near-vertical vector gives 90° upward or 270° downward; a zero-length vector also
			// lands here and yields 90°.
			if(X < 1E-006)
				Angle = 90 + (180 * P.Y);
			else
			{
				// 57.29577951308232 is 180/π, so the quadrant work is done in degrees and
				// converted back to radians at the end.
				Angle = 57.29577951308232 * Math.Atan((Y / X));
				switch((P.X << 1) + P.Y)
				{
					case 1:
						Angle = 360 - Angle;
						break;
					case 2:
						Angle = 180 - Angle;
						break;
					case 3:
						Angle = 180 + Angle;
						break;
				}
			}
			Angle *= 0.017453292519943295;
			return Angle;
		}

		private double MeasureEntityHeight(CADText Entity)
		{
			return (Entity.Bounds.top - Entity.Bounds.bottom) * 0.5;
		}

		private double MeasureEntityWidth(CADText Entity)
		{
			return (Entity.Bounds.right - Entity.Bounds.left) * 0.5;
		}

		/// <summary>
		/// Full 3D distance, Z included.
		/// </summary>
		private double DistancePoint(DPoint APoint1, DPoint APoint2)
		{
			return Math.Sqrt(CADMath.Sqr(APoint2.X - APoint1.X) + CADMath.Sqr(APoint2.Y - APoint1.Y) + CADMath.Sqr(APoint2.Z - APoint1.Z));
		}

		/// <summary>
		/// True when lines P1P2 and P3P4 are not parallel, i.e. the 2D cross product of their
		/// directions is at least 1E-6 in size. Example: (0,0)-(1,0) against (0,0)-(0,1) gives
		/// (−1)(−1) − 0 = 1, so true.
		/// </summary>
		private bool InterPoint(DPoint P1, DPoint P2, DPoint P3, DPoint P4)
		{
			double UMin;
			UMin = (P1.X - P2.X) * (P3.Y - P4.Y) - (P1.Y - P2.Y) * (P3.X - P4.X);
			return Math.Abs(UMin) >= 1E-006;
		}

		/// <summary>
		/// Foot of the perpendicular from APoint onto y = AProj·x + ANum, with Z set to 0. Example:
		/// line y = x (AProj 1, ANum 0) and point (2,0) give x = (0 + 0 + 2)/2 = 1, y = 1.
		/// </summary>
		private DPoint RecalcPoint(double AProj, double ANum, DPoint APoint)
		{
			DPoint try0;
			try0 = new DPoint();
			try0.X = (-ANum * AProj + APoint.Y * AProj + APoint.X) / (1+AProj*AProj);
			try0.Y = AProj * try0.X + ANum;
			try0.Z = 0;
			return try0;
		}

		/// <summary>
		/// Projects APoint3 onto the line through APoint1 and APoint2 into APoint4; for a vertical
		/// line (|dX| ≤ 1E-6) it returns false and leaves APoint4 unchanged.
		/// </summary>
		private bool Point2Vertical(DPoint APoint1, DPoint APoint2, DPoint APoint3, ref DPoint APoint4)
		{
			double X,Proj,ANum;
			X = APoint2.X - APoint1.X;
			bool t = Math.Abs(X) > 1E-006;
			if(t)
			{
				Proj = (APoint2.Y - APoint1.Y) / X;
				ANum = APoint1.Y - Proj * APoint1.X;
				APoint4 = RecalcPoint(Proj,ANum,APoint3);
			}
			return t;
		}

		/// <summary>
		/// Same projection as Point2Vertical, but a vertical line is handled here by taking X from
		/// APoint1 and Y from APoint3.
		/// </summary>
		private DPoint GetDimensionPoint(DPoint APoint1, DPoint APoint2, DPoint APoint3)
		{
			double X,Proj,ANum;
			DPoint returnValue;			
			X = APoint2.X - APoint1.X;
			if(Math.Abs(X) > 1E-006)
			{
				Proj = (APoint2.Y - APoint1.Y) / X;
				ANum = APoint1.Y - Proj * APoint1.X;
				returnValue = RecalcPoint(Proj,ANum,APoint3);
			}
			else
			{
				returnValue = new DPoint();
				returnValue.X = APoint1.X;
				returnValue.Y = APoint3.Y;
				returnValue.Z = 0;
			}
			return returnValue;
		}

		/// <summary>
		/// Returns the direction from APoint1 to APoint2 in radians, 0 to 2π, from
		/// asin(|dY|/distance) and the signs of APoint1 − APoint2; coincident points give 0.
		/// Example: (1,1) to (0,0) has X = 1, Y = 1, so π + π/4 = 225°.
		/// </summary>
		private double DistancePoint2(DPoint APoint1, DPoint APoint2)
		{
			double X,Y,Angle;

			Y = APoint1.Y - APoint2.Y;
			X = APoint1.X - APoint2.X;
			double t = DistancePoint(APoint1,APoint2);
			if (t > 1E-006)
			{
				Angle = Math.Asin( Math.Abs(Y) / t);
				if(X < 0 && Y > 0)
					Angle = 6.283185307179586 - Angle;
				else if(X > 0 && Y < 0)
					Angle = 3.141592653589793 - Angle;
				else if(X >= 0 && Y >= 0)
					Angle = 3.141592653589793 + Angle;
			}
			else
				Angle = 0;
			return Angle;
		}

		/// <summary>
		/// Intersects segment P–P1 with segment P2–P3 using the parameter Num along the first and
		/// Num1 along the second. Example: P(0,0), P1(2,0), P2(1,−1), P3(1,1) give Denom = 4, Num =
		/// 0.5, Num1 = 0.5, so P4 = (1,0).
		/// </summary>
		private bool TestLines(DPoint P, DPoint P1, DPoint P2, DPoint P3, ref DPoint P4)
		{
			double Num, Num1;
			bool returnValue;			
			returnValue = false;
			double X12 = P1.X - P.X;
			double Y12 = P1.Y - P.Y;
			double X34 = P3.X - P2.X;
			double Y34 = P3.Y - P2.Y;
			double TopVal = -1E-06;
			double BotVal = 1.000001;
			double Denom = X12 * Y34 - X34 * Y12;
			// Parallel or degenerate segments (|Denom| ≤ 1E-6) never count as a hit, and P4 is
			// left unchanged.
			if (Math.Abs(Denom) > 1E-06)
			{
				double XRef = P.X - P2.X;
				double YRef = P.Y - P2.Y;
				Num = (YRef * X34 - XRef * Y34);
				Num1 = (YRef * X12 - XRef * Y12);
				Num /= Denom;
				Num1 /= Denom;
				// Both parameters must lie within [−1E-6, 1.000001], so touching the ends counts
				// as a hit.
				if ((Num >= TopVal) && (Num <= BotVal) && (Num1 >= TopVal) && (Num1 <= BotVal))
				{
					P4 = new DPoint((P.X + (Num * X12)), (P.Y + (Num * Y12)), 0);
					returnValue = true;
				}

			}
			return returnValue;
		}

		/// <summary>
		/// Intersects the segment with the four text box edges in textBoxCorners (set by RotateEnt). BitTest
		/// records hit edges as decimal digits, e.g. 1010 for edges 1 and 3; the search stops after
		/// two hits, so OutP needs room for two points.
		/// </summary>
		private void TestLIO(DPoint P, DPoint P1, ref int OutCount, ref int BitTest, ref DPoint[] OutP)
		{
			OutCount = 0;
			BitTest = 0;
			for(int i = 0; i < 3; i++)
			{
				// OutP[OutCount] receives a point only when TestLines hits, so after a miss the
				// next edge writes into the same slot.
				if(TestLines(P,P1,this.textBoxCorners[i],this.textBoxCorners[i + 1],ref OutP[OutCount]))
				{
					switch(i)
					{
						case 0:
							BitTest = BitTest + 1;
							break;
						case 1:
							BitTest = BitTest + 10;
							break;
						case 2:
							BitTest = BitTest + 100;
							break;
					}
					OutCount = OutCount + 1;
				}
				if (OutCount > 1)
					break;
			}
			// The closing edge textBoxCorners[3]–textBoxCorners[0] is checked last, and only when fewer than two hits
			// were found.
			if(OutCount < 2 && TestLines(P,P1,this.textBoxCorners[0],this.textBoxCorners[3],ref OutP[OutCount]))
			{
				OutCount = OutCount + 1;
				BitTest = BitTest + 1000;
			}
		}

		/// <summary>
		/// A null textOverride is not equal to string.Empty, so it would be assigned as the text.
		/// </summary>
		private void LoadTextStr(CADText TextEnt, string DefStr)
		{
			if(textOverride != string.Empty)
				TextEnt.Text = textOverride;
			else {
				TextEnt.Text = DefStr;
			}
		}

		/// <summary>
		/// Bounding box of the four lines' Point values; the else-if is enough because a value
		/// above XMax cannot also be below XMin once both start at Arrow[0].
		/// </summary>
		private void ExtDimension(CADLine[] Arrow, ref double XMin, ref double YMax, ref double YMin, ref double XMax)
		{
			int i;
			
			XMin = Arrow[0].Point.X;
			XMax = XMin;
			
			YMax = Arrow[0].Point.Y;
			YMin = YMax;
			
			for(i = 0; i < 4; i ++)
			{
				if(XMax < Arrow[i].Point.X)
					XMax = Arrow[i].Point.X;
				else if(XMin > Arrow[i].Point.X)
					XMin = Arrow[i].Point.X;
			
				if(YMax < Arrow[i].Point.Y)
					YMax = Arrow[i].Point.Y;
				else if(YMin > Arrow[i].Point.Y)
					YMin = Arrow[i].Point.Y;
			}
		}
			
		/// <summary>
		/// True when APoint lies inside or on the edge of the axis-aligned box.
		/// </summary>
		private bool TestOutArrow(DPoint APoint, double XMin, double YMax, double YMin, double XMax)
		{
			return APoint.X >= XMin && APoint.Y >= YMin && APoint.X <= XMax && APoint.Y <= YMax;
		}

		/// <summary>
		/// Adds a leader line Arr from the dimension-line end nearer the reference point and places
		/// ArrowText beside it; FonArrow returns the line's unsigned angle to the horizontal, 0 to
		/// π/2.
		/// </summary>
		private void ArrowOutLine(bool Text, CADLine[] Arrow, CADConverter Converter, ref double FonArrow, CADText ArrowText, CADDimensionStyle AStyle)
		{
			double YEnd;
			double Len1, Len2;
			DPoint P1, P2, Name;
			CADLine Arr, Shelf;
			if (Flags < 128)
				Name = this.defPoint;
			else
				Name = this.middlePoint;
			Len1 = this.DistancePoint(Name, Arrow[2].Point);
			Len2 = this.DistancePoint(Name, Arrow[3].Point);
			// P1 is the end farther from the reference point and P2 the nearer one; the leader
			// starts at P2.
			if (Len1 > Len2)
			{
				P1 = Arrow[2].Point;
				P2 = Arrow[3].Point;
			}
			else
			{
				P1 = Arrow[3].Point;
				P2 = Arrow[2].Point;
			}
			Arr = new CADLine();
			Converter.OnCreate(Arr);
			Arr.Color = CADConst.clByBlock;
			Arr.Point = P2;
			Arr.Point1 = DPoint.Empty;
			double dX = P1.X - P2.X;
			double dY = P1.Y - P2.Y;
			// For a vertical line asin of |dY|/length is used where atan would divide by zero;
			// coincident ends give 0.
			if (Math.Abs(dX) < 1E-006)
			{
				double dst = this.DistancePoint(P1, P2);
				if(dst > 1E-006)
					FonArrow = Math.Asin(Math.Abs(dY / dst));
				else
					FonArrow = 0;
			}
			else
				FonArrow = Math.Atan(Math.Abs(dY / dX));
			double sin = Math.Sin(FonArrow);
			double cos = Math.Cos(FonArrow);
			int Nums;
			// Nums is +1 when P2 lies right of P1, so X offsets continue past P2 away from the
			// other end.
			if (P2.X > P1.X)
				Nums = 1;
			else
				Nums = -1;
			// Flag 129 is handled separately because the text position is taken directly from middlePoint.
			if (Flags != 129)
			{
				// With text the leader is one ArrowSize long, without text two; its Y step follows
				// the side P2 lies on.
				if (Text)
				{
					Arr.aui.X = Arr.atp.X + Nums * cos * this.ArrowSize;
					if (P2.Y > P1.Y)
						Arr.aui.Y = Arr.atp.Y + sin * ArrowSize;
					else
						Arr.aui.Y = Arr.atp.Y - sin * ArrowSize;
				}
				else
				{
					Arr.aui.X = Arr.atp.X + Nums * cos * (ArrowSize * 2);
					if (P2.Y > P1.Y)
						Arr.aui.Y = Arr.atp.Y + sin * (ArrowSize * 2);
					else
						Arr.aui.Y = Arr.atp.Y - sin * (ArrowSize * 2);
				}
				// 0.2617993877991494 rad is 15°: steeper lines get a horizontal shelf one
				// ArrowSize long at the leader end, and the text follows after a TextOffset gap;
				// text left of the shelf start is moved back by its width.
				if (FonArrow > 0.2617993877991494)
				{
					Shelf = new CADLine();
					Converter.OnCreate(Shelf);
					Shelf.Color = CADConst.clByBlock;
					Shelf.Point = Arr.Point1;
					Shelf.aui.Z = 0;
					Shelf.aui.Y = Shelf.atp.Y;
					Shelf.aui.X = Arr.aui.X + Nums * ArrowSize;
					ArrowText.aus.Y = Shelf.aui.Y;
					ArrowText.aus.X = Shelf.aui.X + Nums * TextOffset;
					if (ArrowText.Point.X < Shelf.Point.X)
						ArrowText.aus.X -= ArrowText.Box.Width;						
					Converter.Loads(Shelf);
					blockRef.AddEntity(Shelf);
				}
				else
				{
					// Shallow lines put the text straight past the leader end, one TextOffset
					// away.
					ArrowText.aus = Arr.Point1;
					ArrowText.aus.X = Arr.aui.X + (Nums * TextOffset);
				}
			}
			else
			{
				Shelf = new CADLine();
				Converter.OnCreate(Shelf);
				Shelf.Color = CADConst.clByBlock;
				Shelf.Point = this.middlePoint;
				// For flag 129 the side comes from middlePoint relative to P2 instead of from P1
				// and P2.
				if (this.middlePoint.X < P2.X)
					Nums = 1;
				else
					Nums = -1;
				Shelf.atp.X += Nums * (TextOffset + ArrowText.Box.Width * 0.5);
				Shelf.aui.Y = Shelf.atp.Y;
				// On a shallow line the leader runs to middlePoint, pulled back by half the text
				// width when longer than ArrowSize + TextOffset, and raised or lowered by sin ×
				// ArrowSize (doubled with text).
				if (FonArrow < 0.2617993877991494)
				{
					DRect TWI = ArrowText.Box;
					YEnd = TWI.Width * 0.5;
					Arr.aui = this.middlePoint;
					if (this.DistancePoint(Arr.atp, Arr.aui) > this.ArrowSize + this.TextOffset)
					{
						if (P2.X > P1.X)
							Arr.aui.X -= YEnd;
						else
							Arr.aui.X += YEnd;
					}
					if (P2.Y > P1.Y)
						Arr.aui.Y -= sin * (ArrowSize + Convert.ToInt32(Text) * ArrowSize);
					else
						Arr.aui.Y += sin * (ArrowSize + Convert.ToInt32(Text) * ArrowSize);
					Shelf.Point = Arr.Point;
					Shelf.Point1 = Arr.Point;
					ArrowText.Point = Arr.Point1;
					if (Arr.aui.X > Arr.atp.X)
						ArrowText.aus.X = Arr.aui.X - (Nums * ArrowSize);
					else
						ArrowText.aus.X = Arr.aui.X - Nums * TextOffset - YEnd;
				}
				else
				{
					// The shelf end goes where the horizontal through the shelf meets line P1–P2;
					// FonArrow is at least 15° here, so P2.Y − P1.Y is not zero.
					Shelf.aui.X = ((Shelf.aui.Y - P1.Y) * (P2.X - P1.X) / (P2.Y - P1.Y) + P1.X);
					Arr.Point1 = Shelf.Point1;
					Shelf.atp.X = Shelf.aui.X - (Nums * ArrowSize);
					ArrowText.Point = Shelf.atp;
					if (Shelf.atp.X > Shelf.aui.X)
						ArrowText.aus.X += TextOffset;
					else
						ArrowText.aus.X -= (TextOffset + ArrowText.Box.Width);
				}
				Converter.Loads(Shelf);
				blockRef.AddEntity(Shelf);
			}
			Converter.Loads(Arr);
			blockRef.AddEntity(Arr);
			// The text is lowered by half its height in every branch.
			ArrowText.aus.Y -= ArrowText.Box.Height * 0.5;
		}

		/// <summary>
		/// Index roles: Arrow[0] and Arrow[1] are extension lines (DIMSE1/2, DIMCLRE, DIMLWE),
		/// Arrow[2] and Arrow[3] the dimension-line pieces (DIMSD1/2, DIMCLRD, DIMLWD).
		/// </summary>
		private void SetStatePropertyLines(CADLine[] Arrows)
		{
			Arrows[2].Visibility = !DIMSD1;
			Arrows[3].Visibility = !DIMSD2;
			Arrows[0].Visibility = !DIMSE1;
			Arrows[1].Visibility = !DIMSE2;
			Arrows[2].Color = DIMCLRD;
			Arrows[3].Color = DIMCLRD;
			Arrows[0].Color = DIMCLRE;
			Arrows[1].Color = DIMCLRE;
			Arrows[2].LineWeight = DIMLWD;
			Arrows[3].LineWeight = DIMLWD;
			Arrows[0].LineWeight = DIMLWE;
			Arrows[1].LineWeight = DIMLWE;
		}

		/// <summary>
		/// Applies the fit state from MakeParams: 0 ends the two pieces at the text-box crossings,
		/// 1 runs both pieces over the full length and adds a leader with text, 2 swaps the ends,
		/// shrinks both pieces to points and switches to the tail arrow block, 3 does the same as 2
		/// and may add a leader without text.
		/// </summary>
		private void ArrowSwitch(int State, CADLine[] Arrow, DPoint[] Out, CADConverter Converter, CADText ArrowText, CADDimensionStyle Style, ref double  FonArrow, ref bool Reside, ref DPoint CPoint, ref string ArrType, ref double TextWidth, ref double BPath)
		{
			SetStatePropertyLines(Arrow);
			switch (State)
			{
				case 0:
				{
					bool Test;
					// Test is true when Out[0] is nearer Arrow[2]'s start; the nearer crossing
					// ends Arrow[2] and the other ends Arrow[3], so each piece stops at the text
					// box.
					Test = DistancePoint(Arrow[2].atp, Out[0]) < DistancePoint(Arrow[2].atp, Out[1]);
					Arrow[2].Point1 = Out[Convert.ToInt32(!Test)];
					Arrow[3].Point1 = Out[Convert.ToInt32(Test)];
					break;
				}
				case 1:
				{
					ArrowOutLine(true, Arrow, Converter, ref FonArrow, ArrowText, Style);
					Arrow[2].Point1 = Arrow[3].Point;
					Arrow[3].Point1 = Arrow[2].Point;
					break;
				}
				case 2:
				{
					// Reside tells SetupArrow not to add π for a leftward pair, because the ends
					// have just been swapped.
					Reside = true;
					CPoint = Arrow[2].Point;
					Arrow[2].Point = Arrow[3].Point;
					Arrow[3].Point = CPoint;
					Arrow[2].Point1 = Arrow[2].Point;
					Arrow[3].Point1 = Arrow[3].Point;
					ArrType = CADConst.sDimArrowTailBlockName;
					break;
				}
				case 3:
				{
					Reside = true;
					CPoint = Arrow[2].Point;
					Arrow[2].Point = Arrow[3].Point;
					Arrow[3].Point = CPoint;
					Arrow[2].Point1 = Arrow[2].Point;
					Arrow[3].Point1 = Arrow[3].Point;
					ArrType = CADConst.sDimArrowTailBlockName;
					// BPath here carries MakeParams' BPath1; the leader is added only when the
					// line length minus that width and two gaps is under one TextOffset, and never
					// for flag 129.
					if (TextWidth - (BPath + 2 * TextOffset) < TextOffset && Flags != 129)
						ArrowOutLine(false, Arrow, Converter, ref FonArrow, ArrowText, Style);
					break;
				}
			}
		}

		/// <summary>
		/// Places the text, finds where the dimension line crosses the text box, and picks a fit
		/// state 0 to 3 that it passes to ArrowSwitch and returns in NState.
		/// </summary>
		private void MakeParams(ref bool Reside, CADLine[] Arrow, DPoint[] Out, CADConverter Converter, CADText ArrowText, CADDimensionStyle Style, ref double  FonArrow, ref DPoint CPoint, ref string ArrType, ref double TextWidth, ref double BPath, ref double BPath1, ref int FCount, ref int TP, ref int NState, 
			ref double XMin, ref double YMax, ref double YMin, ref double XMax)
		{
			Reside = false;
			if (Flags >= 128)
				ArrowText.Point = MiddlePoint;
			else
				ArrowText.Point = new DPoint((Arrow[2].atp.X + Arrow[3].atp.X) / 2, (Arrow[2].atp.Y + Arrow[3].atp.Y) / 2, 0);
			ArrowText.aus.X -= ArrowText.Box.Width * 0.5;
			// At this point BPath is the signed Y difference of the two ends; only its sign is
			// used below, to decide on swapping the crossings.
			BPath = Arrow[3].Point.Y - Arrow[2].Point.Y;
			ArrowText.aus.Y -= ArrowText.Box.Height * 0.5;
			if (Flags > 127)
				ArrowText.aus.Y += TextOffset * (1 + 0.4 * Convert.ToInt32(ArrowText.IsShxFont));
			// The angle is converted to degrees for RotateEnt, which fills textBoxCorners for
			// TestLIO on the next line.
			RotateEnt(ArrowText, ArrowText.Point, ConvertAnglePoint(Arrow[3].Point, Arrow[2].Point) * 57.29577951308232, Math.Abs(TextOffset));
			TestLIO(Arrow[2].atp, Arrow[3].atp, ref FCount, ref TP, ref Out);
			// With fewer than two crossings the line misses the text box, so Out falls back to the
			// line ends and BPath1 to the text width.
			if (FCount < 2)
			{
				Out[0] = Arrow[3].Point;
				Out[1] = Arrow[2].Point;
				BPath1 = ArrowText.Box.Width;
			}
			else
			{
				BPath1 = DistancePoint(Out[0], Out[1]);
				// TP 1010 is the right side [1]–[2] and the left side [3]–[0]; for a rising line
				// crossing any other pair the two points are swapped.
				if (BPath > 0 & TP != 1010)
				{
					CPoint = Out[0];
					Out[0] = Out[1];
					Out[1] = CPoint;
				}
				else
				{
					// For Flags 0 with Arrow[2] left of Arrow[3], the crossings are reordered so
					// Out[0] is the left one.
					if(Flags == 0 && Arrow[2].Point.X < Arrow[3].Point.X && Out[0].X > Out[1].X)
					{
						double BLeave;
						BLeave = Out[0].X;
						Out[0].X = Out[1].X;
						Out[1].X = BLeave;
						BLeave = Out[0].Y;
						Out[0].Y = Out[1].Y;
						Out[1].Y = BLeave;
						BLeave = Out[0].Z;
						Out[0].Z = Out[1].Z;
						Out[1].Z = BLeave;
					}
				}
			}
			// TextWidth now holds the dimension-line length, not the text width.
			TextWidth = DistancePoint(Arrow[2].Point, Arrow[3].Point);
			// Unmoved text: state 0 when the line exceeds BPath1 + 2·ArrowSize + 4·TextOffset,
			// e.g. ArrowSize 0.18, TextOffset 0.09, BPath1 1 needs more than 1.72; otherwise lines
			// of at least 4·ArrowSize take state 2 when longer than 1 or when IsAngle accepts the
			// abk direction, and the rest choose 1 or 3 by the 3·ArrowSize threshold.
			if (Flags < 129)
				if (TextWidth > BPath1 + 2 * ArrowSize + 4 * TextOffset)
					NState = 0;
				else if (TextWidth >= 4 * ArrowSize)
				{
					if (TextWidth > 1)
						NState = 2;
					else if (IsAngle(CADConst.abk(DistancePoint2(Arrow[2].Point, Arrow[3].Point))))
						NState = 2;
					else if(TextWidth > 3 * ArrowSize)
						NState = 1;
					else
						NState = 3;
				}
				else if(TextWidth > 3 * ArrowSize)
					NState = 1;
				else
					NState = 3;
			else
			{
				// Flags 129 and up: the gaps between each end and its crossing are tested against
				// the lines' bounding box; both crossings inside with more than ArrowSize to spare
				// give 0, inside but tight give 2, and middlePoint between the ends in X gives 3.
				double Percent1 = DistancePoint(Arrow[2].Point, Out[0]);
				double Percent2 = DistancePoint(Arrow[3].Point, Out[1]);
				ExtDimension(Arrow, ref XMin, ref YMax, ref YMin, ref XMax);
				
				if (TestOutArrow(Out[0], XMin, YMax, YMin, XMax) && TestOutArrow(Out[1], XMin, YMax, YMin, XMax) && FCount > 1)
				{
					if (Percent1 > ArrowSize && Percent2 > ArrowSize)
						NState = 0;
					else
						NState = 2;
				}
				else if (FCount > 1 || this.middlePoint.X > Arrow[2].Point.X && this.middlePoint.X < Arrow[3].Point.X || this.middlePoint.X < Arrow[2].Point.X && this.middlePoint.X > Arrow[3].Point.X)
					NState = 3;
				else if (TextWidth > 3 * ArrowSize)
					NState = 1;
				else
					NState = 3;
			}
			// For Flags 128, state 0 stays only when the text point lies between the two ends in
			// X; otherwise the outside leader state 1 is used.
			if (Flags == 128 && NState == 0)
			{
				if (ArrowText.Point.X > Arrow[2].Point.X && ArrowText.Point.X < Arrow[3].Point.X || ArrowText.Point.X < Arrow[2].Point.X && ArrowText.Point.X > Arrow[3].Point.X)
					NState = 0;
				else
					NState = 1;
			}
			ArrowSwitch(NState, Arrow, Out, Converter, ArrowText, Style, ref FonArrow, ref Reside, ref CPoint, ref ArrType, ref TextWidth, ref BPath1);
		}

		/// <summary>
		/// True for Angle in [60,80], [100,120], [180,200] or [240,260], bounds included.
		/// </summary>
		private bool IsAngle(double Angle)
		{
			if (!(Angle >= 60 & Angle <= 80))
			{
				if (!(Angle >= 100 & Angle <= 120))
				{
					if (!(Angle >= 240 & Angle <= 260))
						return Angle >= 180 & Angle <= 200;
				}
			}
			return true;
		}

		/// <summary>
		/// Takes Arrow's angle as asin(dY/length), with π/2 for a zero-length Arrow, and returns
		/// the angle in sin and the length in Length. Each line ZStep..ZStop then has its start
		/// moved by ExtLineOffset and its end by ExtLineExt along that angle.
		/// </summary>
		private void ExtReference(int ZStep, int ZStop, CADLine Arrow, CADLine[] Arrows, ref double sin, CADDimensionStyle Style, ref double Length)
		{
			Length = DistancePoint(Arrow.aui, Arrow.atp);
			if (Length > 1E-006)
				sin = (Arrow.aui.Y - Arrow.atp.Y) / Length;
			else
				sin = 1;
			sin = Math.Asin(sin);
			double Dist1 = Math.Sin(sin);
			double Dist2 = Math.Cos(sin);
			// Y always moves by the signed sine, while the X step points toward the end that lies
			// more to the left or right, per the comparison below.
			for(int i = ZStep; i <= ZStop; i++)
			{
				if (Arrows[i].atp.Y > Arrows[i].aui.Y)
				{
					Arrows[i].atp.Y += Dist1 * ExtLineOffset;
					Arrows[i].aui.Y += Dist1 * ExtLineExt;
				}
				else
				{
					Arrows[i].atp.Y += Dist1 * ExtLineOffset;
					Arrows[i].aui.Y += Dist1 * ExtLineExt;
				}
				if (Arrows[i].atp.X > Arrows[i].aui.X)
				{
					Arrows[i].atp.X -= Dist2 * ExtLineOffset;
					Arrows[i].aui.X -= Dist2 * ExtLineExt;
				}
				else
				{
					Arrows[i].atp.X += Dist2 * ExtLineOffset;
					Arrows[i].aui.X += Dist2 * ExtLineExt;
				}
			}
		}

		/// <summary>
		/// Moves both extension line ends onto the line parallel to them that passes through the
		/// middle point middlePoint.
		/// </summary>
		private void Arrows(CADLine[] Arrow)
		{
			double PY, PX;
			double dX = Arrow[1].aui.X - Arrow[0].aui.X;
			// The slope is taken from the two current ends; RecalcPoint drops each end onto the
			// line with that slope through middlePoint, and a vertical pair just takes
			// middlePoint.X.
			if (Math.Abs(dX) > 1E-006)
			{
				PX = (Arrow[1].aui.Y - Arrow[0].aui.Y) / dX;
				PY = middlePoint.Y - PX * middlePoint.X;
				Arrow[0].aui = RecalcPoint(PX, PY, Arrow[0].aui);
				Arrow[1].aui = RecalcPoint(PX, PY, Arrow[1].aui);															
			}
			else
			{
				Arrow[0].aui.X = this.middlePoint.X;
				Arrow[1].aui.X = this.middlePoint.X;
			}
		}

		/// <summary>
		/// For each of the four ArrowP points writes into Res its projection onto the line through
		/// APoint1 and APoint2, using RecalcPoint's formula; a vertical line keeps the point's Y
		/// and takes APoint2.X. Res needs at least four slots.
		/// </summary>
		private void ExtPoints(DPoint APoint1, DPoint APoint2, DPoint[] ArrowP, ref DPoint[] Res)
		{			
			{
				double Delta, val, Def, ZCos, DY;
				int i = 0;
				for(; i< 4; i++)
				{
					Delta = APoint2.X - APoint1.X;
					if (Math.Abs(Delta) > 1E-006)
					{
						val = (APoint2.Y - APoint1.Y) / Delta;
						Def = APoint1.Y - val * APoint1.X;
						ZCos = (-Def * val + ArrowP[i].Y * val + ArrowP[i].X) / (1+val*val);
						DY = val * ZCos + Def;
					}
					else
					{
						ZCos = APoint2.X;
						DY = ArrowP[i].Y;
					}
					Res[i] = new DPoint(ZCos, DY, 0);
				}
			}
		}

		/// <summary>
		/// Largest 2D distance from the four ArrowP points to that line; starting from
		/// double.MinValue, the result is always one of the four distances and so never negative.
		/// </summary>
		private double GetLength(DPoint APoint1, DPoint APoint2, DPoint[] ArrowP, ref DPoint[] Res)
		{
			double Le, Max;
			Max = double.MinValue;
			ExtPoints(APoint1,APoint2,ArrowP,ref Res);
			for(int i =0; i < 4; i++)
			{
				Le = Math.Sqrt(CADMath.Sqr(ArrowP[i].X - Res[i].X) + CADMath.Sqr(ArrowP[i].Y - Res[i].Y));
				if(Max < Le)
					Max = Le;
			}
			return Max;
		}

		private int TestMouse(DPoint APoint1, DPoint APoint2, DPoint MPoint)
		{
			double Len;
			double dX = APoint2.X - APoint1.X;
			if (Math.Abs(dX) > 1E-006)
			{
				double dY = APoint2.Y - APoint1.Y;
				Len = MPoint.Y - (MPoint.X - APoint1.X) * dY / dX + APoint1.Y;
			}
			else
				Len = APoint1.X - MPoint.X;
			int R;
			if (Len > 1E-006)
				R = 1;
			else if (Len < 1E-006)
				R = -1;
			else
				R = 1;
			return R;
		}

		/// <summary>
		/// Loads the text once unrotated so Bounds are valid, sets rotation from the override or
		/// the line angle, then records the four box corners in textBoxCorners (clockwise from top-left),
		/// padded by AStep for SHX fonts.
		/// </summary>
		private void RotateEnt(CADText AEnt, DPoint CPoint, double ACos, double AStep)
		{
			AEnt.Point = CPoint;
			AEnt.Rotation = 0;
			Converter.Loads(AEnt);
			if (TextRotation > 1E-006)
				AEnt.Rotation = (float)TextRotation;
			else if (TextAlign > 0)
			{
				AEnt.Rotation = (float)ACos;
				// Line angles between 90° and 270° are turned by 180°, so the rotation ends in
				// 0–90 or 270–360; exactly 90° is left as is.
				if (ACos > 90  && ACos < 180)
					AEnt.Rotation += 180;
				else if (ACos >= 180 && ACos <= 270)
					AEnt.Rotation -= 180;
			}
			// The array is reused when it already has four slots.
			if(this.textBoxCorners == null || this.textBoxCorners.Length != 4)
				this.textBoxCorners = new DPoint[4];
			this.textBoxCorners[0] = AEnt.Bounds.TopLeft;
			this.textBoxCorners[2] = AEnt.Bounds.BottomRight;
			if(AEnt.IsShxFont)
			{
				this.textBoxCorners[0].X -= AStep;
				this.textBoxCorners[0].Y += AStep;
				this.textBoxCorners[2].X += AStep;
				this.textBoxCorners[2].Y -= AStep;
			}
			this.textBoxCorners[1] = this.textBoxCorners[0];
			this.textBoxCorners[1].X = this.textBoxCorners[2].X;
			this.textBoxCorners[3] = this.textBoxCorners[2];
			this.textBoxCorners[3].X = this.textBoxCorners[0].X;
			// The box is rotated about its center only when TextAlign is 1 or a rotation is set,
			// and the line angle is neither 0 nor 360; the text point is rotated the same way and
			// the text reloaded.
			if (TextAlign == 1 || Math.Abs(TextRotation) > 1E-006)
			if(ACos != 0 && ACos != 360)
			{
				DPoint mPoint = DPoint.Middle(this.textBoxCorners[0],this.textBoxCorners[2]);
				AEnt.Point = DPoint.Rotate(CPoint, mPoint, false, AEnt.Rotation);
				Converter.Loads(AEnt);
				this.textBoxCorners[0] = DPoint.Rotate(this.textBoxCorners[0], mPoint, false, AEnt.Rotation);
				this.textBoxCorners[1] = DPoint.Rotate(this.textBoxCorners[1], mPoint, false, AEnt.Rotation);
				this.textBoxCorners[2] = DPoint.Rotate(this.textBoxCorners[2], mPoint, false, AEnt.Rotation);
				this.textBoxCorners[3] = DPoint.Rotate(this.textBoxCorners[3], mPoint, false, AEnt.Rotation);
			}
		}

		/// <summary>
		/// To test the direction of the MirrLine (or len).
		/// </summary>
		private int ChecksLen(DPoint pt1, DPoint pt2, DPoint pt)
		{
			double X = pt2.X - pt1.X;
			double Len = 0;
			// For pt2 right of pt1 Len is the point's height above the line; in every other case
			// it is how far the point lies left of pt1.
			if(X > 1E-006 )
				Len = pt.Y - ((pt.X - pt1.X)*(pt2.Y - pt1.Y) / X  +pt1.Y);
			else
				Len = pt1.X - pt.X;
			// One side returns 1, the other -1; a point within 1E-6 of the line also gives -1.
			if(Len> 1E-006)
				return 1;
			else if(Len < -1E-006)
				return -1;
			return -1;
		}

		/// <summary>
		/// Moves the text off the dimension line for vertical positions other than Center and JIS.
		/// Align is the fit state: for 0 and 2 the text moves along the extension direction by the
		/// largest corner distance to the extension ends' line, and for 1 and 3 it moves in Y
		/// relative to FArrowLine or SArrowLine.
		/// </summary>
		private void TextAlignment(CADLine[] Arrow, CADText TextEntity, CADConverter Converter, int Align, ref double FonArrow, ref double BTPath, CADLine FArrowLine, CADLine SArrowLine, CADDimensionStyle Style)
		{
			int Change = 0;
			double CosAngle, k;
			Line Line_let;
			DPoint[] QoutOfArrows = new DPoint[4];
			DPoint RPointArrow;
			RPointArrow = new DPoint();
			if (TextPosVert == DimTextPosVert.Center || TextPosVert == DimTextPosVert.JIS)
				return;
			switch(Align)
			{
				case 0:
				case 2:
					// FonArrow comes from the first extension line with nonzero length; when both
					// are points it is the dimension-line angle minus π/2.
					if (Arrow[0].atp.Equals(Arrow[0].aui))
					{
						if (Arrow[1].atp.Equals(Arrow[1].aui))
						{
							FonArrow = ConvertAnglePoint(Arrow[2].atp, Arrow[2].aui) - 1.5707963267948966;
						}
						else
							FonArrow = ConvertAnglePoint(Arrow[1].atp, Arrow[1].aui);
					}
					else
						FonArrow = ConvertAnglePoint(Arrow[0].atp, Arrow[0].aui);
					CosAngle = Math.Sin(FonArrow);
					k = Math.Cos(FonArrow);
					// Line_let is the first dimension-line piece with nonzero length, or the
					// segment between the extension-line ends when both pieces are points.
					if (Arrow[2].atp.Equals(Arrow[2].aui))
					{
						if (Arrow[3].atp.Equals(Arrow[3].aui))
						{
							Line_let.Point1 = Arrow[0].Point1;
							Line_let.Point2 = Arrow[1].Point1;
						}
						else
						{
							Line_let.Point1 = Arrow[3].Point;
							Line_let.Point2 = Arrow[3].Point1;
						}
					}
					else
					{
						Line_let.Point1 = Arrow[2].Point;
						Line_let.Point2 = Arrow[2].Point1;
					}
					if (TextPosVert == DimTextPosVert.Above)
					{
						// For Above, the side comes from a test point X2 along the extension
						// direction from the text; a zero-length Line_let uses 1024 as that
						// distance.
						double X2 = DPoint.Distance(Line_let.Point1, Line_let.Point2);
						if (X2 < 1E-006)
							X2 = 1024;
						DPoint T = TextEntity.Point + new DPoint(X2 * k, X2 * CosAngle, 0);
						Change = ChecksLen(Line_let.Point1, Line_let.Point2, T);
					}
					else
						Change = 1;
					RotateEnt(TextEntity, TextEntity.Point, ConvertAnglePoint(Arrow[3].Point, Arrow[2].Point) * 57.29577951308232, Math.Abs(TextOffset));
					// Moving the text by BTPath along the extension direction takes its farthest
					// corner to the line through the extension ends, on the side given by Change.
					BTPath = GetLength(Arrow[0].aui, Arrow[1].aui, this.textBoxCorners, ref QoutOfArrows);
					if (BTPath > -1)
					{
						TextEntity.aus.X += Change * BTPath * k;
						TextEntity.aus.Y += Change * BTPath * CosAngle;
						if (Align == 0)
						{
							Arrow[2].aui = Arrow[3].atp;
							Arrow[3].aui = Arrow[3].atp;
						}
					}
					break;
				case 1:
				case 3:
					// Change is the side of the text relative to the given line; for Above it is
					// negated, and with no FArrowLine it stays 0 so no move happens.
					if (FArrowLine != null)
					{
						if (TextPosVert == DimTextPosVert.Above)
						{
							if (SArrowLine != null)
								Change = -ChecksLen(SArrowLine.Point, SArrowLine.Point1, TextEntity.Point);
							else
								Change = -ChecksLen(FArrowLine.Point, FArrowLine.Point1, TextEntity.Point);
						}
						else
							Change = ChecksLen(FArrowLine.Point, FArrowLine.Point1, TextEntity.Point);
					}
					RotateEnt(TextEntity, TextEntity.Point, ConvertAnglePoint(Arrow[3].Point, Arrow[2].Point) * 57.29577951308232, Math.Abs(TextOffset));
					if (SArrowLine != null)
					{
						BTPath = GetLength(SArrowLine.atp, SArrowLine.aui, this.textBoxCorners, ref QoutOfArrows);
						if (FArrowLine != null && BTPath > -1)
						{
							TextEntity.aus.Y += Change * (BTPath + TextOffset);
						}
					}
					else if (FArrowLine != null)
					{
						BTPath = GetLength(FArrowLine.atp, FArrowLine.aui, this.textBoxCorners, ref QoutOfArrows);
						if (BTPath > -1)
						{
							TextEntity.aus.Y += Change * (BTPath + TextOffset);
							RotateEnt(TextEntity, TextEntity.Point, ConvertAnglePoint(Arrow[3].Point, Arrow[2].Point) * 57.29577951308232, Math.Abs(TextOffset));
							ExtPoints(FArrowLine.atp, FArrowLine.aui, this.textBoxCorners, ref QoutOfArrows);
							// Among the projected corners the one farthest from FArrowLine's
							// midpoint is chosen, and FArrowLine's nearer end is moved onto it.
							double Step = (FArrowLine.atp.X + FArrowLine.aui.X) * 0.5;
							double Save = (FArrowLine.atp.Y + FArrowLine.aui.Y) * 0.5;
							double What = double.MinValue;
							for(int i = 0; i < 4; i ++)
							{
								BTPath = Math.Sqrt(CADMath.Sqr(QoutOfArrows[i].X - Step) + CADMath.Sqr(QoutOfArrows[i].Y -Save));
								if(What < BTPath)
								{
									RPointArrow = QoutOfArrows[i];
									What = BTPath;
								}
							}
							if (DistancePoint(FArrowLine.atp, RPointArrow) < DistancePoint(FArrowLine.aui, RPointArrow))
								FArrowLine.atp = RPointArrow;
							else
								FArrowLine.aui = RPointArrow;
						}
					}
					break;
				default:
					return;
			}
		}

		/// <summary>
		/// Builds the four lines from the definition points. defPoint to linDefPoint2 defines the extension
		/// direction; when they coincide, flag 129 takes the moved-text leader path and others fall
		/// back to classifying middlePoint against linDefPoint1–linDefPoint2.
		/// </summary>
		private void Dimensions(CADConverter Converter, ref CADLine[] Arrow, ref DPoint XYZ, CADDimensionStyle Style, ref CADText ArrowText, DPoint[] Out, ref PointClassify P9, ref string ArrType, ref int FCount, ref bool Reside, ref double BPath, ref int TP, ref DPoint CPoint)
		{
			CADLine FArrowL, SArrowL;
			double T, SinAngle, Slope, Offset;
			double ExtLength = 0;
			double TextWidth = 0;
			double Shift = 0;
			double XMin = 0;
			double YMin = 0;
			double XMax = 0;
			double YMax = 0;
			double FonArrow = 0;
			double Length = 0;
			int TR = 0;
			int i;
			FArrowL = null;
			SArrowL = null;

			// All four lines start at DPoint.Empty with ByBlock color before any point is
			// assigned.
			for(i = 0; i < 4; i++)
			{
				Arrow[i] = new CADLine();
				Arrow[i].Color = CADConst.clByBlock;
				Arrow[i].Point = DPoint.Empty;
				Arrow[i].Point1 = DPoint.Empty;
				Converter.OnCreate(Arrow[i]);
			}
			Arrow[0].Point = this.linDefPoint2;
			Arrow[0].Point1 = this.defPoint;
			Arrow[1].Point = this.linDefPoint1;
			// T is reused: first the defPoint–linDefPoint2 distance, then the cosine of the extension angle.
			T = DistancePoint(this.defPoint, this.linDefPoint2);
			// Normal case: defPoint differs from linDefPoint2, so the extension direction is
			// known.
			if (T > 1E-006)
			{
				Length = DPoint.Distance(Arrow[0].Point, Arrow[0].Point1);
				FonArrow = ConvertAnglePoint(Arrow[0].Point, Arrow[0].Point1);
				SinAngle = Math.Sin(FonArrow);
				T = Math.Cos(FonArrow);
				// XYZ is linDefPoint1 moved by the same vector as linDefPoint2 to defPoint, so the second extension line
				// runs parallel to the first.
				XYZ.X = Arrow[1].Point.X + T * Length;
				XYZ.Y = Arrow[1].Point.Y + SinAngle * Length;
				XYZ.Z = 0;
				// Arrow[1]'s far end is defPoint projected onto the line from linDefPoint1 toward
				// XYZ.
				Arrow[1].aui = GetDimensionPoint(this.linDefPoint1, XYZ, this.defPoint);
				// Both starts move ExtLineOffset from the measured points toward defPoint's side.
				Arrow[0].atp.X += T * ExtLineOffset;
				Arrow[0].atp.Y += SinAngle * ExtLineOffset;
				Arrow[1].atp.X += T * ExtLineOffset;
				Arrow[1].atp.Y += SinAngle * ExtLineOffset;
				// For moved text the ends are realigned through middlePoint when defPoint is above
				// linDefPoint2, or below it with middlePoint left of defPoint.
				if (Flags >= 128)
				{
					Shift = this.defPoint.Y - this.linDefPoint2.Y;
					if (Shift < 0 && this.middlePoint.X - this.defPoint.X < 0 || Shift > 0)
						Arrows(Arrow);
				}
				// The dimension-line pieces start at the extension-line ends moved back by
				// ExtLineExt along the extension direction.
				Arrow[2].atp = Arrow[0].aui;
				Arrow[3].atp = Arrow[1].aui;
				Arrow[2].atp.X -= T * ExtLineExt;
				Arrow[2].atp.Y -= SinAngle * ExtLineExt;
				Arrow[3].atp.X -= T * ExtLineExt;
				Arrow[3].atp.Y -= SinAngle * ExtLineExt;
			}
			else if (Flags == 129)
			{
				// Flag 129 with defPoint on linDefPoint2: the ends go onto the line through
				// middlePoint parallel to linDefPoint1–linDefPoint2, or take middlePoint.X when
				// that pair is vertical.
				TextWidth = this.linDefPoint2.X - this.linDefPoint1.X;
				if ( Math.Abs(TextWidth) > 1E-006)
				{
					Slope = (this.linDefPoint2.Y - this.linDefPoint1.Y) / TextWidth;
					Offset = this.middlePoint.Y - this.middlePoint.X * Slope;
					Arrow[0].aui = RecalcPoint(Slope, Offset, this.linDefPoint2);
					Arrow[1].aui = RecalcPoint(Slope, Offset, this.linDefPoint1);
				}
				else
				{
					Arrow[0].aui.Y = this.linDefPoint2.Y;
					Arrow[0].aui.X = this.middlePoint.X;
					Arrow[1].aui.Y = this.linDefPoint1.Y;
					Arrow[1].aui.X = this.middlePoint.X;
				}
				ArrowText.Point = this.middlePoint;
				ArrowText.aus.X -= ArrowText.Box.Width * 0.5;
				ArrowText.aus.Y -= ArrowText.Box.Height * 0.5;
				// Out holds the two bottom corners of the text box centered on middlePoint.
				Out[0] = new DPoint(ArrowText.Box.left, ArrowText.Box.bottom, 0);
				Out[1] = new DPoint(ArrowText.Box.right, ArrowText.Box.bottom, 0);
				if (Arrow[0].aui.X > Arrow[1].aui.X)
				{
					XMin = Arrow[1].aui.X;
					XMax = Arrow[0].aui.X;
				}
				else
				{
					XMin = Arrow[0].aui.X;
					XMax = Arrow[1].aui.X;
				}
				if (Arrow[0].aui.Y > Arrow[1].aui.Y)
				{
					YMin = Arrow[1].aui.Y;
					YMax = Arrow[0].aui.Y;
				}
				else
				{
					YMin = Arrow[0].aui.Y;
					YMax = Arrow[1].aui.Y;
				}
				// When middlePoint lies outside the ends' box and the text's bottom edge is not
				// parallel to the start line, both ends shift by the text width in X and by Shift
				// = width·|tan(angle)| in Y.
				if (!TestOutArrow(this.middlePoint, XMin, YMax, YMin, XMax) && InterPoint(Out[0], Out[1], Arrow[0].atp, Arrow[1].atp))
				{
					ExtLength = DistancePoint(Arrow[1].aui, Arrow[1].atp);
					TextWidth = ArrowText.Box.Width; 
					if (this.middlePoint.X < this.defPoint.X && this.middlePoint.Y < this.defPoint.Y)
						ExtLength = 1E-006;
					if (ExtLength > 1E-006)
					{
						FonArrow = (Arrow[1].atp.Y - Arrow[1].aui.Y) / ExtLength;
						FonArrow = Math.Asin(FonArrow);
						if (Math.Abs(Arrow[1].aui.X - Arrow[1].atp.X) > 0.2)
							Shift = Math.Abs(TextWidth * Math.Tan(FonArrow));
						else
						{
							TextWidth = 0;
							Shift = 0;
						}
					}
					else
					{
						TextWidth = 0;
						Shift = 0;
					}
					if (Arrow[0].aui.X < Arrow[1].aui.X)
						FonArrow = DistancePoint2(Arrow[0].aui, Arrow[1].aui);
					else
						FonArrow = DistancePoint2(Arrow[1].aui, Arrow[0].aui);
					// Wraps an angle above 2π back into 0 to 2π.
					if (FonArrow > 6.283185307179586)
						FonArrow -= 6.283185307179586;
					for(i = 0;i < 2; i++)
					{
						if ((FonArrow >= 1.5707963267948966 && FonArrow <= 3.141592653589793 || FonArrow >= 4.71238898038469 && FonArrow <= 6.283185307179586))
						{
							if (this.middlePoint.X > this.defPoint.X && this.middlePoint.Y < this.defPoint.Y)
								Arrow[i].aui.X -= TextWidth;
							else
								Arrow[i].aui.X += TextWidth;
						}
						else
							Arrow[i].aui.X -= TextWidth;
						if (this.middlePoint.Y < this.defPoint.Y)
							Arrow[i].aui.Y -= Shift;
						else
							Arrow[i].aui.Y += Shift;
					}
				}
				Arrow[3].Point = Arrow[1].aui;
				Arrow[2].Point = Arrow[0].aui;
				ExtReference(0, 1, Arrow[1], Arrow, ref FonArrow, Style, ref ExtLength);
			}
			else
			{
				// Other flags: P9 classifies middlePoint against linDefPoint1→linDefPoint2, LEFT
				// or RIGHT meaning it lies off that line.
				P9 = Angle(this.middlePoint, this.linDefPoint1, this.linDefPoint2);
				if (Flags == 0 && (P9 == PointClassify.LEFT || P9 == PointClassify.RIGHT))
				{
					// linDefPoint2 becomes linDefPoint1 projected onto defPoint–middlePoint, or
					// linDefPoint1 itself when that line is vertical; the field keeps the new
					// value after the call.
					if (!Point2Vertical(this.defPoint, this.middlePoint, this.linDefPoint1, ref this.linDefPoint2))
						this.linDefPoint2 = this.linDefPoint1;
					ArrowText.Point = this.middlePoint;
					// The measured value uses sharedStyle directly, so a style must have been set in
					// Loaded; "G6" gives at most six significant digits.
					LoadTextStr(ArrowText, (DistancePoint(this.defPoint, this.linDefPoint2) * this.sharedStyle.DIMLFAC).ToString("G6", CADConst.InvariantNumberFormat));
					Converter.Loads(ArrowText);
					ArrowText.aus.X -= ArrowText.Box.Width * 0.5;
					ArrowText.aus.Y -= ArrowText.Box.Height * 0.5;
					Converter.Loads(ArrowText);
					Arrow[0].Point1 = Arrow[0].Point;
					Arrow[1].Point = this.linDefPoint1;
					Arrow[1].Point1 = this.linDefPoint2;
					ExtReference(1, 1, Arrow[1], Arrow, ref FonArrow, Style, ref ExtLength);
					Arrow[2].Point = this.linDefPoint2;
					Arrow[2].Point1 = this.defPoint;
					Arrow[3].Point = this.defPoint;
					Arrow[3].Point1 = this.linDefPoint2;
				}
				else
				{
					// Otherwise both extension lines shrink to their starts and the dimension
					// pieces start there.
					Arrow[1].aui = Arrow[1].atp;
					Arrow[0].aui = Arrow[0].atp;
					Arrow[3].Point = Arrow[1].aui;
					Arrow[2].Point = Arrow[0].aui;
				}
			}
			// Shift and BPath go in as MakeParams' BPath and BPath1, and TR receives NState, which
			// becomes TextAlignment's Align.
			MakeParams(ref Reside, Arrow, Out, Converter, ArrowText, Style, ref FonArrow, ref CPoint, ref ArrType, ref TextWidth, ref Shift, ref BPath, ref FCount, ref TP, ref TR, ref XMin, ref YMax, ref YMin, ref XMax);
			// This test reads the shared style through Style, so a TextPosVert override does not
			// affect it.
			if (this.Style.TextPosVert != DimTextPosVert.Center)
				TextAlignment(Arrow, ArrowText, Converter, TR, ref FonArrow, ref Length, FArrowL, SArrowL, Style);
			for (i = 0; i < 4; i++)
			{
				Converter.Loads(Arrow[i]);
				blockRef.AddEntity(Arrow[i]);
			}
			// For Flags 128 the text becomes the final dimension-line length times the shared
			// DIMLFAC, formatted G6.
			if (Flags == 128)
				LoadTextStr(ArrowText, (DistancePoint(Arrow[2].Point, Arrow[3].Point) * this.sharedStyle.DIMLFAC).ToString("G6"));
			// The last rotation uses the dimension-line angle in degrees and also refreshes
			// textBoxCorners.
			RotateEnt(ArrowText, ArrowText.Point, ConvertAnglePoint(Arrow[3].Point, Arrow[2].Point) * 57.29577951308232, Math.Abs(TextOffset));
			blockRef.AddEntity(ArrowText);
		}

		/// <summary>
		/// 2D length of APoint taken as a vector; any exception gives 0.
		/// </summary>
		private double DistancePointAbs(DPoint APoint)
		{
			try
			{
				double X = APoint.X;
				double Y = APoint.Y;
				return Math.Sqrt(CADMath.Sqr(Math.Abs(X)) + CADMath.Sqr(Math.Abs(Y)));
			} 
			catch {return 0;}
		}

		/// <summary>
		/// Classifies PPoint against PStart→PEnd by the cross product: LEFT above 1E-6, RIGHT below
		/// −1E-6; collinear points are BEHIND, BEYOND, ORIGIN, DESTINATION or BETWEEN. Example:
		/// PStart (0,0), PEnd (2,0), PPoint (1,1) give val = 2·1 − 1·0 = 2, so LEFT.
		/// </summary>
		private PointClassify Angle(DPoint PPoint, DPoint PStart, DPoint PEnd)
		{
			DPoint p0, p1, p2, a, b;
			double val;
			PointClassify returnValue;
			p1 = PStart;
			p2 = PEnd;
			p0 = PPoint;
			a = new DPoint(p2.X - p1.X, p2.Y - p1.Y, 0);
			b = new DPoint(p0.X - p1.X, p0.Y - p1.Y, 0);
			val = a.X * b.Y - b.X * a.Y;
			
			returnValue = PointClassify.BETWEEN;
			if (val > 1E-006)
				returnValue = PointClassify.LEFT;
			else if (val < -1E-006)
				returnValue = PointClassify.RIGHT;
			else if (a.X * b.X < 0 || a.Y * b.Y < 0)
				returnValue = PointClassify.BEHIND;
			else if (DistancePointAbs(a) < DistancePointAbs(b))
				returnValue = PointClassify.BEYOND;
			else if (p1.X == p0.X && p1.Y == p0.Y)
				returnValue = PointClassify.ORIGIN;
			else if (p2.X == p0.X && p2.Y == p0.Y)
				returnValue = PointClassify.DESTINATION;
			return returnValue;
		}

		/// <summary>
		/// Adds point entities at linDefPoint2 and linDefPoint1 on the DEFPOINTS layer;
		/// PointDisplayMode is set to 0 while they load and then set back to the saved value.
		/// </summary>
		private void TestPoints(CADConverter Converter)
		{
			int Pass;
			Pass = Converter.headVars.PointDisplayMode;
			CADPoint Ent1 = new CADPoint();
			Converter.headVars.PointDisplayMode = 0;
			Converter.OnCreate(Ent1);
			Ent1.aus.X = this.linDefPoint2.X;
			Ent1.aus.Y = this.linDefPoint2.Y;
			Ent1.aus.Z = this.linDefPoint2.Z;
			Ent1.Color = CADConst.clByBlock;
			Ent1.Layer = Converter.LayerByName("DEFPOINTS");
			Converter.Loads(Ent1);
			blockRef.AddEntity(Ent1);
			Ent1 = new CADPoint();
			Converter.OnCreate(Ent1);
			Ent1.aus.X = this.linDefPoint1.X;
			Ent1.aus.Y = this.linDefPoint1.Y;
			Ent1.aus.Z = this.linDefPoint1.Z;
			Ent1.Color = CADConst.clByBlock;
			Ent1.Layer = Converter.LayerByName("DEFPOINTS");
			Converter.Loads(Ent1);
			blockRef.AddEntity(Ent1);
			Converter.headVars.PointDisplayMode = Pass;
		}

		/// <summary>
		/// Orders the dimension-line starts so Ar[0] is the one nearer LinDefPoint1, inserts AType
		/// blocks at both scaled by ArrowSize with the second angle 180 more, and adds tick blocks
		/// for unmoved dimensions.
		/// </summary>
		private void SetupArrow(CADLine[] Arrows, ref double FonArrow, CADConverter Converter, bool Reside, CADDimensionStyle AStyle, string AType)
		{
			CADInsert End1;
			DPoint[] Ar = new DPoint[2];
			double Y, X;
			bool Test = DPoint.Distance(Arrows[2].Point, this.LinDefPoint1) < DPoint.Distance(Arrows[3].Point, this.LinDefPoint1);
			Ar[Convert.ToInt32(!Test)] = Arrows[2].Point;
			Ar[Convert.ToInt32(Test)] = Arrows[3].Point;
			// Y holds the X difference and X the Y difference; a vertical pair uses asin so atan
			// never divides by zero.
			Y = Ar[0].X - Ar[1].X;
			X = Ar[0].Y - Ar[1].Y;
			if (System.Math.Abs(Y) < 1E-006)
			{
				double LE = DistancePoint(Ar[0], Ar[1]);
				if (LE > 1E-006)
					FonArrow = Math.Asin(X / LE);
				else
					FonArrow = 0;
			}
			else
				FonArrow = Math.Atan(X / Y);
			// Adding π for a leftward pair extends atan's −π/2..π/2 range to the full circle; it
			// is skipped when ArrowSwitch swapped the ends.
			if (Y < 0 && !Reside)
				FonArrow += Math.PI;
			FonArrow = CADConst.abk(FonArrow);
			End1 = new CADInsert();
			Converter.OnCreate(End1);
			End1.blockRef = Converter.BlockByName(AType);
			End1.Color = CADConst.clByBlock;
			End1.Point = Ar[0];
			End1.Angle = (float)FonArrow;
			End1.Scale = new DPoint(ArrowSize, ArrowSize, ArrowSize);
			Converter.Loads(End1);
			blockRef.AddEntity(End1);
			End1 = new CADInsert();
			Converter.OnCreate(End1);
			End1.blockRef = Converter.BlockByName(AType);
			End1.Color = CADConst.clByBlock;
			End1.Point = Ar[1];
			End1.Angle = (float)(FonArrow + 180);
			End1.Scale = new DPoint(ArrowSize, ArrowSize, ArrowSize);
			Converter.Loads(End1);
			blockRef.AddEntity(End1);
			// Unmoved dimensions also get tick marks from the sDimExtTickBlockName block, scaled by ExtLineExt.
			if (Flags < 128)
			{
				FonArrow += 180;
				End1 = new CADInsert();
				Converter.OnCreate(End1);
				End1.blockRef = Converter.BlockByName(CADConst.sDimExtTickBlockName);
				End1.Color = CADConst.clByBlock;
				End1.Point = Ar[0];
				End1.Angle = (float)FonArrow;
				End1.Scale = new DPoint(ExtLineExt, ExtLineExt, ExtLineExt);
				Converter.Loads(End1);
				blockRef.AddEntity(End1);
				End1 = new CADInsert();
				Converter.OnCreate(End1);
				End1.blockRef = Converter.BlockByName(CADConst.sDimExtTickBlockName);
				End1.Color = CADConst.clByBlock;
				End1.Point = Ar[1];
				End1.Angle = (float)FonArrow;
				End1.Scale = new DPoint(ExtLineExt, ExtLineExt, ExtLineExt);
				Converter.Loads(End1);
				blockRef.AddEntity(End1);
			}
		}

		/// <summary>
		/// The default text is the linDefPoint1–linDefPoint2 distance times MeasurementsScale,
		/// formatted G6 (e.g. 2.5 × 1 gives "2.5"), unless textOverride is set; RotateEnt with
		/// angle 0 then loads it and fills textBoxCorners.
		/// </summary>
		private CADText CreateText(CADConverter Converter, CADDimensionStyle AStyle)
		{
			CADText returnValue;
			returnValue = new CADText();
			Converter.OnCreate(returnValue);
			this.LoadTextStr(returnValue, (DistancePoint(this.LinDefPoint1, this.LinDefPoint2) * this.MeasurementsScale).ToString("G6"));
			returnValue.Color = this.DIMCLRT;
			returnValue.Height = this.TextHeight;
			returnValue.Point = DPoint.Empty;
			returnValue.Point1 = returnValue.Point;
			returnValue.Rotation = 0;
			returnValue.ApplyStyle(this.TextStyle);
			RotateEnt(returnValue, returnValue.Point, 0, Math.Abs(TextOffset));
			return returnValue;
		}

		private void ClearEm()
		{
			defPoint = DPoint.Empty;
			linDefPoint1 = defPoint;
			linDefPoint2 = defPoint;
			middlePoint = defPoint;
			this.flags = 255;
		}

		/// <summary>
		/// Creates the tail arrow block only once: a solid triangle with its tip at the origin and
		/// a base 1/3 high at x = −1, plus a tail line from x = −1 to x = −2. A BLOCKS section with
		/// no name is first added to Main and named.
		/// </summary>
		private void MakeTriangle(CADConverter Converter)
		{		
			if(Converter.BlockByName(CADConst.sDimArrowTailBlockName) == null)
			{
				if(((CADTable)Converter.GetSection(ConvSection.Blocks)).Name == string.Empty)
				{
					Converter.Main.AddEntity(Converter.GetSection(ConvSection.Blocks));
					((CADTable)Converter.GetSection(ConvSection.Blocks)).Name = "BLOCKS";
				}
				CADBlock XBlock;
				CADSolid Solid;
				Solid = new CADSolid();
				Converter.OnCreate(Solid);
				Solid.Point = new DPoint(-1,0.16666666666666666,0);
				Solid.Point1 = DPoint.Empty;
				Solid.Point2 = Solid.Point;
				Solid.Point3 = new DPoint(-1,-0.16666666666666666,0);
				Solid.Color = CADConst.clByBlock;
				Converter.Loads(Solid);
				CADLine Li1;
				Li1 = new CADLine();
				Converter.OnCreate(Li1);
				Li1.Color = CADConst.clByBlock;
				Li1.Point = new DPoint(-1,0,0);
				Li1.Point1 = new DPoint(-2,0,0);
				Converter.Loads(Li1);	
				XBlock = new CADBlock();
				XBlock.Name = CADConst.sDimArrowTailBlockName;
				XBlock.AddEntity(Solid);
				XBlock.AddEntity(Li1);
				Converter.Loads(XBlock);
				Converter.GetSection(ConvSection.Blocks).AddEntity(XBlock);
			}
		}

		/// <summary>
		/// Same single-creation rule for the filled arrow block: the triangle of MakeTriangle
		/// without the tail line.
		/// </summary>
		private void MakeSolid(CADConverter Converter)
		{
			if(Converter.BlockByName(CADConst.sDimArrowFilledBlockName) == null)
			{
				if(((CADTable)Converter.GetSection(ConvSection.Blocks)).Name == string.Empty)
				{
					Converter.Main.AddEntity(Converter.GetSection(ConvSection.Blocks));
					((CADTable)Converter.GetSection(ConvSection.Blocks)).Name = "BLOCKS";
				}
				CADBlock XBlock;
				CADSolid Solid;
				Solid = new CADSolid();
				Converter.OnCreate(Solid);
				Solid.Point = new DPoint(-1,0.16666666666666666,0);
				Solid.Point1 = DPoint.Empty;
				Solid.Point2 = Solid.Point;
				Solid.Point3 = new DPoint(-1,-0.16666666666666666,0);
				Solid.Color = CADConst.clByBlock;				
				XBlock = new CADBlock();
				XBlock.Name = CADConst.sDimArrowFilledBlockName;
				Converter.Loads(Solid);				
				XBlock.AddEntity(Solid);
				Converter.Loads(XBlock);
				Converter.GetSection(ConvSection.Blocks).AddEntity(XBlock);
			}
		}

		/// <summary>
		/// Tick block: one line on the Y axis from −1/3 to −1; unlike the two arrow builders it
		/// does not name the BLOCKS section first.
		/// </summary>
		private void MakeNo(CADConverter Converter)
		{
			if(Converter.BlockByName(CADConst.sDimExtTickBlockName) == null)
			{
				CADBlock XBlock;
				XBlock = new CADBlock();
				XBlock.Name = CADConst.sDimExtTickBlockName;
				CADLine Li;
				Li = new CADLine();
				Li.Color = CADConst.clByBlock;
				Li.Point = new DPoint(0,-0.3333333333333333,0);
				Li.Point1 = new DPoint(0,-1,0);
				XBlock.AddEntity(Li);				
				Converter.OnCreate(XBlock.Entities[0]);
				Converter.Loads(XBlock.Entities[0]);				
				Converter.GetSection(ConvSection.Blocks).AddEntity(XBlock);				
				Converter.Loads(XBlock);
			}
		}

		/// <summary>
		/// Exact equality of middlePoint and DefPoint in X and Y makes ConvertInternal skip the
		/// build.
		/// </summary>
		private bool LoadTestDimension()
		{
			return this.MiddlePoint.X == this.DefPoint.X && this.MiddlePoint.Y == this.DefPoint.Y;
		}

		/// <summary>
		/// Rebuilds the dimension block: reuses or creates it, ensures arrow blocks exist, then
		/// adds definition points, text, lines and arrows. textBoxCorners holds the text box only during this
		/// call.
		/// </summary>
		private void ConvertInternal(CADConverter Converter)
		{
			this.textBoxCorners = new DPoint[4];
			int FCount = 0, TP = 0;
			CADLine[] Arrow = new CADLine[4];
			DPoint XYZ = new DPoint();
			DPoint CPoint = new DPoint();
			DPoint[] Out = new DPoint[2]; 
			double FonArrow = 0, BPath = 0;
			CADText Text;
			string NameOfBlock, ArrType;
			bool Reside = false;
			CADDimensionStyle Style = this.Style;
			PointClassify Classify = PointClassify.LEFT;
			// Without a stored name, one is made from the prefix and the converter's readStage
			// counter, which is then incremented; e.g. readStage 3 gives the prefix followed by
			// "3".
			if (blockName == string.Empty || blockName == null)
			{
				NameOfBlock = CADConst.DimensionBlockPrefix + Converter.readStage.ToString();
				Converter.readStage++;
			}
			else
				NameOfBlock = blockName;
			// The build runs only when the name is not empty and the points differ, and then only
			// for Flags 0, 1, 128 or 129 or an internal block.
			if (NameOfBlock != string.Empty && !LoadTestDimension())
				if (Flags == 0 || Flags == 1 || Flags == 128 || Flags == 129 || IsInternalDimension)
				{
					// An existing block is emptied and refilled, so its name and its entry in the
					// Blocks section stay the same.
					if (blockRef != null)
						ClearBlockEntities();
					else
					{
						blockRef = new CADBlock();
						blockRef.Name = NameOfBlock;
						Converter.GetSection(ConvSection.Blocks).AddEntity(blockRef);
					}
					// Filled arrows are the default; ArrowSwitch can change ArrType to the tail
					// block.
					ArrType = CADConst.sDimArrowFilledBlockName;
					MakeSolid(Converter);
					MakeTriangle(Converter);
					MakeNo(Converter);
					blockRef.offset = DPoint.Empty;
					blockRef.Color = CADConst.clByLayer;
					// Definition points and the text are created before Dimensions, which
					// positions that text and adds it to the block.
					TestPoints(Converter);
					Text = CreateText(Converter, Style);
					Dimensions(Converter, ref Arrow, ref XYZ, Style, ref Text, Out, ref Classify, ref ArrType, ref FCount, ref Reside, ref BPath, ref TP, ref CPoint);
					SetupArrow(Arrow, ref FonArrow, Converter, Reside, Style, ArrType);
					Converter.Loads(blockRef);
					// The block offset and the insert Point are both set to DPoint.Empty once the
					// block is loaded.
					Point = DPoint.Empty;
				}
			this.textBoxCorners = null;
		}

		/// <summary>
		/// Pair of points used by TextAlignment for its reference segment Line_let.
		/// </summary>
		protected struct Line
		{
			public DPoint Point1;
			public DPoint Point2;
		}
	}
}
