using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace CADImport.CADImportForms
{
	/// <summary>
	/// Options dialog of EntitiesCreator: the text of a new text entity with its height and
	/// rotation, the pages of a new multiline text (each page with its own font and colour index),
	/// the hatch kind, the raster file of a new image and the colour of new entities. EntitiesCreator
	/// selects the tab it needs and shows the dialog modally.
	/// </summary>
	public class EditorOptions : System.Windows.Forms.Form
	{
		private TabControl tabs;
		private TabPage tabText;
		private TabPage tabMText;
		private TabPage tabHatch;
		private TabPage tabImage;

		private TextBox tbText;
		private NumericUpDown nudTextHeight;
		private NumericUpDown nudTextRotation;

		private TextBox tbMText;
		private Button btMTextFont;
		private NumericUpDown nudMTextColor;
		private NumericUpDown nudMTextRotation;
		private Button btAddPage;
		private Button btClearPages;
		private ListBox lbPages;

		private CheckBox cbSolidHatch;
		private ComboBox cbHatchName;

		private TextBox tbFileName;
		private Button btBrowse;

		private Button btColor;
		private Button btok;
		private Button btcancel;

		private Font mTextFont = new Font("Arial", 10f);
		private Color colorEntity = CADConst.clByLayer;
		private readonly ArrayList mTexts = new ArrayList();
		private readonly List<string> mTextPages = new List<string>();

		public EditorOptions()
		{
			InitializeComponent();
		}

		#region Properties

		/// <summary>
		/// Text of a new single line text entity.
		/// </summary>
		public string TextEntText
		{
			get { return tbText.Text; }
			set { tbText.Text = value; }
		}

		public float TextHeight
		{
			get { return (float)nudTextHeight.Value; }
			set { nudTextHeight.Value = Clamp(nudTextHeight, value); }
		}

		/// <summary>
		/// Rotation of a new text entity, in degrees.
		/// </summary>
		public float TextRotation
		{
			get { return (float)nudTextRotation.Value; }
			set { nudTextRotation.Value = Clamp(nudTextRotation, value); }
		}

		/// <summary>
		/// Rotation of a new multiline text, in degrees.
		/// </summary>
		public float MTextRotation
		{
			get { return (float)nudMTextRotation.Value; }
			set { nudMTextRotation.Value = Clamp(nudMTextRotation, value); }
		}

		/// <summary>
		/// The font and colour (MTextProp) of each multiline text page; entry i belongs to
		/// MTextPages[i].
		/// </summary>
		public ArrayList MTexts
		{
			get { return mTexts; }
		}

		/// <summary>
		/// The texts of the multiline text pages, in order.
		/// </summary>
		public List<string> MTextPages
		{
			get { return mTextPages; }
		}

		/// <summary>
		/// True for a solid fill, false for a pattern hatch named HatchName.
		/// </summary>
		public bool SolidHatch
		{
			get { return cbSolidHatch.Checked; }
			set { cbSolidHatch.Checked = value; }
		}

		public string HatchName
		{
			get { return cbHatchName.Text; }
			set { cbHatchName.Text = value; }
		}

		/// <summary>
		/// File (or web address) of the raster of a new image entity.
		/// </summary>
		public string FileName
		{
			get { return tbFileName.Text; }
			set { tbFileName.Text = value; }
		}

		/// <summary>
		/// Colour of the new entities; CADConst.clByLayer (the default) makes them take the colour
		/// of their layer.
		/// </summary>
		public Color ColorEntity
		{
			get { return colorEntity; }
			set
			{
				colorEntity = value;
				ShowColor();
			}
		}

		#endregion

		/// <summary>
		/// Shows the tab of the single line text.
		/// </summary>
		public void SelectTextTab()
		{
			tabs.SelectedTab = tabText;
		}

		/// <summary>
		/// Shows the tab of the multiline text.
		/// </summary>
		public void SelectMTextTab()
		{
			tabs.SelectedTab = tabMText;
		}

		/// <summary>
		/// One page of multiline text as MText codes, in its own group so that its formatting ends
		/// with it: the font (\f name with bold and italic flags), the colour index (\C), underline
		/// (\L) and strike-through (\K) from the font, and the text with backslashes and braces
		/// escaped and line breaks written as \P. For example "A{B}" in bold Arial with colour 1
		/// gives {\fArial|b1|i0|c0|p0;\C1;A\{B\}}.
		/// </summary>
		public static string AddNewMTextString(string text, string fontName, Font font, int intColor)
		{
			if (string.IsNullOrEmpty(text))
			{
				return string.Empty;
			}
			StringBuilder sb = new StringBuilder();
			sb.Append('{');
			if (!string.IsNullOrEmpty(fontName))
			{
				bool bold = font != null && font.Bold;
				bool italic = font != null && font.Italic;
				sb.Append("\\f").Append(fontName).Append("|b").Append(bold ? 1 : 0).Append("|i").Append(italic ? 1 : 0).Append("|c0|p0;");
			}
			sb.Append("\\C").Append(intColor.ToString(CultureInfo.InvariantCulture)).Append(';');
			bool underline = font != null && font.Underline;
			bool strikeout = font != null && font.Strikeout;
			if (underline)
			{
				sb.Append("\\L");
			}
			if (strikeout)
			{
				sb.Append("\\K");
			}
			string escaped = text.Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}");
			escaped = escaped.Replace("\r\n", "\\P").Replace("\n", "\\P").Replace("\r", "\\P");
			sb.Append(escaped);
			if (strikeout)
			{
				sb.Append("\\k");
			}
			if (underline)
			{
				sb.Append("\\l");
			}
			sb.Append('}');
			return sb.ToString();
		}

		#region Page list

		/// <summary>
		/// Adds the text of the multiline text box as a page with the chosen font and colour
		/// index, and empties the box for the next page.
		/// </summary>
		private void AddPage()
		{
			string text = tbMText.Text;
			if (text.Length == 0)
			{
				return;
			}
			int index = (int)nudMTextColor.Value;
			mTexts.Add(new MTextProp(mTextFont.Name, mTextFont, index, CADConverter.IntToColor(index)));
			mTextPages.Add(text);
			lbPages.Items.Add(string.Format("{0} ({1}, {2})", text.Replace("\r", " ").Replace("\n", " "), mTextFont.Name, index));
			tbMText.Text = string.Empty;
		}

		private void ClearPages()
		{
			mTexts.Clear();
			mTextPages.Clear();
			lbPages.Items.Clear();
		}

		#endregion

		#region Handlers

		private void btMTextFont_Click(object sender, EventArgs e)
		{
			using (FontDialog dlg = new FontDialog())
			{
				dlg.Font = mTextFont;
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					mTextFont = dlg.Font;
					btMTextFont.Text = mTextFont.Name;
				}
			}
		}

		private void btColor_Click(object sender, EventArgs e)
		{
			using (ColorDialog dlg = new ColorDialog())
			{
				if (colorEntity != CADConst.clByLayer && colorEntity != CADConst.clByBlock)
				{
					dlg.Color = colorEntity;
				}
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					ColorEntity = dlg.Color;
				}
			}
		}

		private void btBrowse_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dlg = new OpenFileDialog())
			{
				dlg.Filter = "Images|*.bmp;*.jpg;*.jpeg;*.png;*.gif;*.tif;*.tiff;*.emf;*.wmf|All files|*.*";
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					tbFileName.Text = dlg.FileName;
				}
			}
		}

		/// <summary>
		/// Text left in the multiline text box when OK is pressed becomes the last page.
		/// </summary>
		private void btok_Click(object sender, EventArgs e)
		{
			if (tabs.SelectedTab == tabMText)
			{
				AddPage();
			}
		}

		#endregion

		private void ShowColor()
		{
			if (btColor == null)
			{
				return;
			}
			if (colorEntity == CADConst.clByLayer)
			{
				btColor.Text = "ByLayer";
				btColor.BackColor = SystemColors.Control;
			}
			else if (colorEntity == CADConst.clByBlock)
			{
				btColor.Text = "ByBlock";
				btColor.BackColor = SystemColors.Control;
			}
			else
			{
				btColor.Text = string.Empty;
				btColor.BackColor = Color.FromArgb(255, colorEntity);
			}
		}

		private static decimal Clamp(NumericUpDown nud, float value)
		{
			decimal d = (decimal)value;
			if (d < nud.Minimum)
			{
				return nud.Minimum;
			}
			if (d > nud.Maximum)
			{
				return nud.Maximum;
			}
			return d;
		}

		private static NumericUpDown NewNumber(int x, int y, decimal min, decimal max, decimal value, int decimals)
		{
			NumericUpDown nud = new NumericUpDown();
			nud.Location = new Point(x, y);
			nud.Size = new Size(90, 20);
			nud.Minimum = min;
			nud.Maximum = max;
			nud.DecimalPlaces = decimals;
			nud.Value = value;
			return nud;
		}

		private static Label NewLabel(string text, int x, int y)
		{
			Label lb = new Label();
			lb.Text = text;
			lb.Location = new Point(x, y + 3);
			lb.AutoSize = true;
			return lb;
		}

		private void InitializeComponent()
		{
			tabs = new TabControl();
			tabText = new TabPage("Text");
			tabMText = new TabPage("MText");
			tabHatch = new TabPage("Hatch");
			tabImage = new TabPage("Image");
			tabs.Location = new Point(8, 8);
			tabs.Size = new Size(384, 232);
			tabs.TabPages.AddRange(new TabPage[] { tabText, tabMText, tabHatch, tabImage });

			tbText = new TextBox();
			tbText.Location = new Point(8, 12);
			tbText.Size = new Size(360, 20);
			nudTextHeight = NewNumber(100, 44, 0.001m, 100000m, 1m, 3);
			nudTextRotation = NewNumber(100, 74, -360m, 360m, 0m, 2);
			tabText.Controls.Add(tbText);
			tabText.Controls.Add(NewLabel("Height", 8, 44));
			tabText.Controls.Add(nudTextHeight);
			tabText.Controls.Add(NewLabel("Rotation", 8, 74));
			tabText.Controls.Add(nudTextRotation);

			tbMText = new TextBox();
			tbMText.Multiline = true;
			tbMText.AcceptsReturn = true;
			tbMText.ScrollBars = ScrollBars.Vertical;
			tbMText.Location = new Point(8, 8);
			tbMText.Size = new Size(220, 80);
			btMTextFont = new Button();
			btMTextFont.Text = mTextFont.Name;
			btMTextFont.Location = new Point(236, 8);
			btMTextFont.Size = new Size(132, 23);
			btMTextFont.Click += new System.EventHandler(btMTextFont_Click);
			nudMTextColor = NewNumber(300, 38, 0m, 256m, 7m, 0);
			nudMTextColor.Size = new Size(68, 20);
			nudMTextRotation = NewNumber(300, 66, -360m, 360m, 0m, 2);
			nudMTextRotation.Size = new Size(68, 20);
			btAddPage = new Button();
			btAddPage.Text = "Add page";
			btAddPage.Location = new Point(8, 94);
			btAddPage.Size = new Size(100, 23);
			btAddPage.Click += delegate { AddPage(); };
			btClearPages = new Button();
			btClearPages.Text = "Clear pages";
			btClearPages.Location = new Point(116, 94);
			btClearPages.Size = new Size(100, 23);
			btClearPages.Click += delegate { ClearPages(); };
			lbPages = new ListBox();
			lbPages.Location = new Point(8, 122);
			lbPages.Size = new Size(360, 72);
			tabMText.Controls.Add(tbMText);
			tabMText.Controls.Add(btMTextFont);
			tabMText.Controls.Add(NewLabel("Colour", 236, 38));
			tabMText.Controls.Add(nudMTextColor);
			tabMText.Controls.Add(NewLabel("Rotation", 236, 66));
			tabMText.Controls.Add(nudMTextRotation);
			tabMText.Controls.Add(btAddPage);
			tabMText.Controls.Add(btClearPages);
			tabMText.Controls.Add(lbPages);

			cbSolidHatch = new CheckBox();
			cbSolidHatch.Text = "Solid";
			cbSolidHatch.Location = new Point(8, 12);
			cbSolidHatch.AutoSize = true;
			cbHatchName = new ComboBox();
			cbHatchName.Location = new Point(100, 44);
			cbHatchName.Size = new Size(160, 21);
			cbHatchName.Items.AddRange(new object[] { "USER", "ANSI31", "ANSI32", "ANSI37", "BRICK", "CROSS", "DOTS", "GRAVEL", "HONEY", "LINE", "NET" });
			cbHatchName.Text = "USER";
			tabHatch.Controls.Add(cbSolidHatch);
			tabHatch.Controls.Add(NewLabel("Pattern", 8, 44));
			tabHatch.Controls.Add(cbHatchName);

			tbFileName = new TextBox();
			tbFileName.Location = new Point(8, 12);
			tbFileName.Size = new Size(280, 20);
			btBrowse = new Button();
			btBrowse.Text = "Browse...";
			btBrowse.Location = new Point(294, 10);
			btBrowse.Size = new Size(74, 23);
			btBrowse.Click += new System.EventHandler(btBrowse_Click);
			tabImage.Controls.Add(tbFileName);
			tabImage.Controls.Add(btBrowse);

			btColor = new Button();
			btColor.Location = new Point(108, 250);
			btColor.Size = new Size(80, 23);
			btColor.Click += new System.EventHandler(btColor_Click);
			btok = new Button();
			btok.Text = "OK";
			btok.DialogResult = DialogResult.OK;
			btok.Location = new Point(236, 250);
			btok.Size = new Size(75, 23);
			btok.Click += new System.EventHandler(btok_Click);
			btcancel = new Button();
			btcancel.Text = "Cancel";
			btcancel.DialogResult = DialogResult.Cancel;
			btcancel.Location = new Point(317, 250);
			btcancel.Size = new Size(75, 23);

			Controls.Add(tabs);
			Controls.Add(NewLabel("Entity colour", 8, 250));
			Controls.Add(btColor);
			Controls.Add(btok);
			Controls.Add(btcancel);
			AcceptButton = btok;
			CancelButton = btcancel;
			ClientSize = new Size(400, 282);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Options";
			ShowColor();
		}
	}
}
