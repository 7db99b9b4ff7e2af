using System;

using CADImport;

using CADImport.FaceModule;

using CADImport.RasterImage;

using CADImport.CADImportForms;

using CADImport.Export;

using CADImport.Export.DirectCADtoDXF;

namespace CADImportNetDemos.CADMergeFilesDemo
{
	/// <summary>
	/// Main window of the viewer: holds the single open CADImage and the view state (offset, scale,
	/// anchor point) that maps it onto the picture box.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{		
		#region Forms
		private MergeForm mergeForm;

		private AboutForm about;

		private LayerForm layerForm;

		private CADImport.Printing.PrintingForm printingForm;

		private OpenFileFromWebForm webFileForm;

		private SetRasterSizeForm sizeForm;

		private static BugReportForm bugForm;

		private RegForm regForm = null;

		private FloatLicForm floatingLicForm = null;
		#endregion

		#region Variables
		private System.Drawing.PointF previousPosition;

		private System.Drawing.PointF position;

		private System.Drawing.SizeF visibleAreaSize;

		private float currentScaling;

		private float previousScaling;

		private int currentClickPosX;

		private int currentClickPosY;

		private bool isMousePressed = false;

		private bool isShowDimensions = true;

		private bool drawMode;

		private bool isShowLineWeight = true;

		private bool isShowText = true;

		private Orbit3D orbit3d;

		private int sizeIndex;

		private CADImage cadImage;

		private ClipRect clipRect;

		private CADPictureBox pictureBox;

		private ListItemSelectEventHandler selectEventHandler;

		private static string filePath = string.Empty;

		private static readonly string fileSettings;

		private const string LoadingStatusText = "Loading...";

		private const string LoadedStatusText = " - loaded";

		private const string CoordinateSeparator = " : ";

		private const string LayerNameCaption = "Name";

		private const string LayerVisibleCaption = "Visible";

		private const string LayerFreezeCaption = "Freeze";

		private const string LayerColorCaption = "Color";

		private const string LayerNameKey = "Name";

		private const string LayerVisibleKey = "Visible";

		private const string LayerFreezeKey = "Freeze";

		private const string LayerColorKey = "Color";
		#endregion

		#region Components
		private System.Windows.Forms.StatusBar stBar;

		internal System.Windows.Forms.MainMenu mainMenu;

		private System.Windows.Forms.MenuItem menuItem2;

		private System.Windows.Forms.MenuItem mExit;

		private System.Windows.Forms.MenuItem mOpenFile;

		private System.Windows.Forms.MenuItem mSaveFile;

		private System.Windows.Forms.MenuItem mFile;

		private System.Windows.Forms.MenuItem aboutMenuItem;

		private System.Windows.Forms.StatusBarPanel sbOpen;

		private System.Windows.Forms.StatusBarPanel sbScale;

		private System.Windows.Forms.ToolBarButton tlbOpen;

		private System.Windows.Forms.ToolBarButton tlbZoomIn;

		private System.Windows.Forms.ToolBarButton tlbZoomOut;

		private System.Windows.Forms.ToolBarButton tlbSave;

		private System.Windows.Forms.ToolBarButton tlbWhite;

		private System.Windows.Forms.ToolBarButton tlbBlack;

		private System.Windows.Forms.ToolBarButton tlbColor;

		private System.Windows.Forms.ToolBar tlbTool;

		private System.Windows.Forms.ToolBarButton tlbOSX;

		private System.Windows.Forms.ToolBarButton tlb3d;

		private System.Windows.Forms.ToolBarButton tlbBlackMode;

		private System.Windows.Forms.ToolBarButton tlbColorMode;

		private System.Windows.Forms.ContextMenu mnContext;

		private System.Windows.Forms.MenuItem miInitial;

		private System.Windows.Forms.MenuItem miTop;

		private System.Windows.Forms.MenuItem miBottom;

		private System.Windows.Forms.MenuItem miLeft;

		private System.Windows.Forms.MenuItem miRight;

		private System.Windows.Forms.MenuItem miFront;

		private System.Windows.Forms.MenuItem miBack;

		private System.Windows.Forms.MenuItem miSW;

		private System.Windows.Forms.MenuItem miSE;

		private System.Windows.Forms.MenuItem miNE;

		private System.Windows.Forms.MenuItem miNW;

		private System.Windows.Forms.StatusBarPanel sbCoord;

		private System.Windows.Forms.ToolBarButton tlbDefSize;

		private System.Windows.Forms.ToolBarButton tlbTextShow;

		private System.Windows.Forms.ToolBarButton tlbDimShow;

		private System.Windows.Forms.ToolBarButton tlbSaveImageClip;

		private System.Windows.Forms.ToolBarButton tlbPrint;

		private System.Windows.Forms.MenuItem closeMenuItem;

		private System.Windows.Forms.MenuItem printMenuItem;

		private System.Windows.Forms.MenuItem helpMenuItem;

		private System.Windows.Forms.MenuItem printprevItem;

		private System.Windows.Forms.MenuItem print2Item;

		private System.Windows.Forms.ToolBarButton tlbMergeFiles;

		private System.Windows.Forms.MenuItem mnSaveAsDXF;

		private System.Windows.Forms.ToolBarButton tlbRect;

		private System.Windows.Forms.SaveFileDialog dlgSaveImg;

		private System.Windows.Forms.ColorDialog dlgColor;

		private System.Windows.Forms.PrintPreviewDialog printPrevDlg;

		private System.Windows.Forms.OpenFileDialog dlgOpenFile;

		private System.Windows.Forms.SaveFileDialog dlgSaveDXF;

		private System.Windows.Forms.PrintPreviewDialog dlgPagePrint;

		private System.Windows.Forms.MenuItem miMerge;

		private System.Windows.Forms.ImageList imgLstToolBtn;

		private System.ComponentModel.IContainer components;
		#endregion

		#region Properties

		public CADImage Image
		{
			get
			{
				return cadImage;
			}
			set
			{
				cadImage = value;
			}
		}

		public bool ShowLineWeight
		{
			get
			{
				return isShowLineWeight;
			}
			set
			{
				isShowLineWeight = value;
			}
		}

		public int CurrentXClickPosition
		{
			get
			{
				return currentClickPosX;
			}
		}

		public int CurrentYClickPosition
		{
			get
			{
				return currentClickPosY;
			}
		}

		public System.Drawing.PointF PreviousPosition
		{
			get
			{
				return previousPosition;
			}
			set
			{
				previousPosition = value;
			}
		}

		public System.Drawing.PointF Position
		{
			get
			{
				return position;
			}
			set
			{
				position = value;
			}
		}

		public float LeftImagePosition
		{
			get
			{
				return position.X;
			}
			set
			{
				position.X = value;
			}
		}

		public float TopImagePosition
		{
			get
			{
				return position.Y;
			}
			set
			{
				position.Y = value;
			}
		}

		public System.Drawing.SizeF VisibleAreaSize
		{
			get
			{
				return visibleAreaSize;
			}
			set
			{
				visibleAreaSize = value;
			}
		}

		public float ImageScale
		{
			get
			{
				return currentScaling;
			}
			set
			{
				currentScaling = value;
			}
		}

		public float ImagePreviousScale
		{
			get
			{
				return previousScaling;
			}
			set
			{
				previousScaling = value;
			}
		}

		public bool DrawMode
		{
			get
			{
				return drawMode;
			}
			set
			{
				drawMode = value;
			}
		}

		/// <summary>
		/// On-screen rectangle of the drawing: the fitted size times the zoom, placed at the
		/// current offset. A fitted area of 800x400 at scale 2 gives 1600x800.
		/// </summary>
		public System.Drawing.RectangleF ImageRectangleF
		{
			get
			{
				return new System.Drawing.RectangleF( LeftImagePosition,
					TopImagePosition, VisibleAreaSize.Width * ImageScale,
					VisibleAreaSize.Height * ImageScale);
			}
		}

		public DRect ImageDRect
		{
			get
			{
					return new DRect(LeftImagePosition, TopImagePosition, VisibleAreaSize.Width * ImageScale,
								VisibleAreaSize.Height * ImageScale);
			}
		}

		/// <summary>
		/// Status bar zoom shown as a percentage of the drawing's physical size. With no image
		/// loaded it falls back to the raw scale factor.
		/// </summary>
		private string RealScale
		{
			get
			{
				if (cadImage != null)
				{
					return string.Format("{0,2:F}%", (VisibleAreaSize.Width * ImageScale / cadImage.AbsWidth) * cadImage.MMToPixelX*100);
				}

				return string.Format("{0}%", ImageScale);
			}
		}
		#endregion

		#region Main and Constructor
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.dlgSaveImg = new System.Windows.Forms.SaveFileDialog();
			this.stBar = new System.Windows.Forms.StatusBar();
			this.sbOpen = new System.Windows.Forms.StatusBarPanel();
			this.sbScale = new System.Windows.Forms.StatusBarPanel();
			this.sbCoord = new System.Windows.Forms.StatusBarPanel();
			this.mainMenu = new System.Windows.Forms.MainMenu(this.components);
			this.mFile = new System.Windows.Forms.MenuItem();
			this.mOpenFile = new System.Windows.Forms.MenuItem();
			this.miMerge = new System.Windows.Forms.MenuItem();
			this.mSaveFile = new System.Windows.Forms.MenuItem();
			this.mnSaveAsDXF = new System.Windows.Forms.MenuItem();
			this.printMenuItem = new System.Windows.Forms.MenuItem();
			this.print2Item = new System.Windows.Forms.MenuItem();
			this.printprevItem = new System.Windows.Forms.MenuItem();
			this.closeMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.mExit = new System.Windows.Forms.MenuItem();
			this.helpMenuItem = new System.Windows.Forms.MenuItem();
			this.aboutMenuItem = new System.Windows.Forms.MenuItem();
			this.dlgColor = new System.Windows.Forms.ColorDialog();
			this.tlbTool = new System.Windows.Forms.ToolBar();
			this.tlbOpen = new System.Windows.Forms.ToolBarButton();
			this.tlbMergeFiles = new System.Windows.Forms.ToolBarButton();
			this.tlbZoomIn = new System.Windows.Forms.ToolBarButton();
			this.tlbZoomOut = new System.Windows.Forms.ToolBarButton();
			this.tlbSave = new System.Windows.Forms.ToolBarButton();
			this.tlbWhite = new System.Windows.Forms.ToolBarButton();
			this.tlbBlack = new System.Windows.Forms.ToolBarButton();
			this.tlbColor = new System.Windows.Forms.ToolBarButton();
			this.tlb3d = new System.Windows.Forms.ToolBarButton();
			this.mnContext = new System.Windows.Forms.ContextMenu();
			this.miInitial = new System.Windows.Forms.MenuItem();
			this.miTop = new System.Windows.Forms.MenuItem();
			this.miBottom = new System.Windows.Forms.MenuItem();
			this.miLeft = new System.Windows.Forms.MenuItem();
			this.miRight = new System.Windows.Forms.MenuItem();
			this.miFront = new System.Windows.Forms.MenuItem();
			this.miBack = new System.Windows.Forms.MenuItem();
			this.miSW = new System.Windows.Forms.MenuItem();
			this.miSE = new System.Windows.Forms.MenuItem();
			this.miNE = new System.Windows.Forms.MenuItem();
			this.miNW = new System.Windows.Forms.MenuItem();
			this.tlbOSX = new System.Windows.Forms.ToolBarButton();
			this.tlbBlackMode = new System.Windows.Forms.ToolBarButton();
			this.tlbColorMode = new System.Windows.Forms.ToolBarButton();
			this.tlbDefSize = new System.Windows.Forms.ToolBarButton();
			this.tlbTextShow = new System.Windows.Forms.ToolBarButton();
			this.tlbDimShow = new System.Windows.Forms.ToolBarButton();
			this.tlbSaveImageClip = new System.Windows.Forms.ToolBarButton();
			this.tlbPrint = new System.Windows.Forms.ToolBarButton();
			this.tlbRect = new System.Windows.Forms.ToolBarButton();
			this.imgLstToolBtn = new System.Windows.Forms.ImageList(this.components);
			this.dlgPagePrint = new System.Windows.Forms.PrintPreviewDialog();
			this.dlgOpenFile = new System.Windows.Forms.OpenFileDialog();
			this.dlgSaveDXF = new System.Windows.Forms.SaveFileDialog();
			this.pictureBox = new CADImport.FaceModule.CADPictureBox();
			((System.ComponentModel.ISupportInitialize)(this.sbOpen)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbScale)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbCoord)).BeginInit();
			this.SuspendLayout();
			// 
			// dlgSaveImg
			// 
			resources.ApplyResources(this.dlgSaveImg, "dlgSaveImg");
			this.dlgSaveImg.RestoreDirectory = true;
			// 
			// stBar
			// 
			resources.ApplyResources(this.stBar, "stBar");
			this.stBar.Name = "stBar";
			this.stBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
                                                                                     this.sbOpen,
                                                                                     this.sbScale,
                                                                                     this.sbCoord});
			this.stBar.ShowPanels = true;
			// 
			// sbOpen
			// 
			this.sbOpen.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			resources.ApplyResources(this.sbOpen, "sbOpen");
			// 
			// sbScale
			// 
			this.sbScale.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			resources.ApplyResources(this.sbScale, "sbScale");
			// 
			// sbCoord
			// 
			resources.ApplyResources(this.sbCoord, "sbCoord");
			this.sbCoord.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                     this.mFile,
                                                                                     this.helpMenuItem});
			// 
			// mFile
			// 
			this.mFile.Index = 0;
			this.mFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                       this.mOpenFile,
                                                                                       this.miMerge,
                                                                                       this.mSaveFile,
                                                                                       this.mnSaveAsDXF,
                                                                                       this.printMenuItem,
                                                                                       this.print2Item,
                                                                                       this.printprevItem,
                                                                                       this.closeMenuItem,
                                                                                       this.menuItem2,
                                                                                       this.mExit});
			resources.ApplyResources(this.mFile, "mFile");
			// 
			// mOpenFile
			// 
			this.mOpenFile.Index = 0;
			resources.ApplyResources(this.mOpenFile, "mOpenFile");
			this.mOpenFile.Click += new System.EventHandler(this.OpenFile_Click);
			// 
			// miMerge
			// 
			this.miMerge.Index = 1;
			resources.ApplyResources(this.miMerge, "miMerge");
			this.miMerge.Click += new System.EventHandler(this.LoadEmptyItem_Click);
			// 
			// mSaveFile
			// 
			resources.ApplyResources(this.mSaveFile, "mSaveFile");
			this.mSaveFile.Index = 2;
			this.mSaveFile.Click += new System.EventHandler(this.SaveFileMenu_Click);
			// 
			// mnSaveAsDXF
			// 
			resources.ApplyResources(this.mnSaveAsDXF, "mnSaveAsDXF");
			this.mnSaveAsDXF.Index = 3;
			this.mnSaveAsDXF.Click += new System.EventHandler(this.SaveAsDXFItem_Click);
			// 
			// printMenuItem
			// 
			resources.ApplyResources(this.printMenuItem, "printMenuItem");
			this.printMenuItem.Index = 4;
			this.printMenuItem.Click += new System.EventHandler(this.PrintMenuItem_Click);
			// 
			// print2Item
			// 
			resources.ApplyResources(this.print2Item, "print2Item");
			this.print2Item.Index = 5;
			this.print2Item.Click += new System.EventHandler(this.print2Item_Click);
			// 
			// printprevItem
			// 
			resources.ApplyResources(this.printprevItem, "printprevItem");
			this.printprevItem.Index = 6;
			this.printprevItem.Click += new System.EventHandler(this.printprevItem_Click);
			// 
			// closeMenuItem
			// 
			resources.ApplyResources(this.closeMenuItem, "closeMenuItem");
			this.closeMenuItem.Index = 7;
			this.closeMenuItem.Click += new System.EventHandler(this.CloseFileItem_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 8;
			resources.ApplyResources(this.menuItem2, "menuItem2");
			// 
			// mExit
			// 
			this.mExit.Index = 9;
			resources.ApplyResources(this.mExit, "mExit");
			this.mExit.Click += new System.EventHandler(this.ExitItem_Click);
			// 
			// helpMenuItem
			// 
			this.helpMenuItem.Index = 1;
			this.helpMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                         this.aboutMenuItem});
			resources.ApplyResources(this.helpMenuItem, "helpMenuItem");
			// 
			// aboutMenuItem
			// 
			this.aboutMenuItem.Index = 0;
			resources.ApplyResources(this.aboutMenuItem, "aboutMenuItem");
			this.aboutMenuItem.Click += new System.EventHandler(this.AboutItem_Click);
			// 
			// tlbTool
			// 
			resources.ApplyResources(this.tlbTool, "tlbTool");
			this.tlbTool.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tlbTool.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
                                                                                       this.tlbOpen,
                                                                                       this.tlbMergeFiles,
                                                                                       this.tlbZoomIn,
                                                                                       this.tlbZoomOut,
                                                                                       this.tlbSave,
                                                                                       this.tlbWhite,
                                                                                       this.tlbBlack,
                                                                                       this.tlbColor,
                                                                                       this.tlb3d,
                                                                                       this.tlbOSX,
                                                                                       this.tlbBlackMode,
                                                                                       this.tlbColorMode,
                                                                                       this.tlbDefSize,
                                                                                       this.tlbTextShow,
                                                                                       this.tlbDimShow,
                                                                                       this.tlbSaveImageClip,
                                                                                       this.tlbPrint,
                                                                                       this.tlbRect});
			this.tlbTool.ImageList = this.imgLstToolBtn;
			this.tlbTool.Name = "tlbTool";
			this.tlbTool.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tlbTool_ButtonClick);
			// 
			// tlbOpen
			// 
			resources.ApplyResources(this.tlbOpen, "tlbOpen");
			this.tlbOpen.Name = "tlbOpen";
			// 
			// tlbMergeFiles
			// 
			resources.ApplyResources(this.tlbMergeFiles, "tlbMergeFiles");
			this.tlbMergeFiles.Name = "tlbMergeFiles";
			this.tlbMergeFiles.Tag = "";
			// 
			// tlbZoomIn
			// 
			resources.ApplyResources(this.tlbZoomIn, "tlbZoomIn");
			this.tlbZoomIn.Name = "tlbZoomIn";
			// 
			// tlbZoomOut
			// 
			resources.ApplyResources(this.tlbZoomOut, "tlbZoomOut");
			this.tlbZoomOut.Name = "tlbZoomOut";
			// 
			// tlbSave
			// 
			resources.ApplyResources(this.tlbSave, "tlbSave");
			this.tlbSave.Name = "tlbSave";
			// 
			// tlbWhite
			// 
			resources.ApplyResources(this.tlbWhite, "tlbWhite");
			this.tlbWhite.Name = "tlbWhite";
			// 
			// tlbBlack
			// 
			resources.ApplyResources(this.tlbBlack, "tlbBlack");
			this.tlbBlack.Name = "tlbBlack";
			// 
			// tlbColor
			// 
			resources.ApplyResources(this.tlbColor, "tlbColor");
			this.tlbColor.Name = "tlbColor";
			// 
			// tlb3d
			// 
			this.tlb3d.DropDownMenu = this.mnContext;
			resources.ApplyResources(this.tlb3d, "tlb3d");
			this.tlb3d.Name = "tlb3d";
			this.tlb3d.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
			// 
			// mnContext
			// 
			this.mnContext.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                     this.miInitial,
                                                                                     this.miTop,
                                                                                     this.miBottom,
                                                                                     this.miLeft,
                                                                                     this.miRight,
                                                                                     this.miFront,
                                                                                     this.miBack,
                                                                                     this.miSW,
                                                                                     this.miSE,
                                                                                     this.miNE,
                                                                                     this.miNW});
			// 
			// miInitial
			// 
			this.miInitial.Index = 0;
			resources.ApplyResources(this.miInitial, "InitialViewMenuItem");
			this.miInitial.Click += new System.EventHandler(this.miInitial_Click);
			// 
			// miTop
			// 
			this.miTop.Index = 1;
			resources.ApplyResources(this.miTop, "TopViewMenuItem");
			this.miTop.Click += new System.EventHandler(this.miTop_Click);
			// 
			// miBottom
			// 
			this.miBottom.Index = 2;
			resources.ApplyResources(this.miBottom, "BottomViewMenuItem");
			this.miBottom.Click += new System.EventHandler(this.miBottom_Click);
			// 
			// miLeft
			// 
			this.miLeft.Index = 3;
			resources.ApplyResources(this.miLeft, "LeftViewMenuItem");
			this.miLeft.Click += new System.EventHandler(this.miLeft_Click);
			// 
			// miRight
			// 
			this.miRight.Index = 4;
			resources.ApplyResources(this.miRight, "RightViewMenuItem");
			this.miRight.Click += new System.EventHandler(this.miRight_Click);
			// 
			// miFront
			// 
			this.miFront.Index = 5;
			resources.ApplyResources(this.miFront, "FrontViewMenuItem");
			this.miFront.Click += new System.EventHandler(this.miFront_Click);
			// 
			// miBack
			// 
			this.miBack.Index = 6;
			resources.ApplyResources(this.miBack, "BackViewMenuItem");
			this.miBack.Click += new System.EventHandler(this.miBack_Click);
			// 
			// miSW
			// 
			this.miSW.Index = 7;
			resources.ApplyResources(this.miSW, "SWViewMenuItem");
			this.miSW.Click += new System.EventHandler(this.miSW_Click);
			// 
			// miSE
			// 
			this.miSE.Index = 8;
			resources.ApplyResources(this.miSE, "SEViewMenuItem");
			this.miSE.Click += new System.EventHandler(this.miSE_Click);
			// 
			// miNE
			// 
			this.miNE.Index = 9;
			resources.ApplyResources(this.miNE, "NEViewMenuItem");
			this.miNE.Click += new System.EventHandler(this.miNE_Click);
			// 
			// miNW
			// 
			this.miNW.Index = 10;
			resources.ApplyResources(this.miNW, "NWViewMenuItem");
			this.miNW.Click += new System.EventHandler(this.miNW_Click);
			// 
			// tlbOSX
			// 
			resources.ApplyResources(this.tlbOSX, "tlbOSX");
			this.tlbOSX.Name = "tlbOSX";
			this.tlbOSX.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			// 
			// tlbBlackMode
			// 
			resources.ApplyResources(this.tlbBlackMode, "tlbBlackMode");
			this.tlbBlackMode.Name = "tlbBlackMode";
			this.tlbBlackMode.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			// 
			// tlbColorMode
			// 
			resources.ApplyResources(this.tlbColorMode, "tlbColorMode");
			this.tlbColorMode.Name = "tlbColorMode";
			this.tlbColorMode.Pushed = true;
			this.tlbColorMode.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			// 
			// tlbDefSize
			// 
			resources.ApplyResources(this.tlbDefSize, "tlbDefSize");
			this.tlbDefSize.Name = "tlbDefSize";
			// 
			// tlbTextShow
			// 
			resources.ApplyResources(this.tlbTextShow, "tlbTextShow");
			this.tlbTextShow.Name = "tlbTextShow";
			this.tlbTextShow.Pushed = true;
			// 
			// tlbDimShow
			// 
			resources.ApplyResources(this.tlbDimShow, "tlbDimShow");
			this.tlbDimShow.Name = "tlbDimShow";
			this.tlbDimShow.Pushed = true;
			// 
			// tlbSaveImageClip
			// 
			resources.ApplyResources(this.tlbSaveImageClip, "tlbSaveImageClip");
			this.tlbSaveImageClip.Name = "tlbSaveImageClip";
			// 
			// tlbPrint
			// 
			resources.ApplyResources(this.tlbPrint, "tlbPrint");
			this.tlbPrint.Name = "tlbPrint";
			// 
			// tlbRect
			// 
			resources.ApplyResources(this.tlbRect, "tlbRect");
			this.tlbRect.Name = "tlbRect";
			// 
			// imgLstToolBtn
			// 
			this.imgLstToolBtn.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgLstToolBtn.ImageStream")));
			this.imgLstToolBtn.TransparentColor = System.Drawing.Color.Magenta;
			this.imgLstToolBtn.Images.SetKeyName(0, "");
			this.imgLstToolBtn.Images.SetKeyName(1, "");
			this.imgLstToolBtn.Images.SetKeyName(2, "");
			this.imgLstToolBtn.Images.SetKeyName(3, "");
			this.imgLstToolBtn.Images.SetKeyName(4, "");
			this.imgLstToolBtn.Images.SetKeyName(5, "");
			this.imgLstToolBtn.Images.SetKeyName(6, "");
			this.imgLstToolBtn.Images.SetKeyName(7, "");
			this.imgLstToolBtn.Images.SetKeyName(8, "");
			this.imgLstToolBtn.Images.SetKeyName(9, "");
			this.imgLstToolBtn.Images.SetKeyName(10, "");
			this.imgLstToolBtn.Images.SetKeyName(11, "");
			this.imgLstToolBtn.Images.SetKeyName(12, "");
			this.imgLstToolBtn.Images.SetKeyName(13, "");
			this.imgLstToolBtn.Images.SetKeyName(14, "");
			this.imgLstToolBtn.Images.SetKeyName(15, "");
			this.imgLstToolBtn.Images.SetKeyName(16, "dimensions.bmp");
			this.imgLstToolBtn.Images.SetKeyName(17, "");
			this.imgLstToolBtn.Images.SetKeyName(18, "");
			this.imgLstToolBtn.Images.SetKeyName(19, "");
			this.imgLstToolBtn.Images.SetKeyName(20, "");
			this.imgLstToolBtn.Images.SetKeyName(21, "");
			this.imgLstToolBtn.Images.SetKeyName(22, "");
			this.imgLstToolBtn.Images.SetKeyName(23, "");
			this.imgLstToolBtn.Images.SetKeyName(24, "");
			this.imgLstToolBtn.Images.SetKeyName(25, "");
			this.imgLstToolBtn.Images.SetKeyName(26, "");
			this.imgLstToolBtn.Images.SetKeyName(27, "");
			this.imgLstToolBtn.Images.SetKeyName(28, "");
			this.imgLstToolBtn.Images.SetKeyName(29, "");
			this.imgLstToolBtn.Images.SetKeyName(30, "");
			this.imgLstToolBtn.Images.SetKeyName(31, "");
			this.imgLstToolBtn.Images.SetKeyName(32, "");
			this.imgLstToolBtn.Images.SetKeyName(33, "");
			this.imgLstToolBtn.Images.SetKeyName(34, "merge.bmp");
			this.imgLstToolBtn.Images.SetKeyName(35, "merge_dis.bmp");
			// 
			// dlgPagePrint
			// 
			resources.ApplyResources(this.dlgPagePrint, "printPrevDlg");
			this.dlgPagePrint.Name = "printPrevDlg";
			// 
			// dlgOpenFile
			// 
			this.dlgOpenFile.DefaultExt = "*.dxf;*.dwg";
			resources.ApplyResources(this.dlgOpenFile, "dlgOpenFile");
			this.dlgOpenFile.ShowHelp = true;
			// 
			// dlgSaveDXF
			// 
			this.dlgSaveDXF.DefaultExt = "*.dxf";
			resources.ApplyResources(this.dlgSaveDXF, "dlgSaveDXF");
			// 
			// pictureBox
			// 
			this.pictureBox.BackColor = System.Drawing.Color.Black;
			this.pictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pictureBox.Cursor = System.Windows.Forms.Cursors.Default;
			resources.ApplyResources(this.pictureBox, "cadPictBox");
			this.pictureBox.DoubleBuffering = true;
			this.pictureBox.Name = "cadPictBox";
			this.pictureBox.Position = new System.Drawing.Point(0, 0);
			this.pictureBox.TabStop = false;
			this.pictureBox.VirtualSize = new System.Drawing.Size(0, 0);
			this.pictureBox.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox_Paint);
			this.pictureBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseMove);
			this.pictureBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
			this.pictureBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
			// 
			// MainForm
			// 
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.pictureBox);
			this.Controls.Add(this.tlbTool);
			this.Controls.Add(this.stBar);
			this.Menu = this.mainMenu;
			this.Name = "MainForm";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Deactivate += new System.EventHandler(this.MainForm_Deactivate);
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.Shown += new System.EventHandler(this.MainForm_Shown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Close_Event);
			this.Resize += new System.EventHandler(this.MainForm_Resize);
			((System.ComponentModel.ISupportInitialize)(this.sbOpen)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbScale)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbCoord)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private void MainForm_Shown(object sender, EventArgs e)
		{
			using (DemoForm demoForm = new DemoForm())
			{
				demoForm.ShowDialog();
			}
		}
		
		private static void CheckArgument(string[] args)
		{
			// Only the first command-line argument is used, as a file to open once the form has
			// loaded.
			if (args.Length!=0)
			{
				MainForm.filePath = args[0];
			}
		}

		static MainForm()
		{
			fileSettings = System.Windows.Forms.Application.StartupPath+@"\Settings.txt";
		}

		[STAThread]
		static void Main(string[] param)
		{
			// The bug report form is created before the message loop starts, so OnThreadException
			// can always show it.
			MainForm.bugForm = new BugReportForm();
			System.Windows.Forms.Application.EnableVisualStyles();
			System.Windows.Forms.Application.DoEvents();
			CheckArgument(param);
			// Routes unhandled exceptions from the UI thread to the bug report dialog instead of
			// the default handler.
			System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(OnThreadException);
			System.Windows.Forms.Application.Run(new MainForm());
		}

		private static void OnThreadException(object sender, System.Threading.ThreadExceptionEventArgs t)
		{
			bugForm.ShowErrorDialog(t.Exception); 
		}       

		/// <summary>
		/// Only the scale changes here. The zoom anchor is PreviousPosition, which mouse move keeps
		/// at the cursor. The offset is moved by CorrectScaling on the next paint, so
		/// ImagePreviousScale must hold the old scale until then.
		/// </summary>
		public void Zoom(float i, System.Drawing.PointF pt)
		{
			if (cadImage == null)
				return;

			ImagePreviousScale = ImageScale;
			ImageScale *= i;
			// Lower limit on the scale, so repeated zooming out never reaches zero.
			if (ImageScale < 0.005)
				ImageScale = 0.005f;
			pictureBox.Invalidate();
		}

		/// <summary>
		/// Rescales the offset so the point under PreviousPosition stays fixed on screen. With
		/// anchor X 400, left 100 and scale going from 1 to 2, the anchor is 300 px into the image,
		/// then 600, so left becomes 400 - 600 = -200.
		/// </summary>
		void CorrectScaling()
		{
			LeftImagePosition =
				PreviousPosition.X - (PreviousPosition.X - LeftImagePosition)*
				ImageScale/ImagePreviousScale;

			TopImagePosition =
				PreviousPosition.Y - (PreviousPosition.Y - TopImagePosition)*
				ImageScale/ImagePreviousScale;

			// After this call the ratio is 1, so repeated paints do not shift the image again.
			ImagePreviousScale = ImageScale;
		}

		void MouseWheelHandler(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// 0.8 and 1.25 are reciprocals, so one notch out and one notch in return to the same
			// scale.
			if (e.Delta < 0)
			{
				Zoom(0.8f, e.Location);
			}
			else
			{
				Zoom(1.25f, e.Location);
			}			
		}

		/// <summary>
		/// Turns the image offset into a scroll position. An offset of -150 means 150 px scrolled.
		/// A positive offset means the image starts inside the box, so the scroll position is 0.
		/// </summary>
		private void SetPositionPictureBox(System.Drawing.PointF newPosition)
		{
			int x;
			if (newPosition.X > 0)
				x = 0;
			else
				x = (int)System.Math.Abs(newPosition.X);

			// The scroll position is clamped to the virtual size on each axis.
			if (x > pictureBox.VirtualSize.Width)
			{
				x = pictureBox.VirtualSize.Width;
			}
			int y;
			if (newPosition.Y > 0)
				y = 0;
			else
				y = (int) System.Math.Abs(newPosition.Y);
			if (y > pictureBox.VirtualSize.Height)
				y = pictureBox.VirtualSize.Height;

			pictureBox.SetPositionNoInvalidate(new System.Drawing.Point(x, y));
		}

		public MainForm()
		{
			SetDefaultValues();
			
			// InitComponents uses pictureBox, so it must run after InitializeComponent has created
			// the controls.
			InitializeComponent();
			InitComponents();
			CADConst.DefaultSHXParameters.SearchSHXPaths = true;
			// GetFullPath resolves these against the current directory. The two folders are joined
			// with ';' as one search list.
			string startupDir = System.IO.Path.GetFullPath(@"..\shx")
				+ ";" + System.IO.Path.GetFullPath(@"..\..\..\..\..\shx");
			CADConst.DefaultSHXParameters.SHXSearchPaths = startupDir;			
			CADConst.DefaultSHXParameters.UseSHXFonts = true;
		}

		/// <summary>
		/// Creates the helper forms and resets the view state. It runs before the controls exist,
		/// so it must not touch any control.
		/// </summary>
		void SetDefaultValues()
		{
			ImagePreviousScale = 1f;
			sizeIndex = 0;
			ImageScale = 1f;
			isShowDimensions = true;
			drawMode = true;
			isShowText = true;
			isShowLineWeight = true;
			PreviousPosition = new System.Drawing.PointF(0,0);
			orbit3d = new Orbit3D();
			orbit3d.RotateEvent += new CADImportEventHandler(DoRotateEvent);

			layerForm = new LayerForm();
			about = new AboutForm();
			mergeForm = new MergeForm();
			sizeForm = new SetRasterSizeForm();
			webFileForm = new OpenFileFromWebForm();
			floatingLicForm = new FloatLicForm();
			floatingLicForm.Change += new System.EventHandler(SetChangedPictureBoxPosition);
			regForm = new RegForm();
			printingForm = new CADImport.Printing.PrintingForm();
			printingForm.LayerForm = layerForm;
			selectEventHandler = new ListItemSelectEventHandler(layerForm_ItemSelect);
			printPrevDlg = new System.Windows.Forms.PrintPreviewDialog();
		}

		void InitComponents()
		{
			SetMenuEventHandler();
			clipRect = new ClipRect(pictureBox);
			clipRect.MultySelect = false;
			pictureBox.MouseWheel += new System.Windows.Forms.MouseEventHandler(MouseWheelHandler);
			pictureBox.ScrollEvent += new ScrollEventHandlerExt(pictureBox_Scroll);
			mergeForm.ResizeEvent += new CADImportEventHandler(DoResize);
		}

		void DoRotateEvent()
		{
			if (cadImage == null)
			{
				return;
			}

			// Extents are recomputed after an orbit rotation, so the refit uses the rotated
			// bounds.
			cadImage.GetExtents();
			DoResize();
		}

		void pictureBox_Scroll(object sender, ScrollEventArgsExt e)
		{
			// A scroll event that reports no movement from position 0 is treated as a 5 px step.
			// The image then moves 5 px down or right.
			if (e.NewValue == 0 && e.OldValue == 0)
            {
                e.NewValue = -5;
            }
            
			// The offset moves opposite to the scroll value. Scrolling 20 px forward moves the
			// image 20 px up or left.
			if (e.ScrollOrientation == ScrollOrientation.VerticalScroll)
			{
				TopImagePosition -= (e.NewValue - e.OldValue);
			}
			if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
			{
				LeftImagePosition -= (e.NewValue - e.OldValue);
			}
			pictureBox.Invalidate();
		}

		void ChooseColorMode(bool val)
		{
			if (val)
			{
				DoNormalColor();
			}
			else
			{
				DoBlackColor();
			}
		}

		void ChooseBackground(bool val)
		{
			if (val)
				Black_Click();
			else
				White_Click();
		}

		void SetChangedPictureBoxPosition(object sender, System.EventArgs e)
		{
			pictureBox.Invalidate();
		}

		private void SetMenuEventHandler()
		{
			orbit3d.Parent = pictureBox;
		}
		#endregion

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Loading
		private void ClearLayerList()
		{
			layerForm.LayerList.Clear();
			layerForm.LayerList.SelectItemEvent -= selectEventHandler;
		}

		public void ShowLoadFileDialog()
		{
			ClearLayerList();
			pictureBox.Enabled = false;
			if (dlgOpenFile.ShowDialog() != System.Windows.Forms.DialogResult.OK)
			{
				pictureBox.Visible = true;
				pictureBox.Enabled = true;
				return;
			}
			pictureBox.Enabled = true;
			LoadFile(dlgOpenFile.FileName);
		}

		public void LoadFile(string fileName)
		{
			if (fileName != null)
			{
				// The old image is disposed and the layer handler detached first.
				// IntializeLayerForm only fills an empty list, and it attaches the handler again.
				if (cadImage != null)
				{
					cadImage.Dispose();
					cadImage = null;
					layerForm.LayerList.Clear();
					layerForm.LayerList.SelectItemEvent -= selectEventHandler;
				}
				SetCursor(System.Windows.Forms.Cursors.WaitCursor);
				stBar.Panels[0].Text = LoadingStatusText;
				// Every new file starts at scale 1 with no offset. DoResize then refits it.
				ImageScale = 1f;
				ImagePreviousScale = 1f;
				Position = new System.Drawing.PointF(0, 0);
				cadImage = CADImage.CreateImageByExtension(fileName);
				// A raster image is given the picture box before it loads.
				if (cadImage is CADRasterImage)
				{
					(cadImage as CADRasterImage).Control = pictureBox;
				}
			}
			if (cadImage != null)
			{
				// Web paths and local paths go through different loaders.
				if (CADConst.IsWebPath(fileName))
					cadImage.LoadFromWeb(fileName);
				else
					cadImage.LoadFromFile(fileName);
			}
			stBar.Panels[0].Text = System.IO.Path.GetFileName(fileName) + LoadedStatusText;
			CADImage.LastLoadedFilePath = System.IO.Path.GetDirectoryName(fileName);
			SetCADImageOptions();
		}

		public void ChangeShowLineWeight()
		{
			isShowLineWeight = !isShowLineWeight;
			cadImage.IsShowLineWeight = isShowLineWeight;
			pictureBox.Invalidate();
		}

		public void SetCADImageOptions()
		{
			cadImage.UseDoubleBuffering = false;
			cadImage.IsShowLineWeight = isShowLineWeight;
			cadImage.IsWithoutMargins = true;
			orbit3d.CADImage = cadImage;
			orbit3d.Visible = false;
			orbit3d.Disable3dOrbit();
			// Reapplies the current background choice to the new image. White_Click and
			// Black_Click also set the drawing's default colour to the opposite colour.
			if (pictureBox.BackColor == System.Drawing.Color.White)
				White_Click();
			else
				Black_Click();
			SetCursor(System.Windows.Forms.Cursors.Default);
			// Black mode is stored here, not in the image, so it has to be set again on each new
			// image.
			if (!DrawMode)
				DoBlackColor();
			IntializeLayerForm();
			ObjEntity.cadImage = cadImage;
			printingForm.Image = cadImage;
			mergeForm.Image = cadImage;
			// The fit must be computed before the scroll position is set from the offset.
			DoResize();
			SetPositionPictureBox(Position);
		}

		private void SetCursor(System.Windows.Forms.Cursor cursor)
		{
			this.Cursor = cursor;
			pictureBox.Cursor = cursor;
		}

		public void LoadEmptyImage()
		{
			layerForm.LayerList.Clear();
			layerForm.LayerList.SelectItemEvent -= selectEventHandler;
			if (cadImage != null)
			{
				cadImage.Dispose();
				cadImage = null;
			}
			cadImage = new CADImage();
			cadImage.InitialNewImage();
			// These indices follow the button order in InitializeComponent: 8 orbit, 9 axes, 10
			// black mode, 11 colour mode. Reordering the toolbar breaks every hard-coded index in
			// this class.
			tlbTool.Buttons[9].Pushed = cadImage.IsDraw3DAxes;
			tlbTool.Buttons[10].Pushed = false;
			tlbTool.Buttons[8].Pushed = false;
			tlbTool.Buttons[11].Pushed = true;
			EnableButton(true);
			SetCADImageOptions();
		}

		public void EnableButton(bool aVal)
		{
			// Buttons 2 to 17 need an image. Open and Merge (0 and 1) stay enabled without one.
			for (int i = 2; i < 18; i++)
				tlbTool.Buttons[i].Enabled = aVal;
			mSaveFile.Enabled = aVal;
			closeMenuItem.Enabled = aVal;
			printMenuItem.Enabled = aVal;
			printprevItem.Enabled = aVal;
			print2Item.Enabled = aVal;
			mnSaveAsDXF.Enabled = aVal;
		}
		#endregion

		#region Zoom and Drawing
		private void ZoomIn_Click(object sender, System.EventArgs e)
		{
			DoZoomIn();
		}

		public void DoZoomIn()
		{
			if (cadImage == null)
				return;
			// Zooming from the toolbar anchors on the box centre. currentScaling changes while
			// previousScaling keeps the old value, so CorrectScaling sees the factor of 2 on
			// paint.
			previousPosition = new System.Drawing.PointF(pictureBox.ClientRectangle.Width / 2f, pictureBox.ClientRectangle.Height / 2f);
			currentScaling *= 2f;
			pictureBox.Invalidate();
			SetPositionPictureBox(Position);
		}

		private void ZoomOut_Click(object sender, System.EventArgs e)
		{
			DoZoomOut();
		}

		public void DoZoomOut()
		{
			if (cadImage == null)
				return;
			previousPosition = new System.Drawing.PointF(pictureBox.ClientRectangle.Width / 2f, pictureBox.ClientRectangle.Height / 2f);
			currentScaling /= 2f;
			pictureBox.Invalidate();
			SetPositionPictureBox(Position);
		}

		private void pictureBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (cadImage == null)
				return;
			DrawCADImage(e.Graphics);
			stBar.Panels[1].Text = RealScale;
		}

		public void DrawCADImage(System.Drawing.Graphics gr)
		{
			// Any exception while drawing is discarded. A failed frame does not reach the bug
			// report dialog.
			try
			{
				// Order matters: fix the offset for any scale change, then size the scroll area,
				// then scroll, then draw with the updated rectangle.
				CorrectScaling();
				SetSizePictureBox(new System.Drawing.Size((int)(ImageRectangleF.Width + 0.5), (int)(ImageRectangleF.Height + 0.5)));
				SetPositionPictureBox(Position);
				cadImage.Draw(gr, ImageRectangleF, pictureBox);
			}
			catch
			{
			}
		}

		private bool IsImageSmallerThanPictureBox()
		{
			System.Drawing.RectangleF rect = ImageRectangleF;
			return rect.Width <= pictureBox.Size.Width || rect.Height <= pictureBox.Height;
		}

		/// <summary>
		/// Sets the scrollable size. When the image is partly off screen and smaller than the box
		/// on one axis, the size is widened by the offset so scrolling can reach both edges.
		/// </summary>
		public void SetSizePictureBox(System.Drawing.Size sz)
		{
			if (position.X < 0 || position.Y < 0 || position.X + sz.Width > pictureBox.Width || position.Y + sz.Height > pictureBox.Height)
			{
				if (IsImageSmallerThanPictureBox())
				{
					if (position.X < 0)
						sz.Width = (int)(pictureBox.Width - position.X);
					if (position.Y < 0)
						sz.Height = (int)(pictureBox.Height - position.Y);
					if (position.X + sz.Width > pictureBox.Width)
						sz.Width = (int)(pictureBox.Width + position.X);
					if (position.Y + sz.Height > pictureBox.Height)
						sz.Height = (int)(pictureBox.Height + position.Y);
				}
			}
			pictureBox.SetVirtualSizeNoInvalidate(sz);
		}

		private void pictureBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			isMousePressed = false;
			if (this.Cursor == System.Windows.Forms.Cursors.Hand)
				SetCursor(System.Windows.Forms.Cursors.Default);
			if (!clipRect.Enabled || clipRect.Type != RectangleType.Zooming)
				return;

			System.Drawing.SizeF clientSize = new System.Drawing.SizeF(pictureBox.ClientSize.Width, pictureBox.ClientSize.Height);
			// A rectangle of 5 px or less on either side is treated as a click, not a zoom
			// request.
			if (clipRect.ClientRectangle.Width <= 5 || clipRect.ClientRectangle.Height <= 5)
				return;
			// No zoom to a rectangle above scale 1000.
			if (ImageScale > 1000f)
				return;

			float rectWidth = clipRect.ClientRectangle.Width;
			float rectHeight = clipRect.ClientRectangle.Height;
			System.Drawing.RectangleF newRect = ImageRectangleF;
			// The image is shifted so the rectangle's top-left becomes the origin before scaling.
			newRect.Offset(-clipRect.ClientRectangle.Left, -clipRect.ClientRectangle.Top);
			float scaleX = clientSize.Width / rectWidth;
			float scaleY = clientSize.Height / rectHeight;
			float offsetX = 0f;
			float offsetY = 0f;
			float scale;
			// Picks the larger uniform scale at which the whole rectangle still fits, and centres
			// it on the other axis. For a client area of 800x600 and a 200x100 rectangle, scaleX
			// is 4 and scaleY is 6. 4 x 100 = 400 fits in 600, so the scale is 4 and offsetY =
			// (600 - 400) / 2 = 100.
			if (scaleX * rectHeight > clientSize.Height)
			{
				scale = scaleY;
				offsetX = (clientSize.Width - scale * rectWidth) / 2f;
			}
			else
			{
				scale = scaleX;
				offsetY = (clientSize.Height - scale * rectHeight) / 2f;
			}
			newRect = new System.Drawing.RectangleF(scale * newRect.Left, scale * newRect.Top, scale * ImageRectangleF.Width, scale * ImageRectangleF.Height);
			newRect.Offset(offsetX, offsetY);
			LeftImagePosition = newRect.Left;
			TopImagePosition = newRect.Top;
			// The offset computed above is final. Zoom changes only the scale.
			PreviousPosition = new System.Drawing.PointF(LeftImagePosition, TopImagePosition);
			Zoom(scale, e.Location);
			// Sets the ratio to 1 so CorrectScaling does not move the offset a second time on
			// paint.
			ImagePreviousScale = ImageScale;
		}

		private void pictureBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Right or middle button starts panning. The left button starts a zoom rectangle.
			if (e.Button == System.Windows.Forms.MouseButtons.Right || e.Button == System.Windows.Forms.MouseButtons.Middle)
			{
				SetCursor(System.Windows.Forms.Cursors.Hand);
				currentClickPosX = e.X;
				currentClickPosY = e.Y;
				isMousePressed = true;
				return;
			}
			// A zoom rectangle is not started while one is active, with no image, or in orbit
			// mode.
			if (!clipRect.Enabled && cadImage != null && !orbit3d.Visible)
				clipRect.EnableRect(RectangleType.Zooming, new System.Drawing.Rectangle(e.X, e.Y, 0, 0));
		}

		private void pictureBox_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			pictureBox.Focus();
			if (cadImage == null)
				return;
			if (isMousePressed && !orbit3d.Visible)
			{
				// Only the increment since the last move is applied, because the click position is
				// updated each time.
				position.X -= currentClickPosX - e.X;
				position.Y -= currentClickPosY - e.Y;
				currentClickPosX = e.X;
				currentClickPosY = e.Y;
				pictureBox.Invalidate();
			}
			previousPosition = new System.Drawing.PointF(e.X, e.Y);
			DPoint point = GetRealPoint(e.X, e.Y);
			stBar.Panels[2].Text = point.X.ToString() + CoordinateSeparator + point.Y.ToString() + CoordinateSeparator + point.Z.ToString();
		}

		public DPoint GetRealPoint(int x, int y)
		{
			System.Drawing.RectangleF rect = ImageRectangleF;
			return CADConst.GetRealPoint(x, y, cadImage, rect);
		}

		private void ScaleMenuItem_Click(object sender, System.EventArgs e)
		{
			if (cadImage == null)
				return;
			float scale = currentScaling;
			// The menu item's position selects the scale, so items must stay in this order.
			switch ((sender as System.Windows.Forms.MenuItem).Index)
			{
				case 0:
					scale = 0.1f;
					break;
				case 1:
					scale = 0.25f;
					break;
				case 2:
					scale = 0.5f;
					break;
				case 3:
					scale = 1f;
					break;
				case 4:
					scale = 2f;
					break;
				case 5:
					scale = 4f;
					break;
				case 6:
					scale = 8f;
					break;
			}
			// ResetScaling recentres and refits first. The chosen scale is then applied around the
			// box centre.
			ResetScaling();
			previousPosition = new System.Drawing.PointF(pictureBox.ClientRectangle.Width / 2f, pictureBox.ClientRectangle.Height / 2f);
			currentScaling = scale;
			pictureBox.Invalidate();
			SetPositionPictureBox(Position);
		}
		#endregion

		#region Save Image
		public void SaveAsImage()
		{
			if (cadImage == null)
				return;
			if (dlgSaveImg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				return;
			if (dlgSaveImg.FileName == null)
				return;

			string fileName = dlgSaveImg.FileName;
			// A filter string alternates description and pattern. FilterIndex counts from 1, so
			// the pattern is at 2 x index - 1. With "BMP|*.bmp|JPEG|*.jpg,*.jpeg" and FilterIndex
			// 2, element 3 is "*.jpg,*.jpeg". This code splits patterns on commas.
			System.Collections.Generic.List<string> filters = new System.Collections.Generic.List<string>(dlgSaveImg.Filter.Split(new char[] { '|' }));
			System.Collections.Generic.List<string> extensions = new System.Collections.Generic.List<string>(filters[dlgSaveImg.FilterIndex * 2 - 1].Split(new char[] { ',' }));
			if (extensions.Count > 0)
			{
				string filterExt = System.IO.Path.GetExtension(extensions[0]);
				string fileExt = System.IO.Path.GetExtension(fileName);
				// An extension typed by the user is kept if it matches any pattern of the chosen
				// filter.
				if (extensions.Count > 1)
				{
					for (int i = 0; i < extensions.Count; i++)
					{
						if (System.IO.Path.GetExtension(extensions[i]).ToLower() == fileExt.ToLower())
							filterExt = System.IO.Path.GetExtension(extensions[i]);
					}
				}
				// Otherwise the first pattern's extension is appended. With the JPEG filter,
				// "plan" becomes "plan.jpg" and "plan.png" becomes "plan.png.jpg".
				if (filterExt.ToLower() != fileExt.ToLower())
					fileName = fileName + filterExt;
			}

			// The format follows the final extension, not the selected filter. Extensions not
			// listed here produce no file.
			switch (CADConst.GetFileFotmat(System.IO.Path.GetExtension(fileName)))
			{
				case FileFormat.Dxf:
					SaveAsDXF(fileName);
					break;
				case FileFormat.Plt:
				case FileFormat.Hgl:
				case FileFormat.Hg:
				case FileFormat.Hpg:
				case FileFormat.Plo:
				case FileFormat.Hp:
				case FileFormat.Hp1:
				case FileFormat.Hp2:
				case FileFormat.Hp3:
				case FileFormat.Hpgl:
				case FileFormat.Hpgl2:
				case FileFormat.Hpp:
				case FileFormat.Gl:
				case FileFormat.Gl2:
				case FileFormat.Prn:
				case FileFormat.Spl:
				case FileFormat.Rtl:
				case FileFormat.Pcl:
					// Each exporter is disposed in finally, even when saving throws.
					CADToHPGL hpglExport = new CADToHPGL(cadImage);
					try
					{
						hpglExport.SaveToFile(fileName);
					}
					finally
					{
						hpglExport.Dispose();
					}
					break;
				case FileFormat.Pdf:
					CADToPDF pdfExport = new CADToPDF(cadImage);
					try
					{
						pdfExport.SaveToFile(fileName);
					}
					finally
					{
						pdfExport.Dispose();
					}
					break;
				case FileFormat.Cgm:
					CADToCGM cgmExport = new CADToCGM(cadImage);
					try
					{
						cgmExport.SaveToFile(fileName);
					}
					finally
					{
						cgmExport.Dispose();
					}
					break;
				case FileFormat.Bmp:
					SaveImage(fileName, System.Drawing.Imaging.ImageFormat.Bmp);
					break;
				case FileFormat.Jpg:
				case FileFormat.Jpeg:
					SaveImage(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
					break;
				case FileFormat.Tif:
				case FileFormat.Tiff:
					SaveImage(fileName, System.Drawing.Imaging.ImageFormat.Tiff);
					break;
				case FileFormat.Gif:
					SaveImage(fileName, System.Drawing.Imaging.ImageFormat.Gif);
					break;
				case FileFormat.Png:
					SaveImage(fileName, System.Drawing.Imaging.ImageFormat.Png);
					break;
				case FileFormat.Emf:
					SaveImage(fileName, System.Drawing.Imaging.ImageFormat.Emf);
					break;
				case FileFormat.Wmf:
					SaveImage(fileName, System.Drawing.Imaging.ImageFormat.Wmf);
					break;
			}
		}

		private void SaveImage(string fileName, System.Drawing.Imaging.ImageFormat format)
		{
			DRect rect;
			// Without a selection rectangle the user picks the output size. Cancelling aborts the
			// save.
			if (!clipRect.Enabled)
			{
				rect = new DRect(0, 0, ImageRectangleF.Width, ImageRectangleF.Height);
				sizeForm.Image = cadImage;
				sizeForm.CurrentSize = rect;
				sizeForm.SaveFileName = fileName;
				if (sizeForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					rect = sizeForm.SizeImage;
				else
					return;
			}
			else
			{
				// With a selection, the rectangle is given as left, top, right, bottom of the
				// on-screen image. The selection's client rectangle picks the part to save.
				rect = new DRect(LeftImagePosition, TopImagePosition, LeftImagePosition + ImageRectangleF.Width, TopImagePosition + ImageRectangleF.Height);
			}

			bool isMetafile = format == System.Drawing.Imaging.ImageFormat.Emf || format == System.Drawing.Imaging.ImageFormat.Wmf;
			int partsInCircle = cadImage.NumberOfPartsInCircle;
			// Export colours are black on white, or transparent for metafiles. The settings and
			// curve detail are restored in finally, so the screen view keeps its own colours.
			cadImage.Painter.Settings.SaveParams();
			cadImage.Painter.Settings.DefaultColor = System.Drawing.Color.Black.ToArgb();
			if (isMetafile)
			{
				cadImage.Painter.Settings.BackgroundColor = System.Drawing.Color.Transparent.ToArgb();
				cadImage.Painter.Settings.IsShowBackground = false;
			}
			else
			{
				cadImage.Painter.Settings.BackgroundColor = System.Drawing.Color.White.ToArgb();
				cadImage.Painter.Settings.IsShowBackground = true;
			}
			try
			{
				// Curve detail is set from the output size for this export only.
				cadImage.NumberOfPartsInCircle = CADConst.SetNumberOfPartsInCurve(rect);
				if (clipRect.Enabled)
				{
					if (isMetafile)
						cadImage.ExportToMetafile(fileName, rect, clipRect.ClientRectangle);
					else
						cadImage.SaveToFile(fileName, format, rect, clipRect.ClientRectangle, sizeForm.ImagePixelFormat);
				}
				else if (isMetafile)
				{
					cadImage.ExportToMetafile(fileName, rect);
				}
				else
				{
					cadImage.SaveToFile(fileName, format, rect, sizeForm.ImagePixelFormat);
				}
			}
			finally
			{
				cadImage.NumberOfPartsInCircle = partsInCircle;
				cadImage.Painter.Settings.RestoreParams();
			}
		}
		#endregion

		#region Toolbar Methods
		public void White_Click()
		{
			tlbTool.Buttons[5].Pushed = true;
			tlbTool.Buttons[6].Pushed = false;
			pictureBox.BackColor = System.Drawing.Color.White;
			if (cadImage != null)
			{
				cadImage.DefaultColor = System.Drawing.Color.Black;
				cadImage.BackgroundColor = System.Drawing.Color.White;
			}
			if (clipRect != null)
				clipRect.Color = System.Drawing.Color.Black;
		}

		public void Black_Click()
		{
			tlbTool.Buttons[5].Pushed = false;
			tlbTool.Buttons[6].Pushed = true;
			pictureBox.BackColor = System.Drawing.Color.Black;
			if (cadImage != null)
			{
				cadImage.DefaultColor = System.Drawing.Color.White;
				cadImage.BackgroundColor = System.Drawing.Color.Black;
			}
			if (clipRect != null)
				clipRect.Color = System.Drawing.Color.White;
		}

		public void Color_Click()
		{
			// Only the box colour changes. The drawing's own background and default colour stay as
			// they were.
			if (dlgColor.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				pictureBox.BackColor = dlgColor.Color;
		}

		private void tlbTool_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// The orbit button does nothing without an image, because Go3dOrbit would then open
			// the orbit with no drawing.
			if (cadImage == null && tlbTool.Buttons.IndexOf(e.Button) == 8)
				return;

			// Cases follow the toolbar order in InitializeComponent.
			switch (tlbTool.Buttons.IndexOf(e.Button))
			{
				case 0:
					ShowLoadFileDialog();
					break;
				case 1:
					if (cadImage == null)
						LoadEmptyImage();
					mergeForm.ShowDialog();
					break;
				case 2:
					DoZoomIn();
					break;
				case 3:
					DoZoomOut();
					break;
				case 4:
					SaveAsImage();
					break;
				case 5:
					White_Click();
					break;
				case 6:
					Black_Click();
					break;
				case 7:
					Color_Click();
					break;
				case 8:
					Go3dOrbit(!orbit3d.Visible);
					break;
				case 9:
					Change3DAxesVisiblity();
					break;
				case 10:
					DoBlackColor();
					break;
				case 11:
					DoNormalColor();
					break;
				case 12:
					ResetScaling();
					break;
				case 13:
					ChangeTextsVisiblity();
					break;
				case 14:
					ChangeDimensionsVisiblity();
					break;
				case 15:
					CopyImageToClipboard();
					break;
				case 16:
					cadImage.Print(true, true, null);
					break;
				case 17:
					EnableClipRect(!clipRect.Enabled);
					break;
			}
			SetMainMenu();
		}

		private void SetMainMenu()
		{
			bool isImageLoaded = cadImage != null;
			EnableButton(isImageLoaded);
			bool isPushed = false;
			if (pictureBox.BackColor == System.Drawing.Color.White)
				isPushed = true;
			if (isImageLoaded)
			{
				tlbWhite.Pushed = isPushed;
				tlbBlack.Pushed = !isPushed;
			}
			else
			{
				tlbWhite.Pushed = false;
				tlbBlack.Pushed = false;
			}

			isPushed = isShowText;
			if (isImageLoaded)
				tlbTextShow.Pushed = isPushed;
			else
				tlbTextShow.Pushed = false;
			if (!isPushed)
				tlbTextShow.ImageIndex = 15;
			else
				tlbTextShow.ImageIndex = 14;

			isPushed = isShowDimensions;
			if (isImageLoaded)
				tlbDimShow.Pushed = isPushed;
			else
				tlbDimShow.Pushed = false;
			tlbDimShow.ImageIndex = 16;

			tlb3d.Pushed = orbit3d.Visible;

			isPushed = DrawMode;
			if (isImageLoaded)
			{
				tlbBlackMode.Pushed = !isPushed;
				tlbColorMode.Pushed = isPushed;
			}
			else
			{
				tlbBlackMode.Pushed = false;
				tlbColorMode.Pushed = false;
			}

			if (sizeIndex < mainMenu.MenuItems[1].MenuItems[0].MenuItems.Count)
				mainMenu.MenuItems[1].MenuItems[0].MenuItems[sizeIndex].Checked = false;
			if (mainMenu.MenuItems[1].MenuItems[0].MenuItems.Count > sizeIndex)
				mainMenu.MenuItems[1].MenuItems[0].MenuItems[sizeIndex].Checked = true;
		}

		public void ChangeTextsVisiblity()
		{
			isShowText = !isShowText;
			cadImage.TextVisible = isShowText;
			pictureBox.Invalidate();
		}

		public void ChangeDimensionsVisiblity()
		{
			isShowDimensions = !isShowDimensions;
			cadImage.DimensionsVisible = isShowDimensions;
			pictureBox.Invalidate();
		}

		private void CopyImageToClipboard()
		{
			if (clipRect.Enabled)
			{
				DRect clipArea = new DRect(LeftImagePosition, TopImagePosition, LeftImagePosition + ImageRectangleF.Width, TopImagePosition + ImageRectangleF.Height);
				cadImage.SaveImageToClipboard(clipArea, clipRect.ClientRectangle);
				return;
			}
			DRect dRect = new DRect(0, 0, VisibleAreaSize.Width * ImageScale, VisibleAreaSize.Height * ImageScale);
			cadImage.SaveImageToClipboard(dRect);
		}

		private void EnableClipRect(bool val)
		{
			if (val)
			{
				// Selection rectangle and 3D orbit exclude each other. Each one turns the other
				// off, and turning off never calls back, so there is no loop.
				Go3dOrbit(false);
				clipRect.Color = cadImage.DefaultColor;
				clipRect.EnableRect(RectangleType.Selecting);
			}
			else
			{
				clipRect.DisableRect();
			}
			tlbTool.Buttons[17].Pushed = val;
		}

		public void Change3DAxesVisiblity()
		{
			cadImage.IsDraw3DAxes = !cadImage.IsDraw3DAxes;
			tlbTool.Buttons[9].Pushed = cadImage.IsDraw3DAxes;
			pictureBox.Invalidate();
		}

		public void ResetScaling()
		{
			ImageScale = 1f;
			ImagePreviousScale = 1f;
			LeftImagePosition = (pictureBox.ClientRectangle.Width - VisibleAreaSize.Width) / 2f;
			TopImagePosition = (pictureBox.ClientRectangle.Height - VisibleAreaSize.Height) / 2f;
			// Scale 1 and a centred offset are set first. DoResize then refits and recentres for
			// the current box size.
			DoResize();
			pictureBox.Invalidate();
		}

		public void Go3dOrbit(bool val)
		{
			orbit3d.Visible = val;
			tlbTool.Buttons[8].Pushed = val;
			// Cancels any pan in progress so it does not continue in orbit mode.
			isMousePressed = false;
			if (val)
			{
				EnableClipRect(false);
				orbit3d.Enable3dOrbit();
			}
			else
			{
				orbit3d.Disable3dOrbit();
			}
			pictureBox.Invalidate();
		}

		public void DoResize()
		{
			if (cadImage == null)
				return;
			DoResize(new System.Drawing.RectangleF(0f, 0f, (float)cadImage.AbsWidth, (float)cadImage.AbsHeight));
			pictureBox.Invalidate();
		}

		public void DoResize(System.Drawing.RectangleF rect)
		{
			if (cadImage == null)
				return;
			// Fits the drawing's aspect ratio into the box. For an 800x600 box (ratio 1.33) and a
			// 100x50 drawing (ratio 2), the height becomes 800 / 2 = 400. The fitted area is
			// 800x400, centred with top = (600 - 400) / 2 = 100.
			float imageRatio = rect.Width / rect.Height;
			System.Drawing.SizeF boxSize = new System.Drawing.SizeF(pictureBox.Size - pictureBox.BorderSize);
			float boxRatio = boxSize.Width / boxSize.Height;
			// A raster image starts from its own size. Vector drawings start from the box size.
			if (cadImage is CADRasterImage)
				VisibleAreaSize = rect.Size;
			else
				VisibleAreaSize = boxSize;
			if (boxRatio > imageRatio)
				visibleAreaSize.Width = VisibleAreaSize.Height * imageRatio;
			else if (boxRatio < imageRatio)
				visibleAreaSize.Height = VisibleAreaSize.Width / imageRatio;
			else
				VisibleAreaSize = boxSize;
			cadImage.visibleArea = VisibleAreaSize;
			LeftImagePosition = (boxSize.Width - VisibleAreaSize.Width) / 2f;
			TopImagePosition = (boxSize.Height - VisibleAreaSize.Height) / 2f;
		}

		public void CloseFile()
		{
			cadImage.Dispose();
			cadImage = null;
			EnableButton(false);
			pictureBox.Invalidate();
		}

		public void DoNormalColor()
		{
			if (cadImage == null)
				return;
			cadImage.DrawMode = CADDrawMode.Normal;
			drawMode = true;
			pictureBox.Invalidate();
		}

		public void DoBlackColor()
		{
			if (cadImage == null)
				return;
			cadImage.DrawMode = CADDrawMode.Black;
			drawMode = false;
			pictureBox.Invalidate();
		}

		private void LayerList_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			if (e.NewValue == System.Windows.Forms.CheckState.Checked)
				cadImage.SetLayerVisible(e.Index, true, false);
			else if (e.NewValue == System.Windows.Forms.CheckState.Unchecked)
				cadImage.SetLayerVisible(e.Index, false, false);
			pictureBox.Invalidate();
		}
		#endregion

		#region Menu Events and methods
		private void OpenFile_Click(object sender, System.EventArgs e)
		{
			ShowLoadFileDialog();
			SetMainMenu();
		}

		private void SaveFileMenu_Click(object sender, System.EventArgs e)
		{
			SaveAsImage();
		}

		private void MainForm_Deactivate(object sender, System.EventArgs e)
		{
			// The mouse-up may go to another window, so panning is stopped when the form loses
			// focus.
			isMousePressed = false;
		}

		void ExitItem_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void AboutItem_Click(object sender, System.EventArgs e)
		{
			about.ShowDialog();
		}

		void MainForm_Resize(object sender, System.EventArgs e)
		{
			DoResize();
		}

		private void Close_Event(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Releases a floating licence. Otherwise the protection is closed.
			if (Protection.LicenseType == LicenseType.Floating)
				floatingLicForm.DisableFloating();
			else
				Protection.CloseApplication();
		}

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			// A size is needed before any file loads, because DoResize and paint read it.
			VisibleAreaSize = pictureBox.ClientSize;

			// Licence registration happens before any file from the command line is opened.
			if (Protection.LicenseType == LicenseType.Floating)
			{
				floatingLicForm.FloatingLicRegister();
			}			
			else
			{
				Protection.Register(this);
			}

            if (filePath != string.Empty)
			{
				LoadFile(filePath);	
			} 
			SetMainMenu();
		}

		void miBack_Click(object sender, System.EventArgs e)
		{
			cadImage.RotToView(CADViewDirection.Back);
			DoRotateEvent();
		}
		private void miTop_Click(object sender, System.EventArgs e)
		{
			cadImage.RotToView(CADViewDirection.Top);
			DoRotateEvent();
		}

		private void miBottom_Click(object sender, System.EventArgs e)
		{
			cadImage.RotToView(CADViewDirection.Bottom);
			DoRotateEvent();
		}

		private void miLeft_Click(object sender, System.EventArgs e)
		{
			cadImage.RotToView(CADViewDirection.Left);
			DoRotateEvent();
		}

		private void miRight_Click(object sender, System.EventArgs e)
		{
			cadImage.RotToView(CADViewDirection.Right);
			DoRotateEvent();
		}

		private void miFront_Click(object sender, System.EventArgs e)
		{
			cadImage.RotToView(CADViewDirection.Front);
			DoRotateEvent();
		}

		private void miSW_Click(object sender, System.EventArgs e)
		{
			cadImage.RotToView(CADViewDirection.SWIsometric);
			DoRotateEvent();
		}

		private void miSE_Click(object sender, System.EventArgs e)
		{
			cadImage.RotToView(CADViewDirection.SEIsometric);
			DoRotateEvent();
		}

		private void miNE_Click(object sender, System.EventArgs e)
		{
			cadImage.RotToView(CADViewDirection.NEIsometric);
			DoRotateEvent();
		}

		private void miNW_Click(object sender, System.EventArgs e)
		{
			cadImage.RotToView(CADViewDirection.NWIsometric);
			DoRotateEvent();
		}

		private void miInitial_Click(object sender, System.EventArgs e)
		{
			cadImage.RotDefault();
			DoRotateEvent();
		}

		private void menuItem_Initial_Click(object sender, System.EventArgs e)
		{
			ResetScaling();
		}

		private void menuItem_Copy_Click(object sender, System.EventArgs e)
		{
			DRect dRect = new DRect( 0,
				               0, VisibleAreaSize.Width * ImageScale,
				               VisibleAreaSize.Height * ImageScale);
			cadImage.SaveImageToClipboard(dRect);
		}

		private void CloseFileItem_Click(object sender, System.EventArgs e)
		{
			CloseFile();
		}

		private void PrintMenuItem_Click(object sender, System.EventArgs e)
		{
			cadImage.Print(true, true, null);
		}

        private void ItemIndexColor_Click(object sender, System.EventArgs e)
		{
			DoNormalColor();
		}

		private void ItemBlackmode_Click(object sender, System.EventArgs e)
		{
			DoBlackColor();
		}

		private void ItemWhiteBackground_Check_Click(object sender, System.EventArgs e)
		{
			White_Click();
		}

		private void ItemBlackBackground_Check_Click(object sender, System.EventArgs e)
		{
			Black_Click();
		}

		private void ItemColorBackground_Click(object sender, System.EventArgs e)
		{
			Color_Click();
		}

		private void ShowDimensions_OnMenuItemClick(object sender, System.EventArgs e)
		{
			ChangeDimensionsVisiblity();
		}

		private void ShowText_OnMenuItemClick(object sender, System.EventArgs e)
		{
			ChangeTextsVisiblity();
		}

		private void SetupLayer_OnMenuItemClick(object sender, System.EventArgs e)
		{
			IntializeLayerForm();
			layerForm.ShowDialog();
		}

		private void Go3dOrbit_OnMenuItemClick(object sender, System.EventArgs e)
		{
			Go3dOrbit(!orbit3d.Visible);
		}

		private void Splitter_splitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
		{
			DoResize();
			pictureBox.Invalidate();
		}
		#endregion

		#region Layer Form Methods
		/// <summary>
		/// Each layer takes four cells in this order: name, visible, freeze, colour. Images 7/8
		/// mean visible/hidden and 3/4 mean frozen/thawed. layerForm_ItemSelect relies on the same
		/// values.
		/// </summary>
		private void AddLayerItem(string name, System.Drawing.Color color, bool visible, bool freeze)
		{
			ListItem item = new ListItem();
			item.Text = name;
			layerForm.LayerList.Items.Add(item);

			item = new ListItem();
			if (visible)
				item.ImageIndex = 7;
			else
				item.ImageIndex = 8;
			layerForm.LayerList.Items.Add(item);

			item = new ListItem();
			if (freeze)
				item.ImageIndex = 3;
			else
				item.ImageIndex = 4;
			layerForm.LayerList.Items.Add(item);

			item = new ListItem();
			item.DrawColorRect = true;
			item.BackColor = color;
			layerForm.LayerList.Items.Add(item);
		}

		private void IntializeLayerForm()
		{
			// The list fills only when it is empty. Callers clear it when the image changes.
			if (layerForm.LayerList.Items.Count != 0 || cadImage == null)
				return;

			ObjEntity.LayersList = new string[cadImage.LayersCount];
			layerForm.LayerList.Columns.Add(new ListHeader(LayerNameCaption, LayerNameKey, 0));
			layerForm.LayerList.Columns.Add(new ListHeader(LayerVisibleCaption, LayerVisibleKey, 0));
			layerForm.LayerList.Columns.Add(new ListHeader(LayerFreezeCaption, LayerFreezeKey, 0));
			layerForm.LayerList.Columns.Add(new ListHeader(LayerColorCaption, LayerColorKey, 0));
			for (int i = 0; i < cadImage.LayersCount; i++)
			{
				string layerName = cadImage.GetLayerName(i);
				System.Drawing.Color layerColor = cadImage.GetLayerColor(i);
				ObjEntity.LayersList[i] = layerName;
				AddLayerItem(layerName, layerColor, cadImage.GetLayerVisible(i), cadImage.GetLayerFreeze(i));
			}
			layerForm.LayerList.SetAutoSize();
			// The handler is removed whenever the list is cleared and added only here, so it is
			// never attached twice.
			layerForm.LayerList.SelectItemEvent += selectEventHandler;
		}

		public void SetVisibleLayer(bool visible, int index)
		{
			cadImage.SetLayerVisible(index, visible, layerForm.DetInvalidate);
			// Print pages are rebuilt so printing reflects the layer change.
			SetPageSettings();
			pictureBox.Invalidate();
		}

		public void SetFreezeLayer(bool visible, int index)
		{
			cadImage.SetLayerFreeze(index, visible, layerForm.DetInvalidate);
			SetPageSettings();
			pictureBox.Invalidate();
		}

		public void SetColorLayer(System.Drawing.Color color, int index)
		{
			cadImage.SetLayerColor(index, color, layerForm.DetInvalidate);
			SetPageSettings();		
			pictureBox.Invalidate();
		}

        void SetPageSettings() 
		{
			printingForm.Image = cadImage;
			printingForm.CreateNewPages();
		}
		private void layerForm_ItemSelect(System.Collections.ArrayList selectedItems, ListEventSelectArgs e)
		{
			ListItem item = layerForm.LayerList.Items[e.ItemIndex];
			// Cell index divided by column count gives the layer. With 4 columns, cell 9 is layer
			// 2, column 1 (visible).
			int index = e.ItemIndex/layerForm.LayerList.Columns.Count;
			CADImportFace.SelectLayer(index, cadImage);
			// Clicking the visible or freeze cell swaps its image and applies the new state.
			switch (item.ImageIndex)
			{
				case 7:
					item.ImageIndex = 8;
					SetVisibleLayer(false, index);
					break;
				case 8:
					item.ImageIndex = 7;
					SetVisibleLayer(true, index);
					break;

				case 4:
					item.ImageIndex = 3;
					SetFreezeLayer(true, index);
					break;
				case 3:
					item.ImageIndex = 4;
					SetFreezeLayer(false, index);
					break;
			}

			// Only the colour cell has DrawColorRect set. Cancelling the dialog keeps the old
			// colour.
			if (item.DrawColorRect)
			{
				dlgColor.Color = item.BackColor;
				if (dlgColor.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					SetColorLayer(dlgColor.Color, index);
					item.BackColor = dlgColor.Color;
					layerForm.LayerList.InvalidateCell(e.ItemIndex);
				}
			}

			layerForm.LayerList.InvalidateCell(e.ItemIndex);
		}
		#endregion

		#region Print Method
		private void printprevItem_Click(object sender, System.EventArgs e)
		{
			printingForm.TypePage = CADImport.Printing.DrawingSize.Fit;
			printPrevDlg.Document = printingForm.Print(false);			
			printPrevDlg.ShowDialog();
			// The preview document is disposed after the dialog closes.
			if (printPrevDlg.Document != null)
				printPrevDlg.Document.Dispose();
		}

		private void print2Item_Click(object sender, System.EventArgs e)
		{
			printingForm.ShowDialog();
		}
		#endregion	

		#region SaveAs
		private void SaveAsDXFItem_Click(object sender, System.EventArgs e)
		{
			if (cadImage == null)
				return;
			
			if (dlgSaveDXF.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				return;

			SaveAsDXF(dlgSaveDXF.FileName);
		}		

		private void SaveAsDXF(string fileName)
		{
			if (cadImage == null)
				return;
			// Raster images are not written as DXF.
			if (cadImage is CADRasterImage)
				return;

			CADtoDXF conv = new CADtoDXF(cadImage);
			conv.SaveToFile(fileName);            			
		}
		#endregion

		private void LoadEmptyItem_Click(object sender, System.EventArgs e)
		{
			// Merging needs a target image, so a blank one is created when nothing is loaded.
			if (cadImage == null)
				LoadEmptyImage();

			mergeForm.ShowDialog();
		}
	}
}
