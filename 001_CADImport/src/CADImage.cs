/*
 * Wraps one loaded drawing. It picks an image class by file extension, reads text or binary DXF
 * data into a CADConverter, and keeps the drawing bounds that every view, coordinate and export
 * calculation uses. Loading runs LoadFromFile or LoadFromStream and then GetExtents, which sets
 * CurrentLayout; that setter calls SetViewBox, which fills minX..maxZ, extents and viewScale
 * through UpdateExtents. Drawing, saving and printing go to the CADPresenter held in Painter, and
 * most display properties write straight into Painter.Settings, so the painter must exist before
 * they are touched. Selection, editing, undo and snapping forward to the CADSelector, its
 * entityEditor and the SnapTracker, several of them gated by the license check, while copied
 * entities sit in a static buffer shared by every instance.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;
using CADImport.DWG;
using CADImport.HPGL2;
using CADImport.Professional;
using CADImport.RasterImage;
using CADImport.Sorting;
using Metafiles;
using Palettes;
using System.Collections;

namespace CADImport {

	/// <summary>
	/// Most members dereference Painter or converter without a null check, so they need the
	/// constructor to have run to the end and Dispose not yet to have been called.
	/// </summary>
	public class CADImage : IDisposable {

		#region Fields
		// поле для работы с маркером
		private CADSelector selector;
		/// <summary>
		/// True only while ShowEvaluationNotice has its message box open; the constructor clears
		/// it.
		/// </summary>
		internal bool isShowingNotice;
		/// <summary>
		/// Midpoint of the layout box passed to SetViewBox, taken before that box is transformed by
		/// the layout matrix.
		/// </summary>
		internal DPoint centerPoint;
		public SizeF visibleArea;
		private CADPresenter aRenderer;
		// буфер для хранения скопированных объект
		public static CADEntityCollection EntityBuffer;
		private byte charset;
		internal ArrayList colorLineWeightList;
		internal CADConverter converter;
		internal CADLayout currentLayout;
		/// <summary>
		/// Drawing bounds with margins and padding included, rebuilt by UpdateExtents from the six
		/// min/max fields.
		/// </summary>
		internal DRect extents;
		/// <summary>
		/// Bounds after the layout transform but before margins and padding; ApplyBorderScale and
		/// SaveAsDXF read it, and SetViewBox puts the unit rectangle here when the box is bad.
		/// </summary>
		private DRect pureExtents;
		private CADMatrix imageMatrix;
		/// <summary>
		/// The six min/max fields hold the bordered, padded bounds from SetViewBox; AbsWidth,
		/// AbsHeight and AbsDepth are their differences, and DrawWatermark walks the grid between
		/// them.
		/// </summary>
		internal double maxX;
		internal double minX;
		internal double maxY;
		internal double minY;
		internal double maxZ;
		internal double minZ;
		/// <summary>
		/// Set by UpdateExtents: 10 for small drawings, otherwise scaleBase divided by the smaller
		/// span, raised to at least 1 and then capped at 32767 divided by the larger span.
		/// </summary>
		internal double viewScale;
		/// <summary>
		/// Numerator of the viewScale quotient in UpdateExtents; the constructor sets it to 0.
		/// </summary>
		private int scaleBase;
		/// <summary>
		/// Written by SetNewMMToPixel from a device context and exposed as MMToPixelX.
		/// </summary>
		internal double mmToPixel;
		internal bool plotting;
		private PrintDialog FDialogPrinting;
		internal FileInfo sourceFile;
		/// <summary>
		/// Static: the directory of the last path given to LoadFromFile, shared by all instances.
		/// </summary>
		private static string lastLoadedFilePath;
		/// <summary>
		/// Padding added by SetViewBox for disproportionate drawings. ApplyBorderScale adds it, as
		/// a fraction of the drawing size, to the border fraction.
		/// </summary>
		private double paddingX;
		/// <summary>
		/// Y counterpart of paddingX; SetViewBox resets both to 0 before deciding whether to pad.
		/// </summary>
		private double paddingY;
		/// <summary>
		/// When true, SetViewBox pads the shorter side of a drawing whose sides differ by more than
		/// 16 to 1.
		/// </summary>
		private bool resizeDisproportionateDrawing;
		internal float viewAngle;
		internal DPoint viewPort;
		internal int spareInt;
		private InterpolationMode interpolationMode;
		internal SnapTracker snapTracker;
		private bool withoutBorder;
		private ObjectProvider fontProvider;
		/// <summary>
		/// Draw(Graphics, RectangleF) renders only while this holds GDIPlus.
		/// </summary>
		private DrawGraphicsMode graphicsOutMode = DrawGraphicsMode.GDIPlus;
		#endregion

		public CADSelector Selector {
			get {
				return this.selector;
			}
		}

		/// <summary>
		/// Stores the mode and, if a painter exists, sets its render mode; the painter object
		/// itself is not replaced here.
		/// </summary>
		public void ChangeGraphicsMode(DrawGraphicsMode graphicsMode, RenderMode renderMode) {
			this.GraphicsOutMode = graphicsMode;
			if (this.Painter != null) { this.Painter.RenderMode = renderMode; }
		}

		/// <summary>
		/// Any presenter can be assigned; the settings-based properties then read and write that
		/// presenter's settings.
		/// </summary>
		public CADPresenter Painter {
			get {
				return this.aRenderer;
			}
			set {
				this.aRenderer = value;
			}
		}

		/// <summary>
		/// Null when Painter is not a CADGraphicsGDI; the ExportToMetafile overloads depend on it
		/// being set.
		/// </summary>
		public CADGraphicsGDI GDIPainter {
			get {
				return this.aRenderer as CADGraphicsGDI;
			}
		}

		/// <summary>
		/// The selection wrappers below do nothing, or return an empty Region, null, false or 0,
		/// when no selector exists; the constructor creates one, so they normally forward.
		/// </summary>
		public void ClearSelectCollection() {
			if (selector != null) {
				selector.ClearSelectCollection();
			}
		}

		public void ClearSelection() {
			if (selector != null) {
				selector.ClearSelection();
			}
		}

		public void DoSelectEntities(SortedList lst) {
			if (selector != null) {
				selector.DoSelectEntities(lst);
			}
		}

		public void DoSelectEntities(CADEntityCollection lst) {
			if (selector != null) {
				selector.DoSelectEntities(lst);
			}
		}

		public virtual void DoSelectEntity(CADEntity ent) {
			if (selector != null) {
				selector.DoSelectEntity(ent);
			}
		}

		public Region GetSelectEntityRegion(System.Drawing.Rectangle rect) {
			if (selector != null) {
				return this.selector.GetSelectEntityRegion(rect);
			}
			return new Region();
		}

		/// <summary>
		/// Returns the selector's selection collection itself, not a copy.
		/// </summary>
		public virtual CADEntityCollection MultipleSelectExt(DRect rect, bool clearSelCollection, bool visualSelect) {
			if (selector != null) {
				selector.MultipleSelect(rect, clearSelCollection, visualSelect);
				return selector.selection;
			}
			return null;
		}

		public void MultipleSelect(DRect rect, bool clearSelCollection, bool visualSelect) {
			if (selector != null) {
				selector.MultipleSelect(rect, clearSelCollection, visualSelect);
			}
		}

		public void InvalidateSelectEntity(Control cl1, float scale) {
			if (selector != null) {
				selector.InvalidateSelectEntity(cl1, scale);
			}
		}

		public bool Select(int x, int y) {
			return selector != null && this.selector.Select(x, y);
		}

		public CADEntity SelectExt(int x, int y, bool clearPrevSelection, bool visualSelect) {
			if (selector != null) {
				return this.selector.SelectExt(x, y, clearPrevSelection, visualSelect);
			}
			return null;
		}

		/// <summary>
		/// Without a converter this reports true and drops writes; in that case UseTTFFonts and
		/// UseMultyTTFFonts report false and SearchSHXPaths reports true.
		/// </summary>
		public bool UseSHXFonts {
			get {
				if (converter == null)
					return true;
				return converter.SHXSettings.UseSHXFonts;
			}
			set {
				if (converter != null) {
					this.converter.SHXSettings.UseSHXFonts = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance use TTF fonts.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if Use TTF fonts; otherwise, <c>false</c>.
		/// </value>
		public bool UseTTFFonts {
			get {
				return (this.converter != null) && this.converter.SHXSettings.UseTTFFonts;
			}
			set {
				if (this.converter != null) {
					this.converter.SHXSettings.UseTTFFonts = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance use mulity TTF fonts.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if Use mulity TTF fonts; otherwise, <c>false</c>.
		/// </value>
		public bool UseMultyTTFFonts {
			get {
				return (converter != null) && converter.SHXSettings.UseMultyTTFFonts;
			}
			set {
				if (this.converter != null) {
					this.converter.SHXSettings.UseMultyTTFFonts = value;
				}
			}
		}

		public string SHXSearchPaths {
			get {
				if (converter != null) {
					return this.converter.SHXSettings.SHXSearchPaths;
				} else {
					return null;
				}
			}
			set {
				if (converter != null) {
					this.converter.SHXSettings.SHXSearchPaths = value;
				}
			}
		}

		public bool SearchSHXPaths {
			get {
				return converter == null || converter.SHXSettings.SearchSHXPaths;
			}
			set {
				if (converter != null) {
					this.converter.SHXSettings.SearchSHXPaths = value;
				}
			}
		}

		#region Properties
		/// <summary>
		/// Setting it replaces the selector's collection reference; with no selector the value is
		/// discarded.
		/// </summary>
		public CADEntityCollection SelectedEntities {
			get {
				if (selector != null) {
					return selector.selection;
				} else {
					return null;
				}
			}
			set {
				if (selector != null) {
					selector.selection = value;
				}
			}
		}

		public int SelectEntitiesCount {
			get {
				if (selector != null) {
					return selector.SelectEntitiesCount;
				} else {
					return 0;
				}
			}
		}

		/// <summary>
		/// Reports Disabled when there is no selector, and writes are dropped.
		/// </summary>
		public SelectionEntityMode SelectionMode {
			get {
				if (selector != null) {
					return selector.SelectionMode;
				} else {
					return SelectionEntityMode.Disabled;
				}
			}
			set {
				if (selector != null) {
					selector.SelectionMode = value;
				}
			}
		}

		/// <summary>
		/// Reads false and ignores writes while no painter exists.
		/// </summary>
		public bool UseDoubleBuffering {
			get {
				return this.Painter != null && this.Painter.UseDoubleBuffering;
			}
			set {
				if (this.Painter != null) {
					this.Painter.UseDoubleBuffering = value;
				}
			}
		}

		#endregion

		#region privat methods

		// если версию не зарегялирована вывод на экран сообщения о незарегистрированной версии
		internal void ShowEvaluationNotice() {
			// A license state of zero or below means the notice is due. When a form is open, the
			// message is raised through Invoke on the first open form, so it runs on that form's
			// UI thread; otherwise a plain message box is shown on the calling thread. Both calls
			// block until the user closes the box, which is why isShowingNotice brackets them.
			if(Protection.licenseState <= 0) {
				this.isShowingNotice = true;
				if(System.Windows.Forms.Application.OpenForms.Count > 0 && System.Windows.Forms.Application.OpenForms[0] != null) {
					System.Windows.Forms.Application.OpenForms[0].Invoke(new VoidAction(this.ShowEvaluationNoticeOnForm));
				} else {
					System.Windows.Forms.MessageBox.Show("Evaluation version only. Please purchase CADImport .NET on vendor.example.",
						"CADImport .Net", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
				}
				this.isShowingNotice = false;
			}
		}

		// вывод на экран сообщения о незарегистрированной версии
		private void ShowEvaluationNoticeOnForm() {
			// Checks the open forms again because it runs later on the form's thread, and passes
			// the form as owner of the message box.
			if(System.Windows.Forms.Application.OpenForms.Count > 0) {
				System.Windows.Forms.MessageBox.Show(System.Windows.Forms.Application.OpenForms[0],
					"Evaluation version only. Please purchase CADImport .NET on vendor.example.",
					"CADImport .Net", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
			}
		}

		#endregion

		#region Event handling

		public void ChangeDrawMode(DrawGraphicsMode mode, Control winControl) {
			// Keeps the current painter when GDI+ is asked for and a CADGraphicsGDI is already in
			// place. In every other case a new CADGraphicsGDI replaces the painter, so settings
			// reached through Painter.Settings afterwards belong to the new object; winControl is
			// not used.
			if (this.aRenderer != null 
			    && mode == DrawGraphicsMode.GDIPlus 
			    && (this.aRenderer is CADGraphicsGDI)) {
				return;
			}

			switch (mode) {
				case DrawGraphicsMode.GDIPlus:
					this.aRenderer = new CADGraphicsGDI();
					break;
				default:
					this.aRenderer = new CADGraphicsGDI();
					break;
			}
		}

		public DrawGraphicsMode GraphicsOutMode {
			get {
				return this.graphicsOutMode;
			}
			set {
				// An unchanged value returns early; a new value is only stored.
				if (this.graphicsOutMode == value) {
					return;	// to avoid rebuilding
				}
				this.graphicsOutMode = value;
			}
		}

		/// <summary>
		/// Creates the shared copy buffer once, before the type is first used.
		/// </summary>
		static CADImage() {
			EntityBuffer = new CADEntityCollection();
		}

		#endregion

		#region External Events

		/// <summary>
		/// Raised through RaiseProgress; OnAfterRead skips its work when nobody subscribes.
		/// </summary>
		internal event EventHandler ProgressEvent;

		/// <summary>
		/// Reads 22 bytes from the base stream and treats the file as binary DXF when all 22 came
		/// back and the first 18 equal the text in m3; the other 4 bytes are not compared. The
		/// reader's decoder is bypassed, so the stream position stays exact.
		/// </summary>
		internal bool IsBinaryDxfHeader(StreamReader hy, ref int aaV) {
			bool flag = false;
			try {
				string m3 = "AutoCAD Binary DXF";
				byte[] bytes = new byte[22];
				byte[] array = new byte[2];
				int num = hy.BaseStream.Read(bytes, 0, 22);
				// num becomes the count of bytes to compare: 18 when all 22 bytes were read, fewer
				// for a short file.
				num -= 4;
				StringBuilder stringBuilder = new StringBuilder(num);
				for (int i = 0; i < num; i++) {
					stringBuilder.Append((char)bytes[i]);
				}
				// CompareTo returns 0 on a match, Convert.ToBoolean turns 0 into false and the
				// negation makes it true; num == 18 also rejects short files.
				flag = !Convert.ToBoolean(m3.CompareTo(stringBuilder.ToString())) && num == 18;
				if (flag) {
					aaV = 0;
					// The two bytes after the header decide aaV: a nonzero Int16 gives 1, zero
					// gives 2.
					num = hy.BaseStream.Read(array, 0, 2);
					aaV = (int)BitConverter.ToInt16(array, 0);
					if (aaV != 0) {
						aaV = 1;
					} else {
						aaV = 2;
					}
				}
				// On a match only the two-byte peek is undone, leaving the stream just after the
				// 22-byte header; otherwise it seeks back 22 bytes, which is the start when the
				// full 22 were read.
				if (flag) {
					hy.BaseStream.Seek(-2L, SeekOrigin.Current);
				} else {
					hy.BaseStream.Seek(-22L, SeekOrigin.Current);
				}
				bytes = null;
				array = null;
			}
			catch (Exception) {
			}
			// Read or seek failures are swallowed and the flag as computed so far is returned.
			return flag;
		}

		/// <summary>
		/// This is flag. If it's true, image will be displayed without border.
		/// </summary>
		public bool IsWithoutBorder 
		{
			get { return withoutBorder; }
			// Stores the flag and, when a layout is current, recomputes the view box with the same
			// det rule as the CurrentLayout setter.
			set 
			{
				withoutBorder = value;
				if(currentLayout != null) { 
					this.SetViewBox(currentLayout.Box, currentLayout.Space != CADSpace.Undefined); 
				}
			}
		}

		#region Printing
		/// <summary>
		/// Mirrors the painter's isPainting flag, reading false and ignoring writes without a
		/// painter; OnPrintPage raises it for the length of one page.
		/// </summary>
		internal bool printDraw {
			get {
				if (this.aRenderer == null) {
					return false;
				}
				return this.aRenderer.isPainting;
			}
			set {
				if (this.aRenderer != null) {
					aRenderer.isPainting = value;
				}
			}
		}
		
		/// <summary>
		/// PrintDialog object
		/// </summary>
		public PrintDialog PrintDialog {
			get { return FDialogPrinting; }
			set { FDialogPrinting = value; }
		}
		#endregion

		/// <summary>
		/// Static and shared by all images. CreateReader and LoadFromStream read it: 0 selects
		/// Encoding.Default, any other value goes to Encoding.GetEncoding.
		/// </summary>
		public static int CodePage {
			get {
				return CADConverter.CurrentCodePage;
			}
			set {
				CADConverter.CurrentCodePage = value;
			}
		}

		#region Using Project Parameters
		/// <summary>
		/// CAD interpolation mode
		/// </summary>
		public InterpolationMode InterpolationMode 
		{
			get 
			{
				return interpolationMode;
			}
			set 
			{
				interpolationMode=value;
			}
		}

		/// <summary>
		/// Chooses the concrete image class from the upper-cased extension. DWG and DWT share one
		/// class, DXF uses this base class, HPGL extensions come from a list in CADConst, and
		/// anything unmatched, including a name with no extension, becomes a raster image. Only the
		/// object is created; the caller still has to load the file.
		/// </summary>
		public static CADImage CreateImageByExtension(string fileName) {
			CADImage result;
			string ext = Path.GetExtension(fileName).ToUpper();
			if (ext == ".DWG" || ext == ".DWT") {
				result = new CADImport.DWG.DWGImage();
			} else if (ext == ".DXF") {
				result = new CADImage();
			} else if (ext == ".CGM") {
				result = new CADImport.CGM.CGMImage();
			} else if (CADConst.HPGLExtensions.IndexOf(ext) != -1) {
				result = new CADImport.HPGL2.HPGLImage();
			} else if (ext == ".GBR") {
				result = new CADImport.GBR.GBRImage();
			} else {
				result = new CADImport.RasterImage.CADRasterImage();
			}
			return result;
		}

		private static void ThrowNotSupported() {
			throw new Exception("Not supported in current version!");
		}

		/// <summary>
		/// Pass-through to the converter, which must exist.
		/// </summary>
		public int NumberOfPartsInCircle {
			get {
				return Converter.NumberOfPartsInCircle;
			}
			set {
				Converter.NumberOfPartsInCircle = value;
			}
		}

		/// <summary>
		/// Read by SetViewBox, so a change takes effect at the next view box computation, such as
		/// setting CurrentLayout.
		/// </summary>
		public bool ResizeDisproportionateDrawing {
			get {
				return resizeDisproportionateDrawing;
			}
			set {
				resizeDisproportionateDrawing = value;
			}
		}

		public static string LastLoadedFilePath {
			get {
				return lastLoadedFilePath;
			}
			set {
				lastLoadedFilePath = value;
			}
		}

		public double MMToPixelX {
			get {
				return mmToPixel;
			}
			set {
				mmToPixel = value;
			}
		}

		/// <summary>
		/// Maps to the header's Measurement flag; reads false and ignores writes without a
		/// converter.
		/// </summary>
		public bool Millimetres {
			get {
				bool result = false;
				if (converter != null) {
					result = converter.headVars.Measurement;
				}
				return result;
			}
			set {
				if (converter != null) {
					converter.headVars.Measurement = value;
				}
			}
		}

		public FileInfo FileInf {
			get {
				return sourceFile;
			}
		}

		/// <summary>
		/// -1 when no layout is current or the current one is not in the collection.
		/// </summary>
		public int CurrentLayoutIndex {
			get {
				return Layouts.IndexOf(currentLayout);
			}
		}

		/// <summary>
		/// Releases the painter, converter, current layout and print dialog and nulls them; most
		/// properties dereference these without checks, so the image is not usable afterwards.
		/// </summary>
		public virtual void Dispose() {
			CADConst.DisposeObject(aRenderer);
			CADConst.DisposeObject(converter);
			CADConst.DisposeObject(currentLayout);
			aRenderer = null;
			converter = null;
			currentLayout = null;
			if (colorLineWeightList != null) {
				colorLineWeightList.Clear();
			}
			colorLineWeightList = null;
			CADConst.DisposeObject(FDialogPrinting);
			FDialogPrinting = null;
		}

		internal bool IsPlotting {
			get {
				return plotting;
			}
			set {
				plotting = value;
			}
		}

		public byte Charset {
			get {
				return charset;
			}
			set {
				charset = value;
			}
		}

		/// <summary>
		/// Changing it clears the painter's buffer so the next draw rebuilds the picture.
		/// </summary>
		public bool IsDraw3DAxes {
			get {
				return Painter.Settings.IsDraw3DAxes;
			}
			set {
				Painter.Settings.IsDraw3DAxes = value;
				ClearBuffer();
			}
		}

		/// <summary>
		/// The provider's callback fetches converter.SHXFonts when it is invoked, so it reads the
		/// font list at that time rather than now.
		/// </summary>
		internal virtual void InitFontProvider(CADEntity ent) {
			fontProvider = new ObjectProvider(GetSHXFonts);
		}

		private SHXFontList GetSHXFonts() {
			return converter.SHXFonts;
		}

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
		/// Margins are off exactly when BorderType is None; the setter goes through
		/// SetWithoutMargins, which also recomputes the view box.
		/// </summary>
		public bool IsWithoutMargins {
			get {
				return Painter.Settings.BorderType == CADBorderType.None;
			}
			set {
				SetWithoutMargins(value);
			}
		}

		[Obsolete("use IsShowLineWeight")]
		public bool LineScaled {
			get {
				return Painter.Settings.LineScaled;
			}
			set {
				Painter.Settings.LineScaled = value;
			}
		}

		public float NullWidth {
			get {
				return Painter.Settings.NullWidth;
			}
			set {
				Painter.Settings.NullWidth = value;
			}
		}

		public double LineWeightScale {
			get {
				return Painter.Settings.LineWeightScale;
			}
			set {
				Painter.Settings.LineWeightScale = value;
			}
		}

		/// <summary>
		/// The value is also pushed into every xref image, whose own setter repeats this for its
		/// own xrefs, and the buffer is cleared even when nothing changed.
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
					for (int i = 0; i < converter.XRefs.Count; i++) {
						((CADXRef)converter.XRefs[i]).xrefImage.TextVisible = value;
					}
				}
				ClearBuffer();
			}
		}

		/// <summary>
		/// Reports 0 until the converter has a layers table.
		/// </summary>
		public virtual int LayersCount {
			get {
				if (converter.layersTable == null) {
					return 0;
				}
				return converter.Layers.Count;
			}
		}

		public int LayoutsCount {
			get {
				return converter.Layouts.Count;
			}
		}

		/// <summary>
		/// Writing it does not recompute the view box; the new border applies at the next
		/// SetViewBox call.
		/// </summary>
		public CADBorderType BorderType {
			get {
				return Painter.Settings.BorderType;
			}
			set {
				Painter.Settings.BorderType = value;
			}
		}

		/// <summary>
		/// A fraction of the box size under Ratio and an absolute width in drawing units under
		/// Global; SetViewBox and ApplyBorderScale both read it.
		/// </summary>
		public double BorderSize {
			get {
				return Painter.Settings.BorderSize;
			}
			set {
				Painter.Settings.BorderSize = value;
			}
		}

		internal ArrayList ColorToLineWeight {
			get {
				return colorLineWeightList;
			}
		}

		public CADConverter Converter {
			get {
				return converter;
			}
		}

		public CADLayout CurrentLayout {
			get {
				return currentLayout;
			}
			// A non-null layout switches the converter between model and paper space and
			// recomputes bounds; the box goes through GetLayoutMatrix only when the layout's Space
			// is defined. Assigning null only clears the field.
			set {
				currentLayout = value;
				if (currentLayout != null) {
					converter.PaperSpace = !currentLayout.IsModel;
					this.SetViewBox(currentLayout.Box, currentLayout.Space != CADSpace.Undefined);
				}
			}
		}

		/// <summary>
		/// Raises the converter's isLoading flag, the same flag IsStopped reports; with no
		/// converter there is nothing to flag and IsStopped reads true.
		/// </summary>
		public void Stop() {
			if (converter != null) {
				converter.isLoading = true;
			}
		}

		public bool IsStopped {
			get {
				return converter == null || converter.isLoading;
			}
		}

		/// <summary>
		/// A changed mode goes first to each xref image that has one and then to this painter; the
		/// buffer is cleared in either case.
		/// </summary>
		public CADDrawMode DrawMode {
			get {
				return Painter.Settings.DrawMode;
			}
			set {
				if (Painter.Settings.DrawMode != value) {
					if (Converter.XRefs != null) {
						int count = Converter.XRefs.Count;
						for (int i = 0; i < count; i++) {
							CADImage xrefImage = ((CADXRef)Converter.XRefs[i]).CADImage;
							if (xrefImage != null) {
								xrefImage.DrawMode = value;
							}
						}
					}
					Painter.Settings.DrawMode = value;
				}
				ClearBuffer();
			}
		}

		/// <summary>
		/// Writing it bypasses UpdateExtents, so the min/max fields and viewScale keep their old
		/// values.
		/// </summary>
		public DRect Extents {
			get {
				return extents;
			}
			set {
				extents = value;
			}
		}

		public DRect PureExtents {
			get {
				return pureExtents;
			}
		}

		public bool UseWinEllipse {
			get {
				return false;
			}
			set {
			}
		}

		/// <summary>
		/// Indexes the converter's layouts directly; an out-of-range index fails in the collection.
		/// </summary>
		internal CADLayout GetLayoutByIndex(int index) {
			return converter.Layouts[index];
		}

		internal float Angle {
			get {
				return Painter.iterationState.angle;
			}
			set {
				Painter.iterationState.angle = value;
			}
		}

		/// <summary>
		/// Invokes ProgressEvent only when it has subscribers.
		/// </summary>
		internal virtual void RaiseProgress(object sender) {
			if (ProgressEvent != null) {
				ProgressEvent(sender);
			}
		}

		/// <summary>
		/// True when either the layout transform or the converter's view transform counts as
		/// mirrored by CADConst.IsMirrored; needs a current layout.
		/// </summary>
		public bool IsDrawingRotated {
			get {
				return IsMatrixRotated();
			}
		}

		/// <summary>
		/// Follows the TextVisible pattern: applied here, pushed to every xref image, then the
		/// buffer is cleared.
		/// </summary>
		public bool DimensionsVisible {
			get {
				return Painter.Settings.DimensionsVisible;
			}
			set {
				if (Painter.Settings.DimensionsVisible != value) {
					Painter.Settings.DimensionsVisible = value;
				}
				if (converter != null) {
					for (int i = 0; i < converter.XRefs.Count; i++) {
						((CADXRef)converter.XRefs[i]).xrefImage.DimensionsVisible = value;
					}
				}
				ClearBuffer();
			}
		}

		public bool Is3D {
			get {
				return converter.Is3D;
			}
		}

		internal DRect PictureRect {
			get {
				return Painter.viewBounds;
			}
		}

		public CADLayoutCollection Layouts {
			get {
				return converter.Layouts;
			}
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
		/// Stored in the settings as an ARGB integer and copied into each xref image.
		/// </summary>
		public Color BackgroundColor {
			get {
				return Color.FromArgb(Painter.Settings.BackgroundColor);
			}
			set {
				Painter.Settings.BackgroundColor = value.ToArgb();
				for (int i = 0; i < Converter.XRefs.Count; i++) {
					((CADXRef)Converter.XRefs[i]).xrefImage.BackgroundColor = value;
				}
			}
		}

		public Color DefaultColor {
			get {
				return Color.FromArgb(Painter.Settings.DefaultColor);
			}
			set {
				Painter.Settings.DefaultColor = value.ToArgb();
				for (int i = 0; i < Converter.XRefs.Count; i++) {
					((CADXRef)Converter.XRefs[i]).xrefImage.DefaultColor = value;
				}
			}
		}

		/// <summary>
		/// Order matters: the painter must exist before any Painter.Settings write, and the
		/// converter must exist before DrawMode and TextVisible, whose setters walk the converter's
		/// xrefs. CreateConverter is virtual and runs here, before any subclass constructor body.
		/// </summary>
		public CADImage() {
			this.GraphicsOutMode = DrawGraphicsMode.GDIPlus;
			this.ChangeDrawMode(DrawGraphicsMode.GDIPlus, null);
			Painter.Settings.DefaultColor = System.Drawing.Color.Black.ToArgb();
			Painter.drawPen = new Pen(System.Drawing.Color.Black);
			isShowingNotice = false;

			this.selector = new CADSelector(this);
			snapTracker = new SnapTracker();
			this.plotting = false;

			scaleBase = 0;
			LineWeightScale = 1;
			NullWidth = (float)(0.1);
			// From here on the converter exists, so setters that touch converter.XRefs can run.
			converter = this.CreateConverter();

			charset = 1;
			// The converter's load events are routed to this image's handlers.
			converter.OnCreateEvent += new EventHandler(this.OnEntityCreated);
			converter.BeforeReadEvent += new EventHandler(this.OnBeforeRead);
			converter.AfterReadEvent += new EventHandler(this.OnAfterRead);
			converter.OnReadEvent += new EventHandler(this.OnRead);

			IsShowBackground = true;
			IsShowLineWeight = true;
			DrawMode = CADDrawMode.Normal;
			// imageMatrix starts as identity, so GetRealImagePoint at first equals the view
			// transform alone.
			imageMatrix = new CADMatrix();
			imageMatrix.IdentityMat();
			this.colorLineWeightList = new ArrayList();
			IsDraw3DAxes = false;
			// currentLayout is still null, so SetWithoutMargins only sets BorderType here.
			IsWithoutMargins = false;

			this.extents = default(DRect);
			this.pureExtents = default(DRect);
			currentLayout = null;
			TextVisible = true;
			// BorderSize 0.125 with Ratio gives each side a margin of one eighth of the box size
			// in that direction; see SetViewBox.
			BorderSize = 0.125;
			BorderType = CADBorderType.Ratio;
			DimensionsVisible = true;
			
			FDialogPrinting = new PrintDialog();
		}
		
		/// <summary>
		/// Getting layout name by index
		/// </summary>
		/// <param name="ind">Layout index</param>
		/// <returns>Layout name</returns>
		public string GetLayoutName(int ind) {
			return converter.Layouts[ind].Name;
		}
		
		/// <summary>
		/// Change current layout index by any layout.
		/// </summary>
		/// <param name="ind">Layout index</param>
		public void SetCurrentLayout(int ind) {
			// Clears the buffer before switching; a null entry at ind leaves the current layout
			// unchanged, though the buffer is still cleared.
			this.ClearBuffer();
			if (converter.Layouts[ind] != null) {
				this.CurrentLayout = converter.Layouts[ind];
			}
		}

		/// <summary>
		/// Getting Layer name by index
		/// </summary>
		/// <param name="ind">Layer index</param>
		/// <returns>Layer name</returns>
		public string GetLayerName(int ind) {
			return ((CADLayer)converter.Layers[ind]).Name;
		}
		
		/// <summary>
		/// Checking  visible layer
		/// </summary>
		/// <param name="ind">Layer index</param>
		/// <returns>true if layer is visible</returns>
		public bool GetLayerVisible(int ind) {
			return ((CADLayer)converter.Layers[ind]).Visible;
		}
		
		/// <summary>
		/// Checking layer freeze status
		/// </summary>
		/// <param name="ind">Layer index</param>
		/// <returns>true if layer freezed</returns>
		public bool GetLayerFreeze(int ind) {
			return ((CADLayer)converter.Layers[ind]).Frozen;
		}
		
		/// <summary>
		/// Setting layer visibility
		/// </summary>
		/// <param name="ind">Layer index</param>
		/// <param name="val">Set visible</param>
		/// <param name="detInvalidate">Update or not picture buffer immediatly</param>
		public void SetLayerVisible(int ind, bool val, bool detInvalidate) {
			((CADLayer)converter.Layers[ind]).Visible = val;
			// Passing false lets a caller change several layers and then clear the buffer once
			// with ClearBuffer.
			if(detInvalidate) 
				this.ClearBuffer();
		}
		
		/// <summary>
		/// Setting layer freeze status
		/// </summary>
		/// <param name="ind">Layer index</param>
		/// <param name="val">Set freeze</param>
		/// <param name="detInvalidate">Update or not picture buffer immediatly</param>
		public void SetLayerFreeze(int ind, bool val, bool detInvalidate) {
			((CADLayer)converter.Layers[ind]).Frozen = val;
			if(detInvalidate) this.ClearBuffer();
		}
		
		/// <summary>
		/// Setting layer color
		/// </summary>
		/// <param name="ind">Layer index</param>
		/// <param name="val">Layer color</param>
		/// <param name="detInvalidate">Update or not picture buffer immediatly</param>
		public void SetLayerColor(int ind, Color val, bool detInvalidate) {
			((CADLayer)converter.Layers[ind]).Color = val;
			if(detInvalidate) this.ClearBuffer();
		}
		
		private void OnBeforeRead(object sender) {
			 this.NotifyProgress(ProgressStage.Starting);
		}

		private void OnAfterRead(object sender) {
			if (ProgressEvent == null) {
				return;
			}
			this.NotifyProgress(ProgressStage.Ending);
		}

		internal void OnRead(object sender) {
			 this.NotifyProgress(ProgressStage.Running);
		}

		private void NotifyProgress(ProgressStage FOper) { 
			if(this.ProgressEvent == null) 
				return;
		}
		
		private void OnProgressChanged(object sender, ProgressStage FOper, byte FPosiE, bool fUsrCoor, DRect FBox, String CodeString) 
		{		
		}

		private void OnEntityCreated(object sender) {
		}

		/// <summary>
		/// Uses the entity type's numeric value as an index into Painter.eventHandlers; a value of
		/// -1 or above 41 gets no handler.
		/// </summary>
		protected void AttachDrawEvent(CADEntity ent) {
			int i = (int)ent.EntType;
			if (((i != -1) && (i <= 41))) {
				ent.DrawEvent +=Painter.eventHandlers[i];
			}
		}
		
		#endregion

		/// <summary>
		/// Factory hook called from the constructor; subclasses return their own converter type.
		/// </summary>
		protected virtual CADConverter CreateConverter() {
			return new CADConverter();
		}

		#region Conversions
		public virtual void DrawACISEntity(object sender) {
		}

		/// <summary>
		/// Maps a drawing point to screen pixels through the painter; Point.Empty without a
		/// painter.
		/// </summary>
		public virtual Point GetPoint(DPoint P) {
		    	if (aRenderer != null) {
		    		return aRenderer.ToScreenPoint(P);
		    	}
		    	return Point.Empty;
		}

		private double NormalizeAngle(ref double FAngle) {
			while (FAngle < 0) {
				FAngle = FAngle + 360;
			}
			return FAngle;
		}

		private bool HasElevation(DPoint FPoint, DPoint FStartPoint) {
			return (FPoint.Z + Convert.ToInt32(IsPointValid(FStartPoint)) * FStartPoint.Z) != 0;
		}

		private void CalcInsertClipDistance(int arrPos, DRect FInsBoundRect, CADMatrix tempMat, ArrayList insClipDists, ref double i, ref double insClipDist) {
			int FExtTrans;
			DPoint P0 = tempMat.PtXMat(new DPoint(FInsBoundRect.left, FInsBoundRect.bottom,
					FInsBoundRect.z1));
			DPoint P1 = tempMat.PtXMat(FInsBoundRect.BottomRight);
			i = DPoint.Distance(P0, P1);
			FExtTrans = (int)Math.Floor(i);
			insClipDist = insClipDist + i - FExtTrans;
			if(insClipDist > 0.99) {
				FExtTrans = FExtTrans + 1;
				insClipDist = insClipDist - 1;
			}
			insClipDists[arrPos] = FExtTrans;
		}

		private bool IsNonUniformMatrix(CADMatrix Matrix) {
			bool Result = (Matrix[0, 0] <= 0.000001) || (Matrix[1, 1] >= 0.000001);
			if(Result) {
				return Result;
			}
			double j;
			if((Math.Abs(Matrix[1, 1])) > 0.000001) {
				j = Math.Abs(Matrix[0, 0] / Matrix[1, 1]);
				Result = Math.Abs(j - 1) > 0.15;
			}
			else {
				Result = (Math.Abs(Matrix[0, 0])) > ( 0.000001);
			}
			if(Result) {
				return Result;
			}
			for(int i = 0; i <= 1; i++) 
			{
				for(int k = 0; k <= 2; k++) 
				{
					if(i != k) 
					{
						Result = (Math.Abs(Matrix[i, k])) > 0.000001;
						if(Result) {
							return Result;
						}
					}
				}
			}
			return Result;
		}

		private bool IsPointValid(DPoint point) {
			return point.X != -9.382356058112E+13 && (point.Y != -9.382356058112E+13);
		}

		private bool HasTextElevation(CADText FText) {
			return (FText.Point.Z + Convert.ToInt32(IsPointValid(FText.Point1)) * FText.Point1.Z) != 0;
		}

		/// <summary>
		/// Drops the painter's cached picture so the next Draw renders from the entities again;
		/// many display setters call this after changing settings.
		/// </summary>
		public void ClearBuffer() {
			if (this.aRenderer != null) {
				this.Painter.ClearBuffer();
			}
		}

		/// <summary>
		/// Shrinks CADConst.MaxViewRect to the drawing's aspect ratio. With a drawing 200 by 100
		/// (ai = 2) and a square maximum of side S (aj = 1), aj is below ai, so the height becomes
		/// S / 2 and the width stays S.
		/// </summary>
		internal DRect MaxSize {
			get {
				double ai = AbsWidth/AbsHeight;
				DRect ao = CADConst.MaxViewRect;
				double aj = ao.Width/ao.Height;
				if (aj > ai) {
					ao.Width = ao.Height * ai;
				}
				else {
					if ((aj < ai) ) {
						ao.Height = ao.Width/ai;
					}
				}
				return ao;
			}
		}

		/// <summary>
		/// Points the painter at this image before drawing; control is not used.
		/// </summary>
		public void Draw(Graphics gr, RectangleF Rect, Control control) {
			this.Painter.Image = this;
			this.Painter.Draw(gr, Rect);
		}

		public void Draw(Graphics gr, RectangleF Rect) {
			this.Painter.Image = this;
			// Renders only in GDI+ output mode; in any other mode the call draws nothing.
			if (this.GraphicsOutMode == DrawGraphicsMode.GDIPlus) {
				this.Draw(gr, Rect, null);
			}
		}
		
		/// <summary>
		/// Divides two device capabilities of the graphics' device context and stores the ratio.
		/// The HDC is released straight after reading, since the Graphics cannot be used while its
		/// HDC is held.
		/// </summary>
		public void SetNewMMToPixel(Graphics val) {
			IntPtr dc = val.GetHdc();
			mmToPixel = (float)Extensions.WinApiModule.GDIApi.GetDeviceCaps(dc, 4)/(float)Extensions.WinApiModule.GDIApi.GetDeviceCaps(dc, 8);
			val.ReleaseHdc(dc);
		}
		
		private void HandleUnsupported(object sender) { 
			throw new Exception("The method or operation is not implemented.");
		}

		private Bitmap RenderToBitmap(DRect R, Rectangle FR) {
			Bitmap image = new Bitmap(FR.Width, FR.Height);
			Graphics tg = Graphics.FromImage(image);
			tg.FillRectangle(new SolidBrush(Color.FromArgb(Painter.Settings.BackgroundColor)), 0, 0, image.Width, image.Height);
			this.Draw(tg, new Rectangle(
				(int)R.left - FR.Left, (int)R.top - FR.Top, (int)R.Width + (int)R.left, (int)R.Height + (int)R.top),
				null);
			return image;
		}

		private Bitmap RenderToBitmap(DRect R, Rectangle FR, PixelFormat pixelFormat) {
			Bitmap image = this.CreateBitmap(new DRect(0, 0, FR.Width, FR.Height), pixelFormat);
			Graphics tg = Graphics.FromImage(image);
			tg.FillRectangle(new SolidBrush(Color.FromArgb(Painter.Settings.BackgroundColor)), 0, 0, image.Width, image.Height);
			this.Draw(tg, new Rectangle(
				(int)R.left - FR.Left, (int)R.top - FR.Top,
				(int)R.Width + (int)R.left, (int)R.Height + (int)R.top), null);
			Bitmap buf = ConvertPixelFormat(image, pixelFormat);
			return buf;
		}

		#region CalculateDistance()
		/// <summary>
		/// Returns absolute height
		/// </summary>
		public virtual double AbsHeight
		{
			// Includes margins and padding, because the min and max fields do.
			get { return maxY - minY; }
		}

		/// <summary>
		/// Returns absolute width
		/// </summary>
		public virtual double AbsWidth
		{
			get { return maxX - minX; }
		}
       
		/// <summary>
		/// Returns absolute depth
		/// </summary>
		public virtual double AbsDepth
		{
			get { return maxZ - minZ; }
		}
        
		/// <summary>
		/// Gets the RealImagePoint
		/// </summary>
		/// <param name="P"></param>
		/// <returns></returns>
		public virtual DPoint GetRealImagePoint(DPoint P)
		{
			// Applies the converter's view transform first and imageMatrix second.
			return imageMatrix.PtXMat(converter.viewTransform.PtXMat(P));
		}

		private void ExpandBox(ref DRect VP, double x, double y, double z, CADMatrix Matrix) 
		{
			VP.Expand(Matrix.PtXMat(new DPoint(x, y, z)));
		}

		/// <summary>
		/// Transforms all eight corners of the box and grows a rectangle around them, so VP becomes
		/// the axis-aligned bounds of the transformed box.
		/// </summary>
		internal void TransformBox(ref DRect VP, CADMatrix Matrix) {
			DRect bufVP = DRect.BadRect;
			this.ExpandBox(ref bufVP, VP.left, VP.top, VP.z1, Matrix);
			this.ExpandBox(ref bufVP, VP.left, VP.top, VP.z2, Matrix);
			this.ExpandBox(ref bufVP, VP.left, VP.bottom, VP.z1, Matrix);
			this.ExpandBox(ref bufVP, VP.left, VP.bottom, VP.z2, Matrix);
			this.ExpandBox(ref bufVP, VP.right, VP.top, VP.z1, Matrix);
			this.ExpandBox(ref bufVP, VP.right, VP.top, VP.z2, Matrix);
			this.ExpandBox(ref bufVP, VP.right, VP.bottom, VP.z1, Matrix);
			this.ExpandBox(ref bufVP, VP.right, VP.bottom, VP.z2, Matrix);
			VP = bufVP;
		}
		#endregion
		
		/// <summary>
		/// Recomputes bounds for the current layout with the layout transform applied;
		/// CurrentLayout must be set.
		/// </summary>
		public void RefreshCurrentLayout() {
			this.SetViewBox(CurrentLayout.Box, true);
		}
		
		internal void SetViewBox(DRect Extents, bool det)
		{
			// A bad input box falls back to the unit rectangle, with no margins applied.
			if(DRect.IsBadRect(Extents)) 
			{
				pureExtents = DRect.UnitRect();
				maxX = pureExtents.right;
				maxY = pureExtents.top;
				maxZ = pureExtents.z2;
				minX = pureExtents.left;
				minY = pureExtents.bottom;
				minZ = pureExtents.z1;
				this.UpdateExtents();
				return;
			}
			DRect VP = Extents;
			// The centre comes from the untransformed box.
			centerPoint.X = 0.5*(VP.right+VP.left);
			centerPoint.Y = 0.5*(VP.top+VP.bottom);
			centerPoint.Z = 0.5*(VP.z1+VP.z2);
			// With det the box is replaced by the bounds of its eight corners under
			// GetLayoutMatrix, which needs currentLayout set.
			if(det) 
				this.TransformBox(ref VP, this.GetLayoutMatrix());
			// Until the bounds are set below, minX and minY hold the margin widths, not
			// coordinates; they stay 0 when margins are off.
			minX = 0.0;
			minY = 0.0;
			pureExtents = VP;
			if(!this.IsWithoutMargins) 
			{
				switch (this.BorderType)
				{
				// Ratio example: a box 100 wide and 50 high with BorderSize 0.125 gives margins of
				// 12.5 and 6.25.
				case CADBorderType.Ratio:
					minX = (double)((VP.right-VP.left)*this.BorderSize);
					minY = (double)((VP.top-VP.bottom)*this.BorderSize);
					break;
				case CADBorderType.Global:
					minX = (double)(Math.Abs(this.BorderSize));
					minY = (double)(Math.Abs(this.BorderSize));
					break;
				}
				// A margin of at most 1e-7, as from a flat box under Ratio, becomes 1, so a zero
				// span still ends up 2 units wide.
				if(minX <= 0.1E-6f) 
					minX = 1;
				if(minY <= 0.1E-6f) 
					minY = 1;
			}
			// The transform can itself yield a bad box; then the unit-rectangle fallback applies
			// and the margins are dropped.
			if(DRect.IsBadRect(VP)) 
			{
				pureExtents = DRect.UnitRect();
				maxX = pureExtents.right;
				maxY = pureExtents.top;
				maxZ = pureExtents.z2;
				minX = pureExtents.left;
				minY = pureExtents.bottom;
				minZ = pureExtents.z1;
			} 
			else 
			{
				// Continuing the example with the box at 0..100 by 0..50: X runs -12.5..112.5 and
				// Y -6.25..56.25, while Z keeps the raw depth with no margin.
				maxX = VP.right + minX;
				maxY = VP.top + minY;
				maxZ = VP.z2;
				minX = VP.left - minX;
				minY = VP.bottom - minY;
				minZ = VP.z1;
			}
			paddingX = 0;
			paddingY = 0;
			// FWorkHeight holds the X span and FWorkWidth the Y span. X is padded when its span is
			// zero or Y exceeds 16 times X; otherwise Y in the mirrored case, so the padded span
			// equals the other. Example: X span 2 and Y span 100 give paddingX = 49 on each side,
			// making X 100 wide.
			if (resizeDisproportionateDrawing) 
			{
				double FWorkHeight = Math.Abs(maxX - minX);
				double FWorkWidth = Math.Abs(maxY - minY);
				if ((FWorkHeight != 0 && FWorkWidth/FWorkHeight > 16) || FWorkHeight == 0) 
				{
					paddingX = (FWorkWidth - FWorkHeight)/2;
					minX = minX - paddingX;
					maxX = maxX + paddingX;
				} 
				else if ((FWorkWidth != 0 && FWorkHeight/FWorkWidth > 16) || FWorkWidth == 0) 
				{
					paddingY = (FWorkHeight - FWorkWidth)/2;
					maxY = maxY + paddingY;
					minY = minY - paddingY;
				}
			}
			// extents and viewScale are rebuilt from the final min/max values.
			this.UpdateExtents();
		}

		/// <summary>
		/// A model layout composes the converter's view transform with the layout transform; paper
		/// layouts use their own transform only. Needs currentLayout non-null.
		/// </summary>
		internal CADMatrix GetLayoutMatrix() {
			if (this.currentLayout.IsModel) {
				return CADMatrix.MatXMat(this.converter.viewTransform, this.currentLayout.transform);
			} else {
				return this.currentLayout.transform;
			}
		}

		/// <summary>
		/// dx ends as the larger span and dy the smaller, each forced to 1e-20 if zero so the
		/// divisions stay finite. A larger span under 10 gives viewScale 10. Example: spans 1000
		/// and 200 with scaleBase 0 give a quotient of 0, raised to 1, which is below the cap 32767
		/// / 1000 = 32.767.
		/// </summary>
		private void UpdateExtents() {
			extents = new DRect(minX, maxY, minZ, maxX, minY, maxZ);
			double dx = AbsWidth;
			double dy = AbsHeight;
			if (dx < dy) {
				double z = dx;
				dx = dy;
				dy = z;
			}
			if (dy == 0) {
				dy = 1E-20;
			}
			if (dx == 0) {
				dx = 1E-20;
			}
			if (dx < 10) {
				viewScale = 10;
				return;
			}
			dx = 32767 / dx;
			viewScale = scaleBase / dy;
			if (viewScale < 1) {
				viewScale = 1;
			}
			if (viewScale > dx) {
				viewScale = dx;
			}
		}

		/// <summary>
		/// Deletes the temporary copy made by LoadFromFile; exceptions from Delete still reach the
		/// caller.
		/// </summary>
		private void DeleteTempFile(FileInfo buffFile) {
			try {
				if (buffFile != null)
					buffFile.Delete();
			} finally {
				buffFile = null;
			}
		}

		/// <summary>
		/// Records the directory, puts the file's folder at the front of the SHX font search path,
		/// opens a reader and hands its base stream to LoadFromStream. If opening throws an
		/// IOException, such as a sharing violation, the file is copied to the temp folder and read
		/// from there, and the copy is deleted afterwards. Every exception is swallowed, so the
		/// caller gets no signal of a failed load.
		/// </summary>
		public virtual void LoadFromFile(string path) {
			StreamReader sr = null;
			FileInfo buffFile = null;
			bool isLoaded = false;
			try {
				LastLoadedFilePath = Path.GetDirectoryName(path);
				// Cuts the path after its last backslash, keeping the separator, so that folder is
				// searched before the others.
				this.Converter.SHXFonts.SearchPath.Insert(0, path.Substring(0, path.LastIndexOf('\\') + 1));
				this.converter.Source = path;
				sourceFile = new FileInfo(path);
				try {
					sr = this.CreateReader(sourceFile.FullName);
					isLoaded = true;
				} catch (Exception exc) {
					if (exc is IOException) {
						buffFile = null;
						try {
							string tempPath = Path.GetTempPath();
							// The copy keeps the original file name in the temp folder and
							// overwrites any file already there.
							string newFilePath = tempPath + sourceFile.Name;
							buffFile = sourceFile.CopyTo(newFilePath, true);
							sr = this.CreateReader(buffFile.FullName);
							isLoaded = true;
						} catch (Exception) {
							if (buffFile != null) {
								this.DeleteTempFile(buffFile);
							}
						}
					}
				}

				try {
					if (isLoaded) {
						this.LoadFromStream(sr.BaseStream);
					}
				} catch (Exception) {
				}
			} catch {
			} finally {
				// The reader is disposed and any temp copy removed whether or not loading
				// succeeded.
				CADConst.DisposeObject(sr);
				sr = null;
				if (buffFile != null) {
					this.DeleteTempFile(buffFile);
				}
			}
		}

		/// <summary>
		/// Adds rotated gray texts in a grid whose steps are one fifth of the drawing's width and
		/// height, starting at minX and minY. For a 100 by 50 drawing the steps are 20 and 10 and
		/// the text height 100 / 70, about 1.43. The texts become entities of the current layout,
		/// so they show in every later draw and export.
		/// </summary>
		internal static void DrawWatermark(CADImage im) {
			double FOperScreenH = im.AbsHeight;
			double FOperScreenW = im.AbsWidth;

			double YStep = FOperScreenH/5;
			double XStep = FOperScreenW/5;
			double FOperFontHeight = FOperScreenW/70;

			for (double operY = im.minY; operY < im.maxY; operY = operY + YStep) {
				for (double operX = im.minX; operX < im.maxX; operX = operX + XStep) {
					AddWatermarkText(operX, operY, 0, FOperFontHeight, 45, "Trial version", im);
				}
			}
		}

		/// <summary>
		/// Builds a text entity with an Arial style, moves its insertion point down and left by the
		/// height, and registers it with the converter before and after adding it to the current
		/// layout.
		/// </summary>
		private static void AddWatermarkText(double Left, double Top, double Z, double H, float Angle, string BaseElemType, CADImage Im) {
			DPoint Pos = new DPoint(Left, Top, Z);
			PatternText FElem = new PatternText();
			CADStyle FStyle = new CADStyle();
			FStyle.Name = "Arial";
			FStyle.FontName = "Arial.ttf";
		       
			FElem.Style = FStyle;
			FElem.Color = Color.LightGray;
			FElem.Point = new DPoint(Pos.X - H, Pos.Y - H, Pos.Z);
			FElem.Height = H;
			FElem.Rotation = Angle;
			FElem.Text = BaseElemType;
			FElem.LineWeight = 0.1;

			Im.Converter.Loads(FElem);
			Im.CurrentLayout.Entities.Add(FElem);
			Im.Converter.OnCreate(FElem);
		}

		/// <summary>
		/// Load file
		/// </summary>
		/// <param name="path">File path</param>
		private StreamReader CreateReader(string path) {
			// The reader is stored in converter.fileReader as well as returned, so the caller and
			// the converter share one object.
			Encoding curEncoding;

			//выбор кодировки

			if (CADConverter.CurrentCodePage == 0) {
				curEncoding = Encoding.Default;
			} else {
				curEncoding = Encoding.GetEncoding(CADConverter.CurrentCodePage);
			}
			converter.fileReader = new StreamReader(path, curEncoding);
			return converter.fileReader;
		}

		/// <summary>
		/// Copies the whole stream into memory, checks for the binary DXF header and then reads.
		/// Text DXF is read twice: once with the configured code page to get the header, then from
		/// the start with the encoding that header implies. The view state and extents are then
		/// taken from the converter. All exceptions are swallowed.
		/// </summary>
		public virtual void LoadFromStream(Stream str) {
			MemoryStream ms = null;
			byte[] Buf = null;
			Encoding curEncoding = null;
			try {
				//prepare data to read file
				if (CADConverter.CurrentCodePage == 0) {
					curEncoding = Encoding.Default;
				} else {
					curEncoding = Encoding.GetEncoding(CADConverter.CurrentCodePage);
				}
				// The stream must report its Length; a failure here leaves Buf null, and the
				// method returns without reading.
				Buf = new byte[str.Length];
				str.Read(Buf, 0, Buf.Length);
				ms = new MemoryStream(Buf, false);
				converter.fileReader = new StreamReader(ms, curEncoding);
			} catch {
				Buf = null;
			} finally { 
				curEncoding = null; 
			}
			
			try {
				//read file
				if (Buf == null) {
					return;
				}
				int aaV = 0;
				DxfReader hx = null;
				// The check leaves the position after the 22-byte header for binary files and at
				// the start otherwise; startPos records it.
				bool fET = IsBinaryDxfHeader(converter.fileReader, ref aaV);
				long startPos = converter.fileReader.BaseStream.Position;
				if (fET) {
					hx = new BinaryDxfReader(converter, aaV);
				} else {
					hx = new DxfReader(converter, converter.fileReader);
				}
				
				try {
					if (fET) {
						converter.fileReader.BaseStream.Position = startPos; 
					} else {
						// The first pass reads only the header, which supplies the version and
						// code page; the converter is then reinitialized and the reader and stream
						// rebuilt over the same bytes.
						hx.ReadHeader();
						converter.Reinitialize();
						CADConst.DisposeObject(hx);
						CADConst.DisposeObject(ms);
						hx = null;
						ms = null;
						ms = new MemoryStream(Buf, false);
						// Header version 8 and above is decoded as UTF-8; older files use the
						// header's code page, falling back to ASCII when Encoding.GetEncoding
						// rejects it.
						if (converter.HeadStruct.Version >= 8) {
							converter.fileReader = new StreamReader(ms, Encoding.UTF8);
						} else {
							try {
								converter.fileReader = new StreamReader(ms, Encoding.GetEncoding(converter.HeadStruct.CodePage));
							} catch (Exception) {
								converter.fileReader = new StreamReader(ms, Encoding.ASCII);
							}
						}
						hx = new DxfReader(converter, converter.fileReader);
					}
					
					// Full read, then the view port and angle are copied, and GetExtents sets the
					// current layout and bounds.
					hx.ReadFile();
					this.CopyViewState(converter);
					this.GetExtents();
				} catch (Exception) {
				} finally {
					CADConst.DisposeObject(ms);
					CADConst.DisposeObject(hx);
					hx = null;
					ms = null;
					// Runs after every read attempt, including a failed one.
					this.ShowEvaluationNotice();
					if (Protection.licenseState <= 0) {
						DrawWatermark(this);
					}
				}
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Get extents
		/// </summary>
		public void GetExtents() {
			// Lets the converter compute extents, then assigns the layout again so the setter
			// reruns SetViewBox; the first layout is taken when none is current, so at least one
			// layout must exist.
			converter.DoExtents();
			if (currentLayout == null) {
				CurrentLayout = converter.Layouts[0];
			}
			else {
				CurrentLayout = currentLayout;
			}
		}

		#region Просмотр чертежа
		internal virtual void OnLoadComplete() {
		}

		// метод проверяет задействована ли матрица для чертежей с выворотом
		private bool IsMatrixRotated() {
			if (CADConst.IsMirrored(currentLayout.transform) || CADConst.IsMirrored(converter.viewTransform)) {
				return true;
			} 
			return false;
		}

		/// <summary>
		/// Returns a rectangle fencing off the view window in
		/// which viewpoints by the moment (writing) 
		/// of file (only to these viewpoint it is reference to the
		/// time of writing).
		/// View window in viewpoints are watched just in so it is
		/// called model space.
		/// </summary>
		/// <returns>rectangle fencing off the view window</returns>
		/// 
		/// <example>
		/// Here is an exapmle when executin this function:
		///   DRect box;
		///   box = image.ActiveVPort();
		///   box.left and box.bottom - valyues of a lower left point of the view window
		///   box.right and box.top - values of a top right point of the view window
		/// 
		/// </example>
		public DRect ActiveVPort() { 
			// The view centre is ViewCenterPoint plus ViewTarget; the half height is ViewHeight /
			// 2 and the half width that times ViewAspectRatio. Example: ViewHeight 10, aspect 2
			// and centre (5, 5) give left -5, right 15, top 10, bottom 0, with Z 0.
			CADVPort VPort = Converter.ActiveVPort;
			double ViewWidth = 0.5 * VPort.ViewHeight * VPort.ViewAspectRatio;
			DPoint ViewCenter = VPort.ViewCenterPoint + VPort.ViewTarget;
			return new DRect(
				ViewCenter.X - ViewWidth,
				ViewCenter.Y + 0.5 * VPort.ViewHeight,
				0,
				ViewCenter.X + ViewWidth,
				ViewCenter.Y - 0.5 * VPort.ViewHeight,
				0);
		}
		
		/// <summary>
		/// Copies the converter's VPort and Angle after a read.
		/// </summary>
		internal void CopyViewState(CADConverter Converter) { 
			viewPort = Converter.VPort;
			viewAngle = Converter.Angle;
		}
		#endregion

		/// <summary>
		/// Rotate image around the axis.
		/// </summary>
		/// <param name="Axis">Axis for rotation: ax_X = 0, ax_Y = 1, ax_Z = 2</param>
		/// <param name="Angle">Angle in degrees</param>
		public virtual void Rotate(CADImport.FaceModule.Axes Axis, float Angle) {
			// The rotation calls forward to the painter and do nothing without one.
			if (aRenderer != null) {
				aRenderer.Rotate(Axis, Angle);
			}
		}
		/// <summary>
		/// Load image as X1-view
		/// </summary>
		public void RotDefault() {
			if (aRenderer != null) {
				aRenderer.RotDefault();
			}
		}
		
		/// <summary>
		/// Load image as 3D-view (X1-X4, Y1-Y4, Z1-Z4)
		/// </summary>
		/// <param name="A3DView"></param>
		public virtual void RotToView(CADViewDirection A3DView) {
			if (aRenderer != null) {
				aRenderer.RotToView(A3DView);
			}
		}
		#endregion

		/// <summary>
		/// Save image as metafile
		/// </summary>
		/// <param name="FileName">image file name</param>
		/// <param name="ImgFormat">image format</param>
		/// <param name="aCurRect">rectangle of image in CAD coordinates</param>
		/// <param name="clipRect">rectangle od image to save</param>
		public virtual void SaveToFile(string FileName, ImageFormat ImgFormat, DRect aCurRect, 
			Rectangle clipRect) {
			// The SaveToFile, SaveToStream and SaveImageToClipboard overloads only forward to the
			// painter and do nothing when it is missing.
			if (aRenderer != null) {
				aRenderer.SaveToFile(FileName, ImgFormat, aCurRect, clipRect);
			}
		}

		/// <summary>
		/// Save image as metafile
		/// </summary>
		/// <param name="FileName">image file name</param>
		/// <param name="ImgFormat">image format</param>
		/// <param name="aCurRect"></param>
		/// <param name="pixelFormat"></param>
		/// <param name="clipRect"></param>
		public virtual void SaveToFile(string FileName, ImageFormat ImgFormat, DRect aCurRect, 
			Rectangle clipRect, PixelFormat pixelFormat) {
			if (aRenderer != null) {
				aRenderer.SaveToFile(FileName, ImgFormat, aCurRect, clipRect, pixelFormat);
			}
		}
		
		/// <summary>
		/// Save image as metafile
		/// </summary>
		/// <param name="FileName">image file name</param>
		/// <param name="ImgFormat">image format</param>
		/// <param name="curRect">rectangle of image in CAD coordinates</param>
		public virtual void SaveToFile(string FileName, ImageFormat ImgFormat, DRect curRect) {
			if (aRenderer != null) {
				// Passes an empty clip rectangle and a null Graphics to the painter's wider
				// overload.
				aRenderer.SaveToFile(FileName, ImgFormat, curRect, new RectangleF(), (Graphics)null);
			}
		}
		/// <summary>
		/// Save image as metafile
		/// </summary>
		/// <param name="FileName">image file name</param>
		/// <param name="ImgFormat">image format</param>
		/// <param name="curRect">rectangle of image in CAD coordinates</param>
		/// <param name="pixelFormat">Pixel format</param>
		public virtual void SaveToFile(string FileName, ImageFormat ImgFormat, DRect curRect, 
			PixelFormat pixelFormat) {
			if (aRenderer != null) {
				aRenderer.SaveToFile(FileName, ImgFormat, curRect, pixelFormat, new RectangleF(), (Graphics)null);
			}
		}
		
		#region SaveToStream
		/// <summary>
		/// Save image as metafile to stream
		/// </summary>
		/// <param name="aSt">image stream</param>
		/// <param name="ImgFormat">image format</param>
		/// <param name="curRect">rectangle of image in CAD coordinates</param>
		public virtual void SaveToStream(Stream aSt, ImageFormat ImgFormat, DRect curRect) {
			if (aRenderer != null) {
				aRenderer.SaveToStream(aSt, ImgFormat, curRect);
			}
		}

		/// <summary>
		/// Save image as metafile
		/// </summary>
		/// <param name="str">image stream</param>
		/// <param name="ImgFormat">image format</param>
		/// <param name="aCurRect">rectangle of image in CAD coordinates</param>
		/// <param name="clipRect">rectangle of image</param> 
		public virtual void SaveToStream(Stream str, ImageFormat ImgFormat, DRect aCurRect, 
			Rectangle clipRect) {
			if (aRenderer != null) {
				aRenderer.SaveToStream(str, ImgFormat, aCurRect, clipRect);
			}
		}

		/// <summary>
		/// Save image as metafile
		/// </summary>
		/// <param name="str">image stream</param>
		/// <param name="ImgFormat">image format</param>
		/// <param name="aCurRect">rectangle of image in CAD coordinates</param>
		/// <param name="clipRect">rectangle of image</param> 
		/// <param name="pixelFormat"></param>
		public virtual void SaveToStream(Stream str, ImageFormat ImgFormat, DRect aCurRect, 
			Rectangle clipRect, PixelFormat pixelFormat) {
			if (aRenderer != null) {
				aRenderer.SaveToStream(str, ImgFormat, aCurRect, clipRect, pixelFormat);
			}
		}

		/// <summary>
		/// Save image as metafile to stream
		/// </summary>
		/// <param name="aSt">image stream</param>
		/// <param name="ImgFormat">image format</param>
		/// <param name="curRect">rectangle of image in CAD coordinates</param>
		/// <param name="pixelFormat">Pixel format</param>
		public virtual void SaveToStream(Stream aSt, ImageFormat ImgFormat, DRect curRect, 
			PixelFormat pixelFormat) {
			if (aRenderer != null) {
				aRenderer.SaveToStream(aSt, ImgFormat, curRect, pixelFormat);
			}
		}
		#endregion
		
		#region SaveImageToClipboard (SaveImage part)
		/// <summary>
		/// Save image as metafile to clipboard
		/// </summary>
		/// <param name="curRect">rectangle of image in CAD coordinates</param>
		public virtual void SaveImageToClipboard(DRect curRect) {
			if (aRenderer != null) {
				aRenderer.SaveImageToClipboard(curRect);
			}
		}

		/// <summary>
		/// Save image as metafile to clipboard
		/// </summary>
		/// <param name="curRect">rectangle of image in CAD coordinates</param>
		/// <param name="pixelFormat">PixelFormat</param>
		public virtual void SaveImageToClipboard(DRect curRect, PixelFormat pixelFormat) {
			if (aRenderer != null) {
				aRenderer.SaveImageToClipboard(curRect, pixelFormat);
			}
		}

		/// <summary>
		/// Save image as metafile to clipboard
		/// </summary>
		/// <param name="curRect">rectangle of image in CAD coordinates</param>
		/// <param name="clipRect">rectangle of image</param>
		public virtual void SaveImageToClipboard(DRect curRect, Rectangle clipRect) {
			if (aRenderer != null) {
				aRenderer.SaveImageToClipboard(curRect, clipRect);
			}
		}

		/// <summary>
		/// Save image as metafile to clipboard
		/// </summary>
		/// <param name="curRect">rectangle of image in CAD coordinates</param>
		/// <param name="clipRect">rectangle of image</param> 
		/// <param name="pixelFormat"></param>
		public virtual void SaveImageToClipboard(DRect curRect, Rectangle clipRect, PixelFormat pixelFormat) {
			if (aRenderer != null) {
				aRenderer.SaveImageToClipboard(curRect, clipRect, pixelFormat);
			}
		}
		#endregion
		
		#region простой экспорт в формат dxf
		/// <summary>
		/// Saves the drawing as DXF.
		/// </summary>
		/// <param name="fName">Name of the output file.</param>
		/// <param name="handle">The handle.</param>
		/// <param name="aForm">A form.</param>
		public void SaveAsDXF(string fName, IntPtr handle, Form aForm) {
			int autoCADElementNumber = 32765;
			int trinityElementNumber = 640000;
			int elementsNumber = 0;
			double axisLenght;
			System.PlatformID os = System.Environment.OSVersion.Platform;
			// The element budget depends on the platform: 640000 on NT-family systems, 32765
			// otherwise.
			if (os == System.PlatformID.Win32NT) {
				// Windows NT/2000 
				elementsNumber = trinityElementNumber;
			} else {
				//Windows 95/98
				elementsNumber = autoCADElementNumber;
			}
			//find correct scale
			double ratio = AbsWidth / AbsHeight;
			if (ratio <= 1d) {
				axisLenght = AbsHeight;
			} else {
				axisLenght = AbsWidth;
			}
			//round number to samples: 1, 10, 100 ---
			axisLenght = axisLenght / elementsNumber;
			// The larger side divided by the budget becomes a power of ten: characters are copied
			// up to the first one that is neither the separator nor '0', that digit becomes '1',
			// and the result is multiplied by 10. Example on NT with a 1000 by 500 drawing: 1000 /
			// 640000 = 0.0015625 gives "0.001", so axisLenght is 0.01 and koef 100.
			string buf = axisLenght.ToString("N20",CADConst.NumberFormat);
			string buf1 = "";
            
			for(int i=0; i<buf.Length;i++){
				if (buf[i].ToString() != CADConst.NumberFormat.CurrencyDecimalSeparator && buf[i] != '0')
				{
					buf1 = buf1 + '1';
					break;
				}

				buf1 = buf1 + buf[i];
			}

			axisLenght = Convert.ToDouble(buf1, CADConst.NumberFormat) * 10;
			double koef = 1 / axisLenght;  //scale factor
			double hM;
			double hW;
			// Continuing, hW = 100 * 1000 = 100000 and hM = 100000 / 2 = 50000, the integer bounds
			// of the recorded metafile.
			if (ratio <= 1d) {
				hM = koef * AbsHeight;
				hW = hM * ratio;
			} else {
				hW = koef * AbsWidth;
				hM = hW / ratio;
			}

			DRect r = this.pureExtents;
			// The offsets carry the scaled left and top of the unbordered extents and reach the
			// exporter through its static fields, set just before SaveAsDxf.
			float offsetX = (float)Math.Round(koef * r.left);
			float offsetY = (float)Math.Round(koef * r.top);
			Rectangle bounds = new Rectangle(0, 0, (int)hW, (int)hM);
			MetafileRecorder cadObj;
			try {
				// The drawing is recorded into a metafile through the normal Draw path, the
				// metafile Graphics is disposed to finish recording, and the recorder then writes
				// the DXF. Any failure shows a message box instead of throwing.
				cadObj = new MetafileRecorder(aForm, EmfType.EmfPlusDual, false);
				this.Draw(cadObj.graphics, bounds, null);
				cadObj.graphics.Dispose();
				CADImport.Export.SimpleCADtoDXF.DXFExport.offsetX = offsetX;
				CADImport.Export.SimpleCADtoDXF.DXFExport.offsetY = offsetY;
				cadObj.SaveAsDxf(handle, fName, bounds);
				cadObj.Close();
			} catch {
				MessageBox.Show("Error export to dxf");
			}
		}
		#endregion

		/// <summary>
		/// Creates bitmap according specified PixelFormat
		/// </summary>
		/// <param name="R"></param>
		/// <param name="pixelFormat"></param>
		/// <returns></returns>
		private Bitmap CreateBitmap(DRect R, PixelFormat pixelFormat) {
			// GDI+ cannot create a Graphics on an indexed bitmap, so indexed formats are drawn
			// into a 32bpp bitmap first and reduced later by ConvertPixelFormat.
			switch (pixelFormat) {
				case PixelFormat.Format1bppIndexed:
				case PixelFormat.Format4bppIndexed:
				case PixelFormat.Format8bppIndexed:
					return new Bitmap((int)R.Width, (int)R.Height, PixelFormat.Format32bppRgb);
				default:
					return new Bitmap((int)R.Width, (int)R.Height, pixelFormat);
			}
		}

		/// <summary>
		/// Converts bitmap to the specified indexed PixelFormat
		/// </summary>
		/// <param name="image"></param>
		/// <param name="pixelFormat"></param>
		/// <returns></returns>
		internal static Bitmap ConvertPixelFormat(Bitmap image, PixelFormat pixelFormat) {
			// Indexed formats go through ColorTable.ConvertPixelFormat; any other format returns
			// the same bitmap.
			switch (pixelFormat) {
			case PixelFormat.Format1bppIndexed:
			case PixelFormat.Format4bppIndexed:
			case PixelFormat.Format8bppIndexed:
				return ColorTable.ConvertPixelFormat(image, pixelFormat);
			}
			return image;
		}

		private double DotProduct(DPoint d1, DPoint d2) {
			return d1.X * d2.X + d1.Y * d2.Y + d1.Z * d2.Z;
		}

		/// <summary>
		/// Transposes in place; for a pure rotation this is its inverse, which GetCADCoords relies
		/// on.
		/// </summary>
		private void TransposeMatrix(CADMatrix Matr) {
			Matr.Transpose();
		}

		/// <summary>
		/// Turns a fraction of the bordered view (0 at its left or bottom edge, 1 at the right or
		/// top) into a fraction of the pure extents. Under Ratio with BorderSize 0.125 and no
		/// padding, f maps to f * 1.25 - 0.125: 0 becomes -0.125, 0.5 stays 0.5 and 1 becomes
		/// 1.125. Padding adds its share of the pure span to the border fraction.
		/// </summary>
		private bool ApplyBorderScale(ref double xScaled, ref double yScaled) {
			double bufH, bufW, bufScale;
			bool res = true;
			if (!IsWithoutMargins) {
				if (BorderType == CADBorderType.Ratio) {
					bufScale = BorderSize + (paddingX != 0 ? paddingX / (pureExtents.right - pureExtents.left) : 0);
					xScaled = xScaled * (1 + 2 * bufScale) - bufScale;
					bufScale = BorderSize + (paddingY != 0 ? paddingY / (pureExtents.top - pureExtents.bottom) : 0);
					yScaled = yScaled * (1 + 2 * bufScale) - bufScale;
				} else if (BorderType == CADBorderType.Global) {
					// Under Global the border fraction is BorderSize over the bordered width minus
					// both borders; with padding it is BorderSize plus padding over the pure
					// width. A zero remaining span, or a border type other than Ratio or Global,
					// returns false, which makes CalcCoords fail.
					bufW = (extents.right - extents.left) - 2 * BorderSize;
					if (bufW != 0) {
						bufScale = BorderSize / bufW;
					} else {
						return false;
					}
					bufScale = paddingX != 0 ? (BorderSize + paddingX) / (pureExtents.right - pureExtents.left) : bufScale;
					xScaled = xScaled * (1 + 2 * bufScale) - bufScale;
					bufH = (extents.top - extents.bottom) - 2 * BorderSize;
					if (bufH != 0) {
						bufScale = BorderSize / bufH;
					} else {
						return false;
					}
					bufScale = paddingY != 0 ? (BorderSize + paddingY) / (pureExtents.top - pureExtents.bottom) : bufScale;
					yScaled = yScaled * (1 + 2 * bufScale) - bufScale;
				} else {
					return false;
				}
			}
			return res;
		}

		/// <summary>
		/// Copies the current layout box into aBox with axes swapped for the view: case 1 puts Z on
		/// the horizontal axis, case 2 puts Z on the vertical axis, and the default copies it
		/// unchanged.
		/// </summary>
		private void GetLayoutBox(int nullCoord, ref DRect aBox) {
			switch (nullCoord) {
				case 1://просмотр спереди
					aBox.left = this.currentLayout.Box.z1;
					aBox.right = this.currentLayout.Box.z2;
					aBox.bottom = this.currentLayout.Box.bottom;
					aBox.top = this.currentLayout.Box.top;
					aBox.z1 = this.currentLayout.Box.left;
					aBox.z2 = this.currentLayout.Box.right;
					break;
				case 2://просмотр сбоку
					aBox.left = this.currentLayout.Box.left;
					aBox.right = this.currentLayout.Box.right;
					aBox.bottom = this.currentLayout.Box.z1;
					aBox.top = this.currentLayout.Box.z2;
					aBox.z1 = this.currentLayout.Box.bottom;
					aBox.z2 = this.currentLayout.Box.top;
					break;
				default:// plan
					aBox.left = this.currentLayout.Box.left;
					aBox.right = this.currentLayout.Box.right;
					aBox.bottom = this.currentLayout.Box.bottom;
					aBox.top = this.currentLayout.Box.top;
					aBox.z1 = this.currentLayout.Box.z1;
					aBox.z2 = this.currentLayout.Box.z2;
					break;
			}
		}

		/// <summary>
		/// Builds the 2D view matrix for the chosen view and returns the size of the box under it.
		/// Cases 1 and 2 take the rows of the layout matrix that match the swapped axes and zero
		/// the depth terms; the default uses the layout matrix itself.
		/// </summary>
		private SizeF CalcPictureSize(ref CADCalcCoordsStruct calcCoords, int nullCoord, ref CADMatrix Matr, ref DRect aBox) {
			calcCoords.nullCoord = nullCoord;
			CADMatrix Matr2 = this.GetLayoutMatrix();
			this.GetLayoutBox(nullCoord, ref aBox);
			switch (nullCoord) {
				case 1:                        //просмотр спереди 
					Matr[0, 0] = Matr2[2, 0];
					Matr[1, 1] = Matr2[1, 1];
					Matr[2, 2] = 0;
					Matr[0, 1] = Matr2[2, 1];
					Matr[0, 2] = 0;
					Matr[1, 0] = Matr2[1, 0];
					Matr[1, 2] = 0;
					Matr[2, 0] = 0;
					Matr[2, 1] = 0;
					break;
				case 2:                        //просмотр сбоку 
					Matr[0, 0] = Matr2[0, 0];
					Matr[1, 1] = Matr2[2, 1];
					Matr[2, 2] = 0;
					Matr[0, 1] = Matr2[0, 1];
					Matr[0, 2] = 0;
					Matr[1, 0] = Matr2[2, 0];
					Matr[1, 2] = 0;
					Matr[2, 0] = 0;
					Matr[2, 1] = 0;
					break;
				default:                        //просмотр план
					CADMatrix ident = new CADMatrix();
					ident.IdentityMat();
					Matr = CADMatrix.MatXMat(Matr2, ident);
					break;
			}
			// The size is the axis-aligned bounds of the rotated rectangle: a 100 by 50 box under
			// a 90-degree rotation (m00 = 0, m10 = ±1, m11 = 0, m01 = ±1) gives width 50 and
			// height 100.
			return new SizeF
			{
				Width = (float) (Math.Abs((aBox.right - aBox.left) * Matr[0, 0])
				                 + Math.Abs((aBox.top - aBox.bottom) * Matr[1, 0])),
				Height = (float) (Math.Abs((aBox.top - aBox.bottom) * Matr[1, 1])
				                  + Math.Abs((aBox.right - aBox.left) * Matr[0, 1]))
			};

		}

		/// <summary>
		/// Returns false without a current layout, with a bad layout box, when ApplyBorderScale
		/// fails or when the picture has no width or height.
		/// </summary>
		private bool CalcCoords(ref CADCalcCoordsStruct calcCoords) {
			if (currentLayout == null) {
				return false;
			}
			if (DRect.IsBadRect(currentLayout.Box)) {
				return false;
			}
			bool res = true;
			double xScaled = calcCoords.xScaled, yScaled = calcCoords.yScaled;
			if (!this.ApplyBorderScale( ref xScaled, ref yScaled))
			{
				return false;
			}
			CADMatrix Matr = new CADMatrix();
			DRect LBox = default(DRect);
			SizeF FPicDrt = CalcPictureSize(ref calcCoords, 0, ref Matr, ref LBox);
			// Starting from the plan view, a layout matrix whose [1,2] or [0,2] entry is ±1 marks
			// a side or front view, and the size is computed again for that view.
			if (Math.Abs(Math.Abs(Matr[1, 2]) - 1) < 0.000001) {
				//просмотр сбоку
				FPicDrt = CalcPictureSize(ref calcCoords, 2, ref Matr, ref LBox);
			} else if (Math.Abs(Math.Abs(Matr[0, 2]) - 1) < 0.000001) {
				//просмотр спереди
				FPicDrt = CalcPictureSize(ref calcCoords, 1, ref Matr, ref LBox);
			}
			//далее вычисление начала координат
			bool fNeedCalcZ = (FPicDrt.Width == 0) || (FPicDrt.Height == 0);
			if (fNeedCalcZ) {
				return false;
			}
			// hM and FSHift_y are how far the depth range widens the picture in X and Y; hD and
			// FSHift0_y are the near depth's share of the widened picture.
			double hM = Math.Abs((LBox.z2 - LBox.z1) * Matr[2, 0]);          //по dz x -
			double FSHift_y = Math.Abs((LBox.z2 - LBox.z1) * Matr[2, 1]);    //по dz y -
			double hD = (LBox.z1 * Matr[2, 0]) / (hM + FPicDrt.Width);
			double FSHift0_y = (LBox.z1 * Matr[2, 1]) / (FSHift_y + FPicDrt.Height);
			calcCoords.realLayoutCenter.X = 0.5 * (LBox.right + LBox.left);
			calcCoords.realLayoutCenter.Y = 0.5 * (LBox.top + LBox.bottom);
			calcCoords.realLayoutCenter.Z = 0;
			// x is measured from the picture centre. With no depth term (Matr[2,0] = 0) it reduces
			// to W * (xScaled - 0.5): W = 100 and xScaled 0.75 give x = 25. A negative depth term
			// also subtracts hM's share of the widened width.
			if (Matr[2, 0] > 0) {
				calcCoords.x = FPicDrt.Width * ((xScaled + hD) * (hM + FPicDrt.Width) / FPicDrt.Width - 0.5);
			} else {
				calcCoords.x = FPicDrt.Width * ((xScaled - hM / (hM + FPicDrt.Width)
				                        + hD) * (hM + FPicDrt.Width) / FPicDrt.Width - 0.5);
			}
			if (Matr[2, 1] > 0) {
				calcCoords.y = FPicDrt.Height * ((yScaled + FSHift0_y) * (FSHift_y + FPicDrt.Height) / FPicDrt.Height - 0.5);
			} else {
				calcCoords.y = FPicDrt.Height * ((yScaled - FSHift_y / (FSHift_y + FPicDrt.Height)
				                         + FSHift0_y) * (FSHift_y + FPicDrt.Height) / FPicDrt.Height - 0.5);
			}
			// rot keeps the view matrix for GetCADCoords, which transposes it.
			calcCoords.rot = Matr;
			return res;
		}

		/// <summary>
		/// Calculate XY coordinates
		/// </summary>
		/// <param name="xScaled"></param>
		/// <param name="yScaled"></param>
		/// <returns></returns>
		public virtual DPoint GetCADCoords(float xScaled, float yScaled) {
			DPoint v0;
			DPoint v2;
			CADCalcCoordsStruct calcCoords;
			calcCoords = new CADCalcCoordsStruct();
			calcCoords.xScaled = xScaled;
			calcCoords.yScaled = yScaled;
			DPoint v4 = new DPoint(0, 0, 0);
			bool res = this.CalcCoords(ref calcCoords);
			if (!res) {
				return v4;
			}
			v0 = new DPoint(0, 0, -(1));
			v2 = calcCoords.rot.PtXMat(new DPoint(0, 0, 1));
			DPoint EqA = new DPoint(calcCoords.x, calcCoords.y, 0);
			DPoint ES3 = new DPoint(0, 0, 0);
			DPoint FPos = new DPoint(ES3.X - EqA.X, ES3.Y - EqA.Y, ES3.Z - EqA.Z);
			double FScale = DotProduct(v2, v0);
			double FAlpha;
			// A view axis lying in the screen plane makes the dot product 0; the point is then
			// used without projection.
			if (FScale != 0) {
				FAlpha = DotProduct(v2, FPos) / FScale;
			} else {
				FAlpha = 0;
			}
			DPoint FPos2 = new DPoint(EqA.X + v0.X * FAlpha, EqA.Y + v0.Y * FAlpha, EqA.Z + v0.Z * FAlpha);
			this.TransposeMatrix(calcCoords.rot);
			DPoint FAuxM = calcCoords.rot.PtXMat(FPos2);
			// Components go back to drawing axes: case 1 fills Y and Z, case 2 X and Z, the plan
			// case X and Y. Plan example with margins off, an identity layout matrix and a box
			// 0..100 by 0..50: xScaled 0.75 and yScaled 0.5 give x = 25, y = 0, hence (75, 25, 0).
			switch (calcCoords.nullCoord) {
				case 1:
					v4.X = 0;
					v4.Y = FAuxM.Y + calcCoords.realLayoutCenter.Y;
					v4.Z = FAuxM.X + calcCoords.realLayoutCenter.X;
					break;
				case 2:
					v4.X = FAuxM.X + calcCoords.realLayoutCenter.X;
					v4.Y = 0;
					v4.Z = FAuxM.Y + calcCoords.realLayoutCenter.Y;
					break;
				default:
					v4.X = FAuxM.X + calcCoords.realLayoutCenter.X;
					v4.Y = FAuxM.Y + calcCoords.realLayoutCenter.Y;
					v4.Z = 0;
					break;
			}
			return v4;
		}

		/// <summary>
		/// Get absolute coordinates
		/// </summary>
		/// <param name="x">x</param>
		/// <param name="y">y</param>
		/// <param name="curRect">rectangle in which image withdrawed</param>
		/// <param name="scale">scaling factor</param>
		/// <param name="pos">image shifting</param>
		/// <returns>X,Y - coordinates </returns>
		public DPoint GetAbsPoint(float x, float y, RectangleF curRect, float scale, PointF pos) {
			// Turns a pixel position into view fractions, x from the left and y flipped so 0 is
			// the bottom. With curRect 400 by 200, scale 1 and pos (0, 0), the pixel (300, 100)
			// gives 0.75 and 0.5.
			float xScaled = (-pos.X + x) / (curRect.Width * scale);
			float yScaled = 1.0f - ((-pos.Y + y) / (curRect.Height * scale));
			return GetCADCoords(xScaled, yScaled);
		}

		/// <summary>
		/// Integer text goes through CADConverter.IntToColor; text that Convert.ToInt32 rejects
		/// yields clByLayer.
		/// </summary>
		internal Color ParseColor(string Value) {
			int TmpColor;
			try {
				TmpColor = System.Convert.ToInt32(Value);
			} catch {
				return CADConst.clByLayer;
			}
			return CADConverter.IntToColor(TmpColor);
		}

		/// <summary>
		/// The base image reports scale 1; subclasses may override it.
		/// </summary>
		internal virtual double GetDefaultScale() {
			return 1;
		}
		#endregion

		#region External XRef, Blocks

		/// <summary>
		/// Passes this image's text and dimension visibility to an xref image before it is
		/// attached.
		/// </summary>
		private void CopyVisibility(object newImage) {
			if (newImage is CADImage) {			
				((CADImage)newImage).TextVisible = this.TextVisible;
				((CADImage)newImage).DimensionsVisible = this.DimensionsVisible;
			}
		}

		/// <summary>
		/// Adds the image as an external reference, then recomputes extents so the bounds include
		/// it.
		/// </summary>
		public void AddScaledDXF(CADImage ACADFile, string AName, DPoint APos, DPoint AScale, float Rotation) {
			this.CopyVisibility(ACADFile);
			converter.AddXRef(ACADFile, AName, APos, AScale, Rotation);
			this.GetExtents();
		}

		/// <summary>
		/// Like AddScaledDXF, but the reference goes into the current layout and the created insert
		/// is returned.
		/// </summary>
		public CADInsert AddScaledDXFEx(CADImage ACADFile, string AName, DPoint APos, DPoint AScale, float Rotation) {
			this.CopyVisibility(ACADFile);
			CADInsert ref_ = converter.AddXRefEx(ACADFile, AName, APos, AScale, Rotation, this.CurrentLayout);
			this.GetExtents();
			return ref_;
		}

		#endregion

		#region ExportToMetafile
		/// <summary>
		/// Save image as metafile
		/// </summary>
		/// <param name="aName">image file name</param>
		/// <param name="aCurRect">rectangle of image in CAD coordinates</param>
		public virtual void ExportToMetafile(string aName, DRect aCurRect) {
			// The metafile exports need Painter to be a CADGraphicsGDI, since GDIPainter is null
			// otherwise.
			this.GDIPainter.ExportToMetafile(aName, aCurRect);
		}

		/// <summary>
		/// Save image as metafile
		/// </summary>
		/// <param name="aName">image file name</param>
		/// <param name="aCurRect">rectangle of image in CAD coordinates</param>
		/// <param name="clipRect">rectangle od image to save</param>
		public virtual void ExportToMetafile(string aName, DRect aCurRect, Rectangle clipRect, bool callGetExtents) {
			this.GDIPainter.ExportToMetafile(aName, aCurRect, clipRect, callGetExtents);
		}

		/// <summary>
		/// Save image as metafile
		/// </summary>
		/// <param name="aName">image file name</param>
		/// <param name="aCurRect">rectangle of image in CAD coordinates</param>
		/// <param name="clipRect">rectangle od image to save</param>
		public virtual void ExportToMetafile(string aName, DRect aCurRect, Rectangle clipRect) {
			// Defaults callGetExtents to true.
			this.ExportToMetafile(aName, aCurRect, clipRect, true);
		}
		#endregion

		private bool SameRgb(Color col1, Color col2) {
			if (col1.R == col2.R && col1.G == col2.G && col1.B == col2.B) {
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Print image
		/// </summary>
		/// <param name="showDialog">show dialog or not</param>
		/// <param name="printing">print or just return printDocument</param>
		/// <param name="printerName">printer name</param>
		public virtual PrintDocument Print(bool showDialog, bool printing, string printerName) {
			// Builds a PrintDocument that prints through OnPrintPage, switching to landscape for
			// drawings wider than tall. With the dialog, printing happens only on OK and when
			// printing is true. Any exception returns null; otherwise the document is returned
			// even when nothing was printed, so callers can preview it.
			PrintDocument Doc = new PrintDocument();
			try {
				if (this.AbsWidth > this.AbsHeight) {
					Doc.DefaultPageSettings.Landscape = true;
				}
				Doc.PrintPage += new PrintPageEventHandler(this.OnPrintPage);
				FDialogPrinting.Document = Doc;
				FDialogPrinting.UseEXDialog = true;
				if (showDialog) {
					if (FDialogPrinting.ShowDialog() == DialogResult.OK) {
						if (printing) {
							FDialogPrinting.Document.Print();
						}
					}
				} else {
					if (printing) {
						// A blank or whitespace name falls back to the first installed printer;
						// with none installed the indexer throws and the method returns null.
						if (printerName != null && printerName.Trim() != string.Empty) {
							Doc.DefaultPageSettings.PrinterSettings.PrinterName = printerName;
						} else {
							Doc.DefaultPageSettings.PrinterSettings.PrinterName = PrinterSettings.InstalledPrinters[0];
						}
						Doc.Print();
					}
				}
				return Doc;
			} catch (Exception) {
				return null;
			}
		}
		
		/// <summary>
		/// Print event handler
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnPrintPage(object sender, PrintPageEventArgs e) {
			// Fits the drawing's aspect ratio inside the page bounds: a page 850 by 1100 (ratio
			// about 0.77) with a drawing ratio of 2 keeps the width 850 and shrinks the height to
			// 425. The drawing is placed at the top left.
			float a4_width, a4_height;
			DRect a4_size;
			double sheetRatio, curRatio;
			a4_width = e.PageBounds.Width;
			a4_height = e.PageBounds.Height;
			a4_size = new DRect(0, 0, a4_width, a4_height);
			sheetRatio = this.AbsWidth / this.AbsHeight;
			curRatio = a4_size.Width / a4_size.Height;
			if (curRatio > sheetRatio) {
				a4_size.Width = a4_size.Height * sheetRatio;
			} else {
				if (curRatio < sheetRatio) {
					a4_size.Height = a4_size.Width / sheetRatio;
				}
			}
			// Colors are forced to black on white for the page and restored in finally; double
			// buffering stays on after printing.
			Painter.Settings.SaveParams();
		  	Painter.Settings.DefaultColor = Color.Black.ToArgb();
		  	Painter.Settings.BackgroundColor = Color.White.ToArgb();
			this.UseDoubleBuffering = true;
			this.printDraw = true;
			try {
				this.Draw(e.Graphics, new RectangleF(0, 0, (float)a4_size.Width, (float)a4_size.Height), null);
			} finally {
				this.printDraw = false;
				Painter.Settings.RestoreParams();
			}
		}

		/// <summary>
		/// Converts a metafile to DXF through MetafileRecorder; the second overload names the
		/// output file.
		/// </summary>
		public void EmfConvertToDXF(string fileName, IntPtr handle) {
			MetafileRecorder.SaveAsDxf(fileName, handle, false);
		}

		public void EmfConvertToDXF(string fileName, IntPtr handle, string outFileName) {
			MetafileRecorder.SaveAsDxf(fileName, handle, outFileName);
		}

		/// <summary>
		/// Change margins visibility
		/// </summary>
		/// <param name="withoutMargins">margin yes or not</param>
		private void SetWithoutMargins(bool withoutMargins) {
			// Turning margins back on selects Ratio, whatever type was set before. Assigning the
			// current layout again reruns SetViewBox with the new border.
			if (withoutMargins) {
				Painter.Settings.BorderType = CADBorderType.None;
			} else {
				Painter.Settings.BorderType = CADBorderType.Ratio;
			}

			if (this.currentLayout != null) {
				this.CurrentLayout = this.currentLayout;
			}
		}

		#region GetLayerInformation
		/// <summary>
		/// Get layer color
		/// </summary>
		/// <param name="ind"></param>
		/// <returns></returns>
		public Color GetLayerColor(int ind) {
			return ((CADLayer)Converter.Layers[ind]).Color;
		}
		#endregion

		#region Marker

		#region public void ClearMarkers()
		/// <summary>
		/// Editing calls return silently when IsProtectionBlocked is true, while the copy, cut and
		/// paste calls throw instead.
		/// </summary>
		public void ClearMarkers() {
			if (IsProtectionBlocked()) {
				return;
			}
			Selector.entityEditor.ClearMarkers();
		}
		#endregion

		#region internal static bool IsProtectionBlocked()
		/// <summary>
		/// Blocked means a positive license state with a code other than the professional one; a
		/// state of zero or below is not blocked here.
		/// </summary>
		internal static bool IsProtectionBlocked() {
			return Protection.licenseCode != CADConst.ProfessionalLicenseCode && Protection.licenseState > 0;
		}
		#endregion

		#region public CADImport.Professional.Marker CurrentMarker

		public CADImport.Professional.Marker CurrentMarker {
			get {
				return Selector.entityEditor.currentMarker;
			}
		}
		#endregion

		#region public bool UndoMode
		/// <summary>
		/// Has no license check; the value lives in the selector's entity editor.
		/// </summary>
		public bool UndoMode {
			get {
				return Selector.entityEditor.undoMode;
			}
			set {
				Selector.entityEditor.undoMode = value;
			}
		}
		#endregion

		#region public void Undo()
		public void Undo() {
			if (IsProtectionBlocked()) {
				return;
			}
			Selector.entityEditor.Undo();
		}
		#endregion

		#region public void Redo()
		/// <summary>
		/// метод отменяет последнее взятое действие Undo()
		/// </summary>
		public void Redo() {
			if (IsProtectionBlocked()) {
				return;
			}
			Selector.entityEditor.Redo();
		}
		#endregion

		#region public int CopyEntities(CADEntityCollection selEnt)
		/// <summary>
		/// method for copying entity or entities selEnt to buffer
		/// </summary>
		/// <param name="selEnt">Entity or entities</param>
		/// <returns>number of copied entities</returns>
		public int CopyEntities(CADEntityCollection selEnt) {
			if (IsProtectionBlocked()) {
				throw new Exception(CADConst.ProtectionMessage);
			}
			if (selEnt != null) {
				// Stores a clone of the collection in the shared buffer and returns its count;
				// null input returns -1 and leaves the buffer as it was.
				EntityBuffer = selEnt.Clone() as CADEntityCollection;
				return selEnt.Count;
			}
			return -1;
		}
		#endregion

		#region public int CopyEntities()
		/// <summary>
		/// method for copying entity or entities to buffer from the Selector
		/// </summary>
		/// <returns>number of copyed entities</returns>
		public int CopyEntities() {
			// Copies the current selection.
			return CopyEntities(Selector.selection);
		}
		#endregion

		#region public int CutEntities(CADEntityCollection selEnt)
		/// <summary>
		/// Cut entity
		/// </summary>
		/// <param name="selEnt">Entity to cut</param>
		/// <returns>number of cut entities</returns>
		public int CutEntities(CADEntityCollection selEnt) {
			if (IsProtectionBlocked()) {
				throw new Exception(CADConst.ProtectionMessage);
			}
			if (selEnt == null) {
				return -1;
			}
			// Copies first, then removes. Removal goes through the editor for selEnt. If that
			// reports failure, each entity of selEnt is taken out of
			// converter.Entities by handle.
			ClearMarkers();
			CopyEntities(selEnt);
			int result = selEnt.Count;
			if (!RemoveEntity(selEnt)) {
				for (int i = 0; i < result; i++) {
					converter.Entities.Remove(selEnt[i].Handle);
				}
			}
			return result;
		}
		#endregion

		#region public int CutEntities()
		/// <summary>
		/// method for cutting entities from Selector
		/// </summary>
		/// <returns>number of cutting entities</returns>
		public int CutEntities() {
			return CutEntities(Selector.selection);
		}
		#endregion

		#region public int PasteEntities()

		/// <summary>
		/// Method for pasting entity for buffer to drawing.
		/// </summary>
		/// <returns>Number of pasted entities</returns>
		public int PasteEntities() {
			// Each buffered entity is rebuilt as a new object of the same runtime type through its
			// parameterless constructor and AssignEntity, loaded, then added to converter.Entities
			// and selected. The buffer is cleared in finally, so a second paste without a new copy
			// adds nothing and returns 0. Any exception, such as a type without a parameterless
			// constructor, returns -1.
			if (IsProtectionBlocked()) {
				throw new Exception(CADConst.ProtectionMessage);
			}
			try {
				CADEntityCollection entBuffer = EntityBuffer;
				CADEntityCollection newEntBuffer = new CADEntityCollection();
				if (entBuffer != null) {
					// The old selection and markers are cleared so that only the pasted entities
					// end up selected.
					Selector.ClearSelection();
					Painter.ClearMarkers();
					for (int i = 0; i < entBuffer.Count; i++) {
						Type type = entBuffer[i].GetType();
						CADEntity bufEnt = Activator.CreateInstance(type) as CADEntity;
						if (bufEnt != null) {
							bufEnt.AssignEntity(entBuffer[i]);
							converter.Loads(bufEnt);
							newEntBuffer.Add(bufEnt);
						}
					}
					AddPastedEntities(newEntBuffer, converter.Entities);
					return newEntBuffer.Count;
				} else {
					return -1;
				}
			} catch {
				return -1;
			} finally {
				EntityBuffer.Clear();
			}
		}
		#endregion

		#region public CADEntityCollection PasteEntitiesExt()
		public CADEntityCollection PasteEntitiesExt() {
			// Any nonzero result, including -1, returns the selector's selection; 0 returns null.
			int re = PasteEntities();
			if (re != 0) {
				return Selector.selection;
			} else {
				return null;
			}
		}

		#endregion

		#region private void AddPastedEntities(CADEntityCollection entCol, object col)

		/// <summary>
		/// Null entries are skipped; each entity is added as a top-level paste.
		/// </summary>
		private void AddPastedEntities(CADEntityCollection entCol, object col) {
			if (entCol != null) {
				CADEntity tempEnt = null;
				for (int kl = 0; kl < entCol.Count; kl++) {
					tempEnt = entCol[kl];
					if (tempEnt != null) {
						AddPastedEntity(tempEnt, true, col);
					}
				}
			}
		}

		/// <summary>
		/// Loads an entity and its dependents. For an insert, or a leader's insert, the block's
		/// entities are processed recursively with det false, so they are loaded but not added to
		/// col or selected, and each attribute is loaded and created. Image entities skip Loads but
		/// still get OnCreate.
		/// </summary>
		private void AddPastedEntity(CADEntity ent, bool det, object col) {
			CADEntity tempEnt;
			CADLayout tempLayout;
			CADInsert tempInsert = null;
			tempInsert = ent as CADInsert;
			if (ent is CADLeader) {
				tempInsert = (ent as CADLeader).Insert;
			}
			if (tempInsert != null) {
				if (tempInsert.blockRef != null) {
					for (int lm = 0; lm < tempInsert.blockRef.Count; lm++) {
						AddPastedEntity(tempInsert.blockRef.Entities[lm], false, col);
					}
				}
				if (tempInsert.Attribs.Count != 0) {
					for (int l = 0; l < tempInsert.Attribs.Count; l++) {
						tempEnt = tempInsert.Attribs[l];
						converter.Loads(tempEnt);
						converter.OnCreate(tempEnt);
					}
				}
			}
			if (!(ent is CADImageEnt)) {
				converter.Loads(ent);
			}
			converter.OnCreate(ent);
			// Only top-level entities are added to col, given a marker, selected and registered as
			// a Create operation. When col is a layout collection, ent is treated as a layout and
			// its entities are processed first.
			if (det) {
				if (col is CADLayoutCollection) {
					tempLayout = ent as CADLayout;
					for (int i = 0; i < tempLayout.Entities.Count; i++) {
						AddPastedEntity(tempLayout.Entities[i], false, col);
					}
					(col as CADLayoutCollection).Add(tempLayout);

				} else if (col is CADEntityCollection) {
					(col as CADEntityCollection).Add(ent);
				}
				Selector.entityEditor.AddMarker(ent);
				Selector.SelectedEntities.Add(ent);
				Selector.DoSelectEntity(ent);
				Selector.entityEditor.RegisterOperation(ent, CADImport.Professional.Operation.Create);
			}
		}

		#endregion

		#region public void SetNewPosEntity(double dx, double dy, double dz, CADEntity ent)
		/// <summary>
		/// Moves one entity by the offset through the entity editor.
		/// </summary>
		public void SetNewPosEntity(double dx, double dy, double dz, CADEntity ent) {
			if (IsProtectionBlocked()) {
				return;
			}
			Selector.entityEditor.MoveEntity(dx, dy, dz, ent);
		}
		#endregion

		#region public void SetNewPosEntitiesExt(double dx, double dy, double dz, Graphics graph)
		public void SetNewPosEntitiesExt(double dx, double dy, double dz, Graphics graph) {
			if (IsProtectionBlocked()) {
				return;
			}
			Selector.entityEditor.MoveEntities(dx, dy, dz, graph, Selector.selection);
		}
		#endregion

		#region public void InvalidateSelectedEntities(Graphics graph)
		public void InvalidateSelectedEntities(Graphics graph) {
			if (IsProtectionBlocked()) {
				return;
			}
			Selector.entityEditor.InvalidateEntities(graph, Selector.selection);
		}
		#endregion

		#region public void InvalidateSelectedEntities(Graphics graph, CADEntityCollection lst)
		public void InvalidateSelectedEntities(Graphics graph, CADEntityCollection lst) {
			if (IsProtectionBlocked()) {
				return;
			}
			Selector.entityEditor.InvalidateEntities(graph, lst);
		}
		#endregion

		#region public void DrawChangeEntity(int dx, int dy, Control control)
		public void DrawChangeEntity(int dx, int dy, Control control) {
			if (IsProtectionBlocked()) {
				return;
			}
			
			Selector.entityEditor.DrawChange(dx, dy, control);
		}
		#endregion

		#region public void ChangePositionSelectedEntity(double dx, double dy, double dz, Graphics graph, bool det, CADEntity sel)
		public void ChangePositionSelectedEntity(double dx, double dy, double dz, Graphics graph, bool det, CADEntity sel) {
			if (IsProtectionBlocked()) {
				return;
			}
			Selector.entityEditor.MoveEntity(dx, dy, dz, graph, det, sel);
		}

		#endregion

		#region public void DrawMoveEntityTrace(int dx, int dy, Control control)
		public void DrawMoveEntityTrace(int dx, int dy, Control control) {
			if (IsProtectionBlocked()) {
				return;
			}
			Selector.entityEditor.DrawMoveTrace(dx, dy, Selector.selection, control);
		}
		#endregion

		#region public void ChangePositionSelectedEntities(double dx, double dy, double dz, Graphics graph, bool det)
		/// <summary>
		/// After the move, DoSelectEntities runs again on the moved selection.
		/// </summary>
		public void ChangePositionSelectedEntities(double dx, double dy, double dz, Graphics graph, bool det) {
			if (IsProtectionBlocked()) {
				return;
			}
			Selector.entityEditor.MoveEntities(dx, dy, dz, graph, det, Selector.selection);
			Selector.DoSelectEntities(Selector.selection);
		}
		#endregion

		#region public void SetNewEntityMarkerPos(double dx, double dy, double dz)
		public void SetNewEntityMarkerPos(double dx, double dy, double dz) {
			if (IsProtectionBlocked()) {
				return;
			}
			Selector.entityEditor.SetMarkerPosition(dx, dy, dz);
		}
		#endregion

		#region public bool RemoveEntity(CADEntity ent)
		/// <summary>
		/// Method for deleting entity from the drawing
		/// </summary>
		/// <param name="ent">entity to delete</param>
		/// <returns>true if succeed</returns>
		public bool RemoveEntity(CADEntity ent) {
			// Not gated by IsProtectionBlocked; CutEntities uses the collection overload's result
			// to decide on its fallback.
			return Selector.entityEditor.RemoveEntity(ent, true);
		}
		#endregion

		#region public bool RemoveEntity()

		/// <summary>
		/// Method for deleting entity from the Selector drawing
		/// </summary>
		/// <returns>true if succeed</returns>
		public bool RemoveEntity() {
			return Selector.entityEditor.RemoveEntities(Selector.selection, true);
		}
		#endregion

		#region public bool RemoveEntity(CADEntityCollection entCollection)
		public bool RemoveEntity(CADEntityCollection entCollection) {
			return Selector.entityEditor.RemoveEntities(entCollection, true);
		}
		#endregion

		#region public void ClearUndoCollection()
		public void ClearUndoCollection() {
			if (IsProtectionBlocked()) {
				return;
			}
			Selector.entityEditor.UndoCollection.Clear();
		}
		#endregion

		#region public void ClearRedoCollection()
		public void ClearRedoCollection() {
			if (IsProtectionBlocked()) {
				return;
			}
			Selector.entityEditor.RedoCollection.Clear();
		}
		#endregion

		#region public void AddToUndoList(CADEntity ent)
		/// <summary>
		/// Registers a Create operation for the entity in the editor; no license check.
		/// </summary>
		public void AddToUndoList(CADEntity ent) {
			Selector.entityEditor.RegisterOperation(ent, CADImport.Professional.Operation.Create);
		}
		#endregion

		#region public PointF DrawSnapTrace(int x, int y, Control control, RectangleF rect)
		/// <summary>
		/// Has the tracker draw its trace for (x, y) on the control and returns the tracker's
		/// screen point; a blocked license gets PointF.Empty.
		/// </summary>
		public PointF DrawSnapTrace(int x, int y, Control control, RectangleF rect) {
			if (IsProtectionBlocked()) {
				return PointF.Empty;
			}
			snapTracker.DrawTrace(x, y, control, this, rect);
			return snapTracker.ScreenPoint;
		}
		#endregion

		#region public void ClearSnapTrace(Control control)
		public void ClearSnapTrace(Control control) {
			if (IsProtectionBlocked()) {
				return;
			}
			snapTracker.ClearTrace(control);
		}
		#endregion

		#region public void RefreshSnapTrace(Control control)
		public void RefreshSnapTrace(Control control) {
			if (IsProtectionBlocked()) {
				return;
			}
			snapTracker.RefreshTrace(control);
		}
		#endregion

		#region public void ClearSnapTrace()
		/// <summary>
		/// Clears only the tracker's bounds rectangle; nothing is redrawn.
		/// </summary>
		public void ClearSnapTrace() {
			if (IsProtectionBlocked()) {
				return;
			}
			snapTracker.BoundsRect = Rectangle.Empty;
		}
		#endregion

		#region public Point SnapScreenPoint
		public Point SnapScreenPoint {
			get {
				if (IsProtectionBlocked()) {
					return Point.Empty;
				}
				return snapTracker.ScreenPoint;
			}
		}
		#endregion

		#region public DPoint SnapRealPoint
		public DPoint SnapRealPoint {
			get {
				if (IsProtectionBlocked()) {
					return DPoint.Empty;
				}
				return snapTracker.RealPoint;
			}
		}
		#endregion

		#region public bool EnableSnap
		public bool EnableSnap {
			get {
				return snapTracker.Enable;
			}
			set {
				if (snapTracker != null) {
					snapTracker.Enable = value;
				}
			}
		}
		#endregion

		#region public bool IsSnapObject

		public bool IsSnapObject {
			get {
				return snapTracker.IsObject;
			}
		}
		#endregion

		#region public DPoint GetRealSnapPoint(CADEntity ent, DPoint point, DRect box)
		/// <summary>
		/// Returns DPoint.Empty when blocked, otherwise the tracker's snap point for the entity
		/// within box.
		/// </summary>
		public DPoint GetRealSnapPoint(CADEntity ent, DPoint point, DRect box) {
			if (IsProtectionBlocked()) {
				return DPoint.Empty;
			}
			return snapTracker.GetSnapPoint(ent, point, box);
		}
		#endregion
		#endregion

		#region Initial new image

		/// <summary>
		/// Initial image from empty CAD file
		/// </summary>
		public void InitialNewImage() {
			// The default new drawing spans 100 by 100.
			InitialNewImage(100, 100);
		}
		/// <summary>
		/// Initial new image from CAD file with viewport setting
		/// </summary>
		/// <param name="x">x of viewport</param>
		/// <param name="y">y of viewport</param>
		public void InitialNewImage(double x, double y) {
			// Creates the sections, then adds a temporary line from (0, y) to (x, 0) so that
			// DoExtents finds an x by y box. It removes the entity at index 0 again and makes the
			// first layout current, so SetViewBox uses that box.
			converter.InitializeSections();
			CADLine newLine = new CADLine();
			newLine.Point = new DPoint(0, y, 0);
			newLine.Point1 = new DPoint(x, 0, 0);
			converter.Loads(newLine);
			converter.Layouts[0].AddEntity(newLine);
			converter.OnCreate(newLine);
			converter.DoExtents();
			converter.Layouts[0].Entities.RemoveAt(0);
			this.CurrentLayout = converter.Layouts[0];
		}
		#endregion

		#region LoadFromWeb(string path)
		/// <summary>
		/// Load image from web
		/// </summary>
		/// <param name="path">path of file to load from web</param>
		/// <returns>true if loaded</returns>
		public virtual bool LoadFromWeb(string path) {
			// Downloads the whole file into memory with the current user's default credentials,
			// then loads it like a local stream. Raster images also receive the path's extension
			// and keep the stream open. true means the download succeeded: LoadFromStream swallows
			// its own errors, so a bad file still returns true.
			Stream stream = null;
			try {
				System.Net.WebClient wb = new System.Net.WebClient();
				wb.Credentials = System.Net.CredentialCache.DefaultCredentials;
				byte[] buffer = wb.DownloadData(path);
				stream = new MemoryStream(buffer);
				if (this is CADRasterImage) {
					((CADRasterImage) this).LoadFromStream(stream, Path.GetExtension(path));
				}
				else {
					this.LoadFromStream(stream);
					// Read through here; a raster image keeps its stream.
					stream.Close();
				}
				return true;
			}
			catch {
				if (stream != null)
					stream.Close();
				return false;
			}
		}
		#endregion
	}
}
