/*
 * Holds the in-memory model of an imported CAD drawing: the tables, blocks and main sections, the
 * named tables (line types, layers, styles, dimension styles, block records, viewports, multiline
 * styles), header variables and a list of layouts in which slot 0 is model space and slot 1 is
 * paper space. The constructor runs SetDefaults, which creates the two starting layouts and calls
 * Initialize to build the sections, and then InitHeadVars. Lookups such as LayerByName,
 * StyleByName and DimensionStyleByName create a missing entry on demand. After reading,
 * OnAfterRead adds default line types and styles and loads each section. DoExtents then loads
 * every layout and drops layouts whose bounds are bad. Loads wraps each entity's Loaded call, and
 * Dispose releases every owned object.
 */
namespace CADImport
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.IO;
	using System.Windows.Forms;
	using System.Runtime.CompilerServices;

	using CADImport.FaceModule;
	using CADImport.Sorting;

	/// <summary>
	/// The converter owns every section and table it creates, and releases them through ReleaseAll,
	/// which runs from both Dispose and Reinitialize.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "The class supports CAD file import.")]
	public class CADConverter : IDisposable
	{
		/// <summary>
		/// Created in SetDefaults and set to null by ReleaseAll, so SHXSettings returns null and
		/// SHXFonts throws once the converter has been disposed.
		/// </summary>
		private SHXFontsParameters shxParameters;
		internal WorkState state = new WorkState();

		public SHXFontsParameters SHXSettings
		{
			get
			{
				return shxParameters;
			}
		}

		private EventHandler afterReadHandler;
		/// <summary>
		/// Occurs at the completion of the reading of a drawing from a file.
		/// </summary>
		public event EventHandler AfterReadEvent
		{
			// Synchronized accessors lock on the converter instance, so subscribing and
			// unsubscribing are serialized with each other and with the other synchronized
			// accessors of this object.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { afterReadHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { afterReadHandler -= value; }
		}

		private bool allArcsAsCurves;
		public bool AllArcsAsCurves
		{
			get {
				return allArcsAsCurves;
			}
			set {
				allArcsAsCurves = value;
			}
		}

		public CADBlock Block
		{
			get {
				// Convert.ToInt32 turns paperSpace into 0 (false) or 1 (true), so this picks the
				// model layout or the paper layout; Entities and GetSection(ConvSection.Entities)
				// both follow this choice.
				return Layouts[Convert.ToInt32(paperSpace)].PaperSpaceBlock;
			}
		}

		public float Angle
		{
			get {
				// Reading ActiveVPort can create a viewport and add it to the viewport table as a
				// side effect.
				return ActiveVPort.ViewTwistAngle;
			}
			set {
				ActiveVPort.ViewTwistAngle = value;
			}
		}

		private bool autoInsert;

		public bool AutoInsert
		{
			get {
				return autoInsert;
			}
			set {
				autoInsert = value;
			}
		}

		public CADEntityCollection Blocks
		{
			get {
				return blocksSection.atg;
			}
		}

		public DPoint VPort
		{
			get {
				return ActiveVPort.ViewDirection;
			}
			set {
				ActiveVPort.ViewDirection = value;
			}
		}

		public CADEntityCollection VPorts
		{
			get {
				return vportsTable.atg;
			}
		}

		/// <summary>
		/// -1 means the index has not been chosen yet; the DefaultLayoutIndex getter picks it the
		/// first time it is read.
		/// </summary>
		private int defaultLayoutIndex;

		public int CodePage
		{
			get {
				return CurrentCodePage;
			}
			set {
				CurrentCodePage = value;
			}
		}

		/// <summary>
		/// Static, so setting CodePage on one converter changes the value seen by every converter
		/// instance.
		/// </summary>
		internal static int CurrentCodePage;

		/// <summary>
		/// Gets or sets the index of the layout that is displayed by default.
		/// </summary>
		public int DefaultLayoutIndex
		{
			get {
				// With layoutMode 0 and two or more layouts, the paper layout at index 1 is
				// chosen; in any other case model space at 0 is chosen. The choice is kept until
				// the setter replaces it.
				if (defaultLayoutIndex == -1) {
					if (layoutMode == 0 && layoutList.Count > 1)
						defaultLayoutIndex = 1;
					else
						defaultLayoutIndex = 0;
				}
				return defaultLayoutIndex;
			}
			set {
				defaultLayoutIndex = value;
			}
		}

		public CADEntityCollection DimensionStyles
		{
			get {
				return dimStylesTable.atg;
			}
		}

		private bool crossoverMatrix;
		public bool IsCrossoverMatrix
		{
			get {
				return crossoverMatrix;
			}
			set {
				crossoverMatrix = value;
			}
		}

		private bool loadXrefs;
		/// <summary>
		/// Gets or sets a value that shows if external references must be loaded.
		/// </summary>
		public bool IsLoadXrefs
		{
			get {
				return loadXrefs;
			}
			set {
				loadXrefs = value;
			}
		}

		private bool hideWipeouts;
		/// <summary>
		/// Gets or sets a value that indicate whether to display wipeouts or not.
		/// </summary>
		public bool IsHideWipeouts
		{
			get {
				return hideWipeouts;
			}
			set {
				hideWipeouts = value;
			}
		}

		private bool hasActiveVPort;
		public bool HasActiveVPort
		{
			get {
				return hasActiveVPort;
			}
			set {
				hasActiveVPort = value;
			}
		}

		private bool paperSpace;
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal bool PaperSpace
		{
			get {
				return paperSpace;
			}
			set {
				paperSpace = value;
			}
		}

		public CADEntityCollection Entities
		{
			get {
				return Block.atg;
			}
		}

		private DRect extents;


		public DRect Extents
		{
			get {
				return extents;
			}
			set {
				extents = value;
			}
		}

		private ImportMode importMode;

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal ImportMode ImportMode
		{
			get {
				return importMode;
			}
			set {
				importMode = value;
			}
		}

		public bool Is3D
		{
			get {
				// A view direction of (0,0,1) gives false; any X or Y component, for example
				// (1,1,1), makes the drawing count as 3D.
				return VPort.X != 0 || VPort.Y != 0;
			}
		}

		public CADEntityCollection Layers
		{
			get {
				// Returns null instead of throwing when no layer table exists; Styles and LTypes
				// follow the same rule.
				if (layersTable != null)
					return layersTable.atg;
				else
					return null;
			}
		}

		internal CADLayoutCollection layoutList;
		public CADLayoutCollection Layouts
		{
			get {
				return layoutList;
			}
		}

		internal double pendingScale;

		public CADEntityCollection ImageDefs
		{
			get {
				return imageDefinitions;
			}
		}

		public int LayoutsCount
		{
			get {
				return layoutList.Count;
			}
		}

		public double LScale
		{
			get {
				return headVars.LScale;
			}
			set {
				headVars.LScale = value;
			}
		}

		public CADEntityCollection LTypes
		{
			get {
				if (lineTypesTable != null)
					return lineTypesTable.atg;
				else
					return null;
			}
		}

		internal CADTable lineTypesTable;

		private CADSection mainSection;

		public CADSection Main
		{
			get {
				return mainSection;
			}
		}

		private int splineParts;

		/// <summary>
		/// Gets or sets the number of segments in the spline.
		/// </summary>
		public int NumberOfPartsInSpline
		{
			get {
				return splineParts;
			}
			set {
				// The setter does more than store the value: it reloads the affected entities (see
				// SetSplineParts); NumberOfPartsInCircle works the same way.
				SetSplineParts(value);
			}
		}

		private int circleParts;

		/// <summary>
		/// Gets or sets the number of segments in the circle.
		/// </summary>
		public int NumberOfPartsInCircle
		{
			get {
				return circleParts;
			}
			set {
				SetCircleParts(value);
			}
		}

		private CADIterate iterateParams;

		public CADIterate Params
		{
			get {
				return iterateParams;
			}
			set {
				iterateParams = value;
			}
		}

		public int PointDisplayMode
		{
			get {
				return pointDisplayModeValue;
			}
			set {
				pointDisplayModeValue = value;
			}
		}
		internal int pointDisplayModeValue;

		private string source;

		public string Source
		{
			get {
				return source;
			}
			set {
				source = value;
			}
		}

		internal CADTable stylesTable;

		public CADEntityCollection Styles
		{
			get {
				if (stylesTable != null)
					return stylesTable.atg;
				else
					return null;
			}
		}

		private CADSection tablesSection;

		public CADEntityCollection Tables
		{
			get {
				return tablesSection.atg;
			}
		}

		/// <summary>
		/// Starts as DRect.BadRect in SetDefaults.
		/// </summary>
		internal DRect boundsRect;

		internal bool viewPortCut;

		/// <summary>
		/// Gets a Boolean value that indicates if a viewport is cut off.
		/// </summary>
		public bool ViewPortCut
		{
			get {
				return viewPortCut;
			}
		}

		/// <summary>
		/// Starts as the identity matrix and is rebuilt from the active viewport on each DoExtents
		/// call.
		/// </summary>
		internal CADMatrix viewTransform;

		private CADEntityCollection xRefs;

		public CADEntityCollection XRefs
		{
			get {
				return xRefs;
			}
		}

		public SHXFontList SHXFonts
		{
			get {
				return shxParameters.SHXFonts;
			}
		}

		private CADVPort activeVPort;
		public CADVPort ActiveVPort
		{
			get {
				// Lazily creates a viewport on first read and registers it in the viewport table.
				// If that table is missing, it creates the table first through SetSection.
				if (activeVPort == null) {
					activeVPort = new CADVPort();
					if (vportsTable == null)
						SetSection(ConvSection.VPorts, new CADTable());
					vportsTable.AddEntity(activeVPort);
				}
				return activeVPort;
			}
			set {
				activeVPort = value;
			}
		}

		private CADTable vportsTable;

		/// <summary>
		/// Set by OnAfterRead after the after-read handlers have run.
		/// </summary>
		internal bool afterReadDone;

		/// <summary>
		/// Order matters here: layoutList must exist before AddLayout is called, and the two
		/// layouts must be added before anything indexes Layouts[0] or Layouts[1]. The spline
		/// default of 24 and circle default of 47 are the same fallbacks that SetSplineParts and
		/// SetCircleParts use for values of 1 or less.
		/// </summary>
		private void SetDefaults()
		{
			shxParameters = new SHXFontsParameters(true, CADConst.SHXSearchPaths, true, false, false);
			shxParameters.apk = CADConst.DefaultSHXParameters;
			xRefs = new CADEntityCollection();
			splineParts = 24;
			circleParts = 47;
			defaultLayoutIndex = -1;
			pointDisplayModeValue = 0;
			layoutList = new CADLayoutCollection();
			imageDefinitions = new CADEntityCollection();
			loadXrefs = true;

			// The first layout becomes slot 0, which ModelLayout and Block read when paperSpace is
			// false.
			AddLayout(new CADLayout());

			// The second layout becomes slot 1, the paper layout, and takes the default paper
			// layout name.
			AddLayout(new CADLayout());
			layoutList[layoutList.Count - 1].Name = CADConst.sDefaultPaperLayoutName;

			// Builds fresh tables, blocks and main sections; see Initialize.
			Initialize();

			boundsRect = DRect.BadRect;
			viewPortCut = false;
			viewTransform = new CADMatrix();
			viewTransform.IdentityMat();
			// Writes to the shared CADConst.InvariantNumberFormat, so every user of that format
			// sees "." as the decimal separator.
			CADConst.InvariantNumberFormat.NumberDecimalSeparator = ".";
			iterateParams = new CADIterate();

			// When SHX search paths are enabled, crossoverMatrix is set, and DoExtents then skips
			// its extra StdMat multiplication.
			if (SHXSettings.SearchSHXPaths) {
				crossoverMatrix = true;
			}
		}

		/// <summary>
		/// Each owned object is disposed first and its field then set to null. Header variables are
		/// left as they are, because InitHeadVars is only called from the constructor.
		/// </summary>
		private void ReleaseAll()
		{
			CADConst.DisposeObject(layoutList);
			CADConst.DisposeObject(blocksSection);
			CADConst.DisposeObject(dimStylesTable);
			CADConst.DisposeObject(layersTable);
			CADConst.DisposeObject(imageDefinitions);
			CADConst.DisposeObject(lineTypesTable);
			CADConst.DisposeObject(mlineStylesTable);
			CADConst.DisposeObject(mainSection);
			CADConst.DisposeObject(stylesTable);
			CADConst.DisposeObject(tablesSection);
			CADConst.DisposeObject(xRefs);
			CADConst.DisposeObject(sortTables);
			CADConst.DisposeObject(vportsTable);
			CADConst.DisposeObject(fileReader);
			CADConst.DisposeObject(iterateParams);
			CADConst.DisposeObject(shxParameters);

			blocksSection = null;
			dimStylesTable = null;
			layersTable = null;
			layoutList = null;
			imageDefinitions = null;
			lineTypesTable = null;
			mlineStylesTable = null;
			mainSection = null;
			stylesTable = null;
			tablesSection = null;
			xRefs = null;
			sortTables = null;
			vportsTable = null;
			fileReader = null;
			iterateParams = null;
			shxParameters = null;
		}

		/// <summary>
		/// Resets the drawing model to the state it has right after construction, except for
		/// headVars, which Reinitialize does not touch.
		/// </summary>
		internal void Reinitialize()
		{
			ReleaseAll();
			SetDefaults();
		}

		public CADConverter()
			: base()
		{
			// SetDefaults must run before InitHeadVars, because nothing in InitHeadVars depends on
			// sections, but SetDefaults builds the layouts that later code reads.
			SetDefaults();
			InitHeadVars();
		}

		/// <summary>
		/// Header defaults used until a file supplies its own: color and line type ByLayer, layer
		/// "0", lineweights -1, STANDARD dimension and text styles, sizes such as Asz, Txt and
		/// TextSize of 2.5, and InsUnits in millimeters. The UCS is the world axes at the empty
		/// origin.
		/// </summary>
		private void InitHeadVars()
		{
			headVars = new HeadVarStruct();
			headVars.color = CADConst.clByLayer;
			headVars.layer = "0";
			headVars.ELType = CADConst.ByLayerLineTypeName;
			headVars.ELTScale = 1;
			headVars.ELWeight = -1;
			headVars.CodePage = 0;
			headVars.DimStyle = "STANDARD";
			headVars.DimTextStyle = "STANDARD";
			headVars.DimProps.AltF = -1;
			headVars.DimProps.Alt = false;
			headVars.DimProps.Asz = 2.5;
			headVars.DimProps.Blk = 0;
			headVars.DimProps.Blk1 = 255;
			headVars.DimProps.Blk2 = 255;
			headVars.DimProps.LrBlk = 255;
			headVars.DimProps.Cen = 0;
			headVars.DimProps.ClrD = CADConst.clByBlock;
			headVars.DimProps.ClrE = CADConst.clByBlock;
			headVars.DimProps.ClrT = CADConst.clByBlock;
			headVars.DimProps.SD1 = false;
			headVars.DimProps.SD2 = false;
			headVars.DimProps.SE1 = false;
			headVars.DimProps.SE2 = false;
			headVars.DimProps.Dec = 4;
			headVars.DimProps.Exe = 2.5;
			headVars.DimProps.Exo = 1.1;
			headVars.DimProps.Gap = 1.1;
			headVars.DimProps.LFac = 1;
			headVars.DimProps.LwD = -1;
			headVars.DimProps.LwE = -1;
			headVars.DimProps.Post = String.Empty;
			headVars.DimProps.Scale = 1;
			headVars.DimProps.Tad = 0;
			headVars.DimProps.Tih = false;
			headVars.DimProps.Tix = 0;
			headVars.DimProps.Toh = false;
			headVars.DimProps.Txt = 2.5;
			headVars.TextStyle = "STANDARD";
			headVars.FilledRadius = 0.5;
			headVars.InsUnits = InsUnitsStruct.Millimeters;
			headVars.LScale = 1;
			headVars.Measurement = false;
			headVars.PointDisplayMode = 0;
			headVars.PointDisplaySize = 0;
			headVars.TextSize = 2.5;
			headVars.TileMode = 1;
			headVars.UCSORG = DPoint.Empty;
			headVars.UCSXDir = new DPoint(1, 0, 0);
			headVars.UCSYDir = new DPoint(0, 1, 0);
			headVars.Version = 0;
		}

		internal HeadVarStruct headVars;

		public HeadVarStruct HeadStruct
		{
			get {
				return headVars;
			}
			set {
				headVars = value;
			}
		}

		internal bool Measurement
		{
			get	{
				return headVars.Measurement;
			}
		}

		public CADLayout ModelLayout
		{
			get {
				return layoutList[0];
			}
		}

		public ulong MaxHandle
		{
			get {
				return maxHandle;
			}
			set {
				maxHandle = value;
			}
		}

		private ulong maxHandle;

		/// <summary>
		/// A handle of 0 means the entity has none yet. It gets maxHandle + 1: with maxHandle 10 it
		/// becomes 11. A larger existing handle such as 20 raises maxHandle to 20, while a smaller
		/// one such as 5 leaves it unchanged. Duplicate handles are not detected.
		/// </summary>
		public void SetHandle(CADEntity ent)
		{
			if (ent == null)
				return;

			// Keep track of the max handle.
			ulong hand = ent.Handle;
			if (hand == 0) {
				maxHandle++;
				ent.Handle = maxHandle;
			}
			else if (maxHandle < hand) {
				maxHandle = hand;
			}
		}

		internal CADTable layersTable;

		internal CADEntityCollection imageDefinitions;

		internal CADTable mlineStylesTable;

		internal StreamReader fileReader;

		internal int layoutMode;

		internal float textScale;

		internal float lineScale;

		internal CADCollection<CADSortEntsTable> sortTables;

		internal bool isLoading;

		internal bool isComputingExtents;

		internal int readStage;

		/// <summary>
		/// Stores the part count, using 24 for any value of 1 or less, then calls Loads again on
		/// the entities that depend on it. In the current space's Entities it reloads splines and
		/// xrefs, and in every block it reloads splines. For xrefs inside blocks that have a
		/// CADImage, it assigns the nested converter's splineParts field the argument value
		/// directly, without reloading that converter.
		/// </summary>
		private void SetSplineParts(int parts)
		{
			splineParts = parts;
			if (splineParts <= 1)
				splineParts = 24;

			// Parse all entities referencing a spline IF it is curved
			int count = GetCounts(ConvSection.Entities);
			int l = 0;
			for (; l < count; l++) {
				if (Entities[l] is CADSpline || Entities[l] is CADXRef)
					Loads(Entities[l]);
			}

			// Parse all block entities referencing a spline IF it is curved
			count = GetCounts(ConvSection.Blocks);
			for (l = 0; l < count; l++) {
				CADBlock block = ((CADBlock)Blocks[l]);

				int m = block.Count;
				for (int i = 0; i < m; i++) {
					if (block.Entities[i] is CADSpline)
						Loads(block.Entities[i]);
					else if (block.Entities[i] is CADXRef
						&& ((CADXRef)block.Entities[i]).CADImage != null) {
						var cadImage = ((CADXRef)block.Entities[i]).CADImage;
						cadImage.Converter.splineParts = parts;
					}
				}
			}
		}

		/// <summary>
		/// Works like SetSplineParts, for circles instead of splines, using 47 for any value of 1
		/// or less.
		/// </summary>
		private void SetCircleParts(int parts)
		{
			circleParts = parts;
			if (circleParts <= 1)
				circleParts = 47;

			int count = GetCounts(ConvSection.Entities);
			int l = 0;
			for (; l < count; l++) {
				if (Entities[l] is CADCircle || Entities[l] is CADXRef)
					Loads(Entities[l]);
			}

			// Parse all block entities referencing a circle or an arc IF it is curved
			count = GetCounts(ConvSection.Blocks);
			for (l = 0; l < count; l++) {
				CADBlock block = ((CADBlock)Blocks[l]);

				int m = block.Count;
				for (int i = 0; i < m; i++) {
					if (block.Entities[i] is CADCircle)
						Loads(block.Entities[i]);
					else if (block.Entities[i] is CADXRef
						&& ((CADXRef)block.Entities[i]).CADImage != null) {
						var cadImage = ((CADXRef)block.Entities[i]).CADImage;
						cadImage.Converter.circleParts = parts;
					}
				}
			}
		}

		/// <summary>
		/// Triggers the OnInsertEvent.
		/// </summary>
		/// <param name="Sender">A referece to the insert.</param>
		public virtual void OnInsert(Object Sender)
		{
			if (insertHandler != null)
				insertHandler(Sender);
		}

		private EventHandler createHandler;
		/// <summary>
		/// Occurs when a new CAD entity is created.
		/// </summary>
		public event EventHandler OnCreateEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { createHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { createHandler -= value; }
		}

		private EventHandler insertHandler;
		/// <summary>
		/// Occurs when a cad entity requests permission to insert itself into its parent.
		/// </summary>
		public event EventHandler OnInsertEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { insertHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { insertHandler -= value; }
		}

		/// <summary>
		/// Triggers the OnViewPortEvent.
		/// </summary>
		/// <param name="Sender">A referece to the ViewPort.</param>
		public virtual void OnViewPort(Object Sender)
		{
			if (viewPortHandler != null)
				viewPortHandler(Sender);
		}

		private EventHandler viewPortHandler;
		/// <summary>
		/// Occurs when the CAD entity is a view port.
		/// </summary>
		public event EventHandler OnViewPortEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { viewPortHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { viewPortHandler -= value; }
		}

		private EventHandler xRefHandler;
		/// <summary>
		/// Occurs when the CAD entity is an external reference.
		/// </summary>
		internal event EventHandler OnXRefEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { xRefHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { xRefHandler -= value; }
		}

		public virtual void OnXRef(Object Sender)
		{
			if (xRefHandler != null)
				xRefHandler(Sender);
		}

		/// <summary>
		/// Triggers the BeforeReadEvent.
		/// </summary>
		/// <param name="Sender">A referece to CADConvert.</param>
		public virtual void OnBeforeRead(Object Sender)
		{
			if (beforeReadHandler != null)
				beforeReadHandler(Sender);
		}

		private EventHandler beforeReadHandler;

		/// <summary>
		/// Occurs at the beginning of the reading of a drawing from a file.
		/// </summary>
		public event EventHandler BeforeReadEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { beforeReadHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { beforeReadHandler -= value; }
		}

		/// <summary>
		/// Upper-cases the name and adds a leading underscore when it lacks one, so "dot" becomes
		/// "_DOT". It returns the index of that name in CADConst.ArrowBlockNames, or defVal when
		/// the name is empty or not found. A null str throws at str.Length.
		/// </summary>
		public byte GetArrowTypeByName(string str, byte defVal)
		{
			byte Result = defVal;
			string Name = str;
			if (str.Length > 0) {
				Name = Name.ToUpper();
				if (str[0] != '_')
					Name = "_" + Name;
				for (int i = 0; i < CADConst.ArrowBlockNames.Length; i++) {
					if (Name == CADConst.ArrowBlockNames[i]) {
						Result = (byte)i;
						break;
					}
				}
			}
			return Result;
		}

		public int GetDWGCodePage(string str)
		{
			int Result = 0;
			string S = str.ToUpper();
			// Three forms are recognized: the text after "ANSI_", the text after "DOS", and an
			// "ISO" form split at a dash. Each piece is passed to CADConst.abk with 0, and 0 is
			// returned when no form matches.
			int Pos = S.IndexOf("ANSI_");
			if (Pos >= 0)
				Result = CADConst.abk(S.Substring(Pos + 5, S.Length - Pos - 5), 0);
			else if ((Pos = S.IndexOf("DOS")) >= 0)
				Result = CADConst.abk(S.Substring(Pos + 3, S.Length - Pos - 3), 0);
			else if ((Pos = S.IndexOf("ISO")) >= 0) {
				// The dash is searched from the start of the whole string, not from the ISO
				// position. A dash that lies before the end of "ISO" gives a negative length, and
				// Substring then throws.
				int Dash = S.IndexOf('-', 0);
				if (Dash >= 0) {
					Pos += 3;
					Result = CADConst.abk(S.Substring(Pos, Dash - Pos), 0);
					int Part = CADConst.abk(S.Substring(Dash + 1, S.Length - Dash - 1), 0);
					// Maps ISO 8859 parts onto Windows code page numbers: if abk yields 8859 and
					// 1, the result is 28590 + 1 = 28591.
					if (Result == 8859)
						Result = 28590 + Part;
				}
			}
			return Result;
		}

		/// <summary>
		/// Reads a version code from the four characters after an "AC" prefix. Known codes map to 0
		/// through 9; for example, the code 1015 gives 6. An unknown code gives 3 when positive and
		/// 2 otherwise, because Convert.ToByte(true) is 1. A string without the "AC" prefix gives
		/// 1.
		/// </summary>
		public byte GetDWGVersion(string str)
		{
			byte Version = 0;
			try {
				if (str[0] == 'A' && str[1] == 'C') {
					int Code = CADConst.abk(str.Substring(2, 4), 0);
					switch (Code) {
						case 1002:
						case 1003:
						case 1004:
							Version = 0;
							break;
						case 1006:
							Version = 1;
							break;
						case 1009:
							Version = 3;
							break;
						case 1012:
						case 1013:
							Version = 4;
							break;
						case 1014:
							Version = 5;
							break;
						case 1015:
							Version = 6;
							break;
						case 1018:
							Version = 7;
							break;
						case 1021:
							Version = 8;
							break;
						case 1024:
							Version = 9;
							break;
						default:
							Version = (byte)(2 + Convert.ToByte(Code > 0));
							break;
					}
				}
				else
					Version = 1;
			}
			catch (Exception) {
				// Any failure, such as a string too short for the indexing or Substring, returns
				// 255 after showing a message box.
				Version = 255;
				MessageBox.Show("Exception in GetDWGVersion");
			}
			return Version;
		}

		/// <summary>
		/// Triggers the AfterReadEvent.
		/// </summary>
		/// <param name="Sender">A referece to CADConvert.</param>
		public virtual void OnAfterRead(Object Sender)
		{
			// Handlers run before the default tables are ensured, so they see the tables exactly
			// as they were read.
			if (afterReadHandler != null)
				afterReadHandler(Sender);
			afterReadDone = true;
			EnsureDefaultTables();
		}

		/// <summary>
		/// Makes sure the ByLayer, Continuous and ByBlock line types exist and that the standard
		/// text and dimension styles exist, then calls Loads on each section. A line-type table
		/// created here is not attached to the tables section.
		/// </summary>
		internal void EnsureDefaultTables()
		{
			if (GetSection(ConvSection.LTypes) == null)
				lineTypesTable = new CADTable();

			if (LTypeByName(CADConst.ByLayerLineTypeName) == null) {
				CADLineType Line = new CADLineType();
				Line.Name = CADConst.ByLayerLineTypeName;
				Loads(Line);
				((CADTable)GetSection(ConvSection.LTypes)).AddEntity(Line);
			}

			if (LTypeByName(CADConst.ContinuousLineTypeName) == null) {
				CADLineType Line = new CADLineType();
				Line.Name = CADConst.ContinuousLineTypeName;
				Loads(Line);
				((CADTable)GetSection(ConvSection.LTypes)).AddEntity(Line);
			}

			if (LTypeByName(CADConst.sByBlockLineTypeName) == null) {
				CADLineType Line = new CADLineType();
				Line.Name = CADConst.sByBlockLineTypeName;
				Loads(Line);
				((CADTable)GetSection(ConvSection.LTypes)).AddEntity(Line);
			}

			// Called for its side effect of creating the style when it is missing; the return
			// value is not needed.
			StyleByName(CADConst.StandardStyleName);

			DimensionStyleByName(CADConst.StandardStyleName);

			// Walks the ConvSection values by integer from Tables to VPorts inclusive, so it
			// depends on the enum's declared order. Entities is skipped because it maps to the
			// current space block rather than to a table.
			for (int Index = (int)ConvSection.Tables; Index <= (int)ConvSection.VPorts; Index++)
			{
				if (Index != (int)ConvSection.Entities)
				{
					if (GetSection((ConvSection)Index) == null)
					{
						var s1 =GetSection((ConvSection)Index);
						var t1 = new CADTable();
					}
					if (GetSection((ConvSection)Index) !=null)
					   Loads(GetSection((ConvSection)Index));
				}
			}
		}

		/// <summary>
		/// Triggers the OnCreateEvent.
		/// </summary>
		/// <param name="Sender">A referece to the CAD entity.</param>
		public virtual void OnCreate(Object Sender)
		{
			if (createHandler != null)
				createHandler(Sender);
		}

		/// <summary>
		/// Triggers the OnReadEvent.
		/// </summary>
		/// <param name="Sender">A referece to the CAD entity.</param>
		internal virtual void RaiseRead(Object Sender)
		{
			if (readHandler != null)
				readHandler(Sender);
		}

		private EventHandler readHandler;

		/// <summary>
		/// Occurs when the CAD entity is loaded.
		/// </summary>
		internal event EventHandler OnReadEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { readHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { readHandler -= value; }
		}


		/// <summary>
		/// initialization of assumed defaults for the converter
		/// </summary>
		public virtual void Initialize()
		{
			// New section objects replace the old fields without disposing them; callers such as
			// Reinitialize release the old ones first.
			tablesSection = new CADSection();
			blocksSection = new CADSection();
			mainSection = new CADSection();

			InitializeSections();
		}

		/// <summary>
		/// Creates the table sections and gives them their names.
		/// </summary>
		public void InitializeSections()
		{
			// Sec is indexed by (int)ConvSection, so its order must match the enum's declared
			// order.
			String[] Sec = { "TABLES", "BLOCKS", "ENTITIES",
			"LTYPE", "LAYERS", "STYLE", "DIMSTYLE", "BLOCK_RECORD",
			"VPORTS", "MLINESTYLES"};
			// Each table is created as a child of the tables section. If that section's AddEntity
			// refuses it, AddChildOfType returns null and the field ends up null.
			SetSection(ConvSection.LTypes, (CADGroup)AddChildOfType(GetSection(ConvSection.Tables), typeof(CADTable)));
			SetSection(ConvSection.Layers, (CADGroup)AddChildOfType(GetSection(ConvSection.Tables), typeof(CADTable)));
			SetSection(ConvSection.Styles, (CADGroup)AddChildOfType(GetSection(ConvSection.Tables), typeof(CADTable)));
			SetSection(ConvSection.DimStyles, (CADGroup)AddChildOfType(GetSection(ConvSection.Tables), typeof(CADTable)));
			SetSection(ConvSection.BlockRecords, (CADGroup)AddChildOfType(GetSection(ConvSection.Tables), typeof(CADTable)));
			SetSection(ConvSection.VPorts, (CADGroup)AddChildOfType(GetSection(ConvSection.Tables), typeof(CADTable)));
			SetSection(ConvSection.MLine, (CADGroup)AddChildOfType(GetSection(ConvSection.Tables), typeof(CADTable)));
			Main.AddEntity(GetSection(ConvSection.Tables));
			Main.AddEntity(GetSection(ConvSection.Blocks));
			// The loop stops as soon as Index reaches VPorts, so VPorts and any later values
			// receive no name here.
			for (ConvSection Index = ConvSection.Tables; Index != ConvSection.VPorts; Index++)
				if (Index != ConvSection.Entities)
					((CADTable)GetSection(Index)).atn = Sec[(int)Index];
		}


		private CADEntity AddChildOfType(CADEntity parent, System.Type type)
		{
			// Activator.CreateInstance needs a public parameterless constructor; it returns null
			// for types that are not CADEntity and for children the parent refuses.
			object Temp = Activator.CreateInstance(type);
			if (Temp is CADEntity)
				if (parent.AddEntity((CADEntity)Temp))
					return (CADEntity)Temp;
				else
					return null;
			return null;
		}

		/// <summary>
		/// Adds every layer name, or only those marked Used when IncludeUnused is false. Any
		/// exception is swallowed, so S may be left partly filled.
		/// </summary>
		public void GetLayerNames(ArrayList S, bool DoClear, bool IncludeUnused)
		{
			try {
				if (DoClear)
					S.Clear();
				CADLayer Layer;
				int count = GetCounts(ConvSection.Layers);
				for (int i = 0; i < count; i++) {
					Layer = (CADLayer)layersTable.atg[i];
					if (IncludeUnused || Layer.Used)
						S.Add(Layer.Name);
				}
			}
			catch (Exception) {
			}
		}

		/// <summary>
		/// Returns -1, not 0, for a missing section, so callers can tell "absent" apart from
		/// "empty".
		/// </summary>
		public int GetCounts(ConvSection aInd)
		{
			var g = GetSection(aInd);
			if (g != null)
				return g.Count;

			return -1;
		}
		public CADGroup GetSection(ConvSection Index)
		{
			switch (Index) {
				case ConvSection.Tables:
					return tablesSection;
				case ConvSection.Blocks:
					return blocksSection;
				case ConvSection.DimStyles:
					return dimStylesTable;
				case ConvSection.Entities:
					// Entities is not a stored field; it resolves to the current space block
					// (model or paper).
					return Block;
				case ConvSection.LTypes:
					return lineTypesTable;
				case ConvSection.Layers:
					return layersTable;
				case ConvSection.Styles:
					return stylesTable;
				case ConvSection.VPorts:
					return vportsTable;
				case ConvSection.BlockRecords:
					return blockRecordsTable;
				case ConvSection.MLine:
					return mlineStylesTable;
			}
			return null;
		}


		/// <summary>
		/// Uses "as", so a value of the wrong type stores null. ConvSection.Entities and any
		/// unlisted value are ignored.
		/// </summary>
		public void SetSection(ConvSection Index, CADPlotEntity Value)
		{
			switch (Index) {
				case ConvSection.Tables:
					tablesSection = Value as CADSection;
					break;
				case ConvSection.Blocks:
					blocksSection = Value as CADSection;
					break;
				case ConvSection.DimStyles:
					dimStylesTable = Value as CADTable;
					break;
				case ConvSection.LTypes:
					lineTypesTable = Value as CADTable;
					break;
				case ConvSection.Layers:
					layersTable = Value as CADTable;
					break;
				case ConvSection.Styles:
					stylesTable = Value as CADTable;
					break;
				case ConvSection.VPorts:
					vportsTable = Value as CADTable;
					break;
				case ConvSection.BlockRecords:
					blockRecordsTable = Value as CADTable;
					break;
				case ConvSection.MLine:
					mlineStylesTable = Value as CADTable;
					break;
			}
		}

		/// <summary>
		/// Lookup uses the upper-cased name, so "Walls" and "WALLS" find the same layer. A missing
		/// layer is created and added without Loads, unlike the style lookups. A missing table is
		/// created here but not attached to the tables section.
		/// </summary>
		public CADLayer LayerByName(string AName)
		{
			if (layersTable == null)
				layersTable = new CADTable();
			CADEntity E = null;
			if (!layersTable.atm.TryGetValue(AName.ToUpper(), out E)) {
				CADLayer Layer;
				Layer = new CADLayer();
				Layer.Name = AName;
				layersTable.AddEntity(Layer);
				return Layer;
			}
			else
				return E as CADLayer;
		}

		public CADStyle StyleByName(string aName)
		{
			// An empty name is treated as the standard style; the new style is loaded before it is
			// added to the table.
			if (aName == String.Empty)
				aName = CADConst.StandardStyleName;

			if (stylesTable == null)
				stylesTable = new CADTable();

			CADEntity E = null;

			if (!stylesTable.atm.TryGetValue(aName.ToUpper(), out E)) {
				CADStyle Style = new CADStyle();
				Style.Name = aName;

				Loads(Style);

				stylesTable.AddEntity(Style);

				return Style;
			}
			else
				return E as CADStyle;
		}

		/// <summary>
		/// General iterate method that iterates through one block
		/// </summary>
		/// <param name="convProc">conversion procedure</param>
		/// <param name="finishProc">completion procedure</param>
		/// <param name="Params">iteration parameters</param>
		public void Iterate(CADEntityProc convProc, CADEntityProc finishProc, CADIterate Params)
		{
			// Replaces the converter's own iterateParams with the caller's object and resets its
			// insert, color and scales before walking only the current space block.
			iterateParams = Params;
			Params.insert = null;
			Params.color = CADConst.clByLayer;  // Default color.
			Params.xScale = 0;
			Params.yScale = 0;

			Block.Iterate(this, convProc, finishProc);
		}

		internal void RaiseEvent(EventHandler handler)
		{
			// The caller must pass a non-null handler; a null one throws.
			handler(this);
		}

		public static Color IntToColor(int Value)
		{
			return CADConst.IntToArgb(Value);
		}

		/// <summary>
		/// Any exception from Loaded is swallowed, so a failing entity can stay partly loaded with
		/// no signal to the caller.
		/// </summary>
		public void Loads(CADEntity E)
		{
			try {
				E.Loaded(this);
			}
			catch {
			}
		}

		internal CADSection blocksSection;

		internal CADTable blockRecordsTable;

		/// <summary>
		/// Indexes the block-record collection by handle and returns the record name in upper case,
		/// or an empty string when there is no table or no record.
		/// </summary>
		internal string BlockRecordNameByHandle(ulong handle)
		{
			if (blockRecordsTable == null)
				return string.Empty;

			CADBlockRecord block_rec = (CADBlockRecord) blockRecordsTable.atg[handle];

			if (block_rec != null)
				return block_rec.Name.ToUpper();
			else
				return string.Empty;
		}

		/// <summary>
		/// Replaces slot 0 with the new layout instead of shifting the others, so the paper layout
		/// stays at index 1.
		/// </summary>
		internal void InsertLayoutFirst(CADLayout layout)
		{
			if (layoutList.Count != 0)
				RemoveFirstLayout();
			layoutList.Insert(0, layout);
		}

		private void RemoveFirstLayout()
		{
			if (layoutList.Count > 0)
				layoutList.RemoveAt(0);
		}

		private CADInsert CreateXRefInsert(CADImage image, string fileName, DPoint position, DPoint scale, float rotation)
		{
			// Takes the file name without its folder or extension: for "C:\dwg\part.dwg" the last
			// '\' is at 6 and the '.' at 11, giving Substring(7, 4) = "part". A name with no '.'
			// makes the length negative, and this throws before the try block.
			string Name = fileName.Substring(fileName.LastIndexOf('\\') + 1, (fileName.LastIndexOf('.') - fileName.LastIndexOf('\\') - 1));
			CADInsert NewInsert = new CADInsert();
			try {
				// The insert uses the first layer in the table, or layer "0" when the table is
				// missing or empty.
				if (layersTable != null && GetCounts(ConvSection.Layers) > 0)
					NewInsert.Layer = (CADLayer)Layers[0];
				else
					NewInsert.Layer = LayerByName("0");
				NewInsert.aus = position;
				NewInsert.scaleFactor = scale;
				NewInsert.rotationAngle = rotation;
				NewInsert.blockRef = new CADBlock();
				NewInsert.blockRef.Layer = NewInsert.Layer;
				NewInsert.blockRef.Name = Name;
				NewInsert.Block.XrefPath = fileName;
				NewInsert.blockRef.Flags = 4;

				// The insert, its block and the xref each pass through OnCreate before they are
				// filled in and loaded. The block is added to the blocks section before the xref
				// is attached. The xref is loaded first, then the block, then the insert.
				OnCreate(NewInsert);
				OnCreate(NewInsert.blockRef);

				blocksSection.AddEntity(NewInsert.blockRef);
				CADXRef NewXRef = new CADXRef();
				NewXRef.Converter = this;
				NewXRef.Layer = NewInsert.blockRef.Layer;
				OnCreate(NewXRef);
				NewXRef.xrefImage = image;
				NewXRef.xrefName = Name;
				Loads(NewXRef);
				NewInsert.blockRef.xRef = NewXRef;
				NewInsert.blockRef.AddEntity(NewXRef);
				Loads(NewInsert.blockRef);
				Loads(NewInsert);
			}
			catch {
				// On any failure, the insert is disposed and null is returned; AddXRef and
				// AddXRefEx check for null before adding it.
				CADConst.DisposeObject(NewInsert);
				NewInsert = null;
			}
			return NewInsert;
		}


		public void AddXRef(CADImage ACADFile, string AName, DPoint APos, DPoint AScale, float Rotation)
		{
			CADInsert NewInsert = CreateXRefInsert(ACADFile, AName, APos, AScale, Rotation);
			if (NewInsert != null)
				Block.AddEntity(NewInsert);
		}

		/// <summary>
		/// Adds an external reference to the given layout.
		/// </summary>
		public CADInsert AddXRefEx(CADImage ACADFile, string AName, DPoint APos, DPoint AScale, float Rotation, CADLayout layout)
		{
			CADInsert NewInsert = CreateXRefInsert(ACADFile, AName, APos, AScale, Rotation);
			if (NewInsert != null) {
				// Clearing isLoaded lets the Loads call run the paper block's load again with the
				// new insert, so the layout's bounding box can be refreshed from the block's Box.
				layout.PaperSpaceBlock.isLoaded = false;
				layout.PaperSpaceBlock.AddEntity(NewInsert);
				Loads(layout.PaperSpaceBlock);
				layout.boundingBox = layout.PaperSpaceBlock.Box;
			}
			return NewInsert;
		}

		/// <summary>
		/// Adds a layout to the converter.
		/// </summary>
		/// <param name="layout">The layout to add.</param>
		public void AddLayout(CADLayout layout)
		{
			layout.Converter = this;
			layoutList.Add(layout);
		}
		/// <summary>
		/// OnCreate runs before the name and image source are set. The layout is loaded before it
		/// is appended to the list.
		/// </summary>
		public void AddDrawingLayout(object ACADImage, string AName)
		{
			CADLayout NewLayout;
			NewLayout = new CADLayout();
			OnCreate(NewLayout);
			NewLayout.Name = AName;
			NewLayout.imageSource = ACADImage;
			Loads(NewLayout);
			layoutList.Add(NewLayout);
		}

		/// <summary>
		/// A layout whose block is the model-space block goes to slot 0. A paper-space block with
		/// entities is appended as an extra layout. Anything else replaces slot 1.
		/// </summary>
		internal void PlaceLayout(CADLayout layout)
		{
			layout.Converter = this;
			if (layout.PaperSpaceBlock.Name.ToUpper() == CADConst.ModelSpaceBlockName)
				SetLayoutAt(0, layout);
			else {
				layout.Space = CADSpace.Undefined;
				if (layout.PaperSpaceBlock.Name.ToUpper().IndexOf(CADConst.PaperSpaceBlockName) != -1 && layout.PaperSpaceBlock.Count > 0)
					AddLayout(layout);
				else
					SetLayoutAt(1, layout);
			}
		}

		/// <summary>
		/// An index past the end appends the layout. Otherwise the incoming layout takes over the
		/// paperSpaceBlock of the layout it replaces, dropping its own block.
		/// </summary>
		internal void SetLayoutAt(int index, CADLayout layout)
		{
			if (index >= layoutList.Count)
				layoutList.Add(layout);
			else {
				layout.paperSpaceBlock = Layouts[index].paperSpaceBlock;
				layoutList[index] = layout;
			}
		}

		internal CADBlock BlockByName(string name)
		{
			CADEntity E = null;
			blocksSection.atm.TryGetValue(name.ToUpper(), out E);
			return E as CADBlock;
		}

		/// <summary>
		/// For each sort table, the owner block is resolved from the block-record name: the model
		/// name maps to layout 0, the paper name to layout 1, and any other name to a block by
		/// name. Only blocks with two or more entities are sorted.
		/// </summary>
		public void SortEntities()
		{
			string S = String.Empty;
			CADBlock Block = null;
			var sortTables = this.sortTables;
			if (sortTables != null && sortTables.Count > 0) {
				var tablesCount = sortTables.Count;
				for (int I = 0; I < tablesCount; I++) {
					S = BlockRecordNameByHandle(sortTables[I].handleValue);
					if (S.Length > 0) {
						Block = null;
						if (S == CADConst.ModelSpaceBlockName) {
							if (layoutList != null && layoutList.Count > 0)
								Block = layoutList[0].PaperSpaceBlock;
						}
						else if (S == CADConst.PaperSpaceBlockName) {
							if (layoutList != null && layoutList.Count > 1)
								Block = layoutList[1].PaperSpaceBlock;
						}
						else
							Block = BlockByName(S);
					}
					if (Block != null && Block.Entities != null && Block.Entities.Count > 1) {
						sortTables[I].SortEntitiesByHandle(Block.Entities);
					}
				}
			}
		}

		/// <summary>
		/// The view matrix comes from the active viewport's direction and twist. Unless
		/// crossoverMatrix is set, it is multiplied by CADMatrix.StdMat built from (1,-1,1) and the
		/// origin. isComputingExtents is true while every layout is loaded.
		/// </summary>
		public void DoExtents()
		{
			viewTransform = CADExtrusion.GetViewTwistMatrix(ActiveVPort.ViewDirection, ActiveVPort.ViewTwistAngle);
			isComputingExtents = true;
			if (!crossoverMatrix)
				viewTransform = CADMatrix.MatXMat(viewTransform, CADMatrix.StdMat(new DPoint(1, -1, 1), new DPoint(0, 0, 0)));
			for (int i = 0, end = LayoutsCount; i < end; i++)
				Loads(Layouts[i]);
			// Layouts[1] is null when there is no paper space layout (the indexer checks the
			// range). Paper space is dropped when its bounding box is invalid.
			if (Layouts[1] != null)
				CleaningLayouts(DRect.IsBadRect(Layouts[1].boundingBox));
			isComputingExtents = false;
		}

		/// <summary>
		/// Model (0) and paper (1) layouts are never removed here. For example, [M, P, A bad, B, C
		/// bad] first drops A without advancing i, then keeps B, then drops C, leaving [M, P, B].
		/// Paper space is removed afterwards only when the caller asks for it.
		/// </summary>
		public void CleaningLayouts(bool ADeletePSpace)
		{
			int i = 2;
			int k = layoutList.Count - 1;
			while (i <= k) {
				if (DRect.IsBadRect(layoutList[i].Box)) {
					layoutList.RemoveAt(i);
					k = layoutList.Count - 1;
				}
				else
					i++;
			}
			if (ADeletePSpace)
				RemovePaperSpaceLayout();
		}

		private void RemovePaperSpaceLayout()
		{
			if (layoutList.Count > 1)
				layoutList.RemoveAt(1);
		}

		/// <summary>
		/// Only layers other than "0" count. A layer must be visible and not frozen, either
		/// globally or by viewport; entities with no layer never count.
		/// </summary>
		private bool HasVisibleEntities(CADBlock block)
		{
			bool Result = false;
			int count = block.Count;
			for (int i = 0; i < count; i++) {
				CADLayer Layer = block.Entities[i].Layer;
				if (Layer != null && Layer.Name != "0" && Layer.Visible && !Layer.IsFrozenByViewPort && !Layer.Frozen) {
					Result = true;
					break;
				}
			}
			return Result;
		}

		/// <summary>
		/// Points are always excluded and viewports never are. Other entities are excluded when
		/// their layer is not "0" and is invisible or frozen. An insert on an invisible but
		/// unfrozen layer stays included if its block holds any entity on a visible layer other
		/// than "0".
		/// </summary>
		private bool ExcludeFromExtents(CADEntity entity)
		{
			bool Result = entity is CADPoint;
			if (Result || entity is CADViewPort)
				return Result;
			CADLayer Layer = entity.Layer;
			Result = Layer != null && Layer.Name != "0" && (!Layer.Visible || Layer.Frozen);
			if (Result && Layer != null && !Layer.Frozen && entity is CADInsert && ((CADInsert)entity).blockRef != null)
				Result = !HasVisibleEntities(((CADInsert)entity).blockRef);
			return Result;
		}

		public SGLines LinesByName(string AName)
		{
			CADLineType E = LTypeByName(AName);
			if (E == null)
				return null;
			else
				return E.Lines;
		}

		/// <summary>
		/// Unlike the layer and style lookups, this never creates an entry; it returns null when
		/// the table or the name is missing.
		/// </summary>
		public CADLineType LTypeByName(string AName)
		{
			if (lineTypesTable == null)
				return null;
			CADEntity E = null;
			lineTypesTable.atm.TryGetValue(AName.ToUpper(), out E);
			return E as CADLineType;
		}

		internal CADTable dimStylesTable;

		/// <summary>
		/// A missing table is created and added straight to the tables section's atg collection. A
		/// missing style is created, loaded and then added.
		/// </summary>
		public CADDimensionStyle DimensionStyleByName(string AName)
		{
			if (dimStylesTable == null) {
				CADTable Temp;
				Temp = new CADTable();
				tablesSection.atg.Add(Temp);
				dimStylesTable = Temp;
			}
			CADEntity E = null;
			if (!dimStylesTable.atm.TryGetValue(AName.ToUpper(), out E)) {
				CADDimensionStyle Dim;
				Dim = new CADDimensionStyle();
				Dim.Name = AName;
				Loads(Dim);
				dimStylesTable.AddEntity(Dim);
				return Dim;
			}
			else
				return E as CADDimensionStyle;
		}

		/// <summary>
		/// Sorting runs only when at least one entity's Z center differs from the first entity's,
		/// so drawings that are all on one level keep their order.
		/// </summary>
		private void SortByZ()
		{
			if (Entities.Count > 1) {
				int count = Entities.Count;
				DRect Box = Entities[0].Box;
				double ObjZ = (Box.z1 + Box.z2) * 0.5;
				bool QSortSort = false;
				for (int i = 0; i < count; i++) {
					Box = Entities[i].Box;
					double CurObj = (Box.z1 + Box.z2) * 0.5;
					QSortSort = QSortSort || ObjZ != CurObj;
				}
				if (QSortSort)
					CADConst.abk(Entities, new CADConst.EntityComparison(CompareByZ), 0, Entities.Count - 1);
			}
		}

		/// <summary>
		/// Compares z1 + z2, which is twice the center and so gives the same order. Sums that
		/// differ by no more than 1e-06 count as equal; for example, 2.0 and 2.0000005 return 0.
		/// </summary>
		private long CompareByZ(object first, object second)
		{
			double Box1ZCenter = ((CADEntity)first).Box.z1 + ((CADEntity)first).Box.z2;
			double Box2ZCenter = ((CADEntity)second).Box.z1 + ((CADEntity)second).Box.z2;
			double Result = Box1ZCenter - Box2ZCenter;
			int Temp;
			if (Result > 1e-06)
				Temp = 1;
			else if (Result < -1e-06)
				Temp = -1;
			else
				Temp = 0;
			return Temp;
		}

		internal CADMatrix GetLayoutTransform(CADLayout layout)
		{
			DPoint Origin;
			DPoint XLDir;
			DPoint YLDir;
			DPoint ZLDir = new DPoint(0, 0, 0);
			// Model layouts use the header UCS, or the active viewport's UCS when UCSVP is set.
			// Paper layouts use the world axes at the origin.
			if (layout.IsModel) {
				if (!ActiveVPort.UCSVP) {
					Origin = headVars.UCSORG;
					XLDir = headVars.UCSXDir;
					YLDir = headVars.UCSYDir;
				}
				else {
					Origin = ActiveVPort.UCSOrigin;
					XLDir = ActiveVPort.UCSXDir;
					YLDir = ActiveVPort.UCSYDir;
				}
			}
			else {
				Origin = new DPoint(0, 0, 0);
				XLDir = new DPoint(1, 0, 0);
				YLDir = new DPoint(0, 1, 0);
			}
			return BuildUCSMatrix(ref Origin, ref XLDir, ref YLDir, ref ZLDir);
		}

		/// <summary>
		/// Standard cross product: (1,0,0) × (0,1,0) gives (0,0,1).
		/// </summary>
		private DPoint CrossProduct(DPoint first, DPoint second)
		{
			return new DPoint(first.Y * second.Z - first.Z * second.Y, second.X * first.Z - first.X * second.Z, first.X * second.Y - second.X * first.Y);
		}

		/// <summary>
		/// Rows 0 to 2 hold the X, Y and Z axes, with Z rebuilt as X × Y. Row 3 becomes the negated
		/// origin after it is passed through the rotation rows. Both origin and zDir are
		/// overwritten through ref.
		/// </summary>
		private CADMatrix BuildUCSMatrix(ref DPoint origin, ref DPoint xDir, ref DPoint yDir, ref DPoint zDir)
		{
			CADMatrix Temp = new CADMatrix();
			zDir = CrossProduct(xDir, yDir);
			for (int K = 0; K <= 2; K++) {
				Temp[0, K] = xDir[K];
				Temp[1, K] = yDir[K];
				Temp[2, K] = zDir[K];
				Temp[3, K] = 0;
			}
			origin = Temp.PtXMat(origin);
			for (int K = 0; K <= 2; K++)
				Temp[3, K] = -origin[K];
			return Temp;
		}

		/// <summary>
		/// After this call the sections, tables and layouts are null, so most properties of the
		/// converter throw or return null.
		/// </summary>
		public virtual void Dispose()
		{
			ReleaseAll();
			state = null;
		}
	}
}
