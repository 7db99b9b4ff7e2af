/*
 * Runs a Windows Forms demo that draws shapes into metafile recordings or builds DXF drawings one
 * entity at a time, then saves them through file dialogs. On its first paint the form creates a
 * MetaForm, draws a fixed picture onto its Graphics and attaches it to the picture box, and the
 * form-to-EMF and form-to-DXF handlers later save or convert that same recording. Other handlers
 * build their own MetaForm from GraphicsPath figures, or fill one reused DXFData per entity,
 * calling Clear between entities, and hand it to a DXFExport that writes the file. A unit-size box
 * feeds EMF-to-DXF conversion, and a check box sets the DXF version for every export made after it
 * changes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Windows.Forms;
using CADImport;
using CADImport.Export.MetaExport;
using CADImport.Export.SimpleCADtoDXF;
using HatchStyle = System.Drawing.Drawing2D.HatchStyle;

namespace MetafileApp
{
	/// <summary>
	/// Each export handler first asks for a file name through a dialog and returns without doing
	/// any work when the dialog is cancelled or the chosen name is empty.
	/// </summary>
	public class DemoForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Stays null until the first Paint event creates it, and that one recording is reused for
        /// every later save. btnFormToEmf and btnFormToDXF return early while it is still null.
        /// </summary>
        public MetaForm MetaExporter;
        private Button formToEmfButton;
        private Button demoEmfButton;
        private Button emfToDxfButton;
        private Button formToDxfButton;
        private SaveFileDialog emfSaveDialog;
        private Button demoDxfButton;
        private SaveFileDialog dxfSaveDialog;
        /// <summary>
        /// Thirteen points give one start point plus four cubic segments of three points each (1 +
        /// 4 × 3). MakeDXFDirectly copies them into block "4" with Y negated.
        /// </summary>
        private Point[] bezierPoints =
			{
				new Point(200,230),
				new Point(190,310),
				new Point(280,330),
				new Point(310,310),
				new Point(340,290),
				new Point(390,270),
				new Point(355,225),
				new Point(330,240),
				new Point(305,255),
				new Point(415,255),
				new Point(440,240),
				new Point(480,220),
				new Point(430,200)
			};
        private System.Windows.Forms.CheckBox autoCADVersionCheckBox;
        private MainMenu mainMenu;
        private MenuItem fileMenuItem;
        private MenuItem aboutMenuItem;
        private MenuItem aboutExporterMenuItem;
        private MenuItem formToEmfMenuItem;
        private MenuItem formToDxfMenuItem;
        private MenuItem emfToDxfMenuItem;
        private MenuItem makeDxfMenuItem;
        private MenuItem separatorMenuItem;
        private MenuItem exitMenuItem;
        private MenuItem demoEmfMenuItem;

        /// <summary>
        /// Used only by btnConvertToDXF, and its filter limits the choice to .emf files.
        /// </summary>
        OpenFileDialog emfOpenDialog;

        private Button demo1Button;
        private Button demo2Button;
        private Button dimensionDemoButton;
        internal Button Demo3DButton;
        private PictureBox drawingPictureBox;
        private Label unitSizeLabel;
        private TextBox unitSizeTextBox;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public DemoForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// mainMenu is created with this.components as its container, so disposing components here
		/// also releases the menu.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Buttons and menu items share handlers: for example, the Form To Emf button and its menu
		/// item both call btnFormToEmf. The unit-size box starts at "1", which matches the value
		/// ParseUnitSize falls back to.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container ();
			this.demoEmfButton = new System.Windows.Forms.Button ();
			this.formToEmfButton = new System.Windows.Forms.Button ();
			this.emfToDxfButton = new System.Windows.Forms.Button ();
			this.formToDxfButton = new System.Windows.Forms.Button ();
			this.emfSaveDialog = new System.Windows.Forms.SaveFileDialog ();
			this.demoDxfButton = new System.Windows.Forms.Button ();
			this.dxfSaveDialog = new System.Windows.Forms.SaveFileDialog ();
			this.autoCADVersionCheckBox = new System.Windows.Forms.CheckBox ();
			this.mainMenu = new System.Windows.Forms.MainMenu (this.components);
			this.fileMenuItem = new System.Windows.Forms.MenuItem ();
			this.formToEmfMenuItem = new System.Windows.Forms.MenuItem ();
			this.formToDxfMenuItem = new System.Windows.Forms.MenuItem ();
			this.emfToDxfMenuItem = new System.Windows.Forms.MenuItem ();
			this.makeDxfMenuItem = new System.Windows.Forms.MenuItem ();
			this.demoEmfMenuItem = new System.Windows.Forms.MenuItem ();
			this.separatorMenuItem = new System.Windows.Forms.MenuItem ();
			this.exitMenuItem = new System.Windows.Forms.MenuItem ();
			this.aboutMenuItem = new System.Windows.Forms.MenuItem ();
			this.aboutExporterMenuItem = new System.Windows.Forms.MenuItem ();
			this.emfOpenDialog = new System.Windows.Forms.OpenFileDialog ();
			this.demo1Button = new System.Windows.Forms.Button ();
			this.demo2Button = new System.Windows.Forms.Button ();
			this.dimensionDemoButton = new System.Windows.Forms.Button ();
			this.Demo3DButton = new System.Windows.Forms.Button ();
			this.drawingPictureBox = new System.Windows.Forms.PictureBox ();
			this.unitSizeLabel = new System.Windows.Forms.Label ();
			this.unitSizeTextBox = new System.Windows.Forms.TextBox ();
			((System.ComponentModel.ISupportInitialize)(this.drawingPictureBox)).BeginInit ();
			this.SuspendLayout ();
			this.demoEmfButton.Location = new System.Drawing.Point (8, 144);
			this.demoEmfButton.Name = "btnDemoEmf";
			this.demoEmfButton.Size = new System.Drawing.Size (184, 24);
			this.demoEmfButton.TabIndex = 0;
			this.demoEmfButton.Text = "Create demo EMF";
			this.demoEmfButton.Click += new System.EventHandler (this.MakeDemoEmf);
			this.formToEmfButton.Location = new System.Drawing.Point (8, 16);
			this.formToEmfButton.Name = "btnFormToEmf";
			this.formToEmfButton.Size = new System.Drawing.Size (184, 24);
			this.formToEmfButton.TabIndex = 3;
			this.formToEmfButton.Text = "Form To Emf ...";
			this.formToEmfButton.Click += new System.EventHandler (this.btnFormToEmf);
			this.emfToDxfButton.Location = new System.Drawing.Point (8, 80);
			this.emfToDxfButton.Name = "btnEmfToDXF";
			this.emfToDxfButton.Size = new System.Drawing.Size (184, 23);
			this.emfToDxfButton.TabIndex = 4;
			this.emfToDxfButton.Text = "EMF convert To DXF(from Hdd)...";
			this.emfToDxfButton.Click += new System.EventHandler (this.btnConvertToDXF);
			this.formToDxfButton.Location = new System.Drawing.Point (8, 48);
			this.formToDxfButton.Name = "btnFormToDXF";
			this.formToDxfButton.Size = new System.Drawing.Size (184, 24);
			this.formToDxfButton.TabIndex = 5;
			this.formToDxfButton.Text = "Form To DXF...";
			this.formToDxfButton.Click += new System.EventHandler (this.btnFormToDXF);
			this.emfSaveDialog.Filter = "*.emf|*.emf|*.wmf|*.wmf";
			this.demoDxfButton.Location = new System.Drawing.Point (8, 112);
			this.demoDxfButton.Name = "btnDemoDXF";
			this.demoDxfButton.Size = new System.Drawing.Size (184, 24);
			this.demoDxfButton.TabIndex = 6;
			this.demoDxfButton.Text = "Make DXF directly...";
			this.demoDxfButton.Click += new System.EventHandler (this.MakeDXFDirectly);
			this.dxfSaveDialog.DefaultExt = "*.dxf";
			this.dxfSaveDialog.Filter = "DXF Files(*.dxf)|*.dxf";
			this.autoCADVersionCheckBox.Location = new System.Drawing.Point (8, 176);
			this.autoCADVersionCheckBox.Name = "cbAutoCADVer";
			this.autoCADVersionCheckBox.Size = new System.Drawing.Size (168, 24);
			this.autoCADVersionCheckBox.TabIndex = 7;
			this.autoCADVersionCheckBox.Text = "AutoCAD DXF Version R14";
			this.autoCADVersionCheckBox.CheckedChanged += new System.EventHandler (this.cbAutoCADVer_CheckedChanged);
			this.mainMenu.MenuItems.AddRange (new System.Windows.Forms.MenuItem [] {
																				  this.fileMenuItem,
																				  this.aboutMenuItem});
			this.fileMenuItem.Index = 0;
			this.fileMenuItem.MenuItems.AddRange (new System.Windows.Forms.MenuItem [] {
																				  this.formToEmfMenuItem,
																				  this.formToDxfMenuItem,
																				  this.emfToDxfMenuItem,
																				  this.makeDxfMenuItem,
																				  this.demoEmfMenuItem,
																				  this.separatorMenuItem,
																				  this.exitMenuItem});
			this.fileMenuItem.Text = "&File";
			this.formToEmfMenuItem.Index = 0;
			this.formToEmfMenuItem.Text = "&Form paitto Emf...";
			this.formToEmfMenuItem.Click += new System.EventHandler (this.btnFormToEmf);
			this.formToDxfMenuItem.Index = 1;
			this.formToDxfMenuItem.Text = "&Form paintto DXF...";
			this.formToDxfMenuItem.Click += new System.EventHandler (this.btnFormToDXF);
			this.emfToDxfMenuItem.Index = 2;
			this.emfToDxfMenuItem.Text = "&Emf convert to DXF...";
			this.emfToDxfMenuItem.Click += new System.EventHandler (this.btnConvertToDXF);
			this.makeDxfMenuItem.Index = 3;
			this.makeDxfMenuItem.Text = "&Make DXF dirctly...";
			this.makeDxfMenuItem.Click += new System.EventHandler (this.MakeDXFDirectly);
			this.demoEmfMenuItem.Index = 4;
			this.demoEmfMenuItem.Text = "&Create demo Emf...";
			this.demoEmfMenuItem.Click += new System.EventHandler (this.MakeDemoEmf);
			this.separatorMenuItem.Index = 5;
			this.separatorMenuItem.Text = "-";
			this.exitMenuItem.Index = 6;
			this.exitMenuItem.Text = "&Exit";
			this.exitMenuItem.Click += new System.EventHandler (this.Exit_click);
			this.aboutMenuItem.Index = 1;
			this.aboutMenuItem.MenuItems.AddRange (new System.Windows.Forms.MenuItem [] {
																				  this.aboutExporterMenuItem});
			this.aboutMenuItem.Text = "&About";
			this.aboutExporterMenuItem.Index = 0;
			this.aboutExporterMenuItem.Text = "&About DXF Exporter...";
			this.aboutExporterMenuItem.Click += new System.EventHandler (this.About_click);
			this.emfOpenDialog.DefaultExt = "*.emf";
			this.emfOpenDialog.Filter = "File Emf|*.emf";
			this.demo1Button.Location = new System.Drawing.Point (8, 247);
			this.demo1Button.Name = "button1";
			this.demo1Button.Size = new System.Drawing.Size (184, 23);
			this.demo1Button.TabIndex = 8;
			this.demo1Button.Text = "Create demo1 EMF(GraphicsPath)";
			this.demo1Button.Click += new System.EventHandler (this.button1_Click);
			this.demo2Button.Location = new System.Drawing.Point (8, 276);
			this.demo2Button.Name = "button2";
			this.demo2Button.Size = new System.Drawing.Size (184, 23);
			this.demo2Button.TabIndex = 9;
			this.demo2Button.Text = "Create demo2 EMF(GraphicsPath)";
			this.demo2Button.Click += new System.EventHandler (this.button2_Click);
			this.dimensionDemoButton.Location = new System.Drawing.Point (8, 334);
			this.dimensionDemoButton.Name = "button3";
			this.dimensionDemoButton.Size = new System.Drawing.Size (184, 23);
			this.dimensionDemoButton.TabIndex = 10;
			this.dimensionDemoButton.Text = "Create dimension demo ";
			this.dimensionDemoButton.Click += new System.EventHandler (this.button3_Click);
			this.Demo3DButton.Location = new System.Drawing.Point (8, 305);
			this.Demo3DButton.Name = "button4";
			this.Demo3DButton.Size = new System.Drawing.Size (184, 23);
			this.Demo3DButton.TabIndex = 17;
			this.Demo3DButton.Text = "Create 3D demo";
			this.Demo3DButton.Click += new System.EventHandler (this.button4_Click);
			this.drawingPictureBox.Location = new System.Drawing.Point (208, 8);
			this.drawingPictureBox.Name = "pbDrawing";
			this.drawingPictureBox.Size = new System.Drawing.Size (336, 320);
			this.drawingPictureBox.TabIndex = 18;
			this.drawingPictureBox.TabStop = false;
			this.unitSizeLabel.AutoSize = true;
			this.unitSizeLabel.Location = new System.Drawing.Point (5, 212);
			this.unitSizeLabel.Name = "label1";
			this.unitSizeLabel.Size = new System.Drawing.Size (46, 13);
			this.unitSizeLabel.TabIndex = 19;
			this.unitSizeLabel.Text = "UnitSize";
			this.unitSizeTextBox.Location = new System.Drawing.Point (57, 209);
			this.unitSizeTextBox.Name = "tbUnitSize";
			this.unitSizeTextBox.Size = new System.Drawing.Size (66, 20);
			this.unitSizeTextBox.TabIndex = 20;
			this.unitSizeTextBox.Text = "1";
			this.unitSizeTextBox.TextChanged += new System.EventHandler (this.tbUnitSize_TextChanged);
			this.AutoScaleBaseSize = new System.Drawing.Size (5, 13);
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size (552, 415);
			this.Controls.AddRange (new System.Windows.Forms.Control [] {
																		   this.unitSizeTextBox,
																		   this.unitSizeLabel,
																		   this.drawingPictureBox,
																		   this.Demo3DButton,
																		   this.dimensionDemoButton,
																		   this.demo2Button,
																		   this.demo1Button,
																		   this.autoCADVersionCheckBox,
																		   this.demoDxfButton,
																		   this.formToDxfButton,
																		   this.emfToDxfButton,
																		   this.formToEmfButton,
																		   this.demoEmfButton});
			this.Menu = this.mainMenu;
			this.Name = "DemoForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "DXF Export C# Demo";
			this.Load += new System.EventHandler (this.DemoForm_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler (this.DemoForm_Paint);
			this.Shown += new System.EventHandler (this.DemoForm_Shown);
			((System.ComponentModel.ISupportInitialize)(this.drawingPictureBox)).EndInit ();
			this.ResumeLayout (false);
			this.PerformLayout ();
			
		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// STAThread is needed because Windows Forms and its common file dialogs run on a
			// single-threaded apartment. Application.Run returns once this main form is closed.
			Application.Run(new DemoForm());
		}
        /// <summary>
        /// Reads the unit size from the text box. A parsed number is returned as is. A format or
        /// overflow error shows a message, resets the box to "1" and returns 1. A null or blank
        /// string resets the box to "1" and returns 1.
        /// </summary>
        private float ParseUnitSize(string s)
        {
            // The initial 0 is never returned: every path below ends in an explicit return.
            float x = 0;
            if (s != null && s.Trim() != String.Empty)
            {
                try
                {
                    x = (float)Convert.ToDouble(s);
                    return x;
                }
                catch (FormatException ex)
                {
                    // The exception text is the message body and the long sentence is the caption.
                    // With only an OK button the box returns OK, so this branch resets the box and
                    // returns 1.
                    if (MessageBox.Show(ex.Message, "Error in format of unit size. Then would used default value 1.0", MessageBoxButtons.OK) == DialogResult.OK)
                    {
                        unitSizeTextBox.Text = "1";
                        x = 1;
                        return x;
                    }
                }
                catch (OverflowException ex)
                {
                    if (MessageBox.Show(ex.Message, "The value of the unit size is very large. Then would used default value 1.0", MessageBoxButtons.OK) == DialogResult.OK)
                    {
                        unitSizeTextBox.Text = "1";
                        x = 1;
                        return x;
                    }
                }
            }
            // Reached for null or blank input. Writing "1" raises TextChanged, and
            // tbUnitSize_TextChanged leaves the text as it is because it contains no '-'.
            unitSizeTextBox.Text = "1";
            return 1;
        }
        /// <summary>
        /// Saves the recording drawn in DemoForm_Paint to the chosen file, using the same call as
        /// btnFormToEmf.
        /// </summary>
        void MakeDemoEmf(object sender, EventArgs e)
        {
            if (emfSaveDialog.ShowDialog() != DialogResult.OK)
                return;
            if (emfSaveDialog.FileName == "")
                return;
            MetaExporter.SaveFromStream(emfSaveDialog.FileName);

        }
		void btnFormToEmf(object sender, EventArgs e)
		{
		    // Nothing can be saved before the form's first paint has created and filled the
		    // recording.
		    if(MetaExporter == null) return;
            if (emfSaveDialog.ShowDialog() != DialogResult.OK)
                return;
            if (emfSaveDialog.FileName == "")
                return;

            MetaExporter.SaveFromStream(emfSaveDialog.FileName);
        }
        void btnConvertToDXF(object sender, EventArgs e)	
        {
            if (emfOpenDialog.ShowDialog() != DialogResult.OK)
                return;

            if (emfOpenDialog.FileName == "") return;
            // The text is trimmed before parsing, and parsing only happens after a file is picked,
            // so any unit-size error message appears after the open dialog. String.Empty goes in
            // as the second argument.
            MetaExporter.ConvertToDXF(emfOpenDialog.FileName, String.Empty, ParseUnitSize(unitSizeTextBox.Text.Trim()));
        }
        void DemoForm_Paint(object sender, PaintEventArgs e)
        {
            // The null check means this block runs only on the first paint. Later repaints skip
            // it, so the picture is recorded exactly once.
            if (MetaExporter == null)
            {
                MetaExporter = new MetaForm();
                // Drawing finishes, including the Graphics disposal at the end of DrawPicture,
                // before the recording is attached to the picture box.
                DrawPicture();


                MetaExporter.AddDrawMetaFormToOnPaint(drawingPictureBox);
            }
        }
	void btnFormToDXF(object sender, EventArgs e)	
        {
	       if(MetaExporter == null) return;

             if (dxfSaveDialog.ShowDialog() != DialogResult.OK)
                return;
             if (dxfSaveDialog.FileName =="")
                return;
             
             // The one-argument overload writes the form's recording to the chosen DXF file and
             // takes no unit size, unlike btnConvertToDXF.
             MetaExporter.ConvertToDXF(dxfSaveDialog.FileName);
           
	}
        /// <summary>
        /// Draws in GDI+ coordinates, where Y grows downward. It is called only from
        /// DemoForm_Paint, right after a new MetaForm is created.
        /// </summary>
        private void DrawPicture()
        {
            // HighQuality turns on antialiasing for every shape drawn after it.
            MetaExporter.Graphics.SmoothingMode = SmoothingMode.HighQuality;

            // The x and y arguments give the top-left corner of the text layout, so the title at y
            // 30 sits below the red string at y 10.
            MetaExporter.Graphics.DrawString("DXFExport C# Demo", new Font("Times new Roman", 25, FontStyle.Underline), Brushes.Green, 200, 30);
            MetaExporter.Graphics.DrawString("This is ASCII string", new Font("Times new Roman", 15), Brushes.Red, 210, 10);

            MetaExporter.Graphics.DrawRectangle(new Pen(Color.Red, 1), 200, 70, 50, 50);
            MetaExporter.Graphics.FillRectangle(Brushes.Yellow, 220, 75, 25, 25);
            MetaExporter.Graphics.DrawLine(new Pen(Color.Blue, 1), 180, 90, 260, 90);

            // Color.Empty has alpha 0, so only the green diagonal lines are painted and the gaps
            // between them stay unpainted.
            Brush b = new HatchBrush(HatchStyle.ForwardDiagonal, Color.Green, Color.Empty);

            MetaExporter.Graphics.FillRectangle(b, 270, 70, 60, 60);

            b = new HatchBrush(HatchStyle.ForwardDiagonal, Color.Green, Color.Empty);

            // The fill is drawn before the outline so the black edge stays on top of the hatch.
            MetaExporter.Graphics.FillEllipse(b, 350, 75, 40, 25);
            MetaExporter.Graphics.DrawEllipse(Pens.Black, 350, 75, 40, 25);

            MetaExporter.Graphics.DrawEllipse(Pens.Black, 350, 75, 40, 25);
            MetaExporter.Graphics.FillEllipse(Brushes.White, 400, 75, 25, 40);
            MetaExporter.Graphics.DrawEllipse(Pens.Black, 400, 75, 25, 40);

            // This pen is reused. Changing DashStyle to Dash further down affects only the
            // rectangle drawn after the change, not the dash-dot ellipse already drawn.
            Pen p = new Pen(Brushes.Blue, 1);
            p.DashStyle = DashStyle.DashDot;
            MetaExporter.Graphics.DrawEllipse(p, 435, 75, 25, 50);


            b = new HatchBrush(HatchStyle.DiagonalCross, Color.Red, Color.Empty);
            MetaExporter.Graphics.FillRectangle(b, 200, 150, 50, 25);
            p.DashStyle = DashStyle.Dash;
            MetaExporter.Graphics.DrawRectangle(p, 200, 150, 50, 25);

            MetaExporter.Graphics.FillEllipse(Brushes.Yellow, 260, 150, 30, 30);
            MetaExporter.Graphics.DrawEllipse(new Pen(Color.Red, 1), 260, 150, 30, 30);

            // Angles are in degrees measured clockwise from the x axis: the arc starts at 30 and
            // sweeps 120, ending at 150. The second arc uses the same angles in a 30×60 box, so it
            // follows an ellipse.
            MetaExporter.Graphics.DrawArc(new Pen(Color.Blue, 1), 300, 120, 60, 60, 30, 120);
            MetaExporter.Graphics.DrawArc(new Pen(Color.Blue, 1), 370, 120, 30, 60, 30, 120);

            MetaExporter.Graphics.DrawString("PolyLine", new Font("Times new Roman", 8), Brushes.Red, 210, 225);

            PointF p1 = new PointF(200, 250);
            PointF p2 = new PointF(210, 270);
            PointF p3 = new PointF(220, 250);
            PointF p4 = new PointF(230, 270);
            PointF p5 = new PointF(240, 250);
            PointF p6 = new PointF(250, 270);
            PointF p7 = new PointF(260, 250);

            PointF[] ptfPoints = { p1, p2, p3, p4, p5, p6, p7 };

            // Seven points make six joined segments that zigzag between y 250 and y 270.
            MetaExporter.Graphics.DrawLines(Pens.Red, ptfPoints);

            b = new HatchBrush(HatchStyle.DiagonalCross, Color.Maroon, Color.Empty);
            MetaExporter.Graphics.DrawString("PolyLine Hatch", new Font("Times new Roman", 8), Brushes.Red, 275, 215);
            // FillPolygon closes the shape itself, so the three points fill a triangle with no
            // explicit last edge.
            MetaExporter.Graphics.FillPolygon(b, new PointF[]{new Point(280,270),
														new Point(300,230),
														new Point(340,270)
													});
            // Thirteen points again give four cubic Bezier segments, and each segment's end point
            // is the next one's start.
            Point[] ptPoints =
			{
				new Point(400,230),
				new Point(420,250),
				new Point(440,270),
				new Point(400,300),
				new Point(360,290),
				new Point(410,270),
				new Point(375,225),
				new Point(350,240),
				new Point(325,255),
				new Point(435,255),
				new Point(460,240),
				new Point(500,280),
				new Point(450,250)
			};
            MetaExporter.Graphics.DrawString("PolyBezier", new Font("Times new Roman", 8), Brushes.Red, 380, 215);
            MetaExporter.Graphics.DrawBeziers(Pens.Blue, ptPoints);
            // Disposing the Graphics ends the drawing before DemoForm_Paint attaches the
            // recording.
            MetaExporter.Graphics.Dispose();

        }


		/// <summary>
		/// Registers line types, defines blocks "1" to "4", then adds entities and inserts of those
		/// blocks. Blocks are defined before any Insert names them, and one DXFData is reused
		/// throughout, cleared between entities.
		/// </summary>
		void MakeDXFDirectly(object sender, EventArgs e)
		{

            if (dxfSaveDialog.ShowDialog() != DialogResult.OK)
                return;
            if (dxfSaveDialog.FileName == "")
                return;

			DXFExport export = new DXFExport();
			DXFData data = new DXFData();

            // In each pattern a positive length is drawn and a negative one is a gap, so "_DASH"
            // draws 5 units and skips 2. These names are referred to later through data.text.
            export.AddLType("_SOLID", new float[] { 5, 0 });
            export.AddLType("_DASH", new float[] { 5, -2 });
            export.AddLType("_DOT", new float[] { 2, -2 });
            export.AddLType("_DASHDOT", new float[] { 5, -2 , 2, -2});
            export.AddLType("_DASHDOTDOT", new float[] { 5, -2 , 2, -2, 2,-2});

            //// Add block frame definition
            export.BeginBlock("1");
            // The corners (0,-3) and (10,0) make a 10 × 3 frame, with its top edge on the block's
            // origin line.
            data.point.X = 0;
            data.point.Y = -3;
            data.point1.X = 10;
            data.point1.Y = 0;
            export.AddRectangle(data);
 
            // Clear keeps the rectangle's corners from carrying over into the text entity.
            data.Clear();
            data.height = 1;
            data.text = "Block";
            data.point.X = 1;
            data.point.Y = -2;
            export.AddText(data);
            export.EndBlock();

            export.BeginBlock("2");

            data.Clear();
            data.color = 44;
            data.point.X = 0;
            data.point.Y = 0;
            // A circle of radius 40 centred on the block origin.
            data.radius = 40;
 
            export.AddCircle(data);
 
            export.EndBlock();

            export.BeginBlock("3");
 

            data.Clear();
            // ColorToDXF turns a System.Drawing color into the value the exporter expects in
            // data.color.
            data.color = DXFExport.ColorToDXF(System.Drawing.Color.Red);
            // For this hatch, count is 1 and matches the single inner list of boundary points. For
            // the Bezier and polyline below, count instead equals the number of vertices.
            data.count = 1;
            data.points = new System.Collections.ArrayList();
            data.points.Add(new System.Collections.ArrayList());
            DXFPoint p = new DXFPoint();
            p.X = 300;
            p.Y = -100;
            p.Z = 0;
            ((System.Collections.ArrayList)data.points[0]).Add(p);
            p = new DXFPoint();
            p.X = 0;
            p.Y = -100;
            p.Z = 0;
            ((System.Collections.ArrayList)data.points[0]).Add(p);
            p = new DXFPoint();
            p.X = 100;
            p.Y = 0;
            p.Z = 0;
            ((System.Collections.ArrayList)data.points[0]).Add(p);
            data.style = 4;
            // fOffset belongs to the exporter, not to data, so data.Clear does not reset it. It
            // stays 50 for the rest of this method.
            export.fOffset = 50;
            export.AddHatch(data);
 
 
            export.EndBlock();

            export.BeginBlock("4");
 
    
            data.Clear();
            data.color = 224;
            // Here count is 13, one for each vertex copied from bezierPoints.
            data.count = bezierPoints.Length;
            data.points = new System.Collections.ArrayList();
            data.points.Add(new System.Collections.ArrayList());
 
            for (int i = 0; i < data.count; i++) 
            {
                p = new DXFPoint();
                p.X = bezierPoints[i].X;
                // Negating Y flips the screen-style points vertically: (200,230) becomes
                // (200,-230).
                p.Y = -bezierPoints[i].Y;
                p.Z = 0;
                ((System.Collections.ArrayList)data.points[0]).Add(p);
            }
            export.AddPolyBezier(data, 0);
            
            export.EndBlock();

			// The block definitions are closed, and the entities that follow are added on layer
			// "0".
			export.SetLayerByString("0");

            data.Clear();
            data.color = 135;
            data.thickness = 10;
            data.point.X = 10;
            data.point.Y = 10;
            data.point1.X = 20;
            data.point1.Y = 20;
            // A line from (10,10) to (20,20) with thickness 10.
            export.AddLine(data);


            data.points.Add(new System.Collections.ArrayList());
            // Seven matches the seven vertices added below, whose Y alternates between 149 and 129
            // to form a zigzag.
            data.count = 7;
            ((System.Collections.ArrayList)data.points[0]).Add(new DXFPoint(200,149,0));
            ((System.Collections.ArrayList)data.points[0]).Add(new DXFPoint(210,129,0));
            ((System.Collections.ArrayList)data.points[0]).Add(new DXFPoint(220,149,0));
            ((System.Collections.ArrayList)data.points[0]).Add(new DXFPoint(230,129,0));
            ((System.Collections.ArrayList)data.points[0]).Add(new DXFPoint(240,149,0));
            ((System.Collections.ArrayList)data.points[0]).Add(new DXFPoint(250,129,0));
            ((System.Collections.ArrayList)data.points[0]).Add(new DXFPoint(260,149,0));
            export.AddPolyLine(data, 0);

            data.Clear();
            data.color = 44;
            // text names "_DASHDOT", one of the line types registered at the top, and the circle
            // is centred at (12,12) with radius 45.
            data.text = "_DASHDOT";
            
            data.thickness = 1;
        
            data.point.X = 12;
            data.point.Y = 12;
            data.radius = 45;

            export.AddCircle(data);
       

            //====Add text to DXF file
            data.Clear();
            // Text 50 units high placed at (57,76) with no rotation.
            data.height = 50;
            data.rotation = 0;
            data.text = "DXF Exporter";
            data.point.X = 57;
            data.point.Y = 76;
            export.AddText(data);
            
            

            //draw rectangle
            data.Clear();
            data.color = DXFExport.ColorToDXF(Color.Yellow);
            data.point.X = 80;
            data.point.Y = 10;

            data.point1.X = 120;
            data.point1.Y = 30;

            // The corners (80,10) and (120,30) give a 40 × 20 rectangle.
            export.AddRectangle(data);
    

            //Draw arc
            data.Clear();
            data.color = DXFExport.ColorToDXF(Color.Green);
            // text names the "_DASH" line type. The angles from -90 to 90 make the arc span 180
            // degrees around (100,20) with radius 30.
            data.text = "_DASH";

            data.thickness = 3;
            data.point.X = 100;
            data.point.Y = 20;

            data.radius = 30;
            data.startAngle = -90;
            data.endAngle = 90;

            export.AddArc(data);


            //==== Insert blocks
            data.Clear();
            // The layer is switched before each group of inserts: "Blocks" here, then "Hatch" and
            // "Bezier".
            DXFLayer layer = new DXFLayer("Blocks");
            export.CurrentLayer = layer;

            data.thickness = 0;
            // text holds the block name given to BeginBlock, so "1" inserts the 10 × 3 frame
            // defined at the start.
            data.text = "1";
            data.point.X = 70;
            data.point.Y = -30;
            data.scale.X = 3;
            data.scale.Y = 3;
            export.Insert(data);

            // There is no Clear here, so X stays 70 and only Y and the scale change. Block "1" is
            // placed three times, at y -30, -40 and -60 with scales 3, 5 and 10, which gives
            // frames of 30 × 9, 50 × 15 and 100 × 30.
            data.text = "1";
            data.point.Y = -40;
            data.scale.X = 5;
            data.scale.Y = 5;
            export.Insert(data);

            // text is still "1" and X is still 70 from the previous insert.
            data.point.Y = -60;
            data.scale.X = 10;
            data.scale.Y = 10;
            export.Insert(data);

            data.Clear();
            data.text = "2";
            data.point.X = 12;
            data.point.Y = 80;
            data.scale.X = 1;
            data.scale.Y = 1;
            export.Insert(data);

            data.Clear();
            layer = new DXFLayer("Hatch");
            export.CurrentLayer = layer;
            data.text = "3";
            data.point.X = 120;
            data.point.Y = 80;
            data.scale.X = 1;
            data.scale.Y = 1;
            export.Insert(data);

            data.Clear();
            // bezierPoints have Y from 200 to 330, stored as -200 to -330. Inserting at y 200
            // moves them to between 0 and -130.
            layer = new DXFLayer("Bezier");
            export.CurrentLayer = layer;
            data.text = "4";
            data.point.X = 0;
            data.point.Y = 200;
            data.scale.X = 1;
            data.scale.Y = 1;
            export.Insert(data);
    
            // Everything added since the exporter was created is written to the chosen file.
            export.SaveToFile(dxfSaveDialog.FileName);
		}

        /// <summary>
        /// autoCADVer is a static field, so the choice applies to every DXFExport used afterwards
        /// in any handler: R14 when checked, R2000 when unchecked.
        /// </summary>
        private void cbAutoCADVer_CheckedChanged(object sender, EventArgs e)
        {
                CheckBox cb  = sender as CheckBox;
                if (cb.Checked)
                    DXFExport.autoCADVer = CADImport.Export.SimpleCADtoDXF.AutoCADVersion.R14;
                else
                    DXFExport.autoCADVer = CADImport.Export.SimpleCADtoDXF.AutoCADVersion.R2000;
        }

        private void About_click(object sender, System.EventArgs e)
        {
            MessageBox.Show("DXF Export .NET " + '\r' + "www.exportdemo.example");
        }

        private void Exit_click(object sender, System.EventArgs e)
        {

            // Closing the main form ends Application.Run and with it the program.
            Close();
        }
        /// <summary>
        /// Builds a fresh MetaForm on each click, drawing every shape as its own GraphicsPath. It
        /// then disposes the Graphics, saves, and calls Free on the MetaForm.
        /// </summary>
        private void button1_Click(object sender, System.EventArgs e)
        {
            if (emfSaveDialog.ShowDialog() != DialogResult.OK)
                return;
            if (emfSaveDialog.FileName == "")
                return;

           

            MetaForm emfTo = new MetaForm();
             
           

            // A new path for each shape keeps the figures from being joined into one outline.
            GraphicsPath gp = new GraphicsPath();
            
            gp.AddLine(10, 20, 40, 20);
            emfTo.Graphics.DrawPath(new Pen(Color.Blue, 1), gp);

            gp = new GraphicsPath();
            gp.AddRectangle(new Rectangle(50, 20, 20, 20));
            emfTo.Graphics.DrawPath(new Pen(Color.Red, 1), gp);

            gp = new GraphicsPath();
            // A quarter arc from 0 to 90 degrees inside a 20 × 20 box.
            gp.AddArc(95, 20, 20, 20, 0, 90);
            emfTo.Graphics.DrawPath(new Pen(Color.Green, 1), gp);

            gp = new GraphicsPath();
            gp.AddEllipse(135, 20, 20, 30);
            emfTo.Graphics.DrawPath(new Pen(Color.Maroon, 1), gp);

            gp = new GraphicsPath();
            PointF p1 = new PointF(200, 30);
            PointF p2 = new PointF(210, 50);
            PointF p3 = new PointF(220, 30);
            PointF p4 = new PointF(230, 50);
            PointF p5 = new PointF(240, 30);
            PointF p6 = new PointF(250, 50);
            PointF p7 = new PointF(260, 30);

            PointF[] pArr = { p1, p2, p3, p4, p5, p6, p7 };

            gp.AddLines(pArr);
            emfTo.Graphics.DrawPath(new Pen(Color.Magenta, 1), gp);

            gp = new GraphicsPath();
            // Four coordinate pairs form one cubic segment: start (10,90), control points (15,90)
            // and (10,110), end (30,90).
            gp.AddBezier(10, 90, 15, 90, 10, 110, 30, 90);
            emfTo.Graphics.DrawPath(new Pen(Color.Blue, 1), gp);

            gp = new GraphicsPath();
            Point[] pt1 = new Point[]
												{
													new Point(60,90),
						new Point(65,110),
						new Point(75,120),
						new Point(60,140),
						new Point(50,130),
						new Point(68,120),
						new Point(70,95),
						new Point(80,115),
						new Point(75,125),
						new Point(80,120),
						new Point(85,110),
						new Point(90,140),
						new Point(75,95)
                                                    };
            // Thirteen points make four joined cubic segments.
            gp.AddBeziers(pt1);
            emfTo.Graphics.DrawPath(new Pen(Color.Red, 1), gp);

            gp = new GraphicsPath();
            PointF[] pf1 = new PointF[]
			{
														 new Point(95,90),new Point(110,100),   
						new Point(98,110), new Point(130,130)
			};

            // AddCurve draws a cardinal spline that passes through all four points. AddClosedCurve
            // below also joins the last point back to the first.
            gp.AddCurve(pf1);
            emfTo.Graphics.DrawPath(new Pen(Color.Green, 1), gp);

            gp = new GraphicsPath();
            PointF[] pf2 = new PointF[]
			{
															new Point(145,90),new Point(160,100),   
															  new Point(148,110), new Point(180,130)
			};

            gp.AddClosedCurve(pf2);
            emfTo.Graphics.DrawPath(new Pen(Color.Maroon, 1), gp);

            gp = new GraphicsPath();
            // A pie starting at 40 degrees and sweeping 240, closed by two radii back to the
            // centre of the 20 × 30 box.
            gp.AddPie(220, 90, 20, 30, 40, 240);
            emfTo.Graphics.DrawPath(new Pen(Color.Magenta, 1), gp);

            gp = new GraphicsPath();

            gp.AddEllipse(10, 180, 30, 20);
            emfTo.Graphics.DrawPath(new Pen(Color.Blue, 1), gp);

            // Translate(50, 0) moves the ellipse from x 10–40 to x 60–90. Transform changes the
            // path in place, so the second DrawPath shows the shifted copy with a 2-pixel red pen.
            Matrix m = new Matrix();
            m.Translate(50, 0);
            gp.Transform(m);
            emfTo.Graphics.DrawPath(new Pen(Color.Red, 2), gp);



            // The Graphics is disposed before SaveFromStream, the same order button2_Click uses.
            emfTo.Graphics.Dispose();
            emfTo.SaveFromStream(emfSaveDialog.FileName);
            emfTo.Free();

        }

		/// <summary>
		/// Builds many figures into a single path and draws them all with one DrawPath call in a
		/// red 2-pixel pen, so the figure boundaries are set only by StartFigure, CloseFigure and
		/// the shape methods.
		/// </summary>
		private void button2_Click(object sender, System.EventArgs e)
		{
			if(emfSaveDialog.ShowDialog() != DialogResult.OK) 
				return;
			if (emfSaveDialog.FileName == "")
				return;

			MetaForm emfTo = new MetaForm();
			 
           

			GraphicsPath gp = new GraphicsPath();
			gp.AddRectangle(new Rectangle(200,70,50,50) );
			emfTo.Graphics.DrawPath(new Pen(Color.Green, 1), gp);

			gp = new GraphicsPath();
			gp.AddRectangle(new Rectangle(220,75,25,25));	
			gp.AddLine(180, 90, 260, 90);
			gp.AddLine(180, 90, 260, 90);
			emfTo.Graphics.DrawPath(new Pen(Color.Yellow, 1), gp);

			gp = new GraphicsPath();
			gp.AddRectangle(new Rectangle(270,70,60,60));
			gp.AddEllipse(350,75,40,25);
			gp.AddEllipse(400,75,25,40);
			gp.AddEllipse(435,75,25,50);
			// CloseFigure after the first arc adds a chord from the arc's end back to its start.
			// StartFigure before the zigzag keeps it from being joined to the end of the second
			// arc.
			gp.StartFigure();
			gp.AddArc(300, 120, 60, 60, 30f, 120);
			gp.CloseFigure();
			gp.AddArc(370, 120, 30, 60, 30f, 120);
			gp.StartFigure();
			
			PointF p1 = new PointF(200, 250);
			PointF p2 = new PointF(210, 270);
			PointF p3 = new PointF(220, 250);
			PointF p4 = new PointF(230, 270);
			PointF p5 = new PointF(240, 250);
			PointF p6 = new PointF(250, 270);
			PointF p7 = new PointF(260, 250);

			PointF[] pArr = {p1, p2, p3, p4, p5, p6, p7};

			gp.AddLines(pArr); 


			// Closing the zigzag adds a segment from (260,250) back to (200,250). The Beziers that
			// follow then start a new figure.
			gp.CloseFigure();	 
			Point[] pt1 =	{   
								new Point(400,230),
								new Point(420,250),
								new Point(440,270),
								new Point(400,300),
								new Point(360,290),
								new Point(410,270),
								new Point(375,225),
								new Point(350,240),
								new Point(325,255),
								new Point(435,255),
								new Point(460,240),
								new Point(500,280),
								new Point(450,250)
							};
			gp.AddBeziers(pt1);
			emfTo.Graphics.DrawPath(new Pen(Color.Red, 2), gp);

            
			emfTo.Graphics.Dispose();
			emfTo.SaveFromStream(emfSaveDialog.FileName);



		}

        /// <summary>
        /// Exports one rectangle and four dimensions, each measuring one side of it with its own
        /// arrows, sizes and colour.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            if (dxfSaveDialog.ShowDialog() != DialogResult.OK)
                return;
            if (dxfSaveDialog.FileName == "")
                return;

            // The same style value is reused, and every field is set again before each
            // AddDimension call.
            DimensionStyle ds = default(DimensionStyle);


            DXFExport export = new DXFExport();
            DXFData data = new DXFData();

            DXFLayer layer = new DXFLayer("Dimensions");
            export.CurrentLayer = layer;

            data.color = 255;
            data.point = new DXFPoint(400, 10, 0);
            data.point1 = new DXFPoint(430, 30, 0);
            // The rectangle spans (400,10) to (430,30). point1 and point2 of each dimension below
            // are two of its corners.
            export.AddRectangle(data);

            data.Clear();
            ds.arrow1 = DimensionArrowType.Open;
            ds.arrow2 = DimensionArrowType.None;
            ds.arrowSize = 3f;
            ds.extLineExt = 0.5f;
            ds.extLineOffset = 0.1f;
            ds.textOffset = 0.1f;
            ds.textHeight = 1f;
            data.styleObject = ds;
            data.color = 74;
            data.text = "Text override";
            // Measures the right side from (430,10) to (430,30), with point placed 10 units to its
            // right. The text is set only for this dimension and is cleared before the next.
            data.point = new DXFPoint(440, 20, 0);
            data.point1 = new DXFPoint(430, 10, 0);
            data.point2 = new DXFPoint(430, 30, 0);
            export.AddDimension(data);

            data.Clear();
            ds.arrow1 = DimensionArrowType.Closed;
            ds.arrow2 = DimensionArrowType.ClosedFilled;
            ds.arrowSize = 1f;
            ds.extLineExt = 0.1f;
            ds.extLineOffset = 0.1f;
            ds.textOffset = 0.1f;
            ds.textHeight = 0.5f;
            data.styleObject = ds;
            data.color = 74;
            // Measures the top side from x 400 to 430 at y 30, with point placed above it at y 35.
            data.point = new DXFPoint(410, 35, 0);
            data.point1 = new DXFPoint(400, 30, 0);
            data.point2 = new DXFPoint(430, 30, 0);
            export.AddDimension(data);

            data.Clear();
            ds.arrow1 = DimensionArrowType.ClosedFilled;
            ds.arrow2 = DimensionArrowType.ClosedBlank;
            ds.arrowSize = 5f;
            ds.extLineExt = 0.5f;
            ds.extLineOffset = 0.4f;
            ds.textOffset = 0.4f;
            ds.textHeight = 2f;
            data.styleObject = ds;
            data.color = 135;
            // Measures the left side at x 400, with point placed to its left at x 390.
            data.point = new DXFPoint(390, 20, 0);
            data.point1 = new DXFPoint(400, 10, 0);
            data.point2 = new DXFPoint(400, 30, 0);
            export.AddDimension(data);

            data.Clear();
            ds.arrow1 = DimensionArrowType.Origin;
            ds.arrow2 = DimensionArrowType.Origin2;

            ds.arrowSize = 2f;
            ds.extLineExt = 0.18f;
            ds.extLineOffset = 0.2f;
            ds.textOffset = 0.2f;
            ds.textHeight = 1.5f;
            data.styleObject = ds;
            data.color = 135;
            // Measures the bottom side at y 10, with point placed below it at y 5.
            data.point = new DXFPoint(410, 5, 0);
            data.point1 = new DXFPoint(400, 10, 0);
            data.point2 = new DXFPoint(430, 10, 0);
            export.AddDimension(data);

            export.SaveToFile(dxfSaveDialog.FileName);
       
        }

        /// <summary>
        /// Draws three 100-unit axis lines from the origin, then five hatches that share one
        /// triangle and differ in colour, style, fOffset, point2 and point3.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {

            if (dxfSaveDialog.ShowDialog() != DialogResult.OK)
                return;
            if (dxfSaveDialog.FileName == "")
                return;

            DXFExport export = new DXFExport();
            DXFData data = new DXFData();


            //draw a xyz coordinates
            data.Clear();
            // Colours 1, 3 and 5 are red, green and blue in the standard AutoCAD colour index.
            data.color = 1; // xAxis 
            data.thickness = 1;
            data.point.X = 0;
            data.point.Y = 0;
            data.point.Z = 0;

            data.point1.X = 100;
            data.point1.Y = 0;
            data.point1.Z = 0;
            export.AddLine(data);

            data.Clear();
            data.color = 3; // yAxis 
            data.thickness = 1;
            data.point.X = 0;
            data.point.Y = 0;
            data.point.Z = 0;

            data.point1.X = 0;
            data.point1.Y = 100;
            data.point1.Z = 0;
            export.AddLine(data);

            data.Clear();
            data.color = 5; // zAxis 
            data.thickness = 1;
            data.point.X = 0;
            data.point.Y = 0;
            data.point.Z = 0;

            data.point1.X = 0;
            data.point1.Y = 0;
            data.point1.Z = 100;
            export.AddLine(data);

            //xy plane
            data.Clear();
            // One boundary list holding the triangle (0,0,0), (100,0,0), (0,100,0), which every
            // hatch in this method repeats.
            data.count = 1;
            data.color = 5;
            data.points = new System.Collections.ArrayList();
            data.points.Add(new System.Collections.ArrayList());
            DXFPoint p = new DXFPoint();
            p.X = 0;
            p.Y = 0;
            p.Z = 0;
            ((System.Collections.ArrayList)data.points[0]).Add(p);
            p = new DXFPoint();
            p.X = 100;
            p.Y = 0;
            p.Z = 0;
            ((System.Collections.ArrayList)data.points[0]).Add(p);
            p = new DXFPoint();
            p.X = 0;
            p.Y = 100;
            p.Z = 0;
            ((System.Collections.ArrayList)data.points[0]).Add(p);
            data.style = 4;
            // fOffset is state on the exporter, not on data, so each hatch sets its own value: 10,
            // 10, 20, 30 and 40.
            export.fOffset = 10;
            export.AddHatch(data);


            //xz plane
            data.Clear();
            data.count = 1;
            data.color = 1;
            data.points = new System.Collections.ArrayList();
            data.points.Add(new System.Collections.ArrayList());
            p = new DXFPoint();
            p.X = 0;
            p.Y = 0;
            p.Z = 0;
            ((System.Collections.ArrayList)data.points[0]).Add(p);
            p = new DXFPoint();
            p.X = 100;
            p.Y = 0;
            p.Z = 0;
            ((System.Collections.ArrayList)data.points[0]).Add(p);
            p = new DXFPoint();
            p.X = 0;
            p.Y = 100;
            p.Z = 0;
            ((System.Collections.ArrayList)data.points[0]).Add(p);
            data.style = 4;

            p = new DXFPoint();
            p.X = 1;
            p.Y = 0;
            p.Z = 0;
            // point3 is set only on the xz, zx and zy hatches. The Clear before each of the others
            // removes it.
            data.point3 = p;// normal

            export.fOffset = 10;
            export.AddHatch(data);

            //yz plane
            data.Clear();
            data.count = 1;
            data.color = 74;
            data.points = new System.Collections.ArrayList();
            data.points.Add(new System.Collections.ArrayList());
            p = new DXFPoint();
            p.X = 0;
            p.Y = 0;
            p.Z = 0;
            ((System.Collections.ArrayList)data.points[0]).Add(p);
            p = new DXFPoint();
            p.X = 100;
            p.Y = 0;
            p.Z = 0;
            ((System.Collections.ArrayList)data.points[0]).Add(p);
            p = new DXFPoint();
            p.X = 0;
            p.Y = 100;
            p.Z = 0;
            ((System.Collections.ArrayList)data.points[0]).Add(p);
            data.style = 2;

            p = new DXFPoint();
            p.X = 0;
            p.Y = 0;
            p.Z = 100;

            // point2 is set to (0,0,100) on the yz, zx and zy hatches only.
            data.point2 = p;

            export.fOffset = 20;
            export.AddHatch(data);


            //zx plane
            data.Clear();
            data.count = 1;
            data.color = 2;
            data.points = new System.Collections.ArrayList();
            data.points.Add(new System.Collections.ArrayList());
            p = new DXFPoint();
            p.X = 0;
            p.Y = 0;
            p.Z = 0;
            ((System.Collections.ArrayList)data.points[0]).Add(p);
            p = new DXFPoint();
            p.X = 100;
            p.Y = 0;
            p.Z = 0;
            ((System.Collections.ArrayList)data.points[0]).Add(p);
            p = new DXFPoint();
            p.X = 0;
            p.Y = 100;
            p.Z = 0;
            ((System.Collections.ArrayList)data.points[0]).Add(p);
            data.style = 7;

            p = new DXFPoint();
            p.X = 0;
            p.Y = 0;
            p.Z = 100;

            data.point2 = p;

            p = new DXFPoint();
            p.X = 1;
            p.Y = 0;
            p.Z = 0;

            data.point3 = p;// normal
            export.fOffset = 30;
            export.AddHatch(data);


            //zy plane

            data.Clear();
            data.count = 1;
            data.color = 6;
            data.points = new System.Collections.ArrayList();
            data.points.Add(new System.Collections.ArrayList());
            p = new DXFPoint();
            p.X = 0;
            p.Y = 0;
            p.Z = 0;
            ((System.Collections.ArrayList)data.points[0]).Add(p);
            p = new DXFPoint();
            p.X = 100;
            p.Y = 0;
            p.Z = 0;
            ((System.Collections.ArrayList)data.points[0]).Add(p);
            p = new DXFPoint();
            p.X = 0;
            p.Y = 100;
            p.Z = 0;
            ((System.Collections.ArrayList)data.points[0]).Add(p);
            data.style = 6;

            p = new DXFPoint();
            p.X = 0;
            p.Y = 0;
            p.Z = 100;

            data.point2 = p;

            p = new DXFPoint();
            p.X = 0;
            p.Y = 1;
            p.Z = 0;

            data.point3 = p;// normal

            export.fOffset = 40;
            export.AddHatch(data);

           // All three axis lines and five hatches go into the one file chosen at the start.
           export.SaveToFile(dxfSaveDialog.FileName);
    
        }

        private void DemoForm_Load(object sender, EventArgs e)
        {
          // Passes this form to CADImport.Protection.Register on Load, which runs before Shown and
          // before the first paint.
          CADImport.Protection.Register(this);
        }

        /// <summary>
        /// Removes the first '-' it finds. Setting Text raises TextChanged again, so "--2" becomes
        /// "-2" and then "2", until no '-' is left.
        /// </summary>
        private void tbUnitSize_TextChanged(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb.Text.Contains("-"))
            {
                int i = tb.Text.IndexOf("-");
                if (i >= 0)
                {
                    tb.Text = tb.Text.Remove(i,1); 

                }


            }
        }

        private void DemoForm_Shown(object sender, EventArgs e)
        {
            // Shown fires once, on first display. ShowDialog blocks until the dialog closes, and
            // using then disposes it.
            using (CADImport.CADImportForms.DemoForm frm = new CADImport.CADImportForms.DemoForm())
            {
                frm.ShowDialog();
            }
        }
    }
}
