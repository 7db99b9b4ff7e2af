/*
 * Holds the drawing-wide header settings: default colour, layer, line type and weight for new
 * entities, style names, the dimension variables kept in one DimStyleStruct, insertion units,
 * point display and the user coordinate system. The constructor gives every field a default,
 * DefaultValue keeps one lazily built shared instance, and Clone builds a fresh instance and then
 * copies every field onto it. The dimension struct is reached by reference through DimStyleVars
 * and DimProps, so changes made through either land in this instance's own field.
 */
using System;
using System.Drawing;


namespace CADImport
{
    /// <summary>
    /// Holds header variables parameters 
    /// </summary>
    [Serializable]
    public class HeadVarStruct : ICloneable
    {
        /// <summary>
        /// Creates new HeadVarStruct with default parameters
        /// </summary>
        public HeadVarStruct()
        {
            // Defaults: drawn by layer on layer "0", line-type scale 1 and line weight -1.
            color = CADConst.clByLayer;
            layer = "0";
            ELType = CADConst.ByLayerLineTypeName;
            ELTScale = 1.0;
            ELWeight = -1;
            CodePage = 0;
            // Dimension style, dimension text style and, further down, the text style all start as
            // "STANDARD".
            DimStyle = "STANDARD";
            DimTextStyle = "STANDARD";
            // Dimension defaults: arrows 0.18, four decimal places, gap 0.0625 and colours by
            // block.
            dimStyle.AltF = 1;
            dimStyle.Alt = false;
            dimStyle.Asz = 0.18;
            dimStyle.Blk = 0;
            dimStyle.Blk1 = 255;
            dimStyle.Blk2 = 255;
            dimStyle.LrBlk = 255;
            dimStyle.Cen = 0.0;
            dimStyle.ClrD = CADConst.clByBlock;
            dimStyle.ClrE = CADConst.clByBlock;
            dimStyle.ClrT = CADConst.clByBlock;
            dimStyle.SD1 = false;
            dimStyle.SD2 = false;
            dimStyle.SE1 = false;
            dimStyle.SE2 = false;
            dimStyle.Dec = 4;
            dimStyle.Exe = 0.18;
            dimStyle.Exo = 0.0625;
            dimStyle.Gap = 0.0625;
            dimStyle.LFac = 1;
            dimStyle.LwD = -1;
            dimStyle.LwE = -1;
            dimStyle.Post = string.Empty;
            dimStyle.Scale = 1;
            dimStyle.Tad = 0;
            dimStyle.Tih = true;
            dimStyle.Tix = 0;
            dimStyle.Toh = false;
            dimStyle.Txt = 0.18;
            TextStyle = "STANDARD";
            FilledRadius = 0.5;
            InsUnits = InsUnitsStruct.Millimeters;
            LScale = 1.0;
            Measurement = false;
            PointDisplayMode = 0;
            PointDisplaySize = 0.0;
            TextSize = 0.18;
            TileMode = (int)1;
            // The UCS starts at the empty point, with its X and Y directions set to the unit
            // vectors along the X and Y axes.
            UCSORG = DPoint.Empty;
            UCSXDir = new DPoint(1.0, 0, 0);
            UCSYDir = new DPoint(0, 1.0, 0);
            Version = 0;
            // Starts at attEnable (2), not at attNormal.
            attributeMode = sgAttributeMode.attEnable;
            PSLTScale = 0;
        }

        #region STATIC
	    /// <summary>
	    /// Created lazily on first read without locking, so concurrent first calls may build
	    /// separate instances. The shared instance is mutable.
	    /// </summary>
	    public static HeadVarStruct DefaultValue
        {
            get
            {
                // Set only here, so the instance is built on the first read and returned unchanged
                // after that.
                if (defaultValue == null)
                {
                    defaultValue = new HeadVarStruct();
                }
                return defaultValue;
            }
        }
        /// <summary>
        /// Backing field for DefaultValue; it stays null until the first read.
        /// </summary>
        static HeadVarStruct defaultValue;
        #endregion

        /// <summary>
        /// The underlying int values 0, 1 and 2 are set explicitly.
        /// </summary>
        internal enum sgAttributeMode : int
        {
            attDisable = 0,
            attNormal = 1,
            attEnable = 2
        }

        #region ATTRIBUTE
        public Color color;
        public string layer;
        public string ELType;
        public double ELTScale;
        public double ELWeight;
        public Int32 CodePage;
        public string DimStyle, DimTextStyle;
        /// <summary>
        /// Because this is a struct field, reading it into a local gives a copy; edits to that copy
        /// are lost unless they go through the ref properties below.
        /// </summary>
        internal DimStyleStruct dimStyle;
        public string TextStyle;
        public double FilledRadius;
        public InsUnitsStruct InsUnits;
        public double LScale;
        public bool Measurement;
        public Int32 PointDisplayMode;
        public double PointDisplaySize;
        public Int32 PSLTScale;
        public double TextSize;
        public Int32 TileMode;
        public DPoint UCSORG;
        public DPoint UCSXDir, UCSYDir;
        public Byte Version;
        internal sgAttributeMode attributeMode;
        // Other names the exporters and the 001 leader use for the fields above.
        internal ref DimStyleStruct DimStyleVars { get { return ref dimStyle; } }
        /// <summary>
        /// Returns a ref to the same field as DimStyleVars, so a write through either name shows up
        /// under the other.
        /// </summary>
        internal ref DimStyleStruct DimProps { get { return ref dimStyle; } }
        /// <summary>
        /// Read-only view; the field itself is still writable from inside the assembly.
        /// </summary>
        internal sgAttributeMode AttributeMode { get { return attributeMode; } }
        #endregion
        #region ICloneable Members

        /// <summary>
        /// PSLTScale is copied along with the other fields. dimStyle is a
        /// struct, so it is copied by value.
        /// </summary>
        public object Clone()
        {
            // Starting from the constructor runs all the defaults, but each of those fields is
            // overwritten below, so none of them survives into the copy.
            HeadVarStruct headers = new HeadVarStruct();
            headers.color = (color);
            headers.layer = layer;
            headers.ELType = ELType;
            headers.ELTScale = ELTScale;
            headers.ELWeight = ELWeight;
            headers.CodePage = CodePage;
            headers.DimStyle = DimStyle;
            headers.DimTextStyle = DimTextStyle;
            headers.dimStyle = dimStyle;
            headers.TextStyle = TextStyle;
            headers.FilledRadius = FilledRadius;
            headers.InsUnits = InsUnits;
            headers.LScale = LScale;
            headers.Measurement = Measurement;
            headers.PointDisplayMode = PointDisplayMode;
            headers.PointDisplaySize = PointDisplaySize;
            // Copied like the others, so the clone keeps a PSLTScale value that differs from the
            // default 0.
            headers.PSLTScale = PSLTScale;
            headers.TextSize = TextSize;
            headers.TileMode = TileMode;
            headers.UCSORG = UCSORG;
            headers.UCSXDir = UCSXDir;
            headers.UCSYDir = UCSYDir;
            headers.Version = Version;
            headers.attributeMode = attributeMode;

            // Returned as object to fit ICloneable; callers cast it back to HeadVarStruct.
            return headers;
        }
        #endregion
    }
}
