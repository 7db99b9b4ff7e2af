/*
 * Base wrapper for a CAD entity shown in a property grid, holding the entity in cadEntity and
 * exposing its name, color, color type, bounds, handle, layer and line weight. Setters that change
 * the entity pass it to the shared static cadImage.Converter.Loads, so cadImage must be assigned
 * before any setter runs. propGrid is optional and is refreshed only after a color type or layer
 * change. Layer and line type names are static arrays filled through LayersList and LineTypesList
 * and shared by all instances. Bounds come from the entity's Box and are read-only here, while Z1
 * and Z2 are hidden and always zero unless overridden.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using CADImport;
using CADImport.FaceModule;

namespace CADImport 
{
    /// <summary>
    /// Represents a base CAD entity.
    /// </summary>
    public class ObjEntity 
    {
        /// <summary>
        /// Developed CAD entity.
        /// </summary>
        internal CADEntity cadEntity;

        /// <summary>
        /// Wraps a new blank CADEntity.
        /// </summary>
        public ObjEntity()
        {
            cadEntity = new CADEntity();
        }

        internal ObjEntity(CADEntity entity)
        {
            cadEntity = entity;
        }
        #region Common
        /// <summary>
        /// Order matters: ColorType reads and compares these by index, with 0 for an explicit
        /// color, 1 for ByLayer, 2 for ByBlock and 3 for the unset color.
        /// </summary>
        internal static string[] ColorTypeNames = new string[]
      {
          "ByValue",
          "ByLayer",
          "ByBlock",          
          "Default"
      };

        [DescriptionAttribute("Gets a name of the entity.")]
        [CategoryAttribute("ReadOnly property")]
        public virtual string Name
        {
            get { return CADImportFace.SetName(cadEntity); }
            set { }
        }
        [DescriptionAttribute("Gets or sets a color of the entity.")]
        [CategoryAttribute("Property")]
        public virtual System.Drawing.Color Color
        {
            // Resolves the stored color in two steps. ByLayer is replaced by the layer's color;
            // then a result that is still clNone, whether stored directly or taken from the layer,
            // becomes the painter's default color. ByBlock is returned as stored.
            get
            {
                Color col = cadEntity.Color;
                if (col == CADConst.clByLayer)
                    col = cadEntity.Layer.Color;
                if (col == CADConst.clNone)
                    col = Color.FromArgb(cadImage.Painter.Settings.DefaultColor);
                return col;
            }
            set
            {
                cadEntity.Color = value;
                cadImage.Converter.Loads(cadEntity);
            }
        }
        [CategoryAttribute("Property")]
        [DescriptionAttribute("Gets or sets a color type for the entity."), TypeConverter(typeof(ColorTypeConverter))]
        public virtual string ColorType
        {
            // Maps each sentinel color to its name, and any other color to ByValue.
            get
            {
                Color col = cadEntity.Color;
                if (col == CADConst.clByLayer)
                    return ColorTypeNames[1];
                if (col == CADConst.clByBlock)
                    return ColorTypeNames[2];
                if (col == CADConst.clNone)
                    return ColorTypeNames[3];
                return ColorTypeNames[0];
            }
            // The checks are independent, but the names differ, so at most one matches. Any other
            // text leaves the color unchanged but still reloads. ByValue stores the resolved
            // Color, so a ByLayer entity switched to ByValue keeps its layer's current color as a
            // fixed value. The grid is refreshed because Color can show a different value after
            // the type changes.
            set
            {
                if (value == ColorTypeNames[1])
                    cadEntity.Color = CADConst.clByLayer;
                if (value == ColorTypeNames[2])
                    cadEntity.Color = CADConst.clByBlock;
                if (value == ColorTypeNames[3])
                    cadEntity.Color = CADConst.clNone;
                if (value == ColorTypeNames[0])
                    cadEntity.Color = Color;
                cadImage.Converter.Loads(cadEntity);
                if (propGrid != null)
                    propGrid.Refresh();
            }
        }
        /// <summary>
        /// Bounds are read from the entity's Box; the empty setters make them read-only at this
        /// level.
        /// </summary>
        [DescriptionAttribute("Gets the X coordinate of the entity's left-most point.")]
        [CategoryAttribute("Property")]
        public virtual double Left
        {
            get { return cadEntity.Box.TopLeft.X; }
            set { }
        }
        [DescriptionAttribute("Gets the Y coordinate of the entity's highest point.")]
        [CategoryAttribute("Property")]
        public virtual double Top
        {
            get { return cadEntity.Box.TopLeft.Y; }
            set { }
        }
        [DescriptionAttribute("Gets the X coordinate of the entity's right-most point.")]
        [CategoryAttribute("Property")]
        public virtual double Right
        {
            get { return cadEntity.Box.BottomRight.X; }
            set { }
        }
        [DescriptionAttribute("Gets the Y coordinate of the entity's lowest point.")]
        [CategoryAttribute("Property")]
        public virtual double Bottom
        {
            get { return cadEntity.Box.BottomRight.Y; }
            set { }
        }
        /// <summary>
        /// Hidden from the grid and zero here; overrides supply real Z values for entities that
        /// have them.
        /// </summary>
        [BrowsableAttribute(false)]
        public virtual double Z1
        {
            get { return 0; }
            set { }
        }
        [BrowsableAttribute(false)]
        public virtual double Z2
        {
            get { return 0; }
            set { }
        }
        [DescriptionAttribute("Gets a number that uniquely identifies the entity.")]
        [CategoryAttribute("ReadOnly property")]
        public System.UInt64 Handle
        {
            get { return cadEntity.Handle; }
            set { }
        }

        /// <summary>
        /// Filled through LayersList. The Layer getter binary-searches it, so it must be sorted and
        /// non-null before that getter runs.
        /// </summary>
        internal static string[] LayerNames;
        [DescriptionAttribute("Gets or sets a name of a layer containing this entity.")]
        [CategoryAttribute("Property"),
        TypeConverterAttribute(typeof(LayerConverter))]
        public virtual string Layer
        {
            // Returns the entity's layer name if it is found in LayerNames, and the first listed
            // name otherwise. A layer missing from the list therefore shows as LayerNames[0],
            // although the entity keeps its real layer.
            get
            {
                string s = cadEntity.Layer.Name;
                if (Array.BinarySearch(LayerNames, s) >= 0)
                    return s;
                return LayerNames[0];
            }
            set
            {
                // A name with no matching layer is ignored without an error. Otherwise the layer
                // is swapped, the entity reloaded and the grid refreshed, since a ByLayer Color
                // depends on the layer.
                CADLayer lay = cadImage.Converter.LayerByName(value);
                if (lay == null)
                    return;
                cadEntity.Layer = lay;
                cadImage.Converter.Loads(cadEntity);
                if (propGrid != null)
                    propGrid.Refresh();
            }
        }

        /// <summary>
        /// The first three names stand for the sentinel weights -1, -2 and -3 in LineWeight; the
        /// rest are numeric texts that the setter parses.
        /// </summary>
        internal static string[] LineWeightNames = new string[]
      {
           "ByLayer",
            "ByBlock",
            "Default",
            "0",
            "0.05",
            "0.09",
            "0.13",
            "0.15",
            "0.18",
            "0.2",
            "0.25",
            "0.3",
            "0.35",
            "0.4",
            "0.5",
            "0.53",
            "0.6",
            "0.7",
            "0.8",
            "0.9",
            "1.0",
            "1.06",
            "1.2",
            "1.4",
            "1.58",
            "2.0",
            "2.11"
      };

        [DescriptionAttribute("Gets or sets a thickness of lines used for drawing this entity."), TypeConverter(typeof(LineWeightConverter))]
        [CategoryAttribute("Property")]
        public string LineWeight
        {
            get
            {
                // -1, -2 and -3 map to ByLayer, ByBlock and Default; any other weight is shown as
                // its number.
                double t = cadEntity.LineWeight;

                if (t == -1)
                    return LineWeightNames[0];
                if (t == -2)
                    return LineWeightNames[1];
                if (t == -3)
                    return LineWeightNames[2];

                // Uses the current culture, while the setter parses with CADConst.InvariantNumberFormat, so the
                // round trip depends on both formats agreeing.
                return t.ToString();
            }
            set
            {
                // t starts at -3 and the catch leaves it there, so text that is neither a sentinel
                // name nor parseable becomes Default. For example, "ByBlock" stores -2 and "abc"
                // stores -3. Parsed numbers pass through single precision before being stored.
                double t = -3;
                try
                {
                    if (value == LineWeightNames[0])
                        t = -1;
                    else if (value == LineWeightNames[1])
                        t = -2;
                    else if (value == LineWeightNames[2])
                        t = -3;
                    else
                        t = Convert.ToSingle(value, CADConst.InvariantNumberFormat);
                }
                catch
                {
                }
                cadEntity.LineWeight = t;
                cadImage.Converter.Loads(cadEntity);
            }
        }
        #endregion

        #region Static
        internal static string[] LineTypeNames;
        /// <summary>
        /// LayersList and LineTypesList are plain accessors for the shared static arrays, so
        /// assigning one affects every wrapper.
        /// </summary>
        public static string[] LayersList
        {
            get { return LayerNames; }
            set { LayerNames = value; }
        }
        public static string[] LineTypesList
        {
            get { return LineTypeNames; }
            set { LineTypeNames = value; }
        }

        /// <summary>
        /// Shared by every wrapper. The setters use cadImage without a null check, while propGrid
        /// is checked before each refresh.
        /// </summary>
        public static CADImport.CADImage cadImage;
        public static PropertyGrid propGrid;
        #endregion

    }

}
