using System;
using System.Drawing;

namespace CADImport
{
  /// <summary>
  /// Represents the header variables of a drawing.
  /// </summary>
  [Serializable]
  public class HeadVarStruct : ICloneable
  {
    /// <summary>
    /// Lazily created shared instance returned by DefaultValue; callers that change its public
    /// fields change the defaults seen by every later caller.
    /// </summary>
    private static HeadVarStruct _defaultValue;
    /// <summary>
    /// Current color.
    /// </summary>
    public Color color;
    /// <summary>
    /// Current layer name.
    /// </summary>
    public string layer;
    /// <summary>
    /// Current linetype name.
    /// </summary>
    public string ELType;
    /// <summary>
    /// Current linetype scale.
    /// </summary>
    public double ELTScale;
    /// <summary>
    /// Current lineweight.
    /// </summary>
    public double ELWeight;
    /// <summary>
    /// Current codepage of symbol table names.
    /// </summary>
    public int CodePage;
    /// <summary>
    /// Current DimStyles name.
    /// </summary>
    public string DimStyle;
    /// <summary>
    /// Current TextStyles name for Dimension.
    /// </summary>
    public string DimTextStyle;
    /// <summary>
    /// Size for displaying filled solids.
    /// </summary>
    public double FilledRadius;
    /// <summary>
    /// Dimension setup.
    /// </summary>
    public DimStyleStruct DimProps;
    /// <summary>
    /// Current Text style name.
    /// </summary>
    public string TextStyle;
    /// <summary>
    /// Current Unit measurement.
    /// </summary>
    public InsUnitsStruct InsUnits;
    /// <summary>
    /// Current Linetype scale.
    /// </summary>
    public double LScale;
    /// <summary>
    /// Middle-angular measurement.
    /// </summary>
    public bool Measurement;
    /// <summary>
    /// The current point display mode.
    /// </summary>
    public int PointDisplayMode;
    /// <summary>
    /// The size of the point objects.
    /// </summary>
    public double PointDisplaySize;
    /// <summary>
    /// Current Text height.
    /// </summary>
    public double TextSize;
    /// <summary>
    /// Controls the current space.
    /// </summary>
    public int TileMode;
    /// <summary>
    /// Current UCS origo coordinates. (In WCS coordinates system)
    /// </summary>
    public DPoint UCSORG;
    /// <summary>
    /// Current UCS axes X direction. (In WCS coordinates system)
    /// </summary>
    public DPoint UCSXDir;
    /// <summary>
    /// Current UCS axes Y direction. (In WCS coordinates system)
    /// </summary>
    public DPoint UCSYDir;
    /// <summary>
    /// File version.
    /// </summary>
    public byte Version;

    /// <summary>
    /// Creates class.
    /// </summary>
    public HeadVarStruct()
    {
      // New headers start with ByLayer color on layer "0" and the "STANDARD" styles, with a
      // lineweight of -1.
      this.color = CADConst.clByLayer;
      this.layer = "0";

      this.ELType = CADConst.ByLayerLineTypeName;
      this.ELTScale = 1;
      this.ELWeight = -1;
      this.CodePage = 0;

      this.DimStyle = "STANDARD";
      this.DimTextStyle = "STANDARD";

      // DimProps is filled field by field, so any dimension field not listed here keeps the
      // default value of its type.
      this.DimProps.AltF = 1;
      this.DimProps.Alt = false;
      this.DimProps.Asz = 0.18;
      this.DimProps.Blk = 0;
      this.DimProps.Blk1 = 255;
      this.DimProps.Blk2 = 255;
      this.DimProps.LrBlk = 255;
      this.DimProps.Cen = 0;
      this.DimProps.ClrD = CADConst.clByBlock;
      this.DimProps.ClrE = CADConst.clByBlock;
      this.DimProps.ClrT = CADConst.clByBlock;
      this.DimProps.SD1 = false;
      this.DimProps.SD2 = false;
      this.DimProps.SE1 = false;
      this.DimProps.SE2 = false;
      this.DimProps.Dec = 4;
      this.DimProps.Exe = 0.18;
      this.DimProps.Exo = 0.0625;
      this.DimProps.Gap = 0.0625;
      this.DimProps.LFac = 1;
      this.DimProps.LwD = -1;
      this.DimProps.LwE = -1;
      this.DimProps.Post = string.Empty;
      this.DimProps.Scale = 1;
      this.DimProps.Tad = 0;
      this.DimProps.Tih = true;
      this.DimProps.Tix = 0;
      this.DimProps.Toh = false;
      this.DimProps.Txt = 0.18;

      this.TextStyle = "STANDARD";
      this.FilledRadius = 0.5;

      // Units default to millimeters while text and arrow sizes stay at 0.18, so these values do
      // not follow the unit setting.
      this.InsUnits = InsUnitsStruct.Millimeters;
      this.LScale = 1;
      this.Measurement = false;

      this.PointDisplayMode = 0;
      this.PointDisplaySize = 0;
      this.TextSize = 0.18;
      this.TileMode = 1;

      this.UCSORG = DPoint.Empty;
      // The UCS defaults to the world axes: origin at DPoint.Empty, X along (1,0,0) and Y along
      // (0,1,0).
      this.UCSXDir = new DPoint(1, 0, 0);
      this.UCSYDir = new DPoint(0, 1, 0);

      this.Version = 0;
    }

    /// <summary>
    /// Gets the default value for this structure.
    /// </summary>
    public static HeadVarStruct DefaultValue
    {
      // The check-then-create is not locked, so two threads reading this at the same time can each
      // build an instance.
      get
      {
        if (_defaultValue == null) _defaultValue = new HeadVarStruct();
        return _defaultValue;
      }
    }

    /// <summary>
    /// Создает копию экземплярв класса.
    /// </summary>
    /// <returns>Newly created object, which is a copy of the current instance.</returns>
    public object Clone()
    {
      // Copies every field assigned in the constructor; a field added to the class must also be
      // copied here or the clone keeps the constructor default.
      HeadVarStruct cVal = new HeadVarStruct();
      cVal.color = this.color;
      cVal.layer = this.layer;
      cVal.ELType = this.ELType;
      cVal.ELTScale = this.ELTScale;
      cVal.ELWeight = this.ELWeight;
      cVal.CodePage = this.CodePage;
      cVal.DimStyle = this.DimStyle;
      cVal.DimTextStyle = this.DimTextStyle;
      // DimProps is assigned as one value, so the clone shares any reference-type members inside
      // it, such as the Post string.
      cVal.DimProps = this.DimProps;
      cVal.TextStyle = this.TextStyle;
      cVal.FilledRadius = this.FilledRadius;
      cVal.InsUnits = this.InsUnits;
      cVal.LScale = this.LScale;
      cVal.Measurement = this.Measurement;
      cVal.PointDisplayMode = this.PointDisplayMode;
      cVal.PointDisplaySize = this.PointDisplaySize;
      cVal.TextSize = this.TextSize;
      cVal.TileMode = this.TileMode;
      cVal.UCSORG = this.UCSORG;
      cVal.UCSXDir = this.UCSXDir;
      cVal.UCSYDir = this.UCSYDir;
      cVal.Version = this.Version;

      return cVal;
    }
  }
}
