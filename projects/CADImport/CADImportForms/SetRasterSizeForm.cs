/*
 * Dialog that picks the pixel size and colour depth of a raster export of a CADImage. The caller
 * sets Image, CurrentSize and SaveFileName before showing it. On Load the box maxima are chosen by
 * file extension, and the Max option is selected when the current size exceeds them. Each size
 * option writes its values into the two boxes, the boxes keep the drawing's width-to-height ratio
 * through Koef, and after OK the caller reads SizeImage and ImagePixelFormat.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace CADImport.CADImportForms
{
	public class SetRasterSizeForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.GroupBox grType;
		private System.Windows.Forms.NumericUpDown dupHeight;
		private System.Windows.Forms.Label lbHeight;
		private System.Windows.Forms.Label lbWidth;
		private System.Windows.Forms.NumericUpDown dupWidth;
		private System.Windows.Forms.RadioButton rbMax;
		private System.Windows.Forms.RadioButton rbCustom;
		private System.Windows.Forms.RadioButton rbCurrent;
		private System.Windows.Forms.RadioButton rbOne;
		private System.Windows.Forms.RadioButton rb24Bt;
		private System.Windows.Forms.RadioButton rb32Bt;
		private System.Windows.Forms.RadioButton rb8Bt;
		private System.Windows.Forms.RadioButton rb16Bt;
		private System.Windows.Forms.RadioButton rb4Bt;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton rb1Bt;
		private System.Windows.Forms.Button btok;
		private System.Windows.Forms.Button btcancel;

		private CADImage image = null;
		
		private DRect currentSize;
		
		private FaceModule.MultipleLanguage LngMod = null;
		/// <summary>
		/// Limits for .EMF targets; MaxSizeNoEMF holds those for any other or missing file name.
		/// </summary>
		private static readonly Size MaxSize300 = new Size(90000,60000);
		private static readonly Size MaxSizeNoEMF = new Size(5000,4000);

		/// <summary>
		/// Size for the one-pixel option; stays 0 by 0 until UpdateOnePix fills it.
		/// </summary>
		private DRect currentSizeImage = new DRect(0,0,0,0);
		/// <summary>
		/// Set only by UpdateMaxSize, when the Max option becomes checked.
		/// </summary>
		private DRect maxSizeImage;
		
		/// <summary>
		/// Ratio threshold in UpdateMaxSize that decides whether width or height is reduced.
		/// </summary>
		const double DDE = 4.0/3.0;
		private static readonly string EMF_IMAGE_TYPE=".EMF";
		private string saveFileName;

		public SetRasterSizeForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			LngMod = new FaceModule.MultipleLanguage(GetType());
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetRasterSizeForm));
			this.grType = new System.Windows.Forms.GroupBox();
			this.dupHeight = new System.Windows.Forms.NumericUpDown();
			this.lbHeight = new System.Windows.Forms.Label();
			this.lbWidth = new System.Windows.Forms.Label();
			this.dupWidth = new System.Windows.Forms.NumericUpDown();
			this.rbMax = new System.Windows.Forms.RadioButton();
			this.rbCustom = new System.Windows.Forms.RadioButton();
			this.rbCurrent = new System.Windows.Forms.RadioButton();
			this.rbOne = new System.Windows.Forms.RadioButton();
			this.rb24Bt = new System.Windows.Forms.RadioButton();
			this.rb32Bt = new System.Windows.Forms.RadioButton();
			this.rb8Bt = new System.Windows.Forms.RadioButton();
			this.rb16Bt = new System.Windows.Forms.RadioButton();
			this.rb4Bt = new System.Windows.Forms.RadioButton();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.rb1Bt = new System.Windows.Forms.RadioButton();
			this.btok = new System.Windows.Forms.Button();
			this.btcancel = new System.Windows.Forms.Button();
			this.grType.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dupHeight)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dupWidth)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// grType
			// 
			this.grType.Controls.Add(this.dupHeight);
			this.grType.Controls.Add(this.lbHeight);
			this.grType.Controls.Add(this.lbWidth);
			this.grType.Controls.Add(this.dupWidth);
			this.grType.Controls.Add(this.rbMax);
			this.grType.Controls.Add(this.rbCustom);
			this.grType.Controls.Add(this.rbCurrent);
			this.grType.Controls.Add(this.rbOne);
			this.grType.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.grType, "grType");
			this.grType.Name = "grType";
			this.grType.TabStop = false;
			// 
			// dupHeight
			// 
			resources.ApplyResources(this.dupHeight, "dupHeight");
			this.dupHeight.Maximum = new System.Decimal(new int[] {
																	  40000,
																	  0,
																	  0,
																	  0});
			this.dupHeight.Minimum = new System.Decimal(new int[] {
																	  2,
																	  0,
																	  0,
																	  0});
			this.dupHeight.Name = "dupHeight";
			this.dupHeight.Tag = "-1";
			this.dupHeight.Value = new System.Decimal(new int[] {
																	2,
																	0,
																	0,
																	0});
			this.dupHeight.ValueChanged += new System.EventHandler(this.dupHeight_ValueChanged);
			this.dupHeight.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SetRasterSizeForm_KeyDown);
			// 
			// lbHeight
			// 
			this.lbHeight.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.lbHeight, "lbHeight");
			this.lbHeight.Name = "lbHeight";
			// 
			// lbWidth
			// 
			this.lbWidth.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.lbWidth, "lbWidth");
			this.lbWidth.Name = "lbWidth";
			// 
			// dupWidth
			// 
			resources.ApplyResources(this.dupWidth, "dupWidth");
			this.dupWidth.Maximum = new System.Decimal(new int[] {
																	 50000,
																	 0,
																	 0,
																	 0});
			this.dupWidth.Minimum = new System.Decimal(new int[] {
																	 2,
																	 0,
																	 0,
																	 0});
			this.dupWidth.Name = "dupWidth";
			this.dupWidth.Tag = "-1";
			this.dupWidth.Value = new System.Decimal(new int[] {
																   2,
																   0,
																   0,
																   0});
			this.dupWidth.ValueChanged += new System.EventHandler(this.dupWidth_ValueChanged);
			this.dupWidth.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SetRasterSizeForm_KeyDown);
			// 
			// rbMax
			// 
			resources.ApplyResources(this.rbMax, "rbMax");
			this.rbMax.Name = "rbMax";
			this.rbMax.CheckedChanged += new System.EventHandler(this.rbMax_CheckedChanged);
			// 
			// rbCustom
			// 
			resources.ApplyResources(this.rbCustom, "rbCustom");
			this.rbCustom.Name = "rbCustom";
			this.rbCustom.CheckedChanged += new System.EventHandler(this.rbCustom_CheckedChanged);
			// 
			// rbCurrent
			// 
			this.rbCurrent.Checked = true;
			resources.ApplyResources(this.rbCurrent, "rbCurrent");
			this.rbCurrent.Name = "rbCurrent";
			this.rbCurrent.TabStop = true;
			this.rbCurrent.CheckedChanged += new System.EventHandler(this.rbCurrent_CheckedChanged);
			// 
			// rbOne
			// 
			resources.ApplyResources(this.rbOne, "rbOne");
			this.rbOne.Name = "rbOne";
			this.rbOne.CheckedChanged += new System.EventHandler(this.rbOne_CheckedChanged);
			// 
			// rb24Bt
			// 
			this.rb24Bt.Checked = true;
			resources.ApplyResources(this.rb24Bt, "rb24Bt");
			this.rb24Bt.Name = "rb24Bt";
			this.rb24Bt.TabStop = true;
			// 
			// rb32Bt
			// 
			resources.ApplyResources(this.rb32Bt, "rb32Bt");
			this.rb32Bt.Name = "rb32Bt";
			// 
			// rb8Bt
			// 
			resources.ApplyResources(this.rb8Bt, "rb8Bt");
			this.rb8Bt.Name = "rb8Bt";
			// 
			// rb16Bt
			// 
			resources.ApplyResources(this.rb16Bt, "rb16Bt");
			this.rb16Bt.Name = "rb16Bt";
			// 
			// rb4Bt
			// 
			resources.ApplyResources(this.rb4Bt, "rb4Bt");
			this.rb4Bt.Name = "rb4Bt";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.rb4Bt);
			this.groupBox1.Controls.Add(this.rb16Bt);
			this.groupBox1.Controls.Add(this.rb32Bt);
			this.groupBox1.Controls.Add(this.rb24Bt);
			this.groupBox1.Controls.Add(this.rb8Bt);
			this.groupBox1.Controls.Add(this.rb1Bt);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// rb1Bt
			// 
			resources.ApplyResources(this.rb1Bt, "rb1Bt");
			this.rb1Bt.Name = "rb1Bt";
			// 
			// btok
			// 
			this.btok.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.btok, "btok");
			this.btok.Name = "btok";
			this.btok.Click += new System.EventHandler(this.btok_Click);
			// 
			// btcancel
			// 
			this.btcancel.DialogResult = System.Windows.Forms.DialogResult.Abort;
			resources.ApplyResources(this.btcancel, "btcancel");
			this.btcancel.Name = "btcancel";
			this.btcancel.UseVisualStyleBackColor = true;
			// 
			// SetRasterSizeForm
			// 
			this.AcceptButton = this.btok;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btcancel;
			this.Controls.Add(this.btcancel);
			this.Controls.Add(this.grType);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btok);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SetRasterSizeForm";
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.SetRasterSizeForm_Load);
			this.grType.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dupHeight)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dupWidth)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public string MultipleLanguagesPath
		{
			get
			{
				return LngMod.Path;
			}
			set
			{
				LngMod.Path=value;
			}
		}

		public string LngFileName
		{
			get
			{
				return LngMod.Language;
			}
			set
			{
				LngMod.LoadLNG(value);
			}
		}

		public string SaveFileName
		{
			set{saveFileName = value;}
			get{return saveFileName;}
		}
		
		private Size MaxSizeConst
		{
			get
			{
				if(IsEmfFile)
				{
					return MaxSize300;
				}
				else
				{
					return MaxSizeNoEMF;
				}
			}
		}
		
		private bool IsEmfFile
		{
			get
			{
				// The extension is compared in upper case, so plan.emf and PLAN.EMF both count; a
				// null name counts as non-EMF.
				if(this.saveFileName!=null && Path.GetExtension(this.saveFileName.ToUpper()) == EMF_IMAGE_TYPE)
				{
					return true;
				}
				return false;
			}
		}
		
		public CADImage Image
		{
			set{image=value;}
			get{return image;}
		}

		public DRect CurrentSize
		{
			set{currentSize=value;}
			get{return currentSize;}
		}

		public DRect SizeImage
		{
			get
			{
				// Returns the values of whichever size option is checked, falling back to
				// currentSize when none is; the Custom case builds a new rect from the boxes.
				if(rbOne.Checked)
				{
					return currentSizeImage;
				}
				else if(rbCurrent.Checked)
				{
					return currentSize;
				}
				else if(rbMax.Checked)
				{
					return maxSizeImage;
				}
				else if(rbCustom.Checked)
				{
					return new DRect(0,0,(double)dupWidth.Value,(double)dupHeight.Value);
				}
				return currentSize;
			}
		}

		public PixelFormat ImagePixelFormat
		{
			get
			{
				// 24 bpp is both the designer default and the fallback.
				if(rb1Bt.Checked)
				{
					return PixelFormat.Format1bppIndexed;
				}
				else if(rb4Bt.Checked)
				{
					return PixelFormat.Format4bppIndexed;
				}
				else if(rb8Bt.Checked)
				{
					return PixelFormat.Format8bppIndexed;
				}
				else if(rb16Bt.Checked)
				{
					return PixelFormat.Format16bppRgb555;
				}
				else if(rb24Bt.Checked)
				{
					return PixelFormat.Format24bppRgb;
				}
				else if(rb32Bt.Checked)
				{
					return PixelFormat.Format32bppRgb;
				}
				return PixelFormat.Format24bppRgb;
			}
		}
			
		private void btok_Click(object sender, EventArgs e)
		{
			try
			{
				// Height is recomputed from width so a custom size keeps the drawing's ratio, e.g.
				// width 1500 with Koef 1.5 gives 1000; a value outside the box range throws and is
				// caught.
				dupHeight.Value =(decimal)((double)dupWidth.Value/Koef);
			}
			catch
			{
				this.DialogResult = DialogResult.Cancel;
			}
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void UpdateCurSize()
		{
			dupWidth.Text = currentSize.Width.ToString();
			dupHeight.Text = currentSize.Height.ToString();
			return;
		}
		
		private void UpdateOnePix()
		{
			// Scales the drawing's absolute width to pixels through MMToPixelX (millimetres per
			// pixel). The three steps reduce to width = AbsWidth / MMToPixelX, with the height
			// scaled by the same factor, which keeps the ratio of currentSize.
			double m = currentSize.Width/image.AbsWidth*image.MMToPixelX;
			double k = currentSize.Width/m;
			currentSizeImage.Width = currentSize.Width/(currentSize.Width/k);
			currentSizeImage.Height = currentSize.Height/(currentSize.Width/k);
			dupWidth.Text = currentSizeImage.Width.ToString();
			dupHeight.Text = currentSizeImage.Height.ToString();
			return;
		}

		/// <summary>
		/// The boxes are editable only for the Custom option; the other options only display values
		/// in them.
		/// </summary>
		private void CustomEnable(bool enabled)
		{
			dupWidth.Enabled = enabled;
			dupHeight.Enabled = enabled;
			return;
		}

		private void SetMaxValue()
		{
			if(IsEmfFile)
			{
				dupWidth.Maximum = MaxSize300.Width;
				dupHeight.Maximum = MaxSize300.Height;
			}
			else
			{
				dupWidth.Maximum = MaxSizeNoEMF.Width;
				dupHeight.Maximum = MaxSizeNoEMF.Height;
			}
			return;
		}

		private double Koef
		{
			get
			{
				// Width over height of the drawing, e.g. 300 by 200 gives 1.5; image must be set.
				return image.AbsWidth/image.AbsHeight;
			}
		}

		private void UpdateMaxSize()
		{
			// With the 5000 by 4000 limit, kf 2 exceeds DDE, so height becomes 5000/2 = 2500. With
			// kf 1, which is below DDE, width becomes 4000*1 = 4000 and height stays 4000. With kf
			// equal to DDE, both limits stay as they are.
			double kf = image.AbsWidth/image.AbsHeight;
			maxSizeImage = new DRect(0,0,MaxSizeConst.Width,MaxSizeConst.Height);
			
			if(DDE>kf)
			{
				//ширина
				maxSizeImage.Width = MaxSizeConst.Height*kf;
			}
			else if(DDE<kf)
			{
				//высота
				maxSizeImage.Height = MaxSizeConst.Width/kf;
			}
			dupWidth.Text = maxSizeImage.Width.ToString();
			dupHeight.Text = maxSizeImage.Height.ToString();
			return;
		}

		private void rbCurrent_CheckedChanged(object sender, System.EventArgs e)
		{
			CustomEnable(false);
			UpdateCurSize();
			return;
		}

		private void rbOne_CheckedChanged(object sender, System.EventArgs e)
		{
			CustomEnable(false);
			UpdateOnePix();
			return;
		}

		private void rbMax_CheckedChanged(object sender, System.EventArgs e)
		{
			// CheckedChanged fires on both check and uncheck, so this handler and the Custom one
			// act only for the button being checked.
			if(!rbMax.Checked)
			{
				return;
			}
			CustomEnable(false);
			UpdateMaxSize();
			return;
		}

		private void rbCustom_CheckedChanged(object sender, System.EventArgs e)
		{
			if(!rbCustom.Checked)
			{
				return;
			}
			CustomEnable(true);
		}

		/// <summary>
		/// Attached to both size boxes, so Escape closes the form even while a box has focus.
		/// </summary>
		private void SetRasterSizeForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == System.Windows.Forms.Keys.Escape)
			{
				this.Close();
			}
		}

		/// <summary>
		/// Width and height each update the other through Koef. The second assignment gives back
		/// almost the same value, so the chain stops within a round or two; a derived value is
		/// kept within the other box's Minimum/Maximum.
		/// </summary>
		private void dupWidth_ValueChanged(object sender, System.EventArgs e)
		{
			dupHeight.Value = Math.Min(dupHeight.Maximum, Math.Max(dupHeight.Minimum, (decimal)((double)dupWidth.Value/Koef)));
		}

		private void dupHeight_ValueChanged(object sender, System.EventArgs e)
		{
			dupWidth.Value = Math.Min(dupWidth.Maximum, Math.Max(dupWidth.Minimum, (decimal)((double)dupHeight.Value*Koef)));
		}

		private void SetRasterSizeForm_Load(object sender, System.EventArgs e)
		{
			LngMod.RestoreLanguage(this.Controls, null);
			this.Text = "Size";
			this.Text = LngMod.SetLanguage(this.Controls,null, this.Text);

			// Koef and the size helpers divide by image values, so without an image the form
			// closes first.
			if(image==null)
			{
				Close();
				return;
			}
			// Maxima are set before the size is compared with MaxSizeConst.
			SetMaxValue();
			DRect size = SizeImage;
			// rbCurrent is the designer default, so SizeImage normally yields currentSize here;
			// e.g. 6000 by 3000 for a PNG exceeds 5000 and selects Max.
			if(size.Width>MaxSizeConst.Width || SizeImage.Height>MaxSizeConst.Height)
			{
				// Checking rbMax raises its CheckedChanged, which fills the boxes through
				// UpdateMaxSize.
				rbMax.Checked = true;
			}
			else
			{
				// rbCurrent already starts checked, and setting Checked to its current value
				// raises no event, so the boxes are filled directly.
				rbCurrent.Checked = true;
				UpdateCurSize();
			}
		}
	}
}
