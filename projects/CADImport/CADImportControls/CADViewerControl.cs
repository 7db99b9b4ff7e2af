using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ComponentModel.Design;

using CADImport;
using CADImport.RasterImage;
using CADImport.FaceModule;
using CADImport.Export;
using CADImport.Export.DirectCADtoDXF;
using CADImport.Printing;
using CADImport.CADImportForms;
using System.Drawing.Imaging;
using System.Text;
using System.Resources;

namespace CADImport.CADImportControls
{
	public class CADViewerControl : System.Windows.Forms.UserControl
	{
		
		private CADImport.CADImportForms.LayerForm                     layerForm;
        private CADImport.CADImportForms.AboutForm                     aboutForm;
		private CADImport.CADImportForms.SHXForm                       shxForm;
        private CADImport.CADImportForms.RegForm                       regForm;
        private CADImport.CADImportForms.FloatLicForm                  floatingRegForm;

        private CADImport.Printing.PrintingForm                        printingForm;
        private CADImport.CADImportForms.OptionsForm                   optionsForm;
        private CADImport.CADImportForms.SetRasterSizeForm             setRasterSizeForm;
        private CADImport.CADImportForms.OpenFileFromWebForm           openFileFromWebForm;

        private int currentXClickPosition;
        private int currentYClickPosition;
        private bool isScrollingCursor;
        private bool draw_Normal;
        private bool showLineWeight;
        private bool selectObjectsMode;
        private bool typeFontIsSHX;
        private bool textVisible;
        private bool colorDraw;
        private bool dimensionVisible;
        private bool ToolARCPOLY;
        private bool doubleBufferingMode;
        private CADImage cadImage;
        private Orbit3D orb3D;
        private ClipRect ClipRect;
        private ListItemSelectEventHandler selectItemSelectedBody;
        private CADPictureBox cadPictBox;
        private static string fileNameStr;

        private System.Windows.Forms.ImageList imgLstToolBtn;
		
				
		private System.Windows.Forms.Splitter spTree;
		private System.Windows.Forms.StatusBar stBar;
			private System.Windows.Forms.StatusBarPanel sbOpen;
			private System.Windows.Forms.StatusBarPanel sbScale;
			private System.Windows.Forms.StatusBarPanel sbCoord;
		private System.Windows.Forms.Panel trvPanel;
			private System.Windows.Forms.TreeView trvEntity;
			private System.Windows.Forms.Splitter spPropGrid;
			private PropertyGrid propGrid;
			private System.Windows.Forms.Panel pnlLayouts;
			private System.Windows.Forms.Label lbLayouts;
			private System.Windows.Forms.ComboBox cbLayouts;
		private System.Windows.Forms.ToolBar tlbTool;
			private System.Windows.Forms.ToolBarButton tlbOpen;
			private System.Windows.Forms.ToolBarButton tlbZoomOut;
			private System.Windows.Forms.ToolBarButton tlbZoomIn;
			private System.Windows.Forms.ToolBarButton tlbSave;
			private System.Windows.Forms.ToolBarButton tlbWhite;
			private System.Windows.Forms.ToolBarButton tlbBlack;
			private System.Windows.Forms.ToolBarButton tlbColor;
			private System.Windows.Forms.ToolBarButton tlb3d;
				private System.Windows.Forms.ToolBarButton tlbRotateLeft;
			private System.Windows.Forms.ToolBarButton tlbRotateRight;
			private System.Windows.Forms.ToolBarButton tlbAngle;
			private System.Windows.Forms.ToolBarButton tlbLay;
			private System.Windows.Forms.ToolBarButton tlbArcPoly;
			private System.Windows.Forms.ToolBarButton tlbBlackMode;
			private System.Windows.Forms.ToolBarButton tlbColorMode;
			private System.Windows.Forms.ToolBarButton tlbDefSize;
			private System.Windows.Forms.ToolBarButton tlbTextShow;
			private System.Windows.Forms.ToolBarButton tlbDimShow;
			private System.Windows.Forms.ToolBarButton tlbSaveImageClip;
			private System.Windows.Forms.ToolBarButton tlbPrint;
			private System.Windows.Forms.ToolBarButton tlbSHX;
			private System.Windows.Forms.ToolBarButton tlbRect;
			private System.Windows.Forms.ToolBarButton tlbSelObject;
			private System.Windows.Forms.ToolBarButton tlbAxes;
		private System.Windows.Forms.OpenFileDialog dlgOpenFile;	
		private System.Windows.Forms.SaveFileDialog dlgSaveImg;
		private System.Windows.Forms.SaveFileDialog dlgSaveDXF;
		private System.Windows.Forms.ColorDialog dlgColor;
		private PrintPreviewDialog printPrevDlg;
		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.MenuItem contextInitialView;
		private System.Windows.Forms.MenuItem contextTopView;
		private System.Windows.Forms.MenuItem contextBottomView;
		private System.Windows.Forms.MenuItem contextLeftView;
		private System.Windows.Forms.MenuItem contextRightView;
		private System.Windows.Forms.MenuItem contextFrontView;
		private System.Windows.Forms.MenuItem contextBackView;
		private System.Windows.Forms.MenuItem contextSouthWestIsometricView;
		private System.Windows.Forms.MenuItem contextSouthEastIsometricView;
		private System.Windows.Forms.MenuItem contextNorthEastIsometricView;
		private System.Windows.Forms.MenuItem contextNorthWestIsometricView;
		private System.Windows.Forms.ToolBarButton tlbLoadFromClipboard;
		private System.Windows.Forms.ToolBarButton tlbUseDoubleBuffering;

        private IContainer components;

         protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if(components != null)
                {
                    components.Dispose();
                }

                // floatingRegForm is created in InitFields and is not part of components, so it is
                // disposed explicitly.
                floatingRegForm.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer code. The order of buttons in tlbTool.Buttons.AddRange defines the indices that
        /// ToolBarClick and EnableButton rely on, so reordering them changes what each button does.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CADViewerControl));
            this.imgLstToolBtn = new System.Windows.Forms.ImageList(this.components);
            this.spTree = new System.Windows.Forms.Splitter();
            this.stBar = new System.Windows.Forms.StatusBar();
            this.sbOpen = new System.Windows.Forms.StatusBarPanel();
            this.sbScale = new System.Windows.Forms.StatusBarPanel();
            this.sbCoord = new System.Windows.Forms.StatusBarPanel();
            this.trvPanel = new System.Windows.Forms.Panel();
            this.trvEntity = new System.Windows.Forms.TreeView();
            this.spPropGrid = new System.Windows.Forms.Splitter();
            this.propGrid = new System.Windows.Forms.PropertyGrid();
            this.pnlLayouts = new System.Windows.Forms.Panel();
            this.lbLayouts = new System.Windows.Forms.Label();
            this.cbLayouts = new System.Windows.Forms.ComboBox();
            this.tlbTool = new System.Windows.Forms.ToolBar();
            this.tlbOpen = new System.Windows.Forms.ToolBarButton();
            this.tlbZoomIn = new System.Windows.Forms.ToolBarButton();
            this.tlbZoomOut = new System.Windows.Forms.ToolBarButton();
            this.tlbSave = new System.Windows.Forms.ToolBarButton();
            this.tlbWhite = new System.Windows.Forms.ToolBarButton();
            this.tlbBlack = new System.Windows.Forms.ToolBarButton();
            this.tlbColor = new System.Windows.Forms.ToolBarButton();
            this.tlb3d = new System.Windows.Forms.ToolBarButton();
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.contextInitialView = new System.Windows.Forms.MenuItem();
            this.contextTopView = new System.Windows.Forms.MenuItem();
            this.contextBottomView = new System.Windows.Forms.MenuItem();
            this.contextLeftView = new System.Windows.Forms.MenuItem();
            this.contextRightView = new System.Windows.Forms.MenuItem();
            this.contextFrontView = new System.Windows.Forms.MenuItem();
            this.contextBackView = new System.Windows.Forms.MenuItem();
            this.contextSouthWestIsometricView = new System.Windows.Forms.MenuItem();
            this.contextSouthEastIsometricView = new System.Windows.Forms.MenuItem();
            this.contextNorthEastIsometricView = new System.Windows.Forms.MenuItem();
            this.contextNorthWestIsometricView = new System.Windows.Forms.MenuItem();
            this.tlbRotateLeft = new System.Windows.Forms.ToolBarButton();
            this.tlbRotateRight = new System.Windows.Forms.ToolBarButton();
            this.tlbAngle = new System.Windows.Forms.ToolBarButton();
            this.tlbLay = new System.Windows.Forms.ToolBarButton();
            this.tlbArcPoly = new System.Windows.Forms.ToolBarButton();
            this.tlbBlackMode = new System.Windows.Forms.ToolBarButton();
            this.tlbColorMode = new System.Windows.Forms.ToolBarButton();
            this.tlbDefSize = new System.Windows.Forms.ToolBarButton();
            this.tlbTextShow = new System.Windows.Forms.ToolBarButton();
            this.tlbDimShow = new System.Windows.Forms.ToolBarButton();
            this.tlbSaveImageClip = new System.Windows.Forms.ToolBarButton();
            this.tlbPrint = new System.Windows.Forms.ToolBarButton();
            this.tlbSHX = new System.Windows.Forms.ToolBarButton();
            this.tlbRect = new System.Windows.Forms.ToolBarButton();
            this.tlbSelObject = new System.Windows.Forms.ToolBarButton();
            this.tlbAxes = new System.Windows.Forms.ToolBarButton();
            this.tlbLoadFromClipboard = new System.Windows.Forms.ToolBarButton();
            this.tlbUseDoubleBuffering = new System.Windows.Forms.ToolBarButton();
            this.dlgOpenFile = new System.Windows.Forms.OpenFileDialog();
            this.dlgSaveImg = new System.Windows.Forms.SaveFileDialog();
            this.dlgSaveDXF = new System.Windows.Forms.SaveFileDialog();
            this.dlgColor = new System.Windows.Forms.ColorDialog();
            this.printPrevDlg = new System.Windows.Forms.PrintPreviewDialog();
            this.cadPictBox = new CADPictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.sbOpen)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbScale)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbCoord)).BeginInit();
            this.trvPanel.SuspendLayout();
            this.pnlLayouts.SuspendLayout();
            this.SuspendLayout();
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
            this.imgLstToolBtn.Images.SetKeyName(16, "");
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
            this.imgLstToolBtn.Images.SetKeyName(29, "merge.bmp");
            this.imgLstToolBtn.Images.SetKeyName(30, "merge2a.bmp");
            this.imgLstToolBtn.Images.SetKeyName(31, "");
            this.imgLstToolBtn.Images.SetKeyName(32, "");
            this.imgLstToolBtn.Images.SetKeyName(33, "");
            // 
            // spTree
            // 
            this.spTree.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.spTree.Location = new System.Drawing.Point(200, 61);
            this.spTree.Name = "spTree";
            this.spTree.Size = new System.Drawing.Size(3, 387);
            this.spTree.TabIndex = 20;
            this.spTree.TabStop = false;
            // 
            // stBar
            // 
            this.stBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.stBar.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.stBar.Location = new System.Drawing.Point(200, 448);
            this.stBar.Name = "stBar";
            this.stBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.sbOpen,
            this.sbScale,
            this.sbCoord});
            this.stBar.ShowPanels = true;
            this.stBar.Size = new System.Drawing.Size(432, 16);
            this.stBar.TabIndex = 16;
            // 
            // sbOpen
            // 
            this.sbOpen.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
            this.sbOpen.MinWidth = 100;
            this.sbOpen.Name = "sbOpen";
            this.sbOpen.ToolTipText = "File Name";
            // 
            // sbScale
            // 
            this.sbScale.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
            this.sbScale.Name = "sbScale";
            this.sbScale.Text = "100%";
            this.sbScale.ToolTipText = "Scale";
            this.sbScale.Width = 42;
            // 
            // sbCoord
            // 
            this.sbCoord.Alignment = System.Windows.Forms.HorizontalAlignment.Right;
            this.sbCoord.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
            this.sbCoord.Name = "sbCoord";
            this.sbCoord.Text = "0 - 0 - 0";
            this.sbCoord.Width = 51;
            // 
            // trvPanel
            // 
            this.trvPanel.AutoScroll = true;
            this.trvPanel.Controls.Add(this.trvEntity);
            this.trvPanel.Controls.Add(this.spPropGrid);
            this.trvPanel.Controls.Add(this.propGrid);
            this.trvPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.trvPanel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.trvPanel.Location = new System.Drawing.Point(0, 61);
            this.trvPanel.Name = "trvPanel";
            this.trvPanel.Size = new System.Drawing.Size(200, 403);
            this.trvPanel.TabIndex = 18;
            // 
            // trvEntity
            // 
            this.trvEntity.BackColor = System.Drawing.Color.Black;
            this.trvEntity.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.trvEntity.CheckBoxes = true;
            this.trvEntity.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trvEntity.ForeColor = System.Drawing.Color.White;
            this.trvEntity.Indent = 19;
            this.trvEntity.ItemHeight = 16;
            this.trvEntity.Location = new System.Drawing.Point(0, 0);
            this.trvEntity.Name = "trvEntity";
            this.trvEntity.Size = new System.Drawing.Size(200, 144);
            this.trvEntity.TabIndex = 4;
            this.trvEntity.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.trvEntity_AfterCheck);
            this.trvEntity.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.trvEntity_AfterSelect);
            // 
            // spPropGrid
            // 
            this.spPropGrid.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.spPropGrid.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.spPropGrid.Location = new System.Drawing.Point(0, 144);
            this.spPropGrid.Name = "spPropGrid";
            this.spPropGrid.Size = new System.Drawing.Size(200, 3);
            this.spPropGrid.TabIndex = 3;
            this.spPropGrid.TabStop = false;
            // 
            // propGrid
            // 
            this.propGrid.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.propGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.propGrid.Location = new System.Drawing.Point(0, 147);
            this.propGrid.Name = "propGrid";
            this.propGrid.Size = new System.Drawing.Size(200, 256);
            this.propGrid.TabIndex = 2;
            this.propGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propGrid_PropertyValueChanged);
            // 
            // pnlLayouts
            // 
            this.pnlLayouts.BackColor = System.Drawing.SystemColors.Control;
            this.pnlLayouts.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlLayouts.Controls.Add(this.lbLayouts);
            this.pnlLayouts.Controls.Add(this.cbLayouts);
            this.pnlLayouts.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlLayouts.Location = new System.Drawing.Point(0, 29);
            this.pnlLayouts.Name = "pnlLayouts";
            this.pnlLayouts.Size = new System.Drawing.Size(632, 32);
            this.pnlLayouts.TabIndex = 17;
            // 
            // lbLayouts
            // 
            this.lbLayouts.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lbLayouts.Location = new System.Drawing.Point(8, 6);
            this.lbLayouts.Name = "lbLayouts";
            this.lbLayouts.Size = new System.Drawing.Size(88, 18);
            this.lbLayouts.TabIndex = 1;
            this.lbLayouts.Text = "Layouts";
            // 
            // cbLayouts
            // 
            this.cbLayouts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLayouts.Enabled = false;
            this.cbLayouts.ItemHeight = 13;
            this.cbLayouts.Location = new System.Drawing.Point(104, 3);
            this.cbLayouts.Name = "cbLayouts";
            this.cbLayouts.Size = new System.Drawing.Size(184, 21);
            this.cbLayouts.TabIndex = 10;
            this.cbLayouts.Tag = "-1";
            this.cbLayouts.SelectedIndexChanged += new System.EventHandler(this.cbLayouts_SelectedIndexChanged);
            // 
            // tlbTool
            // 
            this.tlbTool.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.tlbTool.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tlbTool.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.tlbOpen,
            this.tlbZoomIn,
            this.tlbZoomOut,
            this.tlbSave,
            this.tlbWhite,
            this.tlbBlack,
            this.tlbColor,
            this.tlb3d,
            this.tlbRotateLeft,
            this.tlbRotateRight,
            this.tlbAngle,
            this.tlbLay,
            this.tlbArcPoly,
            this.tlbBlackMode,
            this.tlbColorMode,
            this.tlbDefSize,
            this.tlbTextShow,
            this.tlbDimShow,
            this.tlbSaveImageClip,
            this.tlbPrint,
            this.tlbSHX,
            this.tlbRect,
            this.tlbSelObject,
            this.tlbAxes,
            this.tlbLoadFromClipboard,
            this.tlbUseDoubleBuffering});
            this.tlbTool.ButtonSize = new System.Drawing.Size(22, 22);
            this.tlbTool.DropDownArrows = true;
            this.tlbTool.ImageList = this.imgLstToolBtn;
            this.tlbTool.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.tlbTool.Location = new System.Drawing.Point(0, 0);
            this.tlbTool.Name = "tlbTool";
            this.tlbTool.ShowToolTips = true;
            this.tlbTool.Size = new System.Drawing.Size(632, 29);
            this.tlbTool.TabIndex = 15;
            this.tlbTool.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.ToolBarClick);
            // 
            // tlbOpen
            // 
            this.tlbOpen.ImageIndex = 0;
            this.tlbOpen.Name = "tlbOpen";
            this.tlbOpen.ToolTipText = "Open Picture";
            // 
            // tlbZoomIn
            // 
            this.tlbZoomIn.Enabled = false;
            this.tlbZoomIn.ImageIndex = 1;
            this.tlbZoomIn.Name = "tlbZoomIn";
            this.tlbZoomIn.ToolTipText = "Zoom In (+)";
            // 
            // tlbZoomOut
            // 
            this.tlbZoomOut.Enabled = false;
            this.tlbZoomOut.ImageIndex = 2;
            this.tlbZoomOut.Name = "tlbZoomOut";
            this.tlbZoomOut.ToolTipText = "Zoom Out (-)";
            // 
            // tlbSave
            // 
            this.tlbSave.Enabled = false;
            this.tlbSave.ImageIndex = 3;
            this.tlbSave.Name = "tlbSave";
            this.tlbSave.ToolTipText = "Save Picture...";
            // 
            // tlbWhite
            // 
            this.tlbWhite.Enabled = false;
            this.tlbWhite.ImageIndex = 4;
            this.tlbWhite.Name = "tlbWhite";
            this.tlbWhite.ToolTipText = "White Background";
            // 
            // tlbBlack
            // 
            this.tlbBlack.Enabled = false;
            this.tlbBlack.ImageIndex = 5;
            this.tlbBlack.Name = "tlbBlack";
            this.tlbBlack.ToolTipText = "Black Background";
            // 
            // tlbColor
            // 
            this.tlbColor.Enabled = false;
            this.tlbColor.ImageIndex = 6;
            this.tlbColor.Name = "tlbColor";
            this.tlbColor.ToolTipText = "Background color";
            // 
            // tlb3d
            // 
            this.tlb3d.DropDownMenu = this.contextMenu;
            this.tlb3d.Enabled = false;
            this.tlb3d.ImageIndex = 7;
            this.tlb3d.Name = "tlb3d";
            this.tlb3d.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
            this.tlb3d.ToolTipText = "3D Orbit";
            // 
            // contextMenu
            // 
            this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.contextInitialView,
            this.contextTopView,
            this.contextBottomView,
            this.contextLeftView,
            this.contextRightView,
            this.contextFrontView,
            this.contextBackView,
            this.contextSouthWestIsometricView,
            this.contextSouthEastIsometricView,
            this.contextNorthEastIsometricView,
            this.contextNorthWestIsometricView});
            // 
            // contextInitialView
            // 
            this.contextInitialView.Index = 0;
            this.contextInitialView.Text = "Initial View";
            this.contextInitialView.Click += new System.EventHandler(this.contextInitialView_Click);
            // 
            // contextTopView
            // 
            this.contextTopView.Index = 1;
            this.contextTopView.Text = "Top View";
            this.contextTopView.Click += new System.EventHandler(this.contextTopView_Click);
            // 
            // contextBottomView
            // 
            this.contextBottomView.Index = 2;
            this.contextBottomView.Text = "Bottom View";
            this.contextBottomView.Click += new System.EventHandler(this.contextBottomView_Click);
            // 
            // contextLeftView
            // 
            this.contextLeftView.Index = 3;
            this.contextLeftView.Text = "Left View";
            this.contextLeftView.Click += new System.EventHandler(this.contextLeftView_Click);
            // 
            // contextRightView
            // 
            this.contextRightView.Index = 4;
            this.contextRightView.Text = "Right View";
            this.contextRightView.Click += new System.EventHandler(this.contextRightView_Click);
            // 
            // contextFrontView
            // 
            this.contextFrontView.Index = 5;
            this.contextFrontView.Text = "Front View";
            this.contextFrontView.Click += new System.EventHandler(this.contextFrontView_Click);
            // 
            // contextBackView
            // 
            this.contextBackView.Index = 6;
            this.contextBackView.Text = "Back View";
            this.contextBackView.Click += new System.EventHandler(this.contextBackView_Click);
            // 
            // contextSouthWestIsometricView
            // 
            this.contextSouthWestIsometricView.Index = 7;
            this.contextSouthWestIsometricView.Text = "SW Isometric";
            this.contextSouthWestIsometricView.Click += new System.EventHandler(this.contextSouthWestIsometricView_Click);
            // 
            // contextSouthEastIsometricView
            // 
            this.contextSouthEastIsometricView.Index = 8;
            this.contextSouthEastIsometricView.Text = "SE Isometic";
            this.contextSouthEastIsometricView.Click += new System.EventHandler(this.contextSouthEastIsometricView_Click);
            // 
            // contextNorthEastIsometricView
            // 
            this.contextNorthEastIsometricView.Index = 9;
            this.contextNorthEastIsometricView.Text = "NE Isometric";
            this.contextNorthEastIsometricView.Click += new System.EventHandler(this.contextNorthEastIsometricView_Click);
            // 
            // contextNorthWestIsometricView
            // 
            this.contextNorthWestIsometricView.Index = 10;
            this.contextNorthWestIsometricView.Text = "NW Isometric";
            this.contextNorthWestIsometricView.Click += new System.EventHandler(this.contextNorthWestIsometricView_Click);
            // 
            // tlbRotateLeft
            // 
            this.tlbRotateLeft.Enabled = false;
            this.tlbRotateLeft.ImageIndex = 31;
            this.tlbRotateLeft.Name = "tlbRotateLeft";
            // 
            // tlbRotateRight
            // 
            this.tlbRotateRight.Enabled = false;
            this.tlbRotateRight.ImageIndex = 32;
            this.tlbRotateRight.Name = "tlbRotateRight";
            // 
            // tlbAngle
            // 
            this.tlbAngle.Enabled = false;
            this.tlbAngle.ImageIndex = 33;
            this.tlbAngle.Name = "tlbRotateAngle";
            // 
            // tlbLay
            // 
            this.tlbLay.Enabled = false;
            this.tlbLay.ImageIndex = 8;
            this.tlbLay.Name = "tlbLay";
            this.tlbLay.ToolTipText = "Show Layers";
            // 
            // tlbArcPoly
            // 
            this.tlbArcPoly.Enabled = false;
            this.tlbArcPoly.ImageIndex = 9;
            this.tlbArcPoly.Name = "tlbArcPoly";
            this.tlbArcPoly.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.tlbArcPoly.Tag = "";
            this.tlbArcPoly.ToolTipText = "Arcs Splitted";
            // 
            // tlbBlackMode
            // 
            this.tlbBlackMode.Enabled = false;
            this.tlbBlackMode.ImageIndex = 11;
            this.tlbBlackMode.Name = "tlbBlackMode";
            this.tlbBlackMode.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.tlbBlackMode.ToolTipText = "Draw in black";
            // 
            // tlbColorMode
            // 
            this.tlbColorMode.Enabled = false;
            this.tlbColorMode.ImageIndex = 12;
            this.tlbColorMode.Name = "tlbColorMode";
            this.tlbColorMode.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.tlbColorMode.ToolTipText = "Color drawing";
            // 
            // tlbDefSize
            // 
            this.tlbDefSize.Enabled = false;
            this.tlbDefSize.ImageIndex = 13;
            this.tlbDefSize.Name = "tlbDefSize";
            this.tlbDefSize.ToolTipText = "Fit drawing to window";
            // 
            // tlbTextShow
            // 
            this.tlbTextShow.Enabled = false;
            this.tlbTextShow.ImageIndex = 14;
            this.tlbTextShow.Name = "tlbTextShow";
            this.tlbTextShow.ToolTipText = "Texts Show";
            // 
            // tlbDimShow
            // 
            this.tlbDimShow.Enabled = false;
            this.tlbDimShow.ImageIndex = 16;
            this.tlbDimShow.Name = "tlbDimShow";
            this.tlbDimShow.ToolTipText = "Dimentions Show";
            // 
            // tlbSaveImageClip
            // 
            this.tlbSaveImageClip.Enabled = false;
            this.tlbSaveImageClip.ImageIndex = 21;
            this.tlbSaveImageClip.Name = "tlbSaveImageClip";
            this.tlbSaveImageClip.ToolTipText = "Copy as BMP";
            // 
            // tlbPrint
            // 
            this.tlbPrint.Enabled = false;
            this.tlbPrint.ImageIndex = 19;
            this.tlbPrint.Name = "tlbPrint";
            this.tlbPrint.ToolTipText = "Print ";
            // 
            // tlbSHX
            // 
            this.tlbSHX.Enabled = false;
            this.tlbSHX.ImageIndex = 20;
            this.tlbSHX.Name = "tlbSHX";
            this.tlbSHX.ToolTipText = "Use SHX fonts";
            // 
            // tlbRect
            // 
            this.tlbRect.Enabled = false;
            this.tlbRect.ImageIndex = 22;
            this.tlbRect.Name = "tlbRect";
            this.tlbRect.ToolTipText = "Show selection rectangle";
            // 
            // tlbSelObject
            // 
            this.tlbSelObject.Enabled = false;
            this.tlbSelObject.ImageIndex = 23;
            this.tlbSelObject.Name = "tlbSelObject";
            this.tlbSelObject.ToolTipText = "Switch between Selection and Viewer modes";
            // 
            // tlbAxes
            // 
            this.tlbAxes.Enabled = false;
            this.tlbAxes.ImageIndex = 24;
            this.tlbAxes.Name = "tlbAxes";
            this.tlbAxes.ToolTipText = "Show/Hide Axes";
            // 
            // tlbLoadFromClipboard
            // 
            this.tlbLoadFromClipboard.ImageIndex = 28;
            this.tlbLoadFromClipboard.Name = "tlbOpenFromClipboard";
            this.tlbLoadFromClipboard.ToolTipText = "Load image from clipboard";
            // 
            // tlbUseDoubleBuffering
            // 
            this.tlbUseDoubleBuffering.ImageIndex = 29;
            this.tlbUseDoubleBuffering.Name = "tlbUseDoubleBuffering";
            this.tlbUseDoubleBuffering.Pushed = true;
            this.tlbUseDoubleBuffering.ToolTipText = "On/Off double buffering";
            // 
            // dlgOpenFile
            // 
            this.dlgOpenFile.DefaultExt = "*.dxf;*.dwg";
            this.dlgOpenFile.Filter = resources.GetString("dlgOpenFile.Filter");
            this.dlgOpenFile.ShowHelp = true;
            // 
            // dlgSaveImg
            // 
            this.dlgSaveImg.Filter = resources.GetString("dlgSaveImg.Filter");
            this.dlgSaveImg.RestoreDirectory = true;
            // 
            // dlgSaveDXF
            // 
            this.dlgSaveDXF.DefaultExt = "*.dxf";
            this.dlgSaveDXF.Filter = "*.dxf|*.dxf";
            // 
            // printPrevDlg
            // 
            this.printPrevDlg.AutoScrollMargin = new System.Drawing.Size(0, 0);
            this.printPrevDlg.AutoScrollMinSize = new System.Drawing.Size(0, 0);
            this.printPrevDlg.ClientSize = new System.Drawing.Size(400, 300);
            this.printPrevDlg.Enabled = true;
            this.printPrevDlg.Icon = ((System.Drawing.Icon)(resources.GetObject("printPrevDlg.Icon")));
            this.printPrevDlg.Name = "printPrevDlg";
            this.printPrevDlg.Visible = false;
            // 
            // cadPictBox
            // 
            this.cadPictBox.BackColor = System.Drawing.Color.Black;
            this.cadPictBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cadPictBox.Cursor = System.Windows.Forms.Cursors.Default;
            this.cadPictBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cadPictBox.DoubleBuffering = true;
            this.cadPictBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.cadPictBox.Location = new System.Drawing.Point(200, 61);
            this.cadPictBox.Name = "cadPictBox";
            this.cadPictBox.Position = new System.Drawing.Point(0, 0);
            this.cadPictBox.Size = new System.Drawing.Size(432, 387);
            this.cadPictBox.TabIndex = 19;
            this.cadPictBox.TabStop = false;
            this.cadPictBox.VirtualSize = new System.Drawing.Size(0, 0);
            this.cadPictBox.Paint += new System.Windows.Forms.PaintEventHandler(this.DrawCADImage);
            this.cadPictBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picturePictureBox_MouseMove);
            this.cadPictBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picturePictureBox_MouseDown);
            this.cadPictBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picturePictureBox_MouseUp);
            // 
            // CADViewerControl
            // 
            this.Controls.Add(this.spTree);
            this.Controls.Add(this.cadPictBox);
            this.Controls.Add(this.stBar);
            this.Controls.Add(this.trvPanel);
            this.Controls.Add(this.pnlLayouts);
            this.Controls.Add(this.tlbTool);
            this.Name = "CADViewerControl";
            this.Size = new System.Drawing.Size(632, 464);
            this.Load += new System.EventHandler(this.CADViewerControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.sbOpen)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbScale)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbCoord)).EndInit();
            this.trvPanel.ResumeLayout(false);
            this.pnlLayouts.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Backing delegates for the events below. The On methods raise them only when there are
        /// subscribers.
        /// </summary>
        ChangeLanguageEventHandler    ChangeLanguageEvent;
        ChangeOptionsEventHandler     ChangeEntityPanelVisibleEvent;
		ChangeOptionsEventHandler     ChangeEntityPropertyGridVisibleEvent;
		ChangeOptionsEventHandler     ChangeToolsPanelVisibleEvent;
        ChangeOptionsEventHandler     ChangeStatusBarVisibleEvent;
        ChangeOptionsEventHandler     ChangeBackgroundColorEvent;
        ChangeOptionsEventHandler     ChangeDrawingColorsHandler;
        ChangeOptionsEventHandler     ChangeSnapEnableEvent;
        ChangeOptionsEventHandler     ChangeTextShowEvent;
        ChangeOptionsEventHandler     ChangeDimensionShowEvent;
        ChangeOptionsEventHandler     ChangeLineWeightShowEvent;


        ChangeOptionsEventHandler     EndLoadFileEvent;
      
        public event ChangeLanguageEventHandler ChangeLanguage
        {
            add 
            {
                ChangeLanguageEvent += value;
            }
            remove
            {
                ChangeLanguageEvent -= value;
            }
        }
      


        public event ChangeOptionsEventHandler ChangeEntityPanelVisible
        {
            add 
            {
                ChangeEntityPanelVisibleEvent += value;
            }
            remove
            {
                ChangeEntityPanelVisibleEvent -= value;
            }
        }

		public event ChangeOptionsEventHandler ChangeEntityPropertyGridVisible
		{
			add 
			{
				ChangeEntityPropertyGridVisibleEvent += value;
			}
			remove
			{
				ChangeEntityPropertyGridVisibleEvent -= value;
			}
		}


		public event ChangeOptionsEventHandler ChangeToolsPanelVisible
		{
			add 
			{
				ChangeToolsPanelVisibleEvent += value;
			}
			remove
			{
				ChangeToolsPanelVisibleEvent -= value;
			}
		}

        public event ChangeOptionsEventHandler ChangeStatusBarVisible
        {
            add 
            {
                ChangeStatusBarVisibleEvent += value;
            }
            remove
            {
                ChangeStatusBarVisibleEvent -= value;
            }
        }


        public event ChangeOptionsEventHandler ChangeBackgroundColor
        {
            add 
            {
                ChangeBackgroundColorEvent += value;
            }
            remove
            {
                ChangeBackgroundColorEvent -= value;
            }
        }
        public event ChangeOptionsEventHandler ChangeDrawingColorsEvent
        {
            add 
            {
                ChangeDrawingColorsHandler += value;
            }
            remove
            {
                ChangeDrawingColorsHandler -= value;
            }
        }
        public event ChangeOptionsEventHandler ChangeSnapEnable
        {
            add 
            {
                ChangeSnapEnableEvent += value;
            }
            remove
            {
                ChangeSnapEnableEvent -= value;
            }
        }
        public event ChangeOptionsEventHandler ChangeTextShow
        {
            add 
            {
                ChangeTextShowEvent += value;
            }
            remove
            {
                ChangeTextShowEvent -= value;
            }
        }
        public event ChangeOptionsEventHandler ChangeDimensionShow
        {
            add 
            {
                ChangeDimensionShowEvent += value;
            }
            remove
            {
                ChangeDimensionShowEvent -= value;
            }
        }
        public event ChangeOptionsEventHandler ChangeLineWeightShow
        {
            add 
            {
                ChangeLineWeightShowEvent += value;
            }
            remove
            {
                ChangeLineWeightShowEvent -= value;
            }
        }

        public event ChangeOptionsEventHandler EndLoadFile
        {
            add 
            {
                EndLoadFileEvent += value;
            }
            remove
            {
                EndLoadFileEvent -= value;
            }
        }

        public virtual void OnChangeLanguage(string val,int index)
        {
            if(ChangeLanguageEvent != null)
            {
                ChangeLanguageEvent(val,index);
            }
        }
        public virtual void OnChangeEntityPanelVisible(bool val)
        {
            if(ChangeEntityPanelVisibleEvent != null)
            {
                ChangeEntityPanelVisibleEvent(val);
            }
        }

		public virtual void OnChangeEntityPropertyGridVisible(bool val)
		{
			if(ChangeEntityPropertyGridVisibleEvent != null)
			{
				ChangeEntityPropertyGridVisibleEvent(val);
			}
		}


		public virtual void OnChangeToolsPanelVisible(bool val)
		{
			if(ChangeToolsPanelVisibleEvent != null)
			{
				ChangeToolsPanelVisibleEvent(val);
			}
		}

		

        public virtual void OnChangeStatusBarVisible(bool val)
        {
            if(ChangeStatusBarVisibleEvent != null)
            {
                ChangeStatusBarVisibleEvent(val);
            }
        }
        public void OnChangeBackgroundColor(bool val)
        {
            if(ChangeBackgroundColorEvent != null)
            {
                ChangeBackgroundColorEvent(val);
            }
        }
        public void OnChangeDrawingColors(bool val)
        {
            if(ChangeDrawingColorsHandler != null)
            {
                ChangeDrawingColorsHandler(val);
            }
        }
        public void OnChangeSnapEnable(bool val)
        {
            if(ChangeSnapEnableEvent != null)
            {
                ChangeSnapEnableEvent(val);
            }
        }

        public void OnChangeTextShow(bool val)
        {
            if(ChangeTextShowEvent != null)
            {
                ChangeTextShowEvent(val);
            }
        }
        public void OnChangeDimensionShow(bool val)
        {
            if(ChangeDimensionShowEvent != null)
            {
                ChangeDimensionShowEvent(val);
            }
        }
        public void OnChangeLineWeightShow(bool val)
        {
            if(ChangeLineWeightShowEvent != null)
            {
                ChangeLineWeightShowEvent(val);
            }
        }
        public void OnEndLoadFile(bool val)
        {
            if(EndLoadFileEvent != null)
            {
                EndLoadFileEvent(val);
            }
        }

		#region Fields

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

        [Browsable(false)]
        public CADPictureBox ViewerCADPictureBox
        {
            get
            {
                return cadPictBox;
            }
            set
            {
                cadPictBox = value;
            }
        }


        public int CurrentXClickPosition
        {
            get
            {
                return currentXClickPosition;
            }
        }

        public int CurrentYClickPosition
        {
            get
            {
                return currentYClickPosition;
            }
        }
        public Orbit3D Orb3D
        {
            get
            {
                return orb3D;
            }
        }
		#endregion // Fields

		#region Constructors-destructors
        private System.Drawing.PointF    previousPosition;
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

        private PointF   position;
        /// <summary>
        /// Represents position of picture   
        /// </summary>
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
                // position is a field, so setting X changes it in place. Through the Position
                // property the struct would be a copy.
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


        private System.Drawing.SizeF visibleAreaSize;
        /// <summary>
        /// Represents visible size of picture
        /// </summary>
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


        private float imageScale;
        /// <summary>
        /// Represents scale of picture
        /// </summary>
        public float ImageScale
        {
            get 
            {
                return imageScale;
            } 
            set
            {
                imageScale = value;
            }
        }
        private float imagePreviousScale;
        /// <summary>
        /// Represents previous scale of picture
        /// </summary>
        public float ImagePreviousScale
        {
            get 
            {
                return imagePreviousScale;
            } 
            set
            {
                imagePreviousScale = value;
            }
        }

        public RectangleF ImageRectangleF
        {
			get
			{
                // The on-screen image rectangle. A visible area of 400x200 at scale 1.5 gives
                // 600x300 at the current offset.
                return new RectangleF(LeftImagePosition,TopImagePosition,VisibleAreaSize.Width * ImageScale,VisibleAreaSize.Height * ImageScale);
			}
        }

        public DRect ImageDRect
        {
			get
			{
                return new DRect(LeftImagePosition,TopImagePosition,VisibleAreaSize.Width * ImageScale,VisibleAreaSize.Height * ImageScale);
			}
        }

        private string RealScale
        {
            get
            {
                if(cadImage != null)
                {
                    // Screen width over drawing width, in percent with two decimals: 400 px / 200
                    // units * MMToPixelX * 100. Without an image the raw scale is shown, not
                    // multiplied by 100.
                    return string.Format("{0,2:F}%",new object[]{VisibleAreaSize.Width * ImageScale / cadImage.AbsWidth * cadImage.MMToPixelX * 100});		
                }
                else
                {
                    return string.Format("{0}%",ImageScale);
                }

            }

        }
        private double RealScaleDouble
        {
            get
            {
                if(cadImage != null)
                {
                    return VisibleAreaSize.Width * ImageScale / cadImage.AbsWidth * cadImage.MMToPixelX ;		
                }
                else
                {
                    return ImageScale;
                }

            }

        }

        [Browsable(false)]
		public RegForm RegistrationForm
		{
			get
			{
				return regForm;
			}
            set
            {
                regForm = value;
            }
		}

        [Browsable(false)]
        public FloatLicForm FloatingRegistrationForm
        {
            get
            {
                return floatingRegForm;
            }
            set
            {
                floatingRegForm = value;
            }
        }

        [Browsable(false)]
        public OptionsForm OptionsForm
        {
            get
            {
                return optionsForm;
            }
            set
            {
                optionsForm = value;
            }
        }

        [Browsable(false)]
        public LayerForm LayerForm
        {
            get
            {
                return layerForm;
            }
            set
            {
                layerForm = value;
            }
        }

        [Browsable(false)]
        public SetRasterSizeForm RasterSizeForm
        {
            get
            {
                return setRasterSizeForm;
            }
        }

        [Browsable(false)]
        public AboutForm AboutForm
        {
            get
            {
                return aboutForm;
            }
        }

        [Browsable(false)]
        public SHXForm SHXForm
        {
            get
            {
                return shxForm;
            }
            set
            {
                shxForm = value;
            }
        }

        [Browsable(false)]
        public PrintingForm PrintingForm
        {
            get
            {
                return printingForm;
            }
            set
            {
                printingForm = value;
            }
        }

        [Browsable(false)]
        public SetRasterSizeForm SetRasterSizeForm
        {
            get
            {
                return setRasterSizeForm;
            }
            set
            {
                setRasterSizeForm = value;
            }
        }

        [Browsable(false)]
        public PrintPreviewDialog PrintPreviewDialog
        {
            get
            {
                return printPrevDlg;
            }
            set
            {
                printPrevDlg = value;
            }
        }

		#endregion // Constructors-destructors

        [Browsable(false)]
        public bool ColorDraw
        {
            get
            {
                return colorDraw;
            }
            set
            {
                
                colorDraw = value;
                // Stores the mode, then applies normal or black drawing to the current image, if
                // any.
                if(value)
                {
                    DoNormalColor();
                }
                else
                {
                    DoBlackColor();
                }
            }
        }

        [Browsable(false)]
        public bool DimensionVisible
        {
            get
            {
                return dimensionVisible;
            }
            set
            {
                // With no image loaded, ChangeDimensionsVisiblity returns before storing the
                // value, so the setting is ignored.
                ChangeDimensionsVisiblity(value);
            }
        }
        [Browsable(false)]
        public bool TextVisible
        {
            get
            {
                return textVisible;
            }
            set
            {
                ChangeTextsVisiblity(value);
            }
        }

        [Browsable(false)]
        public bool ShowLineWeight
        {
            get
            {
                return showLineWeight;
            }
            set
            {
                ChangeShowLineWeight(value);
            }
        }

        public bool ToolsPanelVisible
        {
            get
            {
                return tlbTool.Visible;
            }
            set
            {
                tlbTool.Visible = value;
                OnChangeToolsPanelVisible(value);
            }
        }

        public ToolBar ToolsPanel
        {
            get
            {
                return tlbTool;
            }
            set
            {
                tlbTool = value;
            }
        }

        public bool StatusBarPanelVisible
        {
            get
            {
                return stBar.Visible;
            }
            set
            {
                stBar.Visible = value;
                OnChangeStatusBarVisible(value);
            }
        }
        public StatusBar StatusBarPanel
        {
            get
            {
                return stBar;
            }
            set
            {
                stBar = value;
            }
        }

        public bool EntityTreeVisible
        {
            get
            {
                return trvEntity.Visible;
            }
            set
            {
                trvEntity.Visible = value;
            }
        }

        public bool LayoutsPanelVisible
        {
            get
            {
                return pnlLayouts.Visible;
            }
            set
            {
                pnlLayouts.Visible = value;
            }
        }
		public TreeView EntityTree
		{
			get
			{
				return trvEntity;
			}
			set
			{
				trvEntity = value;
			}
		}
        public bool EntityPropertyGridVisible
        {
            get
            {
                return propGrid.Visible;
            }
            set
            {
                propGrid.Visible = value;
				OnChangeEntityPropertyGridVisible(value);
            }
        }
		public PropertyGrid EntityPropertyGrid
		{
			get
			{
				return propGrid;
			}
			set
			{
				propGrid = value;
			}
		}

        public bool PropertyEntityPanelVisible
        {
            get
            {
                return trvPanel.Visible;
            }
            set
            {
                trvPanel.Visible = value;
                spTree.Visible = value;
				OnChangeEntityPanelVisible(value);
                // Refreshes button states after the panel is shown or hidden.
                ChangeControlState();
            }
        }


        [Browsable(false)]
        public string OutFileName
        {
            get
            {
                return dlgSaveDXF.FileName;
            }
            set
            {
                dlgSaveDXF.FileName = value;
            }
        }

        [Browsable(false)]
        public string InFileName
        {
            get
            {
                return dlgOpenFile.FileName;
            }
            set
            {
                dlgOpenFile.FileName = value;
            }
        }
		static CADViewerControl()
		{
            fileNameStr = string.Empty;
		}
		public CADViewerControl()
		{
            // InitFields runs before InitializeComponent, so it must not touch designer controls,
            // which are still null. InitConttrols runs after, since it needs cadPictBox.
            InitFields();
			InitializeComponent();
            InitConttrols();
		}

		#region Private methods

		/// <summary>
		/// Enables/disables zooming. 
		/// </summary>
		/// <param name="i">Zoom value.</param>
		public void Zoom(float i)			
		{
			if (cadImage == null)
			{
				return;
			}
			ImageScale *= i;
			// Zoom has a floor of 0.005 and no ceiling. Callers update the position themselves.
			if(ImageScale < 0.005f)
			{
				ImageScale = 0.005f;
			}



			cadPictBox.Invalidate();
		}

        /// <summary>
        /// Rescales the image offset around PreviousPosition so the point under that anchor stays
        /// where it is: new = P - (P - L) * ImageScale / ImagePreviousScale. With P = 200, L = 0
        /// and the scale going from 1 to 2, L becomes 200 - 200 * 2 = -200. It then sets
        /// ImagePreviousScale to ImageScale, so a second call, which every paint makes, moves
        /// nothing until the scale changes again.
        /// </summary>
        private void UpdatePositions()
        {
            PointF newPoint = new PointF();
            newPoint.X = PreviousPosition.X - ( ( PreviousPosition.X - LeftImagePosition ) * ImageScale / ImagePreviousScale );
            newPoint.Y = PreviousPosition.Y - ( ( PreviousPosition.Y - TopImagePosition ) * ImageScale / ImagePreviousScale );
            LeftImagePosition = newPoint.X; 
            TopImagePosition = newPoint.Y; 
            ImagePreviousScale = ImageScale;
        }


		/// <summary>
		/// It's work of constructor.
		/// </summary>
		private void InitFields()
		{
			//initialise things
			colorDraw          = true;
			showLineWeight = false;
			selectObjectsMode  = false;
			typeFontIsSHX      = false;
            // ChangeTypeFont toggles the flag. Since it was just set to false and there is no
            // image yet, the control starts with SHX fonts on.
            ChangeTypeFont();
            textVisible        = true;
            dimensionVisible   = true;
			ToolARCPOLY        = false;
			ImagePreviousScale = 1.0f;
			ImageScale = 1.0f;
		    draw_Normal	    = true;
			previousPosition = new PointF(0.0F,0.0F);
			layerForm = new LayerForm();
			aboutForm = new AboutForm();
			shxForm = new SHXForm();
            setRasterSizeForm = new SetRasterSizeForm();
            openFileFromWebForm = new OpenFileFromWebForm();
            floatingRegForm = new FloatLicForm();
            Protection.FloatLicForm = floatingRegForm;
            floatingRegForm.Change += new System.EventHandler(FloatingRegForm_Change);
			regForm = new RegForm();
            Protection.regForm = regForm;
            optionsForm = new OptionsForm();
            printingForm = new PrintingForm();
            printingForm.LayerForm = layerForm;
            selectItemSelectedBody = new ListItemSelectEventHandler(LayerForm_SelectItemEvent);
            // The painter's double buffer is a GDI+ metafile, which libgdiplus (Mono on Unix)
            // records empty, so there the control starts with buffering off.
            doubleBufferingMode = Environment.OSVersion.Platform != PlatformID.Unix;
        }

        private void InitConttrols()
        {
            InitialiseTool();
            InitRegsns();
            // ClipRect only exists from here on. Colour handlers check it for null because they
            // may run earlier.
            ClipRect = new ClipRect(cadPictBox);
            ClipRect.MultySelect = false;
            CADImportFace.EntityPropertyGrid = propGrid;

            cadPictBox.MouseWheel += new MouseEventHandler(control_MouseWheel);
            // The arrow keys pan (control_KeyDown), so the picture box takes them as input keys
            // instead of moving the focus.
            cadPictBox.PreviewKeyDown += delegate(object sender, PreviewKeyDownEventArgs e) { e.IsInputKey = true; };
            cadPictBox.KeyDown += new KeyEventHandler(control_KeyDown);
            cadPictBox.ScrollEvent += new ScrollEventHandlerExt(cadPictBox_ScrollEvent);
            // Both options events also go through InitRegsns above. Those handlers apply the
            // colours, and this one refreshes the buttons.
            optionsForm.ChangeBackgroundColor += new ChangeOptionsEventHandler(CADViewerControl_ChangeBackgroundColor);
            optionsForm.ChangeDrawingColors   += new ChangeOptionsEventHandler(CADViewerControl_ChangeBackgroundColor);
        }

        void CADViewerControl_ChangeBackgroundColor(bool val)
        {
            ChangeControlState();
        }

        void control_KeyDown(object sender, KeyEventArgs e)
        {
            if (!cadPictBox.Focused)
            {
                cadPictBox.Focus();
            }
            // Arrow keys pan 10 px, or 20 px with Shift. Up moves the image up.
            float scrollOffset = 10;
            if(e.Shift)
            {
                scrollOffset = 20;
            }
            switch (e.KeyCode)
            {
                case Keys.Up:
                    TopImagePosition -= scrollOffset;
                    cadPictBox.Invalidate();
                    cadPictBox_ScrollEvent(Position);
                    break;
                case Keys.Down:
                    TopImagePosition += scrollOffset;
                    cadPictBox.Invalidate();
                    cadPictBox_ScrollEvent(Position);
                    break;
                case Keys.Left:
                    LeftImagePosition -= scrollOffset;
                    cadPictBox.Invalidate();
                    cadPictBox_ScrollEvent(Position);
                    break;
                case Keys.Right:
                    LeftImagePosition += scrollOffset;
                    cadPictBox.Invalidate();
                    cadPictBox_ScrollEvent(Position);
                    break;
            }
        }

        void control_MouseWheel(object sender, MouseEventArgs e)
        {
            // Wheel down zooms by 0.7 and up by 1.3. The factors are not reciprocal: 0.7 * 1.3 =
            // 0.91.
            if (e.Delta < 0)
            {
                Zoom(0.7f);
            }
            else
            {
                Zoom(1.3f);
            }
            // The anchor is PreviousPosition, which MouseMove keeps at the cursor, so the wheel
            // zooms around the pointer.
            UpdatePositions();
            cadPictBox_ScrollEvent(Position);
        }

        void cadPictBox_ScrollEvent(object sender, ScrollEventArgsExt e)
        {
            // A scroll event that reports no movement at the start of the range, other than a
            // thumb drop, still nudges the image by 5 px. TopImagePosition -= -5 moves it down or
            // right.
            if (e.NewValue == 0 && e.OldValue == 0 && e.Type != System.Windows.Forms.ScrollEventType.ThumbPosition)
            {
                e.NewValue = -5;
            }
            if (e.ScrollOrientation == CADImport.FaceModule.ScrollOrientation.VerticalScroll)
            {
                // Scrollbar and image move in opposite directions: the bar advancing by 20 moves
                // the image up or left by 20.
                TopImagePosition -= (e.NewValue - e.OldValue);
            }
            if (e.ScrollOrientation == CADImport.FaceModule.ScrollOrientation.HorizontalScroll)
            {
                LeftImagePosition -= (e.NewValue - e.OldValue);
            }

            cadPictBox.Invalidate();
        }

        

        /// <summary>
        /// Subscribes to the options form events
        /// </summary>
        private void InitRegsns()
        {
            optionsForm.ChangeEntityPanelVisible       += new ChangeOptionsEventHandler(OptionsForm_ChangeEntityPanelVisible);
            optionsForm.ChangeBackgroundColor          += new ChangeOptionsEventHandler(CADViewerControl_ChangeBackgroundColor1);
            optionsForm.ChangeDrawingColors                += new ChangeOptionsEventHandler(CADViewerControl_ChangeEntityColor1);
        }

        void CADViewerControl_ChangeEntityColor1(bool val)
        {
            if(val)
            {
                DoNormalColor();
            }
            else
            {
                DoBlackColor();
            }
        }

        void CADViewerControl_ChangeBackgroundColor1(bool val)
        {
            if(val)
            {
                // The options flag maps true to a black background and false to white.
                Black_Click();

            }
            else
            {
                White_Click();
            }
        }
		
 
        void OptionsForm_ChangeEntityPanelVisible(bool val)
        {
            ChangeTreeVisiblity(val);
        }

		/// <summary>
		/// Creates the 3D orbit control.
		/// </summary>
		private void InitialiseTool()
		{
            orb3D = new Orbit3D();
            orb3D.Parent = cadPictBox;
		}

        private void ClearLayersAndProperties()
        {
            propGrid.SelectedObject = null;
            layerForm.LayerList.Clear();
            layerForm.LayerList.SelectItemEvent -= selectItemSelectedBody;
        }

        public void ShowLoadFileDialog()
        {
            // Layers and the property grid are cleared even if the dialog is cancelled. The layer
            // form is refilled the next time button 11 opens it.
            ClearLayersAndProperties();
            // The picture box is disabled while the dialog is open, so it takes no mouse input.
            cadPictBox.Enabled = false;
            if (dlgOpenFile.ShowDialog() != DialogResult.OK)
            {
                cadPictBox.Visible = true;
                cadPictBox.Enabled = true;
                return;
            }
            cadPictBox.Enabled = true;
            LoadFile(dlgOpenFile.FileName);
        }

        /// <summary>
        /// Applies the control's state to a freshly loaded cadImage, which must not be null.
        /// </summary>
        public void SetCADImageOptions()
        {
            cadImage.IsShowLineWeight = false;
            cadImage.IsShowLineWeight = showLineWeight;
            cadImage.IsWithoutMargins = true;
            showLineWeight = false;
            if (cadImage != null && cadImage.Painter != null)
            {
                cadImage.Painter.UseDoubleBuffering = doubleBufferingMode;
            }
            selectObjectsMode = false;
            Orb3D.CADImage = cadImage;
            Orb3D.Visible = false;
            Orb3D.Disable3dOrbit();
            // Re-applies the current background so the new painter gets matching default and
            // background colours.
            if (cadPictBox.BackColor == Color.White)
            {
                White_Click();
            }
            else
            {
                Black_Click();
            }
            ViewLayouts();
            cadImage.IsDraw3DAxes = tlbAxes.Pushed;
            Cursor = Cursors.Default;
            // Tree nodes are loaded only while the panel is visible. ChangeTreeVisiblity loads
            // them when the panel is shown.
            if (trvPanel.Visible)
            {
                CADImportFace.LoadTreeNodes(trvEntity.Nodes, cadImage);
            }
            if (!colorDraw)
            {
                DoBlackColor();
            }
            InitLayersForm();
            ObjEntity.cadImage = cadImage;
            printingForm.Image = cadImage;
            ObjEntity.propGrid = propGrid;
            // Centres the new drawing and syncs the scrollbars to that position.
            DoResize(true);
            cadPictBox_ScrollEvent(Position);
        }

        /// <summary>
        /// Scales and moves the picture so that the specified drawing rectangle fills the view.
        /// </summary>
        public void ShowRect(DRect rect)
        {
            ImageScale = 1f;
            ImagePreviousScale = 1f;
            // This anchor is replaced again at the end, once the final position is known.
            PreviousPosition = ImageRectangleF.Location;
            position.X = (cadPictBox.ClientRectangle.Width - ImageRectangleF.Width) / 2f;
            position.Y = (cadPictBox.ClientRectangle.Height - ImageRectangleF.Height) / 2f;
            float startScale = 1f;
            SizeF imageSize = new SizeF(ImageRectangleF.Width * startScale, ImageRectangleF.Height * startScale);
            DPoint offset = cadImage.Extents.TopLeft - rect.TopLeft;
            // Pixels per drawing unit at scale 1. An image 400 px wide over an AbsWidth of 200
            // gives 2, so a 50-unit rectangle maps to 100 px.
            double ratio = imageSize.Width / cadImage.AbsWidth;
            float rectWidth = (float)(rect.Width * ratio);
            float rectHeight = (float)(rect.Height * ratio);
            PointF shift = new PointF((float)(offset.X * ratio), (float)(offset.Y * ratio));
            RectangleF imageRectF = ImageRectangleF;
            float widthDifference = imageSize.Width / rectWidth;
            float heightDifference = imageSize.Height / rectHeight;
            float drawnLeft = 0f;
            float drawnTop = 0f;
            float drawnScale = startScale;
            // Fits the rectangle on its limiting axis and centres it on the other. With an image
            // of 400x300 and a rectangle of 100x50 px, widthDifference is 4 and 4 * 50 = 200 is
            // not above 300. So the scale is 4 and drawnTop = (300 - 4 * 50) / 2 = 50.
            if (widthDifference * rectHeight > imageSize.Height)
            {
                drawnScale *= heightDifference;
                drawnLeft = (imageSize.Width - drawnScale * rectWidth) / 2f;
            }
            else
            {
                drawnScale *= widthDifference;
                drawnTop = (imageSize.Height - drawnScale * rectHeight) / 2f;
            }
            // The Y shift has the opposite sign to X, matching a drawing Y axis that points up on
            // screen while screen Y points down.
            imageRectF.Offset(drawnScale * shift.X, -drawnScale * shift.Y);
            imageRectF = new RectangleF(imageRectF.Left, imageRectF.Top, drawnScale * ImageRectangleF.Width, drawnScale * ImageRectangleF.Height);
            imageRectF.Offset(drawnLeft, drawnTop);
            position.X = imageRectF.Left;
            position.Y = imageRectF.Top;
            PreviousPosition = new PointF(position.X, position.Y);
            // ImageScale is 1 here, so Zoom leaves it equal to drawnScale unless the 0.005 floor
            // applies.
            Zoom(drawnScale);
            // Syncing the previous scale here keeps the next paint's UpdatePositions from shifting
            // the position just set. It must come after Zoom, because Zoom may clamp the scale.
            ImagePreviousScale = ImageScale;
        }

        public void LoadFile(string fileName)
        {
            if (fileName != null)
            {
                if (cadImage != null)
                {
                    // The old image is disposed before a new one is created. Its layer list and
                    // handler are removed so InitLayersForm rebuilds the list and subscribes
                    // exactly once.
                    cadImage.Dispose();
                    cadImage = null;
                    layerForm.LayerList.Clear();
                    layerForm.LayerList.SelectItemEvent -= selectItemSelectedBody;
                }
                Cursor = Cursors.WaitCursor;
                stBar.Panels[0].Text = ak.fy.dpz;
                // View state is reset before creation, so the new drawing starts at scale 1 with
                // no offset.
                ImageScale = 1f;
                ImagePreviousScale = 1f;
                Position = PointF.Empty;
                // New converters (and a DXF load's second pass) copy CADConst.DefaultSHXParameters,
                // so the font choice of ChangeTypeFont goes there and a reopen applies it.
                CADConst.DefaultSHXParameters.UseSHXFonts = typeFontIsSHX;
                CADConst.DefaultSHXParameters.UseTTFFonts = !typeFontIsSHX;
                CADConst.DefaultSHXParameters.UseMultyTTFFonts = !typeFontIsSHX;
                try
                {
                    cadImage = CADImage.CreateImageByExtension(fileName);
                }
                catch (Exception ex)
                {
                    // If creation throws, cadImage stays null and the check below reports failure
                    // through EndLoadFile.
                    MessageBox.Show(string.Format("[{0}] {1}", ex.Message, ex.StackTrace), ak.fy.dqa, MessageBoxButtons.OK);
                    Cursor = Cursors.Default;
                    stBar.Panels[0].Text = ak.fy.dqc;
                }
                // Raster images are given the picture box to draw on.
                if (cadImage is CADRasterImage)
                {
                    (cadImage as CADRasterImage).Control = cadPictBox;
                }
            }
            if (cadImage == null)
            {
                OnEndLoadFile(false);
                return;
            }
            try
            {
                // SHX paths must be in place before loading, since text is converted during the
                // load.
                CADConst.SHXSearchPaths += shxForm.SHXPaths;
                cadImage.Converter.SHXSettings.SHXSearchPaths = shxForm.SHXPaths;
                // Web paths are loaded through LoadFromWeb and all other paths from disk.
                if (CADConst.IsWebPath(fileName))
                {
                    cadImage.LoadFromWeb(fileName);
                }
                else
                {
                    cadImage.LoadFromFile(fileName);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("[{0}] {1}", ex.Message, ex.StackTrace), ak.fy.dqa, MessageBoxButtons.OK);
                Cursor = Cursors.Default;
                stBar.Panels[0].Text = ak.fy.dqc;
                cadImage.Dispose();
                cadImage = null;
                EnableButton(false);
                OnEndLoadFile(false);
                return;
            }
            stBar.Panels[0].Text = Path.GetFileName(fileName) + ak.fy.dqb;
            // Options are applied only after a successful load. EndLoadFile(true) fires last, when
            // the view is ready.
            SetCADImageOptions();
            OnEndLoadFile(true);
        }

        private void ShowLoadingError()
        {
            Cursor = Cursors.Default;
            cadPictBox.Visible = true;
            stBar.Panels[0].Text = ak.fy.dqc;
            MessageBox.Show(ak.fy.dqd, ak.fy.dqe);
        }

		/// <summary>
		/// Enables/Disables toolBarButtons and combobox.
		/// </summary>
		/// <param name="aVal">For initialise button</param>
		public void EnableButton(bool aVal)
		{
      // Buttons 1 to 23 follow whether an image is loaded. Open (0), load from clipboard (24) and
      // double buffering (25) are never disabled here.
      for(int i = 1; i<24;i++)
      {
          tlbTool.Buttons[i].Enabled = aVal;
      }
			cbLayouts.Enabled = aVal;
		}
        
        public void DoZoomIn()
		{
			if (cadImage == null)
			{
				return;
			}

            // Button zooms anchor on the box centre. With a box 400 px wide and Left = 0, doubling
            // gives Left = 200 - 200 * 2 = -200.
            PreviousPosition = new PointF(cadPictBox.ClientRectangle.Width / 2f,cadPictBox.ClientRectangle.Height / 2f);
            ImageScale *= 2;
            cadPictBox.Invalidate();
            UpdatePositions();
            cadPictBox_ScrollEvent(Position);
        }

        public void DoZoomOut()
		{
			if (cadImage == null)
			{
				return;
			}
            PreviousPosition = new PointF(cadPictBox.ClientRectangle.Width / 2f,cadPictBox.ClientRectangle.Height / 2f);
			ImageScale /= 2;
            cadPictBox.Invalidate();
            UpdatePositions();
            cadPictBox_ScrollEvent(Position);
        }

        #endregion
        private void DrawCADImage(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (cadImage == null)
			{
				return;
			}
            DrawCADImage(e.Graphics,sender as Control);

            // The scale text is refreshed after each paint, so it follows wheel, button and
            // rectangle zooms without separate updates.
            stBar.Panels[1].Text = RealScale;
        }

        public void DrawCADImage(Graphics gr,Control control)
        {
            try
            {
                // Order matters here. Positions are updated first so the rectangle reflects any
                // pending scale change. The virtual size and scroll position are then derived from
                // that rectangle, and only then is the image drawn into it.
                UpdatePositions();
                RectangleF rectangle = ImageRectangleF;
                SetSizePictureBox(rectangle);
                cadPictBox_ScrollEvent(Position);
                cadImage.Draw(gr, rectangle, control);
            }
            catch
            {
            	
            }
            
        }

        private bool IsClippingEnable()
        {
            RectangleF imgRect = ImageRectangleF;

            // True when the scaled image is no wider or no taller than the box.
            return  imgRect.Width <= cadPictBox.Size.Width || imgRect.Height <= cadPictBox.Height;
        }

        /// <summary>
        /// Calculates the VirtualSize of virtual form in picturePictureBox and sets it
        /// with disabling invalidating
        /// </summary>
        public void SetSizePictureBox(System.Drawing.RectangleF rect)
        {
            System.Drawing.Size vSize = new System.Drawing.Size();
            SizeF size = rect.Size;
            // Adding 0.5 before truncating rounds positive sizes, so 431.6 becomes 432 and 431.4
            // becomes 431.
            vSize = new System.Drawing.Size((int)(size.Width + 0.5), (int)(rect.Size.Height + 0.5));
            // The border is added so the virtual area covers the whole image inside the frame.
            vSize += cadPictBox.BorderSize;
            cadPictBox.SetVirtualSizeNoInvalidate(vSize);
        }

        void cadPictBox_ScrollEvent(System.Drawing.PointF point)
        {
            // Maps the image offset to a scroll position. A positive offset means the image starts
            // inside the box, so the position is 0. A negative offset gives its magnitude, clamped
            // to the virtual size: X = -150 with a virtual width of 800 gives 150, and X = -900
            // gives 800.
            int xVirtualPosition;
            if (point.X > 0)
            {
                xVirtualPosition = 0;
            }
            else
            {
                xVirtualPosition = (int)Math.Abs(point.X);
            }
            if (xVirtualPosition > cadPictBox.VirtualSize.Width)
            {
                xVirtualPosition = cadPictBox.VirtualSize.Width;

            }

            int yVirtualPosition;
            if (point.Y > 0)
            {
                yVirtualPosition = 0;
            }
            else
            {
                yVirtualPosition = (int)Math.Abs(point.Y);
            }
            if (yVirtualPosition > cadPictBox.VirtualSize.Height)
            {
                yVirtualPosition = cadPictBox.VirtualSize.Height;

            }
            // The no-invalidate setter is used because this runs inside painting, where an
            // invalidation would queue another paint.
            cadPictBox.SetPositionNoInvalidate(new Point(xVirtualPosition, yVirtualPosition));
        }

        #region Mouse events
        
        private void picturePictureBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Releasing any button ends right-button panning.
            isScrollingCursor = false;
            cadPictBox.Cursor = Cursors.Default;
            //if zooming rect mode and rect exist 
            if(ClipRect.Enabled && ClipRect.Type == RectangleType.Zooming)
            {
                Size pictSize = new System.Drawing.Size(cadPictBox.Width,cadPictBox.Height);
                // Drags of 5 px or less on either side, including plain clicks, do not zoom.
                if(ClipRect.ClientRectangle.Width > 5 && ClipRect.ClientRectangle.Height > 5)
                {
                    // In selection mode the rectangle selects entities instead, and no zoom
                    // happens.
                    if(IsRectSelectionEnable())
                    {
                        return;
                    }
                    // Rectangle zoom stops above a scale of 1000. Wheel and button zooms only have
                    // the 0.005 floor.
                    if(ImageScale > 1000)
                    {
                        return;
                    }

                    
                    float X = ClipRect.ClientRectangle.Width;
                    float Y = ClipRect.ClientRectangle.Height;
                    RectangleF imageRectF = ImageRectangleF;
                    // Moving the image by the clip corner puts that corner at the origin. Scaling
                    // about the origin and then offsetting by DrawnLeft/DrawnTop then centres the
                    // clipped area in the box.
                    imageRectF.Offset(-ClipRect.ClientRectangle.Left,-ClipRect.ClientRectangle.Top);

                    
                    float widthDifference = pictSize.Width/ X;
                    float heightDifference = pictSize.Height/ Y;

                    float DrawnLeft = 0;
                    float DrawnTop = 0;
                    float DrawnScale = 0;


                    // Same fit as in ShowRect, using the box size. With a 400x300 box and a
                    // 100x100 clip, the differences are 4 and 3. Since 4 * 100 = 400 > 300, the
                    // height limits: the scale is 3 and DrawnLeft = (400 - 300) / 2 = 50.
                    if(widthDifference * Y > pictSize.Height)
                    {
                        DrawnScale = heightDifference;//as if Left is 0
                        DrawnLeft = (pictSize.Width - DrawnScale * X) / 2;
                    }
                    else
                    {
                        DrawnScale = widthDifference;//as if Top is 0
                        DrawnTop = (pictSize.Height - DrawnScale * Y) / 2;
                    }

                    imageRectF = new RectangleF(DrawnScale * imageRectF.Left,
                                                        DrawnScale * imageRectF.Top,
                                                        DrawnScale * ImageRectangleF.Width,
                                                        DrawnScale * ImageRectangleF.Height);

                    imageRectF.Offset(DrawnLeft,DrawnTop);

                    LeftImagePosition = imageRectF.Left;
                    TopImagePosition = imageRectF.Top;
                    PreviousPosition = new PointF(LeftImagePosition,TopImagePosition);
                    Zoom(DrawnScale);
                    // As in ShowRect, the previous scale is synced after Zoom so the next paint
                    // does not rescale the position computed above.
                    ImagePreviousScale = ImageScale;
                }
            }
           
        }

        private bool IsRectSelectionEnable()
        {
            if(cadImage.Selector.SelectionMode == SelectionEntityMode.Enabled)
            {
                //rectangle seleted
                int X1 = ClipRect.ClientRectangle.Left;
                int Y1 = ClipRect.ClientRectangle.Top;
                DPoint realLeftTop = this.GetRealPoint(X1,Y1);
                DPoint realRightBottom = this.GetRealPoint(ClipRect.ClientRectangle.Right,ClipRect.ClientRectangle.Bottom);
                DRect rect = new DRect(realLeftTop.X,realLeftTop.Y,realRightBottom.X,realRightBottom.Y);
                // The region is taken before selecting, so only that area is repainted. It is
                // disposed once handed to Invalidate.
                Region invalidateRegion = cadImage.Selector.GetSelectEntityRegion(new Rectangle(X1,Y1,ClipRect.ClientRectangle.Width,ClipRect.ClientRectangle.Height));
                cadImage.Selector.MultipleSelect(rect,true,true);
                //do invalidate only for selection region
                cadPictBox.Invalidate(invalidateRegion);
                invalidateRegion.Dispose();
                return true;
            }
            return false;
        }

        private void picturePictureBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {            
            if(cadImage == null) return;
            if(e.Button == MouseButtons.Left || e.Button == MouseButtons.Middle)
            {
                // In selection mode a click that hits an entity ends here, so it does not also
                // start a zoom rectangle.
                if (this.cadImage.Selector.SelectionMode == SelectionEntityMode.Enabled && selectObjectsMode)
                {
                    if(cadImage.Selector.Select(e.X,e.Y))
                    {
                        cadPictBox.Invalidate(cadImage.Selector.GetSelectEntityRegion(cadPictBox.ClientRectangle));
                        return;
                    }
                    else
                    {
                        cadPictBox.Invalidate(cadImage.Selector.GetSelectEntityRegion(cadPictBox.ClientRectangle));
                    }
                }
            }
            else if(e.Button == MouseButtons.Right)
            {
                cadPictBox.Cursor = Cursors.Hand;
                // Right-button drag pans. The start point is stored and MouseMove applies the
                // movement.
                currentXClickPosition = e.X;
                currentYClickPosition = e.Y;
                isScrollingCursor = true;

                return;
            }
            
            // A zoom rectangle starts only when none is active and the 3D orbit is hidden.
            if(!ClipRect.Enabled)
            {
                if((cadImage != null) && (!Orb3D.Visible))
                {
                    ClipRect.EnableRect(RectangleType.Zooming,new Rectangle(e.X,e.Y,0,0));
                }
            }
        }

        private void picturePictureBox_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Focus goes to the picture box so it receives wheel input.
            if (!cadPictBox.Focused)
            {
                cadPictBox.Focus();
            }
            if(cadImage == null) return;
            if(isScrollingCursor && !Orb3D.Visible )
            {
                // Moves the image by the cursor delta since the last move and resets the
                // reference. From x = 100 to x = 110, Left grows by 10.
                LeftImagePosition -= currentXClickPosition - e.X;
                TopImagePosition -= currentYClickPosition - e.Y;
                currentXClickPosition = e.X;
                currentYClickPosition = e.Y;
                cadPictBox.Invalidate();
                cadPictBox_ScrollEvent(Position);

            }
           // Keeps the wheel zoom anchored at the cursor.
           PreviousPosition = new PointF(e.X,e.Y);

            DPoint p = GetRealPoint(e.X,e.Y); 
            stBar.Panels[2].Text = string.Concat(new string[]{p.X.ToString(), ak.fy.dqf, p.Y.ToString(), ak.fy.dqf, p.Z.ToString()});

        }

        #endregion

        #region public methods

        /// <summary>
        /// The function returns the coordinates of real point
        /// which are corresponded to the point x,y.
        /// </summary>
        /// <param name="x">x coordinate of point</param>
        /// <param name="y">y coordinate of point</param>
        /// <returns>DPoint type value which are represents the in picture</returns>
        public DPoint GetRealPoint(int x, int y)
        {
            RectangleF rectF = ImageRectangleF;
            return CADConst.GetRealPoint(x,y,cadImage,rectF);
        }

        public void SaveAsImage()
		{
            if(cadImage == null)
                return;
            if(cadImage.FileInf != null)
            {
                // Proposes the source name without its extension, so "plan.dwg" becomes "plan".
                dlgSaveImg.FileName = cadImage.FileInf.Name.Replace(cadImage.FileInf.Extension,string.Empty);
            }

			if (dlgSaveImg.ShowDialog() != DialogResult.OK)
			{
				return;
			}

            string fName = dlgSaveImg.FileName;
            if(fName == null)
                return;
            string curFilter = dlgSaveImg.Filter;
            List<string> filterStrs = new List<string>(curFilter.Split('|'));
            string FName;
            // FilterIndex is 1-based and the filter alternates description and pattern, so filter
            // n's pattern is at 2n - 1. With "BMP|*.bmp|JPEG|*.jpg,*.jpeg" and index 2, the
            // pattern is element 3, "*.jpg,*.jpeg".
            string str = filterStrs[dlgSaveImg.FilterIndex * 2 - 1];
            List<string> strs = new List<string>(str.Split(','));
            if(strs.Count <= 0)
                return;

            //если есть список расширений для текущего файтра
            //то сравньавем расширения из списка с уже имеющимся расширением
            string extension = Path.GetExtension(strs[0]);
            FName                                  = Path.GetExtension(fName);
            // A typed extension that matches any pattern of the chosen filter is kept. "plan.jpeg"
            // stays .jpeg, while "plan" gets the first pattern's ".jpg".
            if(strs.Count > 1)
            {
                     for (int i = 0; i < strs.Count;i++ )
                     {
                        if (Path.GetExtension(strs[i]).ToLower() == FName.ToLower())
                        {
                           extension = Path.GetExtension(strs[i]);
                        }
                     }
            }
            if (extension.ToLower() != FName.ToLower())                                
            {
                    fName += extension;
            }

            FileFormat format = CADConst.GetFileFotmat(extension);
            System.Drawing.Imaging.ImageFormat  imageFormat = ImageFormat.Bmp;
            // DXF and vector formats are written by their own exporters and return here. Only
            // raster and metafile formats continue below.
            switch(format)
            {
                case FileFormat.Dxf:
                    SaveAsDXF(fName);
                    return;
                case FileFormat.Bmp:
                    imageFormat = ImageFormat.Bmp;
                    break;
                case FileFormat.Jpg:
                case FileFormat.Jpeg:
                    imageFormat = ImageFormat.Jpeg;
                    break;
                case FileFormat.Tif:
                case FileFormat.Tiff:
                    imageFormat = ImageFormat.Tiff;
                    break;
                case FileFormat.Gif:
                    imageFormat = ImageFormat.Gif;
                    break;
                case FileFormat.Png:
                    imageFormat = ImageFormat.Png;
                    break;
                case FileFormat.Emf:
                    imageFormat = ImageFormat.Emf;
                    break;
                case FileFormat.Wmf:
                    imageFormat = ImageFormat.Wmf;
                    break;
                default:
                    SaveAsVector(fName,format);
                    return;
            }
            DRect rect = new DRect(0,0,VisibleAreaSize.Width * ImageScale,VisibleAreaSize.Height * ImageScale);
            // The raster size dialog is only offered when no clip rectangle is active. With a clip
            // rectangle, the current view size is used.
            if(!ClipRect.Enabled)
            {
                setRasterSizeForm.Image = cadImage;
                setRasterSizeForm.CurrentSize = rect;
                setRasterSizeForm.SaveFileName = fName;
                if(setRasterSizeForm.ShowDialog() == DialogResult.OK)
                {
                    rect = setRasterSizeForm.SizeImage;
                }
            }
            // Curve subdivision is raised to suit the export size and restored afterwards, so the
            // screen drawing keeps its own setting.
            int tmp = cadImage.NumberOfPartsInCircle;
            cadImage.NumberOfPartsInCircle = CADConst.SetNumberOfPartsInCurve(rect);

            if(ClipRect.Enabled)
            {
                if(imageFormat == ImageFormat.Emf || imageFormat == ImageFormat.Wmf)
                {
                    cadImage.ExportToMetafile(fName,rect,ClipRect.ClientRectangle);
                }
                else
                {
                    cadImage.Painter.SaveToFile(fName,imageFormat,rect,ClipRect.ClientRectangle,setRasterSizeForm.ImagePixelFormat); 
                }
            }
            else
            {
                if(imageFormat == ImageFormat.Emf || imageFormat == ImageFormat.Wmf)
                {
                    cadImage.ExportToMetafile(fName,rect); 
                }
                else
                {
                    cadImage.Painter.SaveToFile(fName,imageFormat,rect,setRasterSizeForm.ImagePixelFormat,ImageRectangleF,null); 
                }
            }

                cadImage.NumberOfPartsInCircle = tmp;
            
		}

		#endregion

		#region Events



        /// <summary>
        /// Changes the color's view.
        /// </summary>
        public void White_Click()
		{
			// The default drawing colour is the opposite of the background, so entities without
			// their own colour stay visible.
			cadPictBox.BackColor = Color.White;
            trvEntity.BackColor = Color.White;
            trvEntity.ForeColor = Color.Black;
            if (cadImage != null)
            {
                cadImage.Painter.Settings.DefaultColor = Color.Black.ToArgb();
                cadImage.Painter.Settings.BackgroundColor = Color.White.ToArgb();
            }
            if (ClipRect != null)
			{
				ClipRect.Color = Color.Black;
			}
            OnChangeBackgroundColor(false);
            ChangeControlState();
		}


        public void ChangeControlState()
        {
            bool enableControl = !(cadImage == null);
            EnableButton(enableControl);

            bool changeStatment = false;
            // Only an exact Color.White background counts as white. Black and any colour picked
            // with Color_Click show the black button as pushed.
            if(cadPictBox.BackColor == Color.White)
            {
                changeStatment = true;
            }
            if(enableControl)
            {
                tlbWhite.Pushed = changeStatment;
                tlbBlack.Pushed = !changeStatment;
            }
            else
            {
                tlbWhite.Pushed = false;
                tlbBlack.Pushed = false;
            }
            #region Text,Dimension,3DOrbit

            changeStatment = TextVisible;
            if(enableControl)
            {
                tlbTextShow.Pushed = changeStatment;
            }
            else
            {
                tlbTextShow.Pushed = false;
            }
            

            if(!changeStatment)
            {
                // Image indices 14/15 show texts on/off, 16/17 dimensions on/off, and 29/30 double
                // buffering on/off.
                tlbTextShow.ImageIndex       = 15;
            }
            else
            {
                tlbTextShow.ImageIndex       = 14;
            }

            changeStatment = DimensionVisible;
            if(enableControl)
            {
                tlbDimShow.Pushed = changeStatment;
            }
            else
            {
                tlbDimShow.Pushed = false;
            }

            if(!changeStatment)
            {
                tlbDimShow.ImageIndex        = 17;
            }
            else
            {
                tlbDimShow.ImageIndex        = 16;
            }
            changeStatment = Orb3D.Visible;
            tlb3d.Pushed = changeStatment;

            changeStatment = colorDraw;
            if(enableControl)
            {
                tlbBlackMode.Pushed = !changeStatment;
                tlbColorMode.Pushed = changeStatment;
            }
            else
            {
                tlbBlackMode.Pushed = false;
                tlbColorMode.Pushed = false;
            }
            #endregion

            #region ARC-Poly,Select rectangle,selection object, axes
            changeStatment = ToolARCPOLY;
            if(enableControl)
            {
                tlbArcPoly.Pushed = !changeStatment;
            }
            else
            {
                tlbArcPoly.Pushed = false;
            }

            if(enableControl)
            {
                tlbSelObject.Pushed = selectObjectsMode;
            }
            else
            {
                tlbSelObject.Pushed = false;
            }

            if(enableControl)
            {
                tlbSHX.Pushed = typeFontIsSHX;
            }
            else
            {
                tlbSHX.Pushed = false;
            }
            tlbUseDoubleBuffering.Pushed = doubleBufferingMode;
            if (doubleBufferingMode)
            {
                tlbUseDoubleBuffering.ImageIndex = 29;
            }
            else
            {
                tlbUseDoubleBuffering.ImageIndex = 30;
            }
            #endregion
        }

        /// <summary>
        /// Changes the color's view.
        /// </summary>
        public void Black_Click()
		{
			cadPictBox.BackColor = Color.Black;
			trvEntity.BackColor = Color.Black;
            trvEntity.ForeColor = Color.White;
            if (cadImage != null)
            {
                cadImage.Painter.Settings.DefaultColor = Color.White.ToArgb();
                cadImage.Painter.Settings.BackgroundColor = Color.Black.ToArgb();
            }

			if (ClipRect != null)
			{
				ClipRect.Color = Color.White;
			}
            OnChangeBackgroundColor(true);
            ChangeControlState();

		}



		/// <summary>
		/// Changes the color's view.
		/// </summary>
		public void Color_Click()
		{
			// Only the background changes. The default drawing colour and tree colours keep their
			// previous values.
			if (dlgColor.ShowDialog() == DialogResult.OK)
			{
				cadPictBox.BackColor = dlgColor.Color;
                if (cadImage != null)
                {
                    cadImage.Painter.Settings.BackgroundColor = dlgColor.Color.ToArgb();
				}
			}
		}
        private void ToolBarClick(Object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
		  // Rotate needs an image. The other image-only buttons are disabled through EnableButton
		  // when there is none.
		  if(cadImage == null && tlbTool.Buttons.IndexOf(e.Button) == 8)
              return;
		    // Indices follow the order of tlbTool.Buttons.
		    switch(this.tlbTool.Buttons.IndexOf(e.Button))
			{
           		case 0 : 
					ShowLoadFileDialog();
					break;
				case 1: 
					DoZoomIn();
					break;
				case 2: 
					DoZoomOut();
					break;
				case 3:  
					SaveAsImage();
					break;
				case 4: 
					White_Click();
					break;
				case 5: 
					Black_Click();
					break;
				case 6: 
					Color_Click();
					break;
				case  7:
                    Go3dOrbit(!Orb3D.Visible);
					break;
                case  8:
                    Rotate2D(90);
					break;
				case  9:
                    Rotate2D(-90);
					break;
				case  10:
                    Rotate2D(10);
					break;
				case 11:
                    InitLayersForm();
                    this.layerForm.ShowDialog();
					break;
				case 12: 
					UseWinEllipse();
					break;
				case 13: 
                    // The flag is set before drawing so ChangeControlState shows the matching mode
                    // button.
                    colorDraw = false;
					DoBlackColor();
					break;
				case 14: 
                    colorDraw = true;
					DoNormalColor();
					break;
				case 15: 
					ResetScaling();
					break;
				case 16: 
					textVisible = !textVisible;
		            ChangeTextsVisiblity(textVisible);
					break;
				case 17: 
					dimensionVisible = !dimensionVisible;
			        ChangeDimensionsVisiblity(dimensionVisible);
					break;
				case 18: 
					PutToClipboard();
					break;
				case 19:
                    cadImage.Print(true,true,null);
					break;
				case 20: 
					ChangeTypeFont(); 
					break;
				case 21: 
					DoEnableRectangle(!ClipRect.Enabled); 					
					break;
				case 22: 
                    selectObjectsMode = !selectObjectsMode;
                    ChangeSelectionCond(true);
					break;
				case 23 :
                    cadImage.IsDraw3DAxes = !cadImage.IsDraw3DAxes;
					cadPictBox.Invalidate();
					break;
                case 24:
                    GetFromClipboard();
                    break;
               case 25:
                    doubleBufferingMode = !doubleBufferingMode;
                    ChangeDoubleBufferingMode();
                    break;
           }

            // Toggle buttons flip their own Pushed state on click, so every click resyncs all
            // buttons from the control's fields.
            ChangeControlState();
        }

        public void Rotate2D(float angle)
		{
			// Rotation changes the extents. They are recomputed and the buffered picture is
			// cleared so the old orientation is not reused. DoResize(false) keeps the current
			// offset.
			cadImage.Painter.Rotate(Axes.Z, angle);
            cadImage.GetExtents();
            cadImage.ClearBuffer();
            DoResize(false);
            cadPictBox.Invalidate();
        }

        public void GetFromClipboard()
        {
            // Makes sure an image exists before the clipboard is read.
            if(cadImage == null)
            {
                CreateNewImage();
            }
            Image img = GetClipboardData();
            // With no bitmap on the clipboard, the current image is left as it is.
            if(img == null)
            {
                return;
            }
            cadImage = new CADRasterImage((Control)null);
            (cadImage as CADRasterImage).LoadFromImage(img);
            if(cadPictBox.BackColor == Color.White)
            {
                White_Click();
            }
            else
            {
                Black_Click();
            }
            UpdateImageAndPicture();
        }

        private Image GetClipboardData()
        {
            System.Windows.Forms.DataObject ob = (System.Windows.Forms.DataObject)Clipboard.GetDataObject();
            // GetData returns null when no bitmap format is present, and the cast passes null
            // through.
            Image dnIMG = (Bitmap)ob.GetData(typeof(Bitmap));
            return dnIMG;
        }

        /// <summary>
        /// To change set entities selected or non selected entities.
        /// </summary>
        /// <param name="invalidate">Whether do Invalidate for picturePictureBox.</param>
        public void ChangeSelectionCond(bool invalidate)
        {
            if(selectObjectsMode)
            {
                cadImage.Selector.SelectionMode = SelectionEntityMode.Enabled;
                ClipRect.MultySelect = true;
            }
            else
            {
                cadImage.Selector.SelectionMode = SelectionEntityMode.Disabled;
                ClipRect.MultySelect = false;
                showLineWeight = false;
            }
            // Selection mode and double buffering exclude each other: turning selection on forces
            // buffering off, and turning selection off does not turn buffering back on.
            doubleBufferingMode = (!selectObjectsMode) && doubleBufferingMode;
            ChangeDoubleBufferingMode();
            if(invalidate)
            {
                cadPictBox.Invalidate();
            }

        }


		/// <summary>
		/// Changes type of characters.
		/// </summary>
		public void ChangeTypeFont()
		{

			typeFontIsSHX = !typeFontIsSHX;
            
            if(cadImage != null)
            {
                cadImage.Converter.SHXSettings.UseSHXFonts = typeFontIsSHX;
            }

			if (typeFontIsSHX)
			{
				UseSHX();
			}
			else
			{
                UseGDI();
			}

			if (cadImage != null)
			{
				// Font settings take effect through a full reload of the file named in
				// dlgOpenFile.
				ReOpen();
			}
		}


		/// <summary>
		/// Puts selected area to clipboard.
		/// </summary>
		public void PutToClipboard()
		{
            DRect rect;

			// With a clip rectangle, only that part of the view is copied. Otherwise the whole
			// scaled visible area is copied.
			if (ClipRect.Enabled)
			{
                rect = new DRect(LeftImagePosition,TopImagePosition,LeftImagePosition + ImageRectangleF.Width,TopImagePosition + ImageRectangleF.Height);
                    cadImage.Painter.SaveImageToClipboard(rect,ClipRect.ClientRectangle);
			}
            else
            {
                rect = new DRect(0,0,VisibleAreaSize.Width * ImageScale,VisibleAreaSize.Height * ImageScale);
                cadImage.Painter.SaveImageToClipboard(rect);
            }
		}

		/// <summary>
		/// Changes the ClipRect state.
		/// </summary>
		public void DoEnableRectangle(bool val)
		{
			if (val)
			{
				// The selection rectangle and the 3D orbit exclude each other.
				Go3dOrbit(false);
                // The rectangle uses the drawing's default colour, so it contrasts with the
                // background.
                ClipRect.Color = Color.FromArgb(cadImage.Painter.Settings.DefaultColor);
				ClipRect.EnableRect(RectangleType.Selecting);
			}
			else
			{
				ClipRect.DisableRect();
			}
            
			tlbRect.Pushed = val;
		}


		/// <summary>
		/// Uses SHX fonts only.
		/// </summary>
		private void UseSHX()
		{
			if (cadImage != null)
			{
                cadImage.Converter.SHXSettings.UseTTFFonts = false;
                cadImage.Converter.SHXSettings.UseMultyTTFFonts = false;
			}
            
		}

		/// <summary>
		/// Uses GDI+ fonts only.
		/// </summary>
		private void UseGDI()
		{
			if (cadImage != null)
			{
                cadImage.Converter.SHXSettings.UseTTFFonts = true;
                cadImage.Converter.SHXSettings.UseMultyTTFFonts = true;
			}
		}		

        public void Change3DAxesVisiblity()
        {
            cadImage.IsDraw3DAxes = !cadImage.IsDraw3DAxes;
            this.tlbAxes.Pushed = cadImage.IsDraw3DAxes;
			cadPictBox.Invalidate();
        }



		/// <summary>
		/// Show/Hide text
		/// </summary>
		public void ChangeTextsVisiblity(bool val)
		{
            if(cadImage == null)
                return;
			textVisible = val;
            cadImage.TextVisible = textVisible;
            ChangeControlState();
            OnChangeTextShow(val);
            cadPictBox.Invalidate();
		}

		/// <summary>
		/// Show/Hide dimension
		/// </summary>
		public void ChangeDimensionsVisiblity(bool val)
		{
            if(cadImage == null)
                return;
			dimensionVisible = val;
            cadImage.DimensionsVisible = dimensionVisible;
            OnChangeDimensionShow(val);
            ChangeControlState();
			cadPictBox.Invalidate();
		}

        public void ReOpen()
		{
			// Only a file path that still exists on disk is reloaded. Web paths, or images loaded
			// without that dialog name, stay as they are.
			if (dlgOpenFile.FileName != null)
			{
				if (System.IO.File.Exists(dlgOpenFile.FileName))
				{
					LoadFile(dlgOpenFile.FileName);
				}
			}
		}

        /// <summary>
		/// Resets image to normal.
		/// </summary>
		public void ResetScaling()
		{
			ImageScale = 1;
            ImagePreviousScale = 1;
            LeftImagePosition = (cadPictBox.Width-VisibleAreaSize.Width)/2;
            TopImagePosition = (cadPictBox.Height-VisibleAreaSize.Height)/2;
		    // DoResize(true) recomputes the visible area and centres again with it. The two lines
		    // above only take effect when there is no image, because DoResize then returns early.
		    DoResize(true);
            cadPictBox.Invalidate();
		}
		#endregion


        private void FillLayersList(string nameLayer, Color colorLayer, bool visible, bool freeze)
        {
            ListItem item1 = new ListItem();
            item1.Text = nameLayer;
            layerForm.LayerList.Items.Add(item1);
            item1 = new ListItem();
            if (visible)
            {
                item1.ImageIndex = 7;
            }
            else
            {
                item1.ImageIndex = 8;
            }
            layerForm.LayerList.Items.Add(item1);
            item1 = new ListItem();
            if (freeze)
            {
                item1.ImageIndex = 3;
            }
            else
            {
                item1.ImageIndex = 4;
            }
            layerForm.LayerList.Items.Add(item1);
            item1 = new ListItem();
            item1.DrawColorRect = true;
            item1.BackColor = colorLayer;
            layerForm.LayerList.Items.Add(item1);
        }

        public void SetVisibleLayer(bool visible, int index)
        {
            cadImage.SetLayerVisible(index, visible, layerForm.DetInvalidate);
            // Print pages are rebuilt so print output follows layer changes.
            CreateNewPagesInLayerForm();
            cadPictBox.Invalidate();
        }
        public void SetFreezeLayer(bool visible, int index)
        {
            cadImage.SetLayerFreeze(index, visible, layerForm.DetInvalidate);
            CreateNewPagesInLayerForm();
            cadPictBox.Invalidate();
        }
        public void SetColorLayer(Color color, int index)
        {
            cadImage.SetLayerColor(index, color, layerForm.DetInvalidate);
            CreateNewPagesInLayerForm();
            cadPictBox.Invalidate();
        }

        private void CreateNewPagesInLayerForm()
        {
            printingForm.Image = cadImage;
            printingForm.CreateNewPages();
        }

		/// <summary>
		/// Creates tool window for layer checking
		/// </summary>
		private void InitLayersForm()
		{
			// file don't loaded
			if ((layerForm.LayerList.Items.Count != 0) || (cadImage == null))
			{
				// A non-empty list means the form is already filled for this image. LoadFile,
				// CloseFile and ClearLayersAndProperties empty it, so the next call rebuilds it.
				return;
			}
			// Each layer adds four cells in column order: name, visibility, freeze and colour.
			// FillLayersList must keep that order for the index arithmetic in
			// LayerForm_SelectItemEvent.
			ObjEntity.LayersList = new string[cadImage.LayersCount];
			layerForm.LayerList.Columns.Add(new ListHeader(ak.fy.drg, ak.fy.drk, 0));
			layerForm.LayerList.Columns.Add(new ListHeader(ak.fy.drh, ak.fy.drl, 0));
			layerForm.LayerList.Columns.Add(new ListHeader(ak.fy.drj, ak.fy.drm, 0));
			layerForm.LayerList.Columns.Add(new ListHeader(ak.fy.dri, ak.fy.drn, 0));

            Color  colorLayer;
            string nameLayer;
			for (int i = 0; i < cadImage.LayersCount; i++)
			{
				nameLayer  = cadImage.GetLayerName(i);
                        
			    colorLayer = cadImage.GetLayerColor(i);
				ObjEntity.LayersList[i] = nameLayer;
				FillLayersList(nameLayer, colorLayer, cadImage.GetLayerVisible(i), cadImage.GetLayerFreeze(i));
			}
			layerForm.LayerList.SetAutoSize();
			// The handler is removed wherever the list is cleared, so this does not stack
			// duplicate subscriptions.
			layerForm.LayerList.SelectItemEvent += selectItemSelectedBody;
		}


        void LayerForm_SelectItemEvent(System.Collections.ArrayList arraylist, ListEventSelectArgs e)
        {
            ListItem item = layerForm.LayerList.Items[e.ItemIndex];
            // Cells are stored row by row, so the cell index divided by the column count gives the
            // layer. With 4 columns, cell 9 is layer 2, column 1 (visibility).
            int index = e.ItemIndex / layerForm.LayerList.Columns.Count;
            CADImportFace.SelectLayer(index, cadImage);
            // Image indices 7/8 mean visible/hidden and 3/4 mean frozen/thawed. Each click flips
            // the icon and applies the matching state.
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
            if (item.DrawColorRect)
            {
                dlgColor.Color = item.BackColor;
                if (dlgColor.ShowDialog() == DialogResult.OK)
                {
                    SetColorLayer(dlgColor.Color,index);
                    item.BackColor = dlgColor.Color;
                    layerForm.LayerList.InvalidateCell(e.ItemIndex);                                            
                }
            }
            // necessary redraw item
            layerForm.LayerList.InvalidateCell(e.ItemIndex);
        }

        /// <summary>
        /// Shows or hides the 3d orbit
        /// </summary>
        public void Go3dOrbit(bool val)
        {
            orb3D.Visible = val;
            isScrollingCursor = false;
            
            // Showing or hiding the orbit always leaves the image drawing without double
            // buffering.
            cadImage.UseDoubleBuffering = false;

            if(val)
            {
                DoEnableRectangle(false);
                orb3D.Enable3dOrbit();
            }
            else
            {
                orb3D.Disable3dOrbit();
            }
            cadPictBox.Invalidate();
        }

		#region Resize methods
		/// <summary>
		/// Recalculates size of visible area.
		/// </summary>
		public void DoResize(bool positioned)
		{
            if (cadImage == null)
			{
				return;
			}
			// Uses the full extents, so the whole drawing fits the box at scale 1.
			float w = (float)cadImage.AbsWidth;
			float h = (float)cadImage.AbsHeight;
			DoResize(new RectangleF(0 ,0, w, h), positioned);
			
		}

		
		/// <summary>
		/// Recalculates size of visible area by specify rectangle.
		/// </summary>
		public void DoResize(RectangleF rect, bool positioned)
		{
            if (cadImage == null)
			{
				return;
			}
			// Fits the drawing's aspect ratio into the box. With a box of 400x300 (ratio 1.33) and
			// a drawing of 200x100 (ratio 2), the height shrinks to 400 / 2 = 200, giving a
			// visible area of 400x200. Equal ratios leave the full box. A zero height gives an
			// infinite ratio and a visible height of 0.
			SizeF pictRect = new System.Drawing.SizeF(cadPictBox.Size - cadPictBox.BorderSize);
			// current image coefficient
			float rectK = rect.Width / rect.Height;
			// visible area coefficient
			float pictK = pictRect.Width / pictRect.Height;
			VisibleAreaSize = pictRect;
			if (pictK > rectK)
			{
				// visibleAreaSize is a field, so its Width changes in place. Through the
				// VisibleAreaSize property the struct would be a copy.
				visibleAreaSize.Width = VisibleAreaSize.Height * rectK;
			}

			if (pictK < rectK)
			{
				visibleAreaSize.Height = VisibleAreaSize.Width / rectK;
			}
			cadImage.visibleArea = VisibleAreaSize;
            if(positioned)
            {
                // Centres the scaled area. In the example above, at scale 1, Left = (400 - 400) /
                // 2 = 0 and Top = (300 - 200) / 2 = 50.
                LeftImagePosition = ((pictRect.Width - VisibleAreaSize.Width*ImageScale)/2);
                TopImagePosition = ((pictRect.Height - VisibleAreaSize.Height*ImageScale)/2);
            }
		}

		#endregion

		#region Layouts methods
		/// <summary>
		/// Opens information about layouts.
		/// </summary>
		public void ViewLayouts()
		{
			if (cadImage == null)
			{
				return;
			}
            
			cbLayouts.Items.Clear();
			for (int i = 0; i < cadImage.LayoutsCount; i++)
			{
				cbLayouts.Items.Add(cadImage.GetLayoutName(i));
			}
			// With no layouts, or a default index beyond the list, nothing is selected.
			if (cbLayouts.Items.Count > (int)cadImage.DefaultLayoutIndex)
			{
				// Setting SelectedIndex raises SelectedIndexChanged, which runs
				// ChangeCurrLayoutIndex and resets scaling before the explicit SetCurrentLayout
				// below.
				cbLayouts.SelectedIndex = (int)cadImage.DefaultLayoutIndex;
                if(cbLayouts.SelectedIndex >= 0)
                {
                    cadImage.SetCurrentLayout(cbLayouts.SelectedIndex);
                }
			}
		}


		/// <summary>
		/// Changes UI when choosing other layout.
		/// </summary>
		public void ChangeCurrLayoutIndex()
		{
			// A new layout has different extents, so scaling and centring are reset.
			cadImage.SetCurrentLayout(cbLayouts.SelectedIndex);
			ResetScaling();
			// Orbit is available only for the model
			if (cbLayouts.SelectedIndex != 0)
			{
				tlbLay.Pushed = false;
				tlbLay.Enabled = false;
				Orb3D.Visible = false;
				Orb3D.Disable3dOrbit();
			}
			else
			{
				tlbLay.Enabled = true;
			}
            
		}

		#endregion


        public void AddSHXPaths()
		{
            shxForm.ShowDialog();
            // A reload only happens when the SHX form asks for it and an image is loaded. ReOpen
            // reloads the file with the current font type.
            if(shxForm.NeedReopen && cadImage != null)
            {
                ReOpen();
            }
		}

		/// <summary>
		/// Control the visibility of entity tree
		/// </summary>
		/// <param name="val"></param>
		public void ChangeTreeVisiblity(bool val)
		{
			// Nodes are reloaded on every show, so the tree matches the current image.
			if(val)
			{
                CADImportFace.LoadTreeNodes(trvEntity.Nodes, cadImage);
			}
			trvPanel.Visible = val;
			spTree.Visible = val;
		}

        public void CloseFile()
        {
            this.cbLayouts.Items.Clear();
            // Requires a loaded image.
            cadImage.Dispose();
            cadImage = null;
            this.propGrid.SelectedObject = null;
            this.EnableButton(false);
            this.trvEntity.Nodes.Clear();
            cadPictBox.Invalidate();
            layerForm.LayerList.Clear();
            layerForm.LayerList.SelectItemEvent -= selectItemSelectedBody;
        }

        public void DoNormalColor()
        {
            if(cadImage == null)
                return;
            cadImage.DrawMode = CADDrawMode.Normal;
            OnChangeDrawingColors(draw_Normal);
            cadPictBox.Invalidate();
        }
        public void DoBlackColor()
        {
            if(cadImage == null)
                return;
            cadImage.DrawMode = CADDrawMode.Black;
            draw_Normal = false;
            OnChangeDrawingColors(draw_Normal);
            cadPictBox.Invalidate();
        }

        /// <summary>
        /// Redraws the picture.
        /// </summary>
        public void UseWinEllipse()
        {
            cadPictBox.Invalidate();
        }
        public void ChangeShowLineWeight(bool val)
        {
            if(cadImage == null)
                return;
            if(val)
            {
                // Showing line weights turns double buffering off. Hiding them does not turn it
                // back on.
                cadImage.UseDoubleBuffering = false;
            }
            showLineWeight = val;
            cadImage.IsShowLineWeight = showLineWeight;
            OnChangeLineWeightShow(val);
            cadPictBox.Invalidate();
        }

        private void CADImageBackPanel_MouseEnter(object sender, System.EventArgs e)
        {
            isScrollingCursor = false;
            
        }
        /// <summary>
        /// Changes current layout.
        /// </summary>
        /// <param name="sender"><see cref="object"/></param>
        /// <param name="e"><see cref="EventArgs"/></param>
        private void cbLayouts_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            ChangeCurrLayoutIndex();
        }

        private void trvEntity_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(Protection.LicenseType == LicenseType.Floating)
            {
                floatingRegForm.DisableFloating();
            }
            else
            {
                Protection.CloseApplication();
            }
        }

        private void CADViewerControl_Load(object sender, System.EventArgs e)
        {
            // The visible area starts as the full box until an image is resized into it.
            VisibleAreaSize = cadPictBox.Size;
            if(Protection.LicenseType == LicenseType.Floating)
            {
                floatingRegForm.FloatingLicRegister();
            }
            else
            {
                Protection.Register(this);
            }
            if(fileNameStr != string.Empty)
            {
                LoadFile(fileNameStr);
            }
            ChangeControlState();
        }

        private void contextBackView_Click(object sender, EventArgs e)
        {
            SetBackView();
        }

        public void SetBackView()
        {
            // Each preset view changes the extents. UpdateImageAndPicture recomputes them and the
            // visible area without recentring.
            cadImage.Painter.RotToView(CADViewDirection.Back);
            UpdateImageAndPicture();
            cadPictBox.Invalidate();
        }

        private void contextTopView_Click(object sender, EventArgs e)
        {
            SetTopView();
        }

        public void SetTopView()
        {
            cadImage.Painter.RotToView(CADViewDirection.Top);
            UpdateImageAndPicture();
            cadPictBox.Invalidate();
        }

        private void contextBottomView_Click(object sender, EventArgs e)
        {
            SetBottomView();
        }

        public void SetBottomView()
        {
            cadImage.Painter.RotToView(CADViewDirection.Bottom);
            UpdateImageAndPicture();
            cadPictBox.Invalidate();
        }

        private void contextLeftView_Click(object sender, EventArgs e)
        {
            SetLeftView();
        }

        public void SetLeftView()
        {
            cadImage.Painter.RotToView(CADViewDirection.Left);
            UpdateImageAndPicture();
            cadPictBox.Invalidate();
        }

        private void contextRightView_Click(object sender, EventArgs e)
        {
            SetRightView();
        }

        public void SetRightView()
        {
            cadImage.Painter.RotToView(CADViewDirection.Right);
            UpdateImageAndPicture();
            cadPictBox.Invalidate();
        }

        private void contextFrontView_Click(object sender, EventArgs e)
        {
            SetFrontView();
        }

        public void SetFrontView()
        {
            cadImage.Painter.RotToView(CADViewDirection.Front);
            UpdateImageAndPicture();
            cadPictBox.Invalidate();
        }

        private void contextSouthWestIsometricView_Click(object sender, EventArgs e)
        {
            SetSWIsometricView();
        }

        public void SetSWIsometricView()
        {
            cadImage.Painter.RotToView(CADViewDirection.SWIsometric);
            UpdateImageAndPicture();
            cadPictBox.Invalidate();
        }

        private void contextSouthEastIsometricView_Click(object sender, EventArgs e)
        {
            SetSEIsometricView();
        }

        public void SetSEIsometricView()
        {
            cadImage.Painter.RotToView(CADViewDirection.SEIsometric);
            UpdateImageAndPicture();
            cadPictBox.Invalidate();
        }

        private void contextNorthEastIsometricView_Click(object sender, EventArgs e)
        {
            SetNEIsometricView();
        }

        public void SetNEIsometricView()
        {
            cadImage.Painter.RotToView(CADViewDirection.NEIsometric);
            UpdateImageAndPicture();
            cadPictBox.Invalidate();
        }

        private void contextNorthWestIsometricView_Click(object sender, EventArgs e)
        {
            SetNWIsometricView();
        }

        public void SetNWIsometricView()
        {
            cadImage.Painter.RotToView(CADViewDirection.NWIsometric);
            UpdateImageAndPicture();
            cadPictBox.Invalidate();
        }

        private void contextInitialView_Click(object sender, EventArgs e)
        {
            SetInitialView();
        }

        public void SetInitialView()
        {
            cadImage.RotDefault();
            UpdateImageAndPicture();
            cadPictBox.Invalidate();
        }

        private void trvEntity_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            CADImportFace.DoCheckTreeNode(trvEntity.Nodes, e.Node, cadImage, cadPictBox);
        }

        /// <summary>
        /// Updates image and picturePictureBox.
        /// </summary>
        private void UpdateImageAndPicture()
        {
            if (cadImage == null)
            {
                return;
            }
            cadImage.GetExtents();
            DoResize(false);
            cadPictBox.Invalidate();
        }

        private void spTree_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
        {
            cadPictBox.Invalidate();
        }

        /// <summary>
        /// Saves to Dxf
        /// </summary>
        /// <param name="fName">File name to save</param>
        public void SaveAsDXF(string fName)
        {
            if(cadImage == null)
                return;

            // Raster images are only converted to DXF when their extension matches the one handled
            // by EmfConvertToDXF. For other raster images nothing is written.
            if(cadImage is CADRasterImage)
            {
                if(cadImage.FileInf != null)
                {
                    if(cadImage.FileInf.Extension.ToUpper() == ak.fy.dqk)
                    {
                        cadImage.EmfConvertToDXF(cadImage.FileInf.FullName,fName);
                    }

                }
                return;
            }


            CADtoDXF exp = new CADtoDXF(cadImage);
            exp.SaveToFile(fName);
        }

        private void SaveAsVector(string fName, FileFormat curType)
        {
            CADExport exp;
            switch(curType)
            {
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
                    exp = new CADToHPGL(cadImage);
                    break;
                case FileFormat.Pdf:
                    // Line weights are not drawn in PDF output.
                    exp = new CADToPDF(cadImage);
                    (exp as CADToPDF).Settings.IsShowLineWeight = false;
                    break;
                case FileFormat.Cgm:
                    exp = new CADToCGM(cadImage);
                    break;
                // Formats without an exporter get a message, and no file is written.
                default:
                    MessageBox.Show(ak.fy.dqd,"CAD .NET");
                    return;
            }
            exp.SaveToFile(fName);
        }
        public void SaveAsDXF()
		{
            if(cadImage == null)
                return;
            if(cadImage.FileInf != null)
            {
                dlgSaveDXF.FileName = cadImage.FileInf.Name.Replace(cadImage.FileInf.Extension,string.Empty);
            }

			if (dlgSaveDXF.ShowDialog() != DialogResult.OK)
			{
				return;
			}

            SaveAsDXF(dlgSaveDXF.FileName);           
		}

        private void trvEntity_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            CADImportFace.DecodeEntity(e.Node, cadImage, cadPictBox, ImageScale);
        }


        private void propGrid_PropertyValueChanged(object s, System.Windows.Forms.PropertyValueChangedEventArgs e)
        {
            cadPictBox.Invalidate();
        }

        private void FloatingRegForm_Change(object sender, EventArgs e)
        {
            cadPictBox.Invalidate();
        }

        public void ChangeDoubleBufferingMode()
        {
            if (cadImage != null)
            {
                // The reverse rule: enabling buffering ends selection mode and clears the current
                // selection.
                if (doubleBufferingMode)
                {
                    selectObjectsMode = false;
                    cadImage.Selector.ClearSelection();
                    ClipRect.MultySelect = false;
                    tlbSelObject.Pushed = false;
                }
                // The painter is only touched and repainted when the mode actually changes.
                if (cadImage.Painter.UseDoubleBuffering != doubleBufferingMode)
                {
                    cadImage.Painter.UseDoubleBuffering = doubleBufferingMode;
                    cadPictBox.Invalidate();
                }
            }
        }

        /// <summary>
        /// Initializes empty image, picture and preview
        /// </summary>
        internal void CreateNewImage()
        {
            if(cadImage != null)
            {
                cadImage.Dispose();
            }
            ImageScale = 1;
            ImagePreviousScale = 1;
            Position = new PointF();
            cadImage = new CADImage();    //init image
            // A blank image starts in selection mode, so double buffering is switched off to
            // match.
            cadImage.Selector.SelectionMode = SelectionEntityMode.Enabled;
            this.doubleBufferingMode = false;
            ChangeDoubleBufferingMode();
            if(cadPictBox.BackColor == Color.White)
            {
                White_Click();
            }
            else
            {
                Black_Click();
            }
            cadImage.InitialNewImage();
            EnableButton(true);
            trvEntity.Nodes.Clear();
            DoResize(true);
            cadPictBox.Invalidate();
            ObjEntity.cadImage = cadImage;
            ObjEntity.propGrid = propGrid;
            printingForm.Image = cadImage;
            // Set last so a custom background from Color_Click carries over. White_Click and
            // Black_Click only handle white and black.
            cadImage.Painter.Settings.BackgroundColor = cadPictBox.BackColor.ToArgb();
        }

        private void trvPanel_DockChanged(object sender, EventArgs e)
        {
            cadPictBox.Invalidate();
        }

        private void LogDataWrite(string str,string fileName,DateTime fromNow,DateTime beginTime )
        {
            // The span is beginTime minus fromNow, so it is negative when fromNow is later. Only
            // the hour, minute, second and millisecond parts are written, and whole days are
            // dropped.
            TimeSpan span = beginTime - fromNow;
            StreamWriter sWrite = new StreamWriter(fileName,true);
            sWrite.WriteLine(string.Format("[{0}] {1}-{2}-{3}-{4}",new object[] { str, span.Hours, span.Minutes, span.Seconds, span.Milliseconds }));
            sWrite.Close();
            sWrite = null;
        }

        public void NewProtectionSettings(System.Collections.SortedList settingsLst)
        {
            // SortedList.Add throws on a duplicate key, so the list passed in must not already
            // hold these keys.
            if (Protection.LicenseType == LicenseType.Floating)
            {
                settingsLst.Add(ak.fy.dqy, ak.fy.dqz);
                settingsLst.Add(ak.fy.dra, floatingRegForm.Host);
                settingsLst.Add(ak.fy.drb, floatingRegForm.Port);
                settingsLst.Add(ak.fy.drc, floatingRegForm.App);
            }
            else
            {
                settingsLst.Add(ak.fy.dqy, ak.fy.drf);
            }
        }
        public void Register()
        {
            if (Protection.LicenseType == LicenseType.Floating)
            {
                floatingRegForm.FloatingLicRegister();
            }
            else
            {
                Protection.Register(this);
            }
        }
        public void Unregister()
        {
            if (Protection.LicenseType == LicenseType.Floating)
            {
                floatingRegForm.DisableFloating();
            }
            else
            {
                Protection.CloseApplication();
            }
        }
        public void SaveProtectionSettings(SortedList settingsLst)
        {
            // Keys are matched exactly. Only the value "floating" selects a floating licence, and
            // any other value selects registration. Without the key the licence type is left
            // unchanged. A port that is not numeric makes Convert.ToInt32 throw.
            string key = "Type_license";
            if (settingsLst.ContainsKey(key))
            {
                string str = (string)settingsLst[key];
                if (str == "floating")
                {
                    Protection.LicenseType = LicenseType.Floating;
                    key = "Host";
                    if (settingsLst.ContainsKey(key))
                    {
                        floatingRegForm.Host = (string)settingsLst[key];
                    }
                    key = "Port";
                    if (settingsLst.ContainsKey(key))
                    {
                        floatingRegForm.Port = Convert.ToInt32(settingsLst[key]);
                    }
                    key = "Application";
                    if (settingsLst.ContainsKey(key))
                    {
                        floatingRegForm.App = (string)settingsLst[key];
                    }
                }
                else
                {
                    Protection.LicenseType = LicenseType.Register;
                } 
            }
        }

        public void InvalidateImage()
        {
            cadPictBox.Invalidate();
        }

        public void ShowOpenFromWebForm()
        {
            if (openFileFromWebForm.ShowDialog() == DialogResult.OK)
            {
                LoadFile(openFileFromWebForm.Path);
                ChangeControlState();
            }
        }

        public void Enable3DOrbit()
        {
            Go3dOrbit(!Orb3D.Visible);
            ChangeControlState();
        }
    }
}
