/*
 * Wraps one loaded CAD drawing. A CADConverter holds the parsed data (layouts, layers, external
 * references, header values), a CADPresenter painter draws it using its Settings, and a
 * CADSelector with its Editor handles selection, markers and undo. Loading runs through
 * LoadFromFile or LoadFromWeb into LoadFromStream, which picks a binary or text DXF reader, reads
 * the data and calls GetExtents to choose a layout. Setting CurrentLayout then runs ApplyExtents
 * and UpdateExtents, which fill the min/max fields, scaleFactor and Center; coordinate mapping,
 * grid snapping, printing and export read these later. Some display settings are copied down to
 * each external reference's own image. Most editing calls are gated by the static licence checks,
 * and copy, cut and paste share one static EntityBuffer across all instances.
 */
using System;
using System.Drawing.Text;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using System.Drawing.Imaging;
using System.Text;
using CADImport.HPGL2;
using CADImport.Professional;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;

namespace CADImport {
  using GDIApi = CADImport.Extensions.WinApiModule.GDIApi;
  using CADPictureBox = CADImport.FaceModule.CADPictureBox;
  using Axes = CADImport.FaceModule.Axes;
  using PointWin = System.Drawing.Point;
  using RectWin = System.Drawing.Rectangle;
  using SizeWin = System.Drawing.Size;
  using HPGLImage = CADImport.HPGL2.HPGLImage;
  using MetaForm = CADImport.Export.MetaExport.MetaForm;
  using DXFExport = CADImport.Export.SimpleCADtoDXF.DXFExport;

  /// <summary>
  /// Instances come from the constructor for DXF or from CreateImageByExtension for other formats.
  /// A subclass can supply its own converter through CreateConverter, and Dispose releases the
  /// painter, converter, current layout and print dialog.
  /// </summary>
  public class CADImage : IDisposable {
    public const string constZeroStr = "0";
    public const string constDefScaleStr = "100";
    DrawGraphicsMode graphicsOutMode = DrawGraphicsMode.GDIPlus;
    /// <summary>
    /// The order of these steps matters. ChangeDrawMode must come first, because NullWidth,
    /// LineWeightScale, IsShowBackground, BorderType and the other settings properties write
    /// straight into Painter.Settings. The converter must exist before DrawMode, TextVisible and
    /// DimensionsVisible are set, because their setters walk Converter.XRefs. The converter's read
    /// events are wired to the progress handlers once, here.
    /// </summary>
    public CADImage() {
      GraphicsOutMode = DrawGraphicsMode.GDIPlus;
      ChangeDrawMode(DrawGraphicsMode.GDIPlus, null);
      Painter.Settings.DefaultColor = Color.Black.ToArgb();
      Painter.DrawPen = new Pen(Color.Black);
      isBusy = false;
      selector = new CADSelector(this);
      snapTracer = new Snapping.SnapSettings();
      plotting = false;
      // With resolution at 0, UpdateExtents computes 0 / shortSide and then lifts scaleFactor to
      // 1. Scaling therefore stays at 1 (or below it, when the long side exceeds 32767) until
      // DefaultDpi supplies a resolution.
      resolution = 0;
      LineWeightScale = 1.0f;
      NullWidth = 0.1f;
      converter = CreateConverter();
      Charset = 1;
      converter.OnCreateEvent += new EventHandler(OnCreateEventHandler);
      converter.BeforeReadEvent += new EventHandler(OnBeforeReadEventHandler);
      converter.AfterReadEvent += new EventHandler(OnAfterReadEventHandler);
      converter.OnReadEvent += new EventHandler(OnRead);
      IsShowBackground = true;
      IsShowLineWeight = true;
      DrawMode = CADDrawMode.Normal;
      imageMatrix = new CADMatrix();
      imageMatrix.IdentityMat();
      colorLineWeights = new ArrayList();
      IsDraw3DAxes = false;
      // Goes through OnSetIsWithoutMargins, which sets BorderType to Ratio. No layout is current
      // yet, so no extents are computed at this point.
      IsWithoutMargins = false;
      extentsRect = new DRect();
      pureExtents = new DRect();
      currentLayout = null;
      TextVisible = true;
      BorderSize = 0.125;
      BorderType = CADBorderType.Ratio;
      DimensionsVisible = true;
      PrintDialog = new PrintDialog();
    }
    /// <summary>
    /// True only while ShowLicenseNotice waits for its message box; the alias ado reads it.
    /// </summary>
    internal bool isBusy;
    public SizeF visibleArea;
    /// <summary>
    /// Static, so every CADImage in the process shares one buffer. CopyEntities and CutEntities
    /// replace it with a clone, and PasteEntities clears it in its finally block, so each copy can
    /// be pasted once.
    /// </summary>
    public static CADEntityCollection EntityBuffer = new CADEntityCollection();
    /// <summary>
    /// Midpoint of the rectangle last given to ApplyExtents, taken before the layout matrix is
    /// applied; read through DrawingCenter and cameraPoint.
    /// </summary>
    internal DPoint drawingCenter;
    /// <summary>
    /// Set by LoadFromStream when the licence type is Enterprise and not reset there. The aliases
    /// eer, IsForceSimpleReader and UsedRegion_Changed all read and write this same flag.
    /// </summary>
    protected internal bool isEnterpriseRequired = false;
    private CADSelector selector;

    public CADSelector Selector {
      get { return selector; }
    }
    private DPoint center;

    public DPoint Center {
      get { return center; }
      set { center = value; }
    }
    private SelectionEntityMode viewportSelectionMode;
    /// <summary>
    /// Change presentation mode
    /// </summary>
    public void ChangeGraphicsMode(DrawGraphicsMode graphicsMode, RenderMode renderMode) {
      // Only records the output mode and the render mode; ChangeDrawMode is what replaces the
      // painter object itself.
      GraphicsOutMode = graphicsMode;
      if (Painter != null)
        Painter.RenderMode = renderMode;
    }

    private CADPresenter painter;

    public CADPresenter Painter {
      get { return painter; }
      // Gives the painter a back link to this image. Assigning null stores null and then throws
      // NullReferenceException on the next line.
      set {
        painter = value;
        painter.Image = this;
      }
    }

    /// <summary>
    /// Null whenever the painter is not a CADGraphicsGDI. ChangeDrawMode only creates that type, so
    /// the ExportToMetafile calls that go through here depend on the painter not having been
    /// swapped through the Painter setter.
    /// </summary>
    public CADGraphicsGDI GDIPainter {
      get { return Painter as CADGraphicsGDI; }
    }

    /// <summary>
    /// The selector is assigned once in the constructor and is not reset anywhere in this class.
    /// The null checks in these wrappers return neutral results instead (false, null, an empty
    /// Region, zero, Disabled).
    /// </summary>
    public void ClearSelectCollection() {
      if (selector != null)
        selector.ClearSelectCollection();
    }
    /// <summary>
    /// Clears all selected entities
    /// </summary>
    public void ClearSelection() {
      if (selector != null)
        selector.ClearSelection();
    }

    public void DoSelectEntities(SortedList lst) {
      if (selector != null)
        selector.DoSelectEntities(lst);
    }
    /// <summary>
    /// Selects entities from <param name="lst"></param>
    /// </summary>
    /// <param name="lst"></param>
    public void DoSelectEntities(CADEntityCollection lst) {
      if (selector != null)
        selector.DoSelectEntities(lst);
    }

    public virtual void DoSelectEntity(CADEntity ent) {
      if (selector != null)
        selector.DoSelectEntity(ent);
    }

    public Region GetSelectEntityRegion(RectWin rect) {
      if (selector != null)
        return selector.GetSelectEntityRegion(rect);
      else
        return new Region();
    }
    /// <summary>
    /// Region selection using mouse .
    /// Returns only entities that are completely located in the selected
    /// region 
    /// </summary>
    /// <param name="rect">Rectangle selection area</param>
    /// <param name="clearSelCollection">If selection previously made 
    /// must be cleared, set to true</param>
    /// <param name="visualSelect">Show selection area</param>
    /// <returns></returns>
    public virtual CADEntityCollection MultipleSelectExt(DRect rect,
      bool clearSelCollection, bool visualSelect) {

      // Null comes back only when there is no selector; otherwise the result is the selector's
      // SelectedEntities after the rectangle pass.
      if (selector != null) {
        selector.MultipleSelect(rect, clearSelCollection, visualSelect);
        return selector.SelectedEntities;
      }
      return null;
    }

    public void MultipleSelect(DRect rect, bool clearSelCollection, bool visualSelect) {
      if (selector != null)
        selector.MultipleSelect(rect, clearSelCollection, visualSelect);
    }
    /// <summary>
    /// Repaint all selected entites in new color <param name="scale"></param>
    /// </summary>
    /// <param name="cl1"></param>
    /// <param name="scale"></param>
    public void InvalidateSelectEntity(Control cl1, float scale) {
      if (selector != null)
        selector.InvalidateSelectEntity(cl1, scale);
    }
    /// <summary>
    /// Select entity at <param name="x"></param> and <param name="y"></param> coordinates
    /// </summary>
    /// <returns>True if any entity get selected</returns>
    public bool Select(int x, int y) {
      return (selector != null) ? selector.Select(x, y) : false;
    }

    public CADEntity SelectExt(int x, int y, bool clearPrevSelection, bool visualSelect) {
      if (selector != null)
        return selector.SelectExt(x, y, clearPrevSelection, visualSelect);
      return null;
    }
    /// <summary>
    /// Get/set the default UseSHXFonts property
    /// of SHXFontList class - true by default
    /// </summary>
    public bool UseSHXFonts {
      // Without a converter, the font getters fall back to fixed answers: true here and for
      // SearchSHXPaths, false for the TTF flags, null for the search paths. The setters then do
      // nothing.
      get {
        return (converter != null) ? converter.SHXSettings.UseSHXFonts: true;  
      }
      set {
        if (converter != null)
          converter.SHXSettings.UseSHXFonts = value;
      }
    }

    /// <summary>
    /// Get/set the default UseTTFFonts property
    /// of SHXFontList class - false by default
    /// </summary>
    public bool UseTTFFonts {
      get {
        return  (converter != null) ?converter.SHXSettings.UseTTFFonts: false;
      }
      set {
        if (converter != null)
          converter.SHXSettings.UseTTFFonts = value;
      }
    }

    public bool UseMultyTTFFonts {
      get {
        return (converter != null) ? converter.SHXSettings.UseMultyTTFFonts : false;
      }
      set {
        if (converter != null)
          converter.SHXSettings.UseMultyTTFFonts = value;
      }
    }

    /// <summary>
    /// Gets/sets the default SHX search paths 
    /// of SHXFontList class
    /// Separated by ';'
    /// </summary>
    public string SHXSearchPaths {
      // LoadFromFile separately inserts the loaded file's folder at index 0 of
      // Converter.SHXFonts.SearchPath.
      get {
        return (converter != null) ? converter.SHXSettings.SHXSearchPaths: null;  
      }
      set {
        if (converter != null)
          converter.SHXSettings.SHXSearchPaths = value;
      }
    }
    /// <summary>
    /// Gets/sets the default SearchSHXPaths property
    /// of the SHXFontList Class - indicates if SHXFontList
    /// should search for a SHX font in the SearchPath prop
    /// in case font was not found
    /// </summary>
    public bool SearchSHXPaths {
      get { return (converter != null) ? converter.SHXSettings.SearchSHXPaths : true; }
      set {
        if (converter != null)
          converter.SHXSettings.SearchSHXPaths = value;
      }
    }
    /// <summary>
    /// Get/set selected entities collection
    /// </summary>
    public CADEntityCollection SelectedEntities {
      get { return (selector != null) ? selector.SelectedEntities : null; }
      set { if (selector != null) selector.SelectedEntities = value; }
    }
    /// <summary>
    /// Get count selected entities in collection
    /// </summary>
    public int SelectEntitiesCount {
      get { return (selector != null) ? selector.SelectEntitiesCount : 0; }
    }
    /// <summary>
    /// Get/set selection mode
    /// </summary>
    public SelectionEntityMode SelectionMode {
      get { return (selector != null) ? selector.SelectionMode : SelectionEntityMode.Disabled; }
      set { if (selector != null) selector.SelectionMode = value; }
    }
    /// <summary>
    /// Unsupported
    /// </summary>
    public SelectionEntityMode SelectionViewPortMode {
      get { return viewportSelectionMode; }
      set { viewportSelectionMode = value; }
    }

    /// <summary>
    /// Get/Set the Boolean value indicating whether last picture of 
    /// drawing will visible on form and drawing must be first paint
    /// on the buffer bitmap , and then copy to screen presenter
    /// By defoult UseDoubleBuffering = false .
    /// </summary>
    public bool UseDoubleBuffering {
      // pd_PrintPage switches this on for each printed page and then puts back the previous screen
      // value.
      get { return (Painter != null) ? Painter.UseDoubleBuffering : false; }
      set { if (Painter != null) Painter.UseDoubleBuffering = value; }
    }

    /// <summary>
    /// A RegistrationState below 1 shows the evaluation box; an Enterprise licence type shows a
    /// separate information box directly on the calling thread. Runs at the end of LoadFromStream
    /// once its reader has been created, and through the aliases egf and Initialize.
    /// </summary>
    internal void ShowLicenseNotice() {
      if (Protection.RegistrationState < 1) {
        isBusy = true;

        // Control.Invoke runs the delegate on the first open form's UI thread and blocks the
        // caller until the box is closed. With no open form nothing is shown, and isBusy drops
        // straight back to false.
        if (Application.OpenForms.Count > 0 && Application.OpenForms[0] != null)
          Application.OpenForms[0].Invoke(new BSplines.CompletionHandler(DisplayMessageForCAD));
        isBusy = false;
      } else if (Protection.LicenseTypeText == CADConst.ENTType) {
        MessageBox.Show("Enterprise license is required", "CAD .NET",
        System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Information);
      }
    }
    private static void DisplayMessageForCAD() {
      if (Application.OpenForms.Count > 0)
        System.Windows.Forms.MessageBox.Show(Application.OpenForms[0],
          "Evaluation version\r\nbradedor.com", "CAD .NET",
        System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// Keeps an existing GDI painter when GDIPlus is requested. Every other case builds a new
    /// CADGraphicsGDI, so the Settings read through Painter then come from the new object. The
    /// winControl argument plays no part in the choice.
    /// </summary>
    public void ChangeDrawMode(DrawGraphicsMode mode, Control winControl) {
      if (Painter != null && mode == DrawGraphicsMode.GDIPlus &&
        Painter is CADGraphicsGDI)
        return;

      switch (mode) {
        case DrawGraphicsMode.GDIPlus:
          Painter = new CADGraphicsGDI();
          break;
        default:
          Painter = new CADGraphicsGDI();
          break;
      }
    }

    public DrawGraphicsMode GraphicsOutMode {
      get { return graphicsOutMode; }
      set {
        if (graphicsOutMode == value)
          return;
        graphicsOutMode = value;
      }
    }

    internal event EventHandler ProgressEvent;
    /// <summary>
    /// Reads the first 22 bytes straight from the base stream and compares the first (count read −
    /// 4) characters with the binary DXF sentinel text, so a match needs exactly 22 bytes. On a
    /// match, the next two bytes are read with BitConverter as an Int16: nonzero gives dxfBinary 1,
    /// zero gives 2. The stream then steps back 2 bytes to sit just after the 22-byte header; with
    /// no match it steps back 22. Any exception is swallowed and the result so far is returned.
    /// </summary>
    internal  bool DetectBinaryDxf(StreamReader sr, ref int dxfBinary) {
      bool resHeader = false;
      try {
        byte[] bs = new byte[22];
        byte[] bs1 = new byte[2];
        int i = sr.BaseStream.Read(bs, 0, 22);

        i -= 4;
        StringBuilder str = new StringBuilder(i);
        for (int l = 0; l < i; l++) {
          str.Append((char)bs[l]);
        }
        // CompareTo returns 0 for identical text, and Convert.ToBoolean(0) is false, so the
        // negation is true only on an exact match. For example, 19 bytes read gives i = 15: the
        // string is too short and i is not 18, so both tests fail.
        resHeader = !Convert.ToBoolean(("AutoCAD Binary DXF".CompareTo(str.ToString()))) &&
          i == 18;
        if (resHeader) {
          dxfBinary = 0;
          i = sr.BaseStream.Read(bs1, 0, 2);
          dxfBinary = BitConverter.ToInt16(bs1, 0);
          if (dxfBinary != 0)
            dxfBinary = 1;
          else
            dxfBinary = 2;
        }
        // Set start position
        if (resHeader)
          sr.BaseStream.Seek(-2, SeekOrigin.Current);
        else
          sr.BaseStream.Seek(-22, SeekOrigin.Current);
        bs = null;
        bs1 = null;
      } catch (Exception) {
      }
      return resHeader;
    }

    bool withoutBorder;

    /// <summary>
    /// Gets or sets whether or not the border to crop around the output
    /// will be drawn
    /// </summary>
    public bool IsWithoutBorder {
      get { return withoutBorder; }
      // Recomputes the extents for the current layout and passes transform only when the layout's
      // space is defined, the same way the CurrentLayout setter does.
      set {
        withoutBorder = value;
        // recalculate limits
        if (currentLayout != null)
          ApplyExtents(currentLayout.Box, currentLayout.Space != CADSpace.Undefined);
      }
    }

    /// <summary>
    /// Forwards to painter.SkipRedraw and reads false without a painter. pd_PrintPage sets it to
    /// true only around the page's Draw call and resets it in its finally block.
    /// </summary>
    internal bool printDraw {
      get { return painter != null ? painter.SkipRedraw : false; }
      set { if (painter != null) painter.SkipRedraw = value; }
    }


    private PrintDialog printDialog;

    public PrintDialog PrintDialog {
      get { return printDialog; }
      set { printDialog = value; }
    }

    /// <summary>
    /// Gets or sets the character code page used to load the CAD image
    /// </summary>
    public static int CodePage {
      // Shared by every image because it lives on CADConverter. A value of 0 means
      // Encoding.Default in both LoadCADStreamFromFile and LoadFromStream; any other value is
      // passed to Encoding.GetEncoding.
      get { return CADConverter.currentCodePage; }
      set { CADConverter.currentCodePage = value; }
    }

    private InterpolationMode interpolationMode;
    public InterpolationMode InterpolationMode {
      get { return interpolationMode; }
      set { interpolationMode = value; }
    }

    /// <summary>
    /// Chooses the class by the upper-cased extension alone, without opening the file: DWG and DWT
    /// share one type, DXF uses this base class, and anything not matched (including unknown
    /// extensions) becomes a CADRasterImage. A null file name makes Path.GetExtension return null,
    /// so ToUpper throws NullReferenceException.
    /// </summary>
    public static CADImage CreateImageByExtension(string fileName) {
      CADImage res = null;
      string ext = Path.GetExtension(fileName).ToUpper();
      if (ext == ".DWG" || ext == ".DWT") {
        res = new CADImport.DWG.DWGImage();
      } else if (ext == ".DXF") {
        res = new CADImage();
      } else if (ext == ".CGM") {
        res = new CADImport.CGM.CGMImage();
      } else if (CADConst.hpglExt.IndexOf(ext) != -1) {
        res = new HPGLImage();
      } else if (ext == ".GBR") {
        res = new CADImport.GBR.GBRImage();
      } else {
        res = new CADImport.RasterImage.CADRasterImage();
      }
      return res;
    }

    public int NumberOfPartsInCircle {
      get { return Converter.NumberOfPartsInCircle; }
      set { Converter.NumberOfPartsInCircle = value; }
    }

    private bool resizeZeroDrawing = false;
    /// <summary>
    /// When true, ApplyExtents pads the short side of a drawing whose sides differ by more than a
    /// factor of 16, or whose width or height is zero, so that the extents become square.
    /// </summary>
    public bool ResizeDisproportionateDrawing {
      get { return resizeZeroDrawing; }
      set { resizeZeroDrawing = value; }
    }

    private static string lastLoadedFilePath;
    public static string LastLoadedFilePath {
      get { return lastLoadedFilePath; }
      set { lastLoadedFilePath = value; }
    }

    /// <summary>
    /// Holds millimetres per device pixel as computed by SetNewMMToPixel, and is 0 until that runs.
    /// pd_PrintPage divides NullWidth by it.
    /// </summary>
    internal double mmToPixelRatio;

    public double MMToPixelX {
      get { return mmToPixelRatio; }
      set { mmToPixelRatio = value; }
    }
    /// <summary>
    /// Sets/gets value that indicated what measures are used in a drawing - 
    /// millimeters or inches
    /// </summary>
    public bool Millimetres {
      get { return (converter != null) ? converter.headerVars.Measurement : false; }
      set { if (converter != null) converter.headerVars.Measurement = value; }
    }

    internal FileInfo sourceFile;
    /// <summary>
    /// Gets the FileInfo of the loaded CAD image
    /// </summary>
    public FileInfo FileInf {
      get { return sourceFile; }
    }

    public int CurrentLayoutIndex {
      get { return Layouts.Entities.IndexOf(currentLayout); }
    }

    /// <summary>
    /// Dispose all resources
    /// </summary>
    public virtual void Dispose() {
      // Nothing here recreates the painter, converter or print dialog, so the instance is finished
      // after this call. The static EntityBuffer is left untouched.
      CADConst.DisposeObject<CADPresenter>(ref painter);
      CADConst.DisposeObject<CADConverter>(ref converter);
      CADConst.DisposeObject<CADLayout>(ref currentLayout);
      if (colorLineWeights != null)
        colorLineWeights.Clear();
      colorLineWeights = null;

      if (printDialog != null)
        printDialog.Dispose();
      printDialog = null;
    }
    internal bool plotting;
    internal bool IsPlotting {
      get { return plotting; }
      set { plotting = value; }
    }

    private byte charset = 1;

    public byte Charset {
      get { return charset; }
      set { charset = value; }
    }

    /// <summary>
    /// Get/Set the property to show axis (only for 3D objects)
    /// </summary>
    public bool IsDraw3DAxes {
      get { return Painter.Settings.IsDraw3DAxes; }
      // Clearing the buffer makes the next Draw rebuild the picture with or without axes.
      set {
        Painter.Settings.IsDraw3DAxes = value;
        ClearBuffer(); 
      }
    }

    private BSplines.ObjectProvider fontProvider;
    private double horizontalPad;
    private double verticalPad;
    public bool IsShowBackground {
      get {
        return Painter.Settings.IsShowBackground;
      }
      set {
        Painter.Settings.IsShowBackground = value;
      }
    }

    public bool IsShowLineWeight {
      get {
        return Painter.Settings.IsShowLineWeight;
      }
      set {
        Painter.Settings.IsShowLineWeight = value;
      }
    }

    /// <summary>
    /// Has no field of its own: true exactly when BorderType is None. Setting false always chooses
    /// Ratio, so a Global border chosen earlier is replaced. Either way the extents are recomputed
    /// through the current layout.
    /// </summary>
    public bool IsWithoutMargins {
      get {
        return Painter.Settings.BorderType == CADBorderType.None;
      }
      set {
        OnSetIsWithoutMargins(value);
      }
    }


    [Obsolete("use IsShowLineWeight")]
    public bool LineScaled {
      get { return Painter.Settings.LineScaled; }
      set { Painter.Settings.LineScaled = value; }
    }
    /// <summary>
    /// Starts at 0.1 from the constructor. pd_PrintPage divides it by mmToPixelRatio for the page
    /// so that the width is expressed in device pixels.
    /// </summary>
    public float NullWidth {
      get { return Painter.Settings.NullWidth; }
      set { Painter.Settings.NullWidth = value; }
    }

    public double LineWeightScale {
      get { return Painter.Settings.LineWeightScale; }
      set { Painter.Settings.LineWeightScale = value; }
    }
    /// <summary>
    /// The value goes to each external reference's image, whose own setter passes it on to its
    /// references, so the whole tree follows. The buffer is cleared even when the value did not
    /// change.
    /// </summary>
    public bool TextVisible {
      get {
        return Painter.Settings.TextVisible;
      }
      set {

        if (Painter.Settings.TextVisible != value) {
          Painter.Settings.TextVisible = value;
        }
        if (converter != null) {
          for (int i = 0; i < converter.XRefs.Count; i++)
            ((CADXRef)(converter.XRefs[i])).CADImage.TextVisible = value;
        }
        ClearBuffer();
      }
    }
    /// <summary>
    /// Spreads to external references the same way as TextVisible, but skips references that have
    /// no image.
    /// </summary>
    public TTFSmoothing TTFSmoothing {
      get {
        return Painter.Settings.TTFSmoothing;
      }
      set {
        if (Painter.Settings.TTFSmoothing != value) {
          Painter.Settings.TTFSmoothing = value;
        }
        if (converter != null) {
          for (int i = 0; i < converter.XRefs.Count; i++)
            if (((CADXRef)(converter.XRefs[i])).CADImage != null)
              ((CADXRef)(converter.XRefs[i])).CADImage.TTFSmoothing = value;
        }
        ClearBuffer();
      }
    }
    /// <summary>
    /// Returns 0 while the converter's layerTable is null, for example before anything is loaded.
    /// </summary>
    public virtual int LayersCount {
      get {
        if (converter.layerTable == null)
          return 0;
        return converter.Layers.Count;
      }
    }

    public int LayoutsCount {
      get { return converter.Layouts.Count; }
    }

    public CADBorderType BorderType {
      get {
        return Painter.Settings.BorderType;
      }
      set {
        Painter.Settings.BorderType = value;
      }
    }

    public double BorderSize {
      get {
        return Painter.Settings.BorderSize;
      }
      set {
        Painter.Settings.BorderSize = value;
      }
    }

    /// <summary>
    /// Created empty in the constructor; Dispose clears it and drops the reference.
    /// </summary>
    internal ArrayList ColorToLineWeight {
      get { return colorLineWeights; }
    }
    /// <summary>
    /// Set by Draw from an active CADPictureBox grid and null otherwise. Every grid-correction
    /// method returns its input unchanged while this is null.
    /// </summary>
    internal CADImport.FaceModule.Grid grid;
    internal ArrayList colorLineWeights;
    internal CADConverter converter;
    internal CADLayout currentLayout;
    internal CADLayout pendingLayout;
    internal CADViewPort viewPort;
    internal bool hasPendingUpdate;
    internal DRect extentsRect;
    private DRect pureExtents;
    private CADMatrix imageMatrix;
    /// <summary>
    /// Bounds of the drawing including border margins and any squaring pad. AbsWidth, AbsHeight,
    /// AbsDepth and extentsRect are built from them, and only ApplyExtents and SetUnitExtents write
    /// them.
    /// </summary>
    internal double maxX;
    internal double minX;
    internal double maxY;
    internal double minY;
    internal double maxZ;
    internal double minZ;
    /// <summary>
    /// Drawing-to-screen multiplier set by UpdateExtents and read back through GetScale.
    /// </summary>
    internal double scaleFactor;
    private int resolution;
    internal float viewAngle;
    internal DPoint viewPortPosition;
    internal int pendingIndex;
    internal Snapping.SnapSettings snapTracer;
    /// <summary>
    /// Standard GetDeviceCaps indexes: device width in millimetres and device width in pixels.
    /// </summary>
    private const int HORZSIZE = 4;
    private const int HORZRES = 8;
    public CADConverter Converter {
      get { return converter; }
    }
    // Other names the callers (Obj* editors, subclasses, the 001 painters) use for the members here.
    internal CADConverter mConv { get { return converter; } }
    internal CADConverter DsgraphBuilder { get { return converter; } }
    internal double MmToPixelRatio { get { return mmToPixelRatio; } }
    internal double m1_10mm_converter { get { return mmToPixelRatio; } }
    /// <summary>
    /// Returns a reference to the viewPortPosition field rather than a copy, so callers can change
    /// the stored point in place.
    /// </summary>
    internal ref DPoint aIOat { get { return ref viewPortPosition; } }
    internal float aIOar { get { return viewAngle; } }
    internal CADLayout wldSelected { get { return currentLayout; } }
    internal DRect ExtentsRect { get { return extentsRect; } }
    internal DPoint DrawingCenter { get { return drawingCenter; } }
    internal DPoint cameraPoint { get { return drawingCenter; } }
    internal bool ado { get { return isBusy; } }
    internal bool eer { get { return isEnterpriseRequired; } set { isEnterpriseRequired = value; } }
    internal FileInfo SourceFile { get { return sourceFile; } set { sourceFile = value; } }
    internal bool ChangeUpdateRegion { get { return hasPendingUpdate; } set { hasPendingUpdate = value; } }
    internal CADImport.FaceModule.Grid LWGrid { get { return grid; } }
    internal Color ColorFromText(string s) { return ParseColor(s); }
    internal double efh { get { return maxX; } }
    internal double efi { get { return minX; } }
    internal double efj { get { return maxY; } }
    internal double efk { get { return minY; } }
    internal void DoZoomExtents(DRect rect, bool transform) { ApplyExtents(rect, transform); }
    internal void LoadViewPortFrom(CADConverter conv) { LoadViewPort(conv); }
    internal void egf() { ShowLicenseNotice(); }
    // The loaders of the other formats (CGM, HPGL, GBR) under their own names for the steps of
    // LoadFromStream: the Enterprise check and flag, the viewport, the notice, and the
    // resolution / scale that UpdateExtents works with.
    internal static bool ehb() { return IsEnterpriseLicense(); }
    internal static bool SaveGarbage() { return IsEnterpriseLicense(); }
    internal static bool IsSupportingOurPlatformPath() { return IsEnterpriseLicense(); }
    /// <summary>
    /// Like eer, these two read and write isEnterpriseRequired, so setting any of the three changes
    /// them all.
    /// </summary>
    internal bool IsForceSimpleReader { get { return isEnterpriseRequired; } set { isEnterpriseRequired = value; } }
    internal bool UsedRegion_Changed { get { return isEnterpriseRequired; } set { isEnterpriseRequired = value; } }
    internal void UpdateRegionList() { LoadViewPort(converter); }
    internal void Initialize() { ShowLicenseNotice(); }
    internal int DefaultDpi { get { return resolution; } set { resolution = value; } }
    internal double GetScale() { return scaleFactor; }
    // Editing and markers are off while the licence blocks operations (see IsOperationBlocked).
    internal static bool fsp() { return IsOperationBlocked(); }
    internal static bool hft() { return IsOperationBlocked(); }
    internal static bool MarkersDisabled() { return IsOperationBlocked(); }
    internal static bool GetMarkersProIsDisabled() { return IsOperationBlocked(); }
    internal static bool SplashImage() { return IsOperationBlocked(); }
    /// <summary>
    /// Setting a layout switches the converter between paper space and model space and recomputes
    /// extents, margins, scale and Center immediately. Setting null only stores null and leaves the
    /// old extents. GetExtents and OnSetIsWithoutMargins reassign the same layout to force this
    /// recalculation.
    /// </summary>
    public CADLayout CurrentLayout {
      get { return currentLayout; }
      set {
        currentLayout = value;
        if (currentLayout != null) {
          converter.PaperSpace = !currentLayout.IsModel;
          ApplyExtents(currentLayout.Box, currentLayout.Space != CADSpace.Undefined);
        }
      }
    }
    /// <summary>
    /// Stops convertion process and returns control of program
    /// </summary>
    public void Stop() {
      // Sets the converter's isBusy flag, which IsStopped reads back. With no converter, IsStopped
      // reports true.
      if (converter != null)
        converter.isBusy = true;
    }

    public bool IsStopped {
      get { return (converter != null) ? converter.isBusy : true; }
    }

    /// <summary>
    /// Only a real change is pushed to the external reference images and stored; the buffer is
    /// cleared either way.
    /// </summary>
    public CADDrawMode DrawMode {

      get {
        return Painter.Settings.DrawMode;
      }
      set {

        if (Painter.Settings.DrawMode != value) {
          if (Converter.XRefs != null) {
            int cnt = Converter.XRefs.Count;
            for (int i = 0; i < cnt; i++) {
              CADImage image = ((CADXRef)(Converter.XRefs[i])).CADImage;
              if (image != null) {
                image.DrawMode = value;
              }
            }
          }
          Painter.Settings.DrawMode = value;
        }
        ClearBuffer();
      }
    }

    public DRect Extents {
      get {
        return extentsRect;
      }
      // Overwrites extentsRect directly without touching the min/max fields, so the next
      // ApplyExtents or UpdateExtents replaces it.
      set { extentsRect = value; }
    }
    /// <summary>
    /// The box after the layout matrix but before margins and padding. RecalcLayoutBox1 and
    /// SaveAsDXF read it.
    /// </summary>
    public DRect PureExtents {
      get  {
        return pureExtents;
      }
    }
    /// <summary>
    /// Always reports false, and the setter discards the value.
    /// </summary>
    public bool UseWinEllipse {
      get { return false; }
      set { /*not supported*/ }
    }

    internal CADLayout GetLayoutByIndex(int ord) {
      return converter.Layouts[ord];
    }
        
    public float Angle {
      get { return Painter.Iterator.angle; }
      set { Painter.Iterator.angle = value; }
    }

    internal virtual void RaiseProgressEvent(object sender) {
      if (ProgressEvent != null) {
        ProgressEvent(sender);
      }
    }

    /// <summary>
    /// IsPlanRotated reads currentLayout.transform, so this throws NullReferenceException while no
    /// layout is current.
    /// </summary>
    public bool IsDrawingRotated {
      get { return IsPlanRotated(); }
    }

    public bool DimensionsVisible {
      get {
        return Painter.Settings.DimensionsVisible;
      }
      set {

        if (Painter.Settings.DimensionsVisible != value) {
          Painter.Settings.DimensionsVisible = value;
        }
        if (converter != null) {
          for (int i = 0; i < converter.XRefs.Count; i++)
            ((CADXRef)(converter.XRefs[i])).CADImage.DimensionsVisible = value;
        }
        ClearBuffer();
      }
    }
    /// <summary>
    /// Get 3D property from Converter object to determine
    /// if there is any 3D information inside the drawing
    /// </summary>
    public bool Is3D {
      get {
        return converter.Is3D;
      }
    }

    internal DRect PictureRect {
      get {
        return Painter.ExtentBox;
      }
    }

    public CADLayoutCollection Layouts {
      get { return converter.Layouts; }
    }

    public int DefaultLayoutIndex {
      get {
        return converter.DefaultLayoutIndex;
      }
      set {
        converter.DefaultLayoutIndex = value;
      }
    }

    /// <summary>
    /// Stored as an ARGB integer in Painter.Settings and copied to every external reference image
    /// without a null check.
    /// </summary>
    public Color BackgroundColor {
      get {
        return Color.FromArgb(Painter.Settings.BackgroundColor);
      }
      set {
        Painter.Settings.BackgroundColor = value.ToArgb();
        for (int i = 0; i < Converter.XRefs.Count; i++)
          ((CADXRef)(Converter.XRefs[i])).CADImage.BackgroundColor = value;
      }
    }

    public Color DefaultColor {
      get {
        return Color.FromArgb(Painter.Settings.DefaultColor);
      }
      set {
        Painter.Settings.DefaultColor = value.ToArgb();
        for (int i = 0; i < Converter.XRefs.Count; i++)
          ((CADXRef)(Converter.XRefs[i])).CADImage.DefaultColor = value;
      }
    }

    public string GetLayoutName(int ind) {
      return converter.Layouts[ind].Name;
    }

    /// <summary>
    /// The buffer is cleared before the index is checked, so even an empty slot discards the cached
    /// picture.
    /// </summary>
    public void SetCurrentLayout(int ind) {
      ClearBuffer();
      if (converter.Layouts[ind] != null)
        CurrentLayout = converter.Layouts[ind];
    }

    public string GetLayerName(int ind) {
      return ((CADLayer)converter.Layers[ind]).Name;
    }

    public bool GetLayerVisible(int ind) {
      return ((CADLayer)converter.Layers[ind]).Visible;
    }

    public bool GetLayerFreeze(int ind) {
      return ((CADLayer)converter.Layers[ind]).Frozen;
    }

    /// <summary>
    /// Passing detInvalidate as false leaves the cached picture in place, so a batch of layer
    /// changes can finish with a single ClearBuffer call.
    /// </summary>
    public void SetLayerVisible(int ind, bool val, bool detInvalidate) {
      ((CADLayer)converter.Layers[ind]).Visible = val;
      if (detInvalidate)
        ClearBuffer();
    }

    public void SetLayerFreeze(int ind, bool val, bool detInvalidate) {
      ((CADLayer)converter.Layers[ind]).Frozen = val;
      if (detInvalidate)
        ClearBuffer();
    }

    public void SetLayerColor(int ind, Color val, bool detInvalidate) {
      ((CADLayer)converter.Layers[ind]).Color = val;
      if (detInvalidate)
        ClearBuffer();
    }

    private void OnBeforeReadEventHandler(object sender) {
      DoProgress(ProgressStage.Starting);
    }

    private void OnAfterReadEventHandler(object sender) {
      if (ProgressEvent == null)
        return;
      DoProgress(ProgressStage.Ending);
    }

    internal void OnRead(object sender) {
      DoProgress(ProgressStage.Running);
    }

    private void DoProgress(ProgressStage stage) {
    }

    private void OnCreateEventHandler(object sender) {
    }

    /// <summary>
    /// Uses the entity type's ordinal as an index into Painter.HandlerList. Only ordinals up to 41,
    /// other than -1, receive a draw handler; higher types are left without one.
    /// </summary>
    protected void BindEntityDraw(CADEntity ent) {
      int index = (int)ent.EntType;
      if (index != -1 && index <= 41)
        ent.DrawEvent += Painter.HandlerList[index];
    }

    /// <summary>
    /// Called once from the base constructor, before the event subscriptions. An override therefore
    /// runs before the subclass's own constructor body has executed.
    /// </summary>
    protected virtual CADConverter CreateConverter() {
      return new CADConverter();
    }

    public virtual void DrawACISEntity(object sender) {
    }

    /// <summary>
    /// Returns Point.Empty when there is no painter; otherwise the painter maps the drawing point
    /// to screen pixels.
    /// </summary>
    public virtual PointWin GetPoint(DPoint P) {
      if (Painter != null)
        return Painter.ToScreenPoint(P);
      return PointWin.Empty;
    }

    public void ClearBuffer() {
      if (painter != null)
        Painter.ClearBuffer();
    }

    internal DRect MaxSize {
      get {
        double ratio = AbsWidth / AbsHeight;
        DRect rect = CADConst.MaxImageRect;
        double rectRatio = rect.Width / rect.Height;
        if (rectRatio > ratio) {
          rect.Width = rect.Width * ratio;
        } else if (rectRatio < ratio) {
          rect.Height = rect.Width / ratio;
        }
        return rect;
      }
    }

    /// <summary>
    /// Grid snapping depends on this call. The grid of an active CADPictureBox is captured here
    /// along with its client rectangle, and any other control (or null) clears grid, which turns
    /// CorrectByGrid and SnapPointToGrid into no-ops.
    /// </summary>
    public void Draw(Graphics gr, RectangleF Rect, Control control) {
      if (Painter == null)
        return;
      CADPictureBox pictureBox = control as CADPictureBox;
      if (pictureBox != null && pictureBox.Grid.IsActive) {
        grid = pictureBox.Grid;
        grid.ClientRect = pictureBox.ClientRectangle;
      } else {
        grid = null;
      }
      Painter.Draw(gr, Rect);
    }

    /// <summary>
    /// Draws nothing unless the output mode is GDIPlus. It passes no control, so the grid is
    /// cleared.
    /// </summary>
    public void Draw(Graphics gr, RectangleF Rect) {
      if (GraphicsOutMode == DrawGraphicsMode.GDIPlus)
        Draw(gr, Rect, null);
    }

    /// <summary>
    /// The HDC must be released before the Graphics object is used again; GetHdc and ReleaseHdc
    /// bracket the two device queries.
    /// </summary>
    public void SetNewMMToPixel(Graphics val) {
      IntPtr hdc = val.GetHdc();
      // Millimetres divided by pixels. For example, a device reporting 210 mm and 2480 pixels
      // gives about 0.0847 mm per pixel.
      mmToPixelRatio = (float)GDIApi.GetDeviceCaps(hdc, HORZSIZE) / (float)GDIApi.GetDeviceCaps(hdc, HORZRES);
      val.ReleaseHdc(hdc);
    }

    /// <summary>
    /// These spans include border margins and padding, not just the drawn content; PureExtents
    /// holds the content box.
    /// </summary>
    public virtual double AbsHeight {
      get { return maxY - minY; }
    }

    public virtual double AbsWidth {
      get { return maxX - minX; }
    }

    public virtual double AbsDepth {
      get { return maxZ - minZ; }
    }

    /// <summary>
    /// Applies the converter's twist matrix first, then imageMatrix, which the constructor sets to
    /// identity.
    /// </summary>
    public virtual DPoint GetRealImagePoint(DPoint P) {
      return imageMatrix.PtXMat(converter.twistMatrix.PtXMat(P));
    }

    private void ExpandByPoint(ref DRect box, double x, double y, double z, CADMatrix mat) {
      box.Expand(mat.PtXMat(new DPoint(x, y, z)));
    }

    /// <summary>
    /// Recalculates the box by transforming its corners with the matrix
    /// </summary>
    internal void TransformBounds(ref DRect box, CADMatrix mat) {
      // Starts from BadRect so the first Expand takes the first corner. All eight corners are
      // transformed, so rotation yields the enclosing axis-aligned box: a 10 × 4 box at the origin
      // turned 90° about Z spans 4 in X and 10 in Y.
      DRect result = DRect.BadRect;
      ExpandByPoint(ref result, box.left, box.top, box.ZMin, mat);
      ExpandByPoint(ref result, box.left, box.top, box.ZMax, mat);
      ExpandByPoint(ref result, box.left, box.bottom, box.ZMin, mat);
      ExpandByPoint(ref result, box.left, box.bottom, box.ZMax, mat);
      ExpandByPoint(ref result, box.right, box.top, box.ZMin, mat);
      ExpandByPoint(ref result, box.right, box.top, box.ZMax, mat);
      ExpandByPoint(ref result, box.right, box.bottom, box.ZMin, mat);
      ExpandByPoint(ref result, box.right, box.bottom, box.ZMax, mat);
      box = result;
    }

    /// <summary>
    /// Always transforms, whatever the layout's space, and throws NullReferenceException when no
    /// layout is current.
    /// </summary>
    public void RefreshCurrentLayout() {
      ApplyExtents(CurrentLayout.Box, true);
    }

    /// <summary>
    /// Fallback for a bad rectangle: the unit rectangle from DRect, used with no margins or
    /// padding.
    /// </summary>
    private void SetUnitExtents() {
      pureExtents = DRect.UnitRect();
      maxX = pureExtents.right;
      maxY = pureExtents.top;
      maxZ = pureExtents.ZMax;
      minX = pureExtents.left;
      minY = pureExtents.bottom;
      minZ = pureExtents.ZMin;
    }

    /// <summary>
    /// Central recalculation behind CurrentLayout, IsWithoutBorder, IsWithoutMargins and
    /// RefreshCurrentLayout. It takes the layout box, optionally transforms it by GetLayoutMatrix,
    /// stores it as PureExtents, adds border margins and optional squaring padding into the min/max
    /// fields, and finishes with UpdateExtents.
    /// </summary>
    internal void ApplyExtents(DRect rect, bool transform) {
      if (DRect.IsBadRect(rect)) {
        SetUnitExtents();
        UpdateExtents();
        return;
      }
      // drawingCenter comes from the untransformed rectangle, while the margins below use the box
      // after GetLayoutMatrix, so a rotated layout gets margins based on its rotated width and
      // height.
      DRect box = rect;
      drawingCenter.X = 0.5 * (box.right + box.left);
      drawingCenter.Y = 0.5 * (box.top + box.bottom);
      drawingCenter.Z = 0.5 * (box.ZMin + box.ZMax);
      if (transform)
        TransformBounds(ref box, GetLayoutMatrix());
      double marginX = 0;
      double marginY = 0;
      pureExtents = box;
      // Ratio example: a box 0..100 by 0..50 with BorderSize 0.125 gives marginX 12.5 and marginY
      // 6.25, so X runs from -12.5 to 112.5 and Y from -6.25 to 56.25. Global uses |BorderSize| on
      // both axes, so -2 gives margins of 2.
      if (!IsWithoutMargins) {
        switch (BorderType) {
          case CADBorderType.Ratio:
            marginX = (box.right - box.left) * BorderSize;
            marginY = (box.top - box.bottom) * BorderSize;
            break;
          case CADBorderType.Global:
            marginX = Math.Abs(BorderSize);
            marginY = Math.Abs(BorderSize);
            break;
        }
        // A flat box, such as a horizontal line of height 0, gets a zero ratio margin on that
        // axis. The floor of 1 drawing unit keeps the extents from collapsing to a line.
        if (marginX <= 1e-7f)
          marginX = 1;
        if (marginY <= 1e-7f)
          marginY = 1;
      }
      // The transform can also produce a bad box; that case falls back to the unit extents without
      // margins.
      if (DRect.IsBadRect(box)) {
        SetUnitExtents();
      } else {
        maxX = box.right + marginX;
        maxY = box.top + marginY;
        maxZ = box.ZMax;
        minX = box.left - marginX;
        minY = box.bottom - marginY;
        minZ = box.ZMin;
      }
      // The pads are kept because RecalcLayoutBox1 needs them later to map screen fractions back
      // onto the content box.
      horizontalPad = 0;
      verticalPad = 0;
      if (resizeZeroDrawing) {
        double width = Math.Abs(maxX - minX);
        double height = Math.Abs(maxY - minY);
        // The first test parses as (width != 0 && height / width > 16) || width == 0. Example: a
        // vertical line at x = 5, 100 high, with Ratio 0.125 gets marginX floored to 1 and marginY
        // 12.5, giving width 2 and height 125. Since 62.5 > 16, horizontalPad is 61.5 and X spans
        // -57.5 to 67.5, also 125 wide.
        if (width != 0 && height / width > 16 || width == 0) {
          horizontalPad = (height - width) / 2;
          minX -= horizontalPad;
          maxX += horizontalPad;
        } else if (height != 0 && width / height > 16 || height == 0) {
          verticalPad = (width - height) / 2;
          maxY += verticalPad;
          minY -= verticalPad;
        }
      }
      UpdateExtents();
    }

    internal CADMatrix GetLayoutMatrix() {
      if (currentLayout.IsModel)
        return CADMatrix.MatXMat(converter.twistMatrix, currentLayout.transform);
      return currentLayout.transform;
    }

    /// <summary>
    /// Example: extents 125 × 62.5 with resolution 600. longSide is 125, shortSide 62.5, and the
    /// limit is 32767 / 125 ≈ 262.1, so scaleFactor = 600 / 62.5 = 9.6. A drawing whose long side
    /// is under 10 always gets 10.
    /// </summary>
    private void UpdateExtents() {
      extentsRect = new DRect(minX, maxY, minZ, maxX, minY, maxZ);
      double longSide = AbsWidth;
      double shortSide = AbsHeight;
      if (longSide < shortSide) {
        double tmp = longSide;
        longSide = shortSide;
        shortSide = tmp;
      }
      if (shortSide == 0)
        shortSide = 1e-20;
      if (longSide == 0)
        longSide = 1e-20;
      if (longSide < 10) {
        scaleFactor = 10;
      } else {
        // The limit keeps longSide × scaleFactor at or below 32767, the largest Int16 value.
        // Zero-length sides were replaced with 1e-20 above so the divisions stay finite.
        double limit = 32767 / longSide;
        scaleFactor = resolution / shortSide;
        if (scaleFactor < 1)
          scaleFactor = 1;
        if (scaleFactor > limit)
          scaleFactor = limit;
      }
      SetCenter();
    }

    private void DeleteLFile(FileInfo lfile) {
      if (lfile != null)
        lfile.Delete();
    }

    /// <summary>
    /// The provider calls GetSHXFontList each time, so it hands out whatever converter.SHXFonts
    /// holds at that moment.
    /// </summary>
    internal virtual void InitFontProvider(CADEntity ent) {
      fontProvider = new BSplines.ObjectProvider(GetSHXFontList);
    }
    private SHXFontList GetSHXFontList() {
      return converter.SHXFonts;
    }

    /// <CADImage>
    /// Load image, using <param name="path"></param>
    /// suitable for importing DWG, DXF etc. formats
    /// Note: if this object does not contain input data that can be imported it 
    /// will throw ArgumentException
    /// </CADImage>
    public virtual void LoadFromFile(string path) {
      // Exceptions are swallowed at every level, so a file that cannot be opened or parsed leaves
      // the image unloaded without any error reaching the caller. The temporary copy and the
      // reader are always cleaned up in the finally block.
      StreamReader sr = null;
      FileInfo lfile = null;
      bool blf = false;

      try {
        converter.Source = path;
        LastLoadedFilePath = Path.GetDirectoryName(path);

        // Inserts the file's folder, including the trailing backslash, at the front of the SHX
        // search path: "C:\plans\a.dxf" adds "C:\plans\". A path without a backslash inserts an
        // empty string.
        Converter.SHXFonts.SearchPath.Insert(0, path.Substring(0, path.LastIndexOf('\\') + 1));
        sourceFile = new FileInfo(path);
        try {
          sr = LoadCADStreamFromFile(sourceFile.FullName);
          blf = true;
        } catch (Exception e) {
          // Only an IOException, such as a file locked by another process, triggers a retry from a
          // copy in the temp folder. Other errors leave blf false, so nothing is loaded.
          if (e is IOException) {
            lfile = null;
            try {
              string tempPath = Path.GetTempPath();
              string fileNameTemp = tempPath + sourceFile.Name;
              lfile = sourceFile.CopyTo(fileNameTemp, true);
              sr = LoadCADStreamFromFile(lfile.FullName);
              blf = true;
            } catch (Exception) {
              if (lfile != null)
                DeleteLFile(lfile);
            }
          }
        }
        // The reader created by LoadCADStreamFromFile only supplies its BaseStream; LoadFromStream
        // wraps that stream in its own reader and encoding.
        try {
          if (blf)
            LoadFromStream(sr.BaseStream);
        } catch (Exception) {
        }
      } catch {
      }
      finally {
        // The temp copy is deleted here even when loading succeeded, because by now the data has
        // been read into the converter.
        if (sr != null)
          sr.Close();
        sr = null;
        if (lfile != null)
          DeleteLFile(lfile);
      }
    }

    /// <summary>
    /// Lays a grid of rotated text across the extents, starting one fifth in from the minimum
    /// corner on each axis. Example: width 500 and height 300 give steps of 100 and 60, a font
    /// height of about 7.14, and usually 4 × 4 = 16 labels at 45°.
    /// </summary>
    internal static void FillTrialWatermark(CADImage image) {
      double height = image.AbsHeight;
      double width = image.AbsWidth;
      // Draw Text For Mark 
      double stepX = width / 5.0;
      double stepY = height / 5.0;
      // The font height follows the width alone, so very tall, narrow drawings get small labels.
      double fontHeight = width / 70.0;
      double posy = image.minY + stepY;
      while (posy < image.maxY) {
        double posx = image.minX + stepX;
        while (posx < image.maxX) {
          DrawText(posx, posy, 0, fontHeight, 45,
            "TRIAL IMPORT", image);
          posx += stepX;
        }
        posy += stepY;
      }
    }

    /// <summary>
    /// The text is offset by -h on X and Y from the grid point. It is loaded only so that its glyph
    /// outlines can be read, then disposed; only the outlines survive, each as a light-blue
    /// polyline.
    /// </summary>
    static void DrawText(double x, double y, double z, double h, float rot, string str, CADImage image) {
      BSplines.TextEntity pcText = new BSplines.TextEntity();
      pcText.Color = Color.LightGray;
      pcText.Point = new DPoint(x - h, y - h , z);
      pcText.Height = h;
      pcText.Rotation = rot;
      pcText.Text = str;
      pcText.LineWeight = 0.1;
      image.Converter.Loads(pcText);
      CADCollection<CADCollection<DPoint>> great1 = new CADCollection<CADCollection<DPoint>>();
      GetTextContour(pcText, great1);
      pcText.Dispose();
      // A new Random seeded from the tick count is created for each label, so labels drawn within
      // the same tick get the same sequence.
      Random rand = new Random(Environment.TickCount);
      int count = image.CurrentLayout.Entities.Count;
      for (int i = 0; i < great1.Count; i++) {
        CADPolyLine plLine = new CADPolyLine();
        plLine.Color = Color.LightBlue;
        for (int j = 0; j < great1[i].Count; j++) {
          CADVertex v = new CADVertex();
          v.Point = great1[i][j];
          plLine.Entities.Add(v);
        }
        image.Converter.Loads(plLine);
        // Count is taken before any insertion, so each contour goes to a random index among the
        // entities that were already there.
        image.CurrentLayout.Entities.Insert(rand.Next(count), plLine);
        image.Converter.OnCreate(plLine);
        // While i is below the original entity count, the new polyline takes the handle of a
        // randomly picked entity and that entity is given a new one. Beyond that count, the
        // polyline gets a random handle of at least 8 and any entity already holding it is
        // reassigned.
        if (count > i) {
          ChangeHandle(plLine, image.CurrentLayout.Entities[rand.Next(count)], image);
        } else {
          plLine.Handle = (ulong)rand.Next(count - 8) + 8;
          RemoveHendler(plLine, image);
        }
      }
    }

    /// <summary>
    /// Looks up the entity that already owns the polyline's handle, clears its handle and lets the
    /// converter assign a fresh one, so the two no longer share a handle.
    /// </summary>
    static void RemoveHendler(CADEntity entFrom, CADImage image) {
      CADEntity entTo = image.CurrentLayout.Entities[entFrom.Handle];
      if (entTo != null) {
        entTo.Handle = 0;
        image.Converter.SetHandle(entTo);
      }
    }

    /// <summary>
    /// The handle moves from entTo to entFrom. entTo is cleared and given a new handle by the
    /// converter.
    /// </summary>
    static void ChangeHandle(CADEntity entFrom, CADEntity entTo, CADImage image) {
      entFrom.Handle = entTo.Handle;
      entTo.Handle = 0; //clear 
      image.Converter.SetHandle(entTo);
    }

    /// <summary>
    /// Outlines come from the shared glyph cache keyed by font name and style, using the text's SHX
    /// matrix. If the font is not in the cache, no contours are added.
    /// </summary>
    static void GetTextContour(CADText pcText, CADCollection<CADCollection<DPoint>> allLines) {
      GlyphRendering.TextGlyph fntColl = GlyphRendering.TextDefaults.SharedCache[pcText.FontName, pcText.TextStyle];
      CADMatrix mat = pcText.SHXMatrix;
      if (fntColl != null)
        fntColl.GetTextContour(pcText.UnicodeText, mat, allLines);
    }

    /// <summary>
    /// Stores the reader on the converter as well as returning it, so LoadFromFile can close it
    /// afterwards.
    /// </summary>
    private StreamReader LoadCADStreamFromFile(string fileName) {
      Encoding enc;
      if (CADConverter.currentCodePage == 0) {
        enc = Encoding.Default;
      } else
        enc = Encoding.GetEncoding(CADConverter.currentCodePage);
      converter.reader = new StreamReader(fileName, enc);
      return converter.reader;
    }

    /// <summary>
    /// Text DXF is read in two passes over the same stream: the first pass fills
    /// converter.HeadStruct, which then selects the encoding for the second, real read. Binary DXF
    /// is read once with the binary reader. Exceptions after the reader is built are swallowed, and
    /// the licence notice is shown in the finally block.
    /// </summary>
    public virtual void LoadFromStream(Stream str) {
      if (IsEnterpriseLicense()) {
        isEnterpriseRequired = true;
      }
      Encoding enc;
      try {
        if (CADConverter.currentCodePage == 0) {
          enc = Encoding.Default;
        } else
          enc = Encoding.GetEncoding(CADConverter.currentCodePage);
        // A 128 KiB buffer (131072 bytes) sits between the reader and the caller's stream.
        converter.reader = new StreamReader(new BufferedStream(str, 131072), enc);
      } catch {
        return;
      } finally {
        enc = null;
      }
      try {
        int dxfBinary = 0;
        App.Dxf.DxfReader handleLink = null;
        bool resHeader1 = DetectBinaryDxf(converter.reader, ref dxfBinary);
        // Recorded right after detection. For a binary file this is just past the 22-byte header,
        // and it is restored before the binary reader starts.
        long tempPos = converter.reader.BaseStream.Position;
        if (resHeader1) {
          handleLink = new App.Dxf.BinaryDxfReader(converter, dxfBinary);
        } else {
          handleLink = new App.Dxf.DxfReader(converter, converter.reader);
        }
        try {
          if (resHeader1) {
            converter.reader.BaseStream.Position = tempPos;
          } else {
            // First pass with the initial encoding; Reinitialize resets the converter before the
            // second reader reads everything again.
            handleLink.Load();
            converter.Reinitialize();
            CADConst.DisposeObject(handleLink);
            handleLink = null;
            // Header version 8 or higher is read as UTF-8. Older files use the header's code page,
            // and ASCII when that code page is unknown to Encoding.GetEncoding.
            if (converter.HeadStruct.Version >= 8) {
              converter.reader = new StreamReader(str, Encoding.UTF8);
            } else
            try {
              converter.reader = new StreamReader(str, Encoding.GetEncoding(converter.HeadStruct.CodePage));
            } catch (Exception) {
              converter.reader = new StreamReader(str, Encoding.ASCII);
            }
            handleLink = new App.Dxf.DxfReader(converter, converter.reader);
            // Rewinds the caller's stream itself, which the new reader wraps directly. A
            // non-seekable stream throws NotSupportedException here, and the catch below silently
            // ends the load.
            converter.reader.BaseStream.Position = 0;
          }
          // Both paths finish the same way: the reader's OnRead pass, then the viewport position
          // and angle from the converter, then GetExtents to pick a layout and compute bounds.
          handleLink.OnRead();
          LoadViewPort(converter);
          GetExtents();
        } catch (Exception) {
        }
        finally {
          CADConst.DisposeObject(handleLink);
          handleLink = null;
          // Runs even when reading failed, so the notice can appear after an unsuccessful load.
          ShowLicenseNotice();
        }
      } catch (Exception) {
      }
    }

    /// <summary>
    /// With no current layout the first layout is taken. Otherwise the same layout is reassigned so
    /// its bounds are recalculated after converter.DoExtents.
    /// </summary>
    public void GetExtents() {
      converter.DoExtents();
      if (currentLayout == null)
        CurrentLayout = converter.Layouts[0];
      else
        CurrentLayout = currentLayout;
    }

    /// <summary>
    /// Builds a matrix that takes drawing coordinates into a client area of the given pixel height,
    /// then returns the current layout's extentRect mapped through it. It works on a clone of
    /// twistMatrix so the offset applied next does not change the converter's own matrix.
    /// </summary>
    public DRect GetVPortExtents(double clientHeight) {
      CADVPort currVPort = Converter.ActiveVPort;
      CADMatrix newMat = (CADMatrix) ((ICloneable)Converter.twistMatrix).Clone();
      CADMatrix.MatOffset(newMat, currVPort.ViewCenterPoint.Reverse());
      DPoint vector;
      vector = new DPoint();
      // One uniform scale for all axes: clientHeight 600 with ViewHeight 300 gives 2. Y is negated
      // when the converter reports a crossover matrix.
      vector.X = clientHeight / currVPort.ViewHeight;
      vector.Y = vector.X;
      vector.Z = vector.X;
      if (Converter.IsCrossoverMatrix) {
        vector.Y = -vector.Y;
      }
      newMat = newMat.Scale(vector);
      // The translation adds half the client size (ViewAspectRatio × clientHeight / 2 across,
      // clientHeight / 2 up) to the transformed difference of the view direction and target.
      DPoint v2 = DPoint.XMat(currVPort.ViewDirection, newMat) -
       DPoint.XMat(currVPort.ViewTarget, newMat);
      v2 += new DPoint(currVPort.ViewAspectRatio * clientHeight / 2,
        clientHeight / 2, 0);
      newMat = newMat.Translate(v2);
      DRect newBox = currentLayout.extentRect;

      TransformBounds(ref newBox, newMat);
      return newBox;
    }

    /// <summary>
    /// Center comes from the current layout's Box, not from drawingCenter. GetTranslates1 uses it
    /// as the reference point for mapping screen fractions back to drawing coordinates.
    /// </summary>
    public void SetCenter() {
      Center = GetCenter();
    }

    public DPoint GetCenter() {
      if (currentLayout != null)
        return currentLayout.Box.Center;
      return DPoint.Empty;
    }

    internal virtual void OnLoadCompleted() {

    }

    /// <IsPlanRotated>
    /// Determining whether there is a rotation drawing
    /// </IsPlanRotated>
    bool IsPlanRotated() {
      if (CADConst.EqualDoubles(currentLayout.transform) ||
          CADConst.EqualDoubles(converter.twistMatrix)) {
        return true;
      }
      return false;
    }

    /// <GetVisibleEnd>
    /// Calculates the visible edge
    /// </GetVisibleEnd>
    public DRect ActiveVPort() {
      // Returns a rectangle of height ViewHeight and width ViewHeight × ViewAspectRatio, centred
      // on ViewCenterPoint + ViewTarget. Example: height 100, aspect 1.5 and centre (50, 50) give
      // left -25, right 125, top 100, bottom 0.
      CADVPort currVPort = Converter.ActiveVPort;
      double l = 0.5 * currVPort.ViewHeight * currVPort.ViewAspectRatio;

      DPoint center = currVPort.ViewCenterPoint + currVPort.ViewTarget;
      return new DRect(center.X - l, center.Y + 0.5 * currVPort.ViewHeight, 0,
        center.X + l, center.Y - 0.5 * currVPort.ViewHeight, 0);
    }

    /// <summary>
    /// Copies the converter's viewport position and angle; aIOat and aIOar expose them to the
    /// painters.
    /// </summary>
    internal void LoadViewPort(CADConverter conv) {
      viewPortPosition = conv.VPort;
      viewAngle = conv.Angle;
    }

    public virtual void Rotate(Axes Axis, float Angle) {
      if (Painter != null)
        Painter.Rotate(Axis, Angle);
    }

    public void RotDefault()
    {
      if (Painter != null)
        Painter.RotDefault();
    }

    public virtual void RotToView(CADViewDirection A3DView) {
      if (Painter != null)
        Painter.RotToView(A3DView);
    }

    #region SaveToFile, SaveToStream, SaveImageToClipboard
    /// <summary>
    /// Every save and clipboard overload in this region hands straight to the painter and does
    /// nothing when there is none.
    /// </summary>
    public virtual void SaveToFile(string FileName, ImageFormat ImgFormat, DRect aCurRect, Rectangle clipRect)
    {
      if (Painter != null)
        Painter.SaveToFile(FileName, ImgFormat, aCurRect, clipRect);
    }

    public virtual void SaveToFile(string FileName, ImageFormat ImgFormat, DRect aCurRect, Rectangle clipRect, PixelFormat pixelFormat)
    {
      if (Painter != null)
        Painter.SaveToFile(FileName, ImgFormat, aCurRect, clipRect, pixelFormat);
    }

    public virtual void SaveToFile(string FileName, ImageFormat ImgFormat, DRect curRect) {
      if (Painter != null)
        Painter.SaveToFile(FileName, ImgFormat, curRect, new RectangleF(), (Graphics)null);
    }

    public virtual void SaveToFile(string FileName, ImageFormat ImgFormat, DRect curRect, PixelFormat pixelFormat)
    {
      if (Painter != null)
        Painter.SaveToFile(FileName, ImgFormat, curRect, pixelFormat, new System.Drawing.RectangleF(), (Graphics)null);
    }

    public virtual void SaveToStream(Stream aSt, ImageFormat ImgFormat, DRect curRect)
    {
      if (Painter != null)
        Painter.SaveToStream(aSt, ImgFormat, curRect);
    }

    public virtual void SaveToStream(Stream str, ImageFormat ImgFormat, DRect aCurRect, Rectangle clipRect)
    {
      if (Painter != null)
        Painter.SaveToStream(str, ImgFormat, aCurRect, clipRect);
    }

    public virtual void SaveToStream(Stream str, ImageFormat ImgFormat, DRect aCurRect, Rectangle clipRect, PixelFormat pixelFormat)
    {
      if (Painter != null)
        Painter.SaveToStream(str, ImgFormat, aCurRect, clipRect, pixelFormat);
    }

    public virtual void SaveToStream(Stream aSt, ImageFormat ImgFormat, DRect curRect, PixelFormat pixelFormat)
    {
      if (Painter != null)
        Painter.SaveToStream(aSt, ImgFormat, curRect, pixelFormat);
    }

    public virtual void SaveImageToClipboard(DRect curRect)
    {
      if (Painter != null)
        Painter.SaveImageToClipboard(curRect);
    }

    public virtual void SaveImageToClipboard(DRect curRect, PixelFormat pixelFormat)
    {
      if (Painter != null)
        Painter.SaveImageToClipboard(curRect, pixelFormat);
    }

    public virtual void SaveImageToClipboard(DRect curRect, Rectangle clipRect)
    {
      if (Painter != null)
        Painter.SaveImageToClipboard(curRect, clipRect);
    }

    public virtual void SaveImageToClipboard(DRect curRect, Rectangle clipRect, PixelFormat pixelFormat)
    {
      if (Painter != null)
        Painter.SaveImageToClipboard(curRect, clipRect, pixelFormat);
    }
    #endregion
    /// <summary>
    /// Renders the drawing into an EMF+ dual metafile sized to a power-of-ten scale of the extents,
    /// then converts that metafile to DXF with the scale and origin offsets. Any failure is
    /// reported only through a message box.
    /// </summary>
    public void SaveAsDXF(string fName, IntPtr handle, Form aForm) {
      int h1 = 32765;
      int w1 = 640000;
      int max = 0;
      double l;
      // The pixel limit for the long side is 640000 on NT platforms and 32765 elsewhere.
      PlatformID os = Environment.OSVersion.Platform;
      if (os == PlatformID.Win32NT) {
        max = w1;
      } else {
        max = h1;
      }
      double ratioXY = AbsWidth / AbsHeight;
      if (ratioXY <= 1)
        l = AbsHeight;
      else
        l = AbsWidth;
      // The string loop rounds l up to a power of ten: it copies leading zeros and the decimal
      // separator, replaces the first nonzero digit with 1 and stops. Example with a '.' separator
      // on NT: extents 1280 × 800 give l = 1280 / 640000 = 0.002 → "0.001" → l = 0.01, kf = 100,
      // so the metafile is 128000 × 80000 units. A value of 3.125 becomes "1", then 10.
      l = l / max;
      string str = l.ToString("N20", CADConst.numFormInfo);
      string str1 = "";
      int i = 0;
      while (i < str.Length) {
        if (str[i].ToString() != CADConst.numFormInfo.CurrencyDecimalSeparator) {
          if (str[i] != '0') {
            str1 += '1';
            break;
          }
        }
        str1 += str[i];
        i++;
      }
      l = (Convert.ToDouble(str1, CADConst.numFormInfo)) * 10;
      double kf = (1.0 / l);
      double h;
      double w;
      if (ratioXY <= 1) {
        h = kf * AbsHeight;
        w = h * ratioXY;
      } else {
        w = kf * AbsWidth;
        h = w / ratioXY;
      }
      DRect rect = PureExtents;
      int ch = (int)(h);
      int cw = (int)(w);
      // The left and top of the pure extents, scaled by kf and rounded, become the DXF export
      // offsets so the output lines up with the drawing's own origin.
      float cx = (float)(Math.Round(kf * rect.left));
      float cy = (float)(Math.Round(kf * rect.top));
      Rectangle rc1 = new Rectangle(0, 0, cw, ch);
      MetaForm mf;
      try {
        // The drawing is drawn into the metafile's Graphics with no control, so the grid is
        // cleared first. That Graphics is disposed before the conversion reads the metafile.
        mf = new MetaForm(EmfType.EmfPlusDual);
        this.Draw(mf.Graphics, rc1, null);


        mf.Graphics.Dispose();
        DXFExport.offsetX = cx;
        DXFExport.offsetY = cy;
        mf.ConvertToDXF(fName, (float)l);
        mf.Free();
      } catch {
        MessageBox.Show("Error export to dxf");
      }
    }

    /// <summary>
    /// Only the 1, 4 and 8 bits-per-pixel indexed formats are converted; any other format returns
    /// the same bitmap object.
    /// </summary>
    internal static Bitmap ConvertBitmapPixelFormat(Bitmap bmp, PixelFormat PixelFmt) {
      switch (PixelFmt) {
        case PixelFormat.Format1bppIndexed:
        case PixelFormat.Format4bppIndexed:
        case PixelFormat.Format8bppIndexed:
          return BitmapConversion.BitmapConverter.Convert(bmp, PixelFmt);
        default:
          return bmp;
      }
    }

    double Dot(DPoint v1, DPoint v2) {
      return (v1.X * v2.X + v1.Y * v2.Y + v1.Z * v2.Z);
    }

    private void TransposeMat(CADMatrix mat) {
      mat.Transpose();
    }
    /// <RecalcLayoutBox1>
    /// Recalculates the extents for the new layer
    /// </RecalcLayoutBox1>
    bool RecalcLayoutBox1(ref double x, ref double y) {
      // Converts a fraction across the margin-inclusive extents into a fraction across the pure
      // content box: x' = x(1 + 2k) − k. With Ratio and BorderSize 0.125, x = 0 gives -0.125, x =
      // 1 gives 1.125, and 0.5 stays 0.5. A squaring pad raises k by pad divided by the pure
      // width. Returns false for border types other than Ratio and Global.
      double dscrMultX, dscrMultY, k1;
      bool res = true;
      if (!IsWithoutMargins) {
        if (BorderType == CADBorderType.Ratio) {
          k1 = BorderSize + (horizontalPad != 0 ? horizontalPad / (pureExtents.right - pureExtents.left) : 0);
          x = x * (1 + 2 * k1) - k1;  /* compressing */
          k1 = BorderSize + (verticalPad != 0 ? verticalPad / (pureExtents.top - pureExtents.bottom) : 0);
          y = y * (1 + 2 * k1) - k1;  /* at bottom    */
        } else if (BorderType == CADBorderType.Global) {
          // For Global, k is BorderSize divided by the content width. For example, extents 104
          // wide with BorderSize 2 give 2 / 100 = 0.02. A zero content width returns false, so
          // GetCADCoords falls back to the origin.
          dscrMultX = this.extentsRect.right - this.extentsRect.left - 2 * BorderSize;
          if (dscrMultX != 0)
            dscrMultX = BorderSize / dscrMultX;
          else return false;
          k1 = horizontalPad != 0 ? (BorderSize + horizontalPad) / (pureExtents.right - pureExtents.left) : dscrMultX;
          x = x * (1 + 2 * k1) - k1;  /* compressing */

          dscrMultY = this.extentsRect.top - this.extentsRect.bottom - 2 * BorderSize;
          if (dscrMultY != 0)
            dscrMultY = BorderSize / dscrMultY;
          else return false;

          k1 = verticalPad != 0 ? (BorderSize + verticalPad) / (pureExtents.top - pureExtents.bottom) : dscrMultY;
          y = y * (1 + 2 * k1) - k1;  /* at bottom    */

        } else {
          return false;
        }
      }
      return res;
    }
    /// <summary>
    /// Case 1 swaps the layout box's X and Z ranges, and case 2 swaps its Y and Z ranges, so the
    /// plane being projected becomes the box's X/Y pair.
    /// </summary>
    void CalcRotate1(int nullCoord, ref DRect box) {
      switch (nullCoord) {
        case 1:
          box.left = currentLayout.Box.ZMin;
          box.right = currentLayout.Box.ZMax;
          box.bottom = currentLayout.Box.bottom;
          box.top = currentLayout.Box.top;
          box.ZMin = currentLayout.Box.left;
          box.ZMax = currentLayout.Box.right;
          break;

        case 2:
          box.left = currentLayout.Box.left;
          box.right = currentLayout.Box.right;
          box.bottom = currentLayout.Box.ZMin;
          box.top = currentLayout.Box.ZMax;
          box.ZMin = currentLayout.Box.bottom;
          box.ZMax = currentLayout.Box.top;
          break;

        default:
          box.left = currentLayout.Box.left;
          box.right = currentLayout.Box.right;
          box.bottom = currentLayout.Box.bottom;
          box.top = currentLayout.Box.top;
          box.ZMin = currentLayout.Box.ZMin;
          box.ZMax = currentLayout.Box.ZMax;
          break;
      }
    }

    /// <summary>
    /// Case 0 uses the layout matrix as it is. Cases 1 and 2 build a 2D projection from selected
    /// elements of it. The returned size is the on-screen footprint: width = |dx·m00| + |dy·m10|
    /// and height = |dy·m11| + |dx·m01|.
    /// </summary>
    SizeF CalcRot1(ref CADCalcCoordsStruct cStr, int nullCoord, ref CADMatrix rt1, ref DRect box) {
      cStr.nullCoord = nullCoord;
      CADMatrix planMat = GetLayoutMatrix();
      CalcRotate1(nullCoord, ref box);
      switch (nullCoord) {
        case 1:
          rt1[0, 0] = planMat[2, 0];
          rt1[1, 1] = planMat[1, 1];
          rt1[2, 2] = 0;
          rt1[0, 1] = planMat[2, 1];
          // coupling
          rt1[0, 2] = 0;
          rt1[1, 0] = planMat[1, 0];
          rt1[1, 2] = 0;
          rt1[2, 0] = 0;
          rt1[2, 1] = 0;
          break;

        case 2:
          rt1[0, 0] = planMat[0, 0];
          rt1[1, 1] = planMat[2, 1];
          rt1[2, 2] = 0;
          rt1[0, 1] = planMat[0, 1];
          // coupling
          rt1[0, 2] = 0;
          rt1[1, 0] = planMat[2, 0];
          rt1[1, 2] = 0;
          rt1[2, 0] = 0;
          rt1[2, 1] = 0;
          break;

        default:
          rt1 = planMat;
          break;
      }
      // Example: a 100 × 50 box under the identity matrix gives 100 × 50; turned 90° about Z (m00
      // = m11 = 0, |m10| = |m01| = 1), it gives 50 × 100.
      return new SizeF() {
        Width = (float)(Math.Abs((box.right - box.left) * rt1[0, 0]) +
          Math.Abs((box.top - box.bottom) * rt1[1, 0])),
        Height = (float)(Math.Abs((box.top - box.bottom) * rt1[1, 1]) +
          Math.Abs((box.right - box.left) * rt1[0, 1]))
      };
    }

    /// <summary>
    /// Turns the fractional screen position in cStr into an offset from Center in the projected
    /// plane, and stores it in cStr with the rotation used. Returns false when there is no usable
    /// layout box, the border mapping fails, or the projected footprint has zero width or height.
    /// </summary>
    bool GetTranslates1(ref CADCalcCoordsStruct cStr) {
      if (currentLayout == null)
        return false;
      if (DRect.IsBadRect(currentLayout.Box)) {
        return false;
      }
      bool res = true;

      double xScaled = cStr.xScaled;
      double yScaled = cStr.yScaled;
      if (!RecalcLayoutBox1(ref xScaled, ref yScaled))
        return false;

      CADMatrix rt1 = new CADMatrix();
      DRect box;
      box = new DRect();
      SizeF total = CalcRot1(ref cStr, 0, ref rt1, ref box); 
      // If the layout matrix maps an axis almost exactly onto Z (element 1,2 or 0,2 within 1e-6 of
      // ±1), the plan is viewed edge-on. The projection is then redone on the X/Z pair (case 2) or
      // the Z/Y pair (case 1).
      if (Math.Abs((Math.Abs(rt1[1, 2]) - 1)) < 1e-06) {
        total = CalcRot1(ref cStr, 2, ref rt1, ref box);
      } else if (Math.Abs((Math.Abs(rt1[0, 2]) - 1)) < 1e-06) {
        total = CalcRot1(ref cStr, 1, ref rt1, ref box);
      }
      if (total.Width == 0 || total.Height == 0) {
        return false;
      }

      // dz and dh are how far the box's depth spreads on screen in X and Y; a and b shift the
      // result by the box's lowest Z.
      double dz = Math.Abs(((box.ZMax - box.ZMin) * rt1[2, 0]));
      double dh = Math.Abs(((box.ZMax - box.ZMin) * rt1[2, 1]));
      double a = (box.ZMin * rt1[2, 0]) / (dz + total.Width);
      double b = (box.ZMin * rt1[2, 1]) / (dh + total.Height);

      double x, y;
      cStr.realLayoutCenter = Center;
      // With no depth contribution (dz = 0, ZMin = 0), both branches reduce to x = Width ×
      // (xScaled − 0.5). A 100-wide box at xScaled 0.75 therefore gives 25 to the right of the
      // centre.
      if (rt1[2, 0] > 0) {
        x = total.Width * (((xScaled + a) * (dz + total.Width) / total.Width) - 0.5);
      } else {
        x = total.Width * (((xScaled - dz / (dz + total.Width) + a) *
          (dz + total.Width) / total.Width) - 0.5);
      }

      if (rt1[2, 1] > 0) {
        y = total.Height * (((yScaled + b) * (dh + total.Height) / total.Height) - 0.5);
      } else {
        y = total.Height * (((yScaled - dh / (dh + total.Height) + b) *
          (dh + total.Height) / total.Height) - 0.5);
      }

      cStr.x = x;
      cStr.y = y;
      cStr.rot = rt1;

      return res;
    }

    /// <GetCoords>
    /// Gets the real coordinates of the relative scroll (x, y) Scaled coordinate
    /// </GetCoords>
    public virtual DPoint GetCADCoords(float xScaled, float yScaled) {
      // Example: a flat plan with identity rotation, pure box 0..100 by 0..50, Ratio margins 0.125
      // and Center (50, 25). Screen fraction x = 0 maps to -0.125 in the content box, then to
      // -62.5 from the centre, so the result X is -12.5, exactly minX. Any failure in
      // GetTranslates1 returns the origin.
      CADCalcCoordsStruct cStr;
      cStr = new CADCalcCoordsStruct();
      cStr.xScaled = xScaled;
      cStr.yScaled = yScaled;
      DPoint betPoint = new DPoint(0, 0, 0);
      if (!GetTranslates1(ref cStr)) return betPoint;
      DPoint vec, vec1;
      // Intersects the view ray through (x, y, 0) along -Z with the plane through the origin whose
      // normal is the rotated Z axis. With identity rotation, si2 is 0 and the hit point is (x, y,
      // 0) itself. When the ray runs parallel to the plane, fac is forced to 0.
      vec = new DPoint(0, 0, -1);
      vec1 = cStr.rot.PtXMat(new DPoint(0, 0, 1));
      DPoint p0, p1, w, ip;
      p0 = new DPoint(cStr.x, cStr.y, 0);
      p1 = new DPoint(0, 0, 0);
      w = new DPoint(p1.X - p0.X, p1.Y - p0.Y, p1.Z - p0.Z);
      double si1, si2, fac;
      si1 = Dot(vec1, vec);
      if (si1 != 0)
        si2 = Dot(vec1, w);
      else
        si2 = 0;
      if (si1 != 0)
        fac = (si2 / si1);
      else
        fac = 0;
      ip = new DPoint(p0.X + vec.X * fac, p0.Y + vec.Y * fac, p0.Z + vec.Z * fac);
      // The rotation is transposed in place and then used to carry the hit point from screen axes
      // back into drawing axes.
      TransposeMat(cStr.rot);
      DPoint newBetPoint = cStr.rot.PtXMat(ip);
      // The dropped axis of an edge-on projection is set to 0 in the result, and the two projected
      // values are placed back on the drawing axes they came from.
      switch (cStr.nullCoord) {
        case 1:
          betPoint.X = 0;
          betPoint.Y = newBetPoint.Y + cStr.realLayoutCenter.Y;
          betPoint.Z = newBetPoint.X + cStr.realLayoutCenter.X;
          break;

        case 2:
          betPoint.X = newBetPoint.X + cStr.realLayoutCenter.X;
          betPoint.Y = 0;
          betPoint.Z = newBetPoint.Y + cStr.realLayoutCenter.Y;
          break;

        default:
          betPoint.X = newBetPoint.X + cStr.realLayoutCenter.X;
          betPoint.Y = newBetPoint.Y + cStr.realLayoutCenter.Y;
          betPoint.Z = 0;
          break;
      }

      return betPoint;
    }
    /// <summary>
    /// Gets real point for grid
    /// Convert screen coordinates to realPoint
    /// </summary>
    internal DPoint GetGridPoint(int a, int b) {
      // Convert.ToInt32 rounds to the nearest integer, with halves going to the even neighbour.
      // With StepX 10: X 23 → 20, X 25 → 20, X 35 → 40. A zero step produces NaN or infinity, and
      // Convert.ToInt32 then throws OverflowException.
      DPoint res = CADConst.GetRealPoint(a, b, this,
          (RectangleF)painter.ExtentBox);
      res.X = grid.StepX * Convert.ToInt32(res.X / grid.StepX); 
      res.Y = grid.StepY * Convert.ToInt32(res.Y / grid.StepY);
      return res;
    }
    /// <CorrectByGrid>
    /// Set center aligned grid by given coordinates
    /// </CorrectByGrid>
    public void CorrectByGrid(ref int x, ref int y) {
      // Round-trips a screen point through drawing coordinates: screen to drawing, snap to grid,
      // back to screen pixels.
      if (grid == null)
        return;
      DPoint real = GetGridPoint(x, y);
      PointWin res = GetPoint(real);
      x = res.X;
      y = res.Y;
    }
    /// <summary>
    /// Correct by grid <param name="p"></param> Point
    /// </summary>
    /// <param name="p"></param>
    internal void SnapPointToGrid(ref PointWin p) {
      if (grid == null)
        return;
      DPoint real = GetGridPoint(p.X, p.Y);
      p = GetPoint(real);
    }
    /// <summary>
    /// Correct by grid DPoint <param name="realPt"></param>
    /// </summary>
    /// <param name="realPt"></param>
    public void CorrectByGrid(ref DPoint realPt) {
      if (grid == null)
        return;
      // Snaps an absolute drawing point and also snaps the displacements passed to
      // ChangePositionSelectedEntity, where it makes each offset a whole number of grid steps.
      realPt.X = grid.StepX * Convert.ToInt32(realPt.X / grid.StepX); 
      realPt.Y = grid.StepY * Convert.ToInt32(realPt.Y / grid.StepY);
    }

    /// <summary>
    /// While a marker is active and ortho is off, the new point simply snaps to the absolute grid.
    /// Otherwise the move is snapped relative to the old point, and ortho then keeps only one axis
    /// of the move.
    /// </summary>
    public void CorrectByGridAndOrtho(ref PointWin newPt, int oldX, int oldY, bool orthoActive) {

      if (CurrentMarker != null && !orthoActive) {
        SnapPointToGrid(ref newPt);
        return;
      }

      if (grid != null) {
        DPoint rOldPt = CADConst.GetRealPoint(oldX, oldY, this, (RectangleF)painter.ExtentBox);
        DPoint rNewPt = CADConst.GetRealPoint(newPt.X, newPt.Y, this, (RectangleF)painter.ExtentBox);
        // Steps are counted from the old point, not the grid origin: old X 12, new X 29 and step
        // 10 give a difference of 17 → 2 steps → 32.
        rNewPt.X = rOldPt.X + grid.StepX * Convert.ToInt32((rNewPt.X - rOldPt.X) / grid.StepX); 
        rNewPt.Y = rOldPt.Y + grid.StepY * Convert.ToInt32((rNewPt.Y - rOldPt.Y) / grid.StepY);
        newPt = GetPoint(rNewPt);
      }
      if (!orthoActive) return;
      // Under ortho, a mostly vertical move locks X to the old point. Any other move locks Y.
      if (CADConst.EqualDoubles(newPt.X - oldX, newPt.Y - oldY)) {
        newPt.X = oldX;
      } else {
        newPt.Y = oldY;
      }
    }

    /// <summary>
    /// Turns a screen point into fractions of the scaled picture, with Y flipped so that 1 is the
    /// top. Example: an 800 × 600 rectangle at scale 1 with pos (0, 0) maps (400, 150) to (0.5,
    /// 0.75); with scale 2 and pos (-100, 0), X becomes 500 / 1600 = 0.3125.
    /// </summary>
    public DPoint GetAbsPoint(float x, float y, RectangleF curRect, float scale, PointF pos) {
      float xScaled = (-pos.X + x) / (curRect.Width * scale);
      float yScaled = (1 - (-pos.Y + y) / (curRect.Height * scale));
      return GetCADCoords(xScaled, yScaled);
    }

    /// <summary>
    /// Non-numeric text returns the by-layer color. A null string converts to 0, because
    /// Convert.ToInt32 returns 0 for null, and so goes through IntToColor(0).
    /// </summary>
    internal Color ParseColor(string s) {
      int colRGB;

      try {
        colRGB = (Convert.ToInt32(s));
      } catch {
        return CADConst.clByLayer;
      }
      return CADConverter.IntToColor(colRGB);
    }

    internal virtual double GetDefaultScale() {
      return 1;
    }

    // The drawing scale the painter applies to line weights (DrawScale in the 001 painter); HPGL
    // overrides it.
    internal virtual double GetDrawScale() {
      return GetDefaultScale();
    }
    internal double DrawScale() { return GetDrawScale(); }

    /// <summary>
    /// Copies this image's text and dimension visibility onto the image about to be attached, so
    /// the new reference matches its host.
    /// </summary>
    private void SaveParams(object sender) {
      if (sender is CADImage) {
        ((CADImage)sender).TextVisible = TextVisible;
        ((CADImage)sender).DimensionsVisible = DimensionsVisible;
      }
    }

    /// <summary>
    /// Extents are recomputed after attaching, so the new reference's size is included in the
    /// bounds.
    /// </summary>
    public void AddScaledDXF(CADImage ACADFile, string AName, DPoint APos, DPoint AScale, float Rotation) {
      SaveParams(ACADFile);
      converter.AddXRef(ACADFile, AName, APos, AScale, Rotation);
      GetExtents();
    }

    /// <summary>
    /// Unlike AddScaledDXF, this version places the reference into CurrentLayout and returns the
    /// insert it created.
    /// </summary>
    public CADInsert AddScaledDXFEx(CADImage ACADFile, string AName, DPoint APos, DPoint AScale, float Rotation) {
      SaveParams(ACADFile);
      CADInsert insert = converter.AddXRefEx(ACADFile, AName, APos, AScale, Rotation, CurrentLayout);
      GetExtents();
      return insert;
    }

    public virtual void ExportToMetafile(string aName, DRect aCurRect) {
      GDIPainter.ExportToMetafile(aName, aCurRect);
    }

    public virtual void ExportToMetafile(string aName, DRect aCurRect, Rectangle clipRect, bool callGetExtents) {
      GDIPainter.ExportToMetafile(aName, aCurRect, clipRect, callGetExtents);
    }

    public virtual void ExportToMetafile(string aName, DRect aCurRect, Rectangle clipRect) {
      ExportToMetafile(aName, aCurRect, clipRect, true);
    }

    #region Print

    /// <summary>
    /// Uses landscape when the drawing is wider than tall and routes each page to pd_PrintPage.
    /// With the dialog, printing happens only on OK and when printing is true. Without it, a blank
    /// printer name picks the first installed printer. Any exception, including having no printer
    /// installed, returns null.
    /// </summary>
    public virtual PrintDocument Print(bool showDialog, bool printing, string printerName) {

      PrintDocument pd = new PrintDocument();
      try {
        if (AbsWidth > AbsHeight)
          pd.DefaultPageSettings.Landscape = true;
        pd.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.pd_PrintPage);

        PrintDialog.Document = pd;
        PrintDialog.UseEXDialog = true;
        if (showDialog) {
          if (PrintDialog.ShowDialog() == DialogResult.OK)
            if (printing)
              PrintDialog.Document.Print();
        } else {
          if (printing) {
            if (printerName != null && printerName.Trim() != string.Empty) {
              pd.DefaultPageSettings.PrinterSettings.PrinterName = printerName;
            } else {
              // PrinterSettings.InstalledPrinters is indexed directly, so with no printer
              // installed this throws, and the catch below returns null.
              pd.DefaultPageSettings.PrinterSettings.PrinterName = PrinterSettings.InstalledPrinters[0];
            }
            pd.Print();
          }
        }
        return pd;
      } catch (Exception) {
        return null;
      }
    }

    /// <summary>
    /// Fits the drawing's aspect ratio into the page from its top-left corner, forces black on
    /// white with double buffering, converts NullWidth into device pixels and draws with SkipRedraw
    /// set. Settings and buffering are restored afterwards even if Draw throws.
    /// </summary>
    private void pd_PrintPage(object sender, PrintPageEventArgs e) {
      float width;
      float height;
      DRect newRect;
      double ratio;
      double ratio2;
      Rectangle rbc = e.PageBounds;
      width = rbc.Width;
      height = e.PageBounds.Height;
      newRect = new DRect(0, 0, width, height);
      ratio = AbsWidth / AbsHeight;
      ratio2 = newRect.Width / newRect.Height;
      // Example: PageBounds 850 × 1100 (hundredths of an inch) and a drawing twice as wide as tall
      // give ratio2 ≈ 0.77 < 2, so the height becomes 850 / 2 = 425.
      if (ratio2 > ratio) {
        newRect.Width = newRect.Height * ratio;
      } else if (ratio2 < ratio) {
        newRect.Height = newRect.Width / ratio;
      }

      // SaveParams must run before the colors change, so that RestoreParams in the finally block
      // can put back the screen colors.
      Painter.Settings.SaveParams();
      Painter.Settings.DefaultColor = Color.Black.ToArgb();
      Painter.Settings.BackgroundColor = Color.White.ToArgb();
      // The screen's buffering is not among the saved settings; it is put back after the page.
      bool screenBuffering = UseDoubleBuffering;
      UseDoubleBuffering = true;
      SetNewMMToPixel(e.Graphics);
      // Divides by the millimetres-per-pixel ratio just measured for this printer: 0.1 / 0.0847 ≈
      // 1.18.
      NullWidth = (float)(NullWidth / mmToPixelRatio);
      printDraw = true;
      try {
        this.Draw(e.Graphics, new RectangleF(0, 0, (float)newRect.Width, (float)newRect.Height), null);
      } finally {
        printDraw = false;
        Painter.Settings.RestoreParams();
        UseDoubleBuffering = screenBuffering;
      }
    }

    #endregion //Print

    #region

    public void EmfConvertToDXF(string fileName) {
      MetaForm.Splitting(fileName, string.Empty);
    }

    public void EmfConvertToDXF(string fileName, string outFileName) {
      MetaForm.Splitting(fileName, outFileName);
    }
    /// <summary>
    /// Reassigning the current layout reruns ApplyExtents, so the margin change takes effect on the
    /// next draw.
    /// </summary>
    private void OnSetIsWithoutMargins(bool value) {
      if (value == true) {
        Painter.Settings.BorderType = CADBorderType.None;
      } else
        Painter.Settings.BorderType = CADBorderType.Ratio;
      if (currentLayout != null) {
        CurrentLayout = currentLayout;
      }
    }
    #endregion
    /// <summary>
    /// Get layer color by <param name="ind"></param>
    /// </summary>
    /// <param name="ind"></param>
    /// <returns>Color of layer</returns>
    public Color GetLayerColor(int ind) {
      return ((CADLayer)Converter.Layers[ind]).Color;
    }
    /// <summary>
    /// Clear all markers
    /// </summary>
    public void ClearMarkers() {
      // Removes markers directly through the editor, without recording anything for undo.
      if (IsOperationBlocked())
        return;
      // just clear markers ignoring undo redo
      Selector.Editor.RemoveAll();
    }
    /// <summary>
    /// Check that license is expired
    /// </summary>
    /// <returns></returns>
    internal static bool IsOperationBlocked() {
      // True whenever the licence type text differs from PRTType and RegistrationState is above 0.
      // While it holds, undo, redo, marker, move and snap calls return without acting, while copy,
      // cut and paste throw.
      return Protection.LicenseTypeText != CADConst.PRTType && Protection.RegistrationState > 0;
    }
    /// <summary>
    /// Check license type Enterprise
    /// </summary>
    /// <returns></returns>
    internal static bool IsEnterpriseLicense() {
      return Protection.LicenseTypeText == CADConst.ENTType;
    }
    /// <summary>
    /// Gets the current marker
    /// that is use for Undo-Redo operations
    /// </summary>
    public Marker CurrentMarker {
      get { return Selector.Editor.Marker; }
    }

    public bool UndoMode {
      get { return Selector.Editor.UndoMode; }
      set { Selector.Editor.UndoMode = value; }
    }

    /// <summary>
    /// Undo the last operation
    /// and transfer it to redo collection
    /// </summary>
    public void Undo() {
      if (IsOperationBlocked())
        return;
      // undo last marker
      Selector.Editor.Undo();
    }
    /// <summary>
    /// Redo the last undone operation
    /// </summary>
    public void Redo() {
      if (IsOperationBlocked())
        return;
      // redo last marker
      Selector.Editor.Redo();
    }
    /// <summary>
    /// Copies selected entities to static <see cref="CADImage.EntityBuffer"/> collection
    /// </summary>
    /// <returns></returns>
    public int CopyEntities(CADEntityCollection selEnt) {
      // Replaces the shared buffer with a clone and returns the number of entities copied, or -1
      // for a null collection.
      if (IsOperationBlocked())
        throw new Exception(CADConst.sBadTrial);
      if (selEnt != null) {
        EntityBuffer = selEnt.Clone() as CADEntityCollection;
        return selEnt.Count;
      }
      return -1;
    }
    public int CopyEntities() {
      return CopyEntities(Selector.SelectedEntities);
    }
    /// <summary>
    /// Cut selected entities to static <see cref="CADImage.EntityBuffer"/> collection
    /// </summary>
    /// <returns></returns>
    public int CutEntities(CADEntityCollection selEnt) {
      // The count is taken before removal and returned even when removal falls back to handles.
      // Markers are cleared first so that none still points at a removed entity.
      if (IsOperationBlocked())
        throw new Exception(CADConst.sBadTrial);
      if (selEnt == null)
        return -1;
      // clear all markers if exists
      ClearMarkers();
      CopyEntities(selEnt);
      // If the editor's removal reports failure, each entity is instead removed from
      // Converter.Entities by handle.
      int cnt = selEnt.Count;
      // remove entitity
      if (!RemoveEntity(selEnt)) {
        for (int i = 0; i < cnt; i++) {
          // Remove entities from collection  
          Converter.Entities.Remove(selEnt[i].Handle);
        }
      } 
      return cnt;
    }
    public int CutEntities() {
      return CutEntities(Selector.SelectedEntities);
    }
    /// <summary>
    /// Paste entities from <see cref="CADImage.EntityBuffer"/>
    /// </summary>
    /// <returns></returns>
    public int PasteEntities() {
      // Builds a fresh instance of each buffered entity through its type's parameterless
      // constructor and copies the data into it. UpdateHeadEntity then adds the new entities to
      // Converter.Entities, selects them and records them for undo. A type without such a
      // constructor throws, and the method returns -1 without adding anything to the drawing.
      if (IsOperationBlocked())
        throw new Exception(CADConst.sBadTrial);
      try {
        CADEntityCollection entColl = EntityBuffer;
        CADEntityCollection newEntityColl = new CADEntityCollection();
        if (entColl != null) {
          Selector.ClearSelection();
          Painter.ClearMarkers();
          for (int i = 0; i < entColl.Count; i++) {
            Type tp = entColl[i].GetType();
            // Activator.CreateInstance needs a public parameterless constructor; types without one
            // throw MissingMethodException, which the catch turns into -1.
            CADEntity newEnt = Activator.CreateInstance(tp) as CADEntity;
            if (newEnt != null) {
              newEnt.AssignEntity(entColl[i]);
              Converter.Loads(newEnt);
              newEntityColl.Add(newEnt);
            }
          }
          UpdateHeadEntity(newEntityColl, Converter.Entities);
          return newEntityColl.Count;
        }
        return -1;
      } catch {
        return -1;
      } finally {
        // Runs on every path, including failures, so a buffered copy cannot be pasted twice.
        EntityBuffer.Clear();
      }
    }


    public CADEntityCollection PasteEntitiesExt() {
      int res = PasteEntities();
      return (res != 0) ? Selector.SelectedEntities : null;
    }

    /// <summary>
    /// Update the header of entity for deleting and changing
    /// and purging 
    /// </summary>
    private void UpdateHeadEntity(CADEntityCollection entColl, object param) {
      // Processes every non-null entity as a top-level item, so each one is placed into the param
      // container and selected.
      if (entColl == null)
        return;
      for (int i = 0; i < entColl.Count; i++) {
        CADEntity enty = entColl[i];
        if (enty == null)
          continue;
        UpdateHeadEntity(enty, true, param);
      }
    }

    /// <summary>
    /// Recursion: an insert, or the insert inside a leader, has its block definition entities
    /// processed as children and its attributes loaded and created. Children only get Loads and
    /// OnCreate; only top-level entities are placed in the container, selected and added to undo.
    /// </summary>
    private void UpdateHeadEntity(CADEntity ent, bool isParent, object param) {
      CADInsert ins = ent as CADInsert;
      if (ent is CADLeader)
        ins = (ent as CADLeader).Insert;
      // Check if block has entities
      if (ins != null) {
        if (ins.BlockDefinition != null) {
          for (int j = 0; j < ins.BlockDefinition.Count; j++) {
            UpdateHeadEntity(ins.BlockDefinition.Entities[j],
              false, param);
          }
        }
        // if block has attribute get them from container
        if (ins.Attribs.Count != 0) {
          for (int i = 0; i < ins.Attribs.Count; i++) {
            CADEntity hEnt = ins.Attribs[i];
            Converter.Loads(hEnt);
            Converter.OnCreate(hEnt);
          }
        }
      }
      // Image entities skip Loads but still get OnCreate.
      if (!(ent is CADImageEnt))
        Converter.Loads(ent);
      Converter.OnCreate(ent);
      if (isParent) {
        // update parent entity 
        if (param is CADLayoutCollection) {
          // When param is a layout collection, the entity is treated as a layout: its entities are
          // processed as children and then the layout itself is added to the collection.
          CADLayout layoutScanObj = ent as CADLayout;
          for (int i = 0; i < layoutScanObj.Entities.Count; i++) {
            UpdateHeadEntity(layoutScanObj.Entities[i],
              false, param);
          }
          // Add to the collection of layouts
          (param as CADLayoutCollection).Entities.Add(layoutScanObj);
        }
        // in all cases exept it : add entities to the cotainer of layout-head
        else if (param is CADEntityCollection) {
          (param as CADEntityCollection).Add(ent);
        }
        // Each pasted top-level entity gets its own marker and selection, and a Create entry in
        // the undo list.
        Selector.Editor.NewMarker(ent);
        Selector.SelectedEntities.Add(ent);
        Selector.DoSelectEntity(ent);
        Selector.Editor.AddToUndoList(ent, Operation.Create);
      }
    }

    public void SetNewPosEntity(double dx, double dy, double dz, CADEntity ent) {
      if (IsOperationBlocked())
        return;
      Selector.Editor.SetNewPos(dx, dy, dz, ent);
    }

    public void SetNewPosEntitiesExt(double dx, double dy, double dz, Graphics graph) {
      if (IsOperationBlocked())
        return;
      Selector.Editor.SetNewPos(dx, dy, dz, graph, Selector.SelectedEntities);
    }
    /// <summary>
    /// Invalidate selected entities
    /// </summary>
    /// <param name="graph"></param>
    public void InvalidateSelectedEntities(Graphics graph) {
      if (IsOperationBlocked())
        return;
      Selector.Editor.SetNewPos(graph, Selector.SelectedEntities);
    }
    /// <summary>
    /// Invalidates selected entities 
    /// </summary>
    /// <param name="graph"></param>
    /// <param name="lst"></param>
    public void InvalidateSelectedEntities(Graphics graph, CADEntityCollection lst) {
      if (IsOperationBlocked())
        return;
      Selector.Editor.SetNewPos(graph, lst);
    }

    public void DrawChangeEntity(int dx, int dy, Control control) {
      if (IsOperationBlocked())
        return;
      Selector.Editor.drawOrtho = Selector.Editor.ChooseDrawOrtho(control);
      Selector.Editor.ChangeDraw(dx, dy, control);
    }

    /// <summary>
    /// The offset itself is snapped to whole grid steps, not to an absolute grid point: dx 23 with
    /// step 10 becomes 20.
    /// </summary>
    public void ChangePositionSelectedEntity(double dx, double dy, double dz, Graphics graph, bool det, CADEntity sel) {
      if (IsOperationBlocked())
        return;
      DPoint dp = new DPoint(dx, dy, dz);
      CorrectByGrid(ref dp);
      Selector.Editor.SetNewPos(dp.X, dp.Y, dp.Z, graph, det, sel);
    }

    public void DrawMoveEntityTrace(int dx, int dy, Control control) {
      if (IsOperationBlocked())
        return;
      Selector.Editor.SetNewPos(dx, dy, Selector.SelectedEntities, control);
    }

    public void ChangePositionSelectedEntities(double dx, double dy, double dz,
      Graphics graph, bool det) {
      if (IsOperationBlocked())
        return;
      Selector.Editor.SetNewPos(dx, dy, dz, graph, det,
        Selector.SelectedEntities);
      // Re-selects the moved entities so that their selection display follows the new positions.
      Selector.DoSelectEntities(Selector.SelectedEntities);
    }
    /// <summary>
    /// Set new position for selected entity marker
    /// </summary>
    /// <param name="dx"></param>
    /// <param name="dy"></param>
    /// <param name="dz"></param>
    public void SetNewEntityMarkerPos(double dx, double dy, double dz) {
      if (IsOperationBlocked())
        return;
      // Under ortho, a mostly vertical move drops the X move. Any other move drops the Y move.
      if (Selector.Editor.drawOrtho) {
        if (CADConst.EqualDoubles(dx, dy))
          dx = 0;
        else
          dy = 0;
      }
      Selector.Editor.SetNewPos(dx, dy, dz);
    }

    /// <summary>
    /// Remove entity
    /// </summary>
    /// <param name="ent"></param>
    /// <returns></returns>
    public bool RemoveEntity(CADEntity ent) {
      return Selector.Editor.RemoveObject(ent, true);
    }
    /// <summary>
    /// This function associates a marker with each entity, but it can only
    /// remove one selected entity at a time. A RemoveEntity operation 
    /// removes the currentMarker's entity(s)
    /// </summary>
    /// <returns></returns>
    public bool RemoveEntity() {
      return Selector.Editor.RemoveObjects(Selector.SelectedEntities, true);
    }
    /// <summary>
    /// Remove selected entites from <param name="entCollection"></param>
    /// </summary>
    /// <param name="entCollection"></param>
    /// <returns></returns>
    public bool RemoveEntity(CADEntityCollection entCollection) {
      return Selector.Editor.RemoveObjects(entCollection, true);
    }

    public void ClearUndoCollection() {
      if (IsOperationBlocked())
        return;
      Selector.Editor.UndoCollection.Clear();
    }

    public void ClearRedoCollection() {
      if (IsOperationBlocked())
        return;
      Selector.Editor.RedoCollection.Clear();
    }

    public void AddToUndoList(CADEntity ent) {
      Selector.Editor.AddToUndoList(ent, Operation.Create);
    }

    /// <summary>
    /// Draws snap trace. 
    /// </summary>
    /// <param name="x">X coordinate to snap.</param>
    /// <param name="y">Y coordinate to snap.</param>
    /// <param name="control">The owner control.</param>
    public PointF DrawSnapTrace(int x, int y, Control control, RectangleF rect) {
      // The screen point is snapped to the grid before tracing, and the returned point is the
      // tracer's screen point, which may have moved to a snap target.
      if (IsOperationBlocked())
        return PointF.Empty;
      CorrectByGrid(ref x, ref y);
      snapTracer.DrawTrace(x, y, control, this, rect);
      return snapTracer.ScreenPoint;
    }
    /// <summary>
    /// Clears snap trace. 
    /// </summary>
    /// <param name="control">The control.</param>
    public void ClearSnapTrace(Control control) {
      if (IsOperationBlocked())
        return;
      snapTracer.ClearTrace(control);
    }

    public void RefreshSnapTrace(Control control) {
      if (IsOperationBlocked())
        return;
      snapTracer.RefreshTrace(control);
    }

    public void ClearSnapTrace() {
      if (IsOperationBlocked())
        return;
      snapTracer.BoundsRect = System.Drawing.Rectangle.Empty;
    }

    public Point SnapScreenPoint {
      get {
        return (IsOperationBlocked()) ? Point.Empty : snapTracer.ScreenPoint;
      }
    }

    /// <summary>
    /// The traced drawing point is snapped to the grid as well; without a grid, it is returned as
    /// traced.
    /// </summary>
    public DPoint SnapRealPoint {
      get {
        if (IsOperationBlocked())
          return DPoint.Empty;
        DPoint tmp = snapTracer.RealPoint;
        CorrectByGrid(ref tmp);
        return tmp;
      }
    }

    public bool EnableSnap {
      get { return snapTracer.Enable; }
      set {
        if (snapTracer != null)
          snapTracer.Enable = value;
      }
    }

    public bool IsSnapObject {
      get { return snapTracer.IsObject; }
    }

    public DPoint GetRealSnapPoint(CADEntity ent, DPoint point, DRect box) {
      if (IsOperationBlocked())
        return DPoint.Empty;
      return snapTracer.FindNearPoint(ent, point, box);
    }
    #region NewImage
    public void InitialNewImage() {
      InitialNewImage(100, 100);
    }

    /// <summary>
    /// Sets up empty sections, then uses a temporary diagonal line from (0, y) to (x, 0) so that
    /// DoExtents gives the first layout an x by y box. The line is removed afterwards, leaving an
    /// empty drawing with those extents.
    /// </summary>
    public void InitialNewImage(double x, double y) {
      Converter.InitializeSections();
      CADLine line = new CADLine();
      line.Point = new DPoint(0, y, 0);
      line.Point1 = new DPoint(x, 0, 0);
      Converter.Loads(line);
      Converter.Layouts[0].AddEntity(line);
      Converter.OnCreate(line);
      Converter.DoExtents();
      // Removes the entity at index 0 of the first layout, which is the temporary line when that
      // layout was empty before it was added.
      Converter.Layouts[0].Entities.RemoveAt(0);
      CurrentLayout = Converter.Layouts[0];
      SetCenter();
      // Marks reading as finished even though no file was read, so the new image counts as loaded.
      Converter.readCompleted = true;
    }
    #endregion //NewImage
    /// <summary>
    /// Loads the file from the web
    /// </summary>
    /// <param name="path">path to file</param>
    /// <returns></returns>
    public virtual bool LoadFromWeb(string path) {
      // Downloads the whole file into memory with the current user's default credentials, then
      // loads it from a MemoryStream. Any failure, whether network or parse, closes the stream and
      // returns false.
      Stream str = null;
      try {
        converter.Source = path;
        LastLoadedFilePath = CADConst.GetNamePath(path);
        System.Net.WebClient wc = new System.Net.WebClient();
        //create cred cache 
        wc.Credentials = System.Net.CredentialCache.DefaultCredentials;
        // DownloadData blocks until the whole response has arrived.
        byte[] b = wc.DownloadData(path);
        str = new System.IO.MemoryStream(b);
        if (this is CADImport.RasterImage.CADRasterImage)
          (this as CADImport.RasterImage.CADRasterImage).LoadFromStream(str, Path.GetExtension(path));
        else {
          LoadFromStream(str);
          // Read through here; a raster image keeps its stream until Dispose.
          str.Close();
        }
        return true;
      } catch {
        if (str != null)
          str.Close();
        return false;
      }
    }
  }
}
