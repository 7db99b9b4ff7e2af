namespace CADImport.Printing
{
    using System;
    using System.Drawing;
    using System.Drawing.Printing;
    using System.Windows.Forms;
    using CADImport.CADImportForms;

    /// <summary>
    /// Print dialog of the viewer: how the drawing is laid on paper (TypePage with its scale or
    /// page grid), the page and printer settings, the layers (through LayerForm) and a preview.
    /// Print(printing) makes a document of the current Image with these settings and, when asked,
    /// sends it to the printer. CreateNewPages recounts the pages after the image or its layers
    /// changed.
    /// </summary>
    public class PrintingForm : System.Windows.Forms.Form
    {
        private CADImage image;
        private LayerForm layerForm;
        private PageSettings pageSettings;
        /// <summary>
        /// Used only to count pages for the label and PageCount. Documents made by Print are
        /// separate, so disposing them leaves the count intact.
        /// </summary>
        private readonly CADImportDocument pageCounter = new CADImportDocument();

        private GroupBox grType;
        private RadioButton rbFit;
        private RadioButton rbReal;
        private RadioButton rbFormat;
        private Label lbScale;
        private NumericUpDown nudScale;
        private Label lbAcross;
        private NumericUpDown nudAcross;
        private Label lbDown;
        private NumericUpDown nudDown;
        private Label lbPages;
        private Button btPageSetup;
        private Button btLayers;
        private Button btPreview;
        private Button btPrint;
        private Button btClose;

        public PrintingForm()
        {
            InitializeComponent();
            // Image is still null here, so Preview and Print start disabled.
            UpdateControls();
        }

        /// <summary>
        /// The drawing to print.
        /// </summary>
        public CADImage Image
        {
            get { return image; }
            set
            {
                image = value;
                // Only the count is refreshed; the button states follow on the next
                // UpdateControls.
                CreateNewPages();
            }
        }

        /// <summary>
        /// The layers dialog shown by the Layers button; none when null.
        /// </summary>
        public LayerForm LayerForm
        {
            get { return layerForm; }
            set
            {
                layerForm = value;
                btLayers.Enabled = value != null;
            }
        }

        public DrawingSize TypePage
        {
            get
            {
                // Real wins over Format, and Fit is the answer when neither is checked.
                if (rbReal.Checked)
                    return DrawingSize.Real;
                if (rbFormat.Checked)
                    return DrawingSize.Format;
                return DrawingSize.Fit;
            }
            set
            {
                // Each Checked change can raise Settings_Changed, so pages may be recounted
                // several times before the final call.
                rbReal.Checked = value == DrawingSize.Real;
                rbFormat.Checked = value == DrawingSize.Format;
                rbFit.Checked = value == DrawingSize.Fit;
                CreateNewPages();
            }
        }

        /// <summary>
        /// Millimetres printed for one drawing unit in Real mode.
        /// </summary>
        public double PrintScale
        {
            get { return (double)nudScale.Value; }
            // Clamped to the control's range of 0.001 to 100000, since NumericUpDown rejects
            // values outside it: 0 becomes 0.001.
            set { nudScale.Value = Math.Max(nudScale.Minimum, Math.Min(nudScale.Maximum, (decimal)value)); }
        }

        public int PagesAcross
        {
            get { return (int)nudAcross.Value; }
            // Clamped to 1 to 50: 80 becomes 50, 0 becomes 1.
            set { nudAcross.Value = Math.Max(nudAcross.Minimum, Math.Min(nudAcross.Maximum, value)); }
        }

        public int PagesDown
        {
            get { return (int)nudDown.Value; }
            set { nudDown.Value = Math.Max(nudDown.Minimum, Math.Min(nudDown.Maximum, value)); }
        }

        /// <summary>
        /// Pages the current settings give, as counted by the last CreateNewPages.
        /// </summary>
        public int PageCount
        {
            get { return pageCounter.PageCount; }
        }

        /// <summary>
        /// Recounts the pages of the current image and settings.
        /// </summary>
        public void CreateNewPages()
        {
            // Settings must be copied in before CreatePages, or the count reflects stale values.
            Configure(pageCounter);
            pageCounter.CreatePages();
            lbPages.Text = "Pages: " + pageCounter.PageCount;
        }

        /// <summary>
        /// Makes a document of the current image with the current settings and prints it when
        /// printing is true. The caller owns the document (a preview disposes it afterwards).
        /// Without an image nothing is made and null is returned.
        /// </summary>
        public PrintDocument Print(bool printing)
        {
            if (image == null)
            {
                return null;
            }
            // A new document on each call, so the caller may dispose it without touching
            // pageCounter.
            CADImportDocument document = new CADImportDocument();
            Configure(document);
            if (printing)
            {
                try
                {
                    // A printing error is shown, and the document is still returned.
                    document.Print();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            return document;
        }

        private void Configure(CADImportDocument document)
        {
            document.Image = image;
            document.TypePage = TypePage;
            document.Scale = PrintScale;
            document.PagesAcross = PagesAcross;
            document.PagesDown = PagesDown;
            if (pageSettings != null)
            {
                // Page settings are cloned so the document can change its copy, while the printer
                // settings object is shared with the stored page settings.
                document.DefaultPageSettings = (PageSettings)pageSettings.Clone();
                document.PrinterSettings = pageSettings.PrinterSettings;
            }
            else if (image != null && image.AbsWidth > image.AbsHeight)
            {
                // Wider-than-tall drawings print in landscape unless the page was set up.
                try
                {
                    document.DefaultPageSettings.Landscape = true;
                }
                catch (Exception)
                {
                    // No usable printer: the page keeps its default orientation.
                }
            }
        }

        private void UpdateControls()
        {
            nudScale.Enabled = rbReal.Checked;
            nudAcross.Enabled = rbFormat.Checked;
            nudDown.Enabled = rbFormat.Checked;
            btPreview.Enabled = image != null;
            btPrint.Enabled = image != null;
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            if (Visible)
            {
                // Recounted on each show, since the image or its layers may have changed while the
                // form was hidden.
                CreateNewPages();
                UpdateControls();
            }
            base.OnVisibleChanged(e);
        }

        private void Settings_Changed(object sender, EventArgs e)
        {
            UpdateControls();
            CreateNewPages();
        }

        private void btPageSetup_Click(object sender, EventArgs e)
        {
            using (PageSetupDialog dlg = new PageSetupDialog())
            {
                try
                {
                    // The first setup starts from what Configure picks, landscape for wide
                    // drawings. Afterwards pageSettings is set, and Configure no longer chooses
                    // the orientation.
                    if (pageSettings == null)
                    {
                        CADImportDocument document = new CADImportDocument();
                        Configure(document);
                        pageSettings = (PageSettings)document.DefaultPageSettings.Clone();
                    }
                    dlg.PageSettings = pageSettings;
                    dlg.PrinterSettings = pageSettings.PrinterSettings;
                    dlg.AllowPrinter = true;
                    dlg.ShowDialog(this);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            // Recounted whatever the dialog returned, and after an error too.
            CreateNewPages();
        }

        private void btLayers_Click(object sender, EventArgs e)
        {
            if (layerForm != null)
            {
                layerForm.ShowDialog(this);
                CreateNewPages();
            }
        }

        private void btPreview_Click(object sender, EventArgs e)
        {
            // Built without printing; the preview renders it on screen.
            PrintDocument document = Print(false);
            if (document == null)
            {
                return;
            }
            using (PrintPreviewDialog dlg = new PrintPreviewDialog())
            {
                try
                {
                    dlg.Document = document;
                    dlg.ShowDialog(this);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            // Disposed only after the preview has closed, since the dialog draws from it while
            // open.
            document.Dispose();
        }

        private void btPrint_Click(object sender, EventArgs e)
        {
            // Built without printing, so it is sent only once, after the print dialog is confirmed
            // with the printer chosen there.
            PrintDocument document = Print(false);
            if (document == null)
            {
                return;
            }
            using (PrintDialog dlg = new PrintDialog())
            {
                try
                {
                    dlg.Document = document;
                    dlg.UseEXDialog = true;
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        document.Print();
                        // When the form is shown modally, this closes it.
                        DialogResult = DialogResult.OK;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            document.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                pageCounter.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each value is set before its change handler is attached, so Settings_Changed never runs
        /// while the controls are half built. Fit starts checked.
        /// </summary>
        private void InitializeComponent()
        {
            this.grType = new GroupBox();
            this.rbFit = new RadioButton();
            this.rbReal = new RadioButton();
            this.rbFormat = new RadioButton();
            this.lbScale = new Label();
            this.nudScale = new NumericUpDown();
            this.lbAcross = new Label();
            this.nudAcross = new NumericUpDown();
            this.lbDown = new Label();
            this.nudDown = new NumericUpDown();
            this.lbPages = new Label();
            this.btPageSetup = new Button();
            this.btLayers = new Button();
            this.btPreview = new Button();
            this.btPrint = new Button();
            this.btClose = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.nudScale)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudAcross)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudDown)).BeginInit();
            this.grType.SuspendLayout();
            this.SuspendLayout();
            // 
            // rbFit
            // 
            this.rbFit.Checked = true;
            this.rbFit.Location = new Point(12, 20);
            this.rbFit.Size = new Size(200, 20);
            this.rbFit.Text = "Fit to page";
            this.rbFit.CheckedChanged += new System.EventHandler(this.Settings_Changed);
            // 
            // rbReal
            // 
            this.rbReal.Location = new Point(12, 46);
            this.rbReal.Size = new Size(100, 20);
            this.rbReal.Text = "Real size";
            this.rbReal.CheckedChanged += new System.EventHandler(this.Settings_Changed);
            // 
            // lbScale
            // 
            this.lbScale.Location = new Point(120, 48);
            this.lbScale.Size = new Size(90, 16);
            this.lbScale.Text = "mm per unit";
            // 
            // nudScale
            // 
            this.nudScale.DecimalPlaces = 3;
            this.nudScale.Increment = 0.1M;
            this.nudScale.Location = new Point(212, 45);
            this.nudScale.Maximum = 100000M;
            this.nudScale.Minimum = 0.001M;
            this.nudScale.Size = new Size(80, 20);
            this.nudScale.Value = 1M;
            this.nudScale.ValueChanged += new System.EventHandler(this.Settings_Changed);
            // 
            // rbFormat
            // 
            this.rbFormat.Location = new Point(12, 72);
            this.rbFormat.Size = new Size(100, 20);
            this.rbFormat.Text = "Pages";
            this.rbFormat.CheckedChanged += new System.EventHandler(this.Settings_Changed);
            // 
            // lbAcross
            // 
            this.lbAcross.Location = new Point(120, 74);
            this.lbAcross.Size = new Size(50, 16);
            this.lbAcross.Text = "across";
            // 
            // nudAcross
            // 
            this.nudAcross.Location = new Point(172, 71);
            this.nudAcross.Maximum = 50M;
            this.nudAcross.Minimum = 1M;
            this.nudAcross.Size = new Size(44, 20);
            this.nudAcross.Value = 1M;
            this.nudAcross.ValueChanged += new System.EventHandler(this.Settings_Changed);
            // 
            // lbDown
            // 
            this.lbDown.Location = new Point(222, 74);
            this.lbDown.Size = new Size(40, 16);
            this.lbDown.Text = "down";
            // 
            // nudDown
            // 
            this.nudDown.Location = new Point(262, 71);
            this.nudDown.Maximum = 50M;
            this.nudDown.Minimum = 1M;
            this.nudDown.Size = new Size(44, 20);
            this.nudDown.Value = 1M;
            this.nudDown.ValueChanged += new System.EventHandler(this.Settings_Changed);
            // 
            // grType
            // 
            this.grType.Controls.Add(this.rbFit);
            this.grType.Controls.Add(this.rbReal);
            this.grType.Controls.Add(this.lbScale);
            this.grType.Controls.Add(this.nudScale);
            this.grType.Controls.Add(this.rbFormat);
            this.grType.Controls.Add(this.lbAcross);
            this.grType.Controls.Add(this.nudAcross);
            this.grType.Controls.Add(this.lbDown);
            this.grType.Controls.Add(this.nudDown);
            this.grType.Location = new Point(8, 8);
            this.grType.Size = new Size(316, 102);
            this.grType.TabStop = false;
            this.grType.Text = "Drawing size";
            // 
            // lbPages
            // 
            this.lbPages.Location = new Point(12, 118);
            this.lbPages.Size = new Size(200, 16);
            // 
            // btPageSetup
            // 
            this.btPageSetup.Location = new Point(332, 12);
            this.btPageSetup.Size = new Size(90, 23);
            this.btPageSetup.Text = "Page setup...";
            this.btPageSetup.Click += new System.EventHandler(this.btPageSetup_Click);
            // 
            // btLayers
            // 
            this.btLayers.Enabled = false;
            this.btLayers.Location = new Point(332, 40);
            this.btLayers.Size = new Size(90, 23);
            this.btLayers.Text = "Layers...";
            this.btLayers.Click += new System.EventHandler(this.btLayers_Click);
            // 
            // btPreview
            // 
            this.btPreview.Location = new Point(332, 68);
            this.btPreview.Size = new Size(90, 23);
            this.btPreview.Text = "Preview...";
            this.btPreview.Click += new System.EventHandler(this.btPreview_Click);
            // 
            // btPrint
            // 
            this.btPrint.Location = new Point(332, 110);
            this.btPrint.Size = new Size(90, 23);
            this.btPrint.Text = "Print...";
            this.btPrint.Click += new System.EventHandler(this.btPrint_Click);
            // 
            // btClose
            // 
            this.btClose.DialogResult = DialogResult.Cancel;
            this.btClose.Location = new Point(332, 138);
            this.btClose.Size = new Size(90, 23);
            this.btClose.Text = "Close";
            // 
            // PrintingForm
            // 
            this.CancelButton = this.btClose;
            this.ClientSize = new Size(430, 170);
            this.Controls.Add(this.grType);
            this.Controls.Add(this.lbPages);
            this.Controls.Add(this.btPageSetup);
            this.Controls.Add(this.btLayers);
            this.Controls.Add(this.btPreview);
            this.Controls.Add(this.btPrint);
            this.Controls.Add(this.btClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PrintingForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Print";
            ((System.ComponentModel.ISupportInitialize)(this.nudScale)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudAcross)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudDown)).EndInit();
            this.grType.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
